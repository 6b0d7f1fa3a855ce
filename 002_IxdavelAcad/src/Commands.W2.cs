using Autodesk.AutoCAD.DatabaseServices;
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
    }
}
