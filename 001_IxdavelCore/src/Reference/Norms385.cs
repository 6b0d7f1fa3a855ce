using System;
using System.Text.RegularExpressions;
using Ixdavel.Core.Calc;

namespace Ixdavel.Core.Reference
{
    /// <summary>Ссылки на ТКП 385-2022 в текстах замечаний, норм и проверок.</summary>
    public static class Norms385
    {
        /// <summary>Заземление на концах линии.</summary>
        public const string GroundingAtEnd385_141 = "ТКП 385-2022 п. 14.1";

        /// <summary>Число кабелей в траншее больше допустимого: {0} — кабелей, {1} — предел.</summary>
        public const string Ev = "В траншее {0} кабелей, больше допустимых {1} (ТКП 385-2022).";

        /// <summary>Текст с единым написанием ссылок: без повторных пробелов и пробелов по краям.</summary>
        public static string L(string text) => text == null ? "" : Regex.Replace(text, @"[ \t]{2,}", " ").Trim();

        /// <summary>Перекрёстная ссылка, дописываемая к источнику.</summary>
        public static string CrossRef() => "; ТКП 385-2022 п. 14.3.1";

        /// <summary>Ориентировочное (справочное) замечание.</summary>
        public static bool Orientir(string text) =>
            text != null && text.IndexOf("ориентир", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>Первый непустой из двух вариантов.</summary>
        public static string Pick(string first, string second) => !string.IsNullOrEmpty(first) ? first : second ?? "";

        /// <summary>Единое написание текстов проверки.</summary>
        public static void Adjust(CheckLine check)
        {
            check.Name = L(check.Name);
            check.Limit = L(check.Limit);
            check.Source = L(check.Source);
        }
    }
}
