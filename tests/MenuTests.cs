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
        var schermen = uit.Split("== room");
        Assert.Contains("TANK SETTINGS", schermen[1]);
        Assert.Contains("B", schermen[2]);
        Assert.Contains("OFF", schermen[2]);
        Assert.Contains("music: \n", schermen[2].Replace("\r", ""));
        Assert.Contains("HUGE", schermen[3]);
        Assert.Contains("MANY", schermen[3]);
        Assert.Contains("QUICKY", schermen[4]);
        Assert.DoesNotContain("Are you sure", schermen[5]);

        // muziek uit blijft uit na een herstart
        var opnieuw = Programma.Speel(Array.Empty<string>(), (1.5, "?"));
        Assert.Contains("OFF", opnieuw);
    }
}
