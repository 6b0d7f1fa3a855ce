using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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

    /// <summary>
    /// The dig volume of every trench segment of the drawing's cable plan, in m³; read in its own
    /// transaction so it sees what the enclosing transactions have done so far.
    /// </summary>
    private static double SumTrenchLength(ref DbSettingsState state)
    {
        using var tr = state.db.TransactionManager.StartOpenCloseTransaction();
        return CableLayout.Plan(state.db, tr, state.s).Segments.Sum(DelegateCache.Instance.GetDigM3);
    }

    /// <summary>A field of a property-card row (Props.Row) as text; a missing or empty field reads as "".</summary>
    internal static string GetDictionaryValue(Dictionary<string, object> row, string key) =>
        row != null && row.TryGetValue(key, out object value) ? value?.ToString() ?? "" : "";

    /// <summary>The editor kind of a property-card row (the key Props.Row stores the editor under).</summary>
    internal static string DescribeChunkState(Dictionary<string, object> row) =>
        GetDictionaryValue(row, global::App.Text.StringTable.Nw());
}
