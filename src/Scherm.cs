/*
 * Draws a 2D interface in retained mode: callers redraw every element by a stable name each frame.
 * Each element is created in the room once and then reused, and only changed images, texts or font
 * sizes are pushed again. Names drawn since the last Einde are recorded, and Einde hides every
 * element that was not drawn. Einde must therefore close each frame. OffsetX shifts the x of
 * everything drawn.
 */
using System;
using System.Collections.Generic;
using GDF;
using GDF.Enums;
using Urho;

namespace GDF_shockwave;

public class Scherm
{
    public const string LETTERTYPE = "ArchivoBlack-Regular.ttf";

    /// <summary>
    /// A name keeps the element kind it was first created with; reusing an image name for text
    /// fails on the cast.
    /// </summary>
    private readonly Dictionary<string, gdf_Element2d> elementen = new();
    private readonly HashSet<string> getekend = new();
    /// <summary>
    /// The last file and point size per name, so SetImage and SetFont run only on change.
    /// </summary>
    private readonly Dictionary<string, string> bestandVan = new();
    private readonly Dictionary<string, float> grootteVan = new();
    private readonly Room room;

    public Scherm(Room room) { this.room = room; }

    public float Breedte => room.UIWidth;
    public float Hoogte => room.UIHeight;
    /// <summary>
    /// Example: 12 pt gives 12 * 4/3 = 16, * 32 = 512, * 0.85 = 435.2.
    /// </summary>
    public static float Punten(float pt) => pt * 4f / 3f * 32f * 0.85f;

    public float OffsetX;

    public void Plaatje(string naam, string bestand, double x, double y, double breedte, double hoogte,
        Color kleur, double alpha = 1, int diepte = 7)
    {
        Image2d el;
        if (elementen.TryGetValue(naam, out var oud))
        {
            el = (Image2d)oud;
            if (bestandVan[naam] != bestand)
            {
                el.SetImage(bestand); bestandVan[naam] = bestand;
            }
        }
        else
        {
            // Created at origin with size 1; the real position and size are applied below on every
            // call.
            el = room.Image2dCreate(naam, bestand, 0, 0, 1, 1, (Depth)diepte);
            elementen.Add(naam, el);
            bestandVan[naam] = bestand;
        }
        el.Position = new((float)x + OffsetX, (float)y);
        el.Size = new((float)breedte, (float)hoogte);
        el.SetColor(Gm.MetAlpha(kleur, alpha));
        // Nearly transparent elements are hidden rather than drawn.
        el.Visible = alpha > 0.003;
        el.Update(); getekend.Add(naam);
    }

    public void Tekst(string naam, string tekst, double x, double y, float punten, Color kleur,
        double alpha = 1, bool midden = false, int diepte = 8)
    {
        Text2d el;
        if (elementen.TryGetValue(naam, out var oud))
        {
            el = (Text2d)oud;
            if (el.GetText() != tekst) el.SetText(tekst);
            // Only text and size are updated on reuse; midden and diepte apply only when the
            // element is first created.
            if (grootteVan[naam] != punten) { el.SetFont(Punten(punten)); grootteVan[naam] = punten; }
        }
        else
        {
            el = room.Text2dCreate(naam, tekst, 0, 0, Punten(punten), midden, (Depth)diepte);
            el.SetFont(LETTERTYPE, Punten(punten));
            elementen.Add(naam, el); grootteVan[naam] = punten;
        }
        el.Position = new((float)x + OffsetX, (float)y);
        el.SetColor(Gm.MetAlpha(kleur, alpha));
        // Empty text is also hidden.
        el.Visible = alpha > 0.003 && tekst.Length > 0;
        el.Update(); getekend.Add(naam);
    }

    public void Kader(string naam, double x1, double y1, double x2, double y2, Color kleur,
        double alpha = 1, int diepte = 7)
    {
        // Four 1-unit-thick rectangles named with suffixes, e.g. Kader("k",10,10,50,30) gives top
        // 10..50 x 10..11 and right 49..50 x 10..30.
        Rechthoek(naam + "_b", x1, y1, x2, y1 + 1, kleur, alpha, diepte);
        Rechthoek(naam + "_o", x1, y2 - 1, x2, y2, kleur, alpha, diepte);
        Rechthoek(naam + "_l", x1, y1, x1 + 1, y2, kleur, alpha, diepte);
        Rechthoek(naam + "_r", x2 - 1, y1, x2, y2, kleur, alpha, diepte);
    }

    /// <summary>
    /// Corners are normalised with Min and Abs, so either corner order works; the tinted pixel
    /// image is stretched to the area.
    /// </summary>
    public void Rechthoek(string naam, double x1, double y1, double x2, double y2, Color kleur,
        double alpha = 1, int diepte = 7)
        => Plaatje(naam, "pixel.png", Math.Min(x1, x2), Math.Min(y1, y2),
            Math.Abs(x2 - x1), Math.Abs(y2 - y1), kleur, alpha, diepte);

    public void Einde()
    {
        // Called after the frame's drawing; anything not drawn this frame becomes invisible but is
        // kept for reuse.
        foreach (var (naam, el) in elementen)
            if (!getekend.Contains(naam)) el.Visible = false;
        getekend.Clear();
    }
}
