/*
 * Runs the network lobby in three modes, picked each step from the Netwerk state: an opening page
 * (name, host, found LAN games, typed address), a host page with game settings and computer
 * players, and a client page with only tank and team. Stap moves the shared cursor keuze and
 * passes Left/Right to the step method of the mode. Teken draws the matching page from the same
 * line numbers, so the case numbers in HostStap must keep the order of the lines in TekenHost.
 * Each host step rebuilds the player list and sends it, while the client waits for the start event
 * and then goes to Level. The static fout keeps an error across the room reload done by Stoppen.
 */
using System.Collections.Generic;
using System.Linq;
using GDF;
using Urho;

namespace GDF_shockwave;

/// <summary>
/// De lobby van een netwerkspel: eerst je naam en host of join, dan de spelers en de instellingen.
/// </summary>
public class NetwerkLobby : SpelRoom
{
    /// <summary>Test vanaf de commandoregel: null, "host" of "join".</summary>
    public static string TestRol;
    /// <summary>
    /// In host test mode the game starts by itself once the connected clients plus the host reach
    /// this count; with 2, one client is enough.
    /// </summary>
    public static int TestSpelers = 2;
    public static string TestIp = "";
    /// <summary>
    /// Static so they outlive room reloads: testBegonnen lets Start open the test connection only
    /// once per run, and testSpelGestart lets the test host start only once, even after it comes
    /// back to this lobby.
    /// </summary>
    static bool testBegonnen, testSpelGestart;

    /// <summary>De laatste fout: van StartHost/StartKlant, of waarom de verbinding stopte.</summary>
    static string fout;

    readonly TekstInvoer naamInvoer = new(), adresInvoer = new();
    /// <summary>
    /// keuze is the selected line of the current page, frame is passed to MetCursor for the text
    /// cursor, and persoonlijkheid indexes Tank.Persoonlijkheden for the next computer player.
    /// </summary>
    int keuze, persoonlijkheid, frame;
    Scherm scherm;
    /// <summary>De spellen die het LAN-zoeken nu kent, eens per frame opgehaald.</summary>
    List<GevondenSpel> spellen = new();

    /// <summary>Het netwerk uit en terug naar de eerste pagina van de lobby.</summary>
    public static void Stoppen()
    {
        // The network's error is read before Stop, and because fout is static it is still set in
        // the lobby that GotoRoom enters next.
        fout = Netwerk.Fout;
        Netwerk.Stop();
        Game.GotoRoom(typeof(NetwerkLobby));
    }

    protected override void Start()
    {
        Game.Title = "Shockwave";
        RemoveGrid();
        BackgroundColor = Color.Black;
        UIHeight = 768;
        scherm = new Scherm(this);
        // Centres the 1024-wide layout: a UI 1280 wide gives an offset of (1280 - 1024) / 2 = 128.
        scherm.OffsetX = (UIWidth - 1024) / 2;
        Geluid.play_music(1);
        G.netwerkspel = false;
        // The name typed earlier comes back in the name field.
        naamInvoer.Tekst = NetwerkSpel.MijnNaam;
        adresInvoer.MaxLengte = 40;

        if (TestRol != null && !testBegonnen)
        {
            testBegonnen = true;
            // A null result means the start worked; anything else is an error text.
            fout = TestRol == "host" ? Netwerk.StartHost() : Netwerk.StartKlant(TestIp);
        }
    }

    protected override void ElkFrame()
    {
        frame++;
        // While host or client, the LAN search and both text fields are left alone; only the
        // opening page uses them.
        if (Netwerk.Actief) return;
        LanZoeken.StartZoeken();
        spellen = LanZoeken.Spellen;
        if (keuze == 0) naamInvoer.Update();
        if (keuze == RegelsOpening - 1) adresInvoer.Update();
    }

    /// <summary>
    /// Name, host and address lines plus one per found game: with 2 games there are 5 lines, with
    /// the games on 2 and 3 and the address on 4.
    /// </summary>
    int RegelsOpening => 3 + spellen.Count;

