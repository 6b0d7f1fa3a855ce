/*
 * Computes the load, voltage drop, single-phase fault current and transformer loading figures for
 * a substation and the service cables fed from its lines. AddServices turns each node's service
 * parts and consumers into ServiceResult rows, adding each cable's drop and loop impedance to the
 * values already reached at the node. Substation and BusLoad sum consumer loads into a
 * SubstationResult. Both first pass the consumers through MergeEmBoards, and Substation also drops
 * nodes found by HiddenNodes. AddExisting then combines the new load with an existing bus load
 * using a simultaneity factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Calc {
    public sealed partial class NetworkCalculator {
        /// <summary>
        /// Adds one ServiceResult per service part and per eligible consumer of the node.
        /// dropFromSource is the percent drop already reached at the node, and loop holds its cold
        /// and hot loop impedances, with NaN Cold meaning unknown. sourceZ is the source impedance,
        /// or null when it is not known.
        /// </summary>
        private void AddServices(CalcNode node, CalcInput input, SegmentResult segment, double dropFromSource, (double Cold, double Hot, bool HasHot) loop, double? sourceZ, CalcResult result) {
            foreach (ServicePart part in node.Parts) {
                // A part whose section has no wire entry only gets a problem message and no
                // ServiceResult, so the rest of the calculation keeps going.
                if (!_ref.Wires.TryGetValue(part.Section, out WireData wire)) {
                    result.Problems.Add(string.Format("Кабель в узле «{0}», секция {1}, {2}", node.Name, part.Section, part.Name));
                } else {
                    LoadResult load = Load(part.Consumers, input.Method, input.GrowthPercent);
                    // Minus consumers are loads taken off this part. They are computed with the
                    // same method and growth so the two results can be subtracted.
                    LoadResult minus = part.Minus.Count > 0 ? Load(part.Minus, input.Method, input.GrowthPercent) : null;
                    // The net load is clamped at zero. For example, 12 kW of load with 15 kW of
                    // minus gives 0 kW rather than −3 kW.
                    double kw = Math.Max(0D, load.Kw - (minus?.Kw ?? 0D));
                    double kvar = Math.Max(0D, load.Kvar - (minus?.Kvar ?? 0D));
                    double km = part.LengthM / 1000D;
                    bool threePhase = part.Phases == 3;
                    // The reactance comes from the four-core value for three-phase parts and from
                    // the two-core value otherwise.
                    double x0 = (threePhase ? wire.X0FourCore : wire.X0TwoCore);
                    ServiceResult service = new ServiceResult() {
                        NodeId = node.Id, NodeName = node.Name, Consumer = part.Name, Count = 1, Phases = (threePhase ? 3 : 1), LengthM = part.LengthM, Section = part.Section, Kw = kw, IsHouse = part.Consumers.Count > 0 && part.Consumers.All(c => c.Kind == ConsumerKind.Lighting)
                    };
                    // Resistance for the drop is taken at the ΔU design temperature. The label
                    // passed with it tags any problem that ResistanceAt adds to the result.
                    double rDrop = ResistanceAt(wire, input.DeltaUTempC, result, "ΔU");
                    // The three-phase drop uses the line voltage. The single-phase drop doubles
                    // the (P·R + Q·X) term and uses the phase voltage, so a single-phase part on
                    // the same cable shows a larger percent drop.
                    service.DeltaUPercent = (threePhase ? (kw * rDrop + kvar * x0) * km / (ULine * ULine * 10D) : (2D * (kw * rDrop + kvar * x0)) * km / (UPhase * UPhase * 10D));
                    service.DeltaUFromSourcePercent = dropFromSource + service.DeltaUPercent;
                    // Fault current is computed only when both the source impedance and the cold
                    // loop up to the node are known. Otherwise Ik1A stays unset.
                    if (sourceZ.HasValue && !double.IsNaN(loop.Cold)) {
                        double rShort = ResistanceAt(wire, input.ShortCircuitTempC, result, "Ik1");
                        // The cable's own loop impedance is km × √((2R)² + (2X)²), with resistance
                        // at the short-circuit temperature. It is added to the source and upstream
                        // loop impedances before dividing the phase voltage.
                        service.Ik1A = UPhase * 1000D / (sourceZ.Value + loop.Cold + km * Math.Sqrt(Math.Pow(2D * rShort, 2D) + Math.Pow(2D * x0, 2D)));
                        // The hot value also needs the upstream hot loop and the wire's R90. When
                        // either is missing, Ik1HotA is left unset.
                        if (loop.HasHot) {
                            double? r90 = wire.R90;
                            if (r90.HasValue) {
                                double rHot = r90.GetValueOrDefault();
                                service.Ik1HotA = UPhase * 1000D / (sourceZ.Value + loop.Hot + km * Math.Sqrt(Math.Pow(2D * rHot, 2D) + Math.Pow(2D * x0, 2D)));
                            }
                        }
                    }
                    result.Services.Add(service);
                }
            }
            foreach (Consumer consumer in node.Consumers) {
                // Consumers on service nodes and lighting consumers get no row of their own here.
                if (!node.IsService && consumer.Kind != ConsumerKind.Lighting) {
                    // A consumer with no service length or section, or one marked as a separate
                    // project, is listed in WithoutService instead of getting a cable calculation.
                    if (!consumer.ServiceLengthM.HasValue || !consumer.ServiceSection.HasValue || consumer.SeparateProject) {
                        // Only lines whose kind is not "Полная" add these consumers to the
                        // ConsumersWithoutService count.
                        if (input.Kind != "Полная") {
                            result.ConsumersWithoutService += consumer.Count;
                        }
                        // The load is computed for one unit of the consumer, while Count still
                        // reports how many units there are.
                        Consumer single = consumer.Clone();
                        single.Count = 1;
                        result.WithoutService.Add(new ServiceResult() {
                            NodeId = node.Id, NodeName = node.Name, Consumer = ((consumer.Name.Length > 0) ? consumer.Name : ConsumerText.KindName(consumer.Kind)), Count = consumer.Count, Phases = (consumer.Phases == 3 ? 3 : 1), Kw = this.Load(new Consumer[1] {
                                single
                            }, input.Method, input.GrowthPercent).Kw, DeltaUFromSourcePercent = dropFromSource, SeparateProject = consumer.SeparateProject, Ik1A = (sourceZ.HasValue && !double.IsNaN(loop.Cold)) ? new double?(this.UPhase * 1000D / (sourceZ.Value + loop.Cold)) : null
                        });
                        continue;
                    }
                    // An unknown service section adds to the count but produces neither a row nor
                    // a problem message, unlike the parts loop above.
                    if (!_ref.Wires.TryGetValue(consumer.ServiceSection.Value, out WireData wire)) {
                        result.ConsumersWithoutService += consumer.Count;
                    } else {
                        // The cable is sized for a single unit, so kW, drop and fault current
                        // below all describe one consumer of the group.
                        Consumer single = consumer.Clone();
                        single.Count = 1;
                        LoadResult load = Load(new Consumer[1] {
                            single
                        }, input.Method, input.GrowthPercent);
                        double km = consumer.ServiceLengthM.Value / 1000D;
                        bool threePhase = (consumer.Phases == 3);
                        double x0 = (threePhase ? wire.X0FourCore : wire.X0TwoCore);
                        ServiceResult service = new ServiceResult() {
                            NodeId = node.Id, NodeName = node.Name, Consumer = ((consumer.Name.Length > 0) ? consumer.Name : ConsumerText.KindName(consumer.Kind)), Count = consumer.Count, Phases = (threePhase ? 3 : 1), LengthM = consumer.ServiceLengthM.Value, Section = consumer.ServiceSection.Value, Kw = load.Kw, IsHouse = (consumer.Kind == default(ConsumerKind) && consumer.Name.Length > 0)
                        };
                        double rDrop = ResistanceAt(wire, input.DeltaUTempC, result, "ΔU");
                        service.DeltaUPercent = (threePhase ? (load.Kw * rDrop + load.Kvar * x0) * km / (ULine * ULine * 10D) : (2D * (load.Kw * rDrop + load.Kvar * x0)) * km / (UPhase * UPhase * 10D));
                        service.DeltaUFromSourcePercent = dropFromSource + service.DeltaUPercent;
                        if (sourceZ.HasValue && !double.IsNaN(loop.Cold)) {
                            double rShort = ResistanceAt(wire, input.ShortCircuitTempC, result, "Ik1");
                            service.Ik1A = UPhase * 1000D / (sourceZ.Value + loop.Cold + km * Math.Sqrt(Math.Pow(2D * rShort, 2D) + Math.Pow(2D * x0, 2D)));
                            if (loop.HasHot) {
                                double? r90 = wire.R90;
                                if (r90.HasValue) {
                                    double rHot = r90.GetValueOrDefault();
                                    service.Ik1HotA = UPhase * 1000D / (sourceZ.Value + loop.Hot + km * Math.Sqrt(Math.Pow(2D * rHot, 2D) + Math.Pow(2D * x0, 2D)));
                                }
                            }
                        }
                        result.Services.Add(service);
                    }
                }
            }
        }
        /// <summary>
        /// Sums the loads of several lines fed from one transformer. Method and growth are taken
        /// from the first line and applied to every line. With no lines the result has an empty Id
        /// and no method.
        /// </summary>
        public SubstationResult Substation(string name, TransformerInfo transformer, IReadOnlyList<CalcInput> lines) {
            SubstationResult result = new SubstationResult() {
                Id = ((lines.Count > 0) ? lines[0].SourceId : ""), Name = name, Transformer = transformer
            };
            List<Consumer> all = new List<Consumer>();
            string method = ((lines.Count > 0) ? lines[0].Method : null);
            double growth = ((lines.Count > 0) ? lines[0].GrowthPercent : 0D);
            foreach (CalcInput line in lines) {
                // Nodes reached through a Contact are left out of this source's load, along with
                // everything downstream of them.
                HashSet<string> hidden = HiddenNodes(line);
                // Consumers of kind Other are excluded from the line and substation totals.
                // BusConsumers does not exclude them.
                List<Consumer> lineConsumers = line.Nodes.Where(n => !hidden.Contains(n.Id)).SelectMany(n => n.Consumers.Where(c => c.Kind != ConsumerKind.Other)).ToList();
                // Skip(1) keeps the line's first node out of the target list, even when that node
                // is hidden.
                List<string> targets = line.Nodes.Skip(1).Where(n => hidden.Contains(n.Id)).Select(n => n.Name).Where(s => s.Length > 0).Distinct().ToList();
                if (targets.Any(s => s.Length == 0)) {
                    targets = targets.Where(s => s.Length != 0).ToList();
                }
                result.Lines.Add(new SubstationLine() {
                    Name = line.LineName, Load = Load(lineConsumers, method, growth), Kind = line.Kind, IdleNote = line.IdleNote, Target = ((line.Kind == "Полная" && targets.Count > 0) ? (targets[0] + ((targets.Count > 1) ? $" (+{targets.Count - 1})" : "")) : "")
                });
                all.AddRange(lineConsumers);
            }
            // The merge runs only on the combined list, so an emergency board whose two sections
            // sit on different lines is still collapsed into one total.
            List<Consumer> merged = NetworkCalculator.MergeEmBoards(all);
            result.Total = Load(merged, method, growth);
            result.Consumers.AddRange(merged);
            result.Method = method;
            result.GrowthPercent = growth;
            // When Power263 consumers are present and the total has no problems, the load is
            // recomputed on unmerged copies. If it differs from the merged total by at least 0.05
            // kW, it is kept as P263BeforeKw so both figures can be shown.
            if (all.Any(c => c.Kind == ConsumerKind.Power263) && result.Total.Problems.Count == 0) {
                List<Consumer> before = all.Select(c => c.Clone()).ToList();
                double beforeKw = Load(before, method, growth).Kw;
                if (Math.Abs(beforeKw - result.Total.Kw) >= 0.05) {
                    result.P263BeforeKw = beforeKw;
                }
            }
            // Bus values start equal to the new-load total. AddExisting may later overwrite them.
            result.BusKw = result.Total.Kw;
            result.BusKvar = result.Total.Kvar;
            CheckLine check = new CheckLine {
                Name = "Загрузка трансформатора" + ((transformer == null) ? "" : (": " + transformer.Type + ", S = " + Fmt(transformer.SnKva, "0.###") + " кВА")) + ".", Status = CheckStatus.NoData
            };
            result.Check = check;
            // The checks run in order, and each early return leaves the status at NoData. First
            // comes no consumers, then missing load data or a partial line, then a missing
            // transformer rating.
            if (all.Count == 0) {
                check.Value = "Нагрузка не задана.";
                return result;
            }
            if (result.Total.Problems.Count > 0 || result.Lines.Any(l => l.Kind == ConsumerText.KindPartial)) {
                check.Value = (Fmt(result.Total.Kva, "0.00") + " кВА; есть нагрузки без данных, загрузка не определена.");
                return result;
            }
            if (transformer == null || transformer.SnKva <= 0D) {
                check.Value = (Fmt(result.Total.Kva, "0.00") + " кВА; мощность трансформатора не задана.");
                return result;
            }
            // For example, 320 kVA on a 400 kVA transformer gives loading 80.0% with status Info.
            double loading = result.Total.Kva / transformer.SnKva * 100D;
            result.LoadingPercent = loading;
            check.Value = (Fmt(result.Total.Kva, "0.00") + " кВА; загрузка " + Fmt(loading, "0.0") + "%.");
            check.Status = CheckStatus.Info;
            return result;
        }
        /// <summary>
        /// Replaces the two sections of an emergency board with a single consumer carrying the
        /// board's TotalKw. The board qualifies only when its section is 1 or 2, TotalKw is
        /// positive and both sections occur in the list. Otherwise the consumer passes through
        /// unchanged, in the original order.
        /// </summary>
        public static List<Consumer> MergeEmBoards(IReadOnlyList<Consumer> all) {
            List<Consumer> merged = new List<Consumer>();
            HashSet<string> seen = new HashSet<string>();
            foreach (Consumer consumer in all) {
                EmBoardShare board = consumer.EmBoard;
                // Each consumer rescans the whole list, so the cost grows with the square of the
                // list length.
                if (board == null || (board.Section != 1 && board.Section != 2) || !(board.TotalKw > 0D) || all.Where(c => c.EmBoard?.Id == board.Id).Select(c => c.EmBoard.Section).Distinct().Count() < 2) {
                    merged.Add(consumer);
                } else if (seen.Add(board.Id)) {
                    Consumer total = consumer.Clone();
                    total.Name = board.Name + " — ИТОГО";
                    total.PowerKw = board.TotalKw;
                    total.PowerDayKw = null;
                    // The total's Section is set to 0 so that a second merge pass leaves it as it
                    // is.
                    total.EmBoard = new EmBoardShare() {
                        Id = board.Id, Name = board.Name, Section = 0, TotalKw = board.TotalKw, KindNote = board.KindNote
                    };
                    merged.Add(total);
                }
            }
            return merged;
        }
        /// <summary>
        /// Collects the Ids of nodes listed in any node's Contact, together with all their
        /// descendants found by following ParentId links.
        /// </summary>
        private static HashSet<string> HiddenNodes(CalcInput line) {
            HashSet<string> hidden = new HashSet<string>();
            // Children are grouped by parent Id. Nodes with an empty Id are left out, and root
            // nodes fall under the empty key.
            Dictionary<string, List<string>> kids = line.Nodes.Where(n => n.Id.Length > 0).GroupBy(n => n.ParentId ?? "").ToDictionary(g => g.Key, g => g.Select(n => n.Id).ToList());
            Stack<string> pending = new Stack<string>(line.Nodes.SelectMany(n => n.Contact));
            while (pending.Count > 0) {
                string id = pending.Pop();
                // The traversal descends from a node only the first time it is added, so a cycle
                // in the parent links cannot loop forever.
                if (hidden.Add(id) && kids.TryGetValue(id, out List<string> children)) {
                    foreach (string child in children) {
                        pending.Push(child);
                    }
                }
            }
            return hidden;
        }
        /// <summary>
        /// Returns every consumer on the visible nodes, including kind Other, for callers that
        /// build bus totals themselves.
        /// </summary>
        public static List<Consumer> BusConsumers(CalcInput line) {
            HashSet<string> hidden = HiddenNodes(line);
            return line.Nodes.Where(n => !hidden.Contains(n.Id)).SelectMany(n => n.Consumers).ToList();
        }
        /// <summary>
        /// Computes the bus load from an already gathered consumer list. Without lines, the method
        /// and growth are cleared so Load gets null and 0. Loading is computed only when the rating
        /// is positive and the total has no problems, and Check.Value is left unset here.
        /// </summary>
        public SubstationResult BusLoad(TransformerInfo transformer, IReadOnlyList<Consumer> all, bool hasLines, string method, double growth, ExistingLoad existing, double? alpha) {
            SubstationResult result = new SubstationResult() {
                Transformer = transformer, Method = (hasLines ? method : null), GrowthPercent = (hasLines ? growth : 0D)
            };
            all = MergeEmBoards(all);
            result.Total = Load(all, result.Method, result.GrowthPercent);
            result.Consumers.AddRange(all);
            result.BusKw = result.Total.Kw;
            result.BusKvar = result.Total.Kvar;
            result.Check = new CheckLine() {
                Name = "Загрузка трансформатора", Status = CheckStatus.NoData
            };
            if (transformer != null && transformer.SnKva > 0D && result.Total.Problems.Count == 0) {
                result.LoadingPercent = result.Total.Kva / transformer.SnKva * 100D;
                result.Check.Status = CheckStatus.Info;
            }
            AddExisting(result, existing, alpha, method);
            return result;
        }
        public void AddExisting(SubstationResult res, ExistingLoad existing, double? alpha, string method) {
            // With no existing load, the bus figures stay equal to the new total.
            if (existing == null || !existing.Any) {
                return;
            }
            // Composition-based existing loads are handled entirely by AttachExisting, so none of
            // the steps below apply.
            if (existing.UsesComposition) {
                AttachExisting(res, existing, alpha, method);
                return;
            }
            // A growth factor of zero or less is read as 1.
            double growthK = ((existing.GrowthK > 0D) ? existing.GrowthK : 1D);
            double existingKw = existing.Kw * growthK;
            // Reactive power is derived as P·tanφ from cosφ. For example, 30 kW at cosφ 0.8 gives
            // 30 × 0.6 / 0.8 = 22.5 kvar.
            double existingKvar = existingKw * Math.Sqrt(1D - existing.CosPhi * existing.CosPhi) / existing.CosPhi;
            res.Existing = existing;
            res.ExistingKw = existingKw;
            res.ExistingKvar = existingKvar;
            // The transformer check is marked known only when the total and every line load are
            // free of problems.
            bool known = res.Total.Problems.Count == 0 && res.Lines.All(l => l.Load.Problems.Count == 0);
            double newKw = res.Total.Kw;
            double newKvar = res.Total.Kvar;
            // α is used only when it lies in (0, 1]. Any other value, or a missing one, falls back
            // to 1, which simply adds the two loads.
            double alphaValue = ((alpha.HasValue && alpha.GetValueOrDefault() > 0D && alpha.Value <= 1D) ? alpha.Value : 1D);
            bool newLarger = newKw >= existingKw;
            // The larger active load is taken in full and the smaller is scaled by α. Reactive
            // power follows the same choice. For example, new 50 kW, existing 30 kW and α 0.8 give
            // 50 + 0.8 × 30 = 74 kW.
            res.BusKw = (newLarger ? (newKw + (alphaValue * existingKw)) : (existingKw + (alphaValue * newKw)));
            res.BusKvar = (newLarger ? (newKvar + (alphaValue * existingKvar)) : (existingKvar + (alphaValue * newKvar)));
            // The growth note appears only when the factor differs from 1. For example, 25 kW ×
            // 1.2 gives 30 kW.
            string text = (Math.Abs(growthK - 1D) > 1E-09 ? (", рост за \"еще лет\": \u00d7" + Fmt(growthK, "0.###") + " = " + Fmt(existingKw, "0.00") + " кВт") : "");
            res.ExistingSteps.Add("Имеющаяся нагрузка: " + Fmt(existing.Kw, "0.00") + " кВт, cos\u03c6 = " + Fmt(existing.CosPhi, "0.000") + ((existing.Source.Trim().Length > 0) ? (" (" + existing.Source.Trim() + ")") : "") + text + ".");
            // With no new load, the existing load alone is reported as the design power.
            if (newKw <= 0D) {
                res.ExistingSteps.Add("Нагрузка присоединяется без приращения: расчетная мощность равна имеющейся.");
            } else {
                double larger = (newLarger ? newKw : existingKw);
                double smaller = (newLarger ? existingKw : newKw);
                string alphaText = (alpha.HasValue && alpha.GetValueOrDefault() > 0D && alpha.Value <= 1D) ? (", \u03b1 = " + Fmt(alphaValue, "0.###") + " (задано)") : ", \u03b1 = 1";
                res.ExistingSteps.Add("РАСЧЕТ ПОЛНОЙ МОЩНОСТИ. " + (newLarger ? "По расчетной нагрузке" : "По имеющейся нагрузке") + ": " + Fmt(larger, "0.00") + " кВт; " + (newLarger ? "По имеющейся нагрузке" : "По расчетной нагрузке") + ": " + Fmt(smaller, "0.00") + " кВт" + alphaText + ". Pр = " + Fmt(larger, "0.00") + " + " + Fmt(alphaValue, "0.###") + " \u00d7 " + Fmt(smaller, "0.00") + " = " + Fmt(res.BusKw, "0.00") + " кВт; S = " + Fmt(res.BusKva, "0.00") + " кВА; cos\u03c6 = " + Fmt(res.BusCosPhi, "0.000") + ".");
                // With the demand-coefficient method, the ratio of larger to smaller load is also
                // reported. It is skipped when the smaller load is zero, to avoid dividing by
                // zero.
                if (method == "По коэффициенту спроса" && smaller > 0D) {
                    res.ExistingSteps.Add("Коэффициент одновременности \u03b1 = Sрасч / S = " + Fmt(larger / smaller, "0.00") + " (тариф R27 01).");
                }
            }
            // The transformer check is finished by AutoTransformer, using the known flag and the
            // existing-load summary.
            AutoTransformer(res, known, "Итого: " + Fmt(existingKw, "0.00") + " кВт.");
        }
    }
}
