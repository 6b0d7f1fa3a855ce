/*
 * Holds AutoCAD commands that delete a route's span dimensions, detach routes from their feed
 * point, and move a route to another feed point, plus helpers that sort sheet frames into free and
 * occupied ones and format sheet lists. Each command loads project settings from the drawing, gets
 * a route from the pickfirst set or a prompt, changes the drawing inside one transaction, then
 * refreshes the screen and reports a localized message. Disconnect and reconnect call
 * Topology.SyncAll after committing, so dependent data follows the changed links. ClassifySheets
 * works in two passes: it first computes world boxes for the candidate frames, then scans model
 * space for entities overlapping each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_RAZMERY_UDALIT", CommandFlags.UsePickSet)]
    public void DeleteDims() => ErrorLog.Run(Localization.T("cmd_NZ_RAZMERY_UDALIT"), () =>
    {
        var doc = Doc;
        Database db = doc.Database;
        var s = ProjectSettings.Load(db);
        var rt = PickRouteId(doc.Editor, db, s);
        // A null id ends the command before any transaction is opened.
        if (rt.IsNull) return;

        int removed;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // The returned count picks the report: zero gives the "none" message.
            removed = Drawing.DeleteSpanDimensions(db, tr, rt);
            tr.Commit();
        }
        // Redraw after commit so the removed dimensions disappear on screen.
        doc.Editor.UpdateScreen();
        Report(removed != 0
            ? $"{Localization.T("don_removed")}{removed}{Localization.T("don_removed_end")}"
            : Localization.T("dimsDeleted_none"));
    });

    [CommandMethod("NZ_OTKLUCHIT", CommandFlags.UsePickSet)]
    public void DisconnectFromTp() => ErrorLog.Run(Localization.T("cmd_NZ_OTKLUCHIT"), () =>
    {
        var doc = Doc;
        var ed = doc.Editor;
        Database db = doc.Database;
        var s = ProjectSettings.Load(db);
        // Stops before reading routes when required settings are missing.
        if (!CheckSettingsComplete(s)) return;

        var picked = new List<ObjectId>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // ReadRoute can return null for ids it cannot read as routes; those are dropped so
            // later matching only sees valid RouteInfo objects.
            var routes = Drawing.AllRoutes(db, tr).Select(i => Drawing.ReadRoute(tr, i, s))
                .Where(r => r != null).Select(r => r!).ToList();
            // Returning here disposes the transaction without committing; nothing has been changed
            // yet.
            if (routes.Count == 0) { Report(Localization.T("msg_DisconnectNoRoutes")); return; }

            // A selected id either is a route itself or a feed block read by FeedChecks.Read; any
            // other object is ignored.
            var sel = ed.SelectImplied();
            if (sel != null && sel.Status == PromptStatus.OK)
                foreach (var id in sel.Value.GetObjectIds())
                {
                    RouteInfo? direct = routes.FirstOrDefault(r => r.Id == id);
                    if (direct != null) { picked.Add(direct.Id); continue; }
                    var tp = FeedChecks.Read(tr, id);
                    if (tp == null) continue;
                    var onRt = routes.Where(r => r.SourceId == tp.Id).ToList();
                    // A feed point with exactly one route, or any number of routes in console mode
                    // where no dialog is shown, adds all its routes directly.
                    if (onRt.Count == 1 || App.IsConsole) { picked.AddRange(onRt.Select(r => r.Id)); continue; }

                    // A feed point with no routes adds nothing.
                    if (onRt.Count <= 1) continue;
                    var rs = onRt;
                    // Option numbers are 1-based indexes into rs, and the header inserted as
                    // option 0 means all routes; with three routes, choosing 2 picks rs[1].
                    List<(string, int)> labels = rs.Select((r, i) => ($"{i + 1}) {Drawing.LineTitle(db, tr, r.Id, s, out _)}", i + 1)).ToList();
                    labels.Insert(0, ($"{Localization.T("dom_disconnectSpanHeader")}{tp.Name}{Localization.T("dom_disconnectSpanHeader_mid")}{rs.Count}{Localization.T("sp_empty_end")}", 0));
                    string message = $"{Localization.T("msg_refOfSpanDisconnect")}{tp.Name}{Localization.T("msg_refOfSpanDisconnect_mid")}"
                        + $"{string.Join(Localization.T("mid_list"), rs.Select(r => Drawing.LineTitle(db, tr, r.Id, s, out _)))}{Localization.T("msg_refOfSpanDisconnect_end")}";
                    int? rn = ChooseOption(Localization.T("cap_refOfSpan"), message,
                        Localization.T("cap_refSpanList"), labels, null);
                    // Cancelling the dialog leaves the whole command, so routes picked earlier in
                    // the loop are not disconnected either.
                    if (!rn.HasValue) return;
                    if (rn.Value != 0) picked.Add(rs[rn.Value - 1].Id);
                    else picked.AddRange(rs.Select(r => r.Id));
                }
            tr.Commit();
        }

        // Without a usable pickfirst set the user picks one polyline; it is not checked as a route
        // here.
        if (picked.Count == 0)
        {
            var opts = new PromptEntityOptions(Localization.T("prompt_disconnectRoute"));
            opts.SetRejectMessage(Localization.T("reject_polylineOnly"));
            opts.AddAllowedClass(typeof(Polyline), true);
            var onlyRoute = ed.GetEntity(opts);
            if (onlyRoute.Status != PromptStatus.OK) return;
            picked.Add(onlyRoute.ObjectId);
        }

        // Asked once, the answer goes to every Disconnect call and chooses the report suffix.
        bool conflictsBackup = Confirm(Localization.T("cfgBackup_disconnect"));
        // Only InvalidOperationException is turned into a report; other exceptions reach
        // ErrorLog.Run.
        try
        {
            var lines = new List<string>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Distinct because a route can be added twice, once directly and once through its
                // feed block.
                foreach (ObjectId rtId in picked.Distinct())
                    lines.Add(FeedChecks.Disconnect(db, tr, rtId, s, conflictsBackup));
                tr.Commit();
            }
            // Sync runs after the commit, outside the disconnect transaction.
            Topology.SyncAll(db, s, Confirm, Report, App.Message);
            doc.Editor.UpdateScreen();
            Report(Localization.T("disconnect_report_pre") + string.Join(Localization.T("mid_list"), lines) + Localization.T("sync_suffix")
                + (conflictsBackup ? Localization.T("cfgBackup_disconnect_report") : Localization.T("cfgBackup_disconnect_none")) + Localization.T("msg_TpReconnect"));
        }
        catch (InvalidOperationException ex) { Report(ex.Message); }
    });

    [CommandMethod("NZ_PEREPODKLUCHIT", CommandFlags.UsePickSet)]
    public void ReconnectToTp() => ErrorLog.Run(Localization.T("cmd_NZ_PEREPODKLUCHIT"), () =>
    {
        var doc = Doc;
        var ed = doc.Editor;
        Database db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;

        var rt = PickRouteId(ed, db, s);
        if (rt.IsNull) return;

        // Any entity is accepted here; the transaction below rejects one that is not a marked feed
        // block.
        var pe = ed.GetEntity(new PromptEntityOptions(Localization.T("prompt_TpReconnect")));
        if (pe.Status != PromptStatus.OK) return;

        try
        {
            string changed;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                TpRecord tp = FeedChecks.Read(tr, pe.ObjectId)
                    ?? throw new InvalidOperationException(Localization.T("dom_notMarkedBlock"));
                // Reconnecting to the current feed point is refused; a null route read makes the
                // comparison false and lets it pass.
                if (Drawing.ReadRoute(tr, rt, s)?.SourceId == tp.Id)
                    throw new InvalidOperationException(Localization.T("dom_alreadyOnRoute") + tp.Name + Localization.T("dom_alreadyOnRoute_end"));
                // An existing link is removed first, with the backup flag set, in the same
                // transaction as Connect so both commit or neither does.
                if (!NzStore.ReadLink(tr, tr.GetObject(rt, OpenMode.ForRead)).IsNull)
                    FeedChecks.Disconnect(db, tr, rt, s, true);
                FeedChecks.Connect(db, tr, rt, tp, s, out changed);
                tr.Commit();
            }
            var warnings = new List<string>();
            // Warnings are collected rather than shown one by one and are appended to the final
            // report.
            Topology.SyncAll(db, s, Confirm, Report, warnings.Add);
            Report(changed
                + (warnings.Count > 0 ? Localization.T("sync_residual") + string.Join(Localization.T("sync_sep"), warnings) : Localization.T("mid_empty"))
                + Localization.T("msg_TpReconnect_end"));
        }
        catch (InvalidOperationException ex) { Report(ex.Message); }
    });

    /// <summary>
    /// Puts each spare model-space frame into result.Busy if some other entity overlaps its inner
    /// area, otherwise into result.Empty, tagged with its kind and sheet attribute.
    /// </summary>
    internal static CableSlots ClassifySheets(Database db, ProjectSettings s, IEnumerable<(string Kind, ObjectId Id)> spare)
    {
        var result = new CableSlots();
        var ms = SymbolUtilityServices.GetBlockModelSpaceId(db);
        var sheetFrames = SheetDrawing.Scan(db).Where(f => f.InMs).Select(f => f.Id).ToHashSet();
        var targets = new List<(string Kind, ObjectId Id, FrameBox Box, Extents3d Bb)>();
        foreach (var (kind, id) in spare)
        {
            // Skips erased ids, ids that are not model-space frames found by SheetDrawing.Scan,
            // and duplicates.
            if (id.IsErased || !sheetFrames.Contains(id) || targets.Any(t => t.Id == id)) continue;
            FrameBox b = SheetDrawing.Box(db, id, s.UnitsPerPaperMm);
            // Maps the four local corners to world space; their min and max give an axis-aligned
            // box that still encloses a rotated frame.
            List<Point3d> corners = new[] { (0d, 0d), (b.WidthMm, 0d), (0d, b.HeightMm), (b.WidthMm, b.HeightMm) }
                .Select(p => ToDrawingPoint(b, p.Item1, p.Item2)).ToList();
            targets.Add((kind, id, b, new Extents3d(
                new Point3d(corners.Min(p => p.X), corners.Min(p => p.Y), 0),
                new Point3d(corners.Max(p => p.X), corners.Max(p => p.Y), 0))));
        }
        var busy = new HashSet<ObjectId>();
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            var mst = (BlockTableRecord)tr.GetObject(ms, OpenMode.ForRead);
            foreach (ObjectId id in mst)
            {
                // Stops scanning once every target is already busy.
                if (busy.Count == targets.Count) break;
                // Frames themselves are skipped so a frame never marks itself busy.
                if (id.IsErased || sheetFrames.Contains(id)) continue;
                // Xline and Ray are skipped because their extents are unbounded.
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity ent || ent is Xline or Ray) continue;
                Extents3d eb;
                // GeometricExtents can throw for some entities; those are ignored.
                try { eb = ent.GeometricExtents; }
                catch { continue; }
                foreach (var t in targets)
                {
                    // Cheap axis-aligned rejection before the exact edge test below.
                    if (busy.Contains(t.Id) || eb.MinPoint.X > t.Bb.MaxPoint.X || eb.MaxPoint.X < t.Bb.MinPoint.X
                        || eb.MinPoint.Y > t.Bb.MaxPoint.Y || eb.MaxPoint.Y < t.Bb.MinPoint.Y) continue;
                    // Грубое пересечение bb уже есть — здесь уточнение кромок листа.
                    if (IntersectsFrame(t.Box, eb)) busy.Add(t.Id);
                }
            }
            foreach (var t in targets)
            {
                // The sheet name comes from the frame block's attribute via GetAttributeValue.
                string sheet = GetAttributeValue(tr, (BlockReference)tr.GetObject(t.Id, OpenMode.ForRead));
                (busy.Contains(t.Id) ? result.Busy : result.Empty).Add((t.Id, sheet, t.Kind));
            }
            tr.Commit();
        }
        return result;
    }

    /// <summary>Мировая точка для локальной позиции (мм листа) внутри рамки.</summary>
    static Point3d ToDrawingPoint(FrameBox b, double lx, double ly)
    {
        // A non-positive scale falls back to 1 to avoid a zero scale.
        double u = b.UnitsPerMm > 0 ? b.UnitsPerMm : 1.0;
        double c = Math.Cos(b.Rotation), sn = Math.Sin(b.Rotation);
        // Rotates the local point around b.Min and scales it; with rotation 0, u = 2 and Min (100,
        // 50), local (10, 5) gives (120, 60).
        return new Point3d(b.Min.X + (lx * c - ly * sn) * u, b.Min.Y + (lx * sn + ly * c) * u, 0);
    }

    /// <summary>Пересекает ли объект внутреннюю область рамки (отступ 1 мм от краёв листа).</summary>
    static bool IntersectsFrame(FrameBox b, Extents3d eb)
    {
        double u = b.UnitsPerMm > 0 ? b.UnitsPerMm : 1.0;
        // Uses the inverse rotation to bring the extents' corners into frame-local millimetres.
        double c = Math.Cos(-b.Rotation), sn = Math.Sin(-b.Rotation);
        double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
        foreach (Point3d p in new[] { eb.MinPoint, new Point3d(eb.MaxPoint.X, eb.MinPoint.Y, 0), new Point3d(eb.MinPoint.X, eb.MaxPoint.Y, 0), eb.MaxPoint })
        {
            double x = p.X - b.Min.X, y = p.Y - b.Min.Y;
            double lx = (x * c - y * sn) / u, ly = (x * sn + y * c) / u;
            xMin = Math.Min(xMin, lx); xMax = Math.Max(xMax, lx);
            yMin = Math.Min(yMin, ly); yMax = Math.Max(yMax, ly);
        }
        // Overlap test against the frame inset by 1 mm; for width 420 the object needs xMax > 1
        // and xMin < 419, so something touching only the border strip does not count.
        return xMax > 1.0 && xMin < b.WidthMm - 1.0
            && yMax > 1.0 && yMin < b.HeightMm - 1.0;
    }

    internal static string FormatSheetNumbers(IEnumerable<string> sheets)
    {
        // Null or empty names become the "unnamed" label and are kept in the list.
        List<string> s = sheets.Select(x => string.IsNullOrEmpty(x) ? Localization.T("sheet_unnamed") : x).ToList();
        if (s.Count == 0) return Localization.T("mid_empty");
        // If any name is not an integer, all names are joined in their given order, without dedupe
        // or sorting.
        if (!s.All(x => int.TryParse(x, out _)))
            return string.Join(Localization.T("mid_list"), s);
        // Numbers are deduplicated and sorted; 1,2,3,5,7,8 gives "1" range "3", then "5", then "7"
        // and "8" listed separately.
        var nums = s.Select(int.Parse).Distinct().OrderBy(x => x).ToList();
        var parts = new List<string>();
        for (int i = 0; i < nums.Count;)
        {
            int j = i;
            while (j + 1 < nums.Count && nums[j + 1] == nums[j] + 1) j++;
            // Runs of three or more collapse to a range, a run of two lists both numbers, a single
            // number stands alone.
            parts.Add(j - i >= 2 ? $"{nums[i]}{Localization.T("sheet_range")}{nums[j]}" : j == i ? $"{nums[i]}" : $"{nums[i]}{Localization.T("mid_list")}{nums[j]}");
            i = j + 1;
        }
        return string.Join(Localization.T("mid_list"), parts);
    }

    /// <summary>
    /// The busy part is added only when busy is non-empty.
    /// </summary>
    public static string SpareText(string docs, string emptySheets, int empty, string busy)
        => $"{Localization.T("spare_pre")}{docs}{Localization.T("spare_docs_sep")}{emptySheets}{Localization.T("spare_empty_pre")}{empty}{Localization.T("spare_empty_end")}"
           + Localization.T("spare_empty_outside")
           + (busy.Length > 0 ? Localization.T("sp_busy") + busy + Localization.T("sp_busy_end") : Localization.T("mid_empty"));

    /// <summary>
    /// Action 1 labels the empty-sheet count option; action 0 is the busy-sheet menu entry.
    /// </summary>
    public static List<(string Label, int Action)> SpareActions(int empty)
        => new()
        {
            ($"{Localization.T("sp_empty_pre")}{empty}{Localization.T("sp_empty_end")}", 1),
            (Localization.T("sp_busy_menu"), 0),
        };
}
