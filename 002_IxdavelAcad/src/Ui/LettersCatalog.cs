using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Ixdavel.Acad.Ui;

/// <summary>Официальное письмо (разъяснение норм) из перечня писем справочника.</summary>
public sealed class OfficialLetter
{
    public string Title { get; set; } = "";
    public string Subject { get; set; } = "";
    public string Addressee { get; set; } = "";
    public string Essence { get; set; } = "";
    public string Changes { get; set; } = "";
    public string AppliesTo { get; set; } = "";
    public string Status { get; set; } = "";
    /// <summary>Раздел справочника, в котором письмо показывается.</summary>
    public string Group { get; set; } = "";
    public DateTime? Date { get; set; }
    /// <summary>Attached files (scans), paths relative to the catalogue or absolute.</summary>
    public List<string> Files { get; } = new();
    /// <summary>The letter's text as a file; empty when there is none.</summary>
    public string TextPath { get; set; } = "";
    /// <summary>Where the letter was published; empty when unknown.</summary>
    public string SourceUrl { get; set; } = "";
}

/// <summary>
/// Перечень писем: JSON-массив объектов с полями письма (дата — yyyy-MM-dd). Нет файла — пустой
/// перечень; неверный файл — исключение, его показывает вызывающий.
/// </summary>
public static class LettersCatalog
{
    public static List<OfficialLetter> Load(string path)
    {
        var list = new List<OfficialLetter>();
        if (!File.Exists(path)) return list;
        using var doc = JsonDocument.Parse(File.ReadAllText(path));
        foreach (var e in doc.RootElement.EnumerateArray())
        {
            string S(string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
            var date = S("Date");
            list.Add(new OfficialLetter
            {
                Title = S("Title"), Subject = S("Subject"), Addressee = S("Addressee"), Essence = S("Essence"),
                Changes = S("Changes"), AppliesTo = S("AppliesTo"), Status = S("Status"), Group = S("Group"),
                TextPath = Resolve(S("TextPath")), SourceUrl = S("SourceUrl"),
                Date = DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null,
            });
            if (e.TryGetProperty("Files", out var files) && files.ValueKind == JsonValueKind.Array)
                foreach (var f in files.EnumerateArray())
                    if (f.ValueKind == JsonValueKind.String && f.GetString() is { Length: > 0 } p) list[^1].Files.Add(Resolve(p));
        }
        return list;

        // Relative paths are taken from the catalogue's folder.
        string Resolve(string p) => p.Length == 0 || Path.IsPathRooted(p) ? p : Path.Combine(Path.GetDirectoryName(path) ?? "", p);
    }
}
