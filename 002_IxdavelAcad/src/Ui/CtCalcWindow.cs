/*
 * Builds a WPF window with an input form on the left and a grouped check report on the right,
 * backed by a CtCalcReference loaded from the application root. Every edit to a text box or combo
 * box leads to Recalc, which reads the form through Input, runs CtCalculator.Check and rebuilds
 * the summary and report panels. The _filling flag mutes that chain while code fills fields
 * itself. Refresh picks a primary rating and a rated burden from the reference and writes them
 * back into the form. The calling command gets its results through Capture, Report, DrawRequested
 * and the ExcelRequested callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ixdavel.Core;
using Ixdavel.Core.Scheme;
using static App.Text.StringTable;

namespace Ixdavel.Acad.Ui;

public sealed class CtCalcWindow : Window
{
    // Two hidden texts that StringTable does not hold (the core's own table has entries of these
    // names, out of reach here): they read as a missing entry does, the empty string.
    private static string NX() => string.Empty;
    private static string acp() => string.Empty;

    /// <summary>
    /// Shared by Fmt for every number shown and by Number for every number read, so displayed and
    /// typed values use one separator convention.
    /// </summary>
    static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(GetString340());

    /// <summary>
    /// Loaded once in the constructor. When Loaded is false, construction stops before Reset, and
    /// Recalc refuses to run.
    /// </summary>
    readonly CtCalcReference _rf;
    /// <summary>
    /// _form holds section headings (TextBlock) and rows (Grid with caption first, input second) in
    /// display order. Report walks these children, so both that order and the two-child row layout
    /// matter.
    /// </summary>
    readonly StackPanel _report = new(), _form = new();
    readonly TextBlock _summary = new() { FontSize = 15, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new(0, 0, 0, 8) };
    readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap, FontSize = 11.5, VerticalAlignment = VerticalAlignment.Center };
    readonly Brush _text, _muted, _ok, _warn, _err, _border;
    /// <summary>
    /// Rows returned by Row that only make sense when HighVoltage is true. UpdateVisibility
    /// collapses or shows them, and Report skips the collapsed ones.
    /// </summary>
    readonly List<FrameworkElement> _highVoltageOnly = new();
    /// <summary>
    /// _filling is set while code writes fields, so the change events this triggers neither recalc
    /// nor rerun Meter. _keepStatus lets the status text from Refresh survive the recalcs it
    /// triggers, until the dispatcher goes idle.
    /// </summary>
    bool _filling, _keepStatus;
    /// <summary>
    /// Last successful check, null until a Recalc succeeds. Draw, Excel and Copy do nothing while
    /// it is null. A throwing Check leaves the previous value in place.
    /// </summary>
    CtCalcResult? _result;

    /// <summary>
    /// state, when given, is a dictionary produced by Capture. It is applied after the defaults, so
    /// any id missing from it keeps its Reset value.
    /// </summary>
    public CtCalcWindow(Dictionary<string, string>? state = null)
    {
        Title = cot(); Width = 1240; Height = 800; MinWidth = 980; MinHeight = 560;
        WindowStartupLocation = WindowStartupLocation.CenterScreen; ShowInTaskbar = false;

        // Every later brush and style lookup by key resolves through this merged dictionary, so it
        // must be added first.
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new(Text765(), UriKind.Relative) });
        var background = (Brush)Resources[Text767()];
        _text = (Brush)Resources[Text768()]; _muted = (Brush)Resources[Text772()];
        _border = (Brush)Resources[Text838()];
        _ok = (Brush)Resources[Text995()]; _warn = (Brush)Resources[Text825()]; _err = (Brush)Resources[Text780()];
        Background = background;
        FontFamily = new(Text769()); FontSize = 12.5; Foreground = _text;

        _rf = CtCalcReference.Load(Path.Combine(App.RootDir, GetString190()));
        // Runs right after the reference loads, because it fills combo box items and hint texts
        // from _rf and wires every change handler before any value is set.
        Form();

        // Two rows: the form in a fixed 500-wide column, a 14-wide gap, and the report filling the
        // rest. The button bar spans all three columns in the auto-sized bottom row.
        var grid = new Grid { Margin = new(14) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new(500) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new(14) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        grid.Children.Add(new ScrollViewer { Content = _form, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new(0, 0, 8, 0) });

        var right = new DockPanel();
        DockPanel.SetDock(_summary, Dock.Top); right.Children.Add(_summary);
        right.Children.Add(new ScrollViewer { Content = _report, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, Padding = new(0, 0, 8, 0) });
        Grid.SetColumn(right, 2);
        grid.Children.Add(right);

        var bottom = new DockPanel { Margin = new(0, 12, 0, 0) };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };

        // Adds each button to the bar in call order, so the buttons appear left to right as
        // listed. It returns the button for extra settings such as IsCancel.
        Button AddButton(string text, string style, string hint, Action click)
        {
            var button = new Button { Content = text, Height = 28, Padding = new(14, 0, 14, 0), Margin = new(8, 0, 0, 0), Style = (Style)Resources[style], ToolTip = hint };
            button.Click += (_, _) => click();
            buttons.Children.Add(button);
            return button;
        }

        AddButton(coU(), Text771(), cou(), () => Refresh());
        AddButton(coV(), Text770(), cov(), () => Draw());
        AddButton(coW(), Text770(), cow(), () => Excel());
        AddButton(coX(), Text770(), cox(), () => Copy());
        AddButton(dS(), Text770(), coY(), () => Close()).IsCancel = true;
        DockPanel.SetDock(buttons, Dock.Right); bottom.Children.Add(buttons);
        _status.Foreground = _muted;
        bottom.Children.Add(_status);
        Grid.SetRow(bottom, 1); Grid.SetColumnSpan(bottom, 3);
        grid.Children.Add(bottom);

        Content = grid;
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };

        // Without reference data, the summary shows the error and construction ends here: no
        // defaults, no restore and no calculation. _result therefore stays null.
        if (!_rf.Loaded)
        {
            _summary.Text = coy();
            _summary.Foreground = _err;
            return;
        }
        // Order matters: Reset writes defaults with events muted, Restore overwrites them from
        // saved state, and a single Recalc then runs on the final values.
        Reset();
        if (state != null) Restore(state);
        Recalc();
    }

    /// <summary>
    /// _primary, _rated and _section are editable, so values outside the listed items can be typed.
    /// Capture and Restore keep their text, while the other combo boxes are stored by index.
    /// </summary>
    readonly ComboBox _voltage = new(), _peakCase = new(), _primary = new() { IsEditable = true }, _secondary = new(),
        _ctClass = new(), _rated = new() { IsEditable = true }, _thermalTime = new(), _meter = new(),
        _meterClass = new(), _meterNominal = new(), _section = new() { IsEditable = true }, _scheme = new();
    readonly TextBox _normal = new(), _repair = new(), _min = new(), _ik = new(), _trip = new(),
        _lower = new(), _thermal = new(), _dynamic = new(), _meterMax = new(), _meterVa = new(),
        _length = new(), _contact = new(), _extra = new();

    /// <summary>Поля формы с их идентификаторами — для сохранения формы между сеансами,
    /// без второго списка, который со временем расходится.</summary>
    IEnumerable<(string Id, System.Windows.Controls.Control Control)> Fields() =>
    [
        (coZ(), _voltage), (coz(), _normal), (cPA(), _repair), (cPa(), _min), (cPB(), _ik), (cPb(), _peakCase),
        (cPC(), _trip), (cPc(), _primary), (cPD(), _secondary), (cPd(), _ctClass), (cPE(), _rated), (cPe(), _lower),
        (cPF(), _thermal), (cPf(), _thermalTime), (cPG(), _dynamic), (cIA(), _meter), (cPg(), _meterClass),
        (cPH(), _meterNominal), (cPh(), _meterMax), (cPI(), _meterVa), (cPi(), _length), (Text849(), _section),
        (lI(), _scheme), (NX(), _contact), (GetString10778(), _extra)
    ];

    /// <summary>Возвращает введённые значения по идентификаторам полей — чтобы команда, вызвавшая окно, сохранила их между запусками инструмента.</summary>
    public Dictionary<string, string> Capture() => Fields().ToDictionary(f => f.Id, f => f.Control switch
    {
        TextBox t => t.Text,
        ComboBox { IsEditable: true } e => e.Text,
        ComboBox r => r.SelectedIndex.ToString(CultureInfo.InvariantCulture),
        _ => ""
    });

    /// <summary>Заполняет форму значениями, сохранёнными Capture.</summary>
    void Restore(Dictionary<string, string> state)
    {
        // Events are muted while filling, so no per-field Recalc runs. Meter is not rerun either,
        // so the restored meter max and VA texts stay as saved rather than being rederived from
        // the meter.
        _filling = true;
        foreach (var (id, control) in Fields())
        {
            // An id absent from state is skipped, leaving that field's Reset value.
            if (!state.TryGetValue(id, out var value)) continue;
            switch (control)
            {
                case TextBox t: t.Text = value; break;
                case ComboBox { IsEditable: true } e: e.Text = value; break;
                // A saved index at or beyond the current item count is ignored and the default
                // stays. For example, index 5 is ignored when the reference now lists only three
                // wire schemes.
                case ComboBox r when int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)
                    && i < r.Items.Count: r.SelectedIndex = i; break;
            }
        }
        _filling = false;
        // Called directly because a restored voltage index equal to the current one raises no
        // SelectionChanged.
        UpdateVisibility();
    }

    /// <summary>Отчёт для выгрузки: исходные данные по разделам формы, строки проверки и примечания.</summary>
    public CtCalcReport Report()
    {
        // Read fresh from the form rather than from _result, so the subtitle matches the current
        // field text.
        var inp = Input();
        var report = new CtCalcReport
        {
            Lines = _result?.Lines.ToList() ?? new(),
            Verdict = _summary.Text
        };
        // Any Fail gives Fail; otherwise any Warn or Info gives Warn; otherwise Pass. With no
        // result the list is empty, so the state is Pass.
        report.VerdictState = report.Lines.Any(l => l.State == CtCheckState.Fail) ? CtCheckState.Fail
            : report.Lines.Any(l => l.State is CtCheckState.Warn or CtCheckState.Info) ? CtCheckState.Warn
            : CtCheckState.Pass;
        report.Subtitle = $"{cPJ()}{Fmt(inp.PrimaryA)}{Text775()}{Fmt(inp.SecondaryA)}{cPj()}{inp.CtClass}{cPK()}" +
                          $"{Fmt(inp.RatedBurdenVa)}{cPk()}{Fmt(inp.VoltageKv)}{BRo()}";

        // A heading TextBlock sets the section name for every row after it, until the next
        // heading.
        var section = GetString30();
        foreach (var child in _form.Children)
        {
            if (child is TextBlock head) { section = head.Text; continue; }
            // Skips collapsed high-voltage rows. Children[0] and Children[1] rely on Row adding
            // the caption before the input.
            if (child is not Grid row || row.Visibility != Visibility.Visible || row.Children.Count < 2) continue;
            if (row.Children[0] is not TextBlock caption) continue;
            var value = row.Children[1] switch
            {
                TextBox box => box.Text.Trim(),
                ComboBox combo when combo.IsEditable => combo.Text.Trim(),
                ComboBox combo => combo.SelectedItem as string ?? GetString30(),
                _ => GetString30()
            };
            // Fields left empty are not listed in the report.
            if (value.Length > 0) report.Inputs.Add((section, caption.Text, value));
        }

        // Added only above 1 kV, when a short-circuit current is given but the trip time is empty,
        // zero or not a number.
        if (inp.VoltageKv > 1 && inp.ShortCircuitKa != null && inp.TripTimeSec == null)
            report.Notes.Add(cPL() + Fmt(_rf.TripTimeDefaultSec) + cPl() + _rf.TripTimeDefaultNote);
        if (inp.ContactOhm > 0) report.Notes.Add(_rf.ContactNote);
        // Added whenever the lower burden field is empty, negative or not a number, since Number
        // gives null in each case.
        if (inp.PassportLowerBurdenVa == null) report.Notes.Add(_rf.BurdenLowerNote);
        return report;
    }

    void Form()
    {
        // Three sections of rows. Hint texts combine fixed strings with source notes from _rf, and
        // the rows pushed to _highVoltageOnly are hidden at voltage index 0.
        Section(Ss());
        Row(cPM(), _voltage, cPm());
        Row(cPN(), _normal, cPn() + _rf.PrimarySource + Oj());
        Row(cPO(), _repair, cPo() + _rf.MaxWorkingSource + cPP());
        Row(cPp(), _min, cPQ());
        _highVoltageOnly.Add(Row(cPq(), _ik, cPR()));
        _highVoltageOnly.Add(Row(cPr(), _peakCase, cPS() + _rf.PeakSource + Oj()));
        _highVoltageOnly.Add(Row(cPs(), _trip, _rf.TripTimeSource + cPT() + Fmt(_rf.TripTimeDefaultSec) + cPt()));

        Section(cPU());
        Row(cPu(), _primary, cPV());
        Row(cPv(), _secondary, cPW());
        Row(cPw(), _ctClass, _rf.ClassRuleSource + GetString203());
        Row(cPX(), _rated, _rf.RatedBurdensNote + GetString63() + _rf.RatedBurdensSource + GetString203());
        Row(cPx(), _lower, _rf.BurdenLowerNote + cPY() + Fmt(_rf.BurdenLowerPercent) + cPy());
        _highVoltageOnly.Add(Row(cPZ(), _thermal, cPz()));
        _highVoltageOnly.Add(Row(cpA(), _thermalTime, cpa()));
        _highVoltageOnly.Add(Row(cpB(), _dynamic, cPz()));

        Section(cpb());
        Row(cpC(), _meter, cpc());
        Row(cpD(), _meterClass, cpd());
        Row(cpE(), _meterNominal, cpe());
        Row(cpF(), _meterMax, cpf());
        Row(cpG(), _meterVa, cpg());
        Row(cpH(), _length, cph());
        Row(cpI(), _section, _rf.MinSectionSource + GetString203());
        Row(cpi(), _scheme, cpJ());
        Row(cpj(), _contact, _rf.ContactNote);
        Row(cpK(), _extra, cpk());

        // Item order must match Input and HighVoltage: index 1 maps to 6 kV, index 2 to 10 kV, any
        // other index to 0.4 kV, and any index above 0 counts as high voltage.
        foreach (var s in new[] { cpL(), aCD(), ayK() }) _voltage.Items.Add(s + BRo());
        foreach (var c in _rf.PeakCases) _peakCase.Items.Add(c.Title);
        // Ratings are listed in ascending order and formatted with Fmt, so typed and listed values
        // share one format.
        foreach (var a in _rf.MaxWorkingA.Keys.OrderBy(a => a)) _primary.Items.Add(Fmt(a));
        // Both combo boxes get the same two items. Input parses the selected text and falls back
        // to 5 when it is not a number.
        foreach (var a in new[] { aCa(), GetString13() }) { _secondary.Items.Add(a); _meterNominal.Items.Add(a); }
        foreach (var r in _rf.SecondaryRules) _ctClass.Items.Add(r.CtClass);
        foreach (var b in _rf.RatedBurdensVa) _rated.Items.Add(Fmt(b));
        foreach (var t in new[] { GetString13(), TC() }) _thermalTime.Items.Add(t);
        foreach (var m in _rf.Meters) _meter.Items.Add(m.Type);
        // This extra item comes after all reference meters, so its index equals Meters.Count.
        // Meter then leaves the max current and VA fields for manual entry.
        _meter.Items.Add(cpl());
        foreach (var c in _rf.MeterClasses) _meterClass.Items.Add(c.Class);
        foreach (var s in new[] { cpM(), aby(), aCD() }) _section.Items.Add(s);
        foreach (var w in _rf.WireSchemes) _scheme.Items.Add(w.Title);

        // Plain text boxes recalc on every keystroke.
        foreach (var box in new[] { _normal, _repair, _min, _ik, _trip, _lower, _thermal,
                     _dynamic, _meterMax, _meterVa, _length, _contact, _extra })
            box.TextChanged += (_, _) => Recalc();
        foreach (var combo in new[] { _voltage, _peakCase, _secondary, _ctClass, _thermalTime, _meterClass, _scheme })
            combo.SelectionChanged += (_, _) => Recalc();
        // Deferring Recalc on selection lets Input read Text after the combo box has taken over
        // the chosen item. Typing is caught through the inner TextBox's TextChanged event instead.
        foreach (var combo in new[] { _primary, _rated, _section })
        {
            combo.SelectionChanged += (_, _) => Dispatcher.BeginInvoke(Recalc);
            combo.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler((_, _) => Recalc()));
        }
        // _voltage has a second handler, so one change both recalcs and shows or hides the
        // high-voltage rows.
        _voltage.SelectionChanged += (_, _) => UpdateVisibility();
        // The meter fields are rederived first, then recalculated. The text writes inside Meter
        // are muted by _filling, so only this explicit Recalc runs.
        _meter.SelectionChanged += (_, _) => { Meter(); Recalc(); };
        _meterNominal.SelectionChanged += (_, _) => { Meter(); Recalc(); };
    }

    /// <summary>
    /// Every heading except the first gets a 12 top margin, separating it from the rows above.
    /// </summary>
    void Section(string title) => _form.Children.Add(new TextBlock
    {
        Text = title, Style = (Style)Resources[cpm()],
        Margin = new(0, _form.Children.Count == 0 ? 0 : 12, 0, 6)
    });

    /// <summary>
    /// Returns the row grid so callers can register it as high-voltage only. The hint sits on the
    /// whole row, so hovering the caption shows it too.
    /// </summary>
    FrameworkElement Row(string caption, System.Windows.Controls.Control input, string hint)
    {
        var grid = new Grid { Margin = new(0, 0, 0, 5), ToolTip = hint };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new(215) });
        grid.Children.Add(new TextBlock
        {
            Text = caption, Foreground = _text, VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap, Margin = new(0, 0, 8, 0)
        });
        input.Height = 26;
        Grid.SetColumn(input, 1);
        grid.Children.Add(input);
        // Keeps the hint open for 30 seconds.
        ToolTipService.SetShowDuration(grid, 30000);
        _form.Children.Add(grid);
        return grid;
    }

    /// <summary>Поля, нужные только на высоком напряжении, прячутся, а не удаляются из формы.</summary>
    bool HighVoltage => _voltage.SelectedIndex > 0;

    void UpdateVisibility()
    {
        foreach (var element in _highVoltageOnly)
            element.Visibility = HighVoltage ? Visibility.Visible : Visibility.Collapsed;
    }

    void Meter()
    {
        // Skipped while filling, with no selection, or for the manual item after the reference
        // meters.
        if (_filling || _meter.SelectedIndex < 0 || _meter.SelectedIndex >= _rf.Meters.Count) return;
        var meter = _rf.Meters[_meter.SelectedIndex];
        // Max current is nominal times MaxFactor. For example, nominal 5 with MaxFactor 2 gives
        // 10. A nominal that is not a number counts as 5.
        var nominal = Number(_meterNominal.SelectedItem as string) ?? 5;
        _filling = true;
        _meterMax.Text = Fmt(nominal * meter.MaxFactor);
        _meterVa.Text = Fmt(meter.CurrentCircuitVa, baZ());
        _filling = false;
    }

    void Reset()
    {
        _filling = true;
        // Voltage index 2 maps to 10 kV in Input, so the defaults start with the high-voltage rows
        // shown. Class combo boxes are selected by item text, and if that item is absent nothing
        // is selected.
        _voltage.SelectedIndex = 2; _normal.Text = cpN(); _repair.Text = cpn(); _min.Text = GetString30(); _ik.Text = cpO();
        _peakCase.SelectedIndex = 0; _trip.Text = GetString30();
        _primary.Text = cpo(); _secondary.SelectedIndex = 0; _ctClass.SelectedItem = BjS();
        _rated.Text = ayK(); _lower.Text = GetString30();
        _thermal.Text = cpP(); _thermalTime.SelectedIndex = 0; _dynamic.Text = acp();
        _meter.SelectedIndex = 0; _meterClass.SelectedItem = BjS(); _meterNominal.SelectedIndex = 0;
        _length.Text = TC(); _section.Text = cpM(); _scheme.SelectedIndex = 0;
        _contact.Text = Fmt(_rf.ContactOhmUpTo3); _extra.Text = GetString30();
        _filling = false;
        // Run after _filling is cleared so the meter fields derive from the default meter. Its
        // Recalc is still muted by Meter's own flag.
        Meter();
        UpdateVisibility();
    }

    /// <summary>
    /// At most three decimals with trailing zeros dropped, using Ru's separator. For example,
    /// 1.23456 prints as 1.235 and 10 prints as 10.
    /// </summary>
    static string Fmt(double value, string format = "0.###") => value.ToString(format, Ru);

    /// <summary>
    /// Returns null for empty, unparseable or negative text, so each caller chooses its own
    /// fallback with ??. Dots are turned into commas before parsing with Ru.
    /// </summary>
    static double? Number(string? s)
    {
        s = (s ?? GetString30()).Trim().Replace(GetString53(), GetString30()).Replace('.', ',');
        return s.Length > 0 && double.TryParse(s, NumberStyles.Float, Ru, out var d) && d >= 0 ? d : null;
    }

    CtCalcInput Input()
    {
        // A selection that is missing or out of range gives null. That leads to Kud and TaSec of 0
        // and a wire length factor of 2 below.
        var peak = _peakCase.SelectedIndex is >= 0 and var i && i < _rf.PeakCases.Count ? _rf.PeakCases[i] : null;
        var wire = _scheme.SelectedIndex is >= 0 and var j && j < _rf.WireSchemes.Count ? _rf.WireSchemes[j] : null;
        // Repair load, minimum load and trip time count as not given (null) when zero, negative or
        // unparseable. Other numeric fields fall back to 0, or to 5 for currents and 1 for thermal
        // time.
        return new CtCalcInput
        {
            VoltageKv = _voltage.SelectedIndex switch { 1 => 6, 2 => 10, _ => 0.4 },
            PrimaryA = Number(_primary.Text) ?? 0,
            SecondaryA = Number(_secondary.SelectedItem as string) ?? 5,
            CtClass = _ctClass.SelectedItem as string ?? GetString30(),
            RatedBurdenVa = Number(_rated.Text) ?? 0,
            PassportLowerBurdenVa = Number(_lower.Text),
            LoadNormalA = Number(_normal.Text) ?? 0,
            LoadRepairA = (Number(_repair.Text) is { } r && r > 0) ? r : null,
            LoadMinA = (Number(_min.Text) is { } m && m > 0) ? m : null,
            MeterClass = _meterClass.SelectedItem as string ?? GetString30(),
            MeterNominalA = Number(_meterNominal.SelectedItem as string) ?? 5,
            MeterMaxA = Number(_meterMax.Text) ?? 0,
            MeterCurrentCircuitVa = Number(_meterVa.Text) ?? 0,
            WireLengthM = Number(_length.Text) ?? 0,
            WireSectionMm2 = Number(_section.Text) ?? 0,
            WireLengthFactor = wire?.LengthFactor ?? 2,
            ContactOhm = Number(_contact.Text) ?? 0,
            ExtraBurdenVa = Number(_extra.Text) ?? 0,
            ShortCircuitKa = Number(_ik.Text),
            ThermalKa = Number(_thermal.Text),
            DynamicKa = Number(_dynamic.Text),
            TripTimeSec = (Number(_trip.Text) is { } t && t > 0) ? t : null,
            ThermalTimeSec = Number(_thermalTime.SelectedItem as string) ?? 1,
            Kud = peak?.Kud ?? 0,
            TaSec = peak?.TaSec ?? 0
        };
    }

    void Recalc()
    {
        // Also called by every change handler, so this guard is what keeps filling and unloaded
        // reference data from running the calculator.
        if (_filling || !_rf.Loaded) return;
        // On an exception, the error is logged and shown in the summary. The report panel keeps
        // the previous lines and _result is unchanged.
        try { _result = CtCalculator.Check(Input(), _rf); }
        catch (Exception ex) { ErrorLog.Note(ex, cpp(), cpQ()); _summary.Text = cpq() + ex.Message; _summary.Foreground = _err; return; }

        // The status line is cleared on each recalc unless Refresh asked to keep it.
        if (!_keepStatus) _status.Text = GetString30();
        _report.Children.Clear();
        var fails = _result.Lines.Count(l => l.State == CtCheckState.Fail);
        var notes = _result.Lines.Count(l => l.State == CtCheckState.Warn);
        var manual = _result.Lines.Count(l => l.State == CtCheckState.Info);
        // Info lines count together with Warn. For example, 2 fails, 1 warn and 1 info give the
        // fail text with 2, followed by the note text with 2.
        _summary.Text = fails > 0 ? $"{cpS()}{fails}" + (notes + manual > 0 ? $"{cps()}{notes + manual}" : GetString30())
            : notes + manual > 0 ? $"{cpr()}{notes + manual}"
            : cpR();
        _summary.Foreground = fails > 0 ? _err : notes + manual > 0 ? _warn : _ok;

        // One bordered card per group, with groups in order of their first line in Lines.
        foreach (var group in _result.Lines.GroupBy(l => l.Group))
        {
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock { Text = group.Key, Style = (Style)Resources[cpm()], Margin = new(0, 0, 0, 6) });
            foreach (var line in group) stack.Children.Add(Line(line));
            _report.Children.Add(new Border { Style = (Style)Resources[cpT()], Padding = new(12, 10, 12, 6), Margin = new(0, 0, 0, 8), Child = stack });
        }
    }

    /// <summary>
    /// Public and static so both the report panel and Copy use the same wording. Unknown states get
    /// bjM.
    /// </summary>
    public static string StateText(CtCheckState s) => s switch
    {
        CtCheckState.Pass => cpt(),
        CtCheckState.Fail => cpU(),
        CtCheckState.Warn => CIy(),
        CtCheckState.Info => aMW(),
        _ => bjM()
    };

    /// <summary>
    /// Info shares the warn colour, matching the summary, which counts Info with Warn.
    /// </summary>
    Brush State(CtCheckState s) => s switch
    {
        CtCheckState.Pass => _ok,
        CtCheckState.Fail => _err,
        CtCheckState.Warn or CtCheckState.Info => _warn,
        _ => _muted
    };

    /// <summary>
    /// A coloured dot, then title, value and state on one line. Requirement and source lines are
    /// added only when non-empty.
    /// </summary>
    UIElement Line(CtCheckLine l)
    {
        var grid = new Grid { Margin = new(0, 0, 0, 8) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new(18) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());

        grid.Children.Add(new System.Windows.Shapes.Ellipse
        {
            Width = 9, Height = 9, Fill = State(l.State), VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left, Margin = new(0, 5, 0, 0), ToolTip = StateText(l.State)
        });

        var text = new StackPanel();
        var head = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = _text };
        head.Inlines.Add(new Run(l.Title + mV()) { FontWeight = FontWeights.SemiBold });
        head.Inlines.Add(new Run(l.Value));
        head.Inlines.Add(new Run(cpu() + StateText(l.State)) { Foreground = State(l.State) });
        text.Children.Add(head);
        if (l.Requirement.Length > 0)
            text.Children.Add(new TextBlock { Text = cpV() + l.Requirement, TextWrapping = TextWrapping.Wrap, Foreground = _text, Opacity = 0.85, Margin = new(0, 1, 0, 0) });
        if (l.Source.Length > 0)
            text.Children.Add(new TextBlock { Text = l.Source, TextWrapping = TextWrapping.Wrap, Foreground = _muted, FontSize = 11, Margin = new(0, 1, 0, 0) });

        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        return grid;
    }

    /// <summary>Запрошено построение: окно закрыто, дальнейшее выполняет вызвавшая команда.</summary>
    public bool DrawRequested { get; private set; }

    /// <summary>
    /// Set by the caller. Excel passes it a freshly built Report while the window stays open, and
    /// nothing happens when it is null.
    /// </summary>
    public Action<CtCalcReport>? ExcelRequested;

    void Draw()
    {
        // Only sets the flag and closes; the caller checks DrawRequested once the window has
        // closed.
        if (_result == null) return;
        DrawRequested = true;
        Close();
    }

    void Excel()
    {
        if (_result != null) ExcelRequested?.Invoke(Report());
    }

    void Copy()
    {
        // Writes the same grouping as the report panel as plain text. A clipboard failure is
        // logged and shown in the status line instead of being thrown.
        if (_result == null) return;
        var text = new System.Text.StringBuilder();
        text.AppendLine(aoV());
        var inp = Input();
        text.AppendLine($"{cPJ()}{Fmt(inp.PrimaryA)}{Text775()}{Fmt(inp.SecondaryA)}{cPj()}{inp.CtClass}{cPK()}{Fmt(inp.RatedBurdenVa)}{cPk()}{Fmt(inp.VoltageKv)}{cQa()}{inp.MeterClass}{GetString223()}{Fmt(inp.MeterNominalA)}{Text710()}{Fmt(inp.MeterMaxA)}{cQB()}");
        foreach (var group in _result.Lines.GroupBy(l => l.Group))
        {
            text.AppendLine().AppendLine(group.Key);
            foreach (var l in group)
            {
                text.AppendLine($"{mu()}{l.Title}{mV()}{l.Value}{mW()}{StateText(l.State)}{GetString203()}");
                if (l.Requirement.Length > 0) text.AppendLine(cQb() + l.Requirement + GetString203());
                if (l.Source.Length > 0) text.AppendLine(BYE() + l.Source + GetString203());
            }
        }
        try { Clipboard.SetText(text.ToString()); _status.Text = cQC(); _status.Foreground = _muted; }
        catch (Exception ex) { ErrorLog.Note(ex, cQc(), cpQ()); _status.Text = cQD() + ex.Message; _status.Foreground = _warn; }
    }

    void Refresh()
    {
        var inpRef = Input();
        // Nothing can be chosen without a positive normal load, so Refresh stops with a status
        // message.
        if (inpRef.LoadNormalA <= 0) { _status.Text = cpv(); _status.Foreground = _warn; return; }

        var hints = new List<string>();
        // The larger candidate wins. For example, if NearestNominal gives 200 and
        // NearestByMaxWorking gives 300 for the repair load, primary is 300 and the hint names the
        // repair load.
        var nominal = _rf.NearestNominal(inpRef.LoadNormalA);
        var repairNominal = inpRef.LoadRepairA is {} lr ? _rf.NearestByMaxWorking(lr) : 0;
        var primary = Math.Max(nominal, repairNominal);
        if (primary <= 0) { _status.Text = cpW(); _status.Foreground = _warn; return; }

        // Written with events muted, so no recalc runs yet. Input is read again below so that inp
        // carries the new primary.
        _filling = true;
        _primary.Text = Fmt(primary);
        _filling = false;
        hints.Add(repairNominal > nominal
            ? $"{Fmt(primary)}{Text775()}{Fmt(inpRef.SecondaryA)}{cpX()}{Fmt(inpRef.LoadRepairA.GetValueOrDefault())}{cpx()}{Fmt(nominal)}{aZy()}"
            : $"{Fmt(primary)}{Text775()}{Fmt(inpRef.SecondaryA)}{cpw()}{Fmt(inpRef.LoadNormalA)}{vF()}");

        var inp = Input();
        double? rated = null;
        // Tries each rated burden in ascending order. The last one whose computed burden lies
        // within the lower and upper limits (1e-9 tolerance) is kept, so the largest fitting value
        // is chosen.
        foreach (var burden in _rf.RatedBurdensVa.OrderBy(b => b))
        {
            inp.RatedBurdenVa = burden;
            var result = CtCalculator.Check(inp, _rf);
            if (result.BurdenVa >= result.BurdenLowerVa - 1e-9 && result.BurdenVa <= result.BurdenUpperVa + 1e-9) rated = burden;
        }
        if (rated is { } r)
        {
            _filling = true;
            _rated.Text = Fmt(r);
            _filling = false;
            hints.Add(cpY() + Fmt(r) + cpy());
        }
        else hints.Add(cpZ());

        // Recalcs posted by the editable combo boxes run before ContextIdle, so they also leave
        // the status below untouched. The flag clears once the dispatcher is idle.
        _keepStatus = true;
        Dispatcher.BeginInvoke((Action)(() => _keepStatus = false), DispatcherPriority.ContextIdle);

        Recalc();
        // Set after Recalc, so the final status lists every hint: the chosen primary and the
        // burden result.
        _status.Text = cpz() + string.Join(Fc(), hints) + cQA();
        _status.Foreground = _muted;
    }
}
