using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;

namespace Ixdavel.Acad
{
    // Diagnostic reports of Commands.DiagScanCommands.cs. Each writes a UTF-8 text file (with BOM) to the
    // diagnostics folder of the environment, or the temp folder, and overwrites it on every run.
    public partial class Commands
    {
        private static void WriteDiagReport(string fileName, StringBuilder report)
        {
            var dir = Environment.GetEnvironmentVariable(StringTable.GetString2088());
            File.WriteAllText(Path.Combine(string.IsNullOrEmpty(dir) ? Path.GetTempPath() : dir, fileName), report.ToString(), new UTF8Encoding(true));
        }

        private sealed partial class DelegateCache
        {
            /// <summary>NZ_DIAG_BLOCK_STATES: how the labels, symbols and texts stand against the view angle.</summary>
            internal void DrawBlockLabels()
            {
                var db = Doc.Database;
                var log = new StringBuilder();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    ScanBlockAngles(db, tr, AcadTools.DrawingMath.GetViewAngle(db), log);
                    tr.Commit();
                }
                WriteDiagReport("nz-diag-block-states.txt", log);
            }

            /// <summary>NZ_DIAG_P145: the cable trenches with their length and the lines laid in them.</summary>
            internal void BuildReport()
            {
                var db = Doc.Database;
                var s = ProjectSettings.Load(db);
                var sb = new StringBuilder();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var lines = CableLayout.AllLines(db, tr);
                    var trenches = CableLayout.AllTrenches(db, tr, s);
                    sb.AppendLine($"trenches: {trenches.Count}, lines: {lines.Count}");
                    foreach (var t in trenches.OrderBy(t => t.Id.Handle.Value))
                        sb.AppendLine($"{t.Id.Handle} {t.Name}: {t.LengthM:0.#} m; "
                            + string.Join(", ", t.Members.Select(m => lines.FirstOrDefault(l => l.Id == m)?.Name ?? m.Handle.ToString())));
                    tr.Commit();
                }
                WriteDiagReport("nz-diag-p145.txt", sb);
            }

            /// <summary>NZ_DIAG_P145_PAIR: each cable line with its reserve line and the trenches they share.</summary>
            internal void ExportTrenchList()
            {
                var db = Doc.Database;
                var s = ProjectSettings.Load(db);
                var sb = new StringBuilder();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var lines = CableLayout.AllLines(db, tr);
                    var trenches = CableLayout.AllTrenches(db, tr, s);
                    foreach (var l in lines.OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance))
                    {
                        var reserve = l.ReserveId.IsNull ? null : lines.FirstOrDefault(x => x.Id == l.ReserveId);
                        var shared = reserve == null ? Enumerable.Empty<string>()
                            : trenches.Where(t => t.Members.Contains(l.Id) && t.Members.Contains(reserve.Id)).Select(t => t.Name);
                        sb.AppendLine($"{l.Id.Handle} {l.Name}: reserve {(reserve?.Name ?? "-")}; together in: {string.Join(", ", shared)}");
                    }
                    tr.Commit();
                }
                WriteDiagReport("nz-diag-p145-pair.txt", sb);
            }

            /// <summary>NZ_DIAG_P148: each cable line with its length and its two ends.</summary>
            internal void WriteReport()
            {
                var db = Doc.Database;
                var s = ProjectSettings.Load(db);
                var mpu = s.MetersPerUnit ?? 1.0;
                var sb = new StringBuilder();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    foreach (var l in CableLayout.AllLines(db, tr).OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance))
                    {
                        var length = tr.GetObject(l.Id, OpenMode.ForRead) is Polyline pl ? pl.Length * mpu : 0;
                        sb.AppendLine($"{l.Id.Handle} {l.Name}: {length:0.#} m, {CableLayout.TerminalText(tr, l.StartId, "-")} - {CableLayout.TerminalText(tr, l.EndId, "-")}");
                    }
                    tr.Commit();
                }
                WriteDiagReport("nz-diag-p148.txt", sb);
            }

            /// <summary>NZ_DIAG_CALC: the calculation report of every line, block by block.</summary>
            internal void ExportReport3()
            {
                var db = Doc.Database;
                var s = ProjectSettings.Load(db);
                var sb = new StringBuilder();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    foreach (var block in CalcReport(NetCalc.CalculateAll(db, tr, s), s, true, true))
                    {
                        if (block.Heading.Length > 0) sb.AppendLine(block.Heading);
                        foreach (var line in block.Lines) sb.AppendLine(line);
                        if (block.Head != null) sb.AppendLine(string.Join(" | ", block.Head));
                        foreach (var row in block.Rows) sb.AppendLine(string.Join(" | ", row));
                        foreach (var note in block.Notes) sb.AppendLine(note);
                        sb.AppendLine();
                    }
                    tr.Commit();
                }
                WriteDiagReport("nz-diag-calc.txt", sb);
            }
        }
    }
}
