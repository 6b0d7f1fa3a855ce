/*
 * Merges pipeline lines that run together into one corridor, and reconciles the trenches that
 * overlap along them. RunRepairCorridor gathers lines from the pre-selection or a single pick. It
 * previews the changes by running the labelling step inside a transaction that it then aborts. It
 * asks for confirmation, then calls BuildCorridorReport. That method repeatedly groups duplicate
 * trenches and hands each group to BuildTrenchReport, which folds the group into one kept trench
 * and splits the remainder. DiagP190S writes a hash of the current snapshot for comparing runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Kl;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// UsePickSet keeps the selection made before the command starts, so SelectImplied below can
    /// read it instead of prompting.
    /// </summary>
    [CommandMethod("NZ_KL_KORIDOR", CommandFlags.UsePickSet)]
    public void KlRepairCorridor()
        => ErrorLog.Run("KL_KORIDOR", RunRepairCorridor);

    private void RunRepairCorridor()
    {
        var request = new CorridorRequest();
        var doc = Doc;
        var ed = doc.Editor;
        request.db = doc.Database;
        request.s = ProjectSettings.Load(request.db);
        // Stops before any selection when the drawing-unit scale is not confirmed, since later
        // lengths depend on it.
        if (!EnsureMetersPerUnit(request.s)) return;
        var ids = new List<ObjectId>();
        Point3d? pickedAt = null;
        var implied = ed.SelectImplied();
        if (implied.Status == PromptStatus.OK)
            ids.AddRange(implied.Value.GetObjectIds());
        List<KlLineRecord> lines;
        KlLineRecord lead;
        List<string> warn;
        string report;
        // Without a pre-selection, exactly one polyline is picked; its pick point is converted
        // from UCS to world coordinates so CollectSnapLines can use it.
        if (ids.Count == 0)
        {
            var pe = new PromptEntityOptions("\nПерша трубопровідна лінія (та, що веде зону): ");
            pe.SetRejectMessage("\nпотрібна лінія-полілінія");
            pe.AddAllowedClass(typeof(Polyline), true);
            var r = ed.GetEntity(pe);
            if (r.Status != PromptStatus.OK) return;
            ids.Add(r.ObjectId);
            pickedAt = r.PickedPoint.TransformBy(ed.CurrentUserCoordinateSystem);
        }
        // The transaction only reads lines and is committed at once; the real edits happen later
        // in their own transactions.
        using (var tr = request.db.TransactionManager.StartTransaction())
        {
            lines = CollectSnapLines(request.db, tr, request.s, ids, pickedAt, out lead);
            tr.Commit();
        }
        // A corridor needs a lead and at least one other line, so two is the minimum.
        if (lead == null || lines.Count < 2)
        {
            Report(StringTable.TooFewLinesPrefix() + App.Num(2d, StringTable.LineCountUnit()) + StringTable.SentenceEnd());
            return;
        }
        request.ids = lines.Select(l => l.Id).ToList();
        request.leadId = lead.Id;
        // Dry run: CollectLayoutNames runs BuildLabel and rolls it back, so this only lists the
        // names that would change.
        warn = CollectLayoutNames(request.db, request.s, request.BuildLabel).Item1;
        if (warn.Count == 0)
        {
            Report(StringTable.NothingToMergePrefix()
                   + string.Join(StringTable.GetString223(), lines.Select(l => l.Name))
                   + StringTable.NothingToMergeLead() + lead.Name + StringTable.NothingToMergeSuffix());
            return;
        }
        if (!App.IsConsole)
        {
            var head = StringTable.ConfirmCorridorPrefix() + lead.Name + StringTable.ConfirmCorridorLines()
                       + string.Join(StringTable.GetString223(), lines.Select(l => l.Name))
                       + StringTable.ConfirmCorridorChanges() + warn.Count + StringTable.ConfirmCorridorChangesEnd();
            // The dialog shows at most 30 changes, followed by the count of the rest; for example,
            // 42 changes show 30 plus 12.
            var body = string.Join(StringTable.ConfirmListSeparator(), warn.Take(30));
            var more = warn.Count <= 30
                ? StringTable.GetString30()
                : StringTable.ConfirmMorePrefix() + (warn.Count - 30);
            if (!Ixdavel.Acad.Ui.Dialogs.Confirm(head + body + more + StringTable.ConfirmQuestion()))
                return;
        }
        // Commits for real only after the preview is non-empty and, outside the console, after the
        // user confirms.
        report = BuildCorridorReport(request.db, request.s, request.ids, request.leadId);
        Report(StringTable.CorridorDonePrefix() + report + StringTable.CorridorDoneSuffix());
    }

    /// <summary>
    /// Writes a SHA-256 fingerprint of the current candidate groups, their count and
    /// the total of their points to a file in the temp folder and echoes the hash.
    /// </summary>
    [CommandMethod("NZ_DIAG_P190S")]
    public void DiagP190S()
    {
        // Keys are sorted ordinally so the same snapshot always yields the same hash.
        var db = Doc.Database;
        var settings = ProjectSettings.Load(db);
        var p190s = CaptureSnapshot(db, settings, false);
        var ordered = p190s.OrderBy(kv => kv.Key, StringComparer.Ordinal);
        var payload = string.Join(StringTable.GetString150(),
            ordered.Select(kv => kv.Key + ":" + kv.Value.Points.Count));
        using var sha = System.Security.Cryptography.SHA256.Create();
        // Keeps the first 16 characters of the hex form of the digest.
        var hash = BitConverter.ToString(
            sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(payload)))
            .Replace(StringTable.GetString163(), StringTable.GetString30()).Substring(0, 16);
        var stackLen = p190s.Values.Sum(pd => pd.Points.Count);
        // The target folder comes from an environment variable when it is set, otherwise the temp
        // folder; each run appends a line.
        var path = System.IO.Path.Combine(
            Environment.GetEnvironmentVariable(StringTable.DiagFolderVariable()) ?? System.IO.Path.GetTempPath(),
            StringTable.DiagFileName());
        System.IO.File.AppendAllText(path,
            hash +
            StringTable.DiagGroupsLabel() + p190s.Count + StringTable.DiagPointsLabel() + stackLen +
            StringTable.GetString63(),
            new System.Text.UTF8Encoding(false));
        Doc.Editor.WriteMessage(StringTable.DiagHashPrefix() + hash + StringTable.GetString63());
    }

    /// <summary>
    /// Picks the trench with the most members (longest on a tie) as keeper, moves into it the lines
    /// that share overlapping spans, and splits each other trench down to the parts not shared with
    /// the keeper.
    /// </summary>
    internal static string BuildTrenchReport(Database db, ProjectSettings settings,
                                             ICollection<ObjectId> ids, bool coaxialOnly = false)
    {
        var builder = new RoutePointBuilder();
        builder.MetersPerUnit = settings.MetersPerUnit ?? 1.0;
        var notes = new List<string>();
        // The transaction lives in a struct passed by ref, so GetRoutePoints works in this same
        // transaction.
        var holder = new TransactionHolder2 { tr = db.TransactionManager.StartTransaction() };
        using (holder.tr)
        {
            var ctx = new PlanContext3();
            ctx.Lookup = builder;
            ctx.plan = CableLayout.Plan(db, holder.tr, settings);
            var trenches = ids.Select(ctx.FindTrench).Where(r => r != null).Select(r => r!).ToList();
            // With fewer than two trenches resolved from ids there is nothing to merge; the
            // transaction is still committed.
            if (trenches.Count < 2) { holder.tr.Commit(); return StringTable.GetString30(); }
            ctx.keeper = trenches.OrderByDescending(r => r.Members.Count)
                                 .ThenByDescending(r => r.LengthM).First();
            var keeperCh = CableLayout.ReadTrench(holder.tr, ctx.keeper.Id);
            var keeperKl = ctx.Lookup.GetRoutePoints(ctx.keeper.Id, ref holder);
            var keeperT = CableLayout.TrenchShown(ctx.plan, ctx.keeper);
            foreach (var other in trenches.Where(ctx.IsNotKeeper))
            {
                var filter = new SharedSpanOverlapFilter();
                filter.Trench12 = other;
                var otherT = CableLayout.TrenchShown(ctx.plan, other);
                var otherKl = ctx.Lookup.GetRoutePoints(other.Id, ref holder);
                var map = RouteGeometry.Length(otherKl);
                filter.common = new List<(double, double)>();
                var common = filter.common;
                // Runs near the keeper are sorted by start and merged when the next begins within
                // 1 of the last end: (0,10) and (10.5,20) become (0,20), while (0,10) and (12,20)
                // stay apart.
                foreach (var n in RouteGeometry.RunsNear(otherKl, keeperKl, 0.15000000000000002, 0.5, 0.25)
                                    .OrderBy(n => n.FromM))
                {
                    if (common.Count > 0 && n.FromM <= common[common.Count - 1].Item2 + 1)
                        common[common.Count - 1] = (common[common.Count - 1].Item1,
                                                    Math.Max(common[common.Count - 1].Item2, n.ToM));
                    else common.Add((n.FromM, n.ToM));
                }
                if (common.Count == 0) continue;
                var overlap = common.Sum(p => p.Item2 - p.Item1);
                // In coaxial mode a pair is skipped unless the overlap reaches CoaxialDupM or
                // CoaxialDupShare of the shorter route.
                if (coaxialOnly && overlap < CoaxialDupM
                                && overlap < CoaxialDupShare * Math.Min(map, RouteGeometry.Length(keeperKl))) continue;
                var excl = new List<string>();
                // Members move only when one of their shared spans meets the common runs and they
                // are not already in the keeper; the keeper is written once, after the loop.
                foreach (var oid in other.Members)
                    if (ctx.plan.Layout.TryGetValue(oid, out var lay)
                        && lay.Shared.Any(filter.OverlapsTrench)
                        && !keeperCh.Members.Contains(oid))
                    {
                        keeperCh.Members.Add(oid);
                        excl.Add(ctx.plan.Line(oid)?.Name ?? StringTable.UnnamedLine());
                    }
                // Converts route-point measure to trench length; it falls back to 1.0 when either
                // length is zero.
                var shift = other.LengthM > 0 && map > 0 ? other.LengthM / map : 1.0;
                var ghost = new List<(double, double)>();
                var prev = 0.0;
                // Gaps of at least 1 between common runs become the kept pieces. With map=100,
                // runs (20,40) and (60,99.5) and shift 1, the pieces are (0,20) and (40,60); the
                // 0.5 tail is dropped.
                foreach (var gap in common)
                {
                    if (gap.Item1 - prev >= 1.0) ghost.Add((prev * shift, gap.Item1 * shift));
                    // Taking the maximum keeps prev from moving back when a run ends before an
                    // earlier one.
                    prev = Math.Max(prev, gap.Item2);
                }
                if (map - prev >= 1.0) ghost.Add((prev * shift, map * shift));
                var splitNote = CableLayout.SplitTrench(db, holder.tr, ctx.plan, other, ghost);
                notes.Add(otherT + StringTable.TrenchLabelSeparator() +
                          (excl.Count > 0
                              ? StringTable.MovedLinesPrefix() + string.Join(StringTable.GetString223(), excl) +
                                StringTable.MovedLinesInto() + keeperT + StringTable.ReportLineBreak()
                              : StringTable.GetString30()) + splitNote);
            }
            CableLayout.WriteTrench(holder.tr, keeperCh, false);
            holder.tr.Commit();
        }
        // Layers are synced only after the commit, so they see the merged trenches.
        SyncDrawingLayers(db, settings);
        if (notes.Count == 0) return StringTable.GetString30();
        return StringTable.TrenchReportHeader() + string.Join(StringTable.ReportLineBreak(), notes) + StringTable.GetString203();
    }


    /// <summary>
    /// Describes the lead run first. It then makes up to four passes of duplicate-trench merging,
    /// lists the duplicate warnings, rebuilds the trenches for ids, and joins the non-empty
    /// reports.
    /// </summary>
    internal static string BuildCorridorReport(Database db, ProjectSettings settings,
                                               List<ObjectId> ids, ObjectId leadId)
    {
        var reports = new List<string> { DescribeLeadRun(db, settings, ids, leadId) };
        SyncDrawingLayers(db, settings);
        var warnings = new List<string>();
        for (var pass = 0; pass < 4; pass++)
        {
            var groups = new List<List<ObjectId>>();
            // Groups are found and this transaction is committed before merging, because
            // BuildTrenchReport opens its own.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var plan = CableLayout.Plan(db, tr, settings);
                foreach (var kp in
                         FindOverlapGroups(db, tr, settings, new HashSet<ObjectId>(ids)).Where(kp => kp.Item3))
                {
                    var (group, dupWarnings) = CollectDuplicateTrenches(tr, settings, plan, kp.Item1);
                    if (group.Count >= 2) groups.Add(group);
                    // The same warning may come from several groups or passes; it is kept once.
                    foreach (var sw in dupWarnings) if (!warnings.Contains(sw)) warnings.Add(sw);
                }
                tr.Commit();
            }
            var before = reports.Count;
            foreach (var m in groups)
            {
                var one = BuildTrenchReport(db, settings, m, true);
                if (one.Length > 0) reports.Add(one);
            }
            // Merging can expose new overlaps, so passes repeat until one adds no report, with at
            // most four passes.
            if (reports.Count == before) break;
        }
        if (warnings.Count > 0)
            reports.Add(StringTable.DuplicateTrenchesHeader() + string.Join(StringTable.ReportLineBreak(), warnings)
                        + StringTable.DuplicateTrenchesFooter());
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var rebuilt = CableLayout.RebuildTrenches(db, tr, settings, new HashSet<ObjectId>(ids));
            if (rebuilt.Count > 0)
                reports.Add(CapitalizeFirst2(string.Join(StringTable.ReportLineBreak(), rebuilt)) + StringTable.GetString203());
            tr.Commit();
        }
        SyncDrawingLayers(db, settings);
        return string.Join(StringTable.GetString53(), reports.Where(s => s.Length > 0));
    }


    /// <summary>
    /// Returns the changes that action would make, and its message, without keeping them: snapshot,
    /// run, snapshot again, then abort.
    /// </summary>
    internal static (List<string>, string) CollectLayoutNames(Database db, ProjectSettings settings, Func<string> action)
    {
        // The baseline is taken before the transaction opens, so it reflects the database as it
        // stands.
        var byId = CaptureSnapshot(db, settings, true);
        using var tr = db.TransactionManager.StartTransaction();
        var msg = action();
        var warn = DescribeChanges(byId, CaptureSnapshot(db, settings, true));
        // Abort rolls back everything action changed inside tr; only the comparison survives.
        tr.Abort();
        return (warn, msg);
    }

    /// <summary>The one transaction that the helpers given this by ref work in.</summary>
    private struct TransactionHolder2
    {
        /// <summary>
        /// Because the holder is a struct, passing it by ref lets a callee read or replace this
        /// field in place rather than in a copy.
        /// </summary>
        public Transaction tr;
    }
}
