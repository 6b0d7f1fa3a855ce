/*
 * Helpers for NetworkCalculator that turn calculation values into report text: numbers formatted
 * in ru-RU culture, Да/Нет flags, rewritten consumer prefixes, node labels, joined notes and
 * trip-time rows for a breaker curve. The predicates test consumers against reference row sets
 * held in _ref. Two nested classes hold per-group load values and per-segment electrical results.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc;

/// <summary>
/// Расчёт сети: узлы с потребителями, участки линий, потери напряжения и подписи для отчётов.
/// </summary>
public sealed partial class NetworkCalculator
{
    /// <summary>
    /// A fixed Russian culture keeps decimal separators in reports the same whatever the current
    /// culture of the machine.
    /// </summary>
    private static readonly CultureInfo RuCulture = CultureInfo.GetCultureInfo("ru-RU");

    /// <summary>Есть отопление по ветви.</summary>
    private bool HasHeating(Consumer c) => c.HeatingKw is not null && _ref.StpHeatingRows.Contains(c.StpRow);
    /// <summary>Есть ГВС по ветви.</summary>
    private bool HasWater(Consumer c) => c.HotWaterKw is not null && _ref.StpWaterRows.Contains(c.StpRow);
    /// <summary>Простой потребитель: по виду потребителя нет ни отопления, ни ГВС.</summary>
    private bool IsSimple(Consumer c) => _ref.StpNoKieRows.Contains(c.StpRow) && c.HeatingKw is null && c.HotWaterKw is null;

    /// <summary>Потребитель по СП-71: у его строки есть метка, и в ней нет «Нет данных».</summary>
    private bool IsSpSet(Consumer c) => c.SpDegree == Gost.EmptyStpCell && _ref.Sp71.Labels.TryGetValue(c.SpRow, out var label) && !label.Contains("Нет данных");

    internal static string Fmt(double v, string f = "0.##") => v.ToString(f, RuCulture);

    internal static string NoPrefixTextAndFactor(string consumer)
    {
        const string ep = "Бд: ";
        // Only a leading "Бд: " (ordinal match) is replaced with "ТП: ", so "Бд: 7" becomes "ТП:
        // 7"; any other string is returned unchanged.
        if (!consumer.StartsWith(ep, StringComparison.Ordinal)) return consumer;
        return "ТП: " + consumer.Substring(ep.Length);
    }

    internal static string UseBdGenPrefix(string consumer)
    {
        // This uses the same ordinal prefix check as NoPrefixTextAndFactor, but only the letter
        // case of the prefix changes, so "Бд: 7" becomes "БД: 7".
        if (!consumer.StartsWith("Бд: ", StringComparison.Ordinal)) return consumer;
        return "БД: " + consumer.Substring("Бд: ".Length);
    }

    internal static string Bool(bool v) => v ? "Да" : "Нет";

    /// <summary>Пометка через «; »: текст, мощность (если больше нуля) и признак «Да/Нет»; пустые части пропускаются.</summary>
    internal static string JoinNote(string text, double kw, bool flag)
    {
        // Bool never returns an empty string, so the flag is always present. Text is dropped when
        // empty and power when not above zero, so ("А", 0, false) gives "А; Нет".
        var parts = new[] { text, kw > 0 ? FormatNumber(kw, "0") + " кВт" : "", Bool(flag) };
        return string.Join("; ", parts.Where(s => s.Length > 0));
    }

    internal static string NodeNote(ServiceResult r)
    {
        string name = r.Consumer;
        // Only the first prefix in the list that matches is removed, then the loop stops.
        foreach (var kind in new[] { "Щ", "Щр", "ЩА", "Ща" }) if (name.StartsWith(kind, StringComparison.Ordinal)) { name = name.Substring(kind.Length); break; }
        // House names get a leading "В" unless the rest starts with "ввод", so "Щ5" for a house
        // becomes "В5".
        return r.IsHouse && !name.StartsWith("ввод", StringComparison.Ordinal) ? "В" + name : name;
    }

    /// <summary>
    /// The ending is chosen by the last digit, with 11 handled separately: 21 gives "ел.", while 11
    /// and 5 give "ей".
    /// </summary>
    internal static string Suf(int n) => n % 10 == 1 && n % 100 != 11 ? "ел." : "ей";

    /// <summary>Время срабатывания расцепителя по его кривой при токе КЗ.</summary>
    internal static string MakerCurveRow(MakerCurve curve, double Ikz)
    {
        const string prefix = "ПУЗ=  =MNK([цели ДУ/КЗ];";
        // The instantaneous trip is checked before the curve lookup, so no time is shown for
        // currents in that zone.
        if (curve.Instant(Ikz))
            return prefix + FormatNumber(Ikz, "0.##") + " А — мгновенно";
        double? time = curve.TimeAt(Ikz);
        // A null time means the current lies off the curve, so the row shows the current span of
        // the first and last curve points instead.
        if (time is null)
            return prefix + FormatNumber(Ikz, "0.##") + " А — вне кривой (" + FormatNumber(curve.Points[0].Item1, "0") + "…"
                + FormatNumber(curve.Points[curve.Points.Count - 1].Item1, "0") + " А)";
        double t = time.Value;
        // Times under 10 s keep up to two decimals, and longer ones are shown in whole seconds.
        return prefix + FormatNumber(Ikz, "0.##") + " А: t = " + FormatNumber(t, t < 10 ? "0.##" : "0") + " с";
    }

    #region структуры

    private sealed class LoadGroup
    {
        public double Evening;
        public double Day;
        public double Tg;
        public double? K;
        public bool IsHouses;
        public ConsumerKind Kind;
        public double Heat;
        public int DesignCount;
        public int ExistingCount;
        public string Name = "";
        public string Category = "";
        public string Source = "";
        public string EmName = "";
        public string KindNote = "";
    }

    public sealed class SegmentNumbers
    {
        public double CurrentA, DeltaUPercent, LoopOhm, LoopHotOhm, ROhm, XOhm, DeltaUV;
        public bool HotKnown;
    }

    #endregion
}
