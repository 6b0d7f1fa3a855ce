using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Calc
{
    /// <summary>Итог одной линии при раскладе нагрузки многоцепной линии по цепям.</summary>
    public sealed class SplitSummary
    {
        /// <summary>Номер цепи (линии).</summary>
        public int Line { get; set; }
        public string LineName { get; set; } = "";
        /// <summary>Расчётная мощность линии, кВт.</summary>
        public double Kw { get; set; }
        /// <summary>Ток головного участка, А.</summary>
        public double CurrentA { get; set; }
        /// <summary>Допустимый ток головного участка, А; null — не известен.</summary>
        public double? AllowableA { get; set; }
        /// <summary>Наибольшая потеря напряжения от шин, %.</summary>
        public double MaxLossPercent { get; set; }
        /// <summary>Участков без подобранного провода.</summary>
        public int NoData { get; set; }
        public CalcResult Result { get; set; } = new CalcResult();
    }

    /// <summary>
    /// Расклад элементов (потребители, щиты, ответвления, светильники) многоцепной линии по её
    /// цепям: пересборка исходных данных расчёта по раскладу, итоги линий и предложение раздела
    /// одной границей между соседними линиями по порядку опор.
    /// </summary>
    public static class LineSplit
    {
        /// <summary>Предложенный расклад.</summary>
        public sealed class Suggestion
        {
            /// <summary>Элемент → цепь.</summary>
            public IReadOnlyDictionary<string, int> Assignment { get; set; } = new Dictionary<string, int>();
            /// <summary>Границы: после опоры Pole начинается линия Line.</summary>
            public List<(int Line, string Pole)> Boundaries { get; } = new List<(int Line, string Pole)>();
            public List<SplitSummary> Summaries { get; set; } = new List<SplitSummary>();
            /// <summary>Наихудшая потеря напряжения по линиям, %.</summary>
            public double WorstLossPercent { get; set; }
        }

        /// <summary>
        /// Исходные данные линий при раскладе <paramref name="assignment"/> (ключ элемента → цепь;
        /// элемент без ключа остаётся на своей цепи). Исходные линии не меняются.
        /// </summary>
        public static Dictionary<int, CalcInput> Apply(IReadOnlyDictionary<int, CalcInput> lines,
            IReadOnlyList<SplitItem> items, IReadOnlyDictionary<string, int> assignment)
        {
            var result = lines.ToDictionary(kv => kv.Key, kv => Copy(kv.Value));
            foreach (var item in items)
            {
                int to = assignment != null && assignment.TryGetValue(item.Key, out int c) ? c : item.Circuit;
                if (to == item.Circuit) continue;
                if (!result.TryGetValue(item.Circuit, out var from))
                    throw new InvalidOperationException("Нет линии " + item.Circuit + " для «" + item.Title + "».");
                if (!result.TryGetValue(to, out var target))
                    throw new InvalidOperationException("Нет линии " + to + " для «" + item.Title + "».");
                Move(item, from, target);
            }
            return result;
        }

        /// <summary>Расчёт каждой линии и её итог, по номерам цепей.</summary>
        public static List<SplitSummary> Summaries(NetworkCalculator calc, IReadOnlyDictionary<int, CalcInput> lines) =>
            lines.OrderBy(kv => kv.Key).Select(kv => Summary(calc, kv.Key, kv.Value)).ToList();

        /// <summary>
        /// Лучший раздел одной границей между соседними линиями: элементы по порядку опор идут
        /// подряд на одну линию, потом на следующую. Выбирается раздел с наименьшей наихудшей
        /// потерей напряжения среди тех, где ни одна проверка не нарушена; null — такого нет.
        /// Элементы всей линии (без номера опоры) остаются на своих цепях.
        /// </summary>
        public static Suggestion Suggest(NetworkCalculator calc, IReadOnlyDictionary<int, CalcInput> lines,
            IReadOnlyList<SplitItem> items)
        {
            var keys = lines.Keys.OrderBy(k => k).ToList();
            var movable = items.Where(i => i.PoleIndex >= 0).ToList();
            if (keys.Count < 2 || movable.Count == 0) return null;
            var positions = movable.Select(i => i.PoleIndex).Distinct().OrderBy(p => p).ToList();

            Suggestion best = null;
            foreach (var order in Orders(keys))
                foreach (var cuts in Cuts(positions.Count, order.Count - 1))
                {
                    var assignment = items.ToDictionary(i => i.Key, i => i.Circuit);
                    bool fits = true;
                    foreach (var item in movable)
                    {
                        int at = positions.IndexOf(item.PoleIndex);
                        int run = cuts.Count(cut => at >= cut);
                        int line = order[run];
                        // The pole must carry the target circuit, or the item has nowhere to go.
                        if (line != item.Circuit && !HasNode(lines[line], item.PoleId)) { fits = false; break; }
                        assignment[item.Key] = line;
                    }
                    if (!fits) continue;
                    List<SplitSummary> summaries;
                    try { summaries = Summaries(calc, Apply(lines, items, assignment)); }
                    catch (InvalidOperationException) { continue; }
                    if (summaries.Any(s => s.Result.Segments.Count == 0 || s.Result.Checks.Any(ch => ch.Status == CheckStatus.Fail))) continue;
                    double worst = summaries.Select(s => s.MaxLossPercent).DefaultIfEmpty(0).Max();
                    if (best != null && worst >= best.WorstLossPercent) continue;
                    best = new Suggestion { Assignment = assignment, Summaries = summaries, WorstLossPercent = worst };
                    best.Boundaries.AddRange(Boundaries(movable, positions, order, cuts));
                }
            return best;
        }

        // Границы между непустыми участками раздела: последняя опора предыдущего и линия следующего.
        static IEnumerable<(int Line, string Pole)> Boundaries(List<SplitItem> movable, List<int> positions, List<int> order, List<int> cuts)
        {
            int last = -1;
            for (int run = 0; run < order.Count; run++)
            {
                int from = run == 0 ? 0 : cuts[run - 1], to = run < cuts.Count ? cuts[run] : positions.Count;
                if (from >= to) continue;
                if (last >= 0)
                    yield return (order[run], movable.First(i => i.PoleIndex == positions[last]).PoleNumber);
                last = to - 1;
            }
        }

        // Все порядки линий.
        static IEnumerable<List<int>> Orders(List<int> keys)
        {
            if (keys.Count <= 1) { yield return keys.ToList(); yield break; }
            foreach (var first in keys)
                foreach (var rest in Orders(keys.Where(k => k != first).ToList()))
                    yield return new[] { first }.Concat(rest).ToList();
        }

        // Неубывающие позиции count границ среди 0..n: участок k — позиции от cuts[k-1] до cuts[k].
        static IEnumerable<List<int>> Cuts(int n, int count, int from = 0)
        {
            if (count == 0) { yield return new List<int>(); yield break; }
            for (int c = from; c <= n; c++)
                foreach (var rest in Cuts(n, count - 1, c))
                    yield return new[] { c }.Concat(rest).ToList();
        }

        static bool HasNode(CalcInput input, string id) => input.Nodes.Any(n => n.Id == id);

        static SplitSummary Summary(NetworkCalculator calc, int line, CalcInput input)
        {
            var result = calc.Calculate(input);
            string source = input.Nodes.Count > 0 ? input.Nodes[0].Id : "";
            var head = result.Segments.Where(s => s.FromId == source).OrderByDescending(s => s.CurrentA).FirstOrDefault()
                ?? result.Segments.FirstOrDefault();
            return new SplitSummary
            {
                Line = line,
                LineName = result.LineName,
                Kw = result.Total.Kw,
                CurrentA = head?.CurrentA ?? 0,
                AllowableA = head?.AllowableA,
                MaxLossPercent = result.Segments.Select(s => s.DeltaUFromSourcePercent).DefaultIfEmpty(0).Max(),
                NoData = result.Segments.Count(s => !string.IsNullOrEmpty(s.NoData)),
                Result = result,
            };
        }

        // Перенос элемента: его потребители — на узел той же опоры другой линии, его ветви
        // (узлы от корней и ниже) — в другую линию с присоединением к той же опоре.
        static void Move(SplitItem item, CalcInput from, CalcInput to)
        {
            foreach (var (nodeId, consumer) in item.Consumers)
            {
                var source = from.Nodes.FirstOrDefault(n => n.Id == nodeId);
                var target = to.Nodes.FirstOrDefault(n => n.Id == nodeId)
                    ?? throw new InvalidOperationException("Опора " + item.PoleNumber + " не несет линию " + to.LineName + ".");
                source?.Consumers.Remove(consumer);
                target.Consumers.Add(consumer);
            }
            if (item.Roots.Count == 0) return;
            var inside = new HashSet<string>(item.Roots);
            for (bool grow = true; grow;)
            {
                grow = false;
                foreach (var n in from.Nodes)
                    if (n.ParentId != null && !inside.Contains(n.Id) && inside.Contains(n.ParentId)) grow = inside.Add(n.Id) || grow;
            }
            var moved = from.Nodes.Where(n => inside.Contains(n.Id)).ToList();
            foreach (var root in moved.Where(n => item.Roots.Contains(n.Id)))
                if (!HasNode(to, root.ParentId))
                    throw new InvalidOperationException("Опора " + item.PoleNumber + " не несет линию " + to.LineName + ".");
            from.Nodes.RemoveAll(n => inside.Contains(n.Id));
            to.Nodes.AddRange(moved);
        }

        // Копия линии с копиями узлов и их списков, чтобы перенос не трогал исходные данные.
        static CalcInput Copy(CalcInput input)
        {
            var copy = new CalcInput();
            foreach (var p in typeof(CalcInput).GetProperties())
                if (p.CanWrite && p.GetIndexParameters().Length == 0) p.SetValue(copy, p.GetValue(input));
            copy.Notes.AddRange(input.Notes);
            foreach (var n in input.Nodes)
            {
                var c = new CalcNode();
                foreach (var p in typeof(CalcNode).GetProperties())
                    if (p.CanWrite && p.GetIndexParameters().Length == 0) p.SetValue(c, p.GetValue(n));
                c.Contact.AddRange(n.Contact);
                c.Consumers.AddRange(n.Consumers);
                c.Parts.AddRange(n.Parts);
                copy.Nodes.Add(c);
            }
            return copy;
        }
    }
}
