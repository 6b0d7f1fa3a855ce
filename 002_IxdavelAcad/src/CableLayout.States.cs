using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>
/// State the cable-line helpers share by reference (<c>ref</c>) between a method and the small
/// static helpers it calls: each holds only the values those helpers read.
/// </summary>
public static partial class CableLayout
{
    /// <summary>Polyline of a line whose points are projected onto it.</summary>
    private struct LineGeometry
    {
        public Polyline polyline;
    }

    /// <summary>Old and current route points compared vertex by vertex, with the match tolerance in metres.</summary>
    private struct PointPairContext
    {
        public IReadOnlyList<RoutePoint> old;
        public IReadOnlyList<RoutePoint> cur;
        public double ToleranceMeters;
    }

    /// <summary>Stored key/value data read from an object.</summary>
    private struct DictionaryState
    {
        public Dictionary<string, string> Values;
    }

    // ReadLine and WriteLine pass their data dictionary straight in.
    static double? ParsePositiveDouble(string k, Dictionary<string, string> d)
    { var state = new DictionaryState { Values = d }; return ParsePositiveDouble(k, ref state); }
    static string LookupSetting(string key, Dictionary<string, string> d)
    { var state = new DictionaryState { Values = d }; return LookupSetting(key, ref state); }
    static Ixdavel.Core.Scheme.OneLineDevice ReadOneLineDevice(string p, string def, Dictionary<string, string> d)
    { var state = new DictionaryState { Values = d }; return ReadOneLineDevice(p, def, ref state); }
    static void WriteText(string k, string v, Dictionary<string, string> d)
    { var holder = new DictionaryHolder { Values = d }; WriteText(k, v, ref holder); }
    static void WriteNumber(string k, double? v, Dictionary<string, string> d)
    { var holder = new DictionaryHolder { Values = d }; WriteNumber(k, v, ref holder); }
    static void WriteOneLineDevice(string p, Ixdavel.Core.Scheme.OneLineDevice dev, Dictionary<string, string> d)
    { var holder = new DictionaryHolder { Values = d }; WriteOneLineDevice(p, dev, ref holder); }

    /// <summary>Key/value data being written for an object.</summary>
    private struct DictionaryHolder
    {
        public Dictionary<string, string> Values;
    }

    /// <summary>A line polyline with the objects bound to its start and end.</summary>
    private struct EndBinding
    {
        public Polyline polyline;
        public ObjectId StartId;
        public ObjectId EndId;
    }

    /// <summary>Settings that give the match tolerance of two route polylines.</summary>
    private struct RouteMatchContext
    {
        public ProjectSettings settings;
    }

    /// <summary>Exact values a measured value snaps to.</summary>
    private struct ExactValues
    {
        public IEnumerable<double> exact;
    }

    /// <summary>
    /// Segments of the drawn polylines near a label, with the settings, threshold and text height
    /// the label box is placed with.
    /// </summary>
    private struct CrossingContext
    {
        public List<(Polyline, Point2d, Point2d)> segs;
        public ProjectSettings s;
        public double ThresholdValue;
        public double Height;
    }

    /// <summary>Drawing units per route metre.</summary>
    private struct DistanceScale
    {
        public double Margin;
    }

    /// <summary>A target curve with the distance that counts as on it and the largest step between points.</summary>
    private struct CurveProximity
    {
        public Polyline Target;
        public double Tolerance;
        public double max;
    }

    /// <summary>Metres per drawing unit.</summary>
    private struct MarginHolder
    {
        public double Margin;
    }

    /// <summary>Plan whose line records are used before reading a line from the drawing.</summary>
    private struct LineLookup
    {
        public KlPlan plan;
    }

    /// <summary>Open closed-crossing span and the running extra length of a line.</summary>
    internal struct ExtraLengthState
    {
        public KlPlan plan;
        public ClosedCrossing cur;
        public double from;
        public double to;
        public double extra;
    }

    /// <summary>Installation section whose rows are ranked, with the count of rows ranked so far.</summary>
    private struct InstallationRank
    {
        public InstallationInfo inst;
        public int ranked;
    }

    /// <summary>Substation a line chain is followed back to.</summary>
    private struct ChainSearchState
    {
        public ObjectId tpId;
    }

    /// <summary>Plan the line chain is searched in.</summary>
    private struct LinePlanContext
    {
        public KlPlan plan;
    }

    /// <summary>Trench centreline polyline being edited.</summary>
    private struct PolylineState
    {
        public Polyline polyline;
    }

    /// <summary>Nominal current of the apparatus being tried.</summary>
    private struct NominalHolder
    {
        public double nominal;
    }

    /// <summary>Plan and trench sections a shared span is attached to.</summary>
    private struct SectionAttachState
    {
        public KlPlan plan;
        public List<TkSection> sections;
    }

    /// <summary>Line a shared span belongs to.</summary>
    private struct LineBox
    {
        public KlLineRecord line;
    }

    // Label placement and route matching hand the shared values in one by one.
    static Point2d[] RouteBoxCorners(Polyline pl, double at, string text, Vector3d shift, ProjectSettings s, double height,
        double th, List<(Polyline, Point2d, Point2d)> segs)
    { var c = new CrossingContext { s = s, Height = height, ThresholdValue = th, segs = segs }; return RouteBoxCorners(pl, at, text, shift, ref c); }
    static HashSet<int> CrossingSegmentIndices(Polyline pl, double at, ProjectSettings s, double height, double th,
        List<(Polyline, Point2d, Point2d)> segs)
    { var c = new CrossingContext { s = s, Height = height, ThresholdValue = th, segs = segs }; return CrossingSegmentIndices(pl, at, ref c); }
    static int CountCrossedPolylines(Point2d[] box, HashSet<int> skip, ProjectSettings s, double height, double th,
        List<(Polyline, Point2d, Point2d)> segs)
    { var c = new CrossingContext { s = s, Height = height, ThresholdValue = th, segs = segs }; return CountCrossedPolylines(box, skip, ref c); }
    static double RouteDistanceToCurve(Polyline pl, IReadOnlyList<RoutePoint> route, double totalM, double atM, double mpu)
    { var c = new DistanceScale { Margin = mpu }; return RouteDistanceToCurve(pl, route, totalM, atM, ref c); }
    static bool PolylineWithinTolerance(Polyline a, Polyline b, ProjectSettings s)
    { var c = new RouteMatchContext { settings = s }; return PolylineWithinTolerance(a, b, ref c); }

    /// <summary>Vertices of a polyline in metres, each with its bulge.</summary>
    static List<(RoutePoint p, double b)> SampleVertices(Polyline pl, double mpu)
    {
        var vertices = new List<(RoutePoint p, double b)>(pl.NumberOfVertices);
        for (int i = 0; i < pl.NumberOfVertices; i++)
        {
            var point = pl.GetPoint2dAt(i);
            vertices.Add((new RoutePoint(point.X * mpu, point.Y * mpu), pl.GetBulgeAt(i)));
        }
        return vertices;
    }
}