    int Regels => Netwerk.IsHost ? 11 : Netwerk.IsKlant ? 2 : RegelsOpening;

    protected override void Stap()
    {
        // Down gives +1, Up gives -1, and both together give 0.
        int richting = (keyboard_check_pressed(Key.Down) ? 1 : 0) - (keyboard_check_pressed(Key.Up) ? 1 : 0);
        keuze += richting;
        // zonder teams is er geen teamkeuze
        if (Netwerk.Actief && NetwerkSpel.Teams < 2 && keuze == (Netwerk.IsHost ? 9 : 1))
            keuze += richting == 0 ? 1 : richting;
        if (keuze < 0) keuze = Regels - 1;
        if (keuze >= Regels) keuze = 0;

        int d = 0;
        if (keyboard_check_pressed(Key.Left)) d = -1;
        // If Left and Right are both pressed, Right wins.
        if (keyboard_check_pressed(Key.Right)) d = 1;

        if (Netwerk.IsHost) HostStap(d);
        else if (Netwerk.IsKlant) KlantStap(d);
        else OpeningStap();
    }

    void OpeningStap()
    {
        if (keyboard_check_pressed(Key.Escape))
        {
            LanZoeken.StopZoeken();
            Game.GotoRoom(typeof(Menu));
            return;
        }
        // Enter on the name line does nothing; every other line first needs a trimmed name that is
        // not empty.
        if (!keyboard_check_pressed(Key.Return) || keuze == 0) return;

        NetwerkSpel.MijnNaam = naamInvoer.Tekst.Trim();
        if (NetwerkSpel.MijnNaam == "")
        {
            fout = "Vul eerst je naam in.";
            keuze = 0;
            return;
        }
        if (keuze == 1) fout = Netwerk.StartHost();
        else if (keuze - 2 < spellen.Count) fout = Netwerk.StartKlant(spellen[keuze - 2].Ip);
        else fout = Netwerk.StartKlant(adresInvoer.Tekst);
        // The LAN search stops only on success, and keuze goes to 0 so the next page starts on its
        // first line; on failure the cursor stays put and fout holds the message.
        if (fout == null)
        {
            LanZoeken.StopZoeken();
            keuze = 0;
        }
    }

