/*
 * Loads clearance norms for ВЛИ from one JSON file into plain lists and answers two lookups over
 * them. Load reads the header strings, the groups array, the records with their point lists, and
 * the road object with its cases. A missing or wrongly typed field becomes an empty string or
 * false, and a section that is missing or of the wrong kind leaves its list empty. Group finds a
 * group by name, and Road picks the first road case that fits a place, build and curb. List order
 * follows the file, which Road's first-match rule depends on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Core.Reference;

/// <summary>
/// Нормы расстояний от ВЛИ: группы, записи и случаи для проезда, загружаемые из JSON.
/// </summary>
public sealed class VliNorms
{
    public string Document { get; private set; } = "";
    public string Approved { get; private set; } = "";
    public string Rules { get; private set; } = "";
    public List<VliNormGroup> Groups { get; } = [];
    public List<VliNorm> Records { get; } = [];

    public string RoadTitle { get; private set; } = "";
    public string RoadWhy { get; private set; } = "";
    public string RoadKerbNote { get; private set; } = "";
    public string RoadFence { get; private set; } = "";
    public List<RoadCase> RoadCases { get; } = [];

    /// <summary>
    /// Ordinal, case-sensitive match. With duplicate names the first one wins, and an unknown name
    /// returns null.
    /// </summary>
    public VliNormGroup? Group(string name) => Groups.FirstOrDefault(g => g.Name == name);

    /// <summary>
    /// An empty Build or Curb on a case acts as a wildcard, so a wildcard case listed before a
    /// specific one hides it. Place must match exactly. Returns null when nothing matches.
    /// </summary>
    public RoadCase? Road(string place, string build, string curb) =>
        RoadCases.FirstOrDefault(r => r.Place == place
            && (r.Build == "" || r.Build == build)
            && (r.Curb == "" || r.Curb == curb));

    public static VliNorms Load(string path)
    {
        var n = new VliNorms();
        // The whole file is read into memory. Trailing commas are accepted, but a missing file or
        // malformed JSON throws. Every value is read out as a string or bool before the using
        // block disposes the document.
        using var doc = JsonDocument.Parse(File.ReadAllText(path),
            new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = doc.RootElement;
        n.Document = Text(root, "_document");
        n.Approved = Text(root, "_approved");
        n.Rules = Text(root, "_rules");

        if (root.TryGetProperty("groups", out var gr) && gr.ValueKind == JsonValueKind.Array)
        {
            foreach (var g in gr.EnumerateArray())
                n.Groups.Add(new VliNormGroup { Name = Text(g, "name"), Why = Text(g, "why"), Cramped = Text(g, "cramped") });
        }
        if (root.TryGetProperty("records", out var rec) && rec.ValueKind == JsonValueKind.Array)
        {
            foreach (var r in rec.EnumerateArray())
            {
                var item = new VliNorm
                {
                    Id = Text(r, "id"),
                    Group = Text(r, "group"),
                    Object = Text(r, "object"),
                    Value = Text(r, "value"),
                    Measure = Text(r, "measure"),
                    Main = Text(r, "main"),
                    Second = Text(r, "second"),
                    Pue = Text(r, "pue"),
                    Reduced = Text(r, "reduced"),
                    Note = Text(r, "note"),
                    Unverified = Bool(r, "unverified"),
                };
                // Entries in points that are not strings are skipped rather than turned into empty
                // strings.
                if (r.TryGetProperty("points", out var pts) && pts.ValueKind == JsonValueKind.Array)
                    foreach (var p in pts.EnumerateArray())
                        if (p.ValueKind == JsonValueKind.String) item.Points.Add(p.GetString() ?? "");
                n.Records.Add(item);
            }
        }
        // Road data is read only when "road" is a JSON object. Its cases keep file order for
        // Road's first-match search.
        if (root.TryGetProperty("road", out var road) && road.ValueKind == JsonValueKind.Object)
        {
            n.RoadTitle = Text(road, "title");
            n.RoadWhy = Text(road, "why");
            n.RoadKerbNote = Text(road, "kerb_note");
            n.RoadFence = Text(road, "fence");
            if (road.TryGetProperty("cases", out var rc) && rc.ValueKind == JsonValueKind.Array)
                foreach (var c in rc.EnumerateArray())
                    n.RoadCases.Add(new RoadCase
                    {
                        Place = Text(c, "place"),
                        Build = Text(c, "build"),
                        Curb = Text(c, "curb"),
                        Value = Text(c, "value"),
                        Measure = Text(c, "measure"),
                        Main = Text(c, "main"),
                        Second = Text(c, "second"),
                        Reduced = Text(c, "reduced"),
                        Note = Text(c, "note"),
                        Unverified = Bool(c, "unverified"),
                        Fence = Bool(c, "fence"),
                        Scheme = Text(c, "scheme"),
                    });
        }
        return n;
    }

    /// <summary>
    /// Text gives "" for a missing property, JSON null, a number or any other non-string. Bool is
    /// true only for the JSON literal true, so a string "true" or the number 1 reads as false.
    /// </summary>
    internal static string Text(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    internal static bool Bool(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;
}

/// <summary>Группа норм: название и обоснование.</summary>
public sealed class VliNormGroup
{
    public string Name { get; set; } = "";
    public string Why { get; set; } = "";
    public string Cramped { get; set; } = "";
}

public sealed class VliNorm
{
    public string Id { get; set; } = "";
    public string Group { get; set; } = "";
    public string Object { get; set; } = "";
    public string Value { get; set; } = "";
    public string Measure { get; set; } = "";
    private string _main = "";
    /// <summary>
    /// The raw value set by Load is stored, and Norms385.L is applied to it on every read, not once
    /// at load.
    /// </summary>
    public string Main { get => Norms385.L(_main); set => _main = value; }
    private string _second = "";
    public string Second { get => Norms385.L(_second); set => _second = value; }
    public string Pue { get; set; } = "";
    public string Reduced { get; set; } = "";
    public string Note { get; set; } = "";
    public bool Unverified { get; set; }
    public List<string> Points { get; } = [];
}

/// <summary>Строка таблицы проезда: действующая норма к объекту.</summary>
public sealed class RoadCase
{
    public string Place { get; set; } = "";
    public string Build { get; set; } = "";
    public string Curb { get; set; } = "";
    public string Value { get; set; } = "";
    public string Measure { get; set; } = "";
    /// <summary>
    /// Unlike VliNorm, these values are stored and returned unchanged.
    /// </summary>
    public string Main { get; set; } = "";
    public string Second { get; set; } = "";
    public string Reduced { get; set; } = "";
    public string Note { get; set; } = "";
    public bool Unverified { get; set; }
    public bool Fence { get; set; }
    public string Scheme { get; set; } = "";
}
