/*
 * Builds an in-memory card for a transformer from a TransformerInfo: catalog facts, each tagged
 * with the index of the sheet that shows it, and calculated facts, each carrying the formula text
 * that produced it. Build fills the card in a fixed order: title and flags, then catalog facts,
 * then currents, short-circuit impedance, fault current and the NetworkCalculator.TransformerZt3
 * result, then the source line and origin URL. Local helpers Fact, Calc and Amps append or shape
 * entries, and every number passes through N, which formats it with the Ru culture and groups
 * thousands with spaces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Calc;

/// <summary>One fact of the card: label and value; calculated facts also carry the formula.</summary>
public sealed class CardFact
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
    /// <summary>
    /// Left empty for catalog facts, because Fact never sets it; only Calc fills it.
    /// </summary>
    public string Formula { get; set; } = "";
    /// <summary>Index of the sheet on which the fact stands; null if none.</summary>
    public int? Sheet { get; set; }
}

/// <summary>In-memory document card.</summary>
public sealed class TransformerCardData
{
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    /// <summary>
    /// True only when at least one sheet exists and no value is marked as taken from the sheet
    /// itself (OnSheet is empty).
    /// </summary>
    public bool Checked { get; set; }
    public List<CardFact> Catalog { get; } = new();
    public List<CardFact> Calc { get; } = new();
    /// <summary>
    /// Null when the URL pattern finds no match in the transformer's source text.
    /// </summary>
    public string? OriginUrl { get; set; }
    public string Source { get; set; } = "";
}

/// <summary>Building the document card.</summary>
public static class TransformerCard
{
    /// <summary>
    /// N depends on this culture writing a comma as the decimal separator, since it splits the
    /// formatted text at ','.
    /// </summary>
    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());

    /// <summary>
    /// Maps catalog keys to display titles with ordinal comparison; CatalogCell and the sheet list
    /// in the source line use it, falling back to the raw key when a key is missing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> CatalogTitles = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [CoreStringTable.acZ()] = CoreStringTable.acz(), [CoreStringTable.aDA()] = CoreStringTable.aDa(), [CoreStringTable.aDB()] = CoreStringTable.aDb(),
    };

    /// <summary>
    /// Catalog, page and fact-key triples where the characteristics sheet does not show that fact,
    /// so OnCatalog gives a null sheet for them.
    /// </summary>
    private static readonly HashSet<(string Catalog, int Page, string What)> NotOnSheet = new()
    {
        (CoreStringTable.aDB(), 9, CoreStringTable.acB()),
        (CoreStringTable.aDB(), 9, CoreStringTable.HJ()),
    };

    public static TransformerCardData Build(TransformerInfo t, CalcReference cref)
    {
        // Index of the first matching sheet, or null when none matches.
        static int? FindSheet(TransformerInfo c, Func<TransformerSheet, bool> f)
        { int i = c.Sheets.FindIndex(s => f(s)); return i >= 0 ? i : null; }

        TransformerCardData c = new();
        c.Title = t.Type + CoreStringTable.aCY() + t.Connection;
        // Keeps only the trimmed text before the first ';' of Execution, and adds nothing when
        // Execution is empty.
        c.Subtitle = CoreStringTable.aCy() + (t.Execution.Length > 0 ? CoreStringTable.aCY() + t.Execution.Split(';')[0].Trim() : "");
        c.Checked = t.Sheets.Count > 0 && t.OnSheet.Count == 0;

        int? chars = FindSheet(t, s => s.What == CoreStringTable.aEu());
        // Falls back to the second sheet kind when the first is absent.
        int? extraSheet = FindSheet(t, s => s.What == CoreStringTable.aEV()) ?? FindSheet(t, s => s.What == CoreStringTable.aEv());
        bool isDry = t.Insulation == CoreStringTable.aCZ();

        // True only when a characteristics sheet exists and its catalog, page and the fact key are
        // not listed in NotOnSheet.
        bool OnCatalog(string w)
            => chars is int p && !NotOnSheet.Contains((t.Sheets[p].Catalog, t.Sheets[p].Page, w));

        // Returns an empty suffix unless the fact key is in OnSheet; otherwise it combines a group
        // captured from Source, a group from the catalog title of the chars sheet and the OnSheet
        // value, using one format when the unit equals cx() and another for other units.
        static string CatalogCell(TransformerInfo c, string f, string u, int? chars)
        {
            if (!c.OnSheet.TryGetValue(f, out var v))
                return "";
            string cited = Regex.Match(c.Source, CoreStringTable.acX()).Groups[1].Value;
            string book = chars is { } p && CatalogTitles.TryGetValue(c.Sheets[p].Catalog, out var title) ? Regex.Match(title, CoreStringTable.acx()).Groups[1].Value : "";
            return CoreStringTable.acY() + cited + CoreStringTable.acy() + book + CoreStringTable.bz() + N(v, u == CoreStringTable.cx() ? CoreStringTable.eN() : CoreStringTable.cN()) + u + CoreStringTable.Bk();
        }

        Fact(c, CoreStringTable.aCz(), N(t.SnKva, CoreStringTable.cN()) + CoreStringTable.acA(), chars);
        Fact(c, CoreStringTable.aca(), N(t.U1Kv, CoreStringTable.cN()) + CoreStringTable.S() + N(t.U2Kv, CoreStringTable.cN()) + CoreStringTable.CD(), OnCatalog(CoreStringTable.acB()) ? chars : null);
        Fact(c, CoreStringTable.acb(), t.Connection, OnCatalog(CoreStringTable.HJ()) ? chars : null);
        // A value found in OnSheet gets no sheet index and an appended catalog cell; otherwise the
        // fact points at the chars sheet with no suffix. Pk and P0 follow the same pattern.
        Fact(c, CoreStringTable.acC(), N(t.UkPercent, CoreStringTable.eN()) + CoreStringTable.cx(), t.OnSheet.ContainsKey(CoreStringTable.km()) ? null : chars,
            CatalogCell(t, CoreStringTable.km(), CoreStringTable.cx(), chars));
        double f;
        // The label includes the reference temperature only when one is given and the insulation
        // is dry.
        if (t.PkW is double pk)
            Fact(c, t.PkRefTempC is double tr && isDry ? CoreStringTable.acD() + N(tr, CoreStringTable.cN()) + CoreStringTable.acd() : CoreStringTable.acc(), N(pk, CoreStringTable.cN()) + CoreStringTable.g(),
                t.OnSheet.ContainsKey(CoreStringTable.kN()) ? null : chars, CatalogCell(t, CoreStringTable.kN(), CoreStringTable.g(), chars));
        if (t.P0W is double p0)
            Fact(c, CoreStringTable.acE(), N(p0, CoreStringTable.cN()) + CoreStringTable.g(), t.OnSheet.ContainsKey(CoreStringTable.kn()) ? null : chars, CatalogCell(t, CoreStringTable.kn(), CoreStringTable.g(), chars));
        // Without oil mass the fact points at extraSheet; with it, the fact points at the chars
        // sheet.
        if (t.MassKg is double mass)
            Fact(c, t.OilMassKg is null ? CoreStringTable.ace() : CoreStringTable.acF(),
                N(mass, CoreStringTable.cN()) + (t.OilMassKg is double om ? CoreStringTable.S() + N(om, CoreStringTable.cN()) : "") + CoreStringTable.acf(),
                t.OilMassKg is null ? extraSheet : chars);
        // Requires all three dimensions; f is reused as the out target here and in the next block.
        if (t.Dims.TryGetValue(CoreStringTable.OQ(), out f) && t.Dims.TryGetValue(CoreStringTable.Xe(), out double hh) && t.Dims.TryGetValue(CoreStringTable.acG(), out double ll))
            Fact(c, CoreStringTable.acg(), N(f, CoreStringTable.cN()) + CoreStringTable.Zd() + N(hh, CoreStringTable.cN()) + CoreStringTable.Zd() + N(ll, CoreStringTable.cN()) + CoreStringTable.J(), extraSheet);
        if (t.Dims.TryGetValue(CoreStringTable.XE(), out f))
            Fact(c, t.Dims.TryGetValue(CoreStringTable.acH(), out double wr) ? CoreStringTable.acI() : CoreStringTable.ach(),
                t.Dims.TryGetValue(CoreStringTable.acH(), out wr) ? N(f, CoreStringTable.cN()) + CoreStringTable.Zd() + N(wr, CoreStringTable.cN()) + CoreStringTable.J() : N(f, CoreStringTable.cN()) + CoreStringTable.J(),
                extraSheet);

        // u1 stays in kV while u2 becomes volts, which is why inlv needs the extra factor of 1000.
        // Example: sn=1000 kVA, u1=10 kV gives inhv = 1000/(1.732·10) ≈ 57.7 A, and u2=0.4 kV
        // gives inlv = 1 000 000/(1.732·400) ≈ 1443.4 A.
        double sn = t.SnKva, u1 = t.U1Kv, u2 = t.U2Kv * 1000.0;
        double inhv = sn / (Math.Sqrt(3) * u1), inlv = sn * 1000 / (Math.Sqrt(3) * u2);
        c.Calc.Add(Calc(CoreStringTable.aci() + N(u1, CoreStringTable.cN()) + CoreStringTable.CD(), Amps(inhv),
            CoreStringTable.acJ() + N(sn, CoreStringTable.cN()) + CoreStringTable.acj() + N(u1, CoreStringTable.cN()) + CoreStringTable.Zl() + Amps(inhv)));
        c.Calc.Add(Calc(CoreStringTable.aci() + N(t.U2Kv, CoreStringTable.cN()) + CoreStringTable.CD(), Amps(inlv),
            CoreStringTable.acJ() + N(sn, CoreStringTable.cN()) + CoreStringTable.acj() + N(t.U2Kv, CoreStringTable.cN()) + CoreStringTable.Zl() + Amps(inlv)));

        // Impedance in milliohms, referred to the u2 side. Example: uk=5.5 %, u2=400 V, sn=1000
        // kVA gives 0.055·160000/1 000 000 = 0.0088 Ω, or 8.8 mΩ.
        double zk = t.UkPercent / 100.0 * u2 * u2 / (sn * 1000.0) * 1000.0;
        if (t.PkW is double pk1)
        {
            // With Pk=10800 W the resistance is 10800·160000/10^12 Ω, or 1.728 mΩ, and xk =
            // √(8.8²−1.728²) ≈ 8.63 mΩ; Max(0, …) keeps the root real if rk exceeds zk.
            double rk = pk1 * u2 * u2 / (sn * 1000.0 * sn * 1000.0) * 1000.0;
            double xk = Math.Sqrt(Math.Max(0, zk * zk - rk * rk));
            c.Calc.Add(Calc(CoreStringTable.acK(), N(zk, CoreStringTable.eo()) + CoreStringTable.Bv() + N(rk, CoreStringTable.eo()) + CoreStringTable.S() + N(xk, CoreStringTable.eo()) + CoreStringTable.ack(),
                CoreStringTable.acL() + N(t.UkPercent / 100.0, CoreStringTable.cN()) + CoreStringTable.aCY() + N(u2, CoreStringTable.cN()) + CoreStringTable.acl() + N(sn * 1000.0, CoreStringTable.cN()) + CoreStringTable.Ds() + N(zk, CoreStringTable.eo()) + CoreStringTable.acM() + N(rk, CoreStringTable.eo()) + CoreStringTable.acm() + N(xk, CoreStringTable.eo()) + CoreStringTable.acN()));
        }
        else
            c.Calc.Add(Calc(CoreStringTable.acn(), N(zk, CoreStringTable.eo()) + CoreStringTable.acN(),
                CoreStringTable.acL() + N(t.UkPercent / 100.0, CoreStringTable.cN()) + CoreStringTable.aCY() + N(u2, CoreStringTable.cN()) + CoreStringTable.acl() + N(sn * 1000.0, CoreStringTable.cN()) + CoreStringTable.Ds() + N(zk, CoreStringTable.eo()) + CoreStringTable.acN()));

        // Volts divided by milliohms yields kiloamps: 400/(1.732·8.8) ≈ 26.2 kA.
        double ikz = u2 / (Math.Sqrt(3) * zk);
        c.Calc.Add(Calc(CoreStringTable.acO() + N(t.U2Kv, CoreStringTable.cN()) + CoreStringTable.CD(), CoreStringTable.aco() + N(ikz, CoreStringTable.eN()) + CoreStringTable.dD(),
            CoreStringTable.acP() + N(u2, CoreStringTable.cN()) + CoreStringTable.acj() + N(zk, CoreStringTable.eo()) + CoreStringTable.Zl() + N(ikz, CoreStringTable.eN()) + CoreStringTable.acp() + N(u1, CoreStringTable.cN()) + CoreStringTable.acQ()));

        // Added only when the calculator returns a value; the result is shown ×1000 and gets the
        // finer format when that product is below 10.
        if (new NetworkCalculator(cref).TransformerZt3(t) is double z3)
        {
            // Connections starting with the zl() key get a short source text; others cite the
            // reference table for sn, with an extra note when that table's entry for sn has Item2
            // below 2.
            string z3Src = t.Connection.StartsWith(CoreStringTable.zl(), StringComparison.Ordinal)
                ? t.Connection + CoreStringTable.acs() + N(z3 * 1000.0, CoreStringTable.eo()) + CoreStringTable.acN()
                : t.Connection + CoreStringTable.acq() + cref.Zt3StarStarSource + CoreStringTable.acR() + N(sn, CoreStringTable.cN()) + CoreStringTable.acr() + N(z3 * 1000.0, CoreStringTable.eN()) + CoreStringTable.acN() + (cref.Zt3StarStar.TryGetValue(sn, out var r3) && r3.Item2 < 2 ? CoreStringTable.acS() : "");
            c.Calc.Add(Calc(CoreStringTable.acT(), N(z3 * 1000.0, z3 * 1000 < 10 ? CoreStringTable.eo() : CoreStringTable.eN()) + CoreStringTable.acN(), z3Src));
        }

        // One entry per catalog, formed from its title or raw key followed by its distinct pages
        // in order of first appearance.
        string sheetsList = string.Join(CoreStringTable.ac(), t.Sheets.GroupBy(s => s.Catalog).Select(g =>
            (CatalogTitles.TryGetValue(g.Key, out var ct) ? ct : g.Key) + CoreStringTable.aEW() + string.Join(CoreStringTable.L(), g.Select(s => s.Page).Distinct())));
        // When this match is empty, the whole Source text is used instead.
        string legTv = Regex.Match(t.Source, CoreStringTable.act()).Value;
        c.Source = (t.Sheets.Count > 0 ? CoreStringTable.acu() + sheetsList + CoreStringTable.aCS() : CoreStringTable.acU()) + CoreStringTable.acV() +
            (legTv.Length > 0 ? CoreStringTable.acv() + legTv : t.Source) + (t.OnSheet.Count > 0 ? CoreStringTable.acW() : "") + CoreStringTable.n();
        var urlM = Regex.Match(t.Source, CoreStringTable.acw());
        c.OriginUrl = urlM.Success ? urlM.Value : null;
        return c;

        // The value and the optional suffix are joined into Value; Formula is left unset.
        static void Fact(TransformerCardData d, string l, string v, int? sheet, string ext = "") => d.Catalog.Add(new CardFact { Label = l, Value = v + ext, Sheet = sheet });
        static CardFact Calc(string l, string v, string f) => new() { Label = l, Value = v, Formula = f };
        // Currents below 100 A get one format, larger ones another.
        static string Amps(double v) => N(v, v < 100 ? CoreStringTable.eN() : CoreStringTable.H()) + CoreStringTable.cp();
    }

    /// <summary>Number in Russian notation: a decimal comma and a space between thousands (from 10000 up).</summary>
    public static string N(double v, string fmt = "0.###")
    {
        string s = v.ToString(fmt, Ru);
        // Values under 10000 in magnitude keep their plain text, so 9999 stays "9999".
        if (Math.Abs(v) < 10000) return s;
        int i = s.IndexOf(',');
        string intPart = i < 0 ? s : s.Substring(0, i), frac = i < 0 ? "" : s.Substring(i);
        var d = new System.Text.StringBuilder();
        // A space goes before each digit whose distance from the end is a multiple of 3, provided
        // the previous character is a digit, so a leading minus sign is not separated. For
        // example, "1234567,5" becomes "1 234 567,5" and "-12345" becomes "-12 345".
        for (int k = 0; k < intPart.Length; k++) { if (k > 0 && (intPart.Length - k) % 3 == 0 && char.IsDigit(intPart[k - 1])) d.Append(' '); d.Append(intPart[k]); }
        return d + frac;
    }
}
