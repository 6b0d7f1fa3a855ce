/*
 * Tests RefSheets, which parses reference-sheet catalogs from JSON manifests and registers folders
 * of *.catalog.json files. It downloads page files through a given HTTP handler and caches them
 * only when their hash matches the manifest. RefBox.From checks a box given as numbers on a page.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Obvovio.Core.Reference;
using Xunit;

namespace Ixdavel.Tests;

public class RefSheetsTests
{
    /// <summary>
    /// Gives lowercase hex. The File helper writes the hash in upper case, so the assert on Parse
    /// shows the stored hash comes out in lower case.
    /// </summary>
    static string Sha(byte[] b) => Convert.ToHexString(SHA256.HashData(b)).ToLowerInvariant();

    /// <summary>
    /// One manifest file entry: name, hash, byte count and pixel size.
    /// </summary>
    static string File(string name, byte[] data) =>
        $"{{\"file\":\"{name}\",\"sha256\":\"{Sha(data).ToUpperInvariant()}\",\"bytes\":{data.Length},\"w\":10,\"h\":20}}";

    [Fact]
    public void Parse_KeepsOnlyCompletePagesAndAnHttpsOrigin()
    {
        var d = new byte[] { 1, 2, 3 };
        // Page 1 is complete but its pdf names a .txt file. Page 2 has a .jpg, page 0 is out of
        // range and page 3 climbs out of the folder. So only page 1 is kept, without a pdf, and
        // the http origin becomes empty.
        var c = RefSheets.Parse("{\"id\":\"cat-1\",\"title\":\"T\",\"origin\":\"http://x\",\"pages\":[" +
            $"{{\"page\":1,\"png\":{File("p1.png", d)},\"pdf\":{File("p1.txt", d)}}}," +
            $"{{\"page\":2,\"png\":{File("p2.jpg", d)}}}," +
            $"{{\"page\":0,\"png\":{File("p0.png", d)}}}," +
            $"{{\"page\":3,\"png\":{File("../p3.png", d)}}}]}}");
        Assert.Equal("", c.Origin);
        Assert.Equal(new[] { 1 }, c.Pages.Keys);
        Assert.Null(c.Pages[1].Pdf);
        Assert.Equal(Sha(d), c.Pages[1].Png.Sha256);
        // An id like "Bad Id" makes the whole parse return null.
        Assert.Null(RefSheets.Parse("{\"id\":\"Bad Id\"}"));
    }

    /// <summary>
    /// Only the full 0..1 box passes here. A three-number array or a NaN is refused.
    /// </summary>
    [Theory]
    [InlineData(new[] { 0.0, 0.0, 1.0, 1.0 }, true)]
    [InlineData(new[] { 0.5, 0.5, 0.6, 0.1 }, false)]
    [InlineData(new[] { 0.1, 0.1, 0.0, 0.5 }, false)]
    [InlineData(new[] { 0.1, 0.1, 0.5 }, false)]
    [InlineData(new[] { double.NaN, 0, 0.5, 0.5 }, false)]
    public void RefBox_From_TakesOnlyABoxInsideThePage(double[] v, bool ok) =>
        Assert.Equal(ok, RefBox.From(v) != null);

    /// <summary>
    /// Answers every request with 200 and the given bytes, so no network is used.
    /// </summary>
    sealed class Serve(byte[] body) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage r, CancellationToken ct) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(body) });
    }

    [Fact]
    public async Task GetAsync_CachesOnlyAFileThatMatchesTheManifest()
    {
        var good = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        // A random id keeps this catalog apart from any others registered through the static
        // RefSheets members.
        var id = "t" + Guid.NewGuid().ToString("N")[..12];
        var dir = Directory.CreateTempSubdirectory().FullName;
        System.IO.File.WriteAllText(Path.Combine(dir, "x.catalog.json"),
            $"{{\"id\":\"{id}\",\"title\":\"T\",\"pages\":[{{\"page\":4,\"png\":{File("p4.png", good)}}}]}}");
        RefSheets.AddFolder(dir);

        var bad = (byte[])good.Clone();
        // Flipping one bit keeps the length at 300 bytes but changes the hash.
        bad[7] ^= 1;
        var refused = await RefSheets.GetAsync(id, 4, handler: new Serve(bad));
        Assert.Null(refused.Path);
        // Nothing is cached after the refused download.
        Assert.Null(RefSheets.Cached(id, RefSheets.Page(id, 4).Png));

        var got = await RefSheets.GetAsync(id, 4, handler: new Serve(good));
        Assert.Equal(good, System.IO.File.ReadAllBytes(got.Path));
        Assert.Equal(got.Path, RefSheets.Cached(id, RefSheets.Page(id, 4).Png));
        // Page 5 is not in the manifest, so no path comes back.
        Assert.Null((await RefSheets.GetAsync(id, 5)).Path);
        Directory.Delete(Path.GetDirectoryName(got.Path), true);
    }
}
