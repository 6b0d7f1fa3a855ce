/*
 * Loads the project settings and stops unless a drawing scale is ensured. It then takes the
 * implied selection and a picked substation, and collects that substation's lines from the cable
 * plan in one transaction. The runner does the mass pick and each result row is printed. Only
 * applicable rows are written, after confirmation outside console runs, and the written count and
 * log are reported.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    // The body of NZ_KL_PODBOR_VSE (Commands.PoleLocks.cs): the mass cable pick for the lines of one
    // substation, with the pick options from the project settings.
    public partial class Commands
    {
        private void ApplyMassPick()
        {
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            var settings = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(settings)) return;

            var runner = new MassPickRunner { database = db, settings = settings, selected = new List<ObjectId>() };
            // Lines in the pick set narrow the pick to themselves.
            var sel = ed.SelectImplied();
            if (sel.Status == PromptStatus.OK) runner.selected.AddRange(sel.Value.GetObjectIds());

            TpRecord tp = PickTp(doc, "\nПодстанция для подбора кабелей: ");
            if (tp == null) return;
            runner.templateId = tp.Id;
            runner.tpName = tp.Name;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var lines = EkScheme.LinesOf(CableLayout.Plan(db, tr, settings), tp);
                runner.all = lines.Select(l => l.Id).ToList();
                // inScope keeps only the substation lines that pass runner.IsSelected, so lines
                // outside the pick set are ignored.
                runner.inScope = lines.Where(runner.IsSelected).Select(l => l.Id).ToList();
                tr.Commit();
            }
            // With no lines the command reports and stops before any pick options are built.
            if (runner.all.Count == 0) { Report(tp.Name + ": нет кабельных линий для подбора."); return; }

            var options = new CableLayout.MassPickOptions
            {
                Maker = settings.PickMaker, MinSection = settings.PickMinSection,
                MaxSection = settings.PickMaxSection, WithUnz = settings.PickUnz
            };
            // If no substation line is in scope, scopedOnly is false and both the pick and the
            // write cover every line of the substation.
            bool scopedOnly = runner.inScope.Count > 0;
            List<CableLayout.MassPickRow> rows = runner.RunMassPick(options, scopedOnly);
            foreach (var row in rows) ed.WriteMessage("\n" + DelegateCache.Instance.FormatPickRow(row));

            // Only rows that pass, are not skipped and change something are written.
            var chosen = rows.Where(DelegateCache.Instance.IsApplicable).ToList();
            if (chosen.Count == 0) { Report(tp.Name + ": подбор не предлагает изменений."); return; }
            // Console runs write without asking. Declining here leaves the drawing unchanged.
            if (!App.IsConsole && !Confirm(tp.Name + ": записать подбор для " + chosen.Count + " из " + rows.Count + " линий?")) return;
            // The write gets the same line list the pick ran over.
            var (fixedKeys, log) = CableLayout.WriteMassPick(db, chosen, options,
                scopedOnly ? runner.inScope : runner.all);
            Report(tp.Name + ": записано " + fixedKeys.Count + ".\n" + string.Join("\n", log));
        }
    }
}
