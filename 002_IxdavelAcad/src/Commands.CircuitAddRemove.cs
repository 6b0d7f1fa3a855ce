/*
 * Implements the AutoCAD commands that remove a circuit from a route or add one, plus helpers that
 * rewrite route data and describe span lengths for a changed circuit section. Removal first reads
 * the route in a short transaction and offers circuits through ChooseOption, whose preview plans
 * the removal in a transaction it never commits. RemoveCircuitFromRoute then runs in its own
 * committed transaction and renumbers every stored circuit reference tied to the route's poles.
 * Addition precomputes a plan and warnings for each candidate section in one transaction, shows
 * AddCircuitWindow, then calls AddCircuit. After either committed edit, Topology.SyncAll runs
 * outside the transaction and its warnings are appended to the report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using System.Text;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Throws InvalidOperationException when the route cannot be read or lacks the circuit
        /// number; the command reports that message. The caller owns and commits the transaction,
        /// and the return value is the report text.
        /// </summary>
        internal static string RemoveCircuitFromRoute(Database db, Transaction tr,
                                                      ObjectId routeId, int circuit,
                                                      string postCode, ProjectSettings settings)
        {
            var route = Drawing.ReadRoute(tr, routeId, settings)
                ?? throw new InvalidOperationException("Маршрут не распознан.");

            var cur = route.Circuits
                .FirstOrDefault(c => c.Number == circuit)
                ?? throw new InvalidOperationException("У маршрута нет указанной цепи.");

            // План фиксируем до сдвига номеров цепей на проводах.
            var plan = PlanCircuit(db, tr, route, circuit,
                                   postCode, settings);
            // Number of circuits left after removal, passed to CircuitRules.Counterpart below; a
            // route with three circuits gives 2.
            int count = route.Circuits.Count - 1;

            var line = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
            // The same RouteCircuits.CircuitAfterRemoval mapping is applied below to every stored
            // circuit number that refers to this route, and only values it changes are rewritten.
            Drawing.UpdateRouteData(tr, line, d =>
            {
                RouteCircuits.Remove(d, circuit);
            });

            var linePoles = Drawing.OwnPolesOnRoute(db, tr, line, settings);
            // Keyed by handle string because distribution boards and plan mark changes identify
            // poles by handle; membership in this map means "pole of this route".
            var poles = linePoles.ToDictionary(x => x.Item1.Id.Handle.ToString(), x => x.Item1);

            int affected = 0;

            // Every route in the drawing is scanned, but only those whose start pole is one of
            // this route's own poles are treated as branches fed from it.
            foreach (var id in Drawing.AllRoutes(db, tr))
            {
                var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                var receiver = Drawing.StartPoleOf(tr, pl);

                if (receiver.IsNull) continue;
                if (linePoles.All(x => x.Item1.Id != receiver)) continue;

                var other = Drawing.ReadRoute(tr, id, settings);

                if (other == null) continue;

                // Counted before remapping, so each branch that was on the removed circuit adds
                // one.
                if (other.FromCircuit == circuit) affected++;

                if (RouteCircuits.CircuitAfterRemoval(other.FromCircuit, circuit)
                    != other.FromCircuit)
                    Drawing.UpdateRouteData(tr, pl, d => d[NzStore.KeyFromCircuit] =
                        RouteCircuits.CircuitAfterRemoval(other.FromCircuit, circuit).ToString(CultureInfo.InvariantCulture));
            }

            // Consumers on each pole are remapped in memory, and the block is rewritten only when
            // at least one consumer's circuit changed.
            foreach (var (pole, _) in linePoles)
            {
                bool changed = false;

                foreach (var consumer in pole.Consumers)
                {
                    int next = RouteCircuits.CircuitAfterRemoval(consumer.Circuit, circuit);

                    if (next == consumer.Circuit) continue;
                    // Because the unchanged check runs first, consumers on the removed circuit are
                    // counted only when the mapping actually moves them, and they add their Count
                    // rather than one.
                    if (consumer.Circuit == circuit) affected += consumer.Count;

                    consumer.Circuit = next;
                    changed = true;
                }

                if (!changed) continue;

                Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite), pole);
            }

            // Only boards standing on this route's poles are remapped; each board that was on the
            // removed circuit adds one to affected.
            foreach (var vru in DistributionBoard.All(db, tr).Where(v => poles.ContainsKey(v.PoleId.Handle.ToString())))
            {
                int next = RouteCircuits.CircuitAfterRemoval(vru.Circuit, circuit);

                if (next == vru.Circuit) continue;
                if (vru.Circuit == circuit) affected++;

                vru.Circuit = next;
                DistributionBoard.Write(db, tr, vru, settings);
            }

            string? code = null;

            // Mark changes come from the plan built before renumbering, and changes for poles
            // outside this route are skipped.
            foreach (var change in plan.Marks)
            {
                if (!poles.TryGetValue(change.Id, out var pole)) continue;

                bool changed = false;

                // Changes flagged Missing and locked marks are left alone; if the new mark's
                // support has fewer variants than the stored index, the index falls back to 0.
                if (!change.Missing && change.To != pole.Mark && !pole.MarkLocked)
                {
                    pole.Mark = change.To;
                    changed = true;

                    if (App.Reference.Supports.TryGetValue(pole.Mark, out var fresh)
                        && pole.Variant >= fresh.Variants.Count)
                        pole.Variant = 0;
                }

                // The previous mark is replaced by its counterpart for the remaining circuit
                // count; postCode is passed only when one circuit remains, for example 2 circuits
                // reduced to 1.
                if (!string.IsNullOrEmpty(pole.MarkBefore)
                    && App.Reference.Supports.TryGetValue(pole.MarkBefore, out var before))
                {
                    var next = CircuitRules.Counterpart(
                        before, count, App.Reference, out code,
                        count == 1 ? postCode : null);

                    if (next != null && next.Mark != pole.MarkBefore)
                    {
                        pole.MarkBefore = next.Mark;
                        changed = true;
                    }
                }

                // A pole is written only if its mark or previous mark actually changed.
                if (changed)
                    Drawing.UpdatePole(db, tr, pole, settings);
            }

            // Spans are refreshed only after all route, pole and board data has been rewritten.
            RefreshRouteSpans(db, tr, routeId, settings);

            // Palette selections for this route go back to circuit 1 because the old circuit
            // number may no longer exist.
            if (PaletteHost.ChosenRoute == routeId) PaletteHost.ChosenCircuit = 1;
            if (PaletteHost.PendingRoute == routeId) PaletteHost.PendingCircuit = 1;

            // Re-read so the summary shows the renumbered line names; the null-forgiving operator
            // assumes the route is still readable after the edits.
            var updated = Drawing.ReadRoute(tr, routeId, settings)!;
            var sb = new StringBuilder();

            sb.AppendLine($"Цепь {cur.LineName} удалена с маршрута, {(updated.Circuits.Count > 1 ? "цепи" : "осталась одна цепь")} {updated.LineNames}.");

            // Only plan entries flagged true are reported, reworded as recommendations.
            foreach (var (text, _) in CircuitTexts.Describe(plan).Where(d => d.Item2))
                sb.AppendLine(text
                    .Replace("Переключить", "Рекомендация: переключить")
                    .Replace("опоре", "опоре на"));

            if (affected > 0)
                sb.AppendLine($"Цепь {cur.LineName} в опорах этого и соседних маршрутов: " +
                              $"затронуто {affected} канал(ов), пересчитано в {updated.LineName}.");

            // Spans whose length exceeds the allowed maximum for the new circuit set are counted
            // for the closing sentence.
            int cut = Drawing.Spans(db, tr, routeId, settings)
                .Count(s => s.TooLong);

            sb.Append(cut > 0
                    ? $"Пролётов с разрезанными проводами: {cut} — цепи развести отдельными проводами."
                    : "Состав и длины пролётов не менялись.");

            return sb.ToString();
        }

        /// <summary>
        /// Uses the pick set, so a preselected route can be taken without prompting.
        /// </summary>
        [CommandMethod("NZ_CEP_UBRAT", CommandFlags.UsePickSet)]
        public void RemoveCircuitCommand() => ErrorLog.Run("Удаление цепи", () =>
        {
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;

            // Interactive only: in console mode the command does nothing.
            if (App.IsConsole) return;

            var settings = ProjectSettings.Load(db);

            if (!CheckSettingsComplete(settings)) return;

            EnsureLabelBlock(db);

            var routeId = PickRouteEntity(doc, settings, true, "Маршрут: ");

            if (routeId.IsNull) return;

            var choices = new List<(int circuit, string postCode, string text)>();
            RouteInfo route;

            // Short read-only transaction; the route is read again later inside the transactions
            // that preview or perform the change.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                route = Drawing.ReadRoute(tr, routeId, settings)!;

                tr.Commit();
            }

            // Circuit 1 is never offered, so a route with one circuit cannot lose it.
            if (route.Circuits.Count <= 1)
            {
                Report("Остается последняя цепь — маршрут удаляют целиком.");
                return;
            }

            // With exactly two circuits, the second is offered twice with post code "К.П" or
            // "П.П"; with more, each circuit after the first gets one option with a null post
            // code. Circuits 1, 2, 3 give options for 2 and 3.
            foreach (var c in route.Circuits.Skip(1))
            {
                if (route.Circuits.Count == 2)
                {
                    choices.Add((c.Number, "К.П", $"Цепь {c.LineName} - контактный провод"));
                    choices.Add((c.Number, "П.П", $"Цепь {c.LineName} - провод ДПР"));
                }
                else
                    choices.Add((c.Number, null, $"Цепь {c.LineName} - ДПР №{c.Section}"));
            }

            string hint = $"Цепи {route.LineNames}, удаляемая — {route.LineName}.\n" +
                          "Для цепей ДПР указывают номер провода, соответствующего цепи.\n";

            // The preview callback opens a transaction it never commits, re-reads the route, and
            // plans the chosen option so the dialog can show its effect.
            var result = ChooseOption("Удаление цепи", hint, "Цепь и провод",
                                      choices.Select((c, i) => (c.text, i)).ToList(),
                                      i =>
                                      {
                                          using var tr = db.TransactionManager.StartTransaction();
                                          var current = Drawing.ReadRoute(tr, routeId, settings)!;
                                          var plan = PlanCircuit(db, tr, current, choices[i].circuit,
                                                                 choices[i].postCode, settings);

                                          return string.Join("\n", CircuitTexts.Describe(plan).Select(d => d.Item1));
                                      });

            if (result == null) return;

            // The selected index maps straight back into choices, since options were built in the
            // same order.
            var (circuit, postCode, _) = choices[result.Value];

            try
            {
                string done;

                using (var tr = db.TransactionManager.StartTransaction())
                {
                    done = RemoveCircuitFromRoute(db, tr, routeId, circuit, postCode, settings);
                    tr.Commit();
                }

                var warnings = new List<string>();

                // Runs after the removal transaction has been committed, so it sees the renumbered
                // data.
                Topology.SyncAll(db, settings, Confirm, Report, warnings.Add);

                ed.UpdateScreen();
                Report(done + (warnings.Count > 0
                    ? $"\nПроверьте вручную: {string.Join("; ", warnings.Distinct())}" : ""));
            }
            catch (InvalidOperationException ex)
            {
                Report(ex.Message);
            }
        });

        /// <summary>
        /// Unlike DescribeCircuitSpans, this writes the new section into the route's stored data
        /// before describing it; the caller commits.
        /// </summary>
        internal static string DescribeSectionChange(Database db, Transaction tr,
                                                     ObjectId routeId, int circuit,
                                                     int section, ProjectSettings settings)
        {
            var route = Drawing.ReadRoute(tr, routeId, settings)
                ?? throw new InvalidOperationException("Маршрут не распознан.");

            var cur = route.Circuits
                .FirstOrDefault(c => c.Number == circuit)
                ?? throw new InvalidOperationException("Цепь не найдена на маршруте.");

            Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForWrite),
                d =>
                {
                    // The circuit's section changes; the other circuits are written back as read.
                    var circuits = RouteCircuits.Read(d);
                    circuits.First(c => c.Number == circuit).Section = section;
                    RouteCircuits.Write(d, circuits);
                });

            var newRoute = Drawing.ReadRoute(tr, routeId, settings)!;
            // Spans are taken after the section is written but before RefreshRouteSpans runs.
            var spans = Drawing.Spans(db, tr, routeId, settings);

            RefreshRouteSpans(db, tr, routeId, settings);

            int split = spans.Count(s => s.TooLong);

            string head = $"Цепь {cur.LineName} — ДПР №{section}.\n";
            string maxSpan = CircuitTexts.MaxSpan(Drawing.CircuitSections(newRoute, newRoute.Section),
                                                  Drawing.MaxSpanFor(newRoute, settings));
            // Three outcomes: a count of overlong spans; "unchanged" when every span has a known
            // maximum; otherwise nothing.
            var lines = split > 0
                ? $"Пролётов с разрезанными проводами: {split} — цепи развести отдельными проводами."
                : spans.Count > 0 && spans.All(s => s.Max != null)
                ? "Состав и длины пролётов не менялись."
                : "";

            // Each route warning is appended on its own line after the span text.
            return string.Concat(head, maxSpan, lines,
                string.Concat(BuildRouteWarnings(newRoute, settings).Select(r => "\n" + r)));
        }

        /// <summary>
        /// Read-only preview: it computes the prospective section list and checks existing span
        /// lengths against it without writing anything.
        /// </summary>
        private static string DescribeCircuitSpans(Database db, Transaction tr,
                                                   RouteInfo route, int circuit,
                                                   int section, ProjectSettings settings)
        {
            // Returns early when the circuit is already on the requested section.
            if (route.Circuits.First(c => c.Number == circuit).Section == section)
                return "Цепь уже на этом ДПР — ничего не изменено.";

            // Sections of circuits 2..n with the target circuit's section replaced; circuits 2 on
            // section 3 and 3 on section 5, moving circuit 3 to 4, gives [3, 4].
            var after = route.Circuits.Skip(1)
                .Select(c => c.Number == circuit ? section : c.Section)
                .ToList();

            var oldSpans = Drawing.Spans(db, tr, route.Id, settings);

            var detail = new StringBuilder();

            // Existing spans are grouped by their own section, and each group is checked against
            // the combined section set for that group.
            foreach (var span in oldSpans.GroupBy(s => s.Section))
            {
                int[] sections = CircuitRules.SpanSections(span.Key, after);
                var max = Drawing.MaxSpanForSections(sections, settings);

                detail.AppendLine(CircuitTexts.MaxSpan(sections, max));

                if (max != null)
                {
                    int over = span.Count(sp => sp.LengthM > max.SpanM);

                    // At most 12 overlong lengths are listed per group.
                    if (over > 0)
                        detail.AppendLine($"  {over} пролётов длиннее допустимого: " +
                                          string.Join(", ", span.Where(sp => sp.LengthM > max.SpanM)
                                              .Take(12)
                                              .Select(sp => App.Num(sp.LengthM, "м"))) +
                                          ".");
                }
            }

            // With no spans on the route, a single limit line is built from the route's own
            // section.
            if (oldSpans.Count == 0)
            {
                detail.AppendLine(CircuitTexts.MaxSpan(CircuitRules.SpanSections(route.Section, after),
                    Drawing.MaxSpanForSections(CircuitRules.SpanSections(route.Section, after), settings)));
            }

            detail.Append("Длины пролётов проверены по новому составу цепей.");

            return detail.ToString();
        }

        [CommandMethod("NZ_CEP_DOBAVIT", CommandFlags.UsePickSet)]
        public void AddCircuitCommand() => ErrorLog.Run("Добавление цепи", () =>
        {
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;

            if (App.IsConsole) return;

            var settings = ProjectSettings.Load(db);

            if (!CheckSettingsComplete(settings)) return;

            EnsureLabelBlock(db);

            var routeId = PickRouteEntity(doc, settings, false, "Маршрут: ");

            if (routeId.IsNull) return;

            string venue;
            string spanHint;
            string riskHint;

            List<string> takenNames;
            string suggestedLine;
            List<int> sections;
            int suggestedSection;
            var plans = new Dictionary<int, CircuitPlan>();
            var sectionWarnings = new Dictionary<int, List<string>>();

            // All data for the dialog is gathered in one transaction so the window needs no
            // database access while open.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var route = Drawing.ReadRoute(tr, routeId, settings);

                // A non-null reason ends the command; leaving the using block disposes the
                // transaction without committing.
                var reason = CheckRouteStatus(tr, route);

                if (reason != null)
                {
                    Report(reason);
                    return;
                }

                var feeder = FeedChecks.FeederTp(db, tr, route, settings);
                var own = Drawing.OwnPolesOnRoute(db, tr,
                    (Polyline)tr.GetObject(routeId, OpenMode.ForRead), settings);

                venue = DescribeRouteSource(db, tr, routeId, settings);
                // The last pole in the own-poles list is the one named in the hint.
                spanHint = own.Count > 0
                    ? $"От ТП {feeder.Name} до ближайшей опоры {own[own.Count - 1].Item1.Number}, " +
                      $"{App.Num(route.LengthM, "м")}, опор на маршруте: {own.Count}"
                    : $"От ТП {feeder.Name}, {App.Num(route.LengthM, "м")}, опор на маршруте нет.";

                takenNames = FeedChecks.TakenNames(db, tr, feeder.Id, settings).ToList();
                // The first free line name from the feeder is offered as the default.
                suggestedLine = FeedChecks.FreeLineNames(db, tr, feeder.Id, settings, 1)[0];

                sections = NetworkRules.SectionRow(App.Reference);
                // Keeps the route's section when the reference row contains it, otherwise the
                // first row entry.
                suggestedSection = sections.Contains(route.Section) ? route.Section : sections[0];

                // A plan and warnings are precomputed for every candidate section so the window
                // can switch sections instantly; warnings cover circuits 2..n plus the new one.
                foreach (int candidate in sections)
                {
                    plans[candidate] = PlanCircuits(db, tr, route, candidate, settings);
                    sectionWarnings[candidate] = BuildSectionWarnings(route,
                        route.Circuits.Skip(1).Select(c => (c.LineName, c.Section))
                            .Append((suggestedLine, candidate))
                            .ToList(), settings);
                }

                // The note is shown once the route would carry three or more circuits, for example
                // two existing plus the new one, and only if the reference has notes for 3.
                riskHint = route.Circuits.Count + 1 >= 3
                        && App.Reference.CircuitNotes.TryGetValue(3, out var risk)
                    ? risk.Item1 + " или " + risk.Item2 + "."
                    : "";

                tr.Commit();
            }

            var window = new AddCircuitWindow(venue, spanHint, takenNames, suggestedLine,
                                              sections, suggestedSection,
                                              plans, riskHint, sectionWarnings);

            // A null or false dialog result cancels the command.
            if (!(Modal.Show(window) ?? false)) return;

            try
            {
                string done;

                using (var tr = db.TransactionManager.StartTransaction())
                {
                    done = AddCircuit(db, tr, routeId, window.NameText, window.Section,
                                      window.Action, settings);
                    tr.Commit();
                }

                var warnings = new List<string>();

                Topology.SyncAll(db, settings, Confirm, Report, warnings.Add);

                ed.UpdateScreen();
                Report(done + (warnings.Count > 0
                    ? $"\nПроверьте вручную: {string.Join("; ", warnings.Distinct())}" : ""));

                // Runs after SyncAll, using the trimmed name entered in the window.
                AssignRouteSection(doc, settings, routeId, window.NameText.Trim());

                bool hasMarks;

                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var own = Drawing.OwnPolesOnRoute(db, tr,
                        (Polyline)tr.GetObject(routeId, OpenMode.ForRead), settings);
                    // True if any own pole has a non-empty mark or any distribution board stands
                    // on one of them.
                    hasMarks = own.Any(o => o.Item1.Mark != "")
                            || DistributionBoard.All(db, tr)
                                   .Any(v => own.Any(o => o.Item1.Id == v.PoleId));

                    tr.Commit();
                }

                if (hasMarks && Confirm($"Разметить в чертежах обозначения опор новой цепи {window.NameText}."))
                {
                    // Preselects the route so the follow-up command can pick it up from the pick
                    // set; a failure here is ignored.
                    try { ed.SetImpliedSelection(new[] { routeId }); } catch { }

                    SendCommand("НЗ_ПИКЕТАЖ_РАССТАВИТЬ");
                }
            }
            catch (InvalidOperationException ex)
            {
                Report(ex.Message);
            }
        });
    }
}
