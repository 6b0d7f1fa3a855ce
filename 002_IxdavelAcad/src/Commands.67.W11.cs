using System;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad
{
    // Section edits of the diagnostic NZ_DIAG_P172 (Commands.67.cs). Each runs on the built
    // cross-section before it is inserted (see PlaceSectionOnLine): the "offset" is the slope
    // offset of the trench walls at the top (SlopeM, metres), with the matching wall angle.
    public partial class Commands
    {
        private static void SetSlopeOffset(TrenchSection section, double offsetM)
        {
            section.SlopeM = offsetM;
            section.SlopeDeg = offsetM > 0 && section.DepthMm > 0
                ? Math.Atan(offsetM * 1000.0 / section.DepthMm) * 180.0 / Math.PI : 0;
        }

        /// <summary>Vertical walls.</summary>
        private static void ApplyZeroOffset(TrenchSection section) => SetSlopeOffset(section, 0);

        /// <summary>Walls sloped 0.5 m at the top.</summary>
        private static void ApplyHalfOffset(TrenchSection section) => SetSlopeOffset(section, 0.5);

        /// <summary>Walls sloped 1 m at the top.</summary>
        private static void ApplyUnitOffset(TrenchSection section) => SetSlopeOffset(section, 1.0);

        /// <summary>A 0.5 m slope only where the section has a depth to slope from; a note otherwise.</summary>
        private static void ApplyHalfOffsetChecked(TrenchSection section)
        {
            if (section.DepthMm > 0) SetSlopeOffset(section, 0.5);
            else section.Warnings.Add("нет глубины для откоса");
        }

        /// <summary>A 0.5 m slope with the section's warnings cleared.</summary>
        private static void ApplyHalfOffsetAndClear(TrenchSection section)
        {
            SetSlopeOffset(section, 0.5);
            section.Warnings.Clear();
        }

        /// <summary>Vertical walls with the section's warnings cleared.</summary>
        private static void ApplyZeroOffsetAndClear(TrenchSection section)
        {
            SetSlopeOffset(section, 0);
            section.Warnings.Clear();
        }

        /// <summary>Vertical walls with the protection reset to the default slabs.</summary>
        private static void ApplyZeroOffsetAndReset(TrenchSection section)
        {
            SetSlopeOffset(section, 0);
            section.Protection = NarRules.ProtectionChoice.Tile;
        }
    }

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
