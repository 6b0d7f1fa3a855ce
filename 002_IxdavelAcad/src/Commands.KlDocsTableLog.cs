using System;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

// Helper of the KL documents diagnostic (Commands.KlDocsAndCalcTests.cs, NZ_DIAG_KLDOCS).
public partial class Commands
{
    /// <summary>Writes one document table to the log: its title, rows and notes; a failure to
    /// build it is logged and the run goes on.</summary>
    private static void WriteTableLog(Database db, ProjectSettings s, StringBuilder log, string name, Func<DocTable> build)
    {
        try
        {
            DocTable table = build();
            log.AppendLine($"{name}: {table.Title}; rows={table.Rows.Count}");
            foreach (var row in table.Rows) log.AppendLine("  " + string.Join("|", row));
            foreach (var note in table.Notes) log.AppendLine("  note: " + note);
        }
        catch (System.Exception ex) { log.AppendLine($"{name}: {ex.Message}"); }
    }
}
