/*
 * Holds only string constants for the load calculation: the names of the two calculation methods,
 * .NET numeric format strings, and text pieces for the calculation steps and problem messages.
 * Most pieces are fragments, not sentences. Their leading and trailing spaces, quotes, brackets
 * and units are part of the values, so whoever joins them adds no separators. Names containing Fmt
 * are composite format strings with numbered placeholders.
 */
namespace Ixdavel.Core.Loads
{
    /// <summary>Способы расчёта нагрузок, форматы чисел и тексты шагов расчёта нагрузок.</summary>
    public static class LoadMethodMessages
    {
        /// <summary>Способ расчёта: по СП 256.1325800 (таблицы 7.1–7.5).</summary>
        public const string Method7 = "СП 256.1325800";
        /// <summary>Способ расчёта: по СТП (приложение А, таблицы А.1, А.4, 5.2).</summary>
        public const string MethodP30 = "СТП";

        public const string Empty = "";
        /// <summary>
        /// Custom numeric format that shows at most two decimals and drops trailing zeros: 1.50
        /// gives "1.5" and 3.0 gives "3". The decimal separator comes from the culture used when
        /// formatting.
        /// </summary>
        public const string KvoDigits2 = "0.##";
        /// <summary>
        /// The same as above, but with up to three decimals; the next constant allows four.
        /// </summary>
        public const string KvoDigits3 = "0.###";
        public const string KvoDigits4 = "0.####";
        /// <summary>
        /// Rounds to a whole number with no decimals, so 12.6 gives "13".
        /// </summary>
        public const string KvoDigitsWatts = "0";

        public const string KvoTransformerNoControlLoad = "мощность не задана";
        public const string KvoTransformerNoCosPhiData = "cos φ не задан";
        public const string KvoTransformerListSeparator = ", ";
        public const string KvoTransformerLightingCosStepPrefix = "Наружное освещение: cos φ = ";
        public const string KvoTransformerLightingCosStepSuffix = " — Cosφ n/s.";
        /// <summary>
        /// Two placeholders joined by one space.
        /// </summary>
        public const string KvoOutdoorCountFmt = "{0} {1}";
        public const string KvoOutdoorPowerPrefix = " (по ";
        public const string KvoClosingParen = " Вт)";
        /// <summary>
        /// Three placeholders; the third is shown in parentheses after the first two.
        /// </summary>
        public const string KvoOutdoorMissingPowerStepFmt = "Наружное освещение: {0} {1} не учтены ({2}).";
        public const string KvoProblemUnknownCalcMethod = "Не задан способ расчёта нагрузок.";
        public const string KvoProblemNoPowerOrCosSkipped = ": нет мощности или cos φ — не учтён.";
        public const string KvoSingleCosStepMid = ": cos φ = ";
        public const string KvoSingleCosStepEnd = " — Cosφ n/s.";
        /// <summary>
        /// Begins with " × ", so it is appended after existing text; {0} is the count.
        /// </summary>
        public const string KvoCountPartSuffix = " × {0}";

        public const string KvoLoadFromMaxRow = ": ";
        public const string KvoCoAddLabelFmt = "совмещение однородных нагрузок, n = {0}";
        public const string KvoHouseEveningSummaryPrefix = "Вечерний максимум";
        public const string KvoHouseDaySummaryPrefix = "Дневной максимум";
        public const string KvoHouseSummaryCoAddPre = " (";
        public const string KvoHouseSummaryCoEveningTerm = "вечер";
        public const string KvoHouseSummaryCoDayTerm = "день";
        public const string KvoHouseSummaryCoAdd = "): ";
        /// <summary>
        /// Four placeholders. For example, the arguments ("x", 3, "a + b", 12.5) format to "x (n =
        /// 3) × (a + b) = 12.5 кВт.".
        /// </summary>
        public const string KvoCoAddProductFmt = "{0} (n = {1}) × ({2}) = {3} кВт.";
        public const string KvoProductMemberSeparator = " + ";
        public const string KvoFormulaHouseAdd = "Рр = ";
        public const string KvoCoAddFormulaPre = " × (";
        public const string KvoCoAddFormulaMid = ") = ";
        public const string KvoCoefClosingCaps = " кВт";
        public const string KvoParticipationPctShopTable = "задан у потребителя";
        public const string KvoPublicParticipationKvoPrefix = "по максимуму ";
        public const string KvoParticipationRow = " кВт, строка ";
        public const string KvoParticipationClosing = "";
        public const string KvoParticipationDefaultLabel = "коэффициент участия в максимуме";
        /// <summary>
        /// This prefix, the mid piece and the closing quote fit around two names: Prefix + A + Mid
        /// + B + QuoteClose reads "нет коэффициента для «A» и «B»".
        /// </summary>
        public const string KvoSummaryNodeColMissingKPrefix = "нет коэффициента для «";
        public const string KvoSummaryNodeColMissingKMid = "» и «";
        public const string KvoQuoteClose = "»";
        public const string KvoEmNotePrefix = "Щит «";
        public const string KvoNoteSeparator = "; ";
        public const string KvoEmNoteMid = ": коэффициент — ";
        public const string KvoSeal = ".";
        public const string KvoHousesLabel = "Жилые дома";
        public const string KvoRowPrefix = "Строка «";
        public const string KvoRowsWord = " ";
        public const string KvoMissingKSuffix = " кВт";
        /// <summary>
        /// Pairs with the suffix below, which wraps the item between them and closes with " —
        /// нагрузка не учтена.".
        /// </summary>
        public const string KvoProblemMissingKPrefix = "Нет коэффициента участия в максимуме: ";
        public const string KvoProblemMissingKSuffix = " — нагрузка не учтена.";
        public const string KvoTimesSymbol = " × ";
        public const string KvoParenFragmentMid = " (";
        public const string KvoParenFragmentClose = ")";
        public const string KvoParticipationListIntro = "Коэффициенты участия в максимуме — по таблице справочника.";
        public const string KvoHouseSummaryFromPre = ": ";
        public const string KvoLoadSummaryTermDesc = " = ";
        public const string KvoSealForKvoCoef = " кВт.";
        public const string KvoParticipationOutdoor1stStepPrefix = "Наружное освещение: ";
        public const string KvoParticipationOutdoor1stStepThen = " кВт; вечерний максимум ";
        public const string KvoParticipationOutdoor1stStepTail = " кВт.";
        /// <summary>
        /// Three Russian noun forms for a count. The first is for counts ending in 1 except 11, the
        /// second for endings 2–4 except 12–14, and the third for all other counts.
        /// </summary>
        public const string KvoHousesCountForm1 = "светильник";
        public const string KvoHousesCountForm234 = "светильника";
        public const string KvoHousesCountForm5 = "светильников";
    }
}
