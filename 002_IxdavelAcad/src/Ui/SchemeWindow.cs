/*
 * Dialog where the user ticks lines of a scheme, picks a drawing kind and a card mode, and enters
 * two sizes in millimetres. The constructor builds one check box per incoming line, pre-ticked
 * when its name is in picked. It then adds grid rows for the kind, the card mode and the two size
 * fields. Collect is handed to Finish; it reads the controls back into the public properties and
 * returns false with a Status message when nothing is ticked or a size is out of range.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>Окно отрисовки однолинейной схемы: какие линии и каким видом.</summary>
public sealed class SchemeWindow : KlWindowBase
{
    /// <summary>
    /// Виды отрисовки с комментарием-причиной в подписи.
    /// </summary>
    public static readonly (string Label, int Value, string Why)[] Kinds =
    {
        (StringTable.dIA(), 0, StringTable.dIa()),
        (StringTable.dIB(), 2, StringTable.dIb()),
        (StringTable.dIC(), 1, StringTable.dIc()),
        (StringTable.dID(), 3, StringTable.dId()),
    };

    /// <summary>
    /// Kind holds the chosen entry's Value from Kinds, not its position: the list order is 0, 2, 1,
    /// 3, so picking the third entry yields 1. These four properties change only inside Collect,
    /// and the partMm/partWidthMm arguments only fill the text boxes.
    /// </summary>
    public int Kind { get; private set; }
    public bool Compact { get; private set; }
    public double PartMm { get; private set; } = 350;
    public double PartWidthMm { get; private set; } = 395;

    /// <summary>Названия отмеченных линий, по порядку сверху блока.</summary>
    public List<string> Selected { get; } = new();

    private readonly ComboBox _kind = new() { Height = 24 };
    private readonly TextBlock _kindHint = new()
    {
        FontSize = 11,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(10, 0, 0, 0),
        VerticalAlignment = VerticalAlignment.Center,
    };
    private readonly ComboBox _cards = new() { Height = 24 };
    private readonly TextBox _part = new() { Height = 24, Width = 90, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
    private readonly TextBox _partW = new() { Height = 24, Width = 90, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
    /// <summary>
    /// Pairs each incoming name with its box in input order, which is also the order Selected is
    /// filled in.
    /// </summary>
    private readonly List<(string Name, CheckBox Box)> _lines = new();

    public SchemeWindow(string tpName,
        IReadOnlyList<(string Name, string Summary)> lines, ISet<string> picked, int kind,
        double partMm = 350, double partWidthMm = 395,
        bool compact = true)
        : base(StringTable.ChO() + tpName, 760, 150, 260)
    {
        Body.Children.Add(Hint(StringTable.dhT()));

        var stack = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        stack.Children.Add(new TextBlock
        {
            Text = StringTable.ZP() + tpName,
            Foreground = Text,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 4, 0, 2),
        });
        foreach (var (name, summary) in lines)
        {
            // The summary is appended after a separator only when it is non-empty; otherwise the
            // fallback string follows the name.
            var caption = new TextBlock
            {
                Text = name + (summary.Length > 0 ? StringTable.mW() + summary : StringTable.GetString30()),
                Foreground = Text,
                TextWrapping = TextWrapping.Wrap,
            };
            var cb = new CheckBox { Content = caption, IsChecked = picked.Contains(name), Foreground = Text, Margin = new Thickness(0, 4, 0, 0) };
            stack.Children.Add(cb);
            _lines.Add((name, cb));
        }
        var all = new Button
        {
            Content = StringTable.cLb(), Height = 26, Padding = new Thickness(12, 0, 12, 0),
            Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Style = (Style)Resources[StringTable.Text770()],
        };
        all.Click += (_, _) =>
        {
            foreach (var (_, b) in _lines) b.IsChecked = true;
        };
        stack.Children.Add(all);
        // With no lines only the warning is shown, and Collect can then never succeed because
        // Selected stays empty.
        if (lines.Count == 0)
            stack.Children.Add(Para(StringTable.wK() + tpName + StringTable.wo(), warn: true));
        Body.Children.Add(stack);

        _kindHint.Foreground = Muted;
        _kind.ItemsSource = Kinds.Select(k => new Choice(k.Label, k.Value)).ToArray();
        // Looks the selected Value up in Kinds; when nothing matches, FirstOrDefault returns a
        // default tuple whose Why is null, so the fallback text is shown instead.
        _kind.SelectionChanged += (_, _) => _kindHint.Text =
            Kinds.FirstOrDefault(k => Equals((_kind.SelectedItem as Choice)?.Value, k.Value)).Why ?? StringTable.GetString30();
        Select(_kind, kind);
        Row(StringTable.dht(), _kind, StringTable.GetString30());
        // Подсказка встаёт в крайний правый столбец строки выпадайки, остальные строки не трогает.
        Grid.Children.RemoveAt(Grid.Children.Count - 1);
        Grid.SetRow(_kindHint, Grid.RowDefinitions.Count - 1);
        Grid.SetColumn(_kindHint, 2);
        Grid.Children.Add(_kindHint);

        // The true/false values become Compact in Collect; the compact argument picks the initial
        // item.
        _cards.ItemsSource = new[] { new Choice(StringTable.dhU(), true), new Choice(StringTable.dhu(), false) };
        Select(_cards, compact);
        Row(StringTable.dhV(), _cards, StringTable.dhv());

        _partW.Text = App.Num(partWidthMm, StringTable.GetString342());
        Row(StringTable.dhW(), _partW, StringTable.dhw());
        _part.Text = App.Num(partMm, StringTable.GetString342());
        Row(StringTable.dhX(), _part, StringTable.dhx());
        Finish(StringTable.dhY(), Collect);
    }

    /// <summary>
    /// Clears Selected first, so a rejected attempt followed by a retry does not duplicate names.
    /// Kind and Compact are stored before the sizes are checked, so a size error still updates them
    /// while PartMm and PartWidthMm keep their earlier values.
    /// </summary>
    private bool Collect()
    {
        Selected.Clear();
        foreach (var (name, box) in _lines)
            if (box.IsChecked == true) Selected.Add(name);
        if (Selected.Count == 0)
        {
            Status.Text = StringTable.dhy();
            return false;
        }
        // With no selection, Kind falls back to 0 and Compact to false.
        Kind = (_kind.SelectedItem as Choice)?.Value is int k ? k : 0;
        Compact = (_cards.SelectedItem as Choice)?.Value is bool c && c;
        // Commas become dots and the invariant culture is used, so "350,5" and "350.5" both give
        // 350.5. The bounds are inclusive: 60 passes and 59.9 fails.
        if (!double.TryParse(_part.Text.Trim().Replace(',', '.'),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var m) || m is < 60 or > 2000)
        {
            Status.Text = StringTable.dhZ();
            return false;
        }
        // The width range is 90 to 3000 inclusive, and it is checked only after the first size
        // passes, so one message is shown at a time.
        if (!double.TryParse(_partW.Text.Trim().Replace(',', '.'),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var mw) || mw is < 90 or > 3000)
        {
            Status.Text = StringTable.dhz();
            return false;
        }
        // Both sizes are assigned together, and only after both checks pass.
        PartMm = m;
        PartWidthMm = mw;
        return true;
    }
}
