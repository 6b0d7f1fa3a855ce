using System.IO;
using Ixdavel.Acad;
using Obvovio.Core.Licensing;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>The events the host stand-in raises. The tests share the console.</summary>
[Collection(nameof(ConsoleCollection))]
public class HostEventTests
{
    [Fact]
    public void Host_ReportsIdleHandlerThatThrows_AndRunsScriptToTheEnd()
    {
        // A command that changes the pickfirst set (NZ_UDALIT_DUBL clears it once it runs) has the
        // plug-in's SelectionWatch.OnIdle defer work to Idle, and that handler touches WPF, which
        // throws here. The guard vetoes the command in the host, so the work is queued here.
        SelectionWatch.Defer(nameof(HostEventTests), () => { });
        var script = Path.GetTempFileName();
        File.WriteAllText(script, "NZ_UDALIT_DUBL\nNZ_KLYUCH\n");
        try
        {
            var output = CommandRun.Capture(() => AcadHost.Program.Main(new[] { script }));

            Assert.Contains("*Handler Ixdavel.Acad.SelectionWatch.OnIdle of Idle failed: FileNotFoundException: ", output);
            Assert.Contains("*Command NZ_KLYUCH vetoed*", output);
            Assert.Contains(LicenseManager.Current.Message, output);
            Assert.Contains("Drawing objects:", output);
        }
        finally { File.Delete(script); }
    }
}
