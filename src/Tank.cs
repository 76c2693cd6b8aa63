/*
 * Drives one tank: BeginStap clears ground and stores the previous facing, Stap lets either the
 * controlling player's input byte (scr_move, scr_fire) or the AI (scr_AI_general, then the
 * personality chosen by ai) set steering, braking, target and shots, and EindStap integrates
 * height, slip, speed caps and falling. The AI routines share state through fields rather than
 * parameters: targeting helpers write doelwit, rammen and move_smart, aiming helpers cache
 * aimNormal and aimSpecial, and scr_AI_general reads them to steer. Collisions collect upgrades,
 * bounce off walls and exchange motion between tanks, and a tank left without floor spawns a
 * TankStuk and either respawns or is destroyed. For network play the tank writes creation data and
 * per-step snapshots, and copies it does not control follow a timeline of up to 30 Moment records
 * by interpolation.
 */
using Urho;
using System;
using System.Collections.Generic;
using System.Linq;
using GDF;

namespace GDF_shockwave
{
    public class Tank : GmObject, ICameraDoel
    {
        // De plek van het doelwit, waar de AI heen stuurt
        public double sx, sy;

        // Richten, doelwit en strategie van de AI
        public double aim_richting;
        /// <summary>
        /// Set by scr_auto_shoot when some opponent is in special range; scr_auto_aim then prefers
        /// the special aim over the normal one.
        /// </summary>
        private bool target_special_allowed;
        /// <summary>
        /// Written by scr_aim as a side effect; scr_AI_uno reads them right after scr_aimNormal to
        /// measure distance to the lead point.
        /// </summary>
        private double aimposx, aimposy;
        /// <summary>
        /// Only scr_AI_mara writes and reads this, to watch where its last hunted tank stands
        /// relative to the room edge.
        /// </summary>
        public GmObject doelwit_previous;
        /// <summary>
        /// Lets scr_AI_standard pick its upgrade goal once; after that the choice stays fixed for
        /// the tank's life.
        /// </summary>
        private bool heeftStrategie;

        // Eigenschappen en toestand van de tank
        public int ai;
        /// <summary>
        /// Recomputed in EindStap from upgrades_weapon; zero means no special shot is available,
        /// and Kogel.Maak gets special_weapon + 3 as bullet type.
        /// </summary>
        public int special_weapon;
        /// <summary>
        /// Cached special aim angle for this step; -1 means none was computed and scr_auto_aim must
        /// compute one itself.
        /// </summary>
        private double aimSpecial = -1;
        /// <summary>
        /// Same -1 convention as aimSpecial, for the normal gun.
        /// </summary>
        private double aimNormal = -1;
        /// <summary>
        /// The -1 defaults on these stats are overwritten by Configureer; Stap copies them into the
        /// *_save fields only while those are still -1.
        /// </summary>
        public double topsnelheid = -1;
        public double speed_plus = -1;
        public double schietsnelheid = -1;
        public double z_up = -1;
        public double height = -1;
        public double dir_change_speed = -1;
        public string naam = "";
        public int type = -1;
        public double shootingheight = -1;
        public int bullettype = -1;
        /// <summary>
        /// Rebuilt by scr_updateOponents; holds tanks below z 6 that are not on this tank's
        /// positive team.
        /// </summary>
        public List<Tank> oponentlist = new List<Tank>();
        public bool autoRejoin = false;
        /// <summary>
        /// -1 means no limit; scr_change counts it down on each fall and turns autoRejoin off once
        /// it reaches 1 or 0.
        /// </summary>
        public int autoRejoinLives = -1;
        /// <summary>
        /// The current AI goal: an opposing Tank, an upgrade, or a rally point in race mode; may
        /// also refer to an object that no longer exists.
        /// </summary>
        public GmObject doelwit;
        public double aim_kogel_snelheid = -1;
        /// <summary>
        /// Counts of collected weapon and power upgrades; power upgrades scale speed and fire rate
        /// in Stap, weapon upgrades feed special_weapon.
        /// </summary>
        public int upgrades_weapon, upgrades_various;
        public int max_upgrades_weapon, max_upgrades_various;
        /// <summary>
        /// Personality goal for weapon upgrades; -1 marks a goal not yet chosen, which several
        /// personalities use as a one-time initialisation trigger.
        /// </summary>
        public int get_upgrades_weapon = -1;
        // get_upgrades_various moet overal ingesteld zijn.
        public int get_upgrades_various = -1;
        // Tank stability is how easily the tank is hit sideways.
        // Provides stability during turning.
        public double tank_stability = 0.2;
        /// <summary>
        /// Per-personality scratch values; scr_AI_mara uses 0 and 1 as a state machine, scr_AI_uno
        /// uses all four as counters and a ceiling.
        /// </summary>
        public double custom_var0 = -1, custom_var1 = -1, custom_var2 = -1, custom_var3 = -1;
        /// <summary>
        /// True steers toward sx/sy in scr_AI_general; false steers toward aim_richting instead.
        /// </summary>
        public bool move_smart = false;
        /// <summary>
        /// When true, each power pickup starts alarm 0, which later removes power upgrades one by
        /// one.
        /// </summary>
        public bool lose_powerupgrades = true;
        /// <summary>
        /// Set when there is no floor below; scr_change turns a falling tank into a TankStuk in the
        /// same step it is seen.
        /// </summary>
        public bool fall = false;
        public double facing_direction;
        /// <summary>
        /// Bobbing offset, derived from alk in EindStap and added to the drawn height in Teken.
        /// </summary>
        public double zsin;
        /// <summary>
        /// alk drives zsin; alk1 is the AI shot cooldown counter, alk2 the target-hold timer and
        /// alk3 the opponent-list refresh timer.
        /// </summary>
        public double alk, alk1, alk2, alk3;
        public double zspeed;
        public double dir_speed;
        /// <summary>
        /// Player shot cooldown counter, raised once per scr_fire and reset to 0 on each normal
        /// shot.
        /// </summary>
        public double shoot;
        /// <summary>
        /// When true, scr_AI_general keeps steering toward aim_richting even within 50 of the
        /// target instead of circling.
        /// </summary>
        public bool rammen = false;
        /// <summary>
        /// Reset to 0 in BeginStap and raised to another tank's z in BotsMetTank, so a tank can
        /// land on top of another.
        /// </summary>
        public double ground, ground_previous;
        public double facing_direction_previous;
        public double z_previous;
        public bool brake = false;
        public bool reverse = false;
        /// <summary>
        /// Base stats before power-upgrade scaling; Stap derives topsnelheid, speed_plus and
        /// schietsnelheid from these each step.
        /// </summary>
        public double topsnelheid_save = -1;
        public double speed_plus_save = -1;
        public double schietsnelheid_save = -1;
        public double z_up_save = -1;
        public int texture = 2;
        /// <summary>
        /// Unique per created tank, taken from G.tankcounter in Maak; also the key for IsSpeler and
        /// Level.BotsingAfhandelen.
        /// </summary>
        public int tankID;
        public int team;
        public int rallypointnumber;
        public double startX;
        public double startY;
        /// <summary>
        /// Captured in Maak and restored by scr_change when the tank rejoins after a fall.
        /// </summary>
        public double startDirection;

        // Wie de tank bestuurt, en wat het netwerk van hem meldt
        public int bestuurder = -1;
        public bool aim_button_pressed = false;
        /// <summary>
        /// Negative means nothing was received yet, and NetLevens then derives the value from
        /// autoRejoin.
        /// </summary>
        private int netLevens = -1;       // netwerkcache

        public Tank(uint id) : base(id) { }

        /// <summary>
        /// A new array is built on every read; Botsing has a branch for each of the six listed
        /// types.
        /// </summary>
        public override Type[] Botsingen
        {
            get { return new Type[] {
                typeof(Muur),
                typeof(UpgradePower),
                typeof(UpgradeWapen),
                typeof(UpgradeWapenVast),
                typeof(UpgradePowerVast),
                typeof(Tank)
            }; }
        }

        /// <summary>
        /// Room is cast on every access, so this tank must live in a Level for BotsMetTank,
        /// scr_move and scr_change to work.
        /// </summary>
        private Level Level { get { return (Level)Room; } }
        #region Tank's eigen bewegingsprogramma

        /// <summary>
        /// Returns doelwit even when it no longer exists, and this only when doelwit is null, so
        /// callers reading Doel.x always get an object.
        /// </summary>
        private GmObject Doel
        {
            get
            {
                return doelwit != null && doelwit.Bestaat ?
                    doelwit : doelwit ?? this;
            }
        }

        /// <summary>
        /// Null-tolerant existence check used before reading a target's fields.
        /// </summary>
        private static bool Bestaat_(GmObject o) { return o != null && o.Bestaat; }

