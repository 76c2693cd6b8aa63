using GDF;

namespace GDF_shockwave;

public class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Game.Settings.VSync = true;

        if (args.Length == 0)
        {
            // Klassieke manier
            Game.Settings.ShowConfigurationForm();
            Game.Settings.LoadFromDatabase();
        }
        else
        {
            // alternatief
            Game.Settings.FullScreen = false;
            Game.Settings.ResolutionWidth = 1280;
            Game.Settings.ResolutionHeight = 720;

            // Overschrijf met eventuele instellingen in args:
        }
        Game.Settings.MaxFPS = 60;

        G.LaadVoortgang();
        // Kies op basis van commandoregelargumenten waar in te gaan
        Type doel = typeof(Menu);
        for (int i = 0; i < args.Length; i++)
        {
            // Het argument na de optie, of "0" als er geen meer volgt
            string argumentNaOptie = i + 1 < args.Length ? args[i + 1] : "0";
            if (args[i] == "--klein")
            {
                Game.Settings.ResolutionWidth = 640;
                Game.Settings.ResolutionHeight = 360;
            }

            if (args[i] == "--naam")
            {
                NetwerkSpel.MijnNaam = argumentNaOptie;
            }

            if (args[i] == "--quick")
            {
                G.gameStyle = 1;
                G.quickGameStyleNumber = int.Parse(argumentNaOptie);
                doel = typeof(Level);
            }

            if (args[i] == "--custom")
            {
                G.gameStyle = 2;
                G.gekozen_map = int.Parse(argumentNaOptie);
                doel = typeof(Level);
            }

            if (args[i] == "--race")
            {
                G.gameStyle = 3;
                doel = typeof(Level);
            }

            if (args[i] == "--campagne")
            {
                G.gameStyle = 0;
                G.currentCampaignLevel = int.Parse(argumentNaOptie);
                doel = typeof(Level);
            }

            // --lobby: ga rechtstreeks naar de lobby-test pagina
            if (args[i] == "--lobby")
            {
                doel = typeof(NetwerkLobby);
            }

            // --nethost [aantal]: test-host in de lobby start een spel
            if (args[i] == "--nethost")
            {
                NetwerkLobby.TestRol = "host";
                NetwerkLobby.TestSpelers = (int.TryParse(argumentNaOptie, out int n) && n >= 2) ? n : 2;
                if (NetwerkSpel.MijnNaam == "") NetwerkSpel.MijnNaam = "Host";
                doel = typeof(NetwerkLobby);
            }

            // --netjoin [ip]: test-joiner in de lobby verbindt met een host
            if (args[i] == "--netjoin")
            {
                NetwerkLobby.TestRol = "join";
                NetwerkLobby.TestIp = argumentNaOptie;
                if (NetwerkSpel.MijnNaam == "") NetwerkSpel.MijnNaam = "Client";
                doel = typeof(NetwerkLobby);
            }
        }

        // Kies het juiste level. Andere GameStyles dan campagne bepalen zelf welk level
        // gestart wordt. Campaign heeft ook de mogelijkheid een ene briefing te kiezen.
        // Dan moet room nog op het juiste level gezet worden
        if (doel == typeof(Level))
        {
            G.level = Spelconfiguratie.KiesRoom(G.gameStyle, G.quickGameStyleNumber,
                G.gekozen_map, G.currentCampaignLevel);
        }

        Game.Run(doel);
    }
}
