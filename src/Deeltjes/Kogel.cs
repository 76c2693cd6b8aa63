/*
 * Implements a projectile fired by a tank and the explosion it leaves behind. Maak picks lifetime
 * alarm[0], speed and explosion kind from the bullet type, and starts it at the shooter's shooting
 * height. zspeed is set to h/alarm[0], so without gravity it reaches z 0 in the same step the
 * alarm runs out. Stap lowers z, leaves trail particles and ends on the ground; Botsing ends it on
 * a tank other than the owner or on a stone, within their vertical span. BijVernietigen then
 * creates an Explosie of kind explosion. The receiving copy, built by LeesAanmaak, runs KlantStap,
 * which hides the model instead of destroying it.
 */
namespace GDF_shockwave;

public class Kogel : GmObject
{
    /// <summary>
    /// h is the launch height; zspeed is subtracted from z each step, so a positive value means
    /// falling.
    /// </summary>
    public double h = -1, zspeed = -1;
    /// <summary>
    /// The shooting tank, which Botsing ignores.
    /// </summary>
    public Tank owner;
    /// <summary>
    /// Explosie kind made on destruction; the default -1 gives the silent one-step kind.
    /// </summary>
    public int explosion = -1;
    public int type = -1;
    public bool use_trail = false;
    public double trail_size_begin;
    public double trail_size_end;
    public int trail_length;
    public Urho.Color trail_color;
    /// <summary>
    /// Added to zspeed each step; at 0 the fall rate stays constant.
    /// </summary>
    public double gravity_z = 0;

    /// <summary>
    /// Visible parts and matching black copies drawn at z 0 as a shadow; both lists are filled
    /// together by Staaf and Bol.
    /// </summary>
    private readonly List<Onderdeel> delen = new();
    private readonly List<Onderdeel> schaduw = new();
    /// <summary>
    /// Set on the receiving side when the lifetime or height runs out; it hides the parts and stops
    /// movement.
    /// </summary>
    private bool verdwenen = false;

    public Kogel(uint id) : base(id) { }

    public override Type[] Botsingen => new[] { typeof(Tank), typeof(Steen) };
    public override NetSoort NetSoort => NetSoort.Nabootsen;

    /// <summary>
    /// The field order must match LeesAanmaak exactly; the remaining alarm[0] is sent so the copy
    /// can count down its own end.
    /// </summary>
    public override void SchrijfAanmaak(PakketSchrijver w)
    {
        w.Byte(type);
        w.Float(z);
        w.Hoek(direction);
        w.Float(speed);
        w.Float(zspeed);
        w.Float(gravity_z);
        w.Short(alarm[0]);
    }

    public override void LeesAanmaak(PakketLezer r)
    {
        type = r.Byte();
        z = r.Float();
        direction = r.Hoek();
        speed = r.Float();
        zspeed = r.Float();
        gravity_z = r.Float();
        alarm[0] = r.Short();
        image_angle = direction;
        // Mask and trail follow from type alone, so they are worked out again here rather than
        // sent.
        if (type >= 4) masker = Masker.KogelSpeciaal;
        SpoorVoorType(type);
    }

    public override void KlantStap()
    {
        // Mirrors the alarm countdown locally; setting it to -1 after reaching 0 keeps it from
        // firing again.
        if (alarm[0] > 0)
        {
            if (--alarm[0] == 0)
            {
                alarm[0] = -1;
                verdwenen = true;
            }
        }
        if (verdwenen) return;
        zspeed += gravity_z;
        z -= zspeed;
        if (use_trail) SpoorDeeltje.Maak(this);
        if (z <= 0) verdwenen = true;
        image_angle = direction;
    }

    /// <summary>
    /// Default mask; Maak and LeesAanmaak replace it with KogelSpeciaal for type 4 and up.
    /// </summary>
    protected override void Voorbereiden()
    {
        masker = Masker.Kogel;
    }

