using GDF;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GDF_shockwave
{
	/// <summary>
	/// Het UDP-netwerk: een host en tot 16 spelers.
	/// <para>
	/// De host houdt een log met gebeurtenissen bij en stuurt elke stap naar de klanten: de gebeurtenissen die zij nog niet hebben bevestigd,
	/// en de inhoud van die stap. De klanten sturen hun toetsen naar de host.
	/// </para>
	/// </summary>
	public static class Netwerk
	{
		/// <summary>De poort van de host; daarheen sturen de klanten.</summary>
		public const int POORT = 17777;
		/// <summary>De poort waarop een spel zich bij het LAN-zoeken meldt.</summary>
		public const int ZOEKPOORT = 17771;
		/// <summary>Het protocol: derde byte van elk pakket. Pakket van een andere versie: daar praten we niet mee.</summary>
		public const byte PROTOCOL = 1;
		/// <summary>De client-id van de host zelf.</summary>
		public const byte HOST_ID = 1;
		/// <summary>Hoe groot een pakket van de host mag worden (met koptekst); daarboven zou het in stukken verstuurd worden.</summary>
		public const int MAX_PAKKET = 1200;
		/// <summary>Wie zo veel seconden niets laat horen, is weg.</summary>
		public const double TIME_OUT = 5;
		public const int MAX_SPELERS = 16;

		// De soorten pakketten
		private const byte P_AANMELDEN = 1;
		private const byte P_WELKOM = 2;
		private const byte P_GEWEIGERD = 3;
		private const byte P_KLANT = 4;
		private const byte P_HOST = 5;
		private const byte P_AFMELDEN = 6;
		private const byte P_STOP = 7;

		// De kamers die de host naar de klanten stuurt
		public const byte KAMER_LOBBY = 0;
		public const byte KAMER_SPEL = 1;

		// De inhoud van een pakket van de host
		public const byte INHOUD_LOBBY = 1;
		public const byte INHOUD_TANKS = 2;

		// De soorten gebeurtenissen in de log
		public const byte G_START = 1;
		public const byte G_LOBBY = 2;
		public const byte G_UITSLAG = 3;
		public const byte G_NIEUW = 4;
		public const byte G_STAAT = 5;
		public const byte G_WEG = 6;

		private static Socket socket;
		private static int sessie;
		private static double volgendeMeting;
		private static int bytesIn, bytesUit, pakkettenIn;

		// De staat die de rest van het spel van buiten leest
		/// <summary>Of nieuwe spelers zich nog bij de host kunnen aanmelden.</summary>
		public static bool AanmeldenOpen = false;
		public static bool IsHost => Rol == NetRol.Host;
		public static bool IsKlant => Rol == NetRol.Klant;
		public static bool Actief => Rol != NetRol.Geen;
		/// <summary>Het adres van de host (alleen bij een klant).</summary>
		private static IPEndPoint hostAdres;
		private static double aanmeldenBegin;
		private static double aanmeldenVolgende;
		private static double hostLaatstGehoord;
		private static int eventsOntvangen = 0;

		/// <summary>De epoch van de laatst ontvangen host-stap (-1: nog geen).</summary>
		public static int KlantEpoch;
		/// <summary>De afmetingen van het speelveld bij die kamer.</summary>
		public static double KlantBreedte;
		public static double KlantHoogte;

		/// <summary>De toetsen die we nu onze host melden, en de tik-toetsen die sindsdien zijn ingedrukt.</summary>
		public static byte KlantToetsen = 0;
		public static byte KlantGetikt = 0;

		/// <summary>De teller van de speciaal-toets: bij elke druk één hoger. De host telt het verschil (hoogstens 3 tegoed).</summary>
		public static int KlantSpeciaal = 0;
		private static int hoogstePakket, pakkettenVerwacht, pakkettenOntvangen;
		public static NetRol Rol { get; private set; } = NetRol.Geen;
		/// <summary>Het id van mijn eigen speler bij de host (1 voor de host zelf, anders 2-250).</summary>
		public static byte MijnId { get; private set; }
		public static double Klok => stopwatch.Elapsed.TotalSeconds;

		/// <summary>De klok in ms, minstens 1: 0 op een pakket betekent dat er geen tijd in staat.</summary>
		private static int KlokMs => (int) Math.Max(1, stopwatch.ElapsedMilliseconds);

		/// <summary>Bytes bruto in en uit per seconde.</summary>
		public static int BytesInPerSeconde { get; private set; }
		public static int BytesUitPerSeconde { get; private set; }
		public static int PakkettenInPerSeconde { get; private set; }

		/// <summary>
		/// Werk het netwerk bij: verwerk alle binnengekomen pakketten in volgorde van aankomst, houd host of klant bij,
		/// en meet eens per seconde het verkeer.
		/// </summary>
		public static void Verwerk()
		{
			if ( Rol == NetRol.Geen )
				return;

			double nu = Klok;

			while ( binnen.TryPeek( out Binnen eerste ) && eerste.Tijd <= nu )
			{
				binnen.TryDequeue( out Binnen b );
				// Een pakket van een vorig spel: dat hoeft niet meer.
				if ( b.Sessie != sessie )
					continue;

				bytesIn += b.Data.Length;
				pakkettenIn++;

				try
				{
					VerwerkPakket( b.Data, b.Van, nu );
				}
				catch ( Exception ex )
				{
					Console.WriteLine( "Onleesbaar netwerkpakket van " + b.Van + ": " + ex.Message );
				}

				// Het netwerk kan intussen gestopt zijn.
				if ( Rol == NetRol.Geen )
					return;
			}

			if ( IsHost )
				HostBijhouden( nu );
			else
				KlantBijhouden( nu );

			if ( nu >= volgendeMeting )
			{
				volgendeMeting = nu + 1.0;
				BytesInPerSeconde = bytesIn;
				BytesUitPerSeconde = bytesUit;
				PakkettenInPerSeconde = pakkettenIn;
				bytesIn = bytesUit = pakkettenIn = 0;
				KlantMeting();
			}
		}

		/// <summary>
		/// Een pakket uitpakken. Een pakket van een andere versie: melden, en naast laten. Een pakket dat we niet kennen: ook naast laten.
		/// </summary>
		private static void VerwerkPakket( byte[] data, IPEndPoint van, double nu )
		{
			if ( data.Length < 4 || data[0] != 'S' || data[1] != 'W' )
				return;
			byte soort = data[3];
			if ( data[2] != PROTOCOL )
			{
				// Het lukt niets: zeg het in plaats van het spel stil te laten draaien.
				if ( IsHost && soort == P_AANMELDEN )
					Weiger( van, "Deze host heeft een andere versie van Shockwave." );
				return;
			}
			PakketLezer r = new PakketLezer( data, 4 );

			if ( IsHost )
				HostPakket( soort, r, van, nu );
			else
				KlantPakket( soort, r, van, nu );
		}

		// ------------------------------------------------------------------ hulpjes voor het versturen

		/// <summary>Een pakket met de juiste koptekst.</summary>
		private static PakketSchrijver Nieuw( byte soort )
		{
			PakketSchrijver s = new PakketSchrijver();
			s.Byte( 'S' ); s.Byte( 'W' ); s.Byte( PROTOCOL ); s.Byte( soort );
			return s;
		}

		/// <summary>Stuurt een pakket, onbetrouwbaar: een fout bij het versturen wordt genegeerd.</summary>
		private static void Stuur( byte[] data, IPEndPoint naar )
		{
			try
			{
				socket?.SendTo( data, naar );
				bytesUit += data.Length;
			}
			catch { /* een pakket minder: het netwerk is onbetrouwbaar */ }
		}

		private static string MaakSocket( int poort )
		{
			try
			{
				Socket s = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
				s.ReceiveBufferSize = 1 << 20;
				s.SendBufferSize = 1 << 20;
				// Op Windows: een pakket terugkrijgen dat we niet kunnen versturen (het ene systeem is weg) is geen fout.
				if ( OperatingSystem.IsWindows() )
					try { s.IOControl( -1744830452 /* SIO_UDP_CONNRESET */, new byte[] { 0, 0, 0, 0 }, null ); } catch { }
				s.Bind( new IPEndPoint( IPAddress.Any, poort ) );

				socket = s;
				sessie++;
				new Thread( Ontvang ) { IsBackground = true, Name = "Shockwave netwerk" } .Start( new object[] { s, sessie } );
				return null;
			}
			catch ( SocketException ex ) when ( ex.SocketErrorCode == SocketError.AddressAlreadyInUse )
			{
				return "Poort " + poort + " is al in gebruik. Is er op deze computer al een host?";
			}
			catch ( Exception ex )
			{
				return ex.Message;
			}
		}

		/// <summary>Pakketten binnen halen, per luisterthread, en in één wachtrij zetten voor wie er wat mee doet.</summary>
		private static void Ontvang( object o )
		{
			Socket s = (Socket) ((object[]) o)[0];
			int mijnSessie = (int) ((object[]) o)[1];
			byte[] buffer = new byte[65536];

			while ( true )
			{
				try
				{
					EndPoint van = new IPEndPoint( IPAddress.Any, 0 );
					int n = s.ReceiveFrom( buffer, ref van );
					if ( n < 4 )
						continue;
					byte[] kopie = new byte[n];
					Buffer.BlockCopy( buffer, 0, kopie, 0, n );

					binnen.Enqueue( new Binnen
					{
						Data = kopie,
						Van = (IPEndPoint) van,
						Tijd = Klok,
						Sessie = mijnSessie
					} );
				}
				catch ( SocketException ex ) when ( ex.SocketErrorCode == SocketError.ConnectionReset || ex.SocketErrorCode == SocketError.MessageSize )
				{
					// Iets kwam niet aan: dat zeggen wij toch aan niemand.
				}
				catch
				{
					// Het netwerk is gestopt of het systeem is weg: deze luisteraar is klaar.
					if ( s != socket || mijnSessie != sessie )
						break;
					Thread.Sleep( 1 );
				}
			}
		}

		/// <summary>Netwerk uit. De host zegt eerst tegen alle klanten dat hij stopt; een klant meldt zich eerst af.</summary>
		public static void Stop()
		{
			if ( socket != null )
			{
				if ( IsHost )
					foreach ( Klant k in klanten )
					{
						byte[] stop = Nieuw( P_STOP ).Klaar();
						Stuur( stop, k.Adres ); Stuur( stop, k.Adres );
					}
				else if ( IsKlant && Verbonden && hostAdres != null )
				{
					PakketSchrijver s = Nieuw( P_AFMELDEN );
					s.Byte( MijnId );
					byte[] afmelden = s.Klaar();
					Stuur( afmelden, hostAdres ); Stuur( afmelden, hostAdres );
				}
			}
			LanZoeken.StopAankondigen();

			Socket over = socket;
			socket = null;
			sessie++; // De luisteraar wil nog een fout geven: die is niet meer van belang
			try { over?.Close(); } catch { }

			while ( binnen.TryDequeue( out _ ) ) { /* weg ermee */ }
			Rol = NetRol.Geen;
			MijnId = 0;
			HostStoppen();
			KlantStoppen();
		}

		// ------------------------------------------------------------------ de host

		/// <summary>Een mens bij het spel.</summary>
		public class Klant
		{
			public byte Id;
			public IPEndPoint Adres;
			public string Naam = "";
			public int TankType; // 0-3
			public int Team = 1;
			public int EventAck; // Tot welke gebeurtenis hij is bijgekomen (log-volgnummer)

			// Wat hij indrukt
			public byte Toetsen;   // Ingedrukt op het moment van de laatste brief
			public byte Getikt;    // Sinds die brief ingedrukt geweest: een tik (schieten) telt ook dan nog

			// De speciaal-toets
			public int SpeciaalTeller = -1; // De hoogste die we hebben gezien: -1 = nog geen
			public double LaatstGehoord;
			public int Rtt = -1; // Heen-en-terug, in ms (-1: nog niet bekend)
			public byte Effectief; // Wat er deze stap telt
			public int SpeciaalTegoed;   // Nog te activeren (max 3)
			public bool SpeciaalNu;      // Deze stap

			// Voor de meting van heen-en-terug
			public int KlantTijd; // Zijn klok (ms) in zijn laatste brief
			public double KlantTijdOntvangen; // Onze klok toen die binnenkwam
			public int Verlies; // Hoeveel procent van onze pakketten hij kwijt is (zoals hij meldt)
			public int Pakketnummer; // Het volgende pakketnummer dat wij sturen
		}

		public static IReadOnlyList<Klant> Klanten => klanten;

		/// <summary>Telt bij elke nieuwe kamer één op (na 65535 weer 0).</summary>
		public static int HostEpoch { get; private set; } = 0;

		private static readonly Stopwatch stopwatch = Stopwatch.StartNew();
		private static readonly ConcurrentQueue<Binnen> binnen = new ConcurrentQueue<Binnen>();
		private static readonly List<Klant> klanten = new List<Klant>();
		private static byte volgendId = 2;
		private static int VolgendeSeq => logBegin + log.Count;
		/// <summary>De gebeurtenissen die nog niet iedereen heeft bevestigd; de eerste heeft volgnummer <see cref="logBegin"/>.</summary>
		private static readonly List<byte[]> log = new List<byte[]>();
		private static int logBegin = 1;

		/// <summary>Hoeveel gebeurtenissen een klant nog niet heeft bevestigd.</summary>
		public static int Onbevestigd( Klant k ) => VolgendeSeq - 1 - k.EventAck;

		// ------------------------------------------------------------------ host

		public static string StartHost()
		{
			Stop();
			string fout = MaakSocket( POORT );
			if ( fout != null )
				return fout;
			Rol = NetRol.Host;
			MijnId = HOST_ID;
			AanmeldenOpen = true;
			LanZoeken.StartAankondigen();
			return null;
		}

		private static void HostStoppen()
		{
			klanten.Clear();
			log.Clear(); logBegin = 1;
			AanmeldenOpen = false;
		}

		/// <summary>Een nieuwe kamer bij de host: de epoch gaat één op.</summary>
		public static void NieuweKamer() => HostEpoch = ( HostEpoch + 1 ) & 0xFFFF;

		private static void HostPakket( byte soort, PakketLezer r, IPEndPoint van, double nu )
		{
			Klant? k = klanten.Find( x => x.Adres.Equals( van ) );

			if ( soort == P_AANMELDEN )
			{
				// De naam wordt altijd gelezen, ook van wie al meedoet.
				string naam = r.Tekst();
				if ( k == null )
				{
					if ( !AanmeldenOpen )
					{
						Weiger( van, "Het spel is al begonnen." );
						return;
					}
					if ( klanten.Count + 1 >= MAX_SPELERS )
					{
						Weiger( van, "Het spel is vol." );
						return;
					}
					k = new Klant { Id = VrijId(), Adres = van, Naam = naam, EventAck = VolgendeSeq - 1, LaatstGehoord = nu };
					klanten.Add( k );
					Console.WriteLine( "Speler " + k.Id + " doet mee: " + naam + " (" + van + ")" );
				}
				// Nog een keer (het antwoord kwam niet aan): hetzelfde antwoord
				PakketSchrijver s = Nieuw( P_WELKOM );
				s.Byte( k.Id );
				s.Int( k.EventAck );
				Stuur( s.Klaar(), van );
				return;
			}

			if ( soort == P_KLANT && k != null )
			{
				if ( r.Byte() != k.Id )
					return; // Een vreemd id: pakket uit een ander systeem
				k.LaatstGehoord = nu;
				k.KlantTijd = r.Int(); k.KlantTijdOntvangen = nu;
				int bevestigd = r.Int();
				if ( bevestigd > k.EventAck && bevestigd < VolgendeSeq )
					k.EventAck = bevestigd;
				byte t = (byte) r.Byte();
				k.Toetsen = t;
				k.Getikt |= (byte) ( r.Byte() | t );
				int teller = r.Byte();
				if ( k.SpeciaalTeller >= 0 )
					k.SpeciaalTegoed = Math.Min( 3, k.SpeciaalTegoed + ( teller - k.SpeciaalTeller + 256 ) % 256 );
				k.SpeciaalTeller = teller;
				k.Naam = r.Tekst();
				k.TankType = r.Byte();
				k.Team = r.Byte();
				int rtt = r.UShort(); k.Rtt = rtt == 65535 ? -1 : rtt;
				k.Verlies = r.Byte();
				return;
			}

			if ( soort == P_AFMELDEN && k != null )
			{
				klanten.Remove( k );
				Console.WriteLine( "Speler " + k.Id + " (" + k.Naam + ") is gestopt" );
			}
		}

		private static byte VrijId()
		{
			// De ids lopen rond van 2 tot 250; een id dat in gebruik is wordt overgeslagen.
			for ( int i = 0; i < 256; i++ )
			{
				byte id = volgendId;
				volgendId = volgendId >= 250 ? (byte) 2 : (byte) ( volgendId + 1 );
				if ( !klanten.Exists( k => k.Id == id ) )
					return id;
			}
			return 0;
		}

		private static void Weiger( IPEndPoint van, string reden )
		{
			PakketSchrijver s = Nieuw( P_GEWEIGERD );
			s.Tekst( reden );
			Stuur( s.Klaar(), van );
		}

		private static void HostBijhouden( double nu )
		{
			// Wie te lang niets zegt, of te ver achter is, valt uit.
			for ( int i = klanten.Count - 1; i >= 0; i-- )
			{
				Klant k = klanten[i];
				bool stil = nu - k.LaatstGehoord > TIME_OUT;
				// Wie meer dan 20000 gebeurtenissen achter is, kan het niet meer bijhouden.
				bool teVer = Onbevestigd( k ) > 20000;
				if ( stil || teVer )
				{
					klanten.RemoveAt( i );
					Console.WriteLine( "Speler " + k.Id + " (" + k.Naam + ") is weg" + (teVer ? " (liep te ver achter)" : "") );
				}
			}

			// De log kort maken tot het oudste dat nog niet iedereen heeft
			int laagste = VolgendeSeq - 1;
			foreach ( Klant k in klanten )
				laagste = Math.Min( laagste, k.EventAck );
			int weg = laagste - logBegin + 1;
			if ( weg > 0 )
			{
				log.RemoveRange( 0, Math.Min( weg, log.Count ) );
				logBegin += weg;
			}

			LanZoeken.Spelers = klanten.Count + 1;
			bool open = AanmeldenOpen && klanten.Count + 1 < MAX_SPELERS;
			LanZoeken.Open = open;
			LanZoeken.Naam = NetwerkSpel.MijnNaam + "'s spel";
		}

		/// <summary>Aan het begin van elke host-stap: bepaal per klant wat deze stap telt, en hoogstens één speciaal per stap.</summary>
		public static void HostBeginStap()
		{
			foreach ( Klant k in klanten )
			{
				k.Effectief = (byte) ( k.Toetsen | k.Getikt );
				k.Getikt = 0;
				k.SpeciaalNu = false;
				if ( k.SpeciaalTegoed > 0 )
				{
					k.SpeciaalTegoed--;
					k.SpeciaalNu = true;
				}
			}
		}

		/// <summary>Wat speler <c>id</c> deze stap indrukt (0: onbekende speler).</summary>
		public static byte ToetsenVan( int id )
		{
			foreach ( Klant k in klanten )
				if ( k.Id == id )
					return k.Effectief;
			return 0;
		}

		/// <summary>Of speler <c>id</c> deze stap zijn speciaal gebruikt; dat telt maar één keer.</summary>
		public static bool SpeciaalVan( int id )
		{
			foreach ( Klant k in klanten )
				if ( k.Id == id && k.SpeciaalNu ) { k.SpeciaalNu = false; return true; }
			return false;
		}

		/// <summary>Voeg een gebeurtenis toe aan de log (alleen bij de host).</summary>
		public static void Gebeurtenis( byte soort, int stap, Action<PakketSchrijver>? inhoud = null )
		{
			if ( !IsHost )
				return;
			PakketSchrijver s = new PakketSchrijver();
			s.Byte( soort );
			s.Int( stap );
			inhoud?.Invoke( s );
			log.Add( s.Klaar() );
		}

		/// <summary>
		/// Stuur elke klant deze stap: de gebeurtenissen die hij nog niet heeft bevestigd, en de inhoud.
		/// Past de log niet in <see cref="MAX_PAKKET"/>, dan gaat de rest in een tweede pakket mee.
		/// </summary>
		public static void HostVerstuur( byte kamer, int stap, byte[] inhoud )
		{
			if ( !IsHost )
				return;
			double nu = Klok;

			// Per klant: de inhoud alleen in het eerste pakket
			foreach ( Klant k in klanten )
			{
				int eerste = Math.Max( k.EventAck + 1, logBegin );
				if ( inhoud == null && eerste >= VolgendeSeq )
					continue;
				for ( int herhaling = 0; herhaling < 2; herhaling++ ) // Eerst de stap zelf, dan de achterstand
				{
					bool metInhoud = herhaling == 0 && inhoud != null;
					PakketSchrijver s = Nieuw( P_HOST );
					s.UShort( HostEpoch );
					s.Byte( kamer );
					s.Int( stap );
					s.Int( ++k.Pakketnummer );
					s.Int( k.KlantTijd );
					s.UShort( (int) Math.Min( 65535, ( nu - k.KlantTijdOntvangen ) * 1000 ) );

					int plek = MAX_PAKKET - s.Lengte - 7 - ( metInhoud ? inhoud!.Length : 0 );
					int begin = eerste;
					int aantal = 0;
					for ( ; eerste < VolgendeSeq; eerste++ )
					{
						int lengte = log[eerste - logBegin].Length + 2;
						if ( lengte > plek && aantal > 0 )
							break;
						plek -= lengte;
						aantal++;
					}
					s.Int( begin );
					s.UShort( aantal );
					for ( int i = 0; i < aantal; i++ )
					{
						byte[] gebeurtenis = log[begin + i - logBegin];
						s.UShort( gebeurtenis.Length );
						s.Bytes( gebeurtenis );
					}

					s.Bool( metInhoud );
					if ( metInhoud )
						s.Bytes( inhoud! );

					Stuur( s.Klaar(), k.Adres );
					if ( eerste >= VolgendeSeq )
						break;
				}
			}
		}

		// ------------------------------------------------------------------ de klant

		public static bool Verbonden { get; private set; }

		/// <summary>Een fout bij het verbinden of daarna (null: geen).</summary>
		public static string Fout { get; private set; } = null;

		public static string HostIp => hostAdres?.Address.ToString() ?? "";

		/// <summary>De tijd heen-en-terug naar de host, in ms (-1: nog niet bekend): hoe lang duurt het voordat de host antwoordt op jouw stappen.</summary>
		public static int Rtt { get; private set; } = -1;
		/// <summary>Percentage van de pakketten van de host dat wij niet ontvingen (via zijn pakketnummers gemeten).</summary>
		public static int Verlies { get; private set; }
		public static int HostPakkettenPerSeconde { get; private set; }

		/// <summary>Meld je aan bij een host.</summary>
		public static string StartKlant( string adres )
		{
			Stop();
			if ( !IPAddress.TryParse( adres.Trim(), out IPAddress? ip ) )
			{
				try
				{
					ip = Dns.GetHostAddresses( adres.Trim() ).FirstOrDefault( a => a.AddressFamily == AddressFamily.InterNetwork );
				}
				catch
				{
					ip = null;
				}

				if ( ip == null )
					return "Onbekend adres: " + adres;
			}

			string fout = MaakSocket( 0 );
			if ( fout != null )
				return fout;
			Rol = NetRol.Klant;
			hostAdres = new IPEndPoint( ip, POORT );
			aanmeldenBegin = Klok;
			aanmeldenVolgende = 0;
			return null;
		}

		private static void KlantStoppen()
		{
			Verbonden = false;
			Fout = null;
			hostAdres = null;
			eventsOntvangen = 0;
			Gebeurtenissen.Clear();
			KlantEpoch = -1;
			KlantGetikt = KlantToetsen = 0;
			Rtt = -1; Verlies = 0;
			pakkettenOntvangen = pakkettenVerwacht = hoogstePakket = 0;
		}

		private static void KlantBijhouden( double nu )
		{
			if ( Fout != null )
				return;

			if ( !Verbonden )
			{
				// Aanmelden: steeds opnieuw, want een pakket kan kwijtraken
				if ( nu >= aanmeldenVolgende )
				{
					aanmeldenVolgende = nu + 0.25;
					PakketSchrijver s = Nieuw( P_AANMELDEN );
					s.Tekst( NetwerkSpel.MijnNaam );
					Stuur( s.Klaar(), hostAdres );
				}
				if ( nu - aanmeldenBegin > 4.0 )
					Fout = "Geen antwoord van " + hostAdres.Address + ".";
				return;
			}

			// Te lang niets van de host gehoord
			if ( nu - hostLaatstGehoord > TIME_OUT )
				Fout = "De verbinding met de host is verbroken.";
		}

		private static void KlantPakket( byte soort, PakketLezer r, IPEndPoint van, double nu )
		{
			if ( van.Port != POORT )
				return;
			// Alleen de host; zolang we niet verbonden zijn mag een welkom ook van een ander adres komen.
			if ( !van.Address.Equals( hostAdres.Address ) )
			{
				if ( soort != P_WELKOM || Verbonden )
					return;
				hostAdres = van; // vanaf nu is dit de host
			}

			switch ( soort )
			{
				case P_WELKOM:
					if ( Verbonden )
						break;
					MijnId = (byte) r.Byte();
					eventsOntvangen = r.Int();
					Verbonden = true;
					hostLaatstGehoord = nu;
					break;

				case P_GEWEIGERD:
					if ( Verbonden )
						break;
					Fout = r.Tekst();
					break;

				case P_STOP:
					Fout = "De host is gestopt.";
					break;

				case P_HOST:
					if ( Verbonden && Fout == null )
						LeesHostPakket( r, nu );
					break;
			}
		}

		private static void LeesHostPakket( PakketLezer r, double nu )
		{
			int epoch = r.UShort();
			int kamer = r.Byte();
			int stap = r.Int();
			int nummer = r.Int();
			int hostTijd = r.Int();
			int wacht = r.UShort();
			hostLaatstGehoord = nu;

			// Heen-en-terug: onze eigen tijd komt terug, min hoe lang de host erop wachtte
			if ( hostTijd > 0 )
			{
				int ronde = KlokMs - hostTijd - wacht;
				if ( ronde >= 0 && ronde < 10000 )
					Rtt = Rtt < 0 ? ronde : ( Rtt * 7 + ronde ) / 8; // Glijdend gemiddelde
			}

			// Verlies: over pakketnummers
			if ( nummer > hoogstePakket )
			{
				pakkettenVerwacht += hoogstePakket == 0 ? 1 : nummer - hoogstePakket;
				hoogstePakket = nummer;
			}
			pakkettenOntvangen++;

			int begin = r.Int();
			int aantal = r.UShort();
			for ( int i = 0; i < aantal; i++ )
			{
				byte[] gebeurtenis = r.Bytes( r.UShort() );
				if ( begin + i == eventsOntvangen + 1 )
				{
					Gebeurtenissen.Enqueue( gebeurtenis );
					eventsOntvangen++;
				}
			}

			SpelRoom? spel = Game.CurrentRoom as SpelRoom;

			if ( kamer == KAMER_SPEL )
				spel?.OntvangHostStap( epoch, stap );

			if ( r.Bool() )
			{
				int soort = r.Byte();
				if ( soort == INHOUD_LOBBY )
					NetwerkSpel.LeesLobby( r );
				else if ( soort == INHOUD_TANKS )
					spel?.OntvangTanks( epoch, stap, r );
			}
		}

		private static void KlantMeting()
		{
			if ( !IsKlant )
				return;
			HostPakkettenPerSeconde = pakkettenOntvangen;
			Verlies = pakkettenVerwacht > 0 ? Math.Max( 0, Math.Min( 100, 100 * ( pakkettenVerwacht - pakkettenOntvangen ) / pakkettenVerwacht ) ) : 0;
			pakkettenVerwacht = pakkettenOntvangen = 0;
		}

		/// <summary>De gebeurtenissen die van de host zijn ontvangen, in volgorde.</summary>
		public static readonly Queue<byte[]> Gebeurtenissen = new Queue<byte[]>();

		/// <summary>Wat wij op het eind van een stap aan de host melden.</summary>
		public static void KlantVerstuur()
		{
			if ( !IsKlant || !Verbonden || Fout != null )
				return;
			PakketSchrijver s = Nieuw( P_KLANT );
			s.Byte( MijnId );
			s.Int( KlokMs );
			s.Int( eventsOntvangen );
			s.Byte( KlantToetsen );
			s.Byte( KlantGetikt );
			s.Byte( KlantSpeciaal & 0xFF );
			s.Tekst( NetwerkSpel.MijnNaam );
			s.Byte( NetwerkSpel.MijnTankType );
			s.Byte( NetwerkSpel.MijnTeam );
			s.UShort( Rtt < 0 ? 65535 : Math.Min( 65534, Rtt ) );
			s.Byte( Verlies );
			Stuur( s.Klaar(), hostAdres );
			// De tikken zijn nu gemeld
			KlantGetikt = 0;
		}

		/// <summary>Een pakket dat binnenkomt, met wanneer.</summary>
		private struct Binnen
		{
			public byte[] Data;
			public IPEndPoint Van;
			public double Tijd;
			public int Sessie;
		}
	}
	/// <summary>Het menu van het spel: wie er meedoen, en de instellingen.</summary>
	public static class NetwerkSpel
	{
		/// <summary>Alles wat er van een speler in de lobby bekend is.</summary>
		public class LobbySpeler
		{
			public int Id;
			public int Ai;
			public int TankType;
			public bool Host;
			public string Naam = "";
			public int Team = 1;
		}

		/// <summary>De computerspelers die de host erbij doet.</summary>
		public static readonly List<LobbySpeler> Computerspelers = new List<LobbySpeler>();

		/// <summary>De spelers van dit spel.</summary>
		public static readonly List<Speler> Spelers = new List<Speler>();
		/// <summary>Wie in de lobby zitten (bij een klant zoals de host ze stuurt).</summary>
		public static List<LobbySpeler> LobbySpelers = new List<LobbySpeler>();

		public static int Veld = 3; // 0-4: Tiny ... Huge
		public static int Teams = 0;

		// De instellingen van het spel
		public static int Levens = 1;
		public static int Rood = 20;
		public static int Geel = 10;
		public static int MaxRood = 12;
		public static int MaxGeel = 20;
		public static int StappenPerUpdate = 1;

		/// <summary>Hoeveel updates per seconde dat geeft, bij 30 stappen per seconde.</summary>
		public static string Updates( int stappen ) => ( 30 / Math.Max( 1, stappen ) ) + " / S";

		public static readonly string[] Velden = { "TINY", "SMALL", "AVG", "LARGE", "HUGE" };

		/// <summary>De kamer die bij elke <c>Veld</c>-keuze hoort.</summary>
		public static readonly string[] VeldRooms = { "roomTiny", "roomSmall", "roomAvg", "roomLarge", "roomHuge" };
		/// <summary>Mijn naam en mijn tanktype.</summary>
		public static string MijnNaam = "";
		public static int MijnTankType = 0;

		/// <summary>Mijn team.</summary>
		public static int MijnTeam = 1;

		/// <summary>De instellingen en de lobbyspelers als inhoud van een host-pakket.</summary>
		public static byte[] SchrijfLobby()
		{
			PakketSchrijver s = new PakketSchrijver();
			s.Byte( Netwerk.INHOUD_LOBBY );
			s.Byte( Veld );
			s.Byte( Teams );
			s.Byte( Levens );
			s.Byte( Rood );
			s.Byte( Geel );
			s.Byte( MaxRood );
			s.Byte( MaxGeel );
			s.Byte( StappenPerUpdate );
			s.Byte( LobbySpelers.Count );
			foreach ( LobbySpeler p in LobbySpelers )
			{
				s.Byte( p.Id );
				s.Byte( p.Ai );
				s.Tekst( p.Naam );
				s.Byte( p.TankType );
				s.Byte( p.Team );
				s.Bool( p.Host );
			}
			return s.Klaar();
		}

		public static void LeesLobby( PakketLezer r )
		{
			Veld = r.Byte();
			Teams = r.Byte();
			Levens = r.Byte();
			Rood = r.Byte();
			Geel = r.Byte();
			MaxRood = r.Byte();
			MaxGeel = r.Byte();
			StappenPerUpdate = r.Byte();
			List<LobbySpeler> ls = new List<LobbySpeler>();
			int aantal = r.Byte();

			for ( int i = 0; i < aantal; i++ )
				ls.Add( new LobbySpeler() { Id = r.Byte(), Ai = r.Byte(), Naam = r.Tekst(), TankType = r.Byte(), Team = r.Byte(), Host = r.Bool() } );

			LobbySpelers = ls;
		}

		/// <summary>Een speler in het spel.</summary>
		public class Speler
		{
			public string Naam = "";
			public int TankType; // 0-3
			public int Team = 1;
			public int Ai;
			public int NetwerkId = -1;
		}

		/// <summary>Het textuurnummer (1-12) bij een team of nummer.</summary>
		public static int Textuur( int teamOfNummer ) => ( Math.Max( 1, teamOfNummer ) - 1 ) % 12 + 1;

		/// <summary>De score van iedere speler, op naam.</summary>
		public static readonly Dictionary<string, int> Scores = new Dictionary<string, int>();

		public static string LaatsteWinnaar = "";
	}

	/// <summary>Schrijft een pakket, onafhankelijk van de taal van het systeem.</summary>
	public class PakketSchrijver
	{
		private readonly BinaryWriter w;
		private readonly MemoryStream stroom = new MemoryStream( 256 );
		public PakketSchrijver() => w = new BinaryWriter( stroom, Encoding.UTF8 );

		public int Lengte => (int) stroom.Position;
		public void Byte( int b ) => w.Write( (byte) b );
		public void Bool( bool b ) => w.Write( b );
		public void Short( int s ) => w.Write( (short) s );
		public void UShort( int s ) => w.Write( (ushort) s );
		public void Int( int i ) => w.Write( i );

		/// <summary>Een getal met komma: single precision op het netwerk.</summary>
		public void Float( double f ) => w.Write( (float) f );

		public void Bytes( byte[] b ) => w.Write( b );

		/// <summary>Een hoek in graden, 0-360, als 16 bits</summary>
		public void Hoek( double graden )
		{
			double g = graden % 360;
			if ( g < 0 )
				g += 360;
			w.Write( (ushort) ( (int) Math.Round( g * 65536 / 360 ) & 0xFFFF ) );
		}

		/// <summary>Een tekst van maximaal 255 bytes (UTF-8), met de lengte als eerste byte</summary>
		public void Tekst( string s )
		{
			byte[] b = Encoding.UTF8.GetBytes( s ?? "" );
			if ( b.Length > 255 )
				Array.Resize( ref b, 255 );
			w.Write( (byte) b.Length );
			w.Write( b );
		}

		public byte[] Klaar()
		{
			w.Flush();
			return stroom.ToArray();
		}
	}

	public class PakketLezer
	{
		private readonly BinaryReader r;
		private readonly int lengte;

		public PakketLezer( byte[] data, int begin = 0 )
		{
			lengte = data.Length;
			r = new BinaryReader( new MemoryStream( data, 0, data.Length, false ), Encoding.UTF8 );
			r.BaseStream.Position = begin;
		}

		public int Over => lengte - (int) r.BaseStream.Position;
		public int Byte() => r.ReadByte();
		public bool Bool() => r.ReadBoolean();
		public int Short() => r.ReadInt16();
		public int UShort() => r.ReadUInt16();
		public int Int() => r.ReadInt32();
		public double Float() => r.ReadSingle();
		public byte[] Bytes( int n ) => r.ReadBytes( n );
		public double Hoek() => r.ReadUInt16() * 360.0 / 65536;
		public string Tekst() => Encoding.UTF8.GetString( r.ReadBytes( r.ReadByte() ) );
	}
}
