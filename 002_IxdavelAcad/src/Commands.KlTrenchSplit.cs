/*
 * Works out whether a group of cable lines sharing one corridor should be split into two parallel
 * trenches, applies that split to the drawing, and measures the spacing between the two trenches.
 * ComputeSplit reads the cable plan, grows the group from the given ids, picks a lead line and a
 * side, and finds the stretch of the lead where the lines overlap. It returns a PairSplit with a
 * summary text, or null when no split is warranted. BuildSplitReport takes that PairSplit and
 * edits the drawing over several transactions, each committed before the next starts, and collects
 * report text. MeasurePairSpacing uses the same PairSplit to size the trench sections and the axis
 * and wall gaps between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Spec;
using App.Text;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Returns null in four cases: no line passes HasReserveInGroup, the group has fewer than
        /// three lines, no line overlaps the lead, or at most two trenches are found at the
        /// midpoint and no pair crosses a trench. Distances along the lead are in drawing units.
        /// </summary>
        internal static PairSplit ComputeSplit(Database db, Transaction tr, ProjectSettings settings, IEnumerable<ObjectId> ids, double gapM)
        {
            var context = new SplitContext();
            context.Transaction = tr;
            context.Settings = settings;
            // The plan is computed once and kept on the context, so the line lookups and the
            // layout pieces at the midpoint all read the same snapshot.
            context.plan = CableLayout.Plan(db, context.Transaction, context.Settings);
            // Only lines passing IsPolyline can be pulled into the group as neighbours. The
            // starting ids are added whether or not they pass it.
            List<KlLineRecord> lines = context.plan.Lines.Where(context.IsPolyline).ToList();
            context.set = new List<KlLineRecord>();
            // Breadth-first growth: the seed ids are mapped to plan records and kept only if
            // IsLoaded. Each dequeued line joins the set, and every polyline that is a corridor
            // neighbour and not yet in the set is queued.
            var queue = new Queue<KlLineRecord>(
                ids.Select(context.plan.Line).Where(DelegateCache.Instance.IsLoaded));
            while (queue.Count > 0)
            {
                KlLineRecord line = queue.Dequeue();
                // A line can be queued by several neighbours before it is dequeued, so repeats are
                // skipped here.
                if (context.set.Any(r => r.Id == line.Id)) continue;
                context.set.Add(line);
                foreach (KlLineRecord other in lines)
                {
                    if (context.set.All(r => r.Id != other.Id) && context.AreCorridorNeighbours(line, other))
                    {
                        queue.Enqueue(other);
                    }
                }
            }
            context.pairs = context.set.Where(context.HasReserveInGroup).ToList();
            // A split needs at least one pair and three lines in the group.
            if (context.pairs.Count == 0 || context.set.Count < 3) { return null; }
            context.free = context.set.Where(context.ReserveNotInGroup).ToList();
            // The lead is the free line longest in drawing units. If there are no free lines, it
            // is the non-free line longest in meters, and equal lengths are ordered by
            // LineNameFourth in natural order.
            context.lead = context.free.OrderByDescending(context.LengthUnits).FirstOrDefault() ??
                context.set.Where(context.IsNotFree)
                    .OrderByDescending(context.LengthMeters)
                    .ThenBy(DelegateCache.Instance.LineNameFourth, NaturalComparer.Instance)
                    .First();
            context.leadPl = context.GetPolyline(context.lead);
            context.UnitSpacing = context.Settings.ToUnits(gapM);
            var left = context.BuildChains(1);
            var right = context.BuildChains(-1);
            // If the two sides' Item1 values differ by more than 0.05 m, the smaller one wins;
            // otherwise the larger Item2 wins, and left wins ties. Example at 1 m per unit:
            // left.Item1 = 10.00 and right.Item1 = 10.03 differ by only 0.03, so Item2 decides.
            bool useLeft =
                Math.Abs(left.Item1 - right.Item1) > context.Settings.ToUnits(0.05) ? left.Item1 < right.Item1 : left.Item2 >= right.Item2;
            var best = useLeft ? left : right;
            var split = new PairSplit { Lead = context.lead, First = best.Item3, Second = best.Item4 };
            // Used below to flip the side vector when the right chains were chosen.
            int sign = useLeft ? 1 : -1;
            // Starting at the extremes lets the first non-empty interval set both ends. If no line
            // overlaps the lead, d2 stays at MinValue and the check below returns null.
            double d1 = double.MaxValue;
            double d2 = double.MinValue;
            foreach (KlLineRecord line in context.set.Where(context.IsNotLeadB))
            {
                // Each interval's Item1 and Item2 are distances along the lead, so the loop keeps
                // the widest span covered by any non-lead line.
                var near = KlStack.Near(context.leadPl, context.GetPolyline(line), context.Settings.ToUnits(CorridorGapM),
                    context.Settings.ToUnits(0.5), context.Settings.ToUnits(1.0), context.Settings.ToUnits(5.0));
                if (near.Count == 0) { continue; }
                d1 = Math.Min(d1, near.Min(iv => iv.Item1));
                d2 = Math.Max(d2, near.Max(iv => iv.Item2));
            }
            // An empty or inverted span means there is nothing to split.
            if (d2 <= d1) { return null; }
            // Each Widen call starts from the span returned by the previous one, so the span grows
            // cumulatively over the first chain.
            foreach (KlLineRecord line in best.Item3.Where(context.IsNotLeadC))
            {
                var widened = KlStack.Widen(context.leadPl, context.GetPolyline(line), context.Settings.ToUnits(0.5), context.Settings.ToUnits(0.25), d1, d2);
                d1 = widened.Item1;
                d2 = widened.Item2;
            }
            split.Distance1 = d1;
            split.Distance2 = d2;
            // The midpoint of the span is taken along the lead. Its tangent rotated a quarter turn
            // counterclockwise, (-y, x), points left of travel. Example: tangent (1,0) gives side
            // (0,1) for left and (0,-1) for right. With a 2 m gap at 1 m per unit, Toward lies 2
            // units off the midpoint.
            Point3d mid = context.leadPl.GetPointAtDist((d1 + d2) / 2.0);
            Vector3d tangent = context.leadPl.GetFirstDerivative(context.leadPl.GetParameterAtPoint(mid));
            Vector3d normal = tangent.GetNormal();
            Vector3d side = new Vector3d(-normal.Y, normal.X, 0.0) * (sign >= 0 ? 1.0 : -1.0);
            split.Toward = mid + side * context.Settings.ToUnits(gapM);
            // Counts distinct trenches at the midpoint. Each line within CorridorGapM of it is
            // keyed by its trench handle, or by a prefixed handle of the line itself when no piece
            // has a trench, so each untrenched line counts once.
            var trenches = new HashSet<string>();
            foreach (KlLineRecord line in context.set)
            {
                var inRange = new StationRangeMatcher();
                Point3d closest = context.GetPolyline(line).GetClosestPointTo(mid, false);
                if (closest.DistanceTo(mid) > context.Settings.ToUnits(CorridorGapM)) { continue; }
                double distance = CableLayout.DistAt(context.GetPolyline(line), new Point2d(closest.X, closest.Y));
                // The station is in meters. A missing MetersPerUnit is treated as 1.0.
                inRange.Station = distance * context.Settings.MetersPerUnit.GetValueOrDefault(1.0);
                LinePiece piece = context.plan.Layout.TryGetValue(line.Id, out LineLayout layout)
                    ? layout.Pieces.FirstOrDefault(inRange.StationInRange)
                    : null;
                ObjectId? trenchId = piece?.Shared?.Trench.Id;
                trenches.Add(trenchId.HasValue
                    ? CableLayout.HandleOf(trenchId.Value)
                    : StringTable.GetString11405() + CableLayout.HandleOf(line.Id));
            }
            split.Before = trenches.Count;
            bool crossesTrench = context.pairs.Any(context.CrossesTrench);
            // Two or fewer trenches with no pair crossing a trench is not worth splitting.
            if (split.Before <= 2 && !crossesTrench) { return null; }
            // The six parts are concatenated with no separator, so any spacing must come from the
            // strings themselves.
            var parts = new string[6];
            parts[0] = StringTable.GetString11406();
            parts[1] = string.Join(StringTable.GetString223(), context.pairs.Select(context.PairLabel));
            parts[2] = context.free.Count > 0
                ? StringTable.GetString1939() + string.Join(StringTable.GetString223(), context.free.Select(DelegateCache.Instance.LineNameWithKind))
                : StringTable.GetString30();
            parts[3] = StringTable.GetString11407() + split.Before
                + StringTable.GetString11408() + string.Join(StringTable.GetString223(), split.First.Select(DelegateCache.Instance.LineNameFifth))
                + StringTable.GetString11409() + string.Join(StringTable.GetString223(), split.Second.Select(DelegateCache.Instance.LineNameSixth))
                + StringTable.GetString223();
            parts[4] = StringTable.GetString7027() + App.Num(gapM, StringTable.GetString512())
                + StringTable.GetString11410() + CableLayout.ReserveBasis(true)
                + StringTable.GetString11411();
            string beforeText;
            // The wording depends on the count. In the final branch the 2–4 test can only match 3
            // or 4, since 1 and 2 are handled above; 0 and 5 or more take the other string.
            if (split.Before == 2)
            {
                beforeText = StringTable.GetString11415();
            }
            else if (split.Before == 1)
            {
                beforeText = StringTable.GetString11414();
            }
            else
            {
                int count = split.Before;
                beforeText = StringTable.GetString11412() + count + StringTable.GetString53()
                    + (count >= 2 && count <= 4 ? StringTable.GetString5939() : StringTable.GetString5938())
                    + StringTable.GetString11413();
            }
            parts[5] = beforeText;
            split.Text = string.Concat(parts);
            return split;
        }

        /// <summary>
        /// The steps run in a fixed order, each in its own committed transaction: detach the second
        /// chain from shared trenches, stretch the first trench, lay out the first chain, push
        /// second-chain lines away from their reserves, lay out the second chain, then rebuild
        /// trenches. Empty report parts are dropped.
        /// </summary>
        internal static string BuildSplitReport(Database db, ProjectSettings settings, PairSplit split, double gapM)
        {
            var filter = new SplitCandidateFilter();
            filter.split = split;
            filter.MetersPerUnit = settings.MetersPerUnit.GetValueOrDefault(1.0);
            filter.firstTrench = null;
            var report = new List<string>();
            var removed = new List<string>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var sets = new SplitIdSets();
                sets.second = new HashSet<ObjectId>(split.Second.Select(r => r.Id));
                sets.first = new HashSet<ObjectId>(split.First.Select(r => r.Id));
                // In every trench passing TrenchSpansBoth, the second-chain members are removed.
                // The removed list is passed along and reported at the end.
                foreach (TrenchRecord trench in CableLayout.AllTrenches(db, tr, settings).Where(sets.TrenchSpansBoth))
                {
                    CableLayout.RemoveMembers(db, tr, CableLayout.ReadTrench(tr, trench.Id), sets.second, removed, null);
                }
                // The lookup runs after the removals in the same transaction, so it sees the
                // updated membership.
                filter.firstTrench = CableLayout.AllTrenches(db, tr, settings).FirstOrDefault(filter.TrenchContainsLead);
                // The trench is stretched only when the overlap is more than 0.5 m longer than it.
                // Example at 1 m per unit: Distance1 = 100 and Distance2 = 160 give 60 m; a 59 m
                // trench qualifies because 60 > 59.5.
                if (filter.firstTrench != null && (split.Distance2 - split.Distance1) * filter.MetersPerUnit > filter.firstTrench.LengthM + 0.5)
                {
                    var lead = (Polyline)tr.GetObject(split.Lead.Id, OpenMode.ForWrite);
                    CableLayout.InsertVertex(lead, Math.Max(split.Distance1, split.Distance2));
                    CableLayout.InsertVertex(lead, Math.Min(split.Distance1, split.Distance2));
                    // A temporary polyline, disposed at the end of the block, gathers the
                    // StretchVerts output, and its vertices are then copied onto the trench.
                    using var stretched = new Polyline();
                    foreach ((Point2d point, double bulge) in CableLayout.StretchVerts(lead, split.Distance1, split.Distance2))
                    {
                        stretched.AddVertexAt(stretched.NumberOfVertices, point, bulge, 0.0, 0.0);
                    }
                    CableLayout.CopyVertices((Polyline)tr.GetObject(filter.firstTrench.Id, OpenMode.ForWrite), stretched);
                    report.Add(StringTable.GetString5852() + CableLayout.TrenchShown(db, tr, settings, filter.firstTrench)
                        + StringTable.GetString11416() + App.Num(filter.firstTrench.LengthM, StringTable.GetString1718())
                        + StringTable.GetString1935() + App.Num((split.Distance2 - split.Distance1) * filter.MetersPerUnit, StringTable.GetString1718())
                        + StringTable.GetString11417());
                    // Assigned after the report line, so the report shows both the old length and
                    // the new one.
                    filter.firstTrench.LengthM = (split.Distance2 - split.Distance1) * filter.MetersPerUnit;
                }
                tr.Commit();
            }
            List<KlLineRecord> firstLines = split.First.Where(filter.IsSplitCandidate).ToList();
            bool changed;
            if (firstLines.Count > 0)
            {
                string text;
                // With no trench, the layout spans the lead plus the candidates over the split
                // range. With a trench, only the candidates are laid along it, using its length
                // and a zero range.
                if (filter.firstTrench == null)
                {
                    List<KlLineRecord> layoutLines = new List<KlLineRecord> { split.Lead }.Concat(firstLines).ToList();
                    text = DescribeLayout(db, settings, layoutLines, split.Lead, split.Distance1, split.Distance2,
                        (split.Distance2 - split.Distance1) * filter.MetersPerUnit, true, null, out changed, 3.0, null, null, false, false);
                }
                else
                {
                    text = DescribeLayout(db, settings, firstLines, firstLines[0], 0.0, 0.0,
                        filter.firstTrench.LengthM, true, filter.firstTrench, out changed, 3.0, null, null, false, false);
                }
                report.Add(text);
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (KlLineRecord line in split.Second)
                {
                    // Only lines whose reserve opens as a Polyline are moved. The last Near limit
                    // is max(0.5, 4.5 − gapM) m: a gap of 2 gives 2.5, and a gap of 4.5 or more is
                    // clamped to 0.5.
                    if (tr.GetObject(line.ReserveId, OpenMode.ForRead) is Polyline reserve)
                    {
                        var pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForWrite);
                        var near = KlStack.Near(pl, reserve, settings.ToUnits(CorridorGapM), settings.ToUnits(0.25), settings.ToUnits(0.5),
                            settings.ToUnits(Math.Max(0.5, 5.0 - gapM - 0.5)));
                        // Lines are pushed toward split.Toward. Their ends are snapped only when
                        // MoveApart reports a positive result.
                        if (near.Count > 0 && KlStack.MoveApart(db, tr, pl, reserve, near, gapM, settings, out string _, split.Toward) > 0)
                        {
                            CableLayout.SnapLineEnds(tr, line.Id);
                        }
                    }
                }
                tr.Commit();
            }
            // With two or more second-chain lines, the longest one (by rounded meters, then
            // natural name order) is the reference, and the span where the others run beside it is
            // found.
            if (split.Second.Count > 1)
            {
                double from = 0.0;
                double to = 0.0;
                List<KlLineRecord> ordered;
                var meters = new LineMeters();
                meters.Split2 = filter;
                using (meters.Transaction = db.TransactionManager.StartTransaction())
                {
                    ordered = meters.Split2.split.Second
                        .OrderByDescending(meters.RoundedMeters)
                        .ThenBy(DelegateCache.Instance.LineNameSeventh, NaturalComparer.Instance)
                        .ToList();
                    var first = (Polyline)meters.Transaction.GetObject(ordered[0].Id, OpenMode.ForRead);
                    foreach (KlLineRecord line in ordered.Skip(1))
                    {
                        var near = KlStack.Near(first, (Polyline)meters.Transaction.GetObject(line.Id, OpenMode.ForRead),
                            settings.ToUnits(SameAxisM), settings.ToUnits(0.25), settings.ToUnits(1.0), settings.ToUnits(5.0));
                        if (near.Count != 0)
                        {
                            // from and to both at 0.0 is read as "not yet set", so the first
                            // interval sets from directly instead of taking a minimum with 0.
                            from = from == 0.0 && to == 0.0 ? near.Min(iv => iv.Item1) : Math.Min(from, near.Min(iv => iv.Item1));
                            to = Math.Max(to, near.Max(iv => iv.Item2));
                        }
                    }
                    foreach (KlLineRecord line in ordered.Skip(1))
                    {
                        var widened = KlStack.Widen(first, (Polyline)meters.Transaction.GetObject(line.Id, OpenMode.ForRead),
                            settings.ToUnits(SameAxisM), settings.ToUnits(0.25), from, to);
                        from = widened.Item1;
                        to = widened.Item2;
                    }
                    meters.Transaction.Commit();
                }
                // The second chain is laid out only when a positive span was found.
                if (to > from)
                {
                    report.Add(DescribeLayout(db, settings, ordered, ordered[0], from, to, (to - from) * filter.MetersPerUnit,
                        true, null, out changed, 0.5, null, null, false, false));
                }
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Trenches are rebuilt for every line in either chain. Any names the rebuild
                // returns are added to the removal list.
                var touched = new HashSet<ObjectId>(split.First.Concat(split.Second).Select(r => r.Id));
                removed.AddRange(CableLayout.RebuildTrenches(db, tr, settings, touched));
                CableLayout.ResetTrenchWork(db, tr, settings, touched);
                tr.Commit();
            }
            if (removed.Count > 0)
            {
                // Removal messages are joined into one sentence with its first letter capitalized.
                report.Add(CapitalizeFirst2(string.Join(StringTable.GetString525(), removed)) + StringTable.GetString203());
            }
            // Layers are synced only after all drawing edits are committed.
            SyncDrawingLayers(db, settings);
            return string.Join(StringTable.GetString53(), report.Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>
        /// Returns gapM unchanged with a fixed text when either section or segment can't be built.
        /// Otherwise it returns the axis spacing from PairSpacing.AxisM and a text that also gives
        /// the wall gap.
        /// </summary>
        internal static (double, string) MeasurePairSpacing(PairSplit split, double gapM, ProjectSettings settings)
        {
            var context = new SplitContext2 { Settings = settings, split = split, Reference = CableLayout.Reference };
            // The context is passed by ref, so any update the first call makes is seen by the
            // second.
            Ixdavel.Core.Kl.TrenchSection leftSection = BuildTrenchSection(context.split.First,
                Ixdavel.Core.Kl.PairPlace.Left, out Ixdavel.Core.Kl.TrenchSegment leftSegment, ref context);
            Ixdavel.Core.Kl.TrenchSection rightSection = BuildTrenchSection(context.split.Second,
                Ixdavel.Core.Kl.PairPlace.Right, out Ixdavel.Core.Kl.TrenchSegment rightSegment, ref context);
            if (leftSection == null || rightSection == null || leftSegment == null || rightSegment == null)
            {
                return (gapM, StringTable.GetString30());
            }
            var lanes = new List<(double, double)>();
            // Each first-chain line is matched to the second-chain line found by MatchesReserve,
            // and both are looked up in their sections. Lines without a cable on both sides add no
            // lane.
            foreach (KlLineRecord line in context.split.First)
            {
                var firstMatch = new LineMatch2 { TargetLine = line };
                var secondMatch = new LineNameMatcher3 { TargetLine = context.split.Second.FirstOrDefault(firstMatch.MatchesReserve) };
                Ixdavel.Core.Kl.SectionCable leftCable = leftSection.Cables.FirstOrDefault(firstMatch.MatchesSectionName);
                Ixdavel.Core.Kl.SectionCable rightCable = secondMatch.TargetLine == null
                    ? null
                    : rightSection.Cables.FirstOrDefault(secondMatch.MatchesLineName);
                if (leftCable != null && rightCable != null)
                {
                    // Lane offsets are taken from each section's half width. Example: width 600 mm
                    // with the left cable at 150 gives 150; the right cable at 450 in a 600 mm
                    // section also gives 150.
                    lanes.Add((leftSection.WidthMm / 2.0 - leftCable.XMm, rightCable.XMm - rightSection.WidthMm / 2.0));
                }
            }
            double axis = Ixdavel.Core.Kl.PairSpacing.AxisM(gapM, BetweenParallelTrenchesOrDefault(), leftSegment.TopWidthMm, rightSegment.TopWidthMm, lanes);
            // The wall gap is derived from the computed axis and the two top widths, so it always
            // follows the axis.
            double wall = Ixdavel.Core.Kl.PairSpacing.WallGapM(axis, leftSegment.TopWidthMm, rightSegment.TopWidthMm);
            string text = StringTable.GetString4753() + App.Num(axis, StringTable.GetString2051())
                + StringTable.GetString11418() + App.Num(gapM, StringTable.GetString512())
                + StringTable.GetString11419() + App.Num(wall, StringTable.GetString2051())
                + StringTable.GetString11420() + App.Num(BetweenParallelTrenchesOrDefault(), StringTable.GetString512())
                + StringTable.GetString11421() + CableLayout.Reference.Norms.TrenchSource
                + StringTable.GetString1475();
            return (axis, text);
        }
    }
}
