/*
 * Assembles a tank from blocks and cylinders in local coordinates, plus separate shadow blocks.
 * The constructor picks a tint and texture from the paint number, then adds the parts of one of
 * four body types. Plaats moves every part to a world position and heading, and Verwijder removes
 * every part.
 */
using Urho;

namespace GDF_shockwave;

/// <summary>
/// Builds a "tank" out of multiple parts, with a shadow underneath.
/// </summary>
public class TankModel
{
    /// <summary>
    /// delen holds the body parts, which are placed at the tank's height; schaduw holds the shadow
    /// blocks, which are placed at ground level instead.
    /// </summary>
    readonly List<Onderdeel> delen = [], schaduw = [];

    /// <summary>
    /// Body parts follow x, y, z and turn by richting, while shadows ignore z and stay at 0, so a
    /// tank above the floor still casts its shadow on the floor.
    /// </summary>
    public void Plaats(double x, double y, double z, double richting, bool schaduwZichtbaar)
    {
        foreach (Onderdeel o in delen)
        {
            o.Plaats(x, y, z, richting);
        }

        foreach (Onderdeel o in schaduw)
        {
            o.Zichtbaar = schaduwZichtbaar;
            // A hidden shadow is not moved, so it keeps its old position until it is shown and
            // placed again.
            if (schaduwZichtbaar)
            {
                o.Plaats(x, y, 0, richting);
            }
        }
    }
    public void Verwijder()
    {
        foreach (Onderdeel o in delen)
        {
            o.Verwijder();
        }
        foreach (Onderdeel o in schaduw)
        {
            o.Verwijder();
        }
    }

    /// <summary>
    /// Adds a block between the corners (x1,y1,z1) and (x2,y2,z2), tinted white unless a colour is
    /// given, with herhaal passed on unchanged. The part is returned so a caller can adjust it, as
    /// type 1 does with ExtraHoek.
    /// </summary>
    private Onderdeel Blok(double x1, double y1, double z1, double x2, double y2, double z2,
        string tex, Urho.Color? kleur = null, float herhaal = 1f)
    {
        var result = new Onderdeel(Vorm.Blok, x1, y1, z1, x2, y2, z2, tex, herhaal).Kleur(kleur ?? Gm.c_white);
        delen.Add(result);
        return result;
    }
    /// <summary>
    /// Unlike Blok, a cylinder always takes an explicit tint and returns nothing.
    /// </summary>
    private void Cilinder(double x1, double y1, double z1, double x2, double y2, double z2,
        string tex, Urho.Color kleur)
    {
        delen.Add(new Onderdeel(Vorm.Cilinder, x1, y1, z1, x2, y2, z2, tex).Kleur(kleur));
    }
    /// <summary>
    /// Each shadow is a thin block from z -0.3 to 0.3, half-transparent and unlit, and goes into
    /// schaduw rather than delen.
    /// </summary>
    private void Schaduw(double x1, double y1, double x2, double y2)
    {
        schaduw.Add(new Onderdeel(Vorm.Blok, x1, y1, -0.3, x2, y2, 0.3, "background22.png")
            .Kleur(Gm.c_white, 0.5).Onverlicht());
    }

