using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using aea;

namespace Ixdavel.Core.Kl;

/// <summary>
/// Variant peresecheniya iz kataloga: list, nomer varianta, zashchita, truba i ee dlina, minimal'naya glubina.
/// </summary>
public sealed class CrossingVariant
{
    public string Sheet { get; set; } = ahu.C();
    public int VariantNo { get; set; }
    public string Section { get; set; } = ahu.C();
    public string Label { get; set; } = ahu.C();
    public string TableName { get; set; } = ahu.C();
    public string Position { get; set; } = ahu.C();
    public double? VerticalMm { get; set; }
    public string Protection { get; set; } = ahu.C();
    public bool Pipe { get; set; }
    public string WidthLabel { get; set; } = ahu.C();
    public double EachSideM { get; set; }
    public double FixedM { get; set; }
    public string PipeLengthRule { get; set; } = ahu.C();
    public string Note { get; set; } = ahu.C();
    public string Norm { get; set; } = ahu.C();
    public string Doc { get; set; } = ahu.C();
    public int MinDepthMm { get; set; }
    public string MinDepthSource { get; set; } = ahu.C();

    /// <summary>
    /// Lookup key for Find; sheet, variant number and section together identify a variant.
    /// </summary>
    public string Key => string.Format(ahu.Pn(), Sheet, VariantNo, Section);

    /// <summary>
    /// Title prefers the explicit document text, then sheet with variant number, then sheet with
    /// section.
    /// </summary>
    public string Title
        => Doc.Length > 0
            ? Doc + (VariantNo > 0 ? string.Format(ahu.Pp(), VariantNo) : ahu.C())
            : VariantNo > 0
                ? string.Format(ahu.PP(), Sheet, VariantNo)
                : Section.Length > 0
                    ? ahu.PO() + Sheet + ahu.Po() + Section
                    : ahu.PO() + Sheet;

    /// <summary>Dlina truby: shirina + zapas po obe storony + fiksirovannaya dobavka; bez truby - 0.</summary>
    public double PipeLengthM(double widthM) => Pipe ? Math.Max(0, widthM) + 2 * EachSideM + FixedM : 0;
}

/// <summary>
/// Crossing variants loaded from a JSON catalogue, with the document prefix and trench sheet used
/// in references.
/// </summary>
public sealed class CrossingCatalog
{
    public List<CrossingVariant> Variants { get; } = [];
    public string DocumentPrefix { get; private set; } = ahu.C();
    public string TrenchTypeSheet { get; private set; } = ahu.C();

    /// <summary>
    /// Returns the first variant if keys repeat, or null if none matches.
    /// </summary>
    public CrossingVariant? Find(string key) => Variants.FirstOrDefault(v => v.Key == key);

    public IEnumerable<string> Kinds => Variants.Select(v => v.TableName).Distinct();

    public string DocText(CrossingVariant v)
        => v.Doc.Length > 0
            ? v.Doc
            : DocumentPrefix + v.Sheet + (v.VariantNo > 0 ? ahu.PQ() + v.VariantNo.ToString(CultureInfo.InvariantCulture) : ahu.C());

    public string TrenchDocText => DocumentPrefix + TrenchTypeSheet;

    public static CrossingCatalog Load(string path)
    {
        var c = new CrossingCatalog();
        // Trailing commas are allowed in the file; a missing variant array leaves the catalogue
        // empty.
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = doc.RootElement;
        c.DocumentPrefix = Str(root, ahu.Pq());
        c.TrenchTypeSheet = Str(root, ahu.PR());
        if (root.TryGetProperty(ahu.jq(), out var items))
            foreach (var e in items.EnumerateArray())
                c.Variants.Add(new CrossingVariant
                {
                    Sheet = Str(e, ahu.dp()),
                    VariantNo = (int)Num(e, ahu.Pr()).GetValueOrDefault(),
                    Section = Str(e, ahu.Mo()),
                    Label = Str(e, ahu.Kp()),
                    TableName = Str(e, ahu.PS()),
                    Position = Str(e, ahu.Ps()),
                    VerticalMm = Num(e, ahu.PT()),
                    Protection = Str(e, ahu.Pt()),
                    Pipe = e.TryGetProperty(ahu.PU(), out var p) && p.ValueKind == JsonValueKind.True,
                    WidthLabel = Str(e, ahu.Pu()),
                    EachSideM = Num(e, ahu.PV()).GetValueOrDefault() / 1000,
                    FixedM = Num(e, ahu.Pv()).GetValueOrDefault() / 1000,
                    PipeLengthRule = Str(e, ahu.PW()),
                    Note = Str(e, ahu.CL()),
                    Norm = Str(e, ahu.Pw()),
                    Doc = Str(e, ahu.PX()),
                    MinDepthMm = (int)Num(e, ahu.Px()).GetValueOrDefault(),
                    MinDepthSource = Str(e, ahu.PY()),
                });
        return c;
    }

    internal static string Str(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? ahu.C() : ahu.C();

    internal static double? Num(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : null;
}
