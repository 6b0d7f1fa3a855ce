using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obvovio.Core.Licensing;
using Obvovio.Core.Support;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>The licence as the server answers it. One class: the tests change the licence settings.</summary>
public class LicenceTests
{
    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void LicenceManager_AllowsOnlyOnServersYes_AndKeepsNoRefusedKey()
    {
        var server = LicenseConfig.ServerUrl;
        try
        {
            LicenseConfig.ServerUrl = "";
            Assert.Equal(LicenseState.NoServer, LicenseManager.Check(true).State);

            LicenseConfig.ServerUrl = $"http://localhost:{FreePort()}/";
            Assert.Equal(LicenseState.Unreachable, LicenseManager.Check(true).State);

            // A server that answers, but not with "allowed": true, refuses with its reason.
            using var listener = new HttpListener();
            var url = $"http://localhost:{FreePort()}/";
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                var c = listener.GetContext();
                var body = Encoding.UTF8.GetBytes("{\"allowed\":\"yes\",\"message\":\"key unknown\"}");
                c.Response.OutputStream.Write(body);
                c.Response.Close();
            }) { IsBackground = true }.Start();
            LicenseConfig.ServerUrl = url;

            var status = LicenseManager.Activate("AAAA-BBBB");
            Assert.Equal(LicenseState.Refused, status.State);
            Assert.Equal("key unknown", status.Message);
            Assert.False(File.Exists(Path.Combine(LicenseManager.Folder, "license.key")));
            Assert.True(LicenseConfig.Required);
        }
        finally { LicenseConfig.ServerUrl = server; }
    }

    [Fact]
    public void Section_IsLockedWhileLicenceIsRefused_AndHearsEachCheck()
    {
        int heard = 0;
        Sections.SubscribeLocks(() => heard++);
        Sections.Register("test.locked", "Test", "Test section", new[] { "TEST" }, null, null);

        Assert.True(Sections.Locked("test.locked"));
        Assert.Equal(LicenseManager.Current.Message, Sections.LockReason("test.locked"));
        Assert.False(Sections.Locked("test.unknown"));
        int before = heard;
        LicenseManager.Check(true);
        Assert.True(heard > before);
    }
}
