using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad.Ui;

namespace AcadTools;

/// <summary>
/// What an update changed in a document's tables: the rows before and after are compared by
/// their first cell, and each row dropped, added or changed becomes a line of the report.
/// </summary>
internal static class TableDiffReporter
{
    /// <summary>The rows of the tables, one after another, each as its cells' plain texts.</summary>
    public static List<string[]> BuildTableRows(List<Table> tables)
    {
        var rows = new List<string[]>();
        foreach (var t in tables)
            for (var r = 0; r < t.Rows.Count; r++)
                rows.Add(Enumerable.Range(0, t.Columns.Count)
                    .Select(c => EntityTextHashing.StripFormatCodes(t.Cells[r, c].TextString ?? "").Trim()).ToArray());
        return rows;
    }

    static string Key(string[] row) => row.FirstOrDefault(c => c.Length > 0) ?? "";
    static string Text(string[] row) => string.Join(" | ", row.Where(c => c.Length > 0));

    /// <summary>
    /// The report of one document: rows gone ("−"), rows new ("+") and rows whose cells changed
    /// ("~ old → new"), in the order of the rows after the update, at most <paramref name="max"/>
    /// lines and a closing line counting the rest. Rows with no text are left out.
    /// </summary>
    public static UpdateReport BuildUpdateReport(string title, string where, List<string[]> before, List<string[]> after, int max)
    {
        var report = new UpdateReport { Title = title ?? "", Where = where ?? "" };
        var lines = new List<UpdateLine>();
        var old = before.Where(r => Key(r).Length > 0).ToList();
        var fresh = after.Where(r => Key(r).Length > 0).ToList();
        // Rows are matched by key in order, so the second row of a key matches the second one.
        var pool = old.GroupBy(Key).ToDictionary(g => g.Key, g => new Queue<string[]>(g));
        foreach (var row in fresh)
        {
            if (pool.TryGetValue(Key(row), out var q) && q.Count > 0)
            {
                var was = q.Dequeue();
                if (Text(was) != Text(row)) lines.Add(new UpdateLine { Text = "~ " + Text(was) + " → " + Text(row) });
            }
            else lines.Add(new UpdateLine { Text = "+ " + Text(row) });
        }
        foreach (var row in pool.Values.SelectMany(q => q))
            lines.Add(new UpdateLine { Text = "− " + Text(row), Warn = true });
        report.Lines.AddRange(lines.Take(max));
        if (lines.Count > max) report.Lines.Add(new UpdateLine { Text = "… " + (lines.Count - max) });
        return report;
    }
}
