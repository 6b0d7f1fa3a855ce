// Members of Commands.101.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Reference;
using Obvovio.Acad;

namespace Ixdavel.Acad
{
public partial class Commands
{

        [CommandMethod("NZ_SELFTEST_REAL")]
        public void SelfTestReal()
        {
            var run = new CommandRunner();
            run.owner9 = this;
            run.doc = Doc;
            run.db = run.doc.Database;
            // The self-test only runs in console mode. Interactively it shows a message and stops
            // before writing anything.
            if (!App.IsConsole)
            {
                App.Message(Strings.SelfTestBoth);
                return;
            }
            run.log = new StringBuilder();
            run.failed = 0;
            run.report = Path.ChangeExtension(run.doc.Name, Strings.TxtExt);
            run.s = ProjectSettings.Load(run.db);
            run.log.AppendLine(Strings.Drawing + Path.GetFileName(run.doc.Name)
                + Strings.Autocad + run.db.Insunits
                + Strings.From + (run.s.MetersPerUnit?.ToString() ?? Strings.empty)
                + Strings.Text + run.s.TextHeightM
                + Strings.Load + (run.s.LoadMethod ?? Strings.no)
                + Strings.fact + run.s.IsComplete);

            run.RunStep(Strings.NotLocked, run.WriteCounts);
            bool isEmpty;
            using (var tr = run.db.TransactionManager.StartOpenCloseTransaction())
            {
                // The drawing counts as fresh only when it has neither routes nor cable lines.
                // Only then is the common report step run.
                isEmpty = Drawing.AllRoutes(run.db, tr).Count == 0 && CableLayout.AllLines(run.db, tr).Count == 0;
                tr.Commit();
            }
            if (isEmpty)
            {
                run.RunStep(Strings.FreshDrawing, run.RunCommonReport);
            }

            // Settings are read again so values saved to the drawing by the steps above are seen
            // by the steps below.
            run.s = ProjectSettings.Load(run.db);
            run.RunStep(Strings.Consumer, run.SyncTopology);
            // The calculation runs once for each method, each time with its own runner bound to
            // the same job.
            foreach (string m in new[] { LineMaterial.Material, LineMaterial.Insulation })
            {
                var calc = new CalculationRunner();
                calc.job = run;
                calc.method = m;
                calc.job.RunStep(Strings.Material + calc.method, calc.RunCalculation);
            }
            run.RunStep(Strings.KlPole1, run.ScheduleSchemes);
            run.RunStep(Strings.ConsumerMenu, run.ExportXlsx);
            run.RunStep(Strings.Chains, run.UnifyTextStyles);
            App.ConfigureSheetHost();
            run.RunStep(Strings.Rubber, run.ReportExtents);
            run.RunStep(Strings.SheetFrames, run.ReplaceSheetFrames);
            run.RunStep(Strings.SheetList, run.PlaceSheetList);
            run.RunStep(Strings.SheetsPdf, run.ExportSheetsPdf);

            run.log.AppendLine(run.failed == 0 ? Strings.AllChecksPassed : Strings.FailedN + run.failed);
            // The report path is the drawing's path with the text extension. The UTF-8 encoding
            // writes a byte-order mark.
            File.WriteAllText(Path.ChangeExtension(run.doc.Name, Strings.TxtExt), run.log.ToString(), new UTF8Encoding(true));
            run.doc.Editor.WriteMessage(Strings.Report + (run.failed == 0 ? Strings.OK : Strings.issues) + Strings.sep);
        }
}
}

