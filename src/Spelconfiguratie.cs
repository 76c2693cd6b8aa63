/*
 * Picks a room and then fills it for the chosen game style. scr_configure_Room runs KiesRoom and
 * stores the room name in G.level before switching to the Level room. scr_configure_Game
 * dispatches on the same style to campaign, quick-game, custom or network setup. Quick-game and
 * network setup share one pattern: MaakTanks refills G.createdTanks, Tank or Configureer sets each
 * entry by index, scr_placeTanksCircle places them, and upgrades are spawned. Custom setup creates
 * and places its own tanks without G.createdTanks, so MaakTanks must run before any by-index
 * configuration or circle placement.
 */
using System;

namespace GDF_shockwave
{
    /// <summary>
    /// De lijsten met spelvarianten (Mappen/QuickGames) en het plaatsen/inrichten van de tanks
    /// en upgrades in de kamer.
    /// </summary>
    public static class Spelconfiguratie
    {
        public static readonly string[] QuickGames =
        {
            "FAIRY", "QUICKY", "BUSY", "GOOVY", "BUMPY", "THRILLY",
            "SCARY", "SKILLY", "RELAXY", "SHOOTY"
        };

        /// <summary>
        /// Same order as the room array used for gameStyle 2 in KiesRoom, so index 0 TINY matches
        /// roomTiny and index 5 RACE1 matches room_race1.
        /// </summary>
        public static readonly string[] Mappen = { "TINY", "SMALL", "AVG", "LARGE", "HUGE", "RACE1" };

        // ------------------------------------------------------------------
        //  GML: scr_configure_Room
        // ------------------------------------------------------------------
        public static void scr_configure_Room(int gameStyle, int quickGame, int map, int campagneLevel)
        {
            // GotoRoom is given only the type Level, so the chosen room name reaches the new room
            // solely through G.level.
            G.level = KiesRoom(gameStyle, quickGame, map, campagneLevel);
            GDF.Game.GotoRoom(typeof(Level));
        }

        /// <summary>De naam van de te kiezen kamer, zonder te navigeren.</summary>
        public static string KiesRoom(int gameStyle, int quickGame, int map, int campagneLevel)
        {
            // Starts from the current G.level, so an unmatched style or case returns the previous
            // room unchanged. For example, campagneLevel 19, quickGame 6 or gameStyle 4 all keep
            // the old value.
            string level = G.level;
            // Campaign style maps levels 1 to 18 onto rooms. Several levels share a room, for
            // example 3, 6, 8, 9, 11, 12 and 14 all use roomLarge.
            if (gameStyle == 0)
            {
                switch (campagneLevel)
                {
                    case 1:
                    case 2:
                        level = "roomSmall";
                        break;

                    case 3:
                    case 6:
                    case 8:
                    case 9:
                    case 11:
                    case 12:
                    case 14:
                        level = "roomLarge";
                        break;

                    case 4:
                    case 5:
                    case 16:
                    case 18:
                        level = "roomAvg";
                        break;

                    case 7:
                    case 15:
                        level = "roomHuge";
                        break;

                    case 10:
                        level = "room_mikOefening";
                        break;

                    case 13:
                        level = "room_speedChallenge1";
                        break;

                    case 17:
                        level = "room_speedChallenge2";
                        break;
                }
            }
            // Only quick games 0 to 5 have a room: 0 gives roomLarge, 1 gives roomTiny, and 2 to 5
            // share roomHuge.
            if (gameStyle == 1)
            {
                switch (quickGame)
                {
                    case 0:
                        level = "roomLarge";
                        break;

                    case 1:
                        level = "roomTiny";
                        break;

                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        level = "roomHuge";
                        break;
                }
            }
            if (gameStyle == 2)
            {
                string[] mappen = { "roomTiny", "roomSmall", "roomAvg", "roomLarge", "roomHuge", "room_race1" };
                // Clamps the map index into 0..5 instead of throwing. Map -1 gives roomTiny and
                // map 9 gives room_race1.
                level = mappen[Math.Max(0, Math.Min(mappen.Length - 1, map))];
            }
            // Style 3 always uses room_race2. Style 4 has no branch here and keeps G.level.
            if (gameStyle == 3)
            {
                level = "room_race2";
            }

            return level;
        }

