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
        var options = new CommandOptions { Database2 = doc.Database, Log = new StringBuilder(), BadLabels = new List<string>() };
        try
        {
            var run = new DiagRun();
            run.Settings = ProjectSettings.Load(options.Database2);
            options.Log.AppendLine(StringTable.baC() + (run.Settings.KlLabelNamesOnly ? StringTable.baD() : StringTable.bac()));
            Labels.EnsureBlock(options.Database2);
            using (run.Transaction = options.Database2.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord) run.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(options.Database2), OpenMode.ForRead);
                run.plan = CableLayout.Plan(options.Database2, run.Transaction, run.Settings);
                // This changes only the in-memory settings for this run, so the group label below
                // is built in full-text mode. Nothing here saves it.
                run.Settings.KlLabelNamesOnly = false;
                var (ngr, _, _) = CableLayout.UpdateLabels(options.Database2, run.Transaction, run.Settings, true, new[] { StringTable.amh() });
                // OrderByDescending on a bool puts trenches with spans first. With no trenches,
                // First throws and the catch below logs it.
                var (tr0, plg, lg) = run.plan.Trenches.SelectMany(run.TrenchPoints)
                    .OrderByDescending(DelegateCache.Instance.HasSpans).First();
                CableLayout.CreateGroupLabel(options.Database2, run.Transaction, run.Settings, run.plan, tr0.Id, plg, lg, null);
                options.Log.AppendLine(StringTable.bad() + ngr + StringTable.baE() + lg.Count
                   + StringTable.bae() + CableLayout.TrenchShown(run.plan, tr0) + StringTable.dd());
                run.lineIds = new HashSet<ObjectId>(run.plan.Lines.Select(DelegateCache.Instance.GetRecordHandle));
                run.labels = ms.Cast<ObjectId>().Where(DelegateCache.Instance.IsNotErased11).Select(run.OpenObject)
                    .Where(run.MatchesKind).Where(run.MatchesLabelFilter).Select(DelegateCache.Instance.GetObjectIdOf).ToList();
                options.Log.AppendLine(StringTable.baF() + run.labels.Count);
                // The label update runs three times in the order plain, names-only, plain. The
                // third pass shows whether the names-only pass leaves a trace behind.
                var bodies = run.RunLabelUpdate(false, ref options);
                var named = run.RunLabelUpdate(true, ref options);
                var pitch = run.RunLabelUpdate(false, ref options);
                // Only ids from the first pass are checked. An id missing from a later pass reads
                // as null and counts as a mismatch.
                foreach (var id in bodies.Keys)
                    if (named.GetValueOrDefault(id) != bodies[id] || pitch.GetValueOrDefault(id) != bodies[id])
                        options.BadLabels.Add(CableLayout.HandleOf(id) + StringTable.baf() + bodies[id] + StringTable.sf() + named.GetValueOrDefault(id) + StringTable.sf() + pitch.GetValueOrDefault(id) + StringTable.dd());
                // Finding no labels at all also counts as a failure.
                if (run.labels.Count == 0) options.BadLabels.Add(StringTable.baG());
                // Aborting discards the plan labels, the group label and all three label passes
                // together.
                run.Transaction.Abort();  // изменений нет
                // Only the first 12 mismatches go into the report.
                options.Log.AppendLine(options.BadLabels.Count == 0 ? StringTable.Ur() : StringTable.US() + string.Join(StringTable.Fc(), options.BadLabels.Take(12)));
            }
        }
        catch (System.Exception ex) { options.Log.AppendLine(StringTable.US() + ex); }
        // The report is written even after an exception. It goes to the folder named by the
        // environment variable, or to the temp folder if that is unset, as UTF-8 with a BOM, and
        // replaces the previous report.
        System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(StringTable.UE()) ?? System.IO.Path.GetTempPath(), StringTable.bag()), options.Log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.baH());
    }
}
