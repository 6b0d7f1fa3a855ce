// Members of Commands.128.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad
{
public partial class Commands
{
    /// <summary>Всё, что скан видит в чертеже прямо сейчас.</summary>
    internal static List<ReportItem> BuildItems(Database db, ProjectSettings s)
    {
        // Items stay in the order they are added here, which is the order the report shows them.
        List<ReportItem> items = [];
        DrawingSheets sheets = DrawingSheets.Build(db, s);
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Starts empty so a failed calculation leaves no summary item and hands an empty list
            // to the live-entry check.
            var results = new List<CalcResult>();
            try
            {
                results = NetCalc.CalculateAll(db, tr, s);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.GetString10647(), StringTable.GetString10648());
            }

            if (results.Count > 0)
            {
                items.Add(DescribeIdList(results));
            }

            KlPlan? plan = null;
            try
            {
                // Without a metres-per-unit setting no plan is built, so planned schemes and
                // section updates are skipped for every station.
                if (s.MetersPerUnit is not null)
                    plan = CableLayout.Plan(db, tr, s);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.GetString10647(), StringTable.GetString10648());
            }

            foreach (TpRecord tp in FeedChecks.All(db, tr))
            {
                if (plan is not null) RunSafely(() => AddPlannedItem(db, tr, s, tp, plan!, sheets, items));
                RunSafely(() => AddKtpItem(db, tr, s, tp, sheets, items));
            }

            RunSafely(() => CollectLiveEntries(db, tr, s, results, sheets, items));
            RunSafely(() => BuildDocEntries(db, tr, s, sheets, items));
            RunSafely(() => CollectTableUpdates(db, tr, s, sheets, items));
            if (plan is not null) RunSafely(() => CollectSectionUpdates(db, tr, s, plan!, sheets, items));
            items.Add(new ReportItem
            {
                Key = StringTable.GetString10649(), Group = StringTable.GetString10650(),
                Title = StringTable.GetString10651(), State = UpdateState.Info,
                Status = StringTable.GetString10652(),
            });

            tr.Commit();
        }

        // Items that would overwrite hand edits leave the scan as Stale with one shared status.
        // HandWarn stays set on them, so the warning still reaches the user.
        if (items.Any(d => d.State == UpdateState.Hand))
        {
            foreach (var d in items.Where(d => d.State == UpdateState.Hand))
            {
                d.State = UpdateState.Stale;
                d.Status = StringTable.GetString10653();
            }
        }

        foreach (var it in items)
        {
            it.Actionable = it.Apply is not null &&
                (it.State is UpdateState.Stale or UpdateState.Hand or UpdateState.Old);
            // && binds tighter than ||. Pre-checked are actionable Stale items, plus the
            // calculation summary, which is Info and keyed by GetString1096.
            it.Checked = it.Actionable && it.State == UpdateState.Stale ||
                it.State == UpdateState.Info && it.Key == StringTable.GetString1096();
        }

        // This is a per-drawing counter keyed by the native database pointer. It counts items
        // after the Hand-to-Stale conversion above.
        StaleCount[db.UnmanagedObject] = items.Count(d => d.State == UpdateState.Stale);
        return items;
    }
}
}

