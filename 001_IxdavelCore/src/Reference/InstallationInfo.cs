using System.Collections.Generic;

namespace Ixdavel.Core.Reference
{
    /// <summary>Изделие с чертежом (монтаж на опоре, ввод, узел учёта): состав и смета на одно изделие.</summary>
    public sealed class InstallationInfo
    {
        /// <summary>Вид изделия: натяжное крепление (концевое).</summary>
        public const string KindDeadend = "deadend";
        /// <summary>Вид изделия: анкерное крепление.</summary>
        public const string KindStrain = "strain";
        /// <summary>Вид изделия: собственное устройство узла (заземляющая перемычка).</summary>
        public const string KindSelf = "перемычка";

        public string Key { get; set; } = "";
        /// <summary>Лист чертежа; 0 — без листа.</summary>
        public int Sheet { get; set; }
        public string Title { get; set; } = "";
        public string Kind { get; set; } = "";
        /// <summary>На чём устанавливается.</summary>
        public string InstalledOn { get; set; } = "";
        /// <summary>Условное обозначение на плане.</summary>
        public string Symbol { get; set; } = "";
        public string PageImage { get; set; } = "";
        public string Source { get; set; } = "";
        public string Note { get; set; } = "";
        public List<InstallationRow> Rows { get; } = new();
    }

    /// <summary>Строка состава изделия.</summary>
    public sealed class InstallationRow
    {
        /// <summary>Группа строк внутри изделия.</summary>
        public string Group { get; set; } = "";
        public string Pos { get; set; } = "";
        public string Designation { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>Количество на изделие; null — не задано числом.</summary>
        public double? Qty { get; set; }
        public string Unit { get; set; } = "";
        public double? MassKg { get; set; }
        public string Note { get; set; } = "";
        /// <summary>Поставщик (изготовитель).</summary>
        public string Supplier { get; set; } = "";
        /// <summary>Ключ сортировки в ведомости; десятки — группа.</summary>
        public int Rank { get; set; }
    }
}
