/*
 * Plain data holders for visual effects: an animated frame sequence with placement, timing, scale,
 * angle, origin and delay; a drifting smoke puff with fade, growth and tint; and a textured debris
 * piece.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RtsOyun;

public class Efekt
{
    public Texture2D[] Kareler;
    public Vector2 Konum;
    public float Zaman, Sure, Olcek = 1, Aci;
    public Vector2 Orijin = new(0.5f, 0.5f);
    public float Gecikme;
}

public class Duman
{
    public Vector2 Konum, Hiz;
    public float Zaman, Omur, Olcek;
    public int Tur;
    public float Saydamlik = 0.75f;
    public float Buyume = 0.5f;
    public Color Renk = Color.White;
}

public class Enkaz
{
    public Texture2D Doku;
    public Vector2 Konum;
    public float Zaman;
}
