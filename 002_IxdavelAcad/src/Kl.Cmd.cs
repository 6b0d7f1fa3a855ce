/*
 * Builds the list of tidy-up rows for a cable plan. Each row carries its text, a key, a section
 * number, the objects to highlight and, where the change can be made automatically, an action to
 * run later. BuildTidyItems reads one plan inside a transaction and turns unused lines, flagged
 * trenches, trench gaps, overlapping trenches, off-axis lines, close line pairs and blocked pairs
 * into rows. It then counts label and document changes in a second pass. The row actions are
 * methods on small job objects that reach a shared PlanRun holding the plan, the tight-gap map and
 * the line groups. PlanContext7 holds the drawing and settings and carries the two actions that
 * commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Texts = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        // Builds the tidy rows for the cable plan. The label and document
        // counts in the last two rows come from a pass that is rolled back.
        internal static List<RowEntry> BuildTidyItems(Database db, ProjectSettings s)
        {
            // ctx outlives the first transaction because the label and document rows at the end
            // bind their actions to it, and those actions open their own transactions when run.
            var ctx = new PlanContext7();
            ctx.Db3 = db;
            ctx.Settings = s;
            var rows = new List<RowEntry>();
            // These are set only by the second pass below and feed the text of the two section-3
            // rows.
            int tkLabels, retitled, docs;

            using (var tr = ctx.Db3.TransactionManager.StartTransaction())
            {
                var run = new PlanRun();
                run.Updater = ctx;
                // One plan is built here, and every job created below reaches it through run
                // rather than building its own.
                run.plan = CableLayout.Plan(run.Updater.Db3, tr, run.Updater.Settings);

                // Unused entries pair a line id with a trench id. Duplicates are dropped and the
                // entries are grouped by trench, so one row is made per trench: (L1,T), (L2,T),
                // (L1,T) give one row for T with lines L1 and L2.
                foreach (var res in run.plan.Unused.Distinct().GroupBy(x => x.Item2))
                {
                    var job = new TrenchDrawJob();
                    job.Context = run;
                    job.Trench7 = job.Context.FindTrench(res.Key);
                    // A trench id with no trench in plan.Trenches gives no row.
                    if (job.Trench7 == null) continue;
                    job.lines = res.Select(x => x.Item1).Distinct().ToList();
                    // True when every member line of the trench is among this group's unused
                    // lines; it selects the fully-covered note at the end of the text.
                    bool closesClean = job.Trench7.Members.All(job.lines.Contains);
                    // The norm text is chosen in order: every line doubled, then any line passing
                    // the check, then the default.
                    string dom = job.lines.All(job.IsDoubledWithTrench) ? Texts.ReserveNormAll()
                        : job.lines.Any(job.IsDoubledWithTrenchCheck) ? Texts.ReserveNormAny()
                        : Texts.ReserveNormDefault();
                    job.TrenchId = job.Trench7.Id;
                    job.shown = job.Context.ShownName(job.Trench7);
                    var entry = new RowEntry();
                    var row = new Ui.TidyRow
                    {
                        Key = Texts.UnusedKeyPrefix() + CableLayout.HandleOf(job.TrenchId),
                        Section = 1,
                        Checked = true,
                        Measurable = true,
                        CanShow = true,
                        Where = job.shown
                    };
                    row.What = Texts.ReserveWhatStart()
                        + string.Join(Texts.GetString223(), job.lines.Select(job.Context.LineNameOrUnknown))
                        + Texts.ReserveWhatMiddle() + job.shown + Texts.ClauseSeparator() + dom
                        + (closesClean ? Texts.ReserveFullyCoveredNote() : Texts.GetString30());
                    entry.Row = row;
                    // The trench is highlighted first, followed by the unused lines.
                    entry.Show = new List<ObjectId> { job.TrenchId }.Concat(job.lines).ToList();
                    entry.Apply = job.DrawTrench;
                    rows.Add(entry);
                }

                // Each trench the cached predicate keeps gets a row whose action refreshes that
                // trench.
                foreach (var t in run.plan.Trenches.Where(DelegateCache.Instance.IsUnusedTrench2))
                {
                    var job = new TrenchRefreshJob();
                    job.Context = run;
                    job.TrenchId = t.Id;
                    rows.Add(new RowEntry
                    {
                        Row = new Ui.TidyRow
                        {
                            Key = Texts.EmptyTrenchKeyPrefix() + CableLayout.HandleOf(job.TrenchId),
                            Section = 1,
                            Checked = true,
                            Measurable = true,
                            CanShow = true,
                            Where = job.Context.ShownName(t),
                            What = Texts.DrawPrefix() + job.Context.ShownName(t) + Texts.EmptyTrenchWhatEnd()
                        },
                        Show = new List<ObjectId> { job.TrenchId },
                        Apply = job.RefreshTrench
                    });
                }

                // Each gap entry gives a trench, its sections and the branch gaps whose cumulative
                // lengths are shown as cnt.
                foreach (var (t, secs, brGaps) in CableLayout.PlanTrenchGaps(run.plan))
                {
                    var section = new SectionRowBuilder();
                    section.Context = run;
                    section.TrenchId = t.Id;
                    string w = section.Context.ShownName(t);
                    string cnt = CableLayout.CumulativeLengths(brGaps);
                    // hor sums the cached value over the sections the first predicate keeps. A
                    // total below 1.0 selects the short-run text.
                    double hor = secs.Where(DelegateCache.Instance.CountConsumerNodes).Sum(DelegateCache.Instance.GetHandleId);
                    // each is true only when more than one section passes the predicate, which
                    // chooses the per-section text over the single horizontal text.
                    bool each = secs.Count(DelegateCache.Instance.GetSegmentsFromTuple) > 1;

                    string what;
                    // Undrawn trench text is picked in order: no sections, short total, a single
                    // section, then several. For example, two passing sections with hor 3.5 give
                    // the each-section text.
                    if (!t.Drawn)
                    {
                        if (secs.Count == 0)
                            what = Texts.DrawPrefix() + w + Texts.ColonSeparator()
                                + CableLayout.DescribeTrenchLayout(section.Context.plan, t) + Texts.NarrowEnd();
                        else if (hor < 1.0)
                            what = Texts.DrawPrefix() + w + Texts.ShortRunMiddle()
                                + App.Num(1.0, Texts.NumberFormat1()) + Texts.ShortRunEnd();
                        else if (!each)
                            what = Texts.HorizontalStart() + w + Texts.TrenchCountSeparator() + cnt + Texts.HorizontalEnd();
                        else
                            what = Texts.EachSectionStart() + w + Texts.TrenchCountSeparator() + cnt + Texts.EachSectionEnd();
                    }
                    else
                    {
                        // Drawn trenches get a shorter text that carries only the name and the
                        // lengths.
                        what = w + Texts.ColonSeparator() + cnt + Texts.DrawnTrenchEnd();
                    }
                    // Drawn trenches still get a row but start unchecked, so their action runs
                    // only if the user ticks it.
                    rows.Add(new RowEntry
                    {
                        Row = new Ui.TidyRow
                        {
                            Key = Texts.TrenchKeyPrefix() + CableLayout.HandleOf(section.TrenchId),
                            Section = 1,
                            Checked = !t.Drawn,
                            Measurable = true,
                            CanShow = true,
                            Where = w,
                            What = what
                        },
                        Show = new List<ObjectId> { section.TrenchId },
                        Apply = section.ApplyToMatching
                    });
                }

                // Overlap groups are read from the drawing in this transaction rather than from
                // run.plan. The third value says whether the overlap may be merged as a duplicate.
                foreach (var (ids, len, dup) in FindOverlapGroups(run.Updater.Db3, tr, run.Updater.Settings, null))
                {
                    var retry = new MergeRetryJob();
                    retry.Context = run;
                    retry.AllowDuplicates = dup;
                    // Ids with no trench in the plan are dropped; with fewer than two left there
                    // is no overlap to show.
                    var trenches = ids.Select(retry.Context.FindTrench).Where(x => x != null).Select(x => x).ToList();
                    if (trenches.Count < 2) continue;
                    var idList = ids.ToList();
                    string where = string.Join(Texts.GetString223(), trenches.Select(retry.Context.ShownName));
                    // Default keeper: the trench with the most members, ties broken by greater
                    // length. It is replaced below when a merge is possible.
                    TrenchRecord keeper = trenches.OrderByDescending(DelegateCache.Instance.MemberCount)
                        .ThenByDescending(DelegateCache.Instance.TrenchLength3).First();
                    string head = Texts.OverlapStart()
                        + string.Join(Texts.CommaSeparator(), trenches.Select(retry.Context.DescribeTrenchMembers))
                        + Texts.OverlapMiddle() + App.Num(len, Texts.NumberFormat2()) + Texts.OverlapUnit();
                    string text = head + (retry.AllowDuplicates ? Texts.GetString30() : Texts.OverlapNotDuplicate()) + Texts.OverlapEnd();

                    // Splits the ids into trenches that can be merged and reasons for those that
                    // cannot; the reasons feed the row text.
                    var (merge, reasons) = CollectDuplicateTrenches(tr, retry.Context.Updater.Settings, retry.Context.plan, idList);
                    retry.merge = merge;
                    // At least two mergeable trenches are needed. Otherwise the row is disabled,
                    // not measurable and has no action.
                    bool canMerge = retry.merge.Count >= 2;
                    if (canMerge)
                        keeper = trenches.Where(retry.IsMergeTarget)
                            .OrderByDescending(DelegateCache.Instance.TrenchMemberCount3)
                            .ThenByDescending(DelegateCache.Instance.GetTrenchLength2).First();
                    string why = reasons.Count > 0
                        ? Texts.ReasonPrefix() + string.Join(Texts.CommaSeparator(), reasons)
                        : Texts.GetString30();

                    // The key joins the sorted handles, so the same set of trenches gives the same
                    // key in whatever order the overlap finder returns it. Overlaps not allowed as
                    // duplicates go to section 2 and start unchecked even when mergeable.
                    var row = new Ui.TidyRow
                    {
                        Key = Texts.OverlapKeyPrefix() + string.Join(Texts.GetString30(),
                            idList.Select(CableLayout.HandleOf).OrderBy(h => h)),
                        Section = retry.AllowDuplicates ? 1 : 2,
                        Checked = canMerge & retry.AllowDuplicates,
                        Enabled = canMerge,
                        Measurable = canMerge,
                        CanShow = true,
                        Where = where
                    };
                    // When the norm has no positive cable limit, the text shows 6.
                    row.What = canMerge
                        ? text + Texts.MergeInto() + retry.Context.ShownName(keeper) + Texts.MaxCablesStart()
                            + (CableLayout.Reference.Norms.MaxCablesInTrench > 0 ? CableLayout.Reference.Norms.MaxCablesInTrench : 6)
                            + Texts.MaxCablesEnd() + why
                        : text + Texts.ManualReasonSeparator() + string.Join(Texts.CommaSeparator(), reasons);
                    // Show covers the overlapping ids plus every member line of their trenches,
                    // each once.
                    rows.Add(new RowEntry
                    {
                        Row = row,
                        Show = idList.Concat(trenches.SelectMany(x => x.Members)).Distinct().ToList(),
                        Apply = !canMerge ? null : new Action(retry.RunMergeLoop)
                    });
                }

                // OffAxis entries are collected per id: line names go into a naturally ordered set
                // and the largest need is kept. For example, (T,"L10",0.3) and (T,"L2",0.5) yield
                // {L2, L10} and 0.5.
                var offAxis = new Dictionary<ObjectId, (SortedSet<string>, double)>();
                foreach (var (id, name, need) in run.plan.OffAxis)
                {
                    if (!offAxis.TryGetValue(id, out var acc))
                    {
                        acc = (new SortedSet<string>(Ixdavel.Core.Spec.NaturalComparer.Instance), 0.0);
                        offAxis[id] = acc;
                    }
                    // acc is a value tuple, but its set is the same object as the stored one, so
                    // the name lands in the stored set. The need is written back by storing the
                    // whole tuple again.
                    acc.Item1.Add(name);
                    offAxis[id] = (acc.Item1, Math.Max(acc.Item2, need));
                }
                foreach (var kv in offAxis)
                {
                    var filter = new NamedLineFilter();
                    filter.Context = run;
                    filter.Entry = kv;
                    var job = new LayMembersJob();
                    job.Filter = filter;
                    // The trench is found by the filter's match against the entry key; an entry
                    // with no matching trench gives no row.
                    var trench = job.Filter.Context.plan.Trenches.FirstOrDefault(job.Filter.MatchesEntryKey);
                    if (trench == null) continue;
                    job.TrenchId = trench.Id;
                    var row = new Ui.TidyRow
                    {
                        Key = Texts.OffAxisKeyPrefix() + CableLayout.HandleOf(job.TrenchId),
                        Section = 1,
                        Checked = true,
                        Measurable = true,
                        CanShow = true,
                        Where = job.Filter.Context.ShownName(trench)
                    };
                    row.What = Texts.OffAxisStart() + job.Filter.Context.ShownName(trench) + Texts.OffAxisLinesSeparator()
                        + string.Join(Texts.GetString223(), job.Filter.Entry.Value.Item1)
                        + Texts.OffAxisNeed() + App.Num(job.Filter.Entry.Value.Item2, Texts.NumberFormat2()) + Texts.OffAxisEnd();
                    // Show lists the trench first, then every plan line whose name the filter
                    // finds in the entry's set.
                    rows.Add(new RowEntry
                    {
                        Row = row,
                        Show = new List<ObjectId> { job.TrenchId }
                            .Concat(job.Filter.Context.plan.Lines.Where(job.Filter.NameInSet).Select(l => l.Id)).ToList(),
                        Apply = job.LayMembers
                    });
                }

                // tightRuns collects pairs that may be grouped and erased. blocked collects pairs
                // needing manual work, each with a kind, a text and the run length ToM - FromM.
                var tightRuns = new List<(KlLineRecord, KlLineRecord, double, double, double)>();
                var reserveRows = new List<RowEntry>();
                var manualRows = new List<RowEntry>();
                var seenPairs = new HashSet<string>();
                var blocked = new List<(KlLineRecord, KlLineRecord, string, string, double)>();
                // tight maps the two handles of a pair to the smallest wall gap found for it. It
                // sits on run, where GetTightValue reads it when the group rows are built.
                run.tight = new Dictionary<string, double>(StringComparer.Ordinal);
                // j starts at i + 1, so each unordered pair of plan lines is checked once.
                for (int i = 0; i < run.plan.Lines.Count; i++)
                {
                    for (int j = i + 1; j < run.plan.Lines.Count; j++)
                    {
                        LinePair pair;
                        pair.First3 = run.plan.Lines[i];
                        pair.Second2 = run.plan.Lines[j];
                        // A pair is skipped when either line already lists the other as beside it.
                        if (pair.First3.Beside.Contains(pair.Second2.Id) || pair.Second2.Beside.Contains(pair.First3.Id))
                            continue;
                        LineLayout layA = run.plan.Layout[pair.First3.Id];
                        LineLayout layB = run.plan.Layout[pair.Second2.Id];
                        // Each near run is a stretch along line A where B lies close, with FromM,
                        // ToM and its largest gap MaxGapM. The three numbers are passed as given.
                        foreach (var near in Ixdavel.Core.Kl.RouteGeometry.RunsNear(layA.Points, layB.Points, 1.0, 5.0, 1.0))
                        {
                            LineRunSpan span;
                            span.run = near;
                            var gap = new GapLabeler();
                            gap.Context = run;
                            // The run is judged at its midpoint along A; a run from 12 to 18 gives
                            // mid 15.
                            gap.mid = (span.run.FromM + span.run.ToM) / 2.0;
                            gap.FirstPiece = layA.Pieces.FirstOrDefault(gap.ContainsMid);
                            // Only runs whose piece of A at mid is laid in earth count. A continue
                            // inside this loop skips just this run, not the whole pair.
                            if (gap.FirstPiece == null || !Ixdavel.Core.Kl.LayingKinds.InEarth(gap.FirstPiece.Laying.Kind))
                                continue;
                            // If A's trench at this spot already holds B, the two already share a
                            // trench and the run is skipped.
                            if (gap.FirstPiece.Shared != null && gap.FirstPiece.Shared.Trench.Members.Contains(pair.Second2.Id))
                                continue;
                            // The point of A at mid is projected onto B. The position along B
                            // becomes ProbeM, which picks B's piece.
                            var at = Ixdavel.Core.Kl.RouteGeometry.PointAt(layA.Points, gap.mid);
                            var closest = Ixdavel.Core.Kl.RouteGeometry.Closest(layB.Points, at.X, at.Y);
                            gap.ProbeM = closest.Item2;
                            gap.SecondPiece = layB.Pieces.FirstOrDefault(gap.ContainsProbe);
                            // touching means a largest gap under 0.1. outside is true when either
                            // piece has no shared trench, including when B has no piece at ProbeM.
                            bool touching = span.run.MaxGapM < 0.1;
                            bool outside = gap.FirstPiece.Shared == null || gap.SecondPiece?.Shared == null;

                            // When one line is the reserve of the other, the pair gets a reserve
                            // row instead of going into the grouping.
                            if (pair.First3.ReserveId == pair.Second2.Id || pair.Second2.ReserveId == pair.First3.Id)
                            {
                                var select = new LinePairSelection();
                                select.Labeler = gap;
                                // Several near runs of one pair would give several rows. The
                                // handle key keeps only the first, so Where names that first run's
                                // span.
                                if (!seenPairs.Add(CableLayout.HandleOf(pair.First3.Id) + CableLayout.HandleOf(pair.Second2.Id)))
                                    continue;
                                // A catI pair still gets a row, but the row is disabled, not
                                // measurable and gets no action.
                                bool catI = CableLayout.PairCatI(pair.First3, pair.Second2);
                                select.SecondLine = pair.Second2;
                                select.FirstLine = pair.First3;
                                var row = new Ui.TidyRow
                                {
                                    Key = Texts.ReserveTightKeyPrefix() + CableLayout.HandleOf(pair.First3.Id) + CableLayout.HandleOf(pair.Second2.Id),
                                    Section = 2,
                                    Checked = false,
                                    Enabled = !catI,
                                    Measurable = !catI,
                                    CanShow = true
                                };
                                row.Where = Texts.RunWherePrefix() + App.Num(span.run.FromM, Texts.GetString342())
                                    + Texts.RangeSeparator() + App.Num(span.run.ToM, Texts.GetString342())
                                    + Texts.GetString53() + pair.First3.Name;
                                row.What = catI
                                    ? Ixdavel.Core.Reference.Norms385.L(pair.First3.Name + Texts.PairSeparator() + pair.Second2.Name + Texts.ReservePairCatIEnd())
                                    : pair.First3.Name + Texts.PairSeparator() + pair.Second2.Name + Texts.ReservePairEnd();
                                var entry = new RowEntry { Row = row, Show = new List<ObjectId> { pair.First3.Id, pair.Second2.Id } };
                                if (!catI)
                                    entry.Apply = select.SelectLines;
                                reserveRows.Add(entry);
                            }
                            else if (!touching && !outside)
                            {
                                // Reached only with both pieces in trenches. Each top width is
                                // read at its own line's position: mid on A and ProbeM on B.
                                double wallA = gap.Context.TopWidthAt(gap.FirstPiece.Shared, gap.mid);
                                double wallB = gap.Context.TopWidthAt(gap.SecondPiece.Shared, gap.ProbeM);
                                // Both widths must be positive, and the wall gap from WallGapM
                                // must fall short of the required spacing by more than 1e-6. A gap
                                // equal to the norm within rounding therefore does not count as
                                // tight.
                                if (wallA > 0.0 && wallB > 0.0
                                    && Ixdavel.Core.Kl.PairSpacing.WallGapM(span.run.MaxGapM, wallA, wallB) < BetweenParallelTrenchesOrDefault() - 1e-6)
                                {
                                    double wall = Ixdavel.Core.Kl.PairSpacing.WallGapM(span.run.MaxGapM, wallA, wallB);
                                    string key = CableLayout.HandleOf(pair.First3.Id) + CableLayout.HandleOf(pair.Second2.Id);
                                    // Keeps the smallest wall gap over all runs of the pair, so
                                    // gaps of 0.4 and then 0.3 leave 0.3.
                                    gap.Context.tight[key] = Math.Min(wall, gap.Context.tight.TryGetValue(key, out var had) ? had : wall);
                                    TidySkipLog?.Add(pair.First3.Name + Texts.Text775() + pair.Second2.Name + Texts.TightGapLog()
                                        + App.Num(wall, Texts.NumberFormat3()) + Texts.LogDetailSeparator() + gap.DescribeGap(ref pair, ref span));
                                    tightRuns.Add((pair.First3, pair.Second2, span.run.FromM, span.run.ToM, span.run.MaxGapM));
                                }
                                else
                                {
                                    // Otherwise, including when a top width is not positive, the
                                    // pair lies in different trenches and is blocked for manual
                                    // work.
                                    TidySkipLog?.Add(pair.First3.Name + Texts.Text775() + pair.Second2.Name + Texts.WideGapLog()
                                        + gap.DescribeGap(ref pair, ref span));
                                    blocked.Add((pair.First3, pair.Second2, Texts.KindDifferentTrenches(),
                                        gap.Context.ShownName(gap.FirstPiece.Shared.Trench) + Texts.CommaSeparator()
                                        + gap.Context.ShownName(gap.SecondPiece.Shared.Trench),
                                        span.run.ToM - span.run.FromM));
                                }
                            }
                            else
                            {
                                // Touching or outside a trench: if A's trench already holds B's
                                // reserve line, the pair is blocked as a reserve-trench case. The
                                // next check is the same test with the roles swapped.
                                if (gap.FirstPiece.Shared != null && !pair.Second2.ReserveId.IsNull
                                    && gap.FirstPiece.Shared.Trench.Members.Contains(pair.Second2.ReserveId))
                                {
                                    TidySkipLog?.Add(pair.First3.Name + Texts.Text775() + pair.Second2.Name + Texts.ReserveInTrenchLog()
                                        + pair.Second2.Name + Texts.ReserveOfLog() + pair.First3.Name + Texts.ClauseSeparator()
                                        + gap.DescribeGap(ref pair, ref span));
                                    blocked.Add((pair.First3, pair.Second2, Texts.KindReserveTrench(),
                                        Texts.ReserveTrenchTextStart() + gap.Context.ShownName(gap.FirstPiece.Shared.Trench)
                                        + Texts.ClauseSeparator() + gap.Context.LineNameOrUnknown(pair.Second2.ReserveId)
                                        + Texts.ReserveTrenchTextEnd() + pair.Second2.Name,
                                        span.run.ToM - span.run.FromM));
                                    continue;
                                }
                                if (gap.SecondPiece?.Shared != null && !pair.First3.ReserveId.IsNull
                                    && gap.SecondPiece.Shared.Trench.Members.Contains(pair.First3.ReserveId))
                                {
                                    TidySkipLog?.Add(pair.First3.Name + Texts.Text775() + pair.Second2.Name + Texts.ReserveInTrenchLog()
                                        + pair.First3.Name + Texts.ReserveOfLog() + pair.Second2.Name + Texts.ClauseSeparator()
                                        + gap.DescribeGap(ref pair, ref span));
                                    blocked.Add((pair.First3, pair.Second2, Texts.KindReserveTrench(),
                                        Texts.ReserveTrenchTextStart() + gap.Context.ShownName(gap.SecondPiece.Shared.Trench)
                                        + Texts.ClauseSeparator() + gap.Context.LineNameOrUnknown(pair.First3.ReserveId)
                                        + Texts.ReserveTrenchTextEnd() + pair.First3.Name,
                                        span.run.ToM - span.run.FromM));
                                    continue;
                                }
                                // With no blocking reason, the pair joins tightRuns like a tight
                                // pair but gets no tight entry.
                                TidySkipLog?.Add(pair.First3.Name + Texts.Text775() + pair.Second2.Name + Texts.NoTrenchLog()
                                    + gap.DescribeGap(ref pair, ref span));
                                tightRuns.Add((pair.First3, pair.Second2, span.run.FromM, span.run.ToM, span.run.MaxGapM));
                            }
                        }
                    }
                }

                // run.groups holds every group before any group job is built below.
                run.groups = new List<List<KlLineRecord>>();
                // Runs are split by run.IsNotTight and run.IsTight and grouped separately. The
                // untight groups come first, and each group is flagged with which split it came
                // from.
                var groups = MergeConnectedLines(tightRuns.Where(run.IsNotTight)).Select(g => (g, false))
                    .Concat(MergeConnectedLines(tightRuns.Where(run.IsTight)).Select(g => (g, true)))
                    .ToList();
                run.groups.AddRange(groups.Select(x => x.Item1));
                foreach (var (g, tightGroup) in groups)
                {
                    var grp = new GroupContext();
                    grp.Context = run;
                    grp.Group7 = g;
                    grp.tightGroup = tightGroup;
                    var builder = new GroupRowBuilder();
                    builder.Filter = grp;
                    builder.ids = builder.Filter.Group7.Select(l => l.Id).ToList();
                    // runs keeps the tight runs the builder accepts for this group.
                    var runs = tightRuns.Where(builder.IsRemovable).ToList();
                    string names = string.Join(Texts.GetString223(), builder.Filter.Group7.Select(l => l.Name)
                        .OrderBy(n => n, Ixdavel.Core.Spec.NaturalComparer.Instance));
                    // The largest cached value over these runs becomes the row's Where.
                    double widest = runs.Max(DelegateCache.Instance.CalcLineName);
                    string reason = Texts.GetString30();
                    // Reason precedence: a locked group wins. Otherwise the first line in group
                    // order with a custom-sized trench piece, street laying or only AGV pieces
                    // sets the reason and stops the search.
                    if (builder.Filter.Group7.Any(builder.Filter.InGroup))
                    {
                        reason = Texts.GroupLockedReason();
                    }
                    else
                    {
                        foreach (var line in builder.Filter.Group7)
                        {
                            LineLayout lay = builder.Filter.Context.plan.Layout[line.Id];
                            LinePiece custom = lay.Pieces.FirstOrDefault(DelegateCache.Instance.HasCustomSharedSettings);
                            if (custom != null)
                            {
                                reason = line.Name + Texts.CustomTrenchReason() + builder.Filter.Context.ShownName(custom.Shared.Trench)
                                    + Texts.Text710() + custom.Shared.Trench.Settings.CustomWidthMm
                                    + Texts.GetString343() + custom.Shared.Trench.Settings.CustomDepthMm + Texts.CustomTrenchReasonEnd();
                                break;
                            }
                            if (line.Laying.Any(DelegateCache.Instance.IsStreetLaying))
                            {
                                reason = line.Name + Texts.StreetLayingReason();
                                break;
                            }
                            // The Count check matters because All is true on an empty list.
                            if (lay.Pieces.Count > 0 && lay.Pieces.All(DelegateCache.Instance.HasLayingKindAgv))
                            {
                                reason = line.Name + Texts.AgvLayingReason();
                                break;
                            }
                        }
                    }
                    bool allClear = runs.All(DelegateCache.Instance.CalcResultOf);
                    // gaps are the stored tight values for these runs. Any value switches the text
                    // to the tight-gap message and the action to EraseTight.
                    var gaps = runs.Select(builder.Filter.Context.GetTightValue).Where(v => v.HasValue).Select(v => v.Value).ToList();

                    var row = new Ui.TidyRow
                    {
                        Key = (builder.Filter.tightGroup ? Texts.TightGroupKeyPrefix() : Texts.CloseGroupKeyPrefix())
                            + string.Join(Texts.GetString30(), builder.ids.Select(CableLayout.HandleOf).OrderBy(h => h)),
                        Section = 2,
                        Checked = false,
                        Enabled = reason.Length == 0,
                        Measurable = reason.Length == 0,
                        CanShow = true,
                        Where = App.Num(widest, Texts.GetString342()) + Texts.GroupWhereUnit()
                    };
                    // Text precedence: a manual reason first, then the smallest tight gap against
                    // the required spacing, then the clear or short-run note.
                    if (reason.Length > 0)
                        row.What = names + Texts.ManualReasonSeparator() + reason;
                    else if (gaps.Count > 0)
                        row.What = names + Texts.TightGroupStart() + App.Num(Math.Max(0.0, gaps.Min()), Texts.NumberFormat3())
                            + Texts.TightGroupNeed() + App.Num(BetweenParallelTrenchesOrDefault(), Texts.NumberFormat1())
                            + Texts.TightGroupSource() + CableLayout.Reference.Norms.TrenchSource + Texts.TightGroupEnd();
                    else
                        row.What = allClear
                            ? names + Texts.GroupAllClear()
                            : names + Texts.GroupShortRunStart() + App.Num(1.0, Texts.NumberFormat1()) + Texts.GroupShortRunEnd();
                    // Only rows without a reason get an action and stay among the automatic rows;
                    // the rest go to manualRows.
                    var entry = new RowEntry { Row = row, Show = builder.ids };
                    if (reason.Length == 0)
                        entry.Apply = gaps.Count > 0 ? new Action(builder.EraseTight) : new Action(builder.EraseTightNoFlag);
                    (reason.Length == 0 ? rows : manualRows).Add(entry);
                }

                // Blocked pairs are handled per kind, so a line blocked under both kinds can
                // appear in one component of each.
                foreach (var kind in new[] { Texts.KindDifferentTrenches(), Texts.KindReserveTrench() })
                {
                    var byKind = new KindGroupContext();
                    byKind.Context = run;
                    byKind.kind = kind;
                    var pairs = blocked.Where(byKind.IsUnlinkedOfKind).ToList();
                    var visited = new HashSet<ObjectId>();
                    foreach (var seed in pairs)
                    {
                        var component = new ComponentBuilder();
                        // A seed whose first line is already in a component is skipped. visited is
                        // shared by all components of this kind.
                        if (!visited.Add(seed.Item1.Id)) continue;
                        component.comp = new HashSet<ObjectId> { seed.Item1.Id };
                        var queue = new Queue<ObjectId>();
                        queue.Enqueue(seed.Item1.Id);
                        // A breadth-first walk over the pairs touching each dequeued line reaches
                        // every line linked by any chain. Pairs (A,B), (B,C) and (D,E) give the
                        // components {A,B,C} and {D,E}.
                        while (queue.Count > 0)
                        {
                            var node = new ComponentNode();
                            node.TargetId = queue.Dequeue();
                            foreach (var edge in pairs.Where(node.TouchesTarget))
                            {
                                ObjectId other = edge.Item1.Id == node.TargetId ? edge.Item2.Id : edge.Item1.Id;
                                if (component.comp.Add(other))
                                {
                                    visited.Add(other);
                                    queue.Enqueue(other);
                                }
                            }
                        }
                        // edges are all pairs of this kind that touch the component; they supply
                        // the detail text and the longest length.
                        var edges = pairs.Where(component.TouchesComponent).ToList();
                        var members = component.comp.ToList();
                        string names = string.Join(Texts.GetString223(), members.Select(byKind.Context.LineNameOrUnknown)
                            .OrderBy(n => n, Ixdavel.Core.Spec.NaturalComparer.Instance));
                        // For different trenches the detail lists the distinct names the cached
                        // selector yields, in natural order. For reserve trenches it lists the
                        // distinct texts built earlier.
                        string detail = byKind.kind == Texts.KindDifferentTrenches()
                            ? Texts.DifferentTrenchesStart() + string.Join(Texts.CommaSeparator(), edges
                                .SelectMany(DelegateCache.Instance.HasSpans).Distinct()
                                .OrderBy(n => n, Ixdavel.Core.Spec.NaturalComparer.Instance)) + Texts.DifferentTrenchesEnd()
                            : string.Join(Texts.CommaSeparator(), edges.Select(x => x.Item4).Distinct()) + Texts.ReserveTrenchesEnd();
                        // Where shows the longest run among the component's pairs. The row is
                        // disabled, not measurable and has no action.
                        manualRows.Add(new RowEntry
                        {
                            Row = new Ui.TidyRow
                            {
                                Key = Texts.ManualKeyPrefix() + byKind.kind
                                    + string.Join(Texts.GetString30(), members.Select(CableLayout.HandleOf).OrderBy(h => h)),
                                Section = 2,
                                Checked = false,
                                Enabled = false,
                                Measurable = false,
                                CanShow = true,
                                Where = App.Num(edges.Max(x => x.Item5), Texts.GetString342()) + Texts.ManualWhereUnit(),
                                What = names + Texts.ManualWhatSeparator() + detail
                            },
                            Show = members
                        });
                    }
                }
                // Final order: automatic rows, then manual rows, then reserve rows sorted by the
                // cached key, then the two section-3 rows.
                rows.AddRange(manualRows);
                rows.AddRange(reserveRows.OrderBy(DelegateCache.Instance.DisabledRowCount));
                tr.Commit();
            }

            tkLabels = 0;
            retitled = 0;
            docs = 0;
            // The counts come from real changes made in a nested transaction. The inner commit
            // hands them to outer, and aborting outer rolls all of them back.
            using (var outer = ctx.Db3.TransactionManager.StartTransaction())
            {
                using (var tr = ctx.Db3.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(ctx.Db3, tr, ctx.Settings);
                    // With trench sections off, tkLabels and retitled stay 0 and the labels row
                    // shows the disabled text instead.
                    if (ctx.Settings.TrenchSections)
                    {
                        tkLabels = CableLayout.SyncTkLabels(ctx.Db3, tr, ctx.Settings, plan);
                        retitled = KlSection.RetitleStale(ctx.Db3, tr, ctx.Settings, plan);
                    }
                    docs = UpdateDocuments2(ctx.Db3, tr, ctx.Settings);
                    tr.Commit();
                }
                outer.Abort();
            }

            // Both section-3 rows are always added, checked and enabled, whatever the counts are.
            var labelsRow = new Ui.TidyRow
            {
                Key = Texts.LabelsKey(),
                Section = 3,
                Checked = true,
                Enabled = true,
                Where = Texts.LabelsWhere()
            };
            labelsRow.What = !ctx.Settings.TrenchSections
                ? Texts.LabelsDisabled()
                : Texts.LabelsStart() + tkLabels + Texts.LabelsMiddle() + retitled + Texts.SentenceEnd();
            // Applying the labels row repeats the same label work through ctx and keeps it.
            rows.Add(new RowEntry { Row = labelsRow, Apply = ctx.UpdateTrenchSections });

            var docsRow = new Ui.TidyRow
            {
                Key = Texts.DocsKey(),
                Section = 3,
                Checked = true,
                Enabled = true,
                Where = Texts.DocsWhere()
            };
            docsRow.What = Texts.DocsStart() + docs + Texts.SentenceEnd();
            rows.Add(new RowEntry { Row = docsRow, Apply = ctx.RunPlanUpdate });
            return rows;
        }

        private sealed partial class PlanContext7
        {
            /// <summary>
            /// Set once in BuildTidyItems before any transaction starts and read by both row
            /// actions.
            /// </summary>
            public Database Db3;
            public ProjectSettings Settings;

            // The row jobs name the drawing and settings briefly.
            internal Database db => Db3;
            internal ProjectSettings s => Settings;

            /// <summary>Row action: brings the trench section labels and titles up to date and keeps the result.</summary>
            internal void UpdateTrenchSections()
            {
                // Each action builds a fresh plan in its own transaction, so it works on the
                // drawing as it is when the action runs.
                using (var tr = Db3.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(Db3, tr, Settings);
                    if (Settings.TrenchSections)
                    {
                        CableLayout.SyncTkLabels(Db3, tr, Settings, plan);
                        KlSection.RetitleStale(Db3, tr, Settings, plan);
                    }
                    tr.Commit();
                }
            }

            /// <summary>Row action: updates the documents (tables) drawn from the plan and keeps the result.</summary>
            internal void RunPlanUpdate()
            {
                using (var tr = Db3.TransactionManager.StartTransaction())
                {
                    UpdateDocuments2(Db3, tr, Settings);
                    tr.Commit();
                }
            }
        }

        private sealed partial class PlanRun
        {
            /// <summary>
            /// Shared by every job of one build: plan is set before the jobs are made, tight during
            /// the pair scan and groups before the group rows.
            /// </summary>
            public PlanContext7 Updater;
            public KlPlan plan;
            public Dictionary<string, double> tight;
            public List<List<KlLineRecord>> groups;

            /// <summary>
            /// A linear search over the plan's trenches that returns null when none matches; the
            /// callers above skip null.
            /// </summary>
            internal TrenchRecord FindTrench(ObjectId id) => plan.Trenches.FirstOrDefault(t => t.Id == id);

            internal string ShownName(TrenchRecord t) => CableLayout.TrenchShown(plan, t);

            /// <summary>The trench as shown on the plan with the names of the lines laid in it.</summary>
            internal string DescribeTrenchMembers(TrenchRecord t)
                => ShownName(t) + Texts.GetString53()
                   + CableLayout.JoinDistinctNames(t.Members.Select(id => plan.Line(id)?.Name ?? ""));

            /// <summary>
            /// An id with no line in the plan gets the fallback text instead of a name.
            /// </summary>
            internal string LineNameOrUnknown(ObjectId id) => plan.Line(id)?.Name ?? Texts.CRs();
        }

        /// <summary>
        /// Lines joined by the given pairs, grouped so that lines linked through any chain of pairs
        /// share a group; groups and their lines keep the order the pairs first name them in.
        /// </summary>
        private static List<List<KlLineRecord>> MergeConnectedLines(
            IEnumerable<(KlLineRecord, KlLineRecord, double, double, double)> pairs)
        {
            // Each pair starts a new group, joins the group already holding one of its lines, or
            // merges two groups. For (A,B), (C,D), (B,C) the result is [A,B], then [C,D], then
            // [A,B,C,D].
            var groups = new List<List<KlLineRecord>>();
            foreach (var (a, b, _, _, _) in pairs)
            {
                var ga = groups.FirstOrDefault(g => g.Any(l => l.Id == a.Id));
                var gb = groups.FirstOrDefault(g => g.Any(l => l.Id == b.Id));
                if (ga == null && gb == null) groups.Add(new List<KlLineRecord> { a, b });
                else if (ga == null) gb.Add(a);
                else if (gb == null) ga.Add(b);
                else if (!ReferenceEquals(ga, gb)) { ga.AddRange(gb); groups.Remove(gb); }
            }
            return groups;
        }

        /// <summary>
        /// Passed by ref, with the run span, to DescribeGap for the log text.
        /// </summary>
        private struct LinePair
        {
            public KlLineRecord First3;
            public KlLineRecord Second2;
        }

        private struct LineRunSpan
        {
            public Ixdavel.Core.Kl.NearRun run;
        }

    }
}