        #region Standaard-AI
        /// <summary>
        /// Runs before the personality in Stap, so it steers with the aim_richting, move_smart and
        /// rammen left by the previous step's personality.
        /// </summary>
        private void scr_AI_general()
        {
            // alk3 starts at this tank's creation index, so tanks created one after another
            // refresh their opponent lists on different steps; after a reset the refresh recurs
            // every 25 calls.
            if (alk3 == 25)
            {
                scr_updateOponents();
                alk3 = 0;
            }

            // sx and sy keep the last known target spot when the target disappears.
            if (Bestaat_(doelwit))
            {
                sx = doelwit.x;
                sy = doelwit.y;
            }

            // All three timers advance once per AI step, before any personality code reads them.
            alk1++;
            alk2++;
            alk3++;


            // Steering and thrust only happen on or just above the ground; airborne tanks keep
            // their motion.
            if (z < ground + 2 &&
                Bestaat_(doelwit))
            {
                if (move_smart)
                {
                    // Blends the turn toward sx/sy with the current heading error when close: at
                    // dist 250 the heading term gets weight 1 - 250/500 = 0.5, at 500 or more it
                    // is ignored.
                    double pd = Gm.point_direction(x, y, sx, sy);
                    double shortest = Gm.Draairichting(facing_direction, pd);
                    double dist = Gm.point_distance(x, y, sx, sy);
                    if (dist < 500)
                        shortest += Gm.Draairichting(direction, pd) * (1
                            - dist / 500);
                    // Only the sign matters: dir_speed changes by a fixed dir_change_speed per
                    // step, and EindStap damps it.
                    if (shortest > 0)
                        dir_speed += dir_change_speed;
                    else
                        dir_speed += -dir_change_speed;
                    scr_throttle();
                }
                else
                {
                    if (!rammen)
                    {
                        // Beyond 50 the tank turns toward aim_richting; closer than 50 it always
                        // adds half a turn step, so a non-ramming tank circles its target.
                        if (distance_to_object(doelwit) >= 50)
                        {
                            if (Gm.Draairichting(facing_direction, aim_richting) > 0)
                                dir_speed += dir_change_speed;
                            else
                                dir_speed += -dir_change_speed;
                        }
                        else
                        {
                            dir_speed += dir_change_speed / 2;
                        }
                    }
                    else
                    {
                        if (Gm.Draairichting(facing_direction, aim_richting) > 0)
                            dir_speed += dir_change_speed;
                        else
                            dir_speed += -dir_change_speed;
                    }
                    scr_throttle();
                }
            }
        }

        /// <summary>
        /// One AI personality: a number matched against ai, display texts, and the routine run each
        /// step.
        /// </summary>
        public class Persoonlijkheid
        {
            public int Nummer;
            public String Naam;
            public String Omschrijving;
            public Action<Tank> Denk;
        }

        // Tabel van persoonlijkheden
        public static readonly Persoonlijkheid[] Persoonlijkheden =
        {
         new Persoonlijkheid {
                // Entries are not ordered by Nummer; ZoekPersoonlijkheid searches linearly, so
                // only the first entry with a given number is ever used.
                Nummer = 1,
                Naam = "STANDARD",
                Omschrijving = "Kiest willekeurig hoeveel wapen-upgrades hij haalt",
                Denk = delegate(Tank t) { t.scr_AI_standard(); }
            },
            new Persoonlijkheid {
                Nummer = 3,
                Naam = "HOLO",
                Omschrijving = "Geen upgrades, gaat er recht op af",
                Denk = delegate(Tank t) { t.scr_AI_holo(); }
            },
            new Persoonlijkheid {
                Nummer = 4,
                Naam = "DUDE",
                Omschrijving = "Haalt eerst alle power-upgrades",
                Denk = delegate(Tank t) { t.scr_AI_dude(); }
            },
            new Persoonlijkheid {
                Nummer = 2,
                Naam = "DAVID",
                Omschrijving = "Zes wapen-upgrades, remt binnen schootsafstand",
                Denk = delegate(Tank t) { t.scr_AI_david(); }
            },
            new Persoonlijkheid {
                Nummer = 5,
                Naam = "LISANNE",
                Omschrijving = "Veel upgrades van allebei",
                Denk = delegate(Tank t) { t.scr_AI_lisanne(); }
            },
            new Persoonlijkheid {
                Nummer = 8,
                Naam = "UNO",
                Omschrijving = "Houdt de upgrades van zijn doelwit bij",
                Denk = delegate(Tank t) { t.scr_AI_uno(); }
            },
            new Persoonlijkheid {
                Nummer = 50,
                Naam = "MARA",
                Omschrijving = "Past haar strategie aan, de sterkste",
                Denk = delegate(Tank t) { t.scr_AI_mara(); }
            },
            };

        /// <summary>
        /// Returns null for any number not in the table, which scr_execute_AI treats as do nothing.
        /// </summary>
        public static Persoonlijkheid ZoekPersoonlijkheid(int nummer)
        {
            foreach (Persoonlijkheid p in Persoonlijkheden)
                if (p.Nummer == nummer)
                    return p;
            return null;
        }

        /// <summary>
        /// Numbers 7 and 100 are handled before the table lookup; an unknown number leaves the tank
        /// without a personality, so only scr_AI_general steers it.
        /// </summary>
        private void scr_execute_AI(int nummer)
        {
            switch (nummer)
            {
                case 7: scr_AI_standard(); break;   // Nieuwe nr. is 1
                case 100: scr_AI_race(); break;

                default:
                    {
                        Persoonlijkheid p = ZoekPersoonlijkheid(nummer);
                        if (p != null)
                            p.Denk(this);
                    }
                    break;
            }
        }

        #endregion
        #region Schieten, en wat er aan vooraf gaat

