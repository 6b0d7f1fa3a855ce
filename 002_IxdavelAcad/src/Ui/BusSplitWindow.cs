/*
 * Shows a dialog where each outgoing line is assigned to option 1 or 2 through a combo box, and
 * optionally helps balance the load between them. Without a Balancer the dialog only lists the
 * lines. With one, it also shows switch rows, read-only fixed rows, a balance button and a load
 * summary that Describe recomputes on every selection change. The button passes the current
 * choices and the pinned sets to Balance and writes the returned choices back into the combos.
 * Apply copies the final choices into Result and WorkResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

// Диалоговое окно раскладки отходящих линий по двум шинам. Показывает список линий
// с выбранной шиной и позволяет вручную переключить
// любую линию.
public sealed class BusSplitWindow : KlWindowBase
{
    /// <summary>
    /// Filled only by Apply, with 1 or 2 for each line, and stays empty until Apply runs.
    /// </summary>
    public Dictionary<KlLineRecord, int> Result { get; } = new();

    // Положения переключателей в порядке Balancer.Works.
    public int[] WorkResult { get; private set; } = Array.Empty<int>();

    /// <summary>
    /// The check box exists only when a Balancer is given and the line is in Movable, and a checked
    /// box pins the line.
    /// </summary>
    private readonly List<(KlLineRecord Row, ComboBox Target, CheckBox? Cable)> _rows = new();
    /// <summary>
    /// The index matches Balancer.Works, and both IsWorkPinned and the write-back in RunBalance
    /// rely on that order.
    /// </summary>
    private readonly List<(ComboBox Target, CheckBox? Cable)> _works = new();
    private readonly TextBlock _loads = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
    private readonly TextBlock _loadWarn = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) };
    /// <summary>
    /// While true, PreviewBalance does nothing, so construction and the write-back in RunBalance do
    /// not call Describe once for every combo they set.
    /// </summary>
    private bool _loading = true;

    // Параметры выравнивания нагрузки шин:
    //  Works       — переключатели: имя, подписи двух вариантов и текущее значение;
    //  Movable     — линии, которые выравнивание может переносить;
    //  CableReason — пояснение, почему линию переносить нельзя;
    //  Fixed       — неизменяемые пункты: имя и состояние;
    //  Describe    — сводка нагрузки по выбранным позициям;
    //  Balance     — сама раскладка; вызывается по кнопке.
    public sealed class Balancer
    {
        /// <summary>
        /// Items needs at least two entries because the constructor reads om[0] and om[1]. Any
        /// Value other than 2 is shown as the first option.
        /// </summary>
        public IReadOnlyList<(string Name, string[] Items, int Value)> Works { get; set; } =
            Array.Empty<(string Name, string[] Items, int Value)>();
        public ISet<KlLineRecord> Movable { get; set; } = new HashSet<KlLineRecord>();
        public Func<KlLineRecord, string> CableReason { get; set; } = _ => StringTable.dLz();
        public IReadOnlyList<(string Name, string Status)> Fixed { get; set; } = Array.Empty<(string, string)>();
        public Func<IReadOnlyDictionary<KlLineRecord, int>, IReadOnlyList<int>, (string line1, string warn)> Describe { get; set; } =
            (_, _) => (StringTable.P(), StringTable.P());
        /// <summary>
        /// A null dictionary means failure: RunBalance shows the note as a warning and leaves every
        /// selection unchanged. The default always returns null.
        /// </summary>
        public Func<IReadOnlyDictionary<KlLineRecord, int>, IReadOnlyList<int>, ISet<KlLineRecord>, ISet<int>, (Dictionary<KlLineRecord, int>?, int[], string)> Balance { get; set; } =
            (_, works, _, _) => (null, works.ToArray(), StringTable.P());
    }
    private readonly Balancer? _bal;

    public BusSplitWindow(string tpName, IReadOnlyList<KlLineRecord> lines,
                          IReadOnlyDictionary<KlLineRecord, int> initial,
                          Func<KlLineRecord, string> target, Func<KlLineRecord, string> note,
                          string intro, Balancer? balance = null)
        : base(StringTable.DYM() + tpName, balance == null ? 900 : 1040, 360, balance == null ? 130 : 270)
    {
        _bal = balance;
        Body.Children.Add(Hint(intro));
        foreach (var r in lines)
        {
            var c = new ComboBox
            {
                Height = 24,
                Width = 110,
                ItemsSource = new[] { new Choice(StringTable.DYb(), 1), new Choice(StringTable.DYC(), 2) },
            };
            // A missing entry or any value other than 2 starts at 1. For example, an initial value
            // of 3 shows option 1.
            Select(c, initial.TryGetValue(r, out var cur) && cur == 2 ? 2 : 1);
            var cable = balance != null && balance.Movable.Contains(r) ? Cable() : null;
            var described = note(r);
            // A non-movable line gets the balancer's reason appended to its note. The separator is
            // added only when the note is non-empty.
            if (balance != null && cable == null)
                described = (described.Length > 0 ? described + StringTable.Fc() : StringTable.P()) + StringTable.DYm() + balance.CableReason(r);
            Row(r.Name + StringTable.sf() + target(r), balance == null ? c : Chooser(c, cable), described);
            if (balance != null && cable == null) MuteLastNote();
            c.SelectionChanged += OnSelectionChanged;
            _rows.Add((r, c, cable));
        }
        if (balance != null)
        {
            // The heading row is added only when there is at least one switch or fixed item.
            if (balance.Works.Count > 0 || balance.Fixed.Count > 0)
                Row(StringTable.DYN(), new TextBlock(), StringTable.DYn());

            foreach (var (name, om, value) in balance.Works)
            {
                var c = new ComboBox
                {
                    Height = 24,
                    Width = 160,
                    ItemsSource = new[] { new Choice(StringTable.DYO() + om[0], 1), new Choice(StringTable.DYo() + om[1], 2) },
                };
                Select(c, value == 2 ? 2 : 1);
                // Every switch gets a pin check box, unlike lines, which get one only when they
                // are movable.
                var cable = Cable();
                Row(name, Chooser(c, cable), StringTable.DYP());
                c.SelectionChanged += OnSelectionChanged;
                _works.Add((c, cable));
            }

            foreach (var (name, status) in balance.Fixed)
            {
                // Fixed items have no combo, so they never reach CurrentWorks and Balance cannot
                // change them.
                Row(name, new TextBlock { Text = StringTable.DYp(), Foreground = Muted, Margin = new Thickness(0, 0, 0, 0) }, status);
                MuteLastNote();
            }

            var fix = new Button
            {
                Content = StringTable.DYQ(),
                Height = 28,
                Padding = new Thickness(14, 0, 14, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 8, 0, 0),
                Style = (Style)Resources[StringTable.HV()],
                ToolTip = StringTable.DYq(),
            };
            fix.Click += OnBalanceClick;
            _loads.Foreground = Text2; _loadWarn.Foreground = Warn;
            Pinned = new StackPanel { Children = { fix, _loads, _loadWarn } };
        }
        // Apply always returns true.
        Finish(StringTable.JN(), Apply);
        // The flag is cleared before the first preview so the summary is filled when the window
        // opens. Without a Balancer the preview does nothing.
        _loading = false;
        PreviewBalance();
    }

    /// <summary>
    /// Recolours the third-from-last grid child when it is a TextBlock, and is called right after
    /// Row.
    /// </summary>
    private void MuteLastNote() { if (Grid.Children.Count >= 3 && Grid.Children[^3] is TextBlock tb) tb.Foreground = Muted; }

    private CheckBox Cable() => new()
    {
        Content = StringTable.aJC(),
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(10, 0, 0, 0),
        Foreground = Text2,
        ToolTip = StringTable.DYR(),
    };

    private static FrameworkElement Chooser(ComboBox c, CheckBox? alt)
    {
        c.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        if (alt is null) return c;
        var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
        sp.Children.Add(c);
        sp.Children.Add(alt);
        return sp;
    }

    /// <summary>
    /// Each line needs to be distinct, because ToDictionary throws on a duplicate key. Any value
    /// other than 2 becomes 1.
    /// </summary>
    private Dictionary<KlLineRecord, int> CurrentLines() =>
        _rows.ToDictionary(r => r.Row, r => Value<int>(r.Target) == 2 ? 2 : 1);

    private int[] CurrentWorks() => _works.Select(w => Value<int>(w.Target) == 2 ? 2 : 1).ToArray();

    private void PreviewBalance()
    {
        if (_loading || _bal is null) return;
        var (line, warn) = _bal.Describe(CurrentLines(), CurrentWorks());
        _loads.Text = line;
        _loadWarn.Text = warn;
        // The warning line is collapsed whenever Describe returns an empty warning.
        _loadWarn.Visibility = warn.Length > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    // Линии и переключатели с отмеченным флажком в раскладке не участвуют.
    private void RunBalance()
    {
        // Only lines that have a check box can be pinned, so lines that are not movable never
        // appear here.
        var pinned = _rows.Where(r => r.Cable is not null && r.Cable.IsChecked == true).Select(r => r.Row).ToHashSet();
        var frozen = Enumerable.Range(0, _works.Count).Where(IsWorkPinned).ToHashSet();
        // The finally block clears the wait cursor even when Balance throws or returns null.
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        try
        {
            var (lines, works, note) = _bal!.Balance(CurrentLines(), CurrentWorks(), pinned, frozen);
            Status.Foreground = lines is null ? Warn : Text2;
            if (lines is null) { Status.Text = note; return; }
            // The flag suppresses a Describe call for each combo set below, and one preview runs
            // after all of them are set.
            _loading = true;
            foreach (var (row, target, _) in _rows)
                if (lines.TryGetValue(row, out var shin)) Select(target, shin);
            // The loop stops at the shorter of the two lengths, so extra returned values are
            // ignored and missing ones leave switches as they are.
            for (var i = 0; i < _works.Count && i < works.Length; i++) Select(_works[i].Target, works[i]);
            _loading = false;
            PreviewBalance();
            Status.Text = note;
            // Even when balancing succeeded, a non-empty load warning from the new preview turns
            // the status into a warning colour.
            if (_loadWarn.Text.Length > 0) Status.Foreground = Warn;
        }
        finally
        {
            // This restores the flag if a Select call throws partway through the write-back.
            _loading = false;
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }

    private bool Apply()
    {
        foreach (var (row, target, _) in _rows)
            Result[row] = Value<int>(target) == 2 ? 2 : 1;
        WorkResult = CurrentWorks();
        return true;
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) => PreviewBalance();
    private void OnBalanceClick(object? sender, RoutedEventArgs e) => RunBalance();

    private bool IsWorkPinned(int index)
    {
        var c = _works[index].Cable;
        return c is not null && c.IsChecked == true;
    }
}