        // ------------------------------------------------------------------
        //  GML: scr_configure_Game
        // ------------------------------------------------------------------
        public static void scr_configure_Game(Level level, int gameStyle, int quickGame, int campagneLevel)
        {
            // Reset on every configuration because scr_GameThrilly is the only setup here that
            // sets it true. Without this, a later game would inherit the passive flag.
            G.passief = false;
            switch (gameStyle)
            {
                case 0:
                    Campagne.scr_configure_CampaignGame(level, campagneLevel);
                    break;

                case 1:
                    scr_configure_QuickGame(level, quickGame);
                    break;

                case 2:
                    scr_configure_CustomGame(level);
                    break;

                // Style 3 does no setup in this method.
                case 3:
                    break;

                case 4:
                    scr_configure_Netwerkspel(level);
                    break;
            }
        }

        // ------------------------------------------------------------------
        //  GML: scr_configure_QuickGame
        // ------------------------------------------------------------------
        private static void scr_configure_QuickGame(Level level, int nummer)
        {
            // A number outside 0..5 matches no case, so no tanks or upgrades are created.
            switch (nummer)
            {
                case 0:
                    scr_GameFairy(level);
                    break;

                case 1:
                    scr_GameQuicky(level);
                    break;

                case 2:
                    scr_GameBusy(level);
                    break;

                case 3:
                    scr_GameGoovy(level);
                    break;

                case 4:
                    scr_GameBumpy(level);
                    break;

                case 5:
                    scr_GameThrilly(level);
                    break;
            }
        }

        // ------------------------------------------------------------------
        //  GML: scr_MaakTank voor `aantal` tanks, opgeslagen in G.createdTanks;
        //  scr_Tank(nummer, config, ai, ...) configureert tank `nummer` uit die lijst.
        // ------------------------------------------------------------------
        public static void MaakTanks(Level level, int aantal)
        {
            // This count is what scr_placeTanksCircle divides the circle by and loops over.
            // Clearing the list makes indices 0..aantal-1 refer only to this game's tanks. Each
            // tank spawns at (0,0) and is positioned later.
            level.numberOfCreatedTanks = aantal;
            G.createdTanks.Clear();
            for (int i = 0; i < aantal; i++)
            {
                G.createdTanks.Add(level.Maak<Tank>(0, 0));
            }
        }

        /// <summary>
        /// Configures a tank that MaakTanks already created. nummer must be below the count given
        /// there, or the list indexer throws ArgumentOutOfRangeException. arg3 is not passed on,
        /// and the remaining arguments are forwarded to Configureer in the same order.
        /// </summary>
        public static void Tank(int nummer, int config, int ai, int arg3, int rood, int geel,
                                string naam, int team, int textuur, int maxRood = 0, int maxGeel = 0)
        {
            G.createdTanks[nummer].Configureer(config, ai, rood, geel, naam, team, textuur, maxRood, maxGeel);
        }

        // GML (scr_GameFairy etc.): tank i op een cirkel rond de kamer, met het gezicht naar obj_faceDirection
        public static void scr_placeTanksCircle(Level level)
        {
            // Splits 360 into equal steps, so 4 tanks give steps of 90 and tank i gets angle 90*i
            // before scaling by G.con_pi. With zero tanks the division yields Infinity, but the
            // loop does not run.
            double segment = 360.0 / level.numberOfCreatedTanks;
            // The FaceDirection instance is optional. Without it the tanks keep whatever
            // facing_direction they already had.
            FaceDirection face = level.instance_find<FaceDirection>(0);
            for (int i = 0; i < level.numberOfCreatedTanks; i++)
            {
                Tank tank = G.createdTanks[i];
                // The radius is one third of the room width on both axes, so the layout is a
                // circle even in a non-square room. Tank 0 has cosine 1, so it lands at x =
                // width/2 - width/3 = width/6, left of centre.
                tank.x = level.RoomBreedte / 2.0 - Math.Cos(segment * i * G.con_pi) * level.RoomBreedte * (1.0 / 3.0);
                tank.y = level.RoomHoogte / 2.0 + Math.Sin(segment * i * G.con_pi) * level.RoomBreedte * (1.0 / 3.0);
                if (face != null)
                {
                    tank.facing_direction = Gm.point_direction(tank.x, tank.y, face.x, face.y);
                }
                // The start point and both tx/ty pairs are all set to the placed position, so
                // every stored position agrees with where the tank now stands.
                tank.startX = tank.x;
                tank.startY = tank.y;
                tank.tx0 = tank.tx1 = tank.x;
                tank.ty0 = tank.ty1 = tank.y;
            }
        }

