using System.Collections.Generic;
using Ixdavel.Core.Loads;

namespace Ixdavel.Core.Calc
{
    /// <summary>Вид элемента распределения нагрузки многоцепной линии по цепям.</summary>
    public enum SplitKind
    {
        /// <summary>Потребитель у опоры.</summary>
        Consumer,
        /// <summary>Здание со своим щитом.</summary>
        Building,
        /// <summary>Ответвление, питаемое от опоры.</summary>
        Unmanaged,
        /// <summary>Светильники.</summary>
        Lighting,
    }

    /// <summary>Элемент распределения: что подключено к опоре, на какой цепи и с какой нагрузкой.</summary>
    public sealed class SplitItem
    {
        public string Key { get; set; } = "";
        public SplitKind Kind { get; set; }
        public string PoleId { get; set; } = "";
        public string PoleNumber { get; set; } = "";
        /// <summary>Порядковый номер опоры по линии; −1 — вся линия.</summary>
        public int PoleIndex { get; set; }
        /// <summary>Цепь, к которой элемент подключён сейчас, и записанная у объекта.</summary>
        public int Circuit { get; set; }
        public int Recorded { get; set; }
        public string Title { get; set; } = "";
        /// <summary>Узлы расчёта, с которых начинается элемент (его нагрузка — всё ниже них).</summary>
        public List<string> Roots { get; } = new List<string>();
        /// <summary>Собственные потребители элемента: (узел, потребитель).</summary>
        public List<(string NodeId, Consumer Consumer)> Consumers { get; } = new List<(string NodeId, Consumer Consumer)>();
    }
}
