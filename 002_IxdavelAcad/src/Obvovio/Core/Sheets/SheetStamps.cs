using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using App.Text;
using Obvovio.Core.Docs;
using Obvovio.Core.Sections;
using Obvovio.Core.Worlds;

namespace Obvovio.Core.Sheets;

/// <summary>
/// Literal names of the title-block fields on drawings, and the rules for reading sheet
/// information off a drawing and writing it back.
/// </summary>
public static class SheetStamps
{
    /// <summary>The sheet title.</summary>
    public const string TagTitle = "НАЗВАНИЕ_ЛИСТА";
    /// <summary>Index of the sheet.</summary>
    public const string TagSheet = "ЛИСТ";
    /// <summary>Number of all sheets.</summary>
    public const string TagSheets = "ЛИСТОВ";
    /// <summary>Document the sheet belongs to — its <i>base</i> code plus a marking suffix.</summary>
    public const string TagDocument = "ДОКУМЕНТ";
    /// <summary>The format of the sheet.</summary>
    public const string TagFormat = "ФОРМАТ";
    /// <summary>The object under construction.</summary>
    public const string TagObject = "ОБЪЕКТ_СТРОИТЕЛЬСТВА";
    /// <summary>The building or structure it concerns.</summary>
    public const string TagBuilding = "ЗДАНИЕ(СООРУЖЕНИЕ)";
    /// <summary>The designing organization.</summary>
    public const string TagOrganization = "ОРГАНИЗАЦИЯ";
    /// <summary>The stage of the work (Р, П, И).</summary>
    public const string TagStage = "СТАДИЯ";
    /// <summary>
    /// The signed rows of a main title-block.
    /// </summary>
    public const int SignRows = 6;
    /// <summary>
    /// Whether the title is the <i>general data</i> caption.
    /// </summary>
    public static bool IsGeneralData(string title) =>
        (title ?? "").TrimStart().StartsWith(SheetStyle.GeneralData, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether a block's tags are those of a sheet frame: it carries both the sheet title and the sheet number.
    /// </summary>
    public static bool IsFrame(IEnumerable<string> tags)
    {
        // The set ignores case, so a tag written in any case still marks the block as a frame;
        // duplicate tags collapse.
        var t = new HashSet<string>(tags, StringComparer.OrdinalIgnoreCase);
        return t.Contains(StampTags.SheetTitle) && t.Contains(StampTags.Sheet);
    }

    /// <summary>The marking suffix of a drawing number, or empty when there is none.</summary>
    public static string Suffix(string document) => SuffixRx.Match((document ?? "").Trim()) is { Success: true } m
        ? m.Value
        : "";

    /// <summary>The document number without its marking suffix.</summary>
    public static string BaseCode(string document)
    {
        // Trimming first keeps the suffix match and the cut on the same string, so the slice
        // length lines up.
        var d = (document ?? "").Trim();
        var s = Suffix(d);
        // Cutting by the matched length assumes the match ends the string; with no match the whole
        // trimmed code comes back.
        return s.Length > 0 ? d[..^s.Length] : d;
    }

    /// <summary>A signing stamp's role, read off its caption — empty caption, reading nothing.</summary>
    public static StampRole Role(string caption)
    {
        // Only letters are kept and lowered, so "Н. контр." and "Нконтр" read alike; digits, dots
        // and spaces never decide the role.
        var n = new string((caption ?? "").Where(char.IsLetter).ToArray()).ToLowerInvariant();
        // The order of tests matters where one caption's letters begin with another's; the first
        // role that matches wins, and anything unmatched, including an empty caption, is None.
        return n.StartsWith(SheetStyle.ChiefEngineer, StringComparison.Ordinal) ? StampRole.ChiefEngineer
            : n.StartsWith(SheetStyle.Designer, StringComparison.Ordinal) ? StampRole.Designer
            : n.StartsWith(SheetStyle.Checker, StringComparison.Ordinal) ? StampRole.Checker
            : n.StartsWith(SheetStyle.NormController, StringComparison.Ordinal)
              || n.StartsWith(SheetStyle.NormControl, StringComparison.Ordinal) ? StampRole.NormController
            : n.StartsWith(SheetStyle.Approves, StringComparison.Ordinal) ? StampRole.Approver
            : StampRole.None;
    }

    /// <summary>
    /// The order the sheets stand in, numbered anew within each suffix group; the group without a
    /// suffix comes first. Within a group the general-data sheet opens, then the sheets that carry a
    /// number follow by it, then the rest — by tab order, then top to bottom, then left to right.
    /// </summary>
    public static List<SheetEntry> Order(IEnumerable<SheetFrame> frames)
    {
        var result = new List<SheetEntry>();
        // Groups are keyed case-insensitively, so "-КЖ" and "-кж" share one numbering; the bool
        // key puts the empty suffix first, since false sorts before true.
        foreach (var g in frames.GroupBy(f => Suffix(f.Document), StringComparer.OrdinalIgnoreCase)
                     .OrderBy(g => g.Key.Length > 0).ThenBy(g => g.Key, StringComparer.Ordinal))
        {
            // Numbering restarts at 1 for every suffix group, so two groups can each have a sheet
            // 1.
            var number = 1;
            // The list is materialised before numbering, so the number follows the final sort and
            // not the input order.
            foreach (var f in g.OrderBy(Position).ThenBy(f => f.TabOrder)
                         .ThenByDescending(f => f.Y).ThenBy(f => f.X).ToList())
                result.Add(new SheetEntry { Frame = f, Number = number++, Title = f.Title });
        }
        return result;
    }

    /// <summary>
    /// A sheet's own number sorts by value; an unnumbered general-data sheet goes before every
    /// number and any other unnumbered sheet after all of them. Equal numbers fall back to tab
    /// order, then Y descending, then X.
    /// </summary>
    private static int Position(SheetFrame f) =>
        f.Number ?? (IsGeneralData(f.Title) ? int.MinValue : int.MaxValue);

    /// <summary>
    /// The two lists of the documentation: number and title for the sheets without a marking suffix,
    /// and designation and title for the suffixed documents, one row per suffix.
    /// </summary>
    public static (List<(int No, string Name)> Own, List<(string Designation, string Name)> Typical) Lists(
        IEnumerable<SheetFrame> frames)
    {
        // Both lists come from one ordering, so their numbers agree with what Values writes onto
        // the sheets.
        var ordered = Order(frames);
        var own = ordered.Where(e => Suffix(e.Frame.Document).Length == 0).Select(e => (e.Number, e.Title)).ToList();
        // For each suffix only the first-numbered sheet is kept, giving one row per reused
        // document with its full designation and that sheet's title.
        var typical = ordered.Where(e => Suffix(e.Frame.Document).Length > 0)
            .GroupBy(e => Suffix(e.Frame.Document), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.OrderBy(e => e.Number).First())
            .Select(e => (e.Frame.Document, e.Title)).ToList();
        return (own, typical);
    }

    /// <summary>Who signs, and with what: the most common nonempty value per field, over the frames in hand.</summary>
    public static StampData Read(IReadOnlyCollection<SheetFrame> frames)
    {
        // A row whose caption reads as the role supplies either its date tag (Date+row) or its
        // signer tag (row+Signer+row); the values from every frame and row are then voted on
        // together.
        string Common(StampRole role, bool date = true) => MostCommon(from f in frames
            from r in Enumerable.Range(1, SignRows)
            where Role(f.Get(ToInvariantText(r))) == role
            select f.Get(date
                ? StampTags.Date + ToInvariantText(r)
                : ToInvariantText(r) + StampTags.Signer + ToInvariantText(r)));

        // Each field is voted on by itself, so the result may mix values from different sheets; a
        // field with no nonempty value reads empty.
        return new StampData
        {
            Object = MostCommon(frames.Select(f => f.Get(StampTags.Object))),
            Building = MostCommon(frames.Select(f => f.Get(StampTags.Building))),
            Code = MostCommon(frames.Select(f => BaseCode(f.Document))),
            Stage = MostCommon(frames.Select(f => f.Get(StampTags.Stage))),
            Organization = MostCommon(frames.Select(f => f.Get(StampTags.Organization))),
            Date = MostCommon(new[] { StampRole.ChiefEngineer, StampRole.Designer, StampRole.Checker,
                StampRole.NormController, StampRole.Approver }.Select(r => Common(r))),
            ChiefEngineer = Common(StampRole.ChiefEngineer, false),
            Designer = Common(StampRole.Designer, false),
            Checker = Common(StampRole.Checker, false),
            NormController = Common(StampRole.NormController, false),
            Approver = Common(StampRole.Approver, false)
        };
    }

    private static readonly Regex SuffixRx = new(StringTable.mn(), RegexOptions.CultureInvariant);

    internal static string ToInvariantText(int n) => n.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Values are trimmed before grouping, so " A" and "A" count as one; ties go to the value seen
    /// first, since OrderByDescending keeps input order. An empty input gives "".
    /// </summary>
    internal static string MostCommon(IEnumerable<string> v) =>
        v.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim())
            .GroupBy(s => s).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault() ?? "";

