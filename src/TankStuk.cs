/*
 * A tank piece that falls and spins until it is far below the floor, drawn as a TankModel without
 * a shadow. Its creation packet carries both its appearance and its motion. The model is built on
 * the first draw. The ICameraDoel properties expose the interpolated draw position and heading, so
 * a camera can follow the falling piece.
 */
namespace GDF_shockwave;

/// <summary>
/// Een van de vloer gevallen tank: valt verder, getekend als tankmodel, tot ver onder de vloer.
/// </summary>
public class TankStuk : GmObject, ICameraDoel
{
    public double zspeed, facing_direction, dir_speed, alk;
    public int type, upgrades_weapon, upgrades_various;

    private TankModel model;
    private double richting0;

    public int texture = 2;
    public int bestuurder = -1;

    public TankStuk(uint id) : base(id) { }

    public bool aim_button_pressed => false;
    public override NetSoort NetSoort => NetSoort.Nabootsen;

    public override void SchrijfAanmaak(PakketSchrijver w)
    {
        // Negative types become 0, and the upgrade counts are clamped to 0..255 so each fits a
        // byte. LeesAanmaak must read the fields in exactly this order.
        w.Byte(type < 0 ? 0 : type);
        w.Byte(texture);
        w.Byte(Math.Max(0, Math.Min(255, upgrades_weapon)));
        w.Byte(Math.Max(0, Math.Min(255, upgrades_various)));
        w.Short(bestuurder);
        w.Float(z);
        w.Float(zspeed);
        w.Float(hspeed);
        w.Float(vspeed);
        w.Float(facing_direction);
        w.Float(dir_speed);
        w.Float(alk);
    }

    public override void LeesAanmaak(PakketLezer r)
    {
        type = r.Byte();
        texture = r.Byte();
        upgrades_weapon = r.Byte();
        upgrades_various = r.Byte();
        bestuurder = r.Short();
        z = r.Float();
        zspeed = r.Float();
        hspeed = r.Float();
        vspeed = r.Float();
        facing_direction = r.Float();
        dir_speed = r.Float();
        alk = r.Float();
        // Setting richting0 to the received heading means the first drawn angle starts from it and
        // not from 0.
        richting0 = facing_direction;
    }

    public override void BeginStap()
    {
        // Stores the heading before Stap changes it, so Teken and TekenRichting can pass both
        // angles to TekenHoek.
        richting0 = facing_direction;
    }

    public override void Stap()
    {
        // Position moves before the fixed gravity of 0.5 is applied. Starting at z 0 with zspeed
        // 0, z after n steps is -0.25·n·(n-1), so the piece is removed at step 64 (z -1008).
        z += zspeed;
        zspeed += -0.5;
        facing_direction += dir_speed;
        if(z < -1000)
        {
            instance_destroy();
        }
    }

    public override void Teken()
    {
        if (model == null)
        {
            model = new TankModel(type < 0 ? 0 : type, texture);
            richting0 = facing_direction;
        }
        // alk is not changed here, so Sin(alk) adds a constant height offset between -1 and 1.
        model.Plaats(tekenX, tekenY, tekenZ + Math.Sin(alk), TekenHoek(richting0, facing_direction), false);
    }

    public double TekenX => tekenX;
    public double TekenY => tekenY;
    public double TekenZ => tekenZ;
    public double TekenRichting => TekenHoek(richting0, facing_direction);

    protected override void Opruimen()
    {
        model?.Verwijder();
    }
}
