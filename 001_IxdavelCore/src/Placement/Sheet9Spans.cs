using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Placement;

/// <summary>
/// Numbers the span schemes of sheet 9 by the (connector count, side count) of the sides a
/// stretch touches.
/// </summary>
public static class Sheet9Schemes
{
    private static readonly Dictionary<(int Conns, int Sides), int> OneSide = new()
    {
        [(0, 1)] = 1, [(1, 1)] = 2, [(0, 2)] = 3, [(3, 2)] = 6,
        [(1, 2)] = 7, [(2, 1)] = 13, [(2, 2)] = 14, [(3, 1)] = 15,
    };
    private static readonly Dictionary<(int Conns, int Sides), int> BothSides = new()
    {
        [(2, 1)] = 4, [(2, 2)] = 5, [(0, 1)] = 8, [(1, 1)] = 9,
        [(0, 2)] = 10, [(1, 2)] = 11, [(3, 1)] = 16, [(3, 2)] = 17,
    };

    /// <summary>The scheme number for one side, or for two sides (two connector-less sides with
    /// one and two side counts give 12; otherwise both sides must be equal). null where the
    /// combination has no scheme.</summary>
    public static int? Number(IReadOnlyList<(int Conns, int Sides)> sides)
    {
        // A single side is looked up directly, and combinations missing from the table give null.
        if (sides.Count == 1)
            return OneSide.TryGetValue(sides[0], out var n) ? n : null;
        if (sides.Count != 2) return null;
        var (a, b) = (sides[0], sides[1]);
        // Two connector-less sides with side counts 1 and 2 give scheme 12 in either order; this
        // is checked before the equality rule.
        if (a.Conns == 0 && b.Conns == 0 && new[] { a.Sides, b.Sides }.OrderBy(a => a).SequenceEqual(new[] { 1, 2 }))
            return 12;
        // Otherwise two sides must be identical tuples, and their scheme comes from the both-sides
        // table.
        return a == b && BothSides.TryGetValue(a, out var both) ? both : null;
    }
}

/// <summary>A pole on the span diagram.</summary>
public sealed class SpanPole
{
    public string Id { get; set; } = "";
    public string Number { get; set; } = "";
    /// <summary>Support mark.</summary>
    public string Mark { get; set; } = "";
    /// <summary>Station coordinate along the line (m); span length = difference of stations.</summary>
    public double Station { get; set; }
    /// <summary>Section after this pole (null where the section does not change here).</summary>
    public int? SectionAfter { get; set; }
    /// <summary>The mark the pole carried before a section change replaced it; restored when the
    /// change is undone.</summary>
    public string? MarkBefore { get; set; }
    /// <summary>A pole belonging to another operator's line: its support mark is never checked or
    /// changed here.</summary>
    public bool Foreign { get; set; }
    /// <summary>The support mark was entered on the pole and must never be replaced from the
    /// section tables; a mismatch only warns.</summary>
    public bool MarkLocked { get; set; }
}

/// <summary>The outcome of <see cref="SpanSections.Assign"/>: the poles, which ones changed, which
/// support marks were moved, and every warning.</summary>
public sealed class SectionPlan
{
    /// <summary>Section of the first span after the change.</summary>
    public int StartSection { get; set; }
    /// <summary>True when any span's section changed.</summary>
    public bool Changed { get; set; }
    public List<SpanPole> Poles { get; } = new();
    public HashSet<string> ChangedPoles { get; } = new();
    /// <summary>One message per support a section change moves to another mark.</summary>
    public List<string> MarkChanges { get; } = new();
    public List<string> Warnings { get; } = new();
}

/// <summary>
/// Assigns conductor sections to spans, marks the poles where the section changes, and checks or
/// replaces the support at each such pole from the section-change tables.
/// </summary>
public static class SpanSections
{
    /// <summary>Absolute section per span, given the section of the stretch before pole 0.</summary>
    public static List<int> Sections(int startSection, IReadOnlyList<SpanPole> poles)
    {
        var result = new List<int>();
        int current = startSection;
        // Returns one entry per span, so the count is poles minus one. SectionAfter on pole 0 is
        // ignored because startSection already sets the first span.
        for (int i = 0; i < poles.Count - 1; i++)
        {
            if (i > 0 && poles[i].SectionAfter is { } s) current = s;
            result.Add(current);
        }
        return result;
    }

