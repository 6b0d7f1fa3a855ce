/*
 * Defines the data passed through the CT calculation: a CtCalcInput with the source values, and a
 * CtCalcResult holding derived numbers and a list of CtCheckLine rows, each tagged with a
 * CtCheckState. The result's two flags are computed from the rows on every read, so adding or
 * changing lines updates them at once. The enum's extra names are aliases sharing the value of
 * Pass, Fail or Decide, so a row set to Warning or Warn compares equal to Decide.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Scheme;

/// <summary>
/// Состояние строки проверки расчёта ТТ. NoData — не хватает исходных данных,
/// Decide — нужно решение специалиста.
/// </summary>
public enum CtCheckState { Pass, Fail, NoData, Info, Decide, Denied, Ok = Pass, Error = Fail, Warning = Decide, Warn = Decide }

/// <summary>
/// Строка таблицы проверок ТТ: группа, проверка, применённое значение, требование,
/// источник и состояние.
/// </summary>
public sealed class CtCheckLine
{
    /// <summary>
    /// Defaults to Pass, the enum's first member with value 0, when a line is created without
    /// setting it.
    /// </summary>
    public CtCheckState State;
    public string Group = "";
    public string Title = "";
    public string Value = "";
    public string Requirement = "";
    public string Source = "";
}

/// <summary>
/// Исходные данные калькулятора ТТ.
/// </summary>
public sealed class CtCalcInput
{
    public double VoltageKv = 0.4;
    public double PrimaryA;
    public double SecondaryA = 5;
    public string CtClass = "0.5";
    public double RatedBurdenVa;
    public double? PassportLowerBurdenVa;
    public double LoadNormalA;
    public double? LoadRepairA;
    public double? LoadMinA;
    public string MeterClass = "0.5";
    public double MeterNominalA = 5;
    public double MeterMaxA = 7.5;
    public double MeterCurrentCircuitVa;
    public double WireSectionMm2 = 2.5;
    public double WireLengthM;
    public double WireLengthFactor = 2;
    public double ContactOhm;
    public double ExtraBurdenVa;
    public double? ShortCircuitKa;
    public double? ThermalKa;
    public double? DynamicKa;
    public double? TripTimeSec;
    public double ThermalTimeSec = 1;
    public double Kud;
    public double TaSec;
}

/// <summary>
/// Результат расчёта ТТ со строками проверок.
/// </summary>
public sealed class CtCalcResult
{
    public double Ratio;
    public double SecondaryAtNormalA;
    public double SecondaryAtRepairA;
    public double SecondaryAtMinA;
    public double WireOhm;
    public double MeterOhm;
    public double TotalOhm;
    public double BurdenVa;
    public double BurdenLowerVa;
    public double BurdenUpperVa;
    public double RequiredMinPrimaryA;
    public double PeakKa;
    public double JouleKa2s;
    public double ThermalEquivalentKa;
    public double MaxTripTimeSec;
    public bool Inflated;
    public List<CtCheckLine> Lines { get; } = new();

    /// <summary>
    /// True when any row is Fail; rows set through the Error alias count too, while Info and Denied
    /// never do.
    /// </summary>
    public bool HasFail => Lines.Any(l => l.State == CtCheckState.Fail);
    /// <summary>
    /// Open rows are NoData or Decide, including Warning and Warn; an empty Lines list gives false
    /// for both flags.
    /// </summary>
    public bool HasOpen => Lines.Any(l => l.State == CtCheckState.NoData || l.State == CtCheckState.Decide);
}
