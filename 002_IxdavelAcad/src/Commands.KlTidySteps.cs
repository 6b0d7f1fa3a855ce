/*
 * Small helper classes nested in Commands hold a few values in fields so that their instance
 * methods can be passed as predicates or actions to LINQ queries and drawing routines during the
 * tidy steps. The PlanRun members here answer questions from its plan, tight and groups state: top
 * widths, whether an ordered line pair is tight, and whether two lines share a group. Many helpers
 * keep a PlanRun in a Context field and reach the drawing database and settings through
 * Context.Updater. TrenchDrawJob, TrenchRefreshJob and LayMembersJob each open a transaction,
 * reread one trench by id, skip the edit when it is not found, and commit either way. RowRunner
 * applies tidy rows and compares snapshots from before and after to sort their keys into done and
 * idle. Several matchers create their predicate delegate on first use and store it in a field, so
 * their data fields must be set before the first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class PlanRun
        {
            /// <summary>
            /// Converts the distance m along the span into a position on the trench with
            /// Span.TrenchAt. It then returns the top width of the first plan segment on that
            /// trench whose range, widened by 0.01 at each end, contains that position. When no
            /// segment matches, it returns 0. For example, a segment from 10 to 20 matches
            /// positions from 9.99 through 20.01.
            /// </summary>
            internal double TopWidthAt(SharedSpan span, double m)
            {
                var probe = new SpanProbe();
                probe.Span = span;
                probe.ProbeM = probe.Span.TrenchAt(m);
                return plan.Segments.FirstOrDefault(probe.MatchesSpan)?.TopWidthMm ?? 0d;
            }

            /// <summary>
            /// The lookup key is the handle of the first line followed by the handle of the second,
            /// so (A, B) and (B, A) are different keys. The result depends on the order in which
            /// the tuple was built. Only the first two tuple items are read.
            /// </summary>
            internal bool IsTight((KlLineRecord, KlLineRecord, double, double, double) e)
            {
                return tight.ContainsKey(CableLayout.HandleOf(e.Item1.Id) + CableLayout.HandleOf(e.Item2.Id));
            }

            internal bool IsNotTight((KlLineRecord, KlLineRecord, double, double, double) e)
            {
                return !IsTight(e);
            }

            /// <summary>
            /// Returns null when the ordered pair has no entry in tight. This lets callers tell an
            /// absent pair apart from a stored value. The key is built the same way as in IsTight.
            /// </summary>
            internal double? GetTightValue((KlLineRecord, KlLineRecord, double, double, double) e)
            {
                if (!tight.TryGetValue(CableLayout.HandleOf(e.Item1.Id) + CableLayout.HandleOf(e.Item2.Id), out var value))
                {
                    return null;
                }
                return value;
            }

            /// <summary>
            /// Returns true only when a single group holds both lines. Two lines that sit in
            /// different groups, or in no group, give false. Unlike the tight lookup, the order of
            /// the two arguments does not matter here.
            /// </summary>
            internal bool ShareGroup(KlLineRecord first, KlLineRecord second)
            {
                var matcher = new PairedLinesMatcher();
                matcher.FirstLine = first;
                matcher.SecondLine = second;
                return groups.Any(matcher.HasPairedLines);
            }
        }

        /// <summary>
        /// Holds two positions and the two line pieces needed to describe a gap between a pair of
        /// lines. Context supplies the trench names shown in the text.
        /// </summary>
        private sealed class GapLabeler
        {
            public double mid;
            public double ProbeM;
            public LinePiece FirstPiece;
            public LinePiece SecondPiece;
            public PlanRun Context;

            /// <summary>
            /// Both ends are inclusive, so a mid lying exactly on the boundary between two
            /// adjoining pieces matches both of them.
            /// </summary>
            internal bool ContainsMid(LinePiece piece)
            {
                return piece.FromM <= mid && mid <= piece.ToM;
            }

            internal bool ContainsProbe(LinePiece piece)
            {
                return piece.FromM <= ProbeM && ProbeM <= piece.ToM;
            }

            /// <summary>
            /// Joins table strings with the run's from and to positions, the largest gap and the
            /// line names into one text. For each piece it writes the shown name of its shared
            /// trench, or a fixed table text when the piece has no shared span. SecondPiece may be
            /// null because it is read through ?., but FirstPiece must be set. The ref parameters
            /// are only read.
            /// </summary>
            internal string DescribeGap(ref LinePair pair, ref LineRunSpan span)
            {
                return $"{StringTable.BPz()}{App.Num(span.run.FromM, StringTable.GetString342())}"
                    + $"{StringTable.td()}{App.Num(span.run.ToM, StringTable.GetString342())}"
                    + $"{StringTable.GetString53()}{pair.First3.Name}"
                    + $"{StringTable.DRQ()}{App.Num(span.run.MaxGapM, StringTable.aSK())}"
                    + $"{StringTable.BMK()}{pair.First3.Name}"
                    + $"{StringTable.mV()}{(FirstPiece.Shared == null ? StringTable.Text879() : Context.ShownName(FirstPiece.Shared.Trench))}"
                    + $"{StringTable.GetString223()}{pair.Second2.Name}"
                    + $"{StringTable.mV()}{(SecondPiece?.Shared == null ? StringTable.Text879() : Context.ShownName(SecondPiece.Shared.Trench))}";
            }
        }

        private sealed class LinePairSelection
        {
            public KlLineRecord FirstLine;
            public KlLineRecord SecondLine;
            public GapLabeler Labeler;

            /// <summary>
            /// Passes both line ids to MeasureSpan with the updater's database and settings and the
            /// flag true. GroupRowBuilder.EraseTightNoFlag calls the same routine with false.
            /// </summary>
            internal void SelectLines()
            {
                Commands.MeasureSpan(Labeler.Context.Updater.db, Labeler.Context.Updater.s,
                    new List<ObjectId> { FirstLine.Id, SecondLine.Id }, true);
            }
        }

        /// <summary>
        /// Set Span and ProbeM before passing MatchesSpan as a predicate. TopWidthAt fills them in
        /// that order.
        /// </summary>
        private sealed class SpanProbe
        {
            public SharedSpan Span;
            public double ProbeM;

            /// <summary>
            /// Compares the segment's trench handle string with the handle of the span's trench.
            /// Positions up to 0.01 outside the segment range still count as inside.
            /// </summary>
            internal bool MatchesSpan(Ixdavel.Core.Kl.TrenchSegment segment)
            {
                return segment.TrenchId == CableLayout.HandleOf(Span.Trench.Id)
                    && segment.FromM - 0.01 <= ProbeM && ProbeM <= segment.ToM + 0.01;
            }
        }

        /// <summary>
        /// HasFirst and HasSecond test whether a group holds the pair's first or second line,
        /// matched by id. The stored delegates are bound to this instance and read Pair at each
        /// call, so they follow later changes to Pair.
        /// </summary>
        private sealed class MergeCandidate
        {
            public (KlLineRecord, KlLineRecord, double, double, double) Pair;
            public Func<KlLineRecord, bool> FirstFilter;
            public Func<KlLineRecord, bool> SecondFilter;

            internal bool HasFirst(List<KlLineRecord> group)
            {
                return group.Any(FirstFilter ?? (FirstFilter = IsFirstLine));
            }

            internal bool IsFirstLine(KlLineRecord line)
            {
                return line.Id == Pair.Item1.Id;
            }

            internal bool HasSecond(List<KlLineRecord> group)
            {
                return group.Any(SecondFilter ?? (SecondFilter = IsSecondLine));
            }

            internal bool IsSecondLine(KlLineRecord line)
            {
                return line.Id == Pair.Item2.Id;
            }
        }

        private sealed class MergeResult
        {
            public List<KlLineRecord> merged;

            /// <summary>
            /// A line with a null ReserveId returns false before merged is searched. Otherwise the
            /// result is true when merged holds the line whose id equals that ReserveId.
            /// </summary>
            internal bool ReservesMerged(KlLineRecord line)
            {
                var matcher = new ReserveIdMatcher3();
                matcher.Line44 = line;
                return !matcher.Line44.ReserveId.IsNull && merged.Any(matcher.MatchesReserve);
            }
        }

        /// <summary>
        /// Carries the line whose ReserveId is compared during the search in ReservesMerged.
        /// </summary>
        private sealed class ReserveIdMatcher3
        {
            public KlLineRecord Line44;

            internal bool MatchesReserve(KlLineRecord line)
            {
                return line.Id == Line44.ReserveId;
            }
        }

        private sealed class GroupContext
        {
            public bool tightGroup;
            public List<KlLineRecord> Group7;
            public PlanRun Context;

            /// <summary>
            /// True when Group7 holds a member whose id equals this line's ReserveId. There is no
            /// IsNull check here, unlike ReservesMerged.
            /// </summary>
            internal bool InGroup(KlLineRecord line)
            {
                var matcher = new ReserveLineMatcher();
                matcher.Line24 = line;
                return Group7.Any(matcher.MatchesReserveId);
            }
        }

        private sealed class GroupRowBuilder
        {
            public List<ObjectId> ids;
            public GroupContext Filter;

            /// <summary>
            /// A pair qualifies only when its tightness equals Filter.tightGroup and both of its
            /// lines are in ids. With tightGroup false, this selects the pairs inside the group
            /// that are not tight.
            /// </summary>
            internal bool IsRemovable((KlLineRecord, KlLineRecord, double, double, double) e)
            {
                return Filter.Context.IsTight(e) == Filter.tightGroup && ids.Contains(e.Item1.Id) && ids.Contains(e.Item2.Id);
            }

            /// <summary>
            /// Hands the whole ids list to ApplyConnectionChanges, using the database and settings
            /// of the context's updater.
            /// </summary>
            internal void EraseTight()
            {
                Commands.ApplyConnectionChanges(Filter.Context.Updater.db, Filter.Context.Updater.s, ids);
            }

            /// <summary>
            /// Calls the same MeasureSpan routine as SelectLines, but with the flag false.
            /// </summary>
            internal void EraseTightNoFlag()
            {
                Commands.MeasureSpan(Filter.Context.Updater.db, Filter.Context.Updater.s, ids, false);
            }
        }

        private sealed class ReserveLineMatcher
        {
            public KlLineRecord Line24;

            internal bool MatchesReserveId(KlLineRecord line)
            {
                return line.Id == Line24.ReserveId;
            }
        }

        private sealed class IdHolder
        {
            public ObjectId TrenchId;

            internal bool MatchesTrench(TrenchRecord trench)
            {
                return trench.Id == TrenchId;
            }
        }

        private sealed class PairedLinesMatcher
        {
            public KlLineRecord FirstLine;
            public KlLineRecord SecondLine;
            public Func<KlLineRecord, bool> FirstFilter;
            public Func<KlLineRecord, bool> SecondFilter;

            /// <summary>
            /// The second line is looked for only in groups that already hold the first line. Both
            /// predicate delegates are created once and then reused for every group.
            /// </summary>
            internal bool HasPairedLines(List<KlLineRecord> group)
            {
                if (group.Any(FirstFilter ?? (FirstFilter = IsFirstLine)))
                {
                    return group.Any(SecondFilter ?? (SecondFilter = IsSecondLine));
                }
                return false;
            }

            internal bool IsFirstLine(KlLineRecord line)
            {
                return line.Id == FirstLine.Id;
            }

            internal bool IsSecondLine(KlLineRecord line)
            {
                return line.Id == SecondLine.Id;
            }
        }

        private sealed class KindGroupContext
        {
            public string kind;
            public PlanRun Context;

            /// <summary>
            /// Keeps tuples whose third item equals kind and whose two lines do not already share a
            /// group.
            /// </summary>
            internal bool IsUnlinkedOfKind((KlLineRecord, KlLineRecord, string, string, double) x)
            {
                return x.Item3 == kind && !Context.ShareGroup(x.Item1, x.Item2);
            }
        }

        private sealed class ComponentBuilder
        {
            public HashSet<ObjectId> comp;

            /// <summary>
            /// Only the first line of the tuple is checked. A tuple whose second line alone is in
            /// comp does not match.
            /// </summary>
            internal bool TouchesComponent((KlLineRecord, KlLineRecord, string, string, double) x)
            {
                return comp.Contains(x.Item1.Id);
            }
        }

        private sealed class ComponentNode
        {
            public ObjectId TargetId;
            public Func<(KlLineRecord, KlLineRecord, string, string, double), bool> Filter;

            /// <summary>
            /// Unlike TouchesComponent, this matches when either end of the tuple is the target.
            /// </summary>
            internal bool TouchesTarget((KlLineRecord, KlLineRecord, string, string, double) x)
            {
                return x.Item1.Id == TargetId || x.Item2.Id == TargetId;
            }
        }

        /// <summary>
        /// The two lookup methods have the same body. Both test whether the pair (line id, Trench7
        /// id) is in plan.Doubled. They use Trench7, while DrawTrench rereads the trench through
        /// TrenchId.
        /// </summary>
        private sealed class TrenchDrawJob
        {
            public TrenchRecord Trench7;
            public ObjectId TrenchId;
            public List<ObjectId> lines;
            public string shown;
            public PlanRun Context;

            internal bool IsDoubledWithTrench(ObjectId id)
            {
                return Context.plan.Doubled.Contains((id, Trench7.Id));
            }

            internal bool IsDoubledWithTrenchCheck(ObjectId id)
            {
                return Context.plan.Doubled.Contains((id, Trench7.Id));
            }

            internal void DrawTrench()
            {
                // The trench is reread in a new transaction by TrenchId. When it is no longer
                // found, RemoveMembers is skipped, but the transaction is still committed.
                // RemoveMembers receives the lines, an empty list, and the shown text.
                using (Transaction tr = Context.Updater.db.TransactionManager.StartTransaction())
                {
                    TrenchRecord trench = CableLayout.ReadTrench(tr, TrenchId);
                    if (trench != null)
                    {
                        CableLayout.RemoveMembers(Context.Updater.db, tr, trench, lines, new List<string>(), shown);
                    }
                    tr.Commit();
                }
            }
        }

        private sealed class TrenchRefreshJob
        {
            public ObjectId TrenchId;
            public PlanRun Context;

            /// <summary>
            /// Uses the same read, skip-if-missing and commit pattern as DrawTrench, but erases the
            /// trench.
            /// </summary>
            internal void RefreshTrench()
            {
                using (Transaction tr = Context.Updater.db.TransactionManager.StartTransaction())
                {
                    TrenchRecord trench = CableLayout.ReadTrench(tr, TrenchId);
                    if (trench != null)
                    {
                        CableLayout.EraseTrench(Context.Updater.db, tr, trench);
                    }
                    tr.Commit();
                }
            }
        }

        private sealed class SectionRowBuilder
        {
            public ObjectId TrenchId;
            public PlanRun Context;
            public Func<(TrenchRecord, List<(double, double)>, List<(double, double)>), bool> TrenchFilter;

            /// <summary>
            /// Builds a fresh plan inside the transaction and keeps only the gap entries for the
            /// trench with TrenchId. ToList fixes the list before any split is made, so splits made
            /// in the loop do not change which entries are visited. Every split shares the one plan
            /// and transaction.
            /// </summary>
            internal void ApplyToMatching()
            {
                using (Transaction tr = Context.Updater.db.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(Context.Updater.db, tr, Context.Updater.s);
                    foreach (var gap in CableLayout.PlanTrenchGaps(plan)
                        .Where(TrenchFilter ?? (TrenchFilter = IsTargetTrench)).ToList())
                    {
                        CableLayout.SplitTrench(Context.Updater.db, tr, plan, gap.Item1, gap.Item2);
                    }
                    tr.Commit();
                }
            }

            internal bool IsTargetTrench((TrenchRecord, List<(double, double)>, List<(double, double)>) o)
            {
                return o.Item1.Id == TrenchId;
            }
        }

        private sealed class MergeRetryJob
        {
            public bool AllowDuplicates;
            public List<ObjectId> merge;
            public PlanRun Context;

            internal bool IsMergeTarget(TrenchRecord trench)
            {
                return merge.Contains(trench.Id);
            }

            /// <summary>
            /// Each pass keeps only the merge ids that IsObjectLive2 accepts, then calls
            /// BuildTrenchReport. The loop repeats while the report text is not empty, with at most
            /// four calls in total. For example, if every report is non-empty, attempt goes 0, 1,
            /// 2, 3, and the check fails at 4. An empty first report stops the loop after one call.
            /// </summary>
            internal void RunMergeLoop()
            {
                int attempt = 0;
                while (attempt < 4 && Commands.BuildTrenchReport(Context.Updater.db, Context.Updater.s,
                    merge.Where(id => DelegateCache.Instance.IsObjectLive2(id)).ToList(), AllowDuplicates).Length > 0)
                {
                    attempt++;
                }
            }
        }

        private sealed class NamedLineFilter
        {
            public KeyValuePair<ObjectId, (SortedSet<string>, double)> Entry;
            public PlanRun Context;

            internal bool MatchesEntryKey(TrenchRecord trench)
            {
                return trench.Id == Entry.Key;
            }

            /// <summary>
            /// Tests the line name against the set in Entry.Value.Item1, using that set's own
            /// comparer.
            /// </summary>
            internal bool NameInSet(KlLineRecord line)
            {
                return Entry.Value.Item1.Contains(line.Name);
            }
        }

        private sealed class LayMembersJob
        {
            public ObjectId TrenchId;
            public NamedLineFilter Filter;

            /// <summary>
            /// Uses the same per-trench transaction pattern, laying the members of the reread
            /// trench on its axis with the context's settings.
            /// </summary>
            internal void LayMembers()
            {
                using (Transaction tr = Filter.Context.Updater.db.TransactionManager.StartTransaction())
                {
                    TrenchRecord trench = CableLayout.ReadTrench(tr, TrenchId);
                    if (trench != null)
                    {
                        CableLayout.LayMembersOnAxis(tr, trench, Filter.Context.Updater.s);
                    }
                    tr.Commit();
                }
            }
        }

        private sealed class NonMemberFilter
        {
            public TrenchRecord target;

            /// <summary>
            /// True for lines whose id is not among the target trench's members.
            /// </summary>
            internal bool IsNotMember(KlLineRecord line)
            {
                return !target.Members.Contains(line.Id);
            }
        }

        /// <summary>
        /// Both methods must be called while Transaction is still open. GetPolylineLength casts the
        /// entity behind the line id to Polyline, so an entity of any other type throws
        /// InvalidCastException.
        /// </summary>
        private sealed class LineLookup
        {
            public Transaction Transaction;

            internal KlLineRecord ReadLineOf(ObjectId id)
            {
                return CableLayout.ReadLine(Transaction, id);
            }

            internal double GetPolylineLength(KlLineRecord line)
            {
                return ((Polyline)Transaction.GetObject(line.Id, OpenMode.ForRead)).Length;
            }
        }

        private sealed class LeadMembershipFilter
        {
            public KlLineRecord lead;

            internal bool ContainsLead(TrenchRecord trench)
            {
                return trench.Members.Contains(lead.Id);
            }
        }

        private sealed class LineGroup
        {
            public KlLineRecord lead;
            public Func<KlLineRecord, bool> Filter;

            internal bool IsNotLead(KlLineRecord line)
            {
                return line.Id != lead.Id;
            }
        }

        /// <summary>
        /// Does the same as LineLookup, and also exposes the Polyline itself for callers that need
        /// more than its length.
        /// </summary>
        private sealed class LinePolylines
        {
            public Transaction Transaction;

            internal KlLineRecord ReadLineOf(ObjectId id)
            {
                return CableLayout.ReadLine(Transaction, id);
            }

            internal Polyline GetPolyline(KlLineRecord line)
            {
                return (Polyline)Transaction.GetObject(line.Id, OpenMode.ForRead);
            }

            internal double GetPolylineLength(KlLineRecord line)
            {
                return GetPolyline(line).Length;
            }
        }

        private sealed class SegmentStatistics
        {
            public Database DrawingDb;
            public ProjectSettings Settings;
            public int max;

            /// <summary>
            /// Keeps only the plan segments whose CableCount is strictly greater than max. It
            /// returns the sum of SegmentRunLength over those segments and sets maxCables to the
            /// largest SegmentCableCount among them. With no such segment, both values are 0,
            /// because Max is only called on a non-empty list. For example, with max 3 and counts
            /// 2, 4 and 5, only the 4 and 5 segments are counted.
            /// </summary>
            internal double ComputeTotals(out int maxCables)
            {
                using (Transaction tr = DrawingDb.TransactionManager.StartTransaction())
                {
                    var segments = CableLayout.Plan(DrawingDb, tr, Settings).Segments
                        .Where(ExceedsCableLimit).ToList();
                    maxCables = segments.Count > 0
                        ? segments.Max(x => DelegateCache.Instance.SegmentCableCount(x))
                        : 0;
                    tr.Commit();
                    return segments.Sum(x => DelegateCache.Instance.SegmentRunLength(x));
                }
            }

            internal bool ExceedsCableLimit(Ixdavel.Core.Kl.TrenchSegment segment)
            {
                return segment.CableCount > max;
            }
        }

        private sealed class RowRunner
        {
            public Database DrawingDb;
            public ProjectSettings Settings;
            public List<string> done;
            public HashSet<string> idle;
            public HashSet<string> joined;
            public List<HashSet<ObjectId>> joinedSets;
            public HashSet<string> declined;
            public Func<RowEntry, bool> Filter;

            /// <summary>
            /// Rows in sections below 3 get a snapshot before Apply. After they run, an unchanged
            /// snapshot puts the key into idle and adds nothing to done, while a changed one adds
            /// What to done. Rows in section 3 and above add What right after Apply. A failure logs
            /// the error, adds an error entry with the message to done, and clears before, which
            /// skips the comparison. The layer sync still runs for sections below 3.
            /// </summary>
            internal void RunStep(RowEntry row)
            {
                Dictionary<string, CandidateGroup> before = row.Row.Section < 3
                    ? Commands.CaptureSnapshot(DrawingDb, Settings, false)
                    : null;
                try
                {
                    row.Apply();
                    if (before == null)
                    {
                        done.Add(row.Row.What);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Note(ex, StringTable.DRq(), StringTable.BpX());
                    done.Add(StringTable.DRR() + row.Row.What + StringTable.mW() + ex.Message);
                    before = null;
                }
                if (row.Row.Section < 3)
                {
                    Commands.SyncDrawingLayers(DrawingDb, Settings);
                }
                if (before != null)
                {
                    if (Commands.SnapshotsEqual(before, Commands.CaptureSnapshot(DrawingDb, Settings, false)))
                    {
                        idle.Add(row.Row.Key);
                        return;
                    }
                    done.Add(row.Row.What);
                }
            }

            /// <summary>
            /// &amp;&amp; binds tighter than ||, so any key in joined is enough on its own.
            /// Otherwise, the key must start with the table prefix and some set in joinedSets must
            /// hold every id in Show. All is true on an empty Show, so such a row matches as soon
            /// as joinedSets has any set.
            /// </summary>
            internal bool IsJoinedRow(RowEntry row)
            {
                var matcher = new JoinedSetMatcher();
                matcher.Candidate = row;
                return joined.Contains(matcher.Candidate.Row.Key)
                    || matcher.Candidate.Row.Key.StartsWith(StringTable.aws(), StringComparison.Ordinal)
                        && joinedSets.Any(matcher.ContainsAllShown);
            }

            /// <summary>
            /// A row needs an Apply action, must be enabled and must not be idle. Section 1 rows
            /// must also not be declined, and section 2 rows must pass IsJoinedRow. Rows in any
            /// other section are never runnable.
            /// </summary>
            internal bool IsRunnable(RowEntry row)
            {
                return row.Apply != null && row.Row.Enabled && !idle.Contains(row.Row.Key)
                    && (row.Row.Section == 1 && !declined.Contains(row.Row.Key)
                        || row.Row.Section == 2 && IsJoinedRow(row));
            }

            internal bool IsIdleRow(RowEntry row)
            {
                return idle.Contains(row.Row.Key);
            }
        }

        private sealed class JoinedSetMatcher
        {
            public RowEntry Candidate;

            internal bool ContainsAllShown(HashSet<ObjectId> set)
            {
                return Candidate.Show.All(set.Contains);
            }
        }

        private sealed class CandidateTextBuilder
        {
            public Database DrawingDb;
            public ProjectSettings Settings;
            public List<RowEntry> cand;
            public Func<string> TextProvider;

            /// <summary>
            /// Delegates to ClassifySheets, passing the candidate rows with the drawing database
            /// and settings.
            /// </summary>
            internal string BuildText()
            {
                return Commands.ClassifySheets(DrawingDb, Settings, cand);
            }
        }

        private sealed class TidyDialog
        {
            public Ixdavel.Acad.Ui.TidyWindow Window;

            internal bool MatchesWindowKey(RowEntry row)
            {
                return row.Row.Key == Window.Key;
            }
        }

        private sealed class RowVisibilityBuilder
        {
            public Database DrawingDb;
            public ProjectSettings Settings;
            public string users1;
            public List<RowEntry> cand;
            public Func<RowEntry, bool> Filter;

            /// <summary>
            /// Only enabled section 2 rows can be visible. The key must start with one of two table
            /// prefixes, or with a third prefix, which counts only when users1 equals a particular
            /// table string.
            /// </summary>
            internal bool IsVisibleRow(RowEntry row)
            {
                return row.Row.Section == 2 && row.Row.Enabled
                    && (row.Row.Key.StartsWith(StringTable.aws(), StringComparison.Ordinal)
                        || row.Row.Key.StartsWith(StringTable.BpH(), StringComparison.Ordinal)
                        || users1 == StringTable.BQr() && row.Row.Key.StartsWith(StringTable.awT(), StringComparison.Ordinal));
            }

            internal string BuildText()
            {
                return Commands.ClassifySheets(DrawingDb, Settings, cand);
            }
        }

        private sealed class PlanHolder3
        {
            public KlPlan plan;
            public Func<TrenchRecord, bool> Filter;

            /// <summary>
            /// A trench with no members returns false. Otherwise it returns true when no line
            /// layout in the plan has an on-axis shared span on this trench.
            /// </summary>
            internal bool HasUnlinkedMembers(TrenchRecord trench)
            {
                var matcher = new TrenchSharingMatcher();
                matcher.Trench8 = trench;
                return matcher.Trench8.Members.Count > 0 && !plan.Layout.Values.Any(matcher.SharesTrench);
            }
        }

        private sealed class SectionMatcher
        {
            public Ixdavel.Core.Kl.TkSection Section;

            internal bool MatchesSection(Ixdavel.Core.Kl.TrenchSegment segment)
            {
                return segment.Section == Section.Name;
            }

            /// <summary>
            /// Compares the trench handle with the section's TrenchId string and accepts only
            /// trenches that are not yet drawn.
            /// </summary>
            internal bool IsUndrawnInSection(TrenchRecord trench)
            {
                return CableLayout.HandleOf(trench.Id) == Section.TrenchId && !trench.Drawn;
            }
        }

        private sealed class TerminalStartFilter
        {
            public TpRecord Terminal;
            public FreeSegmentFilter Origin;
            public Func<KlLineRecord, bool> Filter;

            internal bool StartsAtTerminal(KlLineRecord line)
            {
                return line.StartId == Terminal.Id;
            }
        }

        private sealed class LineScope
        {
            public KlLineRecord line;
            public TerminalStartFilter Context;

            /// <summary>
            /// Looks up the section at the piece midpoint. For example, a piece from 12 to 18 is
            /// looked up at 15 on this line, using the origin filter's plan.
            /// </summary>
            internal string FormatMidLabel(LinePiece piece)
            {
                return CableLayout.FindTrenchSection(Context.Origin.Plan, line.Id, (piece.FromM + piece.ToM) / 2d);
            }
        }

        private sealed class TrenchSharingMatcher
        {
            public TrenchRecord Trench8;
            public Func<SharedSpan, bool> Filter;

            /// <summary>
            /// The span predicate is stored on first use and reads Trench8 at each call.
            /// </summary>
            internal bool SharesTrench(LineLayout layout)
            {
                return layout.Shared.Any(Filter ?? (Filter = IsOnAxisOfTrench));
            }

            internal bool IsOnAxisOfTrench(SharedSpan span)
            {
                return span.Trench.Id == Trench8.Id && span.OnAxis;
            }
        }

        private sealed class TrenchScope
        {
            public TrenchRecord Trench6;
            public Func<SharedSpan, bool> SpanFilter;
            public Func<Ixdavel.Core.Kl.TrenchSegment, bool> SegmentFilter;

            internal bool MatchesTrench(SharedSpan span)
            {
                return span.Trench.Id == Trench6.Id;
            }

            internal bool MatchesTrenchId(Ixdavel.Core.Kl.TrenchSegment segment)
            {
                return segment.TrenchId == CableLayout.HandleOf(Trench6.Id);
            }
        }

        private sealed class NumberedPrefixer
        {
            public int Index;

            /// <summary>
            /// Puts a table string, the index digits and a separator before the text. For example,
            /// Index 3 gives that string, then "3", the separator and the text.
            /// </summary>
            internal string Prefix(string text)
            {
                return StringTable.DRr() + Index.ToString() + StringTable.mV() + text;
            }
        }

        private sealed class CandidateScope
        {
            public RowEntry Candidate;

            /// <summary>
            /// Both methods have the same body. They are true when any id in the candidate's Show
            /// list is a member of the trench.
            /// </summary>
            internal bool HasShownMember(TrenchRecord trench)
            {
                return Candidate.Show.Any(trench.Members.Contains);
            }

            internal bool HasShownMemberCheck(TrenchRecord trench)
            {
                return Candidate.Show.Any(trench.Members.Contains);
            }
        }

        private sealed partial class LinePieceLabeler
        {
            public KlPlan Plan;
            public Func<ObjectId, string> MemberNameSelector;
            public Func<LinePiece, string> PieceNameSelector;

            /// <summary>
            /// Joins the member names with a table separator. Members that the plan cannot resolve
            /// give a null name, which string.Join writes as empty text. The result then adds the
            /// shown trench name, its handle, the names and the length formatted by App.Num.
            /// </summary>
            internal string DescribeTrench(TrenchRecord trench)
            {
                var names = string.Join(StringTable.GetString223(),
                    trench.Members.Select(MemberNameSelector ?? (MemberNameSelector = LineNameOf)));
                return $"{CableLayout.TrenchShown(Plan, trench)}{StringTable.GetString53()}"
                    + $"{CableLayout.HandleOf(trench.Id)}{StringTable.Text710()}"
                    + $"{names}{StringTable.LookupString16585()}"
                    + $"{App.Num(trench.LengthM, StringTable.qB())}{StringTable.SU()}";
            }

            internal string LineNameOf(ObjectId id)
            {
                return Plan.Line(id)?.Name;
            }
        }
    }
}
