/*
 * Holds the game-wide static state: the tank and rallypoint lists, game mode, camera, level
 * settings and the campaign progress. The progress lives in the DataBase "voortgang", which
 * LaadVoortgang must create before BewaarVoortgang, Nieuws or addNewsLine are called, because the
 * field is null until then. Loading copies every stored value into the static fields, and each
 * increment helper changes one counter and saves the whole record at once. The news text is kept
 * only in the database, not in a field, so addNewsLine saves it by itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GDF_shockwave
{
    /// <summary>
    /// Globale variabelen (de GameMaker globalvar).
    /// </summary>
    public static class G
    {
        // ================================================================
        // spelstand en voortgang
        // ================================================================

        /// <summary>
        /// Alle op dit moment bestaande tanks.
        /// </summary>
        public static readonly List<Tank> createdTanks = new List<Tank>();
        public static readonly List<Rallypoint> rallypoints = new List<Rallypoint>();

        public static bool passief = false;

        /// <summary>Is dit een netwerkspel?</summary>
        public static bool netwerkspel;

        /// <summary>De huidige campagnedag.</summary>
        public static int currentDay;

        /// <summary>Is er al een nieuwsregel toegevoegd? GM: todaysnews_added.</summary>
        public static bool newsLineAdded;

        /// <summary>Sterren en upgrades van de campagnespeler.</summary>
        public static int currentAmountOfStars;
        public static int currentAmountOfUsedStars;
        public static int currentMaxUpgradesWeapon;
        public static int currentMaxUpgradesVarious;

        /// <summary>
        /// Een dag verder in de campagne (GM: incrementDay).
        /// </summary>
        public static void scr_incrementDay()
        {
            // The day only changes here, and it is saved straight away, so a crash after this call
            // still keeps the new day.
            currentDay++;
            BewaarVoortgang();
        }

        /// <summary>De opgeslagen voortgang.</summary>
        private static DataBase voortgang;

        /// <summary>
        /// De voortgang (campaign_level, stars, power_level, tankname ...) uit de save-map.
        /// </summary>
        public static void LaadVoortgang()
        {
            // A new DataBase starts empty, and Load runs only when a saved file exists, so the
            // first start reaches the defaults block below.
            voortgang = new DataBase("voortgang");
            if (voortgang.ExistsOnHD()) voortgang.Load();

            // The key "level" is the marker for a fresh save: when it is missing, every default is
            // written. Other missing keys are not filled in here, except "muziek", which is
            // checked on its own.
            if (!voortgang.ContainsKey("level"))
            {
                voortgang.SetInt("level", 1); // campaign_level
                voortgang.SetInt("sterren", 0); // stars
                voortgang.SetInt("gebruikteSterren", 0); // used_stars
                voortgang.SetInt("maxWapen", 0); // current_max_upgrades_weapon
                voortgang.SetInt("maxPower", 0); // current_max_upgrades_various
                voortgang.SetInt("dag", 0); // day
                voortgang.SetString("naam", "naam"); // tankname
                voortgang.SetInt("tuningTank", 0); // tuning_selectedtank
                voortgang.SetInt("tuningKleur", 1); // tuning_selectedcolor
                // Stability is stored as text and parsed back with InvariantCulture further down,
                // so this must stay in the "0.2" dot format.
                voortgang.SetString("tuningStabiliteit", "0.2"); // tuning_selectedstability
                // The news is one string of lines separated by '\n'. Nieuws splits it and
                // addNewsLine appends to it.
                voortgang.SetString("nieuws", ""); // todaysnews (meerdere regels)
            }

            // Muziek aan/uit - los, zodat een oude save dit niet mist.
            if (!voortgang.ContainsKey("muziek"))
                voortgang.SetBool("muziek", true);

            // Only after this block do the static fields hold the saved values. Before
            // LaadVoortgang they keep their initializers, which match the defaults written above.
            currentCampaignLevel = voortgang.GetInt("level");
            currentAmountOfStars = voortgang.GetInt("sterren");
            currentAmountOfUsedStars = voortgang.GetInt("gebruikteSterren");
            currentMaxUpgradesWeapon = voortgang.GetInt("maxWapen");
            currentMaxUpgradesVarious = voortgang.GetInt("maxPower");
            currentDay = voortgang.GetInt("dag");
            playerName = voortgang.GetString("naam");
            tuning_selectedtank = voortgang.GetInt("tuningTank");
            tuning_selectedcolor = voortgang.GetInt("tuningKleur");
            // This goes through the Geluid.MuziekAan setter. False stops a running music loop, and
            // true restarts a track that was already chosen.
            Geluid.MuziekAan = voortgang.GetBool("muziek");
            // InvariantCulture makes "0.2" parse as 0.2 on a system whose locale uses a comma for
            // decimals. BewaarVoortgang writes it back in the same format.
            tuning_selectedstability = double.Parse(
                voortgang.GetString("tuningStabiliteit"), CultureInfo.InvariantCulture);

            // Each load counts as a new day: a save with "dag" 4 loads as day 5, and that is
            // written back to disk at once.
            scr_incrementDay();
        }

        /// <summary>
        /// Writes every progress field and the music setting, then saves. It needs LaadVoortgang to
        /// have run first. The news and newsLineAdded are not part of this.
        /// </summary>
        public static void BewaarVoortgang()
        {
            voortgang.SetInt("level", currentCampaignLevel);
            voortgang.SetInt("sterren", currentAmountOfStars);
            voortgang.SetInt("gebruikteSterren", currentAmountOfUsedStars);
            voortgang.SetInt("maxWapen", currentMaxUpgradesWeapon);
            voortgang.SetInt("maxPower", currentMaxUpgradesVarious);
            voortgang.SetInt("dag", currentDay);
            voortgang.SetString("naam", playerName);
            voortgang.SetInt("tuningTank", tuning_selectedtank);
            voortgang.SetInt("tuningKleur", tuning_selectedcolor);
            voortgang.SetBool("muziek", Geluid.MuziekAan);
            voortgang.SetString("tuningStabiliteit", tuning_selectedstability.ToString(CultureInfo.InvariantCulture));
            voortgang.Save();
        }

        /// <summary>
        /// Each helper adds exactly one and saves right away. For example, three calls to
        /// scr_incrementStars give three saves, and the stars go up by three.
        /// </summary>
        public static void scr_incrementCampaignLevel() { currentCampaignLevel++; BewaarVoortgang(); }
        public static void scr_incrementStars() { currentAmountOfStars++; BewaarVoortgang(); }
        public static void scr_incrementUsedStars() { currentAmountOfUsedStars++; BewaarVoortgang(); }
        public static void scr_incrementMaxWeapon() { currentMaxUpgradesWeapon++; BewaarVoortgang(); }
        public static void scr_incrementMaxVarious() { currentMaxUpgradesVarious++; BewaarVoortgang(); }

        /// <summary>
        /// Het nieuwsbericht (GM: todaysnews): één bericht, meerdere regels.
        /// </summary>
        public static List<string> Nieuws()
        {
            // If GetString gives null, it is treated as empty. RemoveEmptyEntries drops the empty
            // piece after the final '\n', so "0Dag 3: a\n1Dag 4: b\n" gives two lines, each still
            // starting with its 0/1 flag.
            var tekst = voortgang.GetString("nieuws") ?? "";
            return new List<string>(tekst.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Een nieuwsregel toevoegen; een belangrijke regel komt er altijd bij.
        /// </summary>
        public static void addNewsLine(int dagen, string tekst, bool belangrijk)
        {
            // After the first line is added, newsLineAdded stays true, since nothing in this code
            // resets it. From then on only important lines get through. Example: dagen 2,
            // currentDay 5, tekst "x", not important gives "0Dag 7: x".
            if (!newsLineAdded || belangrijk)
            {
                // eerste teken: belangrijk (1) of niet (0)
                string regel = (belangrijk ? "1" : "0") + "Dag " + (dagen + currentDay) + ": " + tekst;
                // Appending with a trailing '\n' keeps the split in Nieuws correct. The save here
                // is separate from BewaarVoortgang.
                voortgang.SetString("nieuws", voortgang.GetString("nieuws") + regel + "\n");
                voortgang.Save();
                newsLineAdded = true;
            }
        }

        // ================================================================
        // spelmodus
        // ================================================================

        /// <summary>0 = campagne, 1 = snel, 2 = oefenen, 3 = race, 4 = netwerk.</summary>
        public static int gameStyle = 1;
        /// <summary>Het soort snel spel (Spelconfiguratie.QuickGames).</summary>
        public static int quickGameStyleNumber = 0;
        /// <summary>Het huidige campagne-level.</summary>
        public static int currentCampaignLevel = 1;

        // Spelerprofiel
        public static string playerName = "naam";
        /// <summary>
        /// These defaults are the same as the fresh-save values in LaadVoortgang: tank 0, colour 1,
        /// stability 0.2 and the name "naam".
        /// </summary>
        public static int tuning_selectedtank = 0;
        public static int tuning_selectedcolor = 1;
        public static double tuning_selectedstability = 0.2;

        // ================================================================
        // zwaartekracht, level, camera en randen
        // ================================================================

        /// <summary>
        /// Zwaartekracht.
        /// </summary>
        public static double gravitatiekracht = 0.5;
        public static double gravitatiekracht_original = 0.5;
        public static string level = "roomAvg";

        public static double cameraalk1 = 0;
        public static double cameraalk2 = 0;
        public static double cameradirection = 15;

        public static int speel_tank = -1;
        public static int gekozen_map = 2;

        public const double con_pi = 0.01746;

        public static double cameraxadd;
        public static double camerayadd;
        public static bool withoutHBorders;
        public static bool withoutVBorders;

        // ================================================================
        // campagnelevels: voorwaarden en pogingen
        // ================================================================

        public static int slimheid = 3;
        public static int condition1;
        public static int condition2;
        public static int condition3;
        public static int condition4;
        public static int condition5;
        public static int condition6;
        public static int condition7;
        public static int condition8;
        public static int condition9;

        public static int globalcondition1;
        public static int globalcondition2;
        public static int globalcondition3;
        public static int attempts;

        public static int number_of_teams = 1;

        // ================================================================
        // het level: tanks, upgrades, kleur
        // ================================================================

        public static int[,] team_tanks = new int[9, 5];

        public static int upgradeamountmode = 2;
        public static int tankcounter = 0;
        public static string floortexture = "tex_floor.png";
        /// <summary>
        /// This static initializer reads Gm.c_red, so Gm's static data is evaluated when G is first
        /// used.
        /// </summary>
        public static Urho.Color ringcolor = Gm.c_red;
    }
}
