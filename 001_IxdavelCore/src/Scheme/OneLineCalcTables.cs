/*
 * Builds two tables of pre-formatted text cells for a one-line scheme: a short-circuit and
 * protection-sensitivity table, and a voltage-drop table. Both public builders take a list of
 * lines and call PathSegments to get each line's chain of segments from the source down to a
 * target node. They add one row per segment, or a placeholder row when no path is found. Notes are
 * then appended that cite reference-sheet names shortened by SheetRef.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Calc;

namespace Ixdavel.Core.Scheme;

/// <summary>Расчётные таблицы для однолинейной схемы:
/// ток КЗ в конце линии и проверка чувствительности защиты, потери / отклонение напряжения.
/// Ячейки — сразу готовые строки с числами.</summary>
public static class OneLineCalcTables
{
    // Числа подставляем готовыми строками.
    static string N(double v, string fmt = "0.##") => OneLineLayout.N(v, fmt);

    /// <summary>Ссылка на расчётную таблицу по имени исходного расчёта: «База (исходный)» → «База».</summary>
    public static string SheetRef(string source)
    {
        // A null source becomes an empty string. The cut is made at the earliest of the three
        // separators found after position 0, so "База (исходный)" gives index 4 and the result
        // "База". With no separator the whole string is kept, and trailing dots and spaces are
        // trimmed.
        var s = (source ?? "").Trim();
        int cut = new[] { " (", " ·", " —" }
            .Select(p => s.IndexOf(p, System.StringComparison.Ordinal)).Where(i => i > 0).DefaultIfEmpty(s.Length).Min();
        return s.Substring(0, cut).TrimEnd('.', ' ');
    }

    /// <summary>Цепочка сегментов от узла (ближний к источнику сверху).</summary>
    static List<SegmentResult> PathSegments(CalcInput input, CalcResult result, string? targetId)
    {
        // ToDictionary throws if two nodes share an Id or two segments share a ToId.
        var nodes = input.Nodes.ToDictionary(k => k.Id);
        var segs = result.Segments.ToDictionary(k => k.ToId);
        var path = new List<SegmentResult>();
        string? cur = targetId;
        // The walk climbs parent links and stops at a node with no parent or an unknown id. A node
        // without an incoming segment adds nothing but the walk still continues. Insert(0) keeps
        // the segment nearest the source first.
        while (cur != null && nodes.TryGetValue(cur, out var node) && node.ParentId != null)
        {
            if (segs.TryGetValue(cur, out var sg)) path.Insert(0, sg);
            cur = node.ParentId;
        }
        return path;
    }

    /// <summary>Ток КЗ в конце линии и проверка чувствительности защиты по участкам пути:
    /// Zрасч = Uф·1000/Ik1 − Zзащ, кратность = Ik1 / Iсраб.</summary>
    public static OneLineTable? ShortCircuit(IReadOnlyList<(string Code, CalcInput Input, CalcResult Result, string Target, double? ProtectionMultiple)> lines, CalcReference rf)
    {
        var t = new OneLineTable { Role = "shortCircuit", Title = "Ток КЗ, защитите", HeadRows = 1 };
        // There are eleven widths, one for each header column.
        t.Widths.AddRange(new[] { 14.0, 32, 15, 12, 13, 13, 17, 17, 13, 19, 20 });
        t.Rows.Add(new[] { "Линия", "Участок", "Sз.к., MBA", "Uф, В", "L, м", "R0, Ом/м", "R, Ом", "X, Ом/м", "X, Ом",
            "I КЗ в конце, А", "Фактическая кратность" });
        t.Left.Add(1);   // участок — по левому краю
        // Reference phase voltage in kV converted to volts, so that upV / Ik1 gives ohms directly.
        double upV = rf.UPhaseKv * 1000;
        foreach (var (code, input, result, target, prot) in lines)
        {
            var segs = PathSegments(input, result, target);
            // One missing Ik1 or a null protection multiple drops the whole line to a single
            // eleven-cell placeholder row.
            if (segs.Count == 0 || prot == null || segs.Any(s => s.Ik1A == null))
            {
                t.Rows.Add(new[] { code, "(нет пути)", "", "", "", "", "", "", "", "", "" });
                continue;
            }
            double zPre = 0;   // ΣZcalc предыдущего участка
            for (int k = 0; k < segs.Count; k++)
            {
                var s = segs[k];
                // This is the cumulative impedance up to this segment's end. For example, 230 V /
                // 500 A = 0.46 Ω, and minus a multiple of 0.1 gives 0.36. dz subtracts the
                // previous segment's value, leaving only this segment's share.
                double zCalc = upV / s.Ik1A!.Value - prot.Value;
                double dz = zCalc - zPre;
                // The per-length column divides dz by the length in kilometres. Zero-length
                // segments print "н/д" instead of dividing.
                double lenKm = s.LengthM / 1000;
                bool last = k == segs.Count - 1;
                // The trip current falls back to the nominal current. The last four columns are
                // filled only on the final segment, and the multiple is printed only when the trip
                // current is positive.
                double? trip = input.TripA ?? input.NominalA;
                t.Rows.Add(new[]
                {
                    k == 0 ? code : "",
                    s.WireText + (segs.Count > 1 ? " (" + s.FromName + "→" + s.ToName + ")" : ""),
                    k == 0 ? N(prot.Value, "0.####") : "",
                    k == 0 ? N(upV, "0.#") : "",
                    N(lenKm, "0.####"),
                    lenKm > 1e-9 ? N(dz / lenKm, "0.####") : "н/д",
                    N(dz, "0.###"),
                    last ? N(prot.Value + zCalc, "0.###") : "",
                    last ? N(s.Ik1A!.Value, "0.#") : "",
                    last ? (trip == null ? "нет вкладки" : N(trip.Value, "0.####")) : "",
                    last && trip != null && trip.Value > 0 ? N(s.Ik1A.Value / trip.Value, "0.##") : ""
                });
                // Carrying zCalc forward is what makes the next row's dz incremental rather than
                // cumulative.
                zPre = zCalc;
            }
        }
        t.Notes.Add("Расчёт по программе «Потери-Тока-Отклонения-v1-0»: Ik1 — однофазный КЗ (Zкз = Uф·1000/Ik1), " +
                    "Zсек = R0·L (Ом/км→Ом), X = (X0 или X0′ по способу прокладки ВЛ) · L, Zрасч = ΣZсек + Zзащ. В приведённых формулах «,» — внутренний георазделитель формул.");
        // Each reference note is added only when its source name is non-empty.
        if (rf.Zt3StarStarSource.Length > 0)
            t.Notes.Add("Zзащ трансформатора: Y/Y-0 = " + SheetRef(rf.Zt3StarStarSource) +
                        (rf.Zt3DeltaStarSource.Length > 0 ? " ; Δ/Y-11 = " + SheetRef(rf.Zt3DeltaStarSource) : "") + ".");
        if (rf.ProtectionSource.Length > 0)
            t.Notes.Add("Проверка чувствительности линии: " + N(rf.ProtectionMultiple, "0.####") + " (" + SheetRef(rf.ProtectionSource) + ").");
        return t;
    }

    /// <summary>Потери и отклонение напряжения по участкам пути: U, P, cosφ, L, R0, X0 и отклонения
    /// на участке и от источника.</summary>
    public static OneLineTable? VoltageDrop(IReadOnlyList<(string Code, CalcInput Input, CalcResult Result, string Target)> lines, CalcReference rf)
    {
        var t = new OneLineTable { Role = "voltageDrop", Title = "Потери, отклонения напряжения", HeadRows = 1 };
        t.Widths.AddRange(new[] { 32.0, 40, 12, 14, 13, 13, 14, 14, 17, 16 });
        t.Rows.Add(new[] { "Линия", "Участок", "U, В", "P, кВт", "cosφ", "L, м", "R0, Ом/м", "X0, Ом/м",
            "Отклонение напряжения на участке, %", "Отклонение от источника, %" });
        // Columns 0 and 1 are left-aligned; the others use the table default.
        t.Left.Add(0);
        t.Left.Add(1);
        foreach (var (code, input, result, target) in lines)
        {
            // A line whose target has no path gets one ten-cell placeholder row.
            var segs = PathSegments(input, result, target);
            if (segs.Count == 0)
            {
                t.Rows.Add(new[] { code, "(нет пути)", "", "", "", "", "", "", "", "" });
                continue;
            }
            for (int k = 0; k < segs.Count; k++)
            {
                var s = segs[k];
                double lenKm = s.LengthM / 1000;
                // Single-phase segments show the phase voltage and others show the line voltage,
                // both in volts. R0 and X0 are the segment's total R and X divided by its length
                // in km.
                t.Rows.Add(new[]
                {
                    k == 0 ? code : "",
                    s.WireText + (segs.Count > 1 ? " (" + s.FromName + "→" + s.ToName + ")" : ""),
                    N((s.Phases == 1 ? rf.UPhaseKv : rf.ULineKv) * 1000, "0.#"),
                    N(s.Load.Kw, "0.####"), N(s.Load.CosPhi, "0.##"), N(s.LengthM, "0.#"),
                    lenKm > 1e-9 ? N(s.ROhm / lenKm, "0.####") : "н/д", lenKm > 1e-9 ? N(s.XOhm / lenKm, "0.####") : "н/д",
                    N(s.DeltaUPercent, "0.##"), N(s.DeltaUFromSourcePercent, "0.##")
                });
            }
        }
        t.Notes.Add("Расчёт по программе «Потери-Тока-Отклонения-v1-0»: P и cosφ — сосредоточенные нагрузки, обнаруженные в узлах, " +
                    "S = P/cosφ, I = S/(√3·U(л-л)·1000) или S/(Uф·1000); потери — P·R/(U_л·cosφ)², отклонения — P·R/U_л² и Q·X/U_л² (U_л = Uф·√3 для л-л).");
        // The source-voltage note is added every time, even when VoltageSource is empty.
        t.Notes.Add("Напряжение источника: " + rf.VoltageLabel + " (" + SheetRef(rf.VoltageSource) + ").");
        if (rf.CableDeltaUSource.Length > 0)
            t.Notes.Add("Отклонения и потери, нормы (расчётная таблица " + SheetRef(rf.CableDeltaUSource) + ").");
        // The limit comes from the first line that has one. If no line has a limit, FirstOrDefault
        // yields a tuple with a null Limit, the pattern below fails, and the note is skipped.
        var limit = lines.Select(l => (Limit: l.Input.LossLimitPercent, Source: l.Input.LossLimitSource))
            .FirstOrDefault(x => x.Limit != null);
        if (limit.Limit is double lim)
            t.Notes.Add("Допустимые потери напряжения: " + N(lim, "0.####") + " % (расчётная таблица " + SheetRef(limit.Source) + ").");
        return t;
    }
}
