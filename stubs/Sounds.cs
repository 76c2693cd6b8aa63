// Stand-in for the GDF engine's sound: plays nothing, records what would play.
// A one-shot counts as finished at once; a loop stays until it is removed.
using System.Globalization;

namespace GDF
{
    public static class Sounds
    {
        private static readonly Dictionary<string, string> loops = new();
        internal static IEnumerable<string> Loops => loops.Values;
        internal static readonly List<string> Gespeeld = new();

        public static void Preload(string[] bestanden) { }

        public static bool SoundLoopExists(string naam) => loops.ContainsKey(naam);
        public static void AddSoundLoop(string naam, string bestand) => loops[naam] = bestand;
        public static void RemoveSoundLoop(string naam) => loops.Remove(naam);

        public static void Play(string naam, string bestand) => Gespeeld.Add(bestand);
        public static void Play(string bestand, float volume) => Gespeeld.Add(bestand + " " + volume.ToString("0.00", CultureInfo.InvariantCulture));
        public static void RemoveSound(string naam) { }
        public static bool SoundIsFinished(string naam) => true;
    }
}