    void HostStap(int d)
    {
        // Set again on every host step while the lobby page runs.
        Netwerk.AanmeldenOpen = true;
        if (d != 0)
            switch (keuze)
            {
                // Each setting wraps through Rond instead of stopping at its ends: Veld 4 plus
                // Right gives 0.
                case 0: NetwerkSpel.Veld = Rond(NetwerkSpel.Veld + d, 0, 4); break;
                case 1:
                    int teams = NetwerkSpel.Teams + d;
                    // A team count of 1 is skipped: Right from 0 gives 2 and Left from 2 gives 0;
                    // past 8 it wraps to 0, and below 0 it wraps to 8.
                    NetwerkSpel.Teams = teams == 1 ? (d > 0 ? 2 : 0) : Rond(teams, 0, 8);
                    break;
                case 2: NetwerkSpel.Levens = Rond(NetwerkSpel.Levens + d, 1, 9); break;
                // Red and yellow move in steps of 5: 60 plus 5 wraps to 0.
                case 3: NetwerkSpel.Rood = Rond(NetwerkSpel.Rood + 5 * d, 0, 60); break;
                case 4: NetwerkSpel.Geel = Rond(NetwerkSpel.Geel + 5 * d, 0, 60); break;
                case 5: NetwerkSpel.MaxRood = Rond(NetwerkSpel.MaxRood + d, 0, 20); break;
                case 6: NetwerkSpel.MaxGeel = Rond(NetwerkSpel.MaxGeel + d, 0, 30); break;
                // Inverted: Right lowers StappenPerUpdate, from 2 to 1, and 1 wraps to 3.
                case 7: NetwerkSpel.StappenPerUpdate = Rond(NetwerkSpel.StappenPerUpdate - d, 1, 3); break;
                case 8: NetwerkSpel.MijnTankType = Rond(NetwerkSpel.MijnTankType + d, 0, 3); break;
                // With no teams the range 1..Teams is empty, and Rond gives 1.
                case 9: NetwerkSpel.MijnTeam = Rond(NetwerkSpel.MijnTeam + d, 1, NetwerkSpel.Teams); break;
                case 10: persoonlijkheid = Rond(persoonlijkheid + d, 0, Tank.Persoonlijkheden.Length - 1); break;
            }
        // LobbySpelers is the list built in the previous step, so the limit counts the host, every
        // client and the computer players already added.
        if (keuze == 10 && keyboard_check_pressed(Key.Space) && NetwerkSpel.LobbySpelers.Count < Netwerk.MAX_SPELERS)
        {
            var p = Tank.Persoonlijkheden[persoonlijkheid];
            // The new player's tank and team follow the number already added: the fifth (n = 4)
            // gets tank 0 and, with 3 teams, team 4 % 3 + 1 = 2; without teams every computer
            // player gets team 1.
            int n = NetwerkSpel.Computerspelers.Count;
            NetwerkSpel.Computerspelers.Add(new NetwerkSpel.LobbySpeler
                { Ai = p.Nummer, Naam = p.Naam, TankType = n % 4, Team = n % Math.Max(1, NetwerkSpel.Teams) + 1 });
        }
        // Delete removes the computer player added last.
        if (keuze == 10 && keyboard_check_pressed(Key.Delete) && NetwerkSpel.Computerspelers.Count > 0)
            NetwerkSpel.Computerspelers.RemoveAt(NetwerkSpel.Computerspelers.Count - 1);

        // The list is rebuilt and sent on every host step, with the host first under HOST_ID, then
        // the clients, then the computer players.
        var spelers = new List<NetwerkSpel.LobbySpeler> { new()
            { Id = Netwerk.HOST_ID, Host = true, Naam = NetwerkSpel.MijnNaam, TankType = NetwerkSpel.MijnTankType, Team = NetwerkSpel.MijnTeam } };
        foreach (var k in Netwerk.Klanten)
            spelers.Add(new() { Id = k.Id, Naam = k.Naam, TankType = k.TankType, Team = k.Team });
        spelers.AddRange(NetwerkSpel.Computerspelers);
        NetwerkSpel.LobbySpelers = spelers;
        Netwerk.HostVerstuur(Netwerk.KAMER_LOBBY, Stappen, NetwerkSpel.SchrijfLobby());

        // Test mode starts once the connected clients plus the host reach TestSpelers, and only
        // once, because testSpelGestart stays set.
        bool testStart = TestRol == "host" && !testSpelGestart && Netwerk.Klanten.Count + 1 >= TestSpelers;
        if (keyboard_check_pressed(Key.Return) || testStart)
        {
            // Also set on a manual start, so a test host that returns to the lobby does not start
            // again by itself.
            testSpelGestart = true;
            NetwerkSpel.Spelers.Clear();
            // Humans keep their network id, and computer players (Ai not 0) get -1; the host entry
            // has Ai 0 and so keeps HOST_ID.
            foreach (var p in spelers)
                NetwerkSpel.Spelers.Add(new NetwerkSpel.Speler
                    { Naam = p.Naam, TankType = p.TankType, Team = p.Team, Ai = p.Ai, NetwerkId = p.Ai == 0 ? p.Id : -1 });
            NetwerkSpel.Scores.Clear();
            G.netwerkspel = true;
            G.gameStyle = 4;
            G.level = NetwerkSpel.VeldRooms[NetwerkSpel.Veld];
            Game.GotoRoom(typeof(Level));
            // The return keeps Escape from also stopping the network in the step that starts the
            // game.
            return;
        }
        if (keyboard_check_pressed(Key.Escape)) Stoppen();
    }

