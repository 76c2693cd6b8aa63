using Urho;

namespace GDF_shockwave;

public class Briefing : SpelRoom
{
    int counter;
    // Na de aankondiging in een campagnespel starten we direct het level (wanneer toegekend)
    bool autostart;
    int selected_upgrade = 0;

    Scherm scherm;
    readonly List<string> nieuws = [];
    readonly List<bool> belangrijk = [];
    GDF.TextInput2d naamInvoer;

    // Start pagina met Briefing
    protected override void Start()
    {
        GDF.Game.Title = "Shockwave";
        RemoveGrid();

        BackgroundColor = Color.Black;
        UIHeight = 768;
        scherm = new Scherm(this);
        scherm.OffsetX = (UIWidth - 1024) / 2;

        // Vul je naam in als je voor het eerst speelt of je naam verwijderd hebt
        if (G.playerName == "naam" || G.playerName == "")
            VraagNaam();

        LeesNieuws();

        Geluid.play_music(3);

        // Stemmen horen bij de briefing. 
        int level = G.currentCampaignLevel;
        int amount = level < Geluid.voiceAmount.Length ? Geluid.voiceAmount[level] : 0;
        Geluid.init_voice(level, amount);
        if (amount > 0)
            Geluid.play_voice(1);

        // In oneven campagne levels hebben we geen keus: speel direct verder...
        autostart = level % 2 == 1 && level <= 17;
        
        G.globalcondition3 = G.globalcondition2 = G.globalcondition1 = 0;
        if (level == 8) G.attempts = 4;
        if (level == 12) G.attempts = 3;
    }

    // Eerste keer spelen: vul naam in. Wordt eventueel bewaard
    void VraagNaam()
    {
        naamInvoer = TextInput2dCreate("naam",
            scherm.OffsetX + 312, 420, 400, 44, GDF.Enums.Depth.Dialog);
        naamInvoer.FillColor = MenuTekenen.Donkergroen;
        naamInvoer.BorderColor = MenuTekenen.Lichtgroen;
        naamInvoer.BorderThickness = 3;
        naamInvoer.TextOffset = new Vector2(14, 6);
        naamInvoer.MaxChars = 20;
        naamInvoer.GetText2d().SetFont(Scherm.LETTERTYPE, Scherm.Punten(18));
        naamInvoer.GetText2d().SetColor(Gm.c_white);
    }

    void LeesNieuws()
    {
        nieuws.Clear();
        belangrijk.Clear();
        List<string> list = G.Nieuws();
        // De laatste zes berichten; het eerste teken geeft aan of het belangrijk is
        for (int i = Math.Max(0, list.Count - 6); i < list.Count; i++)
        {
            belangrijk.Add(list[i].StartsWith("1"));
            nieuws.Add(list[i][1..]);
        }
    }

    bool LevelStarten()
    {
        G.newsLineAdded = false;
        // Vanaf niveau 16 gaan we naar Tweeking
        if (G.currentCampaignLevel >= 16)
            GDF.Game.GotoRoom(typeof(Tweeking));
        else
            Spelconfiguratie.scr_configure_Room(0, 0, 0, G.currentCampaignLevel);
        return true;
    }

    protected override void Stap()
    {
        // Invoer van naam
        if (naamInvoer != null)
        {
            string speler = naamInvoer.GetInput().Trim();
            if (keyboard_check_pressed(Key.Return) && speler.Length > 0)
            {
                G.playerName = speler;
                G.BewaarVoortgang();
                G.addNewsLine(0, G.playerName + " begint training voor commander shocker bij Mara Machtig", false);
                // Ruim het invoervak op
                naamInvoer.Destroy();
                naamInvoer = null;
                LeesNieuws();
                counter = 0;
            }
            return;
        }

        // Even de tijd nemen om het nieuws te lezen en het verhaal te beluisteren. 
        if (counter > 10 && autostart && !Geluid.StemSpeelt)
        {
            LevelStarten();
            return;
        }
        counter++;

        if (keyboard_check(Key.Left)) selected_upgrade = 0;
        if (keyboard_check(Key.Right)) selected_upgrade = 1;

        if (keyboard_check_pressed(Key.Escape))
        {
            GDF.Game.GotoRoom(typeof(Menu));
            return;
        }

        if (keyboard_check_pressed(Key.Return))
        {
            if (G.currentAmountOfStars > G.currentAmountOfUsedStars)
            {
                if (selected_upgrade == 0) G.scr_incrementMaxWeapon();
                if (selected_upgrade == 1) G.scr_incrementMaxVarious();
                G.scr_incrementUsedStars();
            }
            else
            {
                LevelStarten();
            }
        }
    }

