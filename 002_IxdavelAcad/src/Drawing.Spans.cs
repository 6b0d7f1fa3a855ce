using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>Допустимые пролёты по сметным таблицам: по сечениям всех цепей трассы.</summary>
public static partial class Drawing
{
    /// <summary>Сечения всех цепей на пролёте: своё сечение линии и сечения прочих цепей трассы.</summary>
    public static int[] CircuitSections(RouteInfo route, int section) =>
        CircuitRules.SpanSections(section, route.Circuits.Where(c => c.Number != 1 && c.Section > 0).Select(c => c.Section));

    /// <summary>Пролёт по таблице для набора сечений (число сечений — число цепей), по районам проекта.</summary>
    public static SpanLookup MaxSpanForSections(IReadOnlyList<int> sections, ProjectSettings s) =>
        s.Wind == null || s.Ice == null ? null : App.Reference.MaxSpan(sections, s.Wind, s.Ice, s.BuiltUp ?? true);

    public static SpanLookup MaxSpanForSection(int section, ProjectSettings s) => MaxSpanForSections(new[] { section }, s);

    /// <summary>Пролёт для трассы по её сечению.</summary>
    public static SpanLookup MaxSpanFor(RouteInfo route, ProjectSettings s) => MaxSpanForRoute(route, route.Section, s);

    /// <summary>Номера таблиц пролётов для числа цепей трассы.</summary>
    public static string SpanTablesText(RouteInfo route) =>
        App.Reference.SpanTableNumbers(CircuitSections(route, route.Section).Length);
}
