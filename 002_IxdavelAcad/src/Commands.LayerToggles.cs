using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>A number in the plug-in's default format (the frame dump of Commands.ClearanceAndProximity.cs).</summary>
        internal static string FormatNumber(double value) => App.Num(value);

        // Bodies of the layer toggles of Commands.ClearanceAndProximity.cs: each switches its layer through
        // ReportLayerState (Commands.ProximityContours.cs) and reports the new state.

        /// <summary>NZ_SBLIZHENIYA_SKRYT: the proximity marks layer.</summary>
        private void AddTrenchSummaryRow() =>
            ReportLayerState(GeoScan.MarkLayer, LayerToggleTexts.ProximityHeading, LayerToggleTexts.ProximityMissing, LayerToggleTexts.ProximityBlock);

        /// <summary>NZ_KROMKI_SKRYT: the kerbs layer.</summary>
        private void AddCableSummaryRow() =>
            ReportLayerState(StringTable.KerbLayerName(), LayerToggleTexts.KerbsHeading, LayerToggleTexts.KerbsMissing, LayerToggleTexts.KerbsBlock);

        /// <summary>NZ_ZAMKI_SKRYT: the lock marks layer.</summary>
        private void AddDuctSummaryRow() =>
            ReportLayerState(StringTable.LockLayerName(), LayerToggleTexts.LocksHeading, LayerToggleTexts.LocksMissing, LayerToggleTexts.LocksBlock);
    }

    /// <summary>Texts of the three layer toggles (hidden; no text stands in: they read as empty).</summary>
    public static class LayerToggleTexts
    {
        public static string ProximityHeading => string.Empty;
        public static string ProximityMissing => string.Empty;
        public static string ProximityBlock => string.Empty;
        public static string KerbsHeading => string.Empty;
        public static string KerbsMissing => string.Empty;
        public static string KerbsBlock => string.Empty;
        public static string LocksHeading => string.Empty;
        public static string LocksMissing => string.Empty;
        public static string LocksBlock => string.Empty;
    }
}
