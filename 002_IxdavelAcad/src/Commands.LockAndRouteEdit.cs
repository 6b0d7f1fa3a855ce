/*
 * Small holder classes capture state such as a plan, transaction, settings, a pick or a route, and
 * expose predicates and projections that the command code passes to LINQ queries, sort keys and
 * step runners. Their state sits in public fields that must be filled before any method is called;
 * nothing here sets them. LockReport runs named steps, each in its own transaction, logs every
 * outcome and collects failures. LayerLockRun supplies the sync steps for those runs and compares
 * before and after layer snapshots. RouteEditContext and the pole filters decide which poles
 * survive a route edit, where new vertices go and which supports fit a placed pole.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands {
    private sealed partial class LinePieceLabeler {
        /// <summary>
        /// Builds one line of text from the piece's from and to distances, both in the same number
        /// format, then the shared trench's shown name, or a fixed text when the piece has no
        /// shared trench.
        /// </summary>
        internal string Describe(LinePiece piece) {
            return $"{StringTable.eg()}{App.Num(piece.FromM, StringTable.qB())}{StringTable.td()}{App.Num(piece.ToM, StringTable.qB())}{StringTable.GetString53()}{(piece.Shared == null ? StringTable.Text879() : CableLayout.TrenchShown(Plan, piece.Shared.Trench))}{StringTable.eH()}";
        }
    }

    private sealed class CheckPlanScope {
        public KlPlan Plan;

        /// <summary>
        /// Joins the trench's shown name, its handle, the names of its member lines from
        /// LineNameOf, and its length in metres.
        /// </summary>
        internal string Describe(TrenchRecord trench) {
            return $"{CableLayout.TrenchShown(Plan, trench)}{StringTable.GetString53()}{CableLayout.HandleOf(trench.Id)}{StringTable.Text710()}{string.Join(StringTable.GetString223(), trench.Members.Select(LineNameOf))}{StringTable.LookupString16585()}{App.Num(trench.LengthM, StringTable.qB())}{StringTable.SU()}";
        }

        /// <summary>
        /// Returns null when the plan has no line for the id, and string.Join then writes that
        /// entry as empty.
        /// </summary>
        internal string LineNameOf(ObjectId id) {
            return Plan.Line(id)?.Name;
        }
    }

    private sealed class FreeSegmentFilter {
        public KlPlan Plan;

        /// <summary>
        /// A segment is free when it is not own, carries no cables and no reserve pipes, and at
        /// least one plan trench matches it under SegmentTrenchMatcher.
        /// </summary>
        internal bool IsFreeSegment(Ixdavel.Core.Kl.TrenchSegment trenchSegment) {
            var matcher = new SegmentTrenchMatcher { segment = trenchSegment };
            return !trenchSegment.Own && trenchSegment.CableCount == 0 && trenchSegment.ReservePipes == 0 && Plan.Trenches.Any(matcher.MatchesSegment);
        }

        /// <summary>
        /// Clear means every plan segment in the section has no cables, which also holds when no
        /// segment matches, and at least one trench in the section is undrawn.
        /// </summary>
        internal bool IsSectionClear(Ixdavel.Core.Kl.TkSection section) {
            var matcher = new SectionMatcher { Section = section };
            return Plan.Segments.Where(matcher.MatchesSection).All(DelegateCache.Instance.HasNoCables)
                && Plan.Trenches.Any(matcher.IsUndrawnInSection);
        }
    }

    private sealed class SegmentTrenchMatcher {
        public Ixdavel.Core.Kl.TrenchSegment segment;

        internal bool MatchesSegment(TrenchRecord trench) {
            // Matches on handle text rather than ObjectId, and also needs at least one member line
            // and an undrawn trench.
            return CableLayout.HandleOf(trench.Id) == segment.TrenchId && trench.Members.Count > 0 && !trench.Drawn;
        }
    }

    private sealed class ArrayMerger {
        public string[] over;

        /// <summary>
        /// Used to merge "key=value" lists: item "a=1" with over ["a=2"] gives false so the
        /// override wins, while "b=1" gives true and is kept.
        /// </summary>
        internal bool IsNotOverridden(string item) {
            var matcher = new KeyMatcher { key3 = item };
            return !over.Any(matcher.SameKeyAs);
        }
    }

    private sealed class KeyMatcher {
        public string key3;

        internal bool SameKeyAs(string overrideItem) {
            // The key is the text before the first '='; a string without '=' is all key, so "a"
            // matches "a=5".
            return overrideItem.Split('=')[0] == key3.Split('=')[0];
        }
    }

    private sealed class PropertyRow {
        public string[] ValueParts;

        internal bool ValueEquals(object value) {
            // The invariant culture keeps number formatting the same on any locale, and a null
            // value converts to an empty string before the comparison with the second part.
            return Convert.ToString(value, CultureInfo.InvariantCulture) == ValueParts[1];
        }
    }

    private sealed class PolylineDescriber {
        public Polyline Line23;

        internal string FormatVertex(int index) {
            // X, Y and bulge of one vertex, joined by the same separator; index must be a valid
            // vertex index of Line23.
            return FormatCoordinate(Line23.GetPoint2dAt(index).X) + StringTable.GetString149()
                + FormatCoordinate(Line23.GetPoint2dAt(index).Y) + StringTable.GetString149()
                + FormatCoordinate(Line23.GetBulgeAt(index));
        }
    }

    private sealed class ExtentsRangeFilter {
        public LayoutSpec part;

        internal bool WithinYRange(Entity entity) {
            var ext = entity.GeometricExtents;
            // Only Y is tested: the whole extents must fit in the band, and the bounds are
            // inclusive, so touching an edge counts as inside.
            return ext.MinPoint.Y >= part.YMin && ext.MaxPoint.Y <= part.YMax;
        }

        internal bool WithinXYRange(Entity entity) {
            var ext = entity.GeometricExtents;
            // Full containment in the rectangle, with inclusive bounds on both axes.
            return ext.MinPoint.X >= part.XMin && ext.MaxPoint.X <= part.XMax && ext.MinPoint.Y >= part.YMin && ext.MaxPoint.Y <= part.YMax;
        }

        internal bool WithinYBand(Entity entity) {
            var ext = entity.GeometricExtents;
            return ext.MinPoint.Y >= part.YMin && ext.MaxPoint.Y <= part.YMax;
        }
    }

    private sealed class ClearanceCheck {
        public double Threshold;

        internal bool IsBeyondClearance(Entity entity) {
            // True for any entity that is not a vertical line, and for vertical lines at least 0.5
            // from Threshold; with Threshold 100, x = 100.3 gives false and x = 100.5 gives true.
            return !TryGetVerticalLine(entity, out var x, out _, out _) || !(Math.Abs(x - Threshold) < 0.5);
        }
    }

    private sealed class SubstationFilter {
        public string substationId;

        internal bool MatchesId(Ixdavel.Core.Calc.SubstationResult substation) {
            return substation.Id == substationId;
        }
    }

    private sealed class ConvergeState {
        public List<KlLineRecord> lines;

        internal bool HasEarlierReserve(KlLineRecord line) {
            var matcher = new ReserveIdMatcher2 { Line25 = line };
            // Needs a reserve that is in lines, with this line's handle sorting ordinally before
            // the reserve's; for two lines that name each other, only one passes, so each pair is
            // reported once.
            return !line.ReserveId.IsNull && lines.Any(matcher.IsReserveOf)
                && string.CompareOrdinal(CableLayout.HandleOf(line.Id), CableLayout.HandleOf(line.ReserveId)) < 0;
        }

        internal string ReserveLinkName(KlLineRecord line) {
            var matcher = new ReserveTargetMatcher { Source2 = line };
            // First throws when no line in lines is the reserve target, so call this only for
            // lines that passed HasEarlierReserve.
            return line.Name + StringTable.Text775() + lines.First(matcher.IsReserveTarget).Name;
        }
    }

    private sealed class ReserveIdMatcher2 {
        public KlLineRecord Line25;

        internal bool IsReserveOf(KlLineRecord line) {
            return line.Id == Line25.ReserveId;
        }
    }

    private sealed class ReserveTargetMatcher {
        public KlLineRecord Source2;

        internal bool IsReserveTarget(KlLineRecord line) {
            return line.Id == Source2.ReserveId;
        }
    }

    private sealed class RoleContext {
        public string role;

        internal bool MatchesRole(Ixdavel.Core.Scheme.RuSource source) {
            // Drops the first four and last three characters of role: "abcdXYZefg" (length 10)
            // gives Substring(4, 3) = "XYZ". A role shorter than 7 characters makes Substring
            // throw.
            return source.Id == role.Substring(4, role.Length - 7);
        }
    }

    private sealed class NotUnderNameFilter {
        public string name;

        internal bool NotUnderName(string candidate) {
            // Rejects candidates that begin with name plus the separator text, i.e. entries below
            // name; name itself still passes. Ordinal comparison is case-sensitive.
            return !candidate.StartsWith(name + StringTable.QU(), StringComparison.Ordinal);
        }
    }

    private sealed class NameOutsidePrefixFilter {
        public string name;

        internal bool NameOutsidePrefix(string candidate) {
            return !candidate.StartsWith(name + StringTable.QU(), StringComparison.Ordinal);
        }
    }

    private sealed class LineReadableCheck {
        public Transaction transaction;

        internal bool IsLineReadable(ObjectId id) {
            // An id counts as readable when CableLayout.ReadLine returns a record within this
            // transaction.
            return CableLayout.ReadLine(transaction, id) != null;
        }
    }

    private sealed class TrenchMemberLineCheck {
        public List<ObjectId> lines;

        internal bool HasLinkedMember(TrenchRecord trench) {
            // List.Contains does a linear scan of lines for each trench member.
            return trench.Members.Any(lines.Contains);
        }
    }

    private sealed class LayingMarkSpanFilter {
        public Polyline polyline;
        public double minM;
        public double maxM;
        public List<(Point2d, double)> verts;

        internal bool IsWithinSpan(LayingMark mark) {
            // Maps both ends of the mark to distances along the polyline and keeps the mark when
            // the midpoint lies strictly inside (minM, maxM), 1e-6 in from each end; with minM 10
            // and maxM 20, a mark at 18..24 has midpoint 21 and is dropped.
            double start = CableLayout.DistAt(polyline, mark.Start);
            double end = CableLayout.DistAt(polyline, mark.End);
            double mid = (start + end) / 2d;
            return mid > minM + 1e-06 && mid < maxM - 1e-06;
        }

        internal bool IsDistinctVertex((Point2d, double) v, int index) {
            // For the indexed Where overload: the first vertex passes, and each later one passes
            // when it is more than 1e-6 from the entry just before it in verts, which collapses
            // runs of repeated points.
            return index == 0 || v.Item1.GetDistanceTo(verts[index - 1].Item1) > 1e-06;
        }
    }

    private sealed class CalcContext2 {
        public Ixdavel.Core.Lighting.Photometry common;
        public double metersPerUnit;

        internal Ixdavel.Core.Lighting.Photometry PhotometryOf(Ixdavel.Core.Lighting.LampPlace lamp) {
            // A lamp's own photometry overrides the common one when set.
            return lamp.Photo ?? common;
        }

        internal (double, double) ScaledXY(Point3d point) {
            // Scales drawing units to metres: metersPerUnit 0.001 turns (5000, 2000) into (5, 2).
            return (point.X * metersPerUnit, point.Y * metersPerUnit);
        }
    }

    private sealed class PolylineHolder3 {
        public Polyline polyline;

        internal Point3d PointAt3d(int index) {
            return polyline.GetPoint3dAt(index);
        }
    }

    private sealed class BlockReferenceHelper {
        public Transaction transaction;
        public double rotation;

        internal BlockReference ToBlockReference(ObjectId id) {
            // The direct cast throws InvalidCastException when the id is not a block reference.
            return (BlockReference)transaction.GetObject(id, OpenMode.ForRead);
        }

        internal double OriginXOffset(BlockReference br) {
            return AcadTools.DrawingMath.RelativeRotatedPoint(br.Position, Point3d.Origin, rotation).X;
        }

        internal string LabelOf(BlockReference br) {
            return GetAttributeValue(transaction, br);
        }
    }

    private sealed class TableOffsetHelper {
        public double rotation;

        internal double RoundedYOffset(Table table) {
            // Rounding to 6 decimals stops tiny floating-point differences from splitting tables
            // that share a rotated height.
            return Math.Round(AcadTools.DrawingMath.RelativeRotatedPoint(table.Position, Point3d.Origin, rotation).Y, 6);
        }

        internal double XOffset(Table table) {
            return AcadTools.DrawingMath.RelativeRotatedPoint(table.Position, Point3d.Origin, rotation).X;
        }
    }

    private sealed class LockReport {
        public StringBuilder Log;
        public Database database;
        public List<string> failures;

        /// <summary>
        /// With noTransaction the body gets null and must not use it. Otherwise the commit happens
        /// only if body returns; an exception disposes the transaction without committing, so the
        /// step's changes roll back, and the catch lets later steps still run. The success line is
        /// written after Commit, so a failing Commit is logged as a failure.
        /// </summary>
        internal void RunLogged(string step, Action<Transaction> body, bool noTransaction = false) {
            try {
                if (noTransaction) {
                    body(null);
                    Log.AppendLine($"{StringTable.mu()}{step}{StringTable.DRS()}");
                    return;
                }
                using (var tr = database.TransactionManager.StartTransaction()) {
                    body(tr);
                    tr.Commit();
                    Log.AppendLine($"{StringTable.mu()}{step}{StringTable.DRS()}");
                }
            } catch (Exception ex) {
                Log.AppendLine($"{StringTable.mu()}{step}{StringTable.DRs()}{ex}");
                failures.Add(step + StringTable.mV() + ex.Message);
            }
        }

        /// <summary>
        /// The transaction argument goes unused; the parameter only matches the
        /// Action&lt;Transaction&gt; that RunLogged expects.
        /// </summary>
        internal void EnsureBlockExists(Transaction tr) {
            Labels.EnsureBlock(database);
        }
    }

    /// <summary>
    /// The step methods read the database through Runner, so Runner must be set before any of them
    /// runs.
    /// </summary>
    private sealed class LayerLockRun {
        public ProjectSettings settings;
        public List<string> notes;
        public Dictionary<string, (bool, string)> before;
        public Dictionary<string, (bool, string)> after;
        public LockReport Runner;

        internal void SyncTopology(Transaction tr) {
            // Passes AddNote as the message callback, so topology messages end up in notes.
            Topology.SyncAll(Runner.database, settings, DelegateCache.Instance.AcceptAll4, DelegateCache.Instance.Ignore, AddNote);
        }

        internal void AddNote(string note) {
            notes.Add(note);
        }

        internal void SyncLabels(Transaction tr) {
            Labels.Sync(Runner.database, tr, settings);
        }

        internal void FixSignLabels(Transaction tr) {
            SignLabels.Fix(Runner.database, tr, settings);
        }

        internal void SyncEntities(Transaction tr) {
            // Each sync returns note strings, which are appended to notes in the order the steps
            // run.
            notes.AddRange(PoleLayout.Sync(Runner.database, tr, settings));
        }

        internal void SyncLines(Transaction tr) {
            notes.AddRange(CableLayout.Sync(Runner.database, tr, settings));
        }

        internal void SyncLabelMasks(Transaction tr) {
            LabelMasks.Sync(Runner.database, tr, settings);
        }

        internal void AddNoteText(string note) {
            notes.Add(note);
        }

        internal bool NotInBefore(string key) {
            // True for keys that had no entry in the before snapshot.
            return !before.ContainsKey(key);
        }

        internal bool NotBeforeKey(string key) {
            return !before.ContainsKey(key);
        }

        internal bool ChangedFromBefore(KeyValuePair<string, (bool, string)> x) {
            // Selects entries whose before flag was false and whose text differs in after; a key
            // missing from after is skipped.
            return !x.Value.Item1 && after.TryGetValue(x.Key, out var now) && now.Item2 != x.Value.Item2;
        }
    }

    private sealed class ExcludedNameFilter {
        public (string, string, HashSet<string>) Set;

        internal bool NotInExcludedSet(string name) {
            // A null set excludes nothing.
            return Set.Item3 == null || !Set.Item3.Contains(name);
        }
    }

    private sealed class LayerLockChecker {
        public OpenCloseTransaction transaction;
        public LayerLockRun syncState;

        /// <summary>
        /// A layer missing from the table counts as unlocked.
        /// </summary>
        internal bool IsLayerLocked(string layerName) {
            var layers = (LayerTable)transaction.GetObject(syncState.Runner.database.LayerTableId, OpenMode.ForRead);
            return layers.Has(layerName) && ((LayerTableRecord)transaction.GetObject(layers[layerName], OpenMode.ForRead)).IsLocked;
        }
    }

    private sealed class RouteEntry {
        public ObjectId routeId2;

        internal bool MatchesRoute(PoleRecord pole) {
            return pole.RouteId == routeId2;
        }
    }

    private sealed class PolylinePointReader {
        public Polyline polyline;

        internal Point2d Point2dAt(int index) {
            return polyline.GetPoint2dAt(index);
        }
    }

    private sealed class RouteLockChecker {
        public ObjectId routeId;

        internal bool HasRouteLocks(PoleRecord pole) {
            // Needs both a matching route and at least one lock.
            return pole.RouteId == routeId && pole.Locks.Count > 0;
        }
    }

    private sealed class LayoutRequest {
        public ObjectId picked;
        public Point3d pickPoint;

        internal bool IsPicked(TrenchRecord trench) {
            return trench.Id == picked;
        }

        internal bool ContainsPicked(TrenchRecord trench) {
            return trench.Members.Contains(picked);
        }
    }

    private sealed class ClosestDistanceCalculator {
        public Transaction transaction;
        public LayoutRequest Picker;

        internal double DistanceToPicked(ObjectId id) {
            // Anything that is not a polyline returns double.MaxValue, so it loses every
            // nearest-distance comparison.
            if (transaction.GetObject(id, OpenMode.ForRead) is not Polyline pl) return double.MaxValue;
            // Moves the pick point to the polyline's elevation so the distance ignores the Z gap;
            // passing false to GetClosestPointTo keeps the curve from being extended.
            var at = new Point3d(Picker.pickPoint.X, Picker.pickPoint.Y, pl.Elevation);
            return pl.GetClosestPointTo(at, false).DistanceTo(at);
        }

        internal double DistanceToTrench(TrenchRecord trench) {
            return DistanceToPicked(trench.Id);
        }
    }

    private sealed class LayoutLineMatcher {
        public Ixdavel.Core.Kl.LayoutLine Layout;

        internal bool MatchesLayoutLine(KlLineRecord line) {
            // Matches by handle text, not by ObjectId.
            return CableLayout.HandleOf(line.Id) == Layout.Id;
        }
    }

    private sealed class MarkOptionMatcher {
        public string picked;

        internal bool MatchesMark(Ixdavel.Core.Placement.MarkOption option) {
            return option.Support.Mark == picked;
        }
    }

    private sealed class PoleCapture {
        public PoleRecord pole;

        internal bool MatchesPole((PoleRecord, double) x) {
            // Compares pole Ids only and ignores the distance in the tuple.
            return x.Item1.Id == pole.Id;
        }
    }

    private sealed class MassPickRunner {
        public List<ObjectId> selected;
        public Database database;
        public ProjectSettings settings;
        public ObjectId templateId;
        public List<ObjectId> inScope;
        public List<ObjectId> all;
        public string tpName;

        internal bool IsSelected(KlLineRecord line) {
            return selected.Contains(line.Id);
        }

        internal List<CableLayout.MassPickRow> RunMassPick(CableLayout.MassPickOptions options, bool scopedOnly) {
            // scopedOnly chooses between the inScope and all id lists.
            return CableLayout.MassPick(database, settings, templateId, scopedOnly ? inScope : all, options);
        }

        internal void ShowMassPick(System.Windows.Window owner, List<CableLayout.MassPickRow> rows) {
            ExportMassPickXlsx(owner, database, tpName, rows);
        }
    }

    private sealed class LineReader2 {
        public Transaction transaction;

        internal KlLineRecord ReadLine(ObjectId id) {
            return CableLayout.ReadLine(transaction, id);
        }
    }

    private sealed class TrenchContext4 {
        public ObjectId trenchId;

        internal bool MatchesTrench(TrenchRecord trench) {
            return trench.Id == trenchId;
        }
    }

    private sealed class MisplacedVruFilter {
        public Transaction transaction;
        public ProjectSettings settings;
        public ObjectId main;
        public ObjectId poleId;

        internal bool IsMisplacedVru(VruRecord vru) {
            // Misplaced means the VRU has a pole, its meter is on a pole and is not the fixed
            // excluded value, its pole's main pole is main, but the meter pole worked out for it
            // is not poleId.
            return !vru.PoleId.IsNull && DistributionBoard.MeterOnPole(vru.Meter) && vru.Meter != StringTable.pp()
                && DistributionBoard.MainPoleOf(transaction, vru.PoleId, settings) == main
                && DistributionBoard.MeterPole(transaction, vru, settings) != poleId;
        }
    }

    private sealed class RouteEditContext {
        public ObjectId routeId;
        public Transaction transaction;
        public bool keepExisting;
        public HashSet<ObjectId> heads;
        public HashSet<ObjectId> withVru;
        public List<Ixdavel.Core.Placement.Pt> points;
        public ProjectSettings settings;
        public double metersPerUnit;
        public Polyline polyline;

        internal bool IsOtherRoute(ObjectId id) {
            return id != routeId;
        }

        internal ObjectId StartPoleOf(ObjectId id) {
            return Drawing.StartPoleOf(transaction, (Polyline)transaction.GetObject(id, OpenMode.ForRead));
        }

        /// <summary>
        /// Any one of these keeps a pole: keepExisting, a placement lock, being a head, a following
        /// section, consumers, or a VRU on it.
        /// </summary>
        internal bool ShouldKeepPole(PoleRecord pole) {
            return keepExisting || pole.PlaceLocked || heads.Contains(pole.Id)
                || pole.SectionAfter.HasValue || pole.Consumers.Count > 0 || withVru.Contains(pole.Id);
        }

        internal bool IsKept((PoleRecord, double) x) {
            return ShouldKeepPole(x.Item1);
        }

        internal bool IsMovable((PoleRecord, double) x) {
            return !ShouldKeepPole(x.Item1);
        }

        internal void InsertVertex(Ixdavel.Core.Placement.Pt point) {
            // Skips points within 0.2 of an existing vertex, then projects onto the route and
            // drops the point if the projection is more than 1.5 pole diameters away. With a 0.3
            // diameter the limit is 0.45, so 0.4 is inserted and 0.5 is not. An accepted point
            // goes right after the start vertex of its segment.
            if (Ixdavel.Core.Placement.RouteEditPlanner.NearestVertex(points, point, 0.2) >= 0) return;
            var segment = default((int, double, double));
            var projected = Ixdavel.Core.Placement.RouteEditPlanner.Project(points, point, out segment);
            if (projected.DistanceTo(point) > 1.5 * settings.PoleDiameterM) return;
            points.Insert(segment.Item1 + 1, projected);
        }

        internal void WriteVertsText(Dictionary<string, string> data) {
            // Overwrites the fixed key's entry with the current polyline's vertex text.
            data[StringTable.CKq()] = Drawing.VertsText(polyline);
        }
    }

    private sealed class NearPlacedPoleFilter {
        public Ixdavel.Core.Placement.PlacedPole placed2;
        public RouteEditContext Context;

        internal bool IsNearPlaced(PoleRecord pole) {
            // Scales the pole position by metersPerUnit and matches it within 0.2 of the placed
            // point.
            return new Ixdavel.Core.Placement.Pt(pole.Position.X * Context.metersPerUnit, pole.Position.Y * Context.metersPerUnit).DistanceTo(placed2.Point) <= 0.2;
        }

        internal int MarkMismatchCost(Ixdavel.Core.Reference.SupportInfo support) {
            // Cost 1 for a different mark and 0 for the same, so ordering by it puts same-mark
            // supports first.
            return support.Mark != placed2.Mark ? 1 : 0;
        }
    }

    private sealed class PoleChoiceState {
        public Ixdavel.Core.Reference.SupportInfo support2;
        public List<Ixdavel.Core.Reference.SupportInfo> options;
        public NearPlacedPoleFilter Placed;

        internal bool IsCompatible(Ixdavel.Core.Reference.SupportInfo option) {
            // Compatible means the same circuit count and the same post code, unless concreting is
            // required; a type code equal to one of two fixed values; and a max line angle that is
            // set and at least the placed pole's turn angle, within 1e-9. A null max angle rejects
            // the option.
            bool ok = option.Circuits == support2.Circuits && (option.PostCode == support2.PostCode || option.ConcretingRequired);
            if (ok) {
                var type = option.TypeCode;
                ok = type == StringTable.Vw() || type == StringTable.VX();
            }
            if (ok && option.MaxLineAngleDeg is int maxAngle) return maxAngle >= Placed.placed2.TurnAngleDeg - 1e-09;
            return false;
        }

        internal string DescribeOption(int index) {
            var option = options[index];
            var parts = new List<string> {
                option.Title,
                StringTable.DRT() + App.Num(option.MaxLineAngleDeg.Value, StringTable.eW()) + StringTable.ahK(),
                StringTable.DRt() + option.Post
            };
            if (option.ConcretingRequired) parts.Add(StringTable.DRU());
            if (option.CrampedConditionsOnly) parts.Add(StringTable.CYS());
            // Strut text is added only when StrutPlacement differs from the fixed default, and the
            // source always follows the joined parts.
            if (option.StrutPlacement != StringTable.pp()) parts.Add(option.StrutPlacementText);
            return string.Join(StringTable.Fc(), parts) + StringTable.FM() + option.Source;
        }
    }

    private sealed class NearPlacedPoleCheck {
        public Ixdavel.Core.Placement.PlacedPole placed3;
        public RouteEditContext routeState;

        internal bool IsNearPoint(PoleRecord pole) {
            // The same 0.2 nearness test as IsNearPlaced, using the route state's scale.
            return new Ixdavel.Core.Placement.Pt(pole.Position.X * routeState.metersPerUnit, pole.Position.Y * routeState.metersPerUnit).DistanceTo(placed3.Point) <= 0.2;
        }
    }
}