    /// <summary>
    /// The attributes to write into one sheet's title-block — <i>its</i> number, <i>its</i> suffix-based
    /// cipher, its title, and the stamp's own data. A tag the drawing does not carry is not written
    /// (<see cref="SheetFrame.Has"/>).
    /// </summary>
    public static Dictionary<string, string> Values(SheetFrame frame, int number, int total,
        string title, StampData data)
    {
        var res = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        void Put(string tag, string val)
        {
            // Only tags the frame carries are written, so a block's attributes are never added to.
            if (frame.Has(tag))
                res[tag] = val ?? "";
        }
        Put(StampTags.SheetTitle, (title ?? "").Trim());
        Put(StampTags.Sheet, number.ToString(CultureInfo.InvariantCulture));
        // Only sheet 1 shows the total; every other sheet gets its count cleared. With total 12
        // and number 1 it writes "12", with number 2 it writes "".
        Put(StampTags.Sheets, number == 1 ? total.ToString(CultureInfo.InvariantCulture) : "");
        Put(StampTags.Object, data.Object.Trim());
        Put(StampTags.Building, data.Building.Trim());
        Put(StampTags.Organization, data.Organization.Trim());
        Put(StampTags.Stage, data.Stage.Trim());
        // An empty code leaves the document tag as it is rather than writing a bare suffix.
        if (data.Code.Trim().Length > 0)
            Put(StampTags.Document, data.Code.Trim() + Suffix(frame.Document));
        for (var r = 1; r <= SignRows; r++)
        {
            var row = r.ToString(CultureInfo.InvariantCulture);
            var who = Role(frame.Get(row)) switch
            {
                StampRole.ChiefEngineer => data.ChiefEngineer,
                StampRole.Designer => data.Designer,
                StampRole.Checker => data.Checker,
                StampRole.NormController => data.NormController,
                StampRole.Approver => data.Approver,
                _ => null
            };
            // A row with no recognised role is left untouched, both signer and date.
            if (who is null)
                continue;
            Put(row + StampTags.Signer + row, who.Trim());
            // The date is written only beside a name, so a cleared signer also clears its date.
            Put(StampTags.Date + row, who.Trim().Length > 0 ? data.Date.Trim() : "");
        }
        return res;
    }
}
