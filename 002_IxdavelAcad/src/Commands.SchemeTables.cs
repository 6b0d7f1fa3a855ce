using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        // Ширина колонки схемы ВЛ после шапки: все колонки участков и опор одной ширины.
        private static double GetPoleWidth(int index) => SchemePoleW;

        // Таблицы схемы ВЛ одной сети опор: по таблице на каждую линию сети.
        // Шапка — «Участок», затем по две колонки на каждый участок: сам участок и опора в его конце.
        private static IEnumerable<DocTable> EnumerateDocTables(Transaction tr, EnNetCalc net)
        {
            foreach (EnLineCalc lc in net.Lines)
            {
                List<EnCalcRow> rows = lc.Rows;
                int cols = 2 * rows.Count;
                var head = new List<string> { "Участок" };
                foreach (EnCalcRow r in rows)
                {
                    head.Add((r.Seg?.FromText ?? "") + "–" + (r.Seg?.ToText ?? ""));
                    head.Add(r.Pole != null ? "оп. " + r.Pole.Number : "");
                }
                // The segment values stand in the even columns (1, 3, ...), the pole values in
                // the odd ones (2, 4, ...); the first cell is the row's label.
                string[] Row(string label, System.Func<EnCalcRow, string> seg, System.Func<EnCalcRow, string> pole)
                {
                    var row = new string[cols + 1];
                    row[0] = label;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        row[2 * i + 1] = seg == null ? "" : seg(rows[i]);
                        row[2 * i + 2] = pole == null ? "" : pole(rows[i]);
                    }
                    return row;
                }
                var table = new DocTable
                {
                    Title = lc.Line.Name + (lc.FromPole != null ? " от опоры №" + lc.FromPole.Number : ""),
                    FrameTitle = "Схема ВЛ",
                    Head = head.ToArray(),
                    Widths = BuildSpanProgression(cols),
                    PartWidths = BuildSpanProgression,
                    // A sheet holds the head column and 32 columns (16 segments with their poles).
                    ColumnSplit = (1, 0, 32),
                    Left = new[] { 0 },
                    SegmentRows = new HashSet<int> { 0, 1, 4, 5 },
                };
                table.Rows.Add(Row("Провод", r => r.Line.Mark + " " + r.Line.Cores + "×" + (r.Seg?.Section ?? r.Line.Section), null));
                table.Rows.Add(Row("Длина, м", r => r.Seg != null ? App.Num(r.Seg.CableM, "0.0") : "", null));
                table.Rows.Add(Row("Фаза", null, r => r.Phase + (r.PhaseAuto ? "*" : "")));
                table.Rows.Add(Row("Нагрузка, Вт", null, r => App.Num(r.LoadW, "0")));
                table.Rows.Add(Row("Ток, А", r => App.Num(r.CurrentA, "0.00"), null));
                table.Rows.Add(Row("ΔU участка, %", r => App.Num(r.DeltaUSegPercent, "0.00"), null));
                table.Rows.Add(Row("ΔU от начала, %", null, r => App.Num(r.DeltaUFromStartPercent, "0.00")));
                table.Rows.Add(Row("Iк1, А", null, r => r.Ik1A is double ik ? App.Num(ik, "0") : "—"));
                if (lc.StartDeltaUPercent > 0)
                    table.Notes.Add("Потеря напряжения в начале линии " + App.Num(lc.StartDeltaUPercent, "0.00") + " %.");
                if (rows.Any(r => r.PhaseAuto))
                    table.Notes.Add("* — фаза назначена автоматически.");
                yield return table;
            }
        }
    }
}
