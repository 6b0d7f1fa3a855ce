/*
 * Two AutoCAD diagnostic commands that each write a UTF-8 log to the temp folder. NZ_DIAG_P177B
 * reads the zem-runs mode from an Xrecord in the named objects dictionary. It then builds three
 * plan reports in one transaction, logs their counts and pairwise overlaps, and aborts so the
 * drawing is left as it was. NZ_SELFTEST_P178 switches settings and syncs layers, moves and
 * rotates every second tagged MText, syncs again with other settings, and checks that the edited
 * texts kept their position, angle and unique text. The small structs carry the database, log and
 * transaction by ref into the helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadTools;
using App.Text;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// A run appends this only when it reaches its end without an exception, and the self-test's
    /// closing message checks the log for it.
    /// </summary>
    private const string DoneMarker = "OK: done";

    [CommandMethod("NZ_DIAG_P177B")]
    public void DiagP177B()
    {
        var doc = Doc;
        var state = new DatabaseLogStateIm { Database2 = doc.Database, Log = new System.Text.StringBuilder() };
        var db = state.Database2;
        var log = state.Log;
        try
        {
            var trState = new ReportTrContext { Transaction2 = db.TransactionManager.StartTransaction() };
            using (trState.Transaction2)
            {
                var tr = trState.Transaction2;
                ProjectSettings.Load(db);
                string? runsMode = null;
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (nod.Contains(StringTable.GetString1587()) && tr.GetObject(nod.GetAt(StringTable.GetString1587()), OpenMode.ForRead) is Xrecord xr)
                    runsMode = NzStore.Parse(xr).GetValueOrDefault(NzKeys.CurrentZemRunsMode);

                bool separate = runsMode != StringTable.GetString342();
                // All three reports reuse the same state and open transaction by ref; Item2 and
                // Item3 of each result are logged as found and wants.
                var b1 = BuildPlanReport(false, separate, ref state, ref trState);
                var b2 = BuildPlanReport(false, true, ref state, ref trState);
                var b3 = BuildPlanReport(true, false, ref state, ref trState);
                log.AppendLine($"B.start zem-runs mode in project dictionary: {runsMode ?? "(missing)"}; S1 mode: {(separate ? "cat-2" : "cat1+cat2")}");
                log.AppendLine($"B.S1 current state: wants={b1.Item3} found={b1.Item2}");
                log.AppendLine($"B.S2 cat-2 SEPARATE (cat1 only): wants={b2.Item3} found={b2.Item2} common(S1,S2)={CountMatchingReportEntries(b1, b2)}");
                log.AppendLine($"B.S3 '§A' OFF: wants={b3.Item3} found={b3.Item2} common(S1,S3)={CountMatchingReportEntries(b1, b3)} common(S2,S3)={CountMatchingReportEntries(b2, b3)}");
                // Aborting discards anything the report builders changed; DoneMarker follows, so
                // it is logged only if all three reports and the logging succeed.
                tr.Abort();
                log.AppendLine(DoneMarker);
            }
        }
        catch (System.Exception ex) { log.AppendLine("EXC : " + ex); }
        // This runs even after a caught exception, so a partial log with its EXC line is still
        // saved; TEMP falls back to Path.GetTempPath, and UTF8Encoding(true) writes a byte-order
        // mark.
        System.IO.File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel_diag_p177b.txt"),
            log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("[NZ] Log saved; continue review (SHOW/SCREENSHOT).\n");
    }

    [CommandMethod("NZ_SELFTEST_P178")]
    public void SelfTestP178()
    {
        var doc = Doc;
        var state = new DatabaseHolderIp { Database2 = doc.Database };
        var db = state.Database2;
        var log = new System.Text.StringBuilder();
        try
        {
            var issues = new List<string>();
            var S = ProjectSettings.Load(db);
            S.TrenchSections = true;
            S.PairsCat2Apart = true;
            S.Save(db);
            // The flag is on only for this first sync and is reset in finally even if the sync
            // throws.
            CableLayout.P177Off = true;
            try { SyncDrawingLayers(db, S); }
            finally { CableLayout.P177Off = false; }
            // Offsets scale with the label text height in drawing units; with th = 2.5, each
            // edited text shifts by (7.5, 5, 0).
            double th = S.ToUnits(S.TkTextHeightM);

            List<(ObjectId id, string text, Point3d loc, double ang, string key)> fixtures = FindTaggedTexts(ref state);
            var before = new Dictionary<ObjectId,
                (string text, Point3d loc, double ang)>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Only even indices are edited (with 5 fixtures: 0, 2 and 4), so the odd ones stay
                // as untouched controls.
                for (int f = 0; f < fixtures.Count; f += 2)
                {
                    var mt = (MText)tr.GetObject(fixtures[f].id, OpenMode.ForWrite);
                    mt.Location = mt.Location + new Vector3d(3 * th, 2 * th, 0);
                    DrawingMath.SetTextAngle(mt, DrawingMath.GetTextAngle(mt) + Math.PI / 6);
                    // The snapshot is taken after the edit, so the later check asks whether the
                    // sync kept the manual move and rotation.
                    before[mt.ObjectId] = (mt.Text, mt.Location, DrawingMath.GetTextAngle(mt));
                }
                tr.Commit();
            }
            log.AppendLine($"Fixtures found: {fixtures.Count}, moved and rotated: {before.Count}");

            // The flag is set only when the environment variable equals that table string, and
            // finally clears it again.
            CableLayout.P178Off = Environment.GetEnvironmentVariable("NZ_P178_NO_SIMSEP") == StringTable.GetString13();
            try
            {
                S.PairsCat2Apart = false;
                S.Save(db);
                SyncDrawingLayers(db, S);
            }
            finally { CableLayout.P178Off = false; }
            List<(ObjectId id, string text, Point3d loc, double ang, string key)> after = FindTaggedTexts(ref state);

            int matchedAfter = 0, changedText = 0, candLost = 0;
            var notMatched = new List<string>();
            foreach (var (id, pre) in before)
            {
                // A missing id yields the default tuple, whose null ObjectId counts the fixture as
                // lost.
                var hit = after.FirstOrDefault(t => t.id == id);
                if (hit.id.IsNull) { candLost++; continue; }
                matchedAfter++;
                // Positions must match within 1e-6; comparing the sine of the angle difference
                // lets angles that differ by a full turn count as equal.
                if (hit.loc.DistanceTo(pre.loc) > 1e-6 || Math.Abs(Math.Sin(hit.ang - pre.ang)) > 1e-9)
                    notMatched.Add($"{pre.text} -> {hit.text} pos Δ={pre.loc.DistanceTo(hit.loc):E9} rot Δ={(hit.ang - pre.ang) * 180 / Math.PI:F9}°");
                if (hit.text != pre.text) changedText++;
            }

            // Duplicates are counted over every text found after the sync, not only the edited
            // ones.
            var duplicates = after.GroupBy(t => t.text).Where(g => g.Count() > 1).Select(g => g.Key).ToList();

            var lostReport = new List<string>();
            foreach (var (id, pre) in before.Where(kv => after.All(t => t.id != kv.Key)))
            {
                // The first ';' field of the key identifies the fixture, so "reappeared" means a
                // text with the same tag came back under a new ObjectId.
                string[] parts = fixtures.First(t => t.id == id).key.Split(';');
                bool reappeared = after.Any(t => t.key.Split(';')[0] == parts[0]);
                lostReport.Add($"{pre.text} {parts[0]}: {(reappeared ? "reappeared" : "gone")}");
            }

            log.AppendLine($"After sync: {after.Count}, matched: {matchedAfter}, text changed: {changedText}, lost: {candLost}, moved: {notMatched.Count}, duplicates: {duplicates.Count}");
            foreach (var line in lostReport)
                log.AppendLine("  lost: " + line);
            // Only the first five moved entries are logged, while the issue below still reports
            // the full count.
            foreach (var line in notMatched.Take(5))
                log.AppendLine("  moved: " + line);
            if (notMatched.Count > 0)
                issues.Add($"fixtures moved or rotated by sync: {notMatched.Count}");
            if (duplicates.Count > 0)
                issues.Add($"duplicate texts after sync: {duplicates.Count}");
            if (matchedAfter == 0)
                issues.Add("no fixture found after sync");
            // Lost fixtures alone raise no issue; the exception is caught just below, which keeps
            // DoneMarker out of the log.
            if (issues.Count > 0)
                throw new InvalidOperationException(string.Join("; ", issues));
            log.AppendLine(DoneMarker);
        }
        catch (System.Exception ex) { log.AppendLine("EXC : " + ex); }
        System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("TEMP") ?? System.IO.Path.GetTempPath(), "ixdavel_selftest_p178.txt"),
            log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("[NZ] self-test done " + (log.ToString().Contains(DoneMarker) ? StringTable.GetString337() : " (ISSUES)") + StringTable.GetString63());
    }

    /// <summary>The drawing and the log a diagnostic writes, handed by ref to its helpers.</summary>
    private struct DatabaseLogStateIm
    {
        public Database Database2;
        public System.Text.StringBuilder Log;
    }

    /// <summary>The one transaction the plan scans of a diagnostic share.</summary>
    private struct ReportTrContext
    {
        public Transaction Transaction2;
    }

    /// <summary>The drawing a self-test works on, handed by ref to its helpers.</summary>
    private struct DatabaseHolderIp
    {
        public Database Database2;
    }
}