        public static void scr_placeUpgrades(Level level, int rood, int geel)
        {
            for (int i = 0; i < rood; i++)
            {
                level.Maak<UpgradeWapen>(0, 0);
            }
            for (int j = 0; j < geel; j++)
            {
                level.Maak<UpgradePower>(0, 0);
            }
        }

        public static void scr_placeUpgradesByMode(Level level, int modus)
        {
            // Scales with room width and mode. Width 800 with mode 2 gives rood = round(9) = 9 and
            // geel = round(5) = 5, and mode 0 always gives 1 and 1. Math.Round rounds halves to
            // even, so width 300 with mode 1 gives rood = round(2.5) = 2.
            int rood = (int)Math.Round(1 + level.RoomBreedte / 200.0 * modus);
            int geel = (int)Math.Round(1 + level.RoomBreedte / 400.0 * modus);
            scr_placeUpgrades(level, rood, geel);
        }

        // ------------------------------------------------------------------
        //  GML: scr_GameFairy
        // ------------------------------------------------------------------
        private static void scr_GameFairy(Level level)
        {
            // Four tanks with config 0 and ai 1, no teams, texture 1, and maximums 12 and 20.
            // speel_tank is set to index 0.
            G.number_of_teams = 0;
            MaakTanks(level, 4);
            Tank(0, 0, 1, 0, 0, 0, "tank1", 0, 1, 12, 20);
            Tank(1, 0, 1, 0, 0, 0, "tank2", 0, 1, 12, 20);
            Tank(2, 0, 1, 0, 0, 0, "tank3", 0, 1, 12, 20);
            Tank(3, 0, 1, 0, 0, 0, "tank4", 0, 1, 12, 20);
            scr_placeTanksCircle(level);
            Geluid.play_music(5);
            scr_placeUpgrades(level, 15, 5);
            G.speel_tank = 0;
        }

        // ------------------------------------------------------------------
        //  GML: scr_GameQuicky
        // ------------------------------------------------------------------
        private static void scr_GameQuicky(Level level)
        {
            G.number_of_teams = 0;
            MaakTanks(level, 8);
            for (int i = 0; i < 8; i++)
            {
                Tank(i, 1, 1, 0, 0, 0, "tank", 0, 1, 12, 20);
            }
            scr_placeTanksCircle(level);
            scr_placeUpgrades(level, 20, 5);
            Geluid.play_music(7);
            G.speel_tank = 0;
        }

        // ------------------------------------------------------------------
        //  GML: scr_GameBusy
        // ------------------------------------------------------------------
        private static void scr_GameBusy(Level level)
        {
            // Sixteen tanks in four teams of four, indexed team*4+tank. For example, team 2 and
            // tank 3 give index 11, config 3, ai ai[3] = 1, team number 3 (teams are 1-based) and
            // texture textures[2] = 6.
            MaakTanks(level, 16);
            G.number_of_teams = 4;
            int[] textures = { 2, 5, 6, 10 };
            int[] ai = { 1, 2, 3, 1 };
            for (int team = 0; team < 4; team++)
            {
                for (int tank = 0; tank < 4; tank++)
                {
                    Tank(team * 4 + tank, tank, ai[tank], 0, 0, 0, "tank", team + 1, textures[team], 12, 20);
                }
            }
            scr_placeTanksCircle(level);
            Geluid.play_music(6);
            scr_placeUpgrades(level, 25, 15);
            G.speel_tank = 9;
        }

