/*
 * Runs one game level as a room: it loads the layout from a JSON file (or, on a network client,
 * takes the room size the host sent), sets up light, camera, a sky sphere, a cage and a HUD, and
 * then steers rounds and restarts. Each step, BeginStap moves the camera and sky phases, Stap
 * handles restarts, Escape and network work, and EindStap advances the clock and fades and forgets
 * the collision pairs of that step; Teken then draws the camera, sky and HUD, using Tussenstand to
 * place them between steps. Camera state (_tank_camera, the two alarms, the manual position) is
 * shared by the local keys, the fall sequence and the network spectator logic. In network play the
 * host keeps the scores and sends tank snapshots and events, and a client applies queued events
 * only once their step is drawn.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Urho;
using GDF;
using Math = System.Math;

namespace GDF_shockwave
{
    public class Level : SpelRoom
    {
        /// <summary>
        /// Only setz is initialised (550); the others start at 0. setx, sety and setz are the
        /// manual camera position, and the speed fields are its velocity, which is damped every
        /// step.
        /// </summary>
        double zz, distance, setx, sety, setxspeed, setyspeed, setzspeed, setz = 550;

        /// <summary>
        /// Tilt used in manual view: the look-at point lies setz * manualviewangle ahead in y. Q
        /// and E change it by 0.01 per step.
        /// </summary>
        double manualviewangle = 0.5;
        /// <summary>
        /// While true and not in network play, CameraStap attaches the camera to the tank whose id
        /// is G.speel_tank as soon as that tank exists, and then clears the flag.
        /// </summary>
        bool zoekSpeler = true;
        /// <summary>
        /// The two alarms count down in CameraStap, and -1 means inactive. selected_tank is the
        /// last id chosen with T.
        /// </summary>
        int cameraAlarm0 = -1, cameraAlarm1 = -1, selected_tank;
        public ICameraDoel CameraTank => _tank_camera;
        /// <summary>
        /// The target that alarm 1 switches to when it runs out.
        /// </summary>
        ICameraDoel _tank_camera, tank_toShowAfter;
        /// <summary>
        /// Set to the room centre at creation and then only updated while a target is followed.
        /// </summary>
        public double CameraX { get; private set; }

        public double CameraY { get; private set; }

        public bool ViewManual { get; private set; }

        // Zet de camera naar de eerste tank en beweeg randomly rond de ruimte.
        // Wanneer een tank op enter drukt, gaat de camera naar de volgende tank.

        private void MaakCamera()
        {
            // Starts at the room centre and waits for the player tank, so RoomBreedte and
            // RoomHoogte must already be set.
            CameraX = RoomBreedte / 2;
            CameraY = RoomHoogte / 2;
            setx = RoomBreedte / 2;
            sety = RoomHoogte / 2;
            zoekSpeler = true;
            _tank_camera = null;
        }

        /// <summary>
        /// With no target the camera orbits the room, and the cleared zoekSpeler stops CameraStap
        /// from reattaching the player tank.
        /// </summary>
        public void CameraZonderTank()
        {
            zoekSpeler = false;
            _tank_camera = null;
        }

        public void CameraVolg(ICameraDoel doel)
        {
            zoekSpeler = false;
            _tank_camera = doel;
        }

        /// <summary>
        /// Follows brokstuk right away. With a follow-up target, alarm 1 switches to it after
        /// stappen steps; without one, alarm 0 clears the target after stappen steps so the orbit
        /// view returns. A stappen of 0 or less never fires, because the alarms only count down
        /// from positive values.
        /// </summary>
        public void CameraNaVal(ICameraDoel brokstuk, ICameraDoel daarna, int stappen)
        {
            _tank_camera = brokstuk;
            zoekSpeler = false;
            if (daarna != null) {
                tank_toShowAfter = daarna;
                cameraAlarm1 = stappen;
            } else cameraAlarm0 = stappen;
        }

        private void CameraStap()
        {
            // The decrement only happens while the alarm is positive, so it fires once. For
            // example, 2 becomes 1 on the first step and 0 on the second, which fires and resets
            // it to -1.
            if (cameraAlarm0 > 0 && --cameraAlarm0 == 0) {
                cameraAlarm0 = -1;
                _tank_camera = null;
            }

            if (cameraAlarm1 > 0 && --cameraAlarm1 == 0) {
                cameraAlarm1 = -1;
                _tank_camera = tank_toShowAfter;
            }

            // Orbit phases advance once per step. TekenCamera rewinds them by the same increments
            // times (1 - Tussenstand), so these constants must stay in step with the ones there.
            G.cameradirection += 0.2;
            G.cameraalk1 += 0.015;
            G.cameraalk2 += 0.006;
            zz = 10 + RoomBreedte / 4 + RoomBreedte / 4 * Math.Sin(G.cameraalk2);
            distance = 64 + RoomBreedte / 3 + RoomBreedte / 3 * Math.Sin(G.cameraalk1);
            G.cameraxadd = RoomBreedte / 4 * Math.Sin(G.cameraalk1 + 10);
            G.camerayadd = RoomHoogte / 4 * Math.Sin(G.cameraalk2 + 10);
            // Position moves by the velocity first and the velocity then decays by 10%. Holding a
            // key adds 1.2 afterwards, so the speed settles where v = 0.9v + 1.2, that is 12 units
            // per step.
            setx += setxspeed;
            sety += setyspeed;
            setz += setzspeed;
            setxspeed *= 0.9;
            setyspeed *= 0.9;
            setzspeed *= 0.9;
            if (ViewManual) {
                // A raises x and D lowers it; W and S do the same for y, and Up and Down for the
                // height.
                if (keyboard_check(Key.A)) setxspeed += 1.2;
                if (keyboard_check(Key.D)) setxspeed += -1.2;
                if (keyboard_check(Key.W)) setyspeed += 1.2;
                if (keyboard_check(Key.S)) setyspeed += -1.2;

                if (keyboard_check(Key.Up)) setzspeed += 1.2;
                if (keyboard_check(Key.Down)) setzspeed += -1.2;
            }

            // These work in every view mode. The bound is checked before the change, so the value
            // can go one 0.01 step past 0 or 10.
            if (keyboard_check(Key.Q) && manualviewangle > 0) manualviewangle -= 0.01;
            if (keyboard_check(Key.E) && manualviewangle < 10) manualviewangle += 0.01;
            // T is ignored while the camera shows the played tank in passive mode. Otherwise it
            // leaves manual view and moves to the next tank id that exists.
            if (keyboard_check_pressed(Key.T)) {
                if (!((_tank_camera is Tank ct) && ct.tankID == G.speel_tank && G.passief)) {
                    ViewManual = false;
                    // Ids wrap to 0 at G.tankcounter, and at most tankcounter + 1 ids are tried.
                    // With tankcounter 3 and selected_tank 2, id 0 is tried first. If none exists,
                    // the target is left unchanged.
                    for (var aantT = G.tankcounter; ;) {
                        selected_tank++;
                        if (selected_tank >= G.tankcounter) selected_tank = 0;
                        if (scr_tankfromid(selected_tank) is Tank tt) {
                            _tank_camera = tt;
                            zoekSpeler = false;
                            break;
                        }

                        if (aantT-- <= 0) break;
                    }

                    // Cancels a pending alarm 0 so that a running fall sequence does not clear the
                    // tank just picked.
                    cameraAlarm0 = -1;
                }
            }

            // Toggling in either direction puts the manual camera back above the room centre at
            // height 550.
            if (keyboard_check_pressed(Key.F5)) {
                ViewManual = !ViewManual;
                setx = RoomBreedte / 2;
                sety = RoomHoogte / 2;
                setz = 550;
            }

            if (keyboard_check_pressed(Key.F6)) CameraZonderTank();
            // In network play NetwerkCamera picks the target every step. Locally, the player tank
            // is attached only once, while zoekSpeler is set.
            if (G.netwerkspel)
                NetwerkCamera();
            else if (zoekSpeler && scr_tankfromid(G.speel_tank) is Tank t1) {
                _tank_camera = t1;
                zoekSpeler = false;
            }
        }

        /// <summary>
        /// Called per frame. Tussenstand is the fraction of the way between the previous and the
        /// current step, and it is used to smooth the orbit.
        /// </summary>
        void TekenCamera()
        {
            var alp = Tussenstand;
            // A target that no longer exists is dropped, and in the same frame the orbit branch
            // takes over.
            if (_tank_camera != null && !_tank_camera.Bestaat) _tank_camera = null;
            double ex, ey, ez, dx, dy, dz;
            // Looks from straight above the set position to a ground point further along y. For
            // example, with setz 550 and angle 0.5 the point lies 275 units ahead.
            if (ViewManual) {
                ex = setx;
                ey = sety;
                ez = setz;
                dx = setx;
                dy = sety + setz * manualviewangle;
                dz = 0;
            }
            else if (_tank_camera == null) {
                // Each phase is wound back by part of one step's increment: at Tussenstand 1 it is
                // the current value, and at 0 it is the value one step earlier.
                var dir = G.cameradirection - 0.2 * (1 - alp);
                var alk1 = G.cameraalk1 - 0.015 * (1 - alp);
                var alk2 = G.cameraalk2 - 0.006 * (1 - alp);
                var z = 10 + RoomBreedte / 4 + RoomBreedte / 4 * Math.Sin(alk2);
                var d = 64 + RoomBreedte / 3 + RoomBreedte / 3 * Math.Sin(alk1);
                var xAdd = RoomBreedte / 4 * Math.Sin(alk1 + 10);
                var yAdd = RoomHoogte / 4 * Math.Sin(alk2 + 10);
                // The eye circles the room centre at distance d in direction dir * con_pi and
                // height z, and it looks at the centre shifted by xAdd and yAdd at ground level.
                ex = RoomBreedte / 2 - Math.Cos(dir * G.con_pi) * d;
                ey = RoomHoogte / 2 + Math.Sin(dir * G.con_pi) * d;
                ez = z;
                dx = RoomBreedte / 2 + xAdd;
                dy = RoomHoogte / 2 + yAdd;
                dz = 0;
            }
            else {
                // Chase view: the eye sits 120 units behind the target along its drawn direction.
                // Its height grows with the target's z: z = 0 gives 74, and z = 60 gives 74 + 20 +
                // 10*10/35 ≈ 96.9. The camera aims 30 units above the target.
                var ct = _tank_camera;
                var z = ct.TekenZ;
                CameraX = ct.TekenX;
                CameraY = ct.TekenY;
                ex = ct.TekenX - Math.Cos(ct.TekenRichting * G.con_pi) * 120;
                ey = ct.TekenY + Math.Sin(ct.TekenRichting * G.con_pi) * 120;
                ez = 74 + z / 3 + z / 6 * z / 6 / 35;
                dx = ct.TekenX;
                dy = ct.TekenY;
                dz = 30 + z;
            }

            // Both points are converted to engine coordinates before the rotation is taken from
            // eye to target.
            var e = Gm.NaarGdf(ex, ey, ez);
            var d1 = Gm.NaarGdf(dx, dy, dz);
            Camera.Position = e;
            Camera.Rotation = Methods._3D_DirectionBetweenPoints(e, d1);
        }

        /// <summary>
        /// In game style 3 no sky or cage is made; both stay null and TekenLucht returns early.
        /// Both are unit spheres seen from the inside, scaled each frame by Zet.
        /// </summary>
        private void MaakLucht()
        {
            if (G.gameStyle == 3) return;
            hemel =
                new Onderdeel(Vorm.Bol, -1, -1, -1, 1, 1, 1, "background59.png", 1)
                    .Onverlicht().Binnenkant();
            kooi = new Onderdeel(Vorm.Bol, -1, -1, -1, 1, 1, 1,
                    "background52.png", 10, 10).Kleur(G.ringcolor)
                .Doorzichtig().Gloed(G.ringcolor, 0.15f).Binnenkant();
        }

        /// <summary>
        /// Starts at 1 and drops 0.05 per LuchtStap, so the sky fade lasts 20 steps.
        /// </summary>
        double lucht_fadescreen = 1;
        double lucht_alk, lucht_alk0, lucht_alk1, lucht_alk2, lucht_alk3;
        double lucht_alk4, lucht_alk5, lucht_richting;
        Onderdeel kooi;
        Onderdeel hemel;

        /// <summary>
        /// The sky offsets swing within ±100 units. The phase speed is 0.02 plus a slow modulation
        /// of at most ±0.01.
        /// </summary>
        private void LuchtStap()
        {
            lucht_alk1 = Math.Sin(lucht_alk) * 100;
            lucht_alk2 = Math.Sin(lucht_alk + Math.PI / 2) * 100;
            lucht_alk3 = Math.Sin(lucht_alk) * 100;
            lucht_alk += 0.02 + lucht_alk0;

            lucht_alk0 = Math.Sin(lucht_alk4) / 100;
            lucht_alk4 += 0.01;

            // direction add
            lucht_alk5 = (Math.Sin(lucht_alk) + 1) / 2;
            lucht_richting += lucht_alk5;

            // Gravity is put back to its original value at the start of every step.
            G.gravitatiekracht = G.gravitatiekracht_original;

            if (lucht_fadescreen > 0) lucht_fadescreen -= 0.05;
        }

        private void TekenLucht()
        {
            if (kooi == null) return;
            double rw = RoomBreedte, rh = RoomHoogte;
            // Removes the part of the last rotation step that is not yet reached, which makes the
            // turn smooth between steps.
            var scherm_richting = lucht_richting + lucht_alk5 * (Tussenstand - 1);
            // The cage box reaches 1000 units past the room on each side and the sky 10000, both
            // shifted by the same wobble offsets and centred on the room.
            kooi.Zet(-rw / 2 - 1000 + lucht_alk1, -rh / 2 - 1000 + lucht_alk2, -1000 + lucht_alk3, rw / 2 + 1000 + lucht_alk1, rh / 2 + 1000 + lucht_alk2, 1000 + lucht_alk3);
            kooi.Plaats(rw / 2, rh / 2, 0, scherm_richting);
            hemel.Zet(-rw / 2 - 10000 + lucht_alk1, -rh / 2 - 10000 + lucht_alk2, -10000 + lucht_alk3, rw / 2 + 10000 + lucht_alk1, rh / 2 + 10000 + lucht_alk2, 10000 + lucht_alk3);
            hemel.Plaats(rw / 2, rh / 2, 0, scherm_richting);
        }

        /// <summary>
        /// Starts at 2 and loses 1/30 per EindStap, so the fade lasts 60 steps. While it is above
        /// 1, which is the first 30 steps, the logo fades in.
        /// </summary>
        public double fadescreen = 2;

        /// <summary>
        /// Reads Data/Rooms/{naam}.json. The root needs w, h and an instances array whose items
        /// have x, y and obj, and rallypoint items also need id. Unknown obj names are ignored, and
        /// a missing file or property makes this throw.
        /// </summary>
        private void LaadRoom(string naam)
        {
            using var doc = JsonDocument.Parse(File.ReadAllText($"Data/Rooms/{naam}.json"));
            var r = doc.RootElement;
            RoomBreedte = r.GetProperty("w").GetDouble();
            RoomHoogte = r.GetProperty("h").GetDouble();
            // Cleared first so that a restart does not keep the previous room's points.
            G.rallypoints.Clear();
            var checkpoints = new List<(long id, Rallypoint entry)>();
            var heeftMuren = false;
            foreach (var inst in r.GetProperty("instances").EnumerateArray()) {
                var x = inst.GetProperty("x").GetDouble();
                var y = inst.GetProperty("y").GetDouble();
                switch (inst.GetProperty("obj").GetString()) {
                    case "floor128": Maak<Vloer>(x, y).Zet(128); break;
                    case "floor256": Maak<Vloer>(x, y).Zet(256); break;
                    case "floor512": Maak<Vloer>(x, y).Zet(512); break;
                    case "wallH128": Maak<Muur>(x, y).Zet(true, 128); heeftMuren = true; break;
                    case "wallH256": Maak<Muur>(x, y).Zet(true, 256); heeftMuren = true; break;
                    case "wallH512": Maak<Muur>(x, y).Zet(true, 512); heeftMuren = true; break;
                    case "wallV128": Maak<Muur>(x, y).Zet(false, 128); heeftMuren = true; break;
                    case "wallV256": Maak<Muur>(x, y).Zet(false, 256); heeftMuren = true; break;
                    case "wallV512": Maak<Muur>(x, y).Zet(false, 512); heeftMuren = true; break;
                    case "face_direction": Maak<FaceDirection>(x, y); break;
                    case "rallypoint":
                        checkpoints.Add((inst.GetProperty("id").GetInt64(), Maak<Rallypoint>(x, y))); break;
                    case "upgrade_weapon_fixed": Maak<UpgradeWapenVast>(x, y); break;
                    case "upgrade_various_fixed": Maak<UpgradePowerVast>(x, y); break;
                    case "tank2_race": MaakRaceTank(x, y); break;
                    case "obj_control": break;
                }
            }
            // de checkpoints gelden niet op de volgorde in de room,
            // maar op de oudste aanmaak eerst
            checkpoints.Sort((a, b) => a.id.CompareTo(b.id));
            // After sorting by id, points with ids 7, 3 and 5 enter G.rallypoints as 3, 5, 7.
            foreach (var cp in checkpoints) G.rallypoints.Add(cp.entry);
            // Any wall in the room turns both borderless flags off. A room without walls leaves
            // them as they were.
            if (heeftMuren) {
                G.withoutHBorders = false;
                G.withoutVBorders = false;
            }
        }

        // een botsing die al verwerkt is, mag niet nog een keer
        public bool BotsingAfhandelen(int tankID, int anderID)
        {
            // The pair is packed into one long, with the first id in the high 32 bits and the
            // second in the low bits. The (uint) cast keeps a negative id from filling the high
            // bits. The lookup uses the reversed order, so after tank 1 has handled ids 1 and 2,
            // the call for tank 2 against 1 finds that key and returns false.
            if (collision_handled.Contains((long)anderID << 32 | (uint)tankID)) return false;
            collision_handled.Add((long)tankID << 32 | (uint)anderID);
            return true;
        }

        /// <summary>
        /// Emptied in every EindStap, so pairs only count within one step.
        /// </summary>
        private readonly HashSet<long> collision_handled = new();
        /// <summary>
        /// -1 means no disconnect is being counted. Otherwise it holds the steps left before
        /// leaving for the lobby.
        /// </summary>
        private int verbrokenTimer = -1;

        /// <summary>
        /// Linear search over all tanks that returns the first with this id, or null.
        /// </summary>
        public Tank scr_tankfromid(int id)
        {
            foreach (var t in Alle<Tank>())
                if (t.tankID == id) return t;
            return null;
        }

        /// <summary>
        /// Can drop below 0 while fading out; the logo is drawn with it clamped at 0.
        /// </summary>
        public double logo_alpha;

        /// <summary>
        /// The order matters: the room size must be known before the world size, the camera and the
        /// sky are set, and the tank counters must be reset before the game configuration creates
        /// tanks.
        /// </summary>
        protected override void Start()
        {
            Game.Title = "Shockwave";
            RemoveGrid();
            BackgroundColor = Color.Black;
            UIHeight = 768;
            if (IsNetwerkClient) {
                RoomBreedte = Netwerk.KlantBreedte;
                RoomHoogte = Netwerk.KlantHoogte;
                netEpoch = Netwerk.KlantEpoch;
            }
            else LaadRoom(G.level);
            // The world cube spans twice the larger room side plus 12000, which holds the sky
            // sphere's 10000-unit margin.
            Size = Vector3.One * (float)(2 * (Math.Max(RoomBreedte, RoomHoogte) + 12000) / Gm.SCHAAL);
            Light.Color = new Color(1f, 0.97f, 0.85f);
            Light.Direction = new Vector3(0.35f, -1f, 0.25f);
            Light.Brightness = 0.75f;
            Light.Ambient = 0.55f;
            Camera.SetCameraMode_Free();
            Camera.FieldOfView = 60;
            Camera.ClippingNearDistance = 0.0625f;
            Camera.ClippingFarDistance = 1250;
            // Counters and conditions start from zero for each run of the room.
            G.tankcounter = 0;
            G.createdTanks.Clear();
            G.condition5 = G.condition4 = G.condition3 = G.condition2 = G.condition1 = 0;
            G.condition9 = G.condition8 = G.condition7 = G.condition6 = 0;
            // Style 0 is the campaign, which loads the voices for the current level.
            if (G.gameStyle == 0) Geluid.StemmenVoorLevel(G.currentCampaignLevel);
            MaakCamera();
            MaakLucht();
            MaakHud();
            // A client configures nothing itself; it waits for the host's events, while a network
            // host also announces the start.
            if (IsNetwerkClient) StartNetwerkClient();
            else {
                Spelconfiguratie.scr_configure_Game(this, G.gameStyle, G.quickGameStyleNumber, G.currentCampaignLevel);
                if (G.netwerkspel && Netwerk.IsHost) HostStart();
            }
        }

        /// <summary>
        /// The camera is moved before the sky.
        /// </summary>
        protected override void BeginStap()
        {
            CameraStap();
            LuchtStap();
        }

        /// <summary>
        /// Network play has its own step logic and skips local restarts entirely.
        /// </summary>
        protected override void Stap()
        {
            if (G.netwerkspel) {
                NetwerkStap();
                return;
            }

            if (G.gameStyle == 0) Campagne.scr_configure_CampaignGame(this, G.currentCampaignLevel);
            else {
                // Both tests can add to the timer in the same step. With teams and one tank left
                // it rises by 2 per step, so the restart below comes after about 61 steps instead
                // of 121.
                if (instance_number<Tank>() <= 1) restarttimer++;
                if (G.number_of_teams >= 2) {
                    var teams = new HashSet<int>();
                    foreach (var t in Alle<Tank>()) teams.Add(t.team);
                    if (teams.Count <= 1) restarttimer++;
                }
                if (restarttimer > 120) {
                    G.tankcounter = 0;
                    Game.RoomRestart();
                    return;
                }
            }
            // Enter restarts any non-campaign game, and a campaign level only when restartOnEnter
            // is set.
            if (keyboard_check_pressed(Key.Return) && (G.gameStyle != 0 || restartOnEnter)) {
                G.tankcounter = 0;
                Game.RoomRestart();
                return;
            }
            // Returns to the menu in passive mode, with tank id 0 as the played tank.
            if (keyboard_check_pressed(Key.Escape)) {
                G.passief = true;
                G.speel_tank = 0;
                Game.GotoRoom(typeof(Menu));
                return;
            }
        }

        /// <summary>
        /// timeTicks and timeSeconds form the level clock, and EindStap turns each 30 ticks into a
        /// second.
        /// </summary>
        public int gameConfigured = 0;
        public int numberOfCreatedTanks = 0;
        public int restarttimer;
        public int timer1;
        public int timer2;
        public int timer3;
        public bool restartOnEnter;
        public int timeSeconds;
        public int timeTicks;
        public bool showTime;
        /// <summary>
        /// Steps left to show the host's update-rate notice.
        /// </summary>
        int updatesMeldingTimer;

        // De scores leven alleen bij de host; hij stuurt de uitslag van elke ronde naar de klanten.
        void HostRondes()
        {
            // A snapshot list, so counting and picking the winner use the same set of tanks.
            var alle = Alle<Tank>().ToList();
            // The round is over when at most one tank is left, or when with two or more teams only
            // one team remains.
            var rondeVoorbij = alle.Count <= 1 || (G.number_of_teams >= 2 &&
                alle.Select(t => t.team).Distinct().Count() <= 1);
            if (rondeVoorbij) restarttimer++;
            // The timer only rises once a round is over, so it equals 1 on exactly one step, and
            // the score and result are handled once per round.
            if (restarttimer == 1) {
                // The winner is the first tank's team or name. With no tanks left it is "NIEMAND",
                // and no score is added.
                var winnaar = alle.Count == 0 ? "NIEMAND"
                    : G.number_of_teams >= 2 ? "TEAM " + alle[0].team : alle[0].naam;
                if (alle.Count > 0)
                    NetwerkSpel.Scores[winnaar] = NetwerkSpel.Scores.GetValueOrDefault(winnaar) + 1;
                ToonRondeUitslag(winnaar);
                // Layout: winner text, a byte count, then name and short pairs. LeesUitslag reads
                // them in the same order.
                Netwerk.Gebeurtenis(Netwerk.G_UITSLAG, Stappen, w => {
                    w.Tekst(winnaar);
                    w.Byte(NetwerkSpel.Scores.Count);
                    foreach (var p in NetwerkSpel.Scores) { w.Tekst(p.Key); w.Short(p.Value); }
                });
            }
            // After 150 steps the next round starts. A test host goes back to the lobby instead
            // once at least two rounds have been scored.
            if (restarttimer > 150) {
                G.tankcounter = 0;
                var testHost = NetwerkLobby.TestRol == "host";
                if (testHost && NetwerkSpel.Scores.Values.Sum() >= 2)
                {
                    // aan het eind weer de lobby in
                    Netwerk.Gebeurtenis(Netwerk.G_LOBBY, Stappen, null);
                    Game.GotoRoom(typeof(NetwerkLobby));
                    return;
                }
                Game.RoomRestart();
            }
        }

        // de tussenstand aan het slot van elke ronde
        void ToonRondeUitslag(string winnaar)
        {
            // Shown by TekenNetwerkHud for 150 steps, with the last 20 fading out.
            NetwerkSpel.LaatsteWinnaar = winnaar;
            rondeEindeTimer = 150;
        }

        int rondeEindeTimer = -1;

        /// <summary>
        /// At most one second is moved out of timeTicks per step.
        /// </summary>
        protected override void EindStap()
        {
            // een GameMaker-seconde is dertig stappen
            if (timeTicks > 30) {
                timeSeconds++;
                timeTicks -= 30;
            }
            // The logo gains 1/15 per step while the screen fade is above 1, capped at 1, and then
            // loses 0.1 per step.
            if (fadescreen > 1) {
                logo_alpha += 0.06666666666666667;
                if (logo_alpha > 1) logo_alpha = 1;
            }
            else logo_alpha += -0.1;
            if (fadescreen > 0) fadescreen -= 0.03333333333333333;
            // Lets the next step handle the same collisions again.
            collision_handled.Clear();
            // Once the voice has finished, its help text appears.
            if (checkVoice != -1 && !Geluid.StemSpeelt) {
                scr_showHelpText(checkVoice);
                checkVoice = -1;
            }
        }

        int checkVoice = -1;

        /// <summary>
        /// The help text is hidden while the voice plays; EindStap shows it again when the voice
        /// ends.
        /// </summary>
        public void play_voice(int nummer)
        {
            if (Geluid.play_voice(nummer)) {
                showHelpText = false;
                checkVoice = nummer;
            }
        }

        /// <summary>
        /// helpTextLines must be above 0 for TekenHud to draw the box.
        /// </summary>
        public void scr_showHelpText(int nummer)
        {
            showHelpText = true;
            helpText = Geluid.StemTekst(nummer);
            helpTextLines = Geluid.StemRegels(nummer);
        }

        /// <summary>
        /// The camera is placed before the HUD, because TekenNetwerkHud projects names with the
        /// camera's current position.
        /// </summary>
        protected override void Teken()
        {
            TekenCamera();
            TekenLucht();
            TekenHud();
        }

        private void MaakRaceTank(double x, double y)
        {
            Maak<Tank>(x, y).Configureer(1, 100, 3, 16, "tank2", 0, 2, 3, 16);
        }

        Scherm scherm;

        private void MaakHud()
        {
            scherm = new Scherm(this);
        }

        /// <summary>
        /// Each HUD element is drawn under a fixed name, and Einde closes the frame.
        /// </summary>
        void TekenHud()
        {
            var s = scherm;
            var breedte = s.Breedte;
            var hoogte = s.Hoogte;

            // The boxes and the aim mark are drawn only while the camera target exists.
            if (_tank_camera is { Bestaat: true } tt) {
                var upgrades_weapon = 0;
                var upgrades_various = 0;
                var aim_pressed = false;
                if (tt is Tank sct) {
                    upgrades_weapon = sct.upgrades_weapon;
                    upgrades_various = sct.upgrades_various;
                    aim_pressed = sct.aim_button_pressed;
                }
                // de toetsen van de eigen tank zitten in het klantpakket
                if (tt is Tank me && IsNetwerkClient && me.bestuurder == Netwerk.MijnId)
                    aim_pressed = (Netwerk.KlantToetsen & Tank.RICHTEN) != 0;
                // Debris also carries upgrade counts, so they stay visible after a tank breaks up.
                if (tt is TankStuk tst) {
                    upgrades_weapon = tst.upgrades_weapon;
                    upgrades_various = tst.upgrades_various;
                }

                if (showBoxes) {
                    s.Plaatje("box_rood", "spr_box_0.png", 73, 12, 103, 91, Gm.c_red, 0.7, 7);
                    s.Tekst("tekst_rood", upgrades_weapon.ToString(), 42, 32, 24, Gm.c_white, 0.7, true, 8);
                    s.Plaatje("box_geel", "spr_box_0.png", 264, 12, 103, 91, Gm.c_yellow, 0.7, 7);
                    s.Tekst("tekst_geel", upgrades_various.ToString(), 233, 32, 24, Gm.c_white, 0.7, true, 8);
                    if (showTime) {
                        // Format is minutes:seconds:ticks/3.2, without zero padding. With 75
                        // seconds and 16 ticks it reads "1:15:5".
                        var timestring = (timeSeconds / 60) + ":" + (timeSeconds % 60) + ":" + (int)(timeTicks / 3.2);
                        s.Tekst("tijd", timestring, 498 + 14, 32, 24, Gm.c_red, 0.7, true, 8);
                    }
                }

                if (aim_pressed)
                    s.Plaatje("vizier", "spr_vizier_0.png", breedte / 2 - 33, hoogte * 0.209, 65, 100, Gm.c_white, 0.5, 7);
            }

            // The box is 370 wide, 20 from the top right, and grows by about 14.5 per line; three
            // lines give a height of about 73.9.
            if (showHelpText && helpTextLines > 0) {
                var regels = helpText.Split('\n');
                const double breedteHelp = 370;
                const double marge = 20;
                var hoogteHelp = 29.333333333333332 + 14.506666666666666 * regels.Length;
                s.Rechthoek("help_vlak", breedte - marge - breedteHelp, marge, breedte - marge, marge + hoogteHelp, Gm.c_black, 0.3, 7);
                s.Kader("help_kader", breedte - marge - breedteHelp, marge, breedte - marge, marge + hoogteHelp, Gm.c_white, 1, 7);
                for (var i = 0; i < regels.Length; i++)
                    s.Tekst("help_tekst" + i, regels[i].TrimEnd(), breedte - marge - breedteHelp + 10,
                            marge + 10 + i * 14.506666666666666, 9.333333f, Gm.c_white, 1, false, 9);
            }

            if (G.netwerkspel) TekenNetwerkHud(s);

            // The larger of the screen fade and the sky fade decides how dark the screen is, with
            // alpha capped at 1.
            var fade = Math.Max(fadescreen, lucht_fadescreen);
            if (fade > 0) {
                s.Rechthoek("fade", 0, 0, breedte, hoogte, Gm.c_black, Math.Min(1, fade), 15);
                s.Plaatje("logo", "spr_logo_0.png", breedte / 2 - 400, hoogte / 2 - 240, 798, 478, Gm.c_white,
                    Math.Max(0, logo_alpha), 16);
            }
            s.Einde();
        }

        public bool showBoxes = true;
        public string helpText = "";
        public bool showHelpText;
        public int helpTextLines;

        #region Netwerkspel

        /// <summary>
        /// True only in a network game on the client side.
        /// </summary>
        public bool IsNetwerkClient => G.netwerkspel && Netwerk.IsKlant;

        /// <summary>
        /// The field order written here must match the reads in StartOntvangen.
        /// </summary>
        void HostStart()
        {
            Netwerk.NieuweKamer();
            Netwerk.AanmeldenOpen = false;
            Netwerk.Gebeurtenis(Netwerk.G_START, 0, w => {
                w.UShort(Netwerk.HostEpoch);
                w.Tekst(G.level);
                w.Float(RoomBreedte);
                w.Float(RoomHoogte);
                w.Byte(NetwerkSpel.Teams);
                w.Byte(NetwerkSpel.Levens);
                w.Byte(NetwerkSpel.StappenPerUpdate);
            });
        }

        /// <summary>
        /// Called for a G_START event before the room restarts. Fewer than 2 teams means
        /// free-for-all (0), and the steps per update are kept at 1 or more.
        /// </summary>
        public static void StartOntvangen(PakketLezer r)
        {
            Netwerk.KlantEpoch = r.UShort();
            G.level = r.Tekst();
            Netwerk.KlantBreedte = r.Float();
            Netwerk.KlantHoogte = r.Float();
            NetwerkSpel.Teams = r.Byte();
            NetwerkSpel.Levens = r.Byte();
            NetwerkSpel.StappenPerUpdate = Math.Max(1, r.Byte());
            G.number_of_teams = NetwerkSpel.Teams >= 2 ? NetwerkSpel.Teams : 0;
            G.gameStyle = 4;
            G.netwerkspel = true;
            G.tankcounter = 0;
        }

        /// <summary>
        /// Overwrites the score of each name received and keeps other entries. The level may be
        /// null, and then only the scores change.
        /// </summary>
        public static void LeesUitslag(PakketLezer r, Level level)
        {
            var winnaar = r.Tekst();
            // Runs exactly as many times as the count byte says.
            for (int i = r.Byte(); i-- > 0;)
            {
                var naam = r.Tekst();
                NetwerkSpel.Scores[naam] = r.Short();
            }
            level?.ToonRondeUitslag(winnaar);
        }

        void StartNetwerkClient() => Geluid.play_music(7);

        /// <summary>
        /// A live tank of this player wins over its debris, and null means the player is out.
        /// </summary>
        ICameraDoel EigenTank()
        {
            var mijn = Netwerk.MijnId;
            foreach (var t in Alle<Tank>()) if (t.bestuurder == mijn) return t;
            foreach (var t in Alle<TankStuk>()) if (t.bestuurder == mijn) return t;
            return null;
        }

        // een toeschouwer kijkt met T mee naar de spelers die nog mee doen
        ICameraDoel toeschouwerDoel;

        /// <summary>
        /// A running fall sequence keeps the camera on the debris until its alarm ends.
        /// </summary>
        void NetwerkCamera()
        {
            if (cameraAlarm0 > 0 || cameraAlarm1 > 0) return;
            var eigen = EigenTank();
            if (eigen != null) {
                _tank_camera = eigen;
                return;
            }
            // T steps through the remaining tanks. With no current target IndexOf gives -1 and the
            // first tank is chosen, and with 3 tanks and index 2 it wraps to index 0.
            if (keyboard_check_pressed(Key.T)) {
                var doelen = Alle<Tank>().ToList();
                if (doelen.Count > 0) {
                    var ik = toeschouwerDoel is Tank nu ? doelen.IndexOf(nu) : -1;
                    toeschouwerDoel = doelen[(ik + 1) % doelen.Count];
                }
            }
            // A spectated tank that is gone is forgotten, which shows the orbit until T is pressed
            // again.
            if (toeschouwerDoel != null && !toeschouwerDoel.Bestaat) toeschouwerDoel = null;
            _tank_camera = toeschouwerDoel;
        }

        /// <summary>
        /// Runs every frame on a client. Held keys are sampled fresh, while presses are ORed in so
        /// that a short tap between updates is not lost.
        /// </summary>
        protected override void ElkFrame()
        {
            if (!IsNetwerkClient) return;
            var eigen = EigenTank() is Tank && !ViewManual;
            Netwerk.KlantToetsen = eigen ? Tank.ToetsenNu() : (byte)0;
            if (eigen)
            {
                Netwerk.KlantGetikt |= Tank.ToetsenNetIngedrukt();
                if (Game.Input.GetKeyPress(Key.LeftShift) || Game.Input.GetKeyPress(Key.RightShift)) Netwerk.KlantSpeciaal++;
            }
            // The test join role sends scripted input between steps 121 and 199: up, and from step
            // 171 also left and fire.
            if (NetwerkLobby.TestRol == "join" && Stappen > 120 && Stappen < 200)
                Netwerk.KlantToetsen = (byte)(Tank.OMHOOG | (Stappen > 170 ? Tank.LINKS | Tank.SCHIETEN : 0));
        }

        /// <summary>
        /// The measurement panel starts on when a test role is set, and F11 toggles it.
        /// </summary>
        bool toonMeting = NetwerkLobby.TestRol != null;

        /// <summary>
        /// After a lost connection the client waits 90 steps, so the message can be read, before
        /// leaving the game.
        /// </summary>
        void NetwerkStap()
        {
            // de verbinding weg: terug naar de lobby
            if (Netwerk.IsKlant && Netwerk.Fout != null) {
                if (verbrokenTimer < 0) verbrokenTimer = 90;
                if (--verbrokenTimer <= 0) NetwerkLobby.Stoppen();
                return;
            }
            if (keyboard_check_pressed(Key.F11)) toonMeting = !toonMeting;
            if (IsNetwerkClient) {
                if (keyboard_check_pressed(Key.Escape)) {
                    NetwerkLobby.Stoppen();
                    return;
                }
            } else {
                // HostRondes may already have switched rooms, and then nothing else is done this
                // step.
                HostRondes();
                if (Game.SwitchingRooms) return;
                // de host zet het tempo van de updates omhoog of omlaag
                if (keyboard_check_pressed(Key.F9)
                    && NetwerkSpel.StappenPerUpdate < 3) { NetwerkSpel.StappenPerUpdate++; updatesMeldingTimer = 90; }
                if (keyboard_check_pressed(Key.F10)
                    && NetwerkSpel.StappenPerUpdate > 1) { NetwerkSpel.StappenPerUpdate--; updatesMeldingTimer = 90; }
                if (keyboard_check_pressed(Key.Escape)) {
                    Netwerk.Gebeurtenis(Netwerk.G_LOBBY, Stappen, null);
                    Game.GotoRoom(typeof(NetwerkLobby));
                    return;
                }
            }
            // Both display timers stop at 0.
            if (updatesMeldingTimer > 0) updatesMeldingTimer--;
            if (rondeEindeTimer > 0) rondeEindeTimer--;
        }

        /// <summary>
        /// Host only. NetAankondigen runs first; a tank snapshot is built only on steps divisible
        /// by StappenPerUpdate (with 2, steps 0, 2, 4…), and otherwise a null packet is passed.
        /// Tanks with NetId 0 are left out.
        /// </summary>
        protected override void NaStap()
        {
            if (!Netwerk.IsHost || !G.netwerkspel) return;
            NetAankondigen();
            byte[] hostpakket = null;
            if (Stappen % Math.Max(1, NetwerkSpel.StappenPerUpdate) == 0) {
                var tanks = Alle<Tank>().Where(t => t.NetId != 0).ToList();
                var w = new PakketSchrijver();
                w.Byte(Netwerk.INHOUD_TANKS);
                w.Byte(NetwerkSpel.StappenPerUpdate);
                w.Byte(tanks.Count);
                foreach (var t in tanks) t.SchrijfMoment(w);
                hostpakket = w.Klaar();
            }
            Netwerk.HostVerstuur(Netwerk.KAMER_SPEL, Stappen, hostpakket);
        }

        // De gebeurtenissen worden pas verwerkt als hun stap getekend wordt,
        // behalve wanneer er een start- of vertrekbericht in de wachtrij staat.
        protected override void VerwerkGebeurtenissen()
        {
            if (!IsNetwerkClient) return;
            // A queued start or lobby event makes the whole queue run at once instead of waiting
            // for the drawn step.
            var startOfVertrek = Netwerk.Gebeurtenissen.Any(e => e[0] == Netwerk.G_START || e[0] == Netwerk.G_LOBBY);
            while (Netwerk.Gebeurtenissen.Count > 0)
            {
                var r = new PakketLezer(Netwerk.Gebeurtenissen.Peek());
                var soort = r.Byte();
                var gebeurtenisStap = r.Int();
                // Stops at the first event whose step is not drawn yet; Peek leaves it queued in
                // order.
                if (!startOfVertrek && gebeurtenisStap > NetTekenStap) return;
                Netwerk.Gebeurtenissen.Dequeue();
                switch (soort) {
                    case Netwerk.G_START:
                        // The restart ends processing, and later events stay queued.
                        StartOntvangen(r);
                        Game.RoomRestart();
                        return;
                    case Netwerk.G_LOBBY:
                        Game.GotoRoom(typeof(NetwerkLobby));
                        return;
                    case Netwerk.G_UITSLAG:
                        LeesUitslag(r, this);
                        break;
                    case Netwerk.G_NIEUW: {
                        // When the player's own debris appears, the camera follows it for 50 steps
                        // and then the player's tank, or for 100 steps and then the orbit if no
                        // tank is left.
                        if (NetMaak(r, gebeurtenisStap) is TankStuk st && st.bestuurder == Netwerk.MijnId) {
                            var me = Alle<Tank>().FirstOrDefault(t => t.bestuurder == Netwerk.MijnId);
                            CameraNaVal(st, me, me != null ? 50 : 100);
                        }
                        break;
                    }
                    case Netwerk.G_STAAT:
                        NetStaat(r, gebeurtenisStap);
                        break;
                    case Netwerk.G_WEG:
                        NetWeg(r);
                        break;
                }
            }
        }

        void TekenNetwerkHud(Scherm s)
        {
            const double breedteHelp = 370, marge = 20;
            var breedte = s.Breedte;

            // de naam van de anderen, altijd aan hun tank zelf geknoopt
            foreach (var t in Alle<Tank>())
            {
                // Nameless tanks and the camera's own target get no label.
                if (string.IsNullOrEmpty(t.naam) || t == _tank_camera) continue;
                var cam = Camera;
                var afstand = (Gm.NaarGdf(t.TekenX, t.TekenY, t.TekenZ) - cam.Position).Length * Gm.SCHAAL;
                // Size is 10 times 250/distance, kept between 0.45 and 1, rounded to halves. A
                // distance of 100 gives 10, 500 gives 5, and 1000 gives 4.5.
                var grootte = (float)Math.Round(10 * Math.Max(0.45, Math.Min(1, 250 / Math.Max(1, afstand))) * 2) / 2f;
                // The label rises 0.06 per unit beyond 250. At distance 500 it sits 55 above the
                // tank.
                var p = Gm.NaarGdf(t.TekenX, t.TekenY, t.TekenZ + 40 + Math.Max(0, afstand - 250) * 0.06);
                var kijkrichting = Methods._3D_PointInDirection(cam.Position, cam.Rotation, 1f, Vector3.Zero) - cam.Position;
                // The view direction is the point one unit ahead of the camera. Points behind it
                // are skipped so that their projection does not show up on screen.
                if (Vector3.Dot(p - cam.Position, kijkrichting) <= 0) continue;
                var naam_2d = GetWorldTo2Dposition(p);
                var kleur = G.number_of_teams >= 2 ? TeamKleur(t.team) : Gm.c_white;
                s.Tekst("naam" + t.Id, t.naam, naam_2d.X - s.OffsetX,
                        naam_2d.Y, grootte, kleur, 0.9, true, 6);
            }

            // de levens van de eigen tank
            if (NetwerkSpel.Levens > 1 && EigenTank() is Tank mijn)
            {
                // The lives box takes the same top-right spot as the help box.
                var levens = mijn.NetLevens;
                s.Rechthoek("levens_vlak", breedte - marge - breedteHelp, marge, breedte - marge, marge + 44,
                            Gm.c_black, 0.3, 7);
                s.Kader("levens_kader", breedte - marge - breedteHelp, marge, breedte - marge, marge + 44,
                        Gm.c_white, 1, 7);
                var tekst = levens <= 1 ? "Laatste leven!" : "Je hebt nog " + levens + " levens";
                s.Tekst("levens_tekst", tekst, breedte - marge - breedteHelp + 10, 32, 12,
                        levens <= 1 ? Gm.make_color_rgb(255, 143, 140) : Gm.c_white, 1, false, 9);
            }
            if (rondeEindeTimer > 0)
            {
                // Fades over the last 20 steps; at 10 steps left, t is 0.5.
                var t = Math.Min(1, rondeEindeTimer / 20.0);
                // The panel grows 26 units per score line, matching the spacing of the rows below.
                s.Rechthoek("uitslag_vlak", breedte / 2 - 260, 180, breedte / 2 + 260, 260 + 26 * NetwerkSpel.Scores.Count,
                            Gm.c_black, 0.6 * t, 12);
                s.Tekst("uitslag", "RONDE GEWONNEN DOOR " + NetwerkSpel.LaatsteWinnaar.ToUpper(), breedte / 2, 195, 20,
                        MenuTekenen.Lichtgroen, t, true, 13);
                var i = 0;
                // The highest score is listed first.
                foreach (var p in NetwerkSpel.Scores.OrderByDescending(p => p.Value))
                {
                    s.Tekst("score_naam" + i, p.Key, breedte / 2 - 200, 240 + i * 26, 14, Gm.c_white,
                            t, false, 13);
                    s.Tekst("score_n" + i, p.Value.ToString(), breedte / 2 + 200, 240 + i * 26, 14,
                            Gm.c_white, t, true, 13);
                    i++;
                }
            }

            if (toonMeting) TekenMeting(s);
            if (updatesMeldingTimer > 0)
                s.Tekst("updates", "UPDATES: " + NetwerkSpel.Updates(NetwerkSpel.StappenPerUpdate), breedte / 2, 700,
                        14, MenuTekenen.Lichtgroen, 1, true, 13);

            // A lost connection shows its error. Otherwise a player without a tank sees the
            // spectator hint, but not during the round result.
            if (Netwerk.IsKlant && Netwerk.Fout != null) s.Tekst("verbroken",Netwerk.Fout.ToUpper(), breedte / 2, 360, 24, Gm.c_red, 1, true, 13);
            else if (EigenTank() == null && rondeEindeTimer <= 0 && Alle<Tank>().Any()) s.Tekst("toeschouwer","Je bent af. Met T kijk je mee met een ander.", breedte / 2, 700, 12,Gm.c_white, 0.8, true, 13);
        }

        /// <summary>
        /// Lines are stacked up from y 764, 18 each, so three lines start at 710. The margin is
        /// also shown in ms, through STAPPEN_PER_SECONDE.
        /// </summary>
        void TekenMeting(Scherm s)
        {
            var breedte = s.Breedte;
            var regels = new List<string>();
            if (IsNetwerkClient) {
                regels.Add("heen en terug " + (Netwerk.Rtt < 0 ? "?" : Netwerk.Rtt + " ms") +
                    "   verlies " + Netwerk.Verlies + "%   marge " + NetVertraging.ToString("0.0") + " stappen (" + (NetVertraging * 1000 / STAPPEN_PER_SECONDE).ToString("0") + " ms)"
                    + "   schommeling " + NetSchommeling.ToString("0.00"));
                regels.Add("pakketten " + Netwerk.HostPakkettenPerSeconde + "/s   binnen " + (Netwerk.BytesInPerSeconde / 1024).ToString("0.0") + " kB/s   uit " + (Netwerk.BytesUitPerSeconde / 1024).ToString("0.0") + " kB/s   wachtrij " + Netwerk.Gebeurtenissen.Count + "   " + FPS.ToString("0") + " fps");
            }
            else {
                regels.Add("host   updates " + NetwerkSpel.Updates(NetwerkSpel.StappenPerUpdate) + "   uit " + (Netwerk.BytesUitPerSeconde / 1024).ToString("0.0") + " kB/s   binnen " + (Netwerk.BytesInPerSeconde / 1024).ToString("0.0") + " kB/s   " + FPS.ToString("0") + " fps");
                foreach (var k in Netwerk.Klanten)
                    regels.Add(k.Naam + ":   heen en terug " + (k.Rtt < 0 ? "?" : k.Rtt + " ms") + "   verlies " + k.Verlies +
                        "%   onbevestigd " + Netwerk.Onbevestigd(k));
            }
            var yt = 764 - regels.Count * 18;
            s.Rechthoek("meting_vlak", 10, yt - 6, breedte - 10, 764, Gm.c_black, 0.5, 12);
            for (var i = 0; i < regels.Count; i++)
                s.Tekst("meting" + i, regels[i], 20, yt + i * 18, 10, MenuTekenen.Lichtgroen, 1, false, 13);
        }

        /// <summary>
        /// Team numbers are clamped to the table, so negative teams get white and 8 or higher the
        /// last colour.
        /// </summary>
        public static Color TeamKleur(int team)
        {
            Color[] team_kleuren = { Gm.c_white, Gm.c_green, Gm.c_yellow, Gm.c_aqua, Gm.c_blue, Gm.c_purple,
                                      Gm.c_red, Gm.c_yellow, Gm.c_green };
            return team_kleuren[Math.Max(0, Math.Min(team_kleuren.Length - 1, team))];
        }

        #endregion

    }
}
