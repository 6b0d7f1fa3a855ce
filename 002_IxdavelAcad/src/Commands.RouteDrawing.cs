/*
 * AutoCAD commands for drawing cable routes, plus a diagnostic report and palette commands.
 * DiagP190C runs a series of numbered report jobs inside an outer transaction that it aborts at
 * the end, and writes the gathered log to diag.txt. DrawRoute collects points through
 * CollectRoutePoints, which shows a rubber-band preview. It then either extends an existing route
 * found at the first point or appends a new route polyline, and afterwards runs Topology.SyncAll
 * when the route was connected to an outlet or extended. The palette commands and
 * RouteFromPolyline hand their work to ErrorLog.Run wrappers.
 */
namespace Ixdavel.Acad;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class Commands
{

    /// <summary>
    /// Picks a line by the name in NZKONV_DIAG_LINE, falling back to "P190C", and gathers its snap
    /// lines and lead chain. It logs jobs 1, 2 and 4–6. Because the outer transaction is aborted or
    /// disposed uncommitted, anything committed in transactions nested inside it is rolled back, so
    /// the drawing is left as it was.
    /// </summary>
    [CommandMethod("NZ_DIAG_P190C")]
    public void DiagP190C()
    {
        var ctx = new DiagContext4();
        ctx.Database = Doc!.Database;
        var log = new StringBuilder();
        try {
            ctx.Settings = ProjectSettings.Load(ctx.Database);
            ctx.MetersPerUnit = ctx.Settings.MetersPerUnit ?? 1;
            ctx.name = System.Environment.GetEnvironmentVariable("NZKONV_DIAG_LINE") ?? "P190C";

            using (var outer = ctx.Database.TransactionManager.StartTransaction()) {
                KlLineRecord? lead;
                using (var tr = ctx.Database.TransactionManager.StartTransaction()) {
                    // First throws when no line matches the name; the catch below turns that into
                    // an ERROR line in the log.
                    var line = Kl.AllLines(ctx.Database, tr).First(ctx.NameMatches);
                    ctx.lines = CollectSnapLines(ctx.Database, tr, ctx.Settings, new List<ObjectId> { line.Id }, null, out lead);
                    log.AppendLine($"--- {ctx.name} ({string.Join(", ", ctx.lines.Select(l => l.Name))}); цепочка {lead?.Name}");
                    log.AppendLine("    кабели: " + string.Join("; ",
                        GetTrenchGroups(ctx.Database, tr, ctx.Settings, null).Select(g => $"{g.Item1.Count}зв {App.Num(g.Item2)}")));
                    tr.Commit();
                }
                ctx.ids = ctx.lines.Select(l => l.Id).ToList();
                ctx.leadId = lead!.Id;

                // Job 1
                log.AppendLine("1) ведущая " + ctx.BuildLengthSummary());
                // Job 1 takes a snapshot before CollectLayoutNames and compares it with a fresh
                // snapshot afterwards, which checks that the listing left the snapshot unchanged.
                var before = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                var found = CollectLayoutNames(ctx.Database, ctx.Settings, ctx.DescribeIds).Item1;
                log.AppendLine($"   алгоритм: {found.Count}");
                foreach (var x in found)
                    log.AppendLine("      " + x);
                log.AppendLine("   повторный снимок: "
                    + (SnapshotsEqual(before, CaptureSnapshot(ctx.Database, ctx.Settings, false)) ? "совпадает" : "РАСХОДИТСЯ"));

                // Job 2
                var chain = CaptureSnapshot(ctx.Database, ctx.Settings, true);
                // The chained snapshots taken before and after BuildCorridorReport are diffed, and
                // the diff is compared with job 1's list. The diff is printed only when the two
                // differ.
                var corridor = BuildCorridorReport(ctx.Database, ctx.Settings, ctx.ids, ctx.leadId);
                var changes = DescribeChanges(chain, CaptureSnapshot(ctx.Database, ctx.Settings, true));
                log.AppendLine("2) ведущая " + corridor);
                log.AppendLine("   Кабели.dat: " + (changes.SequenceEqual(found) ? "совпадает" : "РАСХОДИТСЯ"));
                if (!changes.SequenceEqual(found))
                    foreach (var x in changes)
                        log.AppendLine("      " + x);

                // Job 4 — trench lengths along the lead's route.
                log.AppendLine("4) длины траншей " + ctx.BuildLengthSummary());
                // Job 4 lists only trenches for which ctx.HasMember holds, each with its shown
                // name, length in metres and member line names.
                using (var tr = ctx.Database.TransactionManager.StartTransaction()) {
                    var lookup = new LineNameLookup3();
                    log.AppendLine("   группы: " + string.Join("; ",
                        GetTrenchGroups(ctx.Database, tr, ctx.Settings, null).Select(g => $"{g.Item1.Count}зв {App.Num(g.Item2)}")));
                    lookup.plan = Kl.Plan(ctx.Database, tr, ctx.Settings);
                    foreach (var tr2 in lookup.plan.Trenches.Where(ctx.HasMember))
                        log.AppendLine($"   траншея {Kl.H(tr2.Id)} {Kl.TrenchShown(lookup.plan, tr2)}, {App.Num(tr2.LengthM)} м; "
                            + string.Join(", ", tr2.Members.Select(lookup.LineName)));
                    tr.Commit();
                }

                // Job 5
                var skipped = CollectLayoutNames(ctx.Database, ctx.Settings, ctx.DescribeLead).Item1;
                log.AppendLine("5) SkippedRouteClusters: " + skipped.Count
                    + (skipped.Count > 0 ? " " + string.Join(";", skipped) : ""));
                if (skipped.Count > 0) {
                    // Runs only when job 5 found skipped clusters. It snapshots, reruns
                    // BuildCorridorReport, snapshots again and prints the point lists of entries
                    // that MatchesUnsplitTrench selects, side by side. tr.Abort then discards that
                    // rerun.
                    var unchained = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                    using (var tr = ctx.Database.TransactionManager.StartTransaction()) {
                        var finder = new ConnectedTrenchFinder();
                        BuildCorridorReport(ctx.Database, ctx.Settings, ctx.ids, ctx.leadId);
                        finder.trenchLookup = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                        foreach (var kv in unchained.Where(finder.MatchesUnsplitTrench)) {
                            log.AppendLine($"   {kv.Value.Name}: chained [{string.Join(" ", kv.Value.Points.Select(p => App.Num(p.X) + "," + App.Num(p.Y)))}]");
                            log.AppendLine($"      vs [{string.Join(" ", finder.trenchLookup[kv.Key].Points.Select(p => App.Num(p.X) + "," + App.Num(p.Y)))}]");
                        }
                        using (var tr2 = ctx.Database.TransactionManager.StartTransaction()) {
                            var holder = new PolylineHolder2();
                            // The cast throws if the lead object is not a Polyline; the outer
                            // catch logs it.
                            holder.polyline = (Polyline)tr2.GetObject(ctx.leadId, OpenMode.ForRead);
                            log.AppendLine("   ведущая: " + string.Join(" ",
                                Enumerable.Range(0, holder.polyline.NumberOfVertices).Select(holder.GetVertex).Select(ctx.FormatPoint)));
                            tr2.Commit();
                        }
                        tr.Abort();
                    }
                }

                // Job 6
                log.AppendLine("6) hz() отличается от Узел: " + string.Join("; ",
                    BuildTidyItems(ctx.Database, ctx.Settings).Where(r => r.Row.Section < 3).Select(r => r.Row.What)));
                // Aborting here also discards the nested transactions committed earlier in this
                // command.
                outer.Abort();
                log.AppendLine("--- конец");
            }
        } catch (System.Exception ex) {
            // The full exception text, including the stack trace, goes into the log, and the file
            // is still written below.
            log.AppendLine("ERROR " + ex);
        }
        // Writes to NZKONV_OUT, or to the temp folder when that is unset. It overwrites diag.txt
        // on each run and writes UTF-8 with a byte-order mark.
        System.IO.File.WriteAllText(System.IO.Path.Combine(
            System.Environment.GetEnvironmentVariable("NZKONV_OUT") ?? System.IO.Path.GetTempPath(), "diag.txt"),
            log.ToString(), new UTF8Encoding(true));
        Doc!.Editor.WriteMessage("\nDIAG_P190C записан.");
    }