    void KlantStap(int d)
    {
        // The client changes only its own tank and team here; the team wraps like the host's and
        // is 1 without teams.
        if (d != 0 && keuze == 0) NetwerkSpel.MijnTankType = Rond(NetwerkSpel.MijnTankType + d, 0, 3);
        if (d != 0 && keuze == 1) NetwerkSpel.MijnTeam = Rond(NetwerkSpel.MijnTeam + d, 1, NetwerkSpel.Teams);

        // Each queued event before G_START is read and dropped; the events after it stay in the
        // queue.
        while (Netwerk.Gebeurtenissen.Count > 0)
        {
            var r = new PakketLezer(Netwerk.Gebeurtenissen.Dequeue());
            int soort = r.Byte();
            // The int after the event type is read only to get past it.
            r.Int();
            if (soort == Netwerk.G_START)
            {
                // de rest van de gebeurtenissen is voor het level
                Level.StartOntvangen(r);
                Game.GotoRoom(typeof(Level));
                return;
            }
        }
        if (keyboard_check_pressed(Key.Escape)) Stoppen();
    }

    static int Rond(int waarde, int min, int max)
    {
        // Wraps instead of clamping, one step past an end: Rond(-1, 0, 4) is 4 and Rond(5, 0, 4)
        // is 0. An empty range (max below min) gives min.
        if (max < min) return min;
        if (waarde < min) return max;
        if (waarde > max) return min;
        return waarde;
    }

    protected override void Teken()
    {
        Scherm s = scherm;
        if (Netwerk.IsHost) TekenHost(s);
        else if (Netwerk.IsKlant) TekenKlant(s);
        else TekenOpening(s);
        s.Einde();
    }

    /// <summary>
    /// Each line sits at x 60 and is highlighted when it is the selected line keuze.
    /// </summary>
    void Regel(Scherm s, int i, string tekst, double y) => MenuTekenen.DrawText(s, "regel" + i, 60, y, tekst, keuze == i, 1);

    void TekenOpening(Scherm s)
    {
        MenuTekenen.DrawMenuSurrounding(s, "NETWORK GAME");
        // The cursor shows only in the selected field, which matches ElkFrame, since ElkFrame only
        // updates that field.
        Regel(s, 0, "NAAM: " + (keuze == 0 ? naamInvoer.MetCursor(frame) : naamInvoer.Tekst), 120);
        Regel(s, 1, "HOST EEN SPEL", 160);
        s.Tekst("gevonden", spellen.Count == 0 ? "Geen spellen gevonden op het netwerk" : "Gevonden spellen:", 60, 200, 12, Gm.c_white, 1, false, 6);
        for (int i = 0; i < spellen.Count; i++)
        {
            var g = spellen[i];
            Regel(s, 2 + i, "JOIN " + g.Naam + "  " + g.Ip + "  " + g.Spelers + "/" + g.Max +
                (g.Open ? "  open" : "  gesloten") + (g.AndereVersie ? "  andere versie" : ""), 230 + 30 * i);
        }
        int adres = RegelsOpening - 1;
        // The address line uses the same index as the last branch of OpeningStap; with 2 games at
        // y 230 and 260, the address sits at 310.
        Regel(s, adres, "JOIN ADRES: " + (keuze == adres ? adresInvoer.MetCursor(frame) : adresInvoer.Tekst), 250 + 30 * spellen.Count);
        if (fout != null) s.Tekst("fout", fout, 512, 640, 14, Gm.c_red, 1, true, 6);
        s.Tekst("uitleg", "Enter = kies      Esc = menu", 512, 700, 14, MenuTekenen.Lichtgroen, 1, true, 6);
    }

