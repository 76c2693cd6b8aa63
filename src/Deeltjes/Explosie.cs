/*
 * Builds one explosion of a chosen kind and makes it push nearby tanks and draw itself.
 * Configureer turns the kind into a duration, radius, push strengths and colour, and returns a
 * sound range. Both ways of creating an explosion call it first: Maak when it is made locally, and
 * LeesAanmaak when it comes from a packet written by SchrijfAanmaak. Each then plays the explosion
 * sound for kinds 0 and up, using the distance to the level camera. Stap and KlantStap count alk
 * up to length, but only Stap pushes tanks. Teken draws a growing, fading sphere, or two cones for
 * kind 5, and Opruimen releases whatever parts were drawn.
 */
namespace GDF_shockwave;

public class Explosie : GmObject
{
    /// <summary>
    /// Step counter, raised once per Stap or KlantStap; once it exceeds length the instance is
    /// destroyed, so kind 0 (length 4) lasts until alk reaches 5.
    /// </summary>
    public int alk;
    /// <summary>
    /// These -1 defaults are overwritten by Configureer for kinds -1 to 8; for any other kind no
    /// case matches and they stay -1, while type is still set.
    /// </summary>
    public int length = -1;
    public int type = -1;
    public double hstrength = -1;
    public double vstrength = -1;
    /// <summary>
    /// Only kind 1 changes this (to 0.25, a flattened sphere); every other kind keeps 1.
    /// </summary>
    public double heightscale = 1;
    public double radius = -1;
    public Urho.Color color = Gm.c_white;

    /// <summary>
    /// Drawing parts, created lazily in Teken or TekenKegels and released in Opruimen; they stay
    /// null if never drawn.
    /// </summary>
    private Onderdeel bol;
    private Onderdeel kegel1;
    private Onderdeel kegel2;

    public Explosie(uint id) : base(id) { }

    public override NetSoort NetSoort => NetSoort.Nabootsen;
    public override bool NetWegMelden => false;

    public override void SchrijfAanmaak(PakketSchrijver w)
    {
        // The kind is shifted up by one so that kind -1 goes out as 0; LeesAanmaak subtracts the
        // one back and reads the fields in the same order.
        w.Byte(type + 1);
        w.Byte(alk);
    }

    public override void LeesAanmaak(PakketLezer r)
    {
        // Configureer runs before alk is read and also sets type, which the sound check below
        // depends on; kind -1 returns range 0 and skips the sound.
        var bereik = Configureer(r.Byte() - 1);
        alk = r.Byte();
        if (type >= 0 && Room is Level lvl)
        {
            var afstand = Gm.point_distance(x, y, lvl.CameraX, lvl.CameraY);
            Geluid.play_explosion(type, bereik, afstand);
        }
    }

    public override void KlantStap()
    {
        // Only counts and ends the instance; the tank push in Stap does not run on this path.
        alk++;
        if (alk > length) instance_destroy();
    }

    /// <summary>
    /// With alk 2 and T 0.5 this gives 1.5; Teken clamps it to 0..length.
    /// </summary>
    private double Voortgang => (alk - 1) + T;

    public static Explosie Maak(SpelRoom room, double x, double y, int soort)
    {
        var exp = room.Maak<Explosie>(x, y);
        var bereik = exp.Configureer(soort);
        if (soort >= 0 && room is Level lvl)
        {
            var afstand = Gm.point_distance(x, y, lvl.CameraX, lvl.CameraY);
            Geluid.play_explosion(soort, bereik, afstand);
        }
        return exp;
    }

    /// <summary>
    /// Returns the sound range, which stays 0 for kind -1. For example, kind 3 lasts 6 steps,
    /// reaches radius 164, pushes 2 sideways and 5 up, is red and has range 1400.
    /// </summary>
    private double Configureer(int soort)
    {
        double bereik = 0;
        switch (soort)
        {
            case -1:
                length = 1;
                radius = 50;
                hstrength = 0;
                vstrength = 0;
                color = Gm.c_white;
                break;
            case 0:
                length = 4;
                radius = 64;
                hstrength = 2;
                vstrength = 4;
                color = Gm.c_white;
                bereik = 1000;
                break;
            case 1:
                length = 2;
                radius = 64;
                heightscale = 0.25;
                hstrength = 2.5;
                vstrength = 5;
                color = Gm.c_white;
                bereik = 1000;
                break;
            case 2:
                length = 4;
                radius = 82;
                hstrength = 3;
                vstrength = 5;
                color = Gm.c_white;
                bereik = 1300;
                break;
            case 3:
                length = 6;
                radius = 164;
                hstrength = 2;
                vstrength = 5;
                color = Gm.c_red;
                bereik = 1400;
                break;
            case 4:
                length = 6;
                radius = 164;
                hstrength = 2.5;
                vstrength = 5.7;
                color = Gm.c_yellow;
                bereik = 1500;
                break;
            case 5:
                length = 2;
                radius = 164;
                hstrength = 6;
                vstrength = 20;
                color = Gm.c_purple;
                bereik = 1800;
                break;
            case 6:
                length = 10;
                radius = 300;
                hstrength = 2;
                vstrength = 6;
                color = Gm.c_red;
                bereik = 2000;
                break;
            case 7:
                length = 7;
                radius = 400;
                hstrength = 3.5;
                vstrength = 8.5;
                color = Gm.c_blue;
                bereik = 2200;
                break;
            case 8:
                length = 8;
                radius = 400;
                hstrength = 4;
                vstrength = 10;
                color = Gm.c_black;
                bereik = 2600;
                break;
        }
        this.type = soort;
        return bereik;
    }

