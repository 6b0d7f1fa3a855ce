/*
 * Holds the small state classes that CableLayout hands to LINQ queries. Each class keeps a few
 * values, such as a tag, a line record, an id, a distance or a span, and exposes the predicates,
 * selectors and accumulators that test items against them. CalcContext.CollectCheckLines is the
 * only larger routine: it runs a calculation for every input that contains the tagged node, keeps
 * the largest segment current and gathers de-duplicated warning, issue and advice texts. Owner
 * fields chain contexts together, for example LineProbe to InsertFilter to StartVruFilter to
 * CheckContext, so an inner predicate reaches the shared plan, reference and settings. Cached Func
 * fields are filled with ??= so each predicate delegate is created once per context and then
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    private sealed partial class CalcContext
    {
        /// <summary>
        /// Returns the largest short-circuit current found plus three text lists. The first list
        /// comes from checks selected by IsPassStatus, and the second and third from checks
        /// selected by IsFailStatus. All lists keep insertion order and hold no duplicate strings.
        /// If no input qualifies, it returns 0 and three empty lists.
        /// </summary>
        internal (double, List<string>, List<string>, List<string>) CollectCheckLines(FeederData feeder)
        {
            // This assigns the feeder to the shared line record, and the record still holds it
            // after the method returns. Nothing here restores the earlier value.
            line.Feeder = feeder;
            double iSc = 0d;
            var warns = new List<string>();
            var issues = new List<string>();
            var advices = new List<string>();
            // Only inputs with at least one node whose Tag equals tag pass this filter. This
            // guarantees that the First call below finds a node and does not throw.
            var inputs = BuildInputsFor(Database, Transaction, Settings, plan, lineId)
                .Where(CachedInputPredicate ??= HasTaggedNode);
            foreach (CalcInput input in inputs)
            {
                var link = new NodeLinkContext();
                CalcResult res = calc.Calculate(input);
                AddProtectionChecks(Transaction, Database, input, res, plan);
                // IsTaggedNode applies the same Tag == tag test as the filter above, so First
                // always succeeds for inputs that passed it.
                link.node = input.Nodes.First(CachedNodePredicate ??= IsTaggedNode);
                // This finds the segment that ends at the tagged node. seg is null when no
                // segment's ToId equals the node's Id.
                SegmentResult seg = res.Segments.FirstOrDefault(link.MatchesSegmentTo);
                if (seg != null)
                {
                    // The running maximum starts at 0 and rises only on matched segments. For
                    // example, inputs whose matched segments carry 1.2 and 3.4 give 3.4. If no
                    // input has a matching segment, 0 is returned.
                    iSc = Math.Max(iSc, seg.CurrentA);
                }
                // This is true when the input contains the tagged node's parent, and that parent
                // is either a root (ParentId null) or its Tag starts with the CSp marker.
                bool mine = input.Nodes.Any(link.IsParentOf);
                // PostEmergency inputs get a different context text. Because that text is part of
                // the message, the same check from normal and post-emergency inputs stays as
                // separate entries.
                string ctx = input.PostEmergency ? StringTable.CTC() : StringTable.GetString30();
                foreach (CheckLine c in res.Checks.Where(DelegateCache.Instance.IsPassStatus))
                {
                    // The warning text includes both the measured value and the limit. Two inputs
                    // that give the same check with different values therefore produce two
                    // warnings.
                    string w = $"{c.Name}{ctx}{StringTable.mV()}{c.Value}{StringTable.GetString223()}{c.Limit}";
                    if (!warns.Contains(w))
                    {
                        warns.Add(w);
                    }
                }
                foreach (CheckLine c in res.Checks.Where(DelegateCache.Instance.IsFailStatus))
                {
                    // The issue text leaves out the measured value, so failures of one check and
                    // limit in the same context collapse into one issue whatever their values.
                    string w = c.Name + ctx + StringTable.mV() + c.Limit;
                    if (!issues.Contains(w))
                    {
                        issues.Add(w);
                    }
                    // An advice reuses the issue text and is added only when IsReportableOpenCheck
                    // accepts the check. When no segment matched, GetString30 stands in for the
                    // segment end name. The Contains checks make each list de-duplicate on its
                    // own.
                    if (IsReportableOpenCheck(c, line.Name, seg?.ToName ?? StringTable.GetString30(), mine) && !advices.Contains(w))
                    {
                        advices.Add(w);
                    }
                }
            }
            return (iSc, warns, issues, advices);
        }

        /// <summary>
        /// This accepts an input if any of its nodes carries this context's tag. The predicate
        /// delegate is cached in a field, so repeated calls build no new delegate.
        /// </summary>
        internal bool HasTaggedNode(CalcInput input)
        {
            return input.Nodes.Any(CachedNodeTagPredicate ??= IsTagged);
        }

        internal bool IsTagged(CalcNode calcNode)
        {
            return calcNode.Tag == tag;
        }

        internal bool IsTaggedNode(CalcNode calcNode)
        {
            return calcNode.Tag == tag;
        }

        /// <summary>
        /// A null filter accepts every breaker. Otherwise the stored delegate decides.
        /// </summary>
        internal bool PassesFilter(BreakerInfo breaker)
        {
            return only == null || only(breaker);
        }
    }

    /// <summary>
    /// Links one node to segments and candidate parents. A fresh instance is made per input so that
    /// node is set before either test runs.
    /// </summary>
    private sealed class NodeLinkContext
    {
        public CalcNode node;

        internal bool MatchesSegmentTo(SegmentResult segment)
        {
            return segment.ToId == node.Id;
        }

        internal bool IsParentOf(CalcNode calcNode)
        {
            // A match needs Id equal to node.ParentId. In addition, the candidate must be a root
            // (ParentId null) or carry a Tag starting with CSp, compared ordinally. A non-root
            // candidate with a null Tag would throw here.
            return calcNode.Id == node.ParentId && (calcNode.ParentId == null || calcNode.Tag.StartsWith(StringTable.CSp(), StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Holds the current a rating must reach. Owner points back to the calculation context that
    /// made it.
    /// </summary>
    private sealed class CurrentBound
    {
        public double current;
        public CalcContext Owner;
        public Func<double, bool> CachedPredicate;

        internal bool AtLeastCurrent(double ratingA)
        {
            // A tolerance of 1e-9 absorbs rounding. For example, with current 16, a rating of
            // 15.9999999999 still counts as reaching it.
            return ratingA >= current - 1e-09;
        }
    }

    private sealed class FeederTrial
    {
        public BreakerInfo series;
        public CurrentBound Bound;

        internal bool WithinLimits(double ratingA)
        {
            // Accepts ratingA up to InMaxA. InMinA of zero or less means no lower limit, otherwise ratingA
            // must also reach InMinA. Both ends allow 1e-9 slack.
            return ratingA <= series.InMaxA + 1e-09 && (series.InMinA <= 0d || ratingA >= series.InMinA - 1e-09);
        }

        /// <summary>
        /// Builds a FeederData from three sources. The breaker identity comes from series, the
        /// nominal from h, and the trip and Unz settings from the owner's original feeder. h is
        /// passed by ref but is only read here.
        /// </summary>
        internal FeederData BuildFeeder(string curve, double? instantaneousA, ref NominalHolder h)
        {
            var feeder = new FeederData
            {
                Name = Bound.Owner.original.Name,
                ApparatusType = series.TypeText,
                CatalogKey = series.Key,
                NominalA = h.nominal,
                Curve = curve,
                InstantaneousA = instantaneousA,
                UnzA = Bound.Owner.original.UnzA,
                TripTimeS = Bound.Owner.original.TripTimeS
            };
            // A non-null unzEnabled on the owner overrides the original feeder's Unz flag. When it
            // is null, the original value is kept.
            feeder.Unz = Bound.Owner.unzEnabled ?? Bound.Owner.original.Unz;
            feeder.UnzK = Bound.Owner.original.UnzK;
            feeder.UnzTimeS = Bound.Owner.original.UnzTimeS;
            return feeder;
        }
    }

    /// <summary>
    /// Per-line state for section queries: the tag to look for, the line record, and cached
    /// predicate delegates that are filled on first use.
    /// </summary>
    private sealed class SectionContext
    {
        public string tag;
        public KlLineRecord line;
        public Func<CalcNode, bool> CachedNodePredicate;
        public Func<CalcInput, bool> CachedInputPredicate;
        public Func<CalcNode, bool> CachedNodeTagPredicate;
        public Func<string, bool> CachedNamePredicate;

        internal bool HasTaggedNode(CalcInput input)
        {
            return input.Nodes.Any(CachedNodePredicate ??= IsTagged);
        }

        internal bool IsTagged(CalcNode calcNode)
        {
            return calcNode.Tag == tag;
        }

        internal bool IsTaggedNode(CalcNode calcNode)
        {
            return calcNode.Tag == tag;
        }

        internal bool IsLineCheckName(string checkName)
        {
            // Ordinal match on a prefix made of the line name plus the vH separator. The check
            // name must also contain the DVz marker anywhere. Both conditions are required.
            return checkName.StartsWith(line.Name + StringTable.vH(), StringComparison.Ordinal) && checkName.Contains(StringTable.DVz());
        }
    }

    /// <summary>
    /// Applies the same node-to-segment and node-to-parent tests as NodeLinkContext, including the
    /// root or CSp-prefix rule for parents.
    /// </summary>
    private sealed class ParentLinkContext
    {
        public CalcNode node;

        internal bool MatchesSegmentTo(SegmentResult segment)
        {
            return segment.ToId == node.Id;
        }

        internal bool IsParentOf(CalcNode calcNode)
        {
            return calcNode.Id == node.ParentId && (calcNode.ParentId == null || calcNode.Tag.StartsWith(StringTable.CSp(), StringComparison.Ordinal));
        }
    }

    private sealed class PipePlaceContext
    {
        public Transaction Transaction;
        public double Margin;
        public PipeCatalog Catalog;

        /// <summary>
        /// Builds a string key for a run from its span, widened or padded by Margin through
        /// FormatPipeRunSpan.
        /// </summary>
        internal string RunKey(PipeRun pipeRun)
        {
            return FormatPipeRunSpan(Transaction, pipeRun, Margin);
        }

        /// <summary>
        /// Turns one group of runs that share a string key into a place. Cables is the sum of the
        /// run counts and Reserve is the largest run reserve. For example, runs with counts 3 and 4
        /// and reserves 1 and 2 give Cables 7 and Reserve 2.
        /// </summary>
        internal PipePlace BuildPlace(IGrouping<string, PipeRun> group)
        {
            var place = new PipePlace
            {
                Runs = group.ToList(),
                Cables = group.Sum(new Func<PipeRun, int>(DelegateCache.Instance.RunCount2)),
                Reserve = group.Max(new Func<PipeRun, int>(DelegateCache.Instance.RunReserve2))
            };
            // With no catalog, the required reserve falls back to 0.
            place.Need = Catalog?.ReserveFor(place.Cables) ?? 0;
            return place;
        }
    }

    private sealed class LineContext
    {
        public KlLineRecord line;
        public Func<PipeRun, bool> CachedPredicate;

        internal bool IsOnLine(PipeRun pipeRun)
        {
            // This compares object references, not ids. A different record object for the same
            // line does not match.
            return ReferenceEquals(pipeRun.Line, line);
        }
    }

    private sealed class CrossingFilter
    {
        public PipeRun run;
        public LineContext LineFilter;

        /// <summary>
        /// The tuple holds a line id, a distance along the line and a crossing record. A crossing
        /// counts when it is on this line, marked as Pipe, and inside the run widened by SnapMergeM
        /// at both ends. For example, a run from 10 to 20 with SnapMergeM 0.5 accepts positions 9.5
        /// through 20.5 inclusive.
        /// </summary>
        internal bool IsCrossingOnPipe((ObjectId, double, CrossingRecord) c)
        {
            return c.Item1 == LineFilter.line.Id && c.Item3.Pipe && c.Item2 >= run.FromM - SnapMergeM && c.Item2 <= run.ToM + SnapMergeM;
        }
    }

    private sealed class TransportContext
    {
        public PipeRun run;

        internal bool MatchesTransport((string, string, double) entry)
        {
            // Matches on the first tuple item only; the other two items are ignored.
            return entry.Item1 == run.Transport;
        }
    }

    private sealed class HitContext
    {
        public (string, double, string) hit;

        internal bool MatchesHitKey((string, string, double) entry)
        {
            // Matches entries whose first item equals the hit's first item; the hit's distance and
            // third item play no part.
            return entry.Item1 == hit.Item1;
        }
    }

    private sealed class ProfiledLineFilter
    {
        public ObjectId lineId;

        /// <summary>
        /// Both the line id must match and ProfileLengthM must have a value. Runs without a profile
        /// length are excluded even on the right line.
        /// </summary>
        internal bool HasProfileLength(PipeRun pipeRun)
        {
            return pipeRun.Line.Id == lineId && pipeRun.ProfileLengthM.HasValue;
        }
    }

    /// <summary>
    /// Shared spacing state for joint placement. shift is the half-width blocked around each
    /// crossing and the minimum spacing between joints, and placed lists the joints already
    /// positioned together with their line ids.
    /// </summary>
    private sealed class CrossingShift
    {
        public double shift;
        public List<(ObjectId, RoutePoint)> placed;
        public Func<(ObjectId, double, CrossingRecord), (double, double)> CachedSpanSelector;

        /// <summary>
        /// This centres a span of half-width shift on the crossing distance. For example, a
        /// crossing at 50 with shift 2 gives (48, 52).
        /// </summary>
        internal (double, double) ToSpan((ObjectId, double, CrossingRecord) c)
        {
            return (c.Item2 - shift, c.Item2 + shift);
        }
    }

    private sealed class LineJointContext
    {
        public LineLayout Layout;
        public KlLineRecord line;
        public double Scale;
        public List<(double, double)> BlockedSpans;
        public CrossingShift Shift;

        internal bool IsLineCrossing((ObjectId, double, CrossingRecord) c)
        {
            return c.Item1 == line.Id;
        }

        internal RoutePoint PointAt(double distance)
        {
            // distance is a distance along the line; Scale converts it into the units of the layout
            // points before sampling.
            return RouteGeometry.PointAt(Layout.Points, distance * Scale);
        }

        /// <summary>
        /// Accepts a distance only if it is at least 1 from each end of the layout, lies outside
        /// every blocked span, and its point is far enough from the joints on other lines. For
        /// example, with LengthM 100, 0.5 and 99.5 are rejected, and a blocked span (48, 52)
        /// rejects 50 but not 48.
        /// </summary>
        internal bool IsFreeSlot(double distance)
        {
            var candidate = new SlotCandidate();
            candidate.Search = this;
            candidate.Distance = distance;
            if (candidate.Distance < 1d || candidate.Distance > Layout.LengthM - 1d || BlockedSpans.Any(candidate.IsInsideSpan))
            {
                return false;
            }
            candidate.Point = PointAt(candidate.Distance);
            // All returns true when placed is empty, so the first joint is limited only by the end
            // and span rules.
            return Shift.placed.All(candidate.IsClearOfPlaced);
        }
    }

    private sealed class SlotCandidate
    {
        public double Distance;
        public RoutePoint Point;
        public LineJointContext Search;

        internal bool IsInsideSpan((double, double) span)
        {
            // The bounds are exclusive, so a distance exactly at either end of a span is treated
            // as outside it.
            return Distance > span.Item1 && Distance < span.Item2;
        }

        /// <summary>
        /// Joints on this same line are skipped. Joints on other lines must be at least shift away
        /// by planar distance, with 1e-6 of slack.
        /// </summary>
        internal bool IsClearOfPlaced((ObjectId, RoutePoint) placedJoint)
        {
            return placedJoint.Item1 == Search.line.Id
                || Math.Sqrt((placedJoint.Item2.X - Point.X) * (placedJoint.Item2.X - Point.X) + (placedJoint.Item2.Y - Point.Y) * (placedJoint.Item2.Y - Point.Y)) >= Search.Shift.shift - 1e-06;
        }
    }

    private sealed class ClosedGroupFilter2
    {
        public PipeRun Run3;

        internal bool ContainsRun(ClosedGroup group)
        {
            return group.Has(Run3);
        }
    }

    private sealed class KeyFilter
    {
        public string key;

        internal bool MatchesPipeKey(PipeRun pipeRun)
        {
            // A run without a chosen pipe yields a null key. It then matches only when key is also
            // null.
            return pipeRun.Choice.Pipe?.Key == key;
        }

        internal bool MatchesKeyEntry((string, int, double, string) entry)
        {
            return entry.Item1 == key;
        }
    }

    private sealed class HeadIndexFilter
    {
        public List<string> head;

        internal bool IsBodyIndex(int index)
        {
            // Rejects indexes 1, 2 and the last one (Count - 1). For example, with 6 head entries
            // only 0, 3 and 4 pass. With 2 entries, index 1 is both excluded positions.
            return index != 1 && index != 2 && index != head.Count - 1;
        }
    }

    private sealed class PipeSegmentCollector
    {
        public List<(string, string, double)> res;
        public KlLineRecord line;
        public double ToM2;
        public double fromM;
        public Func<PipeRun, bool> CachedRunPredicate;

        /// <summary>
        /// Accumulates length per mark and diameter pair. Lengths of 0.005 or less are dropped. A
        /// pair already in res has its length added in place. For example, adding ("A","50",3) and
        /// then ("A","50",2) leaves one entry with 5.
        /// </summary>
        internal void AddLength(string mark, string diameter, double length)
        {
            var key = new MarkDiameterKey();
            key.mark = mark;
            key.diameter = diameter;
            if (length <= 0.005)
            {
                return;
            }
            int index = res.FindIndex(key.MatchesMarkDiameter);
            if (index >= 0)
            {
                res[index] = (key.mark, key.diameter, res[index].Item3 + length);
                return;
            }
            res.Add((key.mark, key.diameter, length));
        }

        internal bool IsOnLine(PipeRun pipeRun)
        {
            return pipeRun.Line.Id == line.Id;
        }

        /// <summary>
        /// Length of the overlap between the range fromM to ToM2 and the piece, clamped at zero.
        /// For example, 10 to 30 against a piece from 25 to 40 gives 5, and a piece with no overlap
        /// gives 0.
        /// </summary>
        internal double OverlapLength(LinePiece piece)
        {
            return Math.Max(0d, Math.Min(ToM2, piece.ToM) - Math.Max(fromM, piece.FromM));
        }
    }

    private sealed class MarkDiameterKey
    {
        public string mark;
        public string diameter;

        internal bool MatchesMarkDiameter((string, string, double) entry)
        {
            return entry.Item1 == mark && entry.Item2 == diameter;
        }
    }

    private sealed class OverlapMeasure
    {
        public double ToM3;
        public double fromM;

        /// <summary>
        /// Works the same way as PipeSegmentCollector.OverlapLength, but for the range fromM to
        /// ToM3.
        /// </summary>
        internal double OverlapLength(LinePiece piece)
        {
            return Math.Max(0d, Math.Min(ToM3, piece.ToM) - Math.Max(fromM, piece.FromM));
        }
    }

    private sealed class LegendNamer
    {
        public Dictionary<string, string> legend;

        /// <summary>
        /// Two reserved names pass through unchanged. Every other original gets a name built from
        /// the wW prefix and a number from legend.Count + 1, formatted with App.Ru. Numbers
        /// therefore run 1, 2, 3 in order of first appearance, and a repeated original returns its
        /// stored name.
        /// </summary>
        internal string LegendName(string original)
        {
            if (original == StringTable.CTT() || original == StringTable.Text878())
            {
                return original;
            }
            if (!legend.TryGetValue(original, out string name))
            {
                legend[original] = name = StringTable.wW() + (legend.Count + 1).ToString(App.Ru);
            }
            return name;
        }

        internal string LegendNameOfEntry((string, string, double) entry)
        {
            return LegendName(entry.Item1);
        }
    }

    private sealed class ExtraProfileFilter
    {
        public KlPlan plan;

        internal bool HasExtraProfile(KlLineRecord lineRecord)
        {
            // Keeps records that PoleLayout.IsLine rejects and whose extra profile length on this
            // plan is above 0.005.
            return !PoleLayout.IsLine(lineRecord) && ProfileExtraM(plan, lineRecord.Id) > 0.005;
        }
    }

    private sealed class PlanHolder
    {
        public KlPlan plan;
        public Func<TrenchSegment, int> CachedSectionPredicate;

        /// <summary>
        /// Returns 0 when the first plan section named like the segment's section has the same
        /// TrenchId as the segment, and 1 otherwise. If no section matches, the left side is null,
        /// so 0 comes back only when the segment's TrenchId is also null.
        /// </summary>
        internal int SectionOrder(TrenchSegment segment)
        {
            var match = new SectionMatch();
            match.Segment = segment;
            return plan.Sections.FirstOrDefault(match.MatchesSectionName)?.TrenchId == match.Segment.TrenchId ? 0 : 1;
        }
    }

    private sealed class SectionMatch
    {
        public TrenchSegment Segment;

        internal bool MatchesSectionName(TkSection section)
        {
            return section.Name == Segment.Section;
        }
    }

    /// <summary>
    /// Shared state for the plan checks. The table being filled and its running row number live
    /// here, along with the plan, reference, settings, pipe catalog and cached filter delegates
    /// that the nested filters reach through their Owner fields.
    /// </summary>
    private sealed class CheckContext
    {
        public DocTable Table;
        public int RowCounter;
        public KlPlan plan;
        public KlReference Reference3;
        public ProjectSettings Settings;
        public PipeCatalog pcat;
        public Func<(ObjectId, ObjectId), bool> UnusedFilter;
        public Func<KlLineRecord, int> RankSelector;
        public Func<KlLineRecord, bool> LineFilter;
        public Func<ObjectId, bool> OnPlanPredicate;
        public Func<KlLineRecord, bool> BesideFilter;
        public Func<ClosedGroup, bool> GroupFilter;
        public Func<VruRecord, bool> VruFilter;
        public Func<VruRecord, bool> SecondVruFilter;

        /// <summary>
        /// The pre-increment numbers the first row 1. The type column is replaced by the bjM text
        /// when Norms385.Orientir accepts decl. The last column comes from Norms385.L(decl).
        /// </summary>
        internal void AddRow(string name, string type, string decl)
        {
            Table.Rows.Add(new[]
            {
                (++RowCounter).ToString(App.Ru),
                name,
                Norms385.Orientir(decl) ? StringTable.bjM() : type,
                Norms385.L(decl)
            });
        }

        internal bool IsUndoubled((ObjectId, ObjectId) pair)
        {
            // A pair passes only when the plan's Doubled collection does not contain it in this
            // exact order.
            return !plan.Doubled.Contains(pair);
        }

        internal int LineIndex(KlLineRecord lineRecord)
        {
            return GetLineSlot(plan, lineRecord);
        }

        /// <summary>
        /// Only CategoryI lines can qualify. They do when no reserve id is set, or when that id
        /// names no line on the plan. Every other line returns false.
        /// </summary>
        internal bool HasFreeReserve(KlLineRecord lineRecord)
        {
            if (lineRecord.CategoryI)
            {
                return lineRecord.ReserveId.IsNull || plan.Line(lineRecord.ReserveId) == null;
            }
            return false;
        }

        internal bool HasBesideOnPlan(KlLineRecord lineRecord)
        {
            return lineRecord.Beside.Any(OnPlanPredicate ??= IsOnPlan);
        }

        internal bool IsOnPlan(ObjectId id)
        {
            return plan.Line(id) != null;
        }

        internal bool ReserveShortfall(ClosedGroup group)
        {
            // Groups without runs are never flagged. Otherwise a group is flagged when its
            // recorded reserve is below what the catalog requires for its cable count.
            return group.Runs.Count > 0 && group.Data.Reserve < pcat.ReserveFor(group.Cables);
        }

        internal bool IsLoneVru(VruRecord vru)
        {
            var filter = new VruEndFilter();
            filter.Vru = vru;
            // Needs a VRU with no pole, an empty EntryGround, and at least one plan line whose end
            // is that VRU.
            return filter.Vru.PoleId.IsNull && filter.Vru.EntryGround.Length == 0 && plan.Lines.Any(filter.EndsAtVru);
        }

        internal bool HasGroundedVruLine(VruRecord vru)
        {
            var match = new VruEndMatch();
            match.Vru = vru;
            // Needs DistributionBoard.HasEntryGround to accept the VRU and at least one plan line
            // ending at it.
            return DistributionBoard.HasEntryGround(match.Vru) && plan.Lines.Any(match.EndsAtVruAgain);
        }
    }

    private sealed class ReservePair
    {
        public (ObjectId, ObjectId) Pair;

        internal bool MatchesSecondId(TrenchRecord trench)
        {
            return trench.Id == Pair.Item2;
        }
    }

    private sealed class ReservePairCheck
    {
        public KlLineRecord line;
        public KlLineRecord pair;
        public CheckContext Owner;
        public Func<TrenchRecord, bool> CachedTrenchPredicate;

        /// <summary>
        /// Both the line and its pair must be members of the trench.
        /// </summary>
        internal bool HasBothLines(TrenchRecord trench)
        {
            return trench.Members.Contains(line.Id) && trench.Members.Contains(pair.Id);
        }

        internal bool HasBothLinesAgain(TrenchRecord trench)
        {
            return trench.Members.Contains(line.Id) && trench.Members.Contains(pair.Id);
        }

        internal bool SharesTrenchWith(LinePiece piece, KlLineRecord other)
        {
            SharedSpan shared = piece.Shared;
            // A piece counts only if it has a shared span, the span's trench includes other, and
            // BuildSlotLabel gives a label for the line and pair in that trench.
            return shared != null && shared.Trench.Members.Contains(other.Id) && BuildSlotLabel(Owner.plan, shared.Trench, line, pair) != null;
        }

        internal bool SharesPair(LinePiece piece)
        {
            return SharesTrenchWith(piece, pair);
        }

        internal bool SharesLine(LinePiece piece)
        {
            return SharesTrenchWith(piece, line);
        }
    }

    /// <summary>
    /// Kept as its own object so that several BesideFilter instances can share one seen set.
    /// </summary>
    private sealed class BesideSeenSet
    {
        public HashSet<ObjectId> seenBeside;
    }

    private sealed class BesideFilter
    {
        public KlLineRecord Line9;
        public BesideSeenSet Seen;
        public Func<KlLineRecord, bool> CachedPredicate;

        internal bool IsNewBesideLine(KlLineRecord lineRecord)
        {
            // The relation is checked in both directions. HashSet.Add returns false for an id
            // already seen, so each related line is accepted once across every filter sharing the
            // set. Add runs only for related lines, and running the query again over the same set
            // yields nothing new.
            return (Line9.Beside.Contains(lineRecord.Id) || lineRecord.Beside.Contains(Line9.Id)) && Seen.seenBeside.Add(lineRecord.Id);
        }
    }

    private sealed class JointRangeFilter
    {
        public JointPlan Joint;

        internal bool ContainsJoint(LinePiece piece)
        {
            // Both ends are inclusive, so a joint exactly on a boundary matches both adjacent
            // pieces.
            return Joint.AtM >= piece.FromM && Joint.AtM <= piece.ToM;
        }
    }

    private sealed class SpanScope
    {
        public string TrenchId7;
        public double At;

        /// <summary>
        /// The segment may run in either direction, so the bounds use Min and Max of its ends. Both
        /// ends are widened by SnapMergeM, and the trench id must match as well.
        /// </summary>
        internal bool ContainsPoint(TrenchSegment segment)
        {
            return segment.TrenchId == TrenchId7
                && At >= Math.Min(segment.FromM, segment.ToM) - SnapMergeM
                && At <= Math.Max(segment.FromM, segment.ToM) + SnapMergeM;
        }
    }

    private sealed class VruEndFilter
    {
        public VruRecord Vru;

        internal bool EndsAtVru(KlLineRecord lineRecord)
        {
            return lineRecord.EndId == Vru.Id;
        }
    }

    private sealed class VruEndMatch
    {
        public VruRecord Vru;

        internal bool EndsAtVruAgain(KlLineRecord lineRecord)
        {
            return lineRecord.EndId == Vru.Id;
        }
    }

    private sealed class MidScope
    {
        public double mid;

        internal bool ContainsMidpoint(LinePiece piece)
        {
            // Inclusive on both ends, so a midpoint on a boundary falls in both neighbouring
            // pieces.
            return piece.FromM <= mid && mid <= piece.ToM;
        }
    }

    private sealed class BundleGroup
    {
        public HashSet<ObjectId> ids;

        /// <summary>
        /// Only the first line of the pair is looked up in ids; the second is not tested.
        /// </summary>
        internal bool HasIdInPair((KlLineRecord, KlLineRecord, double, double, double) pair)
        {
            return ids.Contains(pair.Item1.Id);
        }
    }

    private sealed class BundleStep
    {
        public KlLineRecord Line6;
        public Func<(KlLineRecord, KlLineRecord, double, double, double), bool> CachedPairPredicate;

        internal bool PairTouchesLine((KlLineRecord, KlLineRecord, double, double, double) pair)
        {
            // A pair touches the line when either of its two lines has the line's id.
            return pair.Item1.Id == Line6.Id || pair.Item2.Id == Line6.Id;
        }
    }

    private sealed class LineCalcFilter
    {
        public KlLineRecord line;
        public CheckContext Owner;
        public Func<EnLineCalc, bool> CachedLinePredicate;

        /// <summary>
        /// Accepts a network calculation that holds an entry for this line, compared by id.
        /// </summary>
        internal bool HasCalcLine(EnNetCalc calc)
        {
            return calc.Lines.Any(CachedLinePredicate ??= IsSameLine);
        }

        internal bool IsSameLine(EnLineCalc calc)
        {
            return calc.Line.Id == line.Id;
        }

        internal bool IsSameLineAgain(EnLineCalc calc)
        {
            return calc.Line.Id == line.Id;
        }
    }

    private sealed class JointFilter
    {
        public CableMark CableMark;
        public LineCalcFilter Owner;

        /// <summary>
        /// A joint of kind bhr counts only when the line has a positive PoleRiseM. Any other kind
        /// always counts. The joint is missing when the reference finds no joint for the cable
        /// mark, cores, section, the joint's two values and the configured maker.
        /// </summary>
        internal bool IsMissingJoint((string, string) joint)
        {
            return (joint.Item2 != StringTable.bhr() || Owner.line.PoleRiseM > 0d)
                && Owner.Owner.Reference3.JointFor(CableMark, Owner.line.Cores, Owner.line.Section, joint.Item1, joint.Item2, Owner.Owner.Settings.JointMaker) is null;
        }
    }

    private sealed class LineGroup
    {
        public List<KlLineRecord> list;

        /// <summary>
        /// A line qualifies when it has a reserve id and that reserve line is itself in list.
        /// </summary>
        internal bool HasListedReserve(KlLineRecord lineRecord)
        {
            var match = new ReserveIdMatch();
            match.Line7 = lineRecord;
            return !match.Line7.ReserveId.IsNull && list.Any(match.IsReserveLine);
        }
    }

    private sealed class ReserveIdMatch
    {
        public KlLineRecord Line7;

        internal bool IsReserveLine(KlLineRecord lineRecord)
        {
            return lineRecord.Id == Line7.ReserveId;
        }
    }

    private sealed class StartVruFilter
    {
        public ObjectId VruId;
        public CheckContext Owner;
        public Func<KlLineRecord, bool> CachedLinePredicate;

        /// <summary>
        /// Requires the line to start at VruId, and its VruFrom must then equal one of the two
        /// texts BYh or BYI. VruFrom is read only for lines that start there.
        /// </summary>
        internal bool StartsAtGroundedVru(KlLineRecord lineRecord)
        {
            bool result = lineRecord.StartId == VruId;
            if (result)
            {
                string from = lineRecord.VruFrom;
                result = from == StringTable.BYh() || from == StringTable.BYI();
            }
            return result;
        }
    }

    private sealed class InsertFilter
    {
        public List<KlLineRecord> Inserts;
        public StartVruFilter Owner;

        /// <summary>
        /// Like LineGroup.HasListedReserve, but tested against the Inserts list.
        /// </summary>
        internal bool HasListedInsert(KlLineRecord lineRecord)
        {
            var match = new InsertReserveMatch();
            match.Insert = lineRecord;
            return !match.Insert.ReserveId.IsNull && Inserts.Any(match.IsInsertReserve);
        }
    }

    private sealed class InsertReserveMatch
    {
        public KlLineRecord Insert;

        internal bool IsInsertReserve(KlLineRecord lineRecord)
        {
            return lineRecord.Id == Insert.ReserveId;
        }
    }

    private sealed class LineProbe
    {
        public KlLineRecord Line8;
        public InsertFilter Owner;

        internal bool MatchesVruFrom(KlLineRecord lineRecord)
        {
            // Formats the line's plan slot with the invariant culture and compares it with VruFrom
            // after its first two characters. For example, a VruFrom of "xx3" matches the line in
            // slot 3. VruFrom must have at least two characters, or Substring throws.
            return GetLineSlot(Owner.Owner.Owner.plan, lineRecord).ToString(Inv) == Line8.VruFrom.Substring(2);
        }
    }

    private sealed partial class PlanTrenchKey
    {
        public KlPlan plan;
        public string TrenchId8;
    }
}
