using System.Collections.Generic;

namespace Ixdavel.Core.Reference
{
    /// <summary>Climatic map.</summary>
    public sealed class ClimateMap
    {
        /// <summary>
        /// Defaults to empty, so a map without a key is not null-checked.
        /// </summary>
        public string Key { get; set; } = "";
        /// <summary>Map name on the button.</summary>
        public string Button { get; set; } = "";
        /// <summary>Appendix of the standard the map belongs to.</summary>
        public string Appendix { get; set; } = "";
        /// <summary>Map title as published.</summary>
        public string Title { get; set; } = "";
        /// <summary>Map legend.</summary>
        public List<string> Legend { get; } = new List<string>();
        public string UsedFor { get; set; } = "";
        /// <summary>Link to the map sheet.</summary>
        public string Url { get; set; } = "";
        /// <summary>Path of the map image.</summary>
        public string FilePath { get; set; } = "";
        public string Publisher { get; set; } = "";
    }
}
