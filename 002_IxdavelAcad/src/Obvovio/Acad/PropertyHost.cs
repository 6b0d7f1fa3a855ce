using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Obvovio.Acad;

/// <summary>
/// The properties cards of objects: each card says which objects it is for and describes one as
/// rows (dictionaries of a row's fields); objects replaced by an edit are followed to their new id.
/// </summary>
public static class PropertyHost
{
    sealed class Card
    {
        public string Section;
        public string Title;
        public Func<ObjectId, bool> Match;
        public Func<ObjectId, List<Dictionary<string, object>>> Describe;
    }

    static readonly List<Card> Cards = new();
    static readonly Dictionary<ObjectId, ObjectId> Replacements = new();

    /// <summary>Registers a card; a card of the same section and title is replaced.</summary>
    public static void Register(string section, string title, Func<ObjectId, bool> match,
        Func<ObjectId, List<Dictionary<string, object>>> describe)
    {
        lock (Cards)
        {
            Cards.RemoveAll(c => c.Section == section && c.Title == title);
            Cards.Add(new Card { Section = section, Title = title, Match = match, Describe = describe });
        }
    }

    /// <summary>The id an object now has, following every replacement made since.</summary>
    public static ObjectId Current(ObjectId id)
    {
        lock (Replacements)
        {
            // The hop count stops a cycle of replacements from looping.
            for (var hops = 0; hops <= Replacements.Count && Replacements.TryGetValue(id, out var next); hops++)
                id = next;
        }
        return id;
    }

    /// <summary>Records that an edit put a new object in place of an old one.</summary>
    public static void Replaced(ObjectId oldId, ObjectId newId)
    {
        if (oldId == newId) return;
        lock (Replacements) Replacements[oldId] = newId;
    }

    /// <summary>The section and title of the first card for the object; null when none is.</summary>
    public static (string, string)? Find(ObjectId id)
    {
        id = Current(id);
        List<Card> cards;
        lock (Cards) cards = Cards.ToList();
        foreach (var c in cards)
            if (c.Match(id)) return (c.Section, c.Title);
        return null;
    }

    /// <summary>The rows of the first card for the object; empty when none is for it.</summary>
    public static List<Dictionary<string, object>> Describe(ObjectId id)
    {
        id = Current(id);
        List<Card> cards;
        lock (Cards) cards = Cards.ToList();
        var card = cards.FirstOrDefault(c => c.Match(id));
        return card?.Describe(id) ?? new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// The rows several objects share: the first object's rows whose first field (the row's
    /// caption) every other object's card has too, in the first object's order.
    /// </summary>
    public static List<Dictionary<string, object>> Common(ObjectId[] ids)
    {
        if (ids == null || ids.Length == 0) return new List<Dictionary<string, object>>();
        var first = Describe(ids[0]);
        var others = ids.Skip(1).Select(i => new HashSet<object>(Describe(i).Select(Caption))).ToList();
        return first.Where(r => others.All(o => o.Contains(Caption(r)))).ToList();
    }

    static object Caption(Dictionary<string, object> row) => row.Count > 0 ? row.First().Value ?? "" : "";

    /// <summary>A short message about a property's value on the command line; a warning is marked.</summary>
    public static void Notice(string text, bool warning)
    {
        var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Editor;
        ed?.WriteMessage("\n" + (warning ? "! " : "") + text);
    }
}
