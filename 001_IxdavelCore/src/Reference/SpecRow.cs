namespace Ixdavel.Core.Reference
{
    /// <summary>Строка спецификации опоры из каталога.</summary>
    public sealed class SpecRow
    {
        public int? Pos { get; set; }
        public string Designation { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>Ключ комплектующего изделия.</summary>
        public string ItemKey { get; set; } = "";
        /// <summary>Количество как в каталоге, например «2 [1]».</summary>
        public string QtyText { get; set; } = "";
        public double? Qty { get; set; }
        /// <summary>Количество в скобках — для опор с освещением.</summary>
        public double? QtyInBrackets { get; set; }
        public string Unit { get; set; } = "";
        public string MassText { get; set; } = "";
        public string Note { get; set; } = "";
        /// <summary>Строка имеет отдельные количества для опоры без разрыва.</summary>
        public bool HasNoBreak { get; set; }
        public double? NoBreakQty { get; set; }
        public double? NoBreakQtyInBrackets { get; set; }
    }
}
