using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Globalization;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The load table of the test substation and the index of its anchor row (-1 when missing);
    /// GetNeighborRowText reads the rows around it.
    /// </summary>
    private struct NeighborRows
    {
        public Ui.Dialogs.ReportBlock t;
        public int k;
    }

    /// <summary>The test substation inserted by RunSubstationReport.</summary>
    private sealed class ReportState3
    {
        public ObjectId TransformerId;

        /// <summary>A calculated substation is the test one when its id is the inserted block's handle.</summary>
        internal bool IsTransformer(SubstationResult my) => my.Id == CableLayout.HandleOf(TransformerId);

        internal bool IsTransformerById(SubstationResult my) => my.Id == CableLayout.HandleOf(TransformerId);
    }

    /// <summary>The drawing and settings of the trench-span diagnostic (ExportSpanReport).</summary>
    private struct DbSettingsState
    {
        public Database db;
        public ProjectSettings s;
    }

    /// <summary>A field of a property-card row (Props.Row); null when the row lacks it.</summary>
    internal static object GetDictionaryValue(Dictionary<string, object> row, string key) =>
        row != null && row.TryGetValue(key, out object value) ? value : null;

    /// <summary>The editor kind of a property-card row (the key Props.Row stores the editor under).</summary>
    internal static string DescribeChunkState(Dictionary<string, object> row) =>
        GetDictionaryValue(row, global::App.Text.StringTable.Nw()) as string ?? "";
}
