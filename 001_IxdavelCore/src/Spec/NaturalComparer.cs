using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ixdavel.Core.Spec;

/// <summary>
/// Сравнение в «натуральном» порядке: числовые части строк сравниваются как числа,
/// остальные — как текст без учёта регистра. Так «0,2S» встаёт раньше «0,5S», а
/// «4 клас» — раньше «7 клас»; обычное сравнение строк это путает.
/// </summary>
public sealed class NaturalComparer : IComparer<string>
{
    /// <summary>
    /// Shared stateless instance; the comparer holds no per-call state, so one object can serve
    /// every sort.
    /// </summary>
    public static readonly NaturalComparer Instance = new();
    private static readonly Regex Parts = new(@"\d+|\D+",
        RegexOptions.Compiled);

    public int Compare(string? x, string? y)
    {
        // Null is compared as an empty string, so null and "" are equal and sort before any
        // non-empty string.
        var a = Parts.Matches(x ?? "");
        var b = Parts.Matches(y ?? "");
        for (var i = 0; i < Math.Min(a.Count, b.Count); i++)
        {
            var pa = a[i].Value;
            var pb = b[i].Value;
            int cmp;
            // Numeric comparison needs both parts to be digit runs and to fit in long; a run too
            // long for long falls back to text comparison.
            if (char.IsDigit(pa[0]) && char.IsDigit(pb[0])
                && long.TryParse(pa, out var numA)
                && long.TryParse(pb, out var numB))
                cmp = numA.CompareTo(numB);
            else
                cmp = string.Compare(pa, pb, StringComparison.CurrentCultureIgnoreCase);
            if (cmp != 0) return cmp;
        }
        // When all shared parts are equal, the string with fewer parts comes first, so "0,5" sorts
        // before "0,5S".
        return a.Count.CompareTo(b.Count);
    }
}
