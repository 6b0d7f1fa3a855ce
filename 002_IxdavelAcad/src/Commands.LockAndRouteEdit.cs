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
        internal string Describe(LinePiece my) {
            // A piece without a shared trench shows fixed text instead of a trench name.
            return $"{StringTable.eg()}{App.Num(my.FromM, StringTable.qB())}{StringTable.td()}{App.Num(my.ToM, StringTable.qB())}{StringTable.GetString53()}{(my.Shared == null ? StringTable.Text879() : CableLayout.TrenchShown(Plan, my.Shared.Trench))}{StringTable.eH()}";
        }
    }

    private sealed class CheckPlanScope {
        public KlPlan Plan;

        internal string Describe(TrenchRecord my) {
            return $"{CableLayout.TrenchShown(Plan, my)}{StringTable.GetString53()}{CableLayout.HandleOf(my.Id)}{StringTable.Text710()}{string.Join(StringTable.GetString223(), my.Members.Select(LineNameOf))}{StringTable.LookupString16585()}{App.Num(my.LengthM, StringTable.qB())}{StringTable.SU()}";
        }

        internal string LineNameOf(ObjectId my) {
            // Returns null for a line missing from the plan. string.Join then writes it as empty
            // text.
            return Plan.Line(my)?.Name;
        }
    }

    private sealed class FreeSegmentFilter {
        public KlPlan Plan;

        internal bool IsFreeSegment(Ixdavel.Core.Kl.TrenchSegment my) {
            var matcher = new SegmentTrenchMatcher { segment = my };
            // A segment is free only when it is not own, carries no cables or reserve pipes, and
            // an undrawn trench with members has its handle.
            return !my.Own && my.CableCount == 0 && my.ReservePipes == 0 && Plan.Trenches.Any(matcher.MatchesSegment);
        }

        internal bool IsSectionClear(Ixdavel.Core.Kl.TkSection my) {
            var matcher = new SectionMatcher { Section = my };
            return Plan.Segments.Where(matcher.MatchesSection).All(DelegateCache.Instance.HasNoCables)
                && Plan.Trenches.Any(matcher.IsUndrawnInSection);
        }
    }

    private sealed class SegmentTrenchMatcher {
        public Ixdavel.Core.Kl.TrenchSegment segment;

        internal bool MatchesSegment(TrenchRecord my) {
            return CableLayout.HandleOf(my.Id) == segment.TrenchId && my.Members.Count > 0 && !my.Drawn;
        }
    }

    private sealed class ArrayMerger {
        public string[] over;

        internal bool IsNotOverridden(string my) {
            var matcher = new KeyMatcher { key3 = my };
            // Keeps a base entry only when no override entry has the same key.
            return !over.Any(matcher.SameKeyAs);
        }
    }

    private sealed class KeyMatcher {
        public string key3;

        internal bool SameKeyAs(string my) {
            // Compares only the text before the first '=', so "a=1" and "a=2" share a key. A
            // string without '=' is compared whole.
            return my.Split('=')[0] == key3.Split('=')[0];
        }
    }

    private sealed class PropertyRow {
        public string[] ValueParts;

        internal bool ValueEquals(object my) {
            // ValueParts needs at least two elements, otherwise indexing throws. The invariant
            // culture makes 1.5 compare as "1.5" in any locale.
            return Convert.ToString(my, CultureInfo.InvariantCulture) == ValueParts[1];
        }
    }

    private sealed class PolylineDescriber {
        public Polyline Line23;

        internal string FormatVertex(int my) {
            // Writes X, Y and bulge of one vertex with the same separator between them.
            return FormatCoordinate(Line23.GetPoint2dAt(my).X) + StringTable.GetString149()
                + FormatCoordinate(Line23.GetPoint2dAt(my).Y) + StringTable.GetString149()
                + FormatCoordinate(Line23.GetBulgeAt(my));
        }
    }

    private sealed class ExtentsRangeFilter {
        public LayoutSpec part;

        internal bool WithinYRange(Entity my) {
            var ext = my.GeometricExtents;
            return ext.MinPoint.Y >= part.YMin && ext.MaxPoint.Y <= part.YMax;
        }

        internal bool WithinXYRange(Entity my) {
            var ext = my.GeometricExtents;
            return ext.MinPoint.X >= part.XMin && ext.MaxPoint.X <= part.XMax && ext.MinPoint.Y >= part.YMin && ext.MaxPoint.Y <= part.YMax;
        }

        internal bool WithinYBand(Entity my) {
            var ext = my.GeometricExtents;
            return ext.MinPoint.Y >= part.YMin && ext.MaxPoint.Y <= part.YMax;
        }
    }

    private sealed class ClearanceCheck {
        public double Threshold;

        internal bool IsBeyondClearance(Entity my) {
            // Anything that is not a vertical line counts as beyond clearance. With Threshold 100,
            // a line at x 100.3 is not beyond, and one at 100.5 is.
            return !TryGetVerticalLine(my, out var x, out _, out _) || !(Math.Abs(x - Threshold) < 0.5);
        }
    }

    private sealed class SubstationFilter {
        public string substationId;

        internal bool MatchesId(Ixdavel.Core.Calc.SubstationResult my) {
            return my.Id == substationId;
        }
    }

    private sealed class ConvergeState {
        public List<KlLineRecord> lines;

        internal bool HasEarlierReserve(KlLineRecord my) {
            var matcher = new ReserveIdMatcher2 { Line25 = my };
            // Passes only when the reserve line is in lines and this line's handle sorts before
            // the reserve's handle by ordinal comparison. If two lines name each other as reserve,
            // only one of the pair passes.
            return !my.ReserveId.IsNull && lines.Any(matcher.IsReserveOf)
                && string.CompareOrdinal(CableLayout.HandleOf(my.Id), CableLayout.HandleOf(my.ReserveId)) < 0;
        }

        internal string ReserveLinkName(KlLineRecord my) {
            var matcher = new ReserveTargetMatcher { Source2 = my };
            // Expects the reserve line to be in lines. First throws InvalidOperationException when
            // it is not.
            return my.Name + StringTable.Text775() + lines.First(matcher.IsReserveTarget).Name;
        }
    }

    private sealed class ReserveIdMatcher2 {
        public KlLineRecord Line25;

        internal bool IsReserveOf(KlLineRecord my) {
            return my.Id == Line25.ReserveId;
        }
    }

    private sealed class ReserveTargetMatcher {
        public KlLineRecord Source2;

        internal bool IsReserveTarget(KlLineRecord my) {
            return my.Id == Source2.ReserveId;
        }
    }

    private sealed class RoleContext {
        public string role;

        internal bool MatchesRole(Ixdavel.Core.Scheme.RuSource my) {
            // Drops the first four characters and the last three of role. A role of length 10
            // yields the three characters at index 4 to 6. A role shorter than 7 characters makes
            // Substring throw ArgumentOutOfRangeException.
            return my.Id == role.Substring(4, role.Length - 7);
        }
    }

    private sealed class NotUnderNameFilter {
        public string name;

        internal bool NotUnderName(string my) {
            return !my.StartsWith(name + StringTable.QU(), StringComparison.Ordinal);
        }
    }

    private sealed class NameOutsidePrefixFilter {
        public string name;

        internal bool NameOutsidePrefix(string my) {
            return !my.StartsWith(name + StringTable.QU(), StringComparison.Ordinal);
        }
    }

    private sealed class LineReadableCheck {
        public Transaction transaction;

        internal bool IsLineReadable(ObjectId my) {
            return CableLayout.ReadLine(transaction, my) != null;
        }
    }

    private sealed class TrenchMemberLineCheck {
        public List<ObjectId> lines;

        internal bool HasLinkedMember(TrenchRecord my) {
            return my.Members.Any(lines.Contains);
        }
    }

    private sealed class LayingMarkSpanFilter {
        public Polyline polyline;
        public double minM;
        public double maxM;
        public List<(Point2d, double)> verts;

        internal bool IsWithinSpan(LayingMark my) {
            double start = CableLayout.DistAt(polyline, my.Start);
            double end = CableLayout.DistAt(polyline, my.End);
            double mid = (start + end) / 2d;
            // Strict bounds with a 1e-6 margin exclude marks centred on an end. A mark from 10 to
            // 20 has mid 15 and is rejected when maxM is 15.
            return mid > minM + 1e-06 && mid < maxM - 1e-06;
        }

        internal bool IsDistinctVertex((Point2d, double) v, int my) {
            // The first vertex is always kept. A later one is dropped when it lies within 1e-6 of
            // the preceding entry in verts.
            return my == 0 || v.Item1.GetDistanceTo(verts[my - 1].Item1) > 1e-06;
        }
    }

    private sealed class CalcContext2 {
        public Ixdavel.Core.Lighting.Photometry common;
        public double metersPerUnit;

        internal Ixdavel.Core.Lighting.Photometry PhotometryOf(Ixdavel.Core.Lighting.LampPlace my) {
            // A lamp's own photometry overrides the common one.
            return my.Photo ?? common;
        }

        internal (double, double) ScaledXY(Point3d my) {
            // Converts drawing units to metres.
            return (my.X * metersPerUnit, my.Y * metersPerUnit);
        }
    }

    private sealed class PolylineHolder3 {
        public Polyline polyline;

        internal Point3d PointAt3d(int my) {
            return polyline.GetPoint3dAt(my);
        }
    }

    private sealed class BlockReferenceHelper {
        public Transaction transaction;
        public double rotation;

        internal BlockReference ToBlockReference(ObjectId my) {
            return (BlockReference)transaction.GetObject(my, OpenMode.ForRead);
        }

        internal double OriginXOffset(BlockReference my) {
            return AcadTools.DrawingMath.RelativeRotatedPoint(my.Position, Point3d.Origin, rotation).X;
        }

        internal string LabelOf(BlockReference my) {
            return GetAttributeValue(transaction, my);
        }
    }

    private sealed class TableOffsetHelper {
        public double rotation;

        internal double RoundedYOffset(Table my) {
            // Rounding to 6 decimals lets tables on the same rotated row compare equal despite
            // floating-point noise.
            return Math.Round(AcadTools.DrawingMath.RelativeRotatedPoint(my.Position, Point3d.Origin, rotation).Y, 6);
        }

        internal double XOffset(Table my) {
            return AcadTools.DrawingMath.RelativeRotatedPoint(my.Position, Point3d.Origin, rotation).X;
        }
    }

    private sealed class LockReport {
        public StringBuilder Log;
        public Database database;
        public List<string> failures;

        /// <summary>
        /// Exceptions are caught and recorded, so one failing step never stops the steps after it.
        /// With noTransaction the body receives null and must not touch the transaction.
        /// </summary>
        internal void RunLogged(string step, Action<Transaction> body, bool noTransaction = false) {
            try {
                if (noTransaction) {
                    body(null);
                    Log.AppendLine($"{StringTable.mu()}{step}{StringTable.DRS()}");
                    return;
                }
                // Success is logged only after Commit returns. If the body or Commit throws,
                // disposing the uncommitted transaction rolls its changes back.
                using (var tr = database.TransactionManager.StartTransaction()) {
                    body(tr);
                    tr.Commit();
                    Log.AppendLine($"{StringTable.mu()}{step}{StringTable.DRS()}");
                }
            } catch (Exception ex) {
                // The log keeps the full exception text, while failures keeps only step and
                // message for a short summary.
                Log.AppendLine($"{StringTable.mu()}{step}{StringTable.DRs()}{ex}");
                failures.Add(step + StringTable.mV() + ex.Message);
            }
        }

        internal void EnsureBlockExists(Transaction my) {
            Labels.EnsureBlock(database);
        }
    }

    private sealed class LayerLockRun {
        public ProjectSettings settings;
        public List<string> notes;
        public Dictionary<string, (bool, string)> before;
        public Dictionary<string, (bool, string)> after;
        public LockReport Runner;

        internal void SyncTopology(Transaction my) {
            Topology.SyncAll(Runner.database, settings, DelegateCache.Instance.AcceptAll4, DelegateCache.Instance.Ignore, AddNote);
        }

        internal void AddNote(string my) {
            notes.Add(my);
        }

        internal void SyncLabels(Transaction my) {
            Labels.Sync(Runner.database, my, settings);
        }

        internal void FixSignLabels(Transaction my) {
            SignLabels.Fix(Runner.database, my, settings);
        }

        internal void SyncEntities(Transaction my) {
            notes.AddRange(PoleLayout.Sync(Runner.database, my, settings));
        }

        internal void SyncLines(Transaction my) {
            notes.AddRange(CableLayout.Sync(Runner.database, my, settings));
        }

        internal void SyncLabelMasks(Transaction my) {
            LabelMasks.Sync(Runner.database, my, settings);
        }

        internal void AddNoteText(string my) {
            notes.Add(my);
        }

        internal bool NotInBefore(string my) {
            return !before.ContainsKey(my);
        }

        internal bool NotBeforeKey(string my) {
            return !before.ContainsKey(my);
        }

        internal bool ChangedFromBefore(KeyValuePair<string, (bool, string)> x) {
            // Picks entries whose flag was false before, that still exist afterwards, and whose
            // text changed. Keys missing from after are skipped.
            return !x.Value.Item1 && after.TryGetValue(x.Key, out var now) && now.Item2 != x.Value.Item2;
        }
    }

    private sealed class ExcludedNameFilter {
        public (string, string, HashSet<string>) Set;

        internal bool NotInExcludedSet(string my) {
            // A null set excludes nothing.
            return Set.Item3 == null || !Set.Item3.Contains(my);
        }
    }

    private sealed class LayerLockChecker {
        public OpenCloseTransaction transaction;
        public LayerLockRun syncState;

        internal bool IsLayerLocked(string my) {
            var layers = (LayerTable)transaction.GetObject(syncState.Runner.database.LayerTableId, OpenMode.ForRead);
            // The Has check must come first, because the LayerTable indexer throws for a name that
            // is not in the table.
            return layers.Has(my) && ((LayerTableRecord)transaction.GetObject(layers[my], OpenMode.ForRead)).IsLocked;
        }
    }

    private sealed class RouteEntry {
        public ObjectId routeId2;

        internal bool MatchesRoute(PoleRecord my) {
            return my.RouteId == routeId2;
        }
    }

    private sealed class PolylinePointReader {
        public Polyline polyline;

        internal Point2d Point2dAt(int my) {
            return polyline.GetPoint2dAt(my);
        }
    }

    private sealed class RouteLockChecker {
        public ObjectId routeId;

        internal bool HasRouteLocks(PoleRecord my) {
            return my.RouteId == routeId && my.Locks.Count > 0;
        }
    }

    private sealed class LayoutRequest {
        public ObjectId picked;
        public Point3d pickPoint;

        internal bool IsPicked(TrenchRecord my) {
            return my.Id == picked;
        }

        internal bool ContainsPicked(TrenchRecord my) {
            return my.Members.Contains(picked);
        }
    }

    private sealed class ClosestDistanceCalculator {
        public Transaction transaction;
        public LayoutRequest Picker;

        internal double DistanceToPicked(ObjectId my) {
            // Non-polylines get double.MaxValue, so they never win a nearest-object search.
            if (transaction.GetObject(my, OpenMode.ForRead) is not Polyline pl) return double.MaxValue;
            // The pick point is moved to the polyline's elevation, so a Z difference does not
            // inflate the distance.
            var at = new Point3d(Picker.pickPoint.X, Picker.pickPoint.Y, pl.Elevation);
            return pl.GetClosestPointTo(at, false).DistanceTo(at);
        }

        internal double DistanceToTrench(TrenchRecord my) {
            return DistanceToPicked(my.Id);
        }
    }

    private sealed class LayoutLineMatcher {
        public Ixdavel.Core.Kl.LayoutLine Layout;

        internal bool MatchesLayoutLine(KlLineRecord my) {
            return CableLayout.HandleOf(my.Id) == Layout.Id;
        }
    }

    private sealed class MarkOptionMatcher {
        public string picked;

        internal bool MatchesMark(Ixdavel.Core.Placement.MarkOption my) {
            return my.Support.Mark == picked;
        }
    }

    private sealed class PoleCapture {
        public PoleRecord pole;

        internal bool MatchesPole((PoleRecord, double) x) {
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

        internal bool IsSelected(KlLineRecord my) {
            return selected.Contains(my.Id);
        }

        internal List<CableLayout.MassPickRow> RunMassPick(CableLayout.MassPickOptions my, bool scopedOnly) {
            return CableLayout.MassPick(database, settings, templateId, scopedOnly ? inScope : all, my);
        }

        internal void ShowMassPick(System.Windows.Window my, List<CableLayout.MassPickRow> rows) {
            ExportMassPickXlsx(my, database, tpName, rows);
        }
    }

    private sealed class LineReader2 {
        public Transaction transaction;

        internal KlLineRecord ReadLine(ObjectId my) {
            return CableLayout.ReadLine(transaction, my);
        }
    }

    private sealed class TrenchContext4 {
        public ObjectId trenchId;

        internal bool MatchesTrench(TrenchRecord my) {
            return my.Id == trenchId;
        }
    }

    private sealed class MisplacedVruFilter {
        public Transaction transaction;
        public ProjectSettings settings;
        public ObjectId main;
        public ObjectId poleId;

        internal bool IsMisplacedVru(VruRecord my) {
            // Flags a board that has a pole, keeps its meter on a pole, belongs to the same main
            // pole, and whose meter pole differs from poleId.
            return !my.PoleId.IsNull && DistributionBoard.MeterOnPole(my.Meter) && my.Meter != StringTable.pp()
                && DistributionBoard.MainPoleOf(transaction, my.PoleId, settings) == main
                && DistributionBoard.MeterPole(transaction, my, settings) != poleId;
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

        internal bool IsOtherRoute(ObjectId my) {
            return my != routeId;
        }

        internal ObjectId StartPoleOf(ObjectId my) {
            return Drawing.StartPoleOf(transaction, (Polyline)transaction.GetObject(my, OpenMode.ForRead));
        }

        internal bool ShouldKeepPole(PoleRecord my) {
            // keepExisting keeps every pole. Otherwise any lock, head role, section, consumer or
            // board keeps it.
            return keepExisting || my.PlaceLocked || heads.Contains(my.Id)
                || my.SectionAfter.HasValue || my.Consumers.Count > 0 || withVru.Contains(my.Id);
        }

        internal bool IsKept((PoleRecord, double) x) {
            return ShouldKeepPole(x.Item1);
        }

        internal bool IsMovable((PoleRecord, double) x) {
            return !ShouldKeepPole(x.Item1);
        }

        internal void InsertVertex(Ixdavel.Core.Placement.Pt my) {
            // A point within 0.2 of an existing vertex adds nothing, so repeated poles do not
            // create duplicate vertices.
            if (Ixdavel.Core.Placement.RouteEditPlanner.NearestVertex(points, my, 0.2) >= 0) return;
            var segment = default((int, double, double));
            var projected = Ixdavel.Core.Placement.RouteEditPlanner.Project(points, my, out segment);
            // Points far from the route are ignored. With a pole diameter of 0.3 the limit is
            // 0.45.
            if (projected.DistanceTo(my) > 1.5 * settings.PoleDiameterM) return;
            // Inserts right after the start vertex of the segment the point projects onto, which
            // keeps vertex order along the route.
            points.Insert(segment.Item1 + 1, projected);
        }

        internal void WriteVertsText(Dictionary<string, string> my) {
            my[StringTable.CKq()] = Drawing.VertsText(polyline);
        }
    }

    private sealed class NearPlacedPoleFilter {
        public Ixdavel.Core.Placement.PlacedPole placed2;
        public RouteEditContext Context;

        internal bool IsNearPlaced(PoleRecord my) {
            // Pole positions are scaled from drawing units to metres before the 0.2 tolerance is
            // applied.
            return new Ixdavel.Core.Placement.Pt(my.Position.X * Context.metersPerUnit, my.Position.Y * Context.metersPerUnit).DistanceTo(placed2.Point) <= 0.2;
        }

        internal int MarkMismatchCost(Ixdavel.Core.Reference.SupportInfo my) {
            // Returns 0 for the same mark and 1 otherwise, so it can serve as a sort key that puts
            // matching marks first.
            return my.Mark != placed2.Mark ? 1 : 0;
        }
    }

    private sealed class PoleChoiceState {
        public Ixdavel.Core.Reference.SupportInfo support2;
        public List<Ixdavel.Core.Reference.SupportInfo> options;
        public NearPlacedPoleFilter Placed;

        internal bool IsCompatible(Ixdavel.Core.Reference.SupportInfo my) {
            // Circuits must match exactly. The post code may differ only when concreting is
            // required.
            bool ok = my.Circuits == support2.Circuits && (my.PostCode == support2.PostCode || my.ConcretingRequired);
            if (ok) {
                var type = my.TypeCode;
                ok = type == StringTable.Vw() || type == StringTable.VX();
            }
            // A null MaxLineAngleDeg rejects the option. The 1e-9 slack accepts an option whose
            // limit equals the turn angle despite rounding.
            if (ok && my.MaxLineAngleDeg is int maxAngle) return maxAngle >= Placed.placed2.TurnAngleDeg - 1e-09;
            return false;
        }

        internal string DescribeOption(int my) {
            var option = options[my];
            var parts = new List<string> {
                option.Title,
                StringTable.DRT() + App.Num(option.MaxLineAngleDeg.Value, StringTable.eW()) + StringTable.ahK(),
                StringTable.DRt() + option.Post
            };
            if (option.ConcretingRequired) parts.Add(StringTable.DRU());
            if (option.CrampedConditionsOnly) parts.Add(StringTable.CYS());
            if (option.StrutPlacement != StringTable.pp()) parts.Add(option.StrutPlacementText);
            return string.Join(StringTable.Fc(), parts) + StringTable.FM() + option.Source;
        }
    }

    private sealed class NearPlacedPoleCheck {
        public Ixdavel.Core.Placement.PlacedPole placed3;
        public RouteEditContext routeState;

        internal bool IsNearPoint(PoleRecord my) {
            return new Ixdavel.Core.Placement.Pt(my.Position.X * routeState.metersPerUnit, my.Position.Y * routeState.metersPerUnit).DistanceTo(placed3.Point) <= 0.2;
        }
    }
}
