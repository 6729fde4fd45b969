/*
 * User settings with defaults: full screen on, volumes 80, 60 and 80, and an empty player name and
 * server.
 */
namespace RtsOyun;

public class OyunAyarlari
{
    /// <summary>
    /// Kullanici and GirisAnahtari have no initializer, so they start null.
    /// </summary>
    public string Kullanici { get; set; }
    public string GirisAnahtari { get; set; }
    public bool TamEkran { get; set; } = true;
    public int GenelSes { get; set; } = 80;
    public int Muzik { get; set; } = 60;
    public int Efekt { get; set; } = 80;
    public string OyuncuAdi { get; set; } = "";
    /// <summary>Oyun sunucusunun adresi (ws://...); boşsa maç bilgisayara karşıdır.</summary>
    public string Sunucu { get; set; } = "";
}
