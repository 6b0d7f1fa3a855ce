using System;
using System.Linq;

namespace Ixdavel.Acad;

public sealed partial class DocTable
{
    /// <summary>
    /// Width of the table as Tables lays it out, in paper millimetres: the column widths (20 for a
    /// column without one), at least <see cref="MinWidthMm"/>.
    /// </summary>
    public double PlacementWidth
    {
        get
        {
            int columns = Math.Max(1, Math.Max(Head.Length, Rows.Count == 0 ? 0 : Rows.Max(r => r.Length)));
            double width = Enumerable.Range(0, columns).Sum(c => c < Widths.Length && Widths[c] > 0 ? Widths[c] : 20);
            return Math.Max(width, MinWidthMm);
        }
    }

    /// <summary>
    /// Height of the table as Tables lays it out, in paper millimetres: 8 per row, counting the
    /// title and head rows.
    /// </summary>
    public double FitHeightUnits =>
        8.0 * Math.Max(1, (string.IsNullOrEmpty(Title) ? 0 : 1) + (Head.Length > 0 ? 1 : 0) + Rows.Count);
}
