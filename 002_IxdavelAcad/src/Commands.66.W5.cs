using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>The drawing a label scan reads (Commands.66.cs diagnostic, CollectLabeledBlocks).</summary>
    private struct DatabaseSlot
    {
        public Database db;
    }
}