        // ------------------------------------------------------------------
        //  GML: scr_GameGoovy
        // ------------------------------------------------------------------
        private static void scr_GameGoovy(Level level)
        {
            // Twelve identical tanks named "nina", all with ai value 50 and no teams.
            MaakTanks(level, 12);
            G.number_of_teams = 0;
            for (int i = 0; i < 12; i++)
            {
                Tank(i, 0, 50, 0, 0, 0, "nina", 0, 1, 12, 20);
            }
            scr_placeTanksCircle(level);
            scr_placeUpgrades(level, 25, 25);
            Geluid.play_music(7);
            G.speel_tank = 9;
        }

        // ------------------------------------------------------------------
        //  GML: scr_GameBumpy
        // ------------------------------------------------------------------
        private static void scr_GameBumpy(Level level)
        {
            // Eight tanks, each with its own ai value and texture. Index 7 is the only one with ai
            // 0, and speel_tank is set to that index.
            MaakTanks(level, 8);
            G.number_of_teams = 0;
            Tank(0, 0, 1, 0, 0, 0, "normal", 0, 8, 12, 20);
            Tank(1, 1, 2, 0, 0, 0, "bram", 0, 6, 12, 20);
            Tank(2, 2, 3, 0, 0, 0, "joost", 0, 3, 12, 20);
            Tank(3, 3, 4, 0, 0, 0, "dude", 0, 2, 12, 20);
            Tank(4, 1, 5, 0, 0, 0, "femke", 0, 11, 12, 20);
            Tank(5, 0, 8, 0, 0, 0, "ruud", 0, 12, 12, 20);
            Tank(6, 0, 50, 0, 0, 0, "nina", 0, 5, 12, 20);
            Tank(7, 0, 0, 0, 0, 0, "player", 0, 1, 12, 20);
            scr_placeTanksCircle(level);
            scr_placeUpgrades(level, 30, 30);
            Geluid.play_music(7);
            G.speel_tank = 7;
        }

        // ------------------------------------------------------------------
        //  GML: scr_GameThrilly
        // ------------------------------------------------------------------
        private static void scr_GameThrilly(Level level)
        {
            // Nine tanks, almost all with ai 0 except index 6, which has ai 8. This is the only
            // setup here that turns G.passief on.
            MaakTanks(level, 9);
            G.number_of_teams = 0;
            Tank(0, 0, 0, 0, 0, 0, "normal", 0, 8, 12, 20);
            Tank(1, 1, 0, 0, 0, 0, "bram", 0, 6, 12, 20);
            Tank(2, 2, 0, 0, 0, 0, "joost", 0, 3, 12, 20);
            Tank(3, 3, 0, 0, 0, 0, "dude", 0, 2, 12, 20);
            Tank(4, 0, 0, 0, 0, 0, "femke", 0, 11, 12, 20);
            Tank(5, 1, 0, 0, 0, 0, "kbw", 0, 10, 12, 20);
            Tank(6, 0, 8, 0, 0, 0, "ruud", 0, 12, 12, 20);
            Tank(7, 3, 0, 0, 0, 0, "nina", 0, 5, 12, 20);
            Tank(8, 2, 0, 0, 0, 0, "player", 0, 1, 12, 20);
            scr_placeTanksCircle(level);
            scr_placeUpgrades(level, 30, 30);
            Geluid.play_music(7);
            G.passief = true;
            G.speel_tank = 0;
        }

