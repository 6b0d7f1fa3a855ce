/*
 * Holds the string keys under which an RU configuration is stored in a drawing's property
 * dictionary, along with the ATS captions of the scheme. Most keys are compile-time joins of
 * Prefix with a name. Per-object keys are dotted stems that take an index and one of the suffixes
 * listed here. The source-ID prefixes and the Texts format strings complete the set.
 */
namespace Ixdavel.Core.Scheme
{
    /// <summary>Ключи записи конфигурации РУ в словарь свойств чертежа.</summary>
    public sealed partial class RuConfig
    {
        /// <summary>Значение включённого признака.</summary>
        private const string set = "1";

        /// <summary>Все ключи конфигурации начинаются с <see cref="Prefix"/>.</summary>
        private const string RuPrefix = Prefix;
        /// <summary>
        /// Unlike the keys around it, this one is the bare word with no Prefix in front, so it is
        /// stored under exactly "sections".
        /// </summary>
        private const string CfSections = "sections";
        private const string CfAts = Prefix + "ats";
        private const string CfFeeders = Prefix + "feeders_withdrawable";
        private const string CfSheetFormat = Prefix + "sheet_format";
        private const string CfBusA = Prefix + "bus_a";
        /// <summary>
        /// Ends in a dot, so it serves as a stem that more text is appended to rather than as a
        /// complete key.
        /// </summary>
        private const string CfPanelLinesPrefix = Prefix + "panel_lines.";

        private const string NameBusMaterial = "bus_material";
        private const string NameConductors = "conductors";
        private const string NameSegregation = "segregation";
        private const string NameMeteringScheme = "metering_scheme";
        private const string NameShn = "shn";
        private const string NameTelemechanics = "telemechanics";
        private const string NamePanelType = "panel_type";
        /// <summary>
        /// RuPrefix equals Prefix, so CfBusMaterial is Prefix + "bus_material", the same form as
        /// CfAts; the Name constants keep the bare word available without the prefix.
        /// </summary>
        private const string CfBusMaterial = RuPrefix + NameBusMaterial;
        private const string CfConductors = RuPrefix + NameConductors;
        private const string CfSegregation = RuPrefix + NameSegregation;
        private const string CfMeteringScheme = RuPrefix + NameMeteringScheme;
        private const string CfShn = RuPrefix + NameShn;
        private const string CfTelemechanics = RuPrefix + NameTelemechanics;
        private const string CfPanelType = RuPrefix + NamePanelType;

        /// <summary>Вводы: «ru.inp.N.…», секционные: «ru.cou.N.…», резерв по секции: «ru.re.S.…», листы: «ru.sh.…».</summary>
        private const string InpPrefix = Prefix + "inp.";
        private const string CouPrefix = Prefix + "cou.";
        private const string RePrefix = Prefix + "re.";
        private const string SheetPrefix = Prefix + "sh.";

        /// <summary>
        /// Suffixes close a dotted stem such as InpPrefix + N + "."; CfSuffixApparatus alone ends
        /// in a dot, so it opens a further level instead of ending the key.
        /// </summary>
        private const string CfSuffixId = "id";
        private const string CfSuffixKind = "kind";
        private const string CfSuffixDesignation = "designation";
        private const string CfSuffixSection = "section";
        private const string CfSuffixSn = "sn";
        private const string CfSuffixApparatus = "app.";
        private const string CfSuffixCtRatio = "ct_ratio";
        private const string CfSuffixCtClass = "ct_class";
        private const string CfSuffixMeterType = "meter_type";
        private const string CfSuffixMeterAmmeter = "ammeter";
        private const string CfSuffixMeterVoltmeter = "voltmeter";
        private const string CfSuffixMeterDigital = "digital";
        private const string CfSuffixRkn = "rkn";
        private const string CfSuffixSectionA = "section_a";
        private const string CfSuffixSectionB = "section_b";
        private const string CfSuffixCount = "count";
        private const string CfSuffixDeviceType = "type";
        private const string CfSuffixWithdrawable = "withdrawable";
        private const string CfSuffixMotorDrive = "motor_drive";
        private const string CfSuffixElectronic = "electronic";

        /// <summary>Ид. источников: трансформаторы «T1», «T2», генераторы «G1» …</summary>
        private const string TransformerPrefix = "T";
        /// <summary>
        /// Both ID prefixes are Latin letters, while TransformerDesignationPrefix holds a Cyrillic
        /// Т that looks the same but is a different character, so "T1" and "Т1" are unequal
        /// strings.
        /// </summary>
        private const string GeneratorPrefix = "G";
        /// <summary>Обозначение трансформатора на схеме: «Т1», «Т2».</summary>
        private const string TransformerDesignationPrefix = "Т";
    }

    /// <summary>Тексты схемы РУ.</summary>
    internal sealed class Texts
    {
        /// <summary>
        /// Created once when the type initializes; every property returns a constant literal, so
        /// the shared instance carries no state.
        /// </summary>
        public static Texts Current { get; } = new Texts();

        /// <summary>{0} — вариант «вводы х секционные», {1} — вводов, {2} — секционных.</summary>
        public string ScnAtsEnabled => "АВР: схема {0} ({1} ввод., {2} секц.)";
        /// <summary>
        /// Has no placeholders, unlike ScnAtsEnabled, where string.Format(ScnAtsEnabled, "2х1", 2,
        /// 1) yields "АВР: схема 2х1 (2 ввод., 1 секц.)".
        /// </summary>
        public string ScnAtsDisabled => "АВР нет";
    }
}
