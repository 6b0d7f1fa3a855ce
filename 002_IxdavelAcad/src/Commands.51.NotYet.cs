// Members of Commands.51.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad
{
public partial class Commands
{
    [CommandMethod("NZ_KL_TRANSHEI")]
    public void KlTrenches() => ErrorLog.Run(Strings.KlTrenchesCommand, () =>
    {
        var doc = Doc;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(s)) return;

        DocTable table;
        using (var t = db.TransactionManager.StartTransaction())
        {
            table = CableLayout.Trenches(db, t, s);
            t.Commit();
        }

        // A table of one row or fewer counts as nothing found, and nothing is previewed or placed.
        if (table.Rows.Count <= 1)
        {
            Report(Strings.KlNotFound);
            return;
        }
        // When this returns true the table is rebuilt in a fresh transaction, so the table
        // previewed and placed reflects the adjustment rather than the first build.
        if (RunSheetBuild(db, s, Strings.KlSuggestElev))
        {
            using var t = db.TransactionManager.StartTransaction();
            table = CableLayout.Trenches(db, t, s);
            t.Commit();
        }

        // Declining the preview ends the command before anything is placed.
        if (!ShowPreview(table))
            return;

        PlaceDocTable(doc, s, table, Strings.KlTitle, null);
    });
}
}

