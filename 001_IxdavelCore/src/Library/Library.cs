using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Ixdavel.Core.Library;

/// <summary>Library root: system ("Ixdavel") and personal ("Моя библиотека").</summary>
public sealed class DrawingLibrary
{
    public DrawingLibrary(string name, string path, bool builtIn)
    {
        Name = name;
        Path = path;
        BuiltIn = builtIn;
    }

    public string Name { get; }
    public string Path { get; }

    /// <summary>True for the built-in library shipped with the program.</summary>
    public bool BuiltIn { get; }
    public override string ToString() => Name;
}

/// <summary>A group = subfolder with .dwg pieces.</summary>
public sealed class LibraryGroup
{
    public LibraryGroup(string name, string path, IReadOnlyList<LibraryItem> items)
    {
        Name = name;
        Path = path;
        Items = items;
    }

    public string Name { get; }
    public string Path { get; }
    public IReadOnlyList<LibraryItem> Items { get; }
}

/// <summary>One piece = .dwg file.</summary>
public sealed class LibraryItem
{
    public LibraryItem(string name, string path, DateTime modified)
    {
        Name = name;
        Path = path;
        Modified = modified;
    }

    public string Name { get; }
    public string Path { get; }
    public DateTime Modified { get; }
}

/// <summary>
/// Repository of the library catalog. The built-in library is the folder
/// given to the constructor, the personal one is %AppData%\Ixdavel\library.
/// Additional libraries, added by the user, are stored in
/// %AppData%\Ixdavel\libraries.json.
/// </summary>
public sealed class LibraryStore
{
    /// <summary>Group name for pieces lying directly in the library root.</summary>
    public const string RootGroupName = "Без группы";
    public const string UserLibraryName = "Моя библиотека";
    public const string BuiltInName = "Ixdavel";

    /// <summary>Default groups for a new personal library.</summary>
    public static readonly string[] DefaultGroups =
    {
        "Канализация", "Водопровод", "Примечания", "Балки",
    };

    private readonly string _configPath;
    private readonly string _userRoot;
    private readonly string _builtInRoot;
    private List<Libconfig> _extra;

    public LibraryStore(string builtInRoot, string dataDir = null)
    {
        string dir = dataDir ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ixdavel");
        _configPath = Path.Combine(dir, "libraries.json");
        _userRoot = Path.Combine(dir, "library");
        _builtInRoot = builtInRoot;
        // The extra libraries are loaded once here; later edits to libraries.json by other
        // instances are not seen until a new store is created.
        _extra = LoadConfig();
    }

    /// <summary>
    /// Library roots: built-in, personal, then the additional ones. If the personal
    /// library folder does not exist yet, it is created when the list is read.
    /// </summary>
    public IReadOnlyList<DrawingLibrary> Libraries
    {
        // Reading this property may create folders on disk, and the list is rebuilt on every call.
        get
        {
            List<DrawingLibrary> list = new List<DrawingLibrary>();
            if (!string.IsNullOrEmpty(_builtInRoot) && Directory.Exists(_builtInRoot))
            {
                list.Add(new DrawingLibrary(BuiltInName, _builtInRoot, builtIn: true));
            }

            EnsurePersonalRoot();
            list.Add(new DrawingLibrary(UserLibraryName, _userRoot, builtIn: false));
            // Extra libraries keep the order in which they were added to the configuration.
            list.AddRange(_extra.Select(l => new DrawingLibrary(l.Name, l.Path, builtIn: false)));
            return list;
        }
    }

    /// <summary>
    /// Create personal library folder skeleton: subfolders of default groups
    /// so that even a new user sees the structure immediately.
    /// </summary>
    private void EnsurePersonalRoot()
    {
        try
        {
            // The default groups are created only when the personal root is missing, so groups the
            // user deleted are not recreated.
            if (Directory.Exists(_userRoot))
            {
                return;
            }

            Directory.CreateDirectory(_userRoot);
            foreach (string g in DefaultGroups)
            {
                Directory.CreateDirectory(Path.Combine(_userRoot, g));
            }
        }
        catch
        {
            // we will leave it as is
        }
    }

    /// <summary>Group subfolders and pieces directly in the root (without a group).</summary>
    public static IReadOnlyList<LibraryGroup> Groups(DrawingLibrary lib)
    {
        List<LibraryGroup> result = new List<LibraryGroup>();
        try
        {
            if (!Directory.Exists(lib.Path))
            {
                return result;
            }

            IReadOnlyList<LibraryItem> rootItems = ItemsIn(lib.Path);
            foreach (string dir in Directory.GetDirectories(lib.Path).OrderBy(Path.GetFileName,
                         StringComparer.CurrentCultureIgnoreCase))
            {
                string name = Path.GetFileName(dir);

                // hidden service subfolders (starting with a dot) do not appear
                if (name.StartsWith(".", StringComparison.Ordinal))
                {
                    continue;
                }

                result.Add(new LibraryGroup(name, dir, ItemsIn(dir)));
            }

            // Pieces lying directly in the root are listed as a last group, after the subfolders,
            // and only when there are any.
            if (rootItems.Count > 0)
            {
                result.Add(new LibraryGroup(RootGroupName, lib.Path, rootItems));
            }
        }
        catch (Exception)
        {
            // library root is inaccessible: show what you can
        }

        return result;
    }

