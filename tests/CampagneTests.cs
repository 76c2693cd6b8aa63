/*
 * Drives the campaign from start to finish. Each test makes a fresh save folder, sometimes writes
 * chosen progress into it with Voortgang, then runs Main through Programma.Speel with timed key
 * lines. It then reads the printed screens, cut on their "== room" headers, and the static G
 * fields. Because G and Geluid are shared static state, the tests depend on the assembly-wide
 * switch that turns off parallel test runs.
 */
namespace Shockwave.Tests;

/// <summary>De campagne: briefing, levels, tuning en de bewaarde voortgang.</summary>
public class CampagneTests
{
    /// <summary>Een save met deze voortgang, geschreven zoals het spel hem schrijft.</summary>
    static void Voortgang(int level, int sterren = 0, string naam = "piet")
    {
        // Loads from the just-created empty folder before setting the four fields, so the save
        // written next holds these values plus whatever that load left in the rest.
        Programma.NieuweSave();
        G.LaadVoortgang();
        G.currentCampaignLevel = level;
        G.currentAmountOfStars = sterren;
        G.playerName = naam;
        G.BewaarVoortgang();
    }

    /// <summary>
    /// Three Right presses and Return, each 0.1 s apart, lead to the briefing; several tests use it
    /// as the opening of their input.
    /// </summary>
    static readonly (double, string)[] NaarDeBriefing = Programma.Toetsen("Right Right Right Return");

    [Fact]
    public void BriefingVraagtDeNaamEnStartLevelEen()
    {
        Programma.NieuweSave();
        // The first "?" shows the briefing asking for a name. Return with no name typed leaves it
        // there for the second "?". After typing and Return, a 2 s wait lets the level start
        // before the third.
        var uit = Programma.Speel(Array.Empty<string>(), [.. NaarDeBriefing, (0.3, "?"),
            .. Programma.Toetsen("Return ?"),   // zonder naam gebeurt er niets
            .. Programma.Toetsen("P I E T Return"), (2, "?")]);
        var schermen = uit.Split("== room").Skip(1).ToArray();
        Assert.StartsWith(" Briefing", schermen[0]);
        Assert.Contains("Vul uw naam in", schermen[0]);
        Assert.Contains("Vul uw naam in", schermen[1]);
        Assert.StartsWith(" Level", schermen[2]);   // oneven level: start vanzelf
        // The letter keys carry lowercase character codes (A = 97 in Key), so the typed keys yield
        // a lowercase name.
        Assert.Equal("piet", G.playerName);
        Assert.Equal(new[] { "0Dag 1: piet begint training voor commander shocker bij Mara Machtig" }, G.Nieuws());
    }

    [Fact]
    public void SterrenVerhogenDeMaximaEnDanStartHetLevel()
    {
        Voortgang(2, sterren: 2);
        var uit = Programma.Speel(Array.Empty<string>(), [.. NaarDeBriefing, .. Programma.Toetsen("Return Right Return ?"),
            .. Programma.Toetsen("Return"), (1, "?")]);
        var schermen = uit.Split("== room").Skip(1).ToArray();
        Assert.Contains("(478, 593) 1", schermen[0]);   // wapen
        Assert.Contains("(888, 593) 1", schermen[0]);   // power
        Assert.StartsWith(" Level", schermen[1]);
        Assert.Equal((1, 1, 2), (G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious, G.currentAmountOfUsedStars));
    }

    [Fact]
    public void HetEindeVanEenLevelVerhoogtHetLevelEnBewaartHet()
    {
        // Down is held from 5 s to 8 s. At thirty steps a second, the 280 steps come to about 9.3
        // s, inside the 11 s wait before "?".
        Voortgang(2, naam: "naam");   // de briefing vraagt dan eerst de naam, en wacht
        // de eigen tank rijdt achteruit van de vloer; na 280 stappen gaat het naar de briefing
        var uit = Programma.Speel(new[] { "--campagne", "2" }, (5, "+Down"), (3, "-Down"), (11, "?"));
        Assert.StartsWith("== room Briefing", Programma.Laatste(uit));
        Assert.Equal(3, G.currentCampaignLevel);

        // A second run that only prints loads the save again. The level stays 3, so the raise was
        // stored and is not applied twice.
        Programma.Speel(Array.Empty<string>(), (0.2, "?"));
        Assert.Equal(3, G.currentCampaignLevel);
    }

    [Fact]
    public void DeVoortgangStaatErNaEenHerstart()
    {
        Programma.NieuweSave();
        G.LaadVoortgang();
        (G.currentCampaignLevel, G.currentAmountOfStars, G.currentAmountOfUsedStars) = (7, 2, 1);
        (G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious, G.playerName) = (3, 4, "piet");
        (G.tuning_selectedtank, G.tuning_selectedcolor, G.tuning_selectedstability) = (2, 5, 0.4);
        Geluid.MuziekAan = false;
        G.BewaarVoortgang();
        G.addNewsLine(0, "nieuws", true);
        // The day is read after the news line is added; after the restart the line keeps this day
        // and the day counter is one higher.
        int dag = G.currentDay;

        Programma.Speel(Array.Empty<string>(), (0.2, "?"));
        Assert.Equal((7, 2, 1, 3, 4, "piet"), (G.currentCampaignLevel, G.currentAmountOfStars, G.currentAmountOfUsedStars,
            G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious, G.playerName));
        Assert.Equal((2, 5, 0.4, false), (G.tuning_selectedtank, G.tuning_selectedcolor, G.tuning_selectedstability, Geluid.MuziekAan));
        Assert.Equal(new[] { "1Dag " + dag + ": nieuws" }, G.Nieuws());
        Assert.Equal(dag + 1, G.currentDay);
        Geluid.MuziekAan = true;
    }

    [Fact]
    public void TweekingKiestDeTankVanLevelZestien()
    {
        // At level 16 the briefing's Return opens the Tweeking screen. The keys there select tank
        // type 1, colour 2 and stability 0.3, and the level's first tank takes over the type and
        // colour.
        Voortgang(16);
        var uit = Programma.Speel(Array.Empty<string>(), [.. NaarDeBriefing, .. Programma.Toetsen("Return ?"),
            .. Programma.Toetsen("Right Down Right Down Right ?"), .. Programma.Toetsen("Return"), (1, "?")]);
        var schermen = uit.Split("== room").Skip(1).ToArray();
        Assert.StartsWith(" Tweeking", schermen[0]);
        Assert.Contains("B", schermen[1]);
        Assert.Contains("0.3", schermen[1]);
        Assert.StartsWith(" Level", schermen[2]);
        Assert.Equal((1, 2), (G.createdTanks[0].type, G.createdTanks[0].texture));

        // Reloading from disk overwrites the in-memory fields, so the check shows the tuning was
        // saved and not only set.
        G.LaadVoortgang();   // bewaard
        Assert.Equal((1, 2, 0.3), (G.tuning_selectedtank, G.tuning_selectedcolor, G.tuning_selectedstability));
    }
}
