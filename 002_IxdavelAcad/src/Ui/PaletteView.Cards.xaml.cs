/*
 * These methods fill the palette's cards for a power source, a distribution board and a route,
 * using objects in the active drawing, and write the source card back to the drawing. Each read
 * method locks the document where needed, opens a transaction, loads ProjectSettings from the
 * database, reads records through the Core helpers, and then sets the text and visibility of WPF
 * controls before committing. Which card appears depends on the shared selection fields _tp, _pole
 * and _route: the board card is only considered when all three are null. The source list buttons
 * lead back into the selection flow through SelectInDrawing and ShowSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using AcadTools;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad.Ui;

public partial class PaletteView
{
    /// <summary>
    /// Writes the edited name and transformer type of the selected source into the drawing, and
    /// does nothing when there is no selected source or open document.
    /// </summary>
    void SaveTransformer()
    {
        if (_tp == null || Doc is null) return;
        _tp.Name = TpName.Text.Trim();
        // If no type is chosen, or the chosen item's Value is not a string, an empty key is
        // stored.
        _tp.TransformerKey = (TpType.SelectedItem as CircuitChoice)?.Value as string ?? "";
        try
        {
            // The palette is a modeless window, so writing to the database needs the document
            // lock; the transaction is opened and committed inside it.
            using (Doc.LockDocument())
            {
                using (OwnStyle.Scope(Doc.Database))
                using (OwnStyle.Scope(Doc.Database))
                using (var tr = Doc.Database.TransactionManager.StartTransaction())
                {
                    // Settings are loaded from the same database being written, so the write
                    // follows the current project settings.
                    FeedChecks.Write(Doc.Database, tr, _tp, ProjectSettings.Load(Doc.Database));
                    tr.Commit();
                }
            }
            Doc.Editor.UpdateScreen();
            // The status notes "type not found" whenever _tp.Transformer is still null after the
            // write.
            Status.Text = _tp.Name + " — збережено" + (_tp.Transformer == null ? ", тип не знайдено" : ".");
        }
        catch (Exception ex)
        {
            // Failures are logged and shown in the status line rather than left to escape into the
            // WPF event handler.
            ErrorLog.Note(ex, "PaletteView.SyncTp", "palette");
            Status.Text = "Помилка: " + ex.Message;
        }
    }

    /// <summary>
    /// Summarises a route's wires by grouping its spans by WireText and summing their lengths in
    /// order of first appearance. For example, spans of 30 m and 25 m of one wire and 40 m of
    /// another give two parts, 55 m and 40 m. With no spans, it falls back to cores × section and
    /// the route length.
    /// </summary>
    internal static string DescribeSpans(Autodesk.AutoCAD.DatabaseServices.Database d, Transaction tr, RouteInfo r,
        ProjectSettings cfg)
    {
        var spans = Drawing.Spans(d, tr, r.Id, cfg);
        if (spans.Count == 0) return r.Cores + "×" + r.Section + ", " + App.Num(r.LengthM, "0.#") + " м";
        return string.Join(", ", spans.GroupBy(s => s.WireText)
            .Select(g => g.Sum(s => s.LengthM) + " м — " + g.Key));
    }

    /// <summary>
    /// Lists the cable lines that end at the board, sorted with NaturalComparer so that a name
    /// ending in 2 comes before one ending in 10.
    /// </summary>
    static string DescribeVruLines(Autodesk.AutoCAD.DatabaseServices.Database d, Transaction tr, VruRecord vru,
        ProjectSettings cfg)
    {
        // The filter holds the board, transaction and settings, so that its EndsAtVru and
        // BuildLineLabel methods can be passed as method groups.
        var filter = new LineFilter { Vru = vru, Transaction = tr, Settings4 = cfg };
        var lines = CableLayout.AllLines(d, tr)
            .Where(filter.EndsAtVru)
            .OrderBy(l => l.Name, NaturalComparer.Instance)
            .ToList();
        if (lines.Count == 0) return "кабельних ліній немає";
        return "кабельні лінії: " + string.Join(", ", lines.Select(filter.BuildLineLabel)) + "";
    }

    /// <summary>
    /// The card is collapsed first, so every early return leaves it hidden; it is shown only when
    /// exactly one object is selected and no pole, source or route is current.
    /// </summary>
    void RefreshVruCard(Document doc)
    {
        VruCard.Visibility = Visibility.Collapsed;
        if (doc == null || _pole != null || _tp != null || _route != null) return;
        var sel = SelectionHelper.GetImpliedSelection(doc.Editor);
        if (sel.Length != 1) return;
        using (doc.LockDocument())
        using (OwnStyle.Scope(doc.Database))
        using (OwnStyle.Scope(doc.Database))
        using (var tr = doc.Database.TransactionManager.StartTransaction())
        {
            // The selected object may be a board record itself, or an object from which OfService
            // resolves a board.
            var v = DistributionBoard.Read(tr, sel[0]) ?? DistributionBoard.OfService(tr, sel[0]);
            if (v != null)
            {
                var cfg = ProjectSettings.Load(doc.Database);
                var pole = v.PoleId.IsNull ? null : Drawing.ReadPole(tr, v.PoleId);
                // The length may be null; the text then shows 0 through GetValueOrDefault.
                double? len = DistributionBoard.LengthM(doc.Database, tr, v, cfg);
                VruCard.Visibility = Visibility.Visible;
                VruTitle.Text = DistributionBoard.Title(v);
                // The heading is chosen from the board's Term: route protection, service
                // connection, or otherwise a branch.
                VruHead.Text = DistributionBoard.Term(v) == "захист траси" ? "Розрахунок захисту траси"
                             : DistributionBoard.Term(v) == "сервісне з'єднання" ? "Розрахунок ліній сервісного з'єднання" : "Розрахунок відгалуження";
                // Cable boards take their sheet key from the cable entry, while others use the
                // wall entry with 4 conductors for three phases and 2 otherwise.
                _vruEntryKey = v.Cable ? App.Reference.CableEntryKey(v.CableEntry)
                    : App.Reference.WallEntryKey(v.Phases == 3 ? 4 : 2, v.Section, v.CableEntry);
                // The sheet button is hidden only for a cable board with no key, and a non-cable
                // board keeps it even when the key is null.
                VruEntrySheetOpen.Visibility = v.Cable && _vruEntryKey == null ? Visibility.Collapsed : Visibility.Visible;
                string kl = "";
                if (pole != null)
                {
                    // For a board on a pole, the line label is the circuit's name in that pole's
                    // route lines, or the first line's text when that name is null or empty.
                    var L = Commands.GetRouteLines(doc.Database, tr, pole.Id, cfg, out _);
                    if (L != null)
                    {
                        var kind = L.Name(v.Circuit);
                        kl = " КЛ " + (kind is { Length: > 0 } ? kind : L.Lines[0].Item2);
                    }
                }
                // With a pole, the info gives pole number, line, wire, cable or overhead, and
                // length; without one, it lists the cable lines ending at the board.
                VruInfo.Text = "Навантаження " + Ixdavel.Core.Loads.MeterKinds.Short(v.Meter) + ", "
                    + (pole != null ? "опору " + pole.Number + kl + ", " + v.WireText
                        + ", " + (v.Cable ? "кабелем" : "повітряною") + ", " + App.Num(len.GetValueOrDefault(), "0.#") + " м"
                        : DescribeVruLines(doc.Database, tr, v, cfg));
                VruInfo.Text += v.Consumers.Count == 0 ? "; без одночасності"
                    : "; додаткові навантаження в ділянці: " + string.Join("; ", v.Consumers.Select(c => c.Name));
                string basis = DistributionBoard.PhaseBasis(v, cfg);
                if (!string.IsNullOrEmpty(basis)) VruInfo.Text += "; " + DistributionBoard.PhasesText(v) + " — " + basis + ".";
                // Only overhead boards on a pole get the Sheet9 text, built from that pole's main
                // pole, with its first letter capitalised.
                if (!v.Cable && !v.PoleId.IsNull)
                {
                    var sh9 = Sheet9.Build(doc.Database, tr, DistributionBoard.MainPoleOf(tr, v.PoleId, cfg), cfg);
                    if (sh9 != null)
                        VruInfo.Text += "; " + char.ToUpper(sh9.Text(v.Id)[0]) + sh9.Text(v.Id).Substring(1) + ".";
                }
                // Empty warnings are filtered out, so separators appear only between real
                // warnings.
                VruWarn.Text = string.Join("; ", new[] { DistributionBoard.Warning(doc.Database, tr, v, cfg), DistributionBoard.PhaseWarning(v, cfg) }.Where(w => w.Length > 0));
                // Розрахунок виконано в поточному сеансі палітри — показати його.
                if (NetCalc.LastTime != null && NetCalc.Last.TryGetValue(v.Id.Handle.ToString(), out var last))
                    VruInfo.Text += " Розрахунок: " + NetCalc.LastTime.Value.ToString("dd.MM.yyyy HH:mm") + "; U = "
                        + App.Num(last.Item1.DeltaUFromSourcePercent, "0.##") + "%, "
                        + last.Item1.Method + ", I_k¹ = " + (last.Item1.Ik1A.HasValue ? App.Num(last.Item1.Ik1A.Value, "0") + " A" : "—") + ", I = " + App.Num(last.Item1.CurrentA, "0.#") + " A";
            }
            // The transaction is committed even when no board was found; the block only reads.
            tr.Commit();
        }
    }

    /// <summary>
    /// Fills the line card for _route, with _loading set for the whole fill and cleared in finally,
    /// even on an early return or exception.
    /// </summary>
    void RefreshLineCard()
    {
        if (_route == null || Doc is null) { LineCard.Visibility = Visibility.Collapsed; return; }
        var id = _route.Id;
        _loading = true;
        try
        {
            using (Doc.LockDocument())
            using (OwnStyle.Scope(Doc.Database))
            using (OwnStyle.Scope(Doc.Database))
            using (var tr = Doc.Database.TransactionManager.StartTransaction())
            {
                var cfg = ProjectSettings.Load(Doc.Database);
                var info = Drawing.ReadRoute(tr, id, cfg);
                // Returning here disposes the transaction without committing it, which aborts the
                // read-only transaction.
                if (info == null) { LineCard.Visibility = Visibility.Collapsed; return; }
                LineCard.Visibility = Visibility.Visible;
                var tp = FeedChecks.Read(tr, info.SourceId);
                var source = info.StartPoleId.IsNull ? null : Drawing.ReadPole(tr, info.StartPoleId);
                // The circuit number returned by the route is written back to _route.Circuit, so
                // later refreshes and the picker use a circuit that exists on the route.
                var circuitLine = info.Line(_route.Circuit);
                _route.Circuit = circuitLine.Number;
                // The title names the source when the route starts at one, otherwise the start
                // pole, otherwise the main line.
                LineTitle.Text = tp != null ? "ЛЕП-" + circuitLine.LineName + " від " + tp.Name
                    : source != null ? "лінія до опори № " + source.Number : "магістраль";
                var obs = Drawing.OwnPolesOnRoute(Doc.Database, tr, (Polyline)tr.GetObject(id, OpenMode.ForRead), cfg);
                // For example, 3 place-locked poles and 1 mark-locked pole show both counts and
                // list the numbers of the 3 place-locked poles, and the unlock-all button appears
                // because the sum is above zero.
                int had = obs.Count, placeLocked = obs.Count(o => o.Item1.PlaceLocked), markLocked = obs.Count(o => o.Item1.MarkLocked);
                LineLocks.Text = (placeLocked + markLocked != 0 ? "Опор із фіксованим положенням: " + placeLocked + ", із фіксованою маркою: " + markLocked
                    + (placeLocked > 0 ? " (" + string.Join(", ", obs.Where(o => o.Item1.PlaceLocked).Select(o => "№ " + o.Item1.Number)) + ")." : ".")
                    : "Опор із фіксованим положенням: немає");
                LineUnlockAll.Visibility = (placeLocked + markLocked) > 0 ? Visibility.Visible : Visibility.Collapsed;
                LineInfo.Text = "Довжина: " + App.Num(info.LengthM, "0.#") + " м; опор: " + had + "; переріз: "
                    + DescribeRouteLine(Doc.Database, tr, circuitLine, cfg) + "."
                    + (info.Lighting ? "; є освітлення" : "");
                // The source is the route's own one; for a route without a start pole, it is the
                // one FeederTp finds; for a route that starts at a pole, it is null.
                var kind = tp ?? (source == null ? FeedChecks.FeederTp(Doc.Database, tr, info, cfg) : null);
                // Multi-circuit mode needs more than one circuit and a known source; it shows the
                // circuit picker and the split and remove buttons, and hides the section lock.
                bool multi = info.Circuits.Count > 1 && kind != null;
                LinePick.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;
                if (multi)
                {
                    LinePick.ItemsSource = info.Circuits.Select(c => new CircuitChoice(PaletteHost.LEP(c.Number), c.Number)).ToArray();
                    // Selects the picker item whose int value equals the current circuit number.
                    LinePick.SelectedItem = LinePick.Items.Cast<CircuitChoice>().FirstOrDefault(p => p.Value is int i && i == circuitLine.Number);
                    LineInfo.Text += " | ЛЕП-" + info.LineNames + " "
                        + (cfg.IsComplete ? CircuitTexts.MaxSpan(Drawing.CircuitSections(info, info.Section), Drawing.MaxSpanFor(info, cfg)) : "") + ".";
                }
                if (multi && info.Lighting) LineInfo.Text += " Освітлення — ЛЕП-" + info.Line(info.LightingCircuit).LineName + ".";
                if (source != null)
                {
                    var line = Commands.GetRouteLines(Doc.Database, tr, source.Id, cfg, out _);
                    if (line != null)
                        LineInfo.Text += " Живлення ЛЕП-" + (line.Name(info.FromCircuit) is { Length: > 0 } k ? k : line.Lines[0].Item2)
                            + " від опори № " + source.Number + ": " + string.Join(", ", line.Lines.Select(l => l.Item2)) + ".";
                }
                LineSplitButton.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;
                LineLock.Visibility = multi ? Visibility.Collapsed : Visibility.Visible;
                // Adding a circuit is offered for non-service routes with a known source and fewer
                // than 3 circuits: with 2 circuits the button offers 3, and with 3 it is hidden.
                bool addable = kind != null && !info.ServiceBranch && info.Circuits.Count < 3;
                LineAddCircuit.Visibility = addable ? Visibility.Visible : Visibility.Collapsed;
                if (kind != null && !info.ServiceBranch) LineTitle.Text += " — " + CircuitRules.CircuitsWord(info.Circuits.Count);
                if (addable)
                    LineAddCircuit.Content = "Розгалужити ЛЕП у ТП на " + CircuitRules.CircuitsWordGenitive(info.Circuits.Count + 1);
                LineRemoveCircuit.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;
                LineLock.IsChecked = info.SectionLocked;
                // A route with neither source nor start pole that FedOverhead reports as fed
                // overhead is treated like a source route for the feeder panel; the connect button
                // is shown only when none of these apply.
                bool connect = tp == null && source == null && CableLayout.FedOverhead(Doc.Database, tr, id, cfg);
                var feeder = tp != null || connect ? FeedChecks.FeederLineOf(Doc.Database, tr, id, circuitLine.Number, cfg) : null;
                FeederPanel.Visibility = feeder != null ? Visibility.Visible : Visibility.Collapsed;
                LineConnect.Visibility = tp == null && source == null && !connect ? Visibility.Visible : Visibility.Collapsed;
                LineFeed.Visibility = tp != null || connect ? Visibility.Visible : Visibility.Collapsed;
                // For such routes, the title is rebuilt from the feeder's name and source when a
                // feeder exists, otherwise from the circuit line name and the found source.
                if (connect) LineTitle.Text = (feeder == null
                        ? "ЛЕП-" + circuitLine.LineName + (kind != null ? " від " + kind.Name : "") + ", син. 3"
                        : "ЛЕП-" + feeder.Name + " від " + feeder.Tp.Name)
                    + (kind != null && !info.ServiceBranch ? " — " + CircuitRules.CircuitsWord(info.Circuits.Count) : "");
                if (feeder != null)
                {
                    var f = FeedChecks.ReadFeeder(tr, feeder);
                    FeederName.Text = f.Name;
                    // The stored apparatus type is matched by TypeText in the breaker reference;
                    // if there is no match, the combo selection is cleared and the stored text is
                    // placed in the combo as free text.
                    var apparatus = NetCalc.Reference.Breakers.FirstOrDefault(b => b.TypeText == f.ApparatusType);
                    FeederType.SelectedItem = apparatus == null ? null
                        : FeederType.Items.Cast<CircuitChoice>().FirstOrDefault(p => p.Value == apparatus);
                    if (apparatus != null) UpdateFeederSeries(); else FeederType.Text = f.ApparatusType;
                    SelectComboItem(FeederCurve, f.Curve);
                    FeederNominal.Text = f.NominalA == null ? "" : App.Num(f.NominalA.Value, "0.##");
                    FeederTrip.Text = f.TripA == null ? "" : App.Num(f.TripA.Value, "0.##");
                    // Instantaneous options are refreshed before the stored instantaneous value is
                    // put into the control.
                    UpdateInstantOptions();
                    FeederInst.Text = f.InstantaneousA == null ? "" : App.Num(f.InstantaneousA.Value, "0.##");
                    FeederUnz.Text = f.UnzA == null ? "" : App.Num(f.UnzA.Value, "0.##");
                    // Рядок секції шин видимий лише для ТП із двома трансформаторами.
                    bool twoBus = feeder.Tp.Transformer2 != null;
                    FeederBusRow.Visibility = twoBus ? Visibility.Visible : Visibility.Collapsed;
                    // Any bus value other than 2 is shown as bus 1.
                    SelectComboItem(FeederBus, f.Bus == 2 ? 2 : 1);
                }
                tr.Commit();
            }
        }
        finally { _loading = false; }
    }

    /// <summary>
    /// Rebuilds the settings list with one button per source, showing its name and transformer type
    /// and rating, or a not-found note. It reads through an open-close transaction without taking a
    /// document lock.
    /// </summary>
    void RebuildTransformerList()
    {
        Settings2.TpList.Children.Clear();
        var doc = Doc; if (doc is null) return;
        try
        {
            using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                var tps = FeedChecks.All(doc.Database, tr);
                foreach (var t in tps)
                {
                    var trn = t.Transformer;
                    var btn = new Button
                    {
                        Content = $"{t.Name} — {(trn == null ? "тип не знайдено" : $"{trn.Type}, {App.Num(trn.SnKva, "0.##")} кВ·А")}",
                        Style = (Style)FindResource("B"), Height = 26, HorizontalContentAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(0, 0, 0, 4), ToolTip = "Обрати джерело",
                    };
                    // Copying the id into a local for each iteration lets every click handler
                    // capture its own source.
                    var id = t.Id;
                    btn.Click += (_, _) => SelectInDrawing(id);
                    Settings2.TpList.Children.Add(btn);
                }
                // When the drawing has no sources, a note replaces the empty list.
                if (tps.Count == 0) Settings2.TpList.Children.Add(new TextBlock
                {
                    Text = "На кресленні ще немає джерел живлення.",
                    Foreground = (Brush)FindResource("T2"), FontSize = 11, TextWrapping = TextWrapping.Wrap,
                });
                tr.Commit();
            }
        }
        catch (Exception ex) { ErrorLog.Note(ex, "PaletteView.RefreshProtection", "palette"); Settings2.Status.Text = "Помилка: " + ex.Message; }
    }

    /// <summary>
    /// Sets the implied selection to the object under a document lock, switches the palette to page
    /// 0, and lets ShowSelection refresh the cards from that selection.
    /// </summary>
    void SelectInDrawing(ObjectId id)
    {
        var doc = Doc; if (doc is null) return;
        try
        {
            using (doc.LockDocument()) doc.Editor.SetImpliedSelection(new[] { id });
            PaletteHost.Show(0);
            ShowSelection();
        }
        catch (Exception ex) { ErrorLog.Note(ex, "PaletteView.Focus", "palette"); Settings2.Status.Text = "Помилка: " + ex.Message; }
    }

    /// <summary>
    /// Opens the reference sheet for an installation label; a missing label or missing image is
    /// reported in the status line instead.
    /// </summary>
    void OpenInstallationSheet(string label)
    {
        if (!App.Reference.Installations.TryGetValue(label, out var ins)) { Status.Text = "Установку \"" + label + "\" відсутньо у довіднику."; return; }
        var path = App.SheetPath(ins.PageImage);
        if (path == null) { Status.Text = ins.Title + " — рисунок відсутньо у довіднику."; return; }
        Dialogs.ShowSheet(path, ins.Source + " — " + ins.Title);
    }
}
