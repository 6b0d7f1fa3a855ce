// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Colors): not AutoCAD, only what the plug-in calls.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Colors
{
    /// <summary>
    /// Colors here are immutable values that hold a method plus either an index or RGB bytes. An
    /// index color gets its displayed RGB from a palette table that is computed once when the class
    /// loads. A true color reports as its index the nearest palette entry by squared RGB distance.
    /// Indexes with no palette entry (0, 256 and 257) display as white in this stub.
    /// </summary>
    public enum ColorMethod
    {
        ByLayer = 192,
        ByBlock = 193,
        ByColor = 194,
        ByAci = 195,
        ByPen = 196,
        Foreground = 197,
        LayerOff = 198,
        LayerFrozen = 199,
        None = 200,
    }

    /// <summary>An entity's or layer's color: by layer, by block, an index of the AutoCAD Color Index (ACI) or a true color.</summary>
    public sealed class Color : IEquatable<Color>
    {
        private readonly byte r, g, b;
        private readonly short index;

        private Color(ColorMethod method, short index, byte r, byte g, byte b)
        {
            ColorMethod = method; this.index = index; this.r = r; this.g = g; this.b = b;
        }

        public ColorMethod ColorMethod { get; }

        public static Color FromRgb(byte red, byte green, byte blue) => new Color(ColorMethod.ByColor, 0, red, green, blue);
        public EntityColor EntityColor => new EntityColor(this);

        /// <summary>ByAci 0 is by block and ByAci 256 by layer, as in AutoCAD.</summary>
        public static Color FromColorIndex(ColorMethod method, short colorIndex)
        {
            switch (method)
            {
                case ColorMethod.ByLayer: return new Color(ColorMethod.ByLayer, 256, 0, 0, 0);
                case ColorMethod.ByBlock: return new Color(ColorMethod.ByBlock, 0, 0, 0, 0);
                case ColorMethod.None: return new Color(ColorMethod.None, 257, 0, 0, 0);
                case ColorMethod.Foreground: return new Color(ColorMethod.Foreground, 7, 0, 0, 0);
                case ColorMethod.ByAci:
                case ColorMethod.ByPen:
                    if (colorIndex == 256) return new Color(ColorMethod.ByLayer, 256, 0, 0, 0);
                    if (colorIndex == 0) return new Color(ColorMethod.ByBlock, 0, 0, 0, 0);
                    if (colorIndex < 0 || colorIndex > 256) throw new ArgumentOutOfRangeException(nameof(colorIndex));
                    return new Color(method, colorIndex, 0, 0, 0);
                default: throw new ArgumentException("Color method not valid for an index.", nameof(method));
            }
        }

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public bool IsByColor => ColorMethod == ColorMethod.ByColor;
        public bool IsNone => ColorMethod == ColorMethod.None;

        /// <summary>The ACI: 0 by block, 256 by layer, for a true color the nearest palette index.</summary>
        public short ColorIndex => ColorMethod == ColorMethod.ByColor ? AciPalette.Nearest(r, g, b) : index;

        public byte Red => Rgb.R;
        public byte Green => Rgb.G;
        public byte Blue => Rgb.B;

        /// <summary>The displayed color (the palette color for an index).</summary>
        public System.Drawing.Color ColorValue
        {
            get { var c = Rgb; return System.Drawing.Color.FromArgb(255, c.R, c.G, c.B); }
        }

        private (byte R, byte G, byte B) Rgb
        {
            get
            {
                if (ColorMethod == ColorMethod.ByColor) return (r, g, b);
                if (index >= 1 && index <= 255) return AciPalette.Rgb(index);
                return (255, 255, 255);
            }
        }


        /// <summary>"BYLAYER", "BYBLOCK", a standard color's name, an index's number or "r,g,b".</summary>
        public string ColorNameForDisplay
        {
            get
            {
                switch (ColorMethod)
                {
                    case ColorMethod.ByLayer: return "BYLAYER";
                    case ColorMethod.ByBlock: return "BYBLOCK";
                    case ColorMethod.None: return "None";
                    case ColorMethod.ByColor: return r + "," + g + "," + b;
                    default:
                        return index >= 1 && index <= 7
                            ? new[] { "red", "yellow", "green", "cyan", "blue", "magenta", "white" }[index - 1]
                            : index.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        public bool Equals(Color other) =>
            other is not null && other.ColorMethod == ColorMethod && other.index == index && other.r == r && other.g == g && other.b == b;
        public override bool Equals(object obj) => Equals(obj as Color);
        public override int GetHashCode() => HashCode.Combine(ColorMethod, index, r, g, b);
        public override string ToString() => ColorNameForDisplay;
    }

    /// <summary>AutoCAD's standard ACI palette: 1-9 fixed, 10-249 twenty-four hues in five shades full and pale, 250-255 greys.</summary>
    internal static class AciPalette
    {
        private static readonly (byte, byte, byte)[] Table = Build();

        private static (byte, byte, byte)[] Build()
        {
            var t = new (byte, byte, byte)[256];
            t[1] = (255, 0, 0); t[2] = (255, 255, 0); t[3] = (0, 255, 0); t[4] = (0, 255, 255);
            t[5] = (0, 0, 255); t[6] = (255, 0, 255); t[7] = (255, 255, 255); t[8] = (65, 65, 65); t[9] = (128, 128, 128);
            double[] shade = { 255, 189, 129, 104, 79 };
            for (int i = 10; i < 250; i++)
            {
                int k = (i - 10) % 10;
                double v = shade[k / 2], lo = (k & 1) == 0 ? 0 : Math.Round(v * 2 / 3);
                double h = (i - 10) / 10 * 15 / 60.0; // hue in sixths of the circle
                int sector = (int)h;
                double f = h - sector, up = lo + (v - lo) * f, down = v - (v - lo) * f;
                (double R, double G, double B) c = sector switch
                {
                    0 => (v, up, lo),
                    1 => (down, v, lo),
                    2 => (lo, v, up),
                    3 => (lo, down, v),
                    4 => (up, lo, v),
                    _ => (v, lo, down),
                };
                t[i] = ((byte)Math.Round(c.R), (byte)Math.Round(c.G), (byte)Math.Round(c.B));
            }
            byte[] grey = { 51, 80, 105, 130, 190, 255 };
            for (int i = 0; i < 6; i++) t[250 + i] = (grey[i], grey[i], grey[i]);
            return t;
        }

        internal static (byte R, byte G, byte B) Rgb(int index) => Table[index];

        internal static short Nearest(byte r, byte g, byte b)
        {
            short best = 1; int bestD = int.MaxValue;
            for (short i = 1; i < 256; i++)
            {
                var (tr, tg, tb) = Table[i];
                int d = (tr - r) * (tr - r) + (tg - g) * (tg - g) + (tb - b) * (tb - b);
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }
    }
}
