/*
 * Tests the UDP networking over loopback in three ways: a round trip through PakketSchrijver and
 * PakketLezer, the host's join, event and acknowledgement handling against a hand-driven client
 * socket in this process, and a full game with the host in a child process. The constructor points
 * the LAN announcement at this machine, and Dispose stops the network and clears the test role so
 * no socket or static setting carries into the next test.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Shockwave.Tests;

/// <summary>Het netwerk, alleen over 127.0.0.1; de LAN-aankondiging gaat naar deze machine.</summary>
public class NetwerkTests : IDisposable
{
    public NetwerkTests() => Environment.SetEnvironmentVariable("SHOCKWAVE_LAN", "127.0.0.1");

    public void Dispose()
    {
        Netwerk.Stop();
        NetwerkLobby.TestRol = null;
    }

    [Fact]
    public void PakketHeenEnTerug()
    {
        var w = new PakketSchrijver();
        w.Byte(200); w.Bool(true); w.Short(-1234); w.UShort(65000); w.Int(-7);
        w.Float(1.5); w.Hoek(-90); w.Hoek(359.999); w.Tekst(new string('a', 300)); w.Tekst("één");
        var r = new PakketLezer(w.Klaar());
        Assert.Equal((200, true, -1234, 65000, -7, 1.5), (r.Byte(), r.Bool(), r.Short(), r.UShort(), r.Int(), r.Float()));
        // -90 degrees reads back as 270 and 359.999 as 0 within two decimals, so angles come back
        // wrapped into the range from 0 up to 360.
        Assert.Equal(270, r.Hoek(), 2);
        Assert.Equal(0, r.Hoek(), 2);
        Assert.Equal(new string('a', 255), r.Tekst());   // afgekapt op 255 bytes
        Assert.Equal("één", r.Tekst());
        Assert.Equal(0, r.Over);
    }

    /// <summary>Een socket die de klant speelt.</summary>
    sealed class Klant : IDisposable
    {
        readonly UdpClient udp = new(new IPEndPoint(IPAddress.Loopback, 0));
        readonly IPEndPoint host = new(IPAddress.Loopback, Netwerk.POORT);

        /// <summary>
        /// A two-second timeout makes a missing reply throw instead of hanging the test.
        /// </summary>
        public Klant() => udp.Client.ReceiveTimeout = 2000;

        public void Stuur(byte soort, Action<PakketSchrijver> inhoud, byte protocol = Netwerk.PROTOCOL)
        {
            var w = new PakketSchrijver();
            // Every packet starts with four bytes: 'S', 'W', the protocol and the kind. Ontvang
            // reads the kind at index 3 and starts its reader at offset 4.
            w.Byte('S'); w.Byte('W'); w.Byte(protocol); w.Byte(soort);
            inhoud(w);
            var data = w.Klaar();
            udp.Send(data, data.Length, host);
            // The host side runs in this process and takes in packets in Netwerk.Verwerk, so the
            // sleep gives the datagram time to arrive before that call.
            Thread.Sleep(100);
            Netwerk.Verwerk();
        }

        /// <summary>Het volgende pakket: de soort en de rest.</summary>
        public (int soort, PakketLezer r) Ontvang()
        {
            var van = new IPEndPoint(IPAddress.Any, 0);
            var data = udp.Receive(ref van);
            return (data[3], new PakketLezer(data, 4));
        }

        public bool Stil()
        {
            // Any packet within 300 ms means the host did send; a timeout means it stayed quiet.
            // The shorter timeout stays on the socket afterwards.
            udp.Client.ReceiveTimeout = 300;
            var van = new IPEndPoint(IPAddress.Any, 0);
            try { udp.Receive(ref van); return false; }
            catch (SocketException) { return true; }
        }

        public void Dispose() => udp.Dispose();
    }

    /// <summary>De gebeurtenissen in een pakket van de host.</summary>
    static List<int> Gebeurtenissen(PakketLezer r)
    {
        // Skips the fixed fields ahead of the event list, then reads a count and, for each event,
        // a length-prefixed block whose first byte is its kind.
        r.UShort(); r.Byte(); r.Int(); r.Int(); r.Int(); r.UShort();
        var soorten = new List<int>();
        r.Int();
        for (int n = r.UShort(); n-- > 0;) soorten.Add(r.Bytes(r.UShort())[0]);
        return soorten;
    }

    [Fact]
    public void HostAanmeldenLogEnBevestigingen()
    {
        Assert.Null(Netwerk.StartHost());
        using var klant = new Klant();
        klant.Stuur(1, w => w.Tekst("Klaas"));
        var (soort, r) = klant.Ontvang();
        Assert.Equal(2, soort);   // welkom
        // The welcome carries the client's id and an acknowledgement number. The three events
        // raised next come after it, so acknowledging up to ack + 2 covers the first two and
        // leaves only kind 6.
        int id = r.Byte(), ack = r.Int();
        Assert.Equal("Klaas", Assert.Single(Netwerk.Klanten).Naam);

        Netwerk.Gebeurtenis(Netwerk.G_NIEUW, 1);
        Netwerk.Gebeurtenis(Netwerk.G_STAAT, 1);
        Netwerk.Gebeurtenis(Netwerk.G_WEG, 2);
        Netwerk.HostVerstuur(Netwerk.KAMER_SPEL, 2, null);
        Assert.Equal(new[] { 4, 5, 6 }, Gebeurtenissen(klant.Ontvang().r));

        // de klant bevestigt de eerste twee: die komen niet meer mee
        void Bevestig(int tot) => klant.Stuur(4, w =>
        {
            w.Byte(id); w.Int(1); w.Int(tot); w.Byte(0); w.Byte(0); w.Byte(0);
            w.Tekst("Klaas"); w.Byte(2); w.Byte(1); w.UShort(65535); w.Byte(0);
        });
        Bevestig(ack + 2);
        Netwerk.HostVerstuur(Netwerk.KAMER_SPEL, 3, null);
        Assert.Equal(new[] { 6 }, Gebeurtenissen(klant.Ontvang().r));
        Assert.Equal(2, Netwerk.Klanten[0].TankType);

        Bevestig(ack + 3);
        // With every event acknowledged nothing is pending, and a send with nothing pending puts
        // no packet on the wire, which Stil confirms.
        Assert.Equal(0, Netwerk.Onbevestigd(Netwerk.Klanten[0]));
        Netwerk.HostVerstuur(Netwerk.KAMER_SPEL, 4, null);   // niets te sturen
        Assert.True(klant.Stil());

        // aanmelden als het spel al loopt, of met een andere versie: geweigerd, met de reden
        using var laat = new Klant();
        Netwerk.AanmeldenOpen = false;
        laat.Stuur(1, w => w.Tekst("Laat"));
        (soort, r) = laat.Ontvang();
        Assert.Equal((3, "Het spel is al begonnen."), (soort, r.Tekst()));
        // Joining is still closed at this point, yet the reply names the version, so the protocol
        // check comes before the open check.
        laat.Stuur(1, w => w.Tekst("Oud"), protocol: 99);
        (soort, r) = laat.Ontvang();
        Assert.Equal((3, "Deze host heeft een andere versie van Shockwave."), (soort, r.Tekst()));
    }

    [Fact]
    public void HostEnKlantSpelenSamen()
    {
        var map = AppContext.BaseDirectory;
        var start = new ProcessStartInfo("dotnet", "Shockwave.dll --nethost 2 --naam Hans")
            { WorkingDirectory = map, RedirectStandardInput = true, RedirectStandardOutput = true };
        // The host gets its own save folder through the child's environment, so it does not share
        // this process's save.
        start.Environment["GDF_SAVE"] = Programma.NieuweSave();
        using var host = Process.Start(start)!;
        var hostUit = new System.Text.StringBuilder();
        host.OutputDataReceived += (_, e) => { lock (hostUit) hostUit.AppendLine(e.Data); };
        host.BeginOutputReadLine();
        // Polls up to 100 times, 200 ms apart, for about 20 s. Each "?" makes the host print its
        // screen, and the loop stops once the lobby shows.
        try
        {
            // wacht tot de host in zijn lobby staat
            for (int i = 0; i < 100; i++)
            {
                lock (hostUit) if (hostUit.ToString().Contains("room NetwerkLobby")) break;
                host.StandardInput.WriteLine("?");
                Thread.Sleep(200);
            }

            Programma.NieuweSave();
            var uit = Programma.Speel(new[] { "--netjoin", "127.0.0.1", "--naam", "Klaas" },
                (7, "?"), (0, "Escape"), (1, "?"));
            var schermen = uit.Split("== room").Skip(1).ToArray();
            Assert.StartsWith(" Level", schermen[0]);
            Assert.Contains("Tank 2,", schermen[0]);
            Assert.Contains("Vloer 9", schermen[0]);
            Assert.Contains("heen en terug", schermen[0]);   // de meting (F11) staat bij een test aan
            Assert.StartsWith(" NetwerkLobby", schermen[1]);
            Assert.Contains("HOST EEN SPEL", schermen[1]);

            Thread.Sleep(300);
            lock (hostUit)
            {
                Assert.Contains("Speler 2 doet mee: Klaas", hostUit.ToString());
                Assert.Contains("Speler 2 (Klaas) is gestopt", hostUit.ToString());
            }
        }
        finally
        {
            // Killed in finally so the child process is gone even when an assertion fails.
            host.Kill();
        }
    }
}
