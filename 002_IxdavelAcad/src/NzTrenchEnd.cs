using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad
{
    /// <summary>Ends of entry ground lines (NZ_DIAG_P173).</summary>
    internal static class NzTrenchEnd
    {
        /// <summary>A ground line (GroundGrips) linked to a distribution board.</summary>
        internal static bool IsEntryEnd(Polyline pl)
        {
            if (!GroundGrips.IsGroundPolyline(pl)) return false;
            using var tr = pl.Database.TransactionManager.StartOpenCloseTransaction();
            var link = NzStore.ReadLink(tr, pl);
            bool board = !link.IsNull && DistributionBoard.Read(tr, link) != null;
            tr.Commit();
            return board;
        }
    }
}
