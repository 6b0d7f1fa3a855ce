/*
 * Loads a catalog of crossing variants from a JSON file and finds variants by a composite key.
 * Load reads two document-level strings, then builds one CrossingVariant per element of an array.
 * Str and Num turn missing or wrongly typed properties into a fallback string or null instead of
 * failing. Each variant builds its own Key and Title, and the catalog builds document reference
 * text from its prefix, the sheet and the variant number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Kl;

/// <summary>
/// Variant peresecheniya iz kataloga: list, nomer varianta, zashchita, truba i ee dlina, minimal'naya glubina.
/// </summary>
public sealed class CrossingVariant
{
    public string Sheet { get; set; } = CoreStringTable.C();
    public int VariantNo { get; set; }
    public string Section { get; set; } = CoreStringTable.C();
    public string Label { get; set; } = CoreStringTable.C();
    public string TableName { get; set; } = CoreStringTable.C();
    public string Position { get; set; } = CoreStringTable.C();
    public double? VerticalMm { get; set; }
    public string Protection { get; set; } = CoreStringTable.C();
    public bool Pipe { get; set; }
    public string WidthLabel { get; set; } = CoreStringTable.C();
    public double EachSideM { get; set; }
    public double FixedM { get; set; }
    public string PipeLengthRule { get; set; } = CoreStringTable.C();
    public string Note { get; set; } = CoreStringTable.C();
    public string Norm { get; set; } = CoreStringTable.C();
    public string Doc { get; set; } = CoreStringTable.C();
    public int MinDepthMm { get; set; }
    public string MinDepthSource { get; set; } = CoreStringTable.C();

    /// <summary>
    /// Key combines Sheet, VariantNo and Section, and Find matches against it.
    /// </summary>
    public string Key => string.Format(CoreStringTable.Pn(), Sheet, VariantNo, Section);

    /// <summary>
    /// Prefers the explicit document text, then the sheet with a variant number, then the sheet
    /// with its section, then the sheet alone; a variant number is used only when positive.
    /// </summary>
    public string Title
        => Doc.Length > 0
            ? Doc + (VariantNo > 0 ? string.Format(CoreStringTable.Pp(), VariantNo) : CoreStringTable.C())
            : VariantNo > 0
                ? string.Format(CoreStringTable.PP(), Sheet, VariantNo)
                : Section.Length > 0
                    ? CoreStringTable.PO() + Sheet + CoreStringTable.Po() + Section
                    : CoreStringTable.PO() + Sheet;

    /// <summary>Dlina truby: shirina + zapas po obe storony + fiksirovannaya dobavka; bez truby - 0.</summary>
    public double PipeLengthM(double widthM) => Pipe ? Math.Max(0, widthM) + 2 * EachSideM + FixedM : 0;
}

/// <summary>
/// Holds the variants together with the document prefix and trench-type sheet read from the same
/// file; the setters are private, so only Load fills them.
/// </summary>
public sealed class CrossingCatalog
{
    public List<CrossingVariant> Variants { get; } = [];
    public string DocumentPrefix { get; private set; } = CoreStringTable.C();
    public string TrenchTypeSheet { get; private set; } = CoreStringTable.C();

    /// <summary>
    /// Returns null when no key matches, and the first variant when several share a key.
    /// </summary>
    public CrossingVariant? Find(string key) => Variants.FirstOrDefault(v => v.Key == key);

    public IEnumerable<string> Kinds => Variants.Select(v => v.TableName).Distinct();

    /// <summary>
    /// An explicit Doc wins; otherwise the prefix and sheet, followed for a positive variant number
    /// by a separator and that number in the invariant culture.
    /// </summary>
    public string DocText(CrossingVariant v)
        => v.Doc.Length > 0
            ? v.Doc
            : DocumentPrefix + v.Sheet + (v.VariantNo > 0 ? CoreStringTable.PQ() + v.VariantNo.ToString(CultureInfo.InvariantCulture) : CoreStringTable.C());

    public string TrenchDocText => DocumentPrefix + TrenchTypeSheet;

    public static CrossingCatalog Load(string path)
    {
        var c = new CrossingCatalog();
        // The whole file is parsed at once with trailing commas allowed; the JsonDocument is
        // disposed when Load ends, after every value has been copied into plain properties.
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = doc.RootElement;
        c.DocumentPrefix = Str(root, CoreStringTable.Pq());
        c.TrenchTypeSheet = Str(root, CoreStringTable.PR());
        // Without the array property the catalog has no variants. EachSideM and FixedM are read in
        // millimetres and divided by 1000, so 500 becomes 0.5 m. The int casts drop any fraction,
        // and Pipe is set only by a JSON true.
        if (root.TryGetProperty(CoreStringTable.jq(), out var items))
            foreach (var e in items.EnumerateArray())
                c.Variants.Add(new CrossingVariant
                {
                    Sheet = Str(e, CoreStringTable.dp()),
                    VariantNo = (int)Num(e, CoreStringTable.Pr()).GetValueOrDefault(),
                    Section = Str(e, CoreStringTable.Mo()),
                    Label = Str(e, CoreStringTable.Kp()),
                    TableName = Str(e, CoreStringTable.PS()),
                    Position = Str(e, CoreStringTable.Ps()),
                    VerticalMm = Num(e, CoreStringTable.PT()),
                    Protection = Str(e, CoreStringTable.Pt()),
                    Pipe = e.TryGetProperty(CoreStringTable.PU(), out var p) && p.ValueKind == JsonValueKind.True,
                    WidthLabel = Str(e, CoreStringTable.Pu()),
                    EachSideM = Num(e, CoreStringTable.PV()).GetValueOrDefault() / 1000,
                    FixedM = Num(e, CoreStringTable.Pv()).GetValueOrDefault() / 1000,
                    PipeLengthRule = Str(e, CoreStringTable.PW()),
                    Note = Str(e, CoreStringTable.CL()),
                    Norm = Str(e, CoreStringTable.Pw()),
                    Doc = Str(e, CoreStringTable.PX()),
                    MinDepthMm = (int)Num(e, CoreStringTable.Px()).GetValueOrDefault(),
                    MinDepthSource = Str(e, CoreStringTable.PY()),
                });
        return c;
    }

    /// <summary>
    /// Only JSON strings are read; a number or a missing property gives the fallback string.
    /// </summary>
    internal static string Str(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? CoreStringTable.C() : CoreStringTable.C();

    /// <summary>
    /// Only JSON numbers are read, so a numeric string gives null, which Load turns into 0 through
    /// GetValueOrDefault.
    /// </summary>
    internal static double? Num(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : null;
}
