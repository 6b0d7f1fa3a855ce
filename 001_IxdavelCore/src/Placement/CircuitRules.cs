/*
 * Chooses the album support that each pole should take at a new circuit count, and builds a
 * CircuitPlan from an ordered pole list. Plan walks the poles once, looks each mark up in
 * ReferenceData.Supports and asks Counterpart for the matching support with the target circuit
 * count. It then walks each pair of neighbouring poles to build spans. A span's section list comes
 * from SpanSections and its allowed length from the caller's maxSpan lookup, once for the old
 * circuits and once for the new. Counterpart and AlbumHint write the Russian notes that explain
 * each choice or why none was made.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement;

public static class CircuitRules
{
    private static readonly System.Globalization.CultureInfo Ru =
        System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>
    /// The line's own section is joined with the other circuits and sorted largest first, so any
    /// order of the same set gives the same array for the span lookup. For example, 50 with {70,
    /// 35} gives [70, 50, 35].
    /// </summary>
    public static int[] SpanSections(int firstLineSection, IEnumerable<int> otherCircuits) =>
        new[] { firstLineSection }.Concat(otherCircuits).OrderByDescending(s => s).ToArray();

    /// <summary>
    /// For example, {35, 70} gives "А70 + А35".
    /// </summary>
    public static string SectionsText(IEnumerable<int> sections) =>
        string.Join(" + ", sections.OrderByDescending(s => s).Select(s => "А" + s.ToString(CultureInfo.InvariantCulture)));

    /// <summary>
    /// Counts above three, and zero or negative counts, fall through to a numeric prefix.
    /// </summary>
    public static string CircuitsWord(int circuits) => circuits switch
    {
        1 => "одноцепной",
        2 => "двухцепной",
        3 => "трёхцепной",
        _ => circuits.ToString(CultureInfo.InvariantCulture) + "-цепной",
    };

    public static string CircuitsWordGenitive(int circuits) => circuits switch
    {
        1 => "одноцепную",
        2 => "двухцепную",
        3 => "трёхцепную",
        _ => circuits.ToString(CultureInfo.InvariantCulture) + "-цепную",
    };

    /// <summary>
    /// Returns the support unchanged when its circuit count already matches. Otherwise it searches
    /// the supports with the target count, ordered by sheet. It returns null with an explanatory
    /// note when nothing fits, and note is assigned on every path.
    /// </summary>
    public static SupportInfo? Counterpart(SupportInfo current, int circuits, ReferenceData reference, out string note, string? preferPost = null)
    {
        note = "";
        if (current.Circuits == circuits) return current;

        var pool = reference.Supports.Values.Where(s => s.Circuits == circuits).OrderBy(s => s.Sheet).ToList();
        // The preferred post code affects only Pick, the path for supports without an Extra
        // variant.
        var post = preferPost ?? current.PostCode;
        if (current.Extra != null)
        {
            // A support with an Extra variant only matches the same type code and the same
            // variant.
            var suited = pool.Where(s => s.TypeCode == current.TypeCode && s.Extra == current.Extra).ToList();

            // The candidate's max line angle must be at least the current one. The smallest
            // qualifying angle wins, then the lowest sheet. A candidate with no angle counts as 0,
            // and a current support with no angle accepts any candidate.
            var added = suited.Where(s => current.MaxLineAngleDeg == null || (s.MaxLineAngleDeg ?? 0) >= current.MaxLineAngleDeg)
                .OrderBy(s => s.MaxLineAngleDeg ?? 0)
                .ThenBy(s => s.Sheet)
                .FirstOrDefault();
            if (added != null)
            {
                note = $"{added.Mark} ({added.TypeName}, {added.Extra}) — {added.Post}{(added.CrampedConditionsOnly ? ", в стеснённых условиях" : "")} {added.Source}";
                return added;
            }
            // When same-type variants exist but none covers the angle, the note cites the current
            // angle. Otherwise the note says the variant is absent from the album.
            note = suited.Count > 0
                ? string.Format("{0} ВЛ 35 кВ на опоре {1} ({2}): в альбоме такой высоты нет{4}, опорами {3}° — насколько хватает по высоте — только рабочие опоры (не для соблюдения требуемых расстояний между ВЛ); равное требованию сбережение плоскости подвеса за счёт добора высоты у крайней — отдельный предмет: предупреждение о примыхании взаимно сближаемых ВЛ (МДС 41-4.2000, приложение Л), уточняется заказчиком и согласованием с владельцем чужой ВЛ, уточните вручную",
                    CircuitsWord(circuits), current.TypeName, current.Extra, current.MaxLineAngleDeg, AlbumHint(pool, current.TypeCode))
                : $"{CircuitsWord(circuits)} {current.TypeName}, {current.Extra} в альбоме 2011 года нет{AlbumHint(pool, current.TypeCode)}";
            return null;
        }

        // Prefers a support of the given type with no variant and the same post code, then falls
        // back to any post code. The pool's sheet order makes the lowest sheet win in each pass.
        SupportInfo? Pick(string type)
            => pool.FirstOrDefault(s => s.TypeCode == type && s.Extra == null && s.PostCode == post)
            ?? pool.FirstOrDefault(s => s.TypeCode == type && s.Extra == null);

        if (Pick(current.TypeCode) is { } exact)
        {
            note = exact.Source;
            return exact;
        }

        // A "2-А" support with no direct counterpart falls back to an "8-Ан" support. The note
        // mentions a turn only when the chosen support has SectionChange set.
        if (current.TypeCode == "2-А")
        {
            if (Pick("8-Ан") is { } anchor)
            {
                note = $"{CircuitsWordGenitive(circuits)} анкерной без разворота — {anchor.Mark}" + (anchor.SectionChange != null
                    ? $" (с разворотом ВЛ на {anchor.SectionChange}°) {anchor.Source}" : $" {anchor.Source}");
                return anchor;
            }
        }
        note = $"{CircuitsWord(circuits)} {current.TypeName} в альбоме 2011 года нет{AlbumHint(pool, current.TypeCode)}";
        return null;
    }

    private static string AlbumHint(List<SupportInfo> pool, string typeCode)
    {
        // The hint is appended to the notes. An empty pool means no supports with this circuit
        // count were loaded. Otherwise the hint lists the same-type marks with their sheets if
        // there are any, else every mark in the pool.
        if (pool.Count == 0) return " вообще: альбом не найден — сверьте обозначение в ИСОГД";
        var sameType = pool.Where(s => s.TypeCode == typeCode).ToList();
        if (sameType.Count > 0) return " (" + MarksList(sameType);
        return " ни на каких опорах " + MarksList(pool);
    }

    internal static string MarksList(IEnumerable<SupportInfo> supports) =>
        string.Join(", ", supports.Select(s => s.Mark + " (лист " + s.Sheet.ToString(CultureInfo.InvariantCulture) + ")"));

    public static CircuitPlan Plan(
        IReadOnlyList<CircuitPole> poles,
        IReadOnlyList<int> spanSections,
        IReadOnlyList<int> othersBefore,
        IReadOnlyList<int> othersAfter,
        ReferenceData reference,
        Func<IReadOnlyList<int>, SpanLookup?> maxSpan,
        string? preferPost = null)
    {
        // There is one span section per gap between poles. An empty pole list therefore needs an
        // empty section list, and any other mismatch throws.
        if (spanSections.Count != Math.Max(0, poles.Count - 1))
            throw new ArgumentException("Сечений должно быть на одно меньше, чем опор", nameof(spanSections));

        // Circuit counts include the line itself, hence the +1.
        var plan = new CircuitPlan { CircuitsBefore = othersBefore.Count + 1, CircuitsAfter = othersAfter.Count + 1 };
        foreach (var pole in poles)
        {
            // To starts equal to From, so a pole whose counterpart is itself stays unchanged and
            // is left out of Replaced.
            var mark = new CircuitMarkChange { Id = pole.Id, Number = pole.Number, From = pole.Mark, To = pole.Mark };
            // A mark not found in the reference gets an empty To, which puts it in Unresolved.
            if (!reference.Supports.TryGetValue(pole.Mark, out var current))
            {
                mark.Note = "опора не из альбома (отальбомный кандидат) — оцените под новую цепность";
                mark.To = "";
            }
            else
            {
                var next = Counterpart(current, plan.CircuitsAfter, reference, out var note, preferPost);
                if (next != null)
                {
                    mark.To = next.Mark;
                    mark.Note = note;
                    // Special is set only when the mark actually changes and the new support
                    // differs in type, is limited to cramped conditions, or needs concreting.
                    mark.Special = next.Mark != current.Mark && (next.TypeCode != current.TypeCode
                        || next.CrampedConditionsOnly || next.ConcretingRequired);
                }
                else
                {
                    mark.To = "";
                    mark.Note = note;
                }
            }
            plan.Marks.Add(mark);
        }
        for (var i = 0; i < poles.Count - 1; i++)
        {
            // Sections and MaxAfter use the new set of other circuits, while MaxBefore uses the
            // old set for comparison.
            var sections = SpanSections(spanSections[i], othersAfter);
            var span = new CircuitSpan
            {
                FromId = poles[i].Id,
                FromNumber = poles[i].Number,
                ToNumber = poles[i + 1].Number,
                FromStationM = poles[i].StationM,
                LengthM = poles[i + 1].StationM - poles[i].StationM,
                Sections = sections,
                MaxBefore = maxSpan(SpanSections(spanSections[i], othersBefore)),
                MaxAfter = maxSpan(sections),
            };
            plan.Spans.Add(span);
            // Extra poles are spaced evenly. For example, a 130 m span starting at station 1000
            // with 2 extras gets new stations at 1043.33 and 1086.67.
            for (var extra = 1; extra <= span.ExtraPoles; extra++)
                plan.ExtraStations.Add(span.FromStationM + span.LengthM * extra / (span.ExtraPoles + 1));
        }
        return plan;
    }

    /// <summary>Итог переобозначения по сочетаниям «было — стало».</summary>
    public static string MarksSummary(CircuitPlan plan) => string.Join(" · ",
        plan.Replaced.GroupBy(m => (m.From, m.To))
            .Select(g => $"{g.Key.From} → {g.Key.To}: {g.Count().ToString(Ru)}"));
}
