using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Calc;

/// <summary>One fact of the card: label and value; calculated facts also carry the formula.</summary>
public sealed class CardFact
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
    public string Formula { get; set; } = "";
    /// <summary>Index of the sheet on which the fact stands; null if none.</summary>
    public int? Sheet { get; set; }
}

/// <summary>In-memory document card.</summary>
public sealed class TransformerCardData
{
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public bool Checked { get; set; }
    public List<CardFact> Catalog { get; } = new();
    public List<CardFact> Calc { get; } = new();
    public string? OriginUrl { get; set; }
    public string Source { get; set; } = "";
}

/// <summary>Building the document card.</summary>
public static class TransformerCard
{
    private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(aea.ahu.f());

    public static readonly IReadOnlyDictionary<string, string> CatalogTitles = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [aea.ahu.acZ()] = aea.ahu.acz(), [aea.ahu.aDA()] = aea.ahu.aDa(), [aea.ahu.aDB()] = aea.ahu.aDb(),
    };

    private static readonly HashSet<(string Catalog, int Page, string What)> NotOnSheet = new()
    {
        (aea.ahu.aDB(), 9, aea.ahu.acB()),
        (aea.ahu.aDB(), 9, aea.ahu.HJ()),
    };

    public static TransformerCardData Build(TransformerInfo t, CalcReference cref)
    {
        static int? FindSheet(TransformerInfo c, Func<TransformerSheet, bool> f)
        { int i = c.Sheets.FindIndex(s => f(s)); return i >= 0 ? i : null; }

        TransformerCardData c = new();
        c.Title = t.Type + aea.ahu.aCY() + t.Connection;
        c.Subtitle = aea.ahu.aCy() + (t.Execution.Length > 0 ? aea.ahu.aCY() + t.Execution.Split(';')[0].Trim() : "");
        // Checked is true only when the card has sheets and no values were taken from the cited
        // source instead of a sheet.
        c.Checked = t.Sheets.Count > 0 && t.OnSheet.Count == 0;

        int? chars = FindSheet(t, s => s.What == aea.ahu.aEu());
        // Falls back to the second sheet kind when the first one is absent.
        int? extraSheet = FindSheet(t, s => s.What == aea.ahu.aEV()) ?? FindSheet(t, s => s.What == aea.ahu.aEv());
        bool isDry = t.Insulation == aea.ahu.aCZ();

        // A fact counts as on the catalog only when a characteristics sheet exists and its
        // catalog, page and fact are not listed in NotOnSheet.
        bool OnCatalog(string w)
            => chars is int p && !NotOnSheet.Contains((t.Sheets[p].Catalog, t.Sheets[p].Page, w));

        static string CatalogCell(TransformerInfo c, string f, string u, int? chars)
        {
            // Returns an empty string when the field has no catalog value, so Fact appends
            // nothing.
            if (!c.OnSheet.TryGetValue(f, out var v))
                return "";
            string cited = Regex.Match(c.Source, aea.ahu.acX()).Groups[1].Value;
            string book = chars is { } p && CatalogTitles.TryGetValue(c.Sheets[p].Catalog, out var title) ? Regex.Match(title, aea.ahu.acx()).Groups[1].Value : "";
            return aea.ahu.acY() + cited + aea.ahu.acy() + book + aea.ahu.bz() + N(v, u == aea.ahu.cx() ? aea.ahu.eN() : aea.ahu.cN()) + u + aea.ahu.Bk();
        }

        Fact(c, aea.ahu.aCz(), N(t.SnKva, aea.ahu.cN()) + aea.ahu.acA(), chars);
        Fact(c, aea.ahu.aca(), N(t.U1Kv, aea.ahu.cN()) + aea.ahu.S() + N(t.U2Kv, aea.ahu.cN()) + aea.ahu.CD(), OnCatalog(aea.ahu.acB()) ? chars : null);
        Fact(c, aea.ahu.acb(), t.Connection, OnCatalog(aea.ahu.HJ()) ? chars : null);
        // When the value comes from the cited source, the fact carries no sheet index, and the
        // catalog value is appended for comparison.
        Fact(c, aea.ahu.acC(), N(t.UkPercent, aea.ahu.eN()) + aea.ahu.cx(), t.OnSheet.ContainsKey(aea.ahu.km()) ? null : chars,
            CatalogCell(t, aea.ahu.km(), aea.ahu.cx(), chars));
        double f;
        if (t.PkW is double pk)
            Fact(c, t.PkRefTempC is double tr && isDry ? aea.ahu.acD() + N(tr, aea.ahu.cN()) + aea.ahu.acd() : aea.ahu.acc(), N(pk, aea.ahu.cN()) + aea.ahu.g(),
                t.OnSheet.ContainsKey(aea.ahu.kN()) ? null : chars, CatalogCell(t, aea.ahu.kN(), aea.ahu.g(), chars));
        if (t.P0W is double p0)
            Fact(c, aea.ahu.acE(), N(p0, aea.ahu.cN()) + aea.ahu.g(), t.OnSheet.ContainsKey(aea.ahu.kn()) ? null : chars, CatalogCell(t, aea.ahu.kn(), aea.ahu.g(), chars));
        if (t.MassKg is double mass)
            Fact(c, t.OilMassKg is null ? aea.ahu.ace() : aea.ahu.acF(),
                N(mass, aea.ahu.cN()) + (t.OilMassKg is double om ? aea.ahu.S() + N(om, aea.ahu.cN()) : "") + aea.ahu.acf(),
                t.OilMassKg is null ? extraSheet : chars);
        // Dimensions are shown only when all three keys are present.
        if (t.Dims.TryGetValue(aea.ahu.OQ(), out f) && t.Dims.TryGetValue(aea.ahu.Xe(), out double hh) && t.Dims.TryGetValue(aea.ahu.acG(), out double ll))
            Fact(c, aea.ahu.acg(), N(f, aea.ahu.cN()) + aea.ahu.Zd() + N(hh, aea.ahu.cN()) + aea.ahu.Zd() + N(ll, aea.ahu.cN()) + aea.ahu.J(), extraSheet);
        if (t.Dims.TryGetValue(aea.ahu.XE(), out f))
            Fact(c, t.Dims.TryGetValue(aea.ahu.acH(), out double wr) ? aea.ahu.acI() : aea.ahu.ach(),
                t.Dims.TryGetValue(aea.ahu.acH(), out wr) ? N(f, aea.ahu.cN()) + aea.ahu.Zd() + N(wr, aea.ahu.cN()) + aea.ahu.J() : N(f, aea.ahu.cN()) + aea.ahu.J(),
                extraSheet);

        // Only u2 is converted from kilovolts to volts; u1 stays in kilovolts.
        double sn = t.SnKva, u1 = t.U1Kv, u2 = t.U2Kv * 1000.0;
        // inhv needs no factor of 1000 because kVA divided by kV already gives amperes. inlv takes
        // S times 1000 over volts to give amperes.
        double inhv = sn / (Math.Sqrt(3) * u1), inlv = sn * 1000 / (Math.Sqrt(3) * u2);
        c.Calc.Add(Calc(aea.ahu.aci() + N(u1, aea.ahu.cN()) + aea.ahu.CD(), Amps(inhv),
            aea.ahu.acJ() + N(sn, aea.ahu.cN()) + aea.ahu.acj() + N(u1, aea.ahu.cN()) + aea.ahu.Zl() + Amps(inhv)));
        c.Calc.Add(Calc(aea.ahu.aci() + N(t.U2Kv, aea.ahu.cN()) + aea.ahu.CD(), Amps(inlv),
            aea.ahu.acJ() + N(sn, aea.ahu.cN()) + aea.ahu.acj() + N(t.U2Kv, aea.ahu.cN()) + aea.ahu.Zl() + Amps(inlv)));

        // Short-circuit impedance in milliohms referred to the low-voltage side: Uk/100 * U2² / S,
        // with U2 in volts and S in volt-amperes. For example, 4.5 %, 400 V and 630 kVA give 0.045
        // * 160000 / 630000 * 1000 ≈ 11.43 mΩ.
        double zk = t.UkPercent / 100.0 * u2 * u2 / (sn * 1000.0) * 1000.0;
        if (t.PkW is double pk1)
        {
            // Active part from the load losses: Pk * U2² / S², scaled to milliohms with the same
            // units as zk.
            double rk = pk1 * u2 * u2 / (sn * 1000.0 * sn * 1000.0) * 1000.0;
            // The difference is clamped at zero so that rk larger than zk yields xk = 0 rather
            // than NaN.
            double xk = Math.Sqrt(Math.Max(0, zk * zk - rk * rk));
            c.Calc.Add(Calc(aea.ahu.acK(), N(zk, aea.ahu.eo()) + aea.ahu.Bv() + N(rk, aea.ahu.eo()) + aea.ahu.S() + N(xk, aea.ahu.eo()) + aea.ahu.ack(),
                aea.ahu.acL() + N(t.UkPercent / 100.0, aea.ahu.cN()) + aea.ahu.aCY() + N(u2, aea.ahu.cN()) + aea.ahu.acl() + N(sn * 1000.0, aea.ahu.cN()) + aea.ahu.Ds() + N(zk, aea.ahu.eo()) + aea.ahu.acM() + N(rk, aea.ahu.eo()) + aea.ahu.acm() + N(xk, aea.ahu.eo()) + aea.ahu.acN()));
        }
        else
            c.Calc.Add(Calc(aea.ahu.acn(), N(zk, aea.ahu.eo()) + aea.ahu.acN(),
                aea.ahu.acL() + N(t.UkPercent / 100.0, aea.ahu.cN()) + aea.ahu.aCY() + N(u2, aea.ahu.cN()) + aea.ahu.acl() + N(sn * 1000.0, aea.ahu.cN()) + aea.ahu.Ds() + N(zk, aea.ahu.eo()) + aea.ahu.acN()));

        // Three-phase fault current at the low-voltage terminals behind the transformer impedance
        // alone. Because u2 is in volts and zk in milliohms, the result comes out in kiloamperes;
        // 400 / (1.732 * 11.43) ≈ 20.2.
        double ikz = u2 / (Math.Sqrt(3) * zk);
        c.Calc.Add(Calc(aea.ahu.acO() + N(t.U2Kv, aea.ahu.cN()) + aea.ahu.CD(), aea.ahu.aco() + N(ikz, aea.ahu.eN()) + aea.ahu.dD(),
            aea.ahu.acP() + N(u2, aea.ahu.cN()) + aea.ahu.acj() + N(zk, aea.ahu.eo()) + aea.ahu.Zl() + N(ikz, aea.ahu.eN()) + aea.ahu.acp() + N(u1, aea.ahu.cN()) + aea.ahu.acQ()));

        if (new NetworkCalculator(cref).TransformerZt3(t) is double z3)
        {
            // The first branch covers connections with that prefix. All other connections cite the
            // reference table by rated power, and an extra note is added when the table entry's
            // second item is below 2.
            string z3Src = t.Connection.StartsWith(aea.ahu.zl(), StringComparison.Ordinal)
                ? t.Connection + aea.ahu.acs() + N(z3 * 1000.0, aea.ahu.eo()) + aea.ahu.acN()
                : t.Connection + aea.ahu.acq() + cref.Zt3StarStarSource + aea.ahu.acR() + N(sn, aea.ahu.cN()) + aea.ahu.acr() + N(z3 * 1000.0, aea.ahu.eN()) + aea.ahu.acN() + (cref.Zt3StarStar.TryGetValue(sn, out var r3) && r3.Item2 < 2 ? aea.ahu.acS() : "");
            // Values below 10 mΩ get more decimal places.
            c.Calc.Add(Calc(aea.ahu.acT(), N(z3 * 1000.0, z3 * 1000 < 10 ? aea.ahu.eo() : aea.ahu.eN()) + aea.ahu.acN(), z3Src));
        }

        // Groups pages by catalog and lists each page once, in order of first appearance.
        string sheetsList = string.Join(aea.ahu.ac(), t.Sheets.GroupBy(s => s.Catalog).Select(g =>
            (CatalogTitles.TryGetValue(g.Key, out var ct) ? ct : g.Key) + aea.ahu.aEW() + string.Join(aea.ahu.L(), g.Select(s => s.Page).Distinct())));
        string legTv = Regex.Match(t.Source, aea.ahu.act()).Value;
        c.Source = (t.Sheets.Count > 0 ? aea.ahu.acu() + sheetsList + aea.ahu.aCS() : aea.ahu.acU()) + aea.ahu.acV() +
            (legTv.Length > 0 ? aea.ahu.acv() + legTv : t.Source) + (t.OnSheet.Count > 0 ? aea.ahu.acW() : "") + aea.ahu.n();
        var urlM = Regex.Match(t.Source, aea.ahu.acw());
        // OriginUrl stays null when no match is found in the source text.
        c.OriginUrl = urlM.Success ? urlM.Value : null;
        return c;

        static void Fact(TransformerCardData d, string l, string v, int? sheet, string ext = "") => d.Catalog.Add(new CardFact { Label = l, Value = v + ext, Sheet = sheet });
        static CardFact Calc(string l, string v, string f) => new() { Label = l, Value = v, Formula = f };
        static string Amps(double v) => N(v, v < 100 ? aea.ahu.eN() : aea.ahu.H()) + aea.ahu.cp();
    }

    /// <summary>Number in Russian notation: a decimal comma and a space between thousands (from 10000 up).</summary>
    public static string N(double v, string fmt = "0.###")
    {
        string s = v.ToString(fmt, Ru);
        // Below 10000 the string is returned as formatted, so a four-digit integer part such as
        // 9999 gets no separator.
        if (Math.Abs(v) < 10000) return s;
        // Looks for a comma as the decimal mark because the Ru culture formats with a comma, not a
        // point.
        int i = s.IndexOf(',');
        string intPart = i < 0 ? s : s.Substring(0, i), frac = i < 0 ? "" : s.Substring(i);
        var d = new System.Text.StringBuilder();
        // Inserts a space before every third digit counted from the right of the integer part,
        // skipping a leading minus sign. For example, "12345,5" becomes "12 345,5".
        for (int k = 0; k < intPart.Length; k++) { if (k > 0 && (intPart.Length - k) % 3 == 0 && char.IsDigit(intPart[k - 1])) d.Append(' '); d.Append(intPart[k]); }
        return d + frac;
    }
}
