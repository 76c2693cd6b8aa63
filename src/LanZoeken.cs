/*
 * Advertises a hosted game on the local network and collects such adverts from other machines,
 * each on its own background thread. The announcer reads the public static Naam, Spelers and Open
 * on every round, so changes show up in the next packet. Every 500 ms it sends one pipe-separated
 * UDP message to each broadcast address. The listener binds the search port and parses six-field
 * messages. It stores each one under lock, keyed by sender IP with a receive time. Spellen exposes
 * only the entries heard within the last three seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GDF_shockwave;

/// <summary>
/// One advertised game as parsed by the listener; AndereVersie is true when the sender's protocol
/// field differs from the local Netwerk.PROTOCOL.
/// </summary>
public class GevondenSpel
{
    public string Naam = "", Ip = "";
    public int Spelers, Max;
    public bool Open;
    public bool AndereVersie;
}

public static class LanZoeken
{
    private const string KOP = "SWLAN";
    /// <summary>
    /// These flags only end the thread loops; a Stop call takes effect after the current sleep or
    /// receive timeout.
    /// </summary>
    private static volatile bool aankondigen;
    public static volatile int Spelers;
    public static volatile bool Open;
    private static volatile bool zoeken;

    public static void StartAankondigen()
    {
        if (aankondigen) return;
        aankondigen = true;
        new Thread(Aankondigen) { IsBackground = true, Name = "Shockwave aankondigen" }.Start();
    }

    public static void StopAankondigen() => aankondigen = false;

    public static volatile string Naam = "";

    private static void Aankondigen()
    {
        using var client = new UdpClient();
        client.EnableBroadcast = true;
        while (aankondigen)
        {
            try
            {
                // Fields are header|protocol|name|players|open|max; pipes in the name become '/'
                // so the listener's split still gives exactly six fields, e.g. name "A|B" is sent
                // as "A/B".
                string bericht = KOP + "|" + Netwerk.PROTOCOL + "|" + Naam.Replace("|", "/") + "|" +
                    Spelers + "|" + (Open ? 1 : 0) + "|" + Netwerk.MAX_SPELERS;
                byte[] data = Encoding.UTF8.GetBytes(bericht);
                // BroadcastAdressen can throw on a bad SHOCKWAVE_LAN value; the surrounding catch
                // only skips that round.
                foreach (var doel in BroadcastAdressen())
                    client.Send(data, data.Length, new IPEndPoint(doel, Netwerk.ZOEKPOORT));
            }
            catch { }
            // With a 500 ms period and the 3 second window in Spellen, a game stays listed through
            // about five lost packets.
            Thread.Sleep(500);
        }
    }

    private static List<IPAddress> BroadcastAdressen()
    {
        // SHOCKWAVE_LAN: kondig alleen aan op dit adres (bijvoorbeeld 127.0.0.1), niet op het hele netwerk
        var vast = Environment.GetEnvironmentVariable("SHOCKWAVE_LAN");
        // When the variable is set, no interface scan is done and only that one address receives
        // the advert.
        if (!string.IsNullOrEmpty(vast)) return new List<IPAddress> { IPAddress.Parse(vast) };
        // The limited broadcast address is always included, before any per-subnet address.
        var lijst = new List<IPAddress> { IPAddress.Broadcast };
        // A failure while enumerating interfaces keeps whatever addresses were already collected.
        try
        {
            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) continue;
                foreach (var adres in ni.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4, non-loopback addresses with a known mask yield a subnet
                    // broadcast.
                    if (adres.Address.AddressFamily != AddressFamily.InterNetwork ||
                        adres.IPv4Mask == null || IPAddress.IsLoopback(adres.Address)) continue;
                    var delen = adres.Address.GetAddressBytes();
                    var masker = adres.IPv4Mask.GetAddressBytes();
                    for (int i = 0; i < 4; ++i) delen[i] = (byte)(delen[i] | ~masker[i]);
                    var bc = new IPAddress(delen);
                    // Two interfaces on the same subnet would give the same address, so duplicates
                    // are skipped.
                    if (!lijst.Contains(bc)) lijst.Add(bc);
                }
            }
        }
        catch { }
        return lijst;
    }

    public static void StartZoeken()
    {
        if (zoeken) return;
        zoeken = true;
        new Thread(Luisteren) { IsBackground = true, Name = "Shockwave spellen zoeken" }.Start();
    }

    public static void StopZoeken() => zoeken = false;

    public static List<GevondenSpel> Spellen
    {
        get
        {
            // Stale entries are only hidden, not removed; each call returns a new list sorted by
            // name.
            lock (slot)
                return gevonden.Values.Where(g => (DateTime.Now - g.Item2).TotalSeconds < 3)
                    .Select(g => g.Item1).OrderBy(s => s.Naam).ToList();
        }
    }

    private static void Luisteren()
    {
        UdpClient? client = null;
        try
        {
            client = new UdpClient();
            // Address reuse lets the bind succeed while another socket already holds the search
            // port.
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, Netwerk.ZOEKPOORT));
            // The timeout makes Receive throw every 500 ms, so the loop gets to re-check the
            // zoeken flag.
            client.Client.ReceiveTimeout = 500;
        }
        catch (Exception e)
        {
            Console.WriteLine("Kan niet luisteren naar spellen op het netwerk: " + e.Message);
            // Clearing the flag lets a later StartZoeken try again.
            zoeken = false;
            client?.Dispose();
            return;
        }
        while (zoeken)
        {
            try
            {
                var van = new IPEndPoint(IPAddress.Any, 0);
                var data = client.Receive(ref van);
                var delen = Encoding.UTF8.GetString(data).Split('|');
                // Packets with a different header or field count are ignored.
                if (delen.Length != 6 || delen[0] != KOP) continue;
                var s = new GevondenSpel
                {
                    Ip = van.Address.ToString(),
                    AndereVersie = delen[1] != "" + Netwerk.PROTOCOL,
                    Naam = delen[2],
                    Spelers = int.Parse(delen[3]),
                    Open = delen[4] == "1",
                    Max = int.Parse(delen[5])
                };
                // Keyed by the packet's source address, so one machine shows as one game and each
                // new advert refreshes its timestamp.
                lock (slot) gevonden[s.Ip] = (s, DateTime.Now);
            }
            catch { }
        }
        client.Dispose();
    }

    private static readonly object slot = new();
    private static readonly Dictionary<string, (GevondenSpel, DateTime)> gevonden = new();
}
