/*
 * Stores the trench parameters of one route section and moves them between a string dictionary,
 * the core trench input and display text. Save writes each field under a caller-given key prefix,
 * and Load rebuilds an object from the same prefix, using defaults for missing or invalid values.
 * A positive custom width and depth together replace the normative type. Soil group and slope can
 * defer to the project settings, and in SlopeText the slope can further fall back to the norms for
 * the trench depth.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Параметры траншеи участка: нормативный тип по глубине прокладки или своя
/// ширина и глубина, защита кабеля, подсыпка, грунт, расчистка, лента и уклон.
/// </summary>
public sealed class TrenchSettings
{
    /// <summary>Глубина прокладки кабеля, мм.</summary>
    public int CableDepthMm { get; set; } = 700;

    /// <summary>
    /// This is ignored while Custom holds, because Apply then passes an empty type name. The
    /// descriptions fall back to a default title when it is empty.
    /// </summary>
    public string TypeName { get; set; } = StringTable.GetString30();

    /// <summary>Своя ширина траншеи, мм; нуль — берётся из норм по глубине.</summary>
    public int CustomWidthMm { get; set; }

    /// <summary>Своя глубина траншеи, мм.</summary>
    public int CustomDepthMm { get; set; }

    public string Protection { get; set; } = StringTable.NoneValue();

    public string Slab { get; set; } = StringTable.GetString30();

    public string Soil { get; set; } = StringTable.GetString30();

    /// <summary>
    /// Load restores 100 when the stored value is missing, unreadable or not positive.
    /// </summary>
    public int ClearMm { get; set; } = 100;

    public int TapeWidthMm { get; set; }

    /// <summary>
    /// Null defers to the project's group through SoilGroupFor. Load keeps only positive values.
    /// </summary>
    public int? SoilGroup { get; set; }

    /// <summary>
    /// An empty value defers to the project's slope, and the none value means zero slope. Any other
    /// text is parsed as a non-negative number, and text that fails to parse makes SlopeFor return
    /// null.
    /// </summary>
    public string Slope { get; set; } = StringTable.GetString30();

    /// <summary>
    /// A shallow copy is enough because every field is a value type, a nullable int or an immutable
    /// string, so edits to the copy do not reach the original.
    /// </summary>
    public TrenchSettings Clone() => (TrenchSettings)MemberwiseClone();

    /// <summary>Своя группа грунта или группа проекта, если своя не задана.</summary>
    public int? SoilGroupFor(ProjectSettings s) => SoilGroup ?? s.SoilGroup;

    /// <summary>Уклон траншеи — свой или уклон проекта.</summary>
    public double? SlopeFor(ProjectSettings s) =>
        Slope.Length > 0
            ? Slope == StringTable.NoneValue() ? 0
            : double.TryParse(Slope, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) && v >= 0
                ? v
                : null
            : s.TrenchSlopeM;

    /// <summary>
    /// Width or depth alone does not count. If either is zero, Save drops both keys and Apply
    /// passes zero for both.
    /// </summary>
    public bool Custom => CustomWidthMm > 0 && CustomDepthMm > 0;

    /// <summary>Сохраняется с подстановкой префикса перед каждым полем.</summary>
    public void Save(Dictionary<string, string> d, string prefix)
    {
        CultureInfo ci = CultureInfo.InvariantCulture;
        // Cable depth, protection and clearance are written on every save, while the other fields
        // are written only when set.
        d[prefix + StringTable.CableDepthKey()] = CableDepthMm.ToString(ci);
        d[prefix + StringTable.ProtectionKey()] = Protection;
        d[prefix + StringTable.ClearKey()] = ClearMm.ToString(ci);
        if (TypeName.Length > 0) d[prefix + StringTable.TypeNameKey()] = TypeName;
        // The custom pair is written or removed together, so Load sees both values or neither.
        if (Custom)
        {
            d[prefix + StringTable.CustomWidthKey()] = CustomWidthMm.ToString(ci);
            d[prefix + StringTable.CustomDepthKey()] = CustomDepthMm.ToString(ci);
        }
        else
        {
            d.Remove(prefix + StringTable.CustomWidthKey());
            d.Remove(prefix + StringTable.CustomDepthKey());
        }
        if (Slab.Length > 0) d[prefix + StringTable.SlabKey()] = Slab;
        if (Soil.Length > 0) d[prefix + StringTable.SoilKey()] = Soil;
        if (Slope.Length > 0) d[prefix + StringTable.SlopeKey()] = Slope;
        // When tape width or soil group is unset, its key is removed, so a value left under the
        // same prefix is not read back by Load.
        if (TapeWidthMm > 0) d[prefix + StringTable.TapeWidthKey()] = TapeWidthMm.ToString(ci);
        else d.Remove(prefix + StringTable.TapeWidthKey());
        if (SoilGroup is { } soil) d[prefix + StringTable.SoilGroupKey()] = soil.ToString(ci);
        else d.Remove(prefix + StringTable.SoilGroupKey());
    }

    public static TrenchSettings Load(Dictionary<string, string> d, string prefix)
    {
        CultureInfo ci = CultureInfo.InvariantCulture;
        string prot = d.GetValueOrDefault(prefix + StringTable.ProtectionKey());
        // The cable depth is snapped to 700 or 900. Values below 10 are read as metres, and values
        // from 10 up as millimetres. For example, "0.9" gives 900, "0.7" gives 700, "800" gives
        // 700, "1200" gives 900, and a missing value gives 700. The integer fields use
        // NumberStyles.None, so signed text falls to the default.
        return new TrenchSettings
        {
            CableDepthMm = double.TryParse(d.GetValueOrDefault(prefix + StringTable.CableDepthKey()), NumberStyles.Float, ci, out double depth)
                ? depth < 10 ? depth > 0.7 + 1e-9 ? 900 : 700 : depth >= 900 ? 900 : 700
                : 700,
            Protection = prot is { Length: > 0 } ? prot : StringTable.NoneValue(),
            Slab = d.GetValueOrDefault(prefix + StringTable.SlabKey()) ?? StringTable.GetString30(),
            Soil = d.GetValueOrDefault(prefix + StringTable.SoilKey()) ?? StringTable.GetString30(),
            TypeName = d.GetValueOrDefault(prefix + StringTable.TypeNameKey()) ?? StringTable.GetString30(),
            Slope = d.GetValueOrDefault(prefix + StringTable.SlopeKey()) ?? StringTable.GetString30(),
            ClearMm = int.TryParse(d.GetValueOrDefault(prefix + StringTable.ClearKey()), NumberStyles.None, ci, out int c) && c > 0 ? c : 100,
            CustomWidthMm = int.TryParse(d.GetValueOrDefault(prefix + StringTable.CustomWidthKey()), NumberStyles.None, ci, out int cw) ? cw : 0,
            CustomDepthMm = int.TryParse(d.GetValueOrDefault(prefix + StringTable.CustomDepthKey()), NumberStyles.None, ci, out int cd) ? cd : 0,
            TapeWidthMm = int.TryParse(d.GetValueOrDefault(prefix + StringTable.TapeWidthKey()), NumberStyles.None, ci, out int tw) ? tw : 0,
            SoilGroup = int.TryParse(d.GetValueOrDefault(prefix + StringTable.SoilGroupKey()), NumberStyles.None, ci, out int sg) && sg > 0 ? sg : null,
        };
    }

    /// <summary>
    /// Soil, soil group and slope are not copied. Custom decides whether the input gets the named
    /// type or the custom size, so it never receives both.
    /// </summary>
    public void Apply(Ixdavel.Core.Kl.TrenchInput input)
    {
        input.CableDepthMm = CableDepthMm;
        input.TypeName = Custom ? StringTable.GetString30() : TypeName;
        input.CustomWidthMm = Custom ? CustomWidthMm : 0;
        input.CustomDepthMm = Custom ? CustomDepthMm : 0;
        input.Protection = Protection;
        input.Slab = Slab;
        input.ClearMm = ClearMm;
        input.TapeWidthMm = TapeWidthMm;
    }

    /// <summary>Текст уклона траншеи — свой, проекта или по нормам для её глубины.</summary>
    public string SlopeText(ProjectSettings s, Ixdavel.Core.Kl.KlNorms n)
    {
        // The depth in metres comes from the custom depth, or else from the first norm trench type
        // with the same cable depth, or else is 0. For example, a custom depth of 1200 mm gives
        // 1.2.
        double depth = Custom ? CustomDepthMm / 1000.0
            : n.TrenchTypes.FirstOrDefault(t => t.CableDepthMm == CableDepthMm)?.DepthMm / 1000.0
              ?? 0;
        // The line's own slope or the project's slope comes first, and only a null falls through
        // to the norm default and then to 0. The none value gives 0 rather than null, so it
        // overrides the norm default.
        double slope = SlopeFor(s) ?? n.Slopes.Default(depth, out _) ?? 0;
        return slope > 0 ? StringTable.SlopePrefix() + Ixdavel.Core.Kl.SlopeNorms.Text(slope) : StringTable.NoSlopeText();
    }

    /// <summary>Описание участка: траншея, уклон и защита кабеля.</summary>
    public string Summary(ProjectSettings s, Ixdavel.Core.Kl.KlNorms n) =>
        (Custom
            ? $"{StringTable.CustomTrenchPrefix()}{CustomWidthMm}{StringTable.GetString343()}{CustomDepthMm}{StringTable.CustomTrenchSuffix()}"
            : $"{(TypeName.Length > 0 ? TypeName : StringTable.TrenchTypeFallback())}{StringTable.DepthSeparator()}{App.Num(CableDepthMm / 1000.0, StringTable.DepthFormat())}{StringTable.MetersSuffix()}")
        + StringTable.GetString223() + SlopeText(s, n) + StringTable.ProtectionSeparator()
        + Ixdavel.Core.Kl.ProtectionKinds.Title(Protection);

    /// <summary>Краткая запись участка: траншея, защита кабеля, отметка грунта и свой уклон.</summary>
    public string Summary() =>
        (Custom
            ? $"{StringTable.CustomTrenchPrefix()}{CustomWidthMm}{StringTable.GetString343()}{CustomDepthMm}{StringTable.CustomTrenchSuffix()}"
            : $"{(TypeName.Length > 0 ? TypeName : StringTable.TrenchTypeFallback())}{StringTable.DepthSeparator()}{App.Num(CableDepthMm / 1000.0, StringTable.DepthFormat())}{StringTable.MetersSuffix()}")
        + StringTable.ProtectionSeparator() + Ixdavel.Core.Kl.ProtectionKinds.Title(Protection)
        + (Soil.Length > 0 ? StringTable.SoilMark() : StringTable.GetString30())
        + (Slope.Length == 0 ? StringTable.GetString30()
            : Slope == StringTable.NoneValue() ? StringTable.SlopeNoneText()
            : double.TryParse(Slope, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
            ? StringTable.GetString223() + (v > 0 ? StringTable.SlopePrefix() : StringTable.GetString30())
              + Ixdavel.Core.Kl.SlopeNorms.Text(v) : StringTable.GetString30());
}
