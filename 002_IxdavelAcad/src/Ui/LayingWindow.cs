using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Form for the laying of a cable line: the kind of laying, bundling, the pipe, a closed
/// passage with its pits, the way the cable is put in and the trench settings.
/// </summary>
public sealed class LayingWindow : KlWindowBase
{
    private readonly ComboBox _kind;
    private readonly ComboBox _mode;
    private readonly ComboBox _pipe;    // which pipe sits along the line; only for a pipe laying
    private readonly TextBox _count;
    private readonly ComboBox _method;  // how a closed passage is made; only in a closed passage
    private readonly TextBox _depth;    // the passage depth, m; empty means the project default
    private readonly TextBox _reserve;  // the spare pipe count, a whole number from 0 to 20
    private readonly TextBox[] _pitA;   // the first pit, metres: length, width, depth
    private readonly TextBox[] _pitB;   // the second pit, metres
    private readonly ComboBox _transport;   // how the cable is put into the pipe; one kind only
    private readonly CheckBox _street;      // the line runs along the carriageway; soil kinds only
    private readonly TextBox _manualA;      // the trench width picked by hand, empty - not set
    private readonly TextBox _floorC;       // the floor temperature of the pipe trench, empty = soil
    private readonly double _groundC;       // the soil temperature
    private readonly PipeCatalog _pipes;
    private readonly int _cablesLine;       // the project's cables per line
    private readonly int _cablesBundle;     // the project's cables per bundle
    private bool _reserveEdited;    // the user has typed a passage, leave it alone
    private bool _settingReserve;   // this window is filling the reserve field itself
    private bool? _pipesClosed;     // the filling last shown

    /// <summary>The pipe the line runs in; empty for an open laying.</summary>
    public string Pipe { get; private set; } = StringTable.GetString30();
    public string Kind { get; private set; } = StringTable.GetString30();
    public int BundleCount { get; private set; }
    public bool SingleLayer { get; private set; }
    /// <summary>How a closed passage is made; null is not closed.</summary>
    public ClosedCrossing? ClosedData { get; private set; }
    /// <summary>The spare pipe count; -1 is not given.</summary>
    public int Reserve { get; private set; } = -1;
    /// <summary>The way the cable is put into the pipe; empty for the other kinds.</summary>
    public string Transport { get; private set; } = StringTable.GetString30();
    /// <summary>True when the line runs along a carriageway.</summary>
    public bool Street { get; private set; }
    /// <summary>The piped trench width picked by hand; 0 is not set.</summary>
    public double ManualA { get; private set; }
    /// <summary>The pipe trench floor temperature, C; null is not set or equal to the soil's.</summary>
    public double? FloorC { get; private set; }

    /// <summary>
    /// The laying of one stretch (fromM–toM) of a line, or of several lines at once when
    /// <paramref name="several"/> is set; <paramref name="kind"/> is the laying shown first.
    /// </summary>
    public LayingWindow(string caption, double fromM, double toM, Ampacity1kV? ampacity, PipeCatalog? pipes,
        string kind, string bundleText, int cablesLine, int cablesBundle, bool several)
        : base(caption, 860, 230, 190)
    {
        _pipes = pipes;
        _groundC = ampacity?.GroundC ?? 15;
        _cablesLine = cablesLine;
        _cablesBundle = cablesBundle;
        UI.Add(Para(FormatOrDefault(fromM) + " – " + FormatOrDefault(toM) + " м" + (several ? "" : ", " + FormatOrDefault(toM - fromM) + " м")));
        if (bundleText.Length > 0) UI.Add(Hint(bundleText));
        _kind = new ComboBox { Height = 24, ItemsSource = LayingKinds.All.Select(k => new Choice(LayingKinds.Title(k), k)).ToArray() };
        Select(_kind, LayingKinds.Normalize(kind));
        Row("Прокладка:", _kind);
        _count = new TextBox { Height = 24, Text = Math.Max(1, cablesBundle).ToString(System.Globalization.CultureInfo.InvariantCulture) };
        Row("Кабелей в пучке:", _count);
        _mode = new ComboBox { Height = 24, ItemsSource = new[] { new Choice("пучком", false), new Choice("в один слой", true) } };
        Select(_mode, false);
        Row("Укладка:", _mode);
        _pipe = new ComboBox { Height = 24 };
        Row("Труба:", _pipe);
        _reserve = new TextBox { Height = 24 };
        _reserve.TextChanged += OnReserveTextChanged;
        Row("Резервных труб:", _reserve);
        _method = new ComboBox { Height = 24, ItemsSource = new[] { new Choice(ClosedMethods.Full(ClosedMethods.Gnb), ClosedMethods.Gnb), new Choice(ClosedMethods.Full(ClosedMethods.Prokol), ClosedMethods.Prokol) } };
        Select(_method, ClosedMethods.Gnb);
        Row("Способ перехода:", _method);
        _depth = new TextBox { Height = 24 };
        Row("Глубина перехода, м:", _depth);
        _pitA = new[] { new TextBox { Width = 60, Height = 24 }, new TextBox { Width = 60, Height = 24 }, new TextBox { Width = 60, Height = 24 } };
        _pitB = new[] { new TextBox { Width = 60, Height = 24 }, new TextBox { Width = 60, Height = 24 }, new TextBox { Width = 60, Height = 24 } };
        Row(StringTable.dcz(), BuildPitRow(_pitA));
        Row(StringTable.dDA(), BuildPitRow(_pitB));
        _transport = new ComboBox { Height = 24 };
        Row("Затягивание кабеля:", _transport);
        _street = new CheckBox();
        Row("Вдоль проезжей части:", _street);
        _manualA = new TextBox { Height = 24 };
        Row("Ширина траншеи, мм:", _manualA);
        _floorC = new TextBox { Height = 24 };
        Row("Температура пола, °C:", _floorC, FormatOrDefault(_groundC));
        UpdateKind();
        _kind.SelectionChanged += OnKindChanged;
        Finish(StringTable.OkText(), TryApply);
    }

