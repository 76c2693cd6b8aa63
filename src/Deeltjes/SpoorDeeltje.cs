/*
 * Draws one fading trail sphere that a Kogel leaves behind each step. Maak copies the bullet's
 * trail size, length and colour. Stap counts length down to 0, and Teken moves the size from
 * size_begin to size_end while the opacity drops from 1 to 0.
 */
namespace GDF_shockwave;

public class SpoorDeeltje : GmObject
{
    public double size_begin;
    public double size_end;
    public int length, lengthbegin;
    private Urho.Color color;
    private Onderdeel bol;

    public SpoorDeeltje(uint id) : base(id) { }

    public static void Maak(Kogel k)
    {
        // pas gedrag aan aan dat van de kogel
        if (k.Gedrag == Gedrag.Nabootsen)
        {
            // Set before Room.Maak is called, so the value is in place when the particle is
            // created.
            k.Room.nieuwGedrag = Gedrag.Nabootsen;
        }
        var spoor = k.Room.Maak<SpoorDeeltje>(k.x, k.y);
        spoor.z = k.z;
        spoor.tz0 = spoor.tz1 = spoor.z;
        spoor.size_begin = k.trail_size_begin;
        spoor.size_end = k.trail_size_end;
        spoor.length = k.trail_length;
        spoor.lengthbegin = k.trail_length;
        spoor.color = k.trail_color;
        if (spoor.Gedrag == Gedrag.Nabootsen) spoor.NetBegin(k.simStap);
    }

    public override void Stap()
    {
        length--;
        if (length == 0) instance_destroy();
    }

    public override void Teken()
    {
        // Nothing is drawn for a zero trail length, which also avoids dividing by lengthbegin.
        if (lengthbegin <= 0) return;
        if (bol == null) bol = new Onderdeel(Vorm.Bol, -0.5, -0.5, -0.5, 0.5, 0.5, 0.5, "tex_white.png");
        var l = Math.Max(0, length - T);
        // With begin 32, end 0, lengthbegin 20 and l 10, sc is 16, so the radius is 8 and alpha
        // 0.5.
        var sc = size_begin + (size_end - size_begin) * (1 - l / lengthbegin);
        var rnow = Math.Max(0.01, sc / 2);
        bol.Zet(-rnow, -rnow, -rnow, rnow, rnow, rnow);
        bol.Kleur(color, l / lengthbegin);
        bol.Plaats(tekenX, tekenY, tekenZ, 0);
    }

    protected override void Opruimen()
    {
        bol?.Verwijder();
    }
}
