/*
 * WebSocket client that exchanges JSON objects with a server without blocking the game loop.
 * Baglan connects and starts a background read loop that rebuilds whole messages and queues the
 * parsed objects, which the game loop drains through Al. Gonder serialises into an outgoing queue,
 * and a one-slot semaphore keeps at most one SendAsync running. Bagli and Koptu are volatile flags
 * that background tasks write and the caller polls, and HataMetni holds the last exception
 * message.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace RtsOyun;

// İnternet oyunu için WebSocket istemcisi.
// Bağlantı ayrı bir iş parçacığında okunur; ana oyun döngüsü kuyruktan çeker.
public class AgIstemci
{
    private readonly ClientWebSocket _ws = new ClientWebSocket();
    private readonly ConcurrentQueue<JsonObject> _gelen = new ConcurrentQueue<JsonObject>();
    private readonly SemaphoreSlim _gonderKilidi = new SemaphoreSlim(1, 1);
    // Gönderilecek mesajlar, Gonder'e verildikleri sırayla.
    private readonly ConcurrentQueue<byte[]> _giden = new ConcurrentQueue<byte[]>();

    public volatile bool Bagli;
    public volatile bool Koptu;
    public string HataMetni;

    public async Task Baglan(string adres)
    {
        try
        {
            // If the server does not answer within eight seconds, the token cancels ConnectAsync,
            // which lands in the catch and sets Koptu.
            using var zaman = new CancellationTokenSource(TimeSpan.FromSeconds(8));
            await _ws.ConnectAsync(new Uri(adres), zaman.Token);
            Bagli = true;
            Task.Run(OkumaDongusu);
        }
        catch (Exception e)
        {
            HataMetni = e.Message;
            Koptu = true;
        }
    }

    private async Task OkumaDongusu()
    {
        // Each receive fills at most 16384 bytes, and the pieces are appended to mesaj until
        // EndOfMessage, so larger messages span several receives.
        var tampon = new byte[16384];
        var mesaj = new MemoryStream();
        try
        {
            while (_ws.State == WebSocketState.Open)
            {
                WebSocketReceiveResult sonuc = await _ws.ReceiveAsync(tampon, CancellationToken.None);
                if (sonuc.MessageType == WebSocketMessageType.Close) break;
                mesaj.Write(tampon, 0, sonuc.Count);
                if (sonuc.EndOfMessage)
                {
                    try
                    {
                        // Only top-level JSON objects are queued, and arrays, scalars and
                        // unparsable text are dropped.
                        if (JsonNode.Parse(Encoding.UTF8.GetString(mesaj.ToArray())) is JsonObject nesne)
                            _gelen.Enqueue(nesne);
                    }
                    catch { /* bozuk satır atlanır */ }
                    // Resetting the length lets the same stream hold the next message.
                    mesaj.SetLength(0);
                }
            }
        }
        catch (Exception e)
        {
            HataMetni = e.Message;
        }
        // This is reached after a close frame, a non-open state or a receive error.
        Bagli = false;
        Koptu = true;
    }

    // Sıradaki mesaj varsa döndürür.
    public bool Al(out JsonObject mesaj) => _gelen.TryDequeue(out mesaj);

    public void Gonder(object mesaj)
    {
        // Messages given while disconnected are discarded, not buffered.
        if (!Bagli) return;
        _giden.Enqueue(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(mesaj)));
        // Ağ gecikmesi oyun döngüsünü ASLA bekletmesin: gönderim ayrı iş
        // parçacığında, SendAsync bittikten sonra bir sonraki mesaj gider. Görevler
        // sırasız başlayabilir; her biri kilidi alınca kuyruğun başındakini gönderir.
        Task.Run(async () =>
        {
            await _gonderKilidi.WaitAsync();
            try
            {
                // Each task takes exactly one payload, and if the socket is no longer open that
                // payload is dropped.
                _giden.TryDequeue(out var veri);
                if (_ws.State == WebSocketState.Open)
                    await _ws.SendAsync(veri, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch { /* kapanırken yeniden denenmez */ }
            finally
            {
                _gonderKilidi.Release();
            }
        });
    }

    public void Kapat()
    {
        // Clearing Bagli first makes later Gonder calls return at once.
        Bagli = false;
        try { _ws.Abort(); } catch { }
    }
}
