/*
 * Maps a scalar onto a colour ramp between the shared static bounds MinAbsoluteVal and
 * MaxAbsoluteVal, which are read on every call. Values below or above that range return
 * MIN_MEMBRANE_COLOR or MAX_MEMBRANE_COLOR. A range narrower than 0.000001 returns GRIGIO.
 */
using System;
using System.Drawing;

namespace torneRio
{
    static class ColorScale
    {
        public static double MinAbsoluteVal = 0;
        public static double MaxAbsoluteVal = 0;
        public static Color MIN_MEMBRANE_COLOR;
        public static Color MAX_MEMBRANE_COLOR;
        public static Color GRIGIO;
        static double max(double a, double b)
        {
            return a > b ? a : b;
        }
        static double min(double a, double b)
        {
            return a < b ? a : b;
        }
        public static Color GetColor(double ival)
        {
            double minval = MinAbsoluteVal;
            double maxval = MaxAbsoluteVal;
            if (ival < minval)
                return MIN_MEMBRANE_COLOR;
            if (ival > maxval)
                return MAX_MEMBRANE_COLOR;
            if (Math.Abs(maxval - minval) < 0.000001)
                return GRIGIO;

            int r, g, b;
            // v0 is the position within the range, and n runs backwards from 66 at the minimum to
            // 0 at the maximum. ival = minval gives n = 66 and RGB (68, 79, 255), the midpoint
            // gives n = 33 and (73, 255, 68), and ival = maxval gives n = 0 and (255, 68, 68).
            double v0 = (ival - minval) / (maxval - minval);
            int n = 66 - (int)(max(min(1.0, v0), 0.0) * 66.0);

            if (n >= 0 && n <= 20) r = 255;
            else if (n >= 21 && n <= 33) r = 255 - 14 * (n - 20);
            else if (n >= 34 && n <= 66) r = 68;
            else if (n >= 67 && n <= 80) r = 68 + 13 * (n - 66);
            else r = 255;

            if (n >= 0 && n <= 20) g = 68 + 9 * n;
            else if (n >= 21 && n <= 50) g = 255;
            else if (n >= 51 && n <= 66) g = 255 - 11 * (n - 50);
            else g = 68;

            if (n >= 0 && n <= 33) b = 68;
            else if (n >= 34 && n <= 50) b = 68 + 11 * (n - 33);
            else if (n >= 51 && n <= 80) b = 255;
            else b = 255 - 9 * (n - 80);

            return Color.FromArgb(r, g, b);
        }
    }
}
