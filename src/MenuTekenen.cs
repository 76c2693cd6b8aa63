/*
 * Draws menu panels, buttons, selectable text lines and the outer screen frame by naming each
 * rectangle, image and text element on a Scherm, with every position computed for a 1024×768
 * window. Element names are fixed, or built from the caller's name plus a suffix, so each piece
 * keeps its own name. The final integer passed on is 2 for frames, 3 for the menu surface, 5 for
 * button images and selection bars, and 6 for all text.
 */
namespace GDF_shockwave;

public static class MenuTekenen
{
	public static readonly Urho.Color Lichtgroen = Gm.make_color_rgb(114, 175, 47);
	public static readonly Urho.Color Donkergroen = Gm.make_color_rgb(0, 40, 0);

	public static void DrawMenu(Scherm s, double sizex, double sizey)
	{
		// randen tekenen
		double rand = (1024 - sizex) / 2;
		// Example: sizex 600 and sizey 400 give rand 212 and rand_boven 184. The light horizontal
		// bars then span x 106 to 918, reaching halfway into the side margin, and the vertical
		// bars span y 92 to 676.
		double rand_boven = (768 - sizey) / 2;
		double rand_dikte = 10;
		
		// hele randen
		s.Rechthoek("menu_h1", rand / 2, rand_boven - rand_dikte, 1024 - rand / 2, rand_boven, Lichtgroen, 1, 2);
		s.Rechthoek("menu_h2", rand / 2, 768 - rand_boven, 1024 - rand / 2, 768 - rand_boven + rand_dikte, Lichtgroen, 1, 2);
		s.Rechthoek("menu_v1", rand - rand_dikte, rand_boven / 2, rand, 768-rand_boven / 2, Lichtgroen, 1, 2);
		s.Rechthoek("menu_v2", 1024 - rand, rand_boven / 2, 1024 - rand + rand_dikte, 768-rand_boven / 2, Lichtgroen, 1, 2);
		// halve randen
		s.Rechthoek("menu_d1", rand / 2, rand_boven - rand_dikte * 2, rand - rand_dikte, rand_boven - rand_dikte, Donkergroen, 1, 2);
		// The dark strips lie one thickness outside the light bars, only on the stretches beyond
		// the panel corners, which doubles the edge there.
		s.Rechthoek("menu_d2", rand / 2, 768 - rand_boven + rand_dikte, rand - rand_dikte, 768 - rand_boven + rand_dikte * 2, Donkergroen, 1, 2);
		s.Rechthoek("menu_d3", 1024 - rand / 2, rand_boven - rand_dikte * 2, 1024 - rand + rand_dikte, rand_boven - rand_dikte, Donkergroen, 1, 2);
		s.Rechthoek("menu_d4", 1024 - rand / 2, 768 - rand_boven + rand_dikte, 1024 - rand + rand_dikte, 768 - rand_boven + rand_dikte * 2, Donkergroen, 1, 2);
		s.Rechthoek("menu_d5", rand - rand_dikte * 2, rand_boven / 2, rand - rand_dikte, rand_boven - rand_dikte, Donkergroen, 1, 2);
		s.Rechthoek("menu_d6", 1024 - rand + rand_dikte, rand_boven / 2, 1024 - rand + rand_dikte * 2, rand_boven - rand_dikte, Donkergroen, 1, 2);
		s.Rechthoek("menu_d7", rand - rand_dikte * 2, 768 - rand_boven + rand_dikte, rand - rand_dikte, 768 - rand_boven / 2, Donkergroen, 1, 2);
		s.Rechthoek("menu_d8", 1024 - rand + rand_dikte, 768 - rand_boven + rand_dikte, 1024 - rand + rand_dikte * 2, 768 - rand_boven / 2, Donkergroen, 1, 2);
		// middenstuk
		s.Rechthoek("menu_vlak", rand, rand_boven, 1024 - rand, 768-rand_boven, Gm.c_black, 1, 3);
	}

	public static void DrawButton(Scherm s, string naam, double x, double y, bool geselecteerd, double alpha, 
	                              string tekst, string waarde, string sprite, int breedte, int hoogte)
	{
		// Example: sprite "knop" gives "knopSELECTED_0.png" when selected and "knop_0.png"
		// otherwise.
		string knop_eindnaam = sprite + (geselecteerd ? "SELECTED" : "") + "_0.png";
		s.Plaatje(naam + "_knop", knop_eindnaam, x, y, breedte, hoogte, Gm.c_white, alpha, 5);
		// Label and value share the button's horizontal middle; with breedte 200 that is x + 100.
		// The label sits at y - 4 and the value at y + 36.
		s.Tekst(naam + "_tekst",tekst, x + breedte / 2.0, y - 4, 24, Donkergroen, alpha, true, 6);
		s.Tekst(naam + "_waarde", waarde, x + breedte / 2.0, y + 36, 30, Lichtgroen, alpha, true, 6);
	}

	public static void DrawText(Scherm s, string naam, double x, double y, string tekst, bool geselecteerd, double alpha)
	{
		// The 175×25 bar is drawn only for the selected line; the text is offset 8 to the right.
		if (geselecteerd)
			s.Rechthoek(naam + "_balk", x, y, x + 175, y + 25, Donkergroen, alpha, 5);
		s.Tekst(naam, tekst, x + 8, y, 14, Lichtgroen, alpha, false, 6);
	}
	public static void DrawMenuSurrounding(Scherm s, string titel)
	{
		// The frame is 10 thick and sits 16 in from every window edge.
		double px = 1024, py = 768; // breedte en hoogte venster
		// buitenkant
		s.Rechthoek("rand_b", 16, 16, px - 16, 26, Lichtgroen, 1, 2);
		s.Rechthoek("rand_o", 16, py - 26, px - 16, py - 16, Lichtgroen, 1, 2);
		s.Rechthoek("rand_l", 16, 16, 26, py - 16, Lichtgroen, 1, 2);
		s.Rechthoek("rand_r", px - 26, 16, px - 16, py - 16, Lichtgroen, 1, 2);
		
		// titelstuk
		s.Rechthoek("rand_lijn", 26, 84, px - 27, 89, Lichtgroen, 1, 2);
		// The title area fills the space between the top frame and the line at y 84 to 89.
		s.Rechthoek("rand_titelvlak", 27, 27, px - 27, 83, Donkergroen, 1, 2);
		s.Tekst("rand_titel", titel, 512, 32, 24, Lichtgroen, 1, true, 6);
	}
}
