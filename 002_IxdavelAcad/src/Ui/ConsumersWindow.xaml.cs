/*
 * Lets the user edit a list of network consumers in a WPF dialog. The caller's consumers are
 * cloned, and Result and VruResult return the edited objects. Refresh fills the editor from
 * _items[_current]. SaveCurrent writes the editor back, and it runs first on every selection
 * change, add, kind switch and OK, so edits are not lost. RefreshSummary rebuilds the list, totals
 * and missing-data notes, then RefreshChoice gives the input-phase advice. Whenever code sets
 * controls itself it raises _loading, and every change handler returns early while that flag is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Loads;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad.Ui;

/// <summary>Список потребителей сети 0,4 кВ с выбором метода расчёта;
/// в режиме ВРУ - ещё и параметры ввода здания.</summary>
public partial class ConsumersWindow : Window {
    /// <summary>
    /// Clones of the consumers passed in; every edit goes into these objects, and Result returns
    /// this same list.
    /// </summary>
    private readonly List<Consumer> _items;
    // Регион по гололёду для предупреждения по ответвлению
    private readonly string _iceRegion;
    /// <summary>
    /// Index into _items of the consumer shown in the editor; -1 means nothing is selected, and
    /// methods that read _items[_current] check the range first.
    /// </summary>
    private int _current = -1;
    /// <summary>
    /// Raised while code fills controls itself, so their SelectionChanged, Click and TextChanged
    /// handlers skip saving and refreshing. Methods that may run inside another such block save the
    /// old value and restore it instead of clearing it.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// A combo box entry pairing display text with a stored value; ToString gives the text so the
    /// box shows it, and selection is matched by comparing Value with object.Equals.
    /// </summary>
    private sealed record ChoiceItem(string Text, object? Value) {
        public override string ToString() => Text;
    }
    /// <summary>
    /// The list itself, not a copy, so the caller reads the edited clones.
    /// </summary>
    public List<Consumer> Result => _items;
    /// <summary>Выбранный метод расчёта; <see langword="null"/> - метод не выбран.</summary>
    public string? MethodValue => (Method.SelectedItem as ChoiceItem)?.Value as string;
    /// <summary>
    /// The same VruData object that was passed in, changed in place by SaveVru.
    /// </summary>
    public VruData? VruResult => _vru;
    /// <summary>
    /// True in VRU mode while only one load is edited; Refresh then hides the list panel and shows
    /// the kind bar.
    /// </summary>
    private bool Single => _vru is not null && !_multi;

    private readonly VruData? _vru;
    private readonly LinesData? _lines;
    private bool _onKl;
    private bool _named;       // имя или здание объекта уже задано
    private bool _multi;       // в режиме ВРУ добавлено несколько нагрузок
    private bool _phasesHealed; // число фаз ВРУ поднято до 3 по трёхфазной нагрузке
    private bool _tpExisting;   // дополнение к существующей ТП: без карточки ответвления
    private bool _meterTouched;  // пользователь сам трогал учёт ВРУ: тогда смена вида его уже не выключает
    private bool _phasesTouched; // сам выбрал тип: тогда автослежение умолкает
    private Consumer? _motorPending; // мотор, у которого включили расчёт по паспорту
    // Значения, взятые из справочника: правка мощности снимает их источник
    private readonly Dictionary<Consumer, (double? kw, double? day, string source)> _picked = new();
    /// <summary>
    /// Validation messages from ReadNumber keyed by text box; an entry is removed as soon as that
    /// box reads clean, and RefreshSummary lists the remaining ones.
    /// </summary>
    private readonly Dictionary<TextBox, string> _bad = new();

    /// <summary>
    /// Switches the dialog to adding to an existing TP: the service card is hidden, and Refresh,
    /// RefreshSummary and SaveCurrent use _tpExisting to hide phases and stage, pick other texts
    /// and never store SeparateProject.
    /// </summary>
    public void ForExistingTp() {
        _tpExisting = true;
        ServiceCard.Visibility = Visibility.Collapsed;
        Title = StringTable.clq();
        Refresh();
    }

    public ConsumersWindow(string header, string subHeader,
        IEnumerable<Consumer> consumers, string? method, string iceRegion,
        VruData? vru = null, LinesData? lines = null) {
        InitializeComponent();
        _vru = vru;
        // Lines are kept only when there are at least two; with one or none _lines stays null and
        // all line selection controls and checks are skipped.
        _lines = lines is { Lines.Count: > 1 } ? lines : null;
        _items = [.. consumers.Select(j => j.Clone())];
        // Non-house consumers without a cos φ get the reference default before anything is
        // displayed.
        foreach (var consumer in _items) Guard(consumer);
        if (_lines is not null) {
            // A consumer whose Circuit matches no listed line is moved to the first line so the
            // selector can show it; for example with circuits 1 and 2 listed, a consumer on 5 ends
            // up on 1.
            foreach (var consumer in _items)
                if (_lines.Lines.All(l => l.Circuit != consumer.Circuit)) consumer.Circuit = _lines.Lines[0].Circuit;
            // A VRU circuit of 0 is left as is, since 0 marks the line as not chosen and OK then
            // asks for one; any other unknown circuit falls back to the first line.
            if (_lines.VruCircuit != 0 && _lines.Lines.All(l => l.Circuit != _lines.VruCircuit)) _lines.VruCircuit = _lines.Lines[0].Circuit;
            FLine.ItemsSource = _lines.Lines
                .Select(l => new ChoiceItem(l.Name, l.Circuit))
                .ToArray();
            FLineLabel.Text = vru is null ? StringTable.Ss() : StringTable.clR();
            // A picked line also becomes Default, which WithCircuit gives to consumers added
            // later; SaveCurrent stores it in the current consumer before the summary is rebuilt.
            FLine.SelectionChanged += (_, _) => {
                if (_loading || FLine.SelectedItem is not ChoiceItem { Value: int picked }) return;
                _lines.Picked = _lines.Default = picked;
                if (_vru is not null) _lines.VruCircuit = picked;
                SaveCurrent();
                RefreshSummary();
                OnLine();
            };
        }
        _iceRegion = iceRegion;
        Header.Text = header;
        SubHeader.Text = subHeader;
        // The first method entry has a null value, which MethodValue reports as no method chosen.
        Method.ItemsSource = new[] {
            new ChoiceItem(StringTable.xi(), null),
            new ChoiceItem(StringTable.clr(), StringTable.PJ()),
            new ChoiceItem(StringTable.clS(), StringTable.xI())
        };
        // The caller's method is matched by value; an unknown or null method falls back to the
        // first entry.
        Method.SelectedItem = Method.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, method)) ?? Method.Items[0];
        FPhases.ItemsSource = new[] { new ChoiceItem(StringTable.cls(), 1), new ChoiceItem(StringTable.clT(), 3) };
        FStage.ItemsSource = new[] { new ChoiceItem(StringTable.clt(), StringTable.ajD()), new ChoiceItem(StringTable.bGv(), StringTable.aDr()), new ChoiceItem(StringTable.clU(), StringTable.clu()) };
        FSpDegree.ItemsSource = new[] { new ChoiceItem(StringTable.clV(), StringTable.wN()), new ChoiceItem(StringTable.clv(), StringTable.clW()), new ChoiceItem(StringTable.clw(), StringTable.Qo()) };
        FStpRow.ItemsSource = App.Tables.StpRows.Select(j => new ChoiceItem(RowText(j), j.Key)).ToArray();
        // The leading entry with a null value lets a consumer have no service section; SaveCurrent
        // stores it as null.
        FServiceSection.ItemsSource = new[] { new ChoiceItem(StringTable.Bis(), null) }
            .Concat(App.Tables.ServiceSections.Select(j => new ChoiceItem(j + StringTable.BNs(), j))).ToArray();
        FMeter.ItemsSource = MeterItems();
        VMeter.ItemsSource = MeterItems();
        FMeter.SelectionChanged += (_, _) => { if (!_loading) { SaveCurrent(); RefreshSummary(); } };
        // Unticking the meter box disables the meter choice; SaveCurrent then stores
        // StringTable.pp() instead of the selected kind.
        FMeterOn.Click += (_, _) => { if (!_loading) { FMeter.IsEnabled = FMeterOn.IsChecked == true; SaveCurrent(); RefreshSummary(); } };
        // The first category entry is a placeholder; reference columns whose names start with
        // StringTable.Dxk() are left out.
        FCategory.ItemsSource = new[] { new ChoiceItem(StringTable.clX(), StringTable.GetString30()) }
            .Concat(NetCalc.Reference.Stp54Columns.Where(j => !j.StartsWith(StringTable.Dxk(), StringComparison.Ordinal)).Select(j => new ChoiceItem(j, j))).ToArray();
        // The tooltip quoting the default cos φ is set only when the reference default is
        // positive, the same condition Guard uses.
        if (NetCalc.Reference.DefaultCosPhi > 0) FCos.ToolTip = StringTable.clx() + App.Num(NetCalc.Reference.DefaultCosPhi, StringTable.eW()) + StringTable.clY();
        FSource.ItemsSource = new[] { StringTable.aDR(), StringTable.cly(), StringTable.clZ(), StringTable.clz(), StringTable.cMA() };

        // When the caller already fixed the method, its row is hidden and the user can't change
        // it.
        MethodRow.Visibility = method is null ? Visibility.Visible : Visibility.Collapsed; // метод задан извне
        UpdateMethodLine();
        // Saving before UpdateMethodLine and Refresh means the house fields are read while the old
        // method's panels are still visible, since SaveCurrent checks panel visibility.
        Method.SelectionChanged += (_, _) => { if (!_loading) { SaveCurrent(); UpdateMethodLine(); Refresh(); } };
        KHouse.Click += (_, _) => SetKind(ConsumerKind.House);
        KPublic.Click += (_, _) => SetKind(ConsumerKind.Public);
        KProduction.Click += (_, _) => SetKind(ConsumerKind.Production);
        KCustom.Click += (_, _) => SetKind(ConsumerKind.Other);
        // Adding another load in VRU mode sets _multi, which makes Single false and shows the
        // list; the window is widened to at least 980.
        MoreLoad.Click += (_, _) => {
            SaveCurrent();
            _multi = true;
            if (Width < 980) Width = 980;
            Refresh();
        };
        PickStp.Click += (_, _) => PickFromStp();
        // _motorPending remembers which consumer had the motor box ticked, so Refresh keeps its
        // motor fields open even while consumer.IsMotor is false; unticking clears it.
        FMotorOn.Click += (_, _) => {
            if (_loading || _current < 0) return;
            _motorPending = FMotorOn.IsChecked == true ? _items[_current] : null;
            SaveCurrent();
            Refresh();
        };
        // Motor fields are read on focus loss, so the derived input power shown by Refresh updates
        // once a field is left.
        foreach (var box in new[] { FMotorKw, FMotorEff, FMotorKp })
            box.LostFocus += (_, _) => { if (!_loading) { SaveCurrent(); Refresh(); } };
        FMotorHeavy.Click += (_, _) => { if (!_loading) SaveCurrent(); };
        // Rows whose name starts with StringTable.DxL() are excluded. Each entry shows the row
        // name with Item2 and Item3 and stores the name, which UpdateMotorLine and ConvertPower
        // look up again in Stp51.
        K51Row.ItemsSource = NetCalc.Reference.Stp51
            .Where(j => !j.Item1.StartsWith(StringTable.DxL(), StringComparison.Ordinal))
            .Select(j => new ChoiceItem($"{j.Item1}{StringTable.Dxl()}{App.Num(j.Item2, StringTable.eW())}{StringTable.cme()}{App.Num(j.Item3, StringTable.eW())}", j.Item1)).ToArray();
        K51Row.SelectionChanged += (_, _) => { if (!_loading) UpdateMotorLine(); };
        K51Apply.Click += (_, _) => ConvertPower();
        FPower.TextChanged += (_, _) => { if (!_loading) UpdateMotorLine(); };
        FPowerDay.TextChanged += (_, _) => { if (!_loading) UpdateMotorLine(); };
        // With a house phase rule in force VPhasesFix selects the value-0 entry, handing the
        // choice back to the rule; otherwise it selects three phases.
        VPhasesFix.Click += (_, _) => VPhases.SelectedItem = VPhases.Items.Cast<ChoiceItem>().FirstOrDefault(item => object.Equals(item.Value, HousePhaseRule() is not null ? 0 : 3));
        // All three handlers clear RowDefault on the current consumer; only a degree change also
        // saves and redraws, because Refresh rebuilds the SP row list from the degree.
        FSpDegree.SelectionChanged += (_, _) => { if (!_loading) { ResetRowDefault(); SaveCurrent(); Refresh(); } };
        FSpRow.SelectionChanged += (_, _) => { if (!_loading) ResetRowDefault(); };
        FStpRow.SelectionChanged += (_, _) => { if (!_loading) ResetRowDefault(); };
        FPhases.SelectionChanged += (_, _) => { if (!_loading) { SaveCurrent(); RefreshSummary(); } };
        foreach (var box in new[] { FSpRow, FStpRow, FServiceSection, FStage, FCategory })
            box.SelectionChanged += (_, _) => { if (!_loading) { SaveCurrent(); RefreshSummary(); } };
        // Text fields are saved when they lose focus, so ReadNumber validates a finished value
        // rather than each keystroke.
        foreach (var box in new[] { FName, FCount, FArea, FInstalled, FHeating, FHotWater, FPower, FPowerDay, FCos, FParticipation, FServiceLength })
            box.LostFocus += (_, _) => { if (!_loading) { SaveCurrent(); RefreshSummary(); } };
        FSource.LostFocus += (_, _) => { if (!_loading) { SaveCurrent(); RefreshSummary(); } };
        // A ticked separate-project box disables the service fields.
        FSeparate.Click += (_, _) => { ServiceFields.IsEnabled = FSeparate.IsChecked != true; if (!_loading) { SaveCurrent(); RefreshSummary(); } };
        // The old consumer is saved before _current moves; otherwise its editor values would be
        // written into the newly selected one.
        Items.SelectionChanged += (_, _) => { if (_loading) return; SaveCurrent(); _current = Items.SelectedIndex; Refresh(); };
        // New consumers go on the current default line; public and production loads start
        // three-phase, and the house one also passes through App.HouseDefaults.
        AddHouse.Click += (_, _) => AddConsumer(WithCircuit(WithHouseDefaults(new Consumer { Kind = ConsumerKind.House })));
        AddPublic.Click += (_, _) => AddConsumer(WithCircuit(new Consumer { Kind = ConsumerKind.Public, Phases = 3 }));
        AddProduction.Click += (_, _) => AddConsumer(WithCircuit(new Consumer { Kind = ConsumerKind.Production, Phases = 3 }));
        AddLight.Click += (_, _) => AddConsumer(WithCircuit(new Consumer { Kind = ConsumerKind.Lighting, Name = StringTable.xg() }));
        AddCustom.Click += (_, _) => AddConsumer(WithCircuit(new Consumer { Kind = ConsumerKind.Other }));
        // The copy is taken after saving, so it carries the latest editor values, and it is placed
        // on the same line as the original.
        Duplicate.Click += (_, _) => { if (_current < 0) return; SaveCurrent(); var copy = _items[_current].Clone(); copy.Circuit = _items[_current].Circuit; AddConsumer(copy); };
        // No SaveCurrent here, so edits to the removed consumer are dropped. The selection stays
        // at that index or moves to the last item; removing index 2 of 3 selects index 1, and
        // removing the only item leaves -1.
        Remove.Click += (_, _) => {
            if (_current < 0) return;
            _items.RemoveAt(_current);
            _current = Math.Min(_current, _items.Count - 1);
            RefreshSummary();
            Refresh();
        };
        // If the number box is empty and the name box holds only text matching
        // DistributionBoard.OnlyNumber, the value moves to the number box and the name box is
        // reset.
        VName.LostFocus += (_, _) => {
            if (VNumber.Text.Trim().Length == 0 && DistributionBoard.OnlyNumber.IsMatch(VName.Text.Trim())) {
                VNumber.Text = VName.Text.Trim();
                VName.Text = StringTable.GetString30();
                VNumber.ToolTip = StringTable.Dxm();
            }
        };
        // The order matters: the editor is saved, AutoPhases may switch the VRU to three phases,
        // and SaveVru then stores the selected phases in _vru and every consumer before the checks
        // below.
        Ok.Click += (_, _) => {
            SaveCurrent();
            AutoPhases();
            SaveVru();
            // каждый потребитель (или ВРУ) должен быть отнесён к линии
            if (_lines is not null) {
                // In VRU mode only the VRU's own circuit counts, and 0 means no line. Otherwise
                // the first consumer with Circuit 0 is selected so the user sees which one lacks a
                // line.
                var index = _vru is not null
                    ? (_lines.VruCircuit == 0 ? 0 : -1)
                    : _items.FindIndex(j => j.Circuit == 0);
                if (index >= 0) {
                    if (_vru is null) { _current = index; RefreshSummary(); Refresh(); }
                    Dialogs.Info($"{StringTable.DxN()}{string.Join(StringTable.GetString223(), _lines.Lines.Select(l => l.Name))}{StringTable.Dxn()}{FLineLabel.Text}{StringTable.DxO()}" + (_vru is not null ? StringTable.DxP() : StringTable.Dxo()));
                    return;
                }
            }
            // Non-house consumers with a power but no cos φ, or one outside (0, 1], are listed,
            // and the user must confirm closing with them.
            var unset = _items.Where(j => j.Kind != ConsumerKind.House && j.PowerKw.HasValue && (j.CosPhi is null || j.CosPhi <= 0 || j.CosPhi > 1)).ToList();
            if (unset.Count > 0 && !Dialogs.Confirm(StringTable.Dxp() + string.Join(StringTable.GetString63(), unset.Select(j => $"{StringTable.vc()}{(j.Name.Length > 0 ? j.Name : ConsumerText.KindName(j.Kind))}{StringTable.mW()}{App.Num(j.PowerKw!.Value, StringTable.eW())}{StringTable.Xj()}")) + StringTable.DxQ())) return;
            // In VRU mode a gap in the measured input loads also needs confirmation; cancelling
            // keeps the dialog open.
            if (_vru is not null && EmGap() is { } gap && !Dialogs.Confirm(StringTable.Dxq() + DistributionBoard.EmSentence(gap) + StringTable.DxR())) return;
            DialogResult = true;
        };
        if (_vru is not null) {
            VruCard.Visibility = VruEntryCard.Visibility = Visibility.Visible;
            ServiceCard.Visibility = Visibility.Collapsed;
            // A pole text starting with StringTable.cMa() is the pole case. Any other text,
            // including none, sets _onKl, which hides the VRU card and builds the sub-header from
            // the place below.
            var pole = _vru.PoleText.StartsWith(StringTable.cMa(), StringComparison.Ordinal);
            _onKl = !pole;
            // The object counts as named when either the name or the building is non-blank; on a
            // cable line Refresh then hides the name box and the first building rows.
            _named = _vru.Name.Trim().Length + _vru.Building.Trim().Length > 0;
            Title = pole ? StringTable.cMb() : StringTable.cMB();
            VruCardHead.Text = pole ? StringTable.cMc() : StringTable.cMC();
            // Several loads passed in start in multi mode; a single one gets a narrower window.
            _multi = _items.Count > 1;
            if (!_multi) Width = 780;
            // The length text is built only when LengthM is set; the sub-header wording then
            // depends on whether a length is known and what the pole text holds.
            var length = _vru.LengthM is { } m ? StringTable.GetString10843() + App.Num(m, StringTable.qB()) + StringTable.SU() : StringTable.GetString30();
            SubHeader.Text = _vru.LengthM is null ? StringTable.cMd()
                : _vru.PoleText.StartsWith(StringTable.cMa(), StringComparison.Ordinal) ? StringTable.cbq() + _vru.PoleText + StringTable.GetString313() + length
                : _vru.PoleText.Length > 0 ? StringTable.cMD() + _vru.PoleText + StringTable.GetString313() + length
                : char.ToUpper(length[0], App.Ru) + length[1..];
            if (_onKl) {
                VruCard.Visibility = Visibility.Collapsed;
                VruEntryHead.Text = StringTable.cME();
                // The place is the building, with its GP number and board when set; without a
                // building it is the VRU name.
                var place = _vru.Building.Trim().Length > 0
                    ? _vru.Building.Trim() + (_vru.GpNumber.Trim().Length > 0 ? StringTable.cDe() + _vru.GpNumber.Trim() + StringTable.cMe() : StringTable.GetString30()) + (_vru.Board.Trim().Length > 0 ? StringTable.GetString223() + _vru.Board.Trim() : StringTable.GetString30())
                    : _vru.Name.Trim();
                SubHeader.Text = (_named ? place + StringTable.GetString313() : StringTable.GetString30()) + (_vru.LengthM is not null
                    ? $"{StringTable.cMF()}{(_vru.PoleText.Length > 0 ? _vru.PoleText : StringTable.Cqv())}{StringTable.GetString223()}{length}{StringTable.cMf()}"
                    : StringTable.cMG());
            }

            // Controls are filled with _loading raised, so handlers attached earlier, such as
            // VMark's, do not write half-filled state back into _vru.
            _loading = true;
            VMark.ItemsSource = NetCalc.Reference.CableMarks.Select(j => j.Item1).ToArray();
            // Choosing a cable mark also selects the material listed for it in CableMarks, when
            // one is listed.
            VMark.SelectionChanged += (_, _) => {
                if (_loading || VMark.SelectedItem is not string mark) return;
                var material = NetCalc.Reference.CableMarks.FirstOrDefault(j => j.Item1 == mark).Item2;
                if (material is { Length: > 0 }) VMaterial.SelectedItem = VMaterial.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, material));
            };
            // A name that splits into street and number fills two boxes; a blank name starts with
            // DefaultStreet, and a name without a number is shown whole.
            var (name, number) = DistributionBoard.SplitAddress(_vru.Name);
            VName.Text = _vru.Name.Trim().Length == 0 ? _vru.DefaultStreet : number.Length > 0 ? name : _vru.Name;
            VNumber.Text = number;
            VMark.Text = _vru.CableMark;
            VBuilding.Text = _vru.Building;
            VGp.Text = _vru.GpNumber;
            VBoard.Text = _vru.Board;
            // GroupKo is shown with the StringTable.eY() format; a null value shows
            // StringTable.GetString30().
            VGroupKo.Text = _vru.GroupKo is { } gk ? App.Num(gk, StringTable.eY()) : StringTable.GetString30();
            VGroupKoSource.Text = _vru.GroupKoSource;
            VLoadAll.Visibility = _vru.FedNames.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            VLoadAllText.Text = _vru.FedNames;
            VLoadScope.ItemsSource = Props.FedScopes.Select(j => new ChoiceItem(j.Item2, j.Item1)).ToArray();
            // An unknown load scope falls back to the last scope entry.
            VLoadScope.SelectedItem = VLoadScope.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, _vru.LoadScope)) ?? VLoadScope.Items.Cast<ChoiceItem>().Last();
            // The inputs card appears only for two or more inputs, and SaveVru writes the input
            // fields only under the same condition.
            if (_vru.Inputs.Count >= 2) {
                VInputsCard.Visibility = Visibility.Visible;
                VInputsText.Text = string.Join(StringTable.Fc(), _vru.Inputs.Select(j => $"{StringTable.bOk()}{j.Num}{StringTable.mW()}{j.Name}"));
                VInMode.ItemsSource = new[] {
                    new ChoiceItem(StringTable.cMg(), StringTable.GetString65()),
                    new ChoiceItem(StringTable.cMH(), StringTable.GetString300()),
                    new ChoiceItem(StringTable.cMh(), StringTable.adt())
                };
                // Only the two measured modes are kept as stored; any other stored mode, including
                // none, selects the StringTable.GetString65() entry.
                VInMode.SelectedItem = VInMode.Items.Cast<ChoiceItem>().First(j => object.Equals(j.Value,
                    _vru.InputMode == StringTable.GetString300() || _vru.InputMode == StringTable.adt() ? _vru.InputMode : StringTable.GetString65()));
                // Entries for inputs 1 and 2 carry the matching input's name when it has one; any
                // WorkInput other than 2 selects input 1.
                VWork.ItemsSource = new[] { 1, 2 }.Select(n => {
                    var input = _vru.Inputs.FirstOrDefault(i => i.Num == n).Name;
                    return new ChoiceItem($"{StringTable.bOk()}{n}" + (input is { Length: > 0 } ? StringTable.mW() + input : StringTable.GetString30()), n);
                }).ToArray();
                VWork.SelectedItem = VWork.Items.Cast<ChoiceItem>().First(j => object.Equals(j.Value, _vru.WorkInput == 2 ? 2 : 1));
                VEm1.Text = FormatNullableKw(_vru.Em1Kw);
                VEm2.Text = FormatNullableKw(_vru.Em2Kw);
                VEmT.Text = FormatNullableKw(_vru.EmTotalKw);
                VEmCos.Text = FormatNullableKw(_vru.EmCos);
                VEmKu.Text = FormatNullableKw(_vru.EmKu);
                // Editing a measured value re-runs EmWarn, which also rebuilds the summary when
                // not loading.
                VInMode.SelectionChanged += (_, _) => VruSplitShow();
                foreach (var box in new[] { VEm1, VEm2, VEmT, VEmCos }) box.TextChanged += (_, _) => EmWarn();
                VruSplitShow();
            }
            VKind.ItemsSource = new[] { new ChoiceItem(StringTable.cMI(), false), new ChoiceItem(StringTable.CJc(), true) };
            VKind.SelectedItem = VKind.Items.Cast<ChoiceItem>().First(j => object.Equals(j.Value, _vru.Cable));
            // If the VRU is not three-phase but some consumer is, the VRU is raised to three
            // phases and _phasesHealed records it for the info text. All consumers then take the
            // VRU's phase count, which SaveCurrent and SaveVru keep doing.
            _phasesHealed = _vru.Phases != 3 && _items.Any(j => j.Phases == 3);
            if (_phasesHealed) _vru.Phases = 3;
            foreach (var consumer in _items) consumer.Phases = _vru.Phases;
            // Under a phase rule there is an extra entry with value 0; SaveVru reads 0 as "take
            // the phases from HousePhaseRule".
            VPhases.ItemsSource = _vru.PhaseRule
                ? new[] { new ChoiceItem(StringTable.Tc(), 0), new ChoiceItem(StringTable.cMi(), 1), new ChoiceItem(StringTable.cMJ(), 3) }
                : new[] { new ChoiceItem(StringTable.cls(), 1), new ChoiceItem(StringTable.clT(), 3) };
            // The value-0 entry is selected only when a rule applies, the phases are not manual
            // and were not just raised; otherwise 3 or 1 follows _vru.Phases.
            VPhases.SelectedItem = VPhases.Items.Cast<ChoiceItem>().First(j => object.Equals(j.Value,
                _vru.PhaseRule && !_vru.PhasesManual && !_phasesHealed ? 0 : _vru.Phases == 3 ? 3 : 1));
            VTu.Text = _vru.TuKw is { } tu ? App.Num(tu, StringTable.eW()) : StringTable.GetString30();
            VEstate.IsChecked = _vru.Estate;
            // TU load and estate feed HousePhaseRule, so each change stores the VRU and redraws
            // the phase advice at once.
            VTu.TextChanged += (_, _) => { if (!_loading) { SaveVru(); RefreshChoice(); } };
            VEstate.Click += (_, _) => { if (!_loading) { SaveVru(); RefreshChoice(); } };
            VMaterial.ItemsSource = new[] { new ChoiceItem(StringTable.cMj(), StringTable.aep()), new ChoiceItem(StringTable.cMK(), StringTable.CMq()) };
            // Any material other than StringTable.CMq() is shown as the StringTable.aep() entry.
            VMaterial.SelectedItem = VMaterial.Items.Cast<ChoiceItem>().First(j => object.Equals(j.Value, _vru.Material == StringTable.CMq() ? StringTable.CMq() : StringTable.aep()));
            VLaying.ItemsSource = new[] { new ChoiceItem(StringTable.cMk(), true), new ChoiceItem(StringTable.cML(), false) };
            VLaying.SelectedItem = VLaying.Items.Cast<ChoiceItem>().First(j => object.Equals(j.Value, _vru.InGround));
            VEntry.SelectionChanged += (_, _) => { if (!_loading) { SaveVru(); VruWarn(); } };
            // The ground choices depend on whether EntryGround is still unset; an unmatched value
            // falls back to the first entry.
            VGround.ItemsSource = DistributionBoard.EntryGroundChoices(_vru.EntryGround.Length == 0).Select(j => new ChoiceItem(j.Item2, j.Item1)).ToArray();
            VGround.SelectedItem = VGround.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, _vru.EntryGround)) ?? VGround.Items[0];
            VGround.SelectionChanged += (_, _) => { if (!_loading) SaveVru(); };
            // The meter box is ticked unless the stored meter is StringTable.pp(), the value
            // SaveVru writes when metering is off.
            VMeterOn.IsChecked = _vru.Meter != StringTable.pp();
            VMeter.SelectedItem = VMeter.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, _vru.Meter)) ?? VMeter.Items[0];
            VMeter.IsEnabled = VMeterOn.IsChecked == true;
            // Touching either meter control sets _meterTouched, after which AutoMeter stops
            // turning the meter off on a kind change.
            VMeterOn.Click += (_, _) => { if (!_loading) { _meterTouched = true; VMeter.IsEnabled = VMeterOn.IsChecked == true; SaveVru(); } };
            VMeter.SelectionChanged += (_, _) => { if (!_loading) { _meterTouched = true; SaveVru(); } };
            _loading = false;
            // VSection is included here; VruLayShow rebuilds its items with _loading raised, so
            // its own refills do not re-enter.
            foreach (var box in new[] { VKind, VSection, VMaterial, VLaying }) box.SelectionChanged += (_, _) => { if (!_loading) { SaveVru(); VruLayShow(); } };
            // A user phase choice stops AutoPhases and drops the raised-phase note. The current
            // consumer is saved before SaveVru copies the new phases into all consumers.
            VPhases.SelectionChanged += (_, _) => { if (!_loading) { _phasesTouched = true; _phasesHealed = false; SaveCurrent(); SaveVru(); VruLayShow(); Refresh(); } };
            VruLayShow();
        }
        // The first consumer is selected when any exist; Refresh then fills the editor and,
        // through RefreshSummary, the list.
        _current = _items.Count > 0 ? 0 : -1;
        RefreshSummary();
        Refresh();

        // Lets handlers clear RowDefault on the current consumer, with the range check.
        void ResetRowDefault() {
            if (_current >= 0 && _current < _items.Count) _items[_current].RowDefault = false;
        }

        // Puts a new consumer on _lines.Default, the last line picked, when lines are in use.
        Consumer WithCircuit(Consumer consumer) {
            if (_lines is not null) consumer.Circuit = _lines.Default;
            return consumer;
        }
    }

    /// <summary>
    /// Rebuilds the VRU cable or overhead controls from _vru: the section list, the entry list,
    /// visibility and the info text. A cable takes the sorted sections of the selected material
    /// from the reference cable keys; overhead uses the service section table. The section and
    /// entry shown are written back to _vru, so a stored value that the new list lacks is replaced.
    /// The method ends with RefreshChoice.
    /// </summary>
    private void VruLayShow() {
        if (_vru is null) return;
        _loading = true;
        try {
            var sections = _vru.Cable
                ? NetCalc.Reference.Cables.Keys.Where(cable => cable.Item1 == _vru.Material).Select(cable => cable.Item2).OrderBy(j => j).ToList()
                : App.Tables.ServiceSections;
            VSection.ItemsSource = sections.Select(j => new ChoiceItem($"{j}{StringTable.BNs()}", j)).ToArray();
            // If the stored section is not offered, the first offered one is selected and stored;
            // with an empty list _vru.Section is kept.
            VSection.SelectedItem = VSection.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, _vru.Section))
                ?? (VSection.Items.Count > 0 ? VSection.Items[0] : null);
            _vru.Section = VSection.SelectedItem is ChoiceItem section && section.Value is int value ? value : _vru.Section;

            var cableShown = _vru.Cable ? Visibility.Visible : Visibility.Collapsed;
            VCablePanel.Visibility = VLayLabel.Visibility = VMarkLabel.Visibility = VMark.Visibility = cableShown;
            VEntryLabel.Text = _vru.Cable ? StringTable.cEu() : StringTable.cMl();
            VEntry.ToolTip = _vru.Cable ? StringTable.cMm() : StringTable.cMM();
            // The cable list starts with a placeholder entry. The overhead list falls back to a
            // single StringTable.cMN() entry when the reference has no air entries, so VEntry
            // always has an item to select.
            VEntry.ItemsSource = _vru.Cable
                ? new[] { new ChoiceItem(StringTable.cEU(), StringTable.GetString30()) }
                    .Concat(App.Reference.CableEntries.Select(x => new ChoiceItem(x.Item3, x.Item1))).ToArray()
                : App.Reference.AirEntries.Select(x => new ChoiceItem(x.Item2, x.Item1))
                    .DefaultIfEmpty(new ChoiceItem(StringTable.cMN(), StringTable.GetString30())).ToArray();
            // An unmatched entry value falls back to the first item, and the next line keeps
            // _vru.CableEntry in step with VEntry.
            VEntry.SelectedItem = VEntry.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, _vru.CableEntry)) ?? VEntry.Items[0];
            _vru.CableEntry = (VEntry.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString30();
            VEntryLabel.Visibility = VEntry.Visibility = Visibility.Visible;
            VruWarn();

            // Wire count for the info line: 4 for three phases, 2 otherwise.
            var wires = _vru.Phases == 3 ? 4 : 2;
            var info = new List<string>();
            // For an overhead input with a known length, a probe consumer carries the VRU's
            // phases, section and length into ServiceWarning. With no warning, the line states
            // wires and section instead.
            if (!_vru.Cable && _vru.LengthM.HasValue) {
                var probe = new Consumer { Phases = _vru.Phases, ServiceSection = _vru.Section, ServiceLengthM = _vru.LengthM };
                var warning = App.Tables.ServiceWarning(probe, _iceRegion);
                info.Add(warning is null
                    ? $"{StringTable.cMn()}{wires}{StringTable.Pk()}{_vru.Section}{StringTable.cMO()}"
                    : StringTable.rq() + warning + StringTable.cMo());
            }
            if (_phasesHealed) info.Add(StringTable.cMP());
            if (_vru.Cable) info.Add(StringTable.cMp());
            VInfo.Text = string.Join(StringTable.GetString63(), info);
            VInfo.Visibility = info.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        } finally {
            // Cleared in finally so an exception while filling cannot leave every handler muted.
            _loading = false;
        }
        RefreshChoice();
    }

    /// <summary>
    /// Measured load fields appear only for the two measured input modes. The total is hidden in
    /// the split mode, where EmWarn passes no total, and the working-input choice is shown only
    /// when not measured.
    /// </summary>
    private void VruSplitShow() {
        var mode = (VInMode.SelectedItem as ChoiceItem)?.Value as string;
        var measured = mode == StringTable.GetString300() || mode == StringTable.adt();
        VEmGrid.Visibility = measured ? Visibility.Visible : Visibility.Collapsed;
        VEmT.Visibility = VEmTLabel.Visibility = SplitSelected ? Visibility.Collapsed : Visibility.Visible;
        VWork.Visibility = VWorkLabel.Visibility = measured ? Visibility.Collapsed : Visibility.Visible;
        EmWarn();
    }

    private void VruWarn() {
        // The warning appears only for a cable VRU whose selected entry has an empty value or when
        // none is selected.
        VEntryWarn.Visibility = _vru is { Cable: true } && ((VEntry.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString30()).Length == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private double TotalLoad() => LoadOf(_items);

    /// <summary>
    /// Computes the load in kW of the given consumers with the current method; any exception from
    /// the calculator yields 0, which callers treat as no load to show.
    /// </summary>
    private double LoadOf(IReadOnlyList<Consumer> consumers) {
        try {
            return new NetworkCalculator(NetCalc.Reference).Load(consumers, MethodValue).Kw;
        } catch {
            return 0;
        }
    }

    /// <summary>
    /// Builds the list text for one consumer: with lines outside VRU mode it starts with the line
    /// name, or StringTable.cMQ() for circuit 0. The computed load is appended unless it is 0 or
    /// repeats the entered power of a single non-house item. For example, PowerKw 10 with Count 1
    /// and a computed 10.003 kW differ by less than 0.005, so no suffix is added.
    /// </summary>
    private string ItemText(Consumer consumer) {
        var text = ConsumerText.Line(consumer);
        if (_lines is not null && _vru is null)
            text = (consumer.Circuit == 0 ? StringTable.cMQ() : _lines.Name(consumer.Circuit)) + StringTable.GetString313() + text;
        var kw = LoadOf(new[] { consumer });
        var same = consumer.Kind != ConsumerKind.House && consumer.Count <= 1 && consumer.PowerKw is { } power && Math.Abs(power - kw) < 0.005;
        return kw > 0 && !same ? text + StringTable.cMq() + App.Num(kw, StringTable.eX()) + StringTable.Xj() : text;
    }

    /// <summary>
    /// Gets the house input phase rule only when the VRU uses a phase rule; a calculator exception
    /// counts as no rule.
    /// </summary>
    private InputPhaseRule? HousePhaseRule() {
        if (_vru is not { PhaseRule: true }) return null;
        try {
            // Reads the VRU's growth, TU, estate and heating settings, so SaveVru must store them
            // first for the advice to match the screen.
            return new NetworkCalculator(NetCalc.Reference).HouseInputPhases(_items, MethodValue, _vru.GrowthPercent, _vru.TuKw, _vru.Estate, _vru.HeatThreePhase);
        } catch {
            return null;
        }
    }

    /// <summary>
    /// Fills the phase advice panel. With a house phase rule, the text joins the rule's basis and
    /// note and is highlighted when a manual choice disagrees or a note exists. Without a rule, the
    /// total load is compared with the single-phase limit. For example, a 15 kW limit and 18 kW
    /// total on a single-phase VRU give the warning colour and VPhasesFix, which then selects three
    /// phases.
    /// </summary>
    private void RefreshChoice() {
        if (_vru is null) return;
        // The TU field is offered only under a phase rule when every consumer is a house.
        var houses = _vru.PhaseRule && _items.Count > 0 && _items.All(j => j.Kind == ConsumerKind.House);
        VTuPanel.Visibility = VTuLabel.Visibility = houses ? Visibility.Visible : Visibility.Collapsed;
        var rule = HousePhaseRule();
        if (rule is not null) {
            var off = _vru.PhasesManual && _vru.Phases != rule.Phases;
            VPhasesAdvice.Text = (_vru.PhasesManual ? $"{StringTable.cMr()}{_vru.Phases}{StringTable.cMS()}" : StringTable.cMR())
                + rule.Basis + StringTable.GetString203()
                + (rule.Note.Length > 0 ? StringTable.GetString10878() + rule.Note + StringTable.GetString203() : StringTable.GetString30())
                + (!_vru.PhasesManual && _items.Any(j => j.HeatingKw.HasValue || j.HotWaterKw.HasValue) ? StringTable.cMs() : StringTable.GetString30());
            VPhasesAdvice.Foreground = TryFindResource(off || rule.Note.Length > 0 ? StringTable.Text825() : StringTable.Text772()) as Brush ?? Brushes.Gray;
            VPhasesFix.Content = StringTable.cMT();
            VPhasesFix.Visibility = _vru.PhasesManual ? Visibility.Visible : Visibility.Collapsed;
            VPhasesPanel.Visibility = Visibility.Visible;
            return;
        }
        VPhasesFix.Content = StringTable.cMt();
        // No advice is shown when the reference has no positive limit or the total load is not
        // positive.
        var limit = NetCalc.Reference.SinglePhaseInputMaxKw;
        var total = TotalLoad();
        if (limit <= 0 || total <= 0) {
            VPhasesPanel.Visibility = Visibility.Collapsed;
            return;
        }
        // The 1e-9 margin keeps a total equal to the limit from counting as over it.
        var over = total > limit + 1e-9;
        var wrong = over && _vru.Phases == 1;
        var source = NetCalc.Reference.SinglePhaseInputSource;
        VPhasesAdvice.Text = wrong
            ? $"{StringTable.Bgt()}{App.Num(total, StringTable.eX())}{StringTable.cMV()}{App.Num(limit, StringTable.eW())}{StringTable.cMW()}{source}{StringTable.GetString203()}"
            : over
                ? $"{StringTable.Bgt()}{App.Num(total, StringTable.eX())}{StringTable.cMV()}{App.Num(limit, StringTable.eW())}{StringTable.cMv()}"
                : $"{StringTable.Bgt()}{App.Num(total, StringTable.eX())}{StringTable.cMU()}{App.Num(limit, StringTable.eW())}{StringTable.cMu()}";
        VPhasesAdvice.Foreground = TryFindResource(wrong ? StringTable.Text825() : StringTable.Text772()) as Brush ?? Brushes.Gray;
        VPhasesFix.Visibility = wrong ? Visibility.Visible : Visibility.Collapsed;
        VPhasesPanel.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Display text for a stored method value; an unknown value maps to StringTable.GetString30().
    /// </summary>
    private static string MethodName(string method) {
        if (method == StringTable.PJ()) return StringTable.clr();
        if (method == StringTable.xI()) return StringTable.clS();
        return StringTable.GetString30();
    }

    private void UpdateMethodLine() {
        var method = MethodValue;
        MethodLine.Text = method is null ? StringTable.cMx() : StringTable.cMw() + MethodName(method) + StringTable.cMX();
    }

    private static Consumer WithHouseDefaults(Consumer consumer) => App.HouseDefaults(consumer);

    /// <summary>
    /// With nothing selected, a new consumer of that kind is added. Otherwise the editor is saved,
    /// and only on a real kind change does the consumer get Guard's default cos φ,
    /// App.HouseDefaults and the meter rule; the same kind again only redraws.
    /// </summary>
    private void SetKind(ConsumerKind kind) {
        if (_loading) return;
        if (_current < 0 || _current >= _items.Count) {
            AddConsumer(WithHouseDefaults(new Consumer { Kind = kind }));
            AutoMeter(kind);
            return;
        }
        SaveCurrent();
        var consumer = _items[_current];
        if (consumer.Kind != kind) {
            consumer.Kind = kind;
            Guard(consumer);
            WithHouseDefaults(consumer);
            AutoMeter(kind);
        }
        Refresh();
    }

    /// <summary>
    /// In VRU mode, switching to production or other turns metering off unless the user has touched
    /// the meter controls. _loading is raised around the control changes so the meter handlers do
    /// not set _meterTouched.
    /// </summary>
    private void AutoMeter(ConsumerKind kind) {
        if (_vru is null || _meterTouched || kind is not (ConsumerKind.Production or ConsumerKind.Other)) return;
        var loading = _loading;
        _loading = true;
        VMeterOn.IsChecked = false;
        VMeter.IsEnabled = false;
        _loading = loading;
        _vru.Meter = StringTable.pp();
    }

    /// <summary>
    /// Runs on OK. In building mode with a total above 12 kW, a single-phase VRU that the user has
    /// not set by hand is switched to three phases. Only the combo box changes here, with handlers
    /// muted, and SaveVru reads it next. For example, 14 kW selects 3, while exactly 12 kW leaves
    /// 1.
    /// </summary>
    private void AutoPhases() {
        if (_vru is null || _phasesTouched || !BuildingMode || _vru.Phases == 3) return;
        if (_items.Count == 0 || TotalLoad() <= 12) return;
        var loading = _loading;
        _loading = true;
        VPhases.SelectedItem = VPhases.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, 3)) ?? VPhases.SelectedItem;
        _loading = loading;
    }

    /// <summary>
    /// Null matches only null; two values match within 1e-9.
    /// </summary>
    private static bool SameValue(double? first, double? second) =>
        first.HasValue ? second.HasValue && Math.Abs(first.Value - second.Value) < 1e-9 : !second.HasValue;

    /// <summary>
    /// Fills the current consumer from a rate-table row. The evening value wins as power, falling
    /// back to the day value, and the row values go into _picked so a later hand edit of power
    /// clears the source. In building mode an empty building field takes the row group without
    /// trailing colons and spaces, or the row name if nothing is left.
    /// </summary>
    private void PickFromStp() {
        if (_current < 0 || _current >= _items.Count) return;
        SaveCurrent();
        var consumer = _items[_current];
        var row = AcadTools.RateTablePicker.ShowPicker(StringTable.GetString30());
        // With a null row nothing changes, although the editor has already been saved.
        if (row is null) return;
        consumer.Name = row.Title;
        consumer.PowerKw = row.EveningKw ?? row.DayKw;
        consumer.PowerDayKw = row.DayKw;
        consumer.Source = row.Source;
        _picked[consumer] = (consumer.PowerKw, consumer.PowerDayKw, consumer.Source);
        if (BuildingMode && VBuilding.Text.Trim().Length == 0) {
            var group = row.Group.TrimEnd(':', ' ');
            VBuilding.Text = group.Length > 0 ? group : row.Name;
        }
        Refresh();
    }

    /// <summary>
    /// Shows the conversion panel only for public, production or other consumers when exactly one
    /// power field is filled and Stp51 has rows. If no row is chosen yet, a default row is picked
    /// by kind, with _loading raised so K51Row's handler does not re-enter. The hint names which
    /// value was given and the row's coefficients.
    /// </summary>
    private void UpdateMotorLine() {
        var other = _current >= 0 && _current < _items.Count
            && _items[_current].Kind is ConsumerKind.Public or ConsumerKind.Production or ConsumerKind.Other;
        // The != between two bools is an exclusive or: true when power or day power is filled but
        // not both.
        var oneGiven = (FPower.Text.Trim().Length > 0) != (FPowerDay.Text.Trim().Length > 0);
        K51Panel.Visibility = other && oneGiven && K51Row.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        if (K51Panel.Visibility != Visibility.Visible) return;
        if (K51Row.SelectedItem is null) {
            var loading = _loading;
            _loading = true;
            var want = _items[_current].Kind == ConsumerKind.Production ? StringTable.cMy() : StringTable.cMY();
            K51Row.SelectedItem = K51Row.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, want)) ?? K51Row.Items[0];
            _loading = loading;
        }
        var row = NetCalc.Reference.Stp51.FirstOrDefault(r => object.Equals(r.Item1, (K51Row.SelectedItem as ChoiceItem)?.Value));
        var given = FPower.Text.Trim().Length > 0 ? StringTable.cMz() : StringTable.cMZ();
        K51Hint.Text = $"{StringTable.cmA()}{given}{StringTable.cma()}{StringTable.cmB()}{row.Item1}{StringTable.cmb()}{App.Num(row.Item2, StringTable.eW())}{StringTable.cmC()}{App.Num(row.Item3, StringTable.eW())}{StringTable.cmc()}";
    }

    /// <summary>
    /// Derives both powers from the one entered using the chosen Stp51 row: power = Item3 × value
    /// and day = Item2 × value. For example, 10 kW with Item2 0.6 and Item3 0.9 fills 9 and 6. The
    /// power field is read when filled, otherwise the day field, and an invalid number stops here.
    /// _picked is dropped because the values no longer come from a picked row.
    /// </summary>
    private void ConvertPower() {
        if (_current < 0 || _current >= _items.Count) return;
        var row = NetCalc.Reference.Stp51.FirstOrDefault(r => object.Equals(r.Item1, (K51Row.SelectedItem as ChoiceItem)?.Value));
        if (row.Item1 is null) return;
        if (ReadNumber(FPower.Text.Trim().Length > 0 ? FPower : FPowerDay, null, StringTable.cmD()) is not { } kw) return;
        FPower.Text = NumText(row.Item3 * kw);
        FPowerDay.Text = NumText(row.Item2 * kw);
        SaveCurrent();
        var consumer = _items[_current];
        var note = $"{StringTable.cmd()}{row.Item1}{StringTable.cmE()}{App.Num(row.Item2, StringTable.eW())}{StringTable.cme()}{App.Num(row.Item3, StringTable.eW())}{StringTable.cmF()}{App.Num(kw, StringTable.eW())}{StringTable.Xj()}";
        // The note is appended to a non-blank source that lacks the StringTable.cmf() marker;
        // otherwise it replaces the source.
        consumer.Source = consumer.Source.Trim().Length > 0 && !consumer.Source.Contains(StringTable.cmf()) ? consumer.Source.Trim() + StringTable.Fc() + note : note;
        _picked.Remove(consumer);
        Refresh();
    }

    /// <summary>
    /// Reads a measured value. Commas become dots, StringTable.GetString53() is removed, and zero
    /// is accepted, unlike ReadNumber; negative or unparsable text gives null.
    /// </summary>
    private static double? ParseEm(TextBox box) =>
        double.TryParse(box.Text.Trim().Replace(',', '.').Replace(StringTable.GetString53(), StringTable.GetString30()), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value >= 0
            ? value
            : null;

    /// <summary>
    /// Shows the gap sentence, or without a gap whatever EmProblem reports, with the total ignored
    /// in split mode. The warning stays hidden while the measured grid is hidden, and the summary
    /// is rebuilt unless a fill is in progress.
    /// </summary>
    private void EmWarn() {
        var gap = EmGap();
        var problem = gap is null
            ? DistributionBoard.EmProblem(ParseEm(VEm1), ParseEm(VEm2), SplitSelected ? null : ParseEm(VEmT), !SplitSelected)
            : DistributionBoard.EmSentence(gap) + StringTable.GetString203();
        VEmWarn.Text = problem ?? StringTable.GetString30();
        VEmWarn.Visibility = problem is null || VEmGrid.Visibility != Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        VEmHint.Text = gap is null ? StringTable.cmH() : SplitSelected ? StringTable.cmg() : StringTable.cmG();
        if (!_loading) RefreshSummary();
    }

    /// <summary>
    /// Returns null while the measured grid is hidden. A cos φ in (0, 1] is passed on, a non-empty
    /// invalid one as -1 to keep it apart from the null of an empty box.
    /// </summary>
    private string? EmGap() {
        if (VEmGrid.Visibility != Visibility.Visible) return null;
        double? cos = null;
        if (ParseEm(VEmCos) is { } value && value > 0 && value <= 1) cos = value;
        else if (VEmCos.Text.Trim().Length != 0) cos = -1;
        return DistributionBoard.EmGap(ParseEm(VEm1), ParseEm(VEm2), ParseEm(VEmT), cos, !SplitSelected);
    }

    private bool SplitSelected => (VInMode.SelectedItem as ChoiceItem)?.Value as string == StringTable.adt();

    /// <summary>
    /// True in VRU mode when there is at least one consumer and none is a house or lighting;
    /// building fields then replace the address.
    /// </summary>
    private bool BuildingMode => _vru is not null && _items.Count > 0
        && _items.All(j => j.Kind is ConsumerKind.Public or ConsumerKind.Production or ConsumerKind.Other);

    /// <summary>
    /// Writes the VRU controls into _vru. Building mode stores the building fields and clears the
    /// name; otherwise the address is joined from name and number and the building fields are
    /// cleared. TuKw and Estate are stored before the phase lines, because HousePhaseRule reads
    /// them when the value-0 entry is selected.
    /// </summary>
    private void SaveVru() {
        if (_vru is null) return;
        if (BuildingMode) {
            _vru.Building = VBuilding.Text.Trim();
            _vru.GpNumber = VGp.Text.Trim();
            _vru.Board = VBoard.Text.Trim();
            _vru.Name = StringTable.GetString30();
            _vru.GroupKo = ReadNumber(VGroupKo, 1, StringTable.cmh());
            _vru.GroupKoSource = VGroupKoSource.Text.Trim();
            if (_vru.FedNames.Length > 0 && VLoadScope.SelectedItem is ChoiceItem scope)
                _vru.LoadScope = scope.Value as string ?? _vru.LoadScope;
        } else {
            _vru.Building = _vru.GpNumber = _vru.Board = StringTable.GetString30();
            _vru.GroupKo = null;
            _vru.GroupKoSource = StringTable.GetString30();
            _vru.Name = DistributionBoard.JoinAddress(VName.Text, VNumber.Text);
        }
        if (_vru.Inputs.Count >= 2) {
            var mode = (VInMode.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString65();
            var work = (VWork.SelectedItem as ChoiceItem)?.Value is 2 ? 2 : 1;
            // A measured mode is stored as is. Otherwise StringTable.GetString65() is stored only
            // when a mode was set before or input 2 is chosen, else StringTable.GetString30();
            // WorkInput is written only when the resulting mode is non-empty.
            _vru.InputMode = mode == StringTable.GetString300() || mode == StringTable.adt()
                ? mode
                : _vru.InputMode.Length != 0 || work != 1 ? StringTable.GetString65() : StringTable.GetString30();
            if (_vru.InputMode.Length != 0) _vru.WorkInput = work;
            _vru.Em1Kw = ParseEm(VEm1);
            _vru.Em2Kw = ParseEm(VEm2);
            _vru.EmTotalKw = ParseEm(VEmT);
            // Cos φ and usage factor are kept only in (0, 1]; anything else is stored as null.
            _vru.EmCos = ParseEm(VEmCos) is { } cos && cos > 0 && cos <= 1 ? cos : null;
            _vru.EmKu = ParseEm(VEmKu) is { } ku && ku > 0 && ku <= 1 ? ku : null;
        }
        _vru.CableMark = VMark.Text.Trim();
        _vru.Cable = (VKind.SelectedItem as ChoiceItem)?.Value is true;
        var phases = (VPhases.SelectedItem as ChoiceItem)?.Value;
        // Unlike ReadNumber, a bad or non-positive TU value is stored as null without any message.
        _vru.TuKw = double.TryParse(VTu.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var tu) && tu > 0 ? tu : null;
        _vru.Estate = VEstate.IsChecked == true;
        // Phases count as manual whenever a phase rule exists and the user picked 1 or 3; entry 0
        // leaves the rule in charge.
        _vru.PhasesManual = _vru.PhaseRule && phases is not 0;
        // Entry 0 takes the rule's phases, keeping the old value when there is no rule; any value
        // other than 3 stores 1.
        _vru.Phases = phases is 0 ? HousePhaseRule()?.Phases ?? _vru.Phases : phases is 3 ? 3 : 1;
        // Every consumer follows the VRU's phase count.
        foreach (var consumer in _items) consumer.Phases = _vru.Phases;
        _vru.Section = (VSection.SelectedItem as ChoiceItem)?.Value as int? ?? _vru.Section;
        _vru.Material = (VMaterial.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.aep();
        // Laying counts as in-ground unless the false entry is selected, including when nothing is
        // selected.
        _vru.InGround = (VLaying.SelectedItem as ChoiceItem)?.Value is not false;
        _vru.CableEntry = (VEntry.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString30();
        _vru.EntryGround = (VGround.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString30();
        // Metering on with no kind selected stores StringTable.adt(), the value of MeterItems'
        // first entry.
        _vru.Meter = VMeterOn.IsChecked == true
            ? (VMeter.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.adt()
            : StringTable.pp();
    }

    /// <summary>
    /// Row label, followed by its First value when present.
    /// </summary>
    private static string RowText(TableRow row) =>
        row.First.HasValue ? row.Label + StringTable.mW() + App.Num(row.First.Value, StringTable.eW()) + StringTable.cmI() : row.Label;

    /// <summary>
    /// Saves first so the previous consumer keeps its edits, then selects the new item and focuses
    /// the name box when it is shown.
    /// </summary>
    private void AddConsumer(Consumer consumer) {
        SaveCurrent();
        _items.Add(consumer);
        _current = _items.Count - 1;
        RefreshSummary();
        Refresh();
        if (FName.IsVisible) FName.Focus();
    }

    private static string NumText(double? value) =>
        value.HasValue ? App.Num(value.Value, StringTable.eY()) : StringTable.GetString30();

    /// <summary>
    /// Parses a positive number from a text box, accepting a comma separator and dropping
    /// StringTable.GetString53(); text starting with StringTable.GetString203() gets
    /// StringTable.GetString342() in front. Blank text gives null without error. Unparsable,
    /// non-positive or above-max text gives null, records a message in _bad and colours the border,
    /// and a good value clears both. For example, with max 1 the text "1,2" becomes 1.2, fails the
    /// limit and yields null.
    /// </summary>
    private double? ReadNumber(TextBox box, double? max = null, string? what = null) {
        var text = box.Text.Trim().Replace(',', '.').Replace(StringTable.GetString53(), StringTable.GetString30());
        if (text.StartsWith(StringTable.GetString203())) text = StringTable.GetString342() + text;
        string? error = null;
        double? result = null;
        if (text.Length > 0) {
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                error = StringTable.GetString205() + box.Text.Trim() + StringTable.cmi();
            else if (value <= 0)
                error = StringTable.GetString205() + box.Text.Trim() + StringTable.cmJ();
            else if (max is { } limit && value > limit)
                error = StringTable.GetString205() + box.Text.Trim() + StringTable.cmj() + App.Num(limit, StringTable.eW());
            else
                result = value;
        }
        if (error is null) {
            _bad.Remove(box);
            box.ClearValue(Control.BorderBrushProperty);
        } else {
            _bad[box] = (what ?? StringTable.cmK()) + StringTable.mV() + error;
            box.BorderBrush = TryFindResource(StringTable.Text780()) as Brush ?? Brushes.IndianRed;
        }
        return result;
    }

    /// <summary>
    /// Rebuilds the consumer list, the summary and the current consumer's missing-data notes with
    /// _loading raised, then updates the phase advice. A consumer lacking data is named, or shown
    /// by its 1-based position. In VRU mode the summary gives kind or count and load, plus phases
    /// and cable or wire section unless on a cable line without a known length.
    /// </summary>
    private void RefreshSummary() {
        _loading = true;
        try {
            // Items gets a new list, so the selection is set again from _current on the next line
            // with handlers muted.
            Items.ItemsSource = _items.Select(ItemText).ToList();
            Items.SelectedIndex = _current;
            Duplicate.IsEnabled = Remove.IsEnabled = _current >= 0;
            var missing = new List<string>();
            for (var i = 0; i < _items.Count; i++) {
                var gaps = ConsumerText.Missing(_items[i], MethodValue, App.Tables);
                if (gaps.Count > 0)
                    missing.Add((_items[i].Name.Length > 0 ? _items[i].Name : StringTable.cmk() + (i + 1)) + StringTable.mV() + string.Join(StringTable.GetString223(), gaps));
            }
            if (_vru is not null && EmGap() is { } gap) missing.Add(StringTable.cmL() + DistributionBoard.EmSentence(gap));
            // Houses are summed by Count, so one row of 20 houses adds 20.
            var houses = _items.Where(j => j.Kind == ConsumerKind.House).Sum(j => j.Count);
            var missingText = missing.Count == 0 ? StringTable.cmM() : StringTable.cml() + string.Join(StringTable.Fc(), missing) + StringTable.GetString203();
            var badText = _bad.Count == 0 ? StringTable.GetString30() : StringTable.cmm() + string.Join(StringTable.Fc(), _bad.Values) + StringTable.cmN();
            if (_vru is not null) {
                var kw = _items.Count > 0 ? TotalLoad() : 0;
                LoadLine.Text = kw > 0 ? StringTable.cmn() + App.Num(kw, StringTable.eX()) + StringTable.Xj() : StringTable.GetString30();
                LoadLine.Visibility = kw > 0 ? Visibility.Visible : Visibility.Collapsed;
                var parts = new List<string> {
                    _items.Count != 1 ? $"{StringTable.cmO()}{_items.Count}" : Capitalize(ConsumerText.KindName(_items[0].Kind))
                };
                if (kw > 0) parts.Add(App.Num(kw, StringTable.eX()) + StringTable.Xj());
                if (!_onKl || _vru.LengthM.HasValue) parts.Add(_vru.Phases == 3 ? StringTable.clT() : StringTable.cls());
                if (!_onKl || _vru.LengthM.HasValue)
                    parts.Add(_vru.Cable
                        ? $"{StringTable.cmo()}{(_vru.CableMark.Length > 0 ? _vru.CableMark + StringTable.GetString53() : StringTable.GetString30())}{_vru.Section}{StringTable.BNs()}"
                        : $"{StringTable.CGP()}{(_vru.Phases == 3 ? 4 : 2)}{StringTable.Pk()}{_vru.Section}");
                if (_vru.LengthM is { } length) parts.Add(App.Num(length, StringTable.qB()) + StringTable.SU());
                // With no consumers, only the StringTable.cmP() text and any input errors are
                // shown.
                Summary.Text = _items.Count == 0 ? StringTable.cmP() + badText : string.Join(StringTable.GetString223(), parts) + missingText + badText;
            } else {
                var kw = _items.Count > 0 ? TotalLoad() : 0;
                // Outside VRU mode the summary gives the total count over all rows, the house
                // count when there are any, and the load, worded differently for an existing TP.
                Summary.Text = _items.Count != 0
                    ? $"{(_tpExisting ? StringTable.cmQ() : StringTable.cmp())}{StringTable.mV()}{_items.Sum(j => j.Count)}"
                        + (houses > 0 ? $"{StringTable.cmq()}{houses}" : StringTable.GetString30())
                        + (kw > 0
                            ? (_tpExisting ? StringTable.cmr() + App.Num(kw, StringTable.eX()) + StringTable.cmS() : StringTable.cmR() + App.Num(kw, StringTable.eX()) + StringTable.Xj())
                            : StringTable.GetString30())
                        + missingText + badText
                    : StringTable.cms();
            }
            if (_current >= 0) {
                var consumer = _items[_current];
                var lines = ConsumerText.Missing(consumer, MethodValue, App.Tables).Select(j => StringTable.DxM() + j).ToList();
                // Outside VRU mode, a service-line warning for the current consumer is added after
                // its missing fields.
                if (_vru is null && App.Tables.ServiceWarning(consumer, _iceRegion) is { } warning) lines.Add(warning);
                Missing.Text = string.Join(StringTable.GetString63(), lines.Select(j => StringTable.vc() + j));
                Missing.Visibility = lines.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        } finally {
            _loading = false;
        }
        RefreshChoice();
    }

    /// <summary>
    /// Upper-cases the first character with App.Ru culture rules; empty text is returned unchanged.
    /// </summary>
    private static string Capitalize(string text) =>
        text.Length != 0 ? char.ToUpper(text[0], App.Ru) + text[1..] : text;

    /// <summary>
    /// Shows the line selector when lines are in use and either a VRU or a selected consumer is
    /// being edited, then selects its circuit with handlers muted. When no line matches, as with
    /// circuit 0, the selector gets the error border.
    /// </summary>
    private void OnLine() {
        var selected = _current >= 0 && _current < _items.Count;
        var shown = _lines is not null && (_vru is not null || selected);
        SetShown(shown, FLineLabel, FLine);
        if (!shown) return;
        var loading = _loading;
        _loading = true;
        var circuit = _vru is not null ? _lines!.VruCircuit : _items[_current].Circuit;
        FLine.SelectedItem = FLine.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, circuit));
        if (FLine.SelectedItem is null) FLine.BorderBrush = TryFindResource(StringTable.Text780()) as Brush ?? Brushes.IndianRed;
        else FLine.ClearValue(Control.BorderBrushProperty);
        _loading = loading;
    }

    private static void SetShown(bool visible, params UIElement[] items) {
        foreach (var item in items) item.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Fills the editor from the selected consumer and sets the visibility for the current mode,
    /// with _loading raised so filling controls does not save them back. It ends by calling
    /// RefreshSummary, so callers need not call both.
    /// </summary>
    private void Refresh() {
        _loading = true;
        try {
            var selected = _current >= 0 && _current < _items.Count;
            var vruMode = _vru is not null;
            var single = Single;
            Editor.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
            Empty.Visibility = selected ? Visibility.Collapsed : Visibility.Visible;
            // The empty-state text is chosen for a single VRU load, VRU mode, an existing TP or a
            // plain list, in that order.
            Empty.Text = single ? StringTable.cmu() : vruMode ? StringTable.cmU() : _tpExisting ? StringTable.cmt() : StringTable.cmT();
            HeadCard.Visibility = vruMode || selected ? Visibility.Visible : Visibility.Collapsed;
            ListPanel.Visibility = single ? Visibility.Collapsed : Visibility.Visible;
            Scroll.Margin = new Thickness(single ? 14 : 0, 4, 14, 0);
            MoreLoad.Visibility = single && selected ? Visibility.Visible : Visibility.Collapsed;
            var building = BuildingMode;
            // The address boxes appear in VRU mode outside building mode, except for an already
            // named object on a cable line.
            SetShown(vruMode && !building && (!_onKl || !_named), VNameLabel, VNameBox);
            SetShown(building, BuildingGrid);
            // Rows 0 to 2 of the building grid are hidden for a named object on a cable line;
            // later rows stay.
            foreach (UIElement child in BuildingGrid.Children)
                if (Grid.GetRow(child) <= 2) child.Visibility = _onKl && _named ? Visibility.Collapsed : Visibility.Visible;
            SetShown(single, KindLabel, KindBar);
            SetShown(selected && !single, FNameLabel, FName);
            FNameLabel.Text = vruMode ? StringTable.cmv() : StringTable.cmV();
            // The count box always appears outside VRU mode, and in VRU mode only when the count
            // is already above 1.
            SetShown(selected && (!vruMode || _items[_current].Count > 1), FCountLabel, FCount);
            SetShown(selected && !vruMode && !_tpExisting, FPhasesLabel, FPhases, PhasesHint);
            SetShown(selected && !_tpExisting, FStageLabel, FStage);
            OnLine();
            ConsumerKind? kind = selected ? _items[_current].Kind : null;
            KHouse.IsChecked = kind == ConsumerKind.House;
            KPublic.IsChecked = kind == ConsumerKind.Public;
            KProduction.IsChecked = kind == ConsumerKind.Production;
            KCustom.IsChecked = kind == ConsumerKind.Other;
            // In VRU mode the kind title gets the kind name for a list or for lighting; a single
            // load of another kind gets none, since the kind bar is shown instead.
            if (vruMode)
                KindTitle.Text = StringTable.cmW() + (selected && (!single || kind == ConsumerKind.Lighting)
                    ? StringTable.mW() + ConsumerText.KindName(kind!.Value).ToUpper(App.Ru)
                    : StringTable.GetString30());
            if (!selected) return;
            var consumer = _items[_current];
            var method = MethodValue;
            if (!vruMode) KindTitle.Text = ConsumerText.KindName(consumer.Kind).ToUpper(App.Ru);
            FName.Text = consumer.Name;
            FCount.Text = consumer.Count.ToString(CultureInfo.InvariantCulture);
            // Any phase count other than 3 is shown as single-phase.
            FPhases.SelectedItem = FPhases.Items.Cast<ChoiceItem>().First(j => object.Equals(j.Value, consumer.Phases == 3 ? 3 : 1));
            FStage.SelectedItem = FStage.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, consumer.Stage)) ?? FStage.Items[0];
            var house = consumer.Kind == ConsumerKind.House;
            HouseCard.Visibility = house ? Visibility.Visible : Visibility.Collapsed;
            OtherCard.Visibility = house ? Visibility.Collapsed : Visibility.Visible;
            if (house) {
                // Only the panel for the chosen method is shown. With no method both are hidden,
                // and SaveCurrent then leaves the consumer's stored rows untouched.
                SpPanel.Visibility = method == StringTable.PJ() ? Visibility.Visible : Visibility.Collapsed;
                StpPanel.Visibility = method == StringTable.xI() ? Visibility.Visible : Visibility.Collapsed;
                FSpDegree.SelectedItem = FSpDegree.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, consumer.SpDegree)) ?? FSpDegree.Items[0];
                var degree = (FSpDegree.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.wN();
                var flats = degree == StringTable.Qo();
                SpRowLabel.Text = flats ? StringTable.cmX() : StringTable.cmw();
                // The SP row list depends on the degree and is rebuilt on every refresh; an
                // unmatched SpRow leaves no selection.
                FSpRow.ItemsSource = App.Tables.SpRows(degree).Select(j => new ChoiceItem(RowText(j), j.Key)).ToArray();
                FSpRow.SelectedItem = FSpRow.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, consumer.SpRow));
                SpRowHint.Text = degree == StringTable.wN() ? StringTable.cmy() : degree == StringTable.clW() ? StringTable.cmY() : StringTable.cmx();
                FStpRow.SelectedItem = FStpRow.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, consumer.StpRow));
                StpRowHint.Text = StringTable.cmZ();
                FArea.Text = NumText(consumer.AreaM2);
                InstalledLabel.Text = method == StringTable.xI() ? StringTable.cNA() : StringTable.cmz();
                FInstalled.Text = NumText(consumer.InstalledKw);
                FHeating.Text = NumText(consumer.HeatingKw);
                FHotWater.Text = NumText(consumer.HotWaterKw);
                InstalledHint.Text = method is null ? StringTable.cNb() : method == StringTable.xI() ? StringTable.cNB() : StringTable.cNa();
            } else {
                // Guard also runs on display, so a non-house consumer whose cos φ is empty shows
                // the default.
                Guard(consumer);
                var light = consumer.Kind == ConsumerKind.Lighting;
                PowerLabel.Text = light ? StringTable.cNc() : StringTable.cNC();
                PowerDayLabel.Text = light ? StringTable.cNd() : StringTable.cND();
                PickStp.Visibility = light ? Visibility.Collapsed : Visibility.Visible;
                var motorKind = consumer.Kind is ConsumerKind.Production or ConsumerKind.Other;
                FMotorOn.Visibility = motorKind ? Visibility.Visible : Visibility.Collapsed;
                // The motor section is open when the consumer already is a motor, or when its box
                // was just ticked for this same object.
                var motor = motorKind && (consumer.IsMotor || FMotorOn.IsChecked == true && ReferenceEquals(_motorPending, consumer));
                FMotorOn.IsChecked = motor;
                MotorGrid.Visibility = motor ? Visibility.Visible : Visibility.Collapsed;
                FMotorKw.Text = NumText(consumer.MotorKw);
                FMotorEff.Text = NumText(consumer.MotorEff);
                FMotorKp.Text = NumText(consumer.StartRatio);
                FMotorHeavy.IsChecked = consumer.HeavyStart;
                // For a motor, SaveCurrent takes power from the motor input, so the power fields
                // and the picker are locked.
                FPower.IsEnabled = FPowerDay.IsEnabled = PickStp.IsEnabled = !motor;
                MotorInfo.Text = !motor
                    ? StringTable.GetString30()
                    : consumer.MotorInputKw is { } input
                        ? $"{StringTable.cNe()}{App.Num(consumer.MotorKw!.Value, StringTable.eW())}{StringTable.aAL()}{App.Num(consumer.MotorEff!.Value, StringTable.eY())}{StringTable.Xi()}{App.Num(input, StringTable.eW())}{StringTable.cNF()}"
                        : StringTable.cNE();
                OneLoadHint.Visibility = motorKind ? Visibility.Visible : Visibility.Collapsed;
                KExpander.Visibility = light ? Visibility.Collapsed : Visibility.Visible;
                KExpanderHead.Text = motorKind ? StringTable.cNG() : StringTable.cNf();
                KExpanderHint.Text = motorKind ? StringTable.cNg() : StringTable.GetString30();
                KExpanderHint.Visibility = motorKind ? Visibility.Visible : Visibility.Collapsed;
                // The coefficient expander opens for non-motor kinds, or when a participation
                // factor or category is set.
                KExpander.IsExpanded = !motorKind || consumer.ParticipationK.HasValue || (consumer.Category ?? StringTable.GetString30()).Length > 0;
                FPower.Text = NumText(consumer.PowerKw);
                FPowerDay.Text = NumText(consumer.PowerDayKw);
                // Clearing the row lets UpdateMotorLine choose the default row for this consumer's
                // kind.
                K51Row.SelectedItem = null;
                UpdateMotorLine();
                FCos.Text = NumText(consumer.CosPhi);
                FParticipation.Text = NumText(consumer.ParticipationK);
                FSource.Text = consumer.Source;
                FCategory.SelectedItem = FCategory.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, consumer.Category)) ?? FCategory.Items[0];
            }
            FServiceSection.SelectedItem = FServiceSection.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, consumer.ServiceSection)) ?? FServiceSection.Items[0];
            FServiceLength.Text = NumText(consumer.ServiceLengthM);
            FSeparate.IsChecked = consumer.SeparateProject;
            ServiceFields.IsEnabled = !consumer.SeparateProject;
            FMeterOn.IsChecked = consumer.Meter != StringTable.pp();
            FMeter.SelectedItem = FMeter.Items.Cast<ChoiceItem>().FirstOrDefault(j => object.Equals(j.Value, consumer.Meter)) ?? FMeter.Items[0];
            FMeter.IsEnabled = FMeterOn.IsChecked == true;
        } finally {
            _loading = false;
        }
        RefreshSummary();
    }

    /// <summary>
    /// Sets the reference default cos φ on a non-house consumer that has none, marks it as the
    /// default and returns true. Houses, consumers that already have a value and a non-positive
    /// default are left alone, and the method returns false.
    /// </summary>
    private static bool Guard(Consumer consumer) {
        var cos = NetCalc.Reference.DefaultCosPhi;
        if (consumer.Kind == ConsumerKind.House || consumer.CosPhi.HasValue || cos <= 0) return false;
        consumer.CosPhi = cos;
        consumer.CosDefault = true;
        return true;
    }

    /// <summary>
    /// Writes the editor back into the selected consumer and does nothing when none is selected.
    /// Numbers go through ReadNumber, so an invalid entry is stored as null and reported in the
    /// summary.
    /// </summary>
    private void SaveCurrent() {
        if (_current < 0 || _current >= _items.Count) return;
        var consumer = _items[_current];
        consumer.Name = FName.Text.Trim();
        // A missing, invalid or non-positive count is stored as 1.
        consumer.Count = int.TryParse(FCount.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var count) && count > 0 ? count : 1;
        consumer.Phases = _vru is null ? ((FPhases.SelectedItem as ChoiceItem)?.Value is 3 ? 3 : 1) : _vru.Phases;
        consumer.Stage = (FStage.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.ajD();
        // Outside VRU mode the line comes from the selector, 0 when none is chosen, which OK then
        // reports. In VRU mode each consumer takes the VRU line, at least 1.
        if (_lines is not null)
            consumer.Circuit = _vru is null
                ? ((FLine.SelectedItem as ChoiceItem)?.Value as int?).GetValueOrDefault()
                : Math.Max(1, _lines.VruCircuit);
        if (consumer.Kind == ConsumerKind.House) {
            // A method's house fields are read only while its panel is shown, so values entered
            // for the other method are kept.
            if (SpPanel.Visibility == Visibility.Visible) {
                consumer.SpDegree = (FSpDegree.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.wN();
                consumer.SpRow = (FSpRow.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString30();
            }
            if (StpPanel.Visibility == Visibility.Visible) {
                consumer.StpRow = (FStpRow.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString30();
                consumer.AreaM2 = ReadNumber(FArea, null, StringTable.cNH());
            }
            consumer.InstalledKw = ReadNumber(FInstalled, null, StringTable.cNh());
            consumer.HeatingKw = ReadNumber(FHeating, null, StringTable.cNI());
            consumer.HotWaterKw = ReadNumber(FHotWater, null, StringTable.cNi());
        } else {
            consumer.PowerKw = ReadNumber(FPower, null, StringTable.cNJ());
            consumer.PowerDayKw = ReadNumber(FPowerDay, null, StringTable.cNj());
            if (FMotorOn.IsChecked == true && consumer.Kind is ConsumerKind.Production or ConsumerKind.Other) {
                consumer.MotorKw = ReadNumber(FMotorKw, null, StringTable.cNK());
                // Efficiency may be at most 1 and the start ratio at most 20.
                consumer.MotorEff = ReadNumber(FMotorEff, 1, StringTable.cNk());
                consumer.StartRatio = ReadNumber(FMotorKp, 20, StringTable.cNL());
                consumer.HeavyStart = FMotorHeavy.IsChecked == true;
                // When MotorInputKw can be computed, it replaces the entered power and clears the
                // day power.
                if (consumer.MotorInputKw is { } input) {
                    consumer.PowerKw = input;
                    consumer.PowerDayKw = null;
                }
            } else {
                // Without the motor box ticked, the motor data is cleared.
                consumer.MotorKw = consumer.MotorEff = consumer.StartRatio = null;
                consumer.HeavyStart = false;
            }
            consumer.CosPhi = ReadNumber(FCos, 1, StringTable.Xa());
            consumer.ParticipationK = ReadNumber(FParticipation, 1, StringTable.cNl());
            // A cos φ different from the reference default clears CosDefault; typing the default
            // value leaves the flag as it was.
            if (consumer.CosPhi is { } cos && Math.Abs(cos - NetCalc.Reference.DefaultCosPhi) > 1e-9) consumer.CosDefault = false;
            // An emptied cos box is refilled with the default, and the box shows it without
            // triggering handlers.
            if (!consumer.CosPhi.HasValue && Guard(consumer)) {
                var loading = _loading;
                _loading = true;
                FCos.Text = NumText(consumer.CosPhi);
                _loading = loading;
            }
            consumer.Source = FSource.Text.Trim();
            // If the power no longer matches the picked values while the source is still the
            // picked one, the source becomes StringTable.cMA() and the record is dropped. For
            // example, picking 12 kW and then typing 15 does this, while a hand-edited source is
            // kept.
            if (_picked.TryGetValue(consumer, out var picked) && consumer.Source == picked.source
                && (!SameValue(consumer.PowerKw, picked.kw) || !SameValue(consumer.PowerDayKw, picked.day))) {
                consumer.Source = StringTable.cMA();
                _picked.Remove(consumer);
                var loading = _loading;
                _loading = true;
                FSource.Text = consumer.Source;
                _loading = loading;
            }
            consumer.Category = (FCategory.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.GetString30();
        }
        consumer.ServiceSection = (FServiceSection.SelectedItem as ChoiceItem)?.Value as int?;
        consumer.ServiceLengthM = ReadNumber(FServiceLength, null, StringTable.cNM());
        // Outside VRU mode metering is per consumer; in VRU mode SaveVru stores it on _vru
        // instead.
        if (_vru is null)
            consumer.Meter = FMeterOn.IsChecked == true
                ? (FMeter.SelectedItem as ChoiceItem)?.Value as string ?? StringTable.adt()
                : StringTable.pp();
        consumer.SeparateProject = _vru is null && !_tpExisting && FSeparate.IsChecked == true;
    }

    /// <summary>
    /// The first entry stores StringTable.adt(), followed by the MeterKinds cabinets with their
    /// short names.
    /// </summary>
    private static ChoiceItem[] MeterItems() =>
        new[] { new ChoiceItem(StringTable.cNN(), StringTable.adt()) }
            .Concat(MeterKinds.Cabinets.Select(j => new ChoiceItem(MeterKinds.Short(j), j))).ToArray();

    /// <summary>
    /// Formats with StringTable.eY() and gives StringTable.GetString30() for null; it is used for
    /// kW values and also for cos φ and the usage factor.
    /// </summary>
    internal static string FormatNullableKw(double? value) =>
        value is { } number ? App.Num(number, StringTable.eY()) : StringTable.GetString30();

    /// <summary>Параметры ВРУ: вторая часть диалога добавления ВРУ.</summary>
    public sealed class VruData {
        /// <summary>
        /// True for a cable input; false selects the overhead case, which VruLayShow lists from the
        /// air entries.
        /// </summary>
        public bool Cable;
        /// <summary>Длина ответвления, м; <see langword="null"/> - не задана.</summary>
        public double? LengthM;
        /// <summary>
        /// When set, the house phase rule chooses the input phases and VPhases offers the value-0
        /// entry.
        /// </summary>
        public bool PhaseRule;
        public double GrowthPercent;
        /// <summary>Пользователь выбрал тип сам: автоматика перестаёт перебивать.</summary>
        public bool PhasesManual;
        public string Name = StringTable.GetString30();
        public string DefaultStreet = StringTable.GetString30();
        /// <summary>
        /// 1 or 3; SaveVru stores no other value.
        /// </summary>
        public int Phases = 1;
        /// <summary>
        /// Matched against the offered sections; VruLayShow keeps this value when the list is
        /// empty.
        /// </summary>
        public int Section = 16;
        public string Material = StringTable.aep();
        public string CableMark = StringTable.GetString30();
        public bool InGround = true;
        public string CableEntry = StringTable.GetString30();
        public string EntryGround = StringTable.GetString30();
        /// <summary>
        /// StringTable.pp() means no metering.
        /// </summary>
        public string Meter = StringTable.adt();
        public string PoleText = StringTable.GetString30();
        public bool HeatThreePhase = true;
        public double? TuKw;
        public bool Estate;
        public double? GroupKo;
        public string Building = StringTable.GetString30();
        public string GpNumber = StringTable.GetString30();
        public string Board = StringTable.GetString30();
        public string GroupKoSource = StringTable.GetString30();
        /// <summary>
        /// When non-empty, the load-all row is shown and SaveVru stores the chosen LoadScope.
        /// </summary>
        public string FedNames = StringTable.GetString30();
        public string LoadScope = StringTable.GetString30();
        /// <summary>
        /// Two or more inputs enable the input mode, working input and measured load fields.
        /// </summary>
        public List<(int Num, string Name)> Inputs = [];
        public string InputMode = StringTable.GetString30();
        /// <summary>
        /// 1 or 2; SaveVru writes it only when InputMode is non-empty.
        /// </summary>
        public int WorkInput;
        public double? Em1Kw;
        public double? Em2Kw;
        public double? EmTotalKw;
        public double? EmCos;
        public double? EmKu;
    }

    /// <summary>Отходящие линии, по которым распределяются потребители.</summary>
    public sealed class LinesData {
        /// <summary>
        /// Circuit given to newly added consumers; set together with Picked when a line is chosen.
        /// </summary>
        public int Default;
        public int Picked;
        /// <summary>
        /// An unknown circuit yields the default tuple, whose Name is null, so
        /// StringTable.GetString30() is returned.
        /// </summary>
        public string Name(int circuit) => Lines.FirstOrDefault(l => l.Circuit == circuit).Name ?? StringTable.GetString30();

        public List<(int Circuit, string Name)> Lines = [];
        /// <summary>Линия, к которой относится ВРУ; 0 - не выбрана.</summary>
        public int VruCircuit = 1;
    }
}
