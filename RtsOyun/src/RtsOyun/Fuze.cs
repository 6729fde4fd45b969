using Microsoft.Xna.Framework;

namespace RtsOyun;

/// <summary>Başlangıçtan hedefe yay çizerek uçan füze.</summary>
public class Fuze
{
    public Takim Takim;
    public Varlik Atan;
    public float Hasar;
    public Vector2 Baslangic;
    public Vector2 Hedef;
    public Varlik HedefVarlik;
    public float Zaman, Sure;
    public float Tepe;          // yayın en yüksek noktası
    public float DumanSayac;

    /// <summary>
    /// Bulge is 4·Tepe·t·(1−t), which is zero at both ends and equals Tepe at t = 0.5. Subtracting
    /// it from Y lifts the arc up the screen. Example: Tepe 40 puts the midpoint 40 px above the
    /// straight line.
    /// </summary>
    public Vector2 Konum(float t) => Vector2.Lerp(Baslangic, Hedef, t) - new Vector2(0, 4 * Tepe * t * (1 - t));
}
