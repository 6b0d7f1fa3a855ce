/*
 * Holds a document table's content and layout options as public fields, and Parts turns the table
 * into the tables that are actually laid out. Parts flattens a Composite recursively. When a
 * ColumnSplit middle block is wider than Cols, Parts slices it into pages that repeat the fixed
 * left and right columns. Row index sets such as Bold and Sections are renumbered on each page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ixdavel.Acad;

/// <summary>Таблица документа: тот же заголовок и те же правила обводки для PDF и Word.</summary>
public sealed partial class DocTable
{
    public string Title = "";
    public string[] Head = [];
    public double[] Widths = [];
    public List<string[]> Rows = [];
    /// <summary>
    /// Indices into Rows; Parts renumbers them when rows are dropped.
    /// </summary>
    public HashSet<int> Bold = [];
    public int[] Left = [];
    public List<string> Notes = [];
    public List<string> Warnings = [];
    public double HeaderHeight = 10;

    /// <summary>Двухуровневая «шапка»: название группы и число колонок под ним.</summary>
    public List<(string Title, int Cols)>? Groups;

    /// <summary>
    /// Counts of fixed left and right columns, and how many middle columns go to one part.
    /// </summary>
    public (int Left, int Right, int Cols)? ColumnSplit;
    public Func<int, double[]>? PartWidths;
    public SheetRules? Sheet;
    public double MinWidthMm;

    public HashSet<int> Sections = [];
    public HashSet<int> Major = [];
    public HashSet<int> Keep = [];
    public string Document = "";
    public double TitleHeight = 3.5;
    public string BoldLine = "";
    public string MinWidthWhy = "";

    /// <summary>Таблица, составленная из таблиц-кусков с разными колонками.</summary>
    public List<DocTable>? Composite;

    public string? FrameTitle;

    public string[]? Strip;

    public Func<double, (int Left, int Middle, int Cols)>? ColumnSplitByField;

    public List<DocTable> Parts()
    {
        if (Composite != null)
            return Composite.SelectMany(d => d.Parts()).ToList();
        // With no split, or a middle block that fits in Cols, the table itself is returned, not a
        // copy.
        if (ColumnSplit is not { } split || Head.Length - split.Left - split.Right <= split.Cols)
            return [this];
        var middle = Head.Length - split.Left - split.Right;
        // With 10 columns, Left 2, Right 1 and Cols 3, the middle is 7 wide and gives 3 parts:
        // columns 2–4, 5–7 and 8.
        var parts = (int)Math.Ceiling(middle / (double)split.Cols);
        var pages = new List<DocTable>();
        for (var part = 0; part < parts; part++)
        {
            var cols = Enumerable.Range(split.Left + part * split.Cols, Math.Min(split.Cols, middle - part * split.Cols)).ToList();

            // Keeps the left cells, the part's middle cells that the row actually has, and
            // everything after the middle block.
            T[] Project<T>(T[] row) =>
                row.Take(split.Left).Concat(cols.Where(column => column < row.Length).Select(column => row[column])).Concat(row.Skip(split.Left + middle)).ToArray();

            // On later parts, the first Strip cell becomes DocGen.Continuation plus the head of
            // the column just before this part. Left indices past the middle shift by cols.Count −
            // middle. Groups are kept only when there are exactly three.
            var page = new DocTable
            {
                Title = $"{Title} (часть {part + 1} из {parts})",
                Head = Project(Head),
                HeaderHeight = HeaderHeight,
                Document = Document,
                FrameTitle = FrameTitle,
                TitleHeight = TitleHeight,
                NoInnerVerticals = NoInnerVerticals,
                SegmentRows = SegmentRows == null ? null : [],
                Strip = Strip == null ? null :
                    part == 0 ? Project(Strip) : [DocGen.Continuation + Head[cols[0] - 1], .. Project(Strip).Skip(1)],
                Widths = PartWidths?.Invoke(cols.Count) ?? Project(Widths),
                Left = Left.Where(column => column < split.Left).Concat(Left.Where(column => column >= split.Left + middle).Select(column => column - middle + cols.Count)).ToArray(),
                Groups = Groups is { Count: 3 } g ? [(g[0].Title, split.Left), (g[1].Title, cols.Count), (g[2].Title, split.Right)] : null,
            };
            for (var r = 0; r < Rows.Count; r++)
            {
                // A non-section row whose cells in this part are all empty or absent is left off
                // this page.
                if (!Sections.Contains(r) && cols.All(column => column >= Rows[r].Length || Rows[r][column].Length == 0))
                    continue;
                if (Bold.Contains(r)) page.Bold.Add(page.Rows.Count);
                if (Sections.Contains(r)) page.Sections.Add(page.Rows.Count);
                if (SegmentRows != null && SegmentRows.Contains(r)) (page.SegmentRows ??= []).Add(page.Rows.Count);
                page.Rows.Add(Project(Rows[r]));
            }
            // Notes go only on the last part.
            if (part == parts - 1) page.Notes.AddRange(Notes);
            pages.Add(page);
        }
        return pages;
    }

    public bool NoInnerVerticals;

    public HashSet<int>? SegmentRows;

    public HashSet<int>? VerticalHead;
}
