// Stand-in for the GDF engine's 2D elements: they keep their text, image, place and colour; nothing is drawn.
using GDF.Enums;
using Urho;

namespace GDF
{
    public abstract class gdf_Element2d
    {
        private readonly Room room;

        internal gdf_Element2d(Room room, string naam, Depth diepte) { this.room = room; Naam = naam; Diepte = diepte; }

        public string Naam { get; }
        public Depth Diepte { get; }
        public Vector2 Position;
        public Vector2 Size;
        public bool Visible = true;
        public Color Kleur = new(1, 1, 1);

        public void SetColor(Color kleur) => Kleur = kleur;
        public void Update() { }
        public void Destroy() => room.Weg(this);
    }

    public class Image2d : gdf_Element2d
    {
        internal Image2d(Room room, string naam, Depth diepte) : base(room, naam, diepte) { }

        public string Bestand;

        public void SetImage(string bestand) => Bestand = bestand;
    }

    public class Text2d : gdf_Element2d
    {
        internal Text2d(Room room, string naam, Depth diepte) : base(room, naam, diepte) { }

        public string Tekst = "", Lettertype;
        public float Grootte;
        public bool Midden;

        public string GetText() => Tekst;
        public void SetText(string tekst) => Tekst = tekst ?? "";
        public void SetFont(float grootte) => Grootte = grootte;
        public void SetFont(string lettertype, float grootte) { Lettertype = lettertype; Grootte = grootte; }
    }

    /// <summary>A text field: takes the letters, digits and spaces typed while it exists; Backspace removes one.</summary>
    public class TextInput2d : gdf_Element2d
    {
        private readonly Text2d tekst;

        internal TextInput2d(Room room, string naam, Depth diepte) : base(room, naam, diepte)
        {
            tekst = room.Text2dCreate(naam + "_tekst", "", 0, 0, 24, false, diepte);
        }

        public Color FillColor, BorderColor;
        public float BorderThickness;
        public Vector2 TextOffset;
        public int MaxChars = 100;

        public Text2d GetText2d() => tekst;
        public string GetInput() => tekst.Tekst;

        public new void Destroy()
        {
            tekst.Destroy();
            base.Destroy();
        }

        internal void Lees(Input toetsen)
        {
            bool shift = toetsen.GetKey(Key.LShift) || toetsen.GetKey(Key.RShift);
            string t = tekst.Tekst;
            for (var k = Key.A; k <= Key.Z; k++)
                if (toetsen.GetKeyPress(k)) t += shift ? char.ToUpper((char)k) : (char)k;
            for (var k = Key.N0; k <= Key.N9; k++)
                if (toetsen.GetKeyPress(k)) t += (char)k;
            if (toetsen.GetKeyPress(Key.Space)) t += ' ';
            if (toetsen.GetKeyPress(Key.Backspace) && t.Length > 0) t = t[..^1];
            tekst.Tekst = t.Length > MaxChars ? t[..MaxChars] : t;
            tekst.Position = new(Position.X + TextOffset.X, Position.Y + TextOffset.Y);
        }
    }
}
