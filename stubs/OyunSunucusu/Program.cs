// Stand-in: oyun sunucusunun yerine geçen düz bir WebSocket sunucusu (gerçeği elde yok).
// Her yeni bağlantıya oynayacağı takımı söyler (önce Kirmizi, sonra Mavi), gelen her mesajı
// öteki bağlantılara olduğu gibi iletir. Başlatma: dotnet run -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;

var uygulama = WebApplication.Create(args);
uygulama.UseWebSockets();
var baglantilar = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();
int sayac = 0;

// Bir sokete aynı anda tek gönderim olur.
async Task Gonder(WebSocket ws, ArraySegment<byte> veri)
{
    if (!baglantilar.TryGetValue(ws, out var kilit)) return;
    await kilit.WaitAsync();
    try { if (ws.State == WebSocketState.Open) await ws.SendAsync(veri, WebSocketMessageType.Text, true, default); }
    catch (WebSocketException) { }
    finally { kilit.Release(); }
}

uygulama.Run(async baglam =>
{
    if (!baglam.WebSockets.IsWebSocketRequest) { baglam.Response.StatusCode = 400; return; }
    var takim = Interlocked.Increment(ref sayac) % 2 == 1 ? "Kirmizi" : "Mavi";
    using var ws = await baglam.WebSockets.AcceptWebSocketAsync();
    baglantilar[ws] = new SemaphoreSlim(1, 1);
    await Gonder(ws, Encoding.UTF8.GetBytes($"{{\"takim\":\"{takim}\"}}"));
    var tampon = new byte[16384];
    var mesaj = new MemoryStream();
    try
    {
        while (true)
        {
            var sonuc = await ws.ReceiveAsync(tampon, default);
            if (sonuc.MessageType == WebSocketMessageType.Close) break;
            mesaj.Write(tampon, 0, sonuc.Count);
            if (!sonuc.EndOfMessage) continue;
            var veri = mesaj.ToArray();
            mesaj.SetLength(0);
            foreach (var oteki in baglantilar.Keys.Where(b => b != ws)) await Gonder(oteki, veri);
        }
    }
    catch (WebSocketException) { }
    baglantilar.TryRemove(ws, out _);
});
uygulama.Run();
