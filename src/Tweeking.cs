/*
 * Lets the player set tank type, colour and stability, with Up/Down to pick a row and Left/Right
 * to change it, and saves progress after each change. Enter configures the room for the current
 * campaign level, and Escape goes back to Briefing.
 */
using Urho;

namespace GDF_shockwave;

/// <summary>
/// Voor de laatste campagnelevels (16-18): kies tanktype, kleur en stabiliteit.
/// </summary>
public class Tweeking : SpelRoom
{
    int choise;
    Scherm scherm;

    protected override void Start()
    {
        GDF.Game.Title = "Shockwave";
        RemoveGrid();
        BackgroundColor = Color.Black;
        UIHeight = 768;
        scherm = new Scherm(this);
        scherm.OffsetX = (UIWidth - 1024) / 2;
        Geluid.play_music(3);
    }

    protected override void Stap()
    {
        // Up is -1 modulo 3, so from row 0 it goes to 2.
        if (keyboard_check_pressed(Key.Up)) choise = (choise + 2) % 3;
        if (keyboard_check_pressed(Key.Down)) choise = (choise + 1) % 3;

        int d = 0;
        if (keyboard_check_pressed(Key.Left)) d = -1;
        if (keyboard_check_pressed(Key.Right)) d = 1;
        if (d != 0)
        {
            // Tank type wraps through 0..3: 3 plus Right gives 0.
            if (choise == 0) G.tuning_selectedtank = (G.tuning_selectedtank + d + 4) % 4;
            // Colour wraps through 1..12: 12 plus Right gives 24 % 12 + 1 = 1, and 1 plus Left
            // gives 11 % 12 + 1 = 12.
            if (choise == 1) G.tuning_selectedcolor = (G.tuning_selectedcolor + d + 11) % 12 + 1;
            // Stability is clamped to 0.1..1 and rounded to one decimal, so repeated 0.1 steps
            // stay on tenths: 0.7 + 0.1 is 0.7999999999999999 before rounding.
            if (choise == 2)
                G.tuning_selectedstability = Math.Round(Math.Max(0.1, Math.Min(1, G.tuning_selectedstability + d * 0.1)), 1);
            G.BewaarVoortgang();
        }

        if (keyboard_check_pressed(Key.Return))
        {
            Spelconfiguratie.scr_configure_Room(0, 0, 0, G.currentCampaignLevel);
            // The return keeps Escape from being handled in the same step.
            return;
        }
        if (keyboard_check_pressed(Key.Escape))
            GDF.Game.GotoRoom(typeof(Briefing));
    }

    protected override void Teken()
    {
        Scherm s = scherm;
        MenuTekenen.DrawMenuSurrounding(s, "TUNING");
        MenuTekenen.DrawButton(s, "k1", 192, 150, choise == 0, 1, "TYPE", Menu.tanks[G.tuning_selectedtank], "selectbutton", 250, 100);
        MenuTekenen.DrawButton(s, "k2", 192, 263, choise == 1, 1, "COLOR", G.tuning_selectedcolor.ToString(), "selectbutton", 250, 100);
        // The invariant culture makes the stability print with a point, such as 0.8.
        MenuTekenen.DrawButton(s, "k3", 192, 376, choise == 2, 1, "STABILITY", G.tuning_selectedstability.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture), "selectbutton", 250, 100);
        // Tank types 0..3 map to back_tank1.png through back_tank4.png, and the image's left edge
        // is at 1024 - 162 - 394 = 468.
        s.Plaatje("tankplaatje", "back_tank" + (G.tuning_selectedtank + 1) + ".png", 1024 - 162 - 394, 198, 394, 435, Gm.c_white, 1, 5);
        s.Tekst("uitleg", "Enter = start level      Esc = briefing", 512, 700, 14, MenuTekenen.Lichtgroen, 1, true, 6);
        s.Einde();
    }
}
