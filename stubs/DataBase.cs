// Stand-in for the GDF engine's DataBase: keys and values in one JSON file per name in the save folder
// ($GDF_SAVE, else ~/.local/share/GDF).
using System.Globalization;
using System.Text.Json;

namespace GDF
{
    public class DataBase
    {
        private readonly string bestand;
        private Dictionary<string, string> waarden = new();

        public DataBase(string naam)
        {
            string map = Environment.GetEnvironmentVariable("GDF_SAVE");
            if (string.IsNullOrEmpty(map))
                map = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GDF");
            bestand = Path.Combine(map, naam + ".json");
        }

        public bool ExistsOnHD() => File.Exists(bestand);

        public void Load() => waarden = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(bestand));

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(bestand));
            File.WriteAllText(bestand, JsonSerializer.Serialize(waarden));
        }

        public bool ContainsKey(string sleutel) => waarden.ContainsKey(sleutel);

        public void SetString(string sleutel, string waarde) => waarden[sleutel] = waarde;
        public string GetString(string sleutel) => waarden.GetValueOrDefault(sleutel);
        public void SetInt(string sleutel, int waarde) => waarden[sleutel] = waarde.ToString(CultureInfo.InvariantCulture);
        public int GetInt(string sleutel) => int.TryParse(GetString(sleutel), CultureInfo.InvariantCulture, out int i) ? i : 0;
        public void SetBool(string sleutel, bool waarde) => waarden[sleutel] = waarde ? "1" : "0";
        public bool GetBool(string sleutel) => GetString(sleutel) == "1";
    }
}
