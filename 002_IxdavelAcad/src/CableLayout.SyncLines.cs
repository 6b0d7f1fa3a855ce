/*
 * Reconciles the drawing's cable lines, trenches and crossing marks after edits. It returns the
 * report texts produced along the way. Sync runs in a fixed order: it repairs copied and moved
 * lines and copied trenches first, then reverses half-fed lines, runs the trench follow and merge
 * steps, renumbers crossings, and finally rebuilds a plan that drives the symbol, label and
 * draw-order refreshes. Most steps are wrapped so that an exception is logged to ErrorLog and the
 * remaining steps still run. CopyVertices replaces a polyline's geometry in place, and
 * FindOverlapReports turns lines that are fed only at their end so they run from the fed side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    public static List<string> Sync(Database db, Transaction tr, ProjectSettings s)
    {
        // The map gets the transaction now and its byHandle dictionary later, once crossings are
        // known. It is shared with every per-line laying filter and with the trench change check
        // near the end.
        var crossingMap = new CrossingHandleMap();
        crossingMap.transaction = tr;
        var labels = new List<string>();
        var all = AllLines(db, tr);
        var trenches = AllTrenches(db, tr, s);
        var crossings = CrossingMarks.All(db, tr);
        // With no lines, trenches or crossings the method returns the empty list before the layer
        // migration runs.
        if (all.Count == 0 && trenches.Count == 0 && crossings.Count == 0) return labels;
        LayerColors.MigrateOnce(db, tr, s);
        // ToList takes a snapshot so that removing from trenches inside the loop does not
        // invalidate the enumeration.
        foreach (var e in trenches.Where(DelegateCache.Instance.IsPendingUnchecked).ToList())
        {
            EraseTrench(db, tr, e);
            trenches.Remove(e);
            labels.Add(StringTable.PendingTrenchRemoved());
        }
        try { labels.AddRange(KlPlanEdits.Apply(db, tr, s, all)); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        // Copied lines are left out of the name set. A copy whose source still exists therefore
        // collides at the Add below and gets a new name. If the source is gone, the first copy
        // keeps the name and only later copies with that name are renamed.
        var existingNames = new HashSet<string>(all.Where(DelegateCache.Instance.IsNotCopiedLine)
            .Select(DelegateCache.Instance.LineNameD));
        // Maps a source profile id to its copy, so each profile is copied once per sync even when
        // several copied lines reference it.
        var profileCopy = new Dictionary<string, string>(StringComparer.Ordinal);
        crossingMap.byHandle = crossings.ToDictionary(DelegateCache.Instance.DescribeCrossingId);
        foreach (var l in all)
        {
            var layingFilter = new UnresolvedLayingFilter();
            layingFilter.crossingMap = crossingMap;
            layingFilter.line3 = l;
            // Copied or moved lines are always rewritten and passed to SyncVru below. Rebinding an
            // end can also set this flag.
            bool reattach = l.Copied || l.Moved;
            if (l.Copied)
            {
                string source = l.Name!;
                bool line = PoleLayout.IsLine(l);
                if (!existingNames.Add(l.Name!)) l.Name = UniqueName(existingNames, line ? StringTable.LineNamePrefix() : NamePrefix(db, tr, s));
                // Drops laying entries that the crossing map cannot resolve for this line.
                l.Laying.RemoveAll(layingFilter.IsUnresolvedCrossing);
                foreach (var m in l.Laying.Where(DelegateCache.Instance.IsMarkKind))
                {
                    // Marks with an unparsable closed-crossing value or no profile id are left
                    // untouched.
                    var cc = Ixdavel.Core.Kl.ClosedCrossing.Parse(m.Closed);
                    if (cc is null || string.IsNullOrEmpty(cc.ProfileId)) continue;
                    if (!profileCopy.TryGetValue(cc.ProfileId!, out var copyId))
                        profileCopy[cc.ProfileId!] = copyId = KlProfile.Copy(db, tr, cc.ProfileId!);
                    cc.ProfileId = copyId;
                    m.Closed = cc.Serialize();
                }
                labels.Add($"{(line ? StringTable.CopiedLineLabel() : StringTable.CopiedCableLabel())}{StringTable.GetString53()}{l.Name}{StringTable.CopiedFromText()}{source}{StringTable.CopiedSuffix()}");
            }
            // Only lines with an unbound end are rebound. Reports are kept, and a rewrite is
            // forced, only when an end id actually changed.
            if (l.StartId.IsNull || l.EndId.IsNull)
            {
                var pl = (Polyline)tr.GetObject(l.Id, OpenMode.ForRead);
                var oldStart = l.StartId; var oldEnd = l.EndId;
                var bound = BindEnds(db, tr, pl, l, s, true);
                if (l.StartId != oldStart || l.EndId != oldEnd) { labels.AddRange(bound); reattach = true; }
            }
            if (reattach) { WriteLine(tr, l); SyncVru(db, tr, l, s); }
        }
        // Runs after rebinding, so ends bound in the loop above already count when deciding which
        // lines to reverse.
        try { labels.AddRange(FindOverlapReports(db, tr, s, all)); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        var existingTrNames = new HashSet<string>(trenches
            .Where(DelegateCache.Instance.IsNotCopiedTrench).Select(DelegateCache.Instance.TrenchNameG));
        foreach (var te in trenches.Where(DelegateCache.Instance.IsCopied))
        {
            // The name is captured before a possible rename, so the peer lookup below searches by
            // the copy's original name. When no peer is found, the report uses the fallback text.
            var nameFilter = new TrenchNameFilter();
            nameFilter.originalName = te.Name;
            if (!existingTrNames.Add(te.Name!))
                te.Name = UniqueName(existingTrNames, StringTable.TrenchNamePrefix());
            WriteTrench(tr, te, false);
            string own = WrapTrenchReference(te, ResolveObjectNames(tr, te.Members));
            var peer = trenches.FirstOrDefault(nameFilter.IsSameNameLive);
            labels.Add($"{StringTable.TrenchNamedPrefix()}{own}{StringTable.TrenchPeerText()}{(peer == null ? StringTable.GetString30() : WrapTrenchReference(peer, ResolveObjectNames(tr, peer.Members)))}{StringTable.TrenchMembersSeparator()}{(te.Members.Count > 0 ? StringTable.TrenchWithMembersSuffix() : StringTable.TrenchEmptySuffix())}");
        }
        // Shared across the three follow steps, which all receive the same set.
        var followTouched = new HashSet<ObjectId>();
        if (FollowTrenchEdits)
            try { labels.AddRange(AlignTrenchRoutes(db, tr, s, trenches, followTouched)); }
            catch (System.Exception ex) { FollowLog?.Add($"{StringTable.FollowErrorPrefix()}{ex.Message}{StringTable.GetString53()}{ex.StackTrace?.Split('\n').FirstOrDefault()}"); ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        if (FollowTrenchEdits)
            try { labels.AddRange(MatchTrenchAxes(db, tr, s, trenches, followTouched)); }
            catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        if (FollowTrenchEdits)
            try { labels.AddRange(OfferLoneEdits(db, tr, s, followTouched)); }
            catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        try { labels.AddRange(MergeDuplicateTrenches(db, tr, s, trenches)); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        try { labels.AddRange(FindOverlapReports(db, tr, s, trenches)); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }

        var seenCross = new HashSet<int>(crossings.Where(DelegateCache.Instance.IsNotCopiedCrossing).Select(DelegateCache.Instance.CrossingNumber));
        foreach (var cr in crossings.Where(DelegateCache.Instance.IsCopiedCrossing))
        {
            // A colliding copy gets the smallest positive number not yet used. For example, with
            // {1, 2, 4} taken and the copy numbered 2, n stops at 3. A copy with an unused number
            // keeps it and reserves it.
            if (!seenCross.Add(cr.Number)) { int n = 1; while (!seenCross.Add(n)) n++; cr.Number = n; }
            CrossingMarks.Write(db, tr, cr, s);
            CrossingMarks.ApplyPipe(db, tr, cr, s, false, false);
            labels.Add($"{StringTable.CrossingNumberPrefix()}{cr.Number}{StringTable.CrossingLinesText()}{cr.Lines.Count}{StringTable.CrossingSuffix()}");
        }

        if (all.Count + trenches.Count > 0)
        {
            if (s.TrenchSections) try { labels.AddRange(ApplyPendingLabelNumbers(db, tr, s)); }
                catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            // One plan is built after all the edits above and is shared by every refresh in this
            // block.
            KlPlan plan = Plan(db, tr, s);
            if (all.Count > 0)
            {
                SyncPipeSymbols(db, tr, s, plan);
                KlClosed.SyncPits(db, tr, s, plan);
                // Distinct ensures each leader crossing is refreshed once, even when several plan
                // entries point to it.
                foreach (var cr in plan.Crossings.Select(DelegateCache.Instance.CrossingOf).Distinct().Where(DelegateCache.Instance.IsLeader))
                    CrossingMarks.RefreshLeader(db, tr, cr, s);
            }
            try { SyncTkLabels(db, tr, s, plan); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            try { ArrangeDrawOrder(db, tr, plan); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            try { UpdateHoverTips(db, tr, s, plan); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            try { SyncTkTicks(db, tr, s, plan); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            try { var pl = SaveSectionSummary(db, tr, plan); if (pl != null) labels.Add(pl); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            try { Commands.NormalizeFormulaLayout(db, tr, s); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            if (s.TrenchSections)
                try { KlSection.RetitleStale(db, tr, s, plan); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            // Remove returns true only when the database was still registered. Orphan handling
            // therefore runs on this database's first sync and not again until it is added back.
            if (OpenDatabases.Dbs.Remove(db))
                try { KlSection.Orphans(db, tr, s, plan); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        }
        if (all.Count + trenches.Count > 0) UpdateLabels(db, tr, s, false, null);

        try
        {
            // Trenches are read again from the drawing, so this pass sees the state left by the
            // merges and erasures above.
            foreach (var full in AllTrenches(db, tr, s).Where(DelegateCache.Instance.HasMembersNotCopied))
            {
                var changed = new ChangedPolylineFilter();
                changed.owner8 = crossingMap;
                if (tr.GetObject(full.Id, OpenMode.ForRead) is not Polyline hp) continue;
                changed.expectedHashes = NzStore.Read(tr, hp);
                // A trench without stored hashes is skipped. Otherwise it is rewritten when the
                // stored vertex hash differs from the current vertex serialization, or when any
                // member polyline is reported changed.
                if (changed.expectedHashes is not null && (changed.expectedHashes.GetValueOrDefault(StringTable.VertexHashKey()) != SerializeVertices(hp)
                    || full.Members.Any(changed.IsChangedPolyline)))
                {
                    var live = ReadTrench(tr, full.Id);
                    if (live is not null) WriteTrench(tr, live, true);
                }
            }
        }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
        // Hidden references are expanded only when some report contains the separator. The plan is
        // rebuilt so the expansion sees the final state. If building the plan fails, null is
        // passed to the expander.
        if (labels.Any(DelegateCache.Instance.HasInvisibleSeparator))
        {
            KlPlan? lastPlan = null;
            try { lastPlan = Plan(db, tr, s); }
            catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.SyncErrorTitle(), StringTable.SyncErrorStep()); }
            for (int i = 0; i < labels.Count; i++)
                labels[i] = ExpandHiddenReferences(lastPlan, labels[i]);
        }
        return labels;
    }

    /// <summary>Вершины и выпуклости f переносятся в d штатными методами; ширина d сохраняется.</summary>
    internal static void CopyVertices(Polyline d, Polyline f)
    {
        // AddVertexAt below passes zero start and end widths, so the width captured here is
        // assigned back at the end.
        double width = d.ConstantWidth;
        int count = f.NumberOfVertices;
        while (d.NumberOfVertices > Math.Max(count, 2)) d.RemoveVertexAt(d.NumberOfVertices - 1);
        for (int i = 0; i < count; i++)
        {
            // Existing vertices are overwritten in place and any extra ones are appended, so d
            // keeps its object identity.
            if (i < d.NumberOfVertices)
            {
                d.SetPointAt(i, f.GetPoint2dAt(i));
                d.SetBulgeAt(i, f.GetBulgeAt(i));
            }
            else d.AddVertexAt(i, f.GetPoint2dAt(i), f.GetBulgeAt(i), 0, 0);
        }
        d.Elevation = f.Elevation;
        d.ConstantWidth = width;
    }

    /// <summary>Разворачивает линии, к которым питание подходит не с начала; не более 10 проходов.</summary>
    internal static List<string> FindOverlapReports(Database db, Transaction tr, ProjectSettings s, List<KlLineRecord> all)
    {
        var danglingFilter = new DanglingLineFilter();
        danglingFilter.transaction = tr;
        var labels = new List<string>();
        // Only lines passing the dangling filter are considered. The same filter instance is
        // reused by every pass's half-fed check.
        var free = all.Where(danglingFilter.IsDanglingLine).ToList();
        // Each reversal changes which ends are fed, so feeding is recomputed per pass. The loop
        // stops early once a pass finds nothing to reverse.
        for (int pass = 0; pass < 10; pass++)
        {
            var halfFed = new HalfFedLineFilter();
            halfFed.danglingFilter = danglingFilter;
            halfFed.fedEnds = new HashSet<ObjectId>();
            foreach (var l in free) foreach (var id in new[] { l.StartId, l.EndId })
                if (FeedChecks.Read(tr, id) is not null || HasLivePole(DistributionBoard.Read(tr, id))) halfFed.fedEnds.Add(id);
            bool grow = true;
            // Propagates feeding to a fixed point. For example, a chain A→B→C with A fed marks B
            // in one step and C in the next, regardless of list order, because the loop repeats
            // until nothing is added.
            while (grow)
            {
                grow = false;
                foreach (var l in free)
                    if (halfFed.fedEnds.Contains(l.StartId) && halfFed.fedEnds.Add(l.EndId)) grow = true;
            }
            var reversible = free.Where(halfFed.IsHalfFedLine).ToList();
            if (reversible.Count == 0) break;
            foreach (var l in reversible)
            {
                // The start terminal text is read before the swap, so the report shows the former
                // start.
                string was = TerminalText(tr, l.StartId, l.StartText);
                ((Polyline)tr.GetObject(l.Id, OpenMode.ForWrite)).ReverseCurve();
                (l.StartId, l.EndId) = (l.EndId, l.StartId);
                (l.StartText, l.EndText) = (l.EndText, l.StartText);
                // The swapped ids and texts must be written back and VRU synced, or the record
                // would disagree with the reversed polyline.
                WriteLine(tr, l);
                SyncVru(db, tr, l, s);
                labels.Add($"{StringTable.ReversedLinePrefix()}{l.Name}{StringTable.ReversedFromText()}{was}{StringTable.ReversedToText()}{TerminalText(tr, l.StartId, StringTable.GetString30())}{StringTable.ReversedSuffix()}");
            }
        }
        return labels;
    }
}