    /// <summary>Fills the pipe list for a closed passage or an open laying: first the default pipe under an empty value, then every catalogue pipe. Nothing is done when that filling is already shown.</summary>
    private void FillPipes(bool closed)
    {
        // The field fill is rebuilt only when the passage state flips, so a repeated kind change
        // keeps the user's pick and the list is not reset.
        if (_pipesClosed == closed) return;
        _pipesClosed = closed;
        // Read before ItemsSource is replaced, so the same pipe can be selected again in the new
        // list.
        string current = Value<string>(_pipe) ?? StringTable.GetString30();
        // The project default first, then each catalogue pipe with its inner diameter.
        _pipe.ItemsSource = new[] { new Choice(StringTable.bxu() + (_pipes?.Default(1, closed)?.Key ?? StringTable.Text878()) +
                                               StringTable.dcW(), StringTable.GetString30()) }
            .Concat((_pipes?.Pipes ?? new List<PipeInfo>()).Select(p =>
                new Choice(p.Key + StringTable.dLa() + App.Num(p.InnerMm, StringTable.eW()) + StringTable.tM(), p.Key))).ToArray();
        Select(_pipe, current);
        // A pipe missing from the new list falls back to the first row, the project default, whose
        // value is empty.
        if (_pipe.SelectedIndex < 0) _pipe.SelectedIndex = 0;
    }

    /// <summary>Enables the fields that the selected kind of laying uses.</summary>
    private void UpdateKind()
    {
        string kind = Value<string>(_kind) ?? StringTable.GetString30();
        bool cables = kind == StringTable.BfY();
        bool byHand = kind == StringTable.BfS();
        FillPipes(byHand);
        _count.IsEnabled = _mode.IsEnabled = cables;
        _pipe.IsEnabled = Ixdavel.Core.Kl.LayingKinds.InPipe(kind);
        _method.IsEnabled = _depth.IsEnabled = byHand;
        _reserve.IsEnabled = Ixdavel.Core.Kl.LayingKinds.InPipe(kind);
        _transport.IsEnabled = kind == StringTable.agV();
        _street.IsEnabled = Ixdavel.Core.Kl.LayingKinds.InEarth(kind);
        _manualA.IsEnabled = _floorC.IsEnabled = kind == StringTable.Le();
        // The passage default is filled in unless the surveyor typed a figure;
        // the pits are open only for a closed passage.
        if (!_reserveEdited)
        {
            // The flag stops the TextChanged handler from taking this write as the user's own
            // edit.
            _settingReserve = true;
            _reserve.Text = StringTable.GetString342();
            _settingReserve = false;
        }
        // Both pits' boxes are enabled together, three each, only for the closed passage kind.
        foreach (TextBox b in _pitA.Concat(_pitB))
            b.IsEnabled = byHand;
    }

    /// <summary>One pit's size, m. All boxes empty is no pit; otherwise all three must be positive numbers.</summary>
    private bool ReadPit(TextBox[] boxes, string which, out PitSize size)
    {
        size = new PitSize();
        // Blank or whitespace-only boxes everywhere count as no pit, and an all-zero size is
        // returned with success.
        if (boxes.All(b => b.Text.Trim().Length == 0)) return true;
        // The second and third boxes are parsed only if the earlier ones parsed, through
        // short-circuit evaluation.
        if (!Number(boxes[0].Text, out double length) || !Number(boxes[1].Text, out double width) ||
            !Number(boxes[2].Text, out double depth) || length <= 0 || width <= 0 || depth <= 0)
        {
            Status.Text = StringTable.dcw() + which + StringTable.dcX();
            return false;
        }

        size = new PitSize { LengthM = length, WidthM = width, DepthM = depth };
        return true;
    }