        /// <summary>
        /// Example: with team 1, a team-1 tank is skipped, while team-2 and team-0 tanks are added;
        /// a tank with team 0 or lower is added whatever this tank's team.
        /// </summary>
        private void scr_updateOponents()
        {
            oponentlist.Clear();
            foreach (Tank t in Room.Alle<Tank>())
            {
                // Tanks at z 6 or higher, such as tanks still dropping in from Maak, are not
                // opponents yet.
                if (t != this && t.z < 6)
                {
                    if ((t.team > 0 && t.team != team) || t.team <= 0)
                    {
                        oponentlist.Add(t);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no listed tank is within 100000, including when the list is empty.
        /// </summary>
        private Tank scr_nearestoponent()
        {
            // Bekijk eerst of ze niet weg zijn
            foreach (Tank t in oponentlist)
            {
                // One vanished tank is enough to rebuild the whole list once, before the distance
                // search.
                if (!t.Bestaat)
                {
                    scr_updateOponents();
                    break;
                }
            }
            // Nieuwe
            Tank nearest = null;
            double afstand = 100000.0;
            foreach (Tank t in oponentlist)
            {
                double dist = Gm.point_distance(x, y, t.x, t.y);
                if (dist < afstand)
                {
                    nearest = t;
                    afstand = dist;
                }
            }
            return nearest;
        }

        // Kiest het dichtstbijzijnde doelwit, tenzij het kiezbare
        // doelwit (een upgrade) dichterbij is.
        private void scr_doelwit_nearestOponent()
        {
            // Clearing the target does not pick a new one in the same call; the else branch does
            // that on the next call, so there is one step without a target.
            if (doelwit != null)
            {
                if (!doelwit.Bestaat)
                {
                    doelwit = null;
                }
                else if (!(doelwit is Tank)) // Verdwijnproces ook...
                {
                    doelwit = null;
                }

                // alk2 starts at 899 in Maak, so the first target is dropped quickly, and later
                // targets are held for about 900 AI steps before being re-chosen.
                if (alk2 > 900)
                {
                    alk2 = 0;
                    doelwit = null;
                }
            }
            else
            {
                doelwit = scr_nearestoponent();
            }
        }

        /// <summary>
        /// Sets doelwit and rammen unconditionally, with no preference for the current target,
        /// unlike the weapon variant below.
        /// </summary>
        private void scr_doelwit_upgrade_various(bool veilig=false)
        {
            // With no UpgradePower in the room the goal drops to 0, so KiesDoelwit stops asking
            // for power upgrades.
            if (Room.instance_number<UpgradePower>() == 0)
            {
                // Doe upgrades_various maar niet.
                get_upgrades_various = 0;
                return;
            }
            double x2 = x;
            double y2 = y;

            // The search point becomes the midpoint between this tank and the room centre: with
            // RoomBreedte 2000 and x 400, x2 = (1000 + 1000 + 800) / 4 = 700.
            if (veilig)
            {
                x2 = (Room.RoomBreedte / 2 + Room.RoomBreedte / 2 + x + x) / 4;
                y2 = (Room.RoomHoogte / 2 + Room.RoomHoogte / 2 + y + y) / 4;
            }

            UpgradePower dichtste = instance_nearest<UpgradePower>(x2, y2);
            doelwit = dichtste;
            rammen = true;
        }

        // Vergelijkbaar met de functie hierboven
        private void scr_doelwit_upgrade_weapon(bool veilig=false)
        {
            // Same fallback as the power variant: no UpgradeWapen left sets the weapon goal to 0.
            if (Room.instance_number<UpgradeWapen>() == 0)
            {
                // Doe upgrades_weapon maar niet.
                get_upgrades_weapon = 0;
                return;
            }

            double x2 = x;
            double y2 = y;

            if (veilig)
            {
                x2 = (Room.RoomBreedte / 2 + Room.RoomBreedte / 2 + x + x) / 4;
                y2 = (Room.RoomHoogte / 2 + Room.RoomHoogte / 2 + y + y) / 4;
            }

            UpgradeWapen dichtste = instance_nearest<UpgradeWapen>(x2, y2);

            // Keeps a current weapon-upgrade target unless it is more than 1.5 times as far as the
            // nearest one: current 300 and nearest 180 gives 300 > 270, so it switches.
            if (doelwit != null && doelwit.Bestaat &&
                (doelwit is UpgradeWapen))
            {
                // Relatieve aantrekkingskracht doelwit zelf bepalen
                if (Gm.point_distance(x, y, doelwit.x, doelwit.y) >
                    1.5 * Gm.point_distance(x, y, dichtste.x, dichtste.y))
                {
                    doelwit = null;
                }
            }
            else
            {
                doelwit = null;
            }

            // de dichtste: daar moet hij heen
            if (doelwit == null || !(doelwit is UpgradeWapen))
            {
                doelwit = dichtste;
                rammen = true;
            }
        }

        /// <summary>
        /// Upgrades are approached with the sx/sy steering in scr_AI_general; anything else,
        /// including a Tank, is steered toward by aim_richting.
        /// </summary>
        private void scr_determine_movesmart()
        {
            move_smart = Doel is UpgradeWapen ||
                Doel is UpgradePower;
        }

        /// <summary>
        /// Bullet types 0 to 3 are the normal guns; special weapons are looked up as special_weapon
        /// + 3, so 4 to 6 and any higher value falls to 960.
        /// </summary>
        public static double scr_weaponrange(int soort)
        {
            switch (soort)
            {
                case 0: return 200;
                case 1: return 325;

                case 2: return 390;

                case 3: return 325;

                case 4: return 960;

                case 5: return 960;

                case 6: return 1200;

                default: return 960;
                       
            }
        }
              
        // Bereken voorgehouden positie
        private double scr_aim(GmObject t_target, double bulletspeed)
        {
            // Bereken de richting om ernaar toe te sturen

            // Bepaal de afstand
            double dist = Gm.point_distance(x, y, t_target.x, t_target.y);
            // Bepaal voorgehouden positie
            double vliegtijd = dist / bulletspeed;
            aimposx = t_target.x + t_target.hspeed * vliegtijd;
            aimposy = t_target.y + t_target.vspeed * vliegtijd;
            // De richting naar die positie
            return Gm.point_direction(x, y, aimposx, aimposy);
        }

        /// <summary>
        /// Bullet type 0 uses speed 10 and all others 13, plus the tank's own speed since bullets
        /// inherit it.
        /// </summary>
        private double scr_aimNormal(GmObject target, int soort)
        {
            double snelheid = soort == 0 ? 10 : 13;
            return scr_aim(target, snelheid + speed);
        }

        private double scr_aimSpecial(GmObject target, int soort)
        {
            // De speciale raketten vliegen met 32 plus de eigen snelheid.
            return scr_aim(target, 32 + speed);
        }

        /// <summary>
        /// The early return for G.gameStyle 3 skips all distance checks.
        /// </summary>
        private bool scr_shoot_special_allowed(GmObject target, int soort)
        {
            // Als je niet met energieniveaus speelt, mag iedereen altijd
            if (G.gameStyle == 3) return true;

            // Edge distance per special level; level 3 gives 4 * 128 / 2 = 256, and any other
            // level keeps 6 * 128 = 768.
            double randafstand = 6 * 128.0;
            if (soort == 1) randafstand = 1 * 128.0 / 2;
            if (soort == 2) randafstand = 2 * 128.0 / 2;
            if (soort == 3) randafstand = 4 * 128.0 / 2;
            if (soort == 4) randafstand = 6 * 128.0 / 2;
            if (soort == 5) randafstand = 8 * 128.0 / 2;
            // The size factor comes from Doel, not from target, so it applies only when the
            // current goal is a tank.
            Tank doelwittank = Doel as Tank;
            if (doelwittank != null)
            {
                if (doelwittank.type == 0) randafstand *= 1.25;
                if (doelwittank.type == 1) randafstand *= 1.30;
                if (doelwittank.type == 2) randafstand *= 1.35;
            }
            double onder = target.y;
            double boven = Room.RoomHoogte - onder;
            double links = target.x;
            double rechts = Room.RoomBreedte - links;
            double eigenOnder = y;
            double eigenBoven = Room.RoomHoogte - y;
            double eigenLinks = x;
            double eigenRechts = Room.RoomBreedte - x;

            // Fires only when the target is nearer to an edge than this tank is to that same edge.
            // Example: level 3 against a type-1 goal gives 256 * 1.30 = 332.8; target y 100 and
            // own y 600 returns true.
            if (onder < randafstand && onder < eigenOnder)
                return true;
            if (boven < randafstand && boven < eigenBoven)
                return true;
            if (links < randafstand && links < eigenLinks)
                return true;
            if (rechts < randafstand && rechts < eigenRechts)
                return true;
            return false;
        }

        /// <summary>
        /// Normal shot; the cooldown in alk1 is reset by the callers, not here.
        /// </summary>
        private void VuurKogel()
        {
            Kogel.Maak(this, bullettype);
        }

        #region Code overgezet vanuit het dubbelteam-AI shockwavetje
        /// <summary>
        /// With alleenSpeciaal the cached aims from earlier in the step are kept and only special
        /// shots are considered.
        /// </summary>
        private void scr_auto_shoot(bool alleenSpeciaal=false)
        {
            if (!alleenSpeciaal)
            {
                target_special_allowed = false;
                aimSpecial = -1;
                aimNormal = -1;
            }

            // Loops over a snapshot array, so the loop stays valid even if oponentlist is rebuilt
            // during it.
            foreach (Tank t in oponentlist.ToArray())
            {
                if (t.Bestaat && t.z < 6 )
                {
                    // Extraatje: energielimiet
                    if (special_weapon > 0 && z <= 1 && t.z <= 1 &&
                        upgrades_weapon >= get_upgrades_weapon)
                    {
                        double dist = Gm.point_distance(x, y, t.x, t.y);
                        if (dist < scr_weaponrange(special_weapon + 3) &&
                            scr_shoot_special_allowed(t, special_weapon))
                        {
                            target_special_allowed = true;
                            aimSpecial = scr_aimSpecial(t, special_weapon);
                            // Tolerance in degrees shrinks with distance: 250 away gives 1000 /
                            // 500 = 2, 800 away gives 0.625 which is raised to 1; at distance 0 it
                            // is infinite and any angle passes.
                            double bonusmarge = 1000.0 / (dist * 2);
                            if (bonusmarge < 1) bonusmarge = 1;
                            if (Math.Abs(Gm.Draairichting(facing_direction,
                                aimSpecial)) <= bonusmarge)
                            {
                                scr_fire_special_weapon();
                            }
                        }
                    }
                    
                    // Range grows with own speed; resetting alk1 after a shot stops a second
                    // normal shot in the same loop.
                    if (!alleenSpeciaal && alk1 >= schietsnelheid &&
                        Gm.point_distance(x, y, t.x, t.y) < scr_weaponrange(
                        bullettype) + speed)
                    {
                        // aimNormal ends up as the aim for the last opponent in range, not
                        // necessarily for doelwit.
                        aimNormal = scr_aimNormal(t, bullettype);
                        if (Math.Abs(Gm.Draairichting(facing_direction,
                            aimNormal)) < 5)
                        {
                            alk1 = 0;
                            VuurKogel();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the aim cached by scr_auto_shoot when set, otherwise computes one toward Doel, so
        /// the tank turns toward its goal even with nobody in range.
        /// </summary>
        private void scr_auto_aim()
        {
            if (target_special_allowed)
                aim_richting = aimSpecial == -1 ?
                    scr_aimSpecial(Doel, special_weapon) : aimSpecial;
            else
            {
                aim_richting = aimNormal == -1 ?
                    scr_aimNormal(Doel, bullettype) : aimNormal;
            }
        }

        /// <summary>
        /// Order matters: scr_auto_shoot fills the aim caches that scr_auto_aim reads.
        /// </summary>
        private void scr_auto_shootAndAim()
        {
            scr_auto_shoot();
            scr_auto_aim();
        }
        #endregion
        #endregion

        #region Gewone AI persoonlijkheden

        // Basisgebruikte routine: doelwitbepaling.
        private void KiesDoelwit()
        {
            // Power upgrades are fetched before weapon upgrades; opponents are targeted only once
            // both counts reach their goals, which a -1 goal always satisfies.
            if (upgrades_various < get_upgrades_various)
            {
                scr_doelwit_upgrade_various();
            }
            else if (upgrades_weapon < get_upgrades_weapon)
            {
                scr_doelwit_upgrade_weapon();
            }
            if (upgrades_various >= get_upgrades_various &&
                upgrades_weapon >= get_upgrades_weapon)
                scr_doelwit_nearestOponent();
        }

        // Rem af binnen schootsafstand van een doelwit
        private void RemBinnenBereik()
        {
            // Example: bullet type 1 has range 325, so the tank brakes between 162.5 and 325 and
            // drives on when closer or farther.
            if (Doel is Tank)
            {
                double dist = Gm.point_distance(x, y, Doel.x, Doel.y);
                if (dist < scr_weaponrange(bullettype) && dist
                    > scr_weaponrange(bullettype) / 2.0)
                    brake = true;
            }
        }

        private void scr_AI_standard()
        {
            // The goal is chosen once, then capped at max_upgrades_weapon; power upgrades are
            // never sought.
            if (!heeftStrategie)
            {
                heeftStrategie = true;
                get_upgrades_weapon = Gm.choose(2, 2, 2, 2, 4, 4, 4, 6, 6, 8, 10, 12);
                get_upgrades_various = 0;
                if (get_upgrades_weapon > max_upgrades_weapon)
                    get_upgrades_weapon = max_upgrades_weapon;
            }
            KiesDoelwit();
            scr_auto_shootAndAim();
            scr_determine_movesmart();
        }

        private void scr_AI_david()
        {
            // brake is also reset in Stap; resetting it here keeps the personality self-contained
            // before RemBinnenBereik may set it.
            brake = false;
            // Checking for -1 keeps the goals from being reset each step, so later changes to them
            // persist.
            if (get_upgrades_weapon == -1)
                get_upgrades_weapon = 6;
            if (get_upgrades_various == -1)
                get_upgrades_various = 0;
            KiesDoelwit();
            RemBinnenBereik();
            scr_auto_shootAndAim();
            scr_determine_movesmart();
        }

        /// <summary>
        /// Never seeks upgrades; aiming, firing and braking are done inline instead of through
        /// scr_auto_shoot.
        /// </summary>
        private void scr_AI_holo()
        {
            rammen = true;
            if (get_upgrades_weapon == -1)
                get_upgrades_weapon = 0;
            if (get_upgrades_various == -1)
                get_upgrades_various = 0;
            scr_doelwit_nearestOponent();

            // Auto-shoot en auto-aim gecombineerd.
            aimNormal = -1;
            brake = false;

            double dist = Gm.point_distance(x, y, Doel.x, Doel.y);
            if (dist < scr_weaponrange(bullettype))
            {
                // Fires only at a goal that is practically on the ground and after the cooldown,
                // with the same 5-degree tolerance as scr_auto_shoot.
                if (Doel.z < 0.5 && alk1 >= schietsnelheid)
                {
                    aimNormal = scr_aimNormal(Doel, bullettype);

                    if (Math.Abs(Gm.Draairichting(facing_direction, aimNormal)) < 5)
                    {
                        alk1 = 0;
                        VuurKogel();
                    }
                }

                // Brakes inside half range, the opposite band to RemBinnenBereik, so it closes in
                // before stopping.
                if (dist < scr_weaponrange(bullettype) / 2.0)
                {
                    brake = true;
                }
            }

            aim_richting = aimNormal == -1 ?
                scr_aimNormal(Doel, bullettype) : aimNormal;
            scr_determine_movesmart();
        }

        private void scr_AI_dude()
        {
            brake = false;
            if (get_upgrades_weapon == -1)
                get_upgrades_weapon = 0;
            // Seeks every power upgrade allowed by max_upgrades_various before fighting.
            if (get_upgrades_various == -1)
                get_upgrades_various = max_upgrades_various;
            KiesDoelwit();
            scr_auto_shootAndAim();
            // Forced on each step, so even a tank target is approached with the sx/sy steering.
            move_smart = true;
        }

        private void scr_AI_lisanne()
        {
            brake = false;
            if (get_upgrades_weapon == -1)
                get_upgrades_weapon = 8;
            if (get_upgrades_various == -1)
                get_upgrades_various = 10;
            KiesDoelwit();
            RemBinnenBereik();
            scr_auto_shootAndAim();
            scr_determine_movesmart();
        }

        // Strategie: pak de powerupgrades zonder omwegen en de
        // wapenupgrades als het op is, maar verwacht met een sterke
        // powerup de tegenstander weer uit elkaar te kunnen rammen.
        private void scr_AI_mara()
        {
            brake = false;     // Agressief op iemand afrennen
            // The -1 weapon goal marks the first call; state 0 collects, and custom_var1 = 1 means
            // go for upgrades, 0 means hunt.
            if (get_upgrades_weapon == -1)
            {
                get_upgrades_weapon = 0;
                get_upgrades_various = 8;
                custom_var0 = 0;
                custom_var1 = 1;
                scr_doelwit_nearestOponent();
                doelwit_previous = null;
            }

            // State 0 switches to state 1 (hunting) once both upgrade goals are met.
            if (custom_var0 == 0)
            {
                if (upgrades_various >= get_upgrades_various &&
                    upgrades_weapon >= get_upgrades_weapon)
                {
                    custom_var0 = 1;
                    custom_var1 = 0;
                }
            }

            if (custom_var0 == 1)
            {
                Tank oppon = doelwit as Tank;
                if (oppon != null)
                {
                    // An opponent that is higher up or has more power upgrades raises the goals:
                    // power goal 8 becomes 10, 12, 14 on successive steps, then the weapon goal
                    // rises one at a time, and at its maximum the state moves to 2.
                    if (oppon.Bestaat && (oppon.z > (2 + upgrades_various)
                        || oppon.upgrades_various > upgrades_various))
                    {
                        // De match aanblazen
                        custom_var1 = 1;
                        if (get_upgrades_various < 13)
                            get_upgrades_various += 2;
                        else if (upgrades_weapon < max_upgrades_weapon)
                        {
                            custom_var2 = 12;
                            get_upgrades_weapon++;
                            if (get_upgrades_weapon > max_upgrades_weapon)
                                get_upgrades_weapon = max_upgrades_weapon;
                        }
                        else
                            custom_var0 = 2;
                    }
                }
            }

            // State 2 stops collecting, but falls back to state 1 if upgrades are lost below the
            // goals, for example through alarm 0.
            if (custom_var0 == 2)
            {
                custom_var1 = 0;
                if (upgrades_various < get_upgrades_various ||
                    upgrades_weapon < get_upgrades_weapon)
                    custom_var0 = 1;
            }

            // Near an edge the last hunted tank is worth pushing: within 200 of an edge it stops
            // collecting if close or holding a strong special, within 70 any special is enough.
            if (Bestaat_(doelwit_previous))
            {
                GmObject prev = doelwit_previous;
                if (prev.x < 200 || prev.x > Room.RoomBreedte - 200 ||
                    prev.y < 200 || prev.y > Room.RoomHoogte - 200)
                {
                    if (Gm.point_distance(x, y, prev.x, prev.y) < 500 ||
                        special_weapon > 2)
                    {
                        custom_var1 = 0;
                    }

                    if (prev.x < 70 || prev.x > Room.RoomBreedte - 70 ||
                        prev.y < 70 || prev.y > Room.RoomHoogte - 70)
                    {
                        if (special_weapon > 0)
                        {
                            custom_var1 = 0;
                        }
                    }
                }
            }


            if (custom_var1 == 1)
            {
                if (upgrades_weapon < get_upgrades_weapon)
                {
                    scr_doelwit_upgrade_weapon(true);
                }
                else if (upgrades_various < get_upgrades_various)
                {
                    scr_doelwit_upgrade_various(true);
                }
            }
            // Once goals are met it targets opponents, and in hunt mode it re-targets and
            // remembers that target for the edge check above.
            if (upgrades_various >= get_upgrades_various &&
                upgrades_weapon >= get_upgrades_weapon)
                scr_doelwit_nearestOponent();
            if (custom_var1 == 0)
            {
                scr_doelwit_nearestOponent();
                doelwit_previous = doelwit;
            }
            if (Bestaat_(doelwit))
            {
                // When driving to an upgrade, it brakes and uses direct steering if the heading
                // error exceeds 5 + dist / 3 degrees: at dist 60 the limit is 25.
                if (doelwit is UpgradePower ||
                    doelwit is UpgradeWapen)
                {
                    double dist = Gm.point_distance(x, y, doelwit.x, doelwit.y);
                    double dir = Gm.point_direction(x, y, doelwit.x, doelwit.y);
                    if (Gm.Draairichting(direction, dir) > 5 + dist / 3
                        || Gm.Draairichting(direction, dir) < -5 - dist / 3)
                    {
                        brake = true;
                        move_smart = false;
                    }
                }
                else
                {
                    // Against a tank it brakes within two thirds of weapon range, 133.3 for bullet
                    // type 0.
                    if (Gm.point_distance(x, y, doelwit.x, doelwit.y) <
                        scr_weaponrange(bullettype) / 1.5)
                        brake = true;
                }
            }

            // Inline shooting that, unlike scr_auto_shoot, never sets target_special_allowed, so
            // scr_auto_aim below always uses the normal aim.
            target_special_allowed = false;
            aimSpecial = -1;
            aimNormal = -1;
            foreach (Tank t in oponentlist.ToArray())
            {
                if (t.Bestaat && t.z < 6)
                {
                    // Extraatje: energielimiet
                    if (special_weapon > 0 && z <= 1 && t.z <= 1)
                    {
                        double dist = Gm.point_distance(x, y, t.x, t.y);
                        if (dist < scr_weaponrange(special_weapon + 3) &&
                            scr_shoot_special_allowed(t, special_weapon))
                        {
                            aimSpecial = scr_aimSpecial(t, special_weapon);
                            double bonusmarge = 1000.0 / (dist * 2);
                            if (bonusmarge < 1) bonusmarge = 1;
                            if (Math.Abs(Gm.Draairichting(facing_direction,
                                aimSpecial)) <= bonusmarge)
                            {
                                scr_fire_special_weapon();
                            }
                        }
                    }
                    
                    // Normal range grows by 50 per power upgrade and the angle tolerance is 12
                    // degrees instead of 5.
                    if (alk1 >= schietsnelheid &&
                        Gm.point_distance(x, y, t.x, t.y) < scr_weaponrange(
                        bullettype) + speed + (upgrades_various * 50))
                    {
                        aimNormal = scr_aimNormal(t, bullettype);
                        if (Math.Abs(Gm.Draairichting(facing_direction,
                            aimNormal)) <= 12)
                        {
                            alk1 = 0;
                            VuurKogel();
                        }
                    }
                }
            }

            scr_auto_aim();
            scr_determine_movesmart();
        }

        private void scr_AI_uno()
        {
            // custom_var3 is the ceiling for the copied power goal; the -1 check makes this run
            // once.
            if (custom_var3 == -1)
            {
                custom_var3 = 11;
                get_upgrades_various = 8;
                get_upgrades_weapon = 0;
            }

            // While the power goal is below the ceiling, custom_var1 counts steps and every 400 of
            // them adds one to custom_var0.
            if (get_upgrades_various < custom_var3)
            {
                custom_var1++;
                if (custom_var1 == 400)
                {
                    custom_var1 = 0;
                    custom_var0++;
                }
            }
            // custom_var2 counts steps since the last firing window; weapon upgrades are only
            // fetched after 100 such steps.
            custom_var2++;

            // The goal copied from a target below can exceed the maximum; the clamp applies on the
            // next call.
            if (get_upgrades_various > max_upgrades_various)
                get_upgrades_various = max_upgrades_various;
            if (upgrades_various < get_upgrades_various)
            {
                scr_doelwit_upgrade_various(true);
            }
            else if (upgrades_weapon < get_upgrades_weapon
                && custom_var2 > 100)
            {
                scr_doelwit_upgrade_weapon(true);
            }
            else
            {
                scr_doelwit_nearestOponent();
            }

            aimNormal = -1;
            aimSpecial = -1;

            if (Bestaat_(doelwit))
            {
                if (doelwit is UpgradePower ||
                    doelwit is UpgradeWapen)
                {
                    double doelwitafstand = Gm.point_distance(x, y, doelwit.x, doelwit.y);
                    double dir = Gm.point_direction(x, y, doelwit.x, doelwit.y);
                    if (Gm.Draairichting(direction, dir) > 5 + (doelwitafstand / 3)
                        || Gm.Draairichting(direction, dir) < -5 - (doelwitafstand / 3))
                    {
                        brake = true;
                        move_smart = false;
                    }
                }
                else
                {
                    // The reset values are overwritten by scr_aim inside scr_aimNormal, so afstand
                    // is measured to the lead point.
                    aimposx = 0;
                    aimposy = 0;
                    aimNormal = scr_aimNormal(doelwit, bullettype);
                    double afstand = Gm.point_distance(x, y, aimposx, aimposy);
                    // The window is 2.5 times the range: bullet type 0 at speed 2 gives (200 + 2)
                    // * 2.5 = 505.
                    if (afstand < ((scr_weaponrange(bullettype) + speed) * 2.5))
                    {
                        // alk1 must also reach 6.9, so a fully upgraded, very fast fire rate is
                        // still held to at least that spacing.
                        if (alk1 >= 6.9 &&
                            alk1 >= schietsnelheid)
                        {
                            if (Math.Abs(Gm.Draairichting(facing_direction, aimNormal))
                                < 5)
                            {
                                alk1 = 0;
                                VuurKogel();
                            }
                            if (custom_var1 > 300)
                                custom_var1 = 300;
                            custom_var2 = 0;
                        }
                        // Backs off when close and the target is farther from the room centre than
                        // this tank, keeping itself nearer the middle.
                        if (afstand < scr_weaponrange(bullettype)
                            + 50 && Gm.point_distance(Room.RoomBreedte / 2,
                            Room.RoomHoogte / 2, doelwit.x, doelwit.y) >
                            Gm.point_distance(Room.RoomBreedte / 2,
                            Room.RoomHoogte / 2, x, y))
                        {
                            reverse = true;
                        }
                    }
                    // Meelezeneffect
                    Tank doelwittank = doelwit as Tank;
                    // Copies the target's power count plus one as its own goal, so it keeps up
                    // with that opponent.
                    if (doelwittank != null)
                        if (doelwittank.upgrades_various > upgrades_various)
                            get_upgrades_various = doelwittank.upgrades_various + 1;
                }
            }

            target_special_allowed = false;
            // Normal shots are allowed while upgrades are still missing; otherwise only special
            // shots fire, and cached aims are kept.
            if (upgrades_various < get_upgrades_various ||
                special_weapon < get_upgrades_weapon)
                scr_auto_shoot(false);
            else
                scr_auto_shoot(true);           // Schiet speciaal, het doet zelf de limieten voor je bij...
            scr_auto_aim();
            // Upgrades and FaceDirection targets use sx/sy steering; tanks are rammed with
            // aim_richting steering.
            if (Doel is UpgradeWapen || Doel is UpgradePower ||
                (Doel is FaceDirection))
            {
                move_smart = true;
            }
            else
            {
                move_smart = false;
                rammen = true;
            }
        }
        #endregion

        #region Race-AI
        /// <summary>
        /// Cycles through G.rallypoints, advancing when touching the current one and wrapping to 0.
        /// </summary>
        private void scr_AI_race()
        {
            if (G.rallypoints.Count > 0)
            {
                if (rallypointnumber >= G.rallypoints.Count)
                    rallypointnumber = 0;
                doelwit = G.rallypoints[rallypointnumber];
                if (Raakt(doelwit))
                {
                    rallypointnumber++;
                    if (rallypointnumber == G.rallypoints.Count)
                        rallypointnumber = 0;
                }
                // Fixed at 15 power upgrades each step, so Stap scales speed as for a fully
                // upgraded tank.
                upgrades_various = 15;
            }
            scr_auto_shoot();
            move_smart = true;
        }
        #endregion

        #endregion

        #region GmObject
        /// <summary>
        /// Starts high above the floor so the tank drops into the level; max upgrades come from G
        /// and can be replaced by Configureer.
        /// </summary>
        public override void Maak()
        {
            // Maximum-upgrade uit het spel halen, voor het instellen
            // nieuwe tanks op het huidige level
            max_upgrades_weapon = G.currentMaxUpgradesWeapon;
            max_upgrades_various = G.currentMaxUpgradesVarious;
            // Faces the first FaceDirection instance, or angle 0 when there is none.
            FaceDirection target = Room.instance_find<FaceDirection>(0);
            facing_direction = target == null ? 0 : Gm.point_direction(x, y, target.x, target.y);
            z = 1024 + Gm.random(500);
            friction = 0.1;
            // 899 makes the first AI target expire after two AI steps.
            alk2 = 899;
            alk3 = G.tankcounter;

            // Each new tank gets the current counter and increments it, which gives unique tankIDs
            // and staggered alk3 starts.
            tankID = G.tankcounter;
            G.tankcounter++;
            startX = x;
            startY = y;
            startDirection = direction;
            masker = Masker.TankA;
        }

        /// <summary>
        /// Only types 0 to 3 set stats; any other type leaves the -1 defaults. It should run before
        /// the first Stap, since Stap copies the stats into the *_save fields only while those are
        /// -1.
        /// </summary>
        public void Configureer(int tankType, int ai, int weaponUpgrades,
            int variousUpgrades, string naam, int team, int textuur,
            int maxWeapon, int maxVarious)
        {
            if (tankType == 0)
            {
                topsnelheid = 4;
                speed_plus = 0.3;
                schietsnelheid = 20;
                z_up = 0.85;
                height = 12;
                dir_change_speed = 0.5;
                masker = Masker.TankA;
                shootingheight = 10;
                bullettype = 0;
            }
            if (tankType == 1)
            {
                topsnelheid = 5;
                speed_plus = 0.5;
                schietsnelheid = 12;
                z_up = 0.9;
                height = 14;
                dir_change_speed = 0.7;
                masker = Masker.TankB;
                shootingheight = 10;
                bullettype = 1;
            }
            if (tankType == 2)
            {
                topsnelheid = 4;
                speed_plus = 0.2;
                schietsnelheid = 45;
                z_up = 1;
                height = 10;
                dir_change_speed = 0.4;
                masker = Masker.TankC;
                shootingheight = 8;
                bullettype = 2;
            }
            if (tankType == 3)
            {
                topsnelheid = 3;
                speed_plus = 0.3;
                schietsnelheid = 45;
                z_up = 0.7;
                height = 19;
                dir_change_speed = 0.4;
                masker = Masker.TankD;
                shootingheight = 17;
                bullettype = 3;
            }
            // Overrides the masks set in the branches, and also covers types outside 0 to 3.
            masker = MaskerVoorType(tankType);
            this.ai = ai;
            upgrades_weapon = weaponUpgrades;
            upgrades_various = variousUpgrades;
            this.naam = naam;
            type = tankType;
            this.team = team;
            texture = textuur;
            max_upgrades_weapon = maxWeapon;
            max_upgrades_various = maxVarious;
            // With at most one team every tank gets team 0, which makes all others opponents in
            // scr_updateOponents.
            if (G.number_of_teams <= 1)
                this.team = 0;
            // The model is dropped so Teken rebuilds it with the new type and texture.
            model?.Verwijder();
            model = null;
        }

        public override void Alarm(int nummer)
        {
            if (nummer == 0)
            {
                // Removes one power upgrade and re-arms every 300 steps until none are left; a
                // pickup in Botsing restarts it at 900.
                upgrades_various += -1;
                if (upgrades_various > 0)
                    alarm[0] = 300;
            }
            // Restores the climb value saved in Stap.
            if (nummer == 3)
                z_up = z_up_save;
        }

        public override void BeginStap()
        {
            // ground is rebuilt each step; only BotsMetTank raises it, when the tank rests on
            // another tank.
            ground = 0;
            facing_direction_previous = facing_direction;
            tekenRichting0 = facing_direction;
        }

        public override void Stap()
        {
            // Controllers set brake and reverse fresh each step; nothing carries over.
            brake = false;
            reverse = false;
            if (IsSpeler) // Is meespelende speler?
            {
                scr_move();
                scr_fire();
            }
            else
            {
                scr_AI_general();
                scr_execute_AI(ai);
            }

            // scr_change may destroy the tank, so the stat updates below are skipped in that case.
            scr_change();
            if (!Bestaat)
                return;

            if (topsnelheid_save == -1) topsnelheid_save = topsnelheid;
            if (speed_plus_save == -1)  speed_plus_save = speed_plus;
            if (schietsnelheid_save == -1)  schietsnelheid_save = schietsnelheid;
            if (z_up_save == -1) z_up_save = z_up;

            // Live stats are derived from the saved bases with Gm.power and upgrades_various, so
            // losing upgrades lowers them again instead of compounding.
            topsnelheid = topsnelheid_save * Gm.power(1.08, upgrades_various);
            speed_plus = speed_plus_save * Gm.power(1.07, upgrades_various);
            schietsnelheid = schietsnelheid_save * Gm.power(0.85, upgrades_various);
        }

        public override void EindStap()
        {
            // alk advances 0.1 per step, giving a slow sine bob for drawing.
            zsin = Math.Sin(alk);
            alk += 0.1;
            z_previous = z;
            z += zspeed;

            // De stoot van de val niet helemaal absorberen.
            if (z < ground)
            {
                if (!fall)
                {
                    z = ground;
                    zspeed = -zspeed/4;
                }
                else
                    ground = -10000;
            }

            if (z < ground + 2)
            {
                // Speed above the cap decays 6% per step instead of being clipped, in both
                // directions.
                if (speed >= topsnelheid)
                    speed *= 0.94;
                if (speed <= -topsnelheid)
                    speed *= 0.94;
                
                // Boven een zekere snelheid, wordt ook nog eens de draai beinvloed.
                if (Math.Abs(speed) > 0.5)
                {
                    // Bij 90 graden slip moet hij weg, dan speed cosinus (90)=0
                    // Bij 0 graden slip heeft ie geen effect, dan 1*weg.
                    double cosinus = Math.Abs(Math.Cos((Math.Abs(Gm.Draairichting(facing_direction, direction)) * Math.PI / 180)));
                    // Slip drag: with tank_stability 0.2 and a 60-degree angle, cosinus 0.5 gives
                    // 0.2 * (1.05 - 0.5) = 0.11 against motion; at 0 degrees only 0.01 remains.
                    motion_add(direction, -tank_stability * (1.05 - cosinus));
                }

                // Braking subtracts speed_plus toward zero from either direction.
                if (brake && speed > 0)
                    speed += -speed_plus;
                if (brake && speed < 0)
                    speed += speed_plus;
            }

            // Without floor, G.gameStyle 3 or autoRejoin only start the fall below z 10, so tanks
            // dropping in from above are not lost.
            if (!place_meeting(x, y, typeof(Vloer)))
            {
                if (G.gameStyle == 3 || autoRejoin)
                {
                    if (z < 10)
                    {
                        zspeed += -0.5;
                        fall = true;
                    }
                }
                else
                {
                    zspeed += -0.5;
                    fall = true;
                }
            }

            // Recomputed each step from upgrades_weapon, so spending upgrades in
            // scr_fire_special_weapon lowers the level from the next EindStap.
            special_weapon = Gm.div(upgrades_weapon, 2);

            if (z > ground)
                zspeed += -G.gravitatiekracht;

            // dir_speed decays by 10% per step: a turn rate of 5 becomes 4.5, then 4.05.
            facing_direction += dir_speed;
            dir_speed *= 0.9;

            image_angle = facing_direction;
        }

        public override void Botsing(GmObject other)
        {
            if (other is Muur)
            {
                Muur muur = (Muur)other;
                // Walls only affect tanks near the ground.
                if (z > 3)
                    return;
                // Reflects the velocity component across the wall and nudges the tank 2 away from
                // the wall's position so it does not stick inside.
                if (!muur.horizontaal)
                {
                    hspeed = -hspeed;
                    if (x > other.x)
                        x += 2;
                    if (x < other.x)
                        x += -2;
                }
                else
                {
                    vspeed = -vspeed;
                    if (y > other.y)
                        y += 2;
                    if (y < other.y)
                        y += -2;
                }
            }
            else if ((other is UpgradePower) || (other is UpgradePowerVast))
            {
                Upgrade up = (Upgrade)other;
                // Pickup needs vertical overlap: the upgrade not above the tank's height, and the
                // tank at most 8 above the upgrade.
                if (up.z > height)
                    return;
                if (z > up.z + 8)
                    return;
                if (upgrades_various < max_upgrades_various)
                    upgrades_various += 1;
                if (lose_powerupgrades)
                    alarm[0] = 900;
                OpnieuwLatenVallen(up);
            }
            else if ((other is UpgradeWapen) || (other is UpgradeWapenVast))
            {
                Upgrade up = (Upgrade)other;
                if (up.z > height)
                    return;
                if (z > up.z + 8)
                    return;
                if (upgrades_weapon < max_upgrades_weapon)
                    upgrades_weapon += 1;
                OpnieuwLatenVallen(up);
            }
            else if (other is Tank)
            {
                BotsMetTank((Tank) other);
            }
        }

        /// <summary>
        /// The fixed variants keep their place and only drop again from above; the others move to a
        /// new spot first.
        /// </summary>
        private static void OpnieuwLatenVallen(Upgrade u)
        {
            if (u is UpgradeWapen || u is UpgradePower)
                u.WillekeurigePlek();
            u.z = 1024 + Gm.random(500);
            u.fall = true;
            u.NetVernieuwd();
        }

        /// <summary>
        /// Level.BotsingAfhandelen decides per tankID pair whether this call handles the collision;
        /// a false result skips it.
        /// </summary>
        private void BotsMetTank(Tank other)
        {
            if (!Level.BotsingAfhandelen(tankID, other.tankID))
                return;
            // The higher tank rests on the lower one, since ground feeds the landing check in
            // EindStap.
            if (z > other.z)
                ground = other.z;
            // Botsen met z-as
            // Botsen kan alleen als ze op elkaars hoogte zijn
            if ((z >= other.z && z <= other.z + other.height) ||
                (other.z >= z && other.z <= z + height))
            {
                // This swaps the vertical speeds: after the two lines each tank has the other's
                // former zspeed.
                double dz = zspeed - other.zspeed;
                zspeed -= dz;
                other.zspeed += dz;
                // Botsen tank vs tank
                double richting = Gm.point_direction(x, y, other.x, other.y);
                double hoek1 = Math.Abs(Gm.Draairichting(richting, direction));
                double hoek2 = Math.Abs(Gm.Draairichting(richting + 180,
                    other.direction));
                // Each speed is projected on the line between the tanks; a tank moving away from
                // the line subtracts the other's closing speed.
                double sn1 = speed * Math.Cos(hoek1 * Math.PI / 180);
                double sn2 = other.speed * Math.Cos(hoek2 * Math.PI / 180);
                if (hoek1 >= 90) sn2 -= sn1;
                if (hoek2 >= 90) sn1 -= sn2;
                double sn = sn1 / 2 + sn2 / 2;
                // Both are pushed apart by the mean closing speed plus 0.5: head-on at speed 4
                // each gives 4.5 each.
                motion_add(richting + 180, sn + 0.5);
                other.motion_add(richting, sn + 0.5);
            }
        }

        

        /// <summary>
        /// Also used by scr_AI_general and scr_move; braking suppresses thrust entirely.
        /// </summary>
        public void scr_throttle()
        {
            if (!brake)
            {
                if (reverse)
                {
                    motion_add(facing_direction + 180, speed_plus);
                }
                else
                    motion_add(facing_direction, speed_plus);
            }
        }
        #endregion

        #region Speler bestuurt de tank
        // Tanks die bewogen worden door een lokale speler, door een
        // online speler of door de AI
        public bool IsSpeler
        {
            // Locally only the tank matching G.speel_tank is a player, and none while G.passief is
            // set; in a network game every tank with a driver counts.
            get {
                if (!G.netwerkspel)
                    return G.speel_tank == tankID && !G.passief;
                // Netwerkspel
                return bestuurder >= 0;
            }
        }

        /// <summary>
        /// Controls act only near the ground, and not while the local view is under manual control.
        /// </summary>
        private void scr_move()
        {
            byte input = Invoer;

            if (z < ground + 2)
            {
                if (!EigenToetsenbord || !Level.ViewManual)
                {
                    if ((input & OMHOOG) != 0)
                    {
                        scr_throttle();
                    }
                    if ((input & OMLAAG) != 0)
                    {
                        reverse = true;
                        scr_throttle();
                    }
                    // Holding aim divides turning by 3.5: dir_change_speed 0.7 becomes 0.2 per
                    // step.
                    aim_button_pressed = (input & RICHTEN) != 0;
                    if ((input & LINKS) != 0)
                    {
                        dir_speed += aim_button_pressed ?
                            dir_change_speed / 3.5 : dir_change_speed;
                    }

                    if ((input & RECHTS) != 0)
                    {
                        dir_speed += aim_button_pressed ?
                            -dir_change_speed / 3.5 : -dir_change_speed;
                    }
                }
            }
        }

        private void scr_fire()
        {
            // shoot rises every call, so after a shot the next one waits schietsnelheid steps.
            if (shoot >= schietsnelheid && (Invoer & SCHIETEN) != 0)
            {
                Kogel.Maak(this, bullettype);
                shoot = 0;
            }

            if (SpeciaalGedrukt)
            {
                if (special_weapon > 0)
                {
                    scr_fire_special_weapon();
                }
            }

            shoot++;
        }

        /// <summary>
        /// Spends two weapon upgrades per special level: level 3 removes 6.
        /// </summary>
        public void scr_fire_special_weapon()
        {
            Kogel.Maak(this, special_weapon + 3);
            upgrades_weapon += -special_weapon * 2;
        }

        #endregion

        #region Van de vloer gevallen: verder als TankStuk
        /// <summary>
        /// The TankStuk takes over the motion and appearance of the fall; the tank itself either
        /// resets to its start spot at z 512 or is destroyed.
        /// </summary>
        private void scr_change()
        {
            if (fall)
            {
                TankStuk ts = Room.Maak<TankStuk>(x, y);

                ts.z = z;
                ts.zspeed = zspeed;

                ts.hspeed = hspeed;
                ts.vspeed = vspeed;

                ts.facing_direction = facing_direction;
                ts.dir_speed = dir_speed;
                ts.alk = alk;
                ts.type = type;
                ts.texture = texture;
                ts.bestuurder = bestuurder;
                ts.upgrades_weapon = upgrades_weapon;
                ts.upgrades_various = upgrades_various;
                
                if (G.gameStyle == 3 || autoRejoin)
                {
                    rallypointnumber = 0;
                    z = 512;
                    x = startX;
                    y = startY;
                    direction = startDirection;
                    fall = false;
                    speed = 0;
                    // The draw-interpolation start points are moved too, so the tank does not
                    // appear to slide back to its start.
                    tx0 = x;
                    ty0 = y;
                    tz0 = z;
                    if (Level.CameraTank == this)
                    {
                        Level.CameraNaVal(ts, this, 50);
                    }
                    // Lives count down only when limited: with 3 lives the falls leave 2, then 1,
                    // which ends autoRejoin, so the next fall destroys the tank.
                    if (autoRejoin && autoRejoinLives != -1)
                    {
                        autoRejoinLives += -1;
                    }
                }
                else
                {
                    if (Level.CameraTank == this)
                    {
                        Level.CameraNaVal(ts, null, 100);
                    }
                    instance_destroy();
                }
                if (autoRejoinLives == 0 || autoRejoinLives == 1)
                    autoRejoin = false;
            }
        }
        #endregion

        #region Tekenen
        private TankModel model;
        private double tekenRichting0;

        /// <summary>
        /// The model is built on first draw; negative types draw as type 0.
        /// </summary>
        public override void Teken()
        {
            if (model == null)
                model = new TankModel(type < 0 ? 0 : type, texture);
            double richting = TekenHoek(tekenRichting0, facing_direction);
            model.Plaats(tekenX, tekenY, tekenZ + zsin, richting,
                place_meeting(x, y, typeof(Vloer)));
        }

        public double TekenRichting
        {
            get { return TekenHoek(tekenRichting0, facing_direction); }
        }
        public double TekenX { get { return tekenX; } }
        public double TekenY { get { return tekenY; } }
        public double TekenZ { get { return tekenZ; } }

        protected override void Opruimen()
        {
            model?.Verwijder();
        }
        #endregion
        #region Toetsen

        /// <summary>
        /// Bit flags combined into one input byte: Up, D and Space give 0x01 | 0x10 | 0x20 = 0x31.
        /// </summary>
        public const byte OMHOOG = 0x01;
        public const byte OMLAAG = 0x02;
        public const byte LINKS = 0x04;
        public const byte RECHTS = 0x08;
        public const byte RICHTEN = 0x10;
        public const byte SCHIETEN = 0x20;

        /// <summary>
        /// Reads through the room's keyboard_check; the two methods below read the global input as
        /// held and as just pressed.
        /// </summary>
        public static byte LeesToetsenbord(SpelRoom room)
        {
            byte invoer = 0;
            if (room.keyboard_check(Key.Up))
                invoer |= OMHOOG;
            if (room.keyboard_check(Key.Down))
                invoer |= OMLAAG;
            if (room.keyboard_check(Key.Left))
                invoer |= LINKS;
            if (room.keyboard_check(Key.Right))
                invoer |= RECHTS;
            if (room.keyboard_check(Key.D))
                invoer |= RICHTEN;
            if (room.keyboard_check(Key.Space) ||
                room.keyboard_check(Key.LeftCtrl) ||
                room.keyboard_check(Key.RightCtrl))
                invoer |= SCHIETEN;
            return invoer;
        }

        public static byte ToetsenNu()
        {
            byte invoer = 0;
            if (GDF.Game.Input.GetKey(Key.Up))
                invoer |= OMHOOG;
            if (GDF.Game.Input.GetKey(Key.Down))
                invoer |= OMLAAG;
            if (GDF.Game.Input.GetKey(Key.Left))
                invoer |= LINKS;
            if (GDF.Game.Input.GetKey(Key.Right))
                invoer |= RECHTS;
            if (GDF.Game.Input.GetKey(Key.D))
                invoer |= RICHTEN;
            if (GDF.Game.Input.GetKey(Key.Space) ||
                GDF.Game.Input.GetKey(Key.LeftCtrl) ||
                GDF.Game.Input.GetKey(Key.RightCtrl))
                invoer |= SCHIETEN;
            return invoer;
        }

        public static byte ToetsenNetIngedrukt()
        {
            byte invoer = 0;
            if (GDF.Game.Input.GetKeyPress(Key.Up))
                invoer |= OMHOOG;
            if (GDF.Game.Input.GetKeyPress(Key.Down))
                invoer |= OMLAAG;
            if (GDF.Game.Input.GetKeyPress(Key.Left))
                invoer |= LINKS;
            if (GDF.Game.Input.GetKeyPress(Key.Right))
                invoer |= RECHTS;
            if (GDF.Game.Input.GetKeyPress(Key.D))
                invoer |= RICHTEN;
            if (GDF.Game.Input.GetKeyPress(Key.Space) ||
                GDF.Game.Input.GetKeyPress(Key.LeftCtrl) ||
                GDF.Game.Input.GetKeyPress(Key.RightCtrl))
                invoer |= SCHIETEN;
            return invoer;
        }

        /// <summary>
        /// Input is read locally when there is no driver, no active network, or this machine is the
        /// driver; otherwise from Netwerk.
        /// </summary>
        private bool EigenToetsenbord
        {
            get { return bestuurder < 0 || !Netwerk.Actief ||
                bestuurder == Netwerk.MijnId; }
        }

        private byte Invoer
        {
            get { return EigenToetsenbord ? LeesToetsenbord(Room) :
                Netwerk.ToetsenVan(bestuurder); }
        }

        private bool SpeciaalGedrukt
        {
            get { return EigenToetsenbord ? Room.keyboard_check_pressed(
                Key.LeftShift) : Netwerk.SpeciaalVan(bestuurder); }
        }

        #endregion
        #region Netwerken

        public override NetSoort NetSoort
        {
            get { return NetSoort.Volgen; }
        }

        public int NetLevens
        {
            get
            {
                // Without received data it reports 1, or the remaining lives when autoRejoin is
                // on, so -1 (no limit) also reports 1.
                if (netLevens < 0)
                {
                    if (!autoRejoin)
                        return 1;
                    return Math.Max(1, autoRejoinLives);
                }
                return netLevens;
            }
            set { netLevens = value; }
        }

        /// <summary>
        /// LeesAanmaak reads the same fields in the same order and sizes; type is clamped to 0 so
        /// the byte is never negative.
        /// </summary>
        public override void SchrijfAanmaak(PakketSchrijver w)
        {
            w.Byte(Math.Max(0, type));
            w.Byte(texture);
            w.Byte(team);
            w.Tekst(naam);
            w.Short(tankID);            // Numerieke ID
            w.Short(bestuurder);        // -1 zetten als 'ie geen bestuurder heeft
            w.Float(z);
            w.Hoek(facing_direction);
        }

        public override void LeesAanmaak(PakketLezer r)
        {
            type = r.Byte();
            texture = r.Byte();
            team = r.Byte();
            naam = r.Tekst();
            tankID = r.Short();
            bestuurder = r.Short();
            z = r.Float();
            facing_direction = r.Hoek();
            image_angle = facing_direction;
            tekenRichting0 = facing_direction;
            volgHoek = facing_direction;
            masker = MaskerVoorType(type);
        }

        /// <summary>
        /// LeesMoment starts at X, so the NetId written first must be read before it is called.
        /// zsin is clamped to -1..1 and sent in hundredths: 0.456 goes as 46 and comes back as
        /// 0.46.
        /// </summary>
        public void SchrijfMoment(PakketSchrijver w)
        {
            w.Int(NetId);
            w.Float(x);
            w.Float(y);
            w.Float(z);
            w.Hoek(facing_direction);
            w.Byte((sbyte)Math.Round(Math.Max(-1, Math.Min(1, zsin)) * 100));
            w.Byte(aim_button_pressed ? 1 : 0);
            // Counts are clamped to 0..255 to fit one byte each.
            w.Byte(Math.Max(0, Math.Min(255, upgrades_weapon)));
            w.Byte(Math.Max(0, Math.Min(255, upgrades_various)));
            w.Byte(Math.Max(0, Math.Min(255, NetLevens)));
        }

        /// <summary>
        /// One received snapshot; Stap is its step number, Rood and Geel the weapon and power
        /// upgrade counts.
        /// </summary>
        public struct Moment
        {
            public int Stap;
            public double X, Y, Z, Hoek, Zsin;
            public bool Richten;
            public int Rood, Geel;
            public int Levens;
            public bool Sprong;     // Grote sprong, geen interpolatie toe laten
        }

        public static Moment LeesMoment(PakketLezer r, int stap)
        {
            Moment m = new Moment { Stap = stap };
            m.X = r.Float();
            m.Y = r.Float();
            m.Z = r.Float();
            m.Hoek = r.Hoek();
            m.Zsin = (sbyte)r.Byte() / 100.0;
            m.Richten = (r.Byte() & 1) != 0;
            m.Rood = r.Byte();
            m.Geel = r.Byte();
            m.Levens = r.Byte();
            return m;
        }

        // Eerst oude of malformed stappen weghalen
        public static void VoegToe(List<Moment> tijdlijn, Moment m)
        {
            // Older steps are ignored, a repeated step replaces the last entry, and a jump over
            // 300 marks Sprong. Example: last at (100, 100) and new at (500, 100) gives 400, so
            // Sprong.
            if (tijdlijn.Count > 0)
            {
                Moment laatste = tijdlijn[tijdlijn.Count - 1];
                if (m.Stap < laatste.Stap)
                    return; // te oud
                if (m.Stap == laatste.Stap)
                    // duplicaat: vervangen
                    tijdlijn.RemoveAt(tijdlijn.Count - 1);
                else if (Gm.point_distance(laatste.X, laatste.Y, m.X, m.Y) > 300 ||
                    Math.Abs(laatste.Z - m.Z) > 300)
                    m.Sprong = true;
            }
            tijdlijn.Add(m);
            // Keeps at most 30 moments, dropping the oldest.
            while (tijdlijn.Count > 30)
                tijdlijn.RemoveAt(0);
        }

        private double volgHoek;

        protected override double VolgHoek
        {
            get { return volgHoek; }
        }

        /// <summary>
        /// Copies follow the timeline at Room.NetTekenStap and write the result back into x, y, z
        /// and facing, so game logic sees the followed position.
        /// </summary>
        protected override void VolgHost()
        {
            List<Moment> tl;
            if (!Room.tijdlijnen.TryGetValue(NetId, out tl) || tl.Count == 0)
            {
                // Geen tijdlijn voor deze tank, precies volgen
                tekenX = x;
                tekenY = y;
                tekenZ = z;
                volgHoek = facing_direction;
                return;
            }

            int lengte = tl.Count;
            double volgStap = Room.NetTekenStap;
            Moment moment0 = tl[0];
            Moment momentX = tl[lengte - 1];

            Moment vr, mo;      // voorgaand, volgend moment
            double f;
            // Before the first moment, or with a single moment, the position is held without
            // interpolation; this also keeps the extrapolation branch from reading index -1.
            if (volgStap <= moment0.Stap || lengte == 1)
            {
                vr = mo = volgStap <= moment0.Stap ? moment0 : momentX;
                f = 0;      // Voorgaand moment is actueel
            }
            else if (volgStap >= momentX.Stap)
            {
                // Extrapolatie
                vr = tl[lengte - 2];
                mo = momentX;
                // Extrapolates at most 6 steps past the last moment: moments at 40 and 42 with
                // volgStap 45 give f = 1 + 3/2 = 2.5. After a jump vr equals mo, so the position
                // is held.
                f = 1 + Math.Min(volgStap - momentX.Stap, 6) /
                    Math.Max(1, momentX.Stap - vr.Stap);
                if (mo.Sprong)
                    vr = mo;
            }
            else
            {
                int i = lengte - 2;
                // Walks back to the moment at or before volgStap; moments at 40 and 44 with
                // volgStap 41 give f = 0.25. A jump holds the earlier moment until the step is
                // reached.
                while (i > 0 && tl[i].Stap > volgStap)
                    i--;
                vr = tl[i];
                mo = tl[i + 1];
                f = (volgStap - vr.Stap) / Math.Max(1, mo.Stap - vr.Stap);
                if (mo.Sprong)
                    f = 0;
                // Drops moments more than 10 steps behind while keeping at least three.
                while (tl.Count > 3 &&
                    tl[1].Stap < volgStap - 10)
                    tl.RemoveAt(0);
            }

            tekenX = vr.X + (mo.X - vr.X) * f;
            tekenY = vr.Y + (mo.Y - vr.Y) * f;
            tekenZ = vr.Z + (mo.Z - vr.Z) * f;
            volgHoek = vr.Hoek + Gm.Draairichting(vr.Hoek, mo.Hoek) * f;
            // f is capped at 1 here so the bob is never extrapolated.
            zsin = vr.Zsin + (mo.Zsin - vr.Zsin) * Math.Min(1, f);
            // Discrete values such as aim and upgrade counts come from the nearer moment rather
            // than being interpolated.
            Moment dichtsteStap = f >= 1 ? mo : vr;
            x = tekenX;
            y = tekenY;
            z = tekenZ;
            facing_direction = volgHoek;
            image_angle = volgHoek;
            aim_button_pressed = dichtsteStap.Richten;
            upgrades_weapon = dichtsteStap.Rood;
            upgrades_various = dichtsteStap.Geel;
            netLevens = dichtsteStap.Levens;
        }

        #endregion

        #region Botsvak per tanktype
        /// <summary>
        /// Unknown and negative types fall back to TankA, matching the type 0 mask.
        /// </summary>
        public static Masker MaskerVoorType(int type)
        {
            switch (type)
            {
                case 0: return Masker.TankA;
                case 1: return Masker.TankB;
                case 2: return Masker.TankC;
                case 3: return Masker.TankD;
                default: return Masker.TankA;
            }

        }
        #endregion
    }
}
