/*
 * Builds a modal editing form with one row per entry in ProjectFields.All, pre-filled from the
 * supplied values and with conflicting candidates offered as choices plus a hint row. Each input
 * registers a getter closure in _get, so Values reads the live control contents only when it is
 * accessed, normally after ShowDialog returns true from Save. Person fields share the mutable
 * _people list: Forget removes a chosen name from it, strips that name from every person combo box
 * and records it in Forgotten. The caller reads Values and Forgotten after the dialog closes.
 */
using System.Linq;
using App.Text;
using Obvovio.Core.Sheets;

namespace Obvovio.Ui;

public sealed class ProjectWindow : System.Windows.Window
{
    /// <summary>
    /// Rebuilt on every access by calling each getter, so it reflects the controls' current text,
    /// trimmed, with keys matched case-insensitively.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, string> Values
        => _get.ToDictionary(static e => e.Key, static e => e.Value().Trim(), System.StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Field key to a closure over that field's input control; filled once per field in the
    /// constructor.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, System.Func<string>> _get = new();
    /// <summary>
    /// Every person combo box, kept so OnForget can rewrite their item lists.
    /// </summary>
    private readonly System.Collections.Generic.List<System.Windows.Controls.ComboBox> _persons = new();
    /// <summary>
    /// Mutable copy of the caller's people, shrunk by OnForget.
    /// </summary>
    private readonly System.Collections.Generic.List<string> _people;
    /// <summary>
    /// Names removed through Forget, in the order they were removed.
    /// </summary>
    private readonly System.Collections.Generic.List<string> _forgotten = new();

    public System.Collections.Generic.IReadOnlyList<string> Forgotten => _forgotten;

    public ProjectWindow(
        System.Collections.Generic.IReadOnlyDictionary<string, string> values,
        System.Collections.Generic.IReadOnlyList<ProjectConflict> conflicts,
        System.Collections.Generic.IEnumerable<string> people,
        string note)
    {
        UiTheme.Apply(this);
        Title = StringTable.GetString122();
        Width = 600;
        SizeToContent = System.Windows.SizeToContent.Height;
        ResizeMode = System.Windows.ResizeMode.NoResize;
        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;

        // Copied so OnForget can remove entries without touching the caller's sequence.
        _people = people.ToList();

        var sp = new System.Windows.Controls.StackPanel
        {
            Margin = new System.Windows.Thickness(16)
        };
        sp.Children.Add(TextBlock(StringTable.Text902() + note));

        // The general warning lists every conflict label, and only appears when at least one
        // conflict exists.
        if (conflicts.Count > 0)
        {
            var warn = new System.Windows.Controls.TextBlock
            {
                Text = StringTable.Text903()
                    + string.Join(StringTable.GetString223(), conflicts.Select(static c => StringTable.GetString205() + c.Label + StringTable.GK()))
                    + StringTable.Text904(),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new System.Windows.Thickness(0, 8, 0, 0),
            };
            // A resource reference rather than a fixed brush, so the colour follows later theme
            // resource changes.
            warn.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, StringTable.Text825());
            sp.Children.Add(warn);
        }

        var grid = new System.Windows.Controls.Grid { Margin = new System.Windows.Thickness(0, 10, 0, 0) };
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(170) });
        grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
        // Next free grid row; the header and AddField advance it, and AddField advances it by two
        // when it adds a hint row.
        int row = 0;

        bool doneHeader = false;
        foreach (ProjectField field in ProjectFields.All)
        {
            // A missing key and a null value both fall back to the same default text.
            string val = values.TryGetValue(field.Key, out string? v) ? v ?? StringTable.GetString30() : StringTable.GetString30();
            ProjectConflict? conflict = conflicts.FirstOrDefault(
                c => string.Equals(c.Key, field.Key, System.StringComparison.OrdinalIgnoreCase));
            // The hint pairs each option's Value with its Key; it stays null when the field has no
            // conflict, so AddField adds no hint row.
            string? warnNote = conflict is null ? null
                : string.Join(StringTable.GetString313(), conflict.Options.Select(static o => o.Value + StringTable.Text815() + o.Key + StringTable.GK()));

            // The section header is inserted only once, just before the first person field, and
            // spans both columns.
            if (field.Person && !doneHeader)
            {
                doneHeader = true;
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
                var header = new System.Windows.Controls.TextBlock
                {
                    Text = StringTable.Text905(),
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    Margin = new System.Windows.Thickness(0, 10, 0, 2)
                };
                System.Windows.Controls.Grid.SetRow(header, row);
                System.Windows.Controls.Grid.SetColumnSpan(header, 2);
                grid.Children.Add(header);
                row++;
            }

            // Branches run in priority order: person, then the field whose key matches Text907,
            // then any other conflicted field, then a plain text box.
            if (field.Person)
            {
                var cb = new System.Windows.Controls.ComboBox
                {
                    IsEditable = true,
                    Height = 26,
                    ItemsSource = PersonList(_people, conflict),
                    Text = val
                };
                cb.ToolTip = StringTable.Text906();
                _persons.Add(cb);
                // The closure captures this field's own combo box, so each getter reads the right
                // control.
                _get[field.Key] = () => cb.Text;
                AddField(grid, field.Label, cb, warnNote, ref row);
            }
            else if (field.Key == StringTable.Text907())
            {
                // Starts from the fixed stage list and appends the current value and any conflict
                // option keys not already in it, so none of them becomes unselectable.
                var stages = new System.Collections.Generic.List<string>(ProjectFields.Stages);
                if (val.Length > 0 && !stages.Contains(val))
                    stages.Add(val);
                if (conflict is not null)
                    foreach (var option in conflict.Options)
                        if (!stages.Contains(option.Key))
                            stages.Add(option.Key);
                // Not editable, so only listed entries can be chosen; an empty current value falls
                // back to Text908 as the selection.
                var cb = new System.Windows.Controls.ComboBox
                {
                    Height = 26,
                    Width = 120,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    ItemsSource = stages,
                    SelectedItem = val.Length > 0 ? val : StringTable.Text908(),
                };
                cb.ToolTip = StringTable.Text909();
                // Reads SelectedItem rather than Text; no selection yields the same default used
                // for missing values.
                _get[field.Key] = () => cb.SelectedItem as string ?? StringTable.GetString30();
                AddField(grid, field.Label, cb, warnNote, ref row);
            }
            else if (conflict is not null)
            {
                // Editable so the user may type something other than the conflicting options.
                var cb = new System.Windows.Controls.ComboBox
                {
                    IsEditable = true,
                    Height = 26,
                    ItemsSource = conflict.Options.Select(static o => o.Key).ToList(),
                    Text = val
                };
                _get[field.Key] = () => cb.Text;
                AddField(grid, field.Label, cb, warnNote, ref row);
            }
            else
            {
                var tb = new System.Windows.Controls.TextBox { Height = 26, Text = val };
                // One specific field gets a taller wrapping box aligned to the top for longer
                // text.
                if (field.Key == StringTable.eB())
                {
                    tb.Height = 44;
                    tb.TextWrapping = System.Windows.TextWrapping.Wrap;
                    tb.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
                    tb.ToolTip = StringTable.Text910();
                }
                _get[field.Key] = () => tb.Text;
                // No hint is passed because this branch only runs when the field has no conflict.
                AddField(grid, field.Label, tb, null, ref row);
            }
        }

        sp.Children.Add(grid);

        var buttons = new System.Windows.Controls.DockPanel
        {
            Margin = new System.Windows.Thickness(0, 14, 0, 0),
            LastChildFill = false
        };
        var forget = Btn(StringTable.Text911(), StringTable.Text777());
        forget.ToolTip = StringTable.Text912();
        forget.Click += OnForget;
        // Disabled when there is nobody to forget; OnForget also guards against an empty list.
        forget.IsEnabled = _people.Count > 0;
        System.Windows.Controls.DockPanel.SetDock(forget, System.Windows.Controls.Dock.Left);
        buttons.Children.Add(forget);

        var cancel = Btn(StringTable.dQ(), StringTable.Text777());
        cancel.MinWidth = 90;
        cancel.IsCancel = true;
        System.Windows.Controls.DockPanel.SetDock(cancel, System.Windows.Controls.Dock.Right);
        var save = Btn(StringTable.Text913(), StringTable.Text871());
        save.MinWidth = 120;
        save.Margin = new System.Windows.Thickness(0, 0, 8, 0);
        save.IsDefault = true;
        save.Click += OnSave;
        System.Windows.Controls.DockPanel.SetDock(save, System.Windows.Controls.Dock.Right);
        buttons.Children.Add(cancel);
        buttons.Children.Add(save);

        sp.Margin = new System.Windows.Thickness(16, 16, 16, 0);
        buttons.Margin = new System.Windows.Thickness(16, 14, 16, 16);
        var root = new System.Windows.Controls.DockPanel();
        // Buttons are docked and added before the ScrollViewer, so the last child fills the rest
        // and the buttons stay visible while the fields scroll.
        System.Windows.Controls.DockPanel.SetDock(buttons, System.Windows.Controls.Dock.Bottom);
        root.Children.Add(buttons);
        root.Children.Add(new System.Windows.Controls.ScrollViewer
        {
            Content = sp,
            VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled,
        });
        Content = root;
    }

    /// <summary>
    /// Conflict option keys come first, in their own order and not deduplicated among themselves;
    /// people are then added unless already present ignoring case. For example, options ["X"] and
    /// people ["x", "y"] give ["X", "y"].
    /// </summary>
    private static System.Collections.Generic.List<string> PersonList(
        System.Collections.Generic.IEnumerable<string> people, ProjectConflict? conflict)
    {
        var list = new System.Collections.Generic.List<string>();
        if (conflict is not null)
            list.AddRange(conflict.Options.Select(static o => o.Key));
        foreach (string p in people)
            if (!list.Contains(p, System.StringComparer.OrdinalIgnoreCase))
                list.Add(p);
        return list;
    }

    private void OnForget(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_people.Count == 0) return;
        int? pick = ModalHost.Choice(StringTable.Text914(), StringTable.Text915(), _people.ToArray());
        // A cancelled or out-of-range choice leaves everything unchanged.
        if (pick is null || pick < 0 || pick >= _people.Count) return;
        string who = _people[pick.Value];
        _people.RemoveAt(pick.Value);
        _forgotten.Add(who);
        foreach (System.Windows.Controls.ComboBox cb in _persons)
        {
            // Replacing ItemsSource can reset an editable combo box's text, so the current text is
            // saved first and restored after the swap.
            string current = cb.Text;
            // Filters the combo box's existing items, conflict options included, and drops every
            // case-insensitive match of the forgotten name.
            cb.ItemsSource = (cb.ItemsSource as System.Collections.Generic.IEnumerable<string> ?? System.Array.Empty<string>())
                .Where(p => !string.Equals(p, who, System.StringComparison.OrdinalIgnoreCase)).ToList();
            cb.Text = current;
        }
    }

    /// <summary>
    /// Small, wrapping, theme-coloured text used for the note line and the conflict hints.
    /// </summary>
    private static System.Windows.Controls.TextBlock TextBlock(string text)
    {
        var tb = new System.Windows.Controls.TextBlock { Text = text, TextWrapping = System.Windows.TextWrapping.Wrap, FontSize = 11 };
        tb.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, StringTable.Text772());
        return tb;
    }

    private System.Windows.Controls.Button Btn(string text, string style)
    {
        var b = new System.Windows.Controls.Button { Content = text, Height = 28, Padding = new System.Windows.Thickness(12, 0, 12, 0) };
        // The style is applied only when the resource resolves to a Style; otherwise the button
        // keeps its default look.
        if (TryFindResource(style) is System.Windows.Style s) b.Style = s;
        return b;
    }

    /// <summary>
    /// Adds a label and its input on one row, plus an optional hint row under the input in column
    /// 1, and advances row past every row it adds.
    /// </summary>
    private static void AddField(System.Windows.Controls.Grid grid, string label,
        System.Windows.FrameworkElement input, string? hint, ref int row)
    {
        grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
        var lbl = new System.Windows.Controls.TextBlock
        {
            Text = label,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new System.Windows.Thickness(0, 4, 8, 4)
        };
        lbl.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, StringTable.Text872());
        System.Windows.Controls.Grid.SetRow(lbl, row);
        grid.Children.Add(lbl);
        input.Margin = new System.Windows.Thickness(0, 3, 0, 3);
        System.Windows.Controls.Grid.SetRow(input, row);
        System.Windows.Controls.Grid.SetColumn(input, 1);
        grid.Children.Add(input);
        row++;

        if (hint is not null)
        {
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });
            var hintBlock = TextBlock(hint);
            hintBlock.Margin = new System.Windows.Thickness(0, 0, 0, 4);
            System.Windows.Controls.Grid.SetRow(hintBlock, row);
            System.Windows.Controls.Grid.SetColumn(hintBlock, 1);
            grid.Children.Add(hintBlock);
            row++;
        }
    }

    /// <summary>
    /// Setting DialogResult closes the modal window with a true result; Cancel closes it through
    /// IsCancel without setting true.
    /// </summary>
    private void OnSave(object sender, System.Windows.RoutedEventArgs e) => DialogResult = true;
}
