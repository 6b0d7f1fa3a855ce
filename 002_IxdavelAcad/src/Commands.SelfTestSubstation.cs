/*
 * Runs a self-test of substation load reporting and passes each result as four strings to the
 * report callback. The first transaction inserts a test transformer with an existing load and
 * commits it. The second recalculates the network and reads the transformer's load table. An
 * in-memory substation is then built from hand-made consumers without touching the drawing. The
 * last transaction adds an extra consumer, recalculates and aborts. The phases share only the
 * transformer id held in state, so the first commit must come before the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

        private static void RunSubstationReport(Autodesk.AutoCAD.DatabaseServices.Database db, ProjectSettings settings, System.Action<string, string, string, string> report)
        {
            // state keeps the transformer id from the first transaction, and its predicates find
            // that transformer again among NetCalc.Substations in later phases.
            var state = new ReportState3();
            BlockTableRecord modelSpace;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
                    OpenMode.ForWrite);
                // The test transformer goes to the right of the drawing's extents: X is
                // max(Extmax.X, 0) plus 500 project units and Y is fixed at -3000. With Extmax.X =
                // -20, X is just ToUnits(500).
                state.TransformerId = FeedChecks.Insert(db, tr, modelSpace, new Point3d(
                    Math.Max(db.Extmax.X, 0) + settings.ToUnits(500), -3000, 0), "БКТП-1000/10/0.4 Тестовая", settings, false);
                var tp = FeedChecks.Read(tr, state.TransformerId);
                // First throws if no reference transformer matches the predicate, which ends the
                // whole report before anything is committed.
                tp.TransformerKey = App.Reference.Transformers.First(DelegateCache.Instance.IsTransformerRated250).Key;
                tp.Existing1 = new ExistingLoad
                {
                    Kw = 40, CosPhi = CoaxialDupShare, Source = "существующий, рассчитан по замеру"
                };
                // The composition gets a house consumer of 34 units in the existing stage, next to
                // the 40 kW existing load given directly.
                tp.Existing1.Composition.Add(App.Tables.HouseDefaults(
                    new Consumer { Kind = ConsumerKind.House, Count = 34, Stage = StringTable.ExistingStage() }, null, null));
                FeedChecks.Write(db, tr, tp, settings);
                // This commit keeps the inserted transformer in the drawing after the report. The
                // final transaction's abort undoes only its own changes.
                tr.Commit();
            }

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var tp = FeedChecks.Read(tr, state.TransformerId);
                report.Invoke(StringTable.SubstationReportTitle(),
                    "1) Ввод (существующий, считан из карты): состав нагрузки + СЧНП. Пересчитай ввод — бытовая коаксиальная часть 40 кВт (40·0.9=36);",
                    "", tp.Existing1.Composition.Count + ", " +
                        (tp.Existing1.ByMeasure ? "СЧИ" : "СЧНП") + ", " + App.Num(tp.Existing1.Kw, "0.#") + " кВт");
                // Settings are reloaded from the database and only this copy's LoadMethod is
                // changed. The settings argument is left as it is.
                var calcSettings = ProjectSettings.Load(db);
                calcSettings.LoadMethod = "Подробный расчет";
                NetCalc.CalculateAll(db, tr, calcSettings);
                // FirstOrDefault can give null when the calculation produced no matching
                // substation. Every report below then prints "—" instead of failing.
                var substation = NetCalc.Substations.FirstOrDefault(state.IsTransformer);
                report.Invoke(StringTable.SubstationReportTitle(), "2) Опоры ТП / для актуализации",
                    "", substation == null ? "—" : App.Num(substation.BusKw, "0.#") + " кВт");
                // Three yes/no flags, one for each predicate, checked against the substation's
                // existing steps and joined with commas.
                report.Invoke(StringTable.SubstationReportTitle(), "3) Существующие ступени (T/P-катушки жилых линий)",
                    "", substation == null ? "—" :
                    (substation.ExistingSteps.Any(DelegateCache.Instance.ContainsDnC) ? "да" : "нет") +
                    ", " +
                    (substation.ExistingSteps.Any(DelegateCache.Instance.ContainsDncMarker) ? "да" : "нет") +
                    ", " +
                    (substation.ExistingSteps.Any(DelegateCache.Instance.StartsWithDbbTag) ? "да" : "нет"));
                if (substation != null)
                {
                    // The table's rows are indexed by column (row[1] to row[5]) with no length
                    // checks. Only a missing row is guarded.
                    var table = LoadTable(substation, NetCalc.Reference.ULineKv, null, null);
                    var highRow = table.Rows.FirstOrDefault(DelegateCache.Instance.FirstFieldIsDnD);
                    var lowRow = table.Rows.FirstOrDefault(DelegateCache.Instance.FirstFieldIsDnd);
                    report.Invoke(StringTable.SubstationReportTitle(), "4) Линейные потери на ступени: секция НВА",
                        "", (highRow != null
                                ? highRow[1] + ", " + highRow[2] + ", " + highRow[3] + ", " + highRow[4]
                                : "—") + ", " +
                            (lowRow == null ? "—" : lowRow[5] + " кВт") + ", " +
                            (table.Notes.Any(DelegateCache.Instance.StartsWithDbbPrefix) ? "да (в ячейке)" : "нет") + ", " +
                            (table.Rows.Any(DelegateCache.Instance.FirstFieldContainsDnE) ? "да" : "нет"));
                    var busRow = table.Rows.FirstOrDefault(DelegateCache.Instance.FirstFieldStartsWithXx);
                    var sectionRow = table.Rows.FirstOrDefault(DelegateCache.Instance.FirstFieldIsDne);
                    report.Invoke(StringTable.SubstationReportTitle(), "5) Линейные потери на ступени: секция 0.4 кВ",
                        "", (busRow == null
                                ? "—"
                                : (string.Join(StringTable.GetString30(), busRow.Skip(1)).Length == 0
                                      ? StringTable.EmptyRowText()
                                      : StringTable.FilledRowText()) + ", " +
                                  (busRow[0].Contains(StringTable.FirstRowMarker()) || busRow[0].Contains(StringTable.SecondRowMarker())
                                      ? "да" : "нет")) + ", " +
                            (sectionRow?[2] ?? "—") + ", " +
                            table.Rows.Count(DelegateCache.Instance.FirstFieldStartsWithDnF));
                }
                tr.Commit();
            }

            // From here the substation is built in memory from three consumers, so this check does
            // not depend on the drawing.
            var calculator = new NetworkCalculator(NetCalc.Reference);
            var existing = new List<Consumer>
            {
                CreateConsumer(9, StringTable.GetString30(), StringTable.GetString30()),
                CreateConsumer(6, StringTable.SecondConsumerName(), StringTable.GetString30())
            };
            // all adds a 34-unit existing-stage consumer to the two in existing. BusLoad is
            // computed from all, while Total and the single line use existing only.
            var all = existing.Concat(new[] { CreateConsumer(34, StringTable.GetString30(), StringTable.ExistingStage()) }).ToList();
            var busLoad = calculator.Load(all, "Подробный расчет");
            var testSubstation = new SubstationResult
            {
                Name = StringTable.TestSubstationName(),
                Total = calculator.Load(existing, "Подробный расчет"),
                BusLoad = busLoad,
                BusKw = busLoad.Kw,
                BusKvar = busLoad.Kvar
            };
            testSubstation.Lines.Add(new SubstationLine { Name = StringTable.TestLineName(), Load = testSubstation.Total });
            // rows carries the table (t) and the index of the marker row (k). GetNeighborRowText
            // reads both through ref.
            NeighborRows rows = default;
            rows.t = LoadTable(testSubstation, NetCalc.Reference.ULineKv, null, null);
            // Single throws unless the bus load has exactly one house group.
            var group = busLoad.HouseGroups.Single();
            rows.k = rows.t.Rows.FindIndex(DelegateCache.Instance.FirstFieldStartsWithXxAlt);
            // The row three below the marker is read only when it exists. With k = 2 and 5 rows, 2
            // + 3 < 5 fails, so thirdRow is null and "нет" is printed.
            var thirdRow = rows.k >= 0 && rows.k + 3 < rows.t.Rows.Count ? rows.t.Rows[rows.k + 3] : null;
            report.Invoke(StringTable.SubstationReportTitle(), StringTable.HouseGroupTitle(),
                StringTable.EveningPrefix() + App.Num(group.Evening, "0.#"),
                GetNeighborRowText(1, ref rows) + ", " +
                GetNeighborRowText(2, ref rows) + ", " +
                GetNeighborRowText(3, ref rows) + ", " +
                (rows.t.Rows.Any(DelegateCache.Instance.FirstFieldContainsBhb) ? "да" : "нет") + ", " +
                (thirdRow?[5] ?? "нет"));
            // The house group's kind is compared with the StpA1 reference name. On a mismatch,
            // MismatchPrefix goes before the row text.
            report.Invoke(StringTable.SubstationReportTitle(), StringTable.HouseKindTitle(), StringTable.HouseKindNote(),
                group.Kind == NetCalc.Reference.StpA1.Names[StringTable.HouseKindKey()]
                    ? GetNeighborRowText(0, ref rows)
                    : StringTable.MismatchPrefix() + GetNeighborRowText(0, ref rows));

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var tp = FeedChecks.Read(tr, state.TransformerId);
                // An extra consumer of 12 kW with participation 0.6 is added to the stored
                // existing load. It is written back before the recalculation so the calculation
                // sees it.
                tp.Existing1.Composition.Add(new Consumer
                {
                    Kind = ConsumerKind.Other,
                    Name = StringTable.ExtraConsumerName(),
                    PowerKw = 12,
                    CosPhi = CoaxialDupShare,
                    ParticipationK = 0.6,
                    Stage = StringTable.ExistingStage(),
                    Count = 1
                });
                FeedChecks.Write(db, tr, tp, settings);
                var calcSettings = ProjectSettings.Load(db);
                calcSettings.LoadMethod = "Подробный расчет";
                NetCalc.CalculateAll(db, tr, calcSettings);
                // The transformer is found again by its stored id, because the write and the
                // recalculation may change the substation objects.
                var substation = NetCalc.Substations.FirstOrDefault(state.IsTransformerById);
                var table = substation == null ? null : LoadTable(substation, NetCalc.Reference.ULineKv, null, null);
                var powerRow = table?.Rows.FirstOrDefault(DelegateCache.Instance.FirstFieldStartsWithAdq);
                var kindRow = table?.Rows.FirstOrDefault(DelegateCache.Instance.FirstFieldStartsWithDnFAlt);
                report.Invoke(StringTable.SubstationReportTitle(), StringTable.ExtraConsumerTitle(), StringTable.ExtraConsumerNote(),
                    (powerRow == null ? "—" : powerRow[2] + ", " + powerRow[5]) + ", " +
                    (kindRow == null
                        ? "—"
                        : (kindRow[0].Contains(StringTable.ExtraConsumerMarker()) ? StringTable.ExtraConsumerMarker() : kindRow[0])) + ", " +
                    (substation == null ? "—" : App.Num(substation.BusKw, "0.#") + " кВт"));
                // Abort discards the extra consumer and anything the recalculation wrote in this
                // transaction. The drawing keeps the committed state from the first transaction.
                tr.Abort();
            }
        }
    }
}
