/*
 * Holds one laying mark for a stretch of a cable route and converts it to and from one delimited
 * text line. Serialize writes twelve fixed fields (endpoints, kind, bundle count, single-layer
 * flag, pipe, tag, closed, reserve and transport) followed by up to four optional ones. Parse
 * reads the fields back by position and uses a default for any field that is missing or
 * unreadable, so lines written without the optional fields still load.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Одна пометка прокладки на отрезке трассы. Сохраняется одной строкой с
/// разделителем «|»; необязательные поля в конце опускаются.
/// </summary>
public sealed class LayingMark
{
    public Point2d Start { get; set; }
    public Point2d End { get; set; }
    public string Kind { get; set; } = StringTable.DefaultLayingKind();
    public int BundleCount { get; set; } = 1;
    public bool SingleLayer { get; set; }
    public string Pipe { get; set; } = StringTable.GetString30();
    public string Tag { get; set; } = StringTable.GetString30();
    public string Closed { get; set; } = StringTable.GetString30();
    /// <summary>
    /// Parse also falls back to -1 when this field is missing or not an integer; a leading sign is
    /// accepted, so negative values survive a round trip.
    /// </summary>
    public int Reserve { get; set; } = -1;
    public string Transport { get; set; } = StringTable.GetString30();

    public bool Street { get; set; }

    public double ManualA { get; set; }

    public bool NoSign { get; set; }

    public double? FloorC { get; set; }

    /// <summary>
    /// The optional tokens are trimmed only from the end. With Street set and nothing else, one
    /// token is left and the line has 13 fields. With only FloorC set, all four stay: the first
    /// three hold the absent marker, so FloorC keeps its position.
    /// </summary>
    public string Serialize()
    {
        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
        var token = new List<string>
        {
            Street ? StringTable.GetString13() : StringTable.GetString342(), ManualA > 0 ? ManualA.ToString(StringTable.CoordinateFormat(), ci) : StringTable.GetString342(), NoSign ? StringTable.GetString13() : StringTable.GetString342(), FloorC?.ToString(StringTable.FloorFormat(), ci) ?? StringTable.GetString342(),
        };
        while (token.Count > 0 && token[^1] == StringTable.GetString342()) token.RemoveAt(token.Count - 1);
        return string.Join(StringTable.GetString150(), new[]
        {
            Start.X.ToString(StringTable.CoordinateFormat(), ci), Start.Y.ToString(StringTable.CoordinateFormat(), ci), End.X.ToString(StringTable.CoordinateFormat(), ci), End.Y.ToString(StringTable.CoordinateFormat(), ci),
            Kind, BundleCount.ToString(ci), SingleLayer ? StringTable.GetString13() : StringTable.GetString342(), Pipe, Tag, Closed, Reserve
                .ToString(ci), Transport,
        }.Concat(token));
    }

    public static LayingMark? Parse(string text)
    {
        string[] p = text.Split('|');
        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
        // A line with fewer than five fields, or with any of the four coordinates failing
        // invariant parsing, is rejected as a whole with null.
        if (p.Length < 5 || !double.TryParse(p[0], System.Globalization.NumberStyles.Float,
                ci, out double ax) || !double.TryParse(p[1], System.Globalization.NumberStyles.Float, ci, out double ay)
            || !double.TryParse(p[2], System.Globalization.NumberStyles.Float, ci, out double bx)
            || !double.TryParse(p[3], System.Globalization.NumberStyles.Float, ci, out double by))
            return null;
        // The bundle count is read with NumberStyles.None, so a signed or zero count becomes 1. A
        // flag is true only when its field equals the marker Serialize writes for true. A ManualA
        // that does not parse or is not positive becomes 0.
        var mark = new LayingMark
        {
            Start = new Point2d(ax, ay), End = new Point2d(bx, by), Kind = Ixdavel.Core.Kl.LayingKinds.Normalize(p[4]),
            BundleCount = p.Length > 5 && int.TryParse(p[5], System.Globalization.NumberStyles.None, ci, out int n) && n > 0 ? n : 1,
            SingleLayer = p.Length > 6 && p[6] == StringTable.GetString13(), Pipe = p.Length > 7 ? p[7] : StringTable.GetString30(),
            Tag = p.Length > 8 ? p[8] : StringTable.GetString30(), Closed = p.Length > 9 ? p[9] : StringTable.GetString30(),
            Reserve = p.Length > 10 && int.TryParse(p[10], System.Globalization.NumberStyles.AllowLeadingSign, ci, out int r) ? r : -1,
            Transport = p.Length > 11 ? p[11] : StringTable.GetString30(), Street = p.Length > 12 && p[12] == StringTable.GetString13(),
            ManualA = p.Length > 13 && double.TryParse(p[13], System.Globalization.NumberStyles.Float,
                ci, out double am) && am > 0 ? am : 0, NoSign = p.Length > 14 && p[14] == StringTable.GetString13(),
        };
        // FloorC stays null when the field is absent, holds the absent marker, or does not parse.
        mark.FloorC = p.Length > 15 && p[15] != StringTable.GetString342() && double.TryParse(p[15], System.Globalization.NumberStyles.Float, ci, out double fc) ? fc : null;
        return mark;
    }
}
