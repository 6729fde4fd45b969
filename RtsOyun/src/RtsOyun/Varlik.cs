using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace RtsOyun;

/// <summary>Savaş alanındaki bir birlik.</summary>
public class Varlik
{
    public int No;              // ağ emirlerinde birliği iki tarafta da tanıtır
    public Takim Takim;
    public BirimTuru Tur;
    public Vector2 Konum;
    public float Can;
    public List<Vector2> Yol = new();
    public Varlik Hedef;        // saldırı emri
    public float Bekleme;       // sonraki atışa kalan süre
}
