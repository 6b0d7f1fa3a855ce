using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvovio.Core.Sheets;

public sealed partial class NoteCatalog
{
    /// <summary>The substitutions the phrases' texts name, each with the ids of the phrases that
    /// name it, in catalogue order.</summary>
    public Dictionary<string, List<string>> Subs =>
        Phrases.SelectMany(p => Notes.SubsOf(p.Text).Select(s => (Sub: s, p.Id)))
            .GroupBy(x => x.Sub, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Select(x => x.Id).ToList(), StringComparer.Ordinal);

    /// <summary>The flags the phrases' conditions name, each with the ids of the phrases whose
    /// condition names it, in catalogue order.</summary>
    public Dictionary<string, List<string>> Flags =>
        Phrases.SelectMany(p => Notes.FlagsOf(p.When).Select(f => (Flag: f, p.Id)))
            .GroupBy(x => x.Flag, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Select(x => x.Id).ToList(), StringComparer.Ordinal);
}
