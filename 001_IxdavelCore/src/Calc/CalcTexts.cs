/*
 * Holds the Russian text fragments and numeric format strings that calculation explanations,
 * checks and their notes are built from. Explanations join these pieces by plain concatenation or
 * through composite formats with numbered placeholders. Numbers go through Ru.T, which uses the
 * ru-RU culture and so a comma decimal separator, and turns a missing value into an en dash.
 * Several values come from NetworkCalculator and LoadMethodMessages constants, so texts that are
 * compared against those method names match exactly. RefLabel picks the caption shown for a
 * consumer.
 */
using System.Globalization;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc
{
    /// <summary>Тексты пояснений к расчёту сети и форматы чисел в них.</summary>
    internal static class Ru
    {
        // Форматы чисел.
        public const string One = "0.0";
        /// <summary>
        /// Up to two decimals with trailing zeros dropped: through T, 3.10 gives "3,1" and 3.0
        /// gives "3"; General below uses the same pattern.
        /// </summary>
        public const string Two = "0.##";
        /// <summary>
        /// Always exactly two decimals: 3.1 gives "3,10".
        /// </summary>
        public const string TwoPlaces = "0.00";
        /// <summary>
        /// At least one decimal and at most two: 3 gives "3,0" and 3.456 gives "3,46".
        /// </summary>
        public const string OneFracTwo = "0.0#";
        public const string General = "0.##";

        /// <summary>Число по формату в культуре ru-RU; null — прочерк.</summary>
        public static string T(double? v, string format) =>
            v is double d ? d.ToString(format, CultureInfo.GetCultureInfo("ru-RU")) : EnDash;

        public const string Empty = "";
        /// <summary>
        /// T returns this for a null value, so a missing number shows as a dash and never as zero.
        /// </summary>
        public const string EnDash = "–";
        public const string Period = ".";
        public const string And = ", ";
        public const string At = ": ";
        public const string Is = "при допустимых ";
        public const string Rp = ")";
        public const string DegreesC = " °C";

        public const string ForDeltaU = "потери напряжения посчитаны";
        public const string ForShortCircuit = "ток КЗ посчитан";
        public const string BusName = "шины ТП";
        /// <summary>
        /// Composite format with four placeholders: name, the Ко value, a third text and the
        /// consumer count, closed by a period.
        /// </summary>
        public const string GroupedConsumerSource = "{0}: Ко = {1}, {2}, потребителей {3}.";
        public const string NoSegments = "В линии нет участков.";
        /// <summary>
        /// Joins two values with a multiplication sign, so 4 and 35 give "4×35".
        /// </summary>
        public const string WirePhases = "{0}×{1}";
        /// <summary>
        /// Aliases of the calculator's method constants, so a method label compared with these
        /// texts matches character for character.
        /// </summary>
        public const string MethodOne = NetworkCalculator.PhaseNeutral;
        public const string MethodTwo = NetworkCalculator.Symmetric;
        public const string KindFeed = "питающая";

        /// <summary>
        /// A wire designation goes between Before and After, giving one sentence that ends in a
        /// period.
        /// </summary>
        public const string NoWireDataBefore = "Нет справочных данных провода ";
        public const string NoWireDataAfter = ".";
        public const string LightTapTag = "lamp";
        public const string LightTapFrom = "Отпайка к светильнику от ";
        public const string LightTapWire = ": провод ";
        public const string LightTapTo = " до ";

        /// <summary>
        /// Opening fragment of the conditions sentence; the rest of the text is appended to it
        /// piece by piece.
        /// </summary>
        public const string NetDeltaConditionsAt = "Потери напряжения и токи КЗ посчитаны при ";
        public const string VoltageSourceSeparator = " (";
        public const string VoltageDropWithTemperature = "Потери напряжения — при температуре провода ";
        /// <summary>
        /// Has no final period, unlike ShortCircuitScaledFromCold below, which itself ends its
        /// sentence.
        /// </summary>
        public const string ScaledFromCold = ", сопротивление пересчитано от 20 °C";
        public const string ResistanceNote = "; сопротивления проводов по справочнику";
        public const string NoReferenceDataForSections = "; нет справочных данных для сечений ";
        public const string SectionsEnd = " мм².";
        public const string ParallelRouteResistance = "Сопротивление параллельных трасс учтено как у одной трассы.";
        public const string ShortCircuitWithTemperature = "Ток однофазного КЗ — при температуре провода ";
        public const string ShortCircuitScaledFromCold = ", сопротивление пересчитано от 20 °C.";
        public const string ShortCircuitFromTransformer = "Ток КЗ посчитан с сопротивлением трансформатора Zт/3 и петли фаза–нуль.";
        /// <summary>
        /// Growth percent goes between this and GrowthPercentSuffix, so 20 gives "Нагрузка
        /// посчитана с ростом 20%."; GrowthNone is the whole sentence when there is no growth.
        /// </summary>
        public const string GrowthWith = "Нагрузка посчитана с ростом ";
        public const string GrowthPercentSuffix = "%.";
        public const string GrowthNone = "Нагрузка посчитана без роста.";
        public const string BranchesWithTransformer = "Питающая линия посчитана от шин трансформатора с ответвлениями.";
        public const string ClusterAndMotor = "Нагрузка посчитана по узлам с учётом двигателей.";
        public const string SinglePhaseTakesOwnBranch = "Однофазные участки посчитаны как фаза + ноль.";
        /// <summary>
        /// Assumed cos φ value, then MissingCosPhiFor, then the list of consumers, then
        /// MissingCosPhiEnd close this sentence.
        /// </summary>
        public const string MissingNameplateCosPhi = "Cos φ без паспортного значения принят ";
        public const string MissingCosPhiFor = " для: ";
        public const string MissingCosPhiEnd = ".";
        public const string SimultaneitoNotInferred = "Одновременность нагрузок не выводится, а принята симметричной.";

        /// <summary>
        /// Two placeholders separated by a single space.
        /// </summary>
        public const string LampsFormat = "{0} {1}";
        public const string WGreater1 = " по ";
        public const string W1 = " Вт";
        public const string OverAll = ", всего ";
        public const string W2 = " кВт, ";
        public const string OfResultedTo = " А";
        public const string NoPointOfConnection = "не задан провод освещения";
        /// <summary>
        /// Placeholder {0} takes the lighting wire cross-section in mm².
        /// </summary>
        public const string NoWireForLightFormat = "нет справочных данных провода освещения {0} мм²";
        public const string NoLampConsumers = "мощность светильников не задана";
        public const string UpTo = "Провод освещения ";
        public const string Wire2KW = " мм²: ";
        public const string VoltageDropAt = "потери напряжения до";
        public const string WithIndex = "%";
        public const string CheckLighting = "; проверка не выполнена: ";
        public const string LightingDropName = "Потери напряжения в проводе освещения до ";
        public const string AtPointOfConnection = "точки подключения";
        /// <summary>
        /// Three placeholders: the drop in percent, the wire cross-section, and a third text inside
        /// the parentheses after a semicolon.
        /// </summary>
        public const string LightingDropValueFormat = "{0}% (провод {1} мм²; {2})";
        /// <summary>
        /// A limit value goes between this prefix and OrLess, so 5 gives "Не более 5%.".
        /// </summary>
        public const string LimitPrefix = "Не более ";
        public const string OrLess = "%.";
        public const string DocumentedLightingMethodology = "Методика расчёта сети освещения";
        public const string LightingNightNetwork = "Сеть освещения посчитана в ночном режиме";
    }

    /// <summary>Тексты проверок имеющейся нагрузки, загрузки трансформатора и пуска двигателей.</summary>
    internal static class Rus
    {
        // Форматы чисел.
        public const string A_unit = "0";
        /// <summary>
        /// Both round to a whole number: 12.4 gives "12".
        /// </summary>
        public const string A_off = "0";
        public const string kW_no_sep = "0.##";
        public const string kw_unit = "0.00";
        /// <summary>
        /// Two fixed decimals for cos φ: 0.9 through Ru.T gives "0,90".
        /// </summary>
        public const string cosphi = "0.00";
        public const string s_unit = "0.##";

        public const string empty = "";
        public const string comma = ",";
        public const string comma_space = ", ";
        public const string period = ".";
        /// <summary>
        /// Holds " кВт; S = ", which ends an active power value and begins an apparent power value.
        /// </summary>
        public const string plus = " кВт; S = ";
        public const string eq = " = ";
        public const string over = " / ";
        /// <summary>
        /// Both this and close_paren hold the same ")".
        /// </summary>
        public const string paren_close = ")";
        public const string close_paren = ")";
        /// <summary>
        /// A value placed between these two gives, for example, " «15 кВт»".
        /// </summary>
        public const string double_angle_open = " «";
        public const string double_angle_close = " кВт»";

        public const string existing_load = "Имеющаяся нагрузка";
        public const string existing_load_prefix = " (с имеющейся нагрузкой)";
        public const string from_source = " (";
        public const string not_defined = ": по составу потребителей.";
        public const string by_SAm = "По коэффициенту спроса";
        /// <summary>
        /// Placeholder {0} is the consumer count and {1} the per-unit load in kW.
        /// </summary>
        public const string sa_type_info_dash = " — удельная нагрузка при {0} потребителях {1} кВт";
        public const string s_unit_close = " с.";
        /// <summary>
        /// Four placeholders: design, existing and total counts, then a tail placed directly before
        /// the closing period.
        /// </summary>
        public const string scada_consumer_info = "Потребителей: проектируемых {0}, имеющихся {1}, всего {2}{3}.";
        public const string added_by_scada = "Добавлены имеющиеся потребители";
        /// <summary>
        /// Placeholder {0} takes a count shown in parentheses.
        /// </summary>
        public const string scada_added_tail = " ({0} шт.)";
        public const string from_scada = "Имеющийся: ";
        public const string space_x_n = " × {0}";
        public const string kw_paren_close = " кВт";
        public const string comma_cosphi_well = ", cos φ = ";
        public const string common_load_kw = "Нагрузка на шинах: ";
        public const string kva_cos = " кВА; cos φ = ";
        public const string cos = " кВт, cos φ = ";
        public const string load_sa_from_sensor = "Имеющаяся нагрузка по замерам: ";
        public const string with_load = "; с расчётной нагрузкой ";
        public const string square_brackets_by_sensors = " кВт (по замерам).";
        public const string load_err_prefix = "Нагрузка: ";
        public const string not_found_paren = " кВА";
        /// <summary>
        /// This message and the next one start with a colon, so each is appended straight after a
        /// name.
        /// </summary>
        public const string load_not_defined = ": загрузка не определена — есть нагрузки без данных.";
        public const string tp_data_not_found = ": мощность трансформатора не задана.";
        /// <summary>
        /// A loading percent goes between this text and tr_nominal_suffix.
        /// </summary>
        public const string vs = " кВА; загрузка ";
        public const string tr_nominal_suffix = "% номинальной мощности";

        /// <summary>
        /// Ik1 value, then the point in parentheses, with an optional hot-state value after
        /// ik1_dop_up.
        /// </summary>
        public const string ik1_at = "Ik1 = ";
        public const string u0_at_point = " А (в точке ";
        public const string ik1_dop_up = "; в нагретом состоянии ";
        /// <summary>
        /// Followed by one or more of the three missing-item words that come next, then need_close.
        /// </summary>
        public const string need_specify_unz = "Задайте для УНЗ: ";
        public const string need_upusk = "уставку";
        public const string need_k = "коэффициент";
        public const string need_vyderzhka = "выдержку времени";
        public const string need_close = ".";
        public const string unz_source = "ПУЭ 1.7.79";
        /// <summary>
        /// Threshold text: a current, then the multiplier sign, then a factor, then the time after
        /// with_t.
        /// </summary>
        public const string upr = "Ik1 ≥ ";
        public const string mult_upusk = " × ";
        public const string with_t = " А, t = ";
        public const string and_not_more = " с не более ";

        public const string moment_check_kray = "Пуск: ";
        public const string moment_check_suffix = ".";
        public const string not_verified = "Не проверено.";
        public const string requires_electrical_calc = "Требуется расчёт пуска двигателя.";
        public const string requires_electrical_time_calc = "Требуется расчёт времени пуска.";
        public const string moment_source = "Проверка аппаратов по условию пуска";
        public const string moment_source_tng = "Проверка аппаратов по время-токовой характеристике";
        /// <summary>
        /// Starting current, then support_x, then the peak current after upr_out.
        /// </summary>
        public const string start_calc_from = "Iпуск = ";
        public const string support_x = " А; ";
        public const string upr_out = "; Iпик = ";
        public const string ish_nominal_equals = " + ";
        public const string check_with_motor = " (двигатель ";
        public const string motor_kw_close = " кВт)";
        public const string automat = "автомат";
        public const string avtomat = "авт";
        public const string avto = "ВА";
        public const string check_with_avtomat = ", автомат ";
        public const string check_angle_off = " А";
        /// <summary>
        /// Ratio of starting current to rated current; the two limits below are 2,0 for a heavy
        /// start and 2,5 otherwise.
        /// </summary>
        public const string ik1_with_support = "Iпуск / Iн = ";
        public const string lambda2_heavy_le = "Не более 2,0 (тяжёлый пуск).";
        public const string lambda2_n_le = "Не более 2,5.";
        /// <summary>
        /// A current value and a curve name follow, closed by curve_close.
        /// </summary>
        public const string upr_inst_kr = "Iпик < ";
        public const string for_ss = " А для характеристики ";
        public const string curve_close = ".";
        /// <summary>
        /// A current value follows and la_not_exceed closes it.
        /// </summary>
        public const string step_ot_za_tabelnym = "Iпик < Iмгн = ";
        public const string la_not_exceed = " А.";
        public const string calc_by_step = "Расчёт пикового тока";
        public const string enable_curve_upr_inst = "Задайте характеристику или ток мгновенного расцепления.";
        public const string start_time_check = "Время пуска: ";
        public const string start_time_source = "Проверка времени пуска";
    }

    /// <summary>Значения видов линии и способов расчёта участков.</summary>
    internal static class Consts
    {
        /// <summary>Вид расчёта: только до точки присоединения (ввод).</summary>
        public const string DirectService = "ввод";
        /// <summary>Способ участка: фаза + ноль.</summary>
        public const string ZSlashEM = NetworkCalculator.PhaseNeutral;
        /// <summary>Способ участка не определён (нет данных провода).</summary>
        public const string Unknown = "неизвестно";
    }

    /// <summary>Значения ячеек таблиц удельных нагрузок.</summary>
    internal static class Gost
    {
        /// <summary>Степень СП по умолчанию (строки таблицы 7.1).</summary>
        public const string EmptyStpCell = "prozrach";
    }

    /// <summary>Константы способов расчёта по СП.</summary>
    internal static class СптLib
    {
        /// <summary>Способ расчёта по СП (таблицы 7.1–7.5).</summary>
        public const string K_ФАЗА_НОЛЬ = LoadMethodMessages.Method7;
        /// <summary>Степень благоустройства по умолчанию (таблица 7.1).</summary>
        public const string K_НИЖЕ_СТЕПЕНИ8 = "prozrach";
    }

    /// <summary>Подпись потребителя для пояснений.</summary>
    internal static class RefLabel
    {
        /// <summary>
        /// Uses the consumer's own name when it is not empty; otherwise uses the kind name from
        /// ConsumerText.KindName when that is neither null nor empty; otherwise returns null.
        /// c.Name must not be null, because reading Length on null throws.
        /// </summary>
        public static string ItemFor(Consumer c) =>
            c.Name.Length > 0 ? c.Name : ConsumerText.KindName(c.Kind) is { Length: > 0 } k ? k : null;
    }
}