    protected override void Teken()
    {
        var groen = MenuTekenen.Donkergroen;
        var lichtgroen = MenuTekenen.Lichtgroen;

        // Kader met titel
        MenuTekenen.DrawMenuSurrounding(scherm, "CAMPAIGN");

        scherm.Plaatje("infobox", "spr_infobox_0.png", 50, 113, 924, 199, Gm.c_white, 1, 3);

        // Titel
        scherm.Tekst("nieuws_titel", "NIEUWS", 512, 109, 24, groen, 1, true, 6);        

        // Nieuws
        for (int i = 0; i < nieuws.Count; i++)
        {
            Urho.Color color = belangrijk[i] ? Gm.make_color_rgb(0xff, 0x8f, 0x8c) : lichtgroen;
            scherm.Tekst("nieuws" + i, nieuws[i], 66, 154 + (i * 24), 14, color, 1, false, 6);
        }

        // Sterren
        scherm.Plaatje("sterrenbalk", "spr_sterren_0.png", 50, 337, 924, 146, Gm.c_white, 1, 3);
        scherm.Tekst("sterren_titel", "STERREN", 512, 333, 24, groen, 1, true, 6);

        const int ster_xc = 102;
        for (int i = 0; i < G.currentAmountOfStars && i < 12; i++)
        {
            string ster = i < G.currentAmountOfUsedStars ? "spr_ster_0.png" : "spr_starSELECTED_0.png";
            scherm.Plaatje("ster" + i, ster, ster_xc + 74 * i - 28, 396, 57, 56, Gm.c_white, 1, 5);
        }

        // Upgradevakken
        scherm.Plaatje("upgradebox1", "spr_upgradebox_0.png", 50, 508, 440, 209, Gm.c_white, 1, 3);
        scherm.Plaatje("upgradebox2", "spr_upgradebox_0.png", 534, 508, 440, 209, Gm.c_white, 1, 3);
        scherm.Tekst("upgrade_titel1", "WAPEN UPGRADES", 270, 504, 24, groen, 1, true, 6);
        scherm.Tekst("upgrade_titel2", "POWER UPGRADES", 754, 504, 24, groen, 1, true, 6);

        // Omkaderde aantal maximale upgrades
        scherm.Plaatje("box_rood", "spr_box_0.png", 358, 586, 103, 91, Gm.c_red, 1, 5);
        scherm.Plaatje("box_geel", "spr_box_0.png", 562, 586, 103, 91, Gm.c_yellow, 1, 5);
        
        scherm.Tekst("max_wapen", G.currentMaxUpgradesWeapon.ToString(), 307, 593, 40, lichtgroen, 1, true, 6);
        scherm.Tekst("max_power", G.currentMaxUpgradesVarious.ToString(), 717, 593, 40, lichtgroen, 1, true, 6);

        bool beschikbaar = G.currentAmountOfStars > G.currentAmountOfUsedStars;

        // Keuzevak voor wapen upgrades (alleen geselecteerd als er sterren over zijn)
        scherm.Plaatje("kies1",
            beschikbaar && selected_upgrade == 0 ? "spr_actupgradeSELECTED_0.png" : "spr_actupgrade_0.png",
            85, 578, 104, 104, Gm.c_white, 1, 5);
        // Keuzevak voor power upgrades (alleen geselecteerd als er sterren over zijn)
        scherm.Plaatje("kies2",
            beschikbaar && selected_upgrade == 1 ? "spr_actupgradeSELECTED_0.png" : "spr_actupgrade_0.png",
            835, 578, 104, 104, Gm.c_white, 1, 5);

        // Naam invoer: eerste keer spelen
        if (naamInvoer != null)
        {
            scherm.Rechthoek("naam_vlak", 262, 340, 762, 490, Gm.c_black, 0.9, 14);
            scherm.Kader("naam_kader", 262, 340, 762, 490, lichtgroen, 1, 15);
            scherm.Tekst("naam_vraag", "Vul uw naam in", 512, 360, 18, lichtgroen, 1, true, 16);
        }

        scherm.Einde();
    }
}
