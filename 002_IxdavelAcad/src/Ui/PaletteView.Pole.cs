using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad.Ui;

/// <summary>Pole, feeder, line-lock and load-method actions of the palette.</summary>
public partial class PaletteView
{
    /// <summary>Installations of the selected pole, one line each.</summary>
    private readonly StackPanel _installations = new StackPanel();

    /// <summary>
    /// The same support with the other post (high instead of normal or back): same type, circuits
    /// and extra; null when the reference has none.
    /// </summary>
    public static SupportInfo FindAlternateSupport(SupportInfo s) =>
        s == null ? null : App.Reference.Supports.Values.FirstOrDefault(o => o.Mark != s.Mark
            && o.TypeCode == s.TypeCode && o.Circuits == s.Circuits && o.Extra == s.Extra
            && (o.PostCode == StringTable.GY()) != (s.PostCode == StringTable.GY()));

    /// <summary>
    /// The last network calculation's figures at the pole (voltage drop from the source, current,
    /// single-phase fault current); empty when no calculation of this session reached it.
    /// </summary>
    public static string FormatRouteResults(PoleRecord p)
    {
        if (p == null || NetCalc.LastTime == null || !NetCalc.Last.TryGetValue(p.Id.Handle.ToString(), out var last)) return "";
        var s = last.Segment;
        return last.LineName + ": ΔU = " + App.Num(s.DeltaUFromSourcePercent, "0.##") + "%, I = " + App.Num(s.CurrentA, "0.#") + " A"
            + (s.Ik1A.HasValue ? ", I_k¹ = " + App.Num(s.Ik1A.Value, "0") + " A" : "");
    }

    /// <summary>
    /// Shows the chosen support's sheet and fills its specification variants; a mark picked by
    /// hand starts at the first variant.
    /// </summary>
    private void ShowSupportDetails(string mark, bool picked)
    {
        App.Reference.Supports.TryGetValue(mark ?? "", out var info);
        _sheetPath = info == null ? null : App.SheetImagePath(info);
        SheetCaption.Text = info == null ? StringTable.GetString30() : info.Mark + " — " + info.Title + (info.Source.Length > 0 ? ", " + info.Source : "");
        PoleVariant.ItemsSource = info?.Variants.Select((v, i) => v.Name ?? (i + 1).ToString()).ToArray();
        if (picked && PoleVariant.Items.Count > 0) PoleVariant.SelectedIndex = 0;
        PoleHigh.IsEnabled = info != null && FindAlternateSupport(info) != null;
    }

    /// <summary>Installations of the pole in the card.</summary>
    private void RefreshInstallations()
    {
        _installations.Children.Clear();
        if (_pole == null) return;
        foreach (var i in _pole.Installations)
        {
            App.Reference.Installations.TryGetValue(i.Key, out var info);
            _installations.Children.Add(new TextBlock
            {
                Text = (info?.Title ?? i.Key) + (i.Qty > 1 ? " ×" + i.Qty : ""),
                TextWrapping = System.Windows.TextWrapping.Wrap,
            });
        }
    }

    /// <summary>Adds the installation picked in the list to the pole (one more if it is there) and saves.</summary>
    private void AddInstallation()
    {
        if (_pole == null || PoleInstPick.SelectedItem is not CircuitChoice { Value: string key }) return;
        var had = _pole.Installations.FirstOrDefault(i => i.Key == key);
        if (had != null) had.Qty++;
        else _pole.Installations.Add(new PoleInstallation { Key = key });
        RefreshInstallations();
        SavePole();
    }

    /// <summary>Swaps the pole's support for its alternate (other post) and saves.</summary>
    private void SyncPoleMark()
    {
        if (_pole == null || !App.Reference.Supports.TryGetValue(_pole.Mark ?? "", out var info)) return;
        var alt = FindAlternateSupport(info);
        if (alt == null) { Status.Text = StringTable.GetString30(); return; }
        _pole.Mark = alt.Mark;
        PoleMark.SelectedItem = PoleMark.Items.Cast<CircuitChoice>().FirstOrDefault(MatchesPoleMark);
        ShowSupportDetails(alt.Mark, true);
        SavePole();
    }

