using System.Collections.Generic;
using System.Linq;
using App.Text;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The indicator table's content: the input columns' names, and per row its name,
/// one value per column and its unit.
/// </summary>
public sealed class TepData
{
    /// <summary>
    /// The column count also fixes how many values each row keeps.
    /// </summary>
    public List<string> Columns { get; } = new();

    public List<(string Name, string[] Cells, string Unit)> Rows { get; } = new();

    /// <summary>
    /// The first raw row names the columns; each following row is name, unit, then the
    /// values. Rows shorter than two are skipped, missing values left blank.
    /// </summary>
    public static TepData? From(List<string[]>? raw)
    {
        // Without a header row there are no columns, so no table is made.
        if (raw == null || raw.Count == 0 || raw[0].Length == 0) return null;

        var data = new TepData();
        data.Columns.AddRange(raw[0]);

        // Raw rows are name, unit, values, while the stored tuple is name, cells, unit.
        foreach (var r in raw.Skip(1))
        {
            if (r.Length < 2) continue;

            // Values beyond the column count are dropped; missing ones get the blank string.
            var cells = Enumerable.Range(0, data.Columns.Count)
                .Select(i => 2 + i < r.Length ? r[2 + i] : StringTable.GetString30())
                .ToArray();

            data.Rows.Add((r[0], cells, r[1]));
        }

        return data;
    }
}
