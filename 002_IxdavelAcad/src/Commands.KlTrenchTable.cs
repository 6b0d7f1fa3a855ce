/*
 * Builds a trench table from the drawing in a transaction, and rebuilds it if the sheet-build step
 * returns true. It then previews the table and places it in the document. A self-test command
 * saves fixture project settings and resets _klLast.
 */
using System;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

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

        // A table with one row or fewer counts as nothing found, so only a report is shown.
        if (table.Rows.Count <= 1)
        {
            Report(Strings.KlNotFound);
            return;
        }
        // The rebuild runs in a new transaction, so the placed table is computed after that step.
        if (RunSheetBuild(db, s, Strings.KlSuggestElev))
        {
            using var t = db.TransactionManager.StartTransaction();
            table = CableLayout.Trenches(db, t, s);
            t.Commit();
        }

        // When ShowPreview returns false, nothing is placed.
        if (!ShowPreview(table))
            return;

        PlaceDocTable(doc, s, table, Strings.KlTitle, null);
    });

    // ─── DEV/TEST ─────────────────────────────────────────────────────────

    /// <summary>Self-test: writes fixture project settings and clears the last
    /// numbering recipe.</summary>
    [CommandMethod("NZ_SELFTEST_KL_INIT")]
    public void SelfTestKlInit()
    {
        var s = new ProjectSettings
        {
            MetersPerUnit = 1,
            TrenchSlopeM = 0,
            TrenchSections = false,
            KlNamePrefix = Strings.KlSelfTestPrefix,
            TapeEverywhere = Environment.GetEnvironmentVariable(Strings.SelfTestTapeEnv) == Strings.SelfTestTapeOn
        };
        s.Save(Doc.Database);
        _klLast = null;
        App.Message(Strings.KlSelfTestInit);
    }
}
