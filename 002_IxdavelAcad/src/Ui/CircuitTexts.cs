/*
 * Formats the text shown for circuits, shared by the preview and the remarking result. MaxSpan,
 * PostNote and PolesText are small formatters over CircuitRules and App.Reference. Describe turns
 * a CircuitPlan into ordered rows, each flagged when the designer needs to look at it. The rows
 * come in this order: summary, special replacements, unresolved marks, span limits per sections
 * group, then long spans.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad.Ui;

/// <summary>Тексти розділу «Ланцюги» — спільні для превʼю і результату перемарковки.</summary>
public static class CircuitTexts
{
    /// <summary>Нотатка найбільшого прольоту для проєкту.</summary>
    public static string MaxSpan(IReadOnlyList<int> sections, SpanLookup? max) =>
        max == null ? $"таблицю NPOP для {CircuitRules.SectionsText(sections)} не взято — нотатку додамо самостійно"
                    : $"NPOP для {CircuitRules.SectionsText(sections)}: {App.Num(max.SpanM)} ({max.Source})";

    /// <summary>Пост ланцюга: лише коли ланцюгів більше одного і для них знайдено пост.</summary>
    public static string PostNote(int circuits) =>
        circuits > 1 && App.Reference.PostOf(circuits) is { } p
            ? $"пост {p.Item2}"
            : "";

    /// <summary>Опис в одному рядку: кількість ланцюгів і, за наявності, пост.</summary>
    public static string PolesText(int circuits)
    {
        // The capitalised "Ланцюгів —" is lowered so the word fits mid-sentence; other wording
        // passes through unchanged.
        var word = CircuitRules.CircuitsWord(circuits).Replace("Ланцюгів —", "ланцюгів —");
        var post = PostNote(circuits);
        // PostNote returns an empty string when there is no post, so the comma suffix appears only
        // when a post exists.
        return word + (post.Length > 0 ? ", " + post : "");
    }

    /// <summary>Уніфіковані рядки превʼю/нотатки. Bool — потрібна увага проєктанта.</summary>
    public static List<(string Text, bool Attention)> Describe(CircuitPlan plan)
    {
        var rows = new List<(string, bool)>();
        var after = CircuitRules.CircuitsWord(plan.CircuitsAfter).Replace("Ланцюгів —", "ланцюгів —");
        // The count only decides whether the summary row is added.
        var replaced = plan.Replaced.Count();
        var post = PostNote(plan.CircuitsAfter);
        // With no marks a neutral row is added; with marks but no replacements no summary row
        // appears at all.
        if (plan.Marks.Count == 0)
            rows.Add(("анкерних опор не знайдено, таблиці перевірок поки немає", false));
        else if (replaced > 0)
            rows.Add(($"після перемарковки — {after}{(post.Length > 0 ? ", " + post : "")}: " +
                     CircuitRules.MarksSummary(plan), false));
        // Only replacements marked Special get their own attention row.
        foreach (var m in plan.Replaced.Where(r => r.Special))
            rows.Add(($"опора №{m.Number}: {m.From} → {m.To} ({m.Note})", true));
        foreach (var m in plan.Unresolved)
            rows.Add(($"опора №{m.Number}: {m.From} — {m.Note}; чого лишилося — покроково " +
                     "перемаркувати вручну", true));
        // Spans are grouped by sections text, and only the group's first span supplies MaxBefore
        // and MaxAfter; three spans for one sections set give one row, and 3 appears in the
        // missing-limit message.
        foreach (var g in plan.Spans.GroupBy(s => CircuitRules.SectionsText(s.Sections)))
        {
            var s = g.First();
            if (s.MaxAfter == null)
                rows.Add(($"проєкт №{g.Key} без НЕТ — таблиця 2.1 не дає межі для {g.Count()} прольотів; власну нотатку додамо", true));
            else
            {
                var before = s.MaxBefore != null ? $"було {App.Num(s.MaxBefore.SpanM)}, " : "";
                rows.Add(($"проєкт №{g.Key}: {before}стало {App.Num(s.MaxAfter.SpanM)} " +
                         $"({s.MaxAfter.Source})", false));
            }
        }
        // Materialised once so Count and Take do not enumerate LongSpans again.
        var lost = plan.LongSpans.ToList();
        // At most 12 long spans are listed, with "…" added when there are more; 15 long spans list
        // the first 12 while the count still says 15.
        if (lost.Count > 0)
            rows.Add(($"{lost.Count} пролітів довші за max проєкту (PLANE_REGION — " +
                     "поза масою цього проєкту):\n" +
                     string.Join(", ", lost.Take(12).Select(s => $"№{s.FromNumber}–№{s.ToNumber} " +
                     $"{App.Num(s.LengthM, "F1")} м")) + (lost.Count > 12 ? "…" : ""), true));
        else if (plan.Spans.Count > 0 && !plan.NoTable.Any())
            rows.Add(("усі табличні прольоти покриті max", false));
        return rows;
    }
}
