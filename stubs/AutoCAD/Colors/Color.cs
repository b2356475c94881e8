// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.Colors), written for this project: only
// the members the project calls, doing plain real work (index colors map to the standard palette).
using System;

namespace Autodesk.AutoCAD.Colors
{
    /// <summary>
    /// This stub defines only the by-layer, by-block, true-color and index methods, while AutoCAD's
    /// ColorMethod also has other members, such as Foreground and None.
    /// </summary>
    public enum ColorMethod
    {
        ByLayer = 192,
        ByBlock = 193,
        ByColor = 194,
        ByAci = 195,
    }

    /// <summary>An entity or layer color: by layer, by block, an index color (ACI) or a true color.</summary>
    public sealed partial class Color
    {
        private Color(ColorMethod method, short index, System.Drawing.Color value)
        {
            ColorMethod = method;
            ColorIndex = index;
            ColorValue = value;
        }

        public ColorMethod ColorMethod { get; }

        /// <summary>Index color: 0 by block, 256 by layer, 1-255 the palette.</summary>
        public short ColorIndex { get; }

        public System.Drawing.Color ColorValue { get; }

        public byte Red => ColorValue.R;
        public byte Green => ColorValue.G;
        public byte Blue => ColorValue.B;

        public string ColorNameForDisplay
        {
            get
            {
                switch (ColorMethod)
                {
                    case ColorMethod.ByLayer: return "BYLAYER";
                    case ColorMethod.ByBlock: return "BYBLOCK";
                    case ColorMethod.ByColor: return Red + "," + Green + "," + Blue;
                    default: return ColorIndex.ToString();
                }
            }
        }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorMethod == ColorMethod.ByLayer || colorIndex == 256) return new Color(ColorMethod.ByLayer, 256, System.Drawing.Color.White);
            if (colorMethod == ColorMethod.ByBlock || colorIndex == 0) return new Color(ColorMethod.ByBlock, 0, System.Drawing.Color.White);
            if (colorIndex < 0 || colorIndex > 256) throw new ArgumentOutOfRangeException(nameof(colorIndex));
            return new Color(ColorMethod.ByAci, colorIndex, Palette(colorIndex));
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(red, green, blue);
            return new Color(ColorMethod.ByColor, NearestIndex(c), c);
        }

        internal static Color FromStored(ColorMethod method, short index, int argb)
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(argb);
            if (method == ColorMethod.ByColor) return FromRgb(c.R, c.G, c.B);
            if (method == ColorMethod.ByAci) return FromColorIndex(ColorMethod.ByAci, index);
            return FromColorIndex(method, method == ColorMethod.ByBlock ? (short)0 : (short)256);
        }

        /// <summary>RGB of an index color from the standard 256-entry palette.</summary>
        private static System.Drawing.Color Palette(short i)
        {
            switch (i)
            {
                case 1: return System.Drawing.Color.FromArgb(255, 0, 0);
                case 2: return System.Drawing.Color.FromArgb(255, 255, 0);
                case 3: return System.Drawing.Color.FromArgb(0, 255, 0);
                case 4: return System.Drawing.Color.FromArgb(0, 255, 255);
                case 5: return System.Drawing.Color.FromArgb(0, 0, 255);
                case 6: return System.Drawing.Color.FromArgb(255, 0, 255);
                case 7: return System.Drawing.Color.FromArgb(255, 255, 255);
                case 8: return System.Drawing.Color.FromArgb(128, 128, 128);
                case 9: return System.Drawing.Color.FromArgb(192, 192, 192);
            }
            if (i >= 250)
            {
                int g = new[] { 51, 91, 132, 173, 214, 255 }[i - 250];
                return System.Drawing.Color.FromArgb(g, g, g);
            }
            double hue = ((i / 10) - 1) * 15.0;
            int shade = i % 10;
            double v = new[] { 1.0, 1.0, 0.65, 0.65, 0.5, 0.5, 0.3, 0.3, 0.15, 0.15 }[shade];
            double s = shade % 2 == 0 ? 1.0 : 0.5;
            return FromHsv(hue, s, v);
        }

        private static System.Drawing.Color FromHsv(double h, double s, double v)
        {
            double c = v * s, x = c * (1 - Math.Abs((h / 60) % 2 - 1)), m = v - c;
            double r, g, b;
            if (h < 60) { r = c; g = x; b = 0; }
            else if (h < 120) { r = x; g = c; b = 0; }
            else if (h < 180) { r = 0; g = c; b = x; }
            else if (h < 240) { r = 0; g = x; b = c; }
            else if (h < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return System.Drawing.Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }

        private static short NearestIndex(System.Drawing.Color c)
        {
            short best = 7;
            int bestD = int.MaxValue;
            for (short i = 1; i <= 255; i++)
            {
                System.Drawing.Color p = Palette(i);
                int d = (p.R - c.R) * (p.R - c.R) + (p.G - c.G) * (p.G - c.G) + (p.B - c.B) * (p.B - c.B);
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        public override bool Equals(object obj)
            => obj is Color c && c.ColorMethod == ColorMethod && c.ColorIndex == ColorIndex && c.ColorValue.ToArgb() == ColorValue.ToArgb();

        public override int GetHashCode() => ColorIndex ^ ColorValue.ToArgb();

        public override string ToString() => ColorNameForDisplay;
    }
}
