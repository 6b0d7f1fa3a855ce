using System;

namespace Ixdavel.Acad;

/// <summary>Kinds of remarks the scenario self-check tells apart; Other for every remaining one.</summary>
public enum RemarkKind
{
    Other,
    BadPlanBlock,
    ThreeFrameDome,
    ShapedRowExempt,
    CoveredRowAmbiguous,
}

internal static class RemarkKinds
{
    extension(Remark remark)
    {
        /// <summary>
        /// The kind of a remark by the marker its text carries (Protocol builds remarks from text
        /// only); a marker that reads empty marks nothing.
        /// </summary>
        public RemarkKind Kind =>
            Has(remark.Text, RemarkMarkers.BadPlanBlock) ? RemarkKind.BadPlanBlock
            : Has(remark.Text, RemarkMarkers.ThreeFrameDome) ? RemarkKind.ThreeFrameDome
            : Has(remark.Text, RemarkMarkers.ShapedRowExempt) ? RemarkKind.ShapedRowExempt
            : Has(remark.Text, RemarkMarkers.CoveredRowAmbiguous) ? RemarkKind.CoveredRowAmbiguous
            : RemarkKind.Other;
    }

    static bool Has(string text, string marker) =>
        marker.Length > 0 && (text ?? "").Contains(marker, StringComparison.Ordinal);
}
