/*
 * A fixed square floor tile whose side length is sent on creation. Zet builds its mask and an
 * unlit slab whose texture tiles once per 128 units.
 */
namespace GDF_shockwave;

public class Vloer(uint id) : GmObject(id)
{
    public double breedte = 128;
    private Onderdeel vlak;

    /// <summary>
    /// Een vloeronderdeel is niet-interactief.
    /// </summary>
    public override NetSoort NetSoort => NetSoort.Stil;

    public override void SchrijfAanmaak(PakketSchrijver w)
    {
        w.Float(breedte);
    }

    public override void LeesAanmaak(PakketLezer r)
    {
        Zet(r.Float());
    }

    public void Zet(double breedte)
    {
        this.breedte = breedte;
        masker = Masker.Rechthoek(breedte, breedte);
        // The slab spans z -1 to 0. Example: breedte 256 gives a repeat of 2 in each direction, so
        // the texture keeps the scale of a 128-wide tile.
        vlak = new Onderdeel(Vorm.Blok, 0, 0, -1, breedte, breedte, 0, G.floortexture,
            (float)(breedte / 128), (float)(breedte / 128)).Onverlicht();
        vlak.Plaats(x, y, 0, 0);
        vlak.Vastzetten();
    }

    protected override void Opruimen()
    {
        vlak?.Verwijder();
    }
}
