using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shockwave.Tests;

/// <summary>Start het programma zoals vanaf de commandoregel: toetsen op standaardinvoer, het scherm op standaarduitvoer.</summary>
static class Programma
{
    /// <summary>Een nieuwe, lege save-map.</summary>
    public static string NieuweSave()
    {
        var map = Path.Combine(Path.GetTempPath(), "shockwave-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GDF_SAVE", map);
        return map;
    }

    /// <summary>Draait Main met deze opties; elke regel komt na zoveel seconden binnen. Geeft wat er geschreven is.</summary>
    public static string Speel(string[] opties, params (double wacht, string regel)[] invoer)
    {
        var uit = new StringWriter();
        var oudIn = Console.In;
        var oudUit = Console.Out;
        Console.SetIn(new TrageInvoer(invoer));
        Console.SetOut(uit);
        try
        {
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { opties });
        }
        finally
        {
            Console.SetIn(oudIn);
            Console.SetOut(oudUit);
        }
        return uit.ToString();
    }

    /// <summary>Elke toets een eigen regel, een tiende seconde na de vorige: het spel rekent dertig stappen per seconde.</summary>
    public static (double, string)[] Toetsen(string toetsen)
        => toetsen.Split(' ').Select(t => (0.1, t)).ToArray();

    /// <summary>Het laatste scherm dat "?" liet zien.</summary>
    public static string Laatste(string uitvoer) => uitvoer[uitvoer.LastIndexOf("== room", StringComparison.Ordinal)..];

    class TrageInvoer((double wacht, string regel)[] regels) : TextReader
    {
        int volgende;

        public override string ReadLine()
        {
            if (volgende >= regels.Length) return null;
            var (wacht, regel) = regels[volgende++];
            Thread.Sleep(TimeSpan.FromSeconds(wacht));
            return regel;
        }
    }
}
