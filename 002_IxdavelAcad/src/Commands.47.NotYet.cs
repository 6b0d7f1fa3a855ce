// Members of Commands.47.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.En;

namespace Ixdavel.Acad
{
public partial class Commands
{

    private void RunJournal()
    {
        Document d = Doc!;
        Database db = d.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;
        DocTable t;
        int total;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            t = CableLayout.Journal(db, tr, s);
            total = PoleLayout.AllLines(db, tr).Count;
            tr.Commit();
        }
        // `total` only decides which message explains an empty journal.
        if (t.Rows.Count == 0) { Report(total > 0 ? Loc.KlJournalEmpty : Loc.KlNoLines); return; }
        if (!ShowPreview(t)) return;
        PlaceDocTable(d, s, t, Loc.KlJournalSheet, null);
    }
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_KL_ZHURNAL", CommandFlags.Modal)]
    public void KlJournal() => ErrorLog.Run(Loc.KlJournal, RunJournal);
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    private void RunPlanCheck()
    {
        Document d = Doc!;
        Database db = d.Database;
        ProjectSettings s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;
        if (!App.IsConsole) AcadTools.PaperModelSync.RunSync(d);
        bool empty;
        DocTable t;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            empty = CableLayout.AllLines(db, tr).Count == 0 && CableLayout.AllTrenches(db, tr, s).Count == 0;
            t = CableLayout.Checks(db, tr, s);
            tr.Commit();
        }
        if (empty) { Report(Loc.KlEmptyDoc); return; }
        if (!App.IsConsole)
        {
            bool changed = false;
            // The ids are collected first, so that each line can be resolved in a separate
            // transaction below.
            List<ObjectId> lineIds;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                lineIds = CollectPairedLineIds(db, tr, s);
                tr.Commit();
            }
            // Each line gets its own transaction, so one pair's result is committed before the
            // next line is read.
            foreach (ObjectId id in lineIds)
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                KlLineRecord? r = CableLayout.ReadLine(tr, id);
                // `|=` on a bool does not short-circuit, so every paired line is resolved even
                // after `changed` is already true.
                if (r != null) changed |= ResolveReservePair(db, tr, r, s, null);
                tr.Commit();
            }
            // The questions are gathered in one transaction and asked afterwards, so no
            // transaction stays open while a dialog is shown.
            List<(VruRecord v, double min, double max, string now)> scopeJobs;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                scopeJobs = CableLayout.LoadScopeQuestions(tr, CableLayout.Plan(db, tr, s), s);
                tr.Commit();
            }
            foreach ((VruRecord v, double min, double max, string now) in scopeJobs)
                changed |= ApplyScopeQuestion(db, s, v.Id, min, max, now) != null;
            changed |= RunSheetBuild(db, s, Loc.KlLeaderReserveAsk);
            // The check table is only rebuilt when something was changed, so the table placed
            // below reflects the new state.
            if (changed)
            {
                SyncDrawingLayers(db, s);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    t = CableLayout.Checks(db, tr, s);
                    tr.Commit();
                }
            }
        }
        if (App.IsConsole)
            SaveReportFile(Loc.KlCheck, t.Rows.Select(r => string.Join(Loc.Tab, r)));
        if (!ShowPreview(t)) return;
        PlaceDocTable(d, s, t, null, null);
    }
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    [CommandMethod("NZ_KL_PROVERKA", CommandFlags.Modal)]
    public void KlCheck() => ErrorLog.Run(Loc.KlCheck, RunPlanCheck);
}
}

