using Ixdavel.Core.Export;
using Xunit;

namespace Ixdavel.Tests;

public class XlsxSheetTests
{
    [Fact]
    public void HeightFor_CountsEachParagraphAndCapsAtSheetLimit()
    {
        // 20 characters a line at width 21: 30 characters take two lines, a second paragraph one more.
        Assert.Equal(3 * 10 * 1.3 + 4, XlsxSheet.HeightFor(new string('a', 30) + "\nb", 21), 6);
        Assert.Equal(409.5, XlsxSheet.HeightFor(new string('a', 5000), 21));
    }
}
