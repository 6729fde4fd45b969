/*
 * Pathfinding over a grid of 16-pixel cells, each open or blocked. HucreKapat, ElipsKapat and
 * DaireAc change the grid and discard the cached region labels, which BolgeNo rebuilds on demand
 * by flood fill. Temizle restores the snapshot saved by SabitiKaydet, or opens every cell if no
 * snapshot exists. Bul tries a straight line first, snaps both ends to open cells, retargets to
 * the closest cell in the start's region when the goal lies in another region, runs 8-way A*, then
 * thins the cell chain to waypoints that can see each other.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace RtsOyun;

/// <summary>
/// A* yol bulma + engellerden sarma. 16px hücreli ızgara.
/// </summary>
public class YolBulucu
{
    public const int Hucre = 16;
    public readonly int En, Boy;
    /// <summary>
    /// True means blocked, indexed [x, y] in cells.
    /// </summary>
    readonly bool[,] _kapali;
    /// <summary>
    /// Null until SabitiKaydet is called.
    /// </summary>
    bool[,] _sabit;

    /// <summary>
    /// Integer division drops leftover pixels: a 1000×500 map gives 62×31 cells, and Kapali treats
    /// the trailing 8 and 4 pixels as blocked.
    /// </summary>
    public YolBulucu(int genislik, int yukseklik) { En = genislik / Hucre; Boy = yukseklik / Hucre; _kapali = new bool[En, Boy]; }

    public void Temizle() { _bolge = null; if (_sabit == null) Array.Clear(_kapali); else Array.Copy(_sabit, _kapali, _sabit.Length); }
    /// <summary>Temizle'nin geri döneceği kapalı hücreleri saklar.</summary>
    public void SabitiKaydet() => _sabit = (bool[,])_kapali.Clone();

    /// <summary>Bölgelerin yeniden hesaplanması gerekir.</summary>
    public void HucreKapat(int x, int y) { _kapali[x, y] = true; _bolge = null; }

    /// <summary>Açık hücreleri bağlı bölgelere ayırır (köşegen geçiş yalnızca iki yan da açıksa).</summary>
    int[,] _bolge;
    /// <summary>
    /// Gives each open cell a region number from 1 by breadth-first flood fill, and blocked cells
    /// keep 0. A diagonal step counts only when both side cells are open, which is the same rule A*
    /// in Bul uses.
    /// </summary>
    void BolgeleriHesapla()
    {
        _bolge = new int[En, Boy];
        var no = 0;
        var kuyruk = new Queue<(int, int)>();
        for (int ax = 0; ax < En; ax++) for (int ay = 0; ay < Boy; ay++) if (!_kapali[ax, ay] && _bolge[ax, ay] == 0)
        {
            _bolge[ax, ay] = ++no; kuyruk.Enqueue((ax, ay));
            while (kuyruk.Count > 0)
            {
                var (x, y) = kuyruk.Dequeue();
                for (int dx = -1; dx <= 1; dx++) for (int dy = -1; dy <= 1; dy++)
                {
                    int nx = x + dx, ny = y + dy;
                    // nx and ny are bounds-checked first, so the corner test on x + dx and y + dy
                    // stays inside the grid.
                    if (nx >= 0 && ny >= 0 && nx < En && ny < Boy && !_kapali[nx, ny] && _bolge[nx, ny] == 0
                        && (dx == 0 || dy == 0 || (!_kapali[x + dx, y] && !_kapali[x, y + dy])))
                    { _bolge[nx, ny] = no; kuyruk.Enqueue((nx, ny)); }
                }
            }
        }
    }
    /// <summary>
    /// Any grid change nulls _bolge, so the next query pays for one full pass over all En×Boy
    /// cells.
    /// </summary>
    int BolgeNo(int x, int y) { if (_bolge == null) BolgeleriHesapla(); return _bolge![x, y]; }

    /// <summary>İki noktanın en yakın açık hücreleri aynı bölgedeyse true.</summary>
    public bool Ulasilir(Vector2 a, Vector2 b)
    {
        // A -1 from AcikHucre means no open cell nearby, and the result is then false.
        var (ax, ay) = AcikHucre(a);
        var (bx, by) = AcikHucre(b);
        return ax >= 0 && bx >= 0 && BolgeNo(ax, ay) == BolgeNo(bx, by);
    }

    /// <summary>Dairenin içindeki hücreleri açar.</summary>
    public void DaireAc(Vector2 merkez, float r)
    {
        // Scans the circle's bounding box clamped to the grid. A cell opens only if its centre
        // lies strictly inside r. With centre (40,40) and r 16, cells 1 to 3 are scanned on each
        // axis, so cell (2,2) opens while (1,2), at distance exactly 16, does not.
        for (int x = Math.Max(0, (int)((merkez.X - r) / Hucre)); x <= Math.Min(En - 1, (int)((merkez.X + r) / Hucre)); x++)
            for (int y = Math.Max(0, (int)((merkez.Y - r) / Hucre)); y <= Math.Min(Boy - 1, (int)((merkez.Y + r) / Hucre)); y++)
                if (Vector2.Distance(HucreMerkezi(x, y), merkez) < r)
                { _kapali[x, y] = false; _bolge = null; }
    }
    /// <summary>Yüksekliği yarım olan elipsin içindeki hücreleri kapatır.</summary>
    public void ElipsKapat(Vector2 merkez, float r)
    {
        for (int x = Math.Max(0, (int)((merkez.X - r) / Hucre)); x <= Math.Min(En - 1, (int)((merkez.X + r) / Hucre)); x++)
            for (int y = Math.Max(0, (int)((merkez.Y - r / 2) / Hucre)); y <= Math.Min(Boy - 1, (int)((merkez.Y + r / 2) / Hucre)); y++)
            {
                var d = HucreMerkezi(x, y) - merkez;
                // Doubling d.Y halves the vertical radius. With r 32, a centre 15 px below gives
                // 900 < 1024 and closes, while one 17 px below gives 1156 and stays open.
                if (d.X * d.X + d.Y * 2 * (d.Y * 2) < r * r) { _kapali[x, y] = true; _bolge = null; }
            }
    }

    public bool Kapali(Vector2 p)
    {
        int x = (int)(p.X / Hucre), y = (int)(p.Y / Hucre);
        // Points off the grid count as blocked, so lines leaving the map fail GorusVar.
        return x < 0 || y < 0 || x >= En || y >= Boy || _kapali[x, y];
    }

    static Vector2 HucreMerkezi(int x, int y) => new(x * Hucre + Hucre / 2f, y * Hucre + Hucre / 2f);

    /// <summary>Düz çizgi boyunca engel yoksa true.</summary>
    public bool GorusVar(Vector2 a, Vector2 b)
    {
        var mesafe = Vector2.Distance(a, b);
        // Samples about every 6 px, with the start point excluded and the end point included. A 30
        // px segment gives 5 samples.
        int adim = Math.Max(1, (int)(mesafe / 6f));
        for (int i = 1; i <= adim; i++) if (Kapali(Vector2.Lerp(a, b, (float)i / adim))) return false;
        return true;
    }

    /// <summary>A* + köşe sarma. Hedef kapalıysa en yakın açık hücreye oturt.</summary>
    public List<Vector2>? Bul(Vector2 bas, Vector2 hedef)
    {
        // Önce düz çizgi.
        if (GorusVar(bas, hedef)) return new List<Vector2> { hedef };
        var (ax, ay) = AcikHucre(bas);
        var (tx0, ty0) = AcikHucre(hedef);
        // Null when either end has no open cell within AcikHucre's search range.
        if (ax < 0 || tx0 < 0) return null;
        if (BolgeNo(ax, ay) != BolgeNo(tx0, ty0))
        {
            // Hedef başka bölgedeyse başlangıç bölgesinin hedefe en yakın hücresine git.
            var bolge = BolgeNo(ax, ay);
            int nx = -1, ny = -1; float enKisa = float.MaxValue;
            // Squared cell distance to the original goal cell. On a tie, the cell found first in
            // x-then-y order wins. _bolge is set here because BolgeNo just ran.
            for (int bx = 0; bx < En; bx++) for (int by = 0; by < Boy; by++) if (_bolge[bx, by] == bolge)
            { var bu = (bx - tx0) * (bx - tx0) + (by - ty0) * (by - ty0); if (bu < enKisa) { enKisa = bu; nx = bx; ny = by; } }
            if (nx < 0) return null;
            // The path now ends at this substitute cell centre, not at the requested point.
            tx0 = nx; ty0 = ny; hedef = HucreMerkezi(nx, ny);
        }
        var gScore = new float[En, Boy];
        var cameFrom = new int[En, Boy];
        var closed = new bool[En, Boy];
        for (int gx = 0; gx < En; gx++) for (int gy = 0; gy < Boy; gy++) { gScore[gx, gy] = float.MaxValue; cameFrom[gx, gy] = -1; }
        var open = new PriorityQueue<(int x, int y), float>();
        gScore[ax, ay] = 0; open.Enqueue((ax, ay), 0);
        bool bulundu = false;
        // Stops after 80000 dequeues, and if the goal was not reached by then the result is null.
        for (int iter = 0; open.Count > 0 && iter++ < 80000; )
        {
            var (x, y) = open.Dequeue();
            // A cell can be queued several times with falling scores. Entries that come out after
            // the cell is closed are skipped.
            if (closed[x, y]) continue;
            closed[x, y] = true;
            if (x == tx0 && y == ty0) { bulundu = true; break; }
            for (int dx = -1; dx <= 1; dx++) for (int dy = -1; dy <= 1; dy++)
            {
                if (dx == 0 && dy == 0) continue;
                int nx = x + dx, ny = y + dy;
                if (nx < 0 || ny < 0 || nx >= En || ny >= Boy || _kapali[nx, ny] || closed[nx, ny]) continue;
                // Blocks diagonal corner-cutting between two blocked side cells.
                if (dx != 0 && dy != 0 && (_kapali[x + dx, y] || _kapali[x, y + dy])) continue;
                float yeniS = gScore[x, y] + (dx != 0 && dy != 0 ? 1.414f : 1f);
                if (yeniS >= gScore[nx, ny]) continue;
                // The parent is stored as x*Boy+y, and -1 marks the start. With Boy 31, cell (2,5)
                // becomes 67.
                gScore[nx, ny] = yeniS; cameFrom[nx, ny] = x * Boy + y;
                // The heuristic is the straight-line distance in cells to the target cell.
                float f = yeniS + MathF.Sqrt((nx - tx0) * (nx - tx0) + (ny - ty0) * (ny - ty0));
                open.Enqueue((nx, ny), f);
            }
        }
        if (!bulundu) return null;
        var hucre = new List<Vector2>();
        int c = tx0 * Boy + ty0;
        // Follows parents from the target back to the start cell, whose entry stays -1.
        while (c >= 0) { hucre.Add(HucreMerkezi(c / Boy, c % Boy)); c = cameFrom[c / Boy, c % Boy]; }
        hucre.Reverse();
        // Replaces the last cell centre with the exact goal point when that point is open.
        if (!Kapali(hedef)) hucre[^1] = hedef; // son hücreye değil, gerçek noktaya git

        var yol = new List<Vector2>();
        var noktam = bas;
        // From the current point, jumps to the farthest later cell in direct sight, or takes cell
        // i itself if none is visible. bas is never added, so the list holds only the points to
        // move to.
        for (int i = 0; i < hucre.Count; )
        {
            int ilerle = i;
            for (int j = hucre.Count - 1; j > i; j--) if (GorusVar(noktam, hucre[j])) { ilerle = j; break; }
            yol.Add(hucre[ilerle]); noktam = hucre[ilerle]; i = ilerle + 1;
        }
        return yol;
    }

    /// <summary>
    /// Returns the centre of the cell chosen by AcikHucre, or null.
    /// </summary>
    public Vector2? EnYakinAcik(Vector2 p) { var (x, y) = AcikHucre(p); return x < 0 ? null : HucreMerkezi(x, y); }
    /// <summary>Yarıçap 20'ye kadar halka halka arar; bulunamazsa (-1, -1).</summary>
    (int, int) AcikHucre(Vector2 p)
    {
        // The point is clamped into the grid, so an off-map point searches outward from an edge
        // cell.
        int x0 = Math.Clamp((int)(p.X / Hucre), 0, En - 1), y0 = Math.Clamp((int)(p.Y / Hucre), 0, Boy - 1);
        if (!_kapali[x0, y0]) return (x0, y0);
        // Checks only the border cells of square rings of radius 1 to 19 and returns the first
        // open one in dx-then-dy order. The result is nearest by ring, not by Euclidean distance.
        for (int r = 1; r < 20; r++)
            for (int dx = -r; dx <= r; dx++) for (int dy = -r; dy <= r; dy++)
                if (Math.Abs(dx) == r || Math.Abs(dy) == r) { int x = x0 + dx, y = y0 + dy; if (x >= 0 && y >= 0 && x < En && y < Boy && !_kapali[x, y]) return (x, y); }
        return (-1, -1);
    }
}
