using System.Collections.Generic;
using App.Text;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

// Texts, number formats and names of the whole-network calculation report (CalcReport).
public partial class Commands
{
    // Number formats of the report cells.
    private const string NNumberFormat0 = "0";
    private const string NNumberFormat2 = "0.##";
    private const string NNumberFormat3 = "0.###";
    private const string NNumberFormat4 = "0.####";
    // Transformer power and the short-circuit temperature: as in the source table (Documents.SourceTable).
    private static string NNumberFormat => StringTable.eW();
    private static string NDegree => StringTable.YM();

    // Headings of the substation and line blocks, as Documents.CalcParts finds them.
    private static string NSubPrefix => StringTable.xK();
    private static string NLinePrefix => StringTable.Rr();

    // Load method of the settings and the load rule named for it, as on the scheme (Scheme.2.cs).
    private static string NLoadMethodDemand => StringTable.PJ();
    private static string NLoadMethodConnected => StringTable.xI();
    private static string NLoadRuleDemand => StringTable.xj();
    private static string NLoadRuleConnected => StringTable.xJ();
    private static string NLoadRuleOther => StringTable.xi();

    /// <summary>Вид линии, питаемой от ТП (как у входных данных расчёта).</summary>
    private static string NSourceKindTp => StringTable.TpKind();
    /// <summary>Способ расчёта участка, помечаемый в таблице вводов.</summary>
    private const string NetworkCurrentMethod = NetworkCalculator.PhaseNeutral;
    /// <summary>Тип линии и начало марки кабеля ответвления к вводу.</summary>
    private const string AmBranchType = "ответвление";
    private const string AmBranchCablePrefix = "СИП-4";
    /// <summary>Начало имени узла наружного освещения (7 знаков, отрезаются в таблице вводов).</summary>
    private const string NOutdoorLightPrefix = "Фонарь ";

    /// <summary>Место участка в сети (<see cref="SegmentResult.Place"/>).</summary>
    private static class SegmentPlace
    {
        public const int Main = 0;
        public const int AmBranch = 1;
        public const int Fixed = 2;
    }

    /// <summary>Узлы сетей по результатам расчёта: вид линии и источник сети, в которой узел встречается первым.</summary>
    private static Dictionary<string, (string Kind, string SourceId)> Networks(List<CalcResult> results)
    {
        var nodes = new Dictionary<string, (string Kind, string SourceId)>();
        foreach (var r in results)
            foreach (var sg in r.Segments)
            {
                nodes.TryAdd(sg.FromId, (r.Kind, r.SourceId));
                nodes.TryAdd(sg.ToId, (r.Kind, r.SourceId));
            }
        return nodes;
    }

    // Substation block.
    private const string NSubBalance = "Трансформатор не задан: баланс нагрузок на шинах";
    private const string NFromSource = "Трансформатор не задан: нагрузка от источника";
    private const string NTrafo = "Трансформатор: ";
    private const string NSupportKva = " кВА, схема ";
    private const string NConsumers = "Нагрузка потребителей";
    private const string NBefore = "Нагрузка с существующей";
    private const string NLoadLead = ": P = ";
    private const string NKwCos = " кВт, cos φ = ";
    private const string NCosKva = ", S = ";
    private const string NKvaTail = " кВА";
    private const string NLotsLead = ", участков: ";
    private const string NLotsTail = ";";
    private const string NSameLots = " одинаковые участки считаются вместе";
    private const string NFewer = " (подробно — в полном отчёте).";
    private const string NSep = ": ";

    // Line block.
    private const string NNormKw = "Удельные нагрузки домов: ";
    private const string NEvening = "Расчётная нагрузка P = ";
    private const string NDayOut = " кВт (вечер ";
    private const string NDay = " кВт, день ";
    private const string NDayTail = " кВт), ";
    private const string NCosPhi = "cos φ = ";
    private const string NKvaCurrent = " кВА, I = ";
    private const string NA2 = " А";
    private const string NNoProject = "Замечания к расчёту";
    private const string NAssumptions = "Принятые допущения";

