// Members of Commands.96.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Ixdavel.Acad;

namespace Ixdavel.Acad
{
public partial class Commands
{

    internal static void RunTableLayoutTest(Database my, StringBuilder mz, Action<bool, string> na)
    {
        var db = my; var sb = mz; var pass = na;
        var set = ProjectSettings.Load(db);
        var stretched = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var stdId = Labels.EnsureTextStyle(tr, db);
            foreach (var doc in new[] { BuildCableTable(db, tr, set), CableLayout.Journal(db, tr, set) })
            {
                var width = new ColumnWidthChecker();
                width.Doc2 = doc;
                width.Table = Tables.FromDoc(db, width.Doc2);
                using (width.Table)
                {
                    // Every cell gets the same text style before GenerateLayout, so the measured
                    // widths do not depend on per-cell styles.
                    foreach (var r in Enumerable.Range(0, width.Table.Rows.Count))
                    foreach (var c in Enumerable.Range(0, width.Table.Columns.Count))
                        width.Table.Cells[r, c].TextStyleId = stdId;
                    width.Table.GenerateLayout();
                    var over = Enumerable.Range(0, doc.Widths.Length)
                        .Where(width.IsWiderThanDoc)
                        .Select(width.DescribeWidthMismatch).ToList();
                    double total = Enumerable.Range(0, width.Table.Columns.Count).Sum(width.ColumnWidth);
                    // The summed column width must equal 395 mm within 0.01 mm.
                    pass(over.Count == 0 && Math.Abs(total - 395) < 0.01,
                        $"Таблица «{doc.Title}» укладывается в {total:0.00} мм: " + string.Join("; ", over));
                    stretched.Add($"{doc.Title} {total:0.#}");
                }
            }
            // Abort rolls back the text style and any other changes made in this transaction, so
            // the test leaves the drawing unchanged.
            tr.Abort();
            sb.AppendLine($"Округления таблицы: " + string.Join("; ", stretched) +
                $" m ≤ ölay. Размеры дотом правки в author; при расширении перехрестка" +
                $"-журнал передель распирать уход на разногло (по моделям), φ и строки авторе выше.");
        }
    }
}
}