    /// <summary>
    /// Toggles the palette. In console mode it returns without doing anything, and a failure is
    /// recorded and shown to the user instead of being raised.
    /// </summary>
    [CommandMethod("NZ_PALETTE")]
    public void ShowPalette()
    {
        ErrorLog.Run("ПАЛИТРА", () => {
            if (App.IsConsole)
                return;
            try
            {
                PaletteHost.Toggle();
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, "NZ_PALETTE", "палитра недоступна");
                App.Message("Палитра недоступна в этом профиле/AutoCAD.\nПодробности: " + ex);
            }
        });
    }

    [CommandMethod("NZ_PARAMETRY")]
    public void ShowSettings()
    {
        ErrorLog.Run("ПАРАМЕТРЫ", () =>
        {
            if (App.IsConsole)
                return;
            try
            {
                // Same guards as NZ_PALETTE, but calls PaletteHost.Show(3) instead of toggling.
                PaletteHost.Show(3);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, "NZ_PARAMETRY", "палитра недоступна");
                App.Message("Палитра недоступна в этом профиле/AutoCAD.\nПодробности: " + ex);
            }
        });
    }

    /// <summary>Runs a native AutoCAD command by name, as if its name had been typed at the
    /// prompt.</summary>
    internal static void SendCommand(string name) =>
        Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument
            ?.SendStringToExecute(name + " ", true, false, false);

    /// <summary>
    /// Draws a 0.4 route. If the first picked point lands on an existing route end and the user
    /// agrees, the remaining points extend that route. Otherwise the points become a new route
    /// polyline.
    /// </summary>
    [CommandMethod("NZ_TRASSA")]
    public void DrawRoute()
    {
        ErrorLog.Run("ТРАССА 0,4", () => {
        var doc = Doc!;
        var ed = doc.Editor;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(s)) return;
        var pts = CollectRoutePoints(ed, s, null);
        if (pts == null) return;
        // CollectRoutePoints can return fewer than two points when the user presses Enter early.
        if (pts.Count < 2) { Report("Для линии нужны хотя бы две точки"); return; }
        RouteEnd? start = null;
        string origName = "";
        using (var tr = db.TransactionManager.StartTransaction()) {
            // When Item2 is non-null the end belongs to a pole, whose number is shown; otherwise
            // the prompt speaks of a cable at a break.
            var hit = FindNearestRouteEnd(db, tr, pts[0], s);
            if (hit.HasValue) {
                start = hit.Value.Item1;
                origName = hit.Value.Item2 != null ? "опоры " + hit.Value.Item2.Number : "кабеля в разрыве";
            }
            tr.Commit();
        }
        if (start != null && Confirm("Первая точка попала на кабель из " + origName + ".\nПродолжить трассу от него?")) {
            try {
                var warnings = new RouteWarnings();
                string note;
                using (var tr = db.TransactionManager.StartTransaction()) {
                    EnsureLabelBlock(db);
                    // The first point is dropped because it sits on the existing end being
                    // extended.
                    note = ExtendRouteSpans(db, tr, start, pts.Skip(1).ToList(), s);
                    string? srcNote = ConnectKtpOutlet(db, tr, start.RouteId, s);
                    if (srcNote != null) note = note + "\n" + srcNote;
                    tr.Commit();
                }
                warnings.warnings = new List<string>();
                Topology.SyncAll(db, s, Confirm, Report, warnings.AddWarning);
                Report(note + (warnings.warnings.Count > 0 ? "\n\nПроект не выгружен:\n" + string.Join("\n", warnings.warnings) : ""));
            } catch (System.InvalidOperationException ex) {
                // An InvalidOperationException from the extension is shown as a message. Its
                // transaction was disposed without commit, so those edits are rolled back.
                Report(ex.Message);
            }
            // Returning here skips building a new polyline; if the user declines, control falls
            // through to build one.
            return;
        }
        using var tr2 = db.TransactionManager.StartTransaction();
        var pl = new Polyline();
        // Vertices get zero bulge and width, so segments are straight, and each point's Z is
        // dropped.
        for (int i = 0; i < pts.Count; i++)
            pl.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0, 0, 0);
        pl.LayerId = Drawing.EnsureLayer(db, tr2, Drawing.LayerRoute, 1);
        var btr2 = (BlockTableRecord)tr2.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var id = btr2.AppendEntity(pl);
        tr2.AddNewlyCreatedDBObject(pl, true);
        // Section!.Value relies on CheckSettingsComplete having passed earlier.
        Drawing.MarkRoute(tr2, pl, s.Section!.Value, s.Lighting, default(ObjectId), 4);
        string? srcNote2 = ConnectKtpOutlet(db, tr2, id, s);
        // Length in drawing units is converted to metres; for example 250 units with MetersPerUnit
        // 0.2 gives 50 m.
        var len = pl.Length * s.MetersPerUnit!.Value;
        tr2.Commit();
        // Topology is synced only when an outlet was connected, and warnings go straight to
        // App.Message.
        if (srcNote2 != null)
            Topology.SyncAll(db, s, Confirm, Report, App.Message);
        string minSec = Drawing.MinSectionNote(s.Section!.Value, s);
        Report($"Линия {s.Section}{(s.Lighting ? s.LightWireText + " " : "")}мм {App.Num(len)} м" +
             (minSec.Length > 0 ? "\n" + minSec : "") + (srcNote2 != null ? "\n" + srcNote2 : ""));
        });
    }

    /// <summary>Points of a route being drawn, with a rubber-band preview and the running
    /// length in the prompt. firstPoint is a fixed start; snap ends the pick on a hit,
    /// free only moves the picked point.</summary>
    static List<Point3d>? CollectRoutePoints(Editor ed, ProjectSettings s, Point3d? firstPoint, string? message = null, string? prompt = null, string? lengthFormat = null, string? tag = null, short color = 1, System.Func<Point3d, Point3d?>? snap = null, System.Func<Point3d, Point3d?>? free = null)
    {
        // PreviewState is passed by ref to RefreshPreview, so the preview and label it creates are
        // kept here between calls.
        PreviewState state = default;
        state.tag = tag;
        state.Settings = s;
        state.color = color;
        state.Points = new List<Point3d>();
        if (firstPoint.HasValue) state.Points.Add(firstPoint.Value);
        state.preview = null;
        state.label = null;
        try {
            RefreshPreview(false, ref state);
            while (true) {
                var pts = state.Points;
                double len = 0;
                // The running length sums segment lengths. For example, (0,0), (3,4), (3,10) gives
                // 5 + 6 = 11 units before conversion to metres.
                for (int i = 1; i < pts.Count; i++) len += pts[i - 1].DistanceTo(pts[i]);
                string lenNum = App.Num(len * state.Settings.MetersPerUnit!.Value);
                // With no points yet, the prompt or a default is shown. With only the fixed first
                // point, message is shown. After that, lengthFormat is filled with the length, or
                // a default length text is shown.
                string shown = pts.Count != 0
                    ? (pts.Count == 1 && firstPoint.HasValue && message != null ? message
                        : lengthFormat != null ? string.Format(lengthFormat, lenNum)
                        : "\nнорма " + lenNum + ": ")
                    : prompt ?? "\nПервая точка трассы: ";
                var opts = new PromptPointOptions(shown) { AllowNone = true };
                if (pts.Count > 0) { opts.UseBasePoint = true;
                    // Points are stored in WCS, so the base point for the rubber band is converted
                    // back to UCS.
                    opts.BasePoint = pts[^1].TransformBy(ed.CurrentUserCoordinateSystem.Inverse()); }
                var res = ed.GetPoint(opts);
                // Enter ends picking and keeps the points, while cancel or any other status
                // returns null and drops them.
                if (res.Status == PromptStatus.None) break;
                if (res.Status != PromptStatus.OK) return null;
                pts.Add(res.Value.TransformBy(ed.CurrentUserCoordinateSystem));
                // free adjusts a picked point before snap sees it. Neither applies to the first
                // point.
                if (free != null && pts.Count > 1) {
                    var f = free(pts[^1]);
                    if (f.HasValue) pts[^1] = f.Value;
                }
                if (snap != null && pts.Count > 1) {
                    var sp = snap(pts[^1]);
                    // A snap hit replaces the point and ends picking at once.
                    if (sp.HasValue) { pts[^1] = sp.Value; break; }
                }
                RefreshPreview(false, ref state);
            }
        } finally
        {
            // Clearing the preview in finally removes it even on cancel or an exception.
            RefreshPreview(true, ref state);
        }
        return state.Points;
    }

    /// <summary>
    /// UsePickSet lets objects selected before the command reach StyleRoutes.
    /// </summary>
    [CommandMethod("NZ_TRASSA_POLY", CommandFlags.UsePickSet)]
    public void RouteFromPolyline()
    {
        ErrorLog.Run("ТРАССА выбранная линия", StyleRoutes);
    }
}