    private static IReadOnlyList<LibraryItem> ItemsIn(string dir)
    {
        try
        {
            // Only top-level .dwg files of the folder are listed; deeper subfolders are not
            // searched.
            return Directory.GetFiles(dir, "*.dwg")
                .Select(f => new LibraryItem(Path.GetFileNameWithoutExtension(f),
                    f, File.GetLastWriteTime(f)))
                .OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }
        catch (Exception)
        {
            return new List<LibraryItem>();
        }
    }

    /// <summary>
    /// File name from arbitrary text: replaces invalid Windows chars with space,
    /// empty result returns null.
    /// </summary>
    public static string SafeName(string text)
    {
        string name = (text ?? "").Trim();
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(c, ' ');
        }

        // Trailing dots are cut because Windows drops them from file names, which would make "a."
        // and "a" collide.
        name = name.Trim().TrimEnd('.');
        return name.Length == 0 ? null : name;
    }

    /// <summary>Create a subfolder-group in the library. Returns an error message or null.</summary>
    public static string AddGroup(DrawingLibrary lib, string name)
    {
        string safe = SafeName(name);
        if (safe == null)
        {
            return "Введите имя группы.";
        }

        string path = Path.Combine(lib.Path, safe);
        // An existing group is reported instead of letting CreateDirectory succeed silently on it.
        if (Directory.Exists(path))
        {
            return $"Цепочка \"{safe}\" уже есть.";
        }

        try
        {
            Directory.CreateDirectory(path);
            return null;
        }
        catch (Exception ex)
        {
            return $"Не создать цепочку: {ex.Message}";
        }
    }

    /// <summary>Free path for a new .dwg; if the name is taken, a number is added.</summary>
    public static string FreePath(string groupDir, string name)
    {
        // An empty or invalid name falls back to "Деталь"; if "x.dwg" exists, the next tries are
        // "x (2).dwg", "x (3).dwg" and so on.
        string safe = SafeName(name) ?? "Деталь";
        string path = Path.Combine(groupDir, safe + ".dwg");
        int n = 2;
        while (File.Exists(path))
        {
            path = Path.Combine(groupDir, string.Format("{0} ({1}).dwg", safe, n));
            n++;
        }

        return path;
    }

    /// <summary>Copy .dwg into the library group. Returns the destination path.</summary>
    public static string ImportFile(string groupDir, string sourcePath)
    {
        // The group folder is created first, so importing into a group not yet on disk works.
        Directory.CreateDirectory(groupDir);
        string dest = FreePath(groupDir, Path.GetFileNameWithoutExtension(sourcePath));
        // FreePath only picks a free name; if another process takes it before the copy, File.Copy
        // throws because overwriting is not allowed.
        File.Copy(sourcePath, dest);
        return dest;
    }

    /// <summary>Add personal library. Returns an error message or null.</summary>
    public string AddLibrary(string folder)
    {
        // Trailing separators are cut so that "D:\\lib\\" and "D:\\lib" count as the same library.
        string path = (folder ?? "").Trim().TrimEnd('\\', '/');
        if (path.Length == 0 || !Directory.Exists(path))
        {
            return "Папки нет - выберите существующую.";
        }

        // The comparison ignores case because Windows paths are case-insensitive; the built-in and
        // personal roots are checked too.
        if (Libraries.Any(l => string.Equals(
                l.Path.TrimEnd('\\', '/'), path, StringComparison.OrdinalIgnoreCase)))
        {
            return "Эта библиотека уже подключена.";
        }

        string baseName = Path.GetFileName(path);
        if (string.IsNullOrWhiteSpace(baseName))
        {
            baseName = path;
        }

        string unique = baseName;
        int n = 2;
        // Names must stay unique among all libraries, so a clash adds a number: "Lib", then "Lib
        // (2)".
        while (Libraries.Any(l => string.Equals(
                   l.Name, unique, StringComparison.CurrentCultureIgnoreCase)))
        {
            unique = string.Format("{0} ({1})", baseName, n);
            n++;
        }

        _extra.Add(new Libconfig { Name = unique, Path = path });
        SaveConfig();
        return null;
    }

    /// <summary>
    /// Remove additional library from the list (folder files are not touched).
    /// Built-in and personal cannot be deleted.
    /// </summary>
    public bool RemoveLibrary(DrawingLibrary lib)
    {
        // Only the extra libraries live in the list, so built-in and personal ones are never
        // removed and the result is false for them.
        int count = _extra.RemoveAll(l => string.Equals(
            l.Path, lib.Path, StringComparison.OrdinalIgnoreCase));
        if (count > 0)
        {
            SaveConfig();
        }

        return count > 0;
    }

    public bool IsRemovable(DrawingLibrary lib)
    {
        return _extra.Any(l => string.Equals(l.Path, lib.Path, StringComparison.OrdinalIgnoreCase));
    }

    private List<Libconfig> LoadConfig()
    {
        try
        {
            if (!File.Exists(_configPath))
            {
                return new List<Libconfig>();
            }

            string json = File.ReadAllText(_configPath, Encoding.UTF8);
            // A file holding JSON null gives an empty list, and an unreadable or malformed file is
            // also treated as no extra libraries.
            return JsonSerializer.Deserialize<List<Libconfig>>(json) ?? new List<Libconfig>();
        }
        catch (Exception)
        {
            return new List<Libconfig>();
        }
    }

    private void SaveConfig()
    {
        try
        {
            string dir = Path.GetDirectoryName(_configPath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            // UTF-8 is written without a byte order mark.
            File.WriteAllText(_configPath, JsonSerializer.Serialize(_extra, options),
                new UTF8Encoding(false));
        }
        catch (Exception)
        {
            // not saved: the list stays in memory only
        }
    }

    private sealed class Libconfig
    {
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
    }
}
