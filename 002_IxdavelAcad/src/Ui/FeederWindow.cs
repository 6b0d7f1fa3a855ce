using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Picks the protection apparatus of a feeder: the breaker type from the catalogue, its curve,
/// nominal, trip and instantaneous currents, the delay and the additional protection settings.
/// </summary>
public sealed class FeederWindow : KlWindowBase
{
    private readonly FeederData _f;
    private readonly CalcReference _rf;
    private readonly ComboBox _type, _curve, _nominal, _inst;
    private readonly TextBox _trip, _time;
    private readonly CheckBox _unz;
    private readonly TextBox _unzA, _unzK, _unzT;
    private readonly TextBlock _note;

    /// <summary>
    /// The catalogue breaker whose key and label match the chosen type; null for a type
    /// that is not in the catalogue.
    /// </summary>
    private BreakerInfo? Series
    {
        // Both key and shown label must match; text typed over a catalogue entry makes the type
        // count as not in the catalogue.
        get { string? key = Value<string>(_type); return _rf.Breakers.FirstOrDefault(b => b.Key == key && b.Label == _type.Text.Trim()); }
    }

    /// <summary>The protection of feeder <paramref name="lineName"/>; the data is written only on OK.</summary>
    public FeederWindow(FeederData f, CalcReference rf, string lineName) : base(lineName, 900, 230, 300)
    {
        _f = f;
        _rf = rf;
        _type = new ComboBox { Height = 24, IsEditable = true, ItemsSource = rf.Breakers.Select(b => new Choice(b.Label, b.Key)).ToArray() };
        _type.SelectedItem = _type.Items.Cast<Choice>().FirstOrDefault(c => Equals(c.Value, f.CatalogKey));
        if (_type.SelectedItem == null) _type.Text = f.ApparatusType;
        Row("Аппарат защиты:", _type);
        _curve = new ComboBox { Height = 24 };
        Row("Характеристика:", _curve);
        _nominal = new ComboBox { Height = 24, IsEditable = true, Text = f.NominalA is double n ? App.Num(n, StringTable.eW()) : "" };
        Row(StringTable.CmS(), _nominal);
        _trip = new TextBox { Height = 24, Text = f.TripA is double tr ? App.Num(tr, StringTable.eW()) : "" };
        Row(StringTable.Cms(), _trip);
        _inst = new ComboBox { Height = 24, IsEditable = true };
        Row(StringTable.dDt(), _inst);
        _time = new TextBox { Height = 24, Text = f.TripTimeS is double ts ? App.Num(ts, StringTable.eW()) : "" };
        Row("Выдержка времени, с:", _time);
        _unz = new CheckBox { IsChecked = f.Unz };
        Row("Защита УНЗ:", _unz);
        _unzA = new TextBox { Height = 24, Text = f.UnzA is double ua ? App.Num(ua, StringTable.eW()) : "" };
        Row(StringTable.cVF(), _unzA);
        _unzK = new TextBox { Height = 24, Text = f.UnzK is double uk ? App.Num(uk, StringTable.eW()) : "" };
        Row(StringTable.dDX(), _unzK);
        _unzT = new TextBox { Height = 24, Text = f.UnzTimeS is double ut ? App.Num(ut, StringTable.eW()) : "" };
        Row(StringTable.dDx(), _unzT);
        _note = Para("");
        UI.Add(_note);
        // The curve list and the note follow the type; the stored curve is kept on opening.
        _curve.ItemsSource = new[] { new Choice(f.Curve, f.Curve) };
        Select(_curve, f.Curve);
        RefreshCurves(true);
        _inst.Text = f.InstantaneousA is double ia ? App.Num(ia, StringTable.eW()) : "";
        _type.SelectionChanged += (_, _) => RefreshCurves(false);
        _nominal.LostFocus += (_, _) => RefreshInstant();
        _nominal.SelectionChanged += (_, _) => RefreshInstant();
        Finish(StringTable.OkText(), TryApply);
    }

    /// <summary>Curves for what is chosen; with <paramref name="keep"/> set the one picked before is selected again. Nominal currents - only the ones the breaker is built in.</summary>
    private void RefreshCurves(bool keep)
    {
        BreakerInfo? series = Series;
        // Read before the lists are replaced, so that they can be put back.
        string nominal = _nominal.Text;
        object? curve = Value<string>(_curve);
        string[] letters = series is null
            ? _rf.CurveLetters.OrderBy(c => c).ToArray()
            : series.Modular
                ? series.Curves.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                : Array.Empty<string>();
        // A non-modular series has no characteristic to pick.
        _curve.ItemsSource = new[] { new Choice(series is not null && !series.Modular ? StringTable.ctQ() : StringTable.cDo(), StringTable.GetString30()) }
            .Concat(letters.Select(c => new Choice(c, c))).ToArray();
        // An old curve that is not among the new letters is replaced: a single letter is
        // preselected at index 1, since row 0 is the empty choice.
        if (keep || letters.Contains(curve as string))
            Select(_curve, curve);
        else _curve.SelectedIndex = letters.Length == 1 ? 1 : 0;
        // With no series every standard rating is offered; an InMinA of 0 or less means no lower
        // bound.
        _nominal.ItemsSource = _rf.StandardRatingsA.Where(v => series is null || v <= series.InMaxA && (series.InMinA <= 0 || v >= series.InMinA)).Select(v => App.Num(v, StringTable.eW())).ToArray();
        _nominal.Text = nominal;
        // The instantaneous list depends on the nominal just put back, so it is rebuilt after it.
        RefreshInstant();
        _note.Text = series is not null
            ? series.Modular
                ? series.TypeText + StringTable.cVA() + App.Num(series.BreakingKa, StringTable.eW()) + StringTable.cVC() +
                  series.Curves + StringTable.Text710() + series.Source + StringTable.Oj()
                : series.TypeText + StringTable.cVA() + App.Num(series.BreakingKa, StringTable.eW()) + StringTable.cVa() +
                  series.Source + StringTable.qw() +
                  (_rf.InstantOptions.ContainsKey(series.Name) ? StringTable.dDq() : StringTable.cVB()) +
                  (_rf.InstantTripTimeS.TryGetValue(series.Name, out double tti) && _rf.SpreadFor(series.Name) is double sg
                      ? StringTable.dDR() + App.Num(sg, StringTable.eW()) + StringTable.dDr() + App.Num(tti, StringTable.eW()) + StringTable.dDS() +
                        (_rf.InstantSpreadSourceOf.TryGetValue(series.Name, out string? sgs) ? sgs : _rf.InstantSpreadSource)
                            .Split(new[] { StringTable.vH() }, 2, StringSplitOptions.None)[0] + StringTable.dDs()
                      : StringTable.GetString30())
            : StringTable.dDT();
    }

