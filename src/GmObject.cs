using System;
using GDF;
using Urho;

namespace GDF_shockwave
{
    /// <summary>
    /// Basis voor alle spelobjecten (het GM-object), met de
    /// eigenschappen x, y, hspeed, direction, alarm[] enz. Zo hoeft elke vertaalde
    /// regel niet anders te schrijven dan in het GM-bestand stond.
    /// </summary>
    public abstract class GmObject : Instance
    {
        // ------------------------------------------------------------------
        // positie
        // ------------------------------------------------------------------
        public double x, y, z;
        public double xprevious, yprevious;
        public double friction;

        // ------------------------------------------------------------------
        // beweging (GM: hspeed, vspeed, speed, direction - die rekenen elkaar om)
        // ------------------------------------------------------------------
        private double h, v, snelheid, richting;

        public double hspeed { get { return h; } set { h = value; naHV(); } }
        public double vspeed { get { return v; } set { v = value; naHV(); } }
        public double speed { get { return snelheid; } set { snelheid = value; naSR(); } }
        public double direction
        {
            get { return richting; }
            set
            {
                double alk = value % 360;
                if (alk < 0) alk += 360;
                richting = alk;
                naSR();
            }
        }

        private void naHV()
        {
            snelheid = Math.Sqrt(h * h + v * v);
            if (snelheid > 0) richting = Gm.point_direction(0, 0, h, v);
        }
        private void naSR()
        {
            h = Gm.lengthdir_x(snelheid, richting);
            v = Gm.lengthdir_y(snelheid, richting);
        }

        public void motion_add(double richting, double snelheid)
        {
            h += Gm.lengthdir_x(snelheid, richting);
            v += Gm.lengthdir_y(snelheid, richting);
            naHV();
        }

        // ------------------------------------------------------------------
        // uiterlijk
        // ------------------------------------------------------------------

        /// <summary>De draaiing van het beeld (GM: image_angle).</summary>
        public double image_angle;


        /// <summary>het botsvak</summary>
        public Masker masker;

        /// <summary>
        /// De twee standen waartussen we interpoleren.
        /// </summary>
        internal double tx0, ty0, tz0, tx1, ty1, tz1;

        /// <summary>
        /// De berekende tussenstand om te tekenen.
        /// </summary>
        protected double tekenX, tekenY, tekenZ;

        /// <summary>De fractie van de laatste tussenstand.</summary>
        private double tussenstand;

        // ------------------------------------------------------------------
        // alarmen
        // ------------------------------------------------------------------
        public readonly int[] alarm = { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1 };

        internal double klantT = 1.0;

        public GmObject(uint id) : base(id) { }

        public SpelRoom Room
        {
            get { return (SpelRoom)Game.CurrentRoom; }
        }

        // ================================================================
        // gdf-haakjes
        // ================================================================

        protected sealed override void Start()
        {
            Model.Delete(); // het ingebouwde blok hoort niet bij ons

            Gedrag = Room.nieuwGedrag;
            Room.nieuwGedrag = Gedrag.Rekenen;

            // De plek waar het object aangemaakt wordt, staat in de room.
            x = Room.nieuweX;
            y = Room.nieuweY;
            xprevious = x;
            yprevious = y;

            Room.Registreer(this);

            Voorbereiden();
            if (Gedrag == Gedrag.Rekenen)
                Maak();

            tx0 = tx1 = x;
            ty0 = ty1 = y;
            tz0 = tz1 = z;
        }

        protected sealed override void Step()
        {
        }

        protected virtual void Voorbereiden() { }

        // ================================================================
        // wat elk object per gebeurtenis doet
        // ================================================================

        public virtual void Maak() { }
        public virtual void BeginStap() { }
        public virtual void Alarm(int nummer) { }
        public virtual void Stap() { }
        public virtual void EindStap() { }
        public virtual void BijVernietigen() { }

        /// <summary>De botsingen die werkelijk iets doen (GM: de collision-events).</summary>
        public virtual Type[] Botsingen { get { return null; } }
        public virtual void Botsing(GmObject other) { }

        public virtual void Teken() { }

        /// <summary>
        /// De tussenstand bij een fractie t van een spelstap: t=0 de vorige
        /// stand, t=1 de laatste.
        /// </summary>
        internal void RekenTekenpositie(double t)
        {
            switch (Gedrag)
            {
                case Gedrag.Volgen:
                    // rechtstreeks gekoppeld, zonder tussenstand
                    tussenstand = 1;
                    VolgHost();
                    return;
                case Gedrag.Nabootsen:
                    t = klantT;
                    break;
                case Gedrag.Stil:
                    t = 1;
                    break;
            }

            tussenstand = t;
            tekenX = tx0 + (tx1 - tx0) * t;
            tekenY = ty0 + (ty1 - ty0) * t;
            tekenZ = tz0 + (tz1 - tz0) * t;
        }

