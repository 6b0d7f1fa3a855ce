/*
 * Builds a text report for one transformer's cable network, and reports project warnings only once
 * per database. AppendCalculationReport builds the network model through CableBalancer and scores
 * the current bus and work-input layout. It checks that score against a full NetCalc
 * recalculation, searches for a better layout, and replays that layout on the drawing. Both
 * database passes run in transactions that are aborted, so the drawing is left unchanged.
 * CollectWarnings and ClearReportedWarnings share StaleTold, a per-database set of warning keys
 * already shown. DescribeLoad flattens a VRU's load settings into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad {
    public partial class Commands
    {
        /// <summary>
        /// Appends several report lines for tp: network summary, baseline check, optimum under a
        /// 20000 bound, replay of that optimum, and optional wider and single-line reruns. Every
        /// calculation starts from the same baseline held in context.
        /// </summary>
        static void AppendCalculationReport(Database db, ProjectSettings settings, TpRecord tp, StringBuilder report, string prefix)
        {
            var context = new CalcContext3();
            context.Transformer = tp;
            // Builds the cable network for this transformer; all later scoring, counting and
            // balancing goes through context.Network.
            context.Network = CableBalancer.Build(db, settings, context.Transformer);
            report.AppendLine($"{StringTable.ByK()}{prefix}{StringTable.Byk()}{string.Join(", ", context.Network.Cables.Select(DelegateCache.Instance.FormatBusTag))}");
            // Gives the network build time, build count, number of cables and number of single
            // lines, followed by the short names of the single-line cables.
            report.AppendLine($"{StringTable.abl()}{context.Transformer.Name}{StringTable.ByL()}{context.Network.BuildSeconds:F0}{StringTable.Byl()}{context.Network.Builds}{StringTable.ByM()}{context.Network.Cables.Count}{StringTable.Bym()}{context.Network.Single.Count}: ТП {string.Join(", ", context.Network.Cables.Where(context.IsSingleLine).Select(DelegateCache.Instance.GetShortName))}");
            foreach (CableBalancer.WorkItem work in context.Network.Works)
                report.AppendLine($"{StringTable.ByN()}{work.Name}{StringTable.Byn()}{work.Inputs[0]}{StringTable.ByO()}{work.Inputs[1]}{StringTable.Byo()}{work.Current}");
            foreach (string foreign in context.Network.Foreign)
                report.AppendLine($"{StringTable.ByP()}{foreign}{StringTable.Byp()}");
            foreach ((string vru, string bus) in context.Network.FixedVrus)
                report.AppendLine($"{StringTable.ByQ()}{vru} → ПС{bus}");
            // Baseline maps each cable's record id to its current bus class; ToDictionary throws
            // if two cables share an id.
            context.BusBaseline = context.Network.Cables.ToDictionary(DelegateCache.Instance.GetRecordObjectId2, DelegateCache.Instance.GetBusClass);
            // Snapshot of each work item's starting step value; the baseline evaluation and every
            // Balance call below start from it.
            context.work0 = context.Network.Works.Select(DelegateCache.Instance.GetStepValue).ToList();
            (SubstationResult first, SubstationResult second) = context.Network.EvaluateFixedBuses(context.BusBaseline, context.work0);
            // A full NetCalc pass checks the balancer's own estimate of the baseline; the
            // transaction is aborted so the recalculation writes nothing.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                NetCalc.CalculateAll(db, tr, settings);
                // Sorting by bus section number pairs actual[0] with first and actual[1] with
                // second for the comparison below.
                List<SubstationResult> actual = NetCalc.Substations.Where(context.MatchesTransformer).OrderBy(DelegateCache.Instance.GetBusSectionNo).ToList();
                string names = string.Join(", ", actual.Select(DelegateCache.Instance.FormatBusInfo));
                // Match needs exactly two substations, each within 0.05 kVA of the estimate; for
                // example 120.03 against 120.00 passes, but 120.06 fails.
                bool matches = actual.Count == 2 && Math.Abs(actual[0].BusKva - first.BusKva) < 0.05 && Math.Abs(actual[1].BusKva - second.BusKva) < 0.05;
                report.AppendLine($" Схема {FormatComparison(context.Network, first, second, null, null)}: потери {context.Network.ImbalancePercent(first, second):F3} кВт  ПС: {names}, {(matches ? "0,4кВ" : "✗")}");
                tr.Abort();
            }
            // Both sets stay empty here: no cable is excluded and nothing is fixed. The same
            // instances go to CountCombinations so the printed total matches the search space.
            var excluded = new HashSet<ObjectId>();
            var fixedLast = new HashSet<int>();
            CableBalancer.BalanceOutcome best = context.Network.Balance(context.BusBaseline, context.work0, excluded, fixedLast, 20000L);
            // A non-empty Nothing means no optimum was produced; its text is reported and the
            // remaining phases are skipped.
            if (best.Nothing.Length > 0) { report.AppendLine("   Оптимум: " + best.Nothing); return; }
            (SubstationResult bestFirst, SubstationResult bestSecond) = context.Network.EvaluateFixedBuses(best.Bus, best.Work);
            // When the search was not exhaustive, the combination total is labelled as an upper
            // bound. Overloaded transformers found for the optimum are appended at the end of the
            // line.
            report.AppendLine($"   Оптимум: {best.Seconds:F0} с, {best.Evaluated} перерасчётов (из {context.Network.CountCombinations(excluded, fixedLast)}{StringTable.Text710()}{(best.Exhaustive ? "" : ", по верхней границе")}) {FormatComparison(context.Network, bestFirst, bestSecond, null, null)}: потери {context.Network.ImbalancePercent(bestFirst, bestSecond):F3}{StringTable.dd()}" + string.Concat(FindOverloadedTransformers(context.Network, bestFirst, bestSecond).Select(DelegateCache.Instance.HasSpans)));
            // Writes the optimal buses and work inputs into the database and recalculates to
            // confirm the estimate holds on the real model; the transaction is aborted afterwards.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // An empty list means no change was applied, and a fixed phrase is reported
                // instead.
                List<string> applied = ApplyBusAndWorkChanges(db, tr, settings, context.Network, best.Bus, best.Work);
                report.AppendLine("   Фаза 3: подключу нагрузку к " + (applied.Count == 0 ? "грани схемы не сработало" : string.Join(", ", applied)));
                NetCalc.CalculateAll(db, tr, settings);
                List<SubstationResult> loaded = NetCalc.Substations.Where(context.MatchesTransformerAgain).OrderBy(DelegateCache.Instance.GetSectionIndex).ToList();
                // Same two-substation, 0.05 kVA tolerance test as the baseline check, this time
                // against the optimum's estimate.
                bool loadedMatches = loaded.Count == 2 && Math.Abs(loaded[0].BusKva - bestFirst.BusKva) < 0.05 && Math.Abs(loaded[1].BusKva - bestSecond.BusKva) < 0.05;
                report.AppendLine($"   Фаза 3: с нагрузкой ПС: {string.Join(", ", loaded.Select(DelegateCache.Instance.FormatBusLine))}, {(loadedMatches ? "0,4кВ" : "✗")}");
                tr.Abort();
            }
            // The wider search runs only if the 20000-bound search stopped early and the whole
            // space is at most 100000 combinations. Its losses and change count are printed beside
            // those of the first optimum.
            if (!best.Exhaustive && context.Network.CountCombinations(excluded, fixedLast) <= 100000L)
            {
                CableBalancer.BalanceOutcome wider = context.Network.Balance(context.BusBaseline, context.work0, excluded, fixedLast, 100000L);
                (SubstationResult widerFirst, SubstationResult widerSecond) = context.Network.EvaluateFixedBuses(wider.Bus, wider.Work);
                report.AppendLine($"   Догон до ≤100000: {wider.Seconds:F0} с, {wider.Evaluated} перерасчётов  потери {context.Network.ImbalancePercent(widerFirst, widerSecond):F3} кВт ({context.CountChanges(wider)})  vs ≤20000: {context.Network.ImbalancePercent(bestFirst, bestSecond):F3} кВт ({context.CountChanges(best)}{StringTable.dd()}");
            }
            if (context.Network.Single.Count > 0)
            {
                // Picks the first cable that the context's single-line test accepts.
                KlLineRecord single = context.Network.Cables.First(context.IsSingleLineAgain);
                // Excludes only this cable from balancing, then reports the bus it gets in that
                // outcome next to its baseline bus.
                CableBalancer.BalanceOutcome alone = context.Network.Balance(context.BusBaseline, context.work0, new HashSet<ObjectId> { single.Id }, fixedLast, 20000L);
                report.AppendLine($"   Одиночный ТП {single.Name}: ТП {single.Name} → ПС{alone.Bus[single.Id]}{StringTable.Byx()}{context.BusBaseline[single.Id]}  область {alone.Seconds:F0} с");
            }
        }

        internal static string DescribeLoad(VruRecord vru) { return string.Join(" | ", vru.Consumers.Select(DelegateCache.Instance.SerializeConsumer)) + '\u000f' + vru.InputMode + '\u000f' + vru.WorkInput.ToString() + '\u000f' + string.Join(";", new[] { vru.Em1Kw, vru.Em2Kw, vru.EmTotalKw, vru.EmCos, vru.EmKu, vru.GroupKo }.Select(DelegateCache.Instance.FormatNullableDouble)) + '\u000f' + vru.LoadScope; }

        /// <summary>
        /// Drops this database's reported keys, so the next CollectWarnings call reports every
        /// warning again.
        /// </summary>
        internal static void ClearReportedWarnings(Database db) { StaleTold.Remove(db.UnmanagedObject); }

        internal static string CollectWarnings(Database db, TpRecord tp = null, bool offerConversion = false)
        {
            // Reported keys are kept per database, keyed by its unmanaged pointer, and compared
            // ordinally.
            if (!StaleTold.TryGetValue(db.UnmanagedObject, out HashSet<string> told)) StaleTold[db.UnmanagedObject] = told = new HashSet<string>(StringComparer.Ordinal);
            List<string> found = new List<string>();
            List<string> keys = new List<string>();
            var filter = new NzStoreFilter();
            // The open-close transaction is disposed in finally even if a scan throws.
            filter.Transaction = db.TransactionManager.StartOpenCloseTransaction();
            try
            {
                using (TransactionGuard.BeginCommitScope(filter.Transaction))
                {
                    List<TpRecord> records;
                    // With no tp, every transformer record is checked; otherwise only the one
                    // given.
                    if (tp == null) { records = FeedChecks.All(db, filter.Transaction).ToList(); } else { records = new List<TpRecord> { tp }; }
                    foreach (TpRecord record in records)
                    {
                        string handle = CableLayout.HandleOf(record.Id);
                        // Each check first tests its key in told, so a warning already shown skips
                        // the scheme lookup.
                        if (!told.Contains("ec|" + handle) && EkScheme.Existing(db, filter.Transaction, handle).Count > 0) { found.Add("схема ЕК (Аск) для ТП " + record.Name); keys.Add("ec|" + handle); }
                        if (!told.Contains("RU.ec|" + handle) && EkScheme.Existing(db, filter.Transaction, SheetKey(record)).Count > 0) { found.Add("схема ЕК (Аск ручная) для ТП " + record.Name); keys.Add("RU.ec|" + handle); }
                    }
                    int roots = told.Contains("vru") ? 0 : ScanPlacedTables(db, filter.Transaction).Count;
                    if (roots > 0) { found.Add($"{StringTable.BZA()}{roots}{StringTable.dd()}"); keys.Add("vru"); }
                    // The KC-binding and stored-calculation checks run only when the caller asks
                    // to offer conversion.
                    if (offerConversion)
                    {
                        if (!told.Contains("kc"))
                        {
                            if (GroupModelSpaceByKey(db, filter.Transaction).Keys.Any(DelegateCache.Instance.MatchesKvKey)) { found.Add("привязку КЧ к ТП ненайденных"); keys.Add("kc"); }
                        }
                        // Counts model-space objects for which the filter's stored-kind test is
                        // true.
                        int graphs = told.Contains("calc") ? 0 : ((BlockTableRecord)filter.Transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Count(filter.HasStoredKind);
                        if (graphs > 0) { found.Add($"{StringTable.BZB()}{graphs}{StringTable.dd()}"); keys.Add("calc"); }
                    }
                }
            }
            finally { filter.Transaction?.Dispose(); }
            // Returns null when nothing new was found, so repeated calls stay silent.
            if (found.Count == 0) return null;
            // Keys are recorded before the message is shown, so a warning is not repeated even if
            // the dialog is dismissed.
            foreach (string key in keys) told.Add(key);
            string message = "В проекте есть " + string.Join(", ", found) + StringTable.BZC();
            // Console sessions get the message text back; interactive sessions get a dialog and
            // the method returns null.
            if (App.IsConsole) return message;
            int? choice = Ui.Dialogs.Buttons("Проект", message + StringTable.BZD(), new List<(string, int)> { ("Конвертировать (→ сделать резервную копию, лог в db-project.log)", 1), ("Закрыть без отмечания", 0) });
            // Choosing option 1 queues the PROJECTCONVERT command on the active document; nothing
            // is sent when no document is active.
            if (choice == 1) Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.SendStringToExecute("PROJECTCONVERT\n", true, false, false);
            return null;
        }
    }
}
