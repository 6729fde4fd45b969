/*
 * Runs the whole match on MonoGame. The constructor reads ayarlar.json, and Initialize blocks the
 * obstacles, spawns four units per side and may open the network link. Update turns click edges
 * into move or attack orders, then Ilerle advances the simulation. Local and received orders both
 * go through Git and Saldir, while Ates and Vur keep the MacIstatistik counters, and the report is
 * written when a side is wiped out and again on exit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RtsOyun;

/// <summary>
/// Oyunun kendisi: ayarları okur, savaş alanını (Ekran.Oyun) kurar, emirleri, savaşı ve maç
/// raporunu yürütür. Sanat ve yazı tipi yok: boyanan 1×1 beyaz doku her şeyin yerini tutar,
/// durum pencere başlığında yazar.
/// </summary>
public class Game1 : Game
{
    readonly GraphicsDeviceManager _grafik;
    SpriteBatch _cizer;
    Texture2D _beyaz;
    MouseState _oncekiFare;
    /// <summary>
    /// The player's side. A server message may switch it, and every mine-or-theirs test in the
    /// class compares against it.
    /// </summary>
    Takim _benim = Takim.Kirmizi;
    /// <summary>
    /// Set once a side has no units left, so the match clock stops and Ilerle writes the end report
    /// only once.
    /// </summary>
    bool _bitti;

    public readonly OyunAyarlari Ayarlar;
    public readonly MacIstatistik Rapor = new();
    public YolBulucu Yol;
    public AgIstemci Ag;
    public Varlik Secili;
    public readonly List<Varlik> Varliklar = new();
    public readonly List<Fuze> Fuzeler = new();
    public readonly List<Duman> Dumanlar = new();
    public readonly List<Efekt> Efektler = new();
    public readonly List<Enkaz> Enkazlar = new();

    public Game1()
    {
        // A file that lacks some keys keeps OyunAyarlari's defaults for them; without the file
        // every setting is default.
        Ayarlar = File.Exists("ayarlar.json")
            ? JsonSerializer.Deserialize<OyunAyarlari>(File.ReadAllText("ayarlar.json"))
            : new OyunAyarlari();
        _grafik = new GraphicsDeviceManager(this)
        {
            IsFullScreen = Ayarlar.TamEkran,
            PreferredBackBufferWidth = 1280,
            PreferredBackBufferHeight = 720,
        };
        IsMouseVisible = true;
        Rapor.Oyuncu = Ayarlar.OyuncuAdi;
    }

    // Birim türünün değerleri.
    static (float Can, float Hiz, float Menzil, float Hasar, float AtisArasi) Degerler(BirimTuru tur) =>
        tur == BirimTuru.Fuzeci ? (60, 45, 260, 35, 2.5f) : (100, 60, 140, 20, 1f);

    protected override void Initialize()
    {
        base.Initialize();
        // Each volume multiplies the master level by a channel level over 10000, e.g. 50 and 80
        // give 0.4.
        SoundEffect.MasterVolume = Ayarlar.GenelSes * Ayarlar.Efekt / 10000f;
        MediaPlayer.Volume = Ayarlar.GenelSes * Ayarlar.Muzik / 10000f;
        int en = GraphicsDevice.Viewport.Width, boy = GraphicsDevice.Viewport.Height;
        Yol = new YolBulucu(en, boy);
        // Obstacles are placed by viewport fraction; on 1280×720 the centre one is at (640, 360)
        // with size 160. SabitiKaydet records the result as the layout Temizle returns to.
        Yol.ElipsKapat(new Vector2(en / 2f, boy / 2f), 160);
        Yol.ElipsKapat(new Vector2(en * 0.3f, boy * 0.2f), 90);
        Yol.ElipsKapat(new Vector2(en * 0.7f, boy * 0.8f), 90);
        Yol.SabitiKaydet();
        // Birlikler iki tarafta aynı sırayla kurulur; No ağ emirlerinde onları tanıtır.
        foreach (var takim in new[] { Takim.Kirmizi, Takim.Mavi })
            for (int i = 0; i < 4; i++)
            {
                // Even slots are tanks and odd ones Fuzeci. No follows list order, so Kirmizi gets
                // 0–3 and Mavi 4–7. On a 720-pixel viewport the units stand at y 144, 288, 432 and
                // 576, 60 px in from their edge.
                var tur = i % 2 == 0 ? BirimTuru.Tank : BirimTuru.Fuzeci;
                Varliklar.Add(new Varlik
                {
                    No = Varliklar.Count, Takim = takim, Tur = tur, Can = Degerler(tur).Can,
                    Konum = new Vector2(takim == Takim.Kirmizi ? 60 : en - 60, boy * (i + 1) / 5f),
                });
            }
        if (!string.IsNullOrEmpty(Ayarlar.Sunucu))
        {
            Ag = new AgIstemci();
            _ = Ag.Baglan(Ayarlar.Sunucu); // beklenmez: oyun döngüsü bağlanırken de akar
        }
        // The mode depends only on whether a server is configured, not on whether the connection
        // succeeds.
        Rapor.Mod = Ag == null ? "Bilgisayara karşı" : "İnternet";
    }

    protected override void LoadContent()
    {
        _cizer = new SpriteBatch(GraphicsDevice);
        _beyaz = new Texture2D(GraphicsDevice, 1, 1);
        _beyaz.SetData(new[] { Color.White });
    }

    protected override void Update(GameTime gameTime)
    {
        var fare = Mouse.GetState();
        // Each button acts only on the frame it goes from released to pressed.
        if (fare.LeftButton == ButtonState.Pressed && _oncekiFare.LeftButton == ButtonState.Released)
            SolTik(fare.Position.ToVector2());
        if (fare.RightButton == ButtonState.Pressed && _oncekiFare.RightButton == ButtonState.Released)
            SagTik(fare.Position.ToVector2());
        _oncekiFare = fare;
        Ilerle((float)gameTime.ElapsedGameTime.TotalSeconds);
        var baslik = $"KIZIL CEPHE - {Ayarlar.OyuncuAdi} ({_benim}) - birlik {Varliklar.Count(v => v.Takim == _benim)}"
            + $" / rakip {Varliklar.Count(v => v.Takim != _benim)} - {Rapor.Sonuc}"
            + (Ag?.Koptu == true ? " - bağlantı yok: " + Ag.HataMetni : "");
        if (baslik != Window.Title) Window.Title = baslik;
        base.Update(gameTime);
    }

    /// <summary>
    /// Returns the first unit in list order within 14 px of the point, of either side, or null.
    /// </summary>
    Varlik Altindaki(Vector2 nokta) => Varliklar.Find(v => Vector2.Distance(v.Konum, nokta) < 14);

    /// <summary>Sol tık oyuncunun bir birliğini seçer; boş yere tık seçimi bırakır.</summary>
    public void SolTik(Vector2 nokta)
    {
        var v = Altindaki(nokta);
        Secili = v?.Takim == _benim ? v : null;
    }

    /// <summary>Sağ tık düşmanın üstündeyse saldırı, değilse yürüme emridir; emir ağa da gider.</summary>
    public void SagTik(Vector2 nokta)
    {
        if (Secili == null) return;
        var hedef = Altindaki(nokta);
        if (hedef != null && hedef.Takim != _benim)
        {
            Saldir(Secili, hedef);
            // Units are named by No, which matches on both clients because the spawn order is
            // identical.
            Ag?.Gonder(new { tur = "saldir", no = Secili.No, hedef = hedef.No });
        }
        else
        {
            Git(Secili, nokta);
            Ag?.Gonder(new { tur = "git", no = Secili.No, x = nokta.X, y = nokta.Y });
        }
    }

    /// <summary>
    /// Clearing Hedef lets a move override an attack. When Bul finds nothing, the unit gets an
    /// empty path and stands still.
    /// </summary>
    void Git(Varlik v, Vector2 nokta) { v.Hedef = null; v.Yol = Yol.Bul(v.Konum, nokta) ?? new(); }
    void Saldir(Varlik v, Varlik hedef) { v.Hedef = hedef; v.Yol.Clear(); }

    // Sunucu önce hangi takımda oynandığını söyler, sonra karşı tarafın emirlerini iletir.
    void EmirUygula(JsonObject mesaj)
    {
        // A team message carries no order. Selection is cleared because the selected unit may now
        // belong to the other side.
        if (mesaj["takim"] != null) { _benim = Enum.Parse<Takim>((string)mesaj["takim"]); Secili = null; return; }
        var v = Varliklar.Find(b => b.No == (int?)mesaj["no"]);
        // Orders for the player's own units are dropped, so only the remote side's units obey the
        // network.
        if (v == null || v.Takim == _benim) return;
        if ((string)mesaj["tur"] == "git") Git(v, new Vector2((float)mesaj["x"], (float)mesaj["y"]));
        else Saldir(v, Varliklar.Find(b => b.No == (int?)mesaj["hedef"]));
    }

    /// <summary>Maçı dt saniye ilerletir.</summary>
    public void Ilerle(float dt)
    {
        while (Ag != null && Ag.Al(out var mesaj)) EmirUygula(mesaj);
        // Bağlıyken karşı tarafı oyuncusu oynar.
        bool yapayZeka = Ag == null || Ag.Koptu;
        // Iterates a copy because Ates can remove units from Varliklar mid-loop. All queued
        // network orders were applied just above, and the computer drives the other side only
        // while offline or after the link drops.
        foreach (var v in Varliklar.ToList())
        {
            if (!Varliklar.Contains(v)) continue; // bu adımda yok edildi
            var d = Degerler(v.Tur);
            v.Bekleme -= dt;
            if (v.Hedef != null && !Varliklar.Contains(v.Hedef)) v.Hedef = null;
            // An enemy unit with no target and no path picks the nearest of the player's units.
            if (yapayZeka && v.Takim != _benim && v.Hedef == null && v.Yol.Count == 0)
                v.Hedef = Varliklar.Where(b => b.Takim == _benim).MinBy(b => Vector2.Distance(b.Konum, v.Konum));
            if (v.Hedef != null)
            {
                if (Vector2.Distance(v.Konum, v.Hedef.Konum) <= d.Menzil && Yol.GorusVar(v.Konum, v.Hedef.Konum))
                {
                    v.Yol.Clear();
                    // Bekleme keeps counting down while the unit moves, so a unit that arrives
                    // with its cooldown spent fires at once.
                    if (v.Bekleme <= 0) Ates(v, v.Hedef);
                    continue;
                }
                // The path leads to where the target stood when it was planned, and it is
                // replanned only after it runs out.
                if (v.Yol.Count == 0) v.Yol = Yol.Bul(v.Konum, v.Hedef.Konum) ?? new();
            }
            if (v.Yol.Count == 0) continue;
            var fark = v.Yol[0] - v.Konum;
            // Each step covers Hiz·dt pixels; a tank at 60 px/s with dt 1/60 moves 1 px. A
            // waypoint within reach is snapped to exactly, so the final position equals the
            // ordered point.
            if (fark.Length() <= d.Hiz * dt) { v.Konum = v.Yol[0]; v.Yol.RemoveAt(0); }
            else v.Konum += Vector2.Normalize(fark) * d.Hiz * dt;
        }
        foreach (var f in Fuzeler.ToList())
        {
            f.Zaman += dt;
            // The missile is removed first. Vur then damages HedefVarlik wherever it now stands,
            // if it is still alive, and the blast appears at the aim point fixed at launch.
            if (f.Zaman >= f.Sure) { Fuzeler.Remove(f); Vur(f.Takim, f.HedefVarlik, f.Hasar, f.Hedef); continue; }
            if ((f.DumanSayac -= dt) > 0) continue;
            f.DumanSayac = 0.05f;
            Dumanlar.Add(new Duman { Konum = f.Konum(f.Zaman / f.Sure), Hiz = new Vector2(0, -12), Omur = 1.2f, Olcek = 6, Renk = Color.Gray });
        }
        foreach (var d in Dumanlar) { d.Zaman += dt; d.Konum += d.Hiz * dt; }
        Dumanlar.RemoveAll(d => d.Zaman >= d.Omur);
        foreach (var e in Efektler) e.Zaman += dt;
        Efektler.RemoveAll(e => e.Zaman >= e.Gecikme + e.Sure);
        if (_bitti) return;
        Rapor.SureSn += dt;
        bool benimVar = Varliklar.Any(v => v.Takim == _benim), rakipVar = Varliklar.Any(v => v.Takim != _benim);
        if (benimVar && rakipVar) return;
        _bitti = true;
        // If both sides vanish in the same step, benimVar is false and the match counts as lost.
        Rapor.Sonuc = benimVar ? "Kazandın" : "Kaybettin";
        RaporuYaz();
    }

    void Ates(Varlik atan, Varlik hedef)
    {
        var d = Degerler(atan.Tur);
        atan.Bekleme = d.AtisArasi;
        Taraf(atan.Takim).AtisSayisi++;
        if (atan.Tur != BirimTuru.Fuzeci) { Vur(atan.Takim, hedef, d.Hasar, hedef.Konum); return; }
        Taraf(atan.Takim).FuzeSayisi++;
        // Flight time is 0.3 s plus 1 s per 250 px, and the arc height is a third of the distance;
        // 250 px gives 1.3 s and a peak about 83 px above the line.
        float mesafe = Vector2.Distance(atan.Konum, hedef.Konum);
        Fuzeler.Add(new Fuze
        {
            Takim = atan.Takim, Atan = atan, Hasar = d.Hasar, Baslangic = atan.Konum, Hedef = hedef.Konum,
            HedefVarlik = hedef, Sure = 0.3f + mesafe / 250, Tepe = mesafe / 3,
        });
    }

    // İsabet: patlama, hasar ve yok olan birliğin enkazı.
    void Vur(Takim atanTakim, Varlik hedef, float hasar, Vector2 yer)
    {
        // The blast is added even when the target is already gone, so a missile landing on a dead
        // unit still explodes.
        Efektler.Add(new Efekt { Kareler = new[] { _beyaz }, Konum = yer, Sure = 0.4f, Olcek = 28 });
        if (!Varliklar.Contains(hedef)) return;
        hedef.Can -= hasar;
        Taraf(atanTakim).VerilenHasar += hasar;
        Taraf(hedef.Takim).AlinanHasar += hasar;
        // Can at or below zero removes the unit. Damage past zero still counts in full in both
        // damage totals.
        if (hedef.Can > 0) return;
        Varliklar.Remove(hedef);
        if (Secili == hedef) Secili = null;
        Enkazlar.Add(new Enkaz { Doku = _beyaz, Konum = hedef.Konum });
        Say(Taraf(hedef.Takim).Kaybedilen, hedef.Tur);
        Say(Taraf(atanTakim).Oldurulen, hedef.Tur);
    }

    static void Say(Dictionary<string, int> sayilar, BirimTuru tur) =>
        sayilar[tur.ToString()] = sayilar.GetValueOrDefault(tur.ToString()) + 1;

    TarafIstatistik Taraf(Takim takim)
    {
        if (takim == _benim) return Rapor.Sen;
        // Every side but the player's, a human opponent online included, is recorded under
        // YapayZekalar by team name and created on first use.
        if (!Rapor.YapayZekalar.TryGetValue(takim.ToString(), out var taraf))
            Rapor.YapayZekalar[takim.ToString()] = taraf = new TarafIstatistik();
        return taraf;
    }

    void RaporuYaz()
    {
        Directory.CreateDirectory("raporlar");
        // The name comes from Rapor.Baslangic, so writing at match end and again on exit
        // overwrites the same file in raporlar under the working directory.
        File.WriteAllText(Path.Combine("raporlar", $"mac_{Rapor.Baslangic:yyyyMMdd_HHmmss}.json"),
            JsonSerializer.Serialize(Rapor, new JsonSerializerOptions { WriteIndented = true }));
    }

    protected override void OnExiting(object sender, ExitingEventArgs args)
    {
        Ag?.Kapat();
        RaporuYaz();
        base.OnExiting(sender, args);
    }

    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(new Color(70, 90, 55));
        _cizer.Begin();
        for (int x = 0; x < Yol.En; x++)
            for (int y = 0; y < Yol.Boy; y++)
            {
                var merkez = (new Vector2(x, y) + new Vector2(0.5f)) * YolBulucu.Hucre;
                if (Yol.Kapali(merkez)) Ciz(_beyaz, merkez, YolBulucu.Hucre, Color.DimGray);
            }
        foreach (var e in Enkazlar) Ciz(e.Doku, e.Konum, 18, Color.Black * 0.7f);
        foreach (var v in Varliklar)
        {
            float boyut = v.Tur == BirimTuru.Tank ? 20 : 14;
            if (v == Secili) Ciz(_beyaz, v.Konum, boyut + 6, Color.White);
            Ciz(_beyaz, v.Konum, boyut, v.Takim == Takim.Kirmizi ? Color.DarkRed : Color.RoyalBlue);
        }
        foreach (var d in Dumanlar)
            Ciz(_beyaz, d.Konum, d.Olcek * (1 + d.Buyume * d.Zaman), d.Renk * (d.Saydamlik * (1 - d.Zaman / d.Omur)));
        foreach (var f in Fuzeler) Ciz(_beyaz, f.Konum(f.Zaman / f.Sure), 5, Color.Yellow);
        foreach (var e in Efektler.Where(e => e.Zaman >= e.Gecikme))
        {
            // The frame index follows the fraction of Sure elapsed after Gecikme and is clamped to
            // the last frame once that fraction reaches 1.
            var kare = e.Kareler[Math.Min(e.Kareler.Length - 1, (int)((e.Zaman - e.Gecikme) / e.Sure * e.Kareler.Length))];
            _cizer.Draw(kare, e.Konum, null, Color.Orange * (1 - (e.Zaman - e.Gecikme) / e.Sure), e.Aci,
                e.Orijin * new Vector2(kare.Width, kare.Height), e.Olcek, SpriteEffects.None, 0);
        }
        _cizer.End();
        base.Draw(gameTime);
    }

    /// <summary>
    /// Draws the texture centred on merkez; with the 1×1 texture, olcek is the square's side in
    /// pixels.
    /// </summary>
    void Ciz(Texture2D doku, Vector2 merkez, float olcek, Color renk) =>
        _cizer.Draw(doku, merkez, null, renk, 0, new Vector2(doku.Width, doku.Height) / 2, olcek, SpriteEffects.None, 0);
}
