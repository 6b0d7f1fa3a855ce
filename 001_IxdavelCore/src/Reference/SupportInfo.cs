using System.Collections.Generic;

namespace Ixdavel.Core.Reference
{
    /// <summary>Опора из каталога: марка, тип, стойка, данные чертежа и примечания, варианты спецификации.</summary>
    public sealed class SupportInfo
    {
        /// <summary>Марка опоры (ключ справочника).</summary>
        public string Mark { get; set; } = "";
        public string Title { get; set; } = "";
        /// <summary>Лист каталога.</summary>
        public int Sheet { get; set; }
        /// <summary>Изображение страницы каталога.</summary>
        public string PageImage { get; set; } = "";
        /// <summary>Код типа опоры (промежуточная, анкерная, угловая …).</summary>
        public string TypeCode { get; set; } = "";
        public string TypeName { get; set; } = "";
        /// <summary>Число цепей.</summary>
        public int Circuits { get; set; }
        /// <summary>Код стойки и её название.</summary>
        public string PostCode { get; set; } = "";
        public string Post { get; set; } = "";
        /// <summary>
        /// Дополнительное исполнение; null у основной опоры.
        /// </summary>
        public string? Extra { get; set; }

        // Данные чертежа опоры; null, если чертёж их не даёт.
        public int? WireHeightMm { get; set; }
        public int? EmbedmentMm { get; set; }
        public int? MaxLineAngleDeg { get; set; }
        public int? MaxBranchDeviationDeg { get; set; }
        /// <summary>Установка подкоса и её описание.</summary>
        public string StrutPlacement { get; set; } = "";
        public string StrutPlacementText { get; set; } = "";
        /// <summary>Расстояние от стойки до подкоса по низу, мм.</summary>
        public int? StrutBaseMm { get; set; }

        // Примечания к опоре.
        public List<string> Notes { get; } = new();
        public bool CrampedConditionsOnly { get; set; }
        public bool ConcretingRequired { get; set; }
        /// <summary>Правило смены сечения на опоре; null — не задано.</summary>
        public string? SectionChange { get; set; }
        public bool NoBreakAllowed { get; set; }

        /// <summary>Варианты спецификации опоры.</summary>
        public List<SpecVariant> Variants { get; } = new();

        /// <summary>Источник: лист каталога опор.</summary>
        public string Source => Sheet > 0 ? "лист " + Sheet : "";

        /// <summary>Материал стойки: «ж/б» у вибрированных железобетонных стоек (коды «СВ…»), иначе название стойки.</summary>
        public string Material => PostCode.StartsWith("СВ", System.StringComparison.OrdinalIgnoreCase) ? "ж/б" : Post;
    }

    /// <summary>Вариант спецификации опоры: строки состава.</summary>
    public sealed class SpecVariant
    {
        /// <summary>Название варианта; null у единственного варианта.</summary>
        public string? Name { get; set; }
        public List<SpecRow> Rows { get; } = new();
    }
}
