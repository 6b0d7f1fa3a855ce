/*
 * Resolves parts-catalog sheet pages to local files. Manifests named *.catalog.json are read from
 * several folders into a map keyed by catalog id, built on first use under a lock. Each page names
 * a PNG and optionally a PDF, with a size and a SHA-256. GetAsync looks up the page and returns a
 * cached copy whose size and hash match; otherwise it downloads BaseUrl + id + "/" + file, checks
 * it against the manifest and stores it through a temp file and a move. Gate guards the map, the
 * extra folders and the set of verified paths; AddFolder and ResetState drop the map so the next
 * lookup rescans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Obvovio.Core.Support;

namespace Obvovio.Core.Reference;

// Листы каталогов запчастей.
// Ходит только сюда — на файлы произвольных хостов не скачивает и чужие /ref/ не заводит.
public static class RefSheets
{
    public const string Host = "refsheets.example";
    public const string BaseUrl = "https://refsheets.example/ref/";

    /// <summary>
    /// 10 * 1024 * 1024 = 10485760 bytes; a manifest file entry larger than this is rejected in
    /// ReadFile, and downloads are capped by it.
    /// </summary>
    public const long MaxBytes = 10 * 1024 * 1024;

    public const string FolderName = "RefSheets";

    public const string NoInternet =
        "Нет связи с сервером OBVOVIO — лист каталога не скачан. " +
        "Проверьте интернет и нажмите ещё раз; скачанный однажды лист открывается и без интернета.";

    static readonly string[] StandVariables =
        ["IXDAVEL_CONTENT_KEY", "IXDAVEL_CONTENT_DIR", "OBVOVIO_CONTENT_KEY", "OBVOVIO_CONTENT_DIR"];

    /// <summary>
    /// Ids are lowercase letters, digits and hyphens, 1 to 63 characters, so an empty id never
    /// matches.
    /// </summary>
    static readonly Regex IdRx = new(@"^[a-z0-9-]{1,63}$");
    /// <summary>
    /// The allowed characters exclude '/' and '\', so a file name cannot name a subfolder.
    /// </summary>
    static readonly Regex FileRx = new(@"^[A-Za-z0-9._-]{1,255}$");
    /// <summary>
    /// Exactly 64 lowercase hex digits, the form Sha produces and ReadFile lowercases to.
    /// </summary>
    static readonly Regex ShaRx = new(@"^[0-9a-f]{64}$");

    static readonly object Gate = new();
    static readonly List<string> ExtraFolders = [];
    /// <summary>
    /// Cache paths whose size and hash already matched, so Cached hashes each file once per process
    /// until ResetState.
    /// </summary>
    static readonly HashSet<string> Verified = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null means not yet built or invalidated; LoadCatalogs rebuilds it on the next lookup.
    /// </summary>
    static Dictionary<string, RefCatalog> _catalogs;

    public static void AddFolder(string folder)
    {
        lock (Gate)
        {
            // A folder already added, in any letter case, is ignored and leaves the cached map
            // intact.
            if (ExtraFolders.Contains(folder, StringComparer.OrdinalIgnoreCase)) return;
            ExtraFolders.Add(folder);
            // Dropping the map makes the new folder's catalogs visible on the next lookup.
            _catalogs = null;
        }
    }

    public static RefCatalog Catalog(string id)
        => LoadCatalogs().TryGetValue(id ?? "", out var catalog) ? catalog : null;

    // Страница листа — одного из полей PNG или PDF манифеста; неполный манифест даёт null.
    public static RefPageFiles Page(string catalog, int page)
        => Catalog(catalog) is { } c && c.Pages.TryGetValue(page, out var page1) ? page1 : null;

    static Dictionary<string, RefCatalog> LoadCatalogs()
    {
        lock (Gate)
        {
            // Later calls reuse the built map; only AddFolder and ResetState clear it.
            if (_catalogs != null) return _catalogs;
            var map = new Dictionary<string, RefCatalog>(StringComparer.Ordinal);
            foreach (var folder in CatalogFolders())
            {
                string[] files;
                try
                { files = Directory.GetFiles(folder, "*.catalog.json"); }
                catch { continue; }
                foreach (var path in files)
                {
                    try
                    {
                        var catalog = Parse(File.ReadAllText(path));
                        // When two manifests share an id, the one met first wins: earlier folders
                        // beat later ones, and within a folder the order is whatever GetFiles
                        // returns.
                        if (catalog != null && !map.ContainsKey(catalog.Id)) map[catalog.Id] = catalog;
                    }
                    catch { }
                }
            }
            return _catalogs = map;
        }
    }

    // Папки с каталогами: рядом со сборкой, на уровень выше, в базовой папке приложения
    // и добавленные через AddFolder.
    static IEnumerable<string> CatalogFolders()
    {
        var assembly = Path.GetDirectoryName(typeof(RefSheets).Assembly.Location) ?? "";
        var all = new List<string>();
        // With the assembly in C:\App\bin this yields C:\App\bin\RefCatalogs, then
        // C:\App\RefCatalogs, then the base directory's RefCatalogs.
        foreach (var b in new[] { assembly, assembly.Length > 0 ? Directory.GetParent(assembly)?.FullName : null, AppContext.BaseDirectory })
            if (!string.IsNullOrEmpty(b)) all.Add(Path.Combine(b, "RefCatalogs"));
        // Added folders are used as given, without the RefCatalogs suffix.
        all.AddRange(ExtraFolders);
        // Only existing folders are kept, and Distinct keeps the first of case-insensitive
        // duplicates, so order still sets precedence.
        return all.Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    // Поля обязательны лишь у страниц: неполная страница пропускается,
    // а неизвестные ключи игнорируются.
    public static RefCatalog Parse(string json)
    {
        // Invalid JSON throws here; LoadCatalogs catches it.
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        var catalog = new RefCatalog
        {
            Id = ReadString(root, "id"),
            Title = ReadString(root, "title"),
            Manufacturer = ReadString(root, "manufacturer"),
            Edition = ReadString(root, "edition"),
            Origin = ReadString(root, "origin"),
        };
        // A missing or malformed id makes the whole manifest unusable, so the result is null.
        if (!IdRx.IsMatch(catalog.Id)) return null;
        // Any origin not using https is blanked rather than rejecting the catalog.
        if (!catalog.Origin.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            catalog.Origin = "";
        if (root.TryGetProperty("pages", out var pages) && pages.ValueKind == JsonValueKind.Array)
            foreach (var el in pages.EnumerateArray())
            {
                // A missing or non-integer page field reads as 0 and is skipped by the check
                // below.
                var page = (int)ReadLong(el, "page");
                var png = ReadFile(el, "png");
                if (page < 1 || png == null
                    || !png.File.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || png.Width <= 0 || png.Height <= 0) continue;
                var pdf = ReadFile(el, "pdf");
                // A PDF with the wrong extension is dropped, but the page is still kept with its
                // PNG.
                if (pdf != null && !pdf.File.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) pdf = null;
                // A repeated page number overwrites the earlier entry.
                catalog.Pages[page] = new RefPageFiles { Png = png, Pdf = pdf };
            }
        return catalog;
    }

    internal static string ReadString(JsonElement el, string name)
        => el.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";

    internal static long ReadLong(JsonElement el, string name)
        => el.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var n) ? n : 0;

    internal static RefFile ReadFile(JsonElement el, string name)
    {
        if (!el.TryGetProperty(name, out var v) || v.ValueKind != JsonValueKind.Object) return null;
        var file = new RefFile
        {
            File = ReadString(v, "file"),
            Sha256 = ReadString(v, "sha256").ToLowerInvariant(),
            Bytes = ReadLong(v, "bytes"),
            Width = (int)ReadLong(v, "w"),
            Height = (int)ReadLong(v, "h"),
        };
        // An entry needs a valid name, a valid hash and a size from 1 to MaxBytes; otherwise the
        // whole file entry counts as absent.
        if (!FileRx.IsMatch(file.File) || !ShaRx.IsMatch(file.Sha256) || file.Bytes <= 0 || file.Bytes > MaxBytes) return null;
        return file;
    }

    public static string CacheFolder
        => Path.Combine(ModuleData.Folder, FolderName);

    // Общая для сессий кэш-папка.
    static string Path_(string catalog, RefFile f)
        => Path.Combine(CacheFolder, catalog, f.File);

    public static string Cached(string catalog, RefFile f)
    {
        // Names are checked again because the RefFile may not come from Parse, and the path is
        // built from them.
        if (!IdRx.IsMatch(catalog ?? "") || !FileRx.IsMatch(f.File)) return null;
        var path = Path_(catalog, f);
        try
        {
            if (!File.Exists(path)) return null;
            // A path verified once is returned without rereading, even if the file has changed on
            // disk since.
            lock (Gate) if (Verified.Contains(path)) return path;
            var info = new FileInfo(path);
            // Length is compared first, so a file of the wrong size is never hashed.
            if (info.Length != f.Bytes || Sha(File.ReadAllBytes(path)) != f.Sha256) return null;
            lock (Gate) Verified.Add(path);
            return path;
        }
        catch { return null; }
    }

    public static async Task<RefFileResult> GetAsync(
        string catalog, int page, bool pdf = false, HttpMessageHandler handler = null,
        CancellationToken ct = default)
    {
        var man = Catalog(catalog);
        if (man == null) return new RefFileResult { Message = $"лист каталога «{catalog}» не поставлен установкой OBVOVIO" };
        if (!man.Pages.TryGetValue(page, out var p))
            return new RefFileResult { Message = $"страницы {page} нет в листе «{man.Title}»" };
        var file = pdf ? p.Pdf : p.Png;
        if (file == null) return new RefFileResult { Message = "для этой страницы в листе нет точного вектора" };
        var cached = Cached(man.Id, file);
        if (cached != null) return new RefFileResult { Path = cached };

        ModuleData.EnsureProtocol();
        var uri = new Uri(BaseUrl + man.Id + "/" + file.File);
        // HttpClient disposes the handler only when it created it here, that is, when the caller
        // passed none.
        using var http = new HttpClient(handler ?? testHandler(), handler == null) { Timeout = TimeSpan.FromSeconds(30) };
        byte[] data;
        try
        {
            using var resp = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            var status = (int)resp.StatusCode;
            // The default handler does not follow redirects, so a 3xx response reaches this point
            // and is refused.
            if (status is >= 300 and < 400) return new RefFileResult { Message = "сервер вернул перенаправление" };
            if (resp.StatusCode == HttpStatusCode.NotFound)
                return new RefFileResult { Message = "файла нет на сервере — манифест и листы расходятся" };
            if (!resp.IsSuccessStatusCode) return new RefFileResult { Message = $"сервер вернул {status}" };
            // A declared length that differs from the manifest fails before any body is read.
            if (resp.Content.Headers.ContentLength is { } len && len != file.Bytes)
                return new RefFileResult { Message = "сервер отдаёт не тот размер файла, что записан в манифесте" };
            // Since ReadFile caps Bytes at MaxBytes, the limit is file.Bytes; a 5000-byte entry
            // whose body sends 5001 bytes gets null.
            data = await ReadLimitedAsync(resp.Content, Math.Min(MaxBytes, file.Bytes), ct).ConfigureAwait(false);
            if (data == null) return new RefFileResult { Message = "слишком большой файл" };
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException or WebException)
        { return new RefFileResult { Message = NoInternet }; }

        // Подмена известной ссылки дохлым или чужим файлом ошибкой не считается: страница
        // просто останется без общего листа.
        if (data.Length != file.Bytes || Sha(data) != file.Sha256)
            return new RefFileResult { Message = "файл не совпал с манифестом по размеру или контрольной сумме" };

        try
        {
            var target = Path_(man.Id, file);
            // The per-catalog subfolder is created on first download.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Уникальное имя и Move вместо общего .tmp-файла: два одновременных открытия не делят
            // промежуточный файл.
            var temp = target + ".download." + Guid.NewGuid().ToString("N")[..8] + ".tmp";
            File.WriteAllBytes(temp, data);
            // File.Move without overwrite fails if the target exists, so an old copy is deleted
            // first.
            if (File.Exists(target)) File.Delete(target);
            File.Move(temp, target);
            // The bytes were just checked against the manifest, so the new path is marked verified
            // without rehashing.
            lock (Gate) Verified.Add(target);
            return new RefFileResult { Path = target };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        { return new RefFileResult { Message = $"лист не удалось записать в кэш: {ex.Message}" }; }
    }

    static async Task<byte[]> ReadLimitedAsync(HttpContent content, long limit, CancellationToken ct)
    {
        using var stream = await content.ReadAsStreamAsync().ConfigureAwait(false);
        using var mem = new MemoryStream();
        var buffer = new byte[81920];
        while (true)
        {
            // This reads in 80 KiB chunks and stops once the total passes the limit, so at most
            // the limit plus one buffer is held.
            var read = await stream.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false);
            if (read <= 0) break;
            mem.Write(buffer, 0, read);
            if (mem.Length > limit) return null;
        }
        // An empty body gives an empty array, which then fails the size check in GetAsync.
        return mem.ToArray();
    }

    static string Sha(byte[] data)
    {
        using var sha = SHA256.Create();
        // Produces 64 lowercase hex characters, the same form ShaRx requires of manifest hashes.
        return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")));
    }

    // Тестовый сервер — не боевой код; смонтирован только при стенде.
    static HttpMessageHandler testHandler()
    {
        var dir = Environment.GetEnvironmentVariable("REF_SHEETS_TEST_DIR");
        // Any of the four stand variables or a non-empty test directory switches downloads to
        // local files.
        if (StandVariables.Any(v => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(v))) || !string.IsNullOrEmpty(dir))
            return new LocalFileHandler(dir);
        // Without redirects, a 3xx response comes back to GetAsync as is.
        return new HttpClientHandler { AllowAutoRedirect = false };
    }

    sealed class LocalFileHandler(string dir) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var parts = request.RequestUri.AbsolutePath.Trim('/').Split('/');
            var path = string.IsNullOrEmpty(dir) || parts.Length != 3 ? null : Path.Combine(dir, parts[1], parts[2]);
            // A missing directory or file throws HttpRequestException, which GetAsync reports as
            // no connection.
            if (path == null || !File.Exists(path)) throw new HttpRequestException("тестовый сервер: нет файла");
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(File.ReadAllBytes(path)) });
        }
    }

    internal static void ResetState()
    {
        // This clears the map, the verified paths and the added folders together, so the next
        // lookup rescans the default folders only.
        lock (Gate)
        {
            _catalogs = null;
            Verified.Clear();
            ExtraFolders.Clear();
        }
    }
}
