using System;

namespace GDF_shockwave
{
    /// <summary>
    /// Het botsvak van een GameMaker-sprite, in GM-eenheden ten opzichte van de oorsprong.
    /// </summary>
    public class Masker
    {
        public readonly double Links, Boven, Rechts, Onder;

        public Masker(double links, double boven, double rechts, double onder)
        {
            Links = links; Boven = boven; Rechts = rechts; Onder = onder;
        }

        /// <summary>
        /// Het botsvak dat GameMaker van een sprite rekent: de bbox ten opzichte
        /// van de oorsprong van het plaatje.
        /// </summary>
        public static Masker VanSprite(int bboxLinks, int bboxRechts, int bboxOnder, int bboxBoven,
                                       int oorsprongX, int oorsprongY)
        {
            return new Masker(bboxLinks - oorsprongX, bboxBoven - oorsprongY,
                              bboxRechts + 1 - oorsprongX, bboxOnder + 1 - oorsprongY);
        }

        public static Masker Rechthoek(double breedte, double hoogte)
        {
            return new Masker(0, 0, breedte, hoogte);
        }

        // De sprites van de tanks.
        public static readonly Masker TankA = VanSprite(0, 31, 31, 0, 16, 16);
        public static readonly Masker TankB = VanSprite(0, 39, 27, 0, 20, 14);
        public static readonly Masker TankC = VanSprite(0, 31, 27, 0, 16, 14);
        public static readonly Masker TankD = VanSprite(0, 47, 31, 0, 24, 16);

        // De sprites van de kogels.
        public static readonly Masker Kogel = VanSprite(0, 30, 16, 14, 16, 16);
        public static readonly Masker KogelSpeciaal = VanSprite(0, 63, 35, 28, 32, 32);

        public static readonly Masker Upgrade = VanSprite(0, 7, 7, 0, 0, 0);

        public static readonly Masker Rallypoint = VanSprite(0, 127, 127, 0, 64, 64);
        public static readonly Masker Blok64 = VanSprite(0, 63, 63, 0, 0, 0);
        public static readonly Masker Blok64Midden = VanSprite(0, 63, 63, 0, 32, 32);

        /// <summary>
        /// De vier hoeken van het botsvak, om de plek (x, y) over de hoek gedraaid.
        /// </summary>
        public void Hoeken(double x, double y, double hoek, double[] px, double[] py)
        {
            double h = hoek * Math.PI / 180.0;
            double cos = Math.Cos(h), sin = Math.Sin(h);

            double[] lx = { Links, Rechts, Rechts, Links };
            double[] ly = { Boven, Boven, Onder, Onder };

            for (int i = 0; i < 4; i++)
            {
                px[i] = x + lx[i] * cos + ly[i] * sin;
                py[i] = y - lx[i] * sin + ly[i] * cos;
            }
        }

        // Hergebruikte buffers, per thread.
        [ThreadStatic] private static double[] ax, ay, bx, by;

        /// <summary>
        /// Een SAT-test op de randen van beide botsvakken, ook met gedraaide objecten.
        /// </summary>
        public static bool Overlapt(Masker a, double ax0, double ay0, double ahoek,
                                    Masker b, double bx0, double by0, double bhoek)
        {
            if (ax == null)
            {
                ax = new double[4]; ay = new double[4];
                bx = new double[4]; by = new double[4];
            }
            a.Hoeken(ax0, ay0, ahoek, ax, ay);
            b.Hoeken(bx0, by0, bhoek, bx, by);

            // Snelle test op de omhullende rechthoeken.
            if (Max(ax) < Min(bx) || Max(bx) < Min(ax) || Max(ay) < Min(by) || Max(by) < Min(ay))
                return false;

            // Recht liggende botsvakken: de omhullende rechthoeken zijn de botsvakken zelf.
            if (ahoek % 90 == 0 && bhoek % 90 == 0) return true;

            return !Scheidt(ax, ay, bx, by) && !Scheidt(bx, by, ax, ay);
        }

        /// <summary>
        /// Is er langs een rand van (px, py) een scheidende as met (qx, qy)?
        /// </summary>
        static bool Scheidt(double[] px, double[] py, double[] qx, double[] qy)
        {
            // Een rechthoek heeft maar twee unieke randrichtingen.
            for (int i = 0; i < 2; i++)
            {
                // normaal loodrecht op rand i
                double nx = -(py[i + 1] - py[i]);
                double ny = px[i + 1] - px[i];

                double pMin = double.MaxValue, pMax = double.MinValue;
                double qMin = double.MaxValue, qMax = double.MinValue;

                for (int j = 0; j < 4; j++)
                {
                    double p = px[j] * nx + py[j] * ny;
                    double q = qx[j] * nx + qy[j] * ny;
                    pMin = Math.Min(pMin, p); pMax = Math.Max(pMax, p);
                    qMin = Math.Min(qMin, q); qMax = Math.Max(qMax, q);
                }

                if (pMax < qMin || qMax < pMin) return true;
            }
            return false;
        }

        private static double Min(double[] v) { return Math.Min(Math.Min(v[0], v[1]), Math.Min(v[2], v[3])); }
        private static double Max(double[] v) { return Math.Max(Math.Max(v[0], v[1]), Math.Max(v[2], v[3])); }
    }
}