    /// <summary>Offers the instantaneous trip currents the catalogue holds for the selected breaker and nominal; none when it holds none.</summary>
    private void RefreshInstant()
    {
        BreakerInfo? series = Series;
        string instant = _inst.Text;
        _inst.ItemsSource =
            series is not null
            && _rf.InstantOptions.TryGetValue(series.Name, out var options)
            && Number(_nominal.Text, out double ratingInst)
            && options.TryGetValue(ratingInst, out var opt)
                ? opt.Select(v => App.Num(v, StringTable.eW())).ToArray() : null;
        _inst.Text = instant;
    }
    /// <summary>Reads the typed fields into the feeder data; false, with a note in the status line, when one of them is wrong.</summary>
    private bool TryApply()
    {
        var bad = new List<string>();
        double? rating = ReadPositive(_nominal.Text, StringTable.CmS(), bad);
        double? trip = ReadPositive(_trip.Text, StringTable.Cms(), bad);
        double? inst = ReadPositive(_inst.Text, StringTable.dDt(), bad);
        // The three current fields are all read before reporting, so one message names every bad
        // field.
        if (bad.Count > 0)
        {
            Status.Text = StringTable.dDU() + string.Join(StringTable.GetString223(), bad) + StringTable.GetString203();
            return false;
        }
        double? delay = null;
        if (_time.Text.Trim().Length > 0)
        {
            if (!Number(_time.Text, out double n) || n <= 0) { Status.Text = StringTable.dDu(); return false; }
            delay = n;
        }
        BreakerInfo? series = Series;
        string typeText = series?.TypeText ?? _type.Text.Trim();
        // A named type needs a nominal current; with no type, a blank nominal is allowed.
        if (typeText.Length > 0 && rating is null)
        {
            Status.Text = StringTable.dDV();
            return false;
        }
        // The nominal must lie in the series range with a 1e-9 margin; for example, with InMaxA
        // 63, 63.0000000001 is still accepted.
        if (series is not null && rating is double r0 && (r0 > series.InMaxA + 1e-9 || series.InMinA > 0 && r0 < series.InMinA - 1e-9))
        {
            Status.Text = $"{StringTable.dDv()}{App.Num(r0, StringTable.eW())}{StringTable.dDW()}{series.TypeText}{StringTable.mV()}{(series.InMinA > 0 ? App.Num(series.InMinA, StringTable.eW()) + StringTable.td() : StringTable.Csi())}{App.Num(series.InMaxA, StringTable.eW())}{StringTable.dDw()}";
            return false;
        }
        // The bad list is empty here, so only the protection fields' errors go into the second
        // message.
        double? unzA = ReadPositive(_unzA, StringTable.cVF(), bad);
        double? unzK = ReadPositive(_unzK, StringTable.dDX(), bad);
        double? unzT = ReadPositive(_unzT, StringTable.dDx(), bad);
        if (bad.Count > 0)
        {
            Status.Text = StringTable.dDY() + string.Join(StringTable.GetString223(), bad) + StringTable.GetString203();
            return false;
        }
        // A warning only: a time over 5 s does not stop the apply.
        if (unzT is double t && t > 5) Status.Text = StringTable.dDy();

        // The feeder data is written only after every check has passed, so a refused apply leaves
        // it unchanged.
        _f.ApparatusType = typeText;
        _f.CatalogKey = series?.Key ?? StringTable.GetString30();
        _f.NominalA = rating;
        _f.TripA = trip;
        _f.InstantaneousA = inst;
        _f.Curve = Value<string>(_curve) ?? StringTable.GetString30();
        _f.TripTimeS = delay;
        _f.Unz = _unz.IsChecked == true;
        _f.UnzA = unzA;
        _f.UnzK = unzK;
        _f.UnzTimeS = unzT;
        return true;
    }

    /// <summary>
    /// A typed field: blank - nothing, a positive number - that number, anything else - its
    /// name goes into the list of errors.
    /// </summary>
    private static double? ReadPositive(string typed, string name, List<string> bad)
    {
        if (string.IsNullOrWhiteSpace(typed)) return null;
        if (Number(typed, out double v) && v > 0) return v;
        bad.Add(name);
        return null;
    }

    /// <summary>A text box read the same way: blank - nothing, a positive number - that number, anything else - its name goes into the list of errors.</summary>
    private static double? ReadPositive(TextBox w, string name, List<string> bad)
    {
        if (string.IsNullOrWhiteSpace(w.Text)) return null;
        if (Number(w.Text, out double v) && v > 0) return v;
        bad.Add(name);
        return null;
    }
}
