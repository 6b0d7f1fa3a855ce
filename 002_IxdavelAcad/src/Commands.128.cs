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

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// These are three-form plurals. 1, 21 and 101 take one; 11 takes many. 2 to 4 and 22 to 24
    /// take few; 12 to 14 take many. 0, 5 to 20 and 25 take many.
    /// </summary>
    private static string PluralForm(int n, string one, string few, string many) =>
        n % 10 == 1 && n % 100 != 11 ? one
        : n % 10 is >= 2 and <= 4 && (n % 100 < 10 || n % 100 >= 20) ? few
        : many;

    private static void ApplyKtpUpdate(Database db, ProjectSettings s, ObjectId id, List<UpdateReport> reports)
    {
        TpRecord? tp;
        (Point3d, double)? origin;
        // This transaction only reads the station and origin. Placement runs after it is closed.
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            tp = FeedChecks.Read(tr, id);
            // A stored point wins. Only without one is the origin found from the drawing built
            // from the current model.
            origin = tp is not null
                ? DocumentStateStore.ParsePoint(DocumentStateStore.LoadDocumentData(db, tr, SheetKey(tp)))
                : null;
            if (tp is not null && origin is null)
                origin = EkScheme.Origin(db, tr, SheetKey(tp),
                    BuildSheet(BuildSheetModel(db, tr, s, tp), s).Drawing, s.UnitsPerPaperMm);
            tr.Commit();
        }

        if (tp is null) return;
        UpdateReport report = new() { Title = StringTable.GetString10679() + tp.Name };
        // Without an origin nothing is placed. Only the warning is reported.
        if (origin is null)
        {
            report.Lines.Add(new UpdateLine
            {
                Text = StringTable.GetString10686(), Warn = true
            });
            reports.Add(report);
            return;
        }

        (KtpSheet sheet, int count) = PlaceSheetDrawings(db, s, tp, origin.Value.Item1, origin.Value.Item2);
        report.Lines.Add(new UpdateLine
        {
            Text = $"{StringTable.GetString10687()}{count}"
        });
        // Blank notes are skipped.
        foreach (string note in sheet.Drawing.Notes.Where(n => !string.IsNullOrEmpty(n)))
        {
            report.Lines.Add(new UpdateLine { Text = note });
        }

        reports.Add(report);
    }
}
