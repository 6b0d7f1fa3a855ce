using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Obvovio.Core.Sheets;

/// <summary>What a drawing says about itself for its notes: the flags that hold and the
/// values to put in place of the phrases' substitutions.</summary>
public sealed class NoteFacts
{
    public HashSet<string> Flags { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, string> Subs { get; } = new(StringComparer.Ordinal);
}

/// <summary>The phrases chosen for a sheet: phrase id and its edited text (null keeps the
/// phrase's own text).</summary>
public sealed class NoteSelection
{
    public Dictionary<string, string> Chosen { get; } = new(StringComparer.Ordinal);
}

/// <summary>The phrases one sheet's notes are made of.</summary>
public sealed partial class NoteCatalog
{
    /// <summary>The folder the catalogues ship in, beside the plug-in.</summary>
    public const string FolderName = "Notes";

    public string Title { get; set; } = "";
    public List<NotePhrase> Phrases { get; } = new();

    static readonly Dictionary<string, NoteCatalog> Loaded = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The catalogue of the sheet with this title, read once from
    /// <c>Notes/&lt;title&gt;.json</c> beside the plug-in; null when it does not ship.</summary>
    public static NoteCatalog For(string title)
    {
        title ??= "";
        lock (Loaded)
        {
            if (Loaded.TryGetValue(title, out var c)) return c;
            var dir = Path.Combine(Path.GetDirectoryName(typeof(NoteCatalog).Assembly.Location) ?? "", FolderName);
            var path = title.Length == 0 || title.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                ? null : Path.Combine(dir, title + ".json");
            c = path != null && File.Exists(path) ? Parse(title, File.ReadAllText(path)) : null;
            Loaded[title] = c;
            return c;
        }
    }

    /// <summary>A catalogue from its JSON: an array of phrases {id, topic, text, refs, when}.</summary>
    public static NoteCatalog Parse(string title, string json)
    {
        var cat = new NoteCatalog { Title = title };
        var list = JsonSerializer.Deserialize<List<NotePhrase>>(json,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new();
        cat.Phrases.AddRange(list.Where(p => p != null && p.Id.Length > 0));
        return cat;
    }
}

/// <summary>The rules of the notes' conditions and references.</summary>
public static class Notes
{
    /// <summary>
    /// Whether a phrase's condition holds for the facts. The condition is alternatives split by
    /// '|', each a conjunction of flags split by '&amp;'; a flag led by '!' must not hold. An empty
    /// condition always holds.
    /// </summary>
    public static bool Holds(string when, NoteFacts facts)
    {
        if (string.IsNullOrWhiteSpace(when)) return true;
        var flags = facts?.Flags ?? new HashSet<string>();
        return when.Split('|').Any(alt => alt.Split('&').Select(t => t.Trim()).Where(t => t.Length > 0)
            .All(t => t[0] == '!' ? !flags.Contains(t[1..].Trim()) : flags.Contains(t)));
    }

    /// <summary>The flags a condition names, without negation.</summary>
    public static IEnumerable<string> FlagsOf(string when) =>
        (when ?? "").Split('|', '&').Select(t => t.Trim().TrimStart('!').Trim()).Where(t => t.Length > 0).Distinct();

    static readonly Regex SubRx = new(@"\{([^{}]+)\}", RegexOptions.CultureInvariant);

    /// <summary>The substitutions a text names, as <c>{name}</c>.</summary>
    public static IEnumerable<string> SubsOf(string text) =>
        SubRx.Matches(text ?? "").Select(m => m.Groups[1].Value).Distinct();

    /// <summary>The references of the chosen phrases: reference and the phrase it comes from,
    /// in catalogue order.</summary>
    public static IEnumerable<KeyValuePair<string, string>> References(NoteCatalog catalog, NoteSelection selection) =>
        catalog.Phrases.Where(p => selection.Chosen.ContainsKey(p.Id))
            .SelectMany(p => p.Refs.Select(r => new KeyValuePair<string, string>(r, p.Id)));
}
