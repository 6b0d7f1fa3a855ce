using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>The drawing a label scan reads (Commands.PolesAtNodes.cs diagnostic, CollectLabeledBlocks).</summary>
    private struct DatabaseSlot
    {
        public Database db;
    }

    /// <summary>The largest line turn (degrees) the support takes up; 0 when its drawing gives none.</summary>
    private static int AngleElimination(SupportInfo support) => support.MaxLineAngleDeg ?? 0;
}