    /// <summary>
    /// Types 0 to 3 fly at 10 or 13, and types 4 to 9 at 32. Type 3 differs from type 1 only in
    /// using explosion 0. The base speed is added to the shooter's own speed.
    /// </summary>
    public static Kogel Maak(Tank eigenaar, int soort)
    {
        var k = eigenaar.Room.Maak<Kogel>(eigenaar.x, eigenaar.y);
        double sp = 0;
        switch (soort)
        {
            case 0:
                k.alarm[0] = 20;
                sp = 10;
                k.explosion = 0;
                break;
            case 1:
                k.alarm[0] = 25;
                sp = 13;
                k.explosion = 1;
                break;
            case 2:
                k.alarm[0] = 30;
                sp = 13;
                k.explosion = 2;
                break;
            case 3:
                k.alarm[0] = 25;
                sp = 13;
                k.explosion = 0;
                break;
            case 4:
                k.alarm[0] = 30;
                sp = 32;
                k.explosion = 3;
                break;
            case 5:
                k.alarm[0] = 30;
                sp = 32;
                k.explosion = 4;
                break;
            case 6:
                k.alarm[0] = 120;
                sp = 32;
                k.explosion = 5;
                break;
            case 7:
                k.alarm[0] = 30;
                sp = 32;
                k.explosion = 6;
                break;
            case 8:
                k.alarm[0] = 30;
                sp = 32;
                k.explosion = 7;
                break;
            case 9:
                k.alarm[0] = 30;
                sp = 32;
                k.explosion = 8;
                break;
        }
        k.SpoorVoorType(soort);
        // Uses the same threshold as LeesAanmaak, so both copies get the same mask.
        if (soort >= 4) k.masker = Masker.KogelSpeciaal;
        k.direction = eigenaar.facing_direction;
        k.speed = sp + eigenaar.speed;
        k.image_angle = k.direction;
        k.h = eigenaar.z + eigenaar.shootingheight;
        k.z = k.h;
        // tz0 and tz1 are set to the start z, as SpoorDeeltje.Maak does for its particles.
        k.tz0 = k.tz1 = k.z;
        // For example, h 30 with alarm 20 falls 1.5 per step and reaches z 0 on step 20, the same
        // step the alarm fires.
        k.zspeed = k.h / k.alarm[0];
        k.owner = eigenaar;
        k.type = soort;
        return k;
    }

    /// <summary>
    /// Only types 7, 8 and 9 leave a trail. Type 9, for example, shrinks from size 32 to 0 over 20
    /// steps, in black.
    /// </summary>
    private void SpoorVoorType(int soort)
    {
        switch (soort)
        {
            default: return;
            case 7: Spoor(8, 8, 10, Gm.c_red); break;
            case 8: Spoor(14, 32, 10, Gm.c_blue); break;
            case 9: Spoor(32, 0, 20, Gm.c_black); break;
        }
    }

    private void Spoor(double begin, double eind, int lengte, Urho.Color kleur)
    {
        use_trail = true;
        trail_size_begin = begin;
        trail_size_end = eind;
        trail_length = lengte;
        trail_color = kleur;
    }

    public override void Alarm(int nummer)
    {
        if (nummer == 0) instance_destroy();
    }

    /// <summary>
    /// Ending at z 0 or below still triggers the explosion through BijVernietigen.
    /// </summary>
    public override void Stap()
    {
        zspeed += gravity_z;
        z -= zspeed;
        if (use_trail) SpoorDeeltje.Maak(this);
        if (z <= 0) instance_destroy();
        image_angle = direction;
    }

    public override void Botsing(GmObject other)
    {
        if (other is Tank t)
        {
            // A tank is hit only when z lies between its base and base plus height, so a bullet
            // passing over or under it flies on.
            if (t != owner && z >= t.z && z <= t.z + t.height)
            {
                instance_destroy();
            }
        }
        else if (other is Steen s)
        {
            if (z >= s.z && z <= s.z + s.zsize)
            {
                // Stones start at strength 10, so two hits bring one to 0, after which Steen.Stap
                // destroys it.
                s.strength -= 5;
                instance_destroy();
            }
        }
    }

    public override void BijVernietigen()
    {
        Explosie.Maak(Room, x, y, explosion);
    }

