using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad.Ui;

/// <summary>Palette helpers: feeder lists, step states, wheel forwarding, consumer lines.</summary>
public partial class PaletteView
{
    /// <summary>
    /// Curves and nominal currents offered for the chosen breaker: only the breaker's own curve
    /// letters and the standard ratings within its range (all of them for a type not in the
    /// reference). The values picked before stay selected when still offered.
    /// </summary>
    private void UpdateFeederSeries()
    {
        var series = (FeederType.SelectedItem as CircuitChoice)?.Value as BreakerInfo;
        var curve = (FeederCurve.SelectedItem as CircuitChoice)?.Value;
        var nominal = FeederNominal.Text;
        var letters = NetCalc.Reference.CurveLetters;
        if (series != null && series.Curves.Length > 0)
        {
            var own = series.Curves.Split(new[] { ',', ';', ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            letters = letters.Where(c => own.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
        }
        FeederCurve.ItemsSource = new[] { new CircuitChoice(StringTable.ctQ(), StringTable.GetString30()) }
            .Concat(letters.Select(c => new CircuitChoice(c, c))).ToArray();
        SelectComboItem(FeederCurve, curve);
        FeederNominal.ItemsSource = NetCalc.Reference.StandardRatingsA
            .Where(v => series == null || series.InMaxA <= 0 || (v >= series.InMinA && v <= series.InMaxA))
            .Select(v => v.ToString()).ToArray();
        FeederNominal.Text = nominal;
        UpdateInstantOptions();
    }

    /// <summary>
    /// Instantaneous trip settings the reference holds for the chosen breaker and nominal; none when
    /// it holds none. The typed value is kept.
    /// </summary>
    private void UpdateInstantOptions()
    {
        var series = (FeederType.SelectedItem as CircuitChoice)?.Value as BreakerInfo;
        var typed = FeederInst.Text;
        FeederInst.ItemsSource =
            series != null
            && NetCalc.Reference.InstantOptions.TryGetValue(series.Name, out var byNominal)
            && double.TryParse(FeederNominal.Text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var n)
            && byNominal.TryGetValue(n, out var instant)
                ? instant.Select(v => App.Num(v)).ToArray() : null;
        FeederInst.Text = typed;
    }

    private Expander[] Steps => new[] { Step1, Step2, Step3, Step4, Step5 };

    /// <summary>Stores the expanded steps, under the same key the constructor reads them with.</summary>
    private void WriteExpandedState(object sender, RoutedEventArgs e) =>
        UiState.WriteSteps(Steps.Select(s => s.IsExpanded).ToArray(), StringTable.GetString30());

    private void WriteCollapsedState(object sender, RoutedEventArgs e) =>
        UiState.WriteSteps(Steps.Select(s => s.IsExpanded).ToArray(), StringTable.GetString30());

    /// <summary>
    /// A closed drop-down passes the wheel to its parent, so the palette scrolls instead of the
    /// selection changing.
    /// </summary>
    private void ForwardWheelToParent(object sender, MouseWheelEventArgs e)
    {
        if (sender is ComboBox { IsDropDownOpen: true } || e.Handled) return;
        e.Handled = true;
        var forwarded = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = UIElement.MouseWheelEvent,
            Source = sender,
        };
        ((sender as FrameworkElement)?.Parent as UIElement)?.RaiseEvent(forwarded);
    }

    /// <summary>One consumer of a pole line: name, with the count when more than one.</summary>
    private static string FormatConsumerLineAlt(Consumer c) =>
        (c.Name.Length > 0 ? c.Name : c.Kind.ToString()) + (c.Count > 1 ? " ×" + c.Count : "");

    /// <summary>Cable lines that end at a board, and how each is named in the board card.</summary>
    private sealed class LineFilter
    {
        public VruRecord Vru;
        public Autodesk.AutoCAD.DatabaseServices.Transaction Transaction;
        public ProjectSettings Settings4;

        internal bool EndsAtVru(KlLineRecord l) => l.EndId == Vru.Id;

        internal string BuildLineLabel(KlLineRecord l) => l.Name + " (" + l.CableText(CableLayout.Reference) + ")";
    }
}
