/*
 * Builds a fixed wall as a 4-unit-thick block with a thin strip hanging below it, and sends only
 * its orientation and length when created over the network. Zet sets the collision mask and pins
 * both parts in place. Each step removes the wall if border settings switch off its orientation or
 * if it lies wholly outside the room.
 */
namespace GDF_shockwave;

/// <summary>
/// Dit is een muur. 
/// </summary>
public class Muur(uint id) : GmObject(id)
{
    public bool horizontaal;
    private double breedte, hoogte;
    private Onderdeel blok, rok;

    /// <summary>
    /// Muren zijn niet dynamisch: zij vormen de basisarchitectuur.
    /// </summary>
    public override NetSoort NetSoort => NetSoort.Stil;

    /// <summary>
    /// Only the orientation and the long side are sent; Zet restores the fixed thickness of 4 on
    /// the receiving side.
    /// </summary>
    public override void SchrijfAanmaak(PakketSchrijver w)
    {
        w.Bool(horizontaal);
        w.Float(horizontaal ? breedte : hoogte);
    }

    public override void LeesAanmaak(PakketLezer r)
    {
        // Reads the bool before the length, in the same order SchrijfAanmaak writes them.
        Zet(r.Bool(), r.Float());
    }

    public void Zet(bool horizontaal, double lengte)
    {
        this.horizontaal = horizontaal;

        // Example: Zet(true, 128) gives breedte 128 and hoogte 4, while Zet(false, 64) gives 4 by
        // 64.
        breedte = horizontaal ? lengte : 4;
        hoogte = horizontaal ? 4 : lengte;

        masker = Masker.Rechthoek(breedte, hoogte);
        blok = new Onderdeel(Vorm.Blok, 0, 0, 0, breedte, hoogte, 4, "back4.png").Onverlicht();
        blok.Plaats(x, y, 0, 0);
        blok.Vastzetten();

        if (horizontaal)
        {
            // The strip spans z -24 to 0 and is 0.5 thick across the wall.
            rok = new Onderdeel(Vorm.Blok, 0, 0, -24, breedte, 0.5, 0, "_background66.png").Onverlicht();
        }
        else
        {
            rok = new Onderdeel(Vorm.Blok, 0, 0, -24, 0.5, hoogte, 0, "_background66.png").Onverlicht();
        }
        rok.Plaats(x, y, 0, 0);
        rok.Vastzetten();
    }

    public override void Stap()
    {
        // && binds tighter than ||, so each flag removes only walls of its own orientation.
        if (horizontaal && G.withoutHBorders || !horizontaal && G.withoutVBorders)
            instance_destroy();

        //muurtjes die buiten de room liggen ruimen we op
        if (x + breedte <= 0 || y + hoogte <= 0 || x >= Room.RoomBreedte || y >= Room.RoomHoogte)
            instance_destroy();
    }

    protected override void Opruimen()
    {
        blok?.Verwijder();
        rok?.Verwijder();
    }
}
