using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

// The leader-block step of the locked-layers diagnostic (Commands.LockedLayersDiag.cs, NZ_DIAG_LOCKED).
public partial class Commands
{
    /// <summary>Ensures the leader block; true when the drawing has it afterwards.</summary>
    private static bool EnsureLeaderBlock(Database db)
    {
        Labels.EnsureBlock(db);
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        return Labels.BlockAvailable(db, tr);
    }
}
