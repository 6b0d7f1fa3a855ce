/*
 * Builds two modal WPF dialogs on KlWindowBase and defines small data types they use.
 * PropertiesWindow turns a list of key/value row dictionaries into a grouped grid of editors,
 * remembers each editable field's starting text, and on apply compares the current state with it,
 * filling Changes with only the values that differ. ProtocolWindow shows remarks with an
 * "accepted" checkbox and a note box and writes the edits straight back into the Remark objects.
 * In both windows every closing button runs Apply first and sets DialogResult only if Apply
 * returns true, so the caller reads Changes, ActionRow, Reopen, Action or ShowRemark only after a
 * true dialog result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>Окно свойств: строки сгруппированы, колонки «название | поле | подсказка».
/// Флаг — чекбокс, выбор — выпадающий список, прочее — текстовое поле (число проверяется);
/// только для чтения — текст. ОБЩЕЕ (mixed) значение остаётся, пока его не изменили.
/// В Changes попадают только изменённые значения.</summary>
public sealed class PropertiesWindow : KlWindowBase
{
    /// <summary>
    /// Keys read from each row dictionary; a row's "group" value must equal a group name exactly,
    /// or it forms a group of its own.
    /// </summary>
    private const string KGroup = "group", KLabel = "label", KKind = "kind", KValue = "value", KUnit = "unit", KOptions = "options",
        KReadOnly = "readonly", KHelp = "help", KMixed = "mixed";
    /// <summary>Виды полей (значение kind) и запись флагов текстом.</summary>
    private const string KEmpty = "", KAction = "action", KInherited = "inherited", KFlag = "flag", KChoice = "choice",
        KNumber = "number", KYes = "1", KNo = "0";

    /// <summary>reopen — у выпадающего свойства: выбор сразу применяется, окно закрывается с Reopen.</summary>
    public const string KReopen = "reopen";

    /// <summary>warn — значение только для чтения выделяется цветом предупреждения.</summary>
    public const string KWarn = "warn";

    /// <summary>Порядок групп; прочие группы идут следом в порядке появления.</summary>
    public static readonly string[] Groups =
    {
        SheetModel.Names.FD_AXES, SheetModel.Names.FD_WALL, SheetModel.Names.FD_HEIGHTS, SheetModel.Names.FD_INTERSECTIONS,
        SheetModel.Names.FD_TECHNICAL, SheetModel.Names.FD_ADDITIONAL,
    };

    /// <summary>
    /// Set only by a choice field whose row carries KReopen = true, after its new selection passed
    /// Apply.
    /// </summary>
    public bool Reopen { get; private set; }
    /// <summary>
    /// The action row whose button closed the window; stays null when the window closes through the
    /// main apply button.
    /// </summary>
    public Dictionary<string, object?>? ActionRow { get; private set; }
    /// <summary>
    /// Each entry pairs the source row with its new value: bool for flags, string for choices and
    /// text, and double or null (cleared) for number fields.
    /// </summary>
    public List<(Dictionary<string, object?> Row, object? Value)> Changes { get; } = new();

    /// <summary>
    /// Holds only editable rows; read-only and inherited rows never get here, so Apply never
    /// reports them.
    /// </summary>
    private readonly List<FieldEntry> _fields = new();

    public PropertiesWindow(string title, string subtitle, List<Dictionary<string, object?>> rows)
        : base(title, 860, 250, 300)
    {
        if (subtitle.Length > 0) Body.Children.Add(Hint(subtitle));
        // Кнопки действий — после групп; группы не из списка — следом, в порядке появления.
        var actions = new List<Dictionary<string, object?>>();
        // Known groups come first in the order of Groups, then unknown group names in first-seen
        // order; Distinct keeps a repeated unknown name from being drawn twice.
        foreach (var g in Groups.Concat(rows.Select(r => Str(r, KGroup)).Where(x => !Groups.Contains(x)).Distinct()))
        {
            var grp = rows.Where(r => Str(r, KGroup) == g).ToList();
            var vis = grp.Where(r => Str(r, KKind) != KAction).ToList();
            actions.AddRange(grp.Where(r => Str(r, KKind) == KAction));
            // A group holding only action rows gets no header, but its actions still join the
            // button panel below.
            if (vis.Count == 0) continue;
            Group(g);
            foreach (var r in vis) Row(r);
        }
        UIElement? extra = null;
        if (actions.Count > 0)
        {
            var panel = new StackPanel { Margin = new System.Windows.Thickness(0, 10, 0, 0) };
            panel.Children.Add(new TextBlock { Text = SheetModel.Names.FD_ADDITIONAL, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = Text, Margin = new System.Windows.Thickness(0, 0, 0, 4) });
            var wrap = new WrapPanel();
            foreach (var row in actions)
            {
                var button = new Button { Content = Str(row, KLabel), Style = (System.Windows.Style)Resources[global::App.Text.StringTable.Text770()], Height = 26, Padding = new System.Windows.Thickness(10, 0, 10, 0), Margin = new System.Windows.Thickness(0, 0, 6, 6) };
                if (Str(row, KHelp).Length > 0) button.ToolTip = Str(row, KHelp);
                // If Apply rejects a number, the window stays open and ActionRow is left unset.
                button.Click += (_, _) => { if (Apply()) { ActionRow = row; DialogResult = true; } };
                wrap.Children.Add(button);
            }
            panel.Children.Add(wrap);
            panel.Children.Add(Hint("Кнопки — действия над полилинией; окно закроется."));
            extra = panel;
        }
        // The action panel is passed as an extra element only when at least one action row exists.
        if (extra is not null) Finish("Применить", Apply, extra);
        else Finish("Применить", Apply);
    }

    /// <summary>
    /// Per-field record linking the row, its kind, the editor control and the text it started with,
    /// for comparison in Apply.
    /// </summary>
    private sealed class FieldEntry
    {
        public Dictionary<string, object?> Row = default!;
        public string Kind = KEmpty;
        public FrameworkElement Control = default!;
        public string Initial = KEmpty;
    }

    /// <summary>Заголовок группы — отдельная строка на всю ширину.</summary>
    private void Group(string text)
    {
        // The new row index is the current row count, so headers and fields stack in call order;
        // the first header gets no top margin.
        int row = Grid.RowDefinitions.Count;
        Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var head = new TextBlock { Text = text, FontWeight = System.Windows.FontWeights.SemiBold, Foreground = Text, Margin = new System.Windows.Thickness(0, row == 0 ? 0 : 10, 0, 2) };
        Grid.SetRow(head, row);
        // Spans all three columns: label, editor and hint.
        Grid.SetColumnSpan(head, 3);
        Grid.Children.Add(head);
    }

    private void Row(Dictionary<string, object?> r)
    {
        string kind = Str(r, KKind), label = Str(r, KLabel), unit = Str(r, KUnit), help = Str(r, KHelp);
        // Only a boxed true counts; a missing key, false or a non-bool value all mean "not set".
        bool ro = r.TryGetValue(KReadOnly, out var rv) && rv is true;
        bool mixed = r.TryGetValue(KMixed, out var m) && m is true;
        object? value = r.TryGetValue(KValue, out var v) ? v : null;
        // A mixed value shows as empty, so its editor starts blank rather than showing one of the
        // differing values.
        string display = mixed ? KEmpty : Str(value);

        FrameworkElement control;
        // Inherited rows and read-only rows of any kind but flag become plain text; read-only
        // flags stay check boxes that are only disabled.
        if (kind == KInherited || (ro && kind != KFlag))
        {
            // Unit is appended only when both unit and value are non-empty, e.g. "2.5" and "м"
            // give "2.5 м"; KWarn switches the colour to Warn.
            control = new TextBlock { Text = mixed ? "ОБЩЕЕ" : display + (unit.Length > 0 && display.Length > 0 ? " " + unit : KEmpty), Foreground = r.TryGetValue(KWarn, out var w) && w is true ? Warn : Text2, TextWrapping = TextWrapping.Wrap };
        }
        else if (kind == KFlag)
        {
            // A mixed flag starts as a three-state box with IsChecked null; Apply skips it until
            // the user picks a definite state.
            control = new CheckBox
            {
                IsChecked = mixed ? null : value is true,
                IsThreeState = mixed,
                IsEnabled = !ro,
                Foreground = Text,
            };
        }
        else if (kind == KChoice)
        {
            // Options must be a string array; any other type gives an empty list.
            string[] opts = r.TryGetValue(KOptions, out var o) && o is string[] arr ? arr : Array.Empty<string>();
            var cb = new ComboBox { MinHeight = 24, ItemsSource = opts };
            // Selection is matched by display text; with no matching option nothing is selected.
            if (!mixed) cb.SelectedItem = opts.FirstOrDefault(o2 => o2 == display);
            // KReopen: выбор применяется сразу, окно закрывается с Reopen.
            if (r.TryGetValue(KReopen, out var reop) && reop is true)
                cb.SelectionChanged += (_, _) =>
                {
                    // Comparing with display keeps the first selection event for the current value
                    // from closing the window, and a failing Apply leaves it open.
                    if (cb.SelectedItem is string sel && sel != display && Apply())
                    {
                        Reopen = true;
                        // WPF throws InvalidOperationException when DialogResult is set on a
                        // window not shown with ShowDialog; the catch ignores that case, leaving
                        // Reopen set.
                        try { DialogResult = true; }
                        catch (InvalidOperationException) { }
                    }
                };
            control = cb;
        }
        else
        {
            // Numbers are entered as free text too; their parsing happens only in Apply.
            control = new TextBox { Text = display, MinHeight = 24, VerticalContentAlignment = VerticalAlignment.Center, ToolTip = mixed ? "Свойство ОБЩЕЕ у выделенных — будет перезаписано." : null};
        }
        // A non-empty help text replaces any earlier tooltip, including the mixed warning on a
        // text box.
        if (help.Length > 0) control.ToolTip = help;
        // Read-only or inherited rows get just the help; otherwise unit and help join, e.g. unit
        // "мм" and help "от пола" give "мм — от пола".
        string hint = kind == KInherited | ro ? help : unit.Length > 0 ? unit + (help.Length > 0 ? " — " + help : KEmpty) : help;
        if (mixed) hint = "ОБЩЕЕ" + (hint.Length > 0 ? " — " + hint : KEmpty);
        if (kind == KInherited || (ro && kind != KFlag))
        {
            // Только для чтения: подпись и значение в одной строке, в правку не попадает.
            int row = Grid.RowDefinitions.Count;
            // Read-only row: label in column 0, value spanning columns 1–2, and the method returns
            // before the field is recorded.
            Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 26 });
            var lbl = new TextBlock { Text = label, Foreground = Text, VerticalAlignment = VerticalAlignment.Top, Margin = new System.Windows.Thickness(0, 4, 0, 4), TextWrapping = TextWrapping.Wrap };
            control.Margin = new System.Windows.Thickness(0, 4, 0, 4);
            Grid.SetRow(lbl, row);
            Grid.SetRow(control, row);
            Grid.SetColumn(control, 1);
            Grid.SetColumnSpan(control, 2);
            Grid.Children.Add(lbl);
            Grid.Children.Add(control);
            if (help.Length > 0) lbl.ToolTip = help;
            return;
        }
        Row(label, control, hint);
        // Initial text uses the same encoding Apply compares against: the sentinel for mixed,
        // "1"/"0" for flags, otherwise the display text.
        _fields.Add(new FieldEntry { Row = r, Kind = kind, Control = control, Initial = mixed ? KMixedSent : (kind == KFlag ? (value is true ? KYes : KNo) : display) });
    }

    /// <summary>
    /// Stored as Initial for mixed fields, so any definite check state or any combo selection
    /// counts as a change, while an untouched empty text box does not.
    /// </summary>
    private const string KMixedSent = "\u0001mixed"; // sentinel: общее поле не правили

    private bool Apply()
    {
        // Cleared on each call, so repeated Apply calls (a reopen choice, then the main button) do
        // not pile up entries.
        Changes.Clear();
        foreach (var f in _fields)
        {
            switch (f.Control)
            {
                case CheckBox cb:
                    // A null state, possible only for an untouched mixed box, records nothing.
                    if (cb.IsChecked is not { } flagVal) break;
                    string nowF = flagVal ? KYes : KNo;
                    if (nowF != f.Initial) Changes.Add((f.Row, flagVal));
                    break;
                case ComboBox cb:
                    // No selection, or the initial option again, records nothing.
                    if (cb.SelectedItem is not string sel || sel == f.Initial) break;
                    Changes.Add((f.Row, sel));
                    break;
                case TextBox tb:
                    string now = tb.Text.Trim();
                    // Compared after trimming, so only added spaces do not count as an edit; a
                    // mixed field left blank stays untouched.
                    if (now == f.Initial || (f.Initial == KMixedSent && now.Length == 0)) break;
                    if (f.Kind == KNumber)
                    {
                        // Clearing a number field is reported as a null value rather than being
                        // skipped.
                        if (now.Length == 0) { Changes.Add((f.Row, null)); break; }
                        // On a bad number Apply stops with false and the message; entries already
                        // added earlier in this call stay in Changes.
                        if (!Number(now, out double n)) { Status.Text = "«" + Str(f.Row, KLabel) + "» — число н кѵва: "; return false; }
                        Changes.Add((f.Row, n));
                    }
                    else Changes.Add((f.Row, now));
                    break;
            }
        }
        return true;
    }

    /// <summary>
    /// A missing key or null value gives an empty string; other values use their own ToString.
    /// </summary>
    private static string Str(Dictionary<string, object?> r, string k) => r.TryGetValue(k, out var v) ? v?.ToString() ?? KEmpty : KEmpty;

    /// <summary>
    /// Doubles print with up to three decimals in the invariant culture, e.g. 1234.5678 →
    /// "1234.568" and 2.0 → "2"; bools become "1"/"0" to match the flag encoding.
    /// </summary>
    private static string Str(object? v) => v switch
    {
        null => KEmpty,
        double d => d.ToString("0.###", CultureInfo.InvariantCulture),
        bool b => b ? KYes : KNo,
        _ => v.ToString() ?? KEmpty,
    };
}

/// <summary>Протокол замечаний: по замечанию — «Принято» (с датой при отметке) и
/// комментарий. OK — сохраняет отметки; «Вставить в лист «ВЛИ-протокол»» — вставка
/// в лист; «Показать» — показ замечания на чертеже.</summary>
public sealed class ProtocolWindow : KlWindowBase
{
    /// <summary>
    /// Format of the acceptance date written into Remark.Date.
    /// </summary>
    private const string KDateFmt = "dd.MM.yyyy HH:mm";

    /// <summary>Save — сохранить отметки; Insert — «Вставить в лист «ВЛИ-протокол»»;
    /// Show — «Показать» у замечания (замечание — в ShowRemark).</summary>
    public enum Act { Save, Insert, Show }
    /// <summary>
    /// Act.Save is the enum's default, so closing through OK, which never sets Action, reports
    /// Save.
    /// </summary>
    public Act Action { get; private set; }
    public Remark? ShowRemark { get; private set; }

    /// <summary>
    /// One entry per non-info remark, linking it to its check box and note box for Apply.
    /// </summary>
    private readonly List<(Remark R, CheckBox Accepted, TextBox Note)> _rows = new();

    public ProtocolWindow(IReadOnlyList<Remark> remarks, string header, string title = "протокол замечаний ВЛИ", UIElement? extra = null)
        : base(title, 980, 10, 10)
    {
        Body.Children.Add(Hint(header + " Дозаписанные вручную замечания без привязки к объекту — только в листе «ВЛИ-протокол» (кнопка снизу); ручные записи листа выше сохраняются."));
        int k = 0;
        // Info remarks get no editors; numbering k counts only the editable remarks.
        foreach (var r in remarks.Where(b => !b.Info))
        {
            k++;
            var col = new StackPanel { Margin = new System.Windows.Thickness(0, 0, 10, 0) };
            col.Children.Add(new TextBlock { Text = $"{k}. {r.Where}", Foreground = Text, FontWeight = System.Windows.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            col.Children.Add(new TextBlock { Text = r.Text, Foreground = Text2, TextWrapping = TextWrapping.Wrap });
            col.Children.Add(new TextBlock { Text = "Норматив: " + (r.Basis.Length > 0 ? r.Basis : "—"), Foreground = Muted, FontSize = 11, TextWrapping = TextWrapping.Wrap });
            var chk = new CheckBox { Content = "Принято", IsChecked = r.Accepted, Foreground = Text, Margin = new System.Windows.Thickness(0, 2, 0, 4), ToolTip = "Отметить замечание как отработанное" };
            var note = new TextBox { Text = r.Note, Width = 200, Height = 24, ToolTip = "Комментарий к принятому: как было исправлено (например, «некорректно → корректно»)." };
            var panel = new StackPanel { Width = 210 };
            panel.Children.Add(chk);
            panel.Children.Add(note);
            // The show button appears only when the remark has at least one place.
            if (r.Places.Count > 0)
            {
                var show = new Button { Content = "Показать", Style = (System.Windows.Style)Resources[global::App.Text.StringTable.Text770()], Height = 24, Margin = new System.Windows.Thickness(0, 4, 0, 0) };
                show.Click += (_, _) => { if (Apply()) { Action = Act.Show; ShowRemark = r; DialogResult = true; } };
                panel.Children.Add(show);
            }
            var rowGrid = new DockPanel { LastChildFill = true, Margin = new System.Windows.Thickness(0, 6, 0, 6) };
            // The control column is added first and docked right, so the text column fills the
            // remaining width.
            DockPanel.SetDock(panel, Dock.Right);
            rowGrid.Children.Add(panel);
            rowGrid.Children.Add(col);
            Body.Children.Add(new Border { BorderBrush = Muted, BorderThickness = new System.Windows.Thickness(0, 0, 0, 1), Child = rowGrid, Padding = new System.Windows.Thickness(0, 0, 0, 6) });
            _rows.Add((r, chk, note));
        }
        // Info remarks are listed read-only as bullets below the editable ones.
        var info = remarks.Where(b => b.Info).ToList();
        if (info.Count > 0)
        {
            Body.Children.Add(new TextBlock { Text = "Показать в листе «ВЛИ-сами-замеры»:", Foreground = Text, FontWeight = System.Windows.FontWeights.SemiBold, Margin = new System.Windows.Thickness(0, 10, 0, 2) });
            foreach (var r in info)
                Body.Children.Add(new TextBlock { Text = "• " + r.Text, Foreground = Text2, TextWrapping = TextWrapping.Wrap, Margin = new System.Windows.Thickness(0, 2, 0, 2) });
        }
        var btn = new Button { Content = "Вставить в лист «ВЛИ-протокол»", Style = (System.Windows.Style)Resources[global::App.Text.StringTable.Text770()], Height = 28, Padding = new System.Windows.Thickness(16, 0, 16, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new System.Windows.Thickness(0, 10, 0, 0), ToolTip = "Добавить замечания и сведения в лист «ВЛИ-протокол» (полная копия; ручные записи листа выше сохраняются)." };
        // Insert runs Apply first, so edited marks and notes are kept on this path as well.
        btn.Click += (_, _) => { if (Apply()) { Action = Act.Insert; DialogResult = true; } };
        if (extra is not null) Finish("OK", Apply, btn, extra);
        else Finish("OK", Apply, btn);
    }

    /// <summary>
    /// Writes straight into the Remark objects and always returns true, so every button closes the
    /// window.
    /// </summary>
    private bool Apply()
    {
        foreach (var (r, chk, note) in _rows)
        {
            bool was = r.Accepted;
            r.Accepted = chk.IsChecked == true;
            r.Note = note.Text.Trim();
            // The date is stamped only when a remark goes from not accepted to accepted;
            // unchecking leaves the old date in place.
            if (r.Accepted && !was) r.Date = DateTime.Now.ToString(KDateFmt);
        }
        return true;
    }
}

/// <summary>Группа карточек-ссылок.</summary>
public sealed class RefGroup
{
    /// <summary>
    /// Cards of one group, shown under Title.
    /// </summary>
    public string Title = StringTable.GetString30();
    public List<RefCard> Cards = new();
}

/// <summary>Карточка: правило, значение, источник, место и примечание; Assumption — предположение.</summary>
public sealed class RefCard
{
    public string Rule = StringTable.GetString30(), Value = StringTable.GetString30(), Source = StringTable.GetString30(), Where = StringTable.GetString30(), Note = StringTable.GetString30();
    /// <summary>
    /// Marks the card's value as an assumption rather than a sourced rule.
    /// </summary>
    public bool Assumption;
}

/// <summary>Названия групп свойств листа (порядок групп окна свойств).</summary>
internal static class SheetModel
{
    /// <summary>
    /// Group names used as row "group" values and as the fixed order in PropertiesWindow.Groups;
    /// FD_ADDITIONAL also heads the action-button panel.
    /// </summary>
    internal static class Names
    {
        public const string FD_AXES = "Оси";
        public const string FD_WALL = "Стена";
        public const string FD_HEIGHTS = "Высоты";
        public const string FD_INTERSECTIONS = "Пересечения";
        public const string FD_TECHNICAL = "Технические данные";
        public const string FD_ADDITIONAL = "Дополнительно";
    }
}
