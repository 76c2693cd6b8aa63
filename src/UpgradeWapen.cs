/*
 * Four crate variants: red ones for weapons and yellow ones for power. The two without Vast pick a
 * random spot when made, while the Vast ones keep the position they already have.
 */
namespace GDF_shockwave;

public class UpgradeWapen(uint id) : Upgrade(id)
{
    protected override void Voorbereiden()
    {
        // The base runs first, so the mask and ground are set before the colour is overridden.
        base.Voorbereiden();
        kleur = Gm.c_red;
    }

    public override void Maak()
    {
        base.Maak();
        // Placed after base.Maak, at least 16 units inside each room edge.
        WillekeurigePlek();
    }
}

public class UpgradePower(uint id) : Upgrade(id)
{
    protected override void Voorbereiden()
    {
        base.Voorbereiden();
        kleur = Gm.c_yellow;
    }

    public override void Maak()
    {
        base.Maak();
        WillekeurigePlek();
    }
}

public class UpgradeWapenVast(uint id) : Upgrade(id)
{
    protected override void Voorbereiden()
    {
        base.Voorbereiden();
        kleur = Gm.c_red;
    }
}

public class UpgradePowerVast(uint id) : Upgrade(id)
{
    protected override void Voorbereiden()
    {
        base.Voorbereiden();
        kleur = Gm.c_yellow;
    }
}
