/*
 * Runs each Game1 test on one shared background thread in a fresh temporary working directory. The
 * given ayarlar.json is written first, and one frame runs before the test body. Oyna blocks the
 * calling test until that work item finishes and rethrows its failure, and Bekle advances the
 * match in 1/60 s steps until a condition holds. YolBulucuTestleri covers the grid pathfinder and
 * the missile arc.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using Xunit;

// Oyunlar çalışma klasörünü değiştirir ve tek pencere açar: testler sırayla koşar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RtsOyun.Testler;

public class OyunTestleri
{
    // MonoGame ilk oyunun iş parçacığını arayüz iş parçacığı sayar: bütün oyunlar bu tek iş
    // parçacığında koşar.
    static readonly BlockingCollection<Action> Kuyruk = new();
    /// <summary>
    /// A single consumer loop runs queued actions in order, and IsBackground lets the test process
    /// exit while it waits.
    /// </summary>
    static OyunTestleri() =>
        new Thread(() => { foreach (var gorev in Kuyruk.GetConsumingEnumerable()) gorev(); }) { IsBackground = true }.Start();

    // Program gibi: çalışma klasöründeki ayarlar.json ile kurulur, ilk karesi çalışır.
    internal static void Oyna(string ayarlar, Action<Game1> test)
    {
        ExceptionDispatchInfo hata = null;
        using var bitti = new ManualResetEventSlim();
        Kuyruk.Add(() =>
        {
            try
            {
                // A fresh directory per game keeps ayarlar.json and the raporlar folder separate
                // between tests.
                Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("kizilcephe").FullName);
                File.WriteAllText("ayarlar.json", ayarlar);
                using var oyun = new Game1();
                // One frame runs Initialize and LoadContent, so the game is fully set up before
                // the test body.
                oyun.RunOneFrame();
                test(oyun);
            }
            catch (Exception e) { hata = ExceptionDispatchInfo.Capture(e); }
            // Set outside the try so the waiting test always wakes, even after a failure; Throw
            // then rethrows with the original stack.
            bitti.Set();
        });
        bitti.Wait();
        hata?.Throw();
    }

    internal static void Bekle(Game1 oyun, Func<bool> kosul)
    {
        // Up to 3000 steps, i.e. 50 simulated seconds, after which the condition must hold.
        for (int i = 0; i < 3000 && !kosul(); i++) oyun.Ilerle(1 / 60f);
        Assert.True(kosul());
    }

    [Fact]
    public void AyarlarEksikDosyadanUygulanir()
    {
        // GenelSes 50 with the default channel levels gives 50×80/10000 = 0.4 and 50×60/10000 =
        // 0.3.
        Oyna("""{"TamEkran":false,"GenelSes":50,"OyuncuAdi":"Deniz"}""", oyun =>
        {
            Assert.False(((GraphicsDeviceManager)oyun.Services.GetService<IGraphicsDeviceManager>()).IsFullScreen);
            Assert.Equal(0.4f, SoundEffect.MasterVolume, 3); // Efekt yazılmadı: 80 kalır
            Assert.Equal(0.3f, MediaPlayer.Volume, 3);       // Muzik yazılmadı: 60 kalır
            Assert.Contains("Deniz", oyun.Window.Title);
            Assert.Equal("Deniz", oyun.Rapor.Oyuncu);
            Assert.Equal("Bilgisayara karşı", oyun.Rapor.Mod);
        });
    }

    [Fact]
    public void YurumeEmriEngelinEtrafindanGider()
    {
        Oyna("""{"TamEkran":false}""", oyun =>
        {
            oyun.Varliklar.RemoveAll(v => v.Takim == Takim.Mavi); // yolda kimse saldırmasın
            var tank = oyun.Varliklar[0];
            var hedef = new Vector2(860, 360);  // ortadaki engelin öte yanı
            // Tank and target sit 220 px on either side of the centre obstacle at (640, 360), so
            // no straight line joins them.
            tank.Konum = new Vector2(420, 360);
            oyun.SolTik(tank.Konum);
            oyun.SagTik(hedef);
            Assert.Same(tank, oyun.Secili);
            Assert.False(oyun.Yol.GorusVar(tank.Konum, hedef));
            Assert.True(tank.Yol.Count > 1);
            Assert.DoesNotContain(tank.Yol, oyun.Yol.Kapali);
            Bekle(oyun, () => tank.Yol.Count == 0);
            Assert.Equal(hedef, tank.Konum);
        });
    }

    [Fact]
    public void SaldiriOldururEnkazVeSayilarKalir()
    {
        Oyna("""{"TamEkran":false}""", oyun =>
        {
            var tank = oyun.Varliklar[0];
            // The first Mavi unit is a tank, so one 20-damage shot kills it once the red tank
            // closes from 300 px to its 140 px range.
            var dusman = oyun.Varliklar.First(v => v.Takim == Takim.Mavi);
            tank.Konum = new Vector2(200, 60);
            dusman.Konum = new Vector2(500, 60); // menzil dışında: önce yaklaşır
            dusman.Can = 20;                      // tek atış
            oyun.SolTik(tank.Konum);
            oyun.SagTik(dusman.Konum);
            Bekle(oyun, () => !oyun.Varliklar.Contains(dusman));
            Assert.Equal(dusman.Konum, Assert.Single(oyun.Enkazlar).Konum);
            Assert.NotEmpty(oyun.Efektler);
            Assert.Equal(1, oyun.Rapor.Sen.AtisSayisi);
            Assert.Equal(20, oyun.Rapor.Sen.VerilenHasar);
            Assert.Equal(1, oyun.Rapor.Sen.Oldurulen["Tank"]);
            Assert.Equal(1, oyun.Rapor.YapayZekalar["Mavi"].Kaybedilen["Tank"]);
            Assert.Equal(20, oyun.Rapor.YapayZekalar["Mavi"].AlinanHasar);
            // Other blue units remain, so the match is still running.
            Assert.Equal("devam ediyor", oyun.Rapor.Sonuc);
        });
    }

    [Fact]
    public void FuzeSonDusmaniVururRaporYazilir()
    {
        Oyna("""{"TamEkran":false,"OyuncuAdi":"Deniz"}""", oyun =>
        {
            var fuzeci = oyun.Varliklar.First(v => v.Tur == BirimTuru.Fuzeci);
            // The first Fuzeci is red unit 1 and the last unit is the blue Fuzeci; 35 health
            // equals one missile's damage.
            var dusman = oyun.Varliklar.Last();
            oyun.Varliklar.RemoveAll(v => v.Takim == Takim.Mavi && v != dusman);
            dusman.Can = 35; // tek füze
            oyun.SolTik(fuzeci.Konum);
            oyun.SagTik(dusman.Konum);
            // Smoke appearing shows that a missile is in flight.
            Bekle(oyun, () => oyun.Dumanlar.Count > 0);
            var fuze = Assert.Single(oyun.Fuzeler);
            Assert.Same(dusman, fuze.HedefVarlik);
            Bekle(oyun, () => oyun.Rapor.Sonuc != "devam ediyor");
            // The match ended in a win, so the report was written and is read back from disk.
            var okunan = JsonSerializer.Deserialize<MacIstatistik>(File.ReadAllText(Directory.GetFiles("raporlar").Single()));
            Assert.Equal("Kazandın", okunan.Sonuc);
            Assert.Equal("Deniz", okunan.Oyuncu);
            Assert.Equal(1, okunan.Sen.FuzeSayisi);
            Assert.Equal(1, okunan.Sen.Oldurulen["Fuzeci"]);
            Assert.Equal(1, okunan.YapayZekalar["Mavi"].Kaybedilen["Fuzeci"]);
            Assert.True(okunan.SureSn > 1);
        });
    }
}

public class YolBulucuTestleri
{
    /// <summary>
    /// Converts cell coordinates to the pixel position of that cell's centre.
    /// </summary>
    static Vector2 M(int x, int y) => new Vector2(x + 0.5f, y + 0.5f) * YolBulucu.Hucre;

    [Fact]
    public void YolDuvarinUcundanDolasir()
    {
        var yb = new YolBulucu(640, 320);
        // Column 20 is closed from row 2 to 17, leaving its ends open. Every leg of the path needs
        // line of sight, and the last point is the target.
        for (int y = 2; y < 18; y++) yb.HucreKapat(20, y);
        var yol = yb.Bul(M(10, 10), M(30, 10));
        Assert.True(yol.Count > 1);
        var onceki = M(10, 10);
        foreach (var nokta in yol) { Assert.True(yb.GorusVar(onceki, nokta)); onceki = nokta; }
        Assert.Equal(M(30, 10), onceki);
    }

    [Fact]
    public void KapaliDuvarinArkasiUlasilmazEnYakinaGidilir()
    {
        var yb = new YolBulucu(640, 320);
        for (int y = 0; y < 20; y++) yb.HucreKapat(20, y);
        Assert.False(yb.Ulasilir(M(10, 10), M(30, 10)));
        // When the target is cut off, Bul ends at the nearest reachable cell, here just left of
        // the wall; DaireAc then opens a gap.
        Assert.Equal(M(19, 10), yb.Bul(M(10, 10), M(30, 10))[^1]);
        yb.DaireAc(M(20, 5), 4);
        Assert.True(yb.Ulasilir(M(10, 10), M(30, 10)));
    }

    [Fact]
    public void KoseGecisiIkiYanAcikOlmadanYapilmaz()
    {
        var yb = new YolBulucu(640, 320);
        // (5,5) çevrili; yalnız (6,6) köşegeni açık.
        for (int dx = -1; dx <= 1; dx++)
            for (int dy = -1; dy <= 1; dy++)
                if ((dx, dy) != (0, 0) && (dx, dy) != (1, 1)) yb.HucreKapat(5 + dx, 5 + dy);
        // The only opening is diagonal, and a diagonal step needs both side cells open, so (5,5)
        // stays sealed until (6,5) is opened.
        Assert.False(yb.Ulasilir(M(5, 5), M(6, 6)));
        yb.DaireAc(M(6, 5), 4);
        Assert.True(yb.Ulasilir(M(5, 5), M(6, 6)));
    }

    [Fact]
    public void TemizleKaydedilenHaleDoner()
    {
        var yb = new YolBulucu(640, 320);
        yb.HucreKapat(5, 5);
        yb.Temizle(); // kayıt yok: hepsi açılır
        Assert.False(yb.Kapali(M(5, 5)));
        yb.HucreKapat(5, 5);
        yb.SabitiKaydet();
        yb.HucreKapat(6, 6);
        yb.Temizle();
        Assert.True(yb.Kapali(M(5, 5)));
        Assert.False(yb.Kapali(M(6, 6)));
    }

    [Fact]
    public void FuzeYayCizer()
    {
        var fuze = new Fuze { Baslangic = new(0, 100), Hedef = new(200, 100), Tepe = 40 };
        Assert.Equal(new Vector2(0, 100), fuze.Konum(0));
        // Halfway, the point is the chord midpoint raised by Tepe: y 100 − 40 = 60.
        Assert.Equal(new Vector2(100, 60), fuze.Konum(0.5f));
        Assert.Equal(new Vector2(200, 100), fuze.Konum(1));
    }
}
