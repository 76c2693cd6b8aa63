/*
 * Runs an eighteen-level campaign: scr_configure_CampaignGame picks one level routine by number,
 * and each routine works in two phases keyed on l.gameConfigured. While that is 0, the routine
 * builds the roster in G.createdTanks, sets teams, upgrades, music and the opening voice, then
 * sets it to 1. Each later call runs that level's script instead, stepping through states kept in
 * G.condition1 to condition5 and counting l.timer1 and l.timer2. Every level except 18 ends by
 * calling G.scr_incrementCampaignLevel and then NaarBriefing. The helpers T, Bestaat, Tanks and
 * Tank shorten roster access, and scr_winningTeam, scr_teamSize and the stone builders serve the
 * level scripts.
 */
using System;
using GDF;
using Urho;


namespace GDF_shockwave
{
    public static class Campagne
    {
        //This function assigns the campaign variables
        public static void scr_configure_CampaignGame(Level l, int nummer)
        {
            // Maps a campaign number to its level routine. Zero, and any number outside 1 to 18,
            // matches no routine and leaves the level untouched. Each routine handles both setup
            // and its running script, so one entry point serves both phases.
            switch (nummer)
            {
                case 0:
                    break;
                case 1:
                    Campagne1(l);
                    break;
                case 2:
                    Campagne2(l);
                    break;
                case 3:
                    Campagne3(l);
                    break;
                case 4:
                    Campagne4(l);
                    break;
                case 5:
                    Campagne5(l);
                    break;
                case 6:
                    Campagne6(l);
                    break;
                case 7:
                    Campagne7(l);
                    break;
                case 8:
                    Campagne8(l);
                    break;
                case 9:
                    Campagne9(l);
                    break;
                case 10:
                    Campagne10(l);
                    break;
                case 11:
                    Campagne11(l);
                    break;
                case 12:
                    Campagne12(l);
                    break;
                case 13:
                    Campagne13(l);
                    break;
                case 14:
                    Campagne14(l);
                    break;
                case 15:
                    Campagne15(l);
                    break;
                case 16:
                    Campagne16(l);
                    break;
                case 17:
                    Campagne17(l);
                    break;
                case 18:
                    Campagne18(l);
                    break;
            }
        }

        // Shorthand declarations for the tank creation scripts
        static Tank T(int i)
        {
            // Indexes G.createdTanks directly, so i must be below its Count. Unlike Bestaat, it
            // does not check whether the tank still exists.
            return G.createdTanks[i];
        }
        static bool Bestaat(int i)
        {
            // The Count test short-circuits, so an index past the end of the roster reports false
            // instead of indexing. A created tank whose Bestaat is false also reports false. The
            // level scripts use !Bestaat(i) as their "this tank is gone" test.
            return i < G.createdTanks.Count && G.createdTanks[i].Bestaat;
        }
        static String Naam
        {
            get { return G.playerName; }
        }
        static void Tanks(Level l, int aantal)
        {
            // Roster creation is left entirely to Spelconfiguratie.MaakTanks. Levels that need
            // fixed start points (1, 10, 13, 17 and 18) skip this helper and fill G.createdTanks
            // themselves with l.Maak<Tank>.
            Spelconfiguratie.MaakTanks(l, aantal);
        }
        static void Tank(int i, int config, int ai, int rood, int geel, String naam, int team, int textuur, int maxRood, int maxGeel)
        {
            // Forwards the arguments in order and inserts a fixed 0 as the fourth argument.
            // Callers therefore pass ten values: index, config, ai, rood, geel, naam, team,
            // textuur, maxRood and maxGeel.
            Spelconfiguratie.Tank(i, config, ai, 0, rood, geel, naam, team, textuur, maxRood, maxGeel);
        }
        static void NaarBriefing ()
        {
            // Every finishing level calls G.scr_incrementCampaignLevel just before this, so the
            // increment always comes before the room change.
            Game.GotoRoom(typeof(Briefing));
        }

        // Campaign support scripts
        public static int scr_winningTeam(Level l)
        {
            // Returns the only team that still has existing created tanks. It returns -1 when no
            // team, or more than one team, has survivors. Only the first l.numberOfCreatedTanks
            // entries are read, and the loop also stops at the list's Count.
            int team = -1;
            int teamCounter = 0;
            // Holds one counter per team number. A team value below 0, or of 40 or more, would
            // index outside this array, so roster team numbers stay within 0 to 39.
            int[] teamSizes = new int[40];
            for (int t = 0; t < l.numberOfCreatedTanks && t < G.createdTanks.Count; t++)
            {
                if (G.createdTanks[t].Bestaat)
                    teamSizes[G.createdTanks[t].team]++;
            }
            // Counts the teams that have survivors and remembers the last one seen. Example:
            // survivors on teams 1, 1 and 2 give teamSizes[1]=2 and teamSizes[2]=1, so teamCounter
            // is 2 and the result is -1. Once only team 2 remains, teamCounter is 1 and 2 is
            // returned.
            for (int t = 0; t < 40; t++)
            {
                if (teamSizes[t] > 0)
                {
                    teamCounter++;
                    team = t;
                }
            }
            // Team 0 is a real result here: when every tank is on team 0, any number of survivors
            // returns 0. Several levels test winningTeam > 0 so that this case counts as
            // undecided.
            if (teamCounter != 1)
                return -1;
            return team;
        }
        public static int scr_teamSize(Level l, int team)
        {
            int result = 0;
            // Counts every Tank instance that l.Alle<Tank>() yields, with no Bestaat test. This
            // differs from scr_winningTeam, which reads G.createdTanks and Bestaat.
            foreach (Tank tank in l.Alle<Tank>())
            {
                if (tank.team == team)
                    result++;
            }
            return result;
        }
        private static string Rondetijd(Level l)
        {
            // Builds minutes:seconds:fraction with no zero padding. The third field is timeTicks
            // divided by 3.2 and truncated. Example: timeSeconds 75 with timeTicks 16 gives
            // "1:15:5", and timeSeconds 65 with timeTicks 0 gives "1:5:0".
            return (l.timeSeconds / 60).ToString() + ":" + (l.timeSeconds % 60).ToString() + ":" +
                ((int)(l.timeTicks / 3.2)).ToString();
        }

