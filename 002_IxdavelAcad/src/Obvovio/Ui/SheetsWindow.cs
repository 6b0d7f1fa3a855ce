/*
 * WPF dialog for editing the sheet list and the stamp fields shared by all sheets. Each SheetEntry
 * is wrapped in a Row and shown in the grid. Move reorders rows only within one document key and
 * then renumbers them. Show fills the text boxes from a StampData, keyed through _boxes. Apply
 * copies the boxes into a new Data object, writes row numbers and titles back into their entries,
 * publishes Sheets in grid order and closes with DialogResult true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using App.Text;
using Obvovio.Core.Sheets;

namespace Obvovio.Ui;

public sealed class SheetsWindow : Window
{
    const string Tail = " Название и порядок листов задаются здесь; номера, «Листов» на первом листе и общие поля запишутся во все штампы.";

    /// <summary>
    /// Row order here is the sheet order that Apply publishes; Move swaps items in place.
    /// </summary>
    readonly System.Collections.Generic.List<Row> _rows;
    readonly DataGrid _grid;
    readonly TextBlock _intro;
    readonly TextBlock _counter;
    /// <summary>
    /// Filled by AddField and read by Show and Read. A key used before AddField has registered it
    /// throws, and a repeated key keeps only the last box.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<string, TextBox> _boxes = new();
    readonly Func<(StampData Card, string Note)> _editCard;

    /// <summary>
    /// Each entry becomes one row in column 0, at row index i + 1, below the full-width field in
    /// row 0; RightFields does the same in column 2.
    /// </summary>
    static readonly (string Label, string Key, string Tip)[] LeftFields =
    {
        (StringTable.Text948(), StringTable.Text938(), StringTable.GetString30()),
        (StringTable.Text949(), StringTable.Text939(), StringTable.GetString30()),
        (StringTable.Text950(), StringTable.Text941(), StringTable.Text951()),
        (StringTable.Text952(), StringTable.Text943(), StringTable.GetString30()),
        (StringTable.Text953(), StringTable.Text945(), StringTable.GetString30()),
    };
    static readonly (string Label, string Key, string Tip)[] RightFields =
    {
        (StringTable.Text954(), StringTable.GetString301(), StringTable.GetString30()),
        (StringTable.Text955(), StringTable.Text940(), StringTable.Text956()),
        (StringTable.Text602(), StringTable.Text942(), StringTable.GetString30()),
        (StringTable.Text957(), StringTable.Text944(), StringTable.GetString30()),
        (StringTable.Text958(), StringTable.Text946(), StringTable.GetString30()),
    };

    /// <summary>
    /// Set only by Apply, so it holds null until the dialog is accepted.
    /// </summary>
    public StampData Data { get; private set; } = null!;
    public System.Collections.Generic.IReadOnlyList<SheetEntry> Sheets { get; private set; } = Array.Empty<SheetEntry>();

    /// <summary>
    /// Grid item for one SheetEntry. Edits stay on the Row until Apply copies Number and Title into
    /// Entry. It raises no change notifications, so Move refreshes the grid by hand.
    /// </summary>
    public sealed class Row
    {
        public string Key { get; set; } = StringTable.GetString30();
        public string Document { get; set; } = StringTable.GetString30();
        public int Number { get; set; }
        public string Title { get; set; } = StringTable.GetString30();
        public string Where { get; set; } = StringTable.GetString30();
        public string Format { get; set; } = StringTable.GetString30();
        public SheetEntry Entry { get; set; } = null!;
    }

    /// <summary>
    /// An empty suffix gets the fixed label Text8378. Otherwise the label wraps the key with its
    /// leading dots removed, so ".A" shows as "A".
    /// </summary>
    static Row ToRow(SheetEntry entry)
    {
        var key = SheetStamps.Suffix(entry.Frame.Document);
        return new Row
        {
            Entry = entry,
            Key = key,
            Document = key.Length == 0 ? StringTable.Text8378() : StringTable.Text16260() + key.TrimStart('.') + StringTable.Text644(),
            Number = entry.Number,
            Title = entry.Title,
            Format = entry.Frame.Format,
            Where = entry.Frame.InModel ? StringTable.Text721() : StringTable.Text720() + entry.Frame.Space + StringTable.Text644(),
        };
    }

    /// <summary>
    /// Show overwrites all eleven boxes, so text typed before this call is replaced by the returned
    /// card.
    /// </summary>
    void EditCard()
    {
        var (card, note) = _editCard();
        Show(card);
        _intro.Text = note + StringTable.Text935();
    }

    /// <summary>
    /// Columns are label 150, box star, label 110 and box 200. Six auto rows: row 0 holds one field
    /// whose box spans columns 1–3, and rows 1–5 hold the left and right pairs.
    /// </summary>
    Grid BuildFields()
    {
        var grid = new Grid { Margin = new Thickness(0, 0, 0, 6) };
        foreach (var width in new[] { 150d, -1, 110, 200 })
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = width < 0 ? new GridLength(1, GridUnitType.Star) : new GridLength(width),
            });
        for (var i = 0; i < 6; i++)
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        AddField(grid, 0, 0, StringTable.Text937(), StringTable.Text936(), StringTable.GetString30(), 3);
        for (var i = 0; i < LeftFields.Length; i++)
            AddField(grid, i + 1, 0, LeftFields[i].Label, LeftFields[i].Key, LeftFields[i].Tip);
        for (var i = 0; i < RightFields.Length; i++)
            AddField(grid, i + 1, 2, RightFields[i].Label, RightFields[i].Key, RightFields[i].Tip);
        return grid;
    }

    void AddField(Grid grid, int row, int column, string label, string key, string tip, int span = 1)
    {
        var caption = new TextBlock
        {
            Text = label,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
        };
        // SetResourceReference keeps the caption color following later changes to that resource.
        caption.SetResourceReference(TextBlock.ForegroundProperty, StringTable.Text872());
        Grid.SetRow(caption, row);
        Grid.SetColumn(caption, column);
        grid.Children.Add(caption);

        var box = new TextBox
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 2, column + span < 3 ? 14 : 0, 2),
        };
        // An empty tip leaves the box without a tooltip.
        if (tip.Length > 0)
            box.ToolTip = tip;
        Grid.SetRow(box, row);
        Grid.SetColumn(box, column + 1);
        Grid.SetColumnSpan(box, span);
        grid.Children.Add(box);
        _boxes[key] = box;
    }

    Button Bar(string text, string style)
    {
        var button = new Button { Content = text, Height = 28 };
        // If the resource is missing or is not a Style, the button keeps its default look.
        if (TryFindResource(style) is Style resolved)
            button.Style = resolved;
        return button;
    }

    static DataGridTextColumn Col(string header, string path, double width, bool readOnly) => new()
    {
        Header = header,
        Width = new DataGridLength(width),
        IsReadOnly = readOnly,
        Binding = new Binding(path),
    };

    string Read(string key) => _boxes[key].Text.Trim();

    void Show(StampData data)
    {
        _boxes[StringTable.Text936()].Text = data.Object;
        _boxes[StringTable.Text938()].Text = data.Building;
        _boxes[StringTable.GetString301()].Text = data.Stage;
        _boxes[StringTable.Text939()].Text = data.Organization;
        _boxes[StringTable.Text940()].Text = data.Date;
        _boxes[StringTable.Text941()].Text = data.Code;
        _boxes[StringTable.Text942()].Text = data.ChiefEngineer;
        _boxes[StringTable.Text943()].Text = data.Designer;
        _boxes[StringTable.Text944()].Text = data.Checker;
        _boxes[StringTable.Text945()].Text = data.NormController;
        _boxes[StringTable.Text946()].Text = data.Approver;
    }

    /// <summary>
    /// Groups appear in first-occurrence order, each as a name and count. Example: three rows with
    /// key "" and two with ".A" give the Text8378 label with 3, then "A" with 2. Sheets outside
    /// model space are counted, and that note is appended only when there is at least one.
    /// </summary>
    void Refresh()
    {
        var totals = _rows.GroupBy(r => r.Key).ToList();
        var review = _rows.Count(r => !r.Entry.Frame.InModel);
        _counter.Text = StringTable.Text354() + string.Join(
            StringTable.Text525(),
            totals.Select(g => (g.Key.Length == 0 ? StringTable.Text8378() : g.Key.TrimStart('.')) + StringTable.Text1344() + g.Count().ToString()))
            + (review > 0 ? $"{StringTable.Text947()}{review}{StringTable.Text371()}" : StringTable.GetString30());
    }

    /// <summary>
    /// Перестановка только между листами одного документа: смысл «первый, вообще,
    /// другой» — исчезает, если листы перепрыгивают в другой комплект.
    /// </summary>
    void Move(int shift)
    {
        // Commits a pending cell edit so it lands on the Row before the list changes.
        _grid.CommitEdit(DataGridEditingUnit.Row, true);
        if (_grid.SelectedItem is not Row item)
            return;
        var index = _rows.IndexOf(item);
        var target = index + shift;
        // Only a neighbour with the same key can be swapped, so a sheet never crosses into another
        // document's set.
        if (target < 0 || target >= _rows.Count || _rows[target].Key != item.Key)
            return;
        (_rows[index], _rows[target]) = (_rows[target], _rows[index]);
        // Every group is renumbered 1..n in list order, replacing any typed Number. Example: A1,
        // A2, A3 with A3 moved up become A1, A3, A2, numbered 1, 2, 3.
        foreach (var group in _rows.GroupBy(r => r.Key))
        {
            var number = 1;
            foreach (var row in group)
                row.Number = number++;
        }
        // Rows raise no change events, so the view is rebuilt, then the moved row is reselected
        // and scrolled into view.
        _grid.Items.Refresh();
        _grid.SelectedItem = item;
        _grid.ScrollIntoView(item);
    }

    void Apply()
    {
        // Commits the last grid edit so it is included in the copy below.
        _grid.CommitEdit(DataGridEditingUnit.Row, true);
        Data = new StampData
        {
            Object = Read(StringTable.Text936()),
            Building = Read(StringTable.Text938()),
            Stage = Read(StringTable.GetString301()),
            Organization = Read(StringTable.Text939()),
            Date = Read(StringTable.Text940()),
            Code = Read(StringTable.Text941()),
            ChiefEngineer = Read(StringTable.Text942()),
            Designer = Read(StringTable.Text943()),
            Checker = Read(StringTable.Text944()),
            NormController = Read(StringTable.Text945()),
            Approver = Read(StringTable.Text946()),
        };
        foreach (var row in _rows)
        {
            row.Entry.Number = row.Number;
            // A null title falls back to StringTable.GetString30() before trimming.
            row.Entry.Title = (row.Title ?? StringTable.GetString30()).Trim();
        }
        // Sheets follows the grid order, so reordering with Move sets the final sheet order.
        Sheets = _rows.Select(r => r.Entry).ToList();
        // Setting DialogResult closes a window opened with ShowDialog and reports acceptance.
        DialogResult = true;
    }
}
