/*
 * Writes diagnostic lines only while a switch file named "ixdavel.debug" (or with ".txt") exists
 * in one of an ordered list of search folders, and logs to the folder where it was found. On
 * re-checks for that file at most every five seconds. Write appends timestamped lines and adds a
 * header the first time it writes to a log file. After a failed write it retries once and moves to
 * a temp-folder file. IsDisabled reads a separate "ixdavel.debug.off" name list once, until
 * ResetCache. MeasureScope returns timing scopes that report elapsed milliseconds to the log and
 * to the test-only Collect list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Ixdavel.Acad;
using Obvovio.Core.Support;

namespace AcadTools;

/// Журнал диагностики. Включается ТОЛЬКО файлом-переключателем в одном из
/// каталогов поиска. Файла нет — строки в журнал не пишутся вообще.
internal static class TraceLog
{
    /// <summary>
    /// Cached result of the last switch-file lookup, returned unchanged for five seconds after
    /// _checked.
    /// </summary>
    private static bool _on;
    /// <summary>
    /// Whether the current log file has its header yet; Write clears it when switching to the
    /// fallback file, so that file gets its own header.
    /// </summary>
    private static bool _headed;

    /// Тестовый каталог: если задан, поиск идёт только в нём.
    internal static string TestDir;

    /// <summary>
    /// Null means the off list is not loaded yet; IsDisabled fills it and ResetCache clears it.
    /// </summary>
    private static HashSet<string> _off;
    /// <summary>
    /// MinValue makes the first read of On search at once.
    /// </summary>
    private static DateTime _checked = DateTime.MinValue;
    /// <summary>
    /// Folder where the switch file was last found; while empty, LogPath uses ModuleData.Folder.
    /// </summary>
    private static string _dir = "";
    /// <summary>
    /// Once set, LogPath points to the temp-folder file.
    /// </summary>
    private static bool _fallback;

    /// <summary>
    /// Returns an empty string if Location throws or has no directory part.
    /// </summary>
    internal static string AsmDir { get { try { return Path.GetDirectoryName(typeof(TraceLog).Assembly.Location) ?? ""; } catch { return ""; } } }

    /// Каталоги в порядке поиска
    internal static IEnumerable<string> SearchedDirs
        => Dirs().Distinct(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// May yield the same folder twice; SearchedDirs drops repeats case-insensitively and keeps the
    /// first position.
    /// </summary>
    private static IEnumerable<string> Dirs()
    {
        if (TestDir != null)
        {
            yield return TestDir;
            yield break;
        }
        yield return ModuleData.Folder;
        // Tests/accore run the real plugin, but diagnostics must not follow the
        // developer's AppData. Normal AutoCAD still uses module folder first,
        // then the lightweight per-user fallback below.
        if (Ixdavel.Acad.App.IsConsole || !InAcad) yield break;
        // Каталог сборки — 2-й по приоритету: он и так в ModuleData.Folder,
        // но возможен сценарий, когда bundle стоит отдельно от module data.
        var asm = AsmDir;
        // Skips an empty assembly folder.
        if (asm is { Length: > 0 }) yield return asm;
        var roam = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        yield return Path.Combine(roam, "IxdavelAcad");
        yield return Path.Combine(roam, StringTable.GetString50());
    }

    /// <summary>
    /// Tries each folder in order, first the bare name and then name + ".txt", and returns the
    /// first match. A path error in one folder is swallowed so the search goes on. Example: folders
    /// [A, B], with A holding "ixdavel.debug.txt" and B holding "ixdavel.debug", returns A's file.
    /// </summary>
    private static string FindFile(string r)
    {
        foreach (string dir in SearchedDirs)
            foreach (string name in new[] { r, r + ".txt" })
            {
                try { string p = Path.Combine(dir, name); if (File.Exists(p)) return p; } catch { }
            }
        return null;
    }

    public static bool On
    {
        get
        {
            // Within five seconds of the last check no file I/O happens, so adding or removing the
            // switch file takes effect up to five seconds later.
            if ((DateTime.UtcNow - _checked).TotalSeconds < 5) return _on;
            _checked = DateTime.UtcNow;
            try
            {
                string p = FindFile("ixdavel.debug");
                _on = p != null;
                // Changed only when the file is found; after removal the last folder is kept.
                if (p != null) _dir = Path.GetDirectoryName(p) ?? ModuleData.Folder;
            }
            catch { _on = false; }
            return _on;
        }
    }

    /// <summary>
    /// Text after '#' is dropped, and the rest is split on spaces, commas, semicolons and tabs.
    /// Example: "foo, bar # note" adds foo and bar. Lookups ignore case. A read error leaves the
    /// set non-null, so the file is not re-read until ResetCache.
    /// </summary>
    public static bool IsDisabled(string r)
    {
        if (_off == null)
        {
            _off = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string p = FindFile("ixdavel.debug.off");
                if (p != null)
                {
                    foreach (string line in File.ReadAllLines(p))
                    {
                        string s = line.Split('#')[0];   // комментарии строки
                        foreach (var t in s.Split(new[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                            _off.Add(t.Trim());
                    }
                }
            }
            catch { }
        }
        return _off.Contains(r);
    }

    /// <summary>
    /// The next IsDisabled re-reads the off file, and the next On searches again.
    /// </summary>
    internal static void ResetCache() { _off = null; _checked = DateTime.MinValue; }

    /// <summary>
    /// Empty until IsDisabled has loaded a non-empty list.
    /// </summary>
    public static string OffText
        => _off is { Count: > 0 } ? string.Join(", ", _off.OrderBy(x => x, StringComparer.OrdinalIgnoreCase)) : "";

    public static string LogPath
        => _fallback
            ? Path.Combine(Path.GetTempPath(), "IxdavelAcad.debug-log.txt")
            : Path.Combine(_dir.Length > 0 ? _dir : ModuleData.Folder, "ixdavel-debug-log.txt");

    /// <summary>
    /// A failed append is retried once against the temp file. After that, further failures drop the
    /// line silently.
    /// </summary>
    public static void Write(string r)
    {
            if (!On) return;
            try { AppendLine(r); }
            catch
            {
                if (_fallback) return;
                _fallback = true;
                _headed = false;
                try { AppendLine(r); } catch { /* диагностика не должна ронять плагин */ }
            }
        }

        /// <summary>
        /// Evaluated once, when the class is initialised.
        /// </summary>
        private static readonly bool InAcad = Process.GetCurrentProcess().ProcessName
            .Equals("acad", StringComparison.OrdinalIgnoreCase);

    private static void AppendLine(string r)
    {
            string path = LogPath;
            if (!_headed)
            {
                File.AppendAllText(path,
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " — старт, журнал: " + path +
                    "  (версия " + typeof(TraceLog).Assembly.GetName().Version + ", выкл: " +
                    (OffText.Length > 0 ? OffText : "—") + Environment.NewLine,
                    new UTF8Encoding(false));
                _headed = true;
            }
            // A log over 2,000,000 bytes is deleted, so the new line starts a fresh file.
            if (File.Exists(path) && new FileInfo(path).Length > 2_000_000)
                File.Delete(path);
            File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff") + "  " + r + Environment.NewLine, new UTF8Encoding(false));
        }

    /// <summary>
    /// With logging off and no Collect list, returns the shared no-op scope. On is read again at
    /// disposal.
    /// </summary>
    public static IDisposable MeasureScope(string r)
    {
        if (!On && Collect is null)
            return NullScope.Instance;
        return new TimedScope(r);
    }

    /// Сколько объектов в текущей неявной выборке — или её статус.
    public static string DescribeSelection(Document r)
    {
        try
        {
            // Returns "?" for a null result, status text for a non-OK result, otherwise the object
            // count. An exception yields its message.
            PromptSelectionResult p = SelectionHelper.TrySelectImplied(r.Editor);
            if (p == null)
                return "?";
            if (p.Status != PromptStatus.OK)
                return "статус=" + p.Status.ToString() + StringTable.dd();
            int count = p.Value.Count;
            return count.ToString();
        }
        catch (Exception ex)
        {
            return "⟨ошибка: " + ex.Message;
        }
    }

    private sealed class TimedScope : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _sw = Stopwatch.StartNew();

        public TimedScope(string r) => _name = r;

        public void Dispose()
        {
            // Timing is collected even when logging is off.
            Collect?.Add((this._name, this._sw.Elapsed.TotalMilliseconds));
            if (!On)
                return;
            TraceLog.Write("БЛОК " + this._name + ": " + this._sw.Elapsed.TotalMilliseconds.ToString("F1") + StringTable.alJ());
        }
    }

    private sealed class NullScope : IDisposable
    {
        
        public void Dispose()
        {
        }

        internal static readonly NullScope Instance = new NullScope();
    }

    /// Test-only timing sink.
    internal static List<(string Name, double Ms)> Collect;
}
