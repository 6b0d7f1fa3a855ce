/*
 * Holds the predicates and helpers behind route editing and the trench and line checks in the
 * cable layout. RouteEditContext tests positions and vertices against near runs, route endpoints,
 * the axis and fixed pairs, and maps old route distances to new ones by piecewise-linear
 * interpolation. Each small sealed class stores the few values one LINQ call needs and exposes
 * methods that are passed as delegates to Any or Where; some store their delegate with ??= so
 * every later call reuses that one instance. BendIssueMessageEnumerator reads a polyline's
 * vertices in meters, gets bend issues from CableLinePlanner, yields at most one summary message
 * and then the text of each issue that has an actual radius, tracking its progress in an integer
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using StringTable = App.Text.StringTable;
using RoutePoint = Ixdavel.Core.Kl.RoutePoint;
using NearRun = Ixdavel.Core.Kl.NearRun;
using RouteGeometry = Ixdavel.Core.Kl.RouteGeometry;
using RouteVertex = Ixdavel.Core.Kl.RouteVertex;
using CableMark = Ixdavel.Core.Kl.CableMark;
using BendIssue = Ixdavel.Core.Kl.BendIssue;
using CableLinePlanner = Ixdavel.Core.Kl.CableLinePlanner;
using LayingKinds = Ixdavel.Core.Kl.LayingKinds;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    private sealed partial class RouteEditContext
    {
        /// <summary>
        /// True when the position lies strictly inside some line run after SnapMergeM is taken off
        /// both of its ends; if SnapMergeM were 0.5, a run from 10 to 20 would accept only
        /// positions between 10.5 and 19.5.
        /// </summary>
        internal bool IsInsideAnyRun(double position)
        {
            var filter = new PointInRunFilter { Position = position };
            return lineRuns.Any(filter.IsInsideRun);
        }

        /// <summary>
        /// An index counts as an endpoint when its offset is within 0.05 of zero or of the last
        /// offset, so with Offsets [0, 12.3, 40] an offset of 39.97 also counts; Offsets must not
        /// be empty.
        /// </summary>
        internal bool IsAtEndpoint(int index)
            => Offsets[index] <= 0.05 || Offsets[index] >= Offsets[^1] - 0.05;

        /// <summary>
        /// Only interior vertices can pass: the first item of Closest's result for the old point
        /// must not exceed AxisTolM.
        /// </summary>
        internal bool IsNearAxis(int index)
        {
            if (!IsAtEndpoint(index))
                return RouteGeometry.Closest(axis, old[index].X, old[index].Y).Item1 <= AxisTolM;
            return false;
        }

        internal double PairOldCoordinate((int From, int To) pair) => Offsets[pair.From];

        internal double PairOldCoordinateLookup((int From, int To) pair) => Offsets[pair.From];

        /// <summary>
        /// An edit is inside a run if its M passes IsInsideAnyRun's trimmed test, or if
        /// IsWithinNearRun accepts the edit for any run.
        /// </summary>
        internal bool IsEditInsideRun((double M, bool Bend) edit)
        {
            var filter = new EditRunFilter { Edit = edit };
            return IsInsideAnyRun(filter.Edit.M) || lineRuns.Any(filter.AppliesToRun);
        }

        /// <summary>
        /// The counterpart of IsNearAxis for endpoints: the endpoint must not be the From index of
        /// any fixed pair and must lie within AxisTolM of the axis.
        /// </summary>
        internal bool IsMovableOnAxis(int index)
        {
            var filter = new FixedFirstFilter { Index = index };
            if (IsAtEndpoint(filter.Index) && !fixedPairs.Any(filter.MatchesFixedFirst))
                return RouteGeometry.Closest(axis, old[filter.Index].X, old[filter.Index].Y).Item1 <= AxisTolM;
            return false;
        }

        /// <summary>
        /// True when any edit blocks the given run; see RunBlockFilter for the test.
        /// </summary>
        internal bool HasBlockingEdit((NearRun Run, double From, double To, bool Flag) run)
        {
            var filter = new RunBlockFilter { Run2 = run };
            return edits.Any(filter.IsBlockingEdit);
        }

        internal double PairOldCoordinateSource((int From, int To) pair) => Offsets[pair.From];

        /// <summary>
        /// Pairs link an old vertex index (From, read through Offsets) to a new one (To, read
        /// through Cumulative).
        /// </summary>
        internal double PairNewCoordinate((int From, int To) pair) => Cumulative[pair.To];

        /// <summary>
        /// Maps an old distance to a new position by linear interpolation between matching
        /// Distances and Positions entries; Positions must be at least as long as Distances. With
        /// Distances [0, 10, 20] and Positions [0, 12, 22], 15 falls in the second span, t = 0.5,
        /// giving 17; 25 clamps to 22; -3 is shifted by the first pair and gives -3.
        /// </summary>
        internal double MapOldToNew(double distance)
        {
            if (Distances.Length == 0) return distance;
            if (distance <= Distances[0]) return Positions[0] + (distance - Distances[0]);
            for (var i = 1; i < Distances.Length; i++)
            {
                // The 1e-9 slack keeps a distance that overshoots a breakpoint by rounding in the
                // earlier span, and the last span always matches, so distances past the end clamp
                // to Positions[^1] through t = 1.
                if (distance <= Distances[i] + 1e-09 || i == Distances.Length - 1)
                {
                    var span = Distances[i] - Distances[i - 1];
                    // Coincident breakpoints give a span near zero; t is then set to 0 so there is
                    // no division by zero.
                    var t = span < 1e-12 ? 0d : Math.Max(0d, Math.Min(1d, (distance - Distances[i - 1]) / span));
                    return Positions[i - 1] + t * (Positions[i] - Positions[i - 1]);
                }
            }
            // Reached only with a single breakpoint and a distance beyond it.
            return Positions[^1];
        }

        internal bool IsHitEdit((double M, bool Bend) edit) => edit.Bend && IsWithinNearRun(edit, hit);

        /// <summary>
        /// The curve distance at the vertex is in drawing units; it is turned into meters with
        /// Parser.MetersPerUnit and then multiplied by scale.
        /// </summary>
        internal double DistanceAlongCurve(int index, ref PolylineState state)
            => state.polyline.GetDistAtPoint(state.polyline.GetPoint3dAt(index)) * Parser.MetersPerUnit * scale;

        /// <summary>
        /// A vertex can move only when it is an interior vertex near the axis, is not the From
        /// index of a fixed pair, and has a bend edit sitting exactly on its offset inside the hit
        /// run.
        /// </summary>
        internal bool CanMoveVertex(int index)
        {
            var filter = new EditAtIndexFilter { Owner = this, Index = index };
            return IsNearAxis(filter.Index) && !fixedPairs.Any(filter.MatchesIndex) && edits.Any(filter.IsEditAtVertex);
        }

        internal RoutePoint OldPointAt(int index) => old[index];

        /// <summary>
        /// Compares the vertex's 2D point with each old node through NodeProximityMatcher.
        /// </summary>
        internal bool TouchesOldNode(int index, ref PolylineState state)
        {
            var matcher = new NodeProximityMatcher { State = this, Point = state.polyline.GetPoint2dAt(index) };
            return oldNodes.Any(matcher.IsWithinNodeTolerance);
        }
    }

    private sealed class PointInRunFilter
    {
        public double Position;

        internal bool IsInsideRun((NearRun Run, double From, double To, bool Flag) run)
            => Position > run.From + SnapMergeM && Position < run.To - SnapMergeM;
    }

    private sealed class FirstIndexFilter
    {
        public int Index;

        internal bool MatchesFirstIndex((int From, int To) pair) => pair.From == Index;
    }

    private sealed class OrdinalFilter
    {
        public int Ordinal;

        internal bool MatchesOrdinal((int From, int To) pair) => pair.To == Ordinal;

        internal bool IsBeforeOrdinal((int From, int To) pair) => pair.To < Ordinal;

        internal bool IsAfterOrdinal((int From, int To) pair) => pair.To > Ordinal;
    }

    private sealed class EditRunFilter
    {
        public (double M, bool Bend) Edit;

        internal bool AppliesToRun((NearRun Run, double From, double To, bool Flag) run) => IsWithinNearRun(Edit, run);
    }

    private sealed class FixedFirstFilter
    {
        public int Index;

        internal bool MatchesFixedFirst((int From, int To) pair) => pair.From == Index;
    }

    private sealed class RunBlockFilter
    {
        public (NearRun Run, double From, double To, bool Flag) Run2;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads: IsWithinNearRun accepts the edit,
        /// or a non-bend edit lies strictly between From and To. Unlike PointInRunFilter, no margin
        /// is taken off the ends.
        /// </summary>
        internal bool IsBlockingEdit((double M, bool Bend) edit)
            => IsWithinNearRun(edit, Run2) || !edit.Bend && edit.M > Run2.From && edit.M < Run2.To;
    }

    private sealed class EditAtIndexFilter
    {
        public int Index;
        public RouteEditContext Owner;

        internal bool MatchesIndex((int From, int To) pair) => pair.From == Index;

        /// <summary>
        /// Offsets must match within 1e-9, so the bend edit must sit on the vertex itself and not
        /// merely close to it.
        /// </summary>
        internal bool IsEditAtVertex((double M, bool Bend) edit)
            => edit.Bend && Math.Abs(edit.M - Owner.Offsets[Index]) < 1e-09 && IsWithinNearRun(edit, Owner.hit);
    }

    private sealed class LineTrenchFilter
    {
        public KlLineRecord Line4;

        internal bool ContainsLine(TrenchRecord trench) => trench.Members.Contains(Line4.Id);
    }

    private sealed class EditedLineFilter
    {
        public HashSet<ObjectId> edited;
        public ISet<ObjectId> carried;
        public Func<KlLineRecord, bool> carriedFilter;

        /// <summary>
        /// Selects lines in the edited set that are in neither the carried set nor marked Copied.
        /// </summary>
        internal bool IsEditedNotCarried(KlLineRecord line)
            => edited.Contains(line.Id) && !carried.Contains(line.Id) && !line.Copied;
    }

    private sealed class LineContext2
    {
        public KlLineRecord Line5;
        public KlPlan plan;

        /// <summary>
        /// The line must belong to the trench, and more than one member must pass IsLiveId, so the
        /// trench has to hold at least one other member besides this line.
        /// </summary>
        internal bool HasSharedLine(TrenchRecord trench)
        {
            if (trench.Members.Contains(Line5.Id))
                return trench.Members.Count(DelegateCache.Instance.IsLiveId) > 1;
            return false;
        }

        /// <summary>
        /// Collects the names of the trench's other non-erased members, drops names that fail
        /// HasText and sorts the rest with NaturalComparer. With 8 names, the first five are joined
        /// and followed by BCk's text and the count 3.
        /// </summary>
        internal string BuildLabel(TrenchRecord trench)
        {
            var names = trench.Members
                .Where(IsOtherLiveLine)
                .Select(LineNameOf)
                .Where(DelegateCache.Instance.HasText)
                .Select(DelegateCache.Instance.Passthrough)
                .OrderBy(DelegateCache.Instance.PassthroughAlt, Ixdavel.Core.Spec.NaturalComparer.Instance)
                .ToList();
            if (names.Count > 5)
                return string.Join(StringTable.GetString223(), names.Take(5)) + StringTable.BCk() + (names.Count - 5);
            return string.Join(StringTable.GetString223(), names);
        }

        internal bool IsOtherLiveLine(ObjectId id) => id != Line5.Id && !id.IsErased;

        /// <summary>
        /// Ids that plan.Line cannot resolve give a null name, which the HasText step in BuildLabel
        /// then drops.
        /// </summary>
        internal string LineNameOf(ObjectId id) => plan.Line(id)?.Name;

        internal string BuildTitle(TrenchRecord trench) => TrenchShown(plan, trench) + StringTable.Dvm() + BuildLabel(trench);
    }

    private sealed class TrenchContext2
    {
        public TrenchRecord Trench;
        public Func<SharedSpan, bool> sharedSpanTest;
        public Func<LinePiece, bool> piecePredicate;

        /// <summary>
        /// True when the layout shares a span with this trench but has no piece that is both shared
        /// with the trench and laid in earth.
        /// </summary>
        internal bool HasTrenchSpansWithoutPieces(LineLayout layout)
        {
            if (layout.Shared.Any(sharedSpanTest ??= IsInTrench))
                return !layout.Pieces.Any(piecePredicate ??= IsBuriedInTrench);
            return false;
        }

        internal bool IsInTrench(SharedSpan span) => span.Trench.Id == Trench.Id;

        internal bool IsBuriedInTrench(LinePiece piece)
            => piece.Shared?.Trench.Id == Trench.Id && LayingKinds.InEarth(piece.Laying.Kind);
    }

    private sealed class TrenchMemberFinder
    {
        public TrenchRecord rec;
        public KlPlan plan;
        public TrenchRecord trench;

        /// <summary>
        /// Members are taken from rec, but spans are checked against trench; the two fields are set
        /// separately.
        /// </summary>
        internal List<ObjectId> FindMembersInRange((double From, double To) range)
        {
            var filter = new TrenchSpanFilter { owner6 = this, range = range };
            return rec.Members.Where(filter.HasSpanInTrench).ToList();
        }
    }

    private sealed class TrenchSpanFilter
    {
        public (double From, double To) range;
        public TrenchMemberFinder owner6;
        public Func<SharedSpan, bool> spanPredicate;

        internal bool HasSpanInTrench(ObjectId id)
        {
            // Members with no entry in plan.Layout are never selected.
            if (owner6.plan.Layout.TryGetValue(id, out var layout))
                return layout.Shared.Any(spanPredicate ??= OverlapsRange);
            return false;
        }

        /// <summary>
        /// The span's ends may be in either order, and it must overlap the range by more than 0.05
        /// at both ends. For range 10 to 20, a span from 19.97 to 30 is rejected, while one from
        /// 19.9 to 30 is kept.
        /// </summary>
        internal bool OverlapsRange(SharedSpan span)
            => span.Trench.Id == owner6.trench.Id
               && Math.Max(span.TrenchFromM, span.TrenchToM) > range.From + 0.05
               && Math.Min(span.TrenchFromM, span.TrenchToM) < range.To - 0.05;
    }

    private sealed class TrenchMemberCheck
    {
        public TrenchRecord trench;

        /// <summary>
        /// Only the key is checked; an entry passes when its id is non-null, not erased and a
        /// member of the trench.
        /// </summary>
        internal bool IsMemberOfTrench(KeyValuePair<ObjectId, int> entry)
            => !entry.Key.IsNull && !entry.Key.IsErased && trench.Members.Contains(entry.Key);
    }

    private sealed class RenameContext
    {
        public Transaction transaction;

        /// <summary>
        /// Lines with no start id get GetString30's text directly; otherwise the start terminal's
        /// text is read within the transaction.
        /// </summary>
        internal (KlLineRecord, string) ToLabelPair(KlLineRecord line)
            => (line, line.StartId.IsNull ? StringTable.GetString30() : TerminalText(transaction, line.StartId, StringTable.GetString30()));
    }

    private sealed class FeedContext
    {
        public Transaction transaction;

        internal bool HasPoleRecord((KlLineRecord Line, PoleRecord Pole, ObjectId Feed) item)
            => FeedChecks.Read(transaction, item.Feed) != null;
    }

    private sealed class PhaseMatchFilter
    {
        public int phases;

        internal bool HasPhases(Ixdavel.Core.Loads.Consumer consumer) => consumer.Phases == phases;
    }

    private sealed class CrossingHandleMap
    {
        public Dictionary<string, CrossingRecord> byHandle;
        public Transaction transaction;
    }

    private sealed class UnresolvedLayingFilter
    {
        public KlLineRecord line3;
        public CrossingHandleMap crossingMap;

        /// <summary>
        /// Matches tags that begin with Blw's text (compared ordinally) whose remainder, from the
        /// third character on, is either not a known crossing handle or names a crossing that does
        /// not list this line.
        /// </summary>
        internal bool IsUnresolvedCrossing(LayingMark mark)
            => mark.Tag.StartsWith(StringTable.Blw(), StringComparison.Ordinal)
               && (!crossingMap.byHandle.TryGetValue(mark.Tag.Substring(2), out var crossing) || !crossing.Lines.Contains(line3.Id));
    }

    private sealed class TrenchNameFilter
    {
        public string originalName;

        /// <summary>
        /// The name comparison is exact and case-sensitive, and copied trenches are skipped.
        /// </summary>
        internal bool IsSameNameLive(TrenchRecord trench) => !trench.Copied && trench.Name == originalName;
    }

    private sealed class ChangedPolylineFilter
    {
        public Dictionary<string, string> expectedHashes;
        public CrossingHandleMap owner8;

        /// <summary>
        /// Erased ids and objects that are not polylines never count. For a polyline with no stored
        /// entry, GetValueOrDefault returns null, and that null is compared directly with the
        /// serialized vertices.
        /// </summary>
        internal bool IsChangedPolyline(ObjectId id)
        {
            if (!id.IsErased && owner8.transaction.GetObject(id, OpenMode.ForRead) is Polyline polyline)
                return expectedHashes.GetValueOrDefault(StringTable.CpV() + HandleOf(id)) != SerializeVertices(polyline);
            return false;
        }
    }

    private sealed class DanglingLineFilter
    {
        public Transaction transaction;

        /// <summary>
        /// Selects non-pole lines whose ends are both set, where neither end resolves to a pole
        /// end.
        /// </summary>
        internal bool IsDanglingLine(KlLineRecord line)
            => !PoleLayout.IsLine(line)
               && !line.StartId.IsNull
               && !line.EndId.IsNull
               && PoleEnd(transaction, line.StartId) == null
               && PoleEnd(transaction, line.EndId) == null;
    }

    private sealed class HalfFedLineFilter
    {
        public HashSet<ObjectId> fedEnds;
        public DanglingLineFilter danglingFilter;

        /// <summary>
        /// Selects lines whose end is fed while the start is not, and whose start reads as a
        /// distribution board; it uses the transaction of the linked DanglingLineFilter.
        /// </summary>
        internal bool IsHalfFedLine(KlLineRecord line)
            => !fedEnds.Contains(line.StartId)
               && DistributionBoard.Read(danglingFilter.transaction, line.StartId) != null
               && fedEnds.Contains(line.EndId);
    }

    private sealed class PolylineLineFilter
    {
        public Transaction transaction;
        public Func<ObjectId, bool> polylineTest;
        public Func<ObjectId, string> nameSelector;

        internal bool IsLivePolyline(ObjectId id)
            => !id.IsErased && transaction.GetObject(id, OpenMode.ForRead) is Polyline;

        internal string ReadLineName(ObjectId id) => ReadLine(transaction, id)?.Name;
    }

    private sealed class TrenchOverlapFilter
    {
        public TrenchRecord trench;
        public List<ObjectId> members;
        public Polyline polyline;
        public Func<TrenchRecord, bool> overlapTest;

        /// <summary>
        /// Another live trench overlaps when it shares at least one member with the list.
        /// </summary>
        internal bool SharesMemberWith(TrenchRecord other)
            => other.Id != trench.Id && !other.Id.IsErased && members.Any(other.Members.Contains);

        /// <summary>
        /// The extension's last point is not added. Earlier points are inserted at index 0 in
        /// reverse, so they keep their order: [A, B, C] before [P, ...] gives [A, B, P, ...]. Each
        /// new vertex takes its own bulge for the segment after it.
        /// </summary>
        internal void PrependVertices(List<(Point2d Point, double Bulge)> extension)
        {
            for (var i = extension.Count - 2; i >= 0; i--)
                polyline.AddVertexAt(0, extension[i].Point, extension[i].Bulge, 0d, 0d);
        }

        /// <summary>
        /// The extension's first point is not added; its bulge goes on the current last vertex and
        /// shapes the segment to extension[1]. Appending [Q, R, S] to [..., L] gives [..., L, R,
        /// S]. Neither list may be empty.
        /// </summary>
        internal void AppendVertices(List<(Point2d Point, double Bulge)> extension)
        {
            var count = polyline.NumberOfVertices;
            polyline.SetBulgeAt(count - 1, extension[0].Bulge);
            for (var i = 1; i < extension.Count; i++)
                polyline.AddVertexAt(polyline.NumberOfVertices, extension[i].Point, extension[i].Bulge, 0d, 0d);
        }
    }

    private sealed class LineNameSelector
    {
        public HashSet<ObjectId> gone;
        public KlPlan plan;
        public Func<ObjectId, string> nameSelector;

        internal string GetLineName(ObjectId id) => plan.Line(id)?.Name;
    }

    private sealed class MergeState
    {
        public TrenchRecord keep;
        public HashSet<ObjectId> set;
        public LineNameSelector removedFilter;
        public Func<TrenchRecord, bool> sameMembersTest;

        /// <summary>
        /// SetEquals ignores order and repeats, so a trench with the same members listed
        /// differently still counts as a duplicate; the kept trench and trenches already in gone
        /// are skipped.
        /// </summary>
        internal bool IsDuplicateOfKeep(TrenchRecord trench)
            => trench.Id != keep.Id && !removedFilter.gone.Contains(trench.Id) && set.SetEquals(trench.Members);
    }

    private sealed partial class BendIssueMessageEnumerator : IEnumerable<string>, IEnumerable, IEnumerator<string>, IEnumerator, IDisposable
    {
        /// <summary>
        /// 0 means not started, 1 means only the no-radius summary was yielded, 2 means the
        /// tight-radius summary was yielded, 3 and -3 mean the issue loop is running, and -1 means
        /// done.
        /// </summary>
        private int state;
        private string current3;
        private int threadId;
        private ProjectSettings projectSettings;
        public ProjectSettings Settings;
        private Transaction transaction;
        public Transaction ExposedTransaction;
        private KlLineRecord line;
        public KlLineRecord Line10;
        private CableMark cable;
        public CableMark Cable3;
        private List<BendIssue> bendIssues;
        private IEnumerator<BendIssue> bendIssueEnumerator;

        public BendIssueMessageEnumerator(int state)
        {
            this.state = state;
            threadId = Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// The inner issue enumerator exists only in the loop states, so only those states release
        /// it.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (state == -3 || state == 3)
                ResetState();
        }

        /// <summary>
        /// On any exception, the enumerator disposes itself before the exception is rethrown.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
            try
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        return ReadIssues();
                    case 1:
                        state = -1;
                        return false;
                    case 2:
                        state = -1;
                        return StartIssueLoop();
                    case 3:
                        state = -3;
                        return NextIssue();
                    default:
                        return false;
                }
            }
            catch
            {
                ((IDisposable)this).Dispose();
                throw;
            }
        }

        private bool ReadIssues()
        {
            // A project without MetersPerUnit is treated as one meter per drawing unit.
            var metersPerUnit = projectSettings.MetersPerUnit ?? 1d;
            // If the line's object is not a polyline, nothing is yielded.
            if (transaction.GetObject(line.Id, OpenMode.ForRead) is not Polyline polyline)
                return false;
            var vertices = new List<RouteVertex>();
            for (var i = 0; i < polyline.NumberOfVertices; i++)
            {
                var point = polyline.GetPoint2dAt(i);
                // Coordinates are scaled to meters; the bulge is a ratio and stays as it is.
                vertices.Add(new RouteVertex { X = point.X * metersPerUnit, Y = point.Y * metersPerUnit, Bulge = polyline.GetBulgeAt(i) });
            }
            var cableName = line.CableOne(Reference);
            // With no cable mark, BendIssues receives a null minimum radius.
            bendIssues = CableLinePlanner.BendIssues(vertices, cable?.MinBendRadiusM(line.Section, line.Cores), cableName);
            if (bendIssues.Count == 0)
                return false;
            // When no issue has a minimum radius, a single message lists their vertex numbers and
            // the cable name, and state 1 ends the enumeration on the next MoveNext.
            if (bendIssues.All(DelegateCache.Instance.HasNoMinRadius))
            {
                current3 = StringTable.DvN()
                    + string.Join(StringTable.GetString223(), bendIssues.Select(DelegateCache.Instance.VertexNumber))
                    + StringTable.Dvn() + cableName + StringTable.DvO();
                state = 1;
                return true;
            }
            // When issues fall below the minimum radius, the summary quotes only the first tight
            // issue's radius, and state 2 starts the per-issue loop on the next MoveNext.
            var tight = bendIssues.Where(DelegateCache.Instance.IsBelowMinRadius).ToList();
            if (tight.Count <= 0)
                return StartIssueLoop();
            current3 = StringTable.Dvo()
                + string.Join(StringTable.GetString223(), tight.Select(DelegateCache.Instance.VertexOrdinal))
                + StringTable.Dvn() + cableName + StringTable.DvP()
                + App.Num(tight[0].MinRadiusM.Value, StringTable.tl())
                + StringTable.Dvp();
            state = 2;
            return true;
        }

        private bool StartIssueLoop()
        {
            // The loop yields the text of every issue with an actual radius, including those
            // already named in the summary.
            bendIssueEnumerator = bendIssues.Where(DelegateCache.Instance.HasActualRadius).GetEnumerator();
            state = -3;
            return NextIssue();
        }

        private bool NextIssue()
        {
            if (bendIssueEnumerator.MoveNext())
            {
                current3 = bendIssueEnumerator.Current.Text;
                state = 3;
                return true;
            }
            // Once the issues are used up, the state becomes -1 and the inner enumerator is
            // disposed.
            ResetState();
            bendIssueEnumerator = null;
            return false;
        }

        private void ResetState()
        {
            state = -1;
            bendIssueEnumerator?.Dispose();
        }
    }
}
