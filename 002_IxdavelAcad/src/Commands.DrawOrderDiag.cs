/*
 * Builds a text report on model-space draw order. It indexes each entity's position in the draw
 * order table and marks as program objects the entities that NzStore.Kind classifies or that are
 * leader block references. For each text label or leader, it checks whether a later-drawn foreign
 * entity's bounding box overlaps it, and it compares each trench's position with the positions of
 * its members. The small sealed classes hold the state that the LINQ predicates and selectors
 * capture, and they cache those delegates in fields so each is created once per state object.
 * OrderTestRig.CountBetween runs a reduced version of the same counts relative to two given ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DiagRunner
    {
        /// <summary>
        /// Works inside one transaction that is committed before returning; only context.db is
        /// read. The position index, the program set and the annotation list built in the first
        /// pass all feed the coverage and trench passes that follow.
        /// </summary>
        internal string BuildReport(string scope, ref DatabaseContext3 context)
        {
            var state = new DrawOrderState();

            using Transaction tr = context.db.TransactionManager.StartTransaction();

            var modelSpace = (BlockTableRecord)tr.GetObject(
                SymbolUtilityServices.GetBlockModelSpaceId(context.db), OpenMode.ForRead);

            // Later positions in the full draw order are drawn over earlier ones, so a higher
            // index means the entity lies on top.
            var order = ((DrawOrderTable)tr.GetObject(modelSpace.DrawOrderTableId, OpenMode.ForRead))
                .GetFullDrawOrder(0).Cast<ObjectId>().ToList();

            // Maps each ObjectId to its draw-order position; DrawOrderState predicates read this
            // same dictionary.
            state.index = new Dictionary<ObjectId, int>();

            for (int i = 0; i < order.Count; i++)
                state.index[order[i]] = i;

            state.prog = new HashSet<ObjectId>();

            var annots = new List<(ObjectId Id, string Kind, Extents3d Ext, string Text)>();

            foreach (var id in order)
            {
                // Objects that are not entities are skipped and stay out of prog, so they still
                // count as foreign for firstForeign below.
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity e)
                    continue;

                string kind = NzStore.Kind(tr, e);

                // Entities with no kind that are not leader blocks are treated as foreign: they
                // are not added to prog and can cover annotations.
                if (kind == null && !(e is BlockReference leaderRef && Labels.IsLeader(tr, leaderRef)))
                    continue;

                state.prog.Add(id);

                bool isAnnotation = kind == StringTable.TextLabelKind()
                                    || (e is BlockReference labelRef && Labels.IsLeader(tr, labelRef));

                if (isAnnotation)
                {
                    // Reading GeometricExtents can throw for entities without valid extents; such
                    // an annotation is dropped from annots and therefore from every count below.
                    try
                    {
                        annots.Add((id,
                            kind == StringTable.TextLabelKind() ? StringTable.TextKindTag() : StringTable.LeaderKindTag(),
                            e.GeometricExtents,
                            e is MText mt ? mt.Text : StringTable.GetString30()));
                    }
                    catch
                    {
                    }
                }
            }

            int coveredCount = 0, coveredTexts = 0;

            // The cable plan is computed with the same open transaction, so it sees the same
            // database state as the draw-order pass.
            KlPlan plan = CableLayout.Plan(context.db, tr, Settings);

            var coveredLabels = new List<string>();

            foreach (var (id, kind, ext, text) in annots)
            {
                bool covered = false;

                // Only positions after the annotation are scanned, because only later entries are
                // drawn over it; the loop stops at the first overlap found.
                for (int i = state.index[id] + 1; i < order.Count && !covered; i++)
                {
                    if (state.prog.Contains(order[i]))
                        continue;

                    if (tr.GetObject(order[i], OpenMode.ForRead) is not Entity other)
                        continue;

                    // An entity whose extents cannot be read is ignored and scanning continues
                    // with the next position.
                    try
                    {
                        var otherExt = other.GeometricExtents;

                        // Axis-aligned bounding-box overlap, where touching edges count: a label
                        // spanning X 0..10, Y 0..5 and an entity spanning X 10..20, Y 3..8 give
                        // 10<=10, 20>=0, 3<=5 and 8>=0, so the label is covered.
                        covered = otherExt.MinPoint.X <= ext.MaxPoint.X && otherExt.MaxPoint.X >= ext.MinPoint.X
                                  && otherExt.MinPoint.Y <= ext.MaxPoint.Y && otherExt.MaxPoint.Y >= ext.MinPoint.Y;
                    }
                    catch
                    {
                    }
                }

                if (covered)
                {
                    coveredCount++;

                    // Leaders add only to coveredCount; only text-kind entries go to coveredTexts
                    // and to the listed labels.
                    if (kind == StringTable.TextKindTag())
                    {
                        coveredTexts++;

                        // At most six covered texts are listed, but all of them are still counted
                        // in coveredTexts.
                        if (coveredLabels.Count < 6)
                        {
                            string format = StringTable.CoordinateFormat();

                            // The listed position is the centre of the extents: X 0..10 and Y 0..5
                            // print as 5 and 2.5 in the coordinate format.
                            coveredLabels.Add(text + StringTable.Text710()
                                + ((ext.MinPoint.X + ext.MaxPoint.X) / 2d).ToString(format)
                                + StringTable.GetString149()
                                + ((ext.MinPoint.Y + ext.MaxPoint.Y) / 2d).ToString(format)
                                + StringTable.PositionSuffix());
                        }
                    }
                }
            }

            int trenchesAbove = 0, trenchesBelow = 0;

            // Position of the first non-program entry, or -1 when every entry is a program object,
            // in which case no trench counts as below.
            int firstForeign = order.FindIndex(state.IsNotProcessed);

            // Only trenches with at least one member and whose own id appears in the draw order
            // are examined, so state.index[trench.Id] below cannot miss.
            foreach (var trench in plan.Trenches.Where(
                         state.CachedTrenchPredicate ??= new Func<TrenchRecord, bool>(state.HasIndexedMembers)))
            {
                // Earliest draw position among members present in the order; if none is present,
                // int.MaxValue makes the above-test false.
                int minIndex = trench.Members
                    .Where(state.index.ContainsKey)
                    .Select(state.CachedIdSelector ??= new Func<ObjectId, int>(state.GetIndex))
                    .DefaultIfEmpty(int.MaxValue)
                    .Min();

                // A trench drawn later than its earliest member counts as above.
                if (state.index[trench.Id] > minIndex)
                    trenchesAbove++;

                // Comparing with firstForeign + 1 counts trenches at or before the first foreign
                // position: with firstForeign 3, trenches at 2 or 3 count and one at 4 does not.
                if (firstForeign >= 0 && state.index[trench.Id] < firstForeign + 1)
                    trenchesBelow++;
            }

            // Lists every annotation whose text equals tkName, each formatted with its centre
            // point.
            string trackLabels = string.Join(StringTable.ListSeparator(),
                annots.Where(IsSameTrack).Select(FormatLabel));

            tr.Commit();

            // The label total includes both texts and leaders; the following number counts the
            // annotations accepted by DelegateCache.Instance.HasSpans.
            return StringTable.OrderReportTitle() + scope
                   + StringTable.OrderReportTotal() + order.Count
                   + StringTable.OrderReportProgram() + state.prog.Count
                   + StringTable.OrderReportLabels() + annots.Count
                   + StringTable.OrderReportTextCount() + annots.Count(DelegateCache.Instance.HasSpans)
                   + StringTable.OrderReportCovered() + coveredCount
                   + StringTable.OrderReportTextCount() + coveredTexts
                   + StringTable.OrderReportTrenchesAbove() + trenchesAbove
                   + StringTable.OrderReportTrenchesBelow() + trenchesBelow
                   + StringTable.ListSeparator() + trackLabels
                   + (coveredLabels.Count > 0
                       ? StringTable.OrderReportCoveredTexts() + string.Join(StringTable.ListSeparator(), coveredLabels)
                       : StringTable.GetString30());
        }

        /// <summary>
        /// Compares only the text element of the annotation tuple with tkName.
        /// </summary>
        internal bool IsSameTrack((ObjectId, string, Extents3d, string) entry)
        {
            return entry.Item4 == tkName;
        }

        /// <summary>
        /// Uses the same centre-point format as the covered-text list but prefixes tkName instead
        /// of the entry's own text.
        /// </summary>
        internal string FormatLabel((ObjectId, string, Extents3d, string) entry)
        {
            string format = StringTable.CoordinateFormat();

            return tkName + StringTable.Text710()
                   + ((entry.Item3.MinPoint.X + entry.Item3.MaxPoint.X) / 2d).ToString(format)
                   + StringTable.GetString149()
                   + ((entry.Item3.MinPoint.Y + entry.Item3.MaxPoint.Y) / 2d).ToString(format)
                   + StringTable.PositionSuffix();
        }
    }

    /// <summary>
    /// Shared by BuildReport and its delegates; index and prog must be assigned before any of its
    /// methods run.
    /// </summary>
    private sealed class DrawOrderState
    {
        public HashSet<ObjectId> prog;

        public Dictionary<ObjectId, int> index;

        public Func<TrenchRecord, bool> CachedTrenchPredicate;

        public Func<ObjectId, int> CachedIdSelector;

        /// <summary>
        /// Used with FindIndex to locate the first draw-order entry that is not a program object.
        /// </summary>
        internal bool IsNotProcessed(ObjectId id)
        {
            return !prog.Contains(id);
        }

        internal bool HasIndexedMembers(TrenchRecord trench)
        {
            return trench.Members.Count > 0 && index.ContainsKey(trench.Id);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id outside the order, so callers filter with
        /// index.ContainsKey first.
        /// </summary>
        internal int GetIndex(ObjectId id)
        {
            return index[id];
        }
    }

    private sealed class OrderTestRig
    {
        public ProjectSettings Settings;

        public ObjectId FirstId;

        public ObjectId SecondId;

        /// <summary>
        /// Returns (labels, labelsBefore, trenchesAbove, trenchesBelow). Both ids must be in the
        /// draw order, or the lookups below throw. Unlike BuildReport, it classifies every object,
        /// not only entities, and it reads no extents.
        /// </summary>
        internal (int, int, int, int) CountBetween(ObjectId first, ObjectId second, ref DatabaseHolderIx holder)
        {
            var state = new DrawOrderIndex();

            using (var tr = holder.db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(
                    SymbolUtilityServices.GetBlockModelSpaceId(holder.db), OpenMode.ForRead);

                var order = ((DrawOrderTable)tr.GetObject(modelSpace.DrawOrderTableId, OpenMode.ForRead))
                    .GetFullDrawOrder(0).Cast<ObjectId>().ToList();

                state.index = new Dictionary<ObjectId, int>();

                for (int i = 0; i < order.Count; i++)
                    state.index[order[i]] = i;

                int firstPos = state.index[first];
                int secondPos = state.index[second];

                int labels = 0, labelsBefore = 0;

                foreach (var id in order)
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);

                    bool isLabel = NzStore.Kind(tr, obj) == StringTable.TextLabelKind()
                                   || (obj is BlockReference br && Labels.IsLeader(tr, br));

                    if (isLabel)
                    {
                        labels++;

                        // Counts labels drawn before the first id; the first id itself is not
                        // counted.
                        if (state.index[id] < firstPos)
                            labelsBefore++;
                    }
                }

                KlPlan plan = CableLayout.Plan(holder.db, tr, Settings);

                int trenchesAbove = 0, trenchesBelow = 0;

                foreach (var trench in plan.Trenches.Where(
                             state.CachedTrenchPredicate ??= new Func<TrenchRecord, bool>(state.HasIndexedMembers)))
                {
                    if (state.index[trench.Id] > trench.Members
                            .Where(state.index.ContainsKey)
                            .Select(state.CachedIdSelector ??= new Func<ObjectId, int>(state.GetIndex))
                            .DefaultIfEmpty(int.MaxValue)
                            .Min())
                        trenchesAbove++;

                    // Here the below-count is measured strictly against the second id's position,
                    // not against a foreign entity.
                    if (state.index[trench.Id] < secondPos)
                        trenchesBelow++;
                }

                tr.Commit();

                return (labels, labelsBefore, trenchesAbove, trenchesBelow);
            }
        }

        /// <summary>
        /// Tests the FirstId and SecondId fields, not the arguments of CountBetween.
        /// </summary>
        internal bool SpansBoth(TrenchRecord trench)
        {
            return trench.Members.Contains(FirstId) && trench.Members.Contains(SecondId);
        }
    }

    /// <summary>
    /// Same lookup helpers as DrawOrderState but without a program set, for CountBetween.
    /// </summary>
    private sealed class DrawOrderIndex
    {
        public Dictionary<ObjectId, int> index;

        public Func<TrenchRecord, bool> CachedTrenchPredicate;

        public Func<ObjectId, int> CachedIdSelector;

        internal bool HasIndexedMembers(TrenchRecord trench)
        {
            return trench.Members.Count > 0 && index.ContainsKey(trench.Id);
        }

        internal int GetIndex(ObjectId id)
        {
            return index[id];
        }
    }

    private sealed class BaselineLineFilter
    {
        public Transaction Transaction;

        public OrderTestRig CounterOwner;

        /// <summary>
        /// Accepts only polylines whose start Y lies within ToUnits(SameAxisM) of ToUnits(-240.2);
        /// other entity types return false.
        /// </summary>
        internal bool IsNearBaseline(KlLineRecord line)
        {
            if (Transaction.GetObject(line.Id, OpenMode.ForRead) is Polyline pl)
                return Math.Abs(pl.StartPoint.Y - CounterOwner.Settings.ToUnits(-240.2))
                       < CounterOwner.Settings.ToUnits(SameAxisM);

            return false;
        }
    }

    private sealed class LineRef
    {
        public KlLineRecord Line27;

        /// <summary>
        /// True for the line whose id equals Line27's ReserveId; Line27 itself is excluded by
        /// reference.
        /// </summary>
        internal bool IsOtherReserve(KlLineRecord line)
        {
            return !ReferenceEquals(line, Line27) && line.Id == Line27.ReserveId;
        }
    }

    private sealed class BusRunContext
    {
        public List<KlLineRecord> lines;

        public Dictionary<ObjectId, string> targets;

        public Dictionary<KlLineRecord, int> pick;

        /// <summary>
        /// Returns the prefixed name of the first line that is this line's reserve, or the
        /// GetString30 text when there is none.
        /// </summary>
        internal string LabelFor(KlLineRecord line)
        {
            var matcher = new ReserveLineMatcher2 { Line47 = line };

            var reserve = lines.FirstOrDefault(matcher.MatchesReserve);

            if (reserve == null)
                return StringTable.GetString30();

            return StringTable.ReservePrefix() + reserve.Name;
        }

        internal string TargetOf(KlLineRecord line)
        {
            // Throws when targets has no entry for the line id.
            return targets[line.Id];
        }

        /// <summary>
        /// Joins the descriptions of all pick entries holding this value; when no entry matches,
        /// the result is NoPicksText alone.
        /// </summary>
        internal string JoinPicksFor(int value)
        {
            var matcher = new PickValueMatcher { Value = value };

            return string.Join(StringTable.GetString223(),
                pick.Where(matcher.HasValue)
                    .Select(DelegateCache.Instance.DescribePointGroup)
                    .DefaultIfEmpty(StringTable.NoPicksText()));
        }
    }

    private sealed class ReserveLineMatcher2
    {
        public KlLineRecord Line47;

        /// <summary>
        /// Unlike LineRef.IsOtherReserve, it also rejects a null ReserveId before comparing ids.
        /// </summary>
        internal bool MatchesReserve(KlLineRecord line)
        {
            return !ReferenceEquals(line, Line47)
                   && !Line47.ReserveId.IsNull
                   && line.Id == Line47.ReserveId;
        }
    }

    private sealed class PickValueMatcher
    {
        public int Value;

        internal bool HasValue(KeyValuePair<KlLineRecord, int> entry)
        {
            return entry.Value == Value;
        }
    }

    private sealed class LeadFilter
    {
        public ObjectId leadId;

        public ProjectSettings Settings;

        public TrenchRecord existing;

        public Func<ObjectId, bool> CachedIdPredicate;

        /// <summary>
        /// Removes the lead itself from id sequences.
        /// </summary>
        internal bool IsNotLead(ObjectId id)
        {
            return id != leadId;
        }

        internal bool ContainsLead(TrenchRecord trench)
        {
            return trench.Members.Contains(leadId);
        }

        /// <summary>
        /// True when the line is not already a member of the existing trench.
        /// </summary>
        internal bool NotInExisting(KlLineRecord line)
        {
            return !existing.Members.Contains(line.Id);
        }
    }

    private sealed class LeadTxState
    {
        public Transaction Transaction;

        public Polyline leadPl;

        public HashSet<ObjectId> ids;

        public KlPlan plan0;

        public LeadFilter LeadFilter;

        /// <summary>
        /// Only polylines with positive length qualify. The summed LabelText values from
        /// KlStack.Near must reach CoaxialDupShare times the trench length, less a tolerance of
        /// ToUnits(0.5).
        /// </summary>
        internal bool IsCoaxialDuplicate(TrenchRecord trench)
        {
            if (Transaction.GetObject(trench.Id, OpenMode.ForRead) is Polyline pl && pl.Length > 0d)
            {
                var settings = LeadFilter.Settings;

                return KlStack.Near(pl, leadPl, settings.ToUnits(CorridorGapM), settings.ToUnits(0.25), settings.ToUnits(0.5), 0d)
                           .Sum(DelegateCache.Instance.LabelText)
                       >= CoaxialDupShare * pl.Length - settings.ToUnits(0.5);
            }

            return false;
        }

        internal bool OverlapsIds(TrenchRecord trench)
        {
            // The cheap membership test runs first, so the geometric check runs only for trenches
            // sharing at least one id.
            return trench.Members.Any(ids.Contains) && IsCoaxialDuplicate(trench);
        }

        internal bool AllInIds(TrenchRecord trench)
        {
            return trench.Members.All(ids.Contains);
        }

        internal bool ContainsLeadButNotAll(TrenchRecord trench)
        {
            // A trench holding the lead that also has members outside ids.
            return trench.Members.Contains(LeadFilter.leadId) && !trench.Members.All(ids.Contains);
        }

        /// <summary>
        /// Uses plan0's display text when plan0 holds a trench with the same id; otherwise it joins
        /// the distinct names of the members.
        /// </summary>
        internal string TrenchLabel(TrenchRecord trench)
        {
            var matcher = new TrenchIdMatcher4 { Trench20 = trench };

            var known = plan0.Trenches.FirstOrDefault(matcher.HasSameId);

            if (known == null)
                return CableLayout.JoinDistinctNames(matcher.Trench20.Members.Select(LineName));

            return CableLayout.TrenchShown(plan0, known);
        }

        internal string LineName(ObjectId id)
        {
            // Members without a line in plan0 fall back to the GetString30 text.
            return plan0.Line(id)?.Name ?? StringTable.GetString30();
        }
    }

    private sealed class TrenchIdMatcher4
    {
        public TrenchRecord Trench20;

        internal bool HasSameId(TrenchRecord trench)
        {
            return trench.Id == Trench20.Id;
        }
    }

    private sealed class MemberCountFilter
    {
        public HashSet<ObjectId> ids;

        public Func<TrenchRecord, bool> CachedPredicate;

        /// <summary>
        /// Every member found in ids adds one, so a repeated member counts each time it appears.
        /// </summary>
        internal bool HasTwoOrMoreIds(TrenchRecord trench)
        {
            return trench.Members.Count(ids.Contains) >= 2;
        }
    }

    private sealed partial class BalancerContext
    {
        public AcadTools.CableBalancer Network;

        public IReadOnlyList<KlLineRecord> lines;

        public Dictionary<ObjectId, int> BusIndex;

        public SubstationResult FirstResult;

        public SubstationResult Result2;

        public List<int> work0;

        public CalcReference LoadingReference;

        public Func<(int, double), string> CachedLabelSelector;

        public Func<(int, double), string> CachedLabelSelectorAlt;

        /// <summary>
        /// True when the line's id is in the balancer's Single collection.
        /// </summary>
        internal bool IsSingle(KlLineRecord line)
        {
            return Network.Single.Contains(line.Id);
        }

        internal string LabelOf(KlLineRecord line)
        {
            return Network.CableStatusText(line.Id);
        }
    }
}
