using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    internal static string PoleTypeCode(PoleRecord pole)
    {
        SupportInfo supportInfo;
        // A mark missing from the reference supports gives the unknown type code instead of
        // throwing.
        if (!App.Reference.Supports.TryGetValue(pole.Mark, out supportInfo))
        {
            return StringTable.UnknownTypeCode();
        }
        return supportInfo.TypeCode;
    }

    internal static string DescribeSelection(ObjectId id)
    {
        if (!id.IsNull)
        {
            return StringTable.AssignedText();
        }
        return StringTable.EmptyValue();
    }

    internal static string ExtractSegment(string text)
    {
        // The marker token takes precedence: if it appears anywhere, only the token is returned.
        if (text.Contains(StringTable.MarkerToken()))
        {
            return StringTable.MarkerToken();
        }
        int start = text.IndexOf(StringTable.SegmentStartToken(), StringComparison.Ordinal);
        if (start < 0)
        {
            return text;
        }
        // The end token is searched from the start position. The result keeps the start token and
        // drops the end token. If no end token follows, the rest of the text is returned.
        int end = text.IndexOf(StringTable.SegmentEndToken(), start, StringComparison.Ordinal);
        if (end <= start)
        {
            return text.Substring(start);
        }
        return text.Substring(start, end - start);
    }

    internal static string ToDegreesText(double radians)
    {
        // The angle is wrapped into 0..360 before rounding. Example: -π/2 gives -90, then -90 +
        // 360 = 270, and 270 % 360 = 270.
        return ((int)Math.Round(((radians * 180.0 / 3.141592653589793) % 360.0 + 360.0) % 360.0)).ToString(CultureInfo.InvariantCulture) + StringTable.DegreeSign();
    }

    internal static Point2d[] MakeRectangle(Point2d origin, double angle, double length, double width)
    {
        // The normal is the axis turned +90°, so the corners run counterclockwise with the width
        // on the left of the direction. Example: angle 0, length 4, width 2 gives (0,0), (4,0),
        // (4,2), (0,2).
        Vector2d axis = new Vector2d(Math.Cos(angle), Math.Sin(angle));
        Vector2d normal = new Vector2d(-axis.Y, axis.X);
        return new Point2d[]
        {
            origin,
            origin + axis * length,
            origin + axis * length + normal * width,
            origin + normal * width
        };
    }

    internal static string CleanText(string text)
    {
        return Regex.Replace(text, StringTable.FormatCodePattern(), StringTable.GetString30());
    }

    // SAT по осям всех рёбер.
    internal static bool RectanglesOverlap(Point2d[] first, Point2d[] second)
    {
        foreach (Point2d[] polygon in new Point2d[][]
        {
            first,
            second
        })
        {
            // Each polygon contributes its four edge normals. These axes are not normalised, which
            // works because only the order of projections on a single axis is compared.
            for (int j = 0; j < 4; j++)
            {
                AxisProjector3 projector = new AxisProjector3();
                Vector2d edge = polygon[(j + 1) % 4] - polygon[j];
                projector.direction = new Vector2d(-edge.Y, edge.X);
                double firstMin = first.Min(new Func<Point2d, double>(projector.ProjectFirst));
                double firstMax = first.Max(new Func<Point2d, double>(projector.ProjectSecond));
                double secondMin = second.Min(new Func<Point2d, double>(projector.ProjectThird));
                double secondMax = second.Max(new Func<Point2d, double>(projector.ProjectFourth));
                // Projections that only touch, within 1E-09, count as apart on this axis.
                if (firstMax <= secondMin + 1E-09 || secondMax <= firstMin + 1E-09)
                {
                    return true;
                }
            }
        }
        return false;
    }

    internal static string NormalizeText2(string text)
    {
        return Regex.Replace(text, StringTable.Text709(), StringTable.GetString53()).Trim();
    }

    internal static string JoinSections(KlPlan plan)
    {
        return string.Join(StringTable.GetString53(), plan.Sections
            .OrderBy(new Func<TkSection, int>(DelegateCache.Instance.GetSectionDisplayNumber))
            .Select(new Func<TkSection, string>(DelegateCache.Instance.GetSectionLabelWithPin)));
    }

    /// <summary>
    /// Any exception is logged and swallowed. Callers get no signal that the action failed.
    /// </summary>
    internal static void RunSafely(Action action)
    {
        try
        {
            action.Invoke();
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.SafeRunContext(), StringTable.SafeRunTitle());
        }
    }

    internal static string JoinParts(string[] parts)
    {
        return string.Join(StringTable.CellSeparator(), parts);
    }

    internal static string GetEnvOrDefault(string name, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(name);
        // An empty variable is treated the same as an unset one.
        if (value == null || value.Length <= 0)
        {
            return fallback;
        }
        return value;
    }

    internal static Point3d ParsePoint(string text)
    {
        // This throws when there are fewer than two parts or a part is not a number. Extra parts
        // are ignored, and Z is always 0.
        string[] parts = text.Split(',', StringSplitOptions.None);
        return new Point3d(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), 0.0);
    }

    internal static Point3d? TryParsePoint(string text)
    {
        string[] parts = text.Split(',', StringSplitOptions.None);
        double x;
        double y;
        // This requires exactly two parts. NumberStyles.Float rejects thousands separators, and
        // any failure returns null instead of throwing.
        if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            return new Point3d?(new Point3d(x, y, 0.0));
        }
        return null;
    }

    internal static string EncodeHtml(string text)
    {
        return WebUtility.HtmlEncode(text);
    }

    private static double GetParamOnCurve(Point3d point, Matrix3d ucs, Curve curve)
    {
        // Passing false keeps the closest point on the curve itself rather than on its extension,
        // so GetParameterAtPoint receives a point that lies on the curve.
        Point3d pointOnCurve = curve.GetClosestPointTo(point.TransformBy(ucs), false);
        return curve.GetParameterAtPoint(pointOnCurve);
    }

    private static double GetParamOnSpline(Point3d point, Matrix3d ucs, Curve curve)
    {
        return curve.GetParameterAtPoint(curve.GetClosestPointTo(point.TransformBy(ucs), false));
    }

    internal sealed class PoleTarget
    {
        public PoleRecord Pole;
        public ObjectId RouteId;
        public Point3d At;
        public bool Middle;
        public string Caption
        {
            get
            {
                if (this.Pole == null)
                {
                    return StringTable.LookupString16304();
                }
                return StringTable.PolePrefix() + this.Pole.Number;
            }
        }
        public string Obstacle = StringTable.GetString30();
    }

    internal sealed class CandidateGroup
    {
        public bool Trench;
        public double LengthM;
        public string Name = StringTable.GetString30();
        public List<Point2d> Points = new List<Point2d>();
        public string Members = StringTable.GetString30();
    }

    internal sealed class CableSlots
    {
        public readonly List<ValueTuple<ObjectId, string, string>> Empty = new List<ValueTuple<ObjectId, string, string>>();
        public readonly List<ValueTuple<ObjectId, string, string>> Busy = new List<ValueTuple<ObjectId, string, string>>();
    }

    internal sealed class ConnectionState
    {
        public RouteKind Kind;
        public TpRecord Tp;
        public List<ValueTuple<KlLineRecord, PoleRecord, ObjectId>> Cables = new List<ValueTuple<KlLineRecord, PoleRecord, ObjectId>>();
        public string Text = StringTable.GetString30();
    }

    internal sealed class ConnectOptions
    {
        public bool Existing;
        public bool Disconnect;
        public string TpKey = StringTable.GetString30();
        public bool Air = true;
        public bool Keep = true;
        public string Place = StringTable.GetString38();
        public double GapM = 2.0;
    }

    private sealed class BendState
    {
        public KlLineRecord Line;
        public double RadiusM;
        public string Cable = StringTable.GetString30();
        public string Source = StringTable.GetString30();
        public List<RouteVertex> New = new List<RouteVertex>();
        public List<int> Done = new List<int>();
        public List<int> Tight = new List<int>();
        public List<int> InTrench = new List<int>();
    }

    internal sealed class RowEntry
    {
        public Action Apply;
        public Ui.TidyRow Row = new Ui.TidyRow();
        public List<ObjectId> Show = new List<ObjectId>();
    }

    private sealed class LayoutSpec
    {
        public bool AtRef;
        public string Symbol = StringTable.GetString30();
        public string Block = StringTable.GetString30();
        public string Mode = StringTable.LookupString16305();
        public string Ref = StringTable.GetString30();
        public string[] Base = new string[0];
        public string[] State = new string[0];
        /// <summary>
        /// The limits default to the full double range, so a spec with no bounds set does not
        /// restrict placement.
        /// </summary>
        public double YMin = double.MinValue;
        public double YMax = double.MaxValue;
        public double XMin = double.MinValue;
        public double XMax = double.MaxValue;
    }

    internal sealed class DocGroup
    {
        public bool NotesNow;
        public bool HadNotes;
        public bool NoNotes;
        public bool Legacy;
        private List<ObjectId> _hand;

        public List<ObjectId> ReadLiveParts(Transaction transaction)
        {
            // The result is cached on the first call. Later calls return that same list, ignoring
            // the transaction passed in and any change to Parts.
            return this._hand ?? (this._hand = this.Parts.Where(delegate (ObjectId id)
            {
                if (!id.IsErased)
                {
                    // A null change result counts as unchanged, so that part is left out.
                    return EntityTextHashing.HasTextChanged(transaction, transaction.GetObject(id, OpenMode.ForRead)).GetValueOrDefault();
                }
                return false;
            }).ToList<ObjectId>());
        }

        public List<Table> ReadTables(Transaction transaction)
        {
            // Unlike ReadLiveParts, this is not cached and rereads the parts on every call.
            return this.Parts
                .Where(id => !id.IsErased)
                .Select(id => transaction.GetObject(id, OpenMode.ForRead))
                .OfType<Table>()
                .ToList<Table>();
        }

        public string Key = StringTable.GetString30();
        public string Signature = StringTable.GetString30();
        public string Mode = StringTable.GetString30();
        public readonly List<ObjectId> Parts = new List<ObjectId>();
        public readonly List<ObjectId> Frames = new List<ObjectId>();
        public Dictionary<string, string> Data = new Dictionary<string, string>(StringComparer.Ordinal);
    }
}
