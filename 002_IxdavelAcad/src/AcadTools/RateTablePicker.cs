using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AcadTools;

/// <summary>
/// The tables of specific loads a consumer's power is picked from: rows of
/// <see cref="FileName"/> beside the plug-in (table; group; name; day kW; evening kW; source,
/// separated by ';'), chosen in a filtered list.
/// </summary>
internal static class RateTablePicker
{
    public const string FileName = "rates.csv";

    /// <summary>One row of a table of loads.</summary>
    public sealed class RateRow
    {
        public string Table { get; set; } = "";
        public string Group { get; set; } = "";
        public string Name { get; set; } = "";
        public double? DayKw { get; set; }
        public double? EveningKw { get; set; }
        public string Source { get; set; } = "";
        /// <summary>The row's name under its group.</summary>
        public string Title => Group.TrimEnd(':', ' ').Length > 0 ? Group.TrimEnd(':', ' ') + " " + Name : Name;
    }

    /// <summary>Every row of the tables; none when the file is not there. Lines starting with '#'
    /// and lines with fewer than six fields are skipped; a blank or non-numeric power is none.</summary>
    public static List<RateRow> LoadRows() => LoadRows(Path.Combine(Ixdavel.Acad.App.RootDir, FileName));

    internal static List<RateRow> LoadRows(string path)
    {
        if (!File.Exists(path)) return new List<RateRow>();
        double? N(string s) => double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
        return File.ReadAllLines(path)
            .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith('#'))
            .Select(l => l.Split(';'))
            .Where(f => f.Length >= 6)
            .Select(f => new RateRow
            {
                Table = f[0].Trim(), Group = f[1].Trim(), Name = f[2].Trim(),
                DayKw = N(f[3]), EveningKw = N(f[4]), Source = f[5].Trim()
            }).ToList();
    }

    /// <summary>The rows whose title, table or source holds every word of the filter.</summary>
    internal static IEnumerable<RateRow> Filter(IEnumerable<RateRow> rows, string filter)
    {
        var words = (filter ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        return rows.Where(r => words.All(w => (r.Title + " " + r.Table + " " + r.Source).Contains(w, StringComparison.CurrentCultureIgnoreCase)));
    }

    /// <summary>A row picked in a filtered list, the filter starting as given; null when closed.</summary>
    public static RateRow ShowPicker(string filter)
    {
        var rows = LoadRows();
        var win = new Window
        {
            Width = 720, Height = 520, WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ShowInTaskbar = false, Title = FileName
        };
        var box = new TextBox { Text = filter ?? "", Margin = new Thickness(8) };
        var list = new ListBox { Margin = new Thickness(8, 0, 8, 8), DisplayMemberPath = nameof(RateRow.Title) };
        void Refresh() => list.ItemsSource = Filter(rows, box.Text).ToList();
        box.TextChanged += (_, _) => Refresh();
        RateRow picked = null;
        list.MouseDoubleClick += (_, _) => { if (list.SelectedItem is RateRow r) { picked = r; win.DialogResult = true; } };
        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 90, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
        ok.Click += (_, _) => { if (list.SelectedItem is RateRow r) { picked = r; win.DialogResult = true; } };
        var dock = new DockPanel();
        DockPanel.SetDock(box, Dock.Top);
        DockPanel.SetDock(ok, Dock.Bottom);
        dock.Children.Add(box);
        dock.Children.Add(ok);
        dock.Children.Add(list);
        win.Content = dock;
        Refresh();
        return win.ShowDialog() == true ? picked : null;
    }
}