        // Campaign levels
        private static void Campagne1(Level l)
        {
            // Tank 0 is the player (speel_tank 0). Tank 1 is Holo, configured with ai -1, and both
            // tanks are placed at fixed points rather than through the Tanks helper.
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 0;
                l.numberOfCreatedTanks = 2;
                G.createdTanks.Clear();
                G.createdTanks.Add(l.Maak<Tank>(100, 100));
                G.createdTanks.Add(l.Maak<Tank>(300, 400));
                Tank(0, 0, 0, 0, 0, Naam, 0, 1, 0, 0);
                Tank(1, 0, -1, 0, 0, "Holo", 0, 11, 0, 0);
                // The player keeps autoRejoin only until Holo is activated at timer2 == 70, where
                // it is switched off.
                T(0).autoRejoin = true;
                G.speel_tank = 0;
                l.gameConfigured = 1;
                l.play_voice(2);
                l.showBoxes = false;
            }
            else
            {
                G.withoutVBorders = true;
                // Once Holo's x leaves its startX, condition1 latches to 1 and timer2 counts on
                // every call. Nothing here clears condition1, so timer2 only grows and the == 70
                // block runs exactly once.
                if (T(1).x != T(1).startX)
                    G.condition1 = 1;
                if (G.condition1 == 1)
                    l.timer2++;
                if (l.timer2 == 70)
                {
                    T(1).ai = 1;
                    l.play_voice(3);
                    Geluid.play_music(5);
                    T(0).autoRejoin = false;
                }
                // condition2 guards both outcome checks, so only the first tank to vanish produces
                // a voice and a news line. If both are gone in the same call, the player-loss
                // branch runs first and blocks the other.
                if (!Bestaat(0) && G.condition2 == 0)
                {
                    l.play_voice(4);
                    G.addNewsLine(0, "Holo verslaat " + Naam + " tijdens eerste training", false);
                    G.condition2 = 1;
                }
                if (!Bestaat(1) && G.condition2 == 0)
                {
                    l.play_voice(5);
                    G.addNewsLine(0, Naam + " verslaat Holo tijdens eerste training", false);
                    G.condition2 = 1;
                }
                // timer1 counts only while fewer than two Tank instances remain. Either outcome
                // advances once timer1 passes 250, which is 251 counting calls after the duel
                // ends.
                if (l.instance_number<Tank>() < 2)
                    l.timer1++;
                if (l.timer1 > 250)
                {
                    G.scr_incrementCampaignLevel();
                    NaarBriefing();
                }
            }
        }
        private static void Campagne2(Level l)
        {
            // Sets up a three-tank free-for-all with everyone on team 0. timer1 is preset to 150,
            // but it only counts down after condition2 becomes 1, and each outcome overwrites it
            // first.
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 0;
                Tanks(l, 3);
                Tank(0, 0, 0, 0, 0, Naam, 0, 1, 0, 0);
                Tank(1, 0, 1, 0, 0, "Holo", 0, 11, 0, 0);
                Tank(2, 0, 1, 0, 0, "Stan", 0, 12, 0, 0);
                Spelconfiguratie.scr_placeTanksCircle(l);
                G.speel_tank = 0;
                l.gameConfigured = 1;
                l.play_voice(2);
                Geluid.play_music(5);
                l.showBoxes = false;
                l.timer1 = 150;
            }
            else
            {
                // A loss sets timer1 to 280 and a win sets it to 150. From then it drops by one
                // per call, including in the same call, and the level advances below 0. A loss
                // therefore waits 281 calls and a win 151, and both outcomes advance the campaign.
                if (!Bestaat(0))
                {
                    if (G.condition2 == 0)
                    {
                        l.play_voice(4);
                        l.timer1 = 280;
                        G.condition2 = 1;
                    }
                }
                else
                {
                    // Winning needs the player alive and a count of exactly one Tank instance in
                    // the level. Roster entries are not used for this test.
                    if (l.instance_number<Tank>() == 1 && G.condition2 == 0)
                    {
                        l.play_voice(3);
                        G.addNewsLine(0, Naam + " nu al beter dan Holo en Stan?", false);
                        l.timer1 = 150;
                        G.condition2 = 1;

                    }
                }
                if (G.condition2 == 1)
                    l.timer1--;
                if (l.timer1 < 0)
                {
                    G.scr_incrementCampaignLevel();
                    NaarBriefing();
                }
            }
        }
        private static void Campagne3(Level l)
        {
            if (l.gameConfigured == 0)
            {
                // Builds a watch-only level: eight AI tanks in two teams of four, with G.passief
                // set and the camera detached from any tank. Index 0 is still recorded as
                // speel_tank.
                G.number_of_teams = 2;
                Tanks(l, 8);
                for (int i = 0; i < 4; i++)
                {
                    Tank(i, 0, 1, 0, 0, "Holo", 1, 11, 0, 0);
                }
                for (int i = 4; i < 8; i++)
                {
                    Tank(i, 0, 1, 0, 0, "Stan", 2, 12, 0, 0);
                }
                Spelconfiguratie.scr_placeTanksCircle(l);
                G.speel_tank = 0;
                G.passief = true;
                l.gameConfigured = 1;
                l.restartOnEnter = true;
                l.play_voice(2);
                l.showBoxes = false;
                l.CameraZonderTank();
            }
            else
            {
                // timer1 counts every call and drives voice cues at 450, 900 and 1300. condition1
                // becomes 1 only at 1300, so Space cannot end the level before that call.
                l.timer1++;
                if (l.timer1 == 450)
                    l.play_voice(3);
                if (l.timer1 == 900)
                    l.play_voice(4);
                if (l.timer1 == 1300)
                {
                    l.play_voice(5);
                    G.condition1 = 1;
                }
                if (G.condition1 == 1 && l.keyboard_check(Key.Space))
                {
                    G.scr_incrementCampaignLevel();
                    NaarBriefing();
                }
            }
        }
        private static void Campagne4(Level l)
        {
            if (l.gameConfigured == 0)
            {
                // Sets up a weapons drill: tanks 0 to 3 are Holo targets on team 1, and tank 4 is
                // the player on team 2 with maxRood 2. Every entry gets autoRejoin before
                // Spelconfiguratie.Tank configures it.
                G.number_of_teams = 0;
                Tanks(l, 5);
                for (int i = 0; i < 5; i++)
                {
                    T(i).autoRejoin = true;
                }
                for (int i = 0; i < 4; i++)
                {
                    Tank(i, 0, 0, 0, 0, "Holo", 1, 11, 0, 0);
                }
                Tank(4, 0, 0, 0, 0, Naam, 2, 1, 2, 0);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 4, 0);
                G.speel_tank = 4;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
            }
            else
            {
                // condition1 is this level's state. State 0 waits for upgrades_weapon to reach 2.
                // States 1 and 4 are the two LeftShift drills, and states 2 and 3 sit between
                // them. States 5 to 7 lead to the exit. condition2 marks that LeftShift was
                // pressed in the current drill, and condition3 limits the miss news line to once.
                Tank speler = G.createdTanks[4];

                if (G.condition1 == 0 && speler.upgrades_weapon == 2)
                {
                    l.play_voice(3);
                    G.condition1 = 1;
                }
                if (G.condition1 == 1 || G.condition1 == 4)
                {
                    // Captures the drill phase before anything changes it. After G.condition1
                    // moves to 2 or 5 inside the loop, the rest of this block still uses the drill
                    // it started in. After drill 1 it goes to state 2 with voice 5 or 4; after
                    // drill 4 it goes to state 5 with voice 7 or 8.
                    bool condition1 = (G.condition1 == 1);
                    if (G.condition2 == 1)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // A target counts as moved when its x differs from the startX recorded
                            // at the last LeftShift press. A move sets the next state and restarts
                            // timer1. Several moved targets in one call each replay the voice.
                            if (Bestaat(i) && G.createdTanks[i].startX != G.createdTanks[i].x)
                            {
                                G.condition1 = condition1 ? 2 : 5;
                                l.play_voice(condition1 ? 5 : 7);
                                l.timer1 = 0;
                            }
                        }
                        // If no target moves, timer1 reaches 35 after the press and the drill ends
                        // anyway, to the same next state. It then uses the other voice and, once
                        // per level, the news line.
                        l.timer1++;
                        if (l.timer1 == 35)
                        {
                            G.condition1 = condition1 ? 2 : 5;
                            if (condition1)
                                l.play_voice(4);
                            if (G.condition3 == 0)
                            {
                                G.addNewsLine(0, Naam + " schoot frontaal mis tijdens wapentraining", false);
                                G.condition3 = 1;
                            }
                            if (!condition1)
                                l.play_voice(8);
                            l.timer1 = 0;
                        }
                    }
                    // Holding LeftShift re-arms the drill on every call. It sets condition2,
                    // zeroes timer1 and stores each existing target's current x as startX, so
                    // movement is measured from the last call the key was down.
                    if (l.keyboard_check(Key.LeftShift))
                    {
                        G.condition2 = 1;
                        l.timer1 = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            if (Bestaat(i))
                                G.createdTanks[i].startX = G.createdTanks[i].x;
                        }
                    }
                }
                // After drill 1, timer1 runs to 90. The player's weapon cap then rises to 4, and
                // state 3 waits for upgrades_weapon to equal exactly 4. Drill 2 then starts with
                // condition2 cleared.
                if (G.condition1 == 2)
                {
                    l.timer1++;
                    if (l.timer1 == 90)
                    {
                        l.play_voice(6);
                        speler.max_upgrades_weapon = 4;
                        G.condition1 = 3;
                    }
                }
                if (G.condition1 == 3 && speler.upgrades_weapon == 4)
                {
                    G.condition1 = 4;
                    G.condition2 = 0;
                    l.timer1 = 0;
                }
                // States 5 and 6 are timed pauses of 120 and 400 calls, each ending with a voice.
                // State 7 only waits for Space, and leaving calls G.scr_incrementMaxWeapon four
                // times.
                if (G.condition1 == 5)
                {
                    l.timer1++;
                    if (l.timer1 == 120)
                    {
                        G.condition1 = 6;
                        l.play_voice(9);
                        l.timer1 = 0;
                    }
                }
                if (G.condition1 == 6)
                {
                    l.timer1++;
                    if (l.timer1 == 400)
                    {
                        G.condition1 = 7;
                        l.play_voice(10);
                    }
                }
                if (G.condition1 == 7 && l.keyboard_check(Key.Space))
                {
                    G.scr_incrementCampaignLevel();
                    G.scr_incrementMaxWeapon();
                    G.scr_incrementMaxWeapon();
                    G.scr_incrementMaxWeapon();
                    G.scr_incrementMaxWeapon();
                    G.addNewsLine(0, "Wapen upgrades verhoogd", true);
                    NaarBriefing();
                }
            }
        }
        private static void Campagne5(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 0;
                Tanks(l, 2);
                Tank(0, 0, 1, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(1, 0, 0, 0, 0, Naam, 2, 1, 4, 0);
                T(1).autoRejoin = true;
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 10, 0);
                G.speel_tank = 1;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
                Geluid.play_music(5);
            }
            else
            {
                // Holo's get_upgrades_weapon is zeroed on every call, not only at setup, so any
                // other value is overwritten each time.
                Tank holo = G.createdTanks[0];
                holo.get_upgrades_weapon = 0;

                // This voice is requested on every call in which the player's tank reports fall,
                // not just once.
                if (G.createdTanks[1].fall)
                    l.play_voice(3);

                // Holo's disappearance latches condition1 and restarts timer1. When timer1 reaches
                // 280, the level advances and G.scr_incrementStars is called.
                if (!Bestaat(0) && G.condition1 == 0)
                {
                    l.play_voice(4);
                    G.condition1 = 1;
                    l.timer1 = 0;
                }
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 == 280)
                    {
                        G.scr_incrementCampaignLevel();
                        G.scr_incrementStars();
                        G.addNewsLine(0, Naam + " verdient eerste ster", true);
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne6(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 2;
                Tanks(l, 10);
                for (int i = 0; i < 5; i++)
                {
                    Tank(i, 0, 1, 0, 0, "Holo", 1, 11, 4, 0);
                }
                Tank(5, 0, 1, 0, 0, Naam, 2, 1, G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious);
                for (int i = 6; i < 10; i++)
                {
                    Tank(i, 0, 1, 0, 0, "Player", 2, i - 4, 4, 0);
                }
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 15, 0);
                Geluid.play_music(5);
                G.speel_tank = 5;
                G.passief = false;
                l.gameConfigured = 1;
                l.restartOnEnter = true;
                l.play_voice(2);
            }
            else
            {
                // Tests for a single surviving team until a result appears. Team 2 and team 1 each
                // get their own voice and news line; -1 or 0 keeps waiting. After a result, Space
                // advances.
                if (G.condition1 == 0)
                {
                    int team = scr_winningTeam(l);
                    if (team == 2)
                    {
                        l.play_voice(4);
                        G.addNewsLine(0, "Groep trainees verslaat Holo's team tijdens training", false);
                        G.condition1 = 1;
                    }
                    if (team == 1)
                    {
                        l.play_voice(3);
                        G.addNewsLine(0, "Holo's team verslaat groep trainees tijdens training", false);
                        G.condition1 = 1;
                    }
                }
                if (G.condition1 == 1 && l.keyboard_check(Key.Space))
                {
                    G.scr_incrementCampaignLevel();
                    NaarBriefing();
                }
            }
        }
        private static void Campagne7(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 0;
                Tanks(l, 2);
                // The player gets config 1, maxGeel 20 and tank_stability 0.5. Both tanks are on
                // team 1, with number_of_teams set to 0.
                Tank(0, 1, 0, 0, 0, Naam, 1, 2, 0, 20);
                Tank(1, 0, 0, 0, 0, "Holo", 1, 11, 0, 0);
                T(0).autoRejoin = true;
                T(0).tank_stability = 0.5;
                T(1).autoRejoin = true;
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 0, 10);
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
            }
            else
            {
                // State 0 waits until timer1 reaches 360. upgrades_various of at least 10 then
                // moves to state 2, and at least 20 moves to state 3 with timer1 restarted. 100
                // calls later the level ends with five G.scr_incrementMaxVarious calls. The tests
                // run in sequence, so reaching 20 while in state 1 passes through 2 to 3 in one
                // call.
                if (G.condition1 == 0)
                {
                    l.timer1++;
                    if (l.timer1 == 360)
                    {
                        l.play_voice(3);
                        G.condition1 = 1;
                    }
                }
                if (G.condition1 == 1 && G.createdTanks[0].upgrades_various >= 10)
                {
                    G.condition1 = 2;
                    l.play_voice(4);
                }
                if (G.condition1 == 2 && G.createdTanks[0].upgrades_various >= 20)
                {
                    G.condition1 = 3;
                    l.timer1 = 0;
                }
                if (G.condition1 == 3)
                {
                    l.timer1++;
                    if (l.timer1 == 100)
                    {
                        G.scr_incrementCampaignLevel();
                        G.scr_incrementMaxVarious();
                        G.scr_incrementMaxVarious();
                        G.scr_incrementMaxVarious();
                        G.scr_incrementMaxVarious();
                        G.scr_incrementMaxVarious();
                        G.addNewsLine(0, "Power upgrades verhoogd", true);
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne8(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 2;
                Tanks(l, 6);
                for (int i = 0; i < 5; i++)
                {
                    Tank(i, 0, 1, 0, 0, "Holo", 1, 11, 4, 0);
                }
                Tank(5, 0, 1, 0, 20, Naam, 2, 1, 0, 20);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Geluid.play_music(5);
                G.speel_tank = 5;
                G.passief = false;
                l.gameConfigured = 1;
                // G.attempts is read before it is lowered. Entering with 4 plays voice 2, 3 plays
                // voice 4, 1 plays voice 5, and 2 plays none. Example: entry at 4 leaves 3; each
                // lost attempt restarts the room, and each setup lowers the count again.
                if (G.attempts == 4) l.play_voice(2);
                if (G.attempts == 3) l.play_voice(4);
                if (G.attempts == 1) l.play_voice(5);
                G.attempts--;
            }
            else
            {
                // timer1 is zeroed on every undecided call, so the 180-call countdown starts only
                // when condition1 turns 1.
                if (G.condition1 == 0)
                {
                    l.timer1 = 0;
                    int team = scr_winningTeam(l);
                    if (team == 2)
                    {
                        l.play_voice(3);
                        G.addNewsLine(0, Naam + " hakt heel Holo's team in de pan, in zijn eentje!", false);
                        G.condition1 = 1;
                    }
                    if (team == 1)
                    {
                        // A team-1 result is the player's loss. With attempts left, the room
                        // restarts and this call returns at once. With attempts at 0, voice 6
                        // plays and the level still advances after the countdown.
                        if (G.attempts == 0)
                        {
                            l.play_voice(6);
                            G.condition1 = 1;
                        }
                        else
                        {
                            Game.RoomRestart();
                            return;
                        }
                    }
                }
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 > 180)
                    {
                        G.scr_incrementCampaignLevel();
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne9(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 3;
                Tanks(l, 9);
                Tank(0, 0, 1, 0, 0, "Holo", 1, 11, 4, 5);
                Tank(1, 1, 1, 0, 0, "Holo", 1, 11, 4, 5);
                Tank(2, 0, 1, 0, 0, "Holo", 1, 11, 4, 5);
                Tank(3, 0, 1, 0, 0, Naam, 2, 1, G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious);
                Tank(4, 1, 1, 0, 0, "Player", 2, 1, 4, 5);
                Tank(5, 0, 1, 0, 0, "Player", 2, 1, 4, 5);
                Tank(6, 0, 1, 0, 0, "Player", 3, 7, 4, 5);
                Tank(7, 1, 1, 0, 0, "Player", 3, 7, 4, 5);
                Tank(8, 0, 1, 0, 0, "Player", 3, 7, 4, 5);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 15, 5);
                Geluid.play_music(5);
                G.speel_tank = 3;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
            }
            else
            {
                if (G.condition1 == 0)
                {
                    // Any positive winner ends the match. Team 2 gets voice 3, while team 1 and
                    // team 3 both take the else branch with voice 4. Every tank here is on team 1,
                    // 2 or 3, so a result of 0 does not arise.
                    int winningTeam = scr_winningTeam(l);
                    if (winningTeam > 0)
                    {
                        if (winningTeam == 2)
                        {
                            l.play_voice(3);
                            G.addNewsLine(0, "Mara Machtig wordt vrolijk van haar nieuwe trainee", false);
                        }
                        else
                        {
                            l.play_voice(4);
                            G.addNewsLine(0, "Mara Machtig doet haar best voor haar nieuwe trainee", false);
                        }
                        G.condition1 = 1;
                        l.timer1 = 0;
                    }
                }
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 > 180)
                    {
                        G.scr_incrementCampaignLevel();
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne10(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 2;
                l.numberOfCreatedTanks = 9;
                G.createdTanks.Clear();
                // Fixed start points, one row per roster index: tank i is placed at (poss[i,0],
                // poss[i,1]). The loop bound of 9 must match the nine rows.
                double[,] poss = { { 1088, 912 }, { 2592, 1712 }, { 3296, 1920 }, { 1984, 3296 }, { 4624, 4640 }, { 2448, 2512 }, { 2608, 592 }, { 2592, 3776 }, { 832, 3328 } };
                for (int i = 0; i < 9; i++)
                {
                    G.createdTanks.Add(l.Maak<Tank>(poss[i, 0], poss[i, 1]));
                }
                Tank(0, 0, 0, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(1, 1, 0, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(2, 1, 0, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(3, 0, 0, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(4, 0, 0, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(5, 0, 0, 0, 0, "Player", 2, 3, 6, 0);
                T(5).autoRejoin = true;
                Tank(6, 1, 0, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(7, 0, 0, 0, 0, "Holo", 1, 11, 0, 0);
                Tank(8, 0, 0, 0, 0, "Holo", 1, 11, 0, 0);
                G.speel_tank = 5;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
                // condition3 holds the last seen Tank instance count, starting at the nine created
                // here, so the first change is caught by comparison below.
                G.condition3 = 9;
            }
            else
            {
                // timer1 is incremented here and again inside the condition1 == 1 block. After the
                // win it therefore grows by two per call, and the > 160 exit comes about 80 calls
                // later.
                ++l.timer1;
                if (G.condition2 == 0 && l.timer1 > 400)
                {
                    l.play_voice(3);
                    G.condition2 = 1;
                }
                // Any change in the instance count plays voice 4 unless Geluid.StemSpeelt is true.
                // The new count is stored either way, so a change during a playing voice stays
                // silent.
                if (G.condition3 != l.instance_number<Tank>())
                {
                    if (!Geluid.StemSpeelt)
                        l.play_voice(4);
                    G.condition3 = l.instance_number<Tank>();
                }
                // The win test is the instance count alone: one Tank left, whichever it is.
                if (G.condition1 == 0 && l.instance_number<Tank>() == 1)
                {
                    l.play_voice(5);
                    G.condition1 = 1;
                    l.timer1 = 0;
                }
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 > 160)
                    {
                        G.addNewsLine(0, "Stan verdient eerste ster", true);
                        G.scr_incrementCampaignLevel();
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne11(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 2;
                Tanks(l, 2);
                Tank(0, 0, 0, 0, 0, Naam, 1, 1, G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious);
                Tank(1, 0, 50, 0, 0, "Mara Machtig", 2, 5, 8, 20);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 15, 15);
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
                Geluid.play_music(6);
                G.condition3 = 9;
            }
            else
            {
                if (G.condition1 == 0)
                {
                    // A team-2 win means Mara Machtig beat the player. Both results lead to state
                    // 1 and advance after 180 calls; this level has no restart path.
                    int winningTeam = scr_winningTeam(l);
                    if (winningTeam > 0)
                    {
                        if (winningTeam == 2)
                        {
                            l.play_voice(3);
                            G.addNewsLine(0, "Mara Machtig maakt eigen trainee in", false);
                        }
                        else
                        {
                            l.play_voice(4);
                            G.addNewsLine(0, "Mara Machtig wordt ingemaakt door eigen trainee!", false);
                        }
                        G.condition1 = 1;
                        l.timer1 = 0;
                    }
                }
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 > 180)
                    {
                        G.scr_incrementCampaignLevel();
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne12(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 2;
                Tanks(l, 7);
                Tank(0, 0, 0, 0, 0, Naam, 1, 1, G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious);
                Tank(1, 0, 50, 0, 0, "Mara Machtig", 1, 5, 8, 20);
                Tank(2, 0, 1, 0, 0, "Stan", 1, 12, 4, 5);
                for (int i = 3; i < 7; i++)
                    Tank(i, 0, 1, 0, 0, "Holo", 2, 11, 4, 5);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 15, 15);
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
                Geluid.play_music(7);
            }
            else
            {
                // condition2 steps through team-2 sizes 3, 2 and 1 in that order, with one voice
                // each. Each step requires the previous one to have fired.
                if (G.condition2 == 0 && scr_teamSize(l, 2) == 3)
                {
                    G.condition2 = 1;
                    l.play_voice(3);
                }
                if (G.condition2 == 1 && scr_teamSize(l, 2) == 2)
                {
                    G.condition2 = 2;
                    l.play_voice(4);
                }
                if (G.condition2 == 2 && scr_teamSize(l, 2) == 1)
                {
                    G.condition2 = 3;
                    l.play_voice(5);
                }
                // These fall voices are checked on every call. Bestaat guards both the index and
                // the tank's existence first.
                if (Bestaat(0) && G.createdTanks[0].fall)
                    l.play_voice(7);
                if (Bestaat(1) && G.createdTanks[1].fall)
                    l.play_voice(6);
                // A team-1 win goes to state 1 and advances. A team-2 win with attempts above 0
                // goes to state 2, which restarts the room 110 calls later. With attempts at 0 or
                // below, voice 10 plays and state 1 still advances. attempts drops on every loss;
                // for example, a loss at 1 restarts and leaves 0, and the next loss plays voice 10
                // and leaves -1.
                if (G.condition1 == 0)
                {
                    int winningTeam = scr_winningTeam(l);
                    if (winningTeam > 0)
                    {
                        if (winningTeam == 1)
                        {
                            l.play_voice(8);
                            G.condition1 = 1;
                        }
                        else
                        {
                            if (G.attempts > 0)
                            {
                                l.play_voice(9);
                                G.condition1 = 2;
                            }
                            else
                            {
                                l.play_voice(10);
                                G.condition1 = 1;
                            }
                            G.attempts--;
                        }
                        l.timer1 = 0;
                    }
                }
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 > 130)
                    {
                        G.addNewsLine(0, "Commander Uno geeft weer vol gas!", false);
                        G.scr_incrementCampaignLevel();
                        NaarBriefing();
                    }
                }
                if (G.condition1 == 2)
                {
                    l.timer1++;
                    if (l.timer1 > 110)
                    {
                        Game.RoomRestart();
                    }
                }
            }
        }
        private static void Campagne13(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 0;
                // Builds a solo time trial: one tank at (3392, 512) with z 0. The same point
                // serves as start, reset point and finish below.
                l.numberOfCreatedTanks = 1;
                G.createdTanks.Clear();
                G.createdTanks.Add(l.Maak<Tank>(3392, 512));
                G.createdTanks[0].z = 0;
                Tank(0, 1, 0, 0, 15, Naam, 1, 1, 0, 15);
                G.createdTanks[0].autoRejoin = true;
                G.createdTanks[0].tank_stability = 1;
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
                Geluid.play_music(4);
                l.CameraZonderTank();
                l.showTime = true;
            }
            else
            {
                Tank speler = G.createdTanks[0];
                // condition3 0 is the countdown. The tank is pinned to the start with speed 0 and
                // turned toward the first FaceDirection instance, if there is one. The camera
                // follows it from timer1 == 220, and after 455 the clock starts with condition3 1.
                if (G.condition3 == 0)
                {
                    speler.x = 3392;
                    speler.y = 512;
                    speler.speed = 0;
                    FaceDirection f = l.instance_find<FaceDirection>(0);
                    if (f != null)
                        speler.facing_direction = Gm.point_direction(3392, 512, f.x, f.y);
                    l.timer1++;
                    if (l.timer1 == 220)
                        l.CameraVolg(speler);
                    if (l.timer1 > 455)
                    {
                        G.condition3 = 1;
                        l.timer1 = 0;
                        l.play_voice(5);
                    }
                }
                // Only timeTicks is advanced here. This routine reads timeSeconds and resets it,
                // but never increases it.
                if (G.condition3 == 1)
                    l.timeTicks++;
                // A lap takes two steps. Coming within 500 of (2880, 2112) sets condition2, and
                // only then does a return within 100 of the start count as a finish. Under 40
                // seconds wins and stops the clock through condition3 2; otherwise the clock and
                // checkpoint reset and voice 3 plays.
                if (G.condition2 == 0 && Gm.point_distance(2880, 2112, speler.x, speler.y) < 500)
                    G.condition2 = 1;
                if (G.condition2 == 1 && Gm.point_distance(3392, 512, speler.x, speler.y) < 100)
                {
                    if (l.timeSeconds < 40)
                    {
                        G.condition2 = 0;
                        G.condition1 = 1;
                        G.condition3 = 2;
                        l.play_voice(4);
                        G.addNewsLine(0, Naam + " haalt rondetijd van " +
                            Rondetijd(l) +
                            " bij eerste snelheidsuitdaging", false);
                    }
                    else
                    {
                        G.condition2 = 0;
                        l.timeSeconds = 0;
                        l.timeTicks = 0;
                        l.play_voice(3);
                    }
                }
                // A fall moves the tank back to the start and clears the checkpoint and the clock.
                // condition3 is left alone, so the countdown does not repeat.
                if (speler.fall)
                {
                    speler.x = 3392;
                    speler.y = 512;
                    G.condition2 = 0;
                    l.timeSeconds = 0;
                    l.timeTicks = 0;
                }
                // timer1 has stayed at 0 since the countdown ended, so the star, both news lines
                // and the room change come 231 calls after the win.
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 > 230)
                    {
                        G.scr_incrementCampaignLevel();
                        G.scr_incrementStars();
                        G.addNewsLine(0, "Holo verdient tweede ster!", true);
                        G.addNewsLine(0, Naam + " verdient tweede ster!", true);
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne14(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 3;
                Tanks(l, 15);
                Tank(0, 0, 1, 0, 0, Naam, 1, 1, G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious);
                for (int i = 1; i < 5; i++)
                    Tank(i, 0, 1, 0, 0, "Tank", 1, 1, 4, 5);
                for (int i = 5; i < 10; i++)
                    Tank(i, 0, 1, 0, 0, "Tank", 2, 7, 4, 5);
                for (int i = 10; i < 15; i++)
                    Tank(i, 0, 1, 0, 0, "Tank", 3, 4, 4, 5);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 22, 15);
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                l.restartOnEnter = true;
                l.play_voice(2);
                Geluid.play_music(5);
            }
            else
            {
                if (G.condition1 == 0)
                {
                    // While undecided, two checks can end the match: no Tank instance left on team
                    // 1, or team 1 as the only surviving team. Both run in the same call, and each
                    // sets condition1 to 1; after that, Space advances.
                    if (scr_teamSize(l, 1) == 0)
                    {
                        G.condition1 = 1;
                        G.addNewsLine(0, "Is " + Naam + " zijn 2 sterren waard?", false);
                        l.play_voice(3);
                    }
                    if (scr_winningTeam(l) == 1)
                    {
                        G.condition1 = 1;
                        G.addNewsLine(0, "Controller " + Naam + " hakt er op los", false);
                        l.play_voice(4);
                    }
                }
                else
                {
                    if (l.keyboard_check(Key.Space))
                    {
                        G.scr_incrementCampaignLevel();
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne15(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 2;
                Tanks(l, 4);
                Tank(0, 0, 0, 0, 0, Naam, 1, 1, G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious);
                Tank(1, 0, 50, 0, 0, "Mara Machtig", 1, 5, 8, 20);
                Tank(2, 0, 1, 0, 0, "Holo", 2, 11, 6, 5);
                Tank(3, 0, 8, 0, 0, "Uno", 2, 9, 8, 20);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 25, 25);
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(2);
                Geluid.play_music(7);
            }
            else
            {
                // team is recomputed on every call, including during the 230-call wait. The reward
                // test at the end uses this fresh value, not the result that started the wait.
                int team = scr_winningTeam(l);
                if (G.condition1 == 0 && team > 0)
                {
                    if (team == 1)
                    {
                        l.play_voice(7);
                        G.addNewsLine(0, "Mara Machtig en " + Naam + " maken Uno en Holo in!", false);
                    }
                    else
                    {
                        l.play_voice(8);
                        G.addNewsLine(0, "Uno en Holo maken Mara Machtig en " + Naam + " in!", false);
                    }
                    G.condition1 = 1;
                    l.timer1 = 0;
                }
                // While the match is open, each of the four named tanks gets one voice the first
                // time it is gone, latched in condition2 to condition5. In the call where a winner
                // appears, condition1 is already 1 and these checks are skipped.
                if (G.condition1 == 0)
                {
                    if (G.condition2 == 0 && !Bestaat(0))
                    {
                        G.condition2 = 1;
                        l.play_voice(5);
                    }
                    if (G.condition3 == 0 && !Bestaat(1))
                    {
                        G.condition3 = 1;
                        l.play_voice(6);
                    }
                    if (G.condition4 == 0 && !Bestaat(2))
                    {
                        G.condition4 = 1;
                        l.play_voice(3);
                    }
                    if (G.condition5 == 0 && !Bestaat(3))
                    {
                        G.condition5 = 1;
                        l.play_voice(4);
                    }
                }
                if (G.condition1 == 1)
                {
                    l.timer1++;
                    if (l.timer1 > 230)
                    {
                        if (team == 1)
                        {
                            G.scr_incrementMaxVarious();
                            G.addNewsLine(0, "Power upgrades verhoogd", true);
                        }
                        G.scr_incrementCampaignLevel();
                        NaarBriefing();
                    }
                }
            }
        }
        private static void Campagne16(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 2;
                Tanks(l, 12);
                // All twelve entries get autoRejoin with 10 autoRejoinLives before
                // Spelconfiguratie.Tank runs. The player's config and texture come from
                // G.tuning_selectedtank and G.tuning_selectedcolor, and every tank is on team 0.
                for (int i = 0; i < 12; i++)
                {
                    T(i).autoRejoin = true;
                    T(i).autoRejoinLives = 10;
                }
                Tank(0, G.tuning_selectedtank, 0, 0, 0, Naam, 0, G.tuning_selectedcolor, G.currentMaxUpgradesWeapon, G.currentMaxUpgradesVarious);

                // Opponents alternate config by index parity, odd 1 and even 0, and use their own
                // index as textuur for i from 1 to 11.
                for (int i = 1; i < 12; i++)
                    Tank(i, i % 2 == 1 ? 1 : 0, 1, 0, 0, "Tank", 0, i, 6, 5);
                Spelconfiguratie.scr_placeTanksCircle(l);
                Spelconfiguratie.scr_placeUpgrades(l, 100, 0);
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                l.play_voice(3);
                Geluid.play_music(6);
            }
            else
            {
                // The first fall of tank 0 switches to state 1 with voice 4. While the tank then
                // exists, timer2 counts, and past 450 the remaining autoRejoinLives are shown.
                // Once it is gone, a Space prompt appears, and Space sets timer1 to 900, which
                // passes the > 120 test in the same call.
                if (G.condition1 == 0)
                {
                    if (T(0).fall)
                    {
                        G.condition1 = 1;
                        l.play_voice(4);
                    }
                }
                else
                {
                    if (Bestaat(0))
                    {
                        l.timer2++;
                        if (l.timer2 > 450)
                        {
                            l.helpText = T(0).autoRejoinLives.ToString() + " pogingen resterend.";
                            l.showHelpText = true;
                            l.helpTextLines = 1;
                        }
                    }
                    else
                    {
                        l.helpText = "Druk op spatie om verder te gaan.";
                        l.showHelpText = true;
                        l.helpTextLines = 1;
                        if (l.keyboard_check(Key.Space))
                            l.timer1 = 900;
                    }
                }
                // timer1 also counts on every call in which at most one Tank instance remains, so
                // the level ends about 121 calls after that.
                if (l.instance_number<Tank>() <= 1)
                    l.timer1++;
                if (l.timer1 > 120)
                {
                    G.addNewsLine(0, "Hevige veldslag op trainingsveld", false);
                    G.scr_incrementCampaignLevel();
                    NaarBriefing();
                }
            }
        }
        private static void Campagne17(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 0;
                l.numberOfCreatedTanks = 1;
                G.createdTanks.Clear();
                G.createdTanks.Add(l.Maak<Tank>(256, 512));
                G.createdTanks[0].z = 0;
                Tank(0, G.tuning_selectedtank, 0, 0, 15, Naam, 0, G.tuning_selectedcolor, 0, 30);
                G.createdTanks[0].autoRejoin = true;
                G.createdTanks[0].lose_powerupgrades = false;
                G.createdTanks[0].tank_stability = G.tuning_selectedstability;
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                Geluid.play_music(4);
                l.CameraZonderTank();
                l.showTime = true;
                // With three stars already, condition4 starts at 1, so Return can leave at once.
                // timer1 starts at 400, which cuts the countdown past 455 down to 56 calls.
                if (G.currentAmountOfStars == 3)
                {
                    G.condition4 = 1;
                    l.play_voice(4);
                    l.timer1 = 400;
                }
                else
                {
                    l.play_voice(3);
                }
            }
            else
            {
                Tank speler = G.createdTanks[0];
                FaceDirection f = l.instance_find<FaceDirection>(0);
                // Coming within 250 of (3648, 1024) sets upgrades_various back to 15 on every such
                // call. The countdown and the fall reset below do the same.
                if (Gm.point_distance(3648, 1024, speler.x, speler.y) < 250)
                {
                    speler.upgrades_various = 15;
                }
                // Works like level 13's countdown, except that CameraVolg is called on every call
                // once timer1 passes 220, not only once. No voice plays when the clock starts.
                if (G.condition3 == 0)
                {
                    speler.x = 256;
                    speler.y = 512;
                    speler.speed = 0;
                    if (f != null)
                        speler.facing_direction = Gm.point_direction(256, 512, f.x, f.y);
                    speler.upgrades_various = 15;
                    l.timer1++;
                    if (l.timer1 > 220)
                        l.CameraVolg(speler);
                    if (l.timer1 > 455)
                    {
                        G.condition3 = 1;
                        l.timer1 = 0;
                    }
                }
                if (G.condition3 == 1)
                    l.timeTicks++;
                if (G.condition2 == 0 && Gm.point_distance(3392, 3456, speler.x, speler.y) < 500)
                    G.condition2 = 1;
                // A finish is a return within 200 of the start after the (3392, 3456) checkpoint.
                // 33 seconds or less earns the star once; 31 or less, once that star is held,
                // raises the power cap and moves to state 2. Example: a first finish at 30 seconds
                // passes both tests in order in one call. Every finish resets the clock for
                // another lap.
                if (G.condition2 == 1 && Gm.point_distance(256, 512, speler.x, speler.y) < 200)
                {
                    if (l.timeSeconds <= 33 && G.condition4 == 0)
                    {
                        G.condition4 = 1;
                        l.play_voice(4);
                        G.scr_incrementStars();
                        G.addNewsLine(0, Naam + " verdient derde ster!", true);
                    }
                    if (l.timeSeconds <= 31 && G.condition4 == 1)
                    {
                        G.condition4 = 2;
                        l.play_voice(5);
                        G.scr_incrementMaxVarious();
                        G.addNewsLine(0, "Power upgrades verhoogd", true);
                        l.timer1 = 0;
                    }
                    G.condition2 = 0;
                    l.timeSeconds = 0;
                    l.timeTicks = 0;
                }
                // State 1 lets the player leave with Return at any time. State 2 leaves by itself
                // 111 calls after the raise. Both exits return early, skipping the fall handling
                // in that call.
                if (G.condition4 == 1 && l.keyboard_check(Key.Return))
                {
                    G.scr_incrementCampaignLevel();
                    NaarBriefing();
                    return;
                }
                else
                {
                    if (G.condition4 == 2)
                    {
                        l.timer1++;
                        if (l.timer1 > 110)
                        {
                            G.scr_incrementCampaignLevel();
                            NaarBriefing();
                            return;
                        }
                    }
                }
                // Like a finish, a fall clears the checkpoint and the clock. It also returns the
                // tank to the start, re-aims it and refills upgrades_various.
                if (speler.fall)
                {
                    speler.x = 256;
                    speler.y = 512;
                    if (f != null)
                        speler.facing_direction = Gm.point_direction(256, 512, f.x, f.y);
                    speler.upgrades_various = 15;
                    G.condition2 = 0;
                    l.timeSeconds = 0;
                    l.timeTicks = 0;
                }
            }
        }
        private static void Campagne18(Level l)
        {
            if (l.gameConfigured == 0)
            {
                G.number_of_teams = 0;
                l.numberOfCreatedTanks = 1;
                G.createdTanks.Clear();
                G.createdTanks.Add(l.Maak<Tank>(800, 800));
                G.createdTanks[0].z = 0;
                Tank(0, G.tuning_selectedtank, 0, 0, 15, Naam, 0, G.tuning_selectedcolor, 0, 30);
                G.createdTanks[0].autoRejoin = true;
                G.createdTanks[0].lose_powerupgrades = false;
                G.createdTanks[0].tank_stability = G.tuning_selectedstability;
                G.speel_tank = 0;
                G.passief = false;
                l.gameConfigured = 1;
                Geluid.play_music(5);
                // Builds the castle after the single tank is set up. This level plays no opening
                // voice and never advances the campaign.
                scr_createCastle1(l);
            }
            else
            {
                // Return restarts the room; nothing else runs in this level's script.
                if (l.keyboard_check(Key.Return))
                    Game.RoomRestart();
            }
        }

        // Castle tower
        public static void scr_createStoneWall(Level l, double x, double y, double z, int nx, int ny, int nz)
        {
            // Places nz layers of an nx by ny grid of Steen, stepping 64 in x and y and 48 in z
            // per layer, with tz0 and tz1 set to the stone's z. Example: nx 10, ny 2, nz 5 makes
            // 100 stones spanning x to x+576, y to y+64 and z to z+192. A zero count creates
            // nothing.
            for (int i = 0; i < nz; i++)
            {
                for (int j = 0; j < nx; j++)
                {
                    for (int k = 0; k < ny; k++)
                    {
                        Steen steen = l.Maak<Steen>(x + j * 64,
                            y + k * 64);
                        steen.z = z + i * 48;
                        steen.tz0 = steen.tz1 = steen.z;
                    }
                }
            }
        }
        /// <summary>
        /// Builds four five-layer walls and an eight-layer tower. North and south walls are 10 by 2
        /// at y 64 and 704. West and east walls are 2 by 6 at x 64 and 704, starting at y 192. The
        /// tower is one column at (352, 352) reaching z 336, for 328 stones in all.
        /// </summary>
        public static void scr_createCastle1(Level l)
        {
            //walls
            scr_createStoneWall(l, 64, 64, 0, 10, 2, 5);
            scr_createStoneWall(l, 64, 704, 0, 10, 2, 5);
            scr_createStoneWall(l, 64, 192, 0, 2, 6, 5);
            scr_createStoneWall(l, 704, 192, 0, 2, 6, 5);
            //tower
            scr_createStoneWall(l, 352, 352, 0, 1, 1, 8);
        }
    }
}
