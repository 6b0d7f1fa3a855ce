using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Obvovio.Core.Support;

namespace Obvovio.Core.Lighting;

/// <summary>A luminaire of the shared base: its photometric file and the card's data.</summary>
public sealed class LuminaireEntry
{
    public string Name { get; set; } = "";
    public string Series { get; set; } = "";
    public string Variant { get; set; } = "";
    /// <summary>The photometric file, relative to the base's root.</summary>
    public string File { get; set; } = "";
    public double PowerW { get; set; }
    public double FluxLm { get; set; }
    public double? CosPhi { get; set; }
    public double? MountDiameterMinMm { get; set; }
    public double? MountDiameterMaxMm { get; set; }
    public bool Usable { get; set; } = true;
    public bool Favorite { get; set; }
}

/// <summary>
/// The shared base of luminaires: photometric files (IES) filed by series under the root, and
/// their cards in <see cref="IndexFile"/> beside them.
/// </summary>
public sealed class LuminaireStore
{
    public const string IndexFile = "luminaires.json";

    static LuminaireStore _shared;

    /// <summary>The base in the framework's data folder, read on first use.</summary>
    public static LuminaireStore Shared => _shared ??= new LuminaireStore(Path.Combine(ModuleData.Folder, "Luminaires"));

    public LuminaireStore(string root)
    {
        Root = root;
        var index = Path.Combine(root, IndexFile);
        if (System.IO.File.Exists(index))
            Entries = JsonSerializer.Deserialize<List<LuminaireEntry>>(System.IO.File.ReadAllText(index)) ?? new();
    }

    /// <summary>The base's folder.</summary>
    public string Root { get; }
    public List<LuminaireEntry> Entries { get; } = new();

    /// <summary>Writes the cards.</summary>
    public void Save()
    {
        Directory.CreateDirectory(Root);
        System.IO.File.WriteAllText(Path.Combine(Root, IndexFile),
            JsonSerializer.Serialize(Entries, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// Copies a photometric file into the series' folder and files its card (name, power and flux
    /// read from the file); a file of that name in the series already in the base is replaced and
    /// keeps its card's own settings. False when the file is not a photometric file.
    /// </summary>
    public bool ImportFile(string path, string series, out LuminaireEntry entry)
    {
        entry = null;
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var lines = System.IO.File.ReadAllLines(path, Encoding.GetEncoding(1251));
        var (name, power, flux, ok) = ReadIes(lines);
        if (!ok) return false;
        var rel = Path.Combine(series ?? "", Path.GetFileName(path));
        var target = Path.Combine(Root, rel);
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
            System.IO.File.Copy(path, target, true);
        entry = Entries.FirstOrDefault(e => string.Equals(e.File, rel, StringComparison.OrdinalIgnoreCase));
        if (entry == null) { entry = new LuminaireEntry { File = rel }; Entries.Add(entry); }
        entry.Name = name.Length > 0 ? name : Path.GetFileNameWithoutExtension(path);
        entry.Series = series ?? "";
        entry.PowerW = power;
        entry.FluxLm = flux;
        Save();
        return true;
    }

    /// <summary>
    /// Name, input power and luminous flux of an IES (LM-63) file: the name from [LUMINAIRE], the
    /// flux as lamps × lumens per lamp (0 for absolute photometry, −1), the power from the line
    /// after the lamp line; not ok without a TILT line and the two number lines after it.
    /// </summary>
    public static (string Name, double PowerW, double FluxLm, bool Ok) ReadIes(IReadOnlyList<string> lines)
    {
        var name = lines.Where(l => l.StartsWith("[LUMINAIRE]", StringComparison.OrdinalIgnoreCase))
            .Select(l => l[11..].Trim()).FirstOrDefault() ?? "";
        var tilt = lines.Select((l, i) => (l, i)).FirstOrDefault(p => p.l.TrimStart().StartsWith("TILT", StringComparison.OrdinalIgnoreCase));
        if (tilt.l == null) return (name, 0, 0, false);
        var nums = string.Join(" ", lines.Skip(tilt.i + 1)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN)
            .Take(13).ToList();
        if (nums.Count < 13 || nums.Any(double.IsNaN)) return (name, 0, 0, false);
        var flux = nums[1] < 0 ? 0 : nums[0] * nums[1];
        return (name, nums[12], flux, true);
    }
}
