/*
 * A WPF dialog for editing per-connection values in a DataGrid whose columns are bound to Item
 * properties. Search filters the current row list into the grid, and edits arrive by cell editing,
 * by "set to selected" and by Ctrl+V. The last two both go through SetValue into Item setters,
 * which validate input, write a message into Error on refusal, and mark the row Dirty when a value
 * really changes. Save commits any open edit and hands the dirty rows to the caller's apply
 * callback. The callback returns the rows to keep showing and a status text; OnClosing offers the
 * same save before the window closes. MeterOptions is static, so every window and every Item
 * shares one list of allowed meter values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using App.Text;

namespace Ixdavel.Acad.Ui;

// Редактор показателей подключений: таблица с отбором по линии и поиском, групповая установка
// значения колонки, вставка из буфера и сохранение изменённых строк в модель.
public sealed class ConnectionsWindow : Window
{
    public const string PhasesNorm = "по норме";

    // Допустимые значения колонки «БАТОК ОЭВ». Задаются извне.
    public static List<string> MeterOptions { get; set; } = [];

    // Колонки, которым можно задать значение группой или вставкой: { заголовок, свойство строки }
    public static readonly (string Title, string Prop)[] Editable =
    [
        ("Улица", nameof(Item.Street)),
        ("Вариант", nameof(Item.Row)),
        ("Быт, кВт", nameof(Item.HouseholdLoad)),
        ("Отопл, кВт", nameof(Item.Heat)),
        ("ГВС, кВт", nameof(Item.HotWaterLoad)),
        ("Фазы", nameof(Item.Phases)),
        ("Батареи, шт", nameof(Item.TuCode)),
        ("Экв. ОВ", nameof(Item.Estate)),
        ("Перспектива", nameof(Item.Future)),
        ("БАТОК ОЭВ", nameof(Item.Meter))
    ];

    /// <summary>
    /// The list passed to the constructor; it is read only to build the line filter choices, so
    /// those choices never change after a save.
    /// </summary>
    private readonly List<Item> _all;
    private readonly DataGrid _grid;
    private readonly ComboBox _line;
    private readonly TextBox _find;
    private readonly ComboBox _column;
    private readonly TextBox _value;
    private readonly TextBlock _status;
    /// <summary>
    /// Receives the dirty rows and returns the rows still to show plus a status text. It may throw;
    /// Save catches the exception and reports it in the status line.
    /// </summary>
    private readonly Func<List<Item>, (List<Item> Remaining, string Status)> _apply;
    /// <summary>
    /// Starts as the same list as _all and is replaced by the callback's remaining rows after each
    /// successful save; Search, Save and OnClosing all read this field.
    /// </summary>
    private List<Item> _rows;

    // Кисти/стили таблицы: Text — цвет текста, ReadOnlyText/CellText — TextBlock в ячейке,
    // EditBox — TextBox в режиме правки.
    private struct GridStyles
    {
        public Brush Text;
        public Style ReadOnlyText;
        public Style CellText;
        public Style EditBox;
    }

    /// <summary>
    /// Counts the rows that pass the current filter, not all rows.
    /// </summary>
    public int VisibleRows => _grid.Items.Count;
    /// <summary>
    /// Incremented once per successful call of the apply callback; a save with no dirty rows does
    /// not count.
    /// </summary>
    public int Applied { get; private set; }

    public ConnectionsWindow(string scope, List<Item> rows,
        Func<List<Item>, (List<Item> Remaining, string Status)> apply)
    {
        // Both fields point at the caller's list until the first successful save.
        _all = _rows = rows;
        _apply = apply;

        Title = "POUR : ГМ — показатели";
        // Width is the smaller of 1560 and 94% of the work area; height is always 88% of it.
        Width = Math.Min(1560, SystemParameters.WorkArea.Width * 0.94);
        Height = SystemParameters.WorkArea.Height * 0.88;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ShowInTaskbar = false;
        // The merged dictionary must be added before the Dlg* resource lookups below, which read
        // from it.
        Resources.MergedDictionaries.Add(
            new ResourceDictionary { Source = new Uri(StringTable.Text765(), UriKind.Relative) });
        // One struct is filled step by step and passed by ref to the helpers. Text is set before
        // any Label call, and the three styles are set before the first Text column is built,
        // because the helpers read those fields.
        GridStyles r = default;
        Brush back = (Brush)Resources["DlgBackground"],
            row = (Brush)Resources["DlgRow"];
        r.Text = (Brush)Resources["DlgText"];
        Brush muted = (Brush)Resources["DlgTextMuted"];
        Brush border = (Brush)Resources["DlgBorder"],
            warn = (Brush)Resources["DlgStatusWarn"];
        Background = back;
        FontFamily = new FontFamily(StringTable.Text769());
        FontSize = 12.5;
        _status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0), MinHeight = 18, Foreground = muted };

        var root = new DockPanel { Margin = new Thickness(14, 10, 14, 12), Background = back };
        var bottom = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
        // IsCancel makes Esc press this button, which closes the window; OnClosing still runs and
        // asks about unsaved rows.
        var close = new Button { Content = "Закрыть", Height = 28, Padding = new Thickness(18, 0, 18, 0), IsCancel = true, Style = (Style)Resources["DlgButton"], ToolTip = "Окно закрывается также по Esc. Несохранённые изменения спросят подтверждение." };
        // Кнопка «Сохранить» — в нижнем ряду по правому краю, перед «Закрыть» (DockPanel: Right разворачивает порядок).
        var save = new Button { Content = "Сохранить", Height = 28, Padding = new Thickness(18, 0, 18, 0),
            Margin = new Thickness(0, 0, 8, 0), Style = (Style)Resources["DlgButton"],
            ToolTip = "Записать несохранённые изменения в модель" };
        // Both buttons dock right in the order they are added, so "Закрыть" ends up rightmost and
        // "Сохранить" sits to its left. The status text, added last, fills the remaining space.
        DockPanel.SetDock(close, Dock.Right);
        DockPanel.SetDock(save, Dock.Right);
        bottom.Children.Add(close);
        bottom.Children.Add(save);
        bottom.Children.Add(_status);
        // The bottom bar and the top panel are added to root before the grid, so the grid, as the
        // last child, takes the remaining space.
        DockPanel.SetDock(bottom, Dock.Bottom);
        root.Children.Add(bottom);

        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = "Показатели " + scope, FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = r.Text });
        panel.Children.Add(new TextBlock { Text = "Дважды щёлкни ячейку для правки, Enter подтверждает. Жёлтый фон справа – колонка заполняется вручную. Серые колонки — только для просмотра.", Foreground = muted, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 6) });

        var find = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
        Label(find, "Улица:", ref r);
        // The items are "(все)" followed by the distinct non-empty Line values in first-seen
        // order. Search treats the "(все)" string as "no line filter".
        _line = new ComboBox { Height = 26, MinWidth = 180, ItemsSource = new[] { "(все)" }.Concat(_all.Select(t => t.Line).Where(l => l.Length > 0).Distinct()).ToList(), SelectedIndex = 0 };
        // Handlers are attached after the initial values are set, so Search cannot run before
        // _find and _grid exist; the constructor calls Search once at the end.
        _line.SelectionChanged += (_, _) => Search();
        find.Children.Add(_line);
        Label(find, "посуликовый/номер:", ref r);
        _find = new TextBox { Height = 26, Width = 180, VerticalContentAlignment = VerticalAlignment.Center };
        _find.TextChanged += (_, _) => Search();
        find.Children.Add(_find);
        panel.Children.Add(find);

        var set = new WrapPanel { Margin = new Thickness(0, 2, 0, 0) };
        Label(set, "Задать колонке:", ref r);
        // Titles come from Editable in the same order, so the selected index is also an index into
        // Editable. Index 2 preselects "Быт, кВт".
        _column = new ComboBox { Height = 26, Width = 170, ItemsSource = Editable.Select(x => x.Title).ToList(), SelectedIndex = 2 };
        set.Children.Add(_column);
        Label(set, "значение:", ref r);
        _value = new TextBox { Height = 26, Width = 140, VerticalContentAlignment = VerticalAlignment.Center, ToolTip = "Enter — записать значение в выбранные строки" };
        set.Children.Add(_value);
        var setButton = new Button { Content = "Задать выбранным", Height = 26, Padding = new Thickness(12, 0, 12, 0), Margin = new Thickness(8, 0, 0, 0), Style = (Style)Resources["DlgButton"] };
        setButton.Click += (_, _) => SetToSelected();
        set.Children.Add(setButton);
        panel.Children.Add(set);
        DockPanel.SetDock(panel, Dock.Top);
        root.Children.Add(panel);

        _grid = new DataGrid
        {
            AutoGenerateColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            CanUserAddRows = false,
            // Удалять строки модели этой таблицей нельзя.
            CanUserDeleteRows = false,
            SelectionMode = DataGridSelectionMode.Extended,
            SelectionUnit = DataGridSelectionUnit.FullRow,
            Background = back,
            RowBackground = row,
            AlternatingRowBackground = row,
            Foreground = r.Text,
            BorderBrush = border,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            HorizontalGridLinesBrush = border,
            VerticalGridLinesBrush = border,
            Margin = new Thickness(0, 8, 0, 0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            EnableRowVirtualization = true
        };
        // Header style built in code so headers use the dialog's brushes instead of the default
        // theme.
        _grid.ColumnHeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
        _grid.ColumnHeaderStyle.Setters.Add(new Setter(Control.BackgroundProperty, Resources["DlgHeaderBackground"]));
        _grid.ColumnHeaderStyle.Setters.Add(new Setter(Control.ForegroundProperty, muted));
        _grid.ColumnHeaderStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(6, 5, 6, 5)));
        _grid.ColumnHeaderStyle.Setters.Add(new Setter(Control.BorderBrushProperty, border));
        _grid.ColumnHeaderStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
        _grid.ColumnHeaderStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));

        // CellText is for editable text cells, ReadOnlyText adds the muted colour, and EditBox
        // styles the TextBox shown while a cell is edited.
        r.CellText = new Style(typeof(TextBlock));
        r.CellText.Setters.Add(new Setter(MarginProperty, new Thickness(5, 3, 5, 3)));
        r.ReadOnlyText = new Style(typeof(TextBlock));
        r.ReadOnlyText.Setters.Add(new Setter(MarginProperty, new Thickness(5, 3, 5, 3)));
        r.ReadOnlyText.Setters.Add(new Setter(TextBlock.ForegroundProperty, muted));
        r.EditBox = new Style(typeof(TextBox));
        r.EditBox.Setters.Add(new Setter(Control.BackgroundProperty, Resources["DlgHeaderBackground"]));
        r.EditBox.Setters.Add(new Setter(Control.ForegroundProperty, r.Text));

        // Columns are created in display order; a width of 0 means Auto. The first column shows
        // Mark, a "*" on unsaved rows.
        Text("", nameof(Item.Mark), true, 0, ref r);
        Text("улица", nameof(Item.Line), true, 0, ref r);
        Text("посуликовый/номер", nameof(Item.Pole), true, 0, ref r);
        Text("Улица", nameof(Item.Street), false, 150, ref r);
        Text("Дом", nameof(Item.Number), false, 70, ref r);
        // Списковые колонки — с выпадающим списком (комбобокс в ячейке) при правке.
        Combo("Вариант", nameof(Item.Row), nameof(Item.RowLabel), nameof(Item.RowOptions), nameof(Opt.Label), nameof(Opt.Key), 210);
        Text("Быт, кВт", nameof(Item.HouseholdLoad), false, 0, ref r);
        Text("Отопл, кВт", nameof(Item.Heat), false, 0, ref r);
        Text("ГВС, кВт", nameof(Item.HotWaterLoad), false, 0, ref r);
        // Empty member paths make the items plain strings, so the selected string itself becomes
        // the value.
        Combo("Фазы", nameof(Item.Phases), nameof(Item.Phases), nameof(Item.PhaseOptions), "", "", 96);
        Text("Батареи, шт", nameof(Item.TuCode), false, 0, ref r);
        Check("Экв. ОВ", nameof(Item.Estate));
        Check("Перспектива", nameof(Item.Future));
        Combo("БАТОК ОЭВ", nameof(Item.Meter), nameof(Item.Meter), nameof(Item.MeterChoices), "", "", 150);
        Text("ДЛИКЗ ГРВС", nameof(Item.Project), true, 0, ref r);
        Text("ДЛИКЗ КОТЕЛ", nameof(Item.Duty), true, 0, ref r);
        Text("ИСЭ", nameof(Item.Kind), true, 0, ref r);
        // The message column binds Error one way and takes all leftover width (star sizing), but
        // never less than 240.
        var note = new DataGridTextColumn
        {
            Header = "Сообщение",
            Binding = new System.Windows.Data.Binding(nameof(Item.Error)) { Mode = System.Windows.Data.BindingMode.OneWay },
            IsReadOnly = true,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            MinWidth = 240
        };
        var warnStyle = new Style(typeof(TextBlock));
        warnStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, warn));
        warnStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
        warnStyle.Setters.Add(new Setter(MarginProperty, new Thickness(5, 3, 5, 3)));
        note.ElementStyle = warnStyle;
        _grid.Columns.Add(note);
        // Preview so Ctrl+V is seen before the focused cell or grid handles the key.
        _grid.PreviewKeyDown += OnPaste;
        root.Children.Add(_grid);
        Content = root;
        save.Click += (_, _) => Save();
        // Window-level preview handles Enter: it applies the value box or closes, see OnWindowKey.
        PreviewKeyDown += OnWindowKey;
        Closing += OnClosing;
        // Fills the grid and the status count for the first time.
        Search();
    }

    /// <summary>
    /// Only reads r.Text from the struct.
    /// </summary>
    private static void Label(Panel panel, string text, ref GridStyles r)
    {
        panel.Children.Add(new TextBlock { Text = text, Foreground = r.Text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) });
    }

    /// <summary>
    /// Editable columns bind two-way with LostFocus, so the Item setter runs when the edit box
    /// loses focus or the row is committed. Read-only columns bind one way.
    /// </summary>
    private void Text(string header, string path, bool readOnly, double width, ref GridStyles r)
    {
        var column = new DataGridTextColumn
        {
            Header = header,
            Binding = new Binding(path)
            {
                Mode = readOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            },
            IsReadOnly = readOnly,
            ElementStyle = readOnly ? r.ReadOnlyText : r.CellText,
            EditingElementStyle = r.EditBox,
            Width = width > 0 ? new DataGridLength(width) : DataGridLength.Auto
        };
        // OnPaste reads SortMemberPath back as the property name, so it must equal the bound path.
        column.SortMemberPath = path;
        _grid.Columns.Add(column);
    }

    // Ячейка показывает displayPath, при правке — комбобокс со списком itemsPath.
    private void Combo(string header, string path, string displayPath, string itemsPath,
        string displayMember, string valueMember, double width)
    {
        // The display template is a trimmed TextBlock bound to displayPath. The edit template is a
        // ComboBox whose SelectedValue is bound two-way with PropertyChanged, so a pick reaches
        // the setter at once.
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding(displayPath) { Mode = BindingMode.OneWay });
        text.SetValue(MarginProperty, new Thickness(5, 3, 5, 3));
        text.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
        var combo = new FrameworkElementFactory(typeof(ComboBox));
        combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        // With no member paths the items are used as they are; with them, Label is shown and Key
        // becomes the selected value.
        if (displayMember.Length > 0)
        {
            combo.SetValue(ItemsControl.DisplayMemberPathProperty, displayMember);
            combo.SetValue(Selector.SelectedValuePathProperty, valueMember);
        }
        combo.SetBinding(Selector.SelectedValueProperty,
            new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        var column = new DataGridTemplateColumn
        {
            Header = header,
            CellTemplate = new DataTemplate { VisualTree = text },
            CellEditingTemplate = new DataTemplate { VisualTree = combo },
            Width = new DataGridLength(width)
        };
        column.SortMemberPath = path;
        _grid.Columns.Add(column);
    }

    /// <summary>
    /// Bool columns bound two-way with PropertyChanged, so each click reaches the Estate or Future
    /// setter immediately.
    /// </summary>
    private void Check(string header, string path)
    {
        var column = new DataGridCheckBoxColumn
        {
            Header = header,
            Binding = new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }
        };
        column.SortMemberPath = path;
        _grid.Columns.Add(column);
    }

    /// <summary>
    /// Rebuilds the grid from _rows each time with a new list. A row matches when its Line equals
    /// the chosen line (or "(все)" is chosen), and the trimmed search text is empty or found
    /// case-insensitively in Pole, Street or Number. For example, 12 of 40 rows matching gives
    /// "Показано: 12 из 40.".
    /// </summary>
    private void Search()
    {
        string line = _line.SelectedItem as string ?? "(все)";
        string find = _find.Text.Trim();
        _grid.ItemsSource = _rows.Where(t =>
            (line == "(все)" || t.Line == line) &&
            (find.Length == 0 || t.Pole.Contains(find, StringComparison.OrdinalIgnoreCase) || t.Street.Contains(find, StringComparison.OrdinalIgnoreCase) || t.Number.Contains(find, StringComparison.OrdinalIgnoreCase))).ToList();
        _status.Text = "Показано: " + _grid.Items.Count + " из " + _rows.Count + ".";
    }

    /// <summary>
    /// SelectedItems is not ordered by position, so rows are sorted by their index in the current,
    /// possibly sorted, grid view; SetToSelected and paste then run top to bottom.
    /// </summary>
    private List<Item> Selected() =>
        _grid.SelectedItems.Cast<Item>().OrderBy(t => _grid.Items.IndexOf(t)).ToList();

    /// <summary>
    /// Задаёт строке значение колонки по имени свойства. Вариант и «БАТОК ОЭВ» принимают
    /// точное значение (без учёта регистра) или начало подписи; неподходящее значение
    /// пишется в сообщение строки. Прочие свойства пропускаются.
    /// </summary>
    public static void SetValue(Item r, string? prop, string value)
    {
        // The value is trimmed before every case; a null or unknown prop matches no case and
        // changes nothing.
        value = value.Trim();
        switch (prop)
        {
            case nameof(Item.Street):
                r.Street = value;
                break;
            case nameof(Item.Number):
                r.Number = value;
                break;
            case nameof(Item.HouseholdLoad):
                r.HouseholdLoad = value;
                break;
            case nameof(Item.Heat):
                r.Heat = value;
                break;
            case nameof(Item.HotWaterLoad):
                r.HotWaterLoad = value;
                break;
            case nameof(Item.TuCode):
                r.TuCode = value;
                break;
            case nameof(Item.Phases):
                // An empty phase becomes "сет". The Phases setter accepts that only when
                // PhaseOptions includes it (IsVru and PhaseRule); otherwise the row gets an error.
                r.Phases = value.Length == 0 ? "сет" : value;
                break;
            case nameof(Item.Estate):
                // Only the exact strings in IsYes count as true; any other text, including an
                // empty string, sets false.
                r.Estate = IsYes(value);
                break;
            case nameof(Item.Future):
                r.Future = IsYes(value);
                break;
            case nameof(Item.Meter):
                // An exact case-insensitive match wins over a prefix match. For example, with
                // options "ABC-1" and "ABC-2", "abc" picks "ABC-1" by prefix. An empty value
                // matches the first option, because every string starts with "".
                string? meterMatch = MeterOptions.FirstOrDefault(o => string.Equals(o, value, StringComparison.OrdinalIgnoreCase))
                    ?? MeterOptions.FirstOrDefault(o => o.StartsWith(value, StringComparison.OrdinalIgnoreCase));
                if (meterMatch != null) r.Meter = meterMatch; else r.Error = "БАТОК ОЭВ «" + value + "» отсутствует в таблице вариантов подключений.";
                break;
            case nameof(Item.Row):
                // Key must match exactly (case-sensitive), Label case-insensitively, then a Label
                // prefix is tried. For rows that are not houses, an unmatched value leaves Error
                // untouched; a matched one is refused by the Row setter with its own message.
                Opt? match = r.RowOptions.FirstOrDefault(o => o.Key == value || string.Equals(o.Label, value, StringComparison.OrdinalIgnoreCase))
                    ?? r.RowOptions.FirstOrDefault(o => o.Label.StartsWith(value, StringComparison.OrdinalIgnoreCase));
                if (match != null) r.Row = match.Key; else if (r.IsHouse) r.Error = "Вариант «" + value + "» отсутствует в таблице вариантов подключений.";
                break;
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive except for the listed variants. Both Latin "x" and
    /// Cyrillic "х" count as yes; "дА" or "нет" count as no.
    /// </summary>
    private static bool IsYes(string value) =>
        value is "+" or "1" or "x" or "х" or "Да" or "ДА" or "да" or "Есть";

    // «Задать выбранным»: значение из поля — в выбранную колонку каждой выбранной строки.
    private void SetToSelected()
    {
        // Nothing is written without a selection; the focused row alone is not used here, unlike
        // in paste.
        List<Item> items = Selected();
        if (items.Count == 0) { _status.Text = "Выбери строки."; return; }
        // Math.Max guards index -1 when nothing is selected in the column box, falling back to the
        // first Editable entry.
        string prop = Editable[Math.Max(0, _column.SelectedIndex)].Prop;
        foreach (Item item in items)
            SetValue(item, prop, _value.Text);
        // Counts rows whose Error is non-empty after the write. For example, 5 rows with 2 refused
        // gives "Установлено: 3; не в списке допустимых значений: 2.".
        int warn = items.Count(r => r.Error.Length > 0);
        _status.Text = "Установлено: " + (items.Count - warn) +
            (warn > 0 ? "; не в списке допустимых значений: " + warn + "." : ".");
    }

    // Ctrl+V: значения буфера — по порядку на выбранные строки (несколько значений),
    // иначе — одно значение во все выбранные строки. Вставка только в редактируемые колонки.
    private void OnPaste(object sender, KeyEventArgs e)
    {
        // Only Ctrl+V; other keys fall through to the grid untouched.
        if (e.Key != Key.V || (Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
        if (_grid.CurrentColumn == null || !System.Windows.Clipboard.ContainsText()) return;
        // The column's SortMemberPath is the bound property name, so this checks whether it is one
        // of the Editable properties; Mark, Line and the other read-only columns are refused.
        string? prop = _grid.CurrentColumn.SortMemberPath;
        if (prop == null || !Editable.Any(x => x.Prop == prop))
        {
            _status.Text = "В эту колонку вставлять нельзя - только в редактируемые.";
            e.Handled = true;
            return;
        }
        // Drops CR, strips trailing newlines and keeps only the first tab field of each line. For
        // example, "5\t6\r\n7\r\n" gives ["5", "7"], so a multi-column range pastes only its first
        // column.
        var values = System.Windows.Clipboard.GetText()
            .Replace("\r", "").TrimEnd('\n').Split('\n')
            .Select(v => v.Split('\t')[0]).ToList();
        List<Item> items = Selected();
        // Without a selection, the row of the current cell is the target.
        if (items.Count == 0 && _grid.CurrentItem is Item cur) items.Add(cur);
        // One target row with several values fills downward from that row in view order. For
        // example, a row at index 3 with 4 values targets rows 3 to 6, or fewer if the grid ends
        // first.
        if (items.Count == 1 && values.Count > 1)
        {
            int start = _grid.Items.IndexOf(items[0]);
            items = _grid.Items.Cast<Item>().Skip(start).Take(values.Count).ToList();
        }
        // A cell still in edit mode is committed first, so the pasted values are not overwritten
        // and the refresh below runs outside an edit transaction.
        _grid.CommitEdit(DataGridEditingUnit.Row, true);
        int n = 0;
        for (int i = 0; i < items.Count; i++)
        {
            // A single value goes into every target row. Several values map by position, and the
            // loop stops when the values run out, so 3 values over 5 rows write 3 rows.
            string? v = values.Count == 1 ? values[0] : (i < values.Count ? values[i] : null);
            if (v == null) break;
            SetValue(items[i], prop, v);
            n++;
        }
        e.Handled = true;
        // Refresh redraws rows whose values changed through the setters without leaving edit mode.
        _grid.Items.Refresh();
        // Only the rows actually written are checked for messages. For example, 3 values on 5 rows
        // with no errors gives "Вставлено: 3 (3 значений на 5 строк).".
        int warn = items.Take(n).Count(r => r.Error.Length > 0);
        _status.Text = "Вставлено: " + (n - warn) +
            (values.Count > 1 && values.Count != items.Count
                    ? " (" + values.Count + " значений на " + items.Count + " строк)"
                    : "") +
            (warn > 0 ? "; не в списке допустимых значений: " + warn + "." : ".");
    }

    // При закрытии с несохранёнными изменениями: да — записать (не вышло — окно остаётся),
    // нет — закрыть без сохранения, отмена — окно не закрывается.
    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // Dirty rows are counted in _rows, which after an earlier save holds only the rows the
        // callback returned.
        int dirty = _rows.Count(t => t.Dirty);
        if (dirty == 0) return;
        MessageBoxResult ask = MessageBox.Show(this,
            "В таблице есть несохранённые изменения: записано " + dirty + " строк.\n\n" +
            "Сохранить их в модель? Сводка перерисуется, не перезапишет и заново изменения.",
            "POUR : Модель", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (ask == MessageBoxResult.Cancel) { e.Cancel = true; return; }
        // "Yes" closes only if Save returns true; a failed save keeps the window open with the
        // error in the status line.
        if (ask == MessageBoxResult.Yes && !Save()) e.Cancel = true;
    }

    private void OnWindowKey(object sender, KeyEventArgs e)
    {
        // Enter in the value box writes the value to the selected rows. Elsewhere Enter closes the
        // window only when focus is outside the grid, so Enter inside a cell still commits the edit.
        if (e.Key == Key.Enter && _value.IsKeyboardFocusWithin) { e.Handled = true; SetToSelected(); return; }
        // Close raises Closing, so the unsaved-changes prompt still applies here.
        if (e.Key == Key.Enter && !_grid.IsKeyboardFocusWithin) { e.Handled = true; Close(); }
    }

    // Записывает изменённые строки в модель; false — запись не удалась.
    private bool Save()
    {
        // Commits an open cell first so its value reaches the setter and marks the row Dirty
        // before the dirty rows are collected.
        _grid.CommitEdit(DataGridEditingUnit.Row, true);
        var slice = _rows.Where(t => t.Dirty).ToList();
        // True with no dirty rows, so closing or "Yes" in the prompt proceeds.
        if (slice.Count == 0) { _status.Text = "Нет изменений."; return true; }
        try
        {
            var (rest, status) = _apply(slice);
            Applied++;
            // The callback's remaining rows replace the working list; Search then refilters them.
            // Its count text is immediately overwritten by the callback's status.
            _rows = rest;
            Search();
            _status.Text = status;
            return true;
        }
        catch (System.Exception ex)
        {
            // The exception is noted through ErrorLog.Note and its message shown; returning false
            // makes OnClosing cancel the close.
            ErrorLog.Note(ex, nameof(ConnectionsWindow), nameof(Save));
            _status.Text = "Сохранение: " + ex.Message;
            return false;
        }
    }

    // Вариант подключения: подпись и ключ.
    public sealed class Opt
    {
        /// <summary>
        /// A connection variant: Label is shown to the user, Key is stored in Item.Row.
        /// </summary>
        public Opt(string label, string key)
        {
            Label = label;
            Key = key;
        }

        public string Label { get; }
        public string Key { get; }

        /// <summary>
        /// Returning Label lets a combo without DisplayMemberPath still show the label.
        /// </summary>
        public override string ToString() => Label;
    }

    // Строка таблицы — показатели одного подключения; изменения помечают строку как несохранённую.
    public sealed class Item : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for every accepted change and for Error, Mark and RowLabel, so the bound cells
        /// update.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        private void Raise(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Set by the caller before editing. IsVru, IsHouse and PhaseRule decide which setters
        /// accept values and which PhaseOptions apply.
        /// </summary>
        public bool IsVru { get; set; }
        public int Index { get; set; }
        public bool IsHouse { get; set; }
        public bool PhaseRule { get; set; }
        /// <summary>
        /// The label of the option whose Key equals the current Row, or "" when none matches.
        /// </summary>
        public string RowLabel =>
            RowOptions.FirstOrDefault(o => o.Key == _row)?.Label ?? "";
        /// <summary>
        /// A new list on each read: three values only when IsVru and PhaseRule are both true,
        /// otherwise two without "сет".
        /// </summary>
        public List<string> PhaseOptions => IsVru && PhaseRule
            ? ["сет", "однф.", "трёхф."]
            : ["однф.", "трёхф."];
        /// <summary>
        /// Exposes the static list for binding by the Meter edit combo.
        /// </summary>
        public List<string> MeterChoices => MeterOptions;
        public bool Dirty { get; set; }
        /// <summary>
        /// Setting Error raises a change but does not mark the row Dirty.
        /// </summary>
        public string Error { get => _error; set { _error = value; Raise(nameof(Error)); } }
        /// <summary>
        /// Null becomes "" and the value is trimmed; the row is marked Dirty only if the text
        /// actually changes.
        /// </summary>
        public string Street { get => _street; set => Set(ref _street, (value ?? "").Trim(), nameof(Street)); }
        public string Number { get => _number; set => Set(ref _number, (value ?? "").Trim(), nameof(Number)); }
        public string Row
        {
            get => _row;
            set
            {
                // Rows that are not houses always refuse with a message. House rows accept only a
                // Key present in RowOptions; any other value is ignored without a message.
                if (!IsHouse) { Error = "В кухне/БЛК вариант подключений не задают."; return; }
                if (value != null && RowOptions.Any(o => o.Key == value)) Set(ref _row, value, nameof(Row));
            }
        }
        /// <summary>
        /// Numeric columns go through Opt: the first three are allowed only for house rows, battery
        /// count only when IsVru and PhaseRule.
        /// </summary>
        public string HouseholdLoad { get => _byt; set => Opt(ref _byt, value, nameof(HouseholdLoad), "Быт", IsHouse, "Это не количество для быта"); }
        public string Heat { get => _heat; set => Opt(ref _heat, value, nameof(Heat), "Отопление", IsHouse, "Это не мощность котла"); }
        public string HotWaterLoad { get => _gvs; set => Opt(ref _gvs, value, nameof(HotWaterLoad), "ГВС", IsHouse, "Это не мощность ГВС"); }
        public string TuCode { get => _tu; set => Opt(ref _tu, value, nameof(TuCode), "Батареи", IsVru && PhaseRule, "Это не число Батарей"); }

        public string Phases
        {
            get => _phases;
            set
            {
                // The trimmed value must be one of the current PhaseOptions, so "сет" is refused
                // on rows where it is not offered.
                string v = (value ?? "").Trim();
                if (!PhaseOptions.Contains(v)) { Error = "Фазы: допустимо " + string.Join(", ", PhaseOptions); return; }
                Set(ref _phases, v, nameof(Phases));
            }
        }

        public bool Estate
        {
            get => _estate;
            // Estate is accepted only when IsVru and PhaseRule hold. Otherwise true is refused
            // with a message and false is ignored; an unchanged value is not marked.
            set { if (!IsVru || !PhaseRule) { if (value) Error = "Котел/ГВС заменён по нормам — экв_ОВ как у ВРА."; return; } if (_estate != value) { _estate = value; Edited(nameof(Estate)); } }
        }
        public bool Future
        {
            get => _future;
            // Future is refused on IsVru rows: true with a message, false silently. Other rows
            // mark Dirty only on a real change.
            set { if (IsVru) { if (value) Error = "В кухне/БЛК перспективный ПС не задают."; return; } if (_future != value) { _future = value; Edited(nameof(Future)); } }
        }
        public string Meter
        {
            get => _meter;
            // Values not in MeterOptions, and null, are ignored without a message; SetValue
            // reports the mismatch instead.
            set { if (value != null && MeterOptions.Contains(value)) Set(ref _meter, value, nameof(Meter)); }
        }

        // Заполнение из модели без пометки об изменении.
        public void Load(string street, string number, string row, double? byt, double? heat, double? gvs,
            string phases, double? tu, bool estate, bool future, string meter)
        {
            // Writes the backing fields directly, so there is no validation and no change
            // notification. The row starts clean with an empty message; numbers are formatted with
            // Num.
            _street = street; _number = number; _row = row;
            _byt = Num(byt); _heat = Num(heat); _gvs = Num(gvs);
            _phases = phases; _tu = Num(tu);
            _estate = estate; _future = future; _meter = meter;
            Dirty = false; _error = "";
        }

        private void Set(ref string field, string value, string prop)
        {
            // Equal text returns early, so re-entering the same value neither marks the row Dirty
            // nor clears its message.
            if (field == value) return;
            field = value;
            Edited(prop);
        }

        private void Edited(string prop)
        {
            // Any accepted change clears the row's message and raises Mark so the "*" appears; a
            // Row change also refreshes RowLabel.
            Dirty = true; Error = "";
            Raise(prop); Raise(nameof(Mark));
            if (prop == nameof(Row)) Raise(nameof(RowLabel));
        }

        // Числовая колонка: пусто очищает, иначе число от 0 до 10000; где колонка не задаётся — сообщение.
        private void Opt(ref string field, string value, string prop, string text, bool allowed, string problem)
        {
            // Strips em dashes, hyphens and spaces first. For example, "1 200,5" becomes "1200,5",
            // then 1200.5, stored through Num; "-5" becomes "5"; "—" alone becomes empty and
            // clears the field.
            string v = (value ?? "").Trim().Replace("—", "").Replace("-", "").Replace(" ", "");
            // Where the column is not allowed, non-empty input sets the message and empty input is
            // ignored.
            if (!allowed) { if (v.Length > 0) Error = problem; return; }
            if (v.Length == 0) { Set(ref field, "", prop); return; }
            // A comma is read as the decimal point under invariant culture. The value must be
            // between 0 and 10000 inclusive, otherwise the message quotes the original input.
            if (!double.TryParse(v.Replace(',', '.'), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out double metric) || metric < 0 || metric > 10000)
                { Error = text + " «" + value + "» invariant."; return; }
            Set(ref field, Num(metric), prop);
        }

        // Отметка несохранённой строки.
        public string Mark => Dirty ? "*" : "";

        /// <summary>
        /// Reverses Num for stored text: "" gives null and "1200,50" gives 1200.5. Non-numeric text
        /// makes double.Parse throw.
        /// </summary>
        public static double? Parse(string text) =>
            text.Length == 0 ? null : double.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>
        /// Two decimals in the App.Ru format; null gives "".
        /// </summary>
        public static string Num(double? v) => v.HasValue ? v.Value.ToString("0.00", App.Ru) : "";

        /// <summary>
        /// Plain data filled by the caller; Line and Pole feed the filter and search.
        /// </summary>
        public string Id { get; set; } = "";
        public string Line { get; set; } = "";
        public string Pole { get; set; } = "";
        public List<Opt> RowOptions { get; set; } = [];
        public string Project { get; set; } = "";
        public string Duty { get; set; } = "";
        public string Kind { get; set; } = "";

        /// <summary>
        /// Backing fields start empty or false; Load or the setters fill them.
        /// </summary>
        private bool _estate;
        private bool _future;
        private string _error = "";
        private string _street = "";
        private string _number = "";
        private string _row = "";
        private string _byt = "";
        private string _heat = "";
        private string _gvs = "";
        private string _phases = "";
        private string _tu = "";
        private string _meter = "";
    }
}
