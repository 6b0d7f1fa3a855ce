// Members of Commands.10.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_DIAG_P190C")]
    public void DiagP190C()
    {
        var ctx = new DiagContext4();
        ctx.Database = Doc!.Database;
        var log = new StringBuilder();
        try {
            ctx.Settings = ProjectSettings.Load(ctx.Database);
            // With no scale in the settings, one drawing unit counts as one meter.
            ctx.MetersPerUnit = ctx.Settings.MetersPerUnit ?? 1;
            // An environment variable can pick another line; without it the line is P190C.
            ctx.name = System.Environment.GetEnvironmentVariable("NZKONV_DIAG_LINE") ?? "P190C";

            // Everything the jobs below write goes through this outer transaction, and it is
            // aborted at the end, so the diagnostic leaves the drawing unchanged. Inner commits
            // only hand their changes up to it.
            using (var outer = ctx.Database.TransactionManager.StartTransaction()) {
                KlLineRecord? lead;
                using (var tr = ctx.Database.TransactionManager.StartTransaction()) {
                    // First throws when no line matches the name; the catch below records it as
                    // ERROR in the report.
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
                var before = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                var found = CollectLayoutNames(ctx.Database, ctx.Settings, ctx.DescribeIds).Item1;
                log.AppendLine($"   алгоритм: {found.Count}");
                foreach (var x in found)
                    log.AppendLine("      " + x);
                // Taking the snapshot again checks that collecting the names left the captured
                // state as it was.
                log.AppendLine("   повторный снимок: "
                    + (SnapshotsEqual(before, CaptureSnapshot(ctx.Database, ctx.Settings, false)) ? "совпадает" : "РАСХОДИТСЯ"));

                // Job 2
                var chain = CaptureSnapshot(ctx.Database, ctx.Settings, true);
                var corridor = BuildCorridorReport(ctx.Database, ctx.Settings, ctx.ids, ctx.leadId);
                var changes = DescribeChanges(chain, CaptureSnapshot(ctx.Database, ctx.Settings, true));
                log.AppendLine("2) ведущая " + corridor);
                log.AppendLine("   Кабели.dat: " + (changes.SequenceEqual(found) ? "совпадает" : "РАСХОДИТСЯ"));
                if (!changes.SequenceEqual(found))
                    foreach (var x in changes)
                        log.AppendLine("      " + x);

                // Job 4 — trench lengths along the lead's route.
                log.AppendLine("4) длины траншей " + ctx.BuildLengthSummary());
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
                    var unchained = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                    using (var tr = ctx.Database.TransactionManager.StartTransaction()) {
                        var finder = new ConnectedTrenchFinder();
                        // Called for its changes to the database, not its text, so the snapshot
                        // below shows the state after it.
                        BuildCorridorReport(ctx.Database, ctx.Settings, ctx.ids, ctx.leadId);
                        finder.trenchLookup = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                        foreach (var kv in unchained.Where(finder.MatchesUnsplitTrench)) {
                            log.AppendLine($"   {kv.Value.Name}: chained [{string.Join(" ", kv.Value.Points.Select(p => App.Num(p.X) + "," + App.Num(p.Y)))}]");
                            log.AppendLine($"      vs [{string.Join(" ", finder.trenchLookup[kv.Key].Points.Select(p => App.Num(p.X) + "," + App.Num(p.Y)))}]");
                        }
                        using (var tr2 = ctx.Database.TransactionManager.StartTransaction()) {
                            var holder = new PolylineHolder2();
                            holder.polyline = (Polyline)tr2.GetObject(ctx.leadId, OpenMode.ForRead);
                            log.AppendLine("   ведущая: " + string.Join(" ",
                                Enumerable.Range(0, holder.polyline.NumberOfVertices).Select(holder.GetVertex).Select(ctx.FormatPoint)));
                            tr2.Commit();
                        }
                        // Rolls back what BuildCorridorReport wrote here, so job 6 sees the same
                        // state as the jobs before it.
                        tr.Abort();
                    }
                }

                // Job 6
                log.AppendLine("6) hz() отличается от Узел: " + string.Join("; ",
                    BuildTidyItems(ctx.Database, ctx.Settings).Where(r => r.Row.Section < 3).Select(r => r.Row.What)));
                // Discards all changes the jobs made, including those committed by the inner
                // transactions.
                outer.Abort();
                log.AppendLine("--- конец");
            }
        } catch (System.Exception ex) {
            log.AppendLine("ERROR " + ex);
        }
        // The report is written even after an error. The BOM lets editors read the Cyrillic text
        // as UTF-8.
        System.IO.File.WriteAllText(System.IO.Path.Combine(
            System.Environment.GetEnvironmentVariable("NZKONV_OUT") ?? System.IO.Path.GetTempPath(), "diag.txt"),
            log.ToString(), new UTF8Encoding(true));
        Doc!.Editor.WriteMessage("\nDIAG_P190C записан.");
    }
}
}

