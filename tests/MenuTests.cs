/*
 * In one run, walks the menu pages and quits with Escape Y. A restart then checks that the music
 * setting is kept, and explosions are played straight through Geluid to check the volume per
 * distance.
 */
namespace Shockwave.Tests;

public class MenuTests
{
    [Fact]
    public void MenuPaginasKeuzesEnAfsluiten()
    {
        Programma.NieuweSave();
        var uit = Programma.Speel(Array.Empty<string>(), [(2, "?"),
            .. Programma.Toetsen("Down Right Down Right ?"),   // tanktype B, muziek uit
            .. Programma.Toetsen("Up Up Right Down Right Right Down Right ?"),   // MAP SETTINGS: HUGE, MANY
            .. Programma.Toetsen("Up Up Right Right Right Down Right ?"),   // QUICK GAME: QUICKY
            .. Programma.Toetsen("Escape N ?"),
            .. Programma.Toetsen("Escape Y")]);
        // No Skip here: piece 0 is the text before the first header, so piece 1 is the first "?"
        // screen.
        var schermen = uit.Split("== room");
        Assert.Contains("TANK SETTINGS", schermen[1]);
        Assert.Contains("B", schermen[2]);
        Assert.Contains("OFF", schermen[2]);
        Assert.Contains("music: \n", schermen[2].Replace("\r", ""));
        Assert.Contains("HUGE", schermen[3]);
        Assert.Contains("MANY", schermen[3]);
        Assert.Contains("QUICKY", schermen[4]);
        // Escape then N backs out of quitting, so the next screen has no confirmation question;
        // Escape Y then ends Main.
        Assert.DoesNotContain("Are you sure", schermen[5]);

        // muziek uit blijft uit na een herstart
        var opnieuw = Programma.Speel(Array.Empty<string>(), (1.5, "?"));
        Assert.Contains("OFF", opnieuw);

        // explosies: het volume per afstandszone (bereik/10, /4, /2, bereik) uit Data/Sounds/volumes.json, verder weg niets
        Geluid.Laad();
        GDF.Game.Scherm();
        // With range 100 the zones end at 10, 25, 50 and 100, and each bound falls into the
        // farther zone. So 9.9 gives 1.00, 10.0 gives 0.70, 99.9 gives 0.20, and 100.0 plays
        // nothing, which is why no explosion8.wav appears.
        foreach (var (soort, afstand) in new[] { (0, 9.9), (1, 10.0), (2, 24.9), (3, 25.0), (4, 49.9), (5, 50.0), (6, 99.9), (7, 100.0) })
            Geluid.play_explosion(soort, 100, afstand);
        Assert.Contains("sounds: explosion1.wav 1.00, explosion2.wav 0.70, explosion3.wav 0.70, explosion4.wav 0.40, "
            + "explosion5.wav 0.40, explosion6.wav 0.20, explosion7.wav 0.20\n", GDF.Game.Scherm().Replace("\r", ""));
    }
}
