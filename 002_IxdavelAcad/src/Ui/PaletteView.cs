/*
 * Event handlers and small helpers for a WPF palette hosted in AutoCAD, written as one part of the
 * partial PaletteView class. Most selection and click handlers return at once while _loading is
 * set and otherwise call ApplySettings, so changes the code makes while filling controls do not
 * trigger a recalculation. OnLoadMethodChanged sets _loading itself around ApplyLoadMethod, which
 * silences those handlers during its own updates. Dropdowns hold CircuitChoice items whose Value
 * is read back as a string, int or double, depending on the control. The other helpers build
 * choice lists, parse clamped numbers and group consumers onto pole lines kept in _poleLines.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad.Ui;

public partial class PaletteView
{
    /// <summary>
    /// Command help is applied to both the view and S before the guide loads. A failure while
    /// loading is logged and _guide.Show is called with null, so the palette still opens.
    /// </summary>
    private void LoadPalette()
    {
        CommandHelp.Apply(this);
        CommandHelp.Apply(S);
        try
        {
            LoadGuideOverhead();
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.cQI(), StringTable.ctw());
            _guide.Show(null);
        }
    }

    /// <summary>
    /// The four fixed choices always come first, followed by one suffixed option per drawing entry
    /// in the given order.
    /// </summary>
    /// <summary>A linetype of the drawing, marked as coming from the drawing; its value is its name.</summary>
    private static CircuitChoice CreateSuffixedOption(string linetype) => new CircuitChoice(linetype + " (из чертежа)", linetype);

    /// <summary>
    /// The first fixed entry's text is a table string followed by docName. Example: for drawing
    /// linetypes "A" and "B" the result has six choices, and the fifth shows "A (из чертежа)" with
    /// the value "A".
    /// </summary>
    private static CircuitChoice[] BuildChoices(string docName, IEnumerable<string> drawingLt)
    {
        return new[]
        {
            new CircuitChoice(StringTable.cVu() + docName, StringTable.GetString30()),
            new CircuitChoice(StringTable.ctz(), StringTable.CkR()),
            new CircuitChoice(StringTable.cVV(), StringTable.chW()),
            new CircuitChoice(StringTable.cVv(), StringTable.chw()),
        }
            .Concat(drawingLt.Select(CreateSuffixedOption))
            .ToArray();
    }

    /// <summary>
    /// Commas become dots before the invariant parse, so "1,5" reads as 1.5 whatever the system
    /// culture is. The !(d &gt;= 0) test rejects negatives and also NaN, because comparisons with
    /// NaN are false. Unparsable input returns 0, and with Max 10 the text "12,5" returns 10. Text
    /// must not be null, since Trim is called on it.
    /// </summary>
    internal static double ParseClamped(string Text, double Max)
    {
        if (!double.TryParse(Text.Trim().Replace(',', '.'),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double d) || !(d >= 0))
            return 0;
        return Math.Min(Max, d);
    }

    /// <summary>
    /// The static Equals compares by value and copes with null on either side, so a choice with a
    /// null Value matches a null mark.
    /// </summary>
    private bool MatchesPoleMark(CircuitChoice choice)
    {
        return Equals(choice.Value, _pole.Mark);
    }

    /// <summary>
    /// A consumer whose circuit has no pole line falls back to the smallest existing key. Min
    /// throws InvalidOperationException if _poleLines is empty, so at least one line must exist.
    /// </summary>
    private int CircuitOfConsumer(Consumer consumer)
    {
        if (!_poleLines.ContainsKey(consumer.Circuit))
            return _poleLines.Keys.Min();
        return consumer.Circuit;
    }

    /// <summary>
    /// The group key must be in _poleLines, or the indexer throws KeyNotFoundException. Keys
    /// produced by CircuitOfConsumer meet this rule.
    /// </summary>
    private string FormatPoleLine(IGrouping<int, Consumer> group)
    {
        return StringTable.Rr() + _poleLines[group.Key] + StringTable.Tj()
            + string.Join(StringTable.GetString63(), group.Select(FormatConsumerLineAlt));
    }

    /// <summary>
    /// When nothing is selected, or the selected value is not a string, the right side is null, and
    /// only a breaker with a null Key then matches.
    /// </summary>
    private bool MatchesFeederType(BreakerInfo breaker)
    {
        return breaker.Key == (FeederType.SelectedItem as CircuitChoice)?.Value as string;
    }

    /// <summary>
    /// The guard stops re-entry, and setting _loading keeps ApplyLoadMethod's own control changes
    /// from starting ApplySettings through the other handlers. The finally block clears the flag
    /// even if ApplyLoadMethod throws.
    /// </summary>
    private void OnLoadMethodChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading)
            return;
        _loading = true;
        try
        {
            ApplyLoadMethod((S.LoadMethodBox.SelectedItem as CircuitChoice)?.Value as string,
                _hidden);
        }
        finally
        {
            _loading = false;
        }
    }

    private void OnSettingsChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnTrenchChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading)
            return;
        ApplySettings();
    }

    private void OnUpdateRequested(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        UpdateRouteLock();
    }

    /// <summary>
    /// Nothing happens unless a route is active and the selected value is a boxed int. The host's
    /// pending circuit changes only when this route is the pending one; the chosen route and
    /// circuit are always updated.
    /// </summary>
    private void OnLineCircuitChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading || _route == null
            || (LinePick.SelectedItem as CircuitChoice)?.Value is not int circuit)
            return;
        _route.Circuit = circuit;
        PaletteHost.ChosenRoute = _route.Id;
        PaletteHost.ChosenCircuit = circuit;
        if (_route.Id == PaletteHost.PendingRoute)
            PaletteHost.PendingCircuit = circuit;
        RefreshLineCard();
    }

    private void OnRefreshRequestedB(object Sender, RoutedEventArgs E)
    {
        if (_loading)
            return;
        ApplySettings();
    }

    private void OnFeederChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnPickChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnDropdownChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading)
            return;
        ApplySettings();
    }

    private void OnCommandRefreshed(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    /// <summary>
    /// BeginInvoke queues ApplySettings on the dispatcher, so it runs after the selection change
    /// has finished instead of inside this event.
    /// </summary>
    private void OnDeferredRefresh(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading) return;
        Dispatcher.BeginInvoke(new Action(ApplySettings));
    }

    private void OnNoSlopeToggled(object Sender, RoutedEventArgs E)
    {
        if (_loading) return;
        // A null IsChecked counts as unchecked, which leaves the slope field enabled.
        S.TrenchSlope.IsEnabled = !S.NoSlope.IsChecked.GetValueOrDefault();
        ApplySettings();
    }

    private void OnToggleRefreshed(object o, RoutedEventArgs r)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnFlagRefreshed(object Sender, RoutedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnPoleSelectionChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnClickRefreshed(object Sender, RoutedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnPulseRefreshed(object Sender, RoutedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnPoleMarkChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        // The selected mark is passed to ShowSupportDetails, and PoleLockMark is checked
        // afterwards.
        ShowSupportDetails(
            (PoleMark.SelectedItem as CircuitChoice)?.Value as string, true);
        PoleLockMark.IsChecked = true;
    }

    private void OnRefreshPressed(object o, RoutedEventArgs p) => SyncPoleMark();

    private void OnActionPressed(object o, RoutedEventArgs p) => SavePole();

    private void OnPowerChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        // The "as double?" cast gives null when nothing is selected or the value is not a double.
        fillPowers((TpPower.SelectedItem as CircuitChoice)?.Value as double?);
    }

    private void OnTypeCleared(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        PopulateTypes(null);
    }

    private void OnGroupChanged(object o, SelectionChangedEventArgs e)
    {
        if (!_loading) ShowTransformerInfo();
    }

    private void OnEnergyPressed(object o, RoutedEventArgs r) => SaveTransformer();

    /// <summary>Карточка типа из справочника — без вывода в документ.</summary>
    private void OnShowTransformerCard(object Sender, RoutedEventArgs E)
    {
        // The reference transformer is looked up by the key of the selected type; if none matches,
        // no card is shown. The title adds the station name only when it is not empty.
        TransformerInfo? transformer = App.Reference.Transformers
            .FirstOrDefault(o => o.Key == (TpType.SelectedItem as CircuitChoice)?.Value as string);
        if (transformer != null)
            TransformerRefCard.Show(transformer, StringTable.cVS() + (_tp?.Name is { Length: > 0 } n
                ? StringTable.GetString53() + n : StringTable.GetString30()), null);
    }

    private void OnShowSecondaryTransformer(object Sender, RoutedEventArgs E)
    {
        // The null-forgiving _tp! below holds because a non-null transformer could only have come
        // from _tp.
        TransformerInfo? transformer = _tp?.Transformer2;
        if (transformer != null)
            TransformerRefCard.Show(transformer, StringTable.cVs() + (_tp!.Name.Length > 0
                ? StringTable.GetString53() + _tp.Name : StringTable.GetString30()), null);
    }

    private void OnRecalcPressed(object Sender, RoutedEventArgs E)
    {
        SaveFeeder();
    }

    private void OnStepChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        UpdateFeederSeries();
    }

    private void OnNextChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        UpdateInstantOptions();
    }

    private void OnAltRefreshPressed(object o, RoutedEventArgs e)
    {
        if (_loading) return;
        UpdateInstantOptions();
    }

    private void OnPrimaryRefreshPressed(object o, RoutedEventArgs p) => AddInstallation();

    private void OnSheetOpenPressed(object o, RoutedEventArgs p)
    {
        // Without a sheet path, a status message is shown instead of opening anything.
        if (_sheetPath != null) Dialogs.ShowSheet(_sheetPath, SheetCaption.Text);
        else Status.Text = StringTable.cVT();
    }

    private void OnOpenDocPressed(object o, RoutedEventArgs p)
    {
        OpenInstallationSheet(StringTable.bQq());
    }

    private void OnOpenDocAltPressed(object o, RoutedEventArgs p)
    {
        OpenInstallationSheet(StringTable.cVt());
    }

    private void OnVruEntryOpenPressed(object o, RoutedEventArgs p)
    {
        // The property pattern binds entry only when _vruEntryKey is not null; otherwise the
        // status text is set.
        if (_vruEntryKey is { } entry) OpenInstallationSheet(entry);
        else Status.Text = StringTable.cVU();
    }

    private void OnSheetImageMouseDown(object Sender, System.Windows.Input.MouseButtonEventArgs E)
    {
        // Unlike OnSheetOpenPressed, a click on the image with no sheet path does nothing at all.
        if (_sheetPath != null) Dialogs.ShowSheet(_sheetPath, SheetCaption.Text);
    }

    private void OnOptionChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnSecondOptionChanged(object o, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnThirdOptionChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnFourthOptionChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnFifthOptionChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnSixthOptionChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnSeventhOptionChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnEighthOptionChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnNinthOptionChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnCheckRefreshed(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnTenthOptionChanged(object Sender, SelectionChangedEventArgs E)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnEleventhOptionChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnCheckRefreshedL(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnInstLabelsToggled(object o, RoutedEventArgs p)
    {
        // The enabled state is updated before the _loading check, so InstKinds follows the
        // checkbox even while controls are being filled.
        S.InstKinds.IsEnabled = S.InstLabels.IsChecked.GetValueOrDefault();
        if (_loading) return;
        ApplySettings();
    }

    private void OnCheckRefreshedM(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnCheckRefreshedLower(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnCheckRefreshedN(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnCheckRefreshedNLower(object o, RoutedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    private void OnTwelfthOptionChanged(object o, SelectionChangedEventArgs p)
    {
        if (_loading) return;
        ApplySettings();
    }

    /// <summary>
    /// ToString returns Text, so a combo box shows the label and not the record's default text.
    /// Record equality compares both Text and Value.
    /// </summary>
    private sealed record CircuitChoice(string Text, object? Value)
    {
        public override string ToString() => Text;
    }

    private sealed class RouteState2
    {
        public ObjectId Id;
        /// <summary>
        /// A new route state starts on circuit 1 until OnLineCircuitChanged sets it.
        /// </summary>
        public int Circuit = 1;
    }
}