    // Checks table.
    private const string NTable2 = "Проверки";
    private const string NCheckMethod = "Проверка";
    private const string NProtection = "Значение";
    private const string NCriterion = "Норма";
    private const string NNumValue = "Итог";
    private const string NSource = "Источник";

    // Segment table.
    private const string NThroughTable = "Участки линии";
    private const string NSegment = "Участок";
    private const string NSegmentTp = "От ТП";
    private const string NKvzh = "Узлы";
    private const string NLineType = "Тип линии";
    private const string NPoleType = "Тип опор";
    private const string NSavePoles = "Опоры сохраняются";
    private const string NGabarit = "Габарит";
    private const string NYes = "да";
    private const string NSp = "сп";
    private const string NNo = "нет";
    private const string NPower = "Нагрузка";
    private const string NPowAssigned = "P, кВт";
    private const string NCosPhiEq = "cos φ";
    private const string NSop = "Момент";
    private const string NKwm = "кВт·м";
    private const string NNotStep = "I табл., А";
    private const string NSumm0 = "ΣM₀";
    private const string NStepsSigma = "kσ";
    private const string NMS0 = "Mₛ₀";
    private const string NSumS0 = "M²σ";
    private const string NVoltageFall = "Потеря напряжения";
    private const string NKl = "P, кВт";
    private const string NAddCoef = "Доп. коэф.";
    private const string NCoefM = "m";
    private const string NResCoefK = "r₀·k";
    private const string NUkKv = "ΔU, кВ";
    private const string NCircuitFall = "Сопротивление участка";
    private const string NInductReact = "X, Ом";
    private const string NResActive = "R, Ом";
    private const string NImpedance = "Сопротивление петли";
    private const string NZph = "Zф-н, Ом";
    private const string NZphK = "Zф-н·k, Ом";
    private const string NAddResistance = "Дополнительные сопротивления";
    private const string NXsr = "Xс, Ом";
    private const string NRs = "Rс, Ом";
    private const string NUk = "Uк, %";
    private const string NShortCircuit = "Ток КЗ, А";
    private const string NIk1 = "Ik1, А";
    private const string NBranchRow = "Магистраль";
    private const string NBranch = "Ответвление от ";
    private const string NSpMarker = " (";
    private const string NTransitPrefix = "Транзит: ";
    private const string NRangeDash = " — ";
    private const string NSegsLegend = "Нагрузка участка — всех потребителей за ним.";
    private const string NLegend1 = "Наружное освещение: ";
    private const string NIncluded = " учтено, ";
    private const string NNet2 = " кВт в сети.";
    private const string NConsidered3 = " — учтено в расчёте.";
    private const string NNotCountedLights = " не учтены: ";
    private const string NMissingTail = ".";
    private const string NSpLegend = "сп — опоры по отдельному проекту.";
    private const string NLegend5HtMax = " Габарит — по наибольшей стреле провеса.";
    private const string NLegend3 = "Нагрузки не заданы: таблица сокращена.";
    private const string NAmOverriddenNote = "Допустимый ток части участков задан вручную.";

    // Service tables.
    private const string NSvcTable = "Вводы";
    private const string NSubsidiaryLine = "Потребитель";
    private const string NPhuDu20 = "ΔU от источника, %";
    private const string NIkMinColumn = "Ik1, А";
    private const string NCountPrefix = " × ";
    private const string NNoData = "—";
    private const string NSvcLegend = "ΔU и Ik1 — в точке подключения ввода.";
    private const string NSubBranch = "Ответвление";
    private const string NSection3 = "От узла";
    private const string NSvcCable = "Провод";
    private const string NKl2 = "L, м";
    private const string NStpLine = "ΔU, %";
    private const string NSvcIkColumn = "Ik1, А";
    private const string NAmpersand = " + ";
    private const string NCalcSuffix = "*";
    private const string NSepProj = " (отдельный проект)";
    private const string NDash = "—";
    private const string NSvcTableNote = "ΔU — от источника до ввода.";
    private const string NServicesForLast = "Потребители без ввода посчитаны в узлах присоединения.";
    private const string NNoServices = "Для части потребителей вводы не заданы.";
}
