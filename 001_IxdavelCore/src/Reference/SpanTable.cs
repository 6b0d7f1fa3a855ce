using System.Collections.Generic;

namespace Ixdavel.Core.Reference
{
    /// <summary>Сметная таблица пролётов: для числа цепей и конструкции (СИП или голый провод).</summary>
    public sealed class SpanTable
    {
        /// <summary>Номер (обозначение) таблицы.</summary>
        public string Table { get; set; } = "";
        public int Circuits { get; set; }
        /// <summary>Самонесущий изолированный провод.</summary>
        public bool BuiltUp { get; set; }
        public List<SpanRow> Rows { get; } = new();
    }

    /// <summary>Строка таблицы пролётов: сечения цепей по убыванию и пролёты по ветровому району.</summary>
    public sealed class SpanRow
    {
        public int[] Sections { get; set; } = System.Array.Empty<int>();
        /// <summary>
        /// Ветровой район → пролёты по гололёдным районам в порядке <see cref="ReferenceData.Regions"/>;
        /// null — пролёт не допускается.
        /// </summary>
        public Dictionary<string, double?[]> ByWind { get; } = new();
    }

    /// <summary>Найденный максимальный пролёт и откуда он взят.</summary>
    public sealed class SpanLookup
    {
        public double SpanM { get; set; }
        public string Source { get; set; } = "";
    }
}
