/*
 * Builds the palette's controls in code instead of markup. Every named control is a readonly field
 * whose initializer sets only its look, so all of them exist before the constructor calls
 * InitializeComponent. InitializeComponent then only nests them: cards go into the five step
 * expanders, and the guide box, the steps and the status line are stacked inside one ScrollViewer
 * that scrolls vertically when needed. The feeder, line, pole, substation, board and summary
 * panels start collapsed, while the guide box and the sheet box start visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// The palette's controls, built in code: the named fields the palette's code works with, laid out
/// in the five steps (project, poles, lines and feeders, substations and boards, summary).
/// </summary>
public partial class PaletteView
{
    /// <summary>The settings view, under the short name the palette's code uses.</summary>
    private SettingsView S => Settings;

    /// <summary>
    /// All text blocks wrap and share a 2-unit top and bottom margin, so long messages grow
    /// downward in the narrow palette instead of being clipped.
    /// </summary>
    private readonly TextBlock CalcNote = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock DocName = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock LineInfo = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock LineLocks = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock LineTitle = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock PoleCalc = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock PoleConsumers = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock PoleGroundInfo = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock SheetCaption = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// Status is the last child of the scrolled stack, below Step5, so it scrolls with the steps
    /// rather than staying pinned. The constructor writes document-load failures here.
    /// </summary>
    private readonly TextBlock Status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock SummaryText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock SummaryWarn = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock TpInfo = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock TpLines = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock VruHead = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock VruInfo = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock VruTitle = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBlock VruWarn = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// GuideText, together with GuideBox, GuideAction and GuideOff, is handed to the GuideCard that
    /// the constructor creates.
    /// </summary>
    private readonly TextBlock GuideText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// The constructor binds this block to the UCS status monitor. It sits in Step1 under the
    /// document name.
    /// </summary>
    private readonly TextBlock ViewStateText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// Text boxes and combo boxes share height 24, so mixed rows in a card line up.
    /// </summary>
    private readonly TextBox FeederName = new TextBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBox FeederTrip = new TextBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBox FeederUnz = new TextBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBox PoleNumber = new TextBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly TextBox TpName = new TextBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// FeederBus offers bus 1 or 2. It lives in FeederBusRow, which starts collapsed, so it stays
    /// hidden even when FeederPanel is shown, until the row itself is made visible.
    /// </summary>
    private readonly ComboBox FeederBus = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// FeederCurve is not editable, so only a listed letter or the leading no-letter choice can be
    /// picked. UpdateFeederSeries replaces its list and then reselects the previous curve.
    /// </summary>
    private readonly ComboBox FeederCurve = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// Editable, so a rating outside the list can be typed. UpdateFeederSeries saves Text before it
    /// swaps the list and restores it afterwards. UpdateInstantOptions parses this Text with a
    /// comma accepted as the decimal separator, so "2,5" and "2.5" both read as 2.5.
    /// </summary>
    private readonly ComboBox FeederNominal = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2), IsEditable = true };
    /// <summary>
    /// Editable, but UpdateFeederSeries reads SelectedItem rather than Text. Text that matches no
    /// item therefore gives a null breaker, and every standard rating is offered.
    /// </summary>
    private readonly ComboBox FeederType = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2), IsEditable = true };
    /// <summary>
    /// When the reference holds no settings for the breaker and nominal, UpdateInstantOptions sets
    /// ItemsSource to null, which leaves only typing.
    /// </summary>
    private readonly ComboBox FeederInst = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2), IsEditable = true };
    private readonly ComboBox LinePick = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox PoleGround = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox PoleInstPick = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox PoleMark = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox PoleVariant = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox TpPower = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox TpType = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    private readonly ComboBox TpVoltage = new ComboBox { Height = 24, Margin = new Thickness(0, 2, 0, 2) };
    /// <summary>
    /// Action buttons are left-aligned with a 6-unit right margin, so they sit apart when Buttons
    /// places them side by side in a wrap row.
    /// </summary>
    private readonly Button FeederApply = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button PoleApply = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button PoleHigh = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button PoleInstAdd = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button PoleSheetOpen = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button TpApply = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button TpSheetOpen = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button VruSheetOpen = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button VruEntrySheetOpen = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    /// <summary>
    /// TpCardT1 and TpCardT2 call separate handlers, one for each transformer.
    /// </summary>
    private readonly Button TpCardT1 = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button TpCardT2 = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button LineAddCircuit = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button LineConnect = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button LineFeed = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button LineRemoveCircuit = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button LineSplitButton = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button LineUnlockAll = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button UpdateDocsButton = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button GuideAction = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button GuideOff = new Button { Height = 26, Margin = new Thickness(0, 2, 6, 2), Padding = new Thickness(10, 0, 10, 0), HorizontalAlignment = HorizontalAlignment.Left };
    /// <summary>
    /// Check boxes get a 4-unit top margin, which gives them a little more space above than the
    /// text and list rows.
    /// </summary>
    private readonly CheckBox PoleCrossing = new CheckBox { Margin = new Thickness(0, 4, 0, 2) };
    private readonly CheckBox PoleLighting = new CheckBox { Margin = new Thickness(0, 4, 0, 2) };
    private readonly CheckBox PoleLockMark = new CheckBox { Margin = new Thickness(0, 4, 0, 2) };
    private readonly CheckBox PoleLockPlace = new CheckBox { Margin = new Thickness(0, 4, 0, 2) };
    private readonly CheckBox PoleNoBreak = new CheckBox { Margin = new Thickness(0, 4, 0, 2) };
    /// <summary>
    /// LineLock sits inside LineCard, and a click on it runs OnUpdateRequested.
    /// </summary>
    private readonly CheckBox LineLock = new CheckBox { Margin = new Thickness(0, 4, 0, 2) };
    /// <summary>
    /// The cards start collapsed, so a step shows no card until that card's Visibility is set to
    /// Visible.
    /// </summary>
    private readonly Border LineCard = new Border { Padding = new Thickness(8), Margin = new Thickness(0, 4, 0, 4), BorderThickness = new Thickness(1), Visibility = Visibility.Collapsed };
    private readonly Border PoleCard = new Border { Padding = new Thickness(8), Margin = new Thickness(0, 4, 0, 4), BorderThickness = new Thickness(1), Visibility = Visibility.Collapsed };
    private readonly Border SummaryCard = new Border { Padding = new Thickness(8), Margin = new Thickness(0, 4, 0, 4), BorderThickness = new Thickness(1), Visibility = Visibility.Collapsed };
    private readonly Border TpCard = new Border { Padding = new Thickness(8), Margin = new Thickness(0, 4, 0, 4), BorderThickness = new Thickness(1), Visibility = Visibility.Collapsed };
    private readonly Border VruCard = new Border { Padding = new Thickness(8), Margin = new Thickness(0, 4, 0, 4), BorderThickness = new Thickness(1), Visibility = Visibility.Collapsed };
    /// <summary>
    /// GuideBox and SheetBox have no initial Visibility and are therefore shown from the start.
    /// SheetBox reacts to a left-button release.
    /// </summary>
    private readonly Border GuideBox = new Border { Padding = new Thickness(8), Margin = new Thickness(0, 4, 0, 4), BorderThickness = new Thickness(1) };
    private readonly Border SheetBox = new Border { Padding = new Thickness(8), Margin = new Thickness(0, 4, 0, 4), BorderThickness = new Thickness(1) };
    /// <summary>
    /// FeederPanel is nested at the bottom of LineCard, so the feeder fields appear only when both
    /// the line card and this panel are visible.
    /// </summary>
    private readonly StackPanel FeederPanel = new StackPanel { Visibility = Visibility.Collapsed };
    private readonly StackPanel FeederBusRow = new StackPanel { Visibility = Visibility.Collapsed };
    /// <summary>
    /// The order Step1 to Step5 must match the Steps property and the constructor's array, because
    /// stored expanded states are saved and read by position. IsExpanded is restored only after
    /// InitializeComponent has placed them.
    /// </summary>
    private readonly Expander Step1 = new Expander { Margin = new Thickness(0, 2, 0, 2) };
    private readonly Expander Step2 = new Expander { Margin = new Thickness(0, 2, 0, 2) };
    private readonly Expander Step3 = new Expander { Margin = new Thickness(0, 2, 0, 2) };
    private readonly Expander Step4 = new Expander { Margin = new Thickness(0, 2, 0, 2) };
    private readonly Expander Step5 = new Expander { Margin = new Thickness(0, 2, 0, 2) };

    /// <summary>
    /// Adds the items top to bottom in argument order. A WPF element can have only one parent, so
    /// passing a control that is already placed elsewhere throws.
    /// </summary>
    private static StackPanel Stack(params UIElement[] items)
    {
        var p = new StackPanel();
        foreach (var i in items) p.Children.Add(i);
        return p;
    }

    /// <summary>
    /// The items flow left to right and wrap onto a new row when the palette is too narrow. Any
    /// element is accepted, for example the PoleInstPick list beside PoleInstAdd.
    /// </summary>
    private static WrapPanel Buttons(params UIElement[] items)
    {
        var p = new WrapPanel();
        foreach (var i in items) p.Children.Add(i);
        return p;
    }

    /// <summary>Lays the named controls out into the palette; called once from the constructor.</summary>
    private void InitializeComponent()
    {
        GuideBox.Child = Stack(GuideText, Buttons(GuideAction, GuideOff));
        SheetBox.Child = SheetCaption;
        PoleCard.Child = Stack(PoleNumber, PoleMark, PoleVariant, PoleGround, PoleGroundInfo,
            PoleLockPlace, PoleLockMark, PoleNoBreak, PoleCrossing, PoleLighting,
            PoleConsumers, _installations, PoleCalc, Buttons(PoleInstPick, PoleInstAdd), Buttons(PoleHigh, PoleSheetOpen, PoleApply));
        FeederBusRow.Children.Add(FeederBus);
        FeederPanel.Children.Add(FeederName);
        FeederPanel.Children.Add(FeederType);
        FeederPanel.Children.Add(FeederCurve);
        FeederPanel.Children.Add(FeederNominal);
        FeederPanel.Children.Add(FeederTrip);
        FeederPanel.Children.Add(FeederInst);
        FeederPanel.Children.Add(FeederUnz);
        FeederPanel.Children.Add(FeederBusRow);
        FeederPanel.Children.Add(FeederApply);
        LineCard.Child = Stack(LineTitle, LinePick, LineInfo, LineLocks, LineLock,
            Buttons(LineUnlockAll, LineSplitButton, LineAddCircuit, LineRemoveCircuit, LineConnect, LineFeed), FeederPanel);
        TpCard.Child = Stack(TpName, TpVoltage, TpPower, TpType, TpInfo, TpLines, Buttons(TpCardT1, TpCardT2, TpSheetOpen, TpApply));
        VruCard.Child = Stack(VruTitle, VruHead, VruInfo, VruWarn, Buttons(VruSheetOpen, VruEntrySheetOpen));
        SummaryCard.Child = Stack(SummaryText, SummaryWarn, CalcNote);
        Step1.Content = Stack(DocName, ViewStateText, UpdateDocsButton);
        Step2.Content = Stack(PoleCard, SheetBox);
        Step3.Content = Stack(LineCard);
        Step4.Content = Stack(TpCard, VruCard);
        Step5.Content = Stack(SummaryCard);
        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = Stack(GuideBox, Step1, Step2, Step3, Step4, Step5, Status),
        };
    }
}
