/*
 * Builds the load-calculation report table for one substation, choosing between two layouts. The
 * compact seven-column layout is used when there are no house groups and no line carries houses.
 * Otherwise the ten-column layout breaks households down by group, with new, existing and total
 * counts. Both layouts list the substation's lines, then the load derivation (formula result,
 * outdoor lighting, growth correction), then the transformer or bus totals and any bus problems,
 * and end with the delta-load row and notes. Each row appended to Rows is paired with one entry in
 * Kinds, where 3 marks a bold or header row and 0 a plain one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Ixdavel.Acad.Ui.Dialogs;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
namespace Ixdavel.Acad;

public partial class Commands
{

    /// <summary>Формирует таблицу отчёта по нагрузке подстанции.</summary>
    public static ReportBlock LoadTable(SubstationResult sub, double uLine,
                                        SubstationResult? whole = null, string? wholeProblem = null)
    {
        // Bus problems are computed once and used by both layouts, both in the substation row text
        // and as one bold row each.
        var problems = NetCalc.BusProblems(sub);
        // Label of the other bus section: section 1 gives section 2, and any other value gives
        // section 1.
        var otherSection = $"СН{(sub.BusSection == 1 ? 2 : 1)}";
        // Set only when no whole-substation result was passed but a reason for its absence was. It
        // produces a dash-filled delta row instead of numbers.
        var sectionDelta = whole is null && !string.IsNullOrEmpty(wholeProblem) ? "на " + otherSection : null;
        // Set only when the whole-substation result exists, has no problems and has a positive bus
        // kVA. A non-null label therefore also guarantees whole is non-null.
        var wholeLabel = whole is not null && whole.Total.Problems.Count == 0 && whole.BusKva > 0
            ? $"СН{(sub.BusSection == 1 ? 2 : 1)} — с достроенной СН{sub.BusSection}" : null;
        // The bus load, when present, takes precedence over the substation total for everything
        // derived below.
        var total = sub.BusLoad ?? sub.Total;

        // Null renders as an empty cell. Otherwise the value is printed with up to three decimals
        // in Russian number formatting.
        static string Cell(double? v) => v?.ToString("0.###", App.Ru) ?? "";
        // Reactive power is √(S²−P²), so P=3 and S=5 give Q=4. It is null (a blank cell) unless
        // both values are known and S is strictly greater than P.
        static double? Kvar(double? kw, double? kva) =>
            kw is { } p && kva is { } s && s > p ? Math.Sqrt(s * s - p * p) : null;
        // Current is S/(√3·U). For example, S=100 and U=0.4 give about 144.34. It is null when S
        // is unknown or the line voltage is not positive.
        double? Amps(double? kva) => kva is { } s && uLine > 1e-9 ? s / (Math.Sqrt(3) * uLine) : null;

        // The compact layout is taken when no house groups exist in the total and no line reports
        // any houses.
        if (!(total.HouseGroups.Count > 0 || sub.Lines.Any(l => l.Load.Houses > 0)))
        {
            var table = new ReportBlock
            {
                Heading = "Расчёт нагрузок",
                Wide = 1,
                Head = new[] { "Потребители", "Данные", "P, кВт", "cosφ", "Q, квар", "S, кВА", "I, А" },
                Widths = new double[] { CoaxialDupM, 78, 16, 13, 18, 18, 22 },
                Left = new[] { 0, 1 },
            };
            void AddCalcRow(string? name, string? data, double? kw, double? cos, double? kva, bool bold)
            {
                table.Rows.Add(new string[] { name ?? "", data ?? "", Cell(kw), Cell(cos), Cell(Kvar(kw, kva)),
                    Cell(kva), Cell(Amps(kva)) });
                table.Kinds.Add(bold ? 3 : 0);
            }
            void AddSectionHeader(string title) => AddCalcRow(title, null, null, null, null, true);

            AddSectionHeader($"Потребители подстанции {sub.Name}");
            foreach (var lIter in sub.Lines)
            {
                var zName = TrimAfterMarker(lIter.Name);
                var zData = DescribeSubstationTarget(lIter);
                // cosφ is left blank for lines with effectively zero active power, so an idle line
                // shows no power factor.
                AddCalcRow(zName, zData, lIter.Load.Kw, lIter.Load.Kw > 1e-9 ? lIter.Load.CosPhi : null,
                    lIter.Load.Kva, false);
            }
            if (sub.Lines.Count == 0)
                AddCalcRow("—", "нет присоединяемых линий", null, null, null, false);
            // The existing substation's own load is listed only when no bus load overrides the
            // total and that load is positive. Its S is rebuilt from the stored kW and kvar.
            if (sub.Existing is { } existing && sub.BusLoad is null && sub.ExistingKw > 0)
            {
                var zSrc = existing.Source.Trim().Length > 0 ? " (" + existing.Source.Trim() + ")" : "";
                AddCalcRow("—", "Собственная нагрузка имеющейся подстанции" + zSrc, sub.ExistingKw, existing.CosPhi, Math.Sqrt(sub.ExistingKw * sub.ExistingKw + sub.ExistingKvar * sub.ExistingKvar), false);
            }

            AddSectionHeader("Нагрузка");
            var da = total.OutdoorLightKw;
            // The growth correction is undone to recover the uncorrected load. For example, Kw=12
            // and GrowthK=1.2 give 10. A non-positive factor leaves Kw as is.
            var nRaw = total.GrowthK > 0 ? total.Kw / total.GrowthK : total.Kw;
            // Outdoor lighting is subtracted unless the maximum is a day maximum. With 10 kW and
            // 1.5 kW of lighting, the formula row shows 8.5.
            var dResult = nRaw - (total.DayMax ? 0.0 : da);
            if (total.Formula.Length > 0)
            {
                var hasK = total.Parts.Any(p => p.K is not null);
                AddCalcRow("Вводной автомат и опорный столб", "по формуле " + total.Formula, dResult, null, null, false);
                table.Notes.Add("Коэффициент спроса: " + (hasK ? "k1 задан для каждой части" : "k1 общий для всех частей") + ".");
            }
            if (da > 1e-9)
            {
                AddCalcRow("Нагрузка наружных линий освещения",
                    $"{total.OutdoorLightText} = {App.Num(da, "0.###")} кВт", da, total.OutdoorLightCos, null, false);
                // The sum row (for example "8.5 + 1.5 = 10") appears only for a non-day maximum
                // with a positive formula result.
                if (!total.DayMax && dResult > 1e-9)
                    AddCalcRow("", $"{App.Num(dResult, "0.###")} + {App.Num(da, "0.###")} = {App.Num(nRaw, "0.###")} кВт",
                        nRaw, null, null, false);
                table.Notes.Add("Светильники — не потребители до опорного рубильника." + (total.DayMax ? " В летний максимум не входят." : ""));
            }
            if (total.OutdoorLightMissing > 0)
            {
                // Added directly with dash placeholders rather than through AddCalcRow, so the
                // kind must be appended by hand to keep Kinds aligned with Rows.
                table.Rows.Add(new[] { "Нагрузка наружных линий освещения",
                    $"{FormatWithPluralForm(total.OutdoorLightMissing)}: {total.OutdoorLightMissingWhy} — не поставлено в нагрузку",
                    "—", "—", "—", "—", "—" });
                table.Kinds.Add(3);
            }
            // The tiny tolerance above 1 keeps a factor of exactly 1, or 1 plus rounding noise,
            // from producing a growth row.
            if (total.GrowthK > 1.000000001)
                AddCalcRow("Поправка на рост нагрузок от подключений",
                    $"кп {App.Num(total.GrowthK, "0.###")}",
                    total.Kw, null, null, false);
            var transformerText = sub.Transformer is { } zT
                ? $": {zT.Type}, {App.Num(zT.SnKva, "0.###")} кВА"
                : ": по фактическому числу домов и киосков";
            AddCalcRow("Установленная мощность трансформатора",
                "Подстанция " + sub.Name + transformerText + (problems.Count > 0 ? ": " + FormatSubstationLines(sub, problems) : ""),
                sub.BusKw, sub.BusKva > 1e-9 ? sub.BusCosPhi : null, sub.BusKva,
                true);
            // Each bus problem gets its own bold row with dashes in the numeric columns.
            foreach (var problem in problems)
            {
                table.Rows.Add(new[] { "", WrapWithSeparators(problem), "—", "", "—", "—", "—" });
                table.Kinds.Add(3);
            }
            if (wholeLabel is not null)
            {
                // The null-forgiving operator is valid because wholeLabel is only non-null when
                // whole is non-null.
                AddCalcRow("Дельта-нагрузка", wholeLabel, whole!.BusKw, whole.BusCosPhi, whole.BusKva, true);
            }
            if (sectionDelta is not null)
            {
                table.Rows.Add(new[] { "Дельта-нагрузка", sectionDelta + ": " + wholeProblem, "—", "", "—", "—", "—" });
                table.Kinds.Add(3);
            }
            table.Notes.Add("При опасном обрыве провода действует схема с перемычкой ВЛ-0,4 кВ: опасное " +
                            "отписывается от своей линии и присоединяется к группе воздушных магистралей.");
            if (wholeLabel is not null)
                table.Notes.Add("Место врезки воздушной магистрали — фиктивная опора по условию местоположения " +
                                "общей подстанции; её устанавливают внутренним пересечением этой магистрали.");
            // Blank steps are skipped, so only non-empty texts become notes.
            foreach (var zStep in sub.ExistingSteps.Where(s => s != ""))
                table.Notes.Add(zStep);
            return table;
        }

        // The wide layout's column headers and widths are given in the same ten-column order that
        // AddLoadRow fills.
        var report = new ReportBlock
        {
            Heading = "Расчёт нагрузок",
            Wide = 0,
            Groups = new List<(string Name, int Cols)>
            {
                ("Линии и своя нагрузка", 1),
                ("Нагрузка по группам чужих домиков", 3),
                ("Итог подстанции", 6),
            },
            Head = new[] { "", "Новые", "Имеющиеся", "Всего", "Удельная нагрузка",
                "Pр, кВт", "cosφ", "Q, квар", "S, кВА", "I, А" },
            Widths = new double[] { 50, SchemePoleW, GeoCorridorM, 14, 18, 16, 13, 17, 14, CoaxialDupM },
            Left = new int[1],
        };
        void AddLoadRow(string name, string design, string existingCount, string count, string unit,
                        double? kw, double? cos, double? kva)
        {
            report.Rows.Add(new[] { name, design, existingCount, count, unit, Cell(kw), Cell(cos),
                Cell(Kvar(kw, kva)), Cell(kva), Cell(Amps(kva)) });
            report.Kinds.Add(0);
        }
        // Header rows are bold with every other column empty.
        void AddLoadSectionHeader(string title)
        {
            report.Rows.Add(new[] { title, "", "", "", "", "", "", "", "", "" });
            report.Kinds.Add(3);
        }

        AddLoadSectionHeader($"Потребители подстанции {sub.Name}");
        foreach (var lIter in sub.Lines)
        {
            var zName = TrimAfterMarker(lIter.Name);
            var zData = DescribeSubstationTarget(lIter);
            AddLoadRow(zName + (!string.IsNullOrEmpty(zData) ? ": " + zData : ""), "", "",
                lIter.Load.Houses > 0 ? lIter.Load.Houses.ToString(App.Ru) : "", "",
                lIter.Load.Kw, lIter.Load.Kw > 1e-9 ? lIter.Load.CosPhi : null, lIter.Load.Kva);
        }

        report.Notes.Add("Покамест домовой коэффициент спроса 0,6 и полезные дома по ТКП 339-2022 считаются " +
                         "только у чужих домиков общего режима и частного сектора без электроплит (п. 2.3.2; " +
                         "табл. 6.5); у прочих домиков нагрузку берите из комментария к потребителю.");

        // This is the same bus-load-over-total choice used for the compact layout.
        var zLoad = sub.BusLoad ?? sub.Total;
        var day = zLoad.DayMax;
        // Each group or part stores an evening and a day value. This helper picks the day value
        // only when the load is a day maximum.
        double PickDayValue(double evening, double dayValue) => day ? dayValue : evening;
        AddLoadSectionHeader(sub.BusLoad is not null ? "Опасный обрыв (наибольшая фаза)" : "Нагрузка по опорам подстанции (день)");
        // The first houses part supplies the household subtotal row and the household count shown
        // on the substation row.
        var zPart = zLoad.Parts.FirstOrDefault(p => p.IsHouses);
        foreach (var g in zLoad.HouseGroups)
        {
            var zProblem = $"{(g.Kind.Length > 0 ? g.Kind : g.Label)} (табл.{g.Table})";
            AddLoadRow(zProblem, "", "", "", "", null, null, null);
            if (g.DesignCount > 0)
            {
                // For this group, sums the design and existing house counts per line over that
                // line's groups with the same Kind and Table. Lines with no design houses in the
                // group are dropped.
                var zLines = sub.Lines
                    .Select(l => (Name: TrimAfterMarker(l.Name),
                                  Status: l.Load.HouseGroups.Where(x => x.Kind == g.Kind && x.Table == g.Table).ToList()))
                    .Select(x => (x.Name, Add: x.Status.Sum(d => d.DesignCount), Ex: x.Status.Sum(d => d.ExistingCount)))
                    .Where(x => x.Add > 0).ToList();
                // The per-line breakdown is shown only if its design counts add up to the group's
                // total, for example 6+4 for 10. A mismatch such as 6+3 falls back to a single row
                // for new houses.
                if (zLines.Count > 0 && zLines.Sum(x => x.Add) == g.DesignCount)
                    foreach (var (zLine, add, exCount) in zLines)
                        AddLoadRow($"{zLine}: {add}{FormatCountLabel(exCount)}", FormatCount(add), "", "", "", null, null, null);
                else
                    AddLoadRow($"вновь вводимые: {g.DesignCount}{FormatCountLabel(g.AtPoles ? 1 : 0)}", FormatCount(g.DesignCount), "", "", "", null, null, null);
            }
            if (g.ExistingCount > 0)
                AddLoadRow($"имеющиеся: {g.ExistingCount}", "", FormatCount(g.ExistingCount), "", "", null, null, null);
            AddLoadRow($"итого: {g.TotalHouses}", FormatCount(g.DesignCount), FormatCount(g.ExistingCount), FormatCount(g.TotalHouses),
                g.UnitKw is { } zKu ? $"{g.TotalHouses} × {App.Num(zKu, "0.###")}" : "по условию",
                PickDayValue(g.Evening, g.Day), g.CosPhi, null);
        }
        if (zLoad.HouseHeatKw > 1e-9)
            AddLoadRow("Электроотопление домов", "", "", "", "", zLoad.HouseHeatKw, 1, null);
        if (zPart is not null)
        {
            // The household subtotal is added only when there is more than one group or electric
            // heating, since a single group's "итого" row already gives it.
            if (zLoad.HouseGroups.Count > 1 || zLoad.HouseHeatKw > 1e-9)
                AddLoadRow($"бытовые, всего: {zPart.DesignCount + zPart.ExistingCount}",
                    FormatCount(zPart.DesignCount), FormatCount(zPart.ExistingCount),
                    FormatCount(zPart.DesignCount + zPart.ExistingCount), "",
                    PickDayValue(zPart.Evening, zPart.Day), zPart.CosPhi, null);
        }
        foreach (var part in zLoad.Parts.Where(p => !p.IsHouses))
            AddLoadRow(part.Name + (part.Source.Length > 0 ? " (" + part.Source + ")" : ""),
                FormatCount(part.DesignCount), FormatCount(part.ExistingCount),
                FormatCount(part.DesignCount + part.ExistingCount), "",
                PickDayValue(part.Evening, part.Day), part.CosPhi, null);

        var zLight = zLoad.OutdoorLightKw;
        if (zLight > 1e-9)
            AddLoadRow($"{zLoad.OutdoorLightText} = {App.Num(zLight, "0.###")} кВт", "", "", "", "",
                zLight, zLoad.OutdoorLightCos, null);
        if (zLoad.OutdoorLightMissing > 0)
        {
            report.Rows.Add(new[] { $"{FormatWithPluralForm(zLoad.OutdoorLightMissing)}: {zLoad.OutdoorLightMissingWhy} — не поставлено в нагрузку",
                "", "", "", "", "—", "—", "—", "—", "—" });
            report.Kinds.Add(3);
        }
        // These repeat the uncorrected-load and lighting derivation of the compact layout, using
        // the day flag from zLoad.
        var zN = zLoad.GrowthK > 0 ? zLoad.Kw / zLoad.GrowthK : zLoad.Kw;
        var zDOut = zN - (day ? 0.0 : zLight);
        if (zLoad.Formula.Length > 0)
        {
            var zForm = zLoad.Parts.Any(p => p.K is not null) ? "k1 задан для каждой части нагрузки" :
                "k1 общий для всех частей нагрузки";
            AddLoadRow("Расчётная нагрузка по " + zLoad.Formula, "", "", "", "", zDOut, null, null);
            report.Notes.Add($"Расчётная {(day ? "летняя" : "осенняя/весенняя/зимняя")} максимальная нагрузка: {zForm}.");
        }
        if (zLight > 1e-9)
        {
            if (!day && zDOut > 1e-9)
                AddLoadRow($"{App.Num(zDOut, "0.###")} + {App.Num(zLight, "0.###")} = {App.Num(zN, "0.###")} кВт",
                    "", "", "", "", zN, null, null);
            report.Notes.Add("Освещение — не потребитель трансформатора." + (day ? " В летний максимум не входят." : ""));
        }
        // Shows the correction as uncorrected × factor = corrected, for example 10 × 1.2 = 12.
        if (zLoad.GrowthK > 1.000000001)
            AddLoadRow($"Поправка на рост нагрузок: {App.Num(zN, "0.###")} × {App.Num(zLoad.GrowthK, "0.###")} = {App.Num(zLoad.Kw, "0.###")} кВт",
                "", "", "", "", zLoad.Kw, null, null);
        // Unlike the compact layout, this row does not require a positive ExistingKw, only an
        // existing substation and no bus load.
        if (sub.Existing is { } ex && sub.BusLoad is null)
        {
            var zSrc = ex.Source.Trim().Length > 0 ? " (" + ex.Source.Trim() + ")" : "";
            var zS = Math.Sqrt(sub.ExistingKw * sub.ExistingKw + sub.ExistingKvar * sub.ExistingKvar);
            AddLoadRow("Собственная нагрузка имеющейся подстанции" + zSrc, "", "", "", "", sub.ExistingKw, ex.CosPhi, zS);
        }

        // The household count comes from the first houses part. It is zero, shown as an empty
        // cell, when there is none.
        var opCount = zPart is not null ? zPart.DesignCount + zPart.ExistingCount : 0;
        AddLoadRow("Подстанция " + sub.Name + (problems.Count > 0 ? ": " + FormatSubstationLines(sub, problems) : ""),
            "", "", opCount > 0 ? opCount.ToString(App.Ru) : "", "",
            sub.BusKw, sub.BusCosPhi, sub.BusKva);
        foreach (var problem in problems)
        {
            report.Rows.Add(new[] { WrapWithSeparators(problem), "", "", "", "", "—", "", "—", "—", "—" });
            report.Kinds.Add(3);
        }
        if (wholeLabel is not null)
        {
            AddLoadRow(wholeLabel, "", "", "", "", whole!.BusKw, whole.BusCosPhi, whole.BusKva);
        }
        if (sectionDelta is not null)
        {
            report.Rows.Add(new[] { sectionDelta + ": " + wholeProblem, "", "", "", "", "—", "", "—", "—", "—" });
            report.Kinds.Add(3);
        }
        if (zLoad.GrowthK > 1.000000001)
            report.Notes.Add("Нагрузка подстанции приведена с учётом поправки на рост нагрузок.");
        if (wholeLabel is not null)
            report.Notes.Add("Место врезки воздушной магистрали — фиктивная опора по условию местоположения " +
                             "общей подстанции; её устанавливают внутренним пересечением этой магистрали.");
        foreach (var zStep in sub.ExistingSteps.Where(s => s != ""))
            report.Notes.Add(zStep);

        return report;
    }
}
