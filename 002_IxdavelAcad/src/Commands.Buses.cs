/*
 * Splits the feeder lines of a two-transformer substation between bus sections 1 and 2, and
 * records the result in the drawing. BuildBusSplitNote reads the lines and their end captions in
 * one transaction. It then proposes a split and either accepts it silently or lets the user edit
 * it in a window that can carry a load balancer. A second transaction writes the changes, and the
 * method composes a note that it also stores in LastBusNote. CreateBalancer adapts a CableBalancer
 * to the window's callbacks, and FindOverloadedTransformers and DescribeLoading compute loading
 * figures. The NZ_TP_SEKCII command runs the split interactively, while the self-test drives it
 * silently on the drawing's model and writes a pass/fail report to a temp file.
 */
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Разносит присоединения подстанции по секциям шин: предлагает разнос, при необходимости
        /// показывает окно выбора, записывает изменения и возвращает примечание.
        /// </summary>
        internal static string BuildBusSplitNote(Database db, ProjectSettings settings, TpRecord tp, bool requireFresh, bool silent = false)
        {
            // The run context carries the sorted lines, each line's end caption keyed by line id,
            // and the final pick; its TargetOf and LabelFor are handed to the window as callbacks.
            var run = new BusRunContext { targets = new Dictionary<ObjectId, string>() };
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The substation is re-read inside the transaction so its stored state is used; if
                // the read yields null, the record passed in is kept.
                tp = FeedChecks.Read(tr, tp.Id) ?? tp;
                // Natural ordering puts "X-2" before "X-10", so proposals and notes list the lines
                // in human order.
                run.lines = EkScheme.LinesOf(CableLayout.Plan(db, tr, settings), tp)
                    .OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
                foreach (var line in run.lines)
                {
                    var vru = DistributionBoard.Read(tr, line.EndId);
                    string target;
                    // A line that does not end at a distribution board is labelled with its own
                    // end text, or a placeholder when that text is empty. A board is labelled with
                    // its caption, or a placeholder when the caption is null or empty.
                    if (vru is null)
                    {
                        target = line.EndText.Length > 0 ? line.EndText : StringTable.NoEndText();
                    }
                    else
                    {
                        var caption = DistributionBoard.Caption(vru);
                        target = caption != null && caption.Length > 0 ? caption : StringTable.UnnamedVru();
                    }
                    run.targets[line.Id] = target;
                }
                tr.Commit();
            }
            // There is nothing to split without a second transformer or without lines, so the
            // fallback string from GetString30 is returned.
            if (tp.Transformer2 is null || run.lines.Count == 0) return StringTable.GetString30();

            // The split counts as fresh when no line sits on bus 2 yet, for example when every
            // line is still on bus 1.
            bool fresh = run.lines.All(l => l.Bus != 2);
            // In require-fresh mode, a substation where any line already uses bus 2, or that has
            // fewer than two lines, stops here. This is what makes a second silent call after a
            // split return the fallback.
            if (requireFresh && (!fresh || run.lines.Count < 2)) return StringTable.GetString30();

            // A fresh split takes its proposal from BuildInstallationRows; otherwise each line's
            // current bus is offered unchanged.
            var proposal = fresh ? BuildInstallationRows(run.lines) : run.lines.ToDictionary(l => l, l => l.Bus);
            string hint = fresh ? StringTable.AutoSplitHint() : StringTable.CurrentSplitHint();
            run.pick = null;
            CableBalancer balancer = null;
            int[] works = null;

            // Silent mode accepts the proposal without UI. In console mode without silent, pick
            // stays null and the method returns the fallback below.
            if (silent)
            {
                run.pick = proposal;
            }
            else if (!App.IsConsole)
            {
                // A failed balancer build is logged and the window still opens, only without
                // balancing.
                try
                {
                    balancer = CableBalancer.Build(db, settings, tp);
                }
                catch (Exception ex)
                {
                    ErrorLog.Report(StringTable.BalancerError(), ex);
                    balancer = null;
                }
                if (balancer != null) hint += StringTable.BalancerHint();

                var window = new Ui.BusSplitWindow(tp.Name, run.lines, proposal, run.TargetOf, run.LabelFor, hint,
                    balancer == null ? null : CreateBalancer(balancer, run.lines));
                // Picks and work values are taken only when the dialog returns true; a cancel
                // leaves pick null.
                if (Modal.Show(window) == true)
                {
                    run.pick = window.Result;
                    works = window.WorkResult;
                }
            }
            if (run.pick == null) return StringTable.GetString30();

            var changes = new List<string>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Work values are applied only when the window returned exactly one per balancer
                // work; otherwise only bus numbers are written.
                if (balancer != null && works != null && works.Length == balancer.Works.Count)
                {
                    changes = ApplyBusAndWorkChanges(db, tr, settings, balancer,
                        run.pick.ToDictionary(p => p.Key.Id, p => p.Value), works);
                }
                else
                {
                    foreach (var (line, bus) in run.pick)
                    {
                        // Each picked line is re-read from storage, and it is written and logged
                        // only when its stored bus differs from the pick, for example "name, 1 →
                        // 2, suffix".
                        var stored = CableLayout.ReadLine(tr, line.Id);
                        if (stored != null && stored.Bus != bus)
                        {
                            changes.Add($"{stored.Name}{StringTable.NameSeparator()}{stored.Bus}{StringTable.Arrow()}{bus}{StringTable.BusChangeSuffix()}");
                            stored.Bus = bus;
                            CableLayout.WriteLine(tr, stored);
                        }
                    }
                }
                tr.Commit();
            }

            string tail = StringTable.GetString30();
            // Warnings are collected only when something actually changed.
            if (changes.Count > 0)
            {
                var warnings = CollectWarnings(db, tp, false);
                if (warnings != null) tail = StringTable.GetString53() + warnings;
            }

            // The note lists the picks for bus 1 and then bus 2. Only change entries containing
            // the bus-change marker are appended as moved lines.
            LastBusNote = $"{tp.Name}{StringTable.BusOneCaption()}{run.JoinPicksFor(1)}{StringTable.BusTwoCaption()}{run.JoinPicksFor(2)}{StringTable.GetString203()}";
            var moved = changes.Where(c => c.Contains(StringTable.BusChangeMarker())).ToList();
            if (moved.Count > 0)
                LastBusNote = LastBusNote + StringTable.MovedCaption() + string.Join(StringTable.ListSeparator(), moved) + StringTable.GetString203();
            LastBusNote += tail;
            return LastBusNote;
        }

        /// <summary>
        /// Builds the window's balancer from a CableBalancer. The current bus of every cable and
        /// the current value of every work form a baseline, which is evaluated once to get the
        /// results for both substations; the window's callbacks are bound to this context.
        /// </summary>
        internal static Ui.BusSplitWindow.Balancer CreateBalancer(CableBalancer balancer, IReadOnlyList<KlLineRecord> lines)
        {
            var context = new BalancerContext { Network = balancer, lines = lines };
            context.BusIndex = context.Network.Cables.ToDictionary(l => l.Id, l => l.Bus);
            context.work0 = context.Network.Works.Select(w => w.Current).ToList();
            var evaluated = context.Network.EvaluateFixedBuses(context.BusIndex, context.work0);
            context.FirstResult = evaluated.Item1;
            context.Result2 = evaluated.Item2;
            context.LoadingReference = NetCalc.Reference;

            return new Ui.BusSplitWindow.Balancer
            {
                Works = context.Network.Works.Select(w => (w.Name, w.Inputs, w.Current)).ToList(),
                Movable = new HashSet<KlLineRecord>(context.lines.Where(context.IsSingle)),
                CableReason = context.LabelOf,
                Fixed = context.Network.FixedVrus,
                Describe = context.BuildComparisonReport,
                Balance = context.SolveScenario
            };
        }

        /// <summary>
        /// Какие трансформаторы перегружены сверх допустимой загрузки и на сколько процентов.
        /// </summary>
        internal static List<(int sub, double percent)> FindOverloadedTransformers(CableBalancer balancer, SubstationResult r1, SubstationResult r2)
        {
            // Worked example: with SnKva 400 and BusKva 360 the load is 360 / 400 × 100 = 90 %;
            // against a limit of 80, the pair (1, 90) is added.
            var overloads = new List<(int, double)>();
            double limit = NetCalc.Reference.LoadingTo;
            for (int sub = 1; sub <= 2; sub++)
            {
                var res = sub == 1 ? r1 : r2;
                double sn = balancer.TransformerRecord.TransformerOf(sub)?.SnKva ?? 0;
                // A transformer with a missing or non-positive rating, or a non-positive limit, is
                // skipped rather than divided by zero.
                if (sn <= 0 || limit <= 0) continue;
                double percent = res.BusKva / sn * 100;
                if (percent > limit) overloads.Add((sub, percent));
            }
            return overloads;
        }

        private static string DescribeLoading(CableBalancer balancer, SubstationResult r1, SubstationResult r2)
        {
            // The longer suffix is chosen only when both transformers have a positive rating.
            bool hasTr = (balancer.TransformerRecord.TransformerOf(1)?.SnKva ?? 0) > 0 && (balancer.TransformerRecord.TransformerOf(2)?.SnKva ?? 0) > 0;
            double at = balancer.ImbalancePercent(r1, r2);
            return App.Num(at, StringTable.LoadFormat())
                   + (hasTr ? " ВОЛЬТ при присоединениях в эту секцию \u2014 выгоднее, чем разносить" : " ВОЛЬТ как есть");
        }

        [CommandMethod("NZ_TP_SEKCII", CommandFlags.UsePickSet)]
        public void TpBuses() => ErrorLog.Run("Отбор секций у подстанции", () =>
        {
            var doc = Doc;
            var db = doc.Database;
            var settings = ProjectSettings.Load(db);
            // The command stops when EnsureMetersPerUnit rejects the settings.
            if (!EnsureMetersPerUnit(settings)) return;

            var tp = PickTp(doc, "Курсор на ячейке с двумя трансформаторами:");
            if (tp is null) return;

            // A single-transformer cell is reported and left alone before any transaction starts.
            if (tp.Transformer2 is null)
            {
                Report($"{tp.Name}: одна секция \u2014 разносить нечего.");
                return;
            }

            var note = BuildBusSplitNote(db, settings, tp, false, false);
            // An empty note is not reported.
            if (note.Length > 0) Report(note);
        });

        /// <summary>
        /// Самопроверка п.1.81 на учебной модели. Результат — в NZ_181_TEST.txt.
        /// </summary>
        [CommandMethod("NZ_SELFTEST_P181")]
        public void SelfTestP181()
        {
            var doc = Doc;
            var db = doc.Database;
            var report = new StringBuilder();
            try
            {
                var problems = new List<string>();

                // These three records are in memory only and exist to check how
                // BuildInstallationRows spreads unlinked cables.
                var w1 = new KlLineRecord { Name = "X-1" };
                var w2 = new KlLineRecord { Name = "X-2" };
                var w3 = new KlLineRecord { Name = "X-9" };

                var settings = ProjectSettings.Load(db);

                List<KlLineRecord> seeded;
                TpRecord tp;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var context = new PlanContext8 { plan = CableLayout.Plan(db, tr, settings) };
                    // The test uses the first substation that satisfies HasMultipleLines on the
                    // freshly built plan.
                    tp = FeedChecks.All(db, tr).FirstOrDefault(context.HasMultipleLines);
                    seeded = tp is null ? new List<KlLineRecord>()
                        : EkScheme.LinesOf(context.plan, tp)
                            .OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
                    tr.Commit();
                }
                if (tp is null || seeded.Count < 2)
                    throw new InvalidOperationException(
                        "На модели нет §3-подстанции с двумя подходящими присоединениями под п.1.81 — создай учебную модель заново.");

                // The first two lines are linked to each other as reserves in memory, and are
                // passed in reverse order below. The expected result, 1 for the first and 2 for
                // the second, must not depend on input order.
                seeded[0].ReserveId = seeded[1].Id;
                seeded[1].ReserveId = seeded[0].Id;

                var works = BuildInstallationRows(new[] { seeded[1], seeded[0] });
                var inc = BuildInstallationRows(new[] { w1, w2, w3 });
                report.AppendLine($"{StringTable.WeightsCaption()}{seeded[0].Name}{StringTable.Text775()}{seeded[1].Name}{StringTable.NameSeparator()}{seeded[0].Name}{StringTable.BusArrow()}{works[seeded[0]]}{StringTable.GetString223()}{seeded[1].Name}{StringTable.BusArrow()}{works[seeded[1]]}; кабели {inc[w1]}(1) {inc[w2]}(2) {inc[w3]}");

                // Unlinked cables are expected to alternate in order: w1 goes to 1, w2 to 2 and w3
                // to 1.
                if (works[seeded[0]] != 1 || works[seeded[1]] != 2 || inc[w1] != 1 || inc[w2] != 2 || inc[w3] != 1)
                    problems.Add("продольные (+5) не переехали за перегляд или перегляд передался не парой, а ватошной");

                // Every seeded line is reset to bus 1 in the drawing, and the first two get mutual
                // reserve links, so the next call sees a fresh split.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    foreach (var l in seeded)
                    {
                        var ar = CableLayout.ReadLine(tr, l.Id);
                        ar.Bus = 1;
                        ar.ReserveId = l == seeded[0] ? seeded[1].Id
                            : l == seeded[1] ? seeded[0].Id : ar.ReserveId;
                        CableLayout.WriteLine(tr, ar);
                    }
                    tr.Commit();
                }
                // A silent, require-fresh call performs the split and writes it.
                var note = BuildBusSplitNote(db, settings, tp, true, true);

                int bus2;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    bus2 = CableLayout.ReadLine(tr, seeded[1].Id).Bus;
                    tr.Commit();
                }
                // Because bus 2 is now in use, this repeat call must stop at the fresh check.
                var repeat = BuildBusSplitNote(db, settings, tp, true, true);
                report.AppendLine($"{StringTable.NoteCaption()}{note}{StringTable.LineCaption()}{seeded[1].Name}{StringTable.BusCaption()}{bus2}{StringTable.RepeatCaption()}{(repeat.Length == 0 ? StringTable.RepeatEmpty() : StringTable.GetString205() + repeat + StringTable.CloseParen())}");

                const string ruling = "разнос не открыт: ни резерва в журнале, ни лучшего разноса по весам";

                // The test passes only if the second line ended on bus 2, the repeat produced an
                // empty note, and the note names that line after the line marker.
                if (bus2 != 2 || repeat.Length != 0 || !note.Contains(StringTable.LineMarker() + seeded[1].Name))
                    problems.Add(ruling);

                // A disconnector rated 500 A must resolve to an apparatus starting with "BB(S)-",
                // and an empty record must resolve to null.
                var nsa = new KlLineRecord { Name = "X-1" };
                nsa.Feeder.ApparatusType = "Разъединитель";
                nsa.Feeder.NominalA = 500;
                var shown = Ui.EkSchemeWindow.Apparatus(nsa) ?? StringTable.GetString30();
                var taken = Ui.EkSchemeWindow.Apparatus(new KlLineRecord()) ?? "не определён";
                report.AppendLine($"Вход → {shown}; РСА без ввода → {taken}{StringTable.CloseParen()}");
                if (!shown.StartsWith("BB(S)-") || taken != "не определён")
                    problems.Add("вводной аппарат определился не по Номиналу (или сочетание угадано)");

                // The reserve links written above are cleared again on the first two lines.
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    foreach (var l in (new[] { seeded[0], seeded[1] }))
                    {
                        var ar = CableLayout.ReadLine(tr, l.Id);
                        ar.ReserveId = ObjectId.Null;
                        CableLayout.WriteLine(tr, ar);
                    }
                    tr.Commit();
                }

                // Collected problems are raised as an exception, so the catch below writes the
                // error instead of the OK line.
                if (problems.Count > 0) throw new InvalidOperationException(string.Join("; ", problems));

                report.AppendLine("ОК — перегляд и РСА-готовность прошли");
            }
            catch (Exception ex)
            {
                report.AppendLine("ОШИБКА: " + ex);
            }

            // The report is written with a UTF-8 byte order mark to TEMP, or to the system temp
            // path when TEMP is unset, replacing any earlier report.
            File.WriteAllText(Path.Combine(
                    Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "NZ_181_TEST.txt"),
                report.ToString(), new System.Text.UTF8Encoding(true));
            // Pass or fail is decided by searching the report for the OK line.
            doc.Editor.WriteMessage(StringTable.SelfTestCaption()
                + (report.ToString().Contains("ОК — перегляд и РСА-готовность прошли") ? StringTable.GetString337() : StringTable.FailedText())
                + StringTable.GetString63());
        }
    }
}
