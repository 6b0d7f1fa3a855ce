using System.Collections.Generic;

namespace Ixdavel.Core.Reference
{
    /// <summary>Таблица стрел провисания (приложение 11) для сечения и района по гололёду.</summary>
    public sealed class SagTable
    {
        public int Table { get; set; }
        public int Sheet { get; set; }
        public int Section { get; set; }
        public string IceRegion { get; set; } = "";
        /// <summary>Провод без нулевой жилы.</summary>
        public bool SingleCircuit { get; set; }
        /// <summary>Температуры столбцов стрел, °C.</summary>
        public double[] TemperaturesC { get; set; } = System.Array.Empty<double>();
        /// <summary>Строки по длине пролёта X, м: стрелы по температурам Z, м, и стрела при гололёде F, м.</summary>
        public List<(double X, double[] Z, double? F)> Rows { get; } = new();
        public List<string> Flags { get; } = new();
    }

    /// <summary>Результат поиска стрелы провеса: стрелы по температурам или причина, почему их нет.</summary>
    public sealed class SagLookup
    {
        public SagTable? Table { get; set; }
        public string Source { get; set; } = "";
        /// <summary>Стрелы по температурам таблицы, м; null — не найдены (см. <see cref="Reason"/>).</summary>
        public double[]? SagM { get; set; }
        /// <summary>Стрела при гололёде, м.</summary>
        public double? IceM { get; set; }
        public string Reason { get; set; } = "";
    }
}