    private bool TryApply()
    {
        Kind = Value<string>(_kind) ?? StringTable.auu();
        // Any kind that is not a pipe laying clears the pipe, even if a pipe is still selected in
        // the hidden list.
        Pipe = Ixdavel.Core.Kl.LayingKinds.InPipe(Kind) ? Value<string>(_pipe) ?? StringTable.GetString30() : StringTable.GetString30();
        // Cleared first so that an apply that stops early never keeps a closed passage or reserve
        // from an earlier try.
        ClosedData = null;
        Reserve = -1;
        double reserve = 0;
        if (Ixdavel.Core.Kl.LayingKinds.InPipe(Kind))
        {
            // An empty reserve box is read as the default text; the value must be a whole number
            // from 0 to 20, with 1e-9 tolerance for parsing noise.
            if (!Number(_reserve.Text.Trim().Length == 0 ? StringTable.GetString342() : _reserve.Text, out reserve) ||
                reserve < 0 || reserve > 20 || Math.Abs(reserve - Math.Round(reserve)) > 1e-9)
            {
                Status.Text = StringTable.dcx();
                return false;
            }
        }

        // The reserve is published only for one kind; the closed passage carries its own copy in
        // ClosedData.
        if (Kind == StringTable.agV()) Reserve = (int)Math.Round(reserve);
        Transport = Kind == StringTable.agV() ? Value<string>(_transport) ?? StringTable.GetString30() : StringTable.GetString30();
        Street = Ixdavel.Core.Kl.LayingKinds.InEarth(Kind) && _street.IsChecked == true;

        ManualA = 0;
        if (Kind == StringTable.Le() && _manualA.Text.Trim().Length > 0)
        {
            if (!Number(_manualA.Text, out double mw) || mw <= 0 || mw > 5000)
            {
                Status.Text = StringTable.dcY();
                return false;
            }

            ManualA = mw;
        }

        FloorC = null;
        if (Kind == StringTable.Le() && _floorC.Text.Trim().Length > 0)
        {
            if (!Number(_floorC.Text, out double tw) || tw < -30 || tw > 60)
            {
                Status.Text = StringTable.dcy();
                return false;
            }

            // A floor temperature equal to the soil's is stored as null, so "same as soil" has
            // only one form.
            if (Math.Abs(tw - _groundC) > 1e-9) FloorC = tw;
        }

        if (Kind == StringTable.BfS())
        {
            double depth = 0;
            if (_depth.Text.Trim().Length > 0)
            {
                // An empty depth is left at 0, which the passage stores as null, the project
                // default.
                if (!Number(_depth.Text, out depth) || depth <= 0)
                {
                    Status.Text = StringTable.dcZ();
                    return false;
                }
            }

            // A wrong first pit stops before the second is read, so the status shows only the
            // first error.
            if (!ReadPit(_pitA, StringTable.dcz(), out PitSize a) || !ReadPit(_pitB, StringTable.dDA(), out PitSize b))
                return false;
            ClosedData = new ClosedCrossing
            {
                Method = Value<string>(_method) ?? StringTable.BlB(),
                DepthM = depth > 0 ? depth : null,
                Reserve = (int)Math.Round(reserve),
                PitStart = a,
                PitEnd = b,
            };
        }

        if (Kind == StringTable.BfY())
        {
            // A bundle count must be a whole number from 1 to 100; for example, 3.0 gives 3 and
            // 2.5 is refused.
            if (!Number(_count.Text, out double n) || n < 1 || n > 100 || Math.Abs(n - Math.Round(n)) > 1e-9)
            {
                Status.Text = StringTable.dDa();
                return false;
            }

            BundleCount = (int)Math.Round(n);
            SingleLayer = Value<bool>(_mode);
        }

        return true;
    }
    internal static StackPanel BuildPitRow(TextBox[] boxes)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (TextBox b in boxes) panel.Children.Add(b);
        return panel;
    }

    private void OnKindChanged(object s, SelectionChangedEventArgs e) => UpdateKind();

    private void OnReserveTextChanged(object s, TextChangedEventArgs e)
    {
        // Any change not made by this window marks the reserve as typed, so UpdateKind stops
        // overwriting it.
        if (!_settingReserve) _reserveEdited = true;
    }
}