    /// <summary>Writes the card's values into the pole and the drawing.</summary>
    private void SavePole()
    {
        if (_pole == null || Doc is null) return;
        _pole.Number = PoleNumber.Text.Trim();
        if ((PoleMark.SelectedItem as CircuitChoice)?.Value is string mark) _pole.Mark = mark;
        _pole.Lighting = PoleLighting.IsChecked == true;
        _pole.NoBreak = PoleNoBreak.IsChecked == true;
        _pole.GroundCrossing = PoleCrossing.IsChecked == true;
        _pole.GroundManual = (PoleGround.SelectedItem as CircuitChoice)?.Value as string ?? "";
        if (PoleVariant.SelectedIndex >= 0) _pole.Variant = PoleVariant.SelectedIndex;
        SetLock(PoleRecord.LockMark, PoleLockMark.IsChecked == true);
        SetLock(PoleRecord.LockPlace, PoleLockPlace.IsChecked == true);
        try
        {
            using (Doc.LockDocument())
            using (var tr = Doc.Database.TransactionManager.StartTransaction())
            {
                _pole.Id = Drawing.UpdatePole(Doc.Database, tr, _pole, ProjectSettings.Load(Doc.Database));
                tr.Commit();
            }
            Doc.Editor.UpdateScreen();
            Status.Text = _pole.Number;
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, "PaletteView.SavePole", "palette");
            Status.Text = ex.Message;
        }

        void SetLock(string key, bool on)
        {
            if (on) _pole.Locks.Add(key); else _pole.Locks.Remove(key);
        }
    }

    /// <summary>Writes the feeder panel's values into the feeder of the shown line.</summary>
    private void SaveFeeder()
    {
        if (_route == null || Doc is null) return;
        try
        {
            using (Doc.LockDocument())
            using (var tr = Doc.Database.TransactionManager.StartTransaction())
            {
                var cfg = ProjectSettings.Load(Doc.Database);
                var feeder = FeedChecks.FeederLineOf(Doc.Database, tr, _route.Id, _route.Circuit, cfg);
                if (feeder == null) return;
                var f = FeedChecks.ReadFeeder(tr, feeder);
                f.Name = FeederName.Text.Trim();
                f.ApparatusType = ((FeederType.SelectedItem as CircuitChoice)?.Value as BreakerInfo)?.TypeText ?? FeederType.Text.Trim();
                f.Curve = (FeederCurve.SelectedItem as CircuitChoice)?.Value as string ?? "";
                f.NominalA = Amps(FeederNominal.Text);
                f.TripA = Amps(FeederTrip.Text);
                f.InstantaneousA = Amps(FeederInst.Text);
                f.UnzA = Amps(FeederUnz.Text);
                f.Bus = (FeederBus.SelectedItem as CircuitChoice)?.Value is int bus ? bus : 1;
                FeedChecks.WriteFeeder(tr, feeder, f);
                tr.Commit();
            }
            Status.Text = FeederName.Text.Trim();
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, "PaletteView.SaveFeeder", "palette");
            Status.Text = ex.Message;
        }

        static double? Amps(string text) => ParseClamped(text, 1e6) is var v && v > 0 ? v : null;
    }

    /// <summary>Stores the section lock of the shown line (the card's lock box) on the route.</summary>
    private void UpdateRouteLock()
    {
        if (_route == null || Doc is null) return;
        using (Doc.LockDocument())
        using (var tr = Doc.Database.TransactionManager.StartTransaction())
        {
            if (tr.GetObject(_route.Id, OpenMode.ForWrite) is Polyline pl && NzStore.Read(tr, pl) is { } d)
            {
                if (LineLock.IsChecked == true) d["bkn"] = NzStore.ValueTrue; else d.Remove("bkn");
                NzStore.Write(tr, pl, NzStore.KindLine, d, Drawing.LinkOf(tr, pl));
            }
            tr.Commit();
        }
    }

    /// <summary>A new load method: its house rows are shown and the settings are stored.</summary>
    private void ApplyLoadMethod(string method, ProjectSettings hidden)
    {
        _loadMethod = method;
        FillHouseRows(method, hidden);
        ApplySettings();
    }
}
