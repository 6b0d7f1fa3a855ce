/*
 * Modal dialogs for the cable-line tools: one asks for a new parallel route, one sets plan and
 * section print scales, one shows a searchable table of line sections, and one edits a crossing.
 * The LineRow record feeds the table. Each dialog builds its rows in the constructor with
 * KlWindowBase helpers and passes Finish a validation callback. The callback either writes a
 * message to Status and returns false, or copies the checked input into public properties (or, for
 * crossings, into the passed record) and returns true. LinesWindow wires its own buttons instead,
 * and CrossingWindow uses a _loading flag so that changes it makes to its own controls do not
 * trigger its handlers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad.Ui;

/// <summary>Новая параллельная трасса.</summary>
public sealed class ParallelWindow : KlWindowBase
{
    /// <summary>
    /// Editable, so any distance can be typed; the list only offers presets.
    /// </summary>
    readonly ComboBox _dist = new() { Height = 24, IsEditable = true };
    readonly ComboBox _count = new() { Height = 24 };
    /// <summary>
    /// DistanceM and Count keep these defaults until the Create callback succeeds.
    /// </summary>
    public double DistanceM { get; private set; } = 0.5;
    public int Count { get; private set; } = 1;

    public ParallelWindow(string lineName, KlNorms n) : base($"Параллельная трасса · {lineName}", 860, 230, 150)
    {
        Body.Children.Add(Hint($"Новая трасса начнётся с точки {lineName}, правая сторона по ходу. Все готовые кабели и колодцы текущей работы становятся её фоном."));
        // Distinct compares the formatted strings, so a norm that formats to "0.5" or two equal
        // norms appear only once.
        _dist.ItemsSource = new[] { "0.5", App.Num(n.BetweenParallelTrenchesM), App.Num(n.ReserveBetweenTrenchesM) }.Distinct().ToArray();
        _dist.Text = App.Num(n.BetweenParallelTrenchesM);
        // Each Choice pairs the display text with the integer value 1 to 6.
        _count.ItemsSource = Enumerable.Range(1, 6).Select(b => new Choice(b.ToString(CultureInfo.InvariantCulture), b)).ToArray();
        _count.SelectedIndex = 0;
        Row("Расстояние до соседней, м", _dist, $"По умолчанию {App.Num(n.BetweenParallelTrenchesM)} — {n.Document}; {App.Num(n.ReserveBetweenTrenchesM)} — {n.ReserveSource}.");
        Row("Сколько трасс построить сразу", _count, $"До {n.MaxCablesInTrench} кабелей в каждую.");
        Finish("Создать", () =>
        {
            // If the text does not parse or is out of range, the dialog stays open with a message:
            // "0.04" is rejected, "0.05" and "50" are accepted.
            if (!Number(_dist.Text, out var d) || d is < 0.05 or > 50) { Status.Text = "Расстояние — от 0.05 до 50 м."; return false; }
            DistanceM = d;
            var c = Value<int>(_count);
            // A non-positive value from the combo falls back to one route.
            Count = c > 0 ? c : 1;
            return true;
        });
    }
}

/// <summary>Масштаб печати и размещения вида.</summary>
public sealed class SectionWindow : KlWindowBase
{
    readonly TextBox _plan;
    readonly ComboBox _scale;
    readonly CheckBox _notes;
    /// <summary>
    /// The properties are seeded from the constructor arguments, so callers read the incoming
    /// scales back if validation never succeeds.
    /// </summary>
    public int PlanScale { get; private set; }
    public int SectionScale { get; private set; }
    public bool Notes { get; private set; }

    public SectionWindow(string title, int scale, int sectionScale, string slopeText) : base(title, 620, 230, 150)
    {
        PlanScale = scale;
        SectionScale = sectionScale;
        Notes = true;
        _plan = new TextBox { Text = scale.ToString(CultureInfo.InvariantCulture), Height = 24 };
        Row("Масштаб плана 1:", _plan, "");
        _scale = new ComboBox { Height = 24, ItemsSource = new[] { 10, 20, 25, 50 }.Select(s => new Choice("1:" + s, s)).ToArray() };
        Select(_scale, sectionScale);
        Row("Масштаб разреза", _scale, "");
        _notes = new CheckBox { IsChecked = true };
        Row("Примечания", _notes, "");
        // The slope hint is added only when there is text to show.
        if (slopeText.Length > 0) UI.Add(Hint(slopeText));
        Finish("Построить", Go);
    }

    bool Go()
    {
        // NumberStyles.None rejects signs, decimals, separators and inner spaces, and Trim removes
        // the outer whitespace it would also reject. "1 000" and "5" fail, "500" passes.
        if (!int.TryParse(_plan.Text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var p) || p is < 10 or > 10000)
        { Status.Text = "Масштаб плана — от 10 до 10000."; return false; }
        PlanScale = p;
        var s = Value<int>(_scale);
        // Falls back to 1:20 when the combo gives no positive value.
        SectionScale = s > 0 ? s : 20;
        // IsChecked is nullable; comparing with true treats the indeterminate state as unchecked.
        Notes = _notes.IsChecked == true;
        return true;
    }
}

/// <summary>Строка обзорной таблицы: укомплектованная трасса между колодцами.</summary>
public sealed class LineRow
{
    /// <summary>
    /// Key is stored in each list item's Tag and returned through PickedKey.
    /// </summary>
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string From { get; set; } = "";
    public string To { get; set; } = "";
    public double LengthM { get; set; }
    public string Cable { get; set; } = "";
    public string Trenches { get; set; } = "";
    public string Calc { get; set; } = "";
}

/// <summary>Обзорная таблица всех участков сети с поиском.</summary>
public sealed class LinesWindow : KlWindowBase
{
    readonly ListBox _list = new();
    readonly TextBox _filter = new();

    public string PickedKey { get; private set; } = "";
    public bool OpenCard { get; private set; }
    /// <summary>
    /// Kept as passed; Fill filters it again on every change of the search text.
    /// </summary>
    readonly System.Collections.Generic.List<LineRow> _rows;

    public LinesWindow(System.Collections.Generic.List<LineRow> rows) : base("Таблица участков", 980, 230, 190)
    {
        _rows = rows;
        // The count and total length cover all rows, not just those matching the filter.
        Body.Children.Add(Hint($"{rows.Count} участков, {App.Num(rows.Sum(r => r.LengthM))} м траншеи. Порядок указан как посчитанное; можно выбрать участок или открыть его свойства."));
        var filter = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new System.Windows.Thickness(0, 4, 0, 0) };
        filter.Children.Add(new TextBlock { Text = "Поиск:", Foreground = Text,
            VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(0, 0, 8, 0) });
        filter.Children.Add(_filter);
        Body.Children.Add(filter);
        // The header reuses GridRow with captions in the text fields; LengthM is ignored because
        // header mode prints the length caption instead.
        Body.Children.Add(GridRow(new LineRow { Name = "№", From = "Откуда", To = "Куда", Cable = "Кабель", Trenches = "Траншеи", Calc = "Укомплектовка" }, true));
        _list.Background = Bg;
        _list.BorderBrush = Muted;
        _list.Foreground = Text;
        Body.Children.Add(_list);
        Fill();
        _filter.TextChanged += (_, _) => Fill();
        // Double-click behaves like "Открыть карточку": Go(true) is the same call that button
        // uses.
        _list.MouseDoubleClick += (_, _) => { if (Go(true)) DialogResult = true; };
        // Content is replaced below by a Border around Body, so Status and this window's own
        // buttons make up the whole layout.
        Grid.Margin = new System.Windows.Thickness(0);
        Status.Text = "";

        var buttons = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new System.Windows.Thickness(0, 10, 0, 0)
        };
        var open = Button("Открыть карточку", true);
        var select = Button("Выбрать", false);
        var cancel = Button("Закрыть", false);
        // Enter triggers "Открыть карточку"; the IsCancel button closes the dialog with a false
        // result without calling Go.
        open.IsDefault = true;
        cancel.IsCancel = true;
        open.Click += (_, _) => { if (Go(true)) DialogResult = true; };
        select.Click += (_, _) => { if (Go(false)) DialogResult = true; };
        buttons.Children.Add(open);
        buttons.Children.Add(select);
        buttons.Children.Add(cancel);
        Body.Children.Add(Status);
        Body.Children.Add(buttons);
        var root = new System.Windows.Controls.Border { Padding = new System.Windows.Thickness(16), Background = Bg };
        root.Child = Body;
        Content = root;
    }

    System.Windows.FrameworkElement GridRow(LineRow r, bool header = false)
    {
        // The header's left margin of 6 matches the left padding of the list items set in Fill, so
        // the columns line up.
        var g = new Grid { Margin = new System.Windows.Thickness(header ? 6 : 0, header ? 8 : 0, 0, 0) };
        // Seven widths for the seven texts in t; the loop indexes t by the length of w, so both
        // arrays must change together.
        double[] w = { 70, 190, 220, 160, 70, 110, 110 };
        // An empty end point is shown as "Яма-узел".
        string[] t = { r.Name, r.From.Length > 0 ? r.From : "Яма-узел", r.To.Length > 0 ? r.To : "Яма-узел", r.Cable,
                       header ? "Длина, м" : App.Num(r.LengthM), r.Trenches, r.Calc };
        for (var k = 0; k < w.Length; k++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(w[k]) });
            var tb = new TextBlock
            {
                Text = t[k],
                Foreground = header ? Muted : Text,
                FontSize = header ? 11 : 12.5,
                // Длинные значения (например «экскаватором под кровлей») не раздвигают таблицу,
                // а сокращаются многоточием; полная формулировка — во всплывающей подсказке.
                TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
                Margin = new System.Windows.Thickness(0, 0, 8, 0),
                ToolTip = header ? null : t[k]
            };
            Grid.SetColumn(tb, k);
            g.Children.Add(tb);
        }
        return g;
    }

    void Fill()
    {
        // An empty or all-whitespace query lists every row.
        var q = _filter.Text.Trim();
        _list.Items.Clear();
        foreach (var r in _rows)
        {
            // Fields are joined with spaces and searched case-insensitively, so a query can span
            // two fields, such as the end of Name and the start of From. Calc and the length are
            // not searched.
            if (q.Length > 0 && !(r.Name + " " + r.From + " " + r.To + " " + r.Cable + " " + r.Trenches)
                    .Contains(q, StringComparison.OrdinalIgnoreCase)) continue;
            _list.Items.Add(new ListBoxItem
            {
                Content = GridRow(r),
                Tag = r.Key,
                Padding = new System.Windows.Thickness(6, 3, 0, 3)
            });
        }
        // Preselects the first match so Enter opens it straight away; with no matches nothing is
        // selected and Go asks for a choice.
        if (_list.Items.Count > 0) _list.SelectedIndex = 0;
    }

    bool Go(bool open)
    {
        // The pattern fails both when nothing is selected and when the Tag is not a string.
        if ((_list.SelectedItem as ListBoxItem)?.Tag is not string key) { Status.Text = "Выберите участок."; return false; }
        PickedKey = key;
        OpenCard = open;
        return true;
    }

    /// <summary>
    /// The style is looked up by key in this window's Resources.
    /// </summary>
    System.Windows.Controls.Button Button(string c, bool primary)
    {
        var b = new System.Windows.Controls.Button
        {
            Content = c,
            Height = 28,
            Padding = new System.Windows.Thickness(16, 0, 16, 0),
            Margin = new System.Windows.Thickness(8, 0, 0, 0),
            Style = (System.Windows.Style)Resources[primary ? "Primary" : "Secondary"]
        };
        return b;
    }
}

/// <summary>Добавление пересечения: каталог подбирает норму и конструкцию под выбранный объект.</summary>
public sealed class CrossingWindow : KlWindowBase
{
    readonly CrossingRecord _r;
    readonly CrossingCatalog _cc;
    readonly ComboBox _kind, _variant, _pipe;
    readonly TextBox _title, _width, _note, _reserve;
    readonly CheckBox _inPipe, _reserveOn;
    readonly int _reserveByRule;
    readonly TextBlock _info, _widthHint;
    /// <summary>
    /// _loading is set while the code fills controls, so handlers ignore those changes;
    /// _titleEdited records that the user typed a title.
    /// </summary>
    bool _loading, _titleEdited;
    /// <summary>
    /// When set, filling variants without a key to keep preselects the first variant that goes in a
    /// pipe.
    /// </summary>
    readonly bool _pipeFirst;

    /// <summary>
    /// Crossing <paramref name="r"/> of the lines <paramref name="names"/>: object kind and variant
    /// from the catalogue, title, pipe with its reserve (by the pipes' rule for
    /// <paramref name="cables"/> cables), width and note. The record is written only on OK.
    /// </summary>
    public CrossingWindow(CrossingRecord r, CrossingCatalog cc, PipeCatalog? pipes, string names, bool pipeFirst, int cables)
        : base("Пересечение · " + names, 860, 230, 300)
    {
        _r = r;
        _cc = cc;
        _pipeFirst = pipeFirst;
        // Without a pipe catalogue the rule gives no reserve.
        _reserveByRule = pipes?.ReserveFor(cables) ?? 0;
        _loading = true;
        // Null when the record's variant key is not in the catalogue, such as a new crossing.
        var current = cc.Find(r.VariantKey);
        _kind = new ComboBox { Height = 24, ItemsSource = cc.Kinds.Select(k => new Choice(k, k)).ToArray() };
        Select(_kind, current?.TableName);
        Row("Объект", _kind, "");
        _variant = new ComboBox { Height = 24 };
        Row("Вариант", _variant, "");
        _title = new TextBox { Height = 24, Text = r.Title };
        _title.TextChanged += (_, _) => { if (!_loading) _titleEdited = true; };
        Row("Подпись", _title, "");
        _inPipe = new CheckBox { IsChecked = r.Pipe };
        Row("В трубе", _inPipe, "");
        _pipe = new ComboBox { Height = 24, ItemsSource = (pipes?.Pipes ?? new System.Collections.Generic.List<PipeInfo>()).Select(p => new Choice(p.Key, p.Key)).ToArray() };
        Select(_pipe, r.PipeKey);
        Row("Труба", _pipe, "");
        _reserveOn = new CheckBox { IsChecked = r.Reserve > 0 };
        Row("Запас труб", _reserveOn, _reserveByRule > 0 ? "по правилу: " + _reserveByRule : "");
        // Shows the saved reserve, otherwise the rule with a minimum of 1: Reserve 0 and rule 3
        // show "3", and rule 0 shows "1".
        _reserve = new TextBox { Height = 24, Text = (r.Reserve > 0 ? r.Reserve : Math.Max(1, _reserveByRule)).ToString(CultureInfo.InvariantCulture) };
        Row("Резервных труб", _reserve, "1…20");
        _widthHint = new TextBlock();
        // A zero or negative width shows an empty box.
        _width = new TextBox { Height = 24, Text = r.WidthM > 0 ? FormatOrDefault(r.WidthM) : "" };
        Row("Ширина, м", _width, "");
        _note = new TextBox { Height = 24, Text = r.Note };
        Row("Примечание", _note, "");
        _info = Para("");
        UI.Add(_widthHint);
        UI.Add(_info);
        // Runs while _loading is still true, so the combo selection does not trigger UpdateInfo
        // early.
        FillVariants(current?.Key);
        _loading = false;
        // Defaults from the variant are applied only when no saved variant was found, so an
        // existing record keeps its Pipe flag.
        UpdateInfo(current == null);
        // A new object kind drops the previous variant and reapplies that variant's defaults.
        _kind.SelectionChanged += (_, _) => { if (_loading) return; FillVariants(null); UpdateInfo(true); };
        _variant.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            UpdateInfo(true);
            // An untouched title follows the chosen variant.
            if (!_titleEdited && Variant is { } v) { _loading = true; _title.Text = v.Title; _loading = false; }
        };
        _inPipe.Click += (_, _) => UpdateInfo(false);
        _reserveOn.Click += (_, _) => UpdateInfo(false);
        _width.TextChanged += (_, _) => { if (!_loading) UpdateInfo(false); };
        Finish("Сохранить", Go);
    }

    /// <summary>
    /// Resolves the selected key through the catalogue; null when nothing is selected.
    /// </summary>
    CrossingVariant? Variant => _cc.Find(Value<string>(_variant) ?? "");

    void FillVariants(string? keep)
    {
        // Saves and restores the flag instead of clearing it, so a call made during construction
        // leaves _loading true.
        var was = _loading;
        _loading = true;
        var kind = Value<string>(_kind) ?? "";
        var list = _cc.Variants.Where(b => b.TableName == kind).ToList();
        _variant.ItemsSource = list.Select(b => new Choice(b.Title + " · " + Tidy(b.Label), b.Key)).ToArray();
        if (keep == null && _pipeFirst)
        {
            var piped = list.FirstOrDefault(b => b.Pipe);
            if (piped != null) keep = piped.Key;
        }
        Select(_variant, keep);
        _loading = was;
    }

    /// <summary>
    /// For labels like "Пункт N → text", keeps the part from the space after the arrow on, then
    /// cuts it to 70 characters plus an ellipsis.
    /// </summary>
    static string Tidy(string label)
    {
        var arrow = label.IndexOf(" → ", StringComparison.Ordinal);
        var part = label.StartsWith("Пункт ", StringComparison.Ordinal) && arrow > 0 ? label[(arrow + 2)..] : label;
        return part.Length <= 70 ? part : part[..70] + "…";
    }

    void UpdateInfo(bool fillDefaults)
    {
        var v = Variant;
        if (v == null) { _info.Text = ""; return; }
        // Only a fresh variant choice resets the pipe checkbox; clicks and width edits keep what
        // the user set.
        if (fillDefaults) _inPipe.IsChecked = v.Pipe;
        _widthHint.Text = v.WidthLabel.Length > 0 ? v.WidthLabel : "ваш размер, м";
        // The width only matters for variants laid in a pipe.
        _width.IsEnabled = v.Pipe;
        // Pipe type and reserve need "В трубе"; the reserve count also needs "Запас труб".
        _pipe.IsEnabled = _reserveOn.IsEnabled = _inPipe.IsChecked == true;
        _reserve.IsEnabled = _inPipe.IsChecked == true && _reserveOn.IsChecked == true;
        // Same shortening as Tidy, without the length limit.
        var pointName = v.Label.StartsWith("Пункт ", StringComparison.Ordinal) && v.Label.IndexOf(" → ", StringComparison.Ordinal) is var i && i > 0
            ? v.Label[(i + 2)..] : v.Label;
        var lines = new System.Collections.Generic.List<string>
        {
            $"{_cc.DocText(v)}: {pointName.TrimEnd('.')}."
        };
        if (v.VerticalMm.HasValue)
            lines.Add($"2. Глубина: не менее {App.Num(v.VerticalMm.Value)} мм {(v.Position.Length > 1 ? "до " + v.Position : "")}.");
        if (v.Protection.Length > 0)
            lines.Add((v.Doc.Length > 0 ? "3. Защита: " : "Защита: ") + v.Protection + ".");
        if (v.Norm.Length > 0) lines.Add(v.Norm + ".");
        if (_inPipe.IsChecked == true)
        {
            // The pipe line depends on the variant and the width: a non-pipe variant gets a fixed
            // note; a valid width gets the computed length; otherwise the rule is shown with the
            // length for zero width.
            if (!v.Pipe) lines.Add("В трубе: исполнение ленты — по отдельной формулировке.");
            else if (Number(_width.Text, out var wv) && wv >= 0) lines.Add($"В трубе: не менее {App.Num(v.PipeLengthM(wv))} м ({v.PipeLengthRule}).");
            else lines.Add($"В трубе: {v.PipeLengthRule}; для {App.Num(v.PipeLengthM(0))} м при указании размера сверху.");
        }
        // Long notes are cut to 260 characters so the info block stays compact.
        if (v.Note.Length > 0) lines.Add(v.Note.Length > 260 ? v.Note[..260] + "…" : v.Note);
        _info.Text = string.Join("\n", lines);
    }

    bool Go()
    {
        var v = Variant;
        if (v == null) { Status.Text = "Выберите объект пересечения."; return false; }
        var pipe = _inPipe.IsChecked == true;
        var width = 0.0;
        // The width is read only for a piped pipe variant that has a width label and non-empty
        // text; otherwise it is saved as 0.
        if (pipe && v.Pipe && v.WidthLabel.Length > 0 && _width.Text.Trim().Length > 0)
        {
            if (!Number(_width.Text, out width) || width < 0 || width > 500)
            { Status.Text = "«" + v.WidthLabel + "» — число в метрах от 0 до 500."; return false; }
        }
        if (_title.Text.Trim().Length == 0) { Status.Text = "Подпись для титульного листа не может быть пустой."; return false; }
        var reserve = 0.0;
        var reserveOn = pipe && _reserveOn.IsChecked == true;
        if (reserveOn)
        {
            // Needs a whole number within 1e-9: "2.5" and "21" are rejected, "3" and "3.0" are
            // accepted.
            if (!Number(_reserve.Text, out reserve) || reserve < 1 || reserve > 20 ||
                    Math.Abs(reserve - Math.Round(reserve)) > 1e-9)
            { Status.Text = "Запас труб — целое число от 1 до 20."; return false; }
        }
        // Reserve is written only when the crossing is in a pipe; otherwise the record's value is
        // left unchanged.
        if (pipe) _r.Reserve = reserveOn ? (int)Math.Round(reserve) : 0;
        _r.VariantKey = v.Key;
        _r.Title = _title.Text.Trim();
        _r.WidthM = width;
        _r.Pipe = pipe;
        // The pipe key is cleared when the crossing is not in a pipe.
        _r.PipeKey = pipe ? Value<string>(_pipe) ?? "" : "";
        _r.Note = _note.Text.Trim();
        return true;
    }
}
