using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Layers the placed sheets need that the active drawing lacks (the sheet host's frame layer),
    /// joined by commas; empty when none is missing.
    /// </summary>
    static string BuildSheetSummary(string title)
    {
        var db = AcApp.DocumentManager.MdiActiveDocument.Database;
        var needed = new List<string> { Obvovio.Acad.Sheets.SheetHost.Layer }.Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        return string.Join(", ", needed.Where(n => !layers.Has(n)));
    }
}

public partial class Commands
{
    /// <summary>
    /// Self-check of the drawing: counts of poles, routes and calculated lines, then every check
    /// that is not passed and every problem of the network calculation.
    /// </summary>
    private void RunSelfTest()
    {
        var doc = Doc;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        var lines = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var poles = Drawing.ReadPoles(db, tr, null);
            var routes = Drawing.AllRoutes(db, tr).Count();
            var results = NetCalc.CalculateAll(db, tr, s);
            lines.Add($"Опор: {poles.Count}, трас: {routes}, ліній у розрахунку: {results.Count}.");
            foreach (var r in results)
            {
                foreach (var c in r.Checks.Where(c => c.Status != Ixdavel.Core.Calc.CheckStatus.Ok))
                    lines.Add($"{r.LineName}: {c.Name} — {c.Value} ({c.Limit}) {c.StatusText}");
                foreach (var p in r.Problems)
                    lines.Add($"{r.LineName}: {p}");
            }
            tr.Commit();
        }
        Report(string.Join("\n", lines));
    }
}
