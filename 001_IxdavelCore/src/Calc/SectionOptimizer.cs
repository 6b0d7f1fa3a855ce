/*
 * Picks conductor sections for the trunk segments of each line in two ways and returns them as two
 * variants. Variants tries one section for the whole line and also builds a graded assignment with
 * Graded. Every trial goes through Evaluate, which copies the input with the chosen sections via
 * WithSections, runs the network calculator, and collects losses, overloads, short-circuit
 * current, over-long spans and anchor poles. Graded raises sections greedily, then makes them
 * non-increasing toward the line end and limits how many distinct sizes are used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Calc
{
    /// <summary>
    /// Подбор сечений магистрали по потерям напряжения и допустимому току: вариант с одним
    /// сечением на всю линию и вариант со ступенчатыми сечениями (не больше
    /// <see cref="OptimizeOptions.MaxSections"/> разных, к концу линии сечение не растёт).
    /// </summary>
    public sealed class SectionOptimizer
    {
        private readonly NetworkCalculator _calc;
        private readonly CalcReference _ref;
        /// <summary>
        /// Messages are formatted with Russian culture, so decimals use a comma, e.g. 5,4%.
        /// </summary>
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

        public SectionOptimizer(NetworkCalculator calculator, CalcReference reference)
        {
            _calc = calculator;
            _ref = reference;
        }

        /// <summary>Варианты для линий: первый — одно сечение на линию, второй — ступенчатые сечения.</summary>
        public List<OptimizedVariant> Variants(IReadOnlyList<CalcInput> lines, OptimizeOptions o)
        {
            // The candidate row is built once and shared by both variants. It is o.Row, or all
            // reference wire sections when o.Row is empty, filtered to sizes of at least
            // MinSection that have wire data and pass WireExists(4, s), then deduplicated and
            // sorted ascending. For example, {95, 50, 35, 50} with MinSection 35 gives {35, 50,
            // 95}.
            var row = Candidates(o);
            var standard = new OptimizedVariant { Title = "Одно сечение на линию", Mode = SectionChangeMode.Standard };
            var combined = new OptimizedVariant { Title = "Ступенчатые сечения", Mode = SectionChangeMode.Combined };
            // With an empty row no line is evaluated, and both variants carry the same single
            // failure message.
            if (row.Count == 0)
            {
                standard.Failures.Add("Нет сечений для подбора (ряд сечений пуст или нет справочных данных проводов).");
                combined.Failures.Add(standard.Failures[0]);
                return new List<OptimizedVariant> { standard, combined };
            }
            foreach (var input in lines)
            {
                // Only segments after the first node that have a parent, are three-phase, are not
                // service drops and have no fixed wire are optimized. All other segments keep
                // their own section.
                var free = Optimizable(input);
                // Одно сечение: наименьшее из ряда, при котором линия проходит.
                Dictionary<string, int> single = null;
                foreach (var s in row)
                {
                    // Every free segment gets the same trial section. Because the row is
                    // ascending, the first trial that passes is the smallest passing section.
                    var trial = free.ToDictionary(n => n.Id, _ => s);
                    if (Evaluate(input, trial, o).Failures.Count == 0) { single = trial; break; }
                }
                // If no size passes, the largest size is used, and its failures stay in the
                // evaluated line.
                single ??= free.ToDictionary(n => n.Id, _ => row[row.Count - 1]);
                standard.Lines.Add(Evaluate(input, single, o));
                // The graded assignment is evaluated once more so the variant holds its final
                // figures.
                combined.Lines.Add(Evaluate(input, Graded(input, free, row, o), o));
            }
            return new List<OptimizedVariant> { standard, combined };
        }

        /// <summary>Ряд сечений для подбора: не меньше минимального, с данными провода, по возрастанию.</summary>
        private List<int> Candidates(OptimizeOptions o) =>
            (o.Row.Count > 0 ? o.Row : _ref.Wires.Keys.ToList())
                .Where(s => s >= o.MinSection && _ref.Wires.ContainsKey(s) && (o.WireExists == null || o.WireExists(4, s)))
                .Distinct().OrderBy(s => s).ToList();

        /// <summary>Участки магистрали, у которых подбирается сечение: трёхфазные, не вводы, без заданного провода.</summary>
        private static List<CalcNode> Optimizable(CalcInput input) =>
            input.Nodes.Skip(1).Where(n => n.ParentId != null && !n.FixedWire && !n.IsService && n.Phases == 3).ToList();

        /// <summary>
        /// Ступенчатые сечения: сначала наименьшее допустимое по току, затем, пока потери больше
        /// предела, увеличивается сечение участка с наибольшим снижением потерь на единицу объёма
        /// провода; затем сечения выравниваются от конца к источнику и сводятся к допустимому числу.
        /// </summary>
        private Dictionary<string, int> Graded(CalcInput input, List<CalcNode> free, List<int> row, OptimizeOptions o)
        {
            // Every free segment starts at the smallest section in the row.
            var sections = free.ToDictionary(n => n.Id, _ => row[0]);
            var limit = Limit(input, o);
            // Each pass that does not break raises at least one section by one step. The total
            // number of steps is bounded by free.Count × (row.Count − 1), so this guard only stops
            // a runaway loop.
            for (int guard = 0; guard < free.Count * row.Count + 1; guard++)
            {
                var line = Evaluate(input, sections, o);
                // Перегруженные участки — на следующее сечение.
                var overloaded = line.Result.Segments.Where(s => sections.ContainsKey(s.ToId) && s.AllowableA is double a && s.CurrentA > a + 1e-9).ToList();
                if (overloaded.Count > 0)
                {
                    bool raised = false;
                    // All overloaded segments are raised together. If none can go higher, the loop
                    // stops without reducing losses further.
                    foreach (var s in overloaded) raised |= Raise(sections, s.ToId, row);
                    if (raised) continue;
                    break;
                }
                // Losses are considered only once no segment is overloaded.
                if (line.MaxLossPercent <= limit + 1e-9) break;
                string best = null;
                double bestGain = 0;
                foreach (var n in free)
                {
                    int i = row.IndexOf(sections[n.Id]);
                    // A segment already at the largest section cannot be raised.
                    if (i + 1 >= row.Count) continue;
                    var trial = new Dictionary<string, int>(sections) { [n.Id] = row[i + 1] };
                    var loss = Evaluate(input, trial, o).MaxLossPercent;
                    // Gain is the drop in worst loss per unit of added length × section. For
                    // example, 200 m going from 35 to 50 mm² with loss falling from 6.0% to 5.4%
                    // gives 0.6 / 3000 = 0.0002. Only positive gains can win.
                    var gain = (line.MaxLossPercent - loss) / (n.LengthM * (row[i + 1] - row[i]) + 1e-9);
                    if (gain > bestGain) { bestGain = gain; best = n.Id; }
                }
                // No single step lowers the loss, so the loop stops even if the limit is still
                // exceeded.
                if (best == null) break;
                Raise(sections, best, row);
            }
            // К концу линии сечение не растёт: родитель не меньше ребёнка.
            bool changed = true;
            // The passes repeat because raising a parent can leave the grandparent smaller than
            // it. A larger section spreads toward the source, but only through parents that are
            // optimized themselves. The loop ends because values only rise and each new value is
            // one already present.
            while (changed)
            {
                changed = false;
                foreach (var n in free)
                    if (n.ParentId != null && sections.TryGetValue(n.ParentId, out var ps) && ps < sections[n.Id])
                    {
                        sections[n.ParentId] = sections[n.Id];
                        changed = true;
                    }
            }
            // Не больше MaxSections разных сечений: наименьшее поднимается до следующего.
            while (o.MaxSections > 0 && sections.Values.Distinct().Count() > o.MaxSections)
            {
                var used = sections.Values.Distinct().OrderBy(s => s).ToList();
                foreach (var key in sections.Keys.ToList())
                    if (sections[key] == used[0]) sections[key] = used[1];
            }
            return sections;
        }

        /// <summary>
        /// Returns false when the segment's section is not in the row or is already the largest.
        /// </summary>
        private static bool Raise(Dictionary<string, int> sections, string id, List<int> row)
        {
            int i = row.IndexOf(sections[id]);
            if (i < 0 || i + 1 >= row.Count) return false;
            sections[id] = row[i + 1];
            return true;
        }

        /// <summary>
        /// A positive option value wins; otherwise the line's own limit is used, then the reference
        /// default.
        /// </summary>
        private double Limit(CalcInput input, OptimizeOptions o) =>
            o.LossLimitPercent > 0 ? o.LossLimitPercent : input.LossLimitPercent ?? _ref.VoltageLossLimitPercent;

        /// <summary>Расчёт линии с заданными сечениями и её показатели для сравнения вариантов.</summary>
        private OptimizedLine Evaluate(CalcInput input, Dictionary<string, int> sections, OptimizeOptions o)
        {
            // The calculation runs on a copy, so the original nodes keep their sections.
            var copy = WithSections(input, sections);
            var result = _calc.Calculate(copy);
            var line = new OptimizedLine { LineName = input.LineName, Input = copy, Result = result };
            foreach (var pair in sections) line.Sections[pair.Key] = pair.Value;
            var byId = copy.Nodes.ToDictionary(n => n.Id);
            // Lengths and volume include every segment with a parent, including fixed-wire and
            // service segments.
            foreach (var n in copy.Nodes.Skip(1).Where(n => n.ParentId != null))
            {
                line.LengthBySection[n.Section] = (line.LengthBySection.TryGetValue(n.Section, out var l) ? l : 0) + n.LengthM;
                // Провод: жилы × сечение × длина; 1 м × 1 мм² = 0,001 дм³.
                line.VolumeDm3 += n.LengthM * n.Section * (n.Phases == 1 ? 2 : 4) / 1000.0;
                byId.TryGetValue(n.ParentId, out var parent);
                // Смена сечения на опоре — анкерная опора.
                if (sections.ContainsKey(n.Id) && parent != null && sections.ContainsKey(parent.Id)
                    && parent.Section != n.Section && !line.AnchorPoles.Contains(parent.Name))
                    line.AnchorPoles.Add(parent.Name);
                // The span check is skipped when MaxSpanM is null or returns no value. Spans are
                // always listed, but they count as failures only with KeepSpans.
                if (sections.ContainsKey(n.Id) && o.MaxSpanM?.Invoke(n.Section) is double max && n.LengthM > max + 1e-6)
                {
                    var span = parent?.Name + "—" + n.Name + ": " + n.LengthM.ToString("0.#", Ru) + " м > " + max.ToString("0.#", Ru) + " м";
                    line.SpansOverMax.Add(span);
                    if (o.KeepSpans) line.Failures.Add("Пролёт больше допустимого для сечения " + n.Section + " мм²: " + span + ".");
                }
            }
            var limit = Limit(input, o);
            // With no segments, the loss, short-circuit and apparatus figures stay at their
            // defaults.
            if (result.Segments.Count > 0)
            {
                var worst = result.Segments.OrderByDescending(s => s.DeltaUFromSourcePercent).First();
                line.MaxLossPercent = worst.DeltaUFromSourcePercent;
                line.MaxLossAt = worst.ToName;
                // Only segments that have a calculated Ik1 take part, and the smallest one is
                // kept.
                var weakest = result.Segments.Where(s => s.Ik1A.HasValue).OrderBy(s => s.Ik1A).FirstOrDefault();
                line.MinIk1A = weakest?.Ik1A;
                line.MinIk1At = weakest?.ToName ?? "";
                // The first segment's allowable current is reported as the apparatus figure.
                line.MaxApparatusA = result.Segments[0].AllowableA;
            }
            if (line.MaxLossPercent > limit + 1e-9)
                line.Failures.Add("Потери напряжения " + line.MaxLossPercent.ToString("0.##", Ru) + "% до «" + line.MaxLossAt +
                                  "» больше допустимых " + limit.ToString("0.##", Ru) + "%.");
            foreach (var s in result.Segments.Where(s => s.AllowableA is double a && s.CurrentA > a + 1e-9))
                line.Failures.Add("Ток " + s.CurrentA.ToString("0.#", Ru) + " А на участке «" + s.FromName + "—" + s.ToName +
                                  "» больше допустимого " + s.AllowableA.Value.ToString("0.#", Ru) + " А.");
            // The smallest Ik1 must reach ProtectionMultiple × NominalA. For example, with 100 A
            // and a multiple of 3, 280 A fails against 300 A. The check is skipped when either
            // value is missing.
            if (input.NominalA is double nominal && line.MinIk1A is double ik && ik < _ref.ProtectionMultiple * nominal - 1e-9)
                line.Failures.Add("Ток КЗ " + ik.ToString("0", Ru) + " А в «" + line.MinIk1At + "» меньше " +
                                  (_ref.ProtectionMultiple * nominal).ToString("0", Ru) + " А.");
            // Service-drop losses go to a separate list and do not count as failures, so they
            // never reject a size in Variants.
            foreach (var svc in result.Services.Where(v => v.DeltaUFromSourcePercent > limit + 1e-9))
                line.ServiceIssues.Add("Ввод «" + svc.Consumer + "» от «" + svc.NodeName + "»: потери " +
                                       svc.DeltaUFromSourcePercent.ToString("0.##", Ru) + "%.");
            return line;
        }

        /// <summary>Копия исходных данных с заданными сечениями участков (провод берётся из справочника по сечению).</summary>
        private static CalcInput WithSections(CalcInput input, Dictionary<string, int> sections)
        {
            var copy = new CalcInput
            {
                LineName = input.LineName, LineKey = input.LineKey, SourceId = input.SourceId, Kind = input.Kind,
                IdleText = input.IdleText, IdleNote = input.IdleNote, BusSection = input.BusSection,
                PostEmergency = input.PostEmergency, ReserveName = input.ReserveName, Method = input.Method,
                GrowthPercent = input.GrowthPercent, Transformer = input.Transformer, DeltaUTempC = input.DeltaUTempC,
                ShortCircuitTempC = input.ShortCircuitTempC, LossLimitPercent = input.LossLimitPercent,
                LossLimitSource = input.LossLimitSource, LightWireSection = input.LightWireSection,
                LightLimitPercent = input.LightLimitPercent, LightLimitSource = input.LightLimitSource,
                ApparatusType = input.ApparatusType, NominalA = input.NominalA, TripA = input.TripA, Curve = input.Curve,
                InstantaneousA = input.InstantaneousA, InstantFromCatalog = input.InstantFromCatalog,
                InstantSpread = input.InstantSpread, MakerCurve = input.MakerCurve, Fuse = input.Fuse, Unz = input.Unz,
                UnzA = input.UnzA, UnzK = input.UnzK, UnzTimeS = input.UnzTimeS,
            };
            copy.Notes.AddRange(input.Notes);
            foreach (var n in input.Nodes)
            {
                // A segment with a new section gets an empty WireText and a null Wire. Segments
                // not in the dictionary keep their wire data.
                var changed = sections.TryGetValue(n.Id, out var s);
                var c = new CalcNode
                {
                    Id = n.Id, ParentId = n.ParentId, Name = n.Name, Tag = n.Tag, Phases = n.Phases, LengthM = n.LengthM,
                    Section = changed ? s : n.Section, WireText = changed ? "" : n.WireText, Wire = changed ? null : n.Wire,
                    NoWireWhy = n.NoWireWhy, FixedWire = n.FixedWire, Joint = n.Joint, IsService = n.IsService,
                    ServiceBranch = n.ServiceBranch, NodeSwitch = n.NodeSwitch, Locked = n.Locked,
                    OwnProtection = n.OwnProtection, Origin = n.Origin, LampsHere = n.LampsHere,
                };
                // The copied node gets its own lists holding the original's entries.
                c.Contact.AddRange(n.Contact);
                c.Consumers.AddRange(n.Consumers);
                c.Parts.AddRange(n.Parts);
                copy.Nodes.Add(c);
            }
            return copy;
        }
    }
}