        /// <summary>De fractie van de laatste tussenstand (0-1).</summary>
        protected double T { get { return tussenstand; } }

        /// <summary>
        /// De draaiing tussen twee standen, langs de kortste kant om.
        /// </summary>
        protected static double TussenHoek(double van, double naar, double t)
        {
            return van + Gm.Draairichting(van, naar) * t;
        }

        /// <summary>
        /// De draaiing van het beeld bij de gekozen tussenstand; bij volgen de volghoek.
        /// </summary>
        protected double TekenHoek(double van, double naar)
        {
            return Gedrag == Gedrag.Volgen ? VolgHoek : TussenHoek(van, naar, T);
        }

        // ================================================================
        // leven en dood
        // ================================================================

        bool vernietigd;
        public int NetId;
        internal int simStap;

        public void instance_destroy()
        {
            if (IsDestroyed || vernietigd) return;
            vernietigd = true;
            BijVernietigen();
            Room.Afmelden(this);
            Opruimen();
            Destroy(true);
        }

        public bool Bestaat { get { return !vernietigd && !IsDestroyed; } }

        public override void OnDestroy()
        {
            if (vernietigd) return;
            vernietigd = true;
            var room = Game.CurrentRoom as SpelRoom;
            if (room != null) room.Afmelden(this);
            Opruimen();
        }

        protected virtual void Opruimen() { }

        /// <summary>Het gedrag van dit object.</summary>
        public Gedrag Gedrag { get; internal set; }

        /// <summary>Wat de netcode van dit object verzendt.</summary>
        public virtual NetSoort NetSoort { get { return NetSoort.Geen; } }

        public virtual bool NetWegMelden { get { return true; } }

        public virtual void SchrijfAanmaak(PakketSchrijver w) { }
        public virtual void LeesAanmaak(PakketLezer r) { }

        public virtual void KlantStap() { Stap(); }

        // ================================================================
        // volgen
        // ================================================================

        protected virtual void VolgHost()
        {
            tekenX = x;
            tekenY = y;
            tekenZ = z;
        }

        protected virtual double VolgHoek { get { return 0; } }

        public void NetVernieuwd() { Room.NetVernieuwd(this); }

        internal void NetBegin(int stap)
        {
            simStap = stap;

            // Beide standen gelijk: geen tussenstand naar een oude plek.
            tx0 = tx1 = x;
            ty0 = ty1 = y;
            tz0 = tz1 = z;
            klantT = 1;
        }

        internal void NetWeg()
        {
            if (IsDestroyed || vernietigd) return;
            vernietigd = true;
            Room.Afmelden(this);
            Opruimen();
            Destroy(true);
        }

        // ================================================================
        // botsingen (GM: place_meeting / instance_nearest)
        // ================================================================

        /// <summary>
        /// GM: place_meeting(px, py, type) - botst dit object (op een andere plek)
        /// met een object van het gegeven type?
        /// </summary>
        public bool place_meeting(double px, double py, Type type)
        {
            if (masker == null) return false;

            foreach (GmObject o in Room.Objecten(type))
            {
                if (ReferenceEquals(o, this) || o.masker == null || !o.Bestaat) continue;
                if (Masker.Overlapt(masker, px, py, image_angle, o.masker, o.x, o.y, o.image_angle)) return true;
            }
            return false;
        }

        /// <summary>Botsing met een specifiek object.</summary>
        public bool Raakt(GmObject o)
        {
            if (masker == null || o.masker == null) return false;
            return Masker.Overlapt(masker, x, y, image_angle, o.masker, o.x, o.y, o.image_angle);
        }

        /// <summary>GM: distance_to_object(o).</summary>
        public double distance_to_object(GmObject o)
        {
            return Math.Max(0, Gm.point_distance(x, y, o.x, o.y) - 16.0);
        }

        /// <summary>GM: instance_nearest(x, y, objectnaam) - het dichtstbijzijnde levende object.</summary>
        public T instance_nearest<T>(double px, double py) where T : GmObject
        {
            T beste = null;
            double bestAfstand = double.MaxValue;
            foreach (GmObject o in Room.Objecten(typeof(T)))
            {
                if (!o.Bestaat) continue;
                double afstand = Gm.point_distance(px, py, o.x, o.y);
                if (afstand < bestAfstand)
                {
                    bestAfstand = afstand;
                    beste = (T)o;
                }
            }
            return beste;
        }
    }
}
