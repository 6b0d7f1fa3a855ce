/*
 * Reads the settings form into a ProjectSettings object, saves it to the drawing and refreshes
 * only the drawing parts whose values changed, then writes the resolved values back to the form
 * and summary. ApplySettings calls BuildSettings and fills values the form lacks from the _hidden
 * snapshot and from the settings stored in the drawing. It then compares the stored snapshot with
 * the new values to decide which sync steps run, each in its own transaction while the document is
 * locked. The _loading flag is raised while controls are rewritten, and ApplySettings returns at
 * once while it is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad.Ui;

public partial class PaletteView : UserControl
{
    /// <summary>Форма → параметры.</summary>
    private ProjectSettings BuildSettings()
    {
        // Combo values are read through CircuitChoice.Value with pattern casts, so an empty
        // selection or a value of another type gives null instead of throwing. ManualStep is true
        // only when the step choice holds a string; an int choice goes to StepSection instead.
        var f = new ProjectSettings
        {
            MetersPerUnit = (Settings2.Units.SelectedItem as CircuitChoice)?.Value as double?,
            Wind = (Settings2.Wind.SelectedItem as CircuitChoice)?.Value as string,
            Ice = (Settings2.Ice.SelectedItem as CircuitChoice)?.Value as string,
            BuiltUp = (Settings2.Terrain.SelectedItem as CircuitChoice)?.Value as bool?,
            Section = (Settings2.Section.SelectedItem as CircuitChoice)?.Value as int?,
            Lighting = Settings2.Lighting.IsChecked == true,
            ManualStep = (Settings2.Step.SelectedItem as CircuitChoice)?.Value is string,
            StepSection = (Settings2.Step.SelectedItem as CircuitChoice)?.Value as int?,
            LoadMethod = (Settings2.LoadMethodBox.SelectedItem as CircuitChoice)?.Value as string,
        };
        // The lighting wire choice is used only when it splits on the separator into exactly two
        // integers; otherwise LightCores and LightSection keep their initial values.
        if ((Settings2.LightWire.SelectedItem as CircuitChoice)?.Value as string is { } lw &&
            lw.Split('х') is { Length: 2 } lwParts
                && int.TryParse(lwParts[0], out var lc)
                && int.TryParse(lwParts[1], out var ls))
        {
            f.LightCores = lc;
            f.LightSection = ls;
        }
        if (TryParsePositive(Settings2.TextHeight.Text, out var th)) f.TextHeightM = th;
        // The scale is clamped to 1..2.5, so 3 becomes 2.5 and 0.5 becomes 1. An empty or
        // non-positive entry keeps the _hidden value, so _hidden must already be set.
        f.GroundSymbolScale = TryParsePositive(Settings2.GndScale.Text, out var gsc)
            ? Math.Max(1, Math.Min(2.5, gsc))
            : _hidden!.GroundSymbolScale;
        f.RouteLtNew = (Settings2.RouteLtNew.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.GetString30();
        f.RouteLtExisting = (Settings2.RouteLtEx.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.GetString30();
        f.RouteLtDismantle = (Settings2.RouteLtDem.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.GetString30();
        // Same pattern with range 0.1..10: an entry of 20 is stored as 10.
        f.RouteLtScale = TryParsePositive(Settings2.RouteLtScale.Text, out var ls2) ? Math.Max(0.1, Math.Min(10, ls2)) : _hidden!.RouteLtScale;
        if (TryParsePositive(Settings2.PoleDiameter.Text, out var pd)) f.PoleDiameterM = pd;
        // Widths outside 0.1..5 mm, such as 6, become NaN, and ApplySettings later replaces NaN
        // with the stored width. The trench text height below works the same way with range
        // 0.2..10.
        f.KlLineWidthMm = TryParsePositive(Settings2.KlWidth.Text, out var klw) && klw >= 0.1 && klw <= 5 ? klw : double.NaN; //NaN — взять из БД
        f.TkTextHeightM = TryParsePositive(Settings2.TkHeight.Text, out var tkh) && tkh >= 0.2 && tkh <= 10 ? tkh : double.NaN;
        // Any index other than 1, including -1 when nothing is selected, means along.
        f.TkAlong = Settings2.TkMode.SelectedIndex != 1;
        f.PairsCat2Apart = Settings2.Cat2Mode.SelectedIndex == 1;
        if (TryParsePositive(Settings2.ManualStep.Text, out var mstp)) f.ManualStepM = mstp;
        // Values above 100 are ignored, and the field keeps its initial value.
        if (TryParsePositive(Settings2.SlackMax.Text, out var sgm) && sgm > 0 && sgm <= 100) f.SlackMaxM = sgm;
        // The temperature is clamped to 20..90, so 120 becomes 90 and 10 becomes 20.
        if (TryParsePositive(Settings2.KzTemp.Text, out var ktp)) f.ShortCircuitTempC = Math.Min(90, Math.Max(20, ktp));
        f.GrowthPercent = ((Settings2.Growth.SelectedItem as CircuitChoice)?.Value as double?) ?? 0;
        f.HeatingThreePhase = Settings2.Heat3.IsChecked == true;
        f.ExitCableStepUp = Settings2.ExitUp.IsChecked == true;
        if ((Settings2.ExitMark.SelectedItem as CircuitChoice)?.Value as string is { } em)
            f.ExitCableMark = em == new KlLineRecord().Mark ? StringTable.GetString30() : em;
        f.AmpacityDoc = (Settings2.Ampacity.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.AmpacityDocDefault();
        f.JointMaker = (Settings2.JointMaker.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.JointMakerDefault();
        f.SchemePairLinks = Settings2.SchemePairs.IsChecked == true;
        f.KtpFactoryBlocks = Settings2.KtpFactory.IsChecked == true;
        if (TryParsePositive(Settings2.DuTemp.Text, out var dut))
            f.DeltaUTempC = Math.Min(90, Math.Max(20, dut));
        // Unlike TryParsePositive, this accepts zero. A negative or unparsable entry gives 0, and
        // values are capped at 100, so 150 becomes 100.
        f.WireReservePercent = double.TryParse(Settings2.WireReserve.Text.Trim().Replace(',', '.'),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var wrv) && wrv >= 0 ? Math.Min(100, wrv) : 0; //пусто/вздор — без запаса
        f.CableReservePercent = ParseClamped(Settings2.CableReserve.Text, 100);
        // A name prefix made only of whitespace becomes null.
        f.KlNamePrefix = Settings2.KlNames.Text.Trim().Length > 0 ? Settings2.KlNames.Text.Trim() : null;
        // NoSlope forces a slope of 0. Otherwise the combo value is used, which may be null.
        f.TrenchSlopeM = Settings2.NoSlope.IsChecked == true
            ? 0
            : (Settings2.TrenchSlope.SelectedItem as CircuitChoice)?.Value as double?;
        f.CrossingPipeFirst = Settings2.CrossPipe.IsChecked == true;
        f.CrossingNumberOnly = Settings2.CrossNumber.IsChecked == true;
        f.TapeEverywhere = Settings2.TapeAll.IsChecked == true;
        f.LabelMasks = Settings2.Masks.IsChecked == true;
        f.TrenchSections = Settings2.TkSections.IsChecked == true;
        f.PipeCompaction = (Settings2.PipeCompaction.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.GetString30();
        f.SpecByPurpose = Settings2.SpecPurpose.IsChecked == true;
        f.SpanLabels = ((Settings2.SpanLook.SelectedItem as CircuitChoice)?.Value as bool?) ?? true;
        f.SpanLabelMeters = Settings2.SpanMeters.IsChecked == true;
        f.HouseCaption = Settings2.HouseCap.IsChecked == true;
        f.HouseLabelStyle = (Settings2.HouseLabel.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.HouseLabelStyleDefault();
        f.KlLabelNamesOnly = ((Settings2.KlLabel.SelectedItem as CircuitChoice)?.Value as bool?) ?? true;
        f.LineNameSpans = (Settings2.LineNames.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.LineNameSpansDefault();
        f.InstallLabels = Settings2.InstLabels.IsChecked == true;
        // The Tag strings of unchecked installation kinds are joined. Checkboxes in the
        // indeterminate state (IsChecked null) are left out as well as checked ones.
        f.InstallLabelsOff = string.Join(StringTable.GetString150(),
            Settings2.InstKinds.Children.OfType<CheckBox>().Where(cb => cb.IsChecked == false).Select(cb => (string)cb.Tag));
        f.ProximityFromAxis = Settings2.ProxAxis.IsChecked == true;
        f.Rural = Settings2.Rural.IsChecked == true;
        // The switch maps any value that is not an int, including null, to null.
        f.SoilGroup = ((Settings2.SoilGroup.SelectedItem as CircuitChoice)?.Value) switch { int i => i, _ => null };
        f.GroundElectrode = (Settings2.GroundKind.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.GetString30();
        // Without a selection, the value ProjectSettings starts with is kept.
        f.EntryGroundDefault = (Settings2.EntryGroundDefault.SelectedItem as CircuitChoice)?.Value as string ?? f.EntryGroundDefault;
        f.GroundElectrodes = ((Settings2.GroundCount.SelectedItem as CircuitChoice)?.Value as int?) ?? 2;
        // One house-row selection serves both methods. It is written to the SP or STP default
        // depending on the load method, and the other default is copied from _hidden so it is not
        // cleared.
        var row = (Settings2.HouseRowBox.SelectedItem as CircuitChoice)?.Value as string ?? StringTable.GetString30();
        f.DefaultHouseStp = _hidden!.DefaultHouseStp;
        f.DefaultHouseSp = _hidden.DefaultHouseSp;
        if (f.LoadMethod == StringTable.LoadMethodSp()) f.DefaultHouseSp = row;
        else f.DefaultHouseStp = row;
        // These fields are not on the form, so they are carried over from _hidden.
        f.InSettlement = _hidden.InSettlement;
        f.KeepSpans = _hidden.KeepSpans;
        // A loss limit outside 0.5..20 becomes null.
        f.LossLimitPercent = TryParsePositive(Settings2.LossLimit.Text, out var llv) && llv >= 0.5 && llv <= 20 ? llv : null;
        return f;
    }

    /// <summary>
    /// Fills the house-row list with a default caption entry first, then the rows App.Tables gives
    /// for the method. When App.Tables is null, only the default entry is listed. It then selects
    /// the stored default for that method, or the fallback key when there is none.
    /// </summary>
    private void FillHouseRows(string method, ProjectSettings s)
    {
        var isSp = method == StringTable.LoadMethodSp();
        var rows = App.Tables is null ? [] : (isSp ? App.Tables.SpRows(StringTable.SpRowsKey()) : App.Tables.StpRows).ToList();
        Settings2.HouseRowBox.ItemsSource = new[] { new CircuitChoice(StringTable.HouseRowDefaultCaption(), StringTable.GetString30()) }
            .Concat(rows.Select(t => new CircuitChoice(t.Label, t.Key))).ToArray();
        SelectComboItem(Settings2.HouseRowBox, (isSp ? s?.DefaultHouseSp : s?.DefaultHouseStp) ?? StringTable.GetString30());
    }

    /// <summary>
    /// Commas are turned into points before an invariant parse, so both decimal separators work.
    /// Zero, negative or unparsable text returns false, though v may still hold a parsed value.
    /// </summary>
    private static bool TryParsePositive(string text, out double v) =>
        double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v) && v > 0;

    /// <summary>Применяет форму: сохраняет параметры в чертёж и обновляет то, что от них зависит.</summary>
    private void ApplySettings()
    {
        // This guard stops re-entry while controls are filled programmatically and does nothing
        // when no document is active.
        if (_loading || Doc is not { } doc) return;
        var f = BuildSettings();
        // The message from DropUselessReserve is shown in the status only at the end, and only if
        // the apply succeeds and the message is not null.
        var drop = f.DropUselessReserve();
        try
        {
            ProjectSettings saved;
            string loadMethod;
            using (doc.LockDocument())
            using (OwnStyle.Scope(doc.Database))
            using (OwnStyle.Scope(doc.Database))
            {
            // The load must come before Save so every comparison below sees old against new
            // values.
            saved = ProjectSettings.Load(doc.Database); //снимок ДО сохранения
            // The form's load method is captured before TakeHidden. It is put back only if it
            // differs from _loadMethod, so the form wins only when the user changed the method.
            loadMethod = f.LoadMethod;
            f.TakeHidden(saved);
            if (loadMethod != _loadMethod) f.LoadMethod = loadMethod;
            // NaN from BuildSettings means an out-of-range entry; here it is resolved to the
            // stored value so NaN is never saved.
            if (double.IsNaN(f.KlLineWidthMm)) f.KlLineWidthMm = saved.KlLineWidthMm;
            if (double.IsNaN(f.TkTextHeightM)) f.TkTextHeightM = saved.TkTextHeightM;
            f.Save(doc.Database);
            // The 1e-9 tolerance ignores floating-point noise. A change in width, trench text
            // height or trench text mode sends a regen command.
            if (Math.Abs(saved.KlLineWidthMm - f.KlLineWidthMm) > 1e-9
                || Math.Abs(saved.TkTextHeightM - f.TkTextHeightM) > 1e-9
                || saved.TkAlong != f.TkAlong)
                Commands.SendCommand(StringTable.RegenCommand());
            if (saved.HouseCaption != f.HouseCaption || saved.HouseLabelStyle != f.HouseLabelStyle
                || saved.InstallLabels != f.InstallLabels || saved.InstallLabelsOff != f.InstallLabelsOff)
            {
                // Each dependent group runs in its own transaction and commits before the next
                // group starts, and the screen is refreshed afterward.
                using var tr0 = doc.Database.TransactionManager.StartTransaction();
                SignLabels.Fix(doc.Database, tr0, f);
                InstallLabels.Sync(doc.Database, tr0, f);
                tr0.Commit();
                doc.Editor.UpdateScreen();
            }
            if (saved.KlLabelNamesOnly != f.KlLabelNamesOnly)
            {
                using var tr0 = doc.Database.TransactionManager.StartTransaction();
                CableLayout.UpdateLabels(doc.Database, tr0, f, false, null);
                tr0.Commit();
                doc.Editor.UpdateScreen();
            }
            if (Math.Abs(saved.GroundSymbolScale - f.GroundSymbolScale) > 1e-9)
            {
                using var tr0 = doc.Database.TransactionManager.StartTransaction();
                Grounding.SyncSymbols(doc.Database, tr0, f);
                tr0.Commit();
                doc.Editor.UpdateScreen();
            }
            if (saved.RouteLtNew != f.RouteLtNew || saved.RouteLtExisting != f.RouteLtExisting
                || saved.RouteLtDismantle != f.RouteLtDismantle || Math.Abs(saved.RouteLtScale - f.RouteLtScale) > 1e-9)
            {
                using var tr0 = doc.Database.TransactionManager.StartTransaction();
                States.ApplyLinetypeChoice(doc.Database, tr0, saved, f);
                tr0.Commit();
                doc.Editor.UpdateScreen();
            }
            if (saved.HeatingThreePhase != f.HeatingThreePhase)
            {
                // moved counts the results of the phase resync. The live database sync runs only
                // when it is above zero, but the message with the count is always shown.
                int moved;
                using (var tr0 = doc.Database.TransactionManager.StartTransaction())
                {
                    moved = DistributionBoard.SyncPhases(doc.Database, tr0, f).Count;
                    tr0.Commit();
                }
                if (moved > 0)
                    LiveSync.SyncDatabase(doc.Database, Dialogs.Confirm, Dialogs.Info, App.Message, null);
                App.Message(StringTable.PhasesMovedPrefix() + (f.HeatingThreePhase ? StringTable.ThreePhase() : StringTable.SinglePhase())
                    + StringTable.PhasesMovedCount() + moved + StringTable.GetString203());
                doc.Editor.UpdateScreen();
            }
            if (saved.DefaultHouseStp != f.DefaultHouseStp || saved.DefaultHouseSp != f.DefaultHouseSp)
            {
                // Unlike the neighbouring groups, this step does not refresh the screen.
                using var tr0 = doc.Database.TransactionManager.StartTransaction();
                DistributionBoard.ApplyDefaultHouseRows(doc.Database, tr0, f);
                tr0.Commit();
            }
            if (saved.SpanLabels != f.SpanLabels || saved.SpanLabelMeters != f.SpanLabelMeters || saved.LineNameSpans != f.LineNameSpans)
            {
                using var tr0 = doc.Database.TransactionManager.StartTransaction();
                Drawing.RedrawSpanMarks(doc.Database, tr0, f);
                tr0.Commit();
                doc.Editor.UpdateScreen();
                RibbonUi.RefreshChecks();
            }
            if (saved.LabelMasks != f.LabelMasks || saved.CrossingNumberOnly != f.CrossingNumberOnly
                || saved.TrenchSections != f.TrenchSections || saved.PairsCat2Apart != f.PairsCat2Apart)
            {
                using var tr0 = doc.Database.TransactionManager.StartTransaction();
                if (saved.CrossingNumberOnly != f.CrossingNumberOnly || saved.TrenchSections != f.TrenchSections
                    || saved.LabelMasks != f.LabelMasks || saved.PairsCat2Apart != f.PairsCat2Apart)
                    CableLayout.Sync(doc.Database, tr0, f);
                LabelMasks.Sync(doc.Database, tr0, f);
                tr0.Commit();
                doc.Editor.UpdateScreen();
            }
            }
            // Both assignments come after the locked block, so they run only when every step above
            // succeeded. They become the baseline for the next BuildSettings and load-method
            // check.
            _hidden = f;
            _loadMethod = f.LoadMethod;
            // With _loading set, change events raised by these control writes return early from
            // ApplySettings. The finally block clears the flag even if rendering throws.
            _loading = true;
            try
            {
                SelectComboItem(Settings2.LoadMethodBox, f.LoadMethod);
                // Writing the resolved values back makes an out-of-range entry show the stored
                // width and height.
                Settings2.KlWidth.Text = App.Num(f.KlLineWidthMm, StringTable.NumberFormat());
                Settings2.TkHeight.Text = App.Num(f.TkTextHeightM, StringTable.NumberFormat());
                Settings2.TkMode.SelectedIndex = f.TkAlong ? 0 : 1;
                CalcNote.Text = StringTable.CalcNotePrefix() + (f.LoadMethod ?? StringTable.LoadMethodNotSet()) + StringTable.CalcNoteGrowthPrefix()
                    + (f.GrowthPercent > 0 ? App.Num(f.GrowthPercent, StringTable.NumberFormat()) + StringTable.Text1024() : StringTable.CalcNoteNoGrowth()) + StringTable.CalcNoteSuffix();
                RenderSpanDetails(f);
                UpdateSummary(f);
            }
            finally { _loading = false; }
            // This call runs after the _loading guard is cleared.
            LoadGuideOverhead();
            if (drop is not null) Settings2.Status.Text = drop;
        }
        catch (Exception ex)
        {
            // Any exception, including one from the database steps, is logged and shown in both
            // status lines. _hidden is then left unchanged.
            ErrorLog.Note(ex, StringTable.ApplySettingsContext(), StringTable.ErrorLogArea());
            Settings2.Status.Text = Status.Text = StringTable.ApplySettingsErrorPrefix() + ex.Message;
        }
    }

    /// <summary>
    /// Builds the summary from the given settings only, without reading the form. The first part is
    /// always the units text.
    /// </summary>
    private void UpdateSummary(ProjectSettings f)
    {
        var parts = new List<string>
        {
            f.MetersPerUnit is not null ? (f.MetersPerUnit == 1 ? StringTable.UnitsMeters() : StringTable.UnitsOther()) : StringTable.UnitsNotSet(),
        };
        if (f.Wind is not null && f.Ice is not null) parts.Add(StringTable.ClimatePrefix() + f.Wind + StringTable.ClimateSeparator() + f.Ice);
        if (f.BuiltUp is not null) parts.Add(f.BuiltUp.Value ? StringTable.BuiltUpArea() : StringTable.OpenArea());
        // Cores and section are appended only when lighting is on. A warning is added when the
        // reference data has no matching mark.
        parts.Add(f.Section is not null
            ? StringTable.SectionPrefix() + f.Section + (f.Lighting
                ? StringTable.Text1012() + f.LightCores + StringTable.GetString343() + f.LightSection
                    + (App.Reference.HasSipMark(4, f.Section.Value, f.LightCores, f.LightSection)
                        ? StringTable.GetString30() : StringTable.LightingMarkMissing())
                : StringTable.GetString30())
            : StringTable.SectionNotSet());
        parts.Add(StringTable.LoadMethodPrefix() + (f.LoadMethod ?? StringTable.LoadMethodNotSet()));
        // The first part gets an upper-case first character. The remaining parts follow, joined by
        // the same separator, and the closing text is added once at the end.
        SummaryText.Text = char.ToUpper(parts[0][0]) + parts[0][1..] + StringTable.SummarySeparator() + string.Join(StringTable.SummarySeparator(), parts.Skip(1)) + StringTable.GetString203();
        // The warning shows the fallback text when the settings are complete and lists the missing
        // items otherwise.
        SummaryWarn.Text = f.IsComplete ? StringTable.GetString30() : StringTable.MissingPrefix() + f.MissingText() + StringTable.MissingSuffix();
    }
}
