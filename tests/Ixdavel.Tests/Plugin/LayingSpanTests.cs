using System.Linq;
using Ixdavel.Core.Kl;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Laying spans as the cable-line diagnostics resolve them.</summary>
public class LayingSpanTests
{
    // NZ_DIAG_P179 prints a piece's cable override from the resolved laying spans of its line
    // (the command itself stops here on the cable-line norms and its hidden file name).
    [Fact]
    public void Resolve_KeepsAHandSetCableCountOnItsOwnSpan()
    {
        var spans = LayingSpan.Resolve(20, new[]
        {
            new LayingSpan { FromM = 0, ToM = 10 },
            new LayingSpan { FromM = 10, ToM = 20, CablesOverride = 3 },
        });

        Assert.Equal(new int?[] { null, 3 }, spans.Select(s => s.CablesOverride));
    }
}
