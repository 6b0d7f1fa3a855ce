/*
 * Fills the palette's cards from the editor's current selection and builds the span and step hints
 * on the settings tab. ShowSelection clears the remembered pole, substation and route, reads the
 * implied selection inside an open-close transaction, then lets the transformer, line and
 * service-entrance cards set their own visibility; the summary card shows only when none of them
 * is visible. On the transformer card the combo boxes cascade: the voltage filters the power list,
 * the power filters the type list, and the type drives the info text. At each step an earlier
 * choice is kept when it still matches. _loading is raised while controls are filled from code and
 * is lowered in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.DatabaseServices;
using AcadTools;
using Ixdavel.Core;
using Ixdavel.Core.Reference;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// The palette: the card of the selected pole, substation, line or service entrance,
/// and the summary when nothing fitting is selected.
/// </summary>
public partial class PaletteView
{
    /// <summary>The settings tab's style, span and step hints for the given project settings.</summary>
    private void RenderSpanDetails(ProjectSettings ps)
    {
        // The hint shows the text height next to its double and the pole diameter next to its
        // double, each formatted through the string table.
        Settings2.StyleHint.Text = StringTable.cUM() + App.Num(ps.TextHeightM, StringTable.eY()) + StringTable.cUm()
            + App.Num(ps.TextHeightM * 2d, StringTable.eW()) + StringTable.bAF() + StringTable.cUN()
            + App.Num(ps.PoleDiameterM, StringTable.eY()) + StringTable.uO()
            + App.Num(ps.PoleDiameterM * 2d, StringTable.eW()) + StringTable.CtN();
        // Order of the step choices: the project's own section first, with a null value; then
        // larger sections; then the manual entry, which is always last.
        var steps = new List<CircuitChoice>();
        SpanLookup? max = null;
        // Section and BuiltUp are read with .Value only past this check, so incomplete settings
        // never reach the reference lookups.
        if (ps.IsComplete)
        {
            max = App.Reference.MaxSpan(new[] { ps.Section.Value }, ps.Wind, ps.Ice, ps.BuiltUp.Value);
            if (max is not null)
            {
                steps.Add(new CircuitChoice(StringTable.bKQ() + ps.Section + StringTable.mW()
                    + App.Num(max.SpanM, StringTable.eW()) + StringTable.SU(), null));
                // Example: project section 50 with a 60 m maximum; a section 70 with a 55 m
                // maximum is offered, but a section 95 with a 65 m maximum is skipped by the test
                // below.
                foreach (int section in CollectSpanIds().Where(z => z > ps.Section))
                {
                    var lookup = App.Reference.MaxSpan(new[] { section }, ps.Wind, ps.Ice, ps.BuiltUp.Value);
                    if (lookup is not null && lookup.SpanM <= max.SpanM)
                        steps.Add(new CircuitChoice(StringTable.bKR() + section + StringTable.mW()
                            + App.Num(lookup.SpanM, StringTable.eW()) + StringTable.SU(), section));
                }
            }
        }
        // The manual entry's value is the string table text, not a section number, so the
        // selection below can pick it by that text when ManualStep is set.
        steps.Add(new CircuitChoice(StringTable.bKr(), StringTable.lq()));
        Settings2.Step.ItemsSource = steps;
        SelectComboItem(Settings2.Step, ps.ManualStep ? StringTable.lq() : ps.StepSection);
        Settings2.ManualStepRow.Visibility = ps.ManualStep ? Visibility.Visible : Visibility.Collapsed;
        // Incomplete settings show the missing items and an empty step hint, then return before
        // any span text is built.
        if (!ps.IsComplete)
        {
            Settings2.SpanText.Text = StringTable.cUn();
            Settings2.SpanSource.Text = StringTable.BGj() + ps.MissingText() + StringTable.GetString203();
            Settings2.StepHint.Text = StringTable.GetString30();
            return;
        }
        Settings2.SpanText.Text = max is null ? StringTable.cUo()
            : StringTable.cUO() + App.Num(max.SpanM, StringTable.eW()) + StringTable.SU();
        Settings2.SpanSource.Text = max?.Source ?? StringTable.cUP();
        // Counts the span ids above the project section, up to and including the step section.
        // Example: ids 50, 70 and 95 with section 50 and step 95 give 2. The count is 0 for a
        // manual step or a step that is not above the section.
        int between = !ps.ManualStep && ps.StepSection is int reference && reference > ps.Section.Value
            ? CollectSpanIds().Count(z => z > ps.Section && z <= reference) : 0;
        SpanLookup? stepSpan = between <= 0 ? null
            : App.Reference.MaxSpan(new[] { ps.StepSection.Value }, ps.Wind, ps.Ice, ps.BuiltUp.Value);
        // Precedence: first a warning when a manual step exceeds the maximum span; then the plain
        // hint when there is no maximum, no step span, or at most one section is passed; otherwise
        // the stepping description.
        Settings2.StepHint.Text = max is not null && ps.ManualStep && ps.ManualStepM > max.SpanM
            ? StringTable.cUs() + App.Num(max.SpanM, StringTable.eW()) + StringTable.cUT()
            : max is null || between <= 1 || stepSpan is null ? StringTable.cUp()
            : StringTable.cUQ() + between + StringTable.cUq() + ps.Section + StringTable.cUR() + ps.StepSection
                + StringTable.cUr() + App.Num(stepSpan.SpanM, StringTable.eW()) + StringTable.aMb()
                + App.Num(max.SpanM, StringTable.eW()) + StringTable.cUS() + ps.Section + StringTable.Text752();
    }

    public void ShowSelection()
    {
        // Cleared first so that a failed or empty read leaves no stale card from the previous
        // selection.
        _pole = null;
        _tp = null;
        _route = null;
        var doc = Doc;
        // While the palette is hidden, only the summary shows, and the selection is not read at
        // all.
        if (doc is not null && !IsPaletteVisible())
        {
            PoleCard.Visibility = TpCard.Visibility = LineCard.Visibility = VruCard.Visibility = Visibility.Collapsed;
            SummaryCard.Visibility = Visibility.Visible;
            return;
        }
        if (doc is not null)
            try
    {
            var selection = SelectionHelper.GetImpliedSelection(doc.Editor);
            // A click on another transformer / span closes the addition to the one chosen.
            if (selection.Length >= 1 && (selection.Length != 1 || selection[0] != PaletteHost.PendingRoute))
            {
                // The pending addition is dropped and its circuit goes back to 1.
                PaletteHost.PendingRoute = ObjectId.Null;
                PaletteHost.PendingCircuit = 1;
            }
            // With nothing selected, a route still waiting for an addition keeps its card, but
            // only while its id is valid, not erased and in this document's database.
            if (selection.Length == 0 && !PaletteHost.PendingRoute.IsNull && PaletteHost.PendingRoute.IsValid
                && !PaletteHost.PendingRoute.IsErased && PaletteHost.PendingRoute.Database == doc.Database)
                _route = new(){Id = PaletteHost.PendingRoute, Circuit = PaletteHost.PendingCircuit};
            if (selection.Length >= 1)
            {
                using var tr = doc.Database.TransactionManager.StartOpenCloseTransaction();
                var poles = ContextMenus.SelectedObjects(doc, tr);
                // Only a single selected object is treated as a candidate; otherwise ObjectId.Null
                // goes to the readers below.
                var pole = poles.Length == 1 ? poles[0] : ObjectId.Null;
                _pole = Drawing.ReadPole(tr, pole);
                // Maps each route line's first item to its second for grouping the pole's
                // entrances by circuit. A duplicate key throws and lands in the catch below, which
                // leaves no card.
                _poleLines = _pole is null ? null
                    : Commands.GetRouteLines(doc.Database, tr, pole, ProjectSettings.Load(doc.Database), out _)?.Lines.ToDictionary(l => l.Item1, l => l.Item2);
                // The object is read as a substation only when it is not a pole, and as a route
                // only when it is neither.
                if (_pole is null)
                    _tp = FeedChecks.Read(tr, pole);
                // The circuit comes from the pending addition if this is that route, else from the
                // chosen route, else it is 1.
                if (_pole is null && _tp is null && !pole.IsNull && pole.ObjectClass.DxfName == StringTable.aaj()
                    && NzStore.Kind(tr, tr.GetObject(pole, OpenMode.ForRead)!) == StringTable.Text1033())
                    _route = new(){Id = pole, Circuit = pole == PaletteHost.PendingRoute ? PaletteHost.PendingCircuit
                        : pole == PaletteHost.ChosenRoute ? PaletteHost.ChosenCircuit : 1};
                tr.Commit();
            }
        }
        catch (Exception) { _pole = null; _tp = null; _route = null; } // no card
        // The card refreshes have their own try, so a failure there is logged and reported in
        // Status instead of blanking the selection.
        try
        {
            LoadTransformerCard();
            RefreshLineCard();
            RefreshVruCard(doc);
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, "Na'ruzka: selection", StringTable.ctw());
            Status.Text = "Selection could not be read: " + ex.Message;
        }
        // The pole card is judged by _pole rather than by its visibility, because that visibility
        // is set only further down.
        bool any = _pole is not null || TpCard.Visibility == Visibility.Visible
            || LineCard.Visibility == Visibility.Visible || VruCard.Visibility == Visibility.Visible;
        SummaryCard.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
        if (_pole is null)
        {
            PoleCard.Visibility = Visibility.Collapsed;
            return;
        }
        _loading = true;
        try
        {
            PoleCard.Visibility = Visibility.Visible;
            PoleNumber.Text = _pole.Number;
            PoleMark.SelectedItem = PoleMark.Items.Cast<CircuitChoice>().FirstOrDefault(MatchesPoleMark);
            PoleLighting.IsChecked = _pole.Lighting;
            PoleNoBreak.IsChecked = _pole.NoBreak;
            PoleLockMark.IsChecked = _pole.MarkLocked;
            PoleLockPlace.IsChecked = _pole.PlaceLocked;
            SelectComboItem(PoleGround, _pole.GroundManual);
            PoleCrossing.IsChecked = _pole.GroundCrossing;
            // Three cases: grounded with its reason, not grounded with a reason, or no reason at
            // all, meaning no service entrances.
            PoleGroundInfo.Text = _pole.Grounded
                ? "Grounded as planned: " + _pole.GroundReason + "."
                : _pole.GroundReason.Length > 0
                    ? "Not grounded: " + _pole.GroundReason + "."
                    : "No service entrances on the pole.";
            RefreshInstallations();
            // When the route lines are known, entrances are grouped by circuit in ascending order;
            // otherwise they are listed flat in an alternative format.
            PoleConsumers.Text = _pole.Consumers.Count == 0 ? "no consumers"
                : _poleLines is null ? "Entrances: " + string.Join("; ", _pole.Consumers.Select(FormatConsumerLineAlt))
                : "Entrances: " + string.Join("; ", _pole.Consumers.GroupBy(CircuitOfConsumer)
                    .OrderBy(g => g.Key).Select(FormatPoleLine));
            PoleCalc.Text = FormatRouteResults(_pole);
            ShowSupportDetails(_pole.Mark, false);
            // The variant is applied only when it indexes an existing item, so an out-of-range
            // value leaves the selection as it was.
            if (PoleVariant.Items.Count > _pole.Variant)
                PoleVariant.SelectedIndex = _pole.Variant;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Appends the string table's unit suffix; the transformer info below uses it for both
    /// voltages.
    /// </summary>
    private static string FormatMeters(double value)
    {
        return App.Num(value, StringTable.eW()) + StringTable.BRo();
    }

    /// <summary>
    /// Lists the distinct powers for the selected voltage in ascending order. A power that is null
    /// or not listed leaves nothing selected.
    /// </summary>
    private void fillPowers(double? keepPower)
    {
        var voltage = (TpVoltage.SelectedItem as CircuitChoice)?.Value as double?;
        TpPower.ItemsSource = App.Reference.Transformers.Where(t => t.U1Kv == voltage).Select(t => t.SnKva)
            .Distinct().OrderBy(v => v).Select(v => new CircuitChoice(App.Num(v), v)).ToArray();
        TpPower.SelectedItem = TpPower.Items.Cast<CircuitChoice>().FirstOrDefault(i => i.Value as double? == keepPower);
        // The type list is rebuilt with no kept key, so a caller that wants a type restored must
        // call PopulateTypes again afterwards, as LoadTransformerCard does.
        PopulateTypes(null);
    }

    private void PopulateTypes(string? keepKey)
    {
        var voltage = (TpVoltage.SelectedItem as CircuitChoice)?.Value as double?;
        var power = (TpPower.SelectedItem as CircuitChoice)?.Value as double?;
        // Each choice shows the type and carries the key, which ShowTransformerInfo uses to find
        // the reference record.
        TpType.ItemsSource = App.Reference.Transformers.Where(t => t.U1Kv == voltage && t.SnKva == power)
            .Select(t => new CircuitChoice(t.Type, t.Key)).ToArray();
        TpType.SelectedItem = TpType.Items.Cast<CircuitChoice>().FirstOrDefault(i => i.Value as string == keepKey);
        ShowTransformerInfo();
    }

    private void ShowTransformerInfo()
    {
        var key = (TpType.SelectedItem as CircuitChoice)?.Value as string;
        var info = App.Reference.Transformers.FirstOrDefault(t => t.Key == key);
        TpCardT1.Visibility = info is not null ? Visibility.Visible : Visibility.Collapsed;
        // The second transformer's panel follows the substation itself, not the combo selection.
        TpCardT2.Visibility = _tp?.Transformer2 is not null ? Visibility.Visible : Visibility.Collapsed;
        if (info is null)
        {
            TpInfo.Text = StringTable.cUW();
            return;
        }
        var second = _tp?.Transformer2;
        TpInfo.Text = string.Concat(
            info.Type + StringTable.GetString223() + App.Num(info.SnKva, StringTable.eW()) + StringTable.BRr()
                + FormatMeters(info.U1Kv) + StringTable.Text775() + FormatMeters(info.U2Kv) + StringTable.cUw()
                + info.Connection + StringTable.cUX() + App.Num(info.UkPercent, StringTable.eW()) + StringTable.Text1024(),
            info.PkW.HasValue ? StringTable.cUx() + App.Num(info.PkW.Value, StringTable.eW()) + StringTable.arY() : StringTable.GetString30(),
            info.P0W.HasValue ? StringTable.cUY() + App.Num(info.P0W.Value, StringTable.eW()) + StringTable.arY() : StringTable.GetString30(),
            StringTable.cUy(),
            info.Source,
            StringTable.GetString203(),
            second is null ? StringTable.cUZ()
                : StringTable.cUz() + second.Type + StringTable.GetString223() + App.Num(second.SnKva, StringTable.eW())
                    + StringTable.BRr() + second.Connection + StringTable.cuA() + FeedChecks.InfoText(_tp!) + StringTable.Oj(),
            StringTable.cua());
    }

    /// <summary>
    /// Any failure while scrolling or focusing is ignored, so the call never throws to its caller.
    /// </summary>
    public void FocusFeeder()
    {
        try
        {
            FeederPanel.BringIntoView();
            FeederType.Focus();
        }
        catch
        {
        }
    }

    /// <summary>The transformer card: the substation's transformer, its feeder lines, and the
    /// last network calculation's load where there is one.</summary>
    private void LoadTransformerCard()
    {
        // Without a substation or an open document, the card is hidden and nothing is read.
        if (_tp is null || Doc is null)
        {
            TpCard.Visibility = Visibility.Collapsed;
            return;
        }
        _loading = true;
        try
        {
            TpCard.Visibility = Visibility.Visible;
            TpName.Text = _tp.Name;
            TpVoltage.ItemsSource = App.Reference.Transformers.Select(t => t.U1Kv).Distinct().OrderByDescending(v => v).Select(v => new CircuitChoice(App.Num(v), v)).ToArray();
            // When the substation's voltage is unknown or not listed, the first entry, which is
            // the highest voltage, is selected.
            TpVoltage.SelectedItem = TpVoltage.Items.Cast<CircuitChoice>().FirstOrDefault(i => (double?)i.Value == _tp.Transformer?.U1Kv)
                ?? (TpVoltage.Items.Count > 0 ? TpVoltage.Items[0] : null);
            fillPowers(_tp.Transformer?.SnKva);
            PopulateTypes(_tp.Transformer?.Key);

            List<string> entries = new();
            // The document is locked and the project's style scope is active for the transaction
            // in which the feeders are read.
            using (Doc!.LockDocument())
            using (OwnStyle.Scope(Doc.Database))
            using (var tr = Doc.Database.TransactionManager.StartTransaction())
            {
                var ps = ProjectSettings.Load(Doc.Database);
                foreach (var fl in FeedChecks.FeederLines(Doc.Database, tr, _tp.Id, ps))
                {
                    var prot = FeedChecks.ReadFeeder(tr, fl);
                    var line = Drawing.ReadRoute(tr, fl.RouteId, ps).Line(fl.Circuit);
                    // Example entry: "Line L1, cable … from 12.0; <spans>; 100 A." The cable part
                    // appears only for cable feeders, and the protection part only when a nominal
                    // current is set.
                    entries.Add("Line " + fl.Name + (fl.IsCable
                        ? ", cable " + fl.Cable!.CableText(CableLayout.Reference) + " from " + fl.CablePole!.Number + ".0"
                        : "") + "; " + DescribeRouteLine(Doc.Database, tr, line, ps)
                        + (prot.NominalA is { } nom ? "; " + (prot.ApparatusType.Length > 0 ? prot.ApparatusType + " " : "")
                            + App.Num(nom) + " A." : "."));
                }
                tr.Commit();
            }
            TpLines.Text = entries.Count == 0 ? "no feeders on the substation bar"
                : "Feeders on the bar: " + string.Join("; ", entries)
                    + (entries.Any(e => !e.Contains("; ")) ? " — open a feeder's card to set the line." : "");
            // Any last network calculation result for this substation is appended, keyed by its
            // handle text.
            TpLines.Text += DescribeNetCalc(_tp.Id.Handle.ToString());
        }
        finally
        {
            _loading = false;
        }
    }

    private static string DescribeNetCalc(string tpHandle)
    {
        // Yields an empty string unless a calculation has run and one of its substations has this
        // handle.
        var sub = NetCalc.LastTime is not null
            ? NetCalc.Substations.FirstOrDefault(s => s.Id == tpHandle) : null;
        return sub is null ? "" : StringTable.cuD() + NetCalc.LastTime!.Value.ToString(StringTable.cud())
            + StringTable.cuE() + App.Num(sub.Total.Kw, StringTable.qB()) + StringTable.cue()
            + sub.Check!.Value + StringTable.GetString203();
    }

    /// <summary>A feeder line's text for the transformer card: cores and section for a later
    /// circuit, the route's spans for the first one.</summary>
    internal static string DescribeRouteLine(Database db, Transaction tr, RouteLine l, ProjectSettings ps)
    {
        // Circuits after the first show cores and section; the first circuit describes the route's
        // spans.
        return l.Number > 1 ? l.Route.Cores + " x 0.9/1.8 + PE " + l.Section + "$"
            : DescribeSpans(db, tr, l.Route, ps);
    }
}
