/*
 * Starts quick, custom and race games through Programma.Speel, then reaches into the level left in
 * GDF.Game.CurrentRoom after Main returns. It drives that level's objects directly with Stap,
 * EindStap and Botsing, setting fields by hand to force each case. Custom-game settings in G are
 * set before the run. The last two tests check rotated box collision and the shortest turning
 * direction without running the game.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Shockwave.Tests;

/// <summary>Snel spel, eigen spel en race, en de regels waar ze op rusten.</summary>
public class SpelTests
{
    static Level Level => (Level)GDF.Game.CurrentRoom;

    static double[] Camera(string scherm)
    {
        var m = Regex.Match(scherm, @"camera \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
        return new[] { 1, 2, 3 }.Select(i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
    }

    [Fact]
    public void SnelSpelTanksHudRijdenEnTerugNaarHetMenu()
    {
        Programma.NieuweSave();
        // Up is held from 5 s to 6 s between the two "?" lines, so the camera's X must differ;
        // Escape then leads back to the menu.
        var uit = Programma.Speel(new[] { "--quick", "1" },
            (5, "?"), (0, "+Up"), (1, "-Up"), (0.5, "?"), (0, "Escape"), (0.5, "?"));
        var schermen = uit.Split("== room").Skip(1).ToArray();
        Assert.Contains("Tank 8,", schermen[0]);
        Assert.Contains("Vloer 4", schermen[0]);
        Assert.Matches(@"\(42, 32\) \d+\n  \(233, 32\) \d+", schermen[0]);   // de rode en gele upgradevakken
        Assert.Contains("spr_box_0.png", schermen[0]);
        Assert.NotEqual(Camera(schermen[0])[0], Camera(schermen[1])[0]);   // de camera volgt de rijdende tank
        Assert.StartsWith(" Menu", schermen[2]);
    }

    [Fact]
    public void EigenSpelTeamsTanksKaartEnUpgrades()
    {
        Programma.NieuweSave();
        G.number_of_teams = 2;
        G.team_tanks = new int[9, 5];
        // team_tanks is indexed by team and by tank type plus one: one tank at [1, 1] and two at
        // [2, 2] give teams 1, 2, 2 and types 0, 1, 1.
        G.team_tanks[1, 1] = 1;
        G.team_tanks[2, 2] = 2;
        G.upgradeamountmode = 2;
        var uit = Programma.Speel(new[] { "--custom", "1" }, (3, "?"));
        Assert.Contains("Tank 3, UpgradePower 5, UpgradeWapen 9, Vloer 9", uit);   // SMALL: 768 breed
        Assert.Equal(new[] { 1, 2, 2 }, Level.Alle<Tank>().Select(t => t.team).OrderBy(t => t));
        Assert.Equal(new[] { 0, 1, 1 }, Level.Alle<Tank>().Select(t => t.type).OrderBy(t => t));
    }

    [Fact]
    public void RaceTanksVolgenDeRallypointsEnKomenTerugNaEenVal()
    {
        Programma.NieuweSave();
        var uit = Programma.Speel(new[] { "--klein", "--race" }, (3, "?"));
        Assert.Contains("window 640x360", uit);   // --klein: het kleine venster
        Assert.Contains("Rallypoint 8,", uit);
        Assert.Contains("Tank 4,", uit);
        Assert.Contains("Vloer 40", uit);
        Assert.All(Level.Alle<Tank>(), t => Assert.Equal(100, t.ai));

        // de rallypoints gelden in de volgorde van hun id
        Assert.Equal(new[] { 2048.0, 3584, 3584, 3584, 2048, 512, 512, 512 }, G.rallypoints.Select(r => r.x));
        var tank = Level.Alle<Tank>().First(t => !t.IsSpeler);
        tank.z = 0;
        tank.rallypointnumber = 0;
        // Placing the tank on each rallypoint in turn and stepping makes that point the target and
        // moves the number on, wrapping from 7 back to 0 with eight points.
        for (int i = 0; i < G.rallypoints.Count; i++)
        {
            tank.x = G.rallypoints[i].x;
            tank.y = G.rallypoints[i].y;
            tank.Stap();
            Assert.Same(G.rallypoints[i], tank.doelwit);
            Assert.Equal((i + 1) % G.rallypoints.Count, tank.rallypointnumber);
        }

        // gevallen: terug op de start, met een brokstuk dat verder valt
        tank.rallypointnumber = 3;
        tank.x = -300;
        tank.fall = true;
        int stukken = Level.Alle<TankStuk>().Count();
        // A fall from x = -300 puts the tank back on its start at height 512, resets its
        // rallypoint to 0 and adds one falling piece.
        tank.Stap();
        Assert.True(tank.Bestaat);
        Assert.Equal((tank.startX, tank.startY, 512.0, 0), (tank.x, tank.y, tank.z, tank.rallypointnumber));
        Assert.False(tank.fall);
        Assert.Equal(stukken + 1, Level.Alle<TankStuk>().Count());
    }

    [Fact]
    public void UpgradesOppakkenTotHetMaximumEnVallenVanDeVloer()
    {
        Programma.NieuweSave();
        Programma.Speel(new[] { "--quick", "0" }, (0.5, "?"));
        var tank = Level.Alle<Tank>().First();
        tank.z = 0;
        tank.max_upgrades_weapon = 2;
        tank.upgrades_weapon = 1;
        var rood = Level.Alle<UpgradeWapen>().First();
        // The maximum is 2 and the tank holds 1, so the first pickup gives 2 and the second leaves
        // it at 2; both times the box is sent up again.
        foreach (var verwacht in new[] { 2, 2 })
        {
            rood.z = 6;
            tank.Botsing(rood);
            Assert.Equal(verwacht, tank.upgrades_weapon);
            Assert.True(rood.z > 1000 && rood.fall);   // valt opnieuw, op een andere plek
        }
        rood.z = 1200;
        tank.upgrades_weapon = 0;
        tank.Botsing(rood);   // nog in de lucht: niet te pakken
        Assert.Equal(0, tank.upgrades_weapon);

        var geel = Level.Alle<UpgradePower>().First();
        tank.max_upgrades_various = 1;
        geel.z = 6;
        tank.Botsing(geel);
        Assert.Equal(1, tank.upgrades_various);
        // alarm[0] at 900 steps is 30 s at thirty steps a second.
        Assert.Equal(900, tank.alarm[0]);   // de power-upgrade gaat weer verloren

        // op de vloer blijft hij staan, ernaast valt hij
        tank.zspeed = 0;
        tank.x = Level.RoomBreedte / 2;
        tank.y = Level.RoomHoogte / 2;
        // In the middle of the room the tank stays on the floor; at x = -100 EindStap makes it
        // fall with a downward speed.
        tank.EindStap();
        Assert.False(tank.fall);
        tank.x = -100;
        tank.EindStap();
        Assert.True(tank.fall);
        Assert.True(tank.zspeed < 0);

        // met nog één leven komt hij één keer terug; bij de volgende val is hij weg
        tank.autoRejoin = true;
        tank.autoRejoinLives = 1;
        tank.Stap();
        Assert.True(tank.Bestaat);
        tank.fall = true;
        tank.Stap();
        Assert.False(tank.Bestaat);
    }

    [Fact]
    public void MaraHoudtHaarUpgradeplanAlsHaarVorigeDoelwitVerAanDeRandStaat()
    {
        Programma.NieuweSave();
        Programma.Speel(new[] { "--quick", "3" }, (0.5, "?"));   // GOOVY: allemaal MARA
        var tanks = Level.Alle<Tank>().ToArray();
        var (mara, vorige) = (tanks[0], tanks[1]);
        mara.get_upgrades_weapon = 0;
        mara.get_upgrades_various = 8;
        mara.custom_var0 = 0;
        mara.custom_var1 = 1;
        (mara.x, mara.y) = (Level.RoomBreedte / 2, Level.RoomHoogte / 2);
        (vorige.x, vorige.y) = (100, Level.RoomHoogte / 2);
        mara.doelwit_previous = vorige;
        mara.Stap();
        Assert.Equal(1, mara.custom_var1);
        Assert.IsType<UpgradePower>(mara.doelwit);
    }

    [Fact]
    public void DeRondeBegintOpnieuwAlsEenTankOfTeamOverIs()
    {
        foreach (var (teams, tanks) in new[] { (1, new[] { 1, 0 }), (2, new[] { 2, 0 }) })
        {
            Programma.NieuweSave();
            G.number_of_teams = teams;
            G.team_tanks = new int[9, 5];
            G.team_tanks[1, 1] = tanks[0];
            G.team_tanks[2, 1] = tanks[1];
            Programma.Speel(new[] { "--custom", "2" }, (6, "?"));
            // na 120 stappen (4 s) is de ronde opnieuw begonnen: een nieuw level, dat weer vanaf 0 telt
            Assert.InRange(Level.Stappen, 30, 110);
            Assert.InRange(Level.restarttimer, Level.Stappen - 3, Level.Stappen);
        }
    }

    [Fact]
    public void BotsenMetGedraaideVakken()
    {
        var vak = new Masker(-16, -16, 16, 16);
        Assert.True(Masker.Overlapt(vak, 0, 0, 0, vak, 30, 30, 0));
        Assert.True(Masker.Overlapt(vak, 0, 0, 0, vak, 32, 0, 0));   // rand tegen rand
        Assert.False(Masker.Overlapt(vak, 0, 0, 0, vak, 33, 0, 0));
        // gedraaid: de omhullende rechthoeken raken elkaar, de vakken zelf niet
        Assert.False(Masker.Overlapt(vak, 0, 0, 45, vak, 30, 30, 45));
        Assert.True(Masker.Overlapt(vak, 0, 0, 45, vak, 20, 20, 45));
        // Turned 30 degrees, the box reaches 16 × (cos 30 + sin 30) ≈ 21.9 along x; plus 16 for
        // the upright box that makes 37.9, more than 36.
        Assert.True(Masker.Overlapt(vak, 0, 0, 30, vak, 36, 0, 0));
    }

    [Fact]
    public void DraairichtingLangsDeKortsteKant()
    {
        // The result is the signed turn from the first angle to the second along the shorter way.
        // So 350 to 10 is +20, 810 counts as 90 so turning to 0 is -90, and 0 to 181 is -179
        // rather than +181.
        Assert.Equal(20, Gm.Draairichting(350, 10));
        Assert.Equal(-20, Gm.Draairichting(10, 350));
        Assert.Equal(60, Gm.Draairichting(-30, 30));
        Assert.Equal(-90, Gm.Draairichting(720 + 90, 0));
        Assert.Equal(179, Gm.Draairichting(0, 179));
        Assert.Equal(-179, Gm.Draairichting(0, 181));
    }
}