    /// <param name="type"> The sort of tank that should be made. </param>
    /// <param name="textuur"> The paint color of the tank. 2 is yellow, 1 is green, 3 is aqua. </param>
    public TankModel(int type, int textuur)
    {
        // Kleur van de opbouw van de tank:
        Urho.Color kleur = Gm.c_yellow;
        // Nummer van de textuur
        int textuurNummer = 1;
        // Numbers 1 and 2 are swapped: 1 gives green with texture 2, and 2 gives yellow with
        // texture 1. Numbers 3 to 12 keep their own texture number, and the tints repeat in a
        // cycle of six from 7 onward. Any other number keeps the defaults above, yellow with
        // texture 1.
        switch (textuur)
        {
            case 2: kleur = Gm.c_yellow; textuurNummer = 1; break;
            case 1: kleur = Gm.c_green; textuurNummer = 2; break;
            case 3: kleur = Gm.c_aqua; textuurNummer = 3; break;
            case 4: kleur = Gm.c_blue; textuurNummer = 4; break;
            case 5: kleur = Gm.c_purple; textuurNummer = 5; break;
            case 6: kleur = Gm.c_red; textuurNummer = 6; break;
            case 7: kleur = Gm.c_yellow; textuurNummer = 7; break;
            case 8: kleur = Gm.c_green; textuurNummer = 8; break;
            case 9: kleur = Gm.c_aqua; textuurNummer = 9; break;
            case 10: kleur = Gm.c_blue; textuurNummer = 10; break;
            case 11: kleur = Gm.c_purple; textuurNummer = 11; break;
            case 12: kleur = Gm.c_red; textuurNummer = 12; break;
        }
        // Example: textuur 5 gives tex_tank_color5.png, with purple on the parts that take kleur.
        string t = "tex_tank_color" + textuurNummer + ".png";

        // Each type first adds a shadow that matches its hull footprint. A type outside 0 to 3
        // adds no parts at all, so Plaats and Verwijder then have nothing to act on.
        switch (type)
        {
            case 0:
                Schaduw(-16, -16, 16, 16);

                Blok(-16, -16, 2, 16, 16, 8, t);                   // romp
                Cilinder(-10, -10, 7.9, 10, 10, 12, t, kleur); // wielkanaal
                // The z values 7.9 and 12.01 overlap the hull top (8) and the channel top (12) by
                // a small margin, so these faces do not share a plane with them.
                Blok(-13, -10, 7.9, 0, 10, 12.01, t, kleur);    // dekgebied

                // The barrel reaches x 18, past the hull edge at 16, on the +x side.
                Blok(18, -2, 9, 0, 2, 11, "background22.png"); // kanon

                Blok(-18, -14, 3, 0, -6, 7, "bac.png"); // wiel links
                Blok(-18, 14, 3, 0, 6, 7, "bac.png"); // wiel rechts
                break;
            case 1:
                Schaduw(-20, -14, 20, 14);

                Blok(-20, -14, 2, 20, 14, 10, t);
                Blok(24, -2, 12, 0, 2, 14, "background22.png");

                Blok(-22, -12, 3, 0, -2, 8, "bac.png"); // wiel links
                Blok(-22, 12, 3, 0, 2, 8, "bac.png"); // wiel rechts
                // Only this part passes 2f as herhaal; every other part uses 1.
                Blok(0, -12, 4, 20.5, 12, 8, "background99.png", kleur, 2f);

                // This turret block is the only part given an extra angle.
                Blok(-14, -14, 9.9, 6, 6, 16, t, kleur).ExtraHoek = 45;
                break;
            case 2:
                Schaduw(-16, -14, 16, 14);

                Blok(-16, -14, 2, 16, 14, 6, t);
                Cilinder(-14, -12, 5.9, -5, -3, 10, t, kleur);
                Cilinder(-14, 12, 5.9, -5, 3, 10, t, kleur);
                Blok(-14, -7.5, 5.9, -5, 7.5, 10.01, t, kleur);    // dekgebied
                
                Blok(0, -12, 5.9, 14, -5, 6.1, "background99.png", kleur);
                Blok(0, 12, 5.9, 14, 5, 6.1, "background99.png", kleur);
                // The barrel runs from x -13 through the deck to x 24.
                Blok(24, -2.5, 7, -13, 2.5, 9, "background22.png");

                Blok(-18, -12, 3, 0, -2, 5, "bac.png"); // wiel links
                Blok(-18, 12, 3, 0, 2, 5, "bac.png"); // wiel rechts
                break;
            case 3:
                Schaduw(-24, -16, 24, 16);
                
                Blok(-24, -16, 2, 24, 16, 12, t); // romp
                Blok(-22, -14, 11.9, 10, 14, 16, t, kleur); // dekgebied
                Blok(-24, -16, 12, -10, 16, 19, "background99.png", kleur);

                Blok(-22, -2, 16, 30, 2, 18, "background22.png");     // kanon
                // Two posts rise to z 19 near the front. Three bars at z 19 to 21 join them and
                // run back to x -22, forming an open frame above the deck.
                Blok(20, -12, 10, 22, -14, 19, "background22.png");
                Blok(20, 12, 10, 22, 14, 19, "background22.png");
                Blok(-22, -14, 19, 22, -12, 21, "background22.png");
                Blok(-22, 14, 19, 22, 12, 21, "background22.png");
                Blok(-22, -12, 19, -20, 12, 21, "background22.png");

                Blok(-26, -14, 4, 0, -2, 10, "bac.png"); // wiel links
                Blok(-26, 14, 4, 0, 2, 10, "bac.png"); // wiel rechts
                break;
        }
    }
}