        // ------------------------------------------------------------------
        //  GML: scr_configure_Netwerkspel
        //
        //  De roster komt uit NetwerkSpel.Spelers (alle deelnemers, lokale spelers erin verwerkt).
        // ------------------------------------------------------------------
        private static void scr_configure_Netwerkspel(Level level)
        {
            // Fewer than two teams means no teams (0), which the per-player team clamp below
            // relies on.
            G.number_of_teams = NetwerkSpel.Teams >= 2 ? NetwerkSpel.Teams : 0;
            var spelers = NetwerkSpel.Spelers;

            MaakTanks(level, spelers.Count);

            for (int i = 0; i < spelers.Count; i++)
            {
                NetwerkSpel.Speler s = spelers[i];
                // With teams, each player's team is clamped into 1..number_of_teams. With 3 teams,
                // s.Team 0 becomes 1 and s.Team 5 becomes 3. Without teams every tank gets team 0.
                int team = G.number_of_teams >= 2
                    ? Math.Max(1, Math.Min(G.number_of_teams, s.Team))
                    : 0;
                // Texture follows the team when teams are active, otherwise the player's 1-based
                // position. In a free-for-all, player i = 2 uses Textuur(3).
                int textuur = NetwerkSpel.Textuur(team > 0 ? team : i + 1);

                Tank tank = G.createdTanks[i];
                tank.Configureer(s.TankType, s.Ai, 0, 0, s.Naam, team, textuur, NetwerkSpel.MaxRood, NetwerkSpel.MaxGeel);
                // Mensentanks: id meegeven; AI-tanks: -1 (accepteer ieder).
                tank.bestuurder = s.Ai == 0 ? s.NetwerkId : -1;
                // Rejoining is enabled only with more than one life, but the life count is copied
                // either way.
                tank.autoRejoin = NetwerkSpel.Levens > 1;
                tank.autoRejoinLives = NetwerkSpel.Levens;
            }

            // Placement runs after configuration and uses the count MaakTanks stored. An empty
            // roster places nothing.
            scr_placeTanksCircle(level);
            scr_placeUpgrades(level, NetwerkSpel.Rood, NetwerkSpel.Geel);
            Geluid.play_music(7);
            // -1 matches no index in G.createdTanks.
            G.speel_tank = -1;
        }

        // ------------------------------------------------------------------
        //  GML: scr_configure_CustomGame
        // ------------------------------------------------------------------
        private static void scr_configure_CustomGame(Level level)
        {
            // Upgrades are placed first, so they appear even when the early return below creates
            // no tanks.
            scr_placeUpgradesByMode(level, G.upgradeamountmode);
            int totalTanks = 0;
            // Reads team_tanks only for teams 1..number_of_teams and types 1..4. Row 0 and column
            // 0 are never read, so the array needs at least number_of_teams+1 rows and 5 columns.
            for (int team = 1; team <= G.number_of_teams; team++)
            {
                for (int tankType = 1; tankType < 5; tankType++)
                {
                    totalTanks += G.team_tanks[team, tankType];
                }
            }
            // Returning here keeps 360 from being divided by zero below.
            if (totalTanks == 0)
            {
                return;
            }
            double segment = 360.0 / totalTanks;
            FaceDirection face = level.instance_find<FaceDirection>(0);
            // Running position across all teams and types, so every tank shares one evenly spaced
            // circle, grouped by team. With two teams of three tanks each, segment is 60, team 1
            // fills positions 0 to 2 and team 2 fills positions 3 to 5.
            int nummer = 0;

            for (int team = 1; team <= G.number_of_teams; team++)
            {
                for (int tankType = 1; tankType < 5; tankType++)
                {
                    for (int n = 0; n < G.team_tanks[team, tankType]; n++)
                    {
                        // Created directly rather than through MaakTanks, so G.createdTanks and
                        // numberOfCreatedTanks stay as they were.
                        Tank tank = level.Maak<Tank>(0, 0);
                        // The 1-based type becomes config tankType-1, and the team number is
                        // passed as the ai, team and textuur arguments. Names read like "team 2,
                        // type 3, nr 0".
                        tank.Configureer(tankType - 1, team, 0, 0, "team " + team + ", type " + tankType + ", nr " + n, team, team, 0, 0);
                        tank.x = level.RoomBreedte / 2.0 - Math.Cos(segment * nummer * G.con_pi) * level.RoomBreedte * (1.0 / 3.0);
                        tank.y = level.RoomHoogte / 2.0 + Math.Sin(segment * nummer * G.con_pi) * level.RoomBreedte * (1.0 / 3.0);
                        if (face != null)
                        {
                            tank.facing_direction = Gm.point_direction(tank.x, tank.y, face.x, face.y);
                        }
                        tank.tx0 = tank.tx1 = tank.x;
                        tank.ty0 = tank.ty1 = tank.y;
                        nummer++;
                    }
                }
            }
        }
    }
}
