using System.Collections.Generic;

namespace Ixdavel.Core.Reference
{
    /// <summary>Data about a transformer from the catalog.</summary>
    /// <remarks>
    /// If the catalog has no value of a characteristic, the property keeps its default.
    /// </remarks>
    public sealed class TransformerInfo
    {
        /// <summary>
        /// Defaults to empty rather than null, as do the other text properties.
        /// </summary>
        public string Key { get; set; } = "";
        public string Series { get; set; } = "";
        public string Type { get; set; } = "";
        public string Connection { get; set; } = "";
        public double SnKva { get; set; }
        public double U1Kv { get; set; }
        public double U2Kv { get; set; }
        public double UkPercent { get; set; }
        /// <summary>
        /// Null when the catalog gives no load loss; unlike the non-nullable ratings, this is not
        /// read as zero.
        /// </summary>
        public double? PkW { get; set; }
        /// <summary>
        /// Null when the catalog gives no no-load loss, kept apart from a real zero.
        /// </summary>
        public double? P0W { get; set; }
        public bool Checked { get; set; }
        /// <summary>Temperature for which the catalog specifies PK.</summary>
        public double? PkRefTempC { get; set; }
        public string Insulation { get; set; } = "";
        public string Source { get; set; } = "";
        /// <summary>Execution suffix. Empty for the basic execution.</summary>
        public string Execution { get; set; } = "";
        public string Note { get; set; } = "";
        /// <summary>Transformer dimensions in millimetres.</summary>
        public Dictionary<string, double> Dims { get; } = new Dictionary<string, double>(System.StringComparer.Ordinal);
        public double? MassKg { get; set; }
        public double? OilMassKg { get; set; }
        /// <summary>Sheets of the catalog.</summary>
        public List<TransformerSheet> Sheets { get; } = new List<TransformerSheet>();
        /// <summary>The sheet showing the transformer.</summary>
        public TransformerSheet Picture { get; set; }
        /// <summary>
        /// Uses ordinal keys like Dims, so lookups must match key case exactly.
        /// </summary>
        public Dictionary<string, double> OnSheet { get; } = new Dictionary<string, double>(System.StringComparer.Ordinal);
    }

    /// <summary>One sheet of the transformer catalog.</summary>
    public sealed class TransformerSheet
    {
        public int Page { get; set; }
        /// <summary>Verbal definition of the sheet.</summary>
        public string What { get; set; } = "";
        /// <summary>Label in the table — transform ratio or accuracy class.</summary>
        public string Catalog { get; set; } = "";
        /// <summary>Characteristics of the table row.</summary>
        public double[] Row { get; set; }
    }
}
