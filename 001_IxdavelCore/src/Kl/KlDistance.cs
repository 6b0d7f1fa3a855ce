/*
 * Reads a clearance catalogue from a JSON file into a KlDistances object that holds the document
 * name, an approval text and a list of KlDistance records. Load parses the whole file, reads the
 * two top-level strings, then turns each element of the records array into one record through the
 * Str and Num helpers. The JSON keys come from DistanceJson constants. A missing or wrongly typed
 * property becomes "" or null instead of an error, so a sparse file still loads.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Ixdavel.Core.Kl;

/// <summary>One clearance record of the distance catalogue.</summary>
public sealed class KlDistance
{
    public string Id { get; set; } = "";
    public string Group { get; set; } = "";
    /// <summary>Как что называется.</summary>
    public string Object { get; set; } = "";
    /// <summary>Какая обстановка.</summary>
    public string Situation { get; set; } = "";
    /// <summary>О чём речь: расстояние, угол, высота, глубина.</summary>
    public string Measure { get; set; } = "";
    /// <summary>null where the catalogue gives no number.</summary>
    public double? ValueM { get; set; }
    /// <summary>Под условием, при котором отдельные значения допускаются.</summary>
    public string Condition { get; set; } = "";
    /// <summary>Допускаемое значение; null — без него.</summary>
    public double? ReducedM { get; set; }
    public string ReducedCondition { get; set; } = "";
    public string Protection { get; set; } = "";
    public string Clause { get; set; } = "";
    /// <summary>Строка справочника, из которой значение взято.</summary>
    public string Source { get; set; } = "";
    /// <summary>Где расстояние применяется и при чём сноска.</summary>
    public string Applies { get; set; } = "";
}

/// <summary>The clearance catalogue read from a JSON file.</summary>
public sealed class KlDistances
{
    public string Document { get; private set; } = "";
    public string Approved { get; private set; } = "";
    public List<KlDistance> Records { get; } = new();

    public static KlDistances Load(string path)
    {
        // The catalogue is filled in place. An unreadable file or malformed JSON throws from
        // ReadAllText or Parse and is not caught here.
        KlDistances catalog = new();
        using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path),
            new JsonDocumentOptions { AllowTrailingCommas = true });
        // Every element read below lives in the JsonDocument, which the using disposes when Load
        // returns, so all values are copied into strings and doubles before that.
        JsonElement root = doc.RootElement;
        catalog.Document = Str(root, DistanceJson.Document);
        catalog.Approved = Str(root, DistanceJson.Approved);
        // An absent records key, or one that is not an array, leaves Records empty without
        // throwing.
        if (root.TryGetProperty(DistanceJson.Records, out JsonElement points)
            && points.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement point in points.EnumerateArray())
            {
                // Records keep the file's array order. TryGetProperty throws on an element that is
                // not a JSON object.
                catalog.Records.Add(new KlDistance
                {
                    Id = Str(point, DistanceJson.Id),
                    Group = Str(point, DistanceJson.Group),
                    Object = Str(point, DistanceJson.Object),
                    Situation = Str(point, DistanceJson.Situation),
                    Measure = Str(point, DistanceJson.Measure),
                    ValueM = Num(point, DistanceJson.Value),
                    Condition = Str(point, DistanceJson.Condition),
                    ReducedM = Num(point, DistanceJson.Reduced),
                    ReducedCondition = Str(point, DistanceJson.AsReduced),
                    Protection = Str(point, DistanceJson.Protection),
                    Clause = Str(point, DistanceJson.Clause),
                    Source = Str(point, DistanceJson.Source),
                    Applies = Str(point, DistanceJson.Applies),
                });
            }
        }
        return catalog;
    }

    /// <summary>
    /// Gives "" when the key is absent or its value is not a JSON string, so a number or null there
    /// also yields "".
    /// </summary>
    internal static string Str(JsonElement obj, string key) =>
        obj.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? "" : "";

    /// <summary>
    /// Only a JSON number counts, so "2.5" written as a string gives null, the same as a missing
    /// key.
    /// </summary>
    internal static double? Num(JsonElement obj, string key) =>
        obj.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number
            ? v.GetDouble() : null;
}
