using System;

namespace Ixdavel.Acad;

public partial class Commands
{
    // A segment of a lighting line holds a pole when the pole is at one of its ends.
    private static bool SegmentHolds(PoleLayout.Segment s, EnPoleRecord pole) =>
        pole != null && (s.From?.Id == pole.Id || s.To?.Id == pole.Id);

    // A value with a fixed number of decimals, as the documents print it (2 gives "0.00").
    private static string FormatFixed(double v, int decimals) =>
        App.Num(v, decimals > 0 ? "0." + new string('0', decimals) : "0");

    // A value in the given culture's number format.
    private static string FormatFixed(double v, IFormatProvider culture) => v.ToString(culture);
}
