/*
 * Checks two Commands helpers on small hand-built input: the depth computed for a support, and the
 * heading of the grounding report.
 */
using System.Collections.Generic;
using Ixdavel.Acad;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Faults of the command helpers, each shown on plain input.</summary>
[Collection(nameof(ConsoleCollection))]
public class SupportAndGroundingTests
{
    [Fact]
    public void SupportDepth_IsTheMarkFromThePostCodeLessTheEmbedment()
    {
        // The post code carries the 9.5 m mark and the embedment is 2000 mm, so the expected depth
        // is 9.5 − 2.0 = 7.5.
        var support = new SupportInfo { Post = "СВ 9.5-200", EmbedmentMm = 2000 };

        Assert.Equal(7.5, Commands.ComputeSupportDepth(support).Value, 9);
    }

    [Fact]
    public void GroundingReport_CountsThePolesLeftWithoutABaseAsPasses()
    {
        var decisions = new List<GroundDecision>
        {
            new() { Number = "1", Ground = true },
            new() { Number = "2", Ground = true },
            new() { Number = "3" },
            new() { Number = "4" },
        };

        var blocks = Commands.BuildGroundingReport(
            new List<(TpRecord, List<GroundDecision>)> { (new TpRecord { Name = "ТП-1" }, decisions) }, new List<string>());

        // Poles 1 and 2 (Ground true) count as 2 bases and poles 3 and 4 as 2 passes; the check
        // reads the second report block.
        Assert.Equal("ТП-1: баз 2, проходов 2 шт.", blocks[1].Heading);
    }
}
