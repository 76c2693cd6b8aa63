/*
 * Simulates a destructible block that falls until it rests on the stones below it. BeginStap,
 * until it has run once, collects every lower stone whose footprint overlaps this one with a
 * one-unit margin. It files them in stones_under by height level z/zsize and counts them into
 * stone_standing_on. Stap uses the top of stones_under[stone_standing_on-1] as ground, steps down
 * one level when that stone is gone, and applies gravity. A stone whose strength has dropped to 0
 * is destroyed.
 */
namespace GDF_shockwave;

public class Steen : GmObject
{
    public double zspeed = 0, ground = 0;
    public double xsize = 64, ysize = 64, zsize = 48;
    public double strength = 10;
    public string texture = "tex_stone.png";
    private Onderdeel blok;

    /// <summary>
    /// Slots by height level; a stone at z 48 with zsize 48 goes into slot 1, and levels past 63
    /// are not stored.
    /// </summary>
    private readonly Steen[] stones_under = new Steen[64];
    private int stone_under_number = 0;
    private int stone_standing_on = -1;

    public Steen(uint id) : base(id) { }

    protected override void Voorbereiden()
    {
        masker = Masker.Blok64;
    }

    public override void BeginStap()
    {
        // -1 means not scanned yet; after one scan the value is kept even when it is 0.
        if (stone_standing_on != -1) return;
        foreach (var st in Room.Alle<Steen>())
        {
            if (st != this &&
                st.z < z &&
                st.x < x + xsize - 1 &&
                st.x + st.xsize > x + 1 &&
                st.y < y + ysize - 1 &&
                st.y + st.ysize > y + 1)
            {
                var nr = (int)(st.z / zsize);
                if (nr >= 0 && nr < stones_under.Length) stones_under[nr] = st;
                stone_under_number++;
            }
        }
        stone_standing_on = stone_under_number;
    }

    public override void Stap()
    {
        if (stone_standing_on > 0)
        {
            if (!(stones_under[stone_standing_on - 1]?.Bestaat ?? false))
            {
                // Steps down at most one level per step; the check below then picks ground from
                // the new slot, or 0.
                stone_standing_on--;
            }
        }
        if (stone_standing_on > 0 && (stones_under[stone_standing_on - 1]?.Bestaat ?? false))
        {
            ground = stones_under[stone_standing_on - 1].z + stones_under[stone_standing_on - 1].zsize;
        }
        else
        {
            ground = 0;
        }
        // Above ground the stone gains 0.5 downward speed per step; at or below ground it snaps to
        // ground and stops.
        if (z > ground) zspeed += -0.5;
        else { zspeed = 0; z = ground; }
        z += zspeed;
        if (strength <= 0) instance_destroy();
    }

    public override void Teken()
    {
        if (blok == null) blok = new Onderdeel(Vorm.Blok, 0, 0, 0, xsize, ysize, zsize, texture);
        blok.Plaats(tekenX, tekenY, tekenZ, 0);
    }

    protected override void Opruimen()
    {
        blok?.Verwijder();
    }
}
