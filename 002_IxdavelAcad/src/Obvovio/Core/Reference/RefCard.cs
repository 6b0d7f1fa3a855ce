using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;

namespace Obvovio.Core.Reference;

/// <summary>A reference card for a catalogue product: facts read from the catalogue, figures of our own calculation, and the pages they stand on.</summary>
public sealed class RefCard
{
    /// <summary>The card's title.</summary>
    public string Title { get; set; } = "";
    /// <summary>The short line beside the title.</summary>
    public string Subtitle { get; set; } = "";
    /// <summary>«ПАРАМЕТРЫ ИЗДЕЛИЯ» — the facts taken from the catalogue.</summary>
    public List<RefFact> Catalog { get; } = [];
    /// <summary>«РАСЧЕТНЫЕ ХАРАКТЕРИСТИКИ» — the figures of our own calculation.</summary>
    public List<RefFact> Calc { get; } = [];
    /// <summary>The catalogue pages the facts were found on.</summary>
    public List<RefSheet> Sheets { get; } = [];
    /// <summary>The page excerpt to show as a picture.</summary>
    public RefPicture Picture { get; set; }
    /// <summary>The catalogue's published home.</summary>
    public string OriginUrl { get; set; }
    /// <summary>«Источник:»</summary>
    public string Source { get; set; } = "";
    /// <summary>Whether the user has checked the card.</summary>
    public bool Checked { get; set; }

    /// <summary>Adds a fact found in the catalogue, and remembers the sheet it is on.</summary>
    public RefCard Fact(string label, string value, RefSheet sheet)
    {
        // The sheet list stays free of repeats by reference, and a null sheet is recorded only on
        // the fact.
        if (sheet is not null && !Sheets.Contains(sheet)) Sheets.Add(sheet);
        Catalog.Add(new RefFact { Label = label, Value = value, Sheet = sheet });
        return this;
    }

    /// <summary>Adds a figure of our calculating.</summary>
    public RefCard Calculated(string label, string value, string formula)
    {
        Calc.Add(new RefFact { Label = label, Value = value, Formula = formula });
        return this;
    }

    /// <summary>The whole card as plain text.</summary>
    public string CopyText()
    {
        var s = new StringBuilder();
        s.AppendLine(Title);
        if (Subtitle.Length > 0) s.AppendLine(Subtitle);
        if (Catalog.Count > 0)
        {
            s.AppendLine("ПАРАМЕТРЫ ИЗДЕЛИЯ");
            foreach (var f in Catalog)
                s.AppendLine("• " + f.Label + ": " + f.Value + (f.Sheet is null ? "" : " — " + f.Sheet.PageLabel + "."));
        }
        if (Calc.Count > 0)
        {
            s.AppendLine("РАСЧЕТНЫЕ ХАРАКТЕРИСТИКИ");
            foreach (var f in Calc)
                s.AppendLine("• " + f.Label + ": " + f.Value + (f.Formula.Length > 0 ? " — " + f.Formula : ""));
        }
        if (Source.Length > 0) s.AppendLine(Source);
        // The trailing newline of the last line is trimmed off.
        return s.ToString().TrimEnd();
    }
}

/// <summary>One row of the card — a label, its value, and the sheet it was found on.</summary>
public sealed class RefFact
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
    /// <summary>The sheet the value was read off; null for one of our own calculations.</summary>
    public RefSheet Sheet { get; set; }
    /// <summary>The formula a calculated figure was obtained by.</summary>
    public string Formula { get; set; } = "";
}

/// <summary>A page of a catalogue, and where on it the fact stands.</summary>
public sealed class RefSheet
{
    /// <summary>
    /// PageLabel prints this in invariant digits, e.g. 42 becomes "стр. 42".
    /// </summary>
    public int Page { get; set; }     // the catalogue's own page number
    public string PageLabel => "стр. " + Page.ToString(CultureInfo.InvariantCulture);
    /// <summary>What the page is about.</summary>
    public string What { get; set; } = "";
    /// <summary>The catalogue the page belongs to.</summary>
    public string Catalog { get; set; } = "";
    /// <summary>Where on the page the fact stands.</summary>
    public RefBox Row { get; set; }
}

/// <summary>A page to be shown as a picture, and the part of it to crop.</summary>
public sealed class RefPicture
{
    /// <summary>The catalogue's own page number.</summary>
    public int Page { get; set; }
    public string Catalog { get; set; } = "";  // the catalogue it belongs to
    /// <summary>The box to crop, as fractions of the page's width and height, top-left based; the whole page by default.</summary>
    public RefBox Box { get; set; } = RefBox.Whole;
}

/// <summary>A place on a page, as fractions of its width and height.</summary>
public sealed class RefBox
{
    /// <summary>
    /// The constructor checks nothing; From is the checked way in.
    /// </summary>
    public double X { get; }      // the left edge, 0..1, 0 at the left
    public double Y { get; }      // the top edge, 0..1, 0 at the top
    public double Width { get; }      // the width, 0..1
    public double Height { get; }      // the height, 0..1
    public RefBox(double x, double y, double w, double h) { X = x; Y = y; Width = w; Height = h; }

    /// <summary>The whole page.</summary>
    public static readonly RefBox Whole = new(0, 0, 1, 1);

    /// <summary>A box from four numbers, checked rather than trusted — null when they are not a box inside the page.</summary>
    public static RefBox From(IReadOnlyList<double> v) =>
        v is not { Count: 4 } || v.Any(a => double.IsNaN(a) || double.IsInfinity(a)) ? null
        : v[0] < -1e-6 || v[1] < -1e-6 || v[2] <= 0 || v[3] <= 0 ? null
        : v[0] + v[2] > 1.000001 || v[1] + v[3] > 1.000001 ? null
        : new RefBox(v[0], v[1], v[2], v[3]);
}

/// <summary>One catalogue and the files of its pages.</summary>
public sealed class RefCatalog
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public string Edition { get; set; } = "";
    public string Origin { get; set; } = "";
    public Dictionary<int, RefPageFiles> Pages { get; } = [];
}

/// <summary>The files one page is delivered as.</summary>
public sealed class RefPageFiles
{
    /// <summary>
    /// Png is created empty by default, while Pdf is left null.
    /// </summary>
    public RefFile Pdf { get; set; }                // null when the catalogue carries no PDF
    public RefFile Png { get; set; } = new();
}

/// <summary>One file of a catalogue bundle.</summary>
public sealed class RefFile
{
    public string File { get; set; } = "";          // bundle-relative
    public long Bytes { get; set; }
    public int Width { get; set; }                       // in pixels
    public int Height { get; set; }
    public string Sha256 { get; set; } = "";
}

/// <summary>The path of a produced file, and a message about it.</summary>
public sealed class RefFileResult
{
    public string Path { get; set; }
    public string Message { get; set; } = "";
}
