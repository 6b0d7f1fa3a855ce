using System.Collections.Generic;

namespace Ixdavel.Core.Scheme;

/// <summary>Аппарат / вставка в ячейке РУ.</summary>
public sealed class RuApparatus
{
    /// <summary>Вид аппарата по умолчанию.</summary>
    public const string KindAutomaticSwitch = "Автоматический выключатель";

    /// <summary>Суффиксы ключей уставок расцепителя при записи конфигурации РУ.</summary>
    public const string CfSuffixLongActuation = "ir";
    public const string CfSuffixLongDelayS = "tr";
    public const string CfSuffixShortActuation = "isd";
    public const string CfSuffixShortDelay = "tsd";
    public const string CfSuffixInstantaneous = "ii";

    /// <summary>
    /// SettingsText and DelayText compare against this exact string. Any other spelling turns off
    /// trip-unit output.
    /// </summary>
    public string Kind { get; set; } = "Автоматический выключатель";   // Автоматический выключатель / Выключатель нагрузки /
                                                                      // Контактор / выключатель-разъединитель с предохранителями / Разъединитель / Переключатель(+автоматы) / Предохранитель / Вставка / авт. управление
    public string Type { get; set; } = "";      // тип аппарата (например «ВА 47-39»)
    public double? NominalA { get; set; }       // Iном, А
    public bool Withdrawable { get; set; }      // выкатное исполнение
    public bool MotorDrive { get; set; }        // электропривод
    public bool Electronic { get; set; }        // микропроцессорный расцепитель
    /// <summary>Уставки микропроцессорного расцепителя.</summary>
    public double? Ir { get; set; }          // Iсраб.з ≤ I ≤ 1,15Iсраб.з, А — защита от перегрузки
    public double? Tr { get; set; }          // tотключения.з, с
    public double? Isd { get; set; }          // 1,25Iсраб.з ≤ I ≤ 10Iном, А — защита от коротких замыканий
    public double? Tsd { get; set; }          // tотключения.д, с
    public double? Ii { get; set; }           // Iотключения.от = (5 – 15) Iном, А — отсечка

    /// <summary>
    /// A shallow copy is enough because every field is a value type or a string.
    /// </summary>
    public RuApparatus Clone() => (RuApparatus)MemberwiseClone();

    /// <summary>Уставки расцепителя перечислением («Iсраб.з = … А», «tотключения.з = … с» и т.д.
    /// через «; »). Только у автоматического выключателя с микропроцессорным расцепителем.</summary>
    public string SettingsText()
    {
        if (!Electronic || Kind != "Автоматический выключатель") return "";
        var parts = new List<string>();
        if (Ir is double ir) parts.Add("Iсраб.з = " + F(ir) + " А");
        if (Tr is double tr) parts.Add("tотключения.з = " + F(tr) + " с");
        if (Isd is double isd) parts.Add("Iсраб.д = " + F(isd) + " А");
        if (Tsd is double tsd) parts.Add("tотключения.д = " + F(tsd) + " с");
        if (Ii is double i) parts.Add("Iотключения.от = " + F(i) + " А");
        return string.Join("; ", parts);
    }

    /// <summary>Выдержки времени расцепителя (tотключения.з, Iсраб.д, tотключения.д через «; »).
    /// Только у автоматического выключателя с микропроцессорным расцепителем.</summary>
    public string DelayText()
    {
        // This is a subset of SettingsText, without Ir and Ii. It follows the same rule for when
        // it is empty.
        if (!Electronic || Kind != "Автоматический выключатель") return "";
        var parts = new List<string>();
        if (Tr is double tr) parts.Add("tотключения.з = " + F(tr) + " с");
        if (Isd is double isd) parts.Add("Iсраб.д = " + F(isd) + " А");
        if (Tsd is double tsd) parts.Add("tотключения.д = " + F(tsd) + " с");
        return string.Join("; ", parts);
    }

    /// <summary>
    /// Uses the ru-RU culture so numbers get a comma decimal separator whatever the current culture
    /// is, for example 0,4.
    /// </summary>
    static string F(double v) => v.ToString("0.####", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
}

/// <summary>Измерительный ТТ на вводе.</summary>
public sealed class RuInputMeter
{
    public string CtRatio { get; set; } = "";   // кТТ
    public string CtClass { get; set; } = "";   // кл.т.
    public string MeterType { get; set; } = "";
    public bool Ammeter { get; set; }
    public bool Voltmeter { get; set; }
    public bool Digital { get; set; }
    /// <summary>
    /// True if any field is filled in. The strings must not be null, or Length throws.
    /// </summary>
    public bool Any => CtRatio.Length > 0 || CtClass.Length > 0 || MeterType.Length > 0 || Ammeter || Voltmeter || Digital;
    public RuInputMeter Clone() => (RuInputMeter)MemberwiseClone();
}

/// <summary>Ввод / источник питания (трансформатор, ДЭС, ГГУ): основной коммутационный аппарат,
/// измерительные ТТ, обозначение, мощность.</summary>
public sealed class RuSource
{
    /// <summary>Вид источника: собственный трансформатор (по умолчанию) и генератор.</summary>
    public const string TransformerKind = "Трансформатор (собственная)";
    public const string GeneratorKind = "Собственная ГГУ (дизелинератор, ветроэлектрогенератор и т.д.)";

    public string Id { get; set; } = "";          // id узла источника в РУ
    public string Kind { get; set; } = "Трансформатор (собственная)"; // «Трансформатор (собственная)», «Линия» и т.д.
    public string Designation { get; set; } = "";  // «на отходящей линии», «на объекте в целом и т.д.»
    /// <summary>
    /// Sections are numbered from 1. RuCoupler and RuReserve use the same numbering.
    /// </summary>
    public int Section { get; set; } = 1;          // номер секции шин, к которой подключён
    public RuApparatus Apparatus { get; set; } = new();
    public RuInputMeter Meter { get; set; } = new();
    public double? SnKva { get; set; }             // мощность S, кВА
    public bool Rkn { get; set; }                  // «определяется» / «не определяется»
    /// <summary>
    /// This is an exact match against one Kind label. Any other wording is not treated as a
    /// generator.
    /// </summary>
    public bool IsGenerator => Kind == "Собственная ГГУ (дизелинератор, ветроэлектрогенератор и т.д.)";
}

/// <summary>Секционный выключатель между двумя секциями шин. Уставки — <see cref="RuApparatus.SettingsText"/>.</summary>
public sealed class RuCoupler
{
    /// <summary>
    /// The defaults describe a coupler between sections 1 and 2.
    /// </summary>
    public int SectionA { get; set; } = 1;        // номер секции шин слева от разрыва
    public int SectionB { get; set; } = 2;        // номер секции шин справа от разрыва
    public RuApparatus Apparatus { get; set; } = new();
}

/// <summary>Переключатель резерва (секционный разъединитель) — без автоматического выключателя.</summary>
public sealed class RuReserve
{
    public int Section { get; set; } = 1;         // номер секции шин
    public int Count { get; set; } = 1;           // сколько ставим на секцию
    public double? NominalA { get; set; }
}