    public static SectionPlan Assign(int startSection, IReadOnlyList<SpanPole> poles, int fromSpan, int toSpan, int newSection,
                                     ReferenceData reference, Func<int, SpanLookup?> maxSpan, string spanTables = "7, 8")
    {
        if (poles.Count < 2) throw new ArgumentException("No span to change.");
        // toSpan may reach poles.Count - 2, the index of the last span.
        if (fromSpan < 0 || toSpan < fromSpan || toSpan > poles.Count - 2)
            throw new ArgumentOutOfRangeException();

        var plan = new SectionPlan();
        var previous = Sections(startSection, poles);
        // This is a copy, so previous stays the pre-change sections and can be compared
        // afterwards.
        var current = previous.ToList();
        for (int i = fromSpan; i <= toSpan; i++) current[i] = newSection;
        plan.Changed = !previous.SequenceEqual(current);
        // StartSection follows span 0 after the change, so changing span 0 also moves the starting
        // section.
        plan.StartSection = current[0];
        plan.Poles.AddRange(poles);

        var rows = NetworkRules.SectionRow(reference);
        for (int i = 0; i < poles.Count; i++)
        {
            var pole = poles[i];
            bool interior = i > 0 && i < poles.Count - 1;
            // A section change is recorded only on interior poles where the span before and the
            // span after differ; end poles always get null.
            int? sectionAfter = interior && current[i] != current[i - 1] ? current[i] : null;
            // The caller's pole objects are modified in place, and plan.Poles holds those same
            // references.
            if (pole.SectionAfter != sectionAfter)
            {
                pole.SectionAfter = sectionAfter;
                plan.ChangedPoles.Add(pole.Id);
            }

            if (!pole.Foreign)   // a foreign pole's support mark is fixed by the other network
            {
            if (interior)
            {
                reference.Supports.TryGetValue(pole.Mark, out var support);
                if (sectionAfter is null)
                {
                    // Reverts to the earlier mark only when the current mark is exactly the one
                    // the section change would have chosen for it, so a mark edited since then is
                    // kept.
                    if (!pole.MarkLocked && pole.MarkBefore is not null
                        && reference.Supports.TryGetValue(pole.MarkBefore, out var restore)
                        && NetworkRules.SectionChangeSupport(restore, reference)?.Mark == pole.Mark
                        && pole.Mark != pole.MarkBefore)
                    {
                        plan.MarkChanges.Add(
                            $"Pól. {pole.Number}: nově sousedně přiřazené vodiče jsou stejné jako u původní " +
                            $"podpěry {pole.Mark}, proto se vrací zpět na {pole.MarkBefore}.");
                        pole.Mark = pole.MarkBefore;
                        plan.ChangedPoles.Add(pole.Id);
                    }
                    // Clearing MarkBefore once the section change is gone means a later change
                    // will record the mark in effect at that time.
                    if (pole.MarkBefore is not null)
                    {
                        pole.MarkBefore = null;
                        plan.ChangedPoles.Add(pole.Id);
                    }
                    // A pole with no section change needs no support check.
                    continue;
                }

                string span = $"rozpětí {current[i - 1]}–{current[i]}";
                if (support is null)
                {
                    plan.Warnings.Add($"Pól. {pole.Number}: podpěru {pole.Mark} nelze pro {span} ověřit, " +
                                      $"protože není načtena z trojice tabulek (3, 6 a 10).");
                }
                else if (pole.MarkLocked)
                {
                    if (NetworkRules.CheckSectionChange(support, current[i - 1], current[i], rows) is { } blocked)
                        plan.Warnings.Add($"Pól. {pole.Number} (blok {pole.Mark}): {blocked}");
                }
                else if (NetworkRules.SectionChangeSupport(support, reference) is not { } required)
                {
                    plan.Warnings.Add($"Pól. {pole.Number} ({pole.Mark}): k tomuto přechodu " +
                                      $"není v sestavených tabulkách též vzorek upraveného vedení — záměr převzat, " +
                                      $"únosnost nepotvrzena.{NetworkRules.CheckSectionChange(support, current[i - 1], current[i], rows)}");
                }
                else
                {
                    if (required.Mark != pole.Mark)
                    {
                        plan.MarkChanges.Add($"Pól. {pole.Number}: podpěra {pole.Mark} se mění na {required.Mark} — pro {span} " +
                                             $"je slabší než vzorek s dostatečně silnou draků {required.Mark} podle kabelové " +
                                             $"tabulky {required.SectionChange} ({required.Source}).");
                        // The first replaced mark is kept, so repeated changes can still revert to
                        // the mark entered by hand.
                        if (pole.MarkBefore is null) pole.MarkBefore = pole.Mark;
                        pole.Mark = required.Mark;
                        plan.ChangedPoles.Add(pole.Id);
                    }
                    if (NetworkRules.CheckSectionChange(required, current[i - 1], current[i], rows) is { } weak)
                        plan.Warnings.Add($"Pól. {pole.Number}: {weak}");
                }
            }
            }   // !pole.Foreign
        }

        // Each changed span is checked against the maximal span of its new section.
        for (int i = fromSpan; i <= toSpan; i++)
        {
            // Station differences give the span length, so stations must increase along the list.
            double gap = poles[i + 1].Station - poles[i].Station;
            // Every changed span uses the same new section, so the first null lookup applies to
            // all of them and the loop stops.
            var limit = maxSpan(newSection);
            // No span lookup for the section — one statement stands for all the spans.
            if (limit is null)
            {
                plan.Warnings.Add($"Primitivní schéma přiřazuje rozpětím normálního vedení podtřídu vodiče {newSection}, " +
                                  $"nad níž není k dispozici uveřejněná tabulka pro dovolená rozpětí (Sborník typizovaných " +
                                  $"staveb, {spanTables}) — rozpětí se nepřekresluje a v průvodce léta návrhu zůstává beze změny.");
                break;
            }
            // 5 mm of tolerance stops rounded station values from raising a warning at exactly the
            // limit.
            if (gap > limit.SpanM + 0.005)
                plan.Warnings.Add($"Rozpětí {poles[i].Number}–{poles[i + 1].Number} je {gap.ToString("0.##", Ru)} m, " +
                                  $"větší než i nejdelší dovolené pro podtřídu vodiče {newSection} ({limit.SpanM.ToString("0.#", Ru)} m, {limit.Source}).");
        }

        return plan;
    }

    private static readonly System.Globalization.CultureInfo Ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
}

/// <summary>
/// Strut direction rules: a manual direction snaps to the series direction or its mirror image
/// when within <see cref="SnapDeg"/>, and a deviation from the series direction is reported.
/// </summary>
public static class StrutRules
{
    /// <summary>Largest deviation (degrees) a manual direction snaps across.</summary>
    public const double SnapDeg = 7.0;

