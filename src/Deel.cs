using Urho;
using GDF;

namespace GDF_shockwave
{
    /// <summary>
    /// Een onderdeel van een tank met een positie die niet gelijk is aan dat van het object zelf.
    /// </summary>
    public class Deel : Instance
    {
        public Deel(uint id) : base(id) { }

        protected override void Start()
        {
            Model.DrawShadow = false;
        }

        protected override void Step()
        {
        }
    }

    /// <summary>
    /// Een blok-onderdeel van een tank, getekend met een eigen <see cref="Deel"/>.
    /// </summary>
    public class Onderdeel
    {
        public readonly Deel Deel;

        // Het blok in tank-eenheden
        public double X1, Y1, Z1, X2, Y2, Z2;

        /// <summary>
        /// Een extra draaiing van het blok rond zijn plek.
        /// </summary>
        public double ExtraHoek;

        /// <summary>Liggend in plaats van rechtop?</summary>
        public bool Liggend;

        bool onverlicht, doorzichtig;
        Urho.Color kleur = Gm.c_white;
        double alpha = 1;

        public Onderdeel(Vorm vorm, double x1, double y1, double z1, double x2, double y2, double z2,
                         string textuur = null, float herhaalX = 1, float herhaalY = 1)
        {
            Deel = (Deel)Game.CurrentRoom.InstanceCreate(Vector3.Zero, typeof(Deel));

            switch (vorm)
            {
                case Vorm.Blok: Deel.Model.SetBox(); break;
                case Vorm.Cilinder: Deel.Model.SetCylinder(); break;
                case Vorm.Bol: Deel.Model.SetSphere(); break;
                case Vorm.Kegel: Deel.Model.SetCone(); break;
            }

            Zet(x1, y1, z1, x2, y2, z2);

            if (textuur != null)
                Deel.Model.SetTexture(textuur, herhaalX, herhaalY, 0);
            else
                Deel.Model.SetColor(Gm.c_white);

            pasMateriaalToe();
        }

        // ------------------------------------------------------------------
        // afmetingen en uiterlijk
        // ------------------------------------------------------------------

        /// <summary>De afmetingen van het blok zetten.</summary>
        public void Zet(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            X1 = x1; Y1 = y1; Z1 = z1;
            X2 = x2; Y2 = y2; Z2 = z2;
        }

        public Onderdeel Kleur(Urho.Color kleur, double alpha = 1)
        {
            if (kleur == this.kleur && System.Math.Abs(alpha - this.alpha) < 0.004) return this;
            this.kleur = kleur;
            this.alpha = alpha;
            pasMateriaalToe();
            return this;
        }

        public Onderdeel Onverlicht()
        {
            onverlicht = true;
            pasMateriaalToe();
            return this;
        }

        public Onderdeel Doorzichtig()
        {
            doorzichtig = true;
            pasMateriaalToe();
            return this;
        }

        public Onderdeel Gloed(Urho.Color kleur, float sterkte)
        {
            Deel.Model.SetGlow(kleur, sterkte);
            return this;
        }

        /// <summary>Ook de binnenkant van het model tekenen.</summary>
        public Onderdeel Binnenkant()
        {
            Deel.Model.ShowInsideFaces();
            return this;
        }

        bool zichtbaar = true;

        /// <summary>
        /// Het blok wel of niet tekenen.
        /// </summary>
        public bool Zichtbaar
        {
            get { return zichtbaar; }
            set
            {
                if (value == zichtbaar) return;
                zichtbaar = value;
                Deel.gdf_Enabled = value;
            }
        }

        void pasMateriaalToe()
        {
            Urho.Color c = Gm.MetAlpha(kleur, alpha);

            GDF.Enums.Material m;
            if (alpha < 0.999 || doorzichtig) m = GDF.Enums.Material.OneSided;
            else if (onverlicht) m = GDF.Enums.Material.Brightening;
            else m = GDF.Enums.Material.OneSidedWithLight;

            Deel.Model.SetMaterial(m, c);
        }

        /// <summary>
        /// Het blok plaatsen ten opzichte van een plek (x, y, z) met hoek "hoek".
        /// </summary>
        public void Plaats(double x, double y, double z, double hoek)
        {
            hoek += ExtraHoek;
            double cosO = System.Math.Cos(hoek * System.Math.PI / 180);
            double sinO = System.Math.Sin(hoek * System.Math.PI / 180);

            double mx = (X1 + X2) / 2;
            double my = (Y1 + Y2) / 2;
            double mz = (Z1 + Z2) / 2;

            // het midden van het blok, meegedraaid met de hoek
            double wx = x + mx * cosO + my * sinO;
            double wy = y - mx * sinO + my * cosO;

            Deel.Position = Gm.NaarGdf(wx, wy, z + mz);

            double breedte = System.Math.Abs(X2 - X1);
            double diepte = System.Math.Abs(Y2 - Y1);
            double hoogte = System.Math.Abs(Z2 - Z1);

            if (Liggend)
            {
                Deel.Model.Size = new Vector3((float)(hoogte / Gm.SCHAAL),
                                              (float)(breedte / Gm.SCHAAL),
                                              (float)(diepte / Gm.SCHAAL));
                Deel.FacingDirection = new Vector3(0, Gm.Draaiing(hoek), 90);
            }
            else
            {
                Deel.Model.Size = new Vector3((float)(breedte / Gm.SCHAAL),
                                              (float)(hoogte / Gm.SCHAAL),
                                              (float)(diepte / Gm.SCHAAL));
                Deel.FacingDirection = new Vector3(0, Gm.Draaiing(hoek), 0);
            }
        }

        /// <summary>
        /// De huidige plaatsing toepassen en het blok daarna niet meer laten bijwerken.
        /// </summary>
        public void Vastzetten()
        {
            Deel.Update();
            Game.CurrentRoom.DontUpdateInstance(Deel);
        }

        /// <summary>Het blok weghalen</summary>
        public void Verwijder()
        {
            if (!Deel.IsDestroyed) Deel.Destroy(true);
        }
    }
}
