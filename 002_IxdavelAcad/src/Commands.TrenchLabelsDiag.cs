/*
 * Holds two AutoCAD self-check commands that run cable-layout routines on the open drawing and
 * write a text report. The report goes to a folder named by an environment variable, or the temp
 * folder if that variable is unset, and a message is then printed in the editor. The first command
 * builds a plan and a group label, then runs label update three times and compares each label's
 * text across the passes. The second nudges a follower line in a trench, checks length and layout
 * results, adds a shortened duplicate trench and checks that tidying removes it. Both collect
 * failures in a list, and both catch any exception so the report is still written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Диагностика подписей траншей: строит план и групповую подпись, сверяет тексты подписей
    /// в разных режимах. Изменения не сохраняются (транзакция прерывается), отчёт пишется в файл.</summary>
    [CommandMethod("NZ_DIAG_P189")]
    public void DiagP189()
    {
        var doc = Doc;
        // Each RunLabelUpdate call receives this object by ref, so the log and the failure list
        // build up across all three passes.
        var options = new CommandOptions { Database2 = doc.Database, Log = new StringBuilder(), BadLabels = new List<string>() };
        try
        {
            var run = new DiagRun();
            run.Settings = ProjectSettings.Load(options.Database2);
            // Logs the KlLabelNamesOnly value loaded from the drawing, before it is overridden
            // below.
            options.Log.AppendLine(StringTable.baC() + (run.Settings.KlLabelNamesOnly ? StringTable.baD() : StringTable.bac()));
            Labels.EnsureBlock(options.Database2);
            using (run.Transaction = options.Database2.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord) run.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(options.Database2), OpenMode.ForRead);
                run.plan = CableLayout.Plan(options.Database2, run.Transaction, run.Settings);
                // From here on this run uses false, whatever value the drawing holds.
                run.Settings.KlLabelNamesOnly = false;
                var (ngr, _, _) = CableLayout.UpdateLabels(options.Database2, run.Transaction, run.Settings, true, new[] { StringTable.amh() });
                // Flattens every trench into point tuples and takes the first after ordering by
                // HasSpans descending. If there are no tuples, First throws, and the catch below
                // logs the exception.
                var (tr0, plg, lg) = run.plan.Trenches.SelectMany(run.TrenchPoints)
                    .OrderByDescending(DelegateCache.Instance.HasSpans).First();
                CableLayout.CreateGroupLabel(options.Database2, run.Transaction, run.Settings, run.plan, tr0.Id, plg, lg, null);
                options.Log.AppendLine(StringTable.bad() + ngr + StringTable.baE() + lg.Count
                   + StringTable.bae() + CableLayout.TrenchShown(run.plan, tr0) + StringTable.dd());
                run.lineIds = new HashSet<ObjectId>(run.plan.Lines.Select(DelegateCache.Instance.GetRecordHandle));
                // Collects model-space objects that are not erased, opens each one through run,
                // keeps those that pass both filters, and turns them back into ObjectIds.
                run.labels = ms.Cast<ObjectId>().Where(DelegateCache.Instance.IsNotErased11).Select(run.OpenObject)
                    .Where(run.MatchesKind).Where(run.MatchesLabelFilter).Select(DelegateCache.Instance.GetObjectIdOf).ToList();
                options.Log.AppendLine(StringTable.baF() + run.labels.Count);
                // The passes use false, then true, then false again. Because the third pass
                // repeats the first mode, any difference between them shows a result that changed
                // from one pass to the next.
                var bodies = run.RunLabelUpdate(false, ref options);
                var named = run.RunLabelUpdate(true, ref options);
                var pitch = run.RunLabelUpdate(false, ref options);
                // For each label, the texts from the later passes are compared with the first. A
                // label missing from a later pass gives null, which counts as a mismatch, and the
                // handle is recorded with all three texts.
                foreach (var id in bodies.Keys)
                    if (named.GetValueOrDefault(id) != bodies[id] || pitch.GetValueOrDefault(id) != bodies[id])
                        options.BadLabels.Add(CableLayout.HandleOf(id) + StringTable.baf() + bodies[id] + StringTable.sf() + named.GetValueOrDefault(id) + StringTable.sf() + pitch.GetValueOrDefault(id) + StringTable.dd());
                // When no labels are found, this is recorded as a failure so the report cannot say
                // it passed.
                if (run.labels.Count == 0) options.BadLabels.Add(StringTable.baG());
                run.Transaction.Abort();  // изменений нет
                // The report lists at most the first 12 failures.
                options.Log.AppendLine(options.BadLabels.Count == 0 ? StringTable.Ur() : StringTable.US() + string.Join(StringTable.Fc(), options.BadLabels.Take(12)));
            }
        }
        catch (System.Exception ex) { options.Log.AppendLine(StringTable.US() + ex); }
        // Writes the report as UTF-8 with a byte-order mark. This happens even after an exception.
        System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(StringTable.UE()) ?? System.IO.Path.GetTempPath(), StringTable.bag()), options.Log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.baH());
    }

    /// <summary>Самотест: поиск ведущей и ведомой линии в траншее, сдвиг вершины ведомой линии,
    /// создание дубликата траншеи и проверка его уборки; отчёт пишется в файл.</summary>
    [CommandMethod("NZ_SELFTEST_P190B")]
    public void SelfTestP190B()
    {
        // The filter, test and fix helpers below reach finder through Owner, so it holds the ids
        // and settings they share.
        var finder = new DuplicateFinder();
        finder.Database = Doc.Database;
        var log = new StringBuilder();
        var bad = new List<string>();
        try
        {
            finder.Settings = ProjectSettings.Load(finder.Database);
            // Falls back to 1 when MetersPerUnit is null.
            finder.MetersPerUnit = finder.Settings.MetersPerUnit ?? 1;
            SyncDrawingLayers(finder.Database, finder.Settings);
            finder.leadId = ObjectId.Null;
            finder.folId = ObjectId.Null;
            var leadLbl = StringTable.GetString30();
            var folLbl = StringTable.GetString30();
            ObjectId trenchId;
            using (var tr = finder.Database.TransactionManager.StartTransaction())
            {
                var plan = CableLayout.Plan(finder.Database, tr, finder.Settings);
                // Takes trenches with more than one member, ordered by member count and then
                // length. If no trench qualifies, First throws and the catch logs it.
                var mTr = plan.Trenches.Where(DelegateCache.Instance.HasMultipleMembers)
                    .OrderByDescending(DelegateCache.Instance.CountTrenchMembers)
                    .ThenByDescending(DelegateCache.Instance.TrenchLengthValue).First();
                trenchId = mTr.Id;
                // Checks every ordered pair of distinct members. Vertex indices 1 to n−2 are the
                // follower's interior vertices; for 5 vertices that is 1 to 3. Math.Max stops the
                // count going negative for 0 or 1 vertex.
                foreach (var m in mTr.Members)
                {
                    var filter = new ExcludeSelfFilter { Finder = finder, self = m };
                    foreach (var ok in mTr.Members.Where(filter.IsNotSelf))
                    {
                        var test = new LeadProximityTest { Owner = filter };
                        test.Lead3 = (Polyline) tr.GetObject(filter.self, OpenMode.ForRead);
                        test.Folder = (Polyline) tr.GetObject(ok, OpenMode.ForRead);
                        // The IsNull check keeps only the first matching pair, although later
                        // pairs are still tested.
                        if (Enumerable.Range(1, Math.Max(0, test.Folder.NumberOfVertices - 2)).Any(test.IsNearLead) && finder.leadId.IsNull)
                        {
                            finder.leadId = filter.self;
                            finder.folId = ok;
                            leadLbl = plan.Line(filter.self).Name;
                            folLbl = plan.Line(ok).Name;
                        }
                    }
                }
                tr.Commit();
            }
            if (finder.leadId.IsNull) log.AppendLine(StringTable.bah());
            else
            {
                using (var tr = finder.Database.TransactionManager.StartTransaction())
                {
                    var fix = new FolCorrection { Owner = finder };
                    fix.Folder = (Polyline) tr.GetObject(finder.folId, OpenMode.ForWrite);
                    fix.Lead4 = (Polyline) tr.GetObject(finder.leadId, OpenMode.ForRead);
                    // This uses a different predicate, IsNearFolder, with no Math.Max guard. First
                    // throws when no interior vertex matches.
                    var vi = Enumerable.Range(1, fix.Folder.NumberOfVertices - 2).First(fix.IsNearFolder);
                    var cur = fix.Folder.GetPoint2dAt(vi);
                    // The polyline's tangent at the vertex, rotated a quarter turn as (−Y, X) and
                    // normalised, gives the unit normal. For a tangent of (1,0) the normal is
                    // (0,1), so the vertex moves perpendicular to the line by ToUnits(0.019).
                    var tan = fix.Folder.GetFirstDerivative(fix.Folder.GetParameterAtPoint(fix.Folder.GetPoint3dAt(vi)));
                    var rW = new Vector2d(-tan.Y, tan.X);
                    var normal = rW.GetNormal();
                    fix.Folder.SetPointAt(vi, cur + normal * finder.Settings.ToUnits(0.019));
                    log.AppendLine(StringTable.baI() + folLbl + StringTable.bai() + vi + StringTable.baJ() + leadLbl);
                    tr.Commit();
                }
                // The length summary is taken once before and once after SyncDrawingLayers. Only a
                // non-empty summary after the sync counts as a failure.
                var rel = finder.LengthSummary();
                log.AppendLine(StringTable.baj() + (rel is { Length: > 0 } ? rel : StringTable.FB()));
                log.AppendLine(StringTable.baK() + DescribeLeadRun(finder.Database, finder.Settings, new List<ObjectId> { finder.leadId, finder.folId }, finder.leadId));
                SyncDrawingLayers(finder.Database, finder.Settings);
                var mov = finder.LengthSummary();
                log.AppendLine(StringTable.bak() + (mov.Length > 0 ? mov : StringTable.FB()));
                if (mov.Length > 0) bad.Add(StringTable.baL() + mov);
                var seamIssues = CollectLayoutNames(finder.Database, finder.Settings, finder.DescribeLeadAndFolder).Item1;
                log.AppendLine(StringTable.bal() + seamIssues.Count + (seamIssues.Count > 0 ? StringTable.mW() + string.Join(StringTable.Fc(), seamIssues) : StringTable.GetString30()));
                // Counts as a failure only if some entry satisfies NotStartsWithPrefix.
                if (seamIssues.Any(DelegateCache.Instance.NotStartsWithPrefix)) bad.Add(StringTable.baM() + string.Join(StringTable.Fc(), seamIssues));
            }

            // Builds a duplicate trench: a new polyline through the vertices from StretchVerts
            // over the first 80% of the original's length, so a 100-unit trench gives 80 units. It
            // gets the same elevation, layer, owner block and members, and a new name.
            using (var tr = finder.Database.TransactionManager.StartTransaction())
            {
                var tr0 = CableLayout.ReadTrench(tr, trenchId);
                var orig = (Polyline) tr.GetObject(trenchId, OpenMode.ForRead);
                var dup = new Polyline { Elevation = orig.Elevation, LayerId = orig.LayerId };
                foreach (var v in CableLayout.StretchVerts(orig, 0, orig.Length * 0.8)) dup.AddVertexAt(dup.NumberOfVertices, v.Item1, v.Item2, 0, 0);
                var bt2 = (BlockTableRecord) tr.GetObject(orig.OwnerId, OpenMode.ForWrite);
                finder.dupId = bt2.AppendEntity(dup);
                tr.AddNewlyCreatedDBObject(dup, add: true);
                var d = new Dictionary<string, string>();
                // The settings are copied by saving them to a dictionary and loading them back
                // under the same key.
                tr0.Settings.Save(d, StringTable.GetString30());
                var tr6 = new TrenchRecord { Id = finder.dupId, Name = CableLayout.NextTrenchName(finder.Database, tr, finder.Settings), Settings = TrenchSettings.Load(d, StringTable.GetString30()) };
                tr6.Members.AddRange(tr0.Members);
                CableLayout.WriteTrench(tr, tr6, false);
                tr.Commit();
            }
            SyncDrawingLayers(finder.Database, finder.Settings);
            finder.cand = BuildTidyItems(finder.Database, finder.Settings);
            var dupRow = finder.cand.FirstOrDefault(finder.MatchesDuplicate);
            log.AppendLine(StringTable.bam() + CableLayout.HandleOf(finder.dupId) + StringTable.baN() + CableLayout.HandleOf(trenchId) + StringTable.ban()
                + (dupRow != null
                    ? StringTable.baO() + dupRow.Row.Section + StringTable.GetString223() + (dupRow.Row.Checked ? StringTable.baP() : StringTable.bao()) + StringTable.mV() + dupRow.Row.What
                    : StringTable.ez()));
            // The duplicate's row must exist, be in section 1, and be both checked and enabled;
            // otherwise the cleanup steps are skipped.
            if (dupRow == null || dupRow.Row.Section != 1 || !dupRow.Row.Checked || !dupRow.Row.Enabled) bad.Add(StringTable.bap());
            else
            {
                // The expected names are collected before classifying. The snapshot differences
                // must then match them exactly and in the same order, because SequenceEqual checks
                // order.
                var applied = CollectLayoutNames(finder.Database, finder.Settings, finder.SummarizeCandidates).Item1;
                log.AppendLine(StringTable.baQ() + applied.Count + StringTable.vd() + string.Join(StringTable.Fc(), applied));
                var before = CaptureSnapshot(finder.Database, finder.Settings, true);
                log.AppendLine(StringTable.baq() + ClassifySheets(finder.Database, finder.Settings, finder.cand));
                var changes = DescribeChanges(before, CaptureSnapshot(finder.Database, finder.Settings, true));
                if (!changes.SequenceEqual(applied)) bad.Add(StringTable.baR() + string.Join(StringTable.Fc(), changes));
                using (var tr = finder.Database.TransactionManager.StartTransaction())
                {
                    // The duplicate counts as gone if it is erased, has no trench record, or
                    // belongs to no trench group. These checks short-circuit in that order.
                    var gone = finder.dupId.IsErased || CableLayout.ReadTrench(tr, finder.dupId) == null
                        || GetTrenchGroups(finder.Database, tr, finder.Settings, null).All(finder.NotInGroup);
                    log.AppendLine(StringTable.bar() + CableLayout.HandleOf(finder.dupId) + StringTable.mW() + (gone ? StringTable.FB() : StringTable.baS())
                        + StringTable.bas() + FindOverlapGroups(finder.Database, tr, finder.Settings, null).Count(DelegateCache.Instance.CalcLineName));
                    if (!gone) bad.Add(StringTable.baT());
                    tr.Commit();
                }
                // A second pass rebuilds the items and classifies again. The snapshots taken
                // before and after this pass must be equal, so a repeated run must change nothing.
                var after = BuildTidyItems(finder.Database, finder.Settings);
                var snapshot = CaptureSnapshot(finder.Database, finder.Settings, false);
                var afterText = ClassifySheets(finder.Database, finder.Settings, after);
                var same = SnapshotsEqual(snapshot, CaptureSnapshot(finder.Database, finder.Settings, false));
                log.AppendLine(StringTable.bat() + afterText + StringTable.mW() + (same ? StringTable.Btn() : StringTable.baU()));
                if (!same) bad.Add(StringTable.bau());
                // Any row still in the primary section after the second pass counts as a failure.
                if (after.Any(DelegateCache.Instance.IsPrimarySectionRow)) bad.Add(StringTable.baV());
            }
            log.AppendLine(bad.Count == 0 ? StringTable.Ur() : StringTable.US() + string.Join(StringTable.Fc(), bad));
        }
        catch (System.Exception ex) { log.AppendLine(StringTable.US() + ex); }
        // Written even after an exception, to a separate report file.
        System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(StringTable.UE()) ?? System.IO.Path.GetTempPath(), StringTable.bav()), log.ToString(), new System.Text.UTF8Encoding(true));
        Doc.Editor.WriteMessage(StringTable.baW());
    }
}
