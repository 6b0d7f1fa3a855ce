/*
 * Builds the program's modal WPF dialogs (message, confirmation, text input, single choice, action
 * buttons, multi-choice, table preview and multi-block report) plus a modeless sheet viewer. Most
 * dialogs come in pairs: a `*Window` method only builds the window and returns, through `out`
 * parameters, the combo box, check boxes or delegate that holds the answer, and the public method
 * shows it with `Modal.Show` and then reads that answer. Every built window merges its own copy of
 * the resource dictionary from `LoadResources` before any brush or style is looked up by key.
 * Window and column sizes are estimated up front from character counts by `TableLayout`. Report
 * windows hand their blocks to `RenderBlocks`, which draws grouped tables through `GroupedTable`
 * and plain tables as read-only `DataGrid`s.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Obvovio.Ui;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Модальные Obvovio-диалоги вместо MessageBox.
/// </summary>
public static class Dialogs {
    /// <summary>
    /// Passes a caption string from StringTable and the message text to `ModalHost.Info`; returns
    /// nothing.
    /// </summary>
    public static void Info(string text) =>
        ModalHost.Info(StringTable.clQ(), text);

    /// <summary>
    /// Returns `ModalHost.Confirm`'s answer for the text, with three further StringTable strings
    /// passed alongside it.
    /// </summary>
    public static bool Confirm(string text) =>
        ModalHost.Confirm(StringTable.clQ(), text, StringTable.clh(), StringTable.cyx());

    /// <summary>A yes/no question; with no window (console) the default answer is taken.</summary>
    public static bool YesNo(string text, bool defaultYes) =>
        App.IsConsole ? defaultYes : Confirm(text);

    /// <summary>
    /// The caption is the StringTable prefix `cRf()` followed by the given title, the same prefix
    /// the windows built below put in front of their titles; the result is whatever
    /// `ModalHost.Text` returns.
    /// </summary>
    public static string? AskText(string title, string text, string initial) =>
        ModalHost.Text(StringTable.cRf() + title, text, initial, null, StringTable.cyY());

    /// <summary>
    /// Выбор из списка с пояснением последствий выбранного пункта.
    /// </summary>
    public static int? Choose(string title, string text, string label,
        List<(string Name, int Value)> options, System.Func<int, string>? describe = null) {
        // `GetValueOrDefault` turns a null show result into false, so a cancelled or closed window
        // and a confirmed window with no selection both give null.
        if (!Modal.Show(ChooseWindow(title, text, label, options, describe, out var combo))
                .GetValueOrDefault() || combo.SelectedIndex < 0) {
            return null;
        }
        // The combo's items are the option names in list order, so the selected index maps
        // straight back to the option whose `Value` is returned. Example: options [("A", 10),
        // ("B", 20)] with "B" picked gives 20.
        return options[combo.SelectedIndex].Value;
    }

    /// <summary>
    /// Choose без показа.
    /// </summary>
    public static System.Windows.Window ChooseWindow(string title, string text, string label,
        List<(string Name, int Value)> options, System.Func<int, string>? describe, out System.Windows.Controls.ComboBox combo) {
        // Fixed width of 620 with height sized to content and no resizing, centred on the owner
        // and kept out of the taskbar.
        var win = new System.Windows.Window {
            Title = StringTable.cRf() + title, Width = 620, SizeToContent = System.Windows.SizeToContent.Height,
            ResizeMode = System.Windows.ResizeMode.NoResize,
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, ShowInTaskbar = false
        };
        // Deferred to `Loaded`, so `DialogFit.Fit` runs on the finished window rather than during
        // construction.
        win.Loaded += (_, _) => Obvovio.Ui.DialogFit.Fit(win);
        // The dictionary must be merged before the keyed lookups below, because the window's
        // resource indexer finds those brushes and styles only through the merged dictionaries.
        win.Resources.MergedDictionaries.Add(LoadResources());
        win.Background = (System.Windows.Media.Brush)win.Resources[StringTable.Text767()];
        var textBrush = (System.Windows.Media.Brush)win.Resources[StringTable.Text768()];

        var stack = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(16) };
        stack.Children.Add(new System.Windows.Controls.TextBlock {
            Text = title, FontSize = 15, FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = textBrush, Margin = new System.Windows.Thickness(0, 0, 0, 10)
        });
        stack.Children.Add(new System.Windows.Controls.TextBlock {
            Text = text, Foreground = textBrush, TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(0, 0, 0, 14)
        });

        var row = new System.Windows.Controls.DockPanel { Margin = new System.Windows.Thickness(0, 0, 0, 16) };
        var lab = new System.Windows.Controls.TextBlock {
            Text = label, Foreground = textBrush,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new System.Windows.Thickness(0, 0, 12, 0)
        };
        System.Windows.Controls.DockPanel.SetDock(lab, System.Windows.Controls.Dock.Left);
        row.Children.Add(lab);
        // Only the names are bound, in option order, and no item is preselected (`SelectedIndex`
        // -1), so the caller's index-to-value mapping holds and OK starts disabled.
        var list = new System.Windows.Controls.ComboBox { Height = 26, ItemsSource = options.Select(o => o.Name).ToList(), SelectedIndex = -1 };
        // The same combo instance is handed out, so after the window closes the caller reads
        // `SelectedIndex` from it.
        combo = list;
        row.Children.Add(list);
        stack.Children.Add(row);
        // Holds the `describe` text for the current pick. It stays collapsed until a selection is
        // made and is never collapsed again once shown.
        var effect = new System.Windows.Controls.TextBlock {
            Foreground = (System.Windows.Media.Brush)win.Resources[StringTable.Text834()],
            TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 0, 0, 16),
            Visibility = System.Windows.Visibility.Collapsed
        };
        stack.Children.Add(effect);

        // OK starts disabled and is enabled only by the selection handler below. `IsDefault` lets
        // Enter press it once it is enabled.
        var ok = new System.Windows.Controls.Button { Content = StringTable.Text962(), Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0),
            Margin = new System.Windows.Thickness(0, 0, 8, 0), IsDefault = true, IsEnabled = false,
            Style = (System.Windows.Style)win.Resources[StringTable.Text771()] };
        // `IsCancel` makes Escape or a click close the dialog without a true result, which the
        // callers treat as no answer.
        var cancel = new System.Windows.Controls.Button { Content = StringTable.dQ(), Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0),
            IsCancel = true, Style = (System.Windows.Style)win.Resources[StringTable.Text770()] };
        list.SelectionChanged += (_, _) => {
            // Enables OK exactly when an item is selected, so a confirmed dialog normally has a
            // valid index.
            ok.IsEnabled = list.SelectedIndex >= 0;
            // `describe` receives the option's `Value`, not its index. With `describe` null the
            // effect block never appears.
            if (describe is not null && list.SelectedIndex >= 0) {
                effect.Text = describe(options[list.SelectedIndex].Value);
                effect.Visibility = System.Windows.Visibility.Visible;
            }
        };
        // Setting `DialogResult` to true closes a dialog-shown window and is the true result that
        // `Choose` and other callers check.
        ok.Click += (_, _) => win.DialogResult = true;

        var btns = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        btns.Children.Add(ok);
        btns.Children.Add(cancel);
        stack.Children.Add(btns);
        win.Content = stack;
        return win;
    }

    /// <summary>Выбор одного из поименованных действий.</summary>
    public static int? Buttons(string title, string text, List<(string Name, int Value)> actions) {
        // The answer reaches this method only through the `chosen` delegate, which reads a
        // variable captured inside `ButtonsWindow`.
        if (!Modal.Show(ButtonsWindow(title, text, actions, out System.Func<int?> chosen)).GetValueOrDefault()) {
            return null;
        }
        // A true result is set only by an action button's click, and that click stores the
        // action's value first, so `chosen()` returns that value here.
        return chosen();
    }

    /// <summary>
    /// Buttons без показа.
    /// </summary>
    public static System.Windows.Window ButtonsWindow(string title, string text,
        List<(string Name, int Value)> actions, out System.Func<int?> chosen) {
        // Same window setup as `ChooseWindow`, only wider (660).
        var win = new System.Windows.Window {
            Title = StringTable.cRf() + title, Width = 660, SizeToContent = System.Windows.SizeToContent.Height,
            ResizeMode = System.Windows.ResizeMode.NoResize,
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, ShowInTaskbar = false
        };
        win.Loaded += (_, _) => Obvovio.Ui.DialogFit.Fit(win);
        win.Resources.MergedDictionaries.Add(LoadResources());
        win.Background = (System.Windows.Media.Brush)win.Resources[StringTable.Text767()];
        var textBrush = (System.Windows.Media.Brush)win.Resources[StringTable.Text768()];

        var stack = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(16), Background = win.Background };
        stack.Children.Add(new System.Windows.Controls.TextBlock {
            Text = title, FontSize = 15, FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = textBrush, Margin = new System.Windows.Thickness(0, 0, 0, 10)
        });
        stack.Children.Add(new System.Windows.Controls.TextBlock {
            Text = text, Foreground = textBrush, TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(0, 0, 0, 16)
        });

        // A `WrapPanel`, so a long list of actions wraps onto further rows instead of widening the
        // fixed-width window.
        var row = new System.Windows.Controls.WrapPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        // Shared by every button's click handler and by the `chosen` delegate. It stays null
        // unless an action button is clicked.
        int? value = null;
        for (int i = 0; i < actions.Count; i++) {
            (string Name, int Value) a = actions[i];
            // The first action is the default button (Enter) and takes the style under key
            // `Text771`. The other actions and Cancel use the `Text770` style.
            var b = new System.Windows.Controls.Button {
                Content = a.Name, Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0),
                Margin = new System.Windows.Thickness(0, 0, 8, 6), IsDefault = i == 0,
                Style = (System.Windows.Style)win.Resources[i == 0 ? StringTable.Text771() : StringTable.Text770()]
            };
            // Stores the value before setting `DialogResult`, so the value is already in place
            // when the window closes.
            b.Click += (_, _) => { value = a.Value; win.DialogResult = true; };
            row.Children.Add(b);
        }
        // Cancel is always added last. With an empty action list it is the only button, and the
        // dialog can only return null.
        row.Children.Add(new System.Windows.Controls.Button {
            Content = StringTable.dQ(), Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0),
            Margin = new System.Windows.Thickness(0, 0, 0, 6), IsCancel = true,
            Style = (System.Windows.Style)win.Resources[StringTable.Text770()]
        });
        stack.Children.Add(row);
        win.Content = stack;
        // Reads `value` when it is called rather than when it is created, so callers must call it
        // after the window has closed.
        chosen = () => value;
        return win;
    }

    /// <summary>
    /// Выбор произвольного набора пунктов; null — отмена.
    /// </summary>
    public static bool[]? ChooseMany(string title, string text, List<string> items, bool[]? initial = null) {
        // Returns null unless the dialog ends with a true result. Only the OK button sets that,
        // and OK is enabled only while at least one box is checked.
        if (!Modal.Show(ChooseManyWindow(title, text, items, initial, out List<System.Windows.Controls.CheckBox> boxes))
                .GetValueOrDefault()) {
            return null;
        }
        // The result has one entry per item, in item order, because the boxes were created in that
        // order. An unset (null) `IsChecked` counts as false.
        return boxes.Select(b => b.IsChecked == true).ToArray();
    }

    /// <summary>
    /// ChooseMany без показа.
    /// </summary>
    public static System.Windows.Window ChooseManyWindow(string title, string text,
        List<string> items, bool[]? initial, out List<System.Windows.Controls.CheckBox> boxes) {
        var win = new System.Windows.Window {
            Title = StringTable.cRf() + title, Width = 560, SizeToContent = System.Windows.SizeToContent.Height,
            ResizeMode = System.Windows.ResizeMode.NoResize,
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, ShowInTaskbar = false
        };
        win.Loaded += (_, _) => Obvovio.Ui.DialogFit.Fit(win);
        win.Resources.MergedDictionaries.Add(LoadResources());
        win.Background = (System.Windows.Media.Brush)win.Resources[StringTable.Text767()];
        var textBrush = (System.Windows.Media.Brush)win.Resources[StringTable.Text768()];

        // The outer stack has no margin, so each row below sets its own 16 px sides; the list uses
        // the shared `side` thickness.
        var stack = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(0) };
        stack.Background = win.Background;
        var side = new System.Windows.Thickness(16, 0, 16, 0);
        stack.Children.Add(new System.Windows.Controls.TextBlock {
            Text = title, FontSize = 15, FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = textBrush, Margin = new System.Windows.Thickness(16, 16, 16, 10)
        });
        stack.Children.Add(new System.Windows.Controls.TextBlock {
            Text = text, Foreground = textBrush, TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(16, 0, 16, 10)
        });

        var list = new System.Windows.Controls.StackPanel { Margin = side };
        var made = new List<System.Windows.Controls.CheckBox>();
        // Created before the loop because `toggle` and the check box handlers refer to it.
        var ok = new System.Windows.Controls.Button {
            Content = StringTable.Text962(), Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0),
            Margin = new System.Windows.Thickness(0, 0, 8, 0), IsDefault = true,
            Style = (System.Windows.Style)win.Resources[StringTable.Text771()]
        };
        // OK is enabled only while any box is checked, so a confirmed dialog never returns an
        // all-false array.
        void toggle() => ok.IsEnabled = made.Any(x => x.IsChecked == true);
        // A static local function, so the list and window are passed in explicitly. It builds the
        // select-all button (`on` true, labelled "Все") or the clear-all button ("Снять").
        static System.Windows.Controls.Button massWith(System.Collections.Generic.List<System.Windows.Controls.CheckBox> made,
            System.Windows.Window win, bool on) {
            var b = new System.Windows.Controls.Button {
                Content = on ? "Все" : "Снять", Height = 24, Padding = new System.Windows.Thickness(12, 0, 12, 0),
                Margin = on ? new System.Windows.Thickness(0, 0, 8, 0) : new System.Windows.Thickness(0),
                Style = (System.Windows.Style)win.Resources[StringTable.Text770()]
            };
            // Setting `IsChecked` fires each box's Checked or Unchecked handler, which re-runs
            // `toggle`, so OK follows mass changes too.
            b.Click += (_, _) => { foreach (var x in made) x.IsChecked = on; };
            return b;
        }
        // Pairs each item with its index so that the index can be looked up in `initial`.
        foreach (var it in items.Select((x, k) => (x, k))) {
            // A box starts checked when `initial` is null, is shorter than the item list, or holds
            // true at that index. Example: three items with `initial` [false] give unchecked,
            // checked, checked.
            var cb = new System.Windows.Controls.CheckBox {
                Content = it.x, IsChecked = initial is null || it.k >= initial.Length || initial[it.k],
                Foreground = textBrush, Margin = new System.Windows.Thickness(0, 3, 0, 3)
            };
            // Both events re-evaluate OK. Boxes built with `IsChecked` already set run no handler,
            // which is why `toggle` is also called at the end.
            cb.Checked += (_, _) => toggle();
            cb.Unchecked += (_, _) => toggle();
            made.Add(cb);
            list.Children.Add(cb);
        }
        // The caller receives the same list the handlers and mass buttons work on.
        boxes = made;
        // The list scrolls once it is taller than 320 px, so long item lists do not stretch the
        // height-to-content window.
        stack.Children.Add(new System.Windows.Controls.ScrollViewer {
            Content = list, MaxHeight = 320,
            VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
            Margin = new System.Windows.Thickness(0, 0, 0, 8)
        });

        var cancel = new System.Windows.Controls.Button { Content = StringTable.dQ(), Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0),
            IsCancel = true, Style = (System.Windows.Style)win.Resources[StringTable.Text770()] };
        var mass = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(16, 0, 16, 16) };
        mass.Children.Add(massWith(made, win, true));
        mass.Children.Add(massWith(made, win, false));

        var btns = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(16, 0, 16, 16) };
        ok.Click += (_, _) => win.DialogResult = true;
        btns.Children.Add(ok);
        btns.Children.Add(cancel);
        stack.Children.Add(mass);
        stack.Children.Add(btns);
        win.Content = stack;
        // Sets OK's starting state from the initial checks, because setting `IsChecked` during
        // construction ran no handler. Example: all `initial` false leaves OK disabled.
        toggle();
        return win;
    }

    /// <summary>
    /// Builds a new dictionary from a relative URI on every call, so each window merges its own
    /// instance.
    /// </summary>
    internal static System.Windows.ResourceDictionary LoadResources() =>
        new() { Source = new System.Uri(StringTable.Text765(), System.UriKind.Relative) };

    /// <summary>
    /// Превью таблицы: строки жирнятся по bold[i], замечания — под таблицей.
    /// </summary>
    public static bool Preview(string title, string[] head, List<string[]> rows, List<bool> bold,
            List<string> warnings, string? notesTitle = null) =>
        Modal.Show(PreviewWindow(title, head, rows, bold, warnings, notesTitle)).GetValueOrDefault();

    /// <summary>Preview без показа.</summary>
    public static System.Windows.Window PreviewWindow(string title, string[] head, List<string[]> rows,
            List<bool> bold, List<string> warnings, string? notesTitle = null) {
        // Estimated column widths and total height are worked out before the window exists and
        // feed both the window size and the column widths below.
        var fit = TableLayout.Measure(head, rows);
        // Estimated wrapped lines for all warnings: for each one, characters times 6.9 px over the
        // table width (at least 300), rounded up, plus 0.3. Example: a 200-char warning with a 500
        // px table gives ceil(1380/500) + 0.3 = 3.3.
        double nLines = warnings.Sum(w =>
            System.Math.Ceiling(w.Length * 6.9 / System.Math.Max(300d, fit.Width)) + 0.3);
        // Width is the table width plus 60, capped at 90% of the work area and never below 560.
        // Height is the table height plus 150, plus 30 + 18 px per estimated warning line when
        // there are warnings, capped at 85% of the work area and never below 280.
        var win = new System.Windows.Window {
            Title = StringTable.cRf() + title, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
            ShowInTaskbar = false, MinWidth = 520, MinHeight = 260,
            Width = System.Math.Max(560, System.Math.Min(System.Windows.SystemParameters.WorkArea.Width * 0.9, fit.Width + 60)),
            Height = System.Math.Max(280, System.Math.Min(System.Windows.SystemParameters.WorkArea.Height * 0.85,
                fit.Height + 150 + (warnings.Count > 0 ? 30 + nLines * 18 : 0)))
        };
        win.Loaded += (_, _) => Obvovio.Ui.DialogFit.Fit(win);
        win.Resources.MergedDictionaries.Add(LoadResources());
        var bg = (System.Windows.Media.Brush)win.Resources[StringTable.Text767()];
        var rowBg = (System.Windows.Media.Brush)win.Resources[StringTable.Text877()];
        var text = (System.Windows.Media.Brush)win.Resources[StringTable.Text768()];
        var border = (System.Windows.Media.Brush)win.Resources[StringTable.Text838()];
        var warn = (System.Windows.Media.Brush)win.Resources[StringTable.Text825()];
        win.Background = bg;

        // Read-only with no add row, and both row backgrounds use the same brush, so rows do not
        // alternate.
        var grid = new System.Windows.Controls.DataGrid {
            AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column,
            CanUserAddRows = false, Background = bg, RowBackground = rowBg, AlternatingRowBackground = rowBg, Foreground = text,
            BorderBrush = border, GridLinesVisibility = System.Windows.Controls.DataGridGridLinesVisibility.All,
            HorizontalGridLinesBrush = border, VerticalGridLinesBrush = border,
            ColumnHeaderStyle = Probe(win),
            Margin = new System.Windows.Thickness(12, 0, 12, 0),
            SelectionUnit = System.Windows.Controls.DataGridSelectionUnit.FullRow
        };
        for (int i = 0; i < head.Length; i++) {
            // The binding path is built from two StringTable pieces around the index `i`, so each
            // column binds its own position in the row item. The header is a wrapping, centred
            // `TextBlock`.
            var col = new System.Windows.Controls.DataGridTextColumn {
                Header = TableLayout.CreateCell(head[i]),
                Binding = new System.Windows.Data.Binding(StringTable.cLc() + i + StringTable.eH())
            };
            // Ширины по содержимому: самая длинная колонка (Wide) получает остаток.
            col.Width = fit.ColumnLength(i);
            // Only the widest column has a real minimum (its estimate, at most 260 px). The others
            // may shrink to 30 px.
            col.MinWidth = i == fit.Wide ? System.Math.Min(260, fit.Widths[i]) : 30;
            // Cell text wraps with small padding. A new style is built for each column.
            var style = new System.Windows.Style(typeof(System.Windows.Controls.TextBlock));
            style.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
            style.Setters.Add(new System.Windows.Setter(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(5, 3, 5, 3)));
            // Switches a cell to SemiBold when the bound row property equals true, so a whole row
            // turns bold together.
            var boldTrigger = new System.Windows.DataTrigger {
                Binding = new System.Windows.Data.Binding(StringTable.cyZ()), Value = true
            };
            boldTrigger.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBlock.FontWeightProperty, System.Windows.FontWeights.SemiBold));
            style.Triggers.Add(boldTrigger);
            col.ElementStyle = style;
            grid.Columns.Add(col);
        }
        // Each row is paired with `bold` at the same index, so `bold` must have at least as many
        // entries as `rows`.
        grid.ItemsSource = rows.Select((r, i) => new PreviewRow(r, bold[i])).ToList();

        // Children dock in the order they are added. Heading at top, then buttons at the bottom,
        // then notes docked bottom (so they sit above the buttons), and the grid, added last,
        // fills the remaining space.
        var stack = new System.Windows.Controls.DockPanel();
        var heading = new System.Windows.Controls.TextBlock { Text = title, FontSize = 15, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = text, Margin = new System.Windows.Thickness(12, 12, 12, 8) };
        System.Windows.Controls.DockPanel.SetDock(heading, System.Windows.Controls.Dock.Top);
        stack.Children.Add(heading);
        var btns = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(12) };
        // Only this OK button sets a true result, so `Preview` returns true only when it is
        // pressed.
        var ok = new System.Windows.Controls.Button { Content = StringTable.cyz(), Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0), Margin = new System.Windows.Thickness(0, 0, 8, 0), IsDefault = true, Style = (System.Windows.Style)win.Resources[StringTable.Text771()] };
        var cancel = new System.Windows.Controls.Button { Content = StringTable.dS(), Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0), IsCancel = true, Style = (System.Windows.Style)win.Resources[StringTable.Text770()] };
        ok.Click += (_, _) => win.DialogResult = true;
        btns.Children.Add(ok);
        btns.Children.Add(cancel);
        System.Windows.Controls.DockPanel.SetDock(btns, System.Windows.Controls.Dock.Bottom);
        stack.Children.Add(btns);
        if (warnings.Count > 0) {
            // Starts with `notesTitle` or a default heading. With a title, the lines are numbered
            // from 1 and use the `Text834` brush at 11.5 pt. Without one, each line gets the
            // `vc()` prefix and the warning brush at 12 pt.
            var notes = new System.Windows.Controls.TextBlock { Text = (notesTitle ?? StringTable.cZA()) + Environment.NewLine + string.Join(Environment.NewLine, warnings.Select((x, i) => notesTitle is not null ? (i + 1) + StringTable.FM() + x : StringTable.vc() + x)), Foreground = notesTitle is null ? warn : (System.Windows.Media.Brush)win.Resources[StringTable.Text834()], FontSize = notesTitle is null ? 12 : 11.5, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(12, 8, 12, 0) };
            System.Windows.Controls.DockPanel.SetDock(notes, System.Windows.Controls.Dock.Bottom);
            stack.Children.Add(notes);
        }
        // Must stay the last child, because the DockPanel gives its last child the remaining
        // space.
        stack.Children.Add(grid);
        win.Content = stack;
        return win;
    }

    /// <summary>
    /// Таблица с двухуровневой шапкой: группы колонок над заголовками, подзаголовки
    /// разделов — на всю ширину таблицы. Каждая ячейка — рамка (низ/право);
    /// колонки из Left выравниваются влево, остальные — по центру.
    /// </summary>
    public static System.Windows.FrameworkElement GroupedTable(ReportBlock b, System.Windows.ResourceDictionary res) {
        // Every brush comes from the dictionary the caller passes in, so that dictionary must
        // already hold these keys.
        var rowFill = (System.Windows.Media.Brush)res[StringTable.Text877()];
        var headFill = (System.Windows.Media.Brush)res[StringTable.Text1023()];
        var text = (System.Windows.Media.Brush)res[StringTable.Text768()];
        var kind = (System.Windows.Media.Brush)res[StringTable.Text834()];
        var border = (System.Windows.Media.Brush)res[StringTable.Text838()];
        var error = (System.Windows.Media.Brush)res[StringTable.Text825()];
        // Both `Head` and `Groups` are dereferenced with `!`, so callers must set both. Every data
        // row needs at least `Head.Length` cells, and section rows need at least one.
        string[] head = b.Head!;
        // Columns and rows are auto-sized, so every cell takes its content's size, and the table
        // is left-aligned rather than stretched.
        var grid = new System.Windows.Controls.Grid { HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
        for (int i = 0; i < head.Length; i++) {
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition {
                Width = System.Windows.GridLength.Auto
            });
        }
        // Two more rows than data rows: row 0 holds the group titles and row 1 the column headers.
        // Data row `ir` goes to grid row `ir` + 2.
        for (int r = 0; r < b.Rows.Count + 2; r++) {
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition {
                Height = System.Windows.GridLength.Auto
            });
        }
        // Groups are laid out left to right, each starting where the previous one ended. Example:
        // spans 2 and 3 put the groups at columns 0–1 and 2–4.
        int colStart = 0;
        foreach ((string title, int span) in b.Groups!) {
            Cell(title, row: 0, col: colStart, span, headFill, kind, bold: true, false);
            colStart += span;
        }
        // Each column header sits in row 1 under its group, bold and centred.
        for (int ib = 0; ib < head.Length; ib++) {
            Cell(head[ib], row: 1, col: ib, span: 1, headFill, kind, bold: true, false);
        }
        // Rows whose index is in `Sections` become one full-width, left-aligned header-styled cell
        // that shows only the row's first cell.
        for (int ir = 0; ir < b.Rows.Count; ir++) {
            if (b.Sections.Contains(ir)) {
                // подзаголовок раздела — на всю ширину таблицы
                Cell(b.Rows[ir][0], row: ir + 2, col: 0, span: head.Length, headFill, kind, bold: true, left: true);
                continue;
            }
            // Rows beyond the end of `Kinds` count as kind 0, which is plain text.
            int k = ir < b.Kinds.Count ? b.Kinds[ir] : 0;
            for (int c = 0; c < head.Length; c++) {
                // Kind 3 uses the `kind` brush, kind 2 the error brush in bold, and any other kind
                // plain text. Columns listed in `Left` are left-aligned; the rest are centred.
                Cell(b.Rows[ir][c], row: ir + 2, col: c, span: 1, rowFill,
                    k == 3 ? kind : k == 2 ? error : text,
                    k == 2, b.Left.Contains(c));
            }
        }
        // The outer border draws only the top and left edges, and each cell draws only its right
        // and bottom edges, so every grid line is drawn exactly once.
        var outer = new System.Windows.Controls.Border {
            BorderBrush = border, BorderThickness = new System.Windows.Thickness(1, 1, 0, 0), Child = grid,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left
        };
        return outer;

        // Wraps the text in a bordered cell and places it at the given row and column, spanning
        // `span` columns of the enclosing `grid`.
        void Cell(string txt, int row, int col, int span, System.Windows.Media.Brush fill,
            System.Windows.Media.Brush fore, bool bold, bool left) {
            var tb = new System.Windows.Controls.TextBlock {
                Text = txt, Foreground = fore, FontWeight = bold ? System.Windows.FontWeights.SemiBold : System.Windows.FontWeights.Normal,
                Margin = new System.Windows.Thickness(7, 3, 7, 3), TextAlignment = left ? System.Windows.TextAlignment.Left : System.Windows.TextAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            var cell = new System.Windows.Controls.Border {
                BorderBrush = border, BorderThickness = new System.Windows.Thickness(0, 0, 1, 1), Background = fill, Child = tb
            };
            System.Windows.Controls.Grid.SetRow(cell, row);
            System.Windows.Controls.Grid.SetColumn(cell, col);
            System.Windows.Controls.Grid.SetColumnSpan(cell, span);
            grid.Children.Add(cell);
        }
    }

    public static void Report(string title, List<ReportBlock> blocks) =>
        Modal.Show(ReportWindow(title, blocks));

    /// <summary>
    /// Отчёт без показа: блоки в прокрутке, кнопка закрытия внизу справа.
    /// </summary>
    public static System.Windows.Window ReportWindow(string title, List<ReportBlock> blocks) {
        // One measurement per block, with null for text-only blocks, so `fits[i]` stays aligned
        // with `blocks[i]`.
        var fits = blocks.Select(b => b.Head is null ? null : TableLayout.Measure(b.Head, b.Rows)).ToList();
        // The widest table plus 70, or 700 + 70 when no block has a table, and never below 760.
        // `winW` then caps that at 92% of the work area.
        double contentW = System.Math.Max(760, fits.Where(f => f is not null).Select(f => f!.Width).DefaultIfEmpty(700).Max() + 70);
        double winW = System.Math.Min(System.Windows.SystemParameters.WorkArea.Width * 0.92, contentW);
        // 110 px is the base allowance; each block then adds its estimated height.
        double contentH = 110;
        for (int i = 0; i < blocks.Count; i++) {
            var b = blocks[i];
            // Per block: 36 px for a heading, 18 px per wrapped text line (characters times 6.9 px
            // over width − 60, at least 300), the table height, 14 px, and 17 px per wrapped note
            // line (6.5 px per char). Example: an 80-char line at width 760 gives ceil(552/700) =
            // 1 line, 18 px.
            contentH += (b.Heading.Length > 0 ? 36 : 0) + b.Lines.Sum(l => System.Math.Ceiling(l.Length * 6.9 / System.Math.Max(300, winW - 60)) * 18) +
                (fits[i] is { } f ? f.Height : 0) + 14 + b.Notes.Sum(l => System.Math.Ceiling(l.Length * 6.5 / System.Math.Max(300, winW - 60)) * 17);
        }
        // Height is the estimate capped at 88% of the work area and never below 320. Longer
        // content scrolls inside the window.
        var win = new System.Windows.Window {
            Title = StringTable.cRf() + title, Width = winW,
            Height = System.Math.Max(320, System.Math.Min(System.Windows.SystemParameters.WorkArea.Height * 0.88, contentH)),
            MinWidth = 560, MinHeight = 300, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, ShowInTaskbar = false
        };
        win.Loaded += (_, _) => Obvovio.Ui.DialogFit.Fit(win);
        win.Resources.MergedDictionaries.Add(LoadResources());
        var bg = (System.Windows.Media.Brush)win.Resources[StringTable.Text767()];
        win.Background = bg;

        var stack = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(14, 10, 14, 10) };
        RenderBlocks(stack, blocks, win);

        // The only button is both Cancel and Default, so Escape and Enter both close the report.
        // `Report` ignores the result.
        var close = new System.Windows.Controls.Button { Content = StringTable.dS(), Height = 28, Padding = new System.Windows.Thickness(18, 0, 18, 0), IsCancel = true, IsDefault = true, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new System.Windows.Thickness(14, 6, 14, 12), Style = (System.Windows.Style)win.Resources[StringTable.Text770()] };
        // Close docks at the bottom and the scroll viewer, added after it, fills the rest. This
        // keeps the button visible however long the report is.
        var bar = new System.Windows.Controls.DockPanel();
        System.Windows.Controls.DockPanel.SetDock(close, System.Windows.Controls.Dock.Bottom);
        bar.Children.Add(close);
        // Horizontal scrolling is disabled here, so wide grouped tables scroll inside their own
        // viewers while this viewer scrolls only vertically.
        bar.Children.Add(new System.Windows.Controls.ScrollViewer { Content = stack, VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled });
        win.Content = bar;
        return win;
    }

    /// <summary>
    /// Блоки отчёта в заданный StackPanel: заголовок, строки текста и таблица —
    /// сгруппированная (с замечаниями под ней) или DataGrid.
    /// </summary>
    public static void RenderBlocks(System.Windows.Controls.StackPanel stack, IEnumerable<ReportBlock> blocks, System.Windows.Window win) {
        // Brushes are read once from the window's resources, which must already have been merged.
        // This method therefore needs a window prepared the way `ReportWindow` prepares one.
        var tableBg = (System.Windows.Media.Brush)win.Resources[StringTable.Text767()];
        var tableAlt = (System.Windows.Media.Brush)win.Resources[StringTable.Text877()];
        var tableHead = (System.Windows.Media.Brush)win.Resources[StringTable.Text768()];
        var tableText = (System.Windows.Media.Brush)win.Resources[StringTable.Text834()];
        var tableBorder = (System.Windows.Media.Brush)win.Resources[StringTable.Text838()];
        var tableRed = (System.Windows.Media.Brush)win.Resources[StringTable.Text825()];
        foreach (var b in blocks) {
            // An empty heading adds nothing; `ReportWindow` skips its 36 px for those blocks as
            // well.
            if (b.Heading.Length > 0) {
                stack.Children.Add(new System.Windows.Controls.TextBlock { Text = b.Heading, FontSize = 14, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = tableHead, Margin = new System.Windows.Thickness(0, 10, 0, 6), TextWrapping = System.Windows.TextWrapping.Wrap });
            }
            if (b.Lines.Count > 0) {
                // All of a block's text lines go into one wrapping `TextBlock`, joined with line
                // breaks.
                stack.Children.Add(new System.Windows.Controls.TextBlock { Text = string.Join(Environment.NewLine, b.Lines), Foreground = tableText, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 0, 0, 6) });
            }
            // A block with no `Head` is text only: no table and no notes.
            if (b.Head is null) {
                continue;
            }
            // Blocks with `Groups` get the two-level grid in a horizontally scrolling viewer,
            // followed by their notes. Notes are shown only for this kind of block.
            if (b.Groups is not null) {
                var host = new System.Windows.Controls.ScrollViewer {
                    Content = Dialogs.GroupedTable(b, win.Resources), HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled, Margin = new System.Windows.Thickness(0, 0, 0, 6)
                };
                // The inner viewer would otherwise take the wheel. The event is marked handled and
                // a fresh `MouseWheel` is raised on the viewer's parent, so it bubbles up to the
                // report's scroll viewer. `Parent` is read only when the event fires, after the
                // viewer has been added to `stack`.
                host.PreviewMouseWheel += (_, e) => { e.Handled = true; var parent = (System.Windows.UIElement)host.Parent; var fwd = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = System.Windows.UIElement.MouseWheelEvent }; parent.RaiseEvent(fwd); };
                stack.Children.Add(host);
                if (b.Notes.Count > 0) {
                    stack.Children.Add(new System.Windows.Controls.TextBlock { Text = string.Join(Environment.NewLine, b.Notes), Foreground = tableText, FontSize = 11.5, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 0, 0, 8) });
                }
                continue;
            }
            // Plain tables: measured here and drawn as a read-only `DataGrid` with the same column
            // scheme as the preview.
            var fit = TableLayout.Measure(b.Head, b.Rows);
            // `MaxWidth` is the estimated table width, so the star-sized wide column cannot
            // stretch the grid across the whole report.
            var grid = new System.Windows.Controls.DataGrid {
                AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.Column,
                CanUserAddRows = false, Background = tableBg, RowBackground = tableAlt, AlternatingRowBackground = tableAlt, Foreground = tableHead,
                BorderBrush = tableBorder, GridLinesVisibility = System.Windows.Controls.DataGridGridLinesVisibility.All,
                HorizontalGridLinesBrush = tableBorder, VerticalGridLinesBrush = tableBorder,
                ColumnHeaderStyle = Probe(win),
                SelectionUnit = System.Windows.Controls.DataGridSelectionUnit.FullRow,
                Margin = new System.Windows.Thickness(0, 0, 0, 8), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, MaxWidth = fit.Width
            };
            for (int i = 0; i < b.Head.Length; i++) {
                var col = new System.Windows.Controls.DataGridTextColumn {
                    Header = TableLayout.CreateCell(b.Head[i]),
                    Binding = new System.Windows.Data.Binding(StringTable.cLc() + i + StringTable.eH())
                };
                col.Width = fit.ColumnLength(i);
                // Same rule as the preview, with the wide column's minimum capped at 220 px
                // instead of 260.
                col.MinWidth = i == fit.Wide ? System.Math.Min(220, fit.Widths[i]) : 30;
                var style = new System.Windows.Style(typeof(System.Windows.Controls.TextBlock));
                style.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                style.Setters.Add(new System.Windows.Setter(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(5, 3, 5, 3)));
                // Both triggers compare a bound row value with a kind code: 2 applies the
                // `Text825` brush in SemiBold, 3 the `Text834` brush. These match the codes
                // `GroupedTable` uses.
                var err = new System.Windows.DataTrigger { Binding = new System.Windows.Data.Binding(StringTable.eF()), Value = 2 };
                err.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBlock.ForegroundProperty, tableRed));
                err.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBlock.FontWeightProperty, System.Windows.FontWeights.SemiBold));
                style.Triggers.Add(err);
                var dim = new System.Windows.DataTrigger { Binding = new System.Windows.Data.Binding(StringTable.eF()), Value = 3 };
                dim.Setters.Add(new System.Windows.Setter(System.Windows.Controls.TextBlock.ForegroundProperty, tableText));
                style.Triggers.Add(dim);
                col.ElementStyle = style;
                grid.Columns.Add(col);
            }
            // Each row is paired with its kind, and rows past the end of `Kinds` get 0, so they
            // keep the grid's default styling.
            grid.ItemsSource = b.Rows.Select((r, i) => new ReportRow(r, i < b.Kinds.Count ? b.Kinds[i] : 0)).ToList();
            // скроллинг отчёта — колесом окна диалога, не горизонтальным сдвигом грида
            grid.PreviewMouseWheel += (_, e) => { e.Handled = true; var parent = (System.Windows.UIElement)grid.Parent; var fwd = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = System.Windows.UIElement.MouseWheelEvent }; parent.RaiseEvent(fwd); };
            stack.Children.Add(grid);
        }
    }

    /// <summary>
    /// Builds the column header style. Its brushes are taken from `win.Resources` when this runs,
    /// so the dictionary must already be merged.
    /// </summary>
    static System.Windows.Style Probe(System.Windows.Window win) {
        var h = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
        h.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.BackgroundProperty, win.Resources[StringTable.Text1023()]));
        h.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.ForegroundProperty, win.Resources[StringTable.Text834()]));
        h.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.PaddingProperty, new System.Windows.Thickness(6, 5, 6, 5)));
        h.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.BorderBrushProperty, win.Resources[StringTable.Text838()]));
        h.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.BorderThicknessProperty, new System.Windows.Thickness(0, 0, 1, 1)));
        h.Setters.Add(new System.Windows.Setter(System.Windows.Controls.Control.FontWeightProperty, System.Windows.FontWeights.SemiBold));
        return h;
    }

    /// <summary>
    /// Лист в немодальном окне; для расчётного листа — с первым найденным файлом
    /// папки и номером из имени листа.
    /// </summary>
    public static void ShowSheet(string path, string caption) {
        (string Folder, int Level)? context = null;
        // The word is searched in the whole path, directories included, ignoring case. Any other
        // path opens without context.
        if (path.IndexOf("Расчёт", System.StringComparison.OrdinalIgnoreCase) >= 0) {
            // Looks in the file name without its extension for the word in the pattern, any one
            // character, then digits. Group 1 is those digits, for example 4 in a name ending "…
            // 4".
            System.Text.RegularExpressions.Match m =
                System.Text.RegularExpressions.Regex.Match(System.IO.Path.GetFileNameWithoutExtension(path), @"Ярус.(\d+)");
            if (m is not null && m.Success) {
                // The folder path is built from `App.RootDir` and three StringTable pieces. If the
                // folder does not exist, the context stays null.
                string stamping = System.IO.Path.Combine(App.RootDir, StringTable.GetString152(), StringTable.cZb(), StringTable.cZC());
                if (System.IO.Directory.Exists(stamping)) {
                    // Takes the first entry that `GetFiles` lists with the `*` pattern, whatever
                    // its extension, in the order the file system returns.
                    string? pdf = System.IO.Directory.GetFiles(stamping, "*").FirstOrDefault();
                    if (pdf is not null) {
                        // Context is set only when the name matched, the folder exists and it
                        // holds a file. It pairs that file with the parsed number.
                        context = (pdf, int.Parse(m.Groups[1].Value));
                    }
                }
            }
        }
        // Opens the sheet without blocking, through AutoCAD's modeless window API, passing the
        // path, caption, the context (possibly null) and a path under `ModuleData.Folder`.
        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModelessWindow(new SheetWindow(path, caption, context,
            System.IO.Path.Combine(Obvovio.Core.Support.ModuleData.Folder, StringTable.cZD())));
    }

    /// <summary>
    /// Estimates table geometry in pixels from character counts, before anything is rendered, so
    /// windows can be sized before they exist.
    /// </summary>
    internal sealed class TableLayout {
        /// <summary>
        /// Index of the column with the longest content. `ColumnLength` gives it star width so it
        /// takes the leftover space.
        /// </summary>
        public int Wide;
        public double[] Widths = System.Array.Empty<double>();
        /// <summary>
        /// `Width` is the sum of the column widths plus 4. `Height` is the header height plus the
        /// estimated height of every row.
        /// </summary>
        public double Width, Height;
        /// <summary>
        /// Pixel constants: width per character, horizontal cell padding, line height, extra height
        /// per row, and width caps for the wide column and the other columns.
        /// </summary>
        const double CharPx = 7.5, PadPx = 24, LinePx = 17.5, RowPadPx = 9, WideMaxPx = 640, OtherMaxPx = 300;

        /// <summary>
        /// Works in two passes: longest content per column, which picks the wide column and the
        /// widths, then wrapped line counts at those widths, which give the height. Cells beyond
        /// `head.Length` are ignored, and short rows are allowed.
        /// </summary>
        public static TableLayout Measure(string[] head, IReadOnlyList<string[]> rows) {
            int n = head.Length;
            var max = new int[n];
            for (int i = 0; i < n; i++) {
                // For a header, only its longest word counts, because headers wrap at spaces and
                // line breaks. An empty header counts as 0.
                max[i] = head[i].Split(new[] { ' ', '\n' }).Max(w => w.Length);
            }
            foreach (var r in rows) {
                for (int i = 0; i < n && i < r.Length; i++) {
                    max[i] = System.Math.Max(max[i], MaxLineLength(r[i]));
                }
            }
            var layout = new TableLayout { Widths = new double[n] };
            // A strict comparison, so on a tie the leftmost column stays wide. With a single
            // column, column 0 is wide.
            for (int i = 1; i < n; i++) {
                if (max[i] > max[layout.Wide]) {
                    layout.Wide = i;
                }
            }
            for (int i = 0; i < n; i++) {
                // Characters times 7.5 plus 24, capped at 640 for the wide column or 300 for the
                // others, and never below 34. Example: 20 chars give 174 px; 120 chars in the wide
                // column give 924, capped to 640.
                layout.Widths[i] = System.Math.Max(34, System.Math.Min(i == layout.Wide ? WideMaxPx : OtherMaxPx, max[i] * CharPx + PadPx));
            }
            layout.Width = layout.Widths.Sum() + 4;
            // The header row is at least 34 px, or taller if a header wraps: lines times 17.5 plus
            // 14. Example: a three-line header gives 66.5.
            layout.Height = 34;
            for (int i = 0; i < n; i++) {
                layout.Height = System.Math.Max(layout.Height, WrappedLineCount(head[i], layout.Widths[i]) * LinePx + 14);
            }
            // Each row adds the line count of its tallest cell (at least 1) times 17.5, plus 9.
            // Example: a row whose tallest cell wraps to 2 lines adds 44 px.
            foreach (var r in rows) {
                double h = 1;
                for (int i = 0; i < n && i < r.Length; i++) {
                    h = System.Math.Max(h, WrappedLineCount(r[i], layout.Widths[i]));
                }
                layout.Height += h * LinePx + RowPadPx;
            }
            return layout;
        }

        /// <summary>
        /// Builds a wrapping, centred header cell so that long headers break across lines instead
        /// of widening their column.
        /// </summary>
        public static object CreateCell(string txt) =>
            new System.Windows.Controls.TextBlock { Text = txt, TextWrapping = System.Windows.TextWrapping.Wrap, TextAlignment = System.Windows.TextAlignment.Center };

        /// <summary>
        /// The wide column is 1 star, so it absorbs the remaining width. Every other column is
        /// fixed at its estimated pixel width.
        /// </summary>
        public System.Windows.Controls.DataGridLength ColumnLength(int i) =>
            i == Wide ? new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star)
                : new System.Windows.Controls.DataGridLength(Widths[i]);

        /// <summary>
        /// The length of the longest line between `\n` breaks. Empty or null text gives 0.
        /// </summary>
        internal static int MaxLineLength(string txt) =>
            string.IsNullOrEmpty(txt) ? 0 : txt.Split('\n').Max(l => l.Length);

        /// <summary>
        /// Null or empty text still counts as one line.
        /// </summary>
        internal static double WrappedLineCount(string txt, double w) {
            if (string.IsNullOrEmpty(txt)) {
                return 1;
            }
            // Each `\n` line takes ceil(length times 7.5 over the usable width), at least 1, where
            // the usable width is the column width minus 24 but never below 20. Example: 60 chars
            // in a 150 px column give ceil(450/126) = 4 lines.
            return txt.Split('\n').Sum(l => System.Math.Max(1, System.Math.Ceiling(l.Length * CharPx / System.Math.Max(20, w - PadPx))));
        }
    }

    /// <summary>
    /// One section of a report. A null `Head` means text only. With `Head` set, `Groups` chooses
    /// between the grouped table and the `DataGrid`.
    /// </summary>
    public sealed class ReportBlock {
        public string Heading = "";
        public System.Collections.Generic.List<string> Lines = new();
        public string[]? Head;
        public System.Collections.Generic.List<string[]> Rows = new();
        /// <summary>
        /// One code per row, by index: 2 and 3 get special colouring. Missing entries count as 0.
        /// </summary>
        public System.Collections.Generic.List<int> Kinds = new();
        /// <summary>
        /// Row indices drawn as full-width section headers in grouped tables, using each row's
        /// first cell.
        /// </summary>
        public System.Collections.Generic.HashSet<int> Sections = new();
        public int Wide;
        /// <summary>
        /// Group titles with their column spans for the top header row. Spans are laid out left to
        /// right across the columns.
        /// </summary>
        public System.Collections.Generic.List<(string Name, int Span)>? Groups;
        public double[]? Widths;
        /// <summary>
        /// Column indices that a grouped table left-aligns; all other columns are centred.
        /// </summary>
        public int[] Left = System.Array.Empty<int>();
        /// <summary>
        /// Shown under grouped tables only, in small type.
        /// </summary>
        public System.Collections.Generic.List<string> Notes = new();
    }

    /// <summary>
    /// Row item for report `DataGrid`s: the cells in column order, plus the kind code the styling
    /// triggers compare with 2 and 3.
    /// </summary>
    public sealed class ReportRow {
        public ReportRow(string[] cells, int kind) { Cells = cells; Kind = kind; }
        public string[] Cells { get; }
        public int Kind { get; }
    }

    /// <summary>
    /// Row item for the preview grid: the cells in column order, plus the flag that the bold
    /// trigger compares with true.
    /// </summary>
    public sealed class PreviewRow {
        public PreviewRow(string[] cells, bool bold) { Cells = cells; Bold = bold; }
        public string[] Cells { get; }
        public bool Bold { get; }
    }
}
