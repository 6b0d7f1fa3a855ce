using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Kl;

/// <summary>
/// Sechenie vykhodnogo kabelya po secheniyu SIP iz ryada secheniy marki kabelya.
/// </summary>
public static class ExitCable
{
    /// <summary>Ryad secheniy marki ot 16 do 240 mm2, bez povtorov, po vozrastaniyu.</summary>
    public static List<int> Series(CableMark? mark)
        => mark?.Sizes.Select(s => s.SectionMm2).Where(s => s is >= 16 and <= 240).Distinct().OrderBy(s => s).ToList()
           ?? [];

    /// <summary>Pervoe sechenie ryada ne men'she SIP (pri <paramref name="stepUp"/> - strogo bol'she); esli takogo net - naibol'shee v ryadu.</summary>
    public static int Section(int sip, IReadOnlyList<int> series, bool stepUp)
    {
        if (series.Count == 0) return sip; // ryad pust - sechenie SIP kak est'
        var options = series.Where(s => stepUp ? s > sip : s >= sip).OrderBy(s => s).ToList();
        // If no section reaches the SIP one, the largest in the series is used: SIP 300, series up
        // to 240 gives 240.
        return options.Count > 0 ? options[0] : series.Max();
    }

    public static bool Thinner(int cableSection, int sipSection)
        => cableSection > 0 && sipSection > 0 && cableSection < sipSection;
}
