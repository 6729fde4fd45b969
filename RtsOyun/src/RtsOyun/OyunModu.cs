/*
 * Declares the game's enumerations: eight teams, building and unit kinds, screens, mine kinds and
 * SeyyarDurum states. Values run from zero in declaration order, so Takim.Kirmizi is 0.
 */
using Microsoft.Xna.Framework;

namespace RtsOyun
{
    public enum Takim { Kirmizi, Mavi, O3, O4, O5, O6, O7, O8 }

    public enum BinaTuru { Santral, Baraka, Rafineri, Fabrika, Radar, Tamir, Nukleer }
    public enum BirimTuru { Tank, Fuzeci, Toplayici, Asker, Muhendis, AnaArac, Kopek, Ajan }

    public enum Ekran { AnaMenu, Ayarlar, Profil, Lobi, Oyun, Sunucu, Oda, Giris, Kayit }

    public enum MadenTuru { Altin, Gumus, Mucevher }

    public enum SeyyarDurum { Geliyor, Arac, Aciliyor, Kurulu, Toplaniyor }

}
