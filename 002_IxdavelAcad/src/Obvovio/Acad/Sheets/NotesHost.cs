using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Obvovio.Core.Sheets;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The sources of the sheets' notes: each sheet (by its id) registers how its substitutions,
/// flags and table are read off a drawing; the notes read them through here.
/// </summary>
public static class NotesHost
{
    /// <summary>The cable lines' notes sheet.</summary>
    public const string KlNotesHandle = "KL_NOTES";
    /// <summary>The cable lines' documents sheet.</summary>
    public const string KlDocsNotesHandle = "KL_DOCS_NOTES";

    sealed class Source
    {
        public Func<Database, Dictionary<string, string>> Subs;
        public Func<Database, HashSet<string>> Flags;
        public Func<Database, List<string[]>> Table;
        public string Catalog;
        public Func<Database, string> Caption;
    }

    static readonly Dictionary<string, Source> Sources = new(StringComparer.Ordinal);

    /// <summary>Registers a sheet's sources; a later registration of the id replaces it.
    /// <paramref name="catalog"/> names the sheet's phrase catalogue (the id when null),
    /// <paramref name="caption"/> gives the sheet's caption.</summary>
    public static void Register(string id, Func<Database, Dictionary<string, string>> subs,
        Func<Database, HashSet<string>> flags, Func<Database, List<string[]>> table,
        string catalog, Func<Database, string> caption)
    {
        lock (Sources)
            Sources[id] = new Source { Subs = subs, Flags = flags, Table = table, Catalog = catalog, Caption = caption };
    }

    static Source Find(string id)
    {
        lock (Sources) return Sources.TryGetValue(id ?? "", out var s) ? s : null;
    }

    /// <summary>What the drawing says for the sheet's notes; empty for a sheet not registered.</summary>
    public static NoteFacts Read(string id, Database db)
    {
        var facts = new NoteFacts();
        var s = Find(id);
        if (s == null) return facts;
        if (s.Subs?.Invoke(db) is { } subs)
            foreach (var kv in subs) facts.Subs[kv.Key] = kv.Value ?? "";
        if (s.Flags?.Invoke(db) is { } flags)
            facts.Flags.UnionWith(flags);
        return facts;
    }

    /// <summary>The facts the notes' conditions are checked against.</summary>
    public static NoteFacts Facts(string id, Database db) => Read(id, db);

    /// <summary>The sheet's table: each row's first cell as its key, the other cells, and the
    /// whole row as one line; null when the sheet has no table.</summary>
    public static NoteTable ReadSheetTable(string id, Database db)
    {
        var rows = Find(id)?.Table?.Invoke(db);
        if (rows == null) return null;
        var t = new NoteTable { Caption = Find(id).Caption?.Invoke(db) ?? "" };
        foreach (var r in rows.Where(r => r != null && r.Length > 0))
            t.Rows.Add((r[0] ?? "", r.Skip(1).Select(c => c ?? "").ToArray(), string.Join(" ", r.Where(c => !string.IsNullOrEmpty(c)))));
        return t;
    }

    /// <summary>The catalogue title the sheet's phrases are read from.</summary>
    public static string CatalogOf(string id) => Find(id)?.Catalog ?? id;
}

/// <summary>A sheet's table for the notes.</summary>
public sealed class NoteTable
{
    public string Caption { get; set; } = "";
    public List<(string Key, string[] Cells, string Line)> Rows { get; } = new();
}

/// <summary>The general-data notes of a sheet.</summary>
public static class GeneralData
{
    /// <summary>
    /// The notes' text for the sheet without drawing anything: the phrases of its catalogue that
    /// apply to the drawing's facts, substitutions put in, one a line (plain); and the phrases'
    /// topics, the bold headings, in their order (bold).
    /// </summary>
    public static (string plain, string bold) RunQuiet(Autodesk.AutoCAD.ApplicationServices.Document doc, string id)
    {
        var facts = NotesHost.Read(id, doc.Database);
        var cat = NoteCatalog.For(NotesHost.CatalogOf(id));
        if (cat == null) return ("", "");
        var used = cat.Phrases.Where(p => p.Applies(facts)).ToList();
        var plain = string.Join("\n", used.Select(p => Fill(p.Text, facts)));
        var bold = string.Join("\n", used.Select(p => p.Topic).Where(t => t.Length > 0).Distinct());
        return (plain, bold);
    }

    /// <summary>A phrase's text with its substitutions put in; one without a value stays as written.</summary>
    public static string Fill(string text, NoteFacts facts)
    {
        var s = text ?? "";
        foreach (var k in Notes.SubsOf(s).ToList())
            if (facts.Subs.TryGetValue(k, out var v)) s = s.Replace("{" + k + "}", v);
        return s;
    }
}