    void TekenHost(Scherm s)
    {
        MenuTekenen.DrawMenuSurrounding(s, "NETWORK GAME: HOST");
        string[] regels = {
            "VELD: " + NetwerkSpel.Velden[NetwerkSpel.Veld],
            "TEAMS: " + (NetwerkSpel.Teams >= 2 ? NetwerkSpel.Teams.ToString() : "GEEN"),
            "LEVENS: " + NetwerkSpel.Levens,
            "ROOD: " + NetwerkSpel.Rood,
            "GEEL: " + NetwerkSpel.Geel,
            "MAX ROOD: " + NetwerkSpel.MaxRood,
            "MAX GEEL: " + NetwerkSpel.MaxGeel,
            "UPDATES: " + NetwerkSpel.Updates(NetwerkSpel.StappenPerUpdate),
            "MIJN TANK: " + Menu.tanks[NetwerkSpel.MijnTankType],
            NetwerkSpel.Teams >= 2 ? "MIJN TEAM: " + NetwerkSpel.MijnTeam : "",
            "COMPUTER: " + Tank.Persoonlijkheden[persoonlijkheid].Naam };
        for (int i = 0; i < regels.Length; i++) Regel(s, i, regels[i], 110 + 32 * i);
        s.Tekst("omschrijving", Tank.Persoonlijkheden[persoonlijkheid].Omschrijving + "   (spatie = erbij, delete = eraf)",
            60, 110 + 32 * regels.Length, 10, Gm.c_white, keuze == 10 ? 1 : 0.5, false, 6);
        TekenSpelers(s);
        s.Tekst("uitleg", "Enter = start      Esc = stoppen", 512, 700, 14, MenuTekenen.Lichtgroen, 1, true, 6);
    }

    void TekenKlant(Scherm s)
    {
        MenuTekenen.DrawMenuSurrounding(s, "NETWORK GAME: JOIN");
        Regel(s, 0, "MIJN TANK: " + Menu.tanks[NetwerkSpel.MijnTankType], 110);
        Regel(s, 1, NetwerkSpel.Teams >= 2 ? "MIJN TEAM: " + NetwerkSpel.MijnTeam : "", 142);
        // A network error is shown first, in red; otherwise the text tells being connected apart
        // from still connecting.
        string status = Netwerk.Fout ?? (Netwerk.Verbonden ? "Verbonden met " + Netwerk.HostIp + ". Wacht op de host..."
            : "Verbinden met " + Netwerk.HostIp + "...");
        s.Tekst("status", status, 60, 190, 12, Netwerk.Fout != null ? Gm.c_red : Gm.c_white, 1, false, 6);
        // The settings line is drawn only once connected.
        if (Netwerk.Verbonden)
            s.Tekst("instellingen", "VELD " + NetwerkSpel.Velden[NetwerkSpel.Veld] + "   TEAMS " +
                (NetwerkSpel.Teams >= 2 ? NetwerkSpel.Teams.ToString() : "GEEN") + "   LEVENS " + NetwerkSpel.Levens +
                "   ROOD " + NetwerkSpel.Rood + " (MAX " + NetwerkSpel.MaxRood + ")   GEEL " + NetwerkSpel.Geel +
                " (MAX " + NetwerkSpel.MaxGeel + ")   UPDATES " + NetwerkSpel.Updates(NetwerkSpel.StappenPerUpdate),
                60, 230, 10, Gm.c_white, 1, false, 6);
        TekenSpelers(s);
        s.Tekst("uitleg", "Esc = stoppen", 512, 700, 14, MenuTekenen.Lichtgroen, 1, true, 6);
    }

    void TekenSpelers(Scherm s)
    {
        var spelers = NetwerkSpel.LobbySpelers;
        // Shared by the host and client pages; the rows start at y 150, each 26 below the last.
        s.Tekst("spelers", "SPELERS (" + spelers.Count + ")", 560, 110, 14, MenuTekenen.Lichtgroen, 1, false, 6);
        for (int i = 0; i < spelers.Count; i++)
        {
            var p = spelers[i];
            string wie = p.Host ? "  host" : p.Ai != 0 ? "  computer" : "";
            // The tank type is clamped to 0..3 before indexing Menu.tanks, so 5 shows tank 3 and
            // -1 shows tank 0.
            s.Tekst("speler" + i, p.Naam + "  tank " + Menu.tanks[Math.Max(0, Math.Min(3, p.TankType))] +
                (NetwerkSpel.Teams >= 2 ? "  team " + p.Team : "") + wie, 560, 150 + 26 * i, 12, Gm.c_white, 1, false, 6);
        }
    }
}
