/*
 * Runs a WPF palette for outdoor lighting inside AutoCAD. It restores and saves the expanded state
 * of five step sections, and it sends the command string held by any clicked button to the active
 * drawing. LoadFromDocument reads the project settings and builds a text summary of lines, poles,
 * lamps and power in an open-close transaction, then calls ShowSelection. ShowSelection classifies
 * the current selection and, for pole, pole group or line kinds, builds a title and body through
 * DescribeSelection. ShowCard then shows either the object card or the summary card, depending on
 * whether that title is non-empty, and rebuilds the action buttons for the selection kind.
 */
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Палитра раздела «Наружное освещение».
/// </summary>
public partial class EnPaletteView : UserControl
{
    public EnPaletteView()
    {
        InitializeComponent();

        // The order of this array decides which stored flag maps to which section, so reordering
        // it would shuffle the saved states; the same key string is used for reading and writing.
        var steps = new[] { EStep1, EStep2, EStep3, EStep4, EStep5 };
        var open = UiState.ReadSteps(steps.Length, StringTable.GetString108());
        for (int k = 0; k < steps.Length; k++)
        {
            steps[k].IsExpanded = open[k];
            // Each handler writes the flags of all sections, not just the changed one, so the
            // stored array always matches every section's current state.
            steps[k].Expanded += (s, e) => UiState.WriteSteps(steps
                .Select(x => x.IsExpanded).ToArray(), StringTable.GetString108());
            steps[k].Collapsed += (s, e) => UiState.WriteSteps(steps
                .Select(x => x.IsExpanded).ToArray(), StringTable.GetString108());
        }

        // A single routed handler on the control catches Click as it bubbles up from every inner
        // button, including those that ShowCard creates later, so new buttons need no subscription
        // of their own.
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnCommandClick));

        AcadTools.UcsStatusMonitor.BindTextBlock(ViewStateText);
        CommandHelp.Apply(this);
        UiState.TrainingChanged += () => CommandHelp.Apply(this);

        // A load failure is logged and shown in Status rather than thrown, so the palette is still
        // built when the drawing cannot be read.
        try { LoadFromDocument(); }
        catch (System.Exception e) { ErrorLog.Note(e, "EnPaletteView.Load", StringTable.PaletteLogTag()); Status.Text = "Ошибка чтения ведомости: " + e.Message; }
    }

    /// <summary>
    /// This is read again on each access, so the palette follows whichever drawing is active; it is
    /// null when no drawing is open.
    /// </summary>
    static Document Doc => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

    void OnCommandClick(object sender, RoutedEventArgs e)
    {
        // Only buttons whose Tag is a string count as commands; the appended newline submits the
        // command line, and the command is not echoed.
        if (e.OriginalSource is Button b && b.Tag is string cmd && Doc != null)
            Doc.SendStringToExecute(cmd + "\n", true, false, false);
    }

    public void LoadFromDocument()
    {
        var doc = Doc;
        // Disabling the whole control while no drawing is open keeps its buttons from sending
        // commands.
        IsEnabled = doc != null;
        if (doc == null)
        {
            DocName.Text = StringTable.NoDocumentName();
            SummaryText.Text = StringTable.GetString30();
            ShowCard(StringTable.GetString30(), StringTable.GetString30(), StringTable.NoSelectionKind());
            return;
        }
        DocName.Text = Path.GetFileName(doc.Name);
        UpdateDocsButton.Content = Commands.DescribeStaleCount(doc.Database);
        try
        {
            var set = ProjectSettings.Load(doc.Database);
            // An open-close transaction is used only for reading here; Commit ends it once the
            // summary string is built.
            using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                SummaryText.Text = BuildSummaryText(doc.Database, tr, set);
                tr.Commit();
            }
        }
        catch (System.Exception e)
        {
            ErrorLog.Note(e, StringTable.SummaryErrorSource(), StringTable.PaletteLogTag());
            SummaryText.Text = StringTable.SummaryErrorPrefix() + e.Message;
        }
        // The selection card is refreshed even when the summary failed, because the try block
        // above catches that error.
        ShowSelection();
    }

    internal static string BuildSummaryText(Database db, Transaction tr, ProjectSettings set)
    {
        // Without a scale, lengths cannot be turned into meters, so the summary stops at a
        // message.
        if (!set.MetersPerUnit.HasValue)
            return StringTable.NoScaleMessage();
        double mpu = set.MetersPerUnit.Value;
        var lines = PoleLayout.AllLines(db, tr);
        var poles = PoleLayout.AllPoles(db, tr);
        if (lines.Count == 0 && poles.Count == 0)
            return StringTable.EmptyDrawingMessage();

        // Polyline length in drawing units is multiplied by meters per unit, so 250 units at 0.2 m
        // per unit gives 50 m; line entities that are not polylines add 0.
        double length = lines.Sum(l => tr.GetObject(l.Id, OpenMode.ForRead) is Polyline pl ? pl.Length * mpu : 0.0);
        var parts = new List<string>
        {
            $"{StringTable.LinesPrefix()}{lines.Count}{StringTable.LinesLengthSeparator()}{App.Num(length, StringTable.LengthFormat())}{StringTable.MetersSuffix()}",
            $"{StringTable.PolesPrefix()}{poles.Count}{StringTable.LampsSeparator()}{poles.Sum(p => p.Lamps)}"
        };
        double power = poles.Sum(p => p.PowerW);
        // Power is summed in watts and shown in kilowatts, so 3500 W prints as 3.5 in the kW
        // format; the row is left out when the total is zero or less.
        if (power > 0)
            parts.Add(StringTable.PowerPrefix() + App.Num(power / 1000.0, StringTable.PowerKwFormat()) + StringTable.KwSuffix());
        // Poles with a null LineId are counted as unlinked, and the unlinked note is appended only
        // when there is at least one.
        int unlinked = poles.Count(p => p.LineId.IsNull);
        return string.Join(StringTable.ListSeparator(), parts) + StringTable.GetString203()
            + (unlinked <= 0
                ? StringTable.GetString30()
                : $"{StringTable.UnlinkedPolesPrefix()}{unlinked}{StringTable.UnlinkedPolesSuffix()}");
    }

    public void ShowSelection()
    {
        var doc = Doc;
        string title = StringTable.GetString30();
        string text = StringTable.GetString30();
        string kind = StringTable.NoSelectionKind();
        if (doc != null)
        {
            try
            {
                // The category also returns the selected object count through out; only the three
                // kinds below read the database.
                kind = ContextMenus.SelectionCategory(out int count);
                if (kind == StringTable.PoleKind() || kind == StringTable.PoleGroupKind() || kind == StringTable.LineKind())
                {
                    var set = ProjectSettings.Load(doc.Database);
                    using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                    {
                        (title, text) = DescribeSelection(tr, ContextMenus.SelectedObjects(doc, tr), kind, count, set);
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Selection errors are logged rather than thrown, so a bad selection still ends in
                // a ShowCard call.
                ErrorLog.Note(e, StringTable.SelectionErrorSource(), StringTable.PaletteLogTag());
                title = StringTable.GetString30();
            }
        }
        ShowCard(title, text, kind);
    }

    public void ShowCard(string title, string text, string kind)
    {
        // Exactly one of the two cards is visible: a non-empty title selects the object card, any
        // other title selects the summary card.
        bool show = title.Length > 0;
        ObjectCard.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        SummaryCard.Visibility = show ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        if (!show)
            return;

        ObjectTitle.Text = title;
        ObjectText.Text = text;
        // The panel is cleared on every call so that buttons from an earlier selection do not pile
        // up.
        ObjectActions.Children.Clear();
        var items = ContextMenus.ItemsFor(kind);
        int group = -1;
        foreach (var (caption, cmd, itemGroup) in items)
        {
            // Group headers appear only when the kind has seven or more items. A header is added
            // whenever an item's group differs from the previous one, so groups 1,1,2,1 would
            // produce three headers. Because group starts at -1, the first item gets a header
            // unless its own group is -1.
            if (items.Count >= 7 && itemGroup != group)
            {
                group = itemGroup;
                ObjectActions.Children.Add(new TextBlock
                {
                    Text = ContextMenus.Group(itemGroup),
                    Style = (Style)FindResource(StringTable.GroupHeaderStyleKey()),
                    Margin = new Thickness(0, ObjectActions.Children.Count == 0 ? 0 : 6, 0, 4)
                });
            }
            // The Tag carries the command string that the routed OnCommandClick handler sends to
            // the drawing.
            var button = new Button
            {
                Content = caption,
                Tag = cmd,
                Style = (Style)FindResource(StringTable.ActionButtonStyleKey())
            };
            CommandHelp.Attach(button, cmd);
            ObjectActions.Children.Add(button);
        }
    }

    static (string Title, string Text) DescribeSelection(Transaction tr, ObjectId[] ids, string kind, int count, ProjectSettings set)
    {
        // Without a stored scale, the factor 1.0 leaves line lengths in raw drawing units.
        double mpu = set.MetersPerUnit.GetValueOrDefault(1.0);
        // Single-pole and line kinds describe only the first selected id.
        var id = ids[0];

        if (kind == StringTable.PoleGroupKind())
        {
            // Ids that do not read as poles are dropped, so the count and the sums cover only
            // poles that could be read.
            var group = ids.Select(x => PoleLayout.ReadPole(tr, x)).Where(p => p != null).ToList();
            return (StringTable.PoleGroupTitle(),
                $"{StringTable.PolesCountPrefix()}{group.Count}{StringTable.NumbersSeparator()}{Commands.FormatSheetNumbers(group.Select(p => p.Number))}"
                + $"{StringTable.LampsCountPrefix()}{group.Sum(p => p.Lamps)}{StringTable.PowerSeparator()}"
                + $"{App.Num(group.Sum(p => p.PowerW), StringTable.GetString342())}{StringTable.PowerWattsClose()}");
        }

        if (kind == StringTable.PoleKind())
        {
            var pole = PoleLayout.ReadPole(tr, id);
            if (pole == null)
                return (StringTable.GetString30(), StringTable.GetString30());
            var line = CableLayout.ReadLine(tr, pole.LineId);
            // When the pole has no foundation text, a known series that is not flanged shows the
            // embedded text; otherwise the not-set text is shown.
            var series = pole.SeriesInfo;
            var rows = new List<string>
            {
                StringTable.PoleNumberPrefix() + (pole.Number.Length > 0 ? pole.Number : StringTable.NoNumber())
                    + StringTable.MarkSeparator() + pole.Mark
                    + (pole.Bracket.Length > 0 ? StringTable.BracketSeparator() + pole.Bracket : StringTable.GetString30()),
                line != null
                    ? StringTable.LinePrefix() + line.Name + StringTable.GetString223() + line.CableText(CableLayout.Reference)
                    : StringTable.NoLineText(),
                $"{StringTable.LampsPrefix()}{pole.Lamps}"
                    + (pole.LampW > 0
                        ? StringTable.LampPowerPrefix() + App.Num(pole.LampW, StringTable.LampPowerFormat()) + StringTable.WattsSuffix()
                        : StringTable.NoLampPower())
                    + (pole.Phase.Length > 0
                        ? StringTable.PhasePrefix() + PoleLayout.PhaseName(pole.Phase)
                            + (pole.PhaseLock ? StringTable.PhaseLockedMark() : StringTable.GetString30())
                        : StringTable.NoPhase()),
                StringTable.FoundationPrefix() + (pole.Foundation.Length > 0
                    ? pole.Foundation
                    : series != null && !series.Flange ? StringTable.EmbeddedFoundation() : StringTable.NotSetText()),
                StringTable.PanelPrefix() + (pole.Panel.Length > 0 ? pole.Panel : StringTable.NotSetText())
            };
            // The remarks row is added only when the catalog check returns at least one remark.
            var remarks = PoleLayout.CatalogRemarks(pole, line);
            if (remarks.Count > 0)
                rows.Add(StringTable.RemarksPrefix() + string.Join(StringTable.ListSeparator(), remarks) + StringTable.GetString203());
            return (StringTable.PoleTitle(), string.Join(StringTable.GetString63(), rows));
        }

        if (kind == StringTable.LineKind())
        {
            var line = CableLayout.ReadLine(tr, id);
            if (line == null)
                return (StringTable.GetString30(), StringTable.GetString30());
            var data = PoleLayout.Data(line);
            double length = tr.GetObject(id, OpenMode.ForRead) is Polyline pl ? pl.Length * mpu : 0.0;
            // Poles on this line are found by scanning every pole in the drawing and keeping those
            // whose LineId matches the selected id.
            var poles = PoleLayout.AllPoles(id.Database, tr).Where(p => p.LineId == id).ToList();
            var load = new double[3];
            foreach (var pole in poles)
            {
                // A pole's position in PhaseRotation.Phases picks its slot in load; a pole whose
                // phase is not found adds to no slot.
                int phase = Array.IndexOf(Ixdavel.Core.En.PhaseRotation.Phases, pole.Phase);
                if (phase >= 0)
                    load[phase] += pole.PowerW;
            }
            var rows = new List<string>
            {
                $"{line.Name}{StringTable.MarkSeparator()}{line.CableText(CableLayout.Reference)}{StringTable.GetString223()}"
                    + (data.ThreePhase ? StringTable.ThreePhaseText() : StringTable.SinglePhasePrefix() + PoleLayout.PhaseName(data.Phase)),
                $"{StringTable.StartPrefix()}{PoleLayout.StartText(tr, line, data)}{StringTable.LengthSeparator()}{App.Num(length, StringTable.LengthFormat())}{StringTable.MetersSuffix()}",
                $"{StringTable.PolesCountPrefix()}{poles.Count}{StringTable.LampsSeparator()}{poles.Sum(p => p.Lamps)}{StringTable.GetString223()}"
                    + $"{App.Num(poles.Sum(p => p.PowerW), StringTable.GetString342())}{StringTable.WattsSuffix()}",
                data.ThreePhase
                    ? $"{StringTable.PhaseLoadsPrefix()}{App.Num(load[0], StringTable.GetString342())}{StringTable.PhaseBSeparator()}"
                        + $"{App.Num(load[1], StringTable.GetString342())}{StringTable.PhaseCSeparator()}"
                        + $"{App.Num(load[2], StringTable.GetString342())}{StringTable.WattsSuffix()}"
                    : StringTable.GetString30(),
                StringTable.VoltageDropPrefix() + App.Num(PoleLayout.DeltaUMax(line), StringTable.PercentFormat()) + StringTable.Text1024(),
                StringTable.GetString10850() + line.Own.Summary(set, CableLayout.Reference.Norms)
            };
            // Rows of zero length are dropped before joining, so a row left unset adds no blank
            // line.
            return (StringTable.LineTitle(), string.Join(StringTable.GetString63(), rows.Where(r => r.Length > 0)));
        }

        // Any other kind gets the default title and text.
        return (StringTable.GetString30(), StringTable.GetString30());
    }
}
