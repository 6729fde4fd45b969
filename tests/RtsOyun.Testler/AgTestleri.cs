/*
 * Exercises AgIstemci against the OyunSunucusu relay, started in-process on a free loopback port.
 * The cases are team assignment and forwarding between two clients, a failed connection, and a
 * full Game1 exchanging move orders with a second client.
 */
using Microsoft.Xna.Framework;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Xunit;

namespace RtsOyun.Testler;

public class AgTestleri
{
    // Sunucu stand-in'i bu makinede, boş bir portta.
    static string SunucuBaslat()
    {
        // Port 0 lets the OS pick a free port, which is read and then released for the server to
        // bind.
        var dinleyici = new TcpListener(IPAddress.Loopback, 0);
        dinleyici.Start();
        int port = ((IPEndPoint)dinleyici.LocalEndpoint).Port;
        dinleyici.Stop();
        Task.Run(() => Assembly.Load("OyunSunucusu").EntryPoint.Invoke(null,
            new object[] { new[] { "--urls", $"http://127.0.0.1:{port}" } }));
        // Polls up to 100 times at 100 ms intervals until a TCP connect succeeds, meaning the
        // server is listening.
        for (int i = 0; i < 100; i++)
            try { new TcpClient("127.0.0.1", port).Dispose(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        return $"ws://127.0.0.1:{port}/";
    }

    static JsonObject Al(AgIstemci ag)
    {
        // Polls for up to 5 s; null means nothing arrived.
        for (int i = 0; i < 500; i++) { if (ag.Al(out var mesaj)) return mesaj; Thread.Sleep(10); }
        return null;
    }

    [Fact]
    public async Task MesajOtekiIstemciyeNesneOlarakUlasir()
    {
        var adres = SunucuBaslat();
        AgIstemci a = new(), b = new();
        await a.Baglan(adres);
        Assert.Equal("Kirmizi", (string)Al(a)["takim"]);
        await b.Baglan(adres);
        Assert.Equal("Mavi", (string)Al(b)["takim"]);
        a.Gonder(new[] { 1, 2 }); // nesne değil: düşer
        a.Gonder(new { tur = "git", no = 3 });
        var gelen = Al(b);
        Assert.Equal("git", (string)gelen["tur"]);
        Assert.Equal(3, (int)gelen["no"]);
        // After 200 ms b must hold nothing more, so the dropped array produced no second message.
        Thread.Sleep(200);
        Assert.False(b.Al(out _));
        a.Kapat();
        b.Kapat();
    }

    [Fact]
    public async Task DinlenmeyenPortaBaglanilamaz()
    {
        var ag = new AgIstemci();
        // Nothing listens on port 1, so Baglan completes with the failure recorded in the client's
        // state.
        await ag.Baglan("ws://127.0.0.1:1/");
        Assert.True(ag.Koptu);
        Assert.False(ag.Bagli);
        Assert.False(string.IsNullOrEmpty(ag.HataMetni));
    }

    [Fact]
    public void EmirlerAgdanGelipGider()
    {
        var adres = SunucuBaslat();
        OyunTestleri.Oyna($$"""{"TamEkran":false,"Sunucu":"{{adres}}"}""", oyun =>
        {
            Assert.True(SpinWait.SpinUntil(() => oyun.Ag.Bagli, 5000));
            var rakip = new AgIstemci();
            _ = rakip.Baglan(adres);
            // The game connected first and holds Kirmizi, so this client gets Mavi.
            Assert.Equal("Mavi", (string)Al(rakip)["takim"]);
            // Oyuncunun emri karşıya gider.
            oyun.SolTik(oyun.Varliklar[0].Konum);
            oyun.SagTik(new Vector2(100, 100));
            Assert.Equal("git", (string)Al(rakip)["tur"]);
            // Karşının emri onun birliğini yürütür; bilgisayar o tarafı oynamaz.
            var birlik = oyun.Varliklar.First(v => v.Takim == Takim.Mavi);
            var hedef = birlik.Konum - new Vector2(100, 0);
            rakip.Gonder(new { tur = "git", no = birlik.No, x = hedef.X, y = hedef.Y });
            // The first Mavi unit is a tank at 60 px/s, so the 100 px move takes about 100 steps
            // of 1/60 s. Exact equality holds because the last step snaps to the waypoint.
            for (int i = 0; i < 500 && birlik.Konum != hedef; i++) { oyun.Ilerle(1 / 60f); Thread.Sleep(5); }
            Assert.Equal(hedef, birlik.Konum);
            Assert.Equal("İnternet", oyun.Rapor.Mod);
            rakip.Kapat();
        });
    }
}