    /// <summary>
    /// The model is built on first draw. The shadow shows only while the bullet overlaps a Vloer,
    /// and is placed at z 0 with the same angle.
    /// </summary>
    public override void Teken()
    {
        if (delen.Count == 0)
        {
            MaakModel();
        }
        var schaduwaan = place_meeting(x, y, typeof(Vloer));
        var tekenHoek = TekenHoek(direction, direction);
        foreach (var deel in delen)
        {
            deel.Zichtbaar = !verdwenen;
            deel.Plaats(tekenX, tekenY, tekenZ, tekenHoek);
        }
        foreach (var schdeel in schaduw)
        {
            schdeel.Zichtbaar = schaduwaan && !verdwenen;
            schdeel.Plaats(tekenX, tekenY, 0, tekenHoek);
        }
    }

    /// <summary>
    /// Type 9 and any unlisted type add no parts; delen then stays empty and this runs again on
    /// each Teken, while type 9 shows only its trail.
    /// </summary>
    private void MaakModel()
    {
        switch (type)
        {
            default: return;
            case 0:
            case 3:
                Staaf(-15.5, 15.5, 1.5, "tex_laser.png", Gm.c_white);
                break;
            case 1:
                Staaf(-15.5, 15.5, 0.5, "tex_laser.png", Gm.c_white);
                Staaf(-15.5, -10.5, 1.5, "tex_laser.png", Gm.c_white);
                break;
            case 2:
                Staaf(-15.5, 15.5, 1.5, "tex_laser.png", Gm.c_white);
                Staaf(-15.5, -10.5, 4.5, "tex_laser.png", Gm.c_white);
                break;
            case 4:
                Staaf(-15.5, 15.5, 4, "tex_laser.png", Gm.c_yellow);
                break;
            case 5:
                Staaf(-15.5, 15.5, 4, "tex_laser.png", Gm.c_green);
                break;
            case 6:
                Bol(2, "tex_laser.png", Gm.c_white, 1, 1);
                Bol(4, "tex_laser.png", Gm.c_white, 0.5, 0.25);
                break;
            case 7:
                Bol(4, "back5.png", Gm.c_white, 1, 0.5);
                break;
            case 8:
                Bol(2, "tex_laser.png", Gm.c_blue, 1, 0.5);
                Bol(7, "tex_laser.png", Gm.c_blue, 0.5, 0.25);
                break;
        }
    }

    /// <summary>
    /// Lying cylinder from van to tot along the bullet's length with radius straal. Type 1, for
    /// example, combines a thin full-length rod with a thicker rear piece from -15.5 to -10.5.
    /// </summary>
    private void Staaf(double van, double tot, double straal, string tex, Urho.Color kleur)
    {
        var d = new Onderdeel(Vorm.Cilinder, van, -straal, -straal, tot, straal, straal, tex)
            .Kleur(kleur, 1);
        d.Liggend = true;
        delen.Add(d);
        var s = new Onderdeel(Vorm.Cilinder, van, -straal, -straal, tot, straal, straal, tex)
            .Kleur(Gm.c_black, 0.5);
        s.Liggend = true;
        schaduw.Add(s);
    }

    /// <summary>
    /// Sphere of radius straal, plus a black shadow copy with its own alpha.
    /// </summary>
    private void Bol(double straal, string tex, Urho.Color kleur, double alpha, double schaduwAlpha)
    {
        delen.Add(new Onderdeel(Vorm.Bol, -straal, -straal, -straal, straal, straal, straal, tex)
            .Kleur(kleur, alpha));
        schaduw.Add(new Onderdeel(Vorm.Bol, -straal, -straal, -straal, straal, straal, straal, tex)
            .Kleur(Gm.c_black, schaduwAlpha));
    }

    /// <summary>
    /// Both lists are released, because each part in delen has a counterpart in schaduw.
    /// </summary>
    protected override void Opruimen()
    {
        foreach (var deel in delen) deel.Verwijder();
        foreach (var schdeel in schaduw) schdeel.Verwijder();
    }
}
