/*
 * Match statistics: MacIstatistik holds match-wide fields, one TarafIstatistik for the player
 * (Sen), and one per AI side keyed by string in YapayZekalar. Each side record tallies shots,
 * missiles, damage dealt and taken, and money earned and spent, and keeps string-keyed integer
 * counts in four dictionaries. Every string and dictionary member is initialised, so a fresh
 * record has no null members.
 */
using System;
using System.Collections.Generic;

namespace RtsOyun;

public class TarafIstatistik
{
    public int AtisSayisi { get; set; }
    public int FuzeSayisi { get; set; }
    public float VerilenHasar { get; set; }
    public float AlinanHasar { get; set; }
    public int MadendenKazanilan { get; set; }
    public int Harcanan { get; set; }
    public int SatistanGelen { get; set; }
    public int TamireHarcanan { get; set; }
    public int SonPara { get; set; }
    public int Terfi { get; set; }
    public string Ulke { get; set; } = "";
    public string Takim { get; set; } = "";
    public string Iliski { get; set; } = "";
    public string Guc { get; set; } = "";
    public string Renk { get; set; } = "";
    public Dictionary<string, int> Uretilen { get; set; } = new();
    public Dictionary<string, int> Kurulan { get; set; } = new();
    public Dictionary<string, int> Kaybedilen { get; set; } = new();
    public Dictionary<string, int> Oldurulen { get; set; } = new();
}

public class MacIstatistik
{
    public float SureSn { get; set; }
    public int BaslangicParasi { get; set; }
    public string Oyuncu { get; set; } = "";
    /// <summary>
    /// Taken in local time when the object is constructed, unless a value is assigned afterwards.
    /// </summary>
    public DateTime Baslangic { get; set; } = DateTime.Now;
    public string Mod { get; set; } = "";
    public string Sonuc { get; set; } = "devam ediyor";
    public TarafIstatistik Sen { get; set; } = new();
    public Dictionary<string, TarafIstatistik> YapayZekalar { get; set; } = new();
}
