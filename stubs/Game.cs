// Stand-in for the GDF engine: runs the rooms frame by frame without a window.
// Keys come from standard input, a line "?" prints the screen; see the README.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using Urho;

namespace GDF
{
    public static class Game
    {
        public static class Settings
        {
            public static bool VSync;
            public static bool FullScreen;
            public static int ResolutionWidth = 1280;
            public static int ResolutionHeight = 720;
            public static int MaxFPS = 60;

            /// <summary>The engine's own dialog: this stand-in shows none.</summary>
            public static void ShowConfigurationForm() { }

            public static void LoadFromDatabase()
            {
                var db = new DataBase("settings");
                if (!db.ExistsOnHD()) return;
                db.Load();
                if (db.ContainsKey("width")) ResolutionWidth = db.GetInt("width");
                if (db.ContainsKey("height")) ResolutionHeight = db.GetInt("height");
                if (db.ContainsKey("fullscreen")) FullScreen = db.GetBool("fullscreen");
            }
        }

        public static string Title = "";
        public static Room CurrentRoom { get; private set; }
        public static bool SwitchingRooms { get; private set; }
        public static Input Input { get; } = new();
        internal static double Fps;

        private static Type volgende;
        private static bool stoppen;
        private static ConcurrentQueue<string> regels = new();
        private static readonly Queue<string> woorden = new();
        private static bool einde;
        private static int rust;

        /// <summary>Makes the room current and runs frames at MaxFPS until Exit or the end of standard input.</summary>
        public static void Run(Type room)
        {
            stoppen = false;
            CurrentRoom = null;
            Input.Leeg();
            woorden.Clear();
            einde = false;
            // elke Run zijn eigen wachtrij; null betekent het einde van de invoer
            var lezer = Console.In;
            var wachtrij = regels = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string regel;
                while ((regel = lezer.ReadLine()) != null) wachtrij.Enqueue(regel);
                wachtrij.Enqueue(null);
            }) { IsBackground = true, Name = "toetsen" }.Start();

            volgende = room;
            Wissel();
            var klok = Stopwatch.StartNew();
            double sinds = 0;
            int frames = 0;
            for (long frame = 1; !stoppen; frame++)
            {
                if (!LeesToetsen()) break;
                CurrentRoom.Frame();
                if (volgende != null) Wissel();

                frames++;
                double nu = klok.Elapsed.TotalSeconds;
                if (nu - sinds >= 1) { Fps = frames / (nu - sinds); frames = 0; sinds = nu; }
                double wacht = frame / (double)Math.Max(1, Settings.MaxFPS) - nu;
                if (wacht > 0) Thread.Sleep(TimeSpan.FromSeconds(wacht));
            }
        }

        public static void Exit() => stoppen = true;

        /// <summary>Goes to another room at the end of this frame.</summary>
        public static void GotoRoom(Type room)
        {
            volgende = room;
            SwitchingRooms = true;
        }

        public static void RoomRestart() => GotoRoom(CurrentRoom.GetType());

        private static void Wissel()
        {
            CurrentRoom?.Opruimen();
            CurrentRoom = (Room)Activator.CreateInstance(volgende);
            volgende = null;
            SwitchingRooms = false;
            rust = 0;
            CurrentRoom.Begin();
        }

        /// <summary>
        /// One frame of keyboard: one tapped key per frame, "+Key"/"-Key" hold and release, "?" prints
        /// the screen once the last key has had a few frames. False when the input has ended.
        /// </summary>
        private static bool LeesToetsen()
        {
            Input.NieuwFrame();
            rust++;
            while (true)
            {
                if (woorden.Count == 0)
                {
                    if (einde || !regels.TryDequeue(out var regel)) return !(einde && rust > 4);
                    if (regel == null) einde = true;
                    else foreach (var w in regel.Split(' ', '\t', StringSplitOptions.RemoveEmptyEntries)) woorden.Enqueue(w);
                    continue;
                }
                var woord = woorden.Peek();
                if (woord == "?")
                {
                    if (rust <= 4) return true;
                    woorden.Dequeue();
                    Console.Write(Scherm());
                    continue;
                }
                woorden.Dequeue();
                bool vast = woord[0] == '+', los = woord[0] == '-';
                string naam = vast || los ? woord[1..] : woord;
                if (!Enum.TryParse(naam, true, out Key toets) || !Enum.IsDefined(toets) || char.IsDigit(naam[0]))
                {
                    Console.Error.WriteLine("unknown key: " + woord);
                    continue;
                }
                rust = 0;
                if (vast || los) Input.Vast(toets, vast);
                else
                {
                    Input.Tik(toets);
                    return true;
                }
            }
        }

        /// <summary>What the window would show: room, camera, texts top to bottom, instances, sound.</summary>
        public static string Scherm()
        {
            var c = CultureInfo.InvariantCulture;
            var r = CurrentRoom;
            var s = new System.Text.StringBuilder();
            var p = r.Camera.Position;
            s.AppendLine(string.Format(c, "== room {0}  window {1}x{2}  camera ({3:0.0}, {4:0.0}, {5:0.0})",
                r.GetType().Name, Settings.ResolutionWidth, Settings.ResolutionHeight, p.X, p.Y, p.Z));
            foreach (var t in r.Teksten().Where(t => t.Visible && t.GetText().Length > 0)
                         .OrderBy(t => t.Position.Y).ThenBy(t => t.Position.X))
                s.AppendLine(string.Format(c, "  ({0:0}, {1:0}) {2}", t.Position.X, t.Position.Y, t.GetText().Replace("\n", " / ")));
            s.AppendLine("  images: " + string.Join(", ", r.Plaatjes().Where(i => i.Visible && i.Bestand != "pixel.png")
                .Select(i => i.Bestand).Distinct().OrderBy(b => b)));
            s.AppendLine("  instances: " + string.Join(", ", r.Instanties.GroupBy(i => i.GetType().Name)
                .OrderBy(g => g.Key).Select(g => g.Key + " " + g.Count())));
            s.AppendLine("  music: " + string.Join(", ", Sounds.Loops));
            if (Sounds.Gespeeld.Count > 0)
                s.AppendLine("  sounds: " + string.Join(", ", Sounds.Gespeeld));
            Sounds.Gespeeld.Clear();
            return s.ToString();
        }
    }
}
