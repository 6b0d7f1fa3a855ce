/*
 * Runs the plug-in's start-up, its licence command and the licence manager while the licence is
 * refused, and checks what each prints to the console and what status the manager reports. The
 * last test points LicenseConfig.ServerUrl at an empty address, then at a port with nothing
 * listening, then at a local HTTP server that answers once, and restores the setting afterwards.
 * FreePort supplies both ports.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ixdavel.Acad;
using Obvovio.Core.Licensing;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>The plug-in's start and licence guard. The tests share the console and the licence settings.</summary>
[Collection(nameof(ConsoleCollection))]
public class LicenceTests
{
    /// <summary>
    /// Asks the OS for a free loopback port by binding to port 0, reads the port it was given and
    /// releases it, so that nothing listens there once the method returns.
    /// </summary>
    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void Host_StartsPlugin_AndGuardVetoesCommandWhileLicenceIsRefused()
    {
        // The temporary file serves as a host script holding one command line, NZ_KLYUCH, and is
        // deleted in the finally block.
        var script = Path.GetTempFileName();
        File.WriteAllText(script, "NZ_KLYUCH\n");
        try
        {
            // The host's Main runs with the script path as its only argument, and everything it
            // prints is captured for the assertions below.
            var output = CommandRun.Capture(() => AcadHost.Program.Main(new[] { script }));

            Assert.Contains("Ixdavel.Acad.App.Initialize done", output);
            Assert.Contains(LicenseManager.VersionText, output);   // the start-up licence line
            // The guard blocks the scripted command because the licence was refused at start-up.
            Assert.Contains("*Command NZ_KLYUCH vetoed*", output);
            Assert.False(LicenseManager.Current.Allowed);
            Assert.Contains(LicenseManager.Current.Message, output);
        }
        finally { File.Delete(script); }
    }

    [Fact]
    public void LicenceCommand_BehindTheGuard_PrintsRefusedStatusInConsole()
    {
        // The guard's licence command is called directly, with no host, so the console output
        // comes only from this call.
        var output = CommandRun.Capture(() => new LicenseGuard().License());

        var status = LicenseManager.Current;
        Assert.False(status.Allowed);
        Assert.Contains(LicenseConfig.Module, output);
        Assert.Contains(status.State.ToString(), output);
        Assert.Contains(status.Message, output);
    }

    [Fact]
    public void LicenceManager_AllowsOnlyOnServersYes_AndKeepsNoRefusedKey()
    {
        // The server address is a shared setting, so it is saved here and restored in finally.
        var server = LicenseConfig.ServerUrl;
        try
        {
            LicenseConfig.ServerUrl = "";
            Assert.Equal(LicenseState.NoServer, LicenseManager.Check(true).State);

            // FreePort's port is closed again before Check runs, so the request cannot connect and
            // the state is Unreachable rather than NoServer.
            LicenseConfig.ServerUrl = $"http://localhost:{FreePort()}/";
            Assert.Equal(LicenseState.Unreachable, LicenseManager.Check(true).State);

            // A server that answers, but not with "allowed": true, refuses with its reason.
            using var listener = new HttpListener();
            var url = $"http://localhost:{FreePort()}/";
            listener.Prefixes.Add(url);
            listener.Start();
            // The background thread serves a single request: GetContext blocks until Activate
            // calls, and IsBackground keeps the thread from holding the test process open if no
            // request comes.
            new Thread(() =>
            {
                var c = listener.GetContext();
                // "allowed" is sent as the string "yes", not the JSON value true, so the answer
                // counts as a refusal and its message comes back as the reason.
                var body = Encoding.UTF8.GetBytes("{\"allowed\":\"yes\",\"message\":\"key unknown\"}");
                c.Response.OutputStream.Write(body);
                c.Response.Close();
            }) { IsBackground = true }.Start();
            LicenseConfig.ServerUrl = url;

            var status = LicenseManager.Activate("AAAA-BBBB");
            Assert.Equal(LicenseState.Refused, status.State);
            Assert.Equal("key unknown", status.Message);
            // A refused activation must leave no license.key in the manager's folder.
            Assert.False(File.Exists(Path.Combine(LicenseManager.Folder, "license.key")));
            Assert.True(LicenseConfig.Required);
        }
        finally { LicenseConfig.ServerUrl = server; }
    }
}
