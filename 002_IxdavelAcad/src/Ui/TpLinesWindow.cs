/*
 * Shows every transformer-substation line as one editable grid row and recomputes the affected
 * rows after each edit. Every edit control routes through Apply. Apply changes the row, marks it
 * Locked, optionally mirrors the change onto the paired row, and calls the injected evaluate
 * delegate for all rows sharing a Root with the touched ones. Build then recreates the whole table
 * from the shared _rows list. The _checked key set and the last-clicked key in _current persist
 * across rebuilds, and the caller reads them through CheckedKeys and ShowKey after the dialog
 * closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ixdavel.Core.Calc;
using static Ixdavel.Acad.CableLayout;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Окно «Рассчитать все линии ТП»: таблица со СТРОКАМИ — выбор автомата КАЖДОЙ линии + те же поля
/// линии, что в окне сечения (марка, сечение, ||, автомат, номинал, МО / характеристика, Iдоп, ∆U, Кз,
/// вставка); чекбокс «В расчёт» (галочки = пересчитанные). Результат: ShowKey + CheckedKeys.
/// </summary>
public sealed class TpLinesWindow : KlWindowBase
{
    /// <summary>
    /// The caller's own list: edits and the evaluate delegate mutate these rows in place, and its
    /// order sets the display order and the bus grouping.
    /// </summary>
    private readonly List<TpLineRow> _rows;
    private readonly IReadOnlyList<string> _marks;
    /// <summary>
    /// Returns the allowed sections for a mark and core count; it feeds the section combo and snaps
    /// the section after a mark change.
    /// </summary>
    private readonly Func<string, int, List<int>> _sections;
    private readonly IReadOnlyList<BreakerInfo> _breakers;
    /// <summary>
    /// Called with the full row list and the subset to recompute.
    /// </summary>
    private readonly Action<List<TpLineRow>, List<TpLineRow>> _eval;
    /// <summary>
    /// Picks breakers for the given rows and returns the text shown in Status.
    /// </summary>
    private readonly Func<List<TpLineRow>, string> _pick;
    private readonly IReadOnlyList<double> _std;
    /// <summary>
    /// Passed unchanged to TpLineTools.Instants to get the instantaneous-trip choices for a series
    /// and rating.
    /// </summary>
    private readonly IReadOnlyDictionary<string, Dictionary<double, List<double>>> _inst;
    private readonly StackPanel _table;
    private readonly CheckBox _pair;
    private readonly TextBlock _count;
    /// <summary>
    /// Keys of ticked rows; it survives Build because the checkboxes are recreated from it each
    /// time.
    /// </summary>
    private readonly HashSet<string> _checked;
    /// <summary>
    /// Key of the row last clicked; empty means none, and ShowOnDrawing then refuses to close.
    /// </summary>
    private string _current;
    /// <summary>
    /// True while Build recreates controls, so selection and check events raised by initial values
    /// do not call Apply or Build again.
    /// </summary>
    private bool _building;
    private readonly Brush _red, _yellow, _changed;

    /// <summary>
    /// Set only by ShowOnDrawing, just before the window closes with DialogResult false.
    /// </summary>
    public string ShowKey { get; private set; }
    /// <summary>
    /// Exposes the live set rather than a snapshot.
    /// </summary>
    public IEnumerable<string> CheckedKeys => _checked;

    public TpLinesWindow(IReadOnlyList<string> marks, Func<string, int, List<int>> sections,
        IReadOnlyList<BreakerInfo> breakers, List<TpLineRow> rows, Action<List<TpLineRow>, List<TpLineRow>> evaluate,
        Func<List<TpLineRow>, string> pickAvtomaty, IReadOnlyList<double> standard,
        IReadOnlyDictionary<string, Dictionary<double, List<double>>> instants)
    {
        _rows = rows; _marks = marks; _sections = sections; _breakers = breakers;
        _eval = evaluate; _pick = pickAvtomaty; _std = standard; _inst = instants;
        // Initially only rows with an empty Skip are ticked; excluded rows also get a disabled
        // checkbox in Build.
        _checked = new HashSet<string>(rows.Where(r => r.Skip.Length == 0).Select(r => r.Key));
        _current = "";
        _red = new SolidColorBrush(Color.FromRgb(0xD9, 0x53, 0x4F));
        _yellow = new SolidColorBrush(Color.FromRgb(0xD4, 0xA0, 0x17));
        _changed = new SolidColorBrush(Color.FromArgb(0x33, 0xFF, 0xC1, 0x07));
        Title = "Рассчитать все линии ТП";
        Width = 1360;
        Height = 720;

        // The table row takes all remaining height, and the button bar below is sized to its
        // content.
        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
        // The fifteen header labels line up one-to-one with the widths in W.
        var header = Row(new object[] { "", "Линия", "Куда", "Iр, А", "Марка", "Сечение", "||", "Автомат",
            "Iн, А", "МО / хар.", "Iдоп, А", "∆U", "Кз", "Вставка", "Статус" }, true);
        // Build clears and refills only _table, so the header built above is never recreated.
        _table = new StackPanel();
        var body = new StackPanel();
        body.Children.Add(header);
        body.Children.Add(_table);
        scroll.Content = body;

        var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
        _pair = new CheckBox { Content = "Внести вторично в пару (||)", VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 16, 0), ToolTip =
            "При правке строки со штриховкой действия над ней «двоятся» на вторую строку пары (автомат, " +
            "обозначение, сечения, ||) — чтобы линии оставались парными. Для строки без пары правит " +
            "только она и переводит «||» в 1."
        };
        _count = new TextBlock { Foreground = Muted, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0) };
        var all = new Button { Content = "Все", Width = 56, Height = 26, Margin = new Thickness(0, 0, 6, 0) };
        all.Click += CheckAll;
        var none = new Button { Content = "Снять все", Width = 84, Height = 26, Margin = new Thickness(0, 0, 6, 0) };
        none.Click += ClearAll;
        var pick = new Button { Content = "Автомат по току", Width = 124, Height = 26, Margin = new Thickness(0, 0, 6, 0) };
        pick.Click += PickBreakers;
        var show = new Button { Content = "Показать на чертеже", Width = 150, Height = 26, Margin = new Thickness(0, 0, 12, 0) };
        show.Click += ShowOnDrawing;
        var apply = new Button { Content = "Применить", Width = 100, Height = 26, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
        apply.Click += ApplyChanges;
        var close = new Button { Content = "Закрыть", Width = 84, Height = 26, IsCancel = true };
        bar.Children.Add(_pair);
        bar.Children.Add(_count);
        bar.Children.Add(all);
        bar.Children.Add(none);
        bar.Children.Add(pick);
        bar.Children.Add(show);
        bar.Children.Add(apply);
        bar.Children.Add(close);
        Grid.SetRow(scroll, 0);
        Grid.SetRow(bar, 1);
        root.Children.Add(scroll);
        root.Children.Add(bar);
        Content = root;
        // Build runs last because it writes into _table and _count, which must already exist.
        Build();
    }

    // колонки: галочка | имя | куда | ток | марка | сечение | || | автомат | номинал | МО / характеристика
    // | Iдоп | ∆U | Кз | вставка | статус
    private static readonly double[] W =
        { 24, 64, 140, 46, 110, 80, 60, 216, 64, 84, 50, 52, 104, 44, 170 };

    /// <summary>
    /// Lays cells into fixed-width columns from W. A UIElement cell is placed as is, and any other
    /// value becomes a TextBlock with its ToString, where null gives empty text. Cells past the
    /// fifteenth are dropped, and missing ones leave the column blank.
    /// </summary>
    private Border Row(IReadOnlyList<object> cells, bool header, Brush background = null)
    {
        var g = new Grid();
        for (var k = 0; k < W.Length; k++)
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(W[k]) });
        for (var k = 0; k < cells.Count && k < W.Length; k++)
        {
            UIElement child;
            if (cells[k] is UIElement ui) child = ui;
            else child = new TextBlock
            {
                Text = cells[k]?.ToString() ?? "",
                TextWrapping = TextWrapping.Wrap,
                Foreground = header ? Muted : Text,
                FontWeight = header ? FontWeights.SemiBold : FontWeights.Normal,
                FontSize = header ? 11.5 : 12,
                Margin = new Thickness(0, 2, 6, 2),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(child, k);
            g.Children.Add(child);
        }
        return new Border
        {
            Child = g,
            BorderBrush = Muted,
            BorderThickness = new Thickness(0, 0, 0, 0.5),
            Padding = new Thickness(0, 2, 0, 2),
            Background = background ?? Brushes.Transparent
        };
    }

    /// <summary>
    /// Wraps (text, value) pairs in Choice items. When no item equals current it selects the first
    /// item, which is why callers add the current value to their lists. The handler ignores changes
    /// during Build, and a null value fails the `is T` test, so set is never called with null.
    /// </summary>
    private ComboBox Combo<T>(IEnumerable<(string Text, T Value)> items, T current, Action<T> set)
    {
        var box = new ComboBox { Height = 24, Margin = new Thickness(0, 1, 6, 1), VerticalAlignment = VerticalAlignment.Center };
        var choices = items.Select(x => new Choice(x.Text, x.Value)).ToList();
        box.ItemsSource = choices;
        box.SelectedItem = choices.FirstOrDefault(i => Equals(i.Value, current)) ?? choices.FirstOrDefault();
        box.SelectionChanged += (_, _) => { if (!_building && box.SelectedItem is Choice c && c.Value is T v) set(v); };
        return box;
    }

    /// <summary>
    /// Number formatting is left to App.Num; the default keeps up to two decimals.
    /// </summary>
    private static string N(double v, string fmt = "0.##") => App.Num(v, fmt);

    /// <summary>Правка строки: применяется к самой строке; при «Внести вторично в пару» — ещё к парной
    /// (марка, сечение, || и автомат парной строки приводятся к этой); затем перерасчёт.</summary>
    private void Apply(TpLineRow row, System.Action<TpLineRow> change)
    {
        change(row);
        // A manual edit locks the row, so later recalculation keeps the chosen breaker instead of
        // picking one.
        row.Locked = true;                 // правка полями → автомат больше не подбирается автоматически
        var touched = new List<TpLineRow> { row };
        // Mirroring needs the pair checkbox ticked and a non-empty PairKey. The partner must also
        // be found and not excluded; otherwise only this row changes.
        if (_pair.IsChecked == true && row.PairKey.Length > 0)
        {
            var other = _rows.FirstOrDefault(x => x.Key == row.PairKey);
            if (other != null && other.Skip.Length == 0)
            {
                other.Mark = row.Mark;
                other.Cores = row.Cores;
                other.Section = row.Section;
                other.Parallel = row.Parallel;
                // автомат парная наследует от этой, имя, ток уставки и щит остаются своими
                var f = row.Feeder.Clone();
                f.Name = other.Feeder.Name;
                f.UnzA = other.Feeder.UnzA;
                f.Bus = other.Feeder.Bus;
                other.Feeder = f;
                other.Locked = true;            // пересчёт не должен перевыбрать общий автомат пары
                touched.Add(other);
            }
        }
        // пересчитываются все строки затронутых деревьев
        var roots = new HashSet<string>(touched.Select(r => r.Root));
        // The finally block restores the cursor even if the evaluate delegate throws.
        Cursor = System.Windows.Input.Cursors.Wait;
        try
        {
            _eval(_rows, _rows.Where(r => roots.Contains(r.Root) || touched.Contains(r)).ToList());
        }
        finally { Cursor = null; }
        // Rebuilt after evaluation, so the new currents, checks and colours appear.
        Build();
    }

    private void Build()
    {
        _building = true;
        _table.Children.Clear();
        // Bus headings appear only when rows span more than one bus, and one is emitted each time
        // Bus differs from the previous row. For buses 1,1,2 that gives "Щит 1" before the first
        // row and "Щит 2" before the third. prevBus starts at 0, so a leading bus 0 gets no
        // heading.
        var multiBus = _rows.Select(r => r.Bus).Distinct().Count() > 1;
        var prevBus = 0;
        var bad = 0;
        var warn = 0;
        var changedN = 0;

        foreach (var r in _rows)
        {
            if (multiBus && r.Bus != prevBus)
            {
                prevBus = r.Bus;
                _table.Children.Add(new TextBlock { Text = "Щит " + prevBus, Foreground = Text,
                    FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 2) });
            }
            // Uses the same test as the row background and ApplyChanges, so the counter matches
            // the highlighted rows.
            if (r.Changed || r.LockChanged) changedN++;
            var row = r; // захват в лямбды
            var chk = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                IsChecked = _checked.Contains(r.Key),
                IsEnabled = r.Skip.Length == 0  // линия исключения — решают данные, не обозначения
            };
            // IsChecked is set in the initializer before these handlers attach, so building the
            // checkbox does not fire them.
            chk.Checked += (_, _) => _checked.Add(r.Key);
            chk.Unchecked += (_, _) => _checked.Remove(r.Key);

            List<object> cells;
            // Excluded rows get read-only text cells padded to the full column count, and the
            // status column shows the Skip reason.
            if (r.Skip.Length > 0)
            {
                // линия исключения решена данными чертежа — поля не редактируются
                cells = new List<object> { chk, r.Name, r.To, "—", r.CableText, "", "", BreakerText(r.Feeder), "", "", "", "", "", "",
                    new TextBlock { Text = "Не в расчет: " + r.Skip, Foreground = Muted,
                        TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center } };
            }
            else
            {
                // A mark missing from the catalogue list is put first, so the combo can still show
                // it instead of falling back to the first catalogue mark.
                IReadOnlyList<string> marks = _marks.Contains(r.Mark)
                    ? _marks
                    : new[] { r.Mark }.Concat(_marks).ToList();
                var mark = Combo(marks.Select(s => (s, s)), r.Mark, v => Apply(row, x =>
                {
                    x.Mark = v;
                    // After a mark change the section is kept if allowed. Otherwise it becomes the
                    // first allowed value not less than it, or the last allowed value if none is.
                    // For allowed [16,25,35], a section of 20 becomes 25 and 50 becomes 35; an
                    // empty list leaves the section untouched.
                    var allowed = _sections(v, x.Cores);
                    if (allowed.Count > 0 && !allowed.Contains(x.Section))
                        x.Section = allowed.Where(s => s >= x.Section).DefaultIfEmpty(allowed[allowed.Count - 1]).First();
                }));
                // A current section outside the allowed list is appended and the list sorted, so
                // the combo still shows it.
                var sections = _sections(r.Mark, r.Cores);
                if (!sections.Contains(r.Section))
                    sections = sections.Concat(new[] { r.Section }).OrderBy(x => x).ToList();
                var secBox = Combo(sections.Select(s => ($"{r.Cores}×{s}", s)), r.Section,
                    v => Apply(row, x => x.Section = v));
                // Only 1 to 3 parallel cables are offered; any other current value is shown as the
                // first item.
                var parBox = Combo(new[] { 1, 2, 3 }.Select(s => (s == 1 ? "1" : $"{s} паралл.", s)), r.Parallel,
                    v => Apply(row, x => x.Parallel = v));
                // Without a known series, a placeholder entry with a null value is put first.
                // Selecting it changes nothing, because null never reaches Apply.
                var series = FindSeries(r.Feeder);
                var brks = (series == null
                        ? new[] { (BreakerText(r.Feeder) + " (нет данных по аппарату)", (BreakerInfo)null) }
                        : Array.Empty<(string, BreakerInfo)>())
                    .Concat(_breakers.Select(b => ($"{b.TypeText} ({N(b.InMinA, "#,0.#")}–{N(b.InMaxA, "#,0.#")} А)", b)))
                    .ToList();
                var brk = Combo(brks, series, v =>
                {
                    if (v != null) Apply(row, x => x.Feeder = FeederFor(x, v));
                });
                FrameworkElement ratBox;
                FrameworkElement instBox;
                if (series != null)
                {
                    // The rating list comes from the series and the standard row; a positive
                    // current nominal missing from it is added in sorted order.
                    var ratings = TpLineTools.Ratings(series, _std);
                    var cur = r.Feeder.NominalA.GetValueOrDefault();
                    if (cur > 0 && !ratings.Contains(cur))
                        ratings = ratings.Concat(new[] { cur }).OrderBy(x => x).ToList();
                    // On a rating change the instantaneous setting is kept if the new rating's
                    // list has it. Otherwise it becomes the first value if positive, or null. With
                    // choices [80,160] a current 120 becomes 80; a null current maps to -1 and
                    // never matches.
                    ratBox = Combo(ratings.Select(x => (N(x, "#,0.#"), x)), cur, v => Apply(row, x =>
                    {
                        var insts = TpLineTools.Instants(series, v, _inst);
                        x.Feeder = TpLineTools.MakeFeeder(x.Feeder, series, v, x.Feeder.Curve,
                            insts.Contains(x.Feeder.InstantaneousA ?? -1) ? x.Feeder.InstantaneousA
                            : insts.FirstOrDefault() is var iv && iv > 0 ? iv : null);
                    }));
                    // A modular series offers its trip curves, split on '/' and trimmed, so
                    // "B/C/D" gives B, C and D. Changing the curve clears the instantaneous value.
                    if (series.Modular)
                    {
                        // модульный автомат: выбирается характеристика срабатывания
                        var curves = series.Curves.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();
                        instBox = curves.Count > 0
                            ? Combo(curves.Select(c => ("x " + c, c)), r.Feeder.Curve,
                                v => Apply(row, x => x.Feeder = TpLineTools.MakeFeeder(x.Feeder, series,
                                     x.Feeder.NominalA.GetValueOrDefault(), v, null)))
                            : new TextBlock { Text = "—", Foreground = Muted, VerticalAlignment = VerticalAlignment.Center };
                    }
                    else
                    {
                        // МО: список — из справочника по серии и номиналу
                        var insts = TpLineTools.Instants(series, cur, _inst);
                        // A non-modular series lists the instantaneous values for the current
                        // rating; with none it shows the stored value or "нет" as text.
                        instBox = insts.Count > 0
                            ? Combo(insts.Select(v => (N(v, "#,0.#"), (double?)v)), r.Feeder.InstantaneousA,
                                v => Apply(row, x => x.Feeder = TpLineTools.MakeFeeder(x.Feeder, series,
                                     x.Feeder.NominalA.GetValueOrDefault(), "", v)))
                            : new TextBlock { Text = r.Feeder.InstantaneousA.HasValue ? N(r.Feeder.InstantaneousA.Value, "#,0.#") : "нет",
                                Foreground = Muted, VerticalAlignment = VerticalAlignment.Center,
                                TextWrapping = TextWrapping.Wrap,
                                ToolTip = "Групп МО не задано на этот ряд номиналов; выберите иной номинал аппарата — появится свой список" };
                    }
                }
                else
                {
                    // With no matching series the rating and trip fields are display-only.
                    ratBox = new TextBlock { Text = r.Feeder.NominalA.HasValue ? N(r.Feeder.NominalA.Value, "#,0.#") : "—",
                        Foreground = Text, VerticalAlignment = VerticalAlignment.Center };
                    instBox = new TextBlock { Text = r.Feeder.Curve.Length > 0 ? "x " + r.Feeder.Curve
                            : r.Feeder.InstantaneousA.HasValue ? N(r.Feeder.InstantaneousA.Value, "#,0.#") : "—",
                        Foreground = Text, VerticalAlignment = VerticalAlignment.Center };
                }
                // Shows and toggles the row's Locked flag directly.
                var vstav = new CheckBox
                {
                    IsChecked = r.Locked,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    ToolTip = "Вставка (3.43.0): линии, которые негде шлейфом завести на вставку телефонного " +
                              "шкафа — без вставки, но ПРОВЕРЯЕТСЯ на несгораемость и допустимый нагрев. §7.1.79 ПУЭ: " +
                              "сечение проводника со стороны источника питания, подключённого к аппарату защиты, — " +
                              "не менее 0,75 номинального тока этого аппарата (Iдоп ≥ 0,75·Iн — то же, что на вставке). " +
                              "Параметры вставки (ложная툴) задаёт оператор, заводское шунтирование вставок — отдельная настройка. " +
                              "Линия › без вставки для вставки ложного шкафа."
                };
                // Toggling only flips Locked and rebuilds; unlike Apply it does not call the
                // evaluate delegate.
                vstav.Checked += (_, _) => { if (!_building) { row.Locked = true; Build(); } };
                vstav.Unchecked += (_, _) => { if (!_building) { row.Locked = false; Build(); } };
                var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 2, 6, 2) };
                // Status priority is not-in-calculation, then failures, then warning, then pass.
                // Only the first failure is shown, and the full list goes to the tooltip.
                string tip;
                if (!r.InCalc)
                {
                    stack.Children.Add(new TextBlock { Text = "Не в расчете", Foreground = Muted, TextWrapping = TextWrapping.Wrap });
                    tip = "";
                }
                else if (r.Fails.Count > 0)
                {
                    // The bad and warn counters include only rows that are not excluded and are in
                    // the calculation.
                    bad++;
                    stack.Children.Add(new TextBlock { Text = "✗ " + r.Fails[0], Foreground = _red,
                        TextWrapping = TextWrapping.Wrap, MaxHeight = 48 });
                    tip = "Не проходит: " + string.Join("; ", r.Fails.Select(f => "• " + f));
                }
                else if (r.Warn.Length > 0)
                {
                    warn++;
                    stack.Children.Add(new TextBlock { Text = r.Warn, Foreground = _yellow,
                        TextWrapping = TextWrapping.Wrap, MaxHeight = 48 });
                    tip = r.Warn;
                }
                else
                {
                    stack.Children.Add(new TextBlock { Text = "✓ проходит" + (r.PairName.Length > 0 ? " · пара " + r.PairName : ""), Foreground = Text, TextWrapping = TextWrapping.Wrap });
                    tip = "";
                }
                // Unchecked items are appended to the tooltip whatever the status branch was.
                if (r.Open.Count > 0) tip = tip + (tip.Length > 0 ? "\n" : "")
                    + "Не проверено: " + string.Join("; ", r.Open.Select(o => "• " + o));
                // For changed rows the tooltip lists the surveyed mark, section, parallel count
                // and breaker.
                if (r.Changed) tip = tip + (tip.Length > 0 ? "\n" : "")
                    + $"По осмотру было: {r.OrigMark}, {r.OrigCores}×{r.OrigSection}" + (r.OrigParallel > 1 ? $" ||{r.OrigParallel}" : "")
                    + ", " + BreakerText(r.OrigFeeder);
                if (tip.Length > 0) stack.ToolTip = tip;
                // ∆U turns red only when it exceeds Limit by more than 1e-9, and a missing value
                // or limit never turns it red.
                var du = new TextBlock { Text = r.DeltaU == null ? "—" : N(r.DeltaU.Value, "0.##"),
                    Foreground = r.DeltaU != null && r.Limit != null && r.DeltaU.Value > r.Limit.Value + 1e-9 ? _red : Text,
                    VerticalAlignment = VerticalAlignment.Center };
                // The current is red when it exceeds AllowA plus a 1e-9 tolerance. The shown value
                // is floored after adding that tolerance, so 31.9999999999 shows 32 and 32.7 shows
                // 32.
                var allow = r.AllowA != null && r.CurrentA > r.AllowA.Value + 1e-9;
                var al = new TextBlock { Text = r.AllowA == null ? "—" : N(Math.Floor(r.AllowA.Value + 1e-9), "#,0"),
                    Foreground = allow ? _red : Text, VerticalAlignment = VerticalAlignment.Center };
                // A failed short-circuit check shows red, and an open one yellow when it has not
                // failed.
                var kz = new TextBlock { Text = r.KzText + (r.Ik1 == null ? "" : " · Ik1 " + N(r.Ik1.Value, "#,0") + " А"),
                    Foreground = r.KzFail ? _red : r.KzOpen ? _yellow : Text,
                    VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, FontSize = 11.5 };
                cells = new List<object>{ chk, r.Name, r.To, r.CurrentA > 0 ? N(r.CurrentA, "0.#") : "—",
                    mark, secBox, parBox, brk, ratBox, instBox, al, du, kz, vstav, stack };
            }
            // Rows changed by the survey comparison or by the lock flag get the highlight
            // background.
            var rowBg = r.Changed || r.LockChanged ? _changed : null;
            var rowCtl = Row(cells, false, rowBg);
            // The preview event tunnels, so a click inside any combo or checkbox of the row also
            // records its key. The border highlight appears only on the next Build, because it is
            // set here at build time.
            rowCtl.PreviewMouseLeftButtonDown += (_, _) => _current = r.Key;
            if (r.Key == _current) rowCtl.BorderBrush = Text;
            _table.Children.Add(rowCtl);
        }
        // Totals are recomputed on each Build and cover all rows, excluded ones included in the
        // line count.
        _count.Text = $"Линий {_rows.Count}; изменилось {changedN}, не проходят {bad}, предупреждений {warn}.";
        _building = false;
    }

    private BreakerInfo FindSeries(FeederData f) => TpLineTools.SeriesOf(f, _breakers);

    /// <summary>Автомат для линии при выборе серии: номинал прежний, если он есть в ряду серии,
    /// иначе ближайший не меньше тока линии; характеристика — прежняя, если серия её знает.</summary>
    private FeederData FeederFor(TpLineRow r, BreakerInfo series)
    {
        // Rating choice: keep the current nominal if the series offers it, else take the first
        // rating not below CurrentA, else the last. With ratings [16,25,32] and a nominal of 20, a
        // CurrentA of 22 gives 25. A CurrentA of 40 yields 0 from FirstOrDefault, which fails t >
        // 0, so it gives 32. An empty list gives 0.
        var ratings = TpLineTools.Ratings(series, _std);
        // номинал: сначала текущий автомат линии, иначе первый не меньше длительного тока
        var target = r.Feeder.NominalA.HasValue && ratings.Contains(r.Feeder.NominalA.Value) ? r.Feeder.NominalA.Value
            : ratings.FirstOrDefault(x => x >= r.CurrentA - 1e-9) is var t && t > 0 ? t
            : ratings.LastOrDefault();
        var curves = series.Curves.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();
        // The curve is kept if the series lists it, else "Автомат" if listed, else the series'
        // first curve, else empty.
        var curve = curves.Contains(r.Feeder.Curve) ? r.Feeder.Curve
            : curves.Contains("Автомат") ? "Автомат" : curves.FirstOrDefault() ?? "";
        // Takes the first instantaneous value for the chosen rating, or null when there are none.
        var inst = TpLineTools.Instants(series, target, _inst);
        return TpLineTools.MakeFeeder(r.Feeder, series, target, curve,
            inst.Count > 0 ? inst[0] : null);
    }

    /// <summary>
    /// A breaker with an empty apparatus type shows as "—", and the nominal is appended only when
    /// known.
    /// </summary>
    private static string BreakerText(FeederData f) => f.ApparatusType.Length == 0 ? "—"
        : f.ApparatusType + (f.NominalA.HasValue ? " " + App.Num(f.NominalA.Value, "#,0.#") + " А" : "");

    private void CheckAll(object s, RoutedEventArgs e)
    {
        // Excluded rows are never ticked; the keys of any other rows are added.
        foreach (var r in _rows.Where(r => r.Skip.Length == 0)) _checked.Add(r.Key);
        Build();
    }

    private void ClearAll(object s, RoutedEventArgs e)
    {
        // Clearing affects only the tick set; row data and locks are untouched.
        _checked.Clear();
        Build();
    }

    private void PickBreakers(object s, RoutedEventArgs e)
    {
        // Only ticked, non-excluded rows are passed to the pick delegate, and the table is rebuilt
        // after it returns.
        var rows = _rows.Where(r => _checked.Contains(r.Key) && r.Skip.Length == 0).ToList();
        if (rows.Count == 0)
        {
            Status.Text = "Отмечите линии, для которых подбирать автомат";
            return;
        }
        Cursor = System.Windows.Input.Cursors.Wait;
        try
        {
            Status.Text = _pick(rows); Build();
        }
        finally { Cursor = null; }
    }

    private void ShowOnDrawing(object s, RoutedEventArgs e)
    {
        // A row must have been clicked first, since _current starts empty.
        if (_current.Length == 0)
        {
            Status.Text = "Щелкните по строке (или по полю) линии, затем «Показать на чертеже»";
            return;
        }
        // Closes with false, like the Close button. The caller tells the two apart by whether
        // ShowKey is set.
        ShowKey = _current;
        DialogResult = false;
    }

    private void ApplyChanges(object s, RoutedEventArgs e)
    {
        // Rows whose only change is the lock still count as changes to apply.
        var changed = _rows.Where(r => r.Changed || r.LockChanged).ToList();
        if (changed.Count == 0)
        {
            Status.Text = "Изменений нет — применять нечего";
            return;
        }
        // Only rows with Changed set and failing checks need confirmation; declining leaves the
        // window open.
        var failed = changed.Where(r => r.Changed && r.Fails.Count > 0).ToList();
        if (failed.Count > 0)
        {
            var list = string.Join("; ", failed.Select(r => "• " + r.Name + ": " + r.Fails[0]));
            if (MessageBox.Show(this, $"Изменённые линии ({failed.Count}) не проходят проверку: {list}. Применить всё равно?",
                    "Рассчитать все линии ТП", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        }
        // Setting DialogResult true closes the dialog; the caller then reads the mutated rows and
        // CheckedKeys.
        DialogResult = true;
    }
}