    public static double Deviation(double a, double b)
    {
        // Distance between two angles folded into [0, π], so 350° and 10° are 20° apart; the
        // result is in degrees.
        double d = Math.Abs(a - b) % (2 * Math.PI);
        if (d > Math.PI) d = 2 * Math.PI - d;
        return d * 180.0 / Math.PI;
    }

    public static string? ReverseNote(SupportInfo support) =>
        support.Notes.FirstOrDefault(n => n.IndexOf("naopak", StringComparison.OrdinalIgnoreCase) >= 0);

    /// <summary>A manual direction within <see cref="SnapDeg"/> of the series direction snaps to
    /// it, within <see cref="SnapDeg"/> of its mirror image snaps to that; otherwise it is kept.</summary>
    public static double Snap(double near, double series)
    {
        if (Deviation(near, series) <= SnapDeg) return series;
        // A mirrored match returns the opposite of the series direction, normalised into [0, 2π).
        if (Deviation(near, series + Math.PI) <= SnapDeg) return Normalize(series + Math.PI);
        return Normalize(near);
    }

    public static double Normalize(double a)
    {
        // In C#, % keeps the dividend's sign, so negative angles need 2π added.
        a %= 2 * Math.PI;
        return a < 0 ? a + 2 * Math.PI : a;
    }

    /// <summary>Returns null when the manual direction is within 1° of the series direction; for a
    /// reversal (within 1° of 180°) a message citing the catalogue's reverse note where it has
    /// one; otherwise a message giving the deviation.</summary>
    public static string? Check(double manual, double series, SupportInfo support, string number)
    {
        double d = Deviation(manual, series);
        if (d <= 1) return null;
        // d is at most 180, so this catches an opposite strut within 1°.
        if (180 - d <= 1)
        {
            var reverse = ReverseNote(support);
            return reverse is null
                ? $"Pól. {number}: {support.Mark}, příčka je natočena o 180° proti směru, který uvádí Tab. 6 ({support.Source})."
                : $"Pól. {number} ({support.Mark}, S. {support.Sheet}): směr příčky je nastaven proti hlavnímu směru z důvodu souměření maximálního rozpětí; " +
                  $"v této situaci je natočení o 180° upravené Pevnostní přílohou určeno pro příčku s dostatečnou pevností ({reverse}).";
        }
        return $"Pól. {number}: {support.Mark}, směr příčky se odchyluje o " +
               $"{d.ToString("0", Ru)}° od hlavního směru podle Tab. 6 ({support.Source}). Prosím, ověřte, " +
               $"že výkres odpovídá; jinak se příčka zakresluje rovnoběžně s trasou.";
    }

    private static readonly System.Globalization.CultureInfo Ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
}
