// Stand-in for the GDF engine's rooms and instances: they keep what they are given and draw nothing.
using GDF.Enums;
using Urho;

namespace GDF
{
    public abstract class Room
    {
        private readonly List<Instance> instanties = new();
        private readonly HashSet<Instance> vastgezet = new();
        private readonly List<gdf_Element2d> elementen = new();
        private uint laatsteId;

        public Camera Camera { get; } = new();
        public Light Light { get; } = new();
        public Vector3 Size;
        public Color BackgroundColor;
        public bool Grid = true;
        public float UIHeight = 768;
        public float UIWidth => UIHeight * Game.Settings.ResolutionWidth / Game.Settings.ResolutionHeight;
        public double FPS => Game.Fps;

        protected virtual void Start() { }
        protected virtual void Step() { }

        public void RemoveGrid() => Grid = false;

        public Instance InstanceCreate(Vector3 position, Type type)
        {
            var i = (Instance)Activator.CreateInstance(type, ++laatsteId);
            i.Position = position;
            i.room = this;
            instanties.Add(i);
            i.Begin();
            return i;
        }

        /// <summary>The instance keeps its place and is no longer stepped.</summary>
        public void DontUpdateInstance(Instance i) => vastgezet.Add(i);

        public Image2d Image2dCreate(string naam, string bestand, float x, float y, float breedte, float hoogte, Depth diepte)
            => Voeg(new Image2d(this, naam, diepte) { Position = new(x, y), Size = new(breedte, hoogte), Bestand = bestand });

        public Text2d Text2dCreate(string naam, string tekst, float x, float y, float grootte, bool midden, Depth diepte)
            => Voeg(new Text2d(this, naam, diepte) { Position = new(x, y), Tekst = tekst, Grootte = grootte, Midden = midden });

        public TextInput2d TextInput2dCreate(string naam, float x, float y, float breedte, float hoogte, Depth diepte)
            => Voeg(new TextInput2d(this, naam, diepte) { Position = new(x, y), Size = new(breedte, hoogte) });

        /// <summary>Where a point of the world shows on the screen, in UI units (perspective of the camera).</summary>
        public Vector2 GetWorldTo2Dposition(Vector3 punt)
        {
            var v = punt - Camera.Position;
            double yaw = Camera.Rotation.Y * Math.PI / 180, pitch = Camera.Rotation.X * Math.PI / 180;
            double x1 = v.X * Math.Cos(yaw) - v.Z * Math.Sin(yaw);
            double z1 = v.X * Math.Sin(yaw) + v.Z * Math.Cos(yaw);
            double y2 = v.Y * Math.Cos(pitch) + z1 * Math.Sin(pitch);
            double z2 = -v.Y * Math.Sin(pitch) + z1 * Math.Cos(pitch);
            double f = UIHeight / 2 / Math.Tan(Camera.FieldOfView * Math.PI / 360);
            z2 = Math.Max(z2, 1e-4);
            return new((float)(UIWidth / 2 + x1 / z2 * f), (float)(UIHeight / 2 - y2 / z2 * f));
        }

        internal IReadOnlyList<Instance> Instanties => instanties;
        internal IEnumerable<Text2d> Teksten() => elementen.OfType<Text2d>();
        internal IEnumerable<Image2d> Plaatjes() => elementen.OfType<Image2d>();

        private T Voeg<T>(T e) where T : gdf_Element2d { elementen.Add(e); return e; }
        internal void Weg(gdf_Element2d e) => elementen.Remove(e);
        internal void Weg(Instance i) { instanties.Remove(i); vastgezet.Remove(i); }

        internal void Begin() => Start();

        internal void Frame()
        {
            foreach (var invoer in elementen.OfType<TextInput2d>().ToArray()) invoer.Lees(Game.Input);
            Step();
            foreach (var i in instanties.ToArray())
                if (!i.IsDestroyed && !vastgezet.Contains(i)) i.Stap();
        }

        /// <summary>The end of the room: every instance is destroyed while the room is still current.</summary>
        internal void Opruimen()
        {
            foreach (var i in instanties.ToArray()) i.Destroy(true);
            elementen.Clear();
        }
    }

    public abstract class Instance
    {
        internal Room room;

        protected Instance(uint id) { Id = id; }

        public uint Id { get; }
        public Model Model { get; } = new();
        public Vector3 Position;
        public Vector3 FacingDirection;
        public bool gdf_Enabled = true;
        public bool IsDestroyed { get; private set; }

        protected virtual void Start() { }
        protected virtual void Step() { }
        public virtual void OnDestroy() { }

        /// <summary>Applies position and model; nothing is drawn.</summary>
        public void Update() { }

        public void Destroy(bool metModel)
        {
            if (IsDestroyed) return;
            IsDestroyed = true;
            if (metModel) Model.Delete();
            room.Weg(this);
            OnDestroy();
        }

        internal void Begin() => Start();
        internal void Stap() => Step();
    }

    /// <summary>The 3D model of an instance: shape, texture and material are kept, not drawn.</summary>
    public class Model
    {
        public string Vorm = "box", Textuur;
        public Color Kleur = new(1, 1, 1), Gloed;
        public Material Materiaal;
        public bool Verwijderd, Binnenkant;
        public bool DrawShadow = true;
        public Vector3 Size = Vector3.One;

        public void Delete() => Verwijderd = true;
        public void SetBox() => Vorm = "box";
        public void SetCylinder() => Vorm = "cylinder";
        public void SetSphere() => Vorm = "sphere";
        public void SetCone() => Vorm = "cone";
        public void SetTexture(string bestand, float herhaalX, float herhaalY, int laag) => Textuur = bestand;
        public void SetColor(Color kleur) => Kleur = kleur;
        public void SetGlow(Color kleur, float sterkte) => Gloed = kleur;
        public void ShowInsideFaces() => Binnenkant = true;
        public void SetMaterial(Material materiaal, Color kleur) { Materiaal = materiaal; Kleur = kleur; }
    }

    public class Camera
    {
        public Vector3 Position, Rotation;
        public float FieldOfView = 45, ClippingNearDistance = 0.1f, ClippingFarDistance = 1000;
        public bool Vrij;

        public void SetCameraMode_Free() => Vrij = true;
    }

    public class Light
    {
        public Color Color = new(1, 1, 1);
        public Vector3 Direction;
        public float Brightness = 1, Ambient;
    }

    /// <summary>The rotation math of the engine: rotations are (pitch, yaw, roll) in degrees, +Z forward, Y up.</summary>
    public static class Methods
    {
        public static Vector3 _3D_DirectionBetweenPoints(Vector3 van, Vector3 naar)
        {
            var d = naar - van;
            double yaw = Math.Atan2(d.X, d.Z) * 180 / Math.PI;
            double pitch = -Math.Atan2(d.Y, Math.Sqrt(d.X * d.X + d.Z * d.Z)) * 180 / Math.PI;
            return new((float)pitch, (float)yaw, 0);
        }

        public static Vector3 _3D_PointInDirection(Vector3 van, Vector3 draaiing, float afstand, Vector3 extra)
        {
            double pitch = (draaiing.X + extra.X) * Math.PI / 180, yaw = (draaiing.Y + extra.Y) * Math.PI / 180;
            var richting = new Vector3((float)(Math.Sin(yaw) * Math.Cos(pitch)), (float)-Math.Sin(pitch),
                (float)(Math.Cos(yaw) * Math.Cos(pitch)));
            return van + richting * afstand;
        }
    }
}

namespace GDF.Enums
{
    public enum Depth { Dialog = 20 }

    public enum Material { OneSided, Brightening, OneSidedWithLight }
}
