/*
 * Builds the current-transformer check report from a CtCalcReport in two forms: DocTable lists for
 * Word and PDF, and one XlsxSheet for Excel. Both forms group Inputs and Lines by Group, put a
 * group title row before each group's items, number check lines across groups and turn each state
 * into text through Outcome. The sheet also colours result cells through StateLabel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Export;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

/// <summary>Протокол проверки ТТ: та же таблица и те же правила обводки для всех форматов.</summary>
public static class CtCalcDocs
{
    public const string Title = "Проверка трансформатора тока расчётного учёта";

    private const string Green = "C6EFCE", GrayText = "595959";

    /// <summary>
    /// Any unmatched state, NoData included, gives the no-data text, so every format uses the same
    /// wording.
    /// </summary>
    public static string Outcome(CtCheckState s) => s switch
    {
        CtCheckState.Ok => "Соответствует",
        CtCheckState.Warning => "Внимание",
        CtCheckState.Error => "Не соответствует",
        CtCheckState.Denied => "Отказано",
        _ => "Нет данных",
    };

    /// <summary>Таблица для Word и PDF: исходные данные и результаты по группам.</summary>
    public static List<DocTable> Tables(CtCalcReport r)
    {
        var inputs = new DocTable { Title = "Исходные данные", Head = ["Данные", "Значение"], Widths = [95, 55], Left = [0] };
        // GroupBy orders groups by first appearance, so items of one group are gathered under a
        // single title even when they are not adjacent.
        foreach (var g in r.Inputs.GroupBy(x => x.Group))
        {
            // The index is taken before the Add, so it marks the group title row rather than its
            // first item.
            inputs.Bold.Add(inputs.Rows.Count);
            inputs.Rows.Add([g.Key, ""]);
            foreach (var l in g) inputs.Rows.Add([l.Title, l.Value]);
        }

        var t = new DocTable
        {
            Title = Title,
            Head = ["№", "Проверка", "Значение", "Требование", "Основание", "Результат"],
            Widths = [10, 50, 85, 70, 70, 30], Left = [1, 2, 3, 4], HeaderHeight = 10,
        };
        // The counter is not reset per group: groups of 3 and 2 lines are numbered 1–5.
        var i = 0;
        foreach (var g in r.Lines.GroupBy(x => x.Group))
        {
            t.Bold.Add(t.Rows.Count);
            t.Rows.Add(["", g.Key, "", "", "", ""]);
            foreach (var l in g)
                t.Rows.Add([(++i).ToString(App.Ru), l.Title, l.Value, l.Requirement, l.Source, Outcome(l.State)]);
        }

        // The verdict is lowercased so it reads on from the subtitle as one sentence.
        t.Notes.Add(r.Subtitle + " — " + Low(r.Verdict) + ".");
        t.Notes.AddRange(r.Notes);
        return [inputs, t];
    }

    /// <summary>
    /// An empty string is returned unchanged; otherwise only the first character is lowercased,
    /// using the App.Ru culture.
    /// </summary>
    private static string Low(string s) => s == "" ? s : char.ToLower(s[0], App.Ru) + s[1..];

    public static XlsxSheet Sheet(CtCalcReport r)
    {
        var sh = new XlsxSheet { Name = "Проверка ТТ" };
        double[] widths = [5, 34, 46, 38, 44, 20];
        sh.ColumnWidths.AddRange(widths);
        var total = widths.Sum();

        // Adds a one-cell row, merges it over all six columns and sizes its height for the summed
        // width plus an optional extra.
        int Row(string text, XlsxStyle style, double extra = 0)
        {
            var row = sh.AddStyled(style, text);
            sh.Merge(row, 0, 5, style);
            sh.RowHeights[row] = XlsxSheet.HeightFor(text, total, style.Size, style.Bold) + extra;
            return row;
        }

        Row(Title, Documents.Xl.Title, 6);
        Row(r.Subtitle, new XlsxStyle { Size = 10, Italic = true, Color = GrayText, VAlign = "center" });
        sh.Add();
        Row("Проверка трансформатора тока расчётного учёта — " + Low(r.Verdict),
            new XlsxStyle { Size = 11, Bold = true, Fill = StateLabel(r.VerdictState), Border = true, VAlign = "center", Indent = 1 }, 8);
        sh.Add();

        Row("Исходные данные", Documents.Xl.Major, 4);
        foreach (var g in r.Inputs.GroupBy(x => x.Group))
        {
            Row(g.Key, Documents.Xl.Section);
            foreach (var l in g)
            {
                // The title is merged over columns 0–1 and the bold value over 2–5; the nulls
                // leave the covered cells empty.
                var row = sh.AddStyled(Documents.Xl.Left, l.Title, null, l.Value, null, null, null);
                sh.Merge(row, 0, 1, Documents.Xl.Left);
                sh.Merge(row, 2, 5, Documents.Xl.Left.With(s => s.Bold = true));
            }
        }

        sh.Add();
        Row("Результаты проверки трансформатора тока", Documents.Xl.Major, 4);
        var header = sh.AddStyled(Documents.Xl.Head, "№", "Проверка", "Значение", "Требование", "Основание", "Результат");
        sh.RowHeights[header] = 22;
        // The column header row becomes the print title, so it repeats on each printed page.
        sh.PrintTitleRows = (header, header);
        var note = Documents.Xl.Left.With(s => { s.Size = 9; s.Italic = true; s.Color = GrayText; });
        var bold = Documents.Xl.Left.With(s => s.Bold = true);
        var i = 0;
        foreach (var g in r.Lines.GroupBy(x => x.Group))
        {
            Row(g.Key, Documents.Xl.Section);
            foreach (var l in g)
            {
                var result = Outcome(l.State);
                var row = sh.AddStyled(Documents.Xl.Left, (double)++i, l.Title, l.Value, l.Requirement, l.Source, result);
                sh.Style(row, 0, Documents.Xl.Cell);
                sh.Style(row, 1, bold);
                sh.Style(row, 4, note);
                // NoData gets no fill, because StateLabel returns an empty colour for it, and
                // normal-weight gray text; every other state is bold.
                sh.Style(row, 5, Documents.Xl.Cell.With(s => { s.Fill = StateLabel(l.State); s.Bold = l.State != CtCheckState.NoData; s.Color = l.State == CtCheckState.NoData ? GrayText : ""; }));
                // высота строки — по тексту
                var height = 15.0;
                string[] cells = ["", l.Title, l.Value, l.Requirement, l.Source, result];
                // The height is the tallest text among columns 1–5 and is never below 15. Column 4
                // is measured 1.1 times wider, and only column 1 is measured bold, to match its
                // style.
                for (var i2 = 1; i2 <= 5; i2++)
                    height = Math.Max(height, XlsxSheet.HeightFor(cells[i2], widths[i2] * (i2 == 4 ? 1.1 : 1), 10, bold: i2 == 1));
                sh.RowHeights[row] = height + 2;
            }
        }

        // The notes block is left out when there are no notes.
        if (r.Notes.Count > 0)
        {
            sh.Add();
            Row("Примечания", Documents.Xl.Section);
            for (var i2 = 0; i2 < r.Notes.Count; i2++)
                Row($"{i2 + 1}) {r.Notes[i2]}", Documents.Xl.Note, 2);
        }

        Documents.Xl.Page(sh, total, "Проверка трансформатора тока расчётного учёта");
        sh.Landscape = true;
        sh.PaperSize = 9; // А4
        return sh;
    }

    /// <summary>Цвет ячейки с результатом — по состоянию строки.</summary>
    internal static string StateLabel(CtCheckState s) => s switch
    {
        CtCheckState.Ok => "C6EFCE",
        CtCheckState.Warning => "FFEB9C",
        CtCheckState.Error or CtCheckState.Denied => "FFC7CE",
        _ => "",
    };
}