    /// <summary>
    /// Counts down the life and gives every tank in range a horizontal push away from the centre
    /// plus an upward zspeed change. Tanks at or above height radius, or at horizontal distance
    /// 2*radius or more, are skipped.
    /// </summary>
    public override void Stap()
    {
        alk++;
        if (alk > length) instance_destroy();
        foreach (var tank in Room.Alle<Tank>())
        {
            if (tank.z >= radius) continue;
            var d = Gm.point_distance(x, y, tank.x, tank.y);
            if (d >= radius * 2) continue;
            // Clamped so a tank at the very centre still has a nonzero horizontal share; with
            // radius 64 the floor is 6.4.
            if (d < radius / 10) d = radius / 10;
            // Effective height of the tank: 7 plus its z plus a third of its height. Together with
            // d it splits the force, where dist is the horizontal share and tdist the vertical
            // share, and the two always add to 1.
            var ztank = 7 + tank.z + tank.height / 3;
            var dist = d / (ztank + d);
            var tdist = ztank / (ztank + d);
            // The horizontal falloff is full (capped at 1) up to two thirds of 2*radius, then
            // drops linearly to 0 at 2*radius; dvert does the same using the tank's effective
            // height.
            var dhori = 1.5 * (1 - (d / (radius * 2)));
            if (dhori > 1) dhori = 1;
            var dvert = 1.5 * (1 - (ztank / (radius * 2)));
            if (dvert > 1) dvert = 1;
            // Worked example for kind 0 (radius 64, hstrength 2, vstrength 4), with a tank at d
            // 32, z 0 and height 30. ztank is 17, dist is 32/49 ≈ 0.65 and tdist ≈ 0.35, and both
            // falloffs cap at 1. The push is then strength ≈ 1.31 and stz ≈ 1.39.
            var strength = hstrength * dist * dhori * dhori;
            var dir = Gm.point_direction(x, y, tank.x, tank.y);
            var stz = vstrength * tdist * dvert;
            tank.motion_add(dir, strength);
            // The upward change is scaled by the tank's z_up before being added to zspeed.
            tank.zspeed += tank.z_up * stz;
        }
    }

    /// <summary>
    /// The sphere's radius grows from 0.01 to radius while its opacity falls from 1 to 0. For
    /// example, with length 4 and progress 2, sc is 0.5, so a radius-64 sphere is drawn at 32 with
    /// alpha 0.5.
    /// </summary>
    public override void Teken()
    {
        var alk0 = Math.Min(length, Math.Max(0, Voortgang));
        if (type == 5) // speciaal met kegels
        {
            TekenKegels();
            return;
        }
        if (bol == null) bol = new Onderdeel(Vorm.Bol, -1, -1, -1, 1, 1, 1, "tex_explode.png");
        var sc = 1.0 / length * alk0;
        var rnow = Math.Max(0.01, sc * radius);
        // heightscale squashes only the vertical extent.
        bol.Zet(-rnow, -rnow, -rnow * heightscale, rnow, rnow, rnow * heightscale);
        bol.Kleur(color, 1 - sc);
        bol.Plaats(x, y, 0, 0);
    }

    /// <summary>
    /// The cones use fixed sizes, not radius. From alk 1 they are stretched to heights of 24000 and
    /// 32000, and they are shown only while alk is at most 1.
    /// </summary>
    private void TekenKegels()
    {
        if (kegel1 == null)
        {
            kegel1 = new Onderdeel(Vorm.Kegel, -128, -128, 0, 128, 128, 24, "tex_explode.png")
                .Kleur(color, 0.3);
            kegel2 = new Onderdeel(Vorm.Kegel, -164, -164, 0, 164, 164, 32, "tex_explode.png")
                .Kleur(color, 0.3);
        }
        if (alk >= 1)
        {
            kegel1.Zet(-128, -128, 0, 128, 128, 24000);
            kegel2.Zet(-164, -164, 0, 164, 164, 32000);
        }
        kegel1.Zichtbaar = kegel2.Zichtbaar = alk <= 1;
        kegel1.Plaats(x, y, 0, 0);
        kegel2.Plaats(x, y, 0, 0);
    }

    protected override void Opruimen()
    {
        // Null-conditional calls, because each part exists only if its Teken path has run.
        bol?.Verwijder();
        kegel1?.Verwijder();
        kegel2?.Verwijder();
    }
}
