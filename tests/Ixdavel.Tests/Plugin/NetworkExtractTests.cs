/*
 * Runs the NZ_DIAG_P118 diagnostic and checks that it writes extract.txt in the temp folder,
 * starting with "PROJECT|". The old file is deleted first, so a file left over from an earlier run
 * cannot make the test pass.
 */
using System.IO;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>Diagnostics that write the network extract.</summary>
[Collection(nameof(ConsoleCollection))]
public class NetworkExtractTests
{
    [Fact]
    public void DiagP118_WritesTheNetworkExtractBesideTheDrawing()
    {
        var path = Path.Combine(Path.GetTempPath(), "extract.txt");
        File.Delete(path);

        CommandRun.Run("NZ_DIAG_P118");

        Assert.StartsWith("PROJECT|", File.ReadAllText(path));
    }
}
