using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Self-check of the drawing's network calculation: every line with its checks and problems.
        /// A check that is not passed and every problem carry the status marker, so the saved
        /// report's status tells whether anything failed.
        /// </summary>
        private void Z()
        {
            var document = Doc;
            Database db = document.Database;
            var settings = ProjectSettings.Load(db);
            var report = new StringBuilder();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (CalcResult r in NetCalc.CalculateAll(db, tr, settings))
                {
                    report.AppendLine(r.LineName);
                    foreach (CheckLine c in r.Checks)
                        report.AppendLine((c.Status == CheckStatus.Ok ? "  " : StringTable.GetStatusMarker() + " ")
                            + c.Name + ": " + c.Value + " (" + c.Limit + ") " + c.StatusText);
                    foreach (string p in r.Problems)
                        report.AppendLine(StringTable.GetStatusMarker() + " " + p);
                }
                tr.Commit();
            }
            SaveReport(document, report, "NZ_SELFTEST2");
        }
    }
}
