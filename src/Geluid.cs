/*
 * Plays music, voice messages and explosions through GDF's Sounds, using one music loop under the
 * key "muziek" and one voice sound under the key "stem". The current track number is kept even
 * while music is off, so switching music back on can restart it. Voice messages depend on
 * init_voice: it sets the level and the message count that play_voice checks, and it loads the
 * texts that StemTekst and StemRegels return. Laad reads a volume table once, and play_explosion
 * uses it to choose a volume for each distance zone, with 1.0 when there is no entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using GDF;

namespace GDF_shockwave
{
    /// <summary>
    /// Geluid: muziekjes, stemmen en de explosie-geluiden.
    /// </summary>
    public static class Geluid
    {
        // ================================================================
        // muziek
        // ================================================================

        // De muziekbestanden (index 1.. zoals in GameMaker)
        private static readonly string[] muziek = { null,
            "Music/menu.ogg", "Music/game.ogg", "Music/downtown.ogg", "Music/move_it.ogg",
            "Music/ritme2.ogg", "Music/track1.ogg", "Music/track2.ogg" };

        /// <summary>
        /// -1 means no track has been chosen. play_music stores the number even when music is off,
        /// so the MuziekAan setter can restart it later.
        /// </summary>
        private static int huidigeMuziek = -1;
        private static bool muziekAan = true;

        public static bool MuziekAan
        {
            get { return muziekAan; }
            set
            {
                muziekAan = value;
                // Muziek zetten we uit door de bron te stoppen
                if (!value && huidigeMuziek > 0 && Sounds.SoundLoopExists("muziek"))
                    Sounds.RemoveSoundLoop("muziek");
                if (value && huidigeMuziek > 0)
                {
                    // huidigeMuziek is cleared before play_music is called. Otherwise its check
                    // for "same track and loop exists" could return early.
                    int m = huidigeMuziek;
                    huidigeMuziek = -1;
                    play_music(m);
                }
            }
        }

        // ================================================================
        // stemmen (de tekst wordt ook getoond)
        // ================================================================
        private static readonly string[] stemTekst = new string[16];
        /// <summary>
        /// Slots 1 to 15 are used, and slot 0 stays empty. init_voice stops at 15 even when aantal
        /// is larger, but stemAantal keeps the full count.
        /// </summary>
        private static readonly int[] stemRegels = new int[16];
        private static int stemLevel = 0;
        private static int stemAantal = 0;

        /// <summary>
        /// This is indexed by level, and level 0 maps to 0 messages. A level past the end of the
        /// array also gets 0, through the check in StemmenVoorLevel.
        /// </summary>
        public static readonly int[] voiceAmount = { 0, 5, 4, 5, 10, 4, 4, 4, 6, 4, 5, 4, 10, 5, 4, 8, 4, 5 };

        public static void StemmenVoorLevel(int level)
        {
            // Calling this again for the same level does not reload anything. Because stemLevel
            // starts at 0, a first call for level 0 also returns here.
            if (stemLevel == level) return;
            init_voice(level, level < voiceAmount.Length ? voiceAmount[level] : 0);
        }

        // ================================================================
        // explosies
        // ================================================================
        private static Dictionary<string, double> volumes;

        public static void Laad()
        {
            // Only the first call does the work. Later calls return without reloading the JSON.
            if (geladen) return;
            geladen = true;

            // The JSON maps keys such as "explosion3_2" to a volume, and play_explosion looks up
            // exactly these keys.
            string json = File.ReadAllText("Data/Sounds/volumes.json");
            volumes = JsonSerializer.Deserialize<Dictionary<string, double>>(json);

            // Preload de explosie-geluiden, zodat we ze snel kunnen afspelen
            var lijst = new List<string>();
            // This preloads explosion1.wav to explosion9.wav, the names that play_explosion builds
            // from soort 0 to 8.
            for (int i = 1; i <= 9; i++) lijst.Add("explosion" + i + ".wav");
            Sounds.Preload(lijst.ToArray());
        }
        private static bool geladen = false;

        // ================================================================
        // afspelen
        // ================================================================
        public static void play_music(int nummer)
        {
            // If the same track is already looping, it keeps playing and is not restarted from the
            // beginning.
            if (nummer == huidigeMuziek && Sounds.SoundLoopExists("muziek")) return;

            if (Sounds.SoundLoopExists("muziek")) Sounds.RemoveSoundLoop("muziek");
            huidigeMuziek = nummer;

            // A number of 0, one out of range, or a null slot gives silence, but huidigeMuziek has
            // already been set above.
            if (muziekAan && nummer > 0 && nummer < muziek.Length && muziek[nummer] != null)
                Sounds.AddSoundLoop("muziek", muziek[nummer]);
        }

        public static void init_voice(int level, int aantal)
        {
            stemLevel = level;
            stemAantal = aantal;

            for (int i = 1; i <= aantal && i < stemTekst.Length; i++)
            {
                // Elk bericht is een los tekstbestand.
                string pad = "Data/Sounds/Voice/" + level + "/v" + level + "_" + i + ".txt";
                if (File.Exists(pad))
                {
                    string[] regels = File.ReadAllLines(pad);
                    stemTekst[i] = string.Join("\n", regels);
                    stemRegels[i] = regels.Length;
                }
                else
                {
                    stemTekst[i] = "";
                    stemRegels[i] = 0;
                }
            }
        }

        /// <summary>
        /// Speelt een stem af.
        /// </summary>
        public static bool play_voice(int nummer)
        {
            // Any voice that is playing stops first, even when the new number is rejected just
            // below.
            stop_voice();
            if (nummer < 1 || nummer > stemAantal) return false;

            // The name is relative to Data/Sounds, so the existence check adds that folder. For
            // level 3 and number 2, it checks "Data/Sounds/Voice/3/v3_2.ogg".
            string bestand = "Voice/" + stemLevel + "/v" + stemLevel + "_" + nummer + ".ogg";
            if (!File.Exists("Data/Sounds/" + bestand)) return false;

            Sounds.Play("stem", bestand);
            return true;
        }

        public static void stop_voice()
        {
            Sounds.RemoveSound("stem");
        }

        /// <summary>
        /// Is er op dit moment een stem aan het spreken?
        /// </summary>
        public static bool StemSpeelt
        {
            get { return !Sounds.SoundIsFinished("stem"); }
        }

        public static string StemTekst(int nummer)
        {
            // Index 0 and numbers out of range give "", and so does a slot that was never loaded.
            if (nummer <= 0 || nummer >= stemTekst.Length) return "";
            return stemTekst[nummer] ?? "";
        }

        public static int StemRegels(int nummer)
        {
            if (nummer <= 0 || nummer >= stemRegels.Length) return 0;
            return stemRegels[nummer];
        }

        /// <summary>
        /// Een explosie. Het volume hangt af van de afstand tot de camera (4 zones).
        /// </summary>
        public static void play_explosion(int soort, double bereik, double afstandTotCamera)
        {
            int zone;
            // For bereik 200: a distance under 20 is zone 0, under 50 is zone 1, under 100 is zone
            // 2 and under 200 is zone 3. Anything farther plays nothing.
            if (afstandTotCamera < bereik / 10) zone = 0;
            else if (afstandTotCamera < bereik / 4) zone = 1;
            else if (afstandTotCamera < bereik / 2) zone = 2;
            else if (afstandTotCamera < bereik) zone = 3;
            else return; // te ver weg om te horen

            // soort counts from 0, so soort 2 gives "explosion3".
            string soortBasis = "explosion" + (soort + 1);

            double volume = 1.0;
            // soort 2 in zone 1 looks up "explosion3_2". If Laad was never called or the key is
            // missing, the volume stays 1.0.
            string key = soortBasis + "_" + (zone + 1);
            if (volumes != null && volumes.TryGetValue(key, out double gezocht))
                volume = gezocht;

            Sounds.Play(soortBasis + ".wav", (float)volume);
        }
    }
}
