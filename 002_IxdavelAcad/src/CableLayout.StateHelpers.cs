/*
 * Gathers the geometry, settings and bookkeeping helpers that the rest of CableLayout calls. The
 * geometry helpers measure routes by cumulative straight-line length, project points onto
 * polylines, and build text boxes. They then count crossings with separating-axis tests on those
 * boxes. The settings helpers read and write typed values in string dictionaries under keys built
 * from a prefix and a suffix. Most helpers take a context struct by ref and only read from it, but
 * ReverseCurveEnds, AssignRank and FlushSpanLength update that struct in place. CopiedEntityMap
 * maps stored handles to live objects once an owner has been copied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad
{
    public static partial class CableLayout
    {
        /// <summary>
        /// Matches a Cyrillic or Latin T, an optional hyphen, spaces and leading zeros, and
        /// captures the digits. The digits may be followed by a non-digit and any text. For
        /// example, "Т-007a" captures "7".
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex TRefRx =
            new(@"^(?:Т|T)-?\s*0*(\d+)(?:\D.*)?$", System.Text.RegularExpressions.RegexOptions.None);

        /// <summary>
        /// Uses the closest point on the polyline itself, not its extension, at the polyline's
        /// elevation, and drops Z.
        /// </summary>
        static Point2d ProjectToCurve(Point2d p, ref LineGeometry geometry) { var c = geometry.polyline.GetClosestPointTo(new Point3d(p.X, p.Y, geometry.polyline.Elevation), false); return new Point2d(c.X, c.Y); }
        /// <summary>
        /// Entry 0 is 0 and each later entry adds the straight distance from the previous point.
        /// For (0,0),(3,4),(3,10) this gives [0,5,11]; an empty list gives an empty array.
        /// </summary>
        internal static double[] CumulativeLengths(List<RoutePoint> pts)
        { var c = new double[pts.Count]; for (int i = 1; i < pts.Count; i++) { double dx = pts[i].X - pts[i - 1].X, dy = pts[i].Y - pts[i - 1].Y; c[i] = c[i - 1] + Math.Sqrt(dx * dx + dy * dy); } return c; }

        internal static double[] CumulativeRouteLengths(List<RoutePoint> pts)
        { var c = new double[pts.Count]; for (int i = 1; i < pts.Count; i++) { double dx = pts[i].X - pts[i - 1].X, dy = pts[i].Y - pts[i - 1].Y; c[i] = c[i - 1] + Math.Sqrt(dx * dx + dy * dy); } return c; }

        /// <summary>
        /// A hit at a line end is accepted inclusively on a run widened by NodeTolM at both ends. A
        /// hit on a segment must fall strictly inside the run after SnapMergeM is trimmed from each
        /// end.
        /// </summary>
        internal static bool IsWithinNearRun((double d, bool end) hit, (NearRun q, double from, double to, bool base_) run)
            => hit.end ? hit.d >= run.from - NodeTolM && hit.d <= run.to + NodeTolM            // конец линии: допуск узла
                     : hit.d > run.from + SnapMergeM && hit.d < run.to - SnapMergeM;         // на сегменте: строго внутри

        /// <summary>
        /// Compares X and Y separately against the tolerance, so the accepted zone is a square
        /// rather than a circle.
        /// </summary>
        static bool NodesCoincide(int oi, int ci, ref PointPairContext context)
            => Math.Abs(context.old[oi].X - context.cur[ci].X) <= context.ToleranceMeters && Math.Abs(context.old[oi].Y - context.cur[ci].Y) <= context.ToleranceMeters;
        /// <summary>
        /// Returns null when the key is missing, the text does not parse with Inv, or the value is
        /// zero or negative.
        /// </summary>
        static double? ParsePositiveDouble(string k, ref DictionaryState state) { return double.TryParse(state.Values.GetValueOrDefault(k), NumberStyles.Float, Inv, out var v) && v > 0 ? v : null; }
        static string LookupSetting(string key, ref DictionaryState state) { return state.Values.GetValueOrDefault(key) ?? ""; }
        /// <summary>
        /// Kind falls back to def when the stored kind is missing or empty. Type is empty when
        /// missing, and NominalA is null unless it is positive.
        /// </summary>
        static OneLineDevice ReadOneLineDevice(string p, string def, ref DictionaryState state)
            => new() { Kind = LookupSetting(p + StringTable.Cwk(), ref state) is var k && k.Length > 0 ? k : def,
                       Type = LookupSetting(p + StringTable.Bku(), ref state), NominalA = ParsePositiveDouble(p + StringTable.BAc(), ref state) };
        /// <summary>
        /// An empty value leaves any existing entry in place rather than clearing it.
        /// </summary>
        static void WriteText(string k, string v, ref DictionaryHolder holder)
        { if (v.Length > 0) holder.Values[k] = v; }
        // Запись необязательного размера: null/0 ⇒ «не задан».
        static void WriteNumber(string k, double? v, ref DictionaryHolder holder)
        { if (v is > 0) holder.Values[k] = v.Value.ToString(Inv); }
        /// <summary>
        /// Mirrors ReadOneLineDevice, but Kind is stored only when the device is present.
        /// </summary>
        static void WriteOneLineDevice(string p, OneLineDevice d, ref DictionaryHolder holder)
        { if (d.Present) holder.Values[p + StringTable.Cwk()] = d.Kind; WriteText(p + StringTable.Bku(), d.Type, ref holder); WriteNumber(p + StringTable.BAc(), d.NominalA, ref holder); }
        static Point3d GetPoint3dAt(int index, ref EndBinding binding) { var q = binding.polyline.GetPoint2dAt(index); return new Point3d(q.X, q.Y, 0); }
        /// <summary>
        /// Opens the polyline for write if needed, then swaps StartId and EndId so that the
        /// bindings still name the same physical ends after reversal.
        /// </summary>
        static void ReverseCurveEnds(ref EndBinding binding)
        { if (!binding.polyline.IsWriteEnabled) binding.polyline.UpgradeOpen(); binding.polyline.ReverseCurve(); (binding.StartId, binding.EndId) = (binding.EndId, binding.StartId); }

        /// <summary>
        /// Tries prefix1, prefix2 and so on, and adds the first free name to the set so that it
        /// stays reserved. With {"K1","K2"} and prefix "K" the result is "K3".
        /// </summary>
        internal static string UniqueName(HashSet<string> taken, string prefix)
        { for (int n = 1; ; n++) if (taken.Add(prefix + n)) return prefix + n; }
        /// <summary>
        /// Samples 21 evenly spaced points on a, both ends included, and requires each to lie
        /// within settings.U(2.5) of b. Points of b are not checked against a.
        /// </summary>
        static bool PolylineWithinTolerance(Polyline a, Polyline b, ref RouteMatchContext context)
        { for (int i = 0; i <= 20; i++) { var p = a.GetPointAtDist(a.Length * i / 20.0); if (b.GetClosestPointTo(p, false).DistanceTo(p) > context.settings.U(2.5)) return false; } return true; }

        /// <summary>
        /// Returns the exact value nearest to d if it is strictly closer than 0.3, otherwise d
        /// unchanged. For d=4.82 and {4.5,5}, the gap 0.32 is rejected and 5 wins with gap 0.18.
        /// </summary>
        static double SnapToExact(double d, ref ExactValues values)
        {
            double nearest = d, nearestGap = 0.3;
            foreach (double f in values.exact) if (Math.Abs(f - d) < nearestGap) { nearestGap = Math.Abs(f - d); nearest = f; }
            return nearest;
        }

        internal static CableOccupancy OccupancyOf(KlLineRecord line, double fromM, double toM, bool inPipe)
            => MakeOccupancy(line, fromM, toM, inPipe);

        internal static bool HasCablesOrReserve(TrenchSegment s) => s.CableCount > 0 || s.ReservePipes > 0;

        /// <summary>
        /// Only rows 0–3 are scanned across all columns; later rows are checked in column 0 alone.
        /// A cell whose access or match throws counts as no match.
        /// </summary>
        internal static bool TableMatchesPattern(Table t)
        {
            for (int r = 0; r < t.Rows.Count; r++)
                for (int c = 0; c < t.Columns.Count; c++)
                {
                    if (r > 3 && c > 0) break;
                    try { if (System.Text.RegularExpressions.Regex.IsMatch(t.Cells[r, c].TextString ?? "", StringTable.CwL())) return true; }
                    catch { }
                }
            return false;
        }

        /// <summary>
        /// True when the shared span is at least half the smaller LengthM, with 1e-6 slack. For
        /// 0–10 and 6–20 the overlap is 4, below 5, so the result is false; disjoint sections give
        /// a negative overlap.
        /// </summary>
        internal static bool SectionsOverlapHalf(TkSection a, TkSection b)
            => Math.Min(a.ToM, b.ToM) - Math.Max(a.FromM, b.FromM) >= 0.5 * Math.Min(a.LengthM, b.LengthM) - 1e-6;

        internal static bool SectionsOverlapHalfAlt(TkSection a, TkSection b)
            => Math.Min(a.ToM, b.ToM) - Math.Max(a.FromM, b.FromM) >= 0.5 * Math.Min(a.LengthM, b.LengthM) - 1e-6;

        /// <summary>
        /// Returns indices into context.segs, the form CountCrossedPolylines takes as its skip set.
        /// A segment is kept when it is degenerate, or when it runs nearly parallel to the tangent
        /// at the clamped distance and lies on the point's line. Nearly parallel means the unit
        /// cross product is below 0.2. Lying on the line means within s.U(0.3) of it, or touching
        /// the point on pl itself.
        /// </summary>
        static HashSet<int> CrossingSegmentIndices(Polyline pl, double at, ref CrossingContext context)
        {
            var hits = new HashSet<int>();
            var p3 = pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, at)));
            var p = new Point2d(p3.X, p3.Y);
            Vector3d der;
            // If the tangent cannot be evaluated or has zero length, nothing is marked as
            // parallel.
            try { der = pl.GetFirstDerivative(pl.GetParameterAtPoint(pl.GetClosestPointTo(p3, false))); }
            catch { return hits; }
            if (der.Length < 1e-12) return hits;
            var dir = new Vector2d(der.X, der.Y).GetNormal();
            for (int i = 0; i < context.segs.Count; i++)
            {
                var (owner, s0, s1) = context.segs[i];
                var v = s1 - s0;
                if (v.Length < 1e-12) { hits.Add(i); continue; }
                var u = v.GetNormal();
                if (Math.Abs(dir.X * u.Y - dir.Y * u.X) >= 0.2) continue;
                if (Math.Abs(u.X * (p.Y - s0.Y) - u.Y * (p.X - s0.X)) <= context.s.U(0.3)
                    || owner == pl && new LineSegment2d(s0, s1).GetDistanceTo(p) < 1e-6)
                    hits.Add(i);
            }
            return hits;
        }

        /// <summary>
        /// Counts distinct owner polylines, not segments. Once an owner is hit, its remaining
        /// segments are skipped.
        /// </summary>
        static int CountCrossedPolylines(Point2d[] box, HashSet<int> skip, ref CrossingContext context)
        {
            double minX = box.Min(p => p.X), maxX = box.Max(p => p.X);
            double minY = box.Min(p => p.Y), maxY = box.Max(p => p.Y);
            var hit = new HashSet<Polyline>();
            for (int i = 0; i < context.segs.Count; i++)
            {
                var (owner, s0, s1) = context.segs[i];
                if (skip.Contains(i) || hit.Contains(owner)) continue;
                // A cheap bounding-rectangle rejection runs before the exact intersection test.
                if (Math.Max(s0.X, s1.X) < minX || Math.Min(s0.X, s1.X) > maxX
                    || Math.Max(s0.Y, s1.Y) < minY || Math.Min(s0.Y, s1.Y) > maxY) continue;
                if (BoxIntersectsSegment(box, s0, s1)) hit.Add(owner);
            }
            return hit.Count;
        }

        /// <summary>
        /// Runs a separating-axis test that assumes box holds four rectangle corners in order.
        /// Edges 0–1 and 0–3 serve as the rectangle's axes, and the segment normal is added unless
        /// the segment is degenerate. Mere touching counts as separated.
        /// </summary>
        internal static bool BoxIntersectsSegment(Point2d[] box, Point2d a, Point2d b)
        {
            var axes = new List<Vector2d> { box[1] - box[0], box[3] - box[0] };
            var s = b - a;
            if (s.Length > 1e-12) axes.Add(new Vector2d(-s.Y, s.X));
            foreach (var ax in axes)
            {
                double lo = box.Min(p => ax.DotProduct(p.GetAsVector()));
                double hi = box.Max(p => ax.DotProduct(p.GetAsVector()));
                double pa = ax.DotProduct(a.GetAsVector()), pb = ax.DotProduct(b.GetAsVector());
                if (Math.Max(pa, pb) <= lo || hi <= Math.Min(pa, pb)) return false;
            }
            return true;
        }

        /// <summary>
        /// Estimates the rotated label rectangle around the placed text center, moved by shift
        /// (zero when omitted). Width allows 0.75·Height per character plus a 0.15·Height margin on
        /// each side; empty text counts as one character. For Height 2.5 and three characters,
        /// halfW = 2.8125 + 0.375 = 3.1875 and halfH = 1.5.
        /// </summary>
        static Point2d[] RouteBoxCorners(Polyline pl, double at, string text, [System.Runtime.InteropServices.Optional] Vector3d shift, ref CrossingContext context)
        {
            var p = pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, at)));
            double ang = TkAngle(pl, p, context.ThresholdValue, context.s);
            var c = TkPlace(pl, p, text, context.ThresholdValue, context.s, context.Height, ang) + shift;
            double halfW = 0.75 * context.Height * Math.Max(1, text.Length) / 2.0 + 0.15 * context.Height;
            double halfH = 0.6 * context.Height;
            var u = new Vector2d(Math.Cos(ang), Math.Sin(ang));
            var n = new Vector2d(-u.Y, u.X);
            var o = new Point2d(c.X, c.Y);
            // Corners run from the lower-left in the label's own frame, in the order
            // BoxIntersectsSegment and BoxesOverlap expect.
            return [o - u * halfW - n * halfH, o + u * halfW - n * halfH, o + u * halfW + n * halfH, o - u * halfW + n * halfH];
        }

        /// <summary>
        /// Separating-axis test over the edge normals of both rectangles, eight axes in all. Boxes
        /// that only touch do not overlap.
        /// </summary>
        internal static bool BoxesOverlap(Point2d[] a, Point2d[] b)
        {
            foreach (var poly in new[] { a, b })
                for (int i = 0; i < 4; i++)
                {
                    var e = poly[(i + 1) % 4] - poly[i];
                    var ax = new Vector2d(-e.Y, e.X);
                    double aMin = a.Min(p => ax.DotProduct(p.GetAsVector())), aMax = a.Max(p => ax.DotProduct(p.GetAsVector()));
                    double bMin = b.Min(p => ax.DotProduct(p.GetAsVector())), bMax = b.Max(p => ax.DotProduct(p.GetAsVector()));
                    if (aMax <= bMin || bMax <= aMin) return false;
                }
            return true;
        }

        /// <summary>
        /// Positions at or beyond the route ends snap to 0 and pl.Length. Interior positions are
        /// located on the route, divided by scale.Margin and measured along pl with DistAt.
        /// </summary>
        static double RouteDistanceToCurve(Polyline pl, IReadOnlyList<RoutePoint> route, double totalM, double atM, ref DistanceScale scale)
        {
            if (atM <= 1e-9) return 0;
            if (atM >= totalM - 1e-9) return pl.Length;
            var rp = RouteGeometry.PointAt(route, atM);
            return DistAt(pl, new Point2d(rp.X / scale.Margin, rp.Y / scale.Margin));
        }

        static bool IsNearCurve(Point2d a, ref CurveProximity proximity)
        {
            var d = proximity.Target.GetClosestPointTo(new Point3d(a.X, a.Y, proximity.Target.Elevation), false);
            return new Point2d(d.X, d.Y).GetDistanceTo(a) <= proximity.Tolerance;
        }
        /// <summary>
        /// True when c is off the curve, p is on it, and the two are no farther apart than max.
        /// </summary>
        static bool IsFreeNearbyPoint(Point2d c, Point2d p, ref CurveProximity proximity)
        => !IsNearCurve(c, ref proximity) && IsNearCurve(p, ref proximity) && c.GetDistanceTo(p) <= proximity.max;

        static string FormatMeters(double v, ref MarginHolder holder)
            => (v * holder.Margin).ToString(StringTable.tl(), Inv);

        /// <summary>
        /// Prefers the plan's record and reads from the drawing when there is no plan or the plan
        /// has no record for id.
        /// </summary>
        static KlLineRecord ReadLineRecord(Transaction tr, ObjectId id, ref LineLookup lookup)
            => lookup.plan?.Line(id) ?? ReadLine(tr, id);

        /// <summary>
        /// For an open span, adds the gap between the documented length and the straight length to
        /// extra. For 10–40 m documented as 32.5, extra grows by 2.5. When no documented length is
        /// returned, nothing is added. The span is closed either way.
        /// </summary>
        internal static void FlushSpanLength(ref ExtraLengthState state)
        { if (state.cur != null) { double length = KlProfile.DocLength(state.plan, state.cur, state.to - state.from).Item1 is double docLength ? docLength : state.to - state.from; state.extra += length - (state.to - state.from); } state.cur = null; }
        /// <summary>
        /// Gives runDays to every row not yet ranked and advances ranked, so a later call touches
        /// only rows added since.
        /// </summary>
        static void AssignRank(int runDays, ref InstallationRank rank)
        { while (rank.ranked < rank.inst.Rows.Count) rank.inst.Rows[rank.ranked++].Rank = runDays; }
        internal static bool HasOpenFeeder(FeederCandidate candidate) => candidate.Open.Any(DelegateCache.Instance.ContainsAzdMarker);

        internal static string FormatPairLabel(int cores, int section)
            => $"{cores}{StringTable.GetString343()}{section}";

        /// <summary>
        /// The parallel-count suffix is appended only when Parallel exceeds 1.
        /// </summary>
        internal static string FormatMassPick(MassPickRow r)
            => $"{r.Cores}{StringTable.GetString343()}{r.Section}" + (r.Parallel <= 1 ? "" : $"{StringTable.YV()}{r.Parallel}");

        /// <summary>
        /// Walks back through plan.Lines for at most 20 steps, which bounds cyclic chains. It stops
        /// at the line starting at tpId or when no predecessor is found.
        /// </summary>
        static KlLineRecord FollowLineChain(KlLineRecord l, ref ChainSearchState search, ref LinePlanContext planContext)
        {
            var follower = new ChainFollower { Line2 = l };
            for (int i = 0; i < 20 && follower.Line2.StartId != search.tpId; i++)
            { var previous = planContext.plan.Lines.FirstOrDefault(follower.Filter ??= follower.EndsAtLineStart);
                if (previous == null) break; follower.Line2 = previous; }
            return follower.Line2;
        }

        /// <summary>
        /// Copied is true when the owner's data names a non-empty source handle different from its
        /// own. Stored handles are then paired by index with the owner's links, up to the shorter
        /// list. A link is recorded under its stored handle when its handle changed or when it is
        /// copy-marked itself. Null, erased, invalid and foreign-database links are skipped.
        /// </summary>
        internal sealed class CopiedEntityMap
        {
            private readonly Database database;
            public bool Copied { get; }
            private readonly Dictionary<string, ObjectId> _moved = new(StringComparer.Ordinal);

            public CopiedEntityMap(Transaction tr, DBObject owner, Dictionary<string, string> data)
            {
                database = owner.Database;
                Copied = data.TryGetValue(StringTable.ami(), out var src) && src.Length > 0 && src != owner.Handle.ToString();
                if (!Copied) return;
                var handles = (data.GetValueOrDefault(StringTable.CpO()) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                var links = NzStore.ReadLinks(tr, owner);
                for (int i = 0; i < handles.Length && i < links.Count; i++)
                {
                    var id = links[i];
                    if (id.IsNull || id.IsErased || !id.IsValid || id.Database != database) continue;
                    if (HandleOf(id) != handles[i] || IsCopyMarked(tr, id)) _moved[handles[i]] = id;
                }
            }

            private static bool IsCopyMarked(Transaction tr, ObjectId id)
            {
                var data = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
                return data != null && data.TryGetValue(StringTable.ami(), out var src) && src.Length > 0 && src != HandleOf(id);
            }

            /// <summary>
            /// A copied owner resolves only through the recorded map, and unknown handles give
            /// ObjectId.Null. Any other owner looks the handle up in its database.
            /// </summary>
            public ObjectId ResolveHandle(string handle)
            {
                if (string.IsNullOrEmpty(handle)) return ObjectId.Null;
                if (Copied) return _moved.TryGetValue(handle, out var id) ? id : ObjectId.Null;
                return HandleToId(database, handle);
            }
        }

        /// <summary>
        /// Static set shared by all of CableLayout for the life of the process.
        /// </summary>
        private static class OpenDatabases
        {
            internal static readonly HashSet<Database> Dbs = new();
        }

        private sealed class SessionScope : IDisposable
        {
            /// <summary>
            /// Clears the static session plan and database, so a using block ends the session even
            /// when an exception leaves it.
            /// </summary>
            public void Dispose()
            {
                SessionPlan = null;
                SessionDb = null;
            }
        }

        /// <summary>
        /// Defaults are Rise 3.5, Auto on and no Tip.
        /// </summary>
        public sealed class LabelItem { public bool Left; public string Top = "", Bottom = "", What = ""; public double Rise = 3.5; public bool Auto = true; public string Title = ""; public Point3d? Tip; }

        /// <summary>
        /// Passes needs no Fails; Usable also needs no OwnOpen, while plain Open entries affect
        /// neither.
        /// </summary>
        public sealed class FeederCandidate
        {
            public List<string> Fails { get; } = [];
            public List<string> Open { get; } = [];
            public List<string> OwnOpen { get; } = [];
            public FeederData Feeder { get; set; } = new();
            public string Text { get; set; } = "";
            public double BreakingKa { get; set; }
            public bool Current { get; set; }
            public bool Passes => Fails.Count == 0;
            public bool Usable => Fails.Count == 0 && OwnOpen.Count == 0;
        }
        /// <summary>
        /// Same pass and usable rules as FeederCandidate, applied to one cross-section option.
        /// </summary>
        public sealed class SectionCandidate
        {
            public int Section { get; set; }
            public bool Current { get; set; }
            public string Cable { get; set; } = "";
            public double CurrentA { get; set; }
            public double? CurrentEmergencyA { get; set; }
            public double? AllowableA { get; set; }
            public double? DeltaUPercent { get; set; }
            public double? DeltaUEmergencyPercent { get; set; }
            public double? Ik1A { get; set; }
            public List<string> Fails { get; } = [];
            public List<string> Open { get; } = [];
            public List<string> OwnOpen { get; } = [];
            public bool Passes => Fails.Count == 0;
            public bool Usable => Fails.Count == 0 && OwnOpen.Count == 0;
        }

        public sealed partial class PipeRun
        {
            public KlLineRecord Line { get; set; }
            public ObjectId LineId => Line.Id;
            /// <summary>Catalogue key of the chosen pipe; empty without a choice.</summary>
            public string CatalogKey => Choice.Pipe?.Key ?? "";
            /// <summary>
            /// Zero when no pipe is chosen.
            /// </summary>
            public double OuterMm => Choice.Pipe?.OuterMm ?? 0;
            public double FromM { get; set; }
            public double ToM { get; set; }
            /// <summary>
            /// Clamped so a reversed range reads as zero length.
            /// </summary>
            public double LengthM => Math.Max(0, ToM - FromM);
            public double? ProfileLengthM { get; set; }
        }
    }
}
