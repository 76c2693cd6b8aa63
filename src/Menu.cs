/*
 * Main menu room for the game: Start resets shared game settings, stops any network search or
 * session and starts the menu music. Stap runs each frame. It reads the keys, moves the row
 * (choise) and the page (choise_level0), sends Left/Right to Verander, wraps every edited counter
 * back into range, sets gameStyle from the page and leaves the room on Enter. Teken draws the
 * current page from the same fields, faded in by the angles that Stap advances. While the quit
 * prompt is open, it takes over both input and drawing.
 */
namespace GDF_shockwave;
using static System.Math;
using static Urho.Key;
using System;
using Color=Urho.Color;
using static GDF_shockwave.MenuTekenen; 
using static GDF.Game;
using static GDF_shockwave.G;


public class Menu : SpelRoom
{
	/// <summary>
	/// Index into tanks and into the tank picture name; Stap keeps it in 0..3 by wrapping.
	/// </summary>
	private int selected_tank;
	private static readonly string[] pagina = new string[]{ "TANK SETTINGS", "MAP SETTINGS", "OPONENT SETTINGS", "CAMPAIGN", "QUICK GAME",
	                                                        "CUSTOM GAME", "RACE", "NETWORK GAME", "NETWORK SETTINGS"};
	internal static readonly string[] tanks = new string[]{ "A", "B", "C", "D"};
	private static readonly string[] upgrades = new string[]{"ONE", "FEW", "AVG", "MANY", "ALL" };
	private static readonly string[] slimheid = new string[]{"DUMB", "AVG", "GOOD", "HARD" };
	/// <summary>
	/// choise_level0 indexes pagina, and the wrap in Stap keeps it in 0..7. choise is the row on
	/// that page, where row 0 is the page bar.
	/// </summary>
	private int choise_level0, choise;
	/// <summary>
	/// Animation angles that grow toward PI/2. Their sines give the menu size and the fade alpha.
	/// </summary>
	private double alk1, alk2, alk3;
	private double menusizex, menusizey;
	private bool afsluitenVragen;
	private Scherm scherm;
	private int selected_team = 1;

