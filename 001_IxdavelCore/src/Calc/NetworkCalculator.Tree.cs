using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc
{
    public sealed partial class NetworkCalculator
    {
        /// <summary>Дети узлов дерева текущего расчёта (по ид. родителя).</summary>
        private Dictionary<string, List<CalcNode>> _children = new Dictionary<string, List<CalcNode>>();

        /// <summary>Узел и все узлы ниже него по дереву.</summary>
        private IEnumerable<CalcNode> Subtree(CalcNode node)
        {
            var stack = new Stack<CalcNode>();
            stack.Push(node);
            var seen = new HashSet<string>();
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                if (!seen.Add(n.Id)) continue;
                yield return n;
                if (_children.TryGetValue(n.Id, out var kids))
                    foreach (var k in kids) stack.Push(k);
            }
        }

        /// <summary>Потребители, чья нагрузка идёт через участок к узлу: узел и всё ниже него.</summary>
        private List<Consumer> Participating(CalcNode node) =>
            Subtree(node).SelectMany(n => n.Consumers).Where(c => c.Enabled).ToList();

        /// <summary>Светильники, питаемые по проводу освещения через участок к узлу.</summary>
        private List<Consumer> LightConsumers(CalcNode node) =>
            Participating(node).Where(c => c.Kind == ConsumerKind.Lighting).ToList();

        /// <summary>Сосредоточенные однофазные нагрузки ниже узла (вместе с их узлами).</summary>
        private List<(CalcNode Node, Consumer Load)> Concentrated(CalcNode node) =>
            Subtree(node).SelectMany(n => n.Consumers.Where(c => c.Enabled && IsConcentrated(n, c)).Select(c => (n, c))).ToList();

        /// <summary>Проверки линии: потери напряжения, токи, защита; затем проверка пуска.</summary>
        private void AddChecks(CalcInput input, CalcResult result)
        {
            ComposeVerdict(input, result);
            ComputeApparatus(input, result);
        }

        /// <summary>
        /// Защита от перегрузки: номинальный ток аппарата не меньше расчётного тока линии и не
        /// больше допустимого тока провода головного участка.
        /// </summary>
        private void ComposeProtection(CalcInput j, CalcResult r)
        {
            var head = r.Segments.FirstOrDefault();
            var currentA = r.Total.Kva / (Math.Sqrt(3) * ULine);
            var name = "Защита от перегрузки" + (j.ApparatusType.Length > 0 ? ": " + j.ApparatusType : "")
                       + (j.NominalA is double n ? " " + Fmt(n, "0.##") + " А" : "") + ".";
            if (j.NominalA is not double nominal || head?.AllowableA is not double allowable)
            {
                r.Checks.Add(new CheckLine
                {
                    Name = name, Value = "Ip = " + Fmt(currentA, "0.0") + " А.",
                    Limit = "Нет номинального тока аппарата или допустимого тока провода.",
                    Status = CheckStatus.NoData, Source = _ref.ProtectionSource,
                });
                return;
            }
            var ok = nominal >= currentA - 1e-9 && nominal <= allowable + 1e-9;
            r.Checks.Add(new CheckLine
            {
                Name = name,
                Value = "Ip = " + Fmt(currentA, "0.0") + " А, Iн = " + Fmt(nominal, "0.##") + " А, Iдоп = " + Fmt(allowable, "0.##") + " А.",
                Limit = "Ip ≤ Iн ≤ Iдоп.",
                Status = ok ? CheckStatus.Ok : CheckStatus.Fail,
                Source = head.AllowableSource ?? _ref.ProtectionSource,
            });
        }

        private static bool IsExisting(Consumer c) => c.Stage == Periods.Existing;

        /// <summary>Дома у опор: хотя бы у одного потребителя группы задан ввод.</summary>
        private static bool AnyAtPoles(IEnumerable<Consumer> group) => group.Any(c => c.ServiceLengthM is > 0);

        /// <summary>Пометка об объединении нескольких записей в одну строку.</summary>
        private static string ConsolidateNote(IEnumerable<Consumer> group)
        {
            var n = group.Count();
            return n > 1 ? " (объединено записей: " + n.ToString(CultureInfo.InvariantCulture) + ")" : "";
        }

        private static string T(double v, string format) => F(v, format);

        private static string Agg(double v, string format) => F(v, format);

        internal static string Num(double v, string format) => Fmt(v, format);

        internal static string FormatNumber(double v, string format) => Fmt(v, format);

        private static string TrimPeriod(string s) => s.TrimEnd('.');

        /// <summary>Светильник / светильника / светильников.</summary>
        private static string LampWord(int n) =>
            n % 10 == 1 && n % 100 != 11 ? "светильник"
            : n % 10 is >= 2 and <= 4 && n % 100 is < 12 or > 14 ? "светильника" : "светильников";

        /// <summary>Сечения из текста провода: «4×70 + 1×16» → «70», «16».</summary>
        private static IEnumerable<string> Sections(string wireText) =>
            System.Text.RegularExpressions.Regex.Matches(wireText ?? "", @"[×xх]\s*(\d+(?:[.,]\d+)?)")
                .Select(m => m.Groups[1].Value);
    }
}
