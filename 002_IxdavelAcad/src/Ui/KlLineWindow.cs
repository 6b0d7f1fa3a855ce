/*
 * A modal WPF dialog for editing one cable line record. It fills its controls from the record and
 * reference data, and keeps the cores and section lists in step with the chosen mark. A text
 * summary is rebuilt on every relevant change. The record, and the ReserveKey, ClearLaying and
 * Rebind results, are written only when TryCollect passes all its checks. AddVruRows optionally
 * adds the input-board rows after construction, and TryCollect saves them only if they were added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad.Ui;

public sealed class KlLineWindow : KlWindowBase
{
    private readonly KlLineRecord _r;
    private readonly Ixdavel.Core.Kl.KlReference _rf;
    /// <summary>
    /// Kept as loaded and written back unchanged on OK.
    /// </summary>
    private readonly TrenchSettings _own;
    private readonly double _lengthM;
    private readonly TextBox _name, _slack, _from, _to, _extra;
    private readonly ComboBox _mark, _cores, _section, _parallel, _reserve;
    private readonly CheckBox _cat1, _overload, _reduced, _clearLaying, _rebind, _secManual;
    private readonly Button _ownButton, _feederButton;
    private readonly TextBlock _feederText;
    /// <summary>
    /// A clone of the record's feeder, so edits made in FeederWindow reach the record only on OK
    /// and are dropped on cancel.
    /// </summary>
    private readonly FeederData _feeder;
    private readonly TextBlock _ownText, _info;
    private readonly CheckBox _feedManual;
    /// <summary>
    /// Stops selection handlers from reacting while the code itself refills or selects items.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Peer cables as (cable, name) pairs. TryCollect checks their names so that a new name cannot
    /// clash with another cable.
    /// </summary>
    private readonly IReadOnlyList<(string V13Key, string Name)> _others;

    /// <summary>Start modes of a line at a board (as CableLayout.DescribePhasing names them).</summary>
    private static class TrenchChain
    {
        public const string StartTp = "раздел";
        public const string StartVru = "ввод";
        public const string Skip = "—";
    }

    /// <summary>Invariant number formats of the data sheet.</summary>
    private static class InvL
    {
        public const string Dot = "0.#";
        public const string Dot2 = "0.##";
        public const string Dot4 = "0.####";
    }

    /// <summary>
    /// Cable line <paramref name="line"/>: name, mark, cores, section, parallel runs, slack, ends,
    /// reserve partner (by name, among <paramref name="peers"/>) and the feeder's protection. The
    /// record is written only on OK.
    /// </summary>
    public KlLineWindow(KlLineRecord line, Ixdavel.Core.Kl.KlReference rf, string fromText, string toText, double lengthM,
        List<(string name, string cable)> peers, string reserveKey, string place, string nref, string gaps)
        : base(line.Name, 900, 230, 190)
    {
        _r = line;
        _rf = rf;
        _own = line.Own;
        _lengthM = lengthM;
        _feeder = line.Feeder.Clone();
        // The tuple is positional, so V13Key gets p.cable and Name gets p.name.
        _others = peers.Select(p => (p.cable, p.name)).ToList();
        _loading = true;
        _name = new TextBox { Text = line.Name, Height = 24 };
        Row("Имя кабеля", _name, FormatOrDefault(lengthM) + " м");
        _mark = new ComboBox { Height = 24, ItemsSource = rf.Cables.Select(c => new Choice(c.Mark, c.Mark)).ToArray() };
        Select(_mark, line.Mark);
        Row("Марка", _mark, nref);
        _cores = new ComboBox { Height = 24 };
        Row("Жил", _cores, "");
        _section = new ComboBox { Height = 24 };
        Row("Сечение, мм²", _section, "");
        _secManual = new CheckBox { IsChecked = line.SectionManual };
        Row("Сечение задано вручную", _secManual, "");
        _parallel = new ComboBox { Height = 24, ItemsSource = new[] { 1, 2, 3, 4 }.Select(n => new Choice(n.ToString(CultureInfo.InvariantCulture), n)).ToArray() };
        Select(_parallel, line.Parallel);
        Row("Параллельных кабелей", _parallel, "");
        _cat1 = new CheckBox { IsChecked = line.CategoryI };
        Row("I категория", _cat1, "");
        _overload = new CheckBox { IsChecked = line.Overload };
        Row("Допустить перегрузку", _overload, "");
        _reduced = new CheckBox { IsChecked = line.ReducedNeutral };
        Row("Уменьшенная нулевая жила", _reduced, "");
        // A null slack shows as blank, and a blank field is saved back as null.
        _slack = new TextBox { Height = 24, Text = line.SlackPercent is double sp ? FormatOrDefault(sp) : "" };
        Row("Запас, %", _slack, "0…10");
        // A zero extra shows as blank, and a blank field is saved back as 0.
        _extra = new TextBox { Height = 24, Text = line.EndsExtraM > 0 ? FormatOrDefault(line.EndsExtraM) : "" };
        Row("Запас на выпуски, м", _extra, "0…200");
        // The end text can be edited only while the start is not bound to an object (StartId is
        // null). TryCollect writes StartText only in that case.
        _from = new TextBox { Height = 24, Text = line.StartText.Length > 0 ? line.StartText : fromText, IsEnabled = line.StartId.IsNull };
        Row("Начало", _from, fromText);
        _to = new TextBox { Height = 24, Text = line.EndText.Length > 0 ? line.EndText : toText, IsEnabled = line.EndId.IsNull };
        Row("Конец", _to, toText);
        _reserve = new ComboBox { Height = 24, ItemsSource = new[] { new Choice("без запаса", "") }.Concat(peers.Select(p => new Choice(p.name + " — " + p.cable, p.name))).ToArray() };
        // A reserve key that is not one of the peers' names falls back to the "без запаса" entry,
        // whose value is "".
        Select(_reserve, peers.Any(p => p.name == reserveKey) ? reserveKey : "");
        Row("Резерв", _reserve, "");
        _feederText = new TextBlock { Foreground = Text2, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center, Text = CableLayout.FeederText(_feeder) };
        Row("Защита", _feederText, "");
        _feederButton = Control("Защита…", (_, _) =>
        {
            // After OK in FeederWindow, the summary is re-rendered from _feeder and the protection
            // is marked as set by hand.
            if (new FeederWindow(_feeder, NetCalc.Reference, _name.Text.Trim()) { Owner = this }.ShowDialog() == true)
            {
                _feederText.Text = CableLayout.FeederText(_feeder);
                // _feedManual is assigned only below, which works because this lambda runs on a
                // click after the constructor has finished.
                _feedManual.IsChecked = true;
            }
        });
        _feedManual = new CheckBox { IsChecked = line.FeederManual };
        Row("Защита задана вручную", _feedManual, "");
        _clearLaying = new CheckBox();
        Row("Сбросить прокладку", _clearLaying, place);
        _rebind = new CheckBox();
        Row("Перепривязать концы", _rebind, gaps);
        _ownText = Hint(place);
        _info = Para("");
        _loading = false;
        // Fills cores and section before the handlers are attached, so this first fill cannot mark
        // the section as manual.
        RefreshSizes();
        _mark.SelectionChanged += (_, _) => { if (!_loading) RefreshSizes(); };
        _cores.SelectionChanged += (_, _) => { if (!_loading) RefreshInfo(); };
        // A section change made by the user, not by RefreshSizes, marks the section as manual.
        _section.SelectionChanged += (_, _) => { if (!_loading) { _secManual.IsChecked = true; RefreshInfo(); } };
        // TryCollect is passed as the OK action, so the dialog can accept only after it returns
        // true.
        Finish(global::App.Text.StringTable.OkText(), TryCollect, _ownText, _info, _feederButton);
    }

    /// <summary>The reserve partner's name; empty for none.</summary>
    public string Reserve => ReserveKey;

    /// <summary>Запас, выбранный в списке («» — без запаса).</summary>
    public string ReserveKey { get; private set; }

    public bool ClearLaying { get; private set; }

    public bool Rebind { get; private set; }

    /// <summary>
    /// Adds the board-input rows. When they are not added, _vin and _vfrom stay null and TryCollect
    /// leaves VruInput and VruFrom untouched.
    /// </summary>
    public void AddVruRows(int inputsAtEnd, int defaultNo, string startMode,
        string endVru, string startVru)
    {
        // The input selector appears only when the end board has at least two inputs.
        if (inputsAtEnd >= 2)
        {
            _vin = new ComboBox { Height = 24 };
            _vin.ItemsSource = new[]
            {
                new Choice("По умолчанию — №" + defaultNo, 0),
                new Choice("№1", 1),
                new Choice("№2", 2),
            };
            // Any stored value other than 1 or 2 selects the default entry (0).
            Select(_vin, _r.VruInput is 1 or 2 ? _r.VruInput : 0);
            Row("ВРУ ввода", _vin, "бокс у " + endVru);
        }
        if (startMode.Length > 0)
        {
            // For a StartTp start, the StartVru choice is added first. Other start modes offer
            // only none, StartTp or skip.
            Choice[] choices = startMode == TrenchChain.StartTp
                ? new[] { new Choice(TrenchChain.StartVru, TrenchChain.StartVru),
                          new Choice("не относится", ""),
                          new Choice(TrenchChain.StartTp, TrenchChain.StartTp),
                          new Choice("не работаем", TrenchChain.Skip) }
                : new[] { new Choice("не относится", ""),
                          new Choice(TrenchChain.StartTp, TrenchChain.StartTp),
                          new Choice("не работаем", TrenchChain.Skip) };
            _vfrom = new ComboBox { Height = 24, ItemsSource = choices };
            // With a StartTp start and no stored choice, StartVru is preselected.
            Select(_vfrom, startMode == TrenchChain.StartTp && _r.VruFrom.Length == 0
                ? TrenchChain.StartVru : _r.VruFrom);
            Row("ВРУ отвода", _vfrom, "бокс у " + startVru);
        }
    }

    private ComboBox _vin, _vfrom;

    /// <summary>
    /// Looks up the selected mark, using "" when nothing is selected. It can return null, which
    /// RefreshInfo and TryCollect both check.
    /// </summary>
    private CableMark Mark => _rf.Cable(Value<string>(_mark) ?? "");

    /// <summary>
    /// Removes spaces and middle dots, then any other whitespace, so "a · b c" becomes "abc".
    /// </summary>
    private static string CompactSource(string d) =>
        System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace(d, "[ \u00b7]", ""), "\\s+", "");

    /// <summary>
    /// Rebuilds both lists for the current mark and tries to keep the previous choices.
    /// </summary>
    private void RefreshSizes()
    {
        // Saves and restores the caller's _loading, so refilling the lists triggers no handler and
        // nesting is harmless.
        bool loading = _loading;
        _loading = true;
        CableMark c = Mark;
        // Uses the current selection when it is positive, otherwise the record's value. This keeps
        // the cores count across a mark change when the new mark offers it.
        int wantCores = Value<int>(_cores) is var x0 and > 0 ? x0 : _r.Cores;
        int wantSection = Value<int>(_section) is var y0 and > 0 ? y0 : _r.Section;
        // An unknown mark falls back to a single 4-core option and a single 95 mm² section.
        _cores.ItemsSource = (c?.CoresOptions ?? new[] { 4 }).Select(d => new Choice(d.ToString(CultureInfo.InvariantCulture), d)).ToArray();
        // Tries the wanted count first, then the mark's default (or 4), then the first item.
        _cores.SelectedItem = _cores.Items.Cast<Choice>().FirstOrDefault(d => Equals(d.Value, wantCores))
            ?? _cores.Items.Cast<Choice>().FirstOrDefault(d => Equals(d.Value, c?.DefaultCores ?? 4))
            ?? _cores.Items[0];
        _section.ItemsSource = (c?.Sizes.Select(d => d.SectionMm2) ?? new[] { 95 })
            .Select(d => new Choice(d.ToString(CultureInfo.InvariantCulture), d)).ToArray();
        _section.SelectedItem = _section.Items.Cast<Choice>().FirstOrDefault(d => Equals(d.Value, wantSection)) ?? _section.Items[0];
        // Restores _loading before RefreshInfo, so the summary is rebuilt exactly once.
        _loading = loading;
        RefreshInfo();
    }

    /// <summary>
    /// Writes a multi-line summary of the chosen mark, size, ampacity and joints into _info, or
    /// clears it when the mark is unknown.
    /// </summary>
    private void RefreshInfo()
    {
        CableMark c = Mark;
        if (c == null)
        {
            _info.Text = "";
            return;
        }
        int cores = Value<int>(_cores) is > 0 and var x ? x : c.DefaultCores;
        int sec = Value<int>(_section);
        CableSize size = c.Size(sec, cores);
        List<string> lines = new();
        lines.Add($"{c.Text(cores, sec)} · ГОСТ {c.Standard} · {c.VoltageKv} кВ · Изоляция: {(c.Material == "AL" ? "Al" : "Cu")}, {c.Insulation} · {(c.Armoured ? c.Armour : "без брони")}{(c.Screen ? ", с экраном" : "")}");
        Ampacity1kV amp = _rf.Ampacity;
        // A reduced neutral exists only when there is an ampacity table, the cores count equals
        // its ReducedNeutralCores, and the table lists a value for this section. Otherwise the
        // checkbox is disabled.
        int? reduced = amp != null && cores == amp.ReducedNeutralCores ? amp.ReducedNeutral(sec) : null;
        _reduced.IsEnabled = reduced != null;
        // The neutral summary appears only when the checkbox is ticked, even if it is disabled.
        if (_reduced.IsChecked == true)
            lines.Add(reduced != null
                ? $"Опорная жила — {reduced} мм²; {c.Mark}: {cores - 1}+{sec}+{reduced}; {amp.ReducedNeutralSource.Split(new[] { " · " }, 2, StringSplitOptions.None)[0]}"
                : "сечение не в перечне — опорная жила не задана");
        // The bend radius in metres is the factor times the diameter in mm divided by 1000. For
        // example, 15 × 40 mm gives 0.6 m.
        lines.Add(size?.DiameterMm is { } dia
            ? $"Диаметр {App.Num(dia, InvL.Dot)} мм{(size.MassKgPerKm is { } mass ? $" · масса ≈{App.Num(mass, InvL.Dot2)} кг/км" : "")} ({(c.SizesSource.Length > 0 ? CompactSource(c.SizesSource) : "нет")}); радиус изгиба ≥{c.BendRadiusD}D = {App.Num(c.BendRadiusD * dia / 1000, InvL.Dot4)} м ({c.BendRadiusSource})"
            : $"Диаметр±20% (×{c.BendRadiusD} D)");
        lines.Add(size?.ConstructionLengthM is { } len
            ? $"Длина строительная {App.Num(len, InvL.Dot2)} м ({c.ConstructionLengthSource})"
            : "Длина строительная: нет");
        // The ampacity line needs both electrical data for the mark and a table. Otherwise it
        // falls back to a high-voltage note or a pointer to the workbook.
        if (c.HasElectrical && (amp = _rf.Ampacity) != null)
            lines.Add($"Смешанный QKF: {Allowed("QKF", "кВ")} / {Allowed("QKF", "0.4кВ")}; QKD: {Allowed("QKD", "кВ")} / {Allowed("QKD", "0.4кВ")}; {App.Num(amp.MixedMinLengthM, InvL.Dot)} м внутри траншеи");
        else if (c.HighVoltage)
            lines.Add($"Без ampacity-таблицы для {c.VoltageKv} кВ" + (c.PhaseCables(cores) > 1 ? $" — {c.PhaseCables(cores)} кабеля на фазу в траншее" : ""));
        else lines.Add("Мощность: см. Расчёт.xlsm");
        // Makers with the "NKT" key sort first. OrderBy is stable, so the others keep their
        // dictionary order.
        List<JointMaker> joints = _rf.JointMakers.Values.OrderBy(d => d.Key == "NKT" ? 0 : 1).ToList();
        lines.Add(joints.Count == 0 ? "В справочнике юнимонтажа нет муфт для этой марки" :
            "В муфтах и заделках: " + string.Join("; ", joints.Select(d => $"{d.Name}: {JointMark(d.Key, "муфта", "наружная")} / {JointMark(d.Key, "заделка", "")}")));
        if (c.StandardSource.Length > 0) lines.Add($"Паспорт: {c.StandardSource}");
        if (c.Note != null) lines.Add(c.Note);
        _info.Text = string.Join("\n", lines);

        // Looks up the allowed current for one document and laying, using the selected cores and
        // section. It shows "—" when the table gives no value.
        string Allowed(string doc, string laying) =>
            amp.Calculate(new AmpacityRequest
            {
                Material = c.Material,
                Xlpe = c.Xlpe,
                Cores = cores,
                SectionMm2 = sec,
                Doc = doc,
                Laying = laying,
            }, _rf.Norms).AllowedA is { } a
                ? App.Num(a, "0") + " A"
                : "—";

        // Gives "—" when the reference has no joint of this kind for the maker.
        string JointMark(string maker, string kind, string variant) =>
            _rf.JointFor(c, cores, sec, kind, variant, maker)?.Mark ?? "—";
    }

    /// <summary>Снять значения с формы в запись кабеля.</summary>
    private bool TryCollect()
    {
        // Checks run in order and stop at the first failure. Each failure writes to Status and
        // leaves the record unchanged.
        if (_name.Text.Trim().Length == 0)
        {
            Status.Text = "Введите имя кабеля";
            return false;
        }
        // The comparison ignores case, so "KL-1" clashes with "kl-1".
        if (_others.Any(d => string.Equals(d.Name, _name.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
        {
            Status.Text = $"Имя «{_name.Text.Trim()}» занято другим кабелем топологии";
            return false;
        }
        double? slack = null;
        // A blank slack is allowed and saved as null. Text such as 12 or -1 is rejected.
        if (_slack.Text.Trim().Length > 0)
            if (!Number(_slack.Text, out double p) || p < 0 || p > 10)
            {
                Status.Text = "Запас в процентах — число 0…10";
                return false;
            }
            else slack = p;
        double extra = 0;
        // A blank extra stays 0. Otherwise the value must parse and lie in 0…200.
        if (_extra.Text.Trim().Length > 0 && (!Number(_extra.Text, out extra) || extra < 0 || extra > 200))
        {
            Status.Text = "Запас на выпуски — число 0…200";
            return false;
        }
        CableMark c = Mark;
        if (c == null)
        {
            Status.Text = "Марка кабеля не найдена в спP";
            return false;
        }
        _r.SectionManual = _secManual.IsChecked == true;
        _r.FeederManual = _feedManual.IsChecked == true;
        _r.Name = _name.Text.Trim();
        _r.Mark = c.Mark;
        _r.Cores = Value<int>(_cores) is > 0 and var x ? x : c.DefaultCores;
        _r.Section = Value<int>(_section);
        // Falls back to one run when nothing valid is selected.
        _r.Parallel = Value<int>(_parallel) is > 0 and var x2 ? x2 : 1;
        _r.CategoryI = _cat1.IsChecked == true;
        _r.Overload = _overload.IsChecked == true;
        _r.SlackPercent = slack;
        // Rechecks the reduced-neutral conditions, so a tick left on a now-disabled checkbox is
        // saved as false.
        _r.ReducedNeutral = _reduced.IsChecked == true && _rf.Ampacity is { } amp && _r.Cores == amp.ReducedNeutralCores
            && amp.ReducedNeutral(_r.Section) != null;
        // Bound ends (disabled boxes) keep their stored text.
        if (_from.IsEnabled)
            _r.StartText = _from.Text.Trim();
        if (_to.IsEnabled)
            _r.EndText = _to.Text.Trim();
        _r.Own = _own;
        _r.Feeder = _feeder;
        _r.EndsExtraM = extra;
        // "" means no reserve partner.
        ReserveKey = Value<string>(_reserve) ?? "";
        ClearLaying = _clearLaying.IsChecked == true;
        Rebind = _rebind.IsChecked == true;
        if (_vin != null)
            _r.VruInput = Value<int>(_vin) is 1 or 2 ? Value<int>(_vin) : 0;
        if (_vfrom != null)
            _r.VruFrom = Value<string>(_vfrom) ?? "";
        return true;
    }
}