	public Menu() { }
	protected override void Start()
	{
		Title = "Shockwave";
		RemoveGrid();
		BackgroundColor = Urho.Color.Black;
		UIHeight = 768;
		scherm = new Scherm(this);
		// Centres the 1024-wide layout, for example a UIWidth of 1366 gives an offset of 171.
		scherm.OffsetX = (UIWidth - 1024) / 2;
		gameStyle = 0;
		quickGameStyleNumber = 0;
		tankcounter = 0;
		Geluid.play_music(1);
		Geluid.stop_voice();
		netwerkspel = false;
		LanZoeken.StopZoeken();
		if (Netwerk.Actief)
			Netwerk.Stop();
	}
	/// <summary>
	/// Highest row index on the current page; row 0 is not counted. On page 5, row 1 is the team
	/// count, row 2 the selected team and rows 3..6 the tank amounts.
	/// </summary>
	private int AantalKeuzes
	{
		get
		{
			switch (choise_level0)
			{
				case 0: return 2; // knoppen settings
				case 1: return 2; // knoppen settings
				case 2: return 1; // knop settings
				case 4: return 1; // knop settings
				case 5: return 6; // knoppen settings
				default: return 0; // niks anders
			}
		}
	}
	protected override void Stap()
	{
		// With the prompt open, only yes/no keys count, and the early return also pauses the
		// animation.
		if (afsluitenVragen)
		{
			if (keyboard_check_pressed(Return) || keyboard_check_pressed(Y))
				GDF.Game.Exit();
			if (keyboard_check_pressed(Esc) || keyboard_check_pressed(N))
				afsluitenVragen = false;
			return;
		}

		if (keyboard_check_pressed(Up)) 
		{
			choise += -1;
			// Row 2 is not drawn with fewer than two teams, so it is skipped: going up from 3
			// lands on 1.
			if (choise_level0 == 5 && choise == 2 && number_of_teams < 2) choise = 1;
		}
		if (keyboard_check_pressed(Down))  
		{
			choise += +1;
			if (choise_level0 == 5 && choise == 2 && number_of_teams < 2) choise = 3;
		}

		int d = 0;
		if (keyboard_check_pressed(Left))  d = -1;
		if (keyboard_check_pressed(Right)) d = 1;
		// Changes are applied before the wrapping below, so values may be one step out of range
		// until the next lines fix them.
		if (d != 0) Verander(d);

		// onderste en bovenste menu
		if (choise_level0 == 8) choise_level0 = 0;
		if (choise_level0 == -1) choise_level0 = 7;

		// Going up from row 0 goes to the last row; going down past the last row returns to 0.
		if (choise < 0) choise = AantalKeuzes;
		if (choise > AantalKeuzes) choise = 0;
		// These one-step wraps hold only because Verander changes each value by exactly plus or
		// minus one.
		if (selected_tank == 4) selected_tank = 0;
		if (selected_tank == -1) selected_tank = 3;

		if (gekozen_map == 6) gekozen_map = 0;
		if (gekozen_map == -1) gekozen_map = 5;
		if (upgradeamountmode == 5) upgradeamountmode = 0;
		if (upgradeamountmode == -1) upgradeamountmode = 4;
		if (G.slimheid == 4) G.slimheid = 0;
		if (G.slimheid == -1) G.slimheid = 3;


		if (number_of_teams == 9) number_of_teams = 1;
		if (number_of_teams == 0) number_of_teams = 8;
		// Keeps selected_team valid after the team count drops, for example from 3 teams to 2 with
		// team 3 selected, which resets it to 1.
		if (selected_team > number_of_teams) selected_team = 1;
		if (selected_team == 0) selected_team = number_of_teams;
		// Tank amounts are kept from going below zero; the menu sets no upper limit.
		for (int team = 1; team < 9; team++)
			for (int tank = 1; tank < 5; tank++)
				if (team_tanks[team, tank] < 0) team_tanks[team, tank] = 0;
		
		if (quickGameStyleNumber == -1) quickGameStyleNumber = 9;
		if (quickGameStyleNumber == 10) quickGameStyleNumber = 0;

		// Only pages 3..6 set gameStyle, so the other pages keep the last value that was set.
		if (choise_level0 == 3) gameStyle = 0;
		if (choise_level0 == 4) gameStyle = 1;
		if (choise_level0 == 5) gameStyle = 2;
		if (choise_level0 == 6) gameStyle = 3;

		// Enter on the network page goes to the lobby with the chosen tank. On any other page,
		// Enter starts a briefing when gameStyle is 0 and otherwise configures a room.
		if (keyboard_check_pressed(Return) && choise_level0 == 7)
		{
			NetwerkSpel.MijnTankType = selected_tank;
			GotoRoom(typeof(NetwerkLobby));
			return;
		}
		else
		if (keyboard_check_pressed(Return))
		{
			G.speel_tank = selected_tank;
			if (G.gameStyle == 0)
				GotoRoom(typeof(Briefing));
			else Spelconfiguratie.scr_configure_Room(gameStyle, quickGameStyleNumber, gekozen_map, G.currentCampaignLevel);
			return;
		}

		if (keyboard_check_pressed(Esc))
			afsluitenVragen = true;

		// animatie eerste deel
		if (alk1 < PI / 2) alk1 += 0.065;
		else
		{
			alk1 = PI / 2;
			if (alk3 < (PI / 2)) alk3 += 0.1;
			else alk3 = PI / 2;
		}

		// animatie tweede deel
		if (alk2 < PI / 2) alk2 += 0.08;
		else alk2 = PI / 2;

		// afmetingen berekenen
		menusizex = 700 * Sin(alk1);
		menusizey = 500 * Sin(alk2);
		// Holding F8 restarts the opening animation.
		if (keyboard_check(F8)) alk1 = alk2 = alk3 = 0;
	}
	/// <summary>
	/// On row 0 this changes the page. On the new page row 0 matches no case, so nothing else
	/// changes.
	/// </summary>
	private void Verander(int d)
	{
		if (choise == 0) choise_level0 += d;
		switch (choise_level0)
		{
			case 0: // tank settings
				if (choise == 1) selected_tank += d;
				// Music is toggled whichever way is pressed, and the setting is saved at once.
				if (choise == 2) { Geluid.MuziekAan = !Geluid.MuziekAan; BewaarVoortgang(); }
				break;
			case 1: // map settings
				if (choise == 1) gekozen_map += d;
				if (choise == 2) upgradeamountmode += d;
				break;
			case 2: // opponent settings
				if (choise == 1) G.slimheid += d;
				break;
			case 4: // quick game
				if (choise == 1) quickGameStyleNumber += d;
				break;
			case 5: // custom teams
				if (choise == 1) number_of_teams += d;
				if (choise == 2) selected_team += d;
				if (choise >= 3 && choise <= 6)
					team_tanks[selected_team, choise - 2] += d;
				break;
		}
	}
	protected override void Teken()
	{
		Scherm s = scherm;
		// Stays 0 until alk3 starts moving, which hides the page contents during the first part of
		// the animation.
		double alpha = Sin(alk3);
		double xx, yy;
		xx = 162; yy = 134;

		DrawMenu(s, menusizex, menusizey);
		DrawButton(s, "balk", xx, yy - 39, choise == 0, alpha, "", pagina[choise_level0], "selectBar", 100 * 7, 101);

		switch (choise_level0)
		{
			case 0: // tank instellingen
				DrawButton(s, "k1", xx + 30, yy + 90, choise == 1, alpha, "TYPE", tanks[selected_tank], "selectbutton", 250, 100);
				DrawButton(s, "k2", xx + 30, yy + 90 + 113, choise == 2, alpha, "MUSIC", Geluid.MuziekAan ? "ON" : "OFF", "selectbutton", 250, 100);

				// The picture number is 1..4, one higher than selected_tank.
				s.Plaatje("tankplaatje", "back_tank" + (selected_tank + 1).ToString() + ".png", 1024 - xx - 394, xx + 36, 394, 435,
				          Gm.c_white, alpha, 5);
				break;
			case 1: // map instellingen
				DrawButton(s, "k1", xx + 30, yy + 90, choise == 1, alpha, "LEVELSIZE", Spelconfiguratie.Mappen[gekozen_map], "selectbutton", 250, 100);
				DrawButton(s, "k2", xx + 30, yy + 90 + 113, choise == 2, alpha, "UPGRADES", upgrades[upgradeamountmode], "selectbutton", 250, 100);
				break;
			case 2: // opponent instellingen
				DrawButton(s, "k1", xx + 30, yy + 90, choise == 1, alpha, "DIFFICULTY", slimheid[G.slimheid], "selectbutton", 250, 100);
				break;
			case 7: // netwerk
				s.Tekst("netwerk", "Press enter to play with others on the network", 1024 / 2f, yy + 90, 14,
				        Lichtgroen, alpha, true, 6);
				break;
			case 3: // campagne
				s.Tekst("campagne", "Press enter to continue the campaign", 1024 / 2f, yy + 90, 14,
				        Lichtgroen, alpha, true, 6);
				break;
			case 4: // quick game
				DrawButton(s, "k1", xx + 30, yy + 90, choise == 1, alpha, "TYPE", Spelconfiguratie.QuickGames[quickGameStyleNumber], "selectbutton", 250, 100);
				break;
			case 5: // custom teams
				// A count below 2 is shown as NONE, matching the hidden row 2.
				string teams_tekst = number_of_teams >= 2 ? number_of_teams.ToString() : "NONE";
				DrawButton(s, "k1", xx + 30, yy + 90, choise == 1, alpha, "TEAMS", teams_tekst, "selectbutton", 250, 100);

				if (number_of_teams >= 2)
					DrawButton(s, "k2", xx + 30, yy + 90 + 113, choise == 2, alpha, "SEL. TEAM", selected_team.ToString(), "selectbutton", 250, 100);

				for (int tank = 1; tank <= 4; tank++)
					DrawButton(s, "a" + tank.ToString(), 1024 - xx - 280, yy + 90 + 95 * (tank - 1), choise == tank + 2, alpha, 
					           "AMOUNT " + tanks[tank - 1], team_tanks[selected_team, tank].ToString(), "selectbutton", 250, 100);
				break;
			default: break;
		}
		if (afsluitenVragen)
		{
			// The quit prompt is drawn after the page contents and lists the keys that Stap
			// accepts.
			s.Rechthoek("vraag_vlak", 142, 330, 882, 330 + 110, MenuTekenen.Donkergroen, 1, 12);
			s.Kader("vraag_kader", 142, 330, 882, 330 + 110, MenuTekenen.Lichtgroen, 1, 13);
			s.Tekst("vraag", "Are you sure that you want to quit Shockwave?", 512, 350, 14, MenuTekenen.Lichtgroen, 1, true, 14);
			s.Tekst("vraag2", "Enter = yes      Esc = no", 512, 350 + 45, 14, Gm.c_white, 1, true, 14);
		}

		s.Einde();
	}
}
