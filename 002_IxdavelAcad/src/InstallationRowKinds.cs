using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>Kind and measured length of an installation row, read from the row itself.</summary>
internal static class InstallationRowKinds
{
    extension(InstallationRow row)
    {
        /// <summary>The row's kind is its group within the item.</summary>
        public string Kind => row.Group;
        /// <summary>Measured length of the row: its quantity (0 when not given as a number).</summary>
        public double MeasureLength => row.Qty ?? 0;
    }
}
