/*
 * Lets the user choose a support mark from a grouped list of MarkOption entries, with a detail
 * pane and a sheet-image viewer. Fill builds the list and preselects the current mark. Selected
 * links each selection to Describe and ShowSheet. Pick writes Picked and PickedReason when the
 * user confirms with the button or by double-clicking an item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Ixdavel.Core.Placement;

namespace Ixdavel.Acad.Ui;

/// <summary>Підбір опори. Список із переглядом схеми.</summary>
public sealed class MarkWindow : KlWindowBase
{
    private readonly List<MarkOption> _options;
    private readonly ListBox _list = new ListBox { Height = 380, Margin = new System.Windows.Thickness(0, 6, 0, 0) };
    private readonly System.Windows.Controls.TextBlock _detail = new System.Windows.Controls.TextBlock
        { TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(12, 6, 0, 0) };

    public string Picked { get; private set; } = "";
    public string PickedReason { get; private set; } = "";

    public MarkWindow(string number, string current, string placeText, List<MarkOption> options) : base($"Опора № {number}", 900, 230, 190)
    {
        _options = options;
        _detail.Foreground = Text2;

        Body.Children.Add(Hint($"Зараз: {current}. Місце: {placeText}. Перемкнути — двоклік."));

        _list.Background = Bg;
        _list.BorderBrush = Muted;
        _list.Foreground = Text;

        Grid row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(560) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
        Grid.SetColumn(_list, 0);

        StackPanel right = new StackPanel();
        right.Children.Add(_detail);
        var show = new System.Windows.Controls.Button
        {
            Content = "Переглянути схему",
            Height = 26,
            Padding = new System.Windows.Thickness(12, 0, 12, 0),
            Margin = new System.Windows.Thickness(12, 8, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Style = (System.Windows.Style)Resources["Btn"],
        };
        show.Click += delegate { ShowSheet(); };
        right.Children.Add(show);
        Grid.SetColumn(right, 1);

        row.Children.Add(_list);
        row.Children.Add(right);

        // Fill runs before the SelectionChanged handler is attached, so its preselection does not
        // trigger Describe. That is why Describe is called explicitly at the end of the
        // constructor.
        Fill(current);
        _list.SelectionChanged += delegate { Describe(); };
        // The dialog closes only when Pick succeeds; a double-click on a header row leaves it open
        // with a status message.
        _list.MouseDoubleClick += delegate { if (Pick()) DialogResult = true; };
        Grid.Margin = new System.Windows.Thickness(0);

        Finish("Підібрати", Pick, row);
        Describe();
    }

    private void Fill(string current)
    {
        _list.Items.Clear();
        // A disabled, unfocusable header is inserted whenever Fits differs from the previous
        // option. For example, Fits values true, true, false give two headers, but true, false,
        // true give three.
        bool? lastFits = null;
        foreach (MarkOption op in _options)
        {
            if (lastFits != op.Fits)
            {
                lastFits = op.Fits;
                _list.Items.Add(new ListBoxItem
                {
                    Content = new TextBlock
                    {
                        Text = op.Fits ? "підходять" : "не вкладаються по проту",
                        Foreground = Muted,
                        FontSize = 11,
                        FontWeight = System.Windows.FontWeights.SemiBold,
                        Margin = new System.Windows.Thickness(0, 6, 0, 2),
                    },
                    IsEnabled = false,
                    Focusable = false,
                });
            }
            StackPanel s = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            s.Children.Add(new TextBlock { Text = op.Support.Mark, Width = 90, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = op.Fits ? Text : Muted });
            s.Children.Add(new TextBlock { Text = op.Text, Width = 390, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 0, 8, 0), Foreground = op.Fits ? Text2 : Muted });
            s.Children.Add(new TextBlock { Text = "лст " + op.Support.Sheet, Foreground = Muted, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Top });
            ListBoxItem li = new ListBoxItem { Content = s, Tag = op };
            _list.Items.Add(li);
            // If several options share the current mark, the last match wins.
            if (op.Support.Mark == current) _list.SelectedItem = li;
        }
        if (_list.SelectedItem == null)
        {
            // Header rows have no Tag, so this fallback selects the first real option. The
            // selection stays null only when the list of options is empty.
            _list.SelectedItem = _list.Items.OfType<ListBoxItem>().FirstOrDefault(i => i.Tag is MarkOption);
        }
    }

    /// <summary>
    /// Yields null both when nothing is selected and when the selected row is a header.
    /// </summary>
    private MarkOption Selected => (_list.SelectedItem as ListBoxItem)?.Tag as MarkOption;

    private void Describe()
    {
        MarkOption s = Selected;
        if (s == null) { _detail.Text = "—"; return; }
        var lines = new List<string> { s.Support.Mark + " · " + s.Support.Title };
        lines.Add($"Місце: {s.Support.Post} · {s.Support.Circuits} ⸗. · лст {s.Support.Source}.");
        lines.Add(s.Fits ? "В проті: " + s.Text + "." : "Не вкладається по проту: " + s.Text + ".");
        if (s.Support.Notes.Count > 0) lines.Add("Примітки: " + string.Join("\n", s.Support.Notes.Select(n => "§ " + n)));
        _detail.Text = string.Join("\n", lines);
        // Options that do not fit are shown in the warning colour, together with their text as the
        // reason.
        _detail.Foreground = s.Fits ? Text2 : Warn;
    }

    private void ShowSheet()
    {
        MarkOption s = Selected;
        if (s == null) return;
        string path = App.SheetImagePath(s.Support);
        // A null path means no image exists for this sheet; the user is told in the status line
        // instead.
        if (path != null) Dialogs.ShowSheet(path, s.Support.Source);
        else Status.Text = "Зображення цього листа немає. Запустіть full_pipeline.py.";
    }

    private bool Pick()
    {
        MarkOption s = Selected;
        if (s == null) { Status.Text = "Виберіть квартал."; return false; }
        Picked = s.Support.Mark;
        // PickedReason is left empty for an option that fits and holds its text otherwise, so
        // callers can tell a fitting pick from a forced one.
        PickedReason = s.Fits ? "" : s.Text;
        return true;
    }
}
