/*
 * Collects fixed strings for reading and labelling a KTP sheet: conductor-system fragments, the
 * beginnings of fuse-switch types, switch ratings, and meter marks paired with their captions.
 * Core and Cyrillic are nested static classes that hold only constants. Several of these constants
 * alias KtpColumn and KtpGraphics values, so changing those values changes these too.
 */
namespace Ixdavel.Core.Scheme
{
    /// <summary>Значения и обозначения листа КТП.</summary>
    internal static class Semantics
    {
        /// <summary>
        /// Fuse holds a stem without its ending, so it occurs inside every case form of the word,
        /// such as предохранителя or предохранителем.
        /// </summary>
        internal static class Core
        {
            /// <summary>Пустое значение.</summary>
            public const string E = "";
            /// <summary>Вид колонки по умолчанию — отходящая линия.</summary>
            public const string EA = KtpColumn.Line;
            /// <summary>Слово «предохранитель» в типе аппарата.</summary>
            public const string Fuse = "предохранител";
        }

        internal static class Cyrillic
        {
            // Системы проводников и выводимые проводники.
            /// <summary>Часть «-S» в записи системы, снимаемая перед сравнением.</summary>
            public const string S = "-S";
            /// <summary>
            /// Although the class is named Cyrillic, these system and conductor values use Latin
            /// letters. S2 "PE" is a prefix of s3 "PEN", and f "TN" is a prefix of s "TN-C", so a
            /// prefix test with the shorter value also accepts the longer one.
            /// </summary>
            public const string s = "TN-C";
            public const string f = "TN";
            public const string s3 = "PEN";
            public const string n3 = "N";
            public const string S2 = "PE";

            // Начала типов выключателей-разъединителей с предохранителями.
            public const string vpn = "ВПН";
            /// <summary>
            /// vpn "ВПН" is a prefix of vpn2 and Vpn2, so a type-beginning test with vpn alone also
            /// accepts ВПНУ and ВПН-2.
            /// </summary>
            public const string vpn2 = "ВПНУ";
            public const string Vpn2 = "ВПН-2";
            public const string VPN = "ВРП";
            public const string VPN2 = "РПС";

            public const string u400V = "0,4 кВ";

            // Номиналы выключателя нагрузки со своими обозначениями.
            public const string x630 = "630";
            public const string x1000 = "1000";
            public const string x1600 = "1600";

            // Метки КИП и их подписи.
            public const string SymAmmeter = KtpGraphics.MeterA;
            /// <summary>
            /// Each Sym constant aliases a KtpGraphics value, and each Title below pairs with the
            /// Sym of the same suffix, for example SymCtDigital with TitleCtDigital.
            /// </summary>
            public const string SymAmmeterVoltmeter = KtpGraphics.MeterAv;
            public const string SymCt = KtpGraphics.MeterU;
            public const string SymCtAmmeter = KtpGraphics.MeterUa;
            public const string SymCtAmmeterVoltmeter = KtpGraphics.MeterUav;
            public const string SymDigital = KtpGraphics.MeterC;
            public const string SymCtDigital = KtpGraphics.MeterUc;
            public const string TitleAmmeter = "Амперметр";
            public const string TitleAmmeterVoltmeter = "Амперметр и вольтметр";
            public const string TitleCt = "Трансформаторы тока";
            public const string TitleCtAmmeter = "Трансформаторы тока, амперметр";
            public const string TitleCtAmmeterVoltmeter = "Трансформаторы тока, амперметр и вольтметр";
            public const string TitleDigital = "Цифровой измерительный прибор";
            public const string TitleCtDigital = "Трансформаторы тока, цифровой измерительный прибор";
        }
    }
}
