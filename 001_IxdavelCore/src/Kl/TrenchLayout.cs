using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Core.Kl
{
    /// <summary>
    /// Раскладка трасс КЛ по траншеям — чистый алгоритм, без AutoCAD: что можно
    /// класть вместе и в сколько траншей.
    /// </summary>
    public static class TrenchLayout
    {
        /// <summary>
        /// Splits lines into numbered trench slots. Pins and the one-trench flag are kept as given;
        /// the other lines get the fewest slots from minSlots up to rules.MaxSlots. Otherwise a
        /// greedy fill is used, and a warning is added if it goes over the limit.
        /// </summary>
        public static LayoutResult Assign(LayoutInput input, LayoutRules rules)
        {
            var res = new LayoutResult();

            // одна кабельная линия может числиться дважды — в раскладку
            // попадает первое вхождение
            var lines = input.Lines
                .GroupBy(x => x.Id, StringComparer.Ordinal)
                .Select(g => g.First())
                .ToList();
            // No lines means an empty result with Count 0; Tidy is never reached on this path.
            if (lines.Count == 0) return res;

            var byId = lines.ToDictionary(l => l.Id, StringComparer.Ordinal);

            // группы «лежат вместе»; id без линии в раскладку не включаем
            var groups = input.Groups
                .Select(g => new HashSet<string>(g.Where(byId.ContainsKey), StringComparer.Ordinal))
                .Where(g => g.Count > 0)
                .ToList();

            // линия без группы-напарника — своя группа сама с собой
            foreach (var l in lines)
                if (!groups.Any(g => g.Contains(l.Id)))
                    groups.Add(new HashSet<string>(StringComparer.Ordinal) { l.Id });

            // A line can sit in several groups. Cable limits and apart checks only count lines
            // that share at least one group with it.
            var groupsOf = lines.ToDictionary(l => l.Id,
                l => groups.Where(g => g.Contains(l.Id)).ToList(), StringComparer.Ordinal);

            // КНОПКА «В ОДНУ»: всё в слот 0, до любого алгоритма
            var fixedSlot = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (var l in lines)
            {
                // OneTrench overrides every pin. Negative pins are clamped to slot 0.
                if (input.OneTrench) fixedSlot[l.Id] = 0;
                else if (input.Pins.TryGetValue(l.Id, out var p)) fixedSlot[l.Id] = Math.Max(0, p);
            }

            // пара кат. I оказалась закреплена в одном слоте — вторую отдаём алгоритму
            foreach (var l in lines)
                foreach (var o in lines.Where(x => string.CompareOrdinal(l.Id, x.Id) < 0
                    && AdjacentCategoryI(l, x) && groupsOf[l.Id].Any(g => g.Contains(x.Id))))
                    if (fixedSlot.TryGetValue(l.Id, out var a) && fixedSlot.TryGetValue(o.Id, out var b) && a == b)
                    {
                        fixedSlot.Remove(o.Id);
                        res.Warnings.Add(Norms385.L($"«{l.Name}» и «{o.Name}» — две ЛЭП₂ с общей глубиной: " +
                            $"«{o.Name}» закреплена в том же слоте и размещена за пределами результата"));
                    }

            // не меньше слотов, чем уже закреплено
            int minSlots = fixedSlot.Count > 0 ? fixedSlot.Values.Max() + 1 : 1;

            // по числу кабелей группы; пара, которую нельзя класть вместе, — не меньше двух слотов
            foreach (var g in groups)
            {
                var gl = g.Select(id => byId[id]).ToList();
                // Every line counts at least one cable, and MaxCables below 1 is taken as 1.
                // Example: 3+2+2 cables with MaxCables 4 gives ceil(7/4) = 2 slots.
                int gmin = (int)Math.Ceiling(gl.Sum(l => Math.Max(1, l.Cables)) / (double)Math.Max(1, rules.MaxCables));
                // This check ignores pins, so a pinned category II pair still raises the group
                // minimum to two.
                if (gl.Any(l => gl.Any(x => !ReferenceEquals(l, x) && Apart(l, x)))) gmin = Math.Max(gmin, 2);
                minSlots = Math.Max(minSlots, gmin);
            }

            // самые длинные — первыми
            var order = Order(lines.Where(l => !fixedSlot.ContainsKey(l.Id)));
            void allDown()
            {
                res.Slot.Clear();
                foreach (var f in fixedSlot) res.Slot[f.Key] = f.Value;
            }

            // Backtracking in longest-first order. The budget counts visited nodes across the
            // whole search for one limit. Once it goes below zero, every level returns false
            // without trying more slots.
            bool dfs(int i, int limit, ref int budget)
            {
                if (i == order.Count) return true;
                if (--budget < 0) return false;
                var l = order[i];
                // A line may only open the next unused slot (top), never skip ahead. This removes
                // searches that differ only by slot renumbering.
                int top = res.Slot.Count == 0 ? 0 : res.Slot.Values.Max() + 1;
                for (int slot = 0; slot < Math.Min(limit, top + 1); slot++)
                {
                    if (!Fits(l, slot)) continue;
                    res.Slot[l.Id] = slot;
                    if (dfs(i + 1, limit, ref budget)) return true;
                    res.Slot.Remove(l.Id);
                    if (budget < 0) return false;
                }
                return false;
            }

            // Limits rise one at a time, so the first success uses the fewest slots. If minSlots
            // already exceeds MaxSlots, minSlots alone is tried.
            for (int limit = minSlots; limit <= Math.Max(minSlots, rules.MaxSlots); limit++)
            {
                allDown();
                // Each limit gets a fresh budget of 200000 nodes; running out counts as failure
                // for that limit.
                int budget = 200000;
                if (dfs(0, limit, ref budget)) { Tidy(); return res; }
            }

            // не поместилось в лимит — жадно, как получится, и честное предупреждение
            allDown();
            res.Capped = true;
            foreach (var l in order)
            {
                int slot = 0;
                while (!Fits(l, slot)) slot++;
                res.Slot[l.Id] = slot;
            }
            Tidy();
            if (res.Count > rules.MaxSlots)
                res.Warnings.Add(string.Format(Norms385.Ev,
                    res.Count, rules.MaxSlots));
            return res;

            bool Apart(LayoutLine l, LayoutLine o) =>
                AdjacentCategoryI(l, o) || Adjacent(l, o) && rules.Cat2Apart
                    && (!fixedSlot.ContainsKey(l.Id) || !fixedSlot.ContainsKey(o.Id));

            bool Fits(LayoutLine l, int slot)
            {
                foreach (var g in groupsOf[l.Id])
                {
                    int cables = Math.Max(1, l.Cables);
                    foreach (var id in g)
                    {
                        if (id == l.Id || !res.Slot.TryGetValue(id, out var s) || s != slot) continue;
                        var other = byId[id];
                        // пару, которую нельзя класть вместе, — в разные слоты
                        if (Apart(l, other)) return false;
                        cables += Math.Max(1, other.Cables);
                    }
                    // One line that alone exceeds MaxCables is still allowed into an empty slot;
                    // adding any partner makes it fail.
                    if (cables > rules.MaxCables && cables > Math.Max(1, l.Cables)) return false;
                }
                return true;
            }

            // Slots are renumbered in their original order, so 0,2,5 becomes 0,1,2 and pins shift
            // with them.
            void Tidy()
            {
                // слоты нумеруются подряд, без пропусков
                var slots = res.Slot.Values.Distinct().OrderBy(x => x)
                    .Select((s, i) => (s, i)).ToDictionary(x => x.s, x => x.i);
                foreach (var id in res.Slot.Keys.ToList()) res.Slot[id] = slots[res.Slot[id]];
                res.Count = res.Slot.Count == 0 ? 1 : res.Slot.Values.Max() + 1;

                // Пинованные в одну траншею сверх лимита — предупреждение
                if (fixedSlot.Count > 0)
                    foreach (var g in groups)
                        foreach (var t in g.GroupBy(id => res.Slot[id]))
                        {
                            // Sums per group and slot, so lines from different groups sharing a
                            // trench are not added together here.
                            int c = t.Sum(id => Math.Max(1, byId[id].Cables));
                            if (c > rules.MaxCables)
                                res.Warnings.Add(string.Format(
                                    "Закреплено в одну траншею {1} кабелей из {3} допустимых: траншея {0} ({2})",
                                    t.Key + 1, c, string.Join(", ", t.Select(id => byId[id].Name)), rules.MaxCables));
                            // напарники не кат. I, закреплённые в одну траншею
                            foreach (var o in t.Select(id => byId[id]))
                                foreach (var x in t.Select(id => byId[id]).Where(x =>
                                    string.CompareOrdinal(o.Id, x.Id) < 0 && Adjacent(o, x) && !AdjacentCategoryI(o, x)))
                                    res.Warnings.Add(string.Format("«{0}» и «{1}» — две ЛЭП₂ с общей глубиной, " +
                                        "но закреплены в одну траншею {2} — в одну траншею их печатать нельзя: " +
                                        "либо развязать, либо в разные слоты", o.Name, x.Name, t.Key + 1));
                        }

                // повторяющиеся предупреждения — один раз
                res.Warnings.Sort(StringComparer.Ordinal);
                // Sorting first puts equal warnings next to each other. The output order is then
                // alphabetical, not the order they were raised.
                for (int i = res.Warnings.Count - 1; i > 0; i--)
                    if (res.Warnings[i] == res.Warnings[i - 1]) res.Warnings.RemoveAt(i);
            }
        }

        /// <summary>
        /// Порядок распределения: самые длинные — первыми, затем по имени и id.
        /// </summary>
        static List<LayoutLine> Order(IEnumerable<LayoutLine> e) => e
            .OrderByDescending(l => Math.Round(l.LengthM, 1))
            .ThenBy(l => l.Name, NaturalComparer.Instance)
            .ThenBy(l => l.Id, StringComparer.Ordinal)
            .ToList();

        /// <summary>
        /// Пара: одна из линий указана напарником другой.
        /// </summary>
        internal static bool Adjacent(LayoutLine l, LayoutLine o) =>
            l.PartnerId == o.Id || o.PartnerId == l.Id;

        /// <summary>
        /// Пара, в которой хотя бы одна линия категории I.
        /// </summary>
        internal static bool AdjacentCategoryI(LayoutLine l, LayoutLine o) =>
            Adjacent(l, o) && (l.CategoryI || o.CategoryI);

        /// <summary>
        /// Межосевые расстояния → смещения слотов от середины между крайними,
        /// по возрастанию.
        /// </summary>
        public static double[] Offsets(IReadOnlyList<double> axisBetweenMm)
        {
            // N spacings give N+1 slots. Example: spacings 100 and 300 give 0,100,400, then minus
            // 200 gives -200,-100,200. An empty list gives a single 0.
            int n = axisBetweenMm.Count + 1;
            var offsets = new double[n];
            for (int i = 1; i < n; i++)
                offsets[i] = offsets[i - 1] + axisBetweenMm[i - 1];
            double mid = (offsets[0] + offsets[n - 1]) / 2;
            for (int i = 0; i < n; i++)
                offsets[i] -= mid;
            return offsets;
        }
    }
}
