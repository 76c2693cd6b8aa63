// Stand-in for the Urho engine (the renderer under GDF): only the types and members Shockwave calls.
// No window: the keys come from standard input, see GDF.Game.
namespace Urho
{
    public readonly record struct Color(float R, float G, float B, float A = 1f)
    {
        public static readonly Color Black = new(0, 0, 0);
    }

    public record struct Vector2(float X, float Y);

    public record struct Vector3(float X, float Y, float Z)
    {
        public static readonly Vector3 Zero = new(0, 0, 0);
        public static readonly Vector3 One = new(1, 1, 1);

        public readonly float Length => MathF.Sqrt(X * X + Y * Y + Z * Z);
        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.X * f, a.Y * f, a.Z * f);
    }

    /// <summary>The keys by their Urho names; letters and digits carry their character code.</summary>
    public enum Key
    {
        Backspace = 8, Tab = 9, Return = 13, Esc = 27, Escape = 27, Space = 32,
        Minus = 45, Period = 46,
        N0 = 48, N1, N2, N3, N4, N5, N6, N7, N8, N9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Up = 1000, Down, Left, Right,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LShift, LeftShift = LShift, RShift, RightShift = RShift,
        LCtrl, LeftCtrl = LCtrl, RCtrl, RightCtrl = RCtrl,
        KP_0, KP_1, KP_2, KP_3, KP_4, KP_5, KP_6, KP_7, KP_8, KP_9,
        KP_Enter, KP_Period, KP_Minus,
    }

    /// <summary>
    /// The keyboard. Held keys stay down until released; a tapped key is down for one frame.
    /// </summary>
    public class Input
    {
        private readonly HashSet<Key> vast = new(), gedrukt = new();

        public bool GetKey(Key toets) => vast.Contains(toets) || gedrukt.Contains(toets);
        public bool GetKeyPress(Key toets) => gedrukt.Contains(toets);

        internal void NieuwFrame() => gedrukt.Clear();
        internal void Tik(Key toets) => gedrukt.Add(toets);
        internal void Vast(Key toets, bool omlaag)
        {
            if (omlaag && vast.Add(toets)) gedrukt.Add(toets);
            if (!omlaag) vast.Remove(toets);
        }
        internal void Leeg() { vast.Clear(); gedrukt.Clear(); }
    }
}
