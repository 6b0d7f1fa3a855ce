/*
 * Builds the palette's controls when it is constructed. It fills the drop-downs of the palette and
 * of S from reference tables and fixed lists, mostly as CircuitChoice label and value pairs and in
 * a few places as plain strings. It attaches selection, click, focus and mouse-wheel handlers, and
 * creates map buttons and install-kind check boxes at runtime. It also restores which of the five
 * steps are expanded. The order is fixed: fields first, then InitializeComponent so the named
 * elements exist, then items and handlers, and only at the end a load from the active document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using App.Text;

namespace Ixdavel.Acad.Ui;

public partial class PaletteView : UserControl
{
    public PaletteView()
    {
        // Settings and _hidden are assigned before InitializeComponent, so they are already set
        // while the XAML elements are created.
        Settings = new SettingsView();
        _hidden = new ProjectSettings();

        InitializeComponent();
        // The two unit entries carry the factors 1.0 and 0.001, which differ by a ratio of 1000.
        S.Units.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.ctm(), 1.0),
            new CircuitChoice(StringTable.ctN(), 0.001),
        };
        // One regions array serves as the items of both the Wind and Ice boxes. Each entry uses
        // the region as both its label and its value.
        var regions = Ixdavel.Core.Reference.ReferenceData.Regions
            .Select(r => new CircuitChoice(r, r)).ToArray();
        S.Wind.ItemsSource = regions;
        S.Ice.ItemsSource = regions;
        S.Terrain.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.bKP(), true),
            new CircuitChoice(StringTable.bKo(), false)
        };
        // The first entry has a null value, and each later entry pairs an App.Num-formatted span
        // id with the raw id.
        S.Section.ItemsSource = new[] { new CircuitChoice(StringTable.Bis(), null) }
            .Concat(CollectSpanIds().Select(s => new CircuitChoice(App.Num(s), s))).ToArray();
        // There is only one project entry, and it is selected at once so the box never starts
        // empty.
        S.Project.ItemsSource = new[] { new CircuitChoice(StringTable.ctn(), StringTable.Pf()) };
        S.Project.SelectedIndex = 0;
        // Supports are sorted by circuit count. Among supports with no circuits, those allowed only
        // in cramped conditions go last.
        PoleMark.ItemsSource = App.Reference.Supports.Values
            .OrderBy(p => p.Circuits).ThenBy(p => p.Circuits == 0 && p.CrampedConditionsOnly ? 1 : 0)
            .Select(p => new CircuitChoice(p.Mark + (p.Title.Length > 0 ? " — " + p.Title : ""), p.Mark)).ToArray();
        // The three growth entries carry 0.0 and the two reference percentages as values. Their
        // labels show the same percentages formatted by App.Num.
        S.Growth.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.ctO(), 0.0),
            new CircuitChoice(StringTable.cto() + App.Num(NetCalc.Reference.GrowthGeneralPercent, StringTable.eW()) + StringTable.Text1024(), NetCalc.Reference.GrowthGeneralPercent),
            new CircuitChoice(StringTable.cto() + App.Num(NetCalc.Reference.GrowthHeatingPercent, StringTable.eW()) + StringTable.ctP(), NetCalc.Reference.GrowthHeatingPercent)
        };
        S.Ampacity.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.aIQ(), StringTable.Qs()),
            new CircuitChoice(StringTable.CnW(), StringTable.QJ())
        };
        // The first load-method entry has a null value, so handlers have to allow for a null
        // selection.
        S.LoadMethodBox.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.xi(), null),
            new CircuitChoice(StringTable.clr(), StringTable.PJ()),
            new CircuitChoice(StringTable.clS(), StringTable.xI()),
        };
        // LoadMethodBox gets two SelectionChanged handlers. WPF calls them in the order they were
        // added, so OnLoadMethodChanged runs before OnTrenchChanged.
        S.LoadMethodBox.SelectionChanged += OnLoadMethodChanged;
        // HouseRowBox is left out of the OnTrenchChanged list below, so it only reaches
        // OnSettingsChanged.
        S.HouseRowBox.SelectionChanged += OnSettingsChanged;
        foreach (var box in new[] { S.Units, S.Wind, S.Ice, S.Terrain, S.Section, S.Step, S.Growth, S.Ampacity, S.LoadMethodBox })
            box.SelectionChanged += OnTrenchChanged;
        // The wheel-forwarding list is longer than the list above. It also covers the house-row,
        // wire, ground, slope, compaction and soil boxes.
        foreach (var box in new[] { S.Units, S.Wind, S.Ice, S.Terrain, S.Section, S.Step, S.Growth, S.Ampacity, S.LoadMethodBox, S.HouseRowBox, S.LightWire,
                                      S.GroundKind, S.GroundCount, S.EntryGroundDefault, S.TrenchSlope, S.PipeCompaction, S.SoilGroup })
            box.PreviewMouseWheel += ForwardWheelToParent;
        LineLock.Click += OnUpdateRequested;
        LinePick.SelectionChanged += OnLineCircuitChanged;
        foreach (var box in new[] { S.CrossPipe, S.CrossNumber, S.TapeAll, S.Masks, S.TkSections, S.SpecPurpose, S.SpanMeters, S.HouseCap })
            box.Click += OnRefreshRequestedB;
        S.SpanLook.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.ctp(), true),
            new CircuitChoice(StringTable.aQF(), false)
        };
        S.SpanLook.SelectionChanged += OnFeederChanged;
        S.TkMode.SelectionChanged += OnPickChanged;
        // Cat2Mode and KlNames hold plain strings rather than CircuitChoice, so their selected
        // item is the string itself.
        S.Cat2Mode.ItemsSource = new[] { StringTable.BVq(), StringTable.BVO() };
        S.Cat2Mode.SelectionChanged += OnDropdownChanged;
        S.KlNames.ItemsSource = new[] { StringTable.Cqo(), StringTable.Clz(), StringTable.aas() };
        // KlNames reacts both to losing focus and to a change of selection.
        S.KlNames.LostFocus += OnCommandRefreshed;
        S.KlNames.SelectionChanged += OnDeferredRefresh;
        S.NoSlope.Click += OnNoSlopeToggled;
        // These inputs are read when focus leaves them, not on every keystroke.
        foreach (var box in new[] { S.TextHeight, S.GndScale, S.PoleDiameter, S.KlWidth, S.TkHeight, S.ManualStep, S.SlackMax, S.KzTemp, S.DuTemp,
                                      S.WireReserve, S.LossLimit, S.CableReserve })
            box.LostFocus += OnToggleRefreshed;
        S.Lighting.Click += OnFlagRefreshed;
        try
        {
            S.JointMaker.ItemsSource = CableLayout.Reference.JointMakers.Values.OrderBy(m => m.Name)
                .Select(m => new CircuitChoice(m.Name, m.Key)).ToArray();
        }
        catch (Exception) { /* фабрики не прочитались — выбор останется пуст */ }
        // The handler is attached even when the list above failed to load.
        S.JointMaker.SelectionChanged += OnPoleSelectionChanged;
        S.SchemePairs.Click += OnClickRefreshed;
        S.KtpFactory.Click += OnPulseRefreshed;
        // The order of this array must match the index order of the states that UiState.ReadSteps
        // returns. The loop assumes there are at least five of them.
        var steps = new[] { Step1, Step2, Step3, Step4, Step5 };
        var states = UiState.ReadSteps(steps.Length, StringTable.GetString30());
        for (int i = 0; i < steps.Length; i++)
        {
            // The handlers are attached only after IsExpanded is set. This way the Expanded and
            // Collapsed events raised while restoring the state do not write that state back.
            steps[i].IsExpanded = states[i];
            steps[i].Expanded += WriteExpandedState;
            steps[i].Collapsed += WriteCollapsedState;
        }
        PoleMark.SelectionChanged += OnPoleMarkChanged;
        PoleHigh.Click += OnRefreshPressed;
        PoleApply.Click += OnActionPressed;
        TpVoltage.SelectionChanged += OnPowerChanged;
        TpPower.SelectionChanged += OnTypeCleared;
        TpType.SelectionChanged += OnGroupChanged;
        TpApply.Click += OnEnergyPressed;
        TpCardT1.Click += OnShowTransformerCard;
        TpCardT2.Click += OnShowSecondaryTransformer;
        FeederApply.Click += OnRecalcPressed;
        // Each breaker entry stores the breaker object itself as its value.
        FeederType.ItemsSource = NetCalc.Reference.Breakers.Select(b => new CircuitChoice(b.Name, b)).ToArray();
        // A leading entry comes before the curve letters, and each letter is both label and value.
        FeederCurve.ItemsSource = new[] { new CircuitChoice(StringTable.ctQ(), StringTable.GetString30()) }
            .Concat(NetCalc.Reference.CurveLetters.Select(c => new CircuitChoice(c, c))).ToArray();
        // The two bus entries carry the numbers 1 and 2.
        FeederBus.ItemsSource = new[] { new CircuitChoice(StringTable.cDT(), 1), new CircuitChoice(StringTable.cDt(), 2) };
        // Nominal ratings are offered as strings. The box also reacts on LostFocus, so a value it
        // receives without a change of selection is still handled.
        FeederNominal.ItemsSource = NetCalc.Reference.StandardRatingsA.Select(v => v.ToString()).ToArray();
        FeederType.SelectionChanged += OnStepChanged;
        FeederNominal.SelectionChanged += OnNextChanged;
        FeederNominal.LostFocus += OnAltRefreshPressed;
        PoleGround.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.BCS(), StringTable.GetString30()),
            new CircuitChoice(StringTable.ctq(), StringTable.anm()),
            new CircuitChoice(StringTable.ctR(), StringTable.BCr())
        };
        // Installations are sorted by Kind and then by Sheet. Each entry keeps the Key as its
        // value.
        PoleInstPick.ItemsSource = App.Reference.Installations.Values
            .OrderBy(i => i.Kind).ThenBy(i => i.Sheet)
            .Select(i => new CircuitChoice(i.Title, i.Key)).ToArray();
        PoleInstAdd.Click += OnPrimaryRefreshPressed;
        PoleSheetOpen.Click += OnSheetOpenPressed;
        TpSheetOpen.Click += OnOpenDocPressed;
        VruSheetOpen.Click += OnOpenDocAltPressed;
        VruEntrySheetOpen.Click += OnVruEntryOpenPressed;
        SheetBox.MouseLeftButtonUp += OnSheetImageMouseDown;
        // One button is created for each climate map, in the order of App.Reference.ClimateMaps.
        foreach (var map in App.Reference.ClimateMaps)
        {
            // FindResource throws if the style key is missing. The tooltip joins the legend lines
            // with the same separator used between the other parts.
            var button = new Button
            {
                Content = map.Button,
                Style = (Style)FindResource(StringTable.ctr()),
                Height = 22,
                Padding = new Thickness(8, 0, 8, 0),
                Margin = new Thickness(0, 0, 6, 4),
                ToolTip = $"{map.Appendix}{StringTable.FM()}{map.Title}{StringTable.GetString63()}{string.Join(StringTable.GetString63(), map.Legend)}{StringTable.GetString63()}{map.Publisher}{StringTable.ctS()}{map.UsedFor}"
            };
            // A non-empty file path wins over the URL. Url is declared inside the loop, so each
            // button's handler captures its own target.
            string Url = map.FilePath.Length > 0 ? map.FilePath : map.Url;
            // A failure to open the target is logged rather than thrown out of the handler. An
            // empty target does nothing.
            button.Click += (_, _) =>
            {
                // UseShellExecute lets the system open a file path or URL with its associated
                // application.
                try { if (!string.IsNullOrEmpty(Url)) System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Url) { UseShellExecute = true }); }
                catch (Exception ex) { ErrorLog.Note(ex, "PaletteView.Map", "palette"); }
            };
            S.MapsPanel.Children.Add(button);
        }
        // Only marks of Kind 3 are used, reduced to distinct Section and Phases pairs. For
        // example, the marks (16,2), (16,2) and (25,4) give two entries.
        S.LightWire.ItemsSource = App.Reference.SipMarks.Where(m => m.Kind == 3).Select(m => (m.Section, m.Phases)).Distinct()
            .OrderBy(k => k.Section).ThenBy(k => k.Phases)
            .Select(k => new CircuitChoice($"{k.Section}{StringTable.bXx()}{k.Phases}{StringTable.clh()}", k)).ToArray();
        S.LightWire.SelectionChanged += OnOptionChanged;
        // A leading entry comes first, followed by one entry per pole ground with its itemKey as
        // the value.
        S.GroundKind.ItemsSource = new[] { new CircuitChoice(StringTable.cts(), StringTable.GetString30()) }
            .Concat(App.Reference.PoleGrounds.Select(g => new CircuitChoice(g.title, g.itemKey))).ToArray();
        // Enumerable.Range(1, 8) yields the counts 1 through 8.
        S.GroundCount.ItemsSource = Enumerable.Range(1, 8).Select(i => new CircuitChoice(i.ToString(), i)).ToArray();
        S.GroundKind.SelectionChanged += OnSecondOptionChanged;
        // In each choice tuple, Item2 is the shown label and Item1 is the stored value.
        S.EntryGroundDefault.ItemsSource = DistributionBoard.EntryGroundChoices(false).Select(g => new CircuitChoice(g.Item2, g.Item1)).ToArray();
        S.EntryGroundDefault.SelectionChanged += OnThirdOptionChanged;
        S.GroundCount.SelectionChanged += OnFourthOptionChanged;
        S.TrenchSlope.ItemsSource = BuildSlopeChoices(null);
        S.TrenchSlope.SelectionChanged += OnFifthOptionChanged;
        S.HouseLabel.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.ctT(), StringTable.Qq()),
            new CircuitChoice(StringTable.ctt(), StringTable.bSP()),
            new CircuitChoice(StringTable.CIh(), StringTable.CIl()),
            new CircuitChoice(StringTable.CIg(), StringTable.box())
        };
        S.HouseLabel.SelectionChanged += OnSixthOptionChanged;
        S.KlLabel.ItemsSource = new[] { new CircuitChoice(StringTable.ctU(), true), new CircuitChoice(StringTable.bac(), false) };
        S.KlLabel.SelectionChanged += OnSeventhOptionChanged;
        S.LineNames.ItemsSource = new[]
        {
            new CircuitChoice(StringTable.ctu(), StringTable.pQ()),
            new CircuitChoice(StringTable.ctV(), StringTable.pq()),
            new CircuitChoice(StringTable.FB(), StringTable.pp())
        };
        S.LineNames.SelectionChanged += OnEighthOptionChanged;
        // The three route boxes share one handler.
        S.RouteLtNew.SelectionChanged += OnNinthOptionChanged;
        S.RouteLtEx.SelectionChanged += OnNinthOptionChanged;
        S.RouteLtDem.SelectionChanged += OnNinthOptionChanged;
        S.RouteLtScale.LostFocus += OnCheckRefreshed;
        S.PipeCompaction.ItemsSource = (CableLayout.Reference.GnbPipe?.Compaction ?? new List<(string Degree, string SoilType, double Rs, double Rp)>()).Select(c => new CircuitChoice(c.Compaction + " (" + c.Object + ")", c)).ToArray();
        S.PipeCompaction.SelectionChanged += OnTenthOptionChanged;
        // The groups are cast to int?, so the null first entry and the numeric groups share one
        // value type.
        S.SoilGroup.ItemsSource = new[] { new CircuitChoice(StringTable.ctv(), null) }
            .Concat(CableLayout.Reference.Norms.SoilGroups.Select(g => new CircuitChoice(g.ToString(), (int?)g))).ToArray();
        S.SoilGroup.SelectionChanged += OnEleventhOptionChanged;
        // One check box is created for each install group. Its Tag holds the group, so the one
        // shared click handler can tell the boxes apart.
        foreach (var p in InstallLabels.Groups)
        {
            var l = p.Caption; var kind = p.Group;
            var chk = new CheckBox { Content = l, Tag = kind, ContentTemplate = (DataTemplate)S.FindResource(StringTable.ctW()), Foreground = (System.Windows.Media.Brush)S.FindResource(StringTable.Text768()), Margin = new Thickness(0, 3, 0, 0) };
            chk.Click += OnCheckRefreshedL;
            S.InstKinds.Children.Add(chk);
        }
        S.InstLabels.Click += OnInstLabelsToggled;
        S.ProxAxis.Click += OnCheckRefreshedM;
        S.Rural.Click += OnCheckRefreshedLower;
        S.Heat3.Click += OnCheckRefreshedN;
        S.ExitUp.Click += OnCheckRefreshedNLower;
        S.ExitMark.SelectionChanged += OnTwelfthOptionChanged;
        // The palette and S each register the button-click handler as a routed handler for
        // ButtonBase.ClickEvent.
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnPaletteButtonClick));
        AcadTools.UcsStatusMonitor.BindTextBlock(ViewStateText);
        S.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnPaletteButtonClick));
        // Command help is applied to both the palette and S.
        CommandHelp.Apply(this);
        CommandHelp.Apply(S);
        // The guide card is created after the steps have their restored expansion state.
        _guide = new GuideCard(steps, GuideBox, GuideText, GuideAction, GuideOff, Status);
        // The palette reloads through LoadPalette whenever UiState raises TrainingChanged.
        UiState.TrainingChanged += LoadPalette;
        // A failed document load is logged and shown in Status, so the constructor still finishes
        // and the palette stays usable.
        try { LoadFromDocument(); }
        catch (Exception e) { ErrorLog.Note(e, StringTable.cQI(), StringTable.ctw()); Status.Text = StringTable.ctX() + e.Message; }
    }

    /// <summary>
    /// Doc reads the document manager's active document each time it is accessed; nothing is
    /// cached.
    /// </summary>
    static Autodesk.AutoCAD.ApplicationServices.Document Doc => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
}
