/*
 * Builds a WPF dialog that edits one TrenchSettings object, either as a catalogue trench type or
 * as custom width and depth. It shows a live estimate of soil volumes. The constructor fills the
 * combos from KlNorms and the current settings, then wires change handlers that call LoadTypes and
 * Update. Update works out dug, backfill and sand volumes from the dimensions, the slope chosen
 * through SlopeFor, and the object length. Apply, run from the footer, checks every input first
 * and only then writes the values back into the shared settings object, the Kept list, NameText
 * and LayOnAxis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad.Ui;

/// <summary>Траншея по нормам: тип и габариты выбираются из справочника.</summary>
public sealed class TrenchWindow : KlWindowBase
{
    /// <summary>
    /// Hides the base helper; the label becomes a tooltip only when it is non-empty, so calls with
    /// "" give a bare box.
    /// </summary>
    private static new TextBox Text(string label, string value) => new TextBox { Text = value, Height = 24, ToolTip = string.IsNullOrEmpty(label) ? null : label };
    /// <summary>
    /// Passes a Hint to Line only for a non-empty note, so rows without a note get no empty hint
    /// element.
    /// </summary>
    private new UIElement Row(string label, FrameworkElement box, string note = null) =>
        Line(label, box, string.IsNullOrEmpty(note) ? null : Hint(note));

    /// <summary>
    /// Settings object shared with the caller; only Apply writes to it, and only after all checks
    /// pass.
    /// </summary>
    private readonly TrenchSettings _t;
    private readonly KlNorms _n;
    private readonly TextBox _name, _clear, _cw, _ch;
    private readonly ComboBox _depth, _type, _prot, _slab, _soil, _slope, _tape, _sgroup;
    private readonly TextBox _slopeOwn;
    private readonly CheckBox _noSlope;
    public string? NameText { get; private set; }
    /// <summary>
    /// Slope used when the slope choice's value is empty; comes from the caller or, failing that,
    /// the active drawing's project settings.
    /// </summary>
    private readonly double? _objectSlope;
    private const string SlopeOwn = "own";
    /// <summary>
    /// Pairs each member's text with its checkbox; Apply copies the texts of checked boxes into
    /// Kept.
    /// </summary>
    private readonly List<(string T, CheckBox C)> _members;
    private readonly TextBlock _volumes;
    /// <summary>
    /// Object length in metres; zero or less means volumes are shown per 100 m.
    /// </summary>
    private readonly double _lengthM;
    private readonly bool _mustHaveType;
    /// <summary>
    /// While true, the change handlers skip LoadTypes and Update, so refilling the type list does
    /// not recompute halfway.
    /// </summary>
    private bool _loading;
    private readonly CheckBox _lay;
    public List<string> Kept { get; } = new();
    public bool LayOnAxis { get; private set; }
    private int Depth => Value<int>(_depth);  // 0 = без плана

    /// <summary>
    /// The trench of one object: its own title and note above the rows, its name in the name box.
    /// </summary>
    public TrenchWindow(TrenchSettings t, KlNorms n, string title, string note, string name, double lengthM,
        List<(string Text, string Layer, int Count)> members, bool mustHaveType)
        : this(t, n, members ?? new List<(string Text, string Layer, int Count)>(), lengthM, null, mustHaveType)
    {
        // Runs after the chained constructor has built every row, so the header text and the note
        // index can be adjusted here.
        Title = StringTable.TitlePrefix() + title;
        // The header is replaced only if the body's first child is a TextBlock; the note is then
        // inserted directly below it, at index 1.
        if (Body.Children.Count > 0 && Body.Children[0] is TextBlock head) head.Text = title;
        if (!string.IsNullOrEmpty(note)) Body.Children.Insert(1, Hint(note));
        _name.Text = name ?? "";
    }

    public TrenchWindow(TrenchSettings t, KlNorms n, List<(string Text, string Layer, int Count)> members, double lengthM, double? objectSlope, bool mustHaveType)
        : base(StringTable.dkB())
    {
        _t = t; _n = n; _lengthM = lengthM; _mustHaveType = mustHaveType;
        // A null objectSlope falls back to the project slope, which is itself null when no drawing
        // is open.
        _objectSlope = objectSlope ?? ProjectSlope();
        // Every member checkbox starts checked, so by default all members are kept.
        _members = members.Select(m => (m.Text, Cb($"{m.Text} — {m.Layer}: {m.Count}", true))).ToList();
        _name = Text(StringTable.Hx(), "");
        // The first depth choice has value 0, the custom-dimensions mode; the others are cable
        // depths 700 to 1300 mm.
        _depth = Combo([new Choice(StringTable.dkC(), 0), .. new[] { 700, 900, 1100, 1300 }.Select(d => new Choice($"{d}{StringTable.tM()}", d))], t.CableDepthMm);
        // Starts empty; LoadTypes fills it once the depth is known and again whenever the depth
        // changes.
        _type = Combo([]);
        _cw = Text(StringTable.dkF(), "600");
        _ch = Text(StringTable.dkG(), "1500");
        _clear = Text(StringTable.dkH(), "300");
        _prot = Combo([StringTable.QN(), StringTable.dkI(), StringTable.dkJ()], t.Protection);
        _slab = Combo([StringTable.GetString30(), StringTable.dkK()], t.Slab);
        _soil = Combo([StringTable.GetString30(), StringTable.dkL(), StringTable.dkM()], t.Soil);
        _slope = Combo([new Choice(StringTable.dkN(), StringTable.GetString30()), new Choice(StringTable.dkZ(), StringTable.GetString342()), new Choice(StringTable.dkO(), StringTable.Ws()),
            .. n.Slopes.Choices().Where(c => c.Run > 0).Select(c => new Choice(SlopeNorms.Text(c.Run), c.Run.ToString(CultureInfo.InvariantCulture)))], t.Slope);
        // A stored slope that matches no choice leaves no selection, so the first entry is
        // selected as a default; this runs before the own-value check below.
        if (_slope.SelectedItem is not Choice) _slope.SelectedIndex = 0;
        // Введённое значение — своё, если его нет в перечне
        var own = !string.IsNullOrEmpty(t.Slope) && _slope.ItemsSource!.OfType<Choice>().All(c => !Equals(c.Value, t.Slope));
        _slopeOwn = Text("", own ? t.Slope : "");
        if (own) Select(_slope, StringTable.Ws());
        _tape = Combo([new Choice(StringTable.dkP(), -1), new Choice(StringTable.dkQ(), 0), new Choice(StringTable.dkR(), 20), new Choice(StringTable.dkS(), 30), new Choice(StringTable.dkT(), 40)], t.TapeWidthMm);
        // The -1 entry stands for an unknown group; the initial value is the settings group, then
        // the project group, then -1.
        _sgroup = Combo([new Choice($"{StringTable.er()} 1~4", -1), .. Enumerable.Range(1, 4).Select(g => new Choice(KlNorms.SoilGroupText(g), g))], t.SoilGroup ?? ProjectSoilGroup() ?? -1);
        _volumes = new TextBlock { Foreground = System.Windows.Media.Brushes.DimGray, Margin = new Thickness(0, 8, 0, 4) };
        _lay = new CheckBox();
        // The checkbox mirrors the slope choice labelled with the same text, and starts checked
        // when the stored slope equals that choice's value.
        _noSlope = Cb(StringTable.dkZ(), t.Slope == StringTable.GetString342());
        _noSlope.Click += (_, _) =>
        {
            // Unchecking selects the choice whose value is GetString30, which SlopeFor treats as
            // "as object" when that value is empty.
            Select(_slope, _noSlope.IsChecked == true ? StringTable.GetString342() : StringTable.GetString30());
            _slope.IsEnabled = _noSlope.IsChecked != true;
            Update();
        };
        _slope.IsEnabled = _noSlope.IsChecked != true;
        Body.Children.Add(Row(StringTable.Hx(), _name));
        Divider();
        Body.Children.Add(Row(StringTable.dkU(), _depth));
        Divider();
        Body.Children.Add(Row(StringTable.dkV(), _type));
        Divider();
        Body.Children.Add(Row(StringTable.dkW(), _cw));
        Divider();
        Body.Children.Add(Row(StringTable.dkX(), _ch));
        Divider();
        Body.Children.Add(Row(StringTable.dkY(), _clear, note: StringTable.dkf()));
        Divider();
        Body.Children.Add(_noSlope);
        Body.Children.Add(Row(StringTable.dkb(), _slope, note: StringTable.dki()));
        Divider();
        Body.Children.Add(Row(StringTable.dkc(), _slopeOwn, note: StringTable.dkj()));
        Divider();
        Body.Children.Add(Row(StringTable.dkk(), _tape));
        Divider();
        Body.Children.Add(Row(StringTable.dkl(), _prot));
        Divider();
        Body.Children.Add(Row(StringTable.dkm(), _soil));
        Divider();
        Body.Children.Add(Row(StringTable.dkn(), _slab));
        Divider();
        Body.Children.Add(Row(StringTable.dko(), _sgroup, StringTable.dkp()));
        if (_members.Count > 0)
        {
            Divider();
            Body.Children.Add(Header(StringTable.WB(), StringTable.dkq()));
            foreach (var (_, c) in _members) Body.Children.Add(c);
        }
        Divider();
        Body.Children.Add(Row($"{StringTable.dkr()}  ({StringTable.Mn()}):", _volumes, note: StringTable.dks()));
        Divider();
        Body.Children.Add(Row(StringTable.dkt(), _lay, StringTable.dku()));
        // Changing the depth must reload the types first, since the type list depends on the cable
        // depth.
        _depth.SelectionChanged += (_, _) => { if (!_loading) { LoadTypes(); Update(); } };
        _type.SelectionChanged += (_, _) => { if (!_loading) Update(); };
        _slope.SelectionChanged += (_, _) => { if (!_loading) Update(); };
        _slopeOwn.TextChanged += (_, _) => { if (!_loading) Update(); };
        _cw.TextChanged += (_, _) => { if (!_loading) Update(); };
        _ch.TextChanged += (_, _) => { if (!_loading) Update(); };
        // Fills the types once, then Update sets the enabled states and the volume text before the
        // window is shown.
        LoadTypes();
        Update();
        Footer(Apply, StringTable.Bh());
    }

    private static double? ProjectSlope()
    {
        var d = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        return d != null ? ProjectSettings.Load(d.Database).TrenchSlopeM : null;
    }
    private static int? ProjectSoilGroup()
    {
        var d = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        return d != null ? ProjectSettings.Load(d.Database).SoilGroup : null;
    }

    /// <summary>Уклон траншеи по выбору: «как объект» берёт уклон объекта, иначе значение.</summary>
    private double? SlopeFor(double d)
    {
        var s = Value<string>(_slope) ?? StringTable.GetString30();
        // An own slope outside 0 to 3, or unreadable, gives null, so Update shows volumes without
        // slopes.
        if (s == StringTable.Ws()) return Number(_slopeOwn.Text, out var o) && o is >= 0 and <= 3 ? o : null;
        // Numeric choice values are stored in invariant culture, so they are parsed the same way;
        // the QN value is excluded from parsing.
        if (s.Length > 0 && s != StringTable.QN() && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return v;
        // Because ?? binds tighter than ?:, an empty value with a known object slope uses that
        // slope; otherwise the norm default for depth d is used, or 0.
        return s.Length == 0 && _objectSlope != null ? _objectSlope.Value : _n.Slopes.Default(d, out _) ?? 0;
    }
    /// <summary>Объёмы грунта (м³) с откосами: выемка, обратная засыпка и песок.</summary>
    private (double Dug, double Backfill, double Sand) Volumes(double w, double d, double s, double k)
    { var b = Math.Min(_n.BeddingM, d); var dug = (w + s * d) * d * 100 * k; return (dug, dug - (w + s * b) * b * 100 * k, (w + s * b) * b * 100 * k); }
    private void LoadTypes()
    {
        // Saves the previous flag rather than clearing it, so a call made while already loading
        // does not turn the handlers back on too early.
        var wasLoading = _loading;
        _loading = true;
        var depth = Depth;
        var items = new List<Choice> { new(_mustHaveType ? StringTable.dBW() : StringTable.dBv(), StringTable.GetString30()) };
        if (depth != 0) items.AddRange(_n.TrenchTypes.Where(d => d.CableDepthMm == depth)
            .Select(d => new Choice($"{d.Name}{StringTable.mW()}{d.WidthMm}{StringTable.GetString343()}{d.DepthMm}{StringTable.dkx()}{App.Num(d.DigM3Per100m, StringTable.qB())}{StringTable.dkY()}", d.Name)));
        _type.ItemsSource = items.ToArray();
        // Reselects the stored type; if that type is not offered at this depth, the list may be
        // left with no selection.
        Select(_type, _t.TypeName);
        _loading = wasLoading;
    }

    private void Update()
    {
        bool none = Depth == 0;
        // Depth 0 means custom dimensions, so the type list is disabled and the width and depth
        // boxes are enabled; any other depth does the reverse.
        _type.IsEnabled = !none; _cw.IsEnabled = _ch.IsEnabled = none;
        _slopeOwn.IsEnabled = (Value<string>(_slope) ?? StringTable.GetString30()) == StringTable.Ws();
        var type = Value<string>(_type) ?? StringTable.GetString30();
        var len = _lengthM > 0 ? StringTable.dBX() + App.Num(_lengthM, StringTable.qB()) + StringTable.SU() : StringTable.dBw();
        // Norms are given per 100 m, so k scales them to the real length, for example 250 m gives
        // k = 2.5.
        var k = _lengthM > 0 ? _lengthM / 100 : 1;
        if (none && Number(_cw.Text, out var cw) && Number(_ch.Text, out var ch) && cw > 0 && ch > 0)
        {
            // The boxes hold millimetres and the formulas use metres.
            var w = cw / 1000; var d = ch / 1000;
            // Plain vertical-wall volume; with a slope, it is still shown next to the sloped
            // figures for comparison.
            var digM3 = w * d * 100 * k;
            // Here the sand layer uses the full bedding depth at the bottom width, not the capped
            // depth used in Volumes.
            var sandM3 = w * _n.BeddingM * 100 * k;
            if (SlopeFor(d) is { } s && s > 0)
            {
                var v = Volumes(w, d, s, k);
                // The top width is shown as cw + 2·s·ch in millimetres, which is the bottom width
                // plus one run on each side.
                _volumes.Text = $"{StringTable.dBx()}{App.Num(cw, StringTable.GetString342())}{StringTable.GetString343()}{App.Num(ch, StringTable.GetString342())}{StringTable.GetString10856()}{Ixdavel.Core.Kl.SlopeNorms.Text(s)}{StringTable.dBY()}{App.Num(cw + 2 * s * ch, StringTable.GetString342())}{StringTable.dBy()}{len}" +
                    $"{StringTable.dBZ()}{App.Num(v.Dug, StringTable.qB())}{StringTable.dBz()}{App.Num(v.Backfill, StringTable.qB())}{StringTable.GetString10858()}{App.Num(v.Sand, StringTable.qB())}{StringTable.dbA()}{App.Num(digM3, StringTable.qB())}{StringTable.dba()}";
            }
            else
                _volumes.Text = $"{StringTable.dBx()}{App.Num(cw, StringTable.GetString342())}{StringTable.GetString343()}{App.Num(ch, StringTable.GetString342())}{StringTable.CtN()}{len}" +
                    $"{StringTable.dBZ()}{App.Num(digM3, StringTable.qB())}{StringTable.dBz()}{App.Num(digM3 - sandM3, StringTable.qB())}{StringTable.GetString10858()}{App.Num(sandM3, StringTable.qB())}{StringTable.dbB()}{App.Num(_n.BeddingM * 1000, StringTable.GetString342())}{StringTable.dBy()}";
        }
        else if (none) _volumes.Text = StringTable.dbb();
        else if (type.Length > 0 && _n.TrenchTypes.FirstOrDefault(d => d.Name == type) is { } td && SlopeFor(td.DepthMm / 1000.0) is { } s && s > 0)
        {
            var v = Volumes(td.WidthMm / 1000.0, td.DepthMm / 1000.0, s, k);
            _volumes.Text = $"{td.Name}{StringTable.mV()}{td.WidthMm}{StringTable.GetString343()}{td.DepthMm}{StringTable.GetString10856()}{Ixdavel.Core.Kl.SlopeNorms.Text(s)}{StringTable.dBY()}{App.Num(td.WidthMm + 2 * s * td.DepthMm, StringTable.GetString342())}{StringTable.dBy()}{len}" +
                $"{StringTable.dBZ()}{App.Num(v.Dug, StringTable.qB())}{StringTable.dBz()}{App.Num(v.Backfill, StringTable.qB())}{StringTable.GetString10858()}{App.Num(v.Sand, StringTable.qB())}{StringTable.dbC()}{App.Num(td.DigM3Per100m * k, StringTable.qB())}{StringTable.dba()}";
        }
        else if (type.Length > 0 && _n.TrenchTypes.FirstOrDefault(d => d.Name == type) is { } tx)
            _volumes.Text = $"{tx.Name}{StringTable.mV()}{tx.WidthMm}{StringTable.GetString343()}{tx.DepthMm}{StringTable.CtN()}{len}" +
                $"{StringTable.dBZ()}{App.Num(tx.DigM3Per100m * k, StringTable.qB())}{StringTable.dBz()}{App.Num(tx.BackfillM3Per100m * k, StringTable.qB())}{StringTable.GetString10858()}{App.Num(tx.SandM3Per100m * k, StringTable.qB())}" +
                $"{StringTable.dbc()}{_n.Document}{StringTable.dbD()}" + (tx.Flag != null ? StringTable.dbd() + tx.Flag + StringTable.GetString203() : StringTable.GetString30());
        else _volumes.Text = _mustHaveType ? StringTable.dbe() : StringTable.dbE();
    }

    private bool Apply()
    {
        // Returns false with a status message; nothing is written until every check below has
        // passed.
        if (_name != null && _name.Text.Trim().Length == 0) { Status.Text = StringTable.dbF(); return false; }
        // The clearance must be between 50 and 1000 mm.
        if (!Number(_clear.Text, out var clear) || clear is < 50 or > 1000) { Status.Text = StringTable.dbf(); return false; }
        var depth = Depth;
        var cw = 0.0; var ch = 0.0;
        var slope = Value<string>(_slope) ?? StringTable.GetString30();
        if (slope == StringTable.Ws())
        {
            if (!Number(_slopeOwn.Text, out var own) || own is < 0 or > 3) { Status.Text = StringTable.dbG(); return false; }
            // An own slope is saved as formatted invariant text, so later invariant parsing in
            // SlopeFor reads it back.
            slope = own.ToString(StringTable.eY(), CultureInfo.InvariantCulture);
        }
        // Custom dimensions are checked only in depth-0 mode: width 100 to 5000 mm, depth 300 to
        // 5000 mm.
        if (depth == 0 && (!Number(_cw.Text, out cw) || !Number(_ch.Text, out ch) || cw is < 100 or > 5000 || ch is < 300 or > 5000))
        { Status.Text = StringTable.dbg(); return false; }
        // A type is required only when the caller demands one and a depth other than 0 is chosen.
        if (depth != 0 && _mustHaveType && (Value<string>(_type) ?? StringTable.GetString30()).Length == 0) { Status.Text = StringTable.dbe(); return false; }
        _t.CableDepthMm = depth == 0 ? 700 : depth;  // «без плана» → 700 для документации
        _t.TypeName = depth != 0 ? Value<string>(_type) ?? StringTable.GetString30() : StringTable.GetString30();
        // без плана — введённые габариты; иначе из выбранного вида — в справочнике
        _t.CustomWidthMm = depth == 0 ? (int)Math.Round(cw) : 0;
        _t.CustomDepthMm = depth == 0 ? (int)Math.Round(ch) : 0;
        _t.Protection = Value<string>(_prot) ?? StringTable.QN();
        _t.Slab = Value<string>(_slab) ?? StringTable.GetString30();
        _t.Soil = Value<string>(_soil) ?? StringTable.GetString30();
        _t.ClearMm = (int)Math.Round(clear);
        _t.Slope = slope;
        _t.TapeWidthMm = Value<int>(_tape);
        // Stores the chosen group value. The unknown entry, or anything not backed by an int choice, is stored as null.
        _t.SoilGroup = _sgroup.SelectedItem is Choice cg && cg.Value is int gi && gi > 0 ? gi : null;
        if (_name != null) NameText = _name.Text.Trim();
        Kept.Clear();
        // Rebuilt on each successful Apply, so it holds only the texts of members checked at that
        // moment.
        Kept.AddRange(_members.Where(m => m.C.IsChecked == true).Select(m => m.T));
        LayOnAxis = _lay.IsChecked == true;
        return true;
    }
}
