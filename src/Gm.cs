using System;
using Urho;
using GDF;

namespace GDF_shockwave
{
    /// <summary>
    /// Hulpfuncties die GameMaker ingebouwd had:
    /// kleuren, hoeken, wiskunde.
    /// </summary>
    public static class Gm
    {
        // GM: c_white, c_black, c_gray, c_red, c_green, c_blue, c_yellow
        public static readonly Color c_white = new Color (1, 1, 1);
        public static readonly Color c_black = new Color (0, 0, 0);
        public static readonly Color c_gray = new Color (0.5019608f, 0.5019608f, 0.5019608f, 1);
        public static readonly Color c_red = new Color (1, 0, 0);
        public static readonly Color c_green = new Color (0, 0.5019608f, 0);
        public static readonly Color c_blue = new Color (0, 0, 1);
        public static readonly Color c_yellow = new Color (1, 1, 0);
        public static readonly Color c_aqua = new Color (0, 1, 1);
        public static readonly Color c_purple = new Color (0.5019608f, 0, 0.5019608f);

        /// <summary>Schaal: GM-pixels per GDF-eenheid.</summary>
        public const double SCHAAL = 16.0;

        /// <summary>
        /// GM-lengte-eenheden → GDF-vector. Z is omhoog; GM's y wordt de negatieve diepte.
        /// </summary>
        public static Vector3 NaarGdf(double x, double y, double z)
        {
            return new Vector3((float)(x / SCHAAL), (float)(z / SCHAAL), (float)(-y / SCHAAL));
        }

        /// <summary>
        /// GM: image_angle in graden, omgezet naar GDF's draairichting.
        /// </summary>
        public static float Draaiing(double richting)
        {
            return (float)(-richting);
        }

        /// <summary>De gedeelde toevalsgenerator.</summary>
        public static readonly Random Rnd = new Random();

        /// <summary>GM: random(x) - een willekeurig decimaal getal tussen 0 en x.</summary>
        public static double random(double x)
        {
            return Rnd.NextDouble() * x;
        }

        /// <summary>GM: irandom(x) - een willekeurig geheel getal tussen 0 en x.</summary>
        public static int irandom(int x)
        {
            return Rnd.Next(x + 1);
        }

        public static T choose<T>(params T[] opties)
        {
            return opties[Rnd.Next(opties.Length)];
        }

        /// <summary>GM: degtorad(d) - graden naar radialen.</summary>
        public static double degtorad(double d)
        {
            return d * Math.PI / 180.0;
        }

        /// <summary>GM: radtodeg(r) - radialen naar graden.</summary>
        public static double radtodeg(double r)
        {
            return r * 180.0 / Math.PI;
        }

        /// <summary>GM: sin(r) - sinus van een hoek in radialen.</summary>
        public static double sin(double r)
        {
            return Math.Sin(r);
        }

        /// <summary>GM: cos(r) - cosinus van een hoek in radialen.</summary>
        public static double cos(double r)
        {
            return Math.Cos(r);
        }

        /// <summary>GM: point_distance(x1, y1, x2, y2).</summary>
        public static double point_distance(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>GM: point_direction(x1, y1, x2, y2) - graden, tegen de klok in, met "beneden" voor een positieve y.</summary>
        public static double point_direction(double x1, double y1, double x2, double y2)
        {
            double alk = radtodeg(Math.Atan2(-(y2 - y1), x2 - x1));
            if (alk < 0) alk += 360;
            return alk;
        }

        /// <summary>GM: lengthdir_x(lengte, richting).</summary>
        public static double lengthdir_x(double len, double dir)
        {
            return Math.Cos(degtorad(dir)) * len;
        }

        /// <summary>GM: lengthdir_y(lengte, richting).</summary>
        public static double lengthdir_y(double len, double dir)
        {
            return -Math.Sin(degtorad(dir)) * len;
        }

        /// <summary>
        /// De draaihoek van de huidige richting naar de doelrichting,
        /// tussen -180 en 180 graden.
        /// </summary>
        public static double Draairichting(double huidig, double doel)
        {
            while (huidig < 0) huidig += 360;
            while (huidig > 360) huidig -= 360;
            while (doel < 0) doel += 360;
            while (doel > 360) doel -= 360;

            double verschil = huidig - doel;
            bool positief = verschil >= 0;

            if (Math.Abs(verschil) < 180)
                return -verschil;
            if (!positief)
                return -360 - verschil;
            return 360 - verschil;
        }

        /// <summary>GM: power(basis, macht).</summary>
        public static double power(double a, double b)
        {
            return Math.Pow(a, b);
        }

        /// <summary>GM: div(a, b) - geheeltallige deling.</summary>
        public static int div(double a, double b)
        {
            return (int)Math.Truncate(a / b);
        }

        /// <summary>GM: make_color_rgb(r, g, b).</summary>
        public static Color make_color_rgb(int r, int g, int b)
        {
            return new Color(r / 255f, g / 255f, b / 255f, 1f);
        }

        /// <summary>Een kleur met een andere alpha.</summary>
        public static Color MetAlpha(Color c, double alpha)
        {
            return new Color(c.R, c.G, c.B, (float)Math.Max(0, Math.Min(1, alpha)));
        }
    }
}
