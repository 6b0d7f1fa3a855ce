using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;

namespace Obvovio.Core.Sheets;

/// <summary>
/// Translating the stamp between the project's card and the drawing's own attribute names.
/// </summary>
public static class StampFields
{
    /// <summary>The signing date.</summary>
    public const string Date = "ДАТА";
    /// <summary>The chief project engineer.</summary>
    public const string Chief = "ГИП";
    /// <summary>The designer.</summary>
    public const string Designer = "Разраб.";
    /// <summary>The one who checks.</summary>
    public const string Checker = "Пров.";
    /// <summary>The norm controller.</summary>
    public const string Norm = "Н. контр.";
    /// <summary>The one who approves.</summary>
    public const string Approver = "Утв.";
    /// <summary>The stage of the work.</summary>
    public const string Stage = StampTags.Stage;
    /// <summary>The object under construction.</summary>
    public const string ObjectName = StampTags.Object;

    /// <summary>The card, fields by their drawing's names.</summary>
    public static Dictionary<string, string> ToDict(StampData d) => new(StringComparer.OrdinalIgnoreCase)
    {
        [StampTags.Object] = d.Object,
        [StampTags.Building] = d.Building,
        [StampTags.Document] = d.Code,
        [StampTags.Stage] = d.Stage,
        [StampTags.Organization] = d.Organization,
        [StampTags.SignDate] = d.Date,
        [StampTags.SignChief] = d.ChiefEngineer,
        [StampTags.SignDesigner] = d.Designer,
        [StampTags.SignChecker] = d.Checker,
        [StampTags.SignNormController] = d.NormController,
        [StampTags.SignApprover] = d.Approver
    };

    /// <summary>
    /// A card given by the drawing's field names, read back into stamp data; a missing field reads empty.
    /// </summary>
    public static StampData FromDict(IReadOnlyDictionary<string, string> f)
    {
        // An exact key is tried first, then a case-insensitive scan, so a dictionary with an
        // ordinal comparer still matches; a null dictionary or value reads "".
        string G(string name) => f is null ? ""
            : f.TryGetValue(name, out var v) ? (v ?? "").Trim()
            : f.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.Trim() ?? "";
        return new StampData
        {
            Object = G(StampTags.Object),
            Building = G(StampTags.Building),
            Code = G(StampTags.Document),
            Stage = G(StampTags.Stage),
            Organization = G(StampTags.Organization),
            Date = G(StampTags.SignDate),
            ChiefEngineer = G(StampTags.SignChief),
            Designer = G(StampTags.SignDesigner),
            Checker = G(StampTags.SignChecker),
            NormController = G(StampTags.SignNormController),
            Approver = G(StampTags.SignApprover)
        };
    }

    /// <summary>
    /// Merges the card with the values read off the stamps: the card wins where it has a value; an
    /// empty card field takes the stamps' value and is listed as taken; a stamp value that differs
    /// from the card's is listed as differing.
    /// </summary>
    public static StampData Merge(StampData card, StampData stamps,
        out List<string> taken, out List<string> differs)
    {
        var t = new List<string>();
        var dd = new List<string>();
        var r = new StampData
        {
            Object = Pick(StringTable.mO(), card.Object, stamps.Object),
            Building = Pick(StringTable.mo(), card.Building, stamps.Building),
            Code = Pick(StringTable.mP(), card.Code, stamps.Code),
            Stage = Pick(StringTable.mp(), card.Stage, stamps.Stage),
            Organization = Pick(StringTable.mQ(), card.Organization, stamps.Organization),
            Date = Pick(StringTable.mq(), card.Date, stamps.Date),
            ChiefEngineer = Pick(StampTags.SignChief, card.ChiefEngineer, stamps.ChiefEngineer),
            Designer = Pick(StringTable.mR(), card.Designer, stamps.Designer),
            Checker = Pick(StringTable.mr(), card.Checker, stamps.Checker),
            NormController = Pick(StringTable.mS(), card.NormController, stamps.NormController),
            Approver = Pick(StringTable.ms(), card.Approver, stamps.Approver)
        };
        taken = t;
        differs = dd;
        return r;

        // Both sides are trimmed before comparing, so whitespace alone never counts as a
        // difference.
        string Pick(string name, string card, string stamp)
        {
            card = (card ?? "").Trim();
            stamp = (stamp ?? "").Trim();
            if (card.Length == 0)
            {
                if (stamp.Length > 0)
                    t.Add(name);
                return stamp;
            }
            // The comparison is ordinal and case-sensitive, so a change of case is listed as
            // differing.
            if (stamp.Length > 0 && !string.Equals(stamp, card, StringComparison.Ordinal))
                dd.Add(name + " " + (stamp.Length > 28 ? stamp[..28] + "…" : stamp) + "→" + card);
            return card; // the project's card is the project's own answer
        }
    }
}
