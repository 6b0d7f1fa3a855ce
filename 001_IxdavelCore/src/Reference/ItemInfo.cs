using System.Collections.Generic;

namespace Ixdavel.Core.Reference
{
    /// <summary>Комплектующее изделие: масса, способ крепления и диапазон сечений.</summary>
    public sealed class ItemInfo
    {
        public string Key { get; set; } = "";
        public double? MassKg { get; set; }
        public string? MassSource { get; set; }
        /// <summary>Способ крепления; пусто — не задан.</summary>
        public string Fixing { get; set; } = "";
        /// <summary>Сечения провода, на которые рассчитано изделие, мм²; null — без ограничения.</summary>
        public int? SectionFromMm2 { get; set; }
        public int? SectionToMm2 { get; set; }
        public string SectionSource { get; set; } = "";
        /// <summary>Годится и для крепления на стойке.</summary>
        public bool AlsoSupport { get; set; }
        public List<string> Names { get; } = new();

        /// <summary>Подходит ли изделие к сечению: границы включаются, отсутствующая граница не ограничивает.</summary>
        public bool FitsSection(int mm2) =>
            (SectionFromMm2 is not int from || mm2 >= from) && (SectionToMm2 is not int to || mm2 <= to);
    }
}
