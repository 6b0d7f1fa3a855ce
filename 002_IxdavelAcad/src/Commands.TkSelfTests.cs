/*
 * Adds diagnostic and self-test AutoCAD commands for trench sections, plus a helper that picks the
 * section whose extracted polyline lies closest to a point. The two report commands load project
 * settings and build a KlPlan inside one transaction. From it they read section data, drawing
 * marks and stale labels. Each report is written to a text file in TEMP, falling back to the
 * system temp path, as UTF-8 with a byte-order mark. Exceptions are caught and written into the
 * report, so the file is produced either way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using App.Text;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Scans every plan section, measures the distance from the point to the closest point on
        /// its extracted polyline, and keeps the smallest. MetersPerUnit defaults to 1.0 when
        /// unset. On a tie the earlier section wins because the test is strict less-than.
        /// </summary>
        private static Ixdavel.Core.Kl.TkSection FindNearestSection(Transaction t, KlPlan plan, ProjectSettings settings, Point3d point)
        {
            Ixdavel.Core.Kl.TkSection nearest = null;
            double best = double.MaxValue;
            foreach (Ixdavel.Core.Kl.TkSection section in plan.Sections)
            {
                // The using block disposes each extracted polyline once it has been measured.
                using (Polyline pl = CableLayout.ExtractSectionPolyline(t, plan, section, settings.MetersPerUnit ?? 1.0))
                {
                    // Sections with no extractable geometry are skipped, so nearest stays null if
                    // all are skipped.
                    if (pl == null)
                        continue;
                    // With extend set to false, the closest point lies on the polyline itself, not
                    // on an extension of its end segments.
                    double distance = pl.GetClosestPointTo(point, false).DistanceTo(point);
                    if (distance < best)
                    {
                        best = distance;
                        nearest = section;
                    }
                }
            }
            // Also thrown when the plan has no sections at all.
            if (nearest == null)
                throw new InvalidOperationException($"No trench section found near {point}.");
            return nearest;
        }

        [CommandMethod("NZ_DIAG_P170")]
        public void DiagP170()
        {
            Database db = Doc.Database;
            var sb = new StringBuilder();
            try
            {
                var loaded = ProjectSettings.Load(db);
                double mpu = loaded.MetersPerUnit ?? 1.0;
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(db, t, loaded);
                    // Writes one pipe-separated line per section, ordered by Number: name, PIN or
                    // auto, trench id, slot, from-to range to three decimals, members, section
                    // point and linked section names.
                    foreach (var ln in plan.Sections.OrderBy(l => l.Number))
                    {
                        Point3d? ptPt = CableLayout.SectionPoint(t, plan, ln, mpu);
                        var trench = ln.Own ? null : plan.Trenches.FirstOrDefault(tr => string.Equals(tr.TrenchId, ln.TrenchId, StringComparison.Ordinal));
                        // An own section names the line whose prefixed handle equals its trench
                        // id. A shared section lists each trench member's line name, falling back
                        // to the raw handle, or nothing when no trench matches.
                        string members = ln.Own
                            ? "wlasny:" + (plan.Lines.FirstOrDefault(x => StringTable.Cfi() + x.Handle == ln.TrenchId)?.Name ?? "n/a")
                            : string.Join(",", (trench?.Members ?? new List<ObjectId>()).Select(m => plan.Lines.FirstOrDefault(l => l.Id == m)?.Name ?? m.Handle.ToString()));
                        sb.AppendLine($"{ln.Name}|{(ln.Pinned ? "PIN" : "auto")}|{ln.TrenchId}|{ln.Slot}|{ln.FromM:0.###}-{ln.ToM:0.###}|{members}|pt={(ptPt.HasValue ? ptPt.Value.X.ToString("0.000") + "," + ptPt.Value.Y.ToString("0.000") : "n/a")}|link={string.Join(",", CableLayout.OrderedSectionsFor(plan, ln).Select(s => s.Name))}");
                    }
                    // Lists the number of every mark read from the drawing.
                    sb.AppendLine("ORPHAN:" + string.Join(",", CableLayout.ReadTkMarks(db, t).Select(m => m.Number)));
                    sb.AppendLine("RECONCILE:" + string.Join(",", CollectStaleLabels(db, t, loaded, plan)));
                    // Only check rows whose status column is not OK are reported, as
                    // name:status:detail.
                    sb.AppendLine("CHECKS=" + string.Join(" | ", CableLayout.Checks(db, t, loaded).Rows.Where(r => r[1] != "OK").Select(r => $"{r[0]}:{r[1]}:{r[2]}")));
                    t.Commit();
                }
            }
            catch (System.Exception e) { sb.AppendLine("ERR " + e); }
            // Runs after the catch, so a partial report ending in the ERR line is still written.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "NZ_DIAG_P170.txt"), sb.ToString(), new UTF8Encoding(true));
        }

        [CommandMethod("NZ_SELFTEST_TK_ON")]
        public void SelfTestTkOn()
        {
            Database db = Doc.Database;
            var settingsOn = ProjectSettings.Load(db);
            // The same settings object is saved and then passed to layer sync, so both see
            // TrenchSections switched on.
            settingsOn.TrenchSections = true;
            settingsOn.Save(db);
            SyncDrawingLayers(db, settingsOn);
        }

        [CommandMethod("NZ_SELFTEST_TK0")]
        public void SelfTestTk0()
        {
            Document d = Doc;
            Database db = d.Database;
            var sb = new StringBuilder();
            try
            {
                var settings = ProjectSettings.Load(db);
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(db, t, settings);
                    int own = CableLayout.ReadTkMarks(db, t).Count;
                    // Passes only when the drawing holds no marks and the plan derives no own
                    // sections.
                    if (own != 0 || plan.Sections.Any(s => s.Own))
                        throw new InvalidOperationException($"NS-SELFTEST-TK0-FAIL: own lines without a ledger polyline: {own}, plan.own={plan.Sections.Count(s => s.Own)}");
                    var reconcile = CollectStaleLabels(db, t, settings, plan);
                    // A null result counts as agreement between drawing and plan.
                    if (reconcile != null && reconcile.Count > 0)
                        throw new InvalidOperationException("NS-SELFTEST-TK0-FAIL: drawing disagrees with the plan: " + string.Join(",", reconcile));
                    sb.AppendLine($"own-lines=0 plan.sections={plan.Sections.Count} -> " + string.Join(" ", plan.Sections.Select(s => $"{s.Name}[{s.FromM:0.###}-{s.ToM:0.###}]")));
                    t.Commit();
                    // Appended only after commit, so any earlier throw leaves the transaction
                    // uncommitted and this marker absent.
                    sb.AppendLine("NS-SELFTEST-TK0-OK");
                }
            }
            catch (System.Exception ex)
            {
                sb.AppendLine("ERR " + ex);
            }
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "NS_SELFTEST_TK0.txt"), sb.ToString(), new UTF8Encoding(true));
            // The result shown on the command line is derived from the report text, so it reads
            // FAILED whenever the OK marker was not reached.
            d.Editor.WriteMessage("\n" + (sb.ToString().Contains("NS-SELFTEST-TK0-OK") ? "NZ_SELFTEST_TK0 OK" : "NZ_SELFTEST_TK0 FAILED") + "\n");
        }
    }
}
