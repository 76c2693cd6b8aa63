/*
 * An upgrade crate that drops from high up, stops at ground height, then bobs while it keeps
 * spinning; subclasses set the colour and the spawn spot. Maak starts the fall, Stap runs the fall
 * and then the bobbing, and Teken builds the crate and its shadow on the first draw.
 */
namespace GDF_shockwave;

public abstract class Upgrade(uint id) : GmObject(id)
{
    public double zspeed, ground, alk, hoek;
    public bool fall;
    protected Urho.Color kleur = Gm.c_blue;
    private Onderdeel kist, schaduw;

    public override NetSoort NetSoort => NetSoort.Nabootsen;

    public override void SchrijfAanmaak(PakketSchrijver w)
    {
        w.Float(z);
        w.Float(zspeed);
        w.Bool(fall);
        w.Float(alk);
        w.Float(hoek);
    }

    public override void LeesAanmaak(PakketLezer r)
    {
        z = r.Float();
        zspeed = r.Float();
        fall = r.Bool();
        alk = r.Float();
        hoek = r.Float();
    }

    protected override void Voorbereiden()
    {
        masker = Masker.Upgrade;
        ground = 6;
    }

    public override void Maak()
    {
        // The crate starts at least 1024 units up and at rest, so it falls from standstill.
        z = 1024 + Gm.random(500);
        zspeed = 0;
        ground = 6;
        alk = 0;
        fall = true;
        hoek = Gm.random(360);
    }

    public void WillekeurigePlek()
    {
        x = 16 + Gm.random(Room.RoomBreedte - 32);
        y = 16 + Gm.random(Room.RoomHoogte - 32);
    }

    public override void Stap()
    {
        if (fall)
        {
            z += zspeed;
            // Gravity applies only above ground, and the crate lands on the first step where z
            // drops below ground (6).
            if (z > ground)
                zspeed -= G.gravitatiekracht;
            if (z < ground)
            {
                fall = false;
                zspeed = 0;
            }
        }
        else
        {
            // After landing, z swings between 2 and 10 around the ground height of 6, one cycle
            // every 2π/0.1, about 63 steps.
            z = ground + Math.Sin(alk) * 4;
            alk += 0.1;
        }
        hoek++;
    }

    public override void Teken()
    {
        if (kist == null)
        {
            kist = new Onderdeel(Vorm.Blok, -4, -4, +0, +4, +4, +8, "bac.png").Kleur(kleur);
            schaduw = new Onderdeel(Vorm.Blok, -4, -4, -1, +4, +4, +1, "tex_laser.png").Kleur(Gm.c_black, 0.5);
        }

        // hoek - 1 is the angle before this step's increment, because Stap always adds 1.
        double tekenHoek = TekenHoek(hoek - 1, hoek);
        
        // The parts span -4..4 around their origin, so the +4 offset makes the crate cover x..x+8
        // and y..y+8.
        kist.Plaats(tekenX + 4, tekenY + 4, tekenZ, tekenHoek);
        schaduw.Plaats(tekenX + 4, tekenY + 4, 0, tekenHoek);
    }

    protected override void Opruimen()
    {
        kist?.Verwijder();
        schaduw?.Verwijder();
    }
}
