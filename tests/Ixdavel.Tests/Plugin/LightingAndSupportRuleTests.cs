using Ixdavel.Acad;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Reference;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>
/// Road lighting and the support choice. The commands
/// themselves need the reference catalogues (App.Reference), which are not here, so the tests go
/// through the core rules the lines rest on.
/// </summary>
public class LightingAndSupportRuleTests
{
    [Fact]
    public void RoadLighting_OnlyTheLampOfAnOwnPoleLightsTheRoadway()
    {
        Assert.True(new LampPlace().Illuminates);
        Assert.False(new LampPlace { Source = EnOut.SourceEo }.Illuminates);
    }

    [Fact]
    public void SupportChoice_TakesVibratedPostsAsReinforcedConcrete()
    {
        Assert.Equal("ж/б", new SupportInfo { PostCode = "СВ95-3", Post = "стойка" }.Material);
        Assert.Equal("стойка", new SupportInfo { PostCode = "Д", Post = "стойка" }.Material);
    }
}
