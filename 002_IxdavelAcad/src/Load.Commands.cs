/*
 * Static helpers on the partial Commands class for an AutoCAD plugin. They format numbers, points
 * and device labels as text, read polylines, MText and block references from a drawing Database,
 * and build consumer, installation-row and distribution-board records. They also draw a transient
 * route preview and test two quadrilaterals for overlap with a separating-axis check. Some helpers
 * open and commit their own transaction, while others read through the Transaction the caller
 * passes in, so the objects they return belong to that caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Loads;
using Obvovio.Acad;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Picks the first descriptor whose label field equals label; First throws
    /// InvalidOperationException when none matches, and if the matched entry's value is not this
    /// delegate type, the ?? branch throws with the label in the message.
    /// </summary>
    internal static Func<ObjectId, object?, string> ResolveHandler(ObjectId record, string label) =>
        PropertyHost.Describe(record).First(d => (string)d[StringTable.anR()] == label)[StringTable.ajY()] as Func<ObjectId, object?, string>
        ?? throw new InvalidOperationException(StringTable.CGR() + label + StringTable.CGr());

    /// <summary>
    /// Builds one step line from the tuple; a null ot becomes a placeholder text, and the sub and
    /// det segments are added only when non-empty.
    /// </summary>
    private static void AddStep(string label, bool collect, (int a, int b, int c, double m, double? ot, string key, string sub, string det) r, List<string> steps)
    {
        string msg = $"{label}{StringTable.CGS()}{r.a}{StringTable.CGs()}{r.b}{StringTable.CGT()}{r.c}{StringTable.CGt()}{r.m.ToString(StringTable.tl())}{StringTable.BNw()}{(r.ot == null ? StringTable.XD() : r.ot.Value.ToString(StringTable.GetString342()))}{StringTable.CGU()}{r.key}{StringTable.GK()}"
            + (r.sub.Length > 0 ? StringTable.aHY() + r.sub + StringTable.GK() : StringTable.GetString30()) + (r.det.Length > 0 ? StringTable.CGu() + r.det + StringTable.GK() : StringTable.GetString30());
        // With collect false the first step aborts the whole run; with collect true every step is
        // only recorded.
        if (!collect) throw new InvalidOperationException(StringTable.aKj() + msg);
        steps.Add(msg);
    }

    /// <summary>
    /// Total of People over all nodes; an empty node list gives 0.
    /// </summary>
    internal static int CountNodes2(Ixdavel.Core.Calc.CalcInput input) => input.Nodes.Sum(n => n.People);

    /// <summary>
    /// Shifts X by a fixed 40000, so a pole at X = 41250 gives 1250.
    /// </summary>
    internal static double GetPoleLeftOffset(PoleRecord pole) => pole.Position.X - 40000d;
    internal static string DescribePole(PoleRecord pole) => $"{pole.Number}{StringTable.vH()}{pole.Mark}{StringTable.alZ()}{App.Num(GetPoleLeftOffset(pole), StringTable.eX())}";
    /// <summary>
    /// Converts radians to degrees, then applies % 360, adds 360 and takes % 360 again to bring
    /// negative angles into [0, 360) before rounding; for example, -π/2 gives -90, then 270. The
    /// cast throws if the id is not a BlockReference.
    /// </summary>
    private static double GetPoleRotation(PoleRecord pole, Transaction tr) => Math.Round((((BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead)).Rotation * 180d / Math.PI % 360d + 360d) % 360d);
    internal static string GetPoleHandle(PoleRecord pole) => pole.Id.Handle.ToString();
    private static double GetBlockRotation(PoleRecord pole, Transaction tr) => Math.Round((((BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead)).Rotation * 180d / Math.PI % 360d + 360d) % 360d);
    /// <summary>
    /// Sums Qty only over rows whose Unit equals the given text exactly.
    /// </summary>
    private static double SumBomX(string unit, List<Ixdavel.Core.Spec.BomRow> bom) => bom.Where(x => x.Unit == unit).Sum(x => x.Qty);
    /// <summary>
    /// Rows with no MassKg count as 0, so a missing mass does not make the sum null.
    /// </summary>
    private static double SumBomY(string unit, List<Ixdavel.Core.Spec.BomRow> bom) => bom.Where(x => x.Unit == unit).Sum(x => x.MassKg ?? 0);
    internal static double GetPoleXShifted(PoleRecord pole) => pole.Position.X - 30000d;
    internal static string FormatInvariant(double v) => v.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Places a board at the pole position plus offset, links it to the pole, gives it one
    /// single-phase house consumer, and writes it through DistributionBoard.Insert. Source is set
    /// only when a heating load is given.
    /// </summary>
    private static void InsertVruWithConsumer(PoleRecord pole, Vector3d offset, string name, double? heatingKw, Database db, ProjectSettings settings, Transaction tr, BlockTableRecord ms)
    {
        var rec = new VruRecord { Position = pole.Position + offset, Name = name, PoleId = pole.Id, End = StringTable.Wn() };
        var c = App.HouseDefaults(new Consumer { Kind = ConsumerKind.House, Count = 1, Phases = 1, HeatingKw = heatingKw, Source = heatingKw.HasValue ? StringTable.adV() : StringTable.GetString30() });
        // Set after HouseDefaults runs, so whatever that call assigns, the row default ends up
        // false.
        c.RowDefault = false;
        rec.Consumers.Add(c);
        DistributionBoard.Insert(db, tr, ms, rec, settings);
    }

    /// <summary>
    /// True only when angle points the same way as baseAngle: a sine near zero allows 0 or π apart,
    /// and cos &gt; 0 excludes π. For example, with base 0, the angle 2π passes and π fails.
    /// </summary>
    private static bool IsAxisAligned(double angle, double baseAngle) => Math.Abs(Math.Sin(angle - baseAngle)) < 1e-9 && Math.Cos(angle - baseAngle) > 0;

    /// <summary>
    /// Null or empty text adds nothing; each distinct unsafe character is explained once, and the
    /// quoted text is cut to 80 characters.
    /// </summary>
    private static void AddUnsafeCharWarning(string tag, string text, List<string> list)
    { if (string.IsNullOrEmpty(text)) return;
      var bad = FontSafe.Unsafe(text).Distinct().ToList();
      if (bad.Count > 0) list.Add($"{tag}{StringTable.mV()}{string.Join(StringTable.GetString53(), bad.Select(c => FontSafe.Explain(c)))}{StringTable.mW()}{text.Substring(0, Math.Min(80, text.Length)).Replace(StringTable.GetString63(), StringTable.GetString53())}"); }

    /// <summary>
    /// Drops Z and formats with the current culture, since no culture is passed.
    /// </summary>
    internal static string FormatPoint2(Point3d p) => $"{p.X.ToString(StringTable.eY())}{StringTable.GetString149()}{p.Y.ToString(StringTable.eY())}";

    internal static double ToDegrees(double angle) => AcadTools.DrawingMath.NormalizeAngle(angle) * 180d / Math.PI;

    /// <summary>
    /// Opens its own transaction, plans the cable layout, and returns the sum of all segment
    /// lengths.
    /// </summary>
    private static double SumTrenchLength(Database db, ProjectSettings settings)
    { using var tr = db.TransactionManager.StartTransaction(); double length = CableLayout.Plan(db, tr, settings).Segments.Sum(s => s.LengthM); tr.Commit(); return length; }

    /// <summary>
    /// A null value gives a placeholder text instead of a number.
    /// </summary>
    internal static string AppendOnOffSuffix(double? v, string format = "0.#") => v.HasValue ? App.Num(v.Value, format) : StringTable.XD();

    /// <summary>Подпись прибора строки схемы: вид, тип и номинал.</summary>
    internal static string DescribeDevice(Ixdavel.Core.Scheme.OneLineDevice x) => x.Present ? $"{x.Kind}{StringTable.GN()}{x.Type}{StringTable.afu()}{AppendOnOffSuffix(x.NominalA, StringTable.eX())}{StringTable.vF()}" : StringTable.FB();
    /// <summary>
    /// The invariant culture keeps '.' as the decimal separator whatever the user's locale.
    /// </summary>
    internal static string FormatDimension(double v) => v.ToString(StringTable.eY(), CultureInfo.InvariantCulture);
    internal static string FormatOffset(double v) => v.ToString(StringTable.eY(), CultureInfo.InvariantCulture);
    internal static string FormatLevel2(double v) => v.ToString(StringTable.eY(), CultureInfo.InvariantCulture);
    internal static string FormatSpan(double v) => v.ToString(StringTable.eY(), CultureInfo.InvariantCulture);

    internal static string DescribePolylineVertices(Transaction tr, ObjectId id)
    {
        // Any object that is not a Polyline gives the GetString30 text instead of a vertex list.
        if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl) return StringTable.GetString30();
        return string.Join(StringTable.eu(), Enumerable.Range(0, pl.NumberOfVertices).Select(i => FormatPoint2(pl.GetPoint3dAt(i))));
    }

    /// <summary>
    /// Separating-axis test for two convex quadrilaterals. Each of the four edges of each shape
    /// yields a normal axis, and all points of both shapes are projected onto it. Because the check
    /// uses &lt;=, shapes that only touch count as apart: for [0,1]² and [1,2]×[0,1], on the
    /// x-normal a.Max = 1 &lt;= b.Min = 1, so the result is false. Each array needs at least four
    /// points.
    /// </summary>
    internal static bool PolygonsOverlap(Point2d[] a, Point2d[] b)
    {
        foreach (var poly in new[] { a, b }) for (int i = 0; i < 4; i++)
        {
            var v = poly[(i + 1) % 4] - poly[i];
            var axis = new Vector2d(-v.Y, v.X);
            if (a.Max(p => p.X * axis.X + p.Y * axis.Y) <= b.Min(p => p.X * axis.X + p.Y * axis.Y) ||
                b.Max(p => p.X * axis.X + p.Y * axis.Y) <= a.Min(p => p.X * axis.X + p.Y * axis.Y)) return false;
        }
        // No axis separated the projections, so the shapes overlap.
        return true;
    }

    internal static string FormatRounded(double v) => v.ToString(StringTable.eY(), CultureInfo.InvariantCulture);
    internal static string FormatPrecise(double v) => v.ToString(StringTable.eY(), CultureInfo.InvariantCulture);
    /// <summary>
    /// Same invariant formatting, but with the eW pattern instead of eY.
    /// </summary>
    internal static string FormatWithDigits(double v) => v.ToString(StringTable.eW(), CultureInfo.InvariantCulture);
    internal static string FormatTolerance(double v) => v.ToString(StringTable.eY(), CultureInfo.InvariantCulture);

    /// <summary>
    /// Walks model space, skips erased entries, and keeps MText whose NzStore kind matches. Each
    /// kept entry records its text, its Rotation in degrees and the angle of its Direction vector.
    /// </summary>
    private static string CollectMTextLabels(Database db)
    { using var tr = db.TransactionManager.StartTransaction(); var list = new List<string>();
      foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
      { if (id.IsErased) continue; if (tr.GetObject(id, OpenMode.ForRead) is MText e && NzStore.Kind(tr, e) == StringTable.aPj())
        list.Add($"{e.Text}{StringTable.CGV()}{(e.Rotation * 180 / Math.PI).ToString(StringTable.eW())}{StringTable.CGv()}{(Math.Atan2(e.Direction.Y, e.Direction.X) * 180 / Math.PI).ToString(StringTable.eW())}{StringTable.ahK()}"); }
      tr.Commit(); return string.Join(StringTable.Fc(), list); }

    /// <summary>
    /// Atan2 gives degrees in (-180, 180].
    /// </summary>
    internal static double GetVectorAngleDegrees(Vector3d v) => Math.Atan2(v.Y, v.X) * 180d / Math.PI;

    internal static Point3d MakePoint(double x, double y) => new Point3d(x, y, 0);

    private void HidePreview() => this.ShowSpanState(true);
    private void ShowPreview() => this.ShowSpanState(false);
    /// <summary>
    /// Always erases and disposes the previous transient first, so at most one preview exists;
    /// preview is passed by ref so the caller holds it for the next erase. A clear request or fewer
    /// than two points leaves preview null. Errors are logged rather than thrown.
    /// </summary>
    private static void UpdatePreview(bool clear, ref Polyline? preview, List<Point3d> pts, ProjectSettings settings)
    {
        try
        {
            var tm = Autodesk.AutoCAD.GraphicsInterface.TransientManager.CurrentTransientManager;
            if (preview != null) { tm.EraseTransient(preview, new IntegerCollection()); preview.Dispose(); preview = null; }
            if (clear || pts.Count < 2) return;
            // ColorIndex 1 is red in the AutoCAD colour index.
            preview = new Polyline { ColorIndex = 1 };
            for (int i = 0; i < pts.Count; i++)
                preview.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0, 0, 0);
            // Width is 0.4 times UnitsPerPaperMm; for example, 100 gives 40.
            preview.ConstantWidth = settings.UnitsPerPaperMm * 0.4;
            tm.AddTransient(preview, Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
        }
        catch (Exception e) { ErrorLog.Note(e, StringTable.CGW(), StringTable.aql()); }
    }

    /// <summary>
    /// Keeps only ids that open as a Polyline, in their input order.
    /// </summary>
    private static List<ObjectId> FilterValidIds(IEnumerable<ObjectId> xs, Database db)
    { using var tr = db.TransactionManager.StartTransaction(); var l = xs.Where(i => tr.GetObject(i, OpenMode.ForRead) is Polyline).ToList(); tr.Commit(); return l; }

    /// <summary>
    /// Splits at the last dot, and the prefix keeps that dot: "W1.12" gives ("W1.", 12), and "7"
    /// gives the GetString30 prefix with 7. NumberStyles.None rejects signs and spaces, so "A.",
    /// "A.b" and numbers that overflow int all give null.
    /// </summary>
    internal static (string, int)? SplitTrailingNumber(string text)
    {
        int dot = text.LastIndexOf('.');
        if (!int.TryParse(dot >= 0 ? text.Substring(dot + 1) : text, NumberStyles.None, CultureInfo.InvariantCulture, out int number)) return null;
        return (dot >= 0 ? text.Substring(0, dot + 1) : StringTable.GetString30(), number);
    }

    /// <summary>
    /// Precedence runs as follows: the pole's own phase, then the phase of a single-phase line,
    /// then the automatic assignment for three-phase lines. Only that last case sets starred and
    /// appends the marker, and starred is never reset here, so it accumulates across calls.
    /// </summary>
    private static string ResolvePhaseName(EnPoleRecord p, EnLineData line, Dictionary<ObjectId, string> auto, ref bool starred)
    {
        if (p == null) return StringTable.GetString30();
        if (p.Phase.Length > 0) return PoleLayout.PhaseName(p.Phase);
        if (!line.ThreePhase) return PoleLayout.PhaseName(line.Phase);
        if (!auto.TryGetValue(p.Id, out string? phase)) return StringTable.GetString30();
        starred = true;
        return PoleLayout.PhaseName(phase) + StringTable.ya();
    }

    internal static Ixdavel.Core.Reference.InstallationRow CreateInstallationRow(int rank, string name, string designation, string supplier, int qty, double? massKg, string note = "")
    {
        var row = new Ixdavel.Core.Reference.InstallationRow { Rank = rank, Name = name, Designation = designation, Supplier = supplier, Unit = StringTable.abr(), Qty = qty };
        // Zero, negative or null mass is stored as null.
        row.MassKg = massKg is > 0 ? massKg : null;
        row.Note = note;
        return row;
    }

    internal static string FormatDefault(double v) => App.Num(v, StringTable.GetString342());

    /// <summary>
    /// Only a positive value is wrapped in the prefix and suffix; null, zero and negative values
    /// give the GetString30 text.
    /// </summary>
    internal static string FormatPositiveOrEmpty(double? v) => v is > 0 ? StringTable.arO() + App.Num(v.Value, StringTable.eX()) + StringTable.aro() : StringTable.GetString30();

    internal static void Require(bool condition, string message)
    {
        if (!condition) throw new InvalidOperationException(message);
    }

    /// <summary>
    /// Each '\n'-separated line is parsed with the invariant culture, so "1.5\n2" gives 3.5. Empty
    /// text gives 0, but any empty line, including one after a trailing newline, makes double.Parse
    /// throw FormatException.
    /// </summary>
    internal static double SumLineValues(string text) => text.Length != 0 ? text.Split('\n', StringSplitOptions.None).Sum(s => double.Parse(s, CultureInfo.InvariantCulture)) : 0d;

    internal static string DescribeTrenchExtent(Transaction tr, TrenchRecord trench)
    {
        var pl = (Polyline)tr.GetObject(trench.Id, OpenMode.ForRead);
        // Taking Min and Max makes the range independent of the polyline's drawing direction.
        return $"{Math.Min(pl.StartPoint.X, pl.EndPoint.X).ToString(StringTable.GetString342())}{StringTable.td()}{Math.Max(pl.StartPoint.X, pl.EndPoint.X).ToString(StringTable.GetString342())}";
    }

    /// <summary>
    /// Checks only columns 1 and 3, so the row needs at least four cells.
    /// </summary>
    internal static bool HasMarkedColumns(string[] row) =>
        row[1].Contains(StringTable.CGw()) || row[1].Contains(StringTable.CGX()) || row[3].Contains(StringTable.CGw()) || row[3].Contains(StringTable.CGX());

    /// <summary>
    /// Returns the first vertex whose X lies within SameAxisM of x, or -1 if none does.
    /// </summary>
    internal static int FindVertexIndexAtX(Polyline pl, double x)
    {
        for (int i = 0; i < pl.NumberOfVertices; i++)
            if (Math.Abs(pl.GetPoint2dAt(i).X - x) < SameAxisM) return i;
        return -1;
    }

    internal static bool DoPolygonsOverlap(Point2d[] first, Point2d[] second)
    {
        foreach (var shape in new[] { first, second })
            for (int k = 0; k < 4; k++)
            {
                var edge = shape[(k + 1) % 4] - shape[k];
                var normal = new Vector2d(-edge.Y, edge.X);
                // Captures the current normal, so each edge projects onto its own axis.
                double Project(Point2d p) => p.X * normal.X + p.Y * normal.Y;
                if (first.Max(Project) <= second.Min(Project) || second.Max(Project) <= first.Min(Project)) return false;
            }
        return true;
    }

    /// <summary>
    /// Returns the first candidate whose key starts with prefix (culture-sensitive comparison) and
    /// whose Show shares at least one id; otherwise null.
    /// </summary>
    private static RowEntry? FindCandidateByPrefix(string prefix, ObjectId[] ids, List<RowEntry> candidates) =>
        candidates.FirstOrDefault(e => e.Row.Key.StartsWith(prefix) && e.Show.Any(ids.Contains));

    /// <summary>
    /// Cycles BAc → BAD → BAd → BAc; any other input restarts at BAc.
    /// </summary>
    internal static string NextPhaseLabel(string phase)
    {
        if (phase == StringTable.BAc()) return StringTable.BAD();
        if (phase == StringTable.BAD()) return StringTable.BAd();
        return StringTable.BAc();
    }

    /// <summary>
    /// A single three-phase consumer whose CosPhi is taken from CoaxialDupShare.
    /// </summary>
    internal static Consumer CreateCoaxialConsumer(double powerKw) =>
        new Consumer { Kind = ConsumerKind.Production, Name = StringTable.BJy(), Count = 1, Phases = 3, PowerKw = powerKw, CosPhi = CoaxialDupShare };

    /// <summary>
    /// The day power equals the full power.
    /// </summary>
    internal static Consumer CreateDayLoadConsumer(double powerKw) =>
        new Consumer { Kind = ConsumerKind.Public, Name = StringTable.aYP(), Count = 1, Phases = 3, PowerKw = powerKw, PowerDayKw = powerKw, CosPhi = CoaxialDupShare };

    /// <summary>
    /// Smallest number among sections that carry a cable of this line, matched by handle; returns 0
    /// when no section carries one.
    /// </summary>
    private static int FindMinSectionIndex(ObjectId lineId, KlPlan plan) =>
        plan.Sections.Where(s => s.Segments.Any(g => g.Cables.Any(c => c.LineId == CableLayout.HandleOf(lineId)))).Select(s => s.Number).DefaultIfEmpty(0).Min();
}
