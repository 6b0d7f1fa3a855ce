/*
 * Fills the palette's settings controls from the active drawing's project settings, shows the
 * training hint for overhead lines, and forwards palette button commands to AutoCAD.
 * LoadFromDocument is the entry point: without a document it disables the palette and shows
 * placeholder text; otherwise it reads ProjectSettings from the database and hands them to Show.
 * Show keeps _loading true for the whole fill and resets it in a finally block, even when a step
 * throws. Several helpers open their own open-close transaction on the document database. Failures
 * while building optional lists (linetypes, exit cable marks, transformers) are swallowed so the
 * rest of the form still fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using AcadTools;
using App.Text;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
using A = global::Autodesk.AutoCAD.ApplicationServices.Application;
using AcadDoc = global::Autodesk.AutoCAD.ApplicationServices.Document;
using AcadT = global::Autodesk.AutoCAD.DatabaseServices.Transaction;

namespace Ixdavel.Acad.Ui;

public partial class PaletteView
{
    /// Подсказка обучения для воздушной линии текущего документа.
    private void LoadGuideOverhead()
    {
        // step stays null unless training mode is on, a document is open and reading succeeds; it
        // is passed to _guide.Show in every case.
        GuideStep? step = null;
        if (UiState.Training && Doc is { } doc)
        {
            try
            {
                // The guide data is read inside a read-only open-close transaction, which is
                // committed once reading is done.
                using var tr = doc.Database.TransactionManager.StartOpenCloseTransaction();
                step = Guide.Overhead(Guide.Read(doc.Database, tr, ProjectSettings.Load(doc.Database)));
                tr.Commit();
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown, so the step stays null and the palette keeps
                // working.
                ErrorLog.Note(ex, StringTable.GuideErrorContext(), StringTable.GuideErrorMessage());
            }
        }
        _guide.Show(step);
    }

    /// <summary>
    /// Shows a step supplied by the caller directly, without reading the document.
    /// </summary>
    public void ShowGuide(GuideStep step)
    {
        _guide.Show(step);
    }

    /// Сечения из таблиц пролётов с одной цепью, без повторов и по возрастанию.
    private static List<int> CollectSpanIds()
        => App.Reference.SpanTables
            .Where(t => t.Circuits == 1)
            .SelectMany(t => t.Rows)
            .SelectMany(r => r.Sections)
            .Distinct()
            .OrderBy(n => n)
            .ToList();

    /// Кнопка с командой в Tag: сохранить настройки и отправить команду в AutoCAD.
    private void OnPaletteButtonClick(object o, RoutedEventArgs e)
    {
        // The click must come from a Button whose Tag is a string and there must be an open
        // document; any other click is ignored.
        if (e.OriginalSource is not Button { Tag: string cmd } || Doc is not { } doc)
            return;
        // The current palette values are applied before the command is queued, so the command runs
        // with them.
        ApplySettings();
        // The appended newline ends the command on the command line; the flags activate the
        // document, do not wrap up an inactive one and suppress echo.
        doc.SendStringToExecute(cmd + "\n", true, false, false);
    }

    private static string ResolveKlNamePrefix(ProjectSettings s)
    {
        // An explicit prefix in the settings wins; otherwise it is computed from the drawing, and
        // a null result or any exception falls back to "No.".
        if (s.KlNamePrefix is not null) return s.KlNamePrefix;
        try { return ComputeNamePrefix(s) ?? "No."; }
        catch (System.Exception) { return "No."; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsPaletteVisible()
    {
        try
        {
            // Looks up a PaletteSet stored in app-domain data; returns false if the entry is
            // missing, is not a PaletteSet, is hidden, or the lookup throws.
            return AppDomain.CurrentDomain.GetData("PaletteSetName") is PaletteSet ps && ps.Visible;
        }
        catch { return false; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string? ComputeNamePrefix(ProjectSettings s)
    {
        // With no document the result is null, which ResolveKlNamePrefix turns into "No.".
        if (Doc is not { } doc) return null;
        using var tr = doc.Database.TransactionManager.StartOpenCloseTransaction();
        // The using declarations are disposed in reverse order, so this commit scope ends before
        // the transaction it wraps.
        using var _ = TransactionGuard.BeginCommitScope(tr);
        return CableLayout.NamePrefix(doc.Database, tr, s);
    }

    /// <summary>Уклоны траншеи: первая строка — заголовок без значения,
    /// уклон проекта, которого нет в списке, добавляется последним.</summary>
    private static CircuitChoice[] BuildSlopeChoices(double? cur)
    {
        var norms = CableLayout.Reference.Norms.Slopes;
        // The first item carries the header title with a null value, so a null current slope
        // selects it.
        var items = new List<CircuitChoice> { new(norms.DefaultTitle, null) };
        // Only runs up to 50 are offered; the 1e-9 tolerance keeps a run that is 50 plus rounding
        // error.
        items.AddRange(norms.Choices().Where(c => c.Run <= 50 + 1e-9)
            .Select(c => new CircuitChoice(SlopeNorms.Text(c.Run) + " ‰", c.Run)));
        // The project value is appended only if no listed value lies within 1e-9 of it. For
        // example, cur = 60 is filtered out above and so appears last with the "(по проекту)"
        // suffix; a null cur adds nothing.
        if (cur is { } v && items.All(i => i.Value is not double d || Math.Abs(d - v) > 1e-9))
            items.Add(new(SlopeNorms.Text(v) + " ‰ (по проекту)", v));
        return items.ToArray();
    }

    /// <summary>Типы линий чертежа без стандартных и служебных, по алфавиту.</summary>
    private static List<string> GetLinetypeNames()
    {
        var list = new List<string>();
        // Without a document the combos get an empty list of drawing linetypes.
        if (Doc is not { } doc) return list;
        using var tr = doc.Database.TransactionManager.StartOpenCloseTransaction();
        foreach (var id in ((LinetypeTable)tr.GetObject(doc.Database.LinetypeTableId,
                     OpenMode.ForRead)).Cast<ObjectId>())
        {
            string n = ((LinetypeTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name;
            // Continuous, ByLayer and ByBlock are skipped in any letter case. Two further names
            // must match exactly to be skipped, and "ASHADE" is matched case-sensitively.
            if (!n.Equals("Continuous", StringComparison.OrdinalIgnoreCase)
                && !n.Equals("ByLayer", StringComparison.OrdinalIgnoreCase)
                && !n.Equals("ByBlock", StringComparison.OrdinalIgnoreCase)
                && n != "A_$0B84C3B22" && n != "A_$0C4D3A2E6"
                && !n.Contains("ASHADE")) list.Add(n);
        }
        tr.Commit();
        // Sorted ordinally and case-insensitively.
        return [.. list.OrderBy(static s => s, StringComparer.OrdinalIgnoreCase)];
    }

    /// <summary>Выбор комбо по значению: совпавший пункт, иначе первый.</summary>
    private static void SelectComboItem(ComboBox o, object? value)
        => o.SelectedItem = o.Items.Cast<CircuitChoice>().FirstOrDefault(i => Equals(i.Value, value))
                            ?? (o.Items.Count > 0 ? o.Items[0]! : null);

    public void LoadFromDocument()
    {
        var doc = Doc;
        // The palette and the settings panel are enabled together, only while a document is open.
        IsEnabled = Settings2.IsEnabled = doc != null;
        if (doc == null)
        {
            DocName.Text = StringTable.NoDocumentTitle();
            SummaryText.Text = StringTable.GetString30();
            SummaryWarn.Text = StringTable.GetString30();
            return;
        }
        // With a document, the order is: stale-docs button, settings, selection, then guide hint.
        UpdateDocsButton.Content = Commands.DescribeStaleCount(doc.Database);
        Show(ProjectSettings.Load(doc.Database), Path.GetFileName(doc.Name));
        ShowSelection();
        LoadGuideOverhead();
    }

    public void Show(ProjectSettings s, string documentName)
    {
        // _loading marks the whole fill and is cleared in the finally block below.
        _loading = true;
        try
        {
            DocName.Text = documentName;
            // SelectComboItem casts every item to CircuitChoice and compares values with
            // object.Equals, so the boxed types must match: a double 1.0 does not equal an int 1.
            // When nothing matches, the first item is selected.
            SelectComboItem(Settings2.Units, s.MetersPerUnit);
            SelectComboItem(Settings2.Wind, s.Wind);
            SelectComboItem(Settings2.Ice, s.Ice);
            SelectComboItem(Settings2.Terrain, s.BuiltUp);
            SelectComboItem(Settings2.Section, s.Section);
            Settings2.TextHeight.Text = App.Num(s.TextHeightM, StringTable.NumberFormatFine());
            Settings2.GndScale.Text = App.Num(s.GroundSymbolScale, StringTable.NumberFormatScale());

            var drawingLt = new List<string>();
            // If reading linetypes fails, the list stays empty and the three route combos are
            // built from their defaults only.
            try { drawingLt = GetLinetypeNames(); }
            catch (System.Exception) { }
            Settings2.RouteLtNew.ItemsSource = BuildChoices(StringTable.RouteLtNewDefault(), drawingLt);
            SelectComboItem(Settings2.RouteLtNew, s.RouteLtNew);
            Settings2.RouteLtEx.ItemsSource = BuildChoices(StringTable.RouteLtExistingDefault(), drawingLt);
            SelectComboItem(Settings2.RouteLtEx, s.RouteLtExisting);
            Settings2.RouteLtDem.ItemsSource = BuildChoices(StringTable.RouteLtDismantleDefault(), drawingLt);
            SelectComboItem(Settings2.RouteLtDem, s.RouteLtDismantle);
            Settings2.RouteLtScale.Text = App.Num(s.RouteLtScale, StringTable.NumberFormatShort());

            Settings2.PoleDiameter.Text = App.Num(s.PoleDiameterM, StringTable.NumberFormatFine());
            Settings2.KlWidth.Text = App.Num(s.KlLineWidthMm, StringTable.NumberFormatShort());
            Settings2.TkHeight.Text = App.Num(s.TkTextHeightM, StringTable.NumberFormatShort());
            // TkAlong true selects index 0; false selects index 1.
            Settings2.TkMode.SelectedIndex = s.TkAlong ? 0 : 1;
            // PairsCat2Apart is compared with != false, so both null and true select index 1; only
            // false selects index 0.
            Settings2.Cat2Mode.SelectedIndex = s.PairsCat2Apart != false ? 1 : 0;
            Settings2.ManualStep.Text = App.Num(s.ManualStepM, StringTable.NumberFormatPlain());
            Settings2.SlackMax.Text = App.Num(s.SlackMaxM, StringTable.NumberFormatPlain());

            Settings2.Lighting.IsChecked = s.Lighting;
            // The light wire key is cores, separator, then section, matched as a string against
            // the item values.
            SelectComboItem(Settings2.LightWire,
                $"{s.LightCores}{StringTable.CoresSectionSeparator()}{s.LightSection}");
            SelectComboItem(Settings2.EntryGroundDefault, s.EntryGroundDefault);
            SelectComboItem(Settings2.GroundKind, s.GroundElectrode);
            // The electrode count is clamped to 1..8, so 0 selects 1 and 12 selects 8.
            SelectComboItem(Settings2.GroundCount, Math.Min(8, Math.Max(1, s.GroundElectrodes)));
            Settings2.KzTemp.Text = App.Num(s.ShortCircuitTempC, StringTable.NumberFormatPlain());
            SelectComboItem(Settings2.Growth, s.GrowthPercent);
            Settings2.Heat3.IsChecked = s.HeatingThreePhase;
            Settings2.ExitUp.IsChecked = s.ExitCableStepUp;

            try
            {
                // Offers only marks of cables that allow 4 cores. The stored mark is used if it is
                // non-empty and offered; otherwise the default mark of a new KlLineRecord is used.
                // Any failure leaves the combo unchanged.
                var marks = CableLayout.Reference.Cables
                    .Where(c => c.CoresOptions.Contains(4))
                    .Select(c => c.Mark)
                    .ToList();
                Settings2.ExitMark.ItemsSource = marks.Select(m => new CircuitChoice(m, m)).ToArray();
                SelectComboItem(Settings2.ExitMark,
                    s.ExitCableMark.Length > 0 && marks.Contains(s.ExitCableMark)
                        ? s.ExitCableMark
                        : new KlLineRecord().Mark);
            }
            catch (System.Exception) { }

            SelectComboItem(Settings2.Ampacity, s.AmpacityDoc);
            SelectComboItem(Settings2.JointMaker, s.JointMaker);
            Settings2.SchemePairs.IsChecked = s.SchemePairLinks;
            Settings2.KtpFactory.IsChecked = s.KtpFactoryBlocks;

            // The load method and the settings object are cached before the house rows are filled
            // from them.
            _loadMethod = s.LoadMethod;
            _hidden = s;
            SelectComboItem(Settings2.LoadMethodBox, s.LoadMethod);
            FillHouseRows(s.LoadMethod, s);
            Settings2.DuTemp.Text = App.Num(s.DeltaUTempC, StringTable.NumberFormatPlain());
            // A null loss limit shows placeholder text instead of a number.
            Settings2.LossLimit.Text = s.LossLimitPercent is { } loss
                ? App.Num(loss, StringTable.NumberFormatShort())
                : StringTable.GetString30();
            Settings2.WireReserve.Text = App.Num(s.WireReservePercent, StringTable.NumberFormatPlain());
            Settings2.CableReserve.Text = App.Num(s.CableReservePercent, StringTable.NumberFormatPlain());
            // This may open a transaction on the document to compute the prefix.
            Settings2.KlNames.Text = ResolveKlNamePrefix(s);

            // A slope of zero means no slope: the checkbox is set, the slope combo is disabled,
            // and the null value selects the header item.
            Settings2.NoSlope.IsChecked = s.TrenchSlopeM == 0;
            Settings2.TrenchSlope.IsEnabled = s.TrenchSlopeM != 0;
            double? slope = s.TrenchSlopeM == 0 ? null : s.TrenchSlopeM;
            Settings2.TrenchSlope.ItemsSource = BuildSlopeChoices(slope);
            SelectComboItem(Settings2.TrenchSlope, slope);

            Settings2.CrossPipe.IsChecked = s.CrossingPipeFirst;
            Settings2.CrossNumber.IsChecked = s.CrossingNumberOnly;
            Settings2.TapeAll.IsChecked = s.TapeEverywhere;
            Settings2.Masks.IsChecked = s.LabelMasks;
            Settings2.TkSections.IsChecked = s.TrenchSections;
            // Fallback order: stored value, then the reference compaction default, then
            // placeholder text.
            SelectComboItem(Settings2.PipeCompaction,
                s.PipeCompaction.Length > 0
                    ? s.PipeCompaction
                    : CableLayout.Reference.GnbPipe?.CompactionDefault ?? StringTable.GetString30());
            Settings2.SpecPurpose.IsChecked = s.SpecByPurpose;

            SelectComboItem(Settings2.SpanLook, s.SpanLabels);
            Settings2.SpanMeters.IsChecked = s.SpanLabelMeters;
            Settings2.HouseCap.IsChecked = s.HouseCaption;
            SelectComboItem(Settings2.HouseLabel, s.HouseLabelStyle);
            SelectComboItem(Settings2.KlLabel, s.KlLabelNamesOnly);
            SelectComboItem(Settings2.LineNames, s.LineNameSpans);

            Settings2.InstLabels.IsChecked = s.InstallLabels;
            var off = InstallLabels.Off(s);
            // Each kind checkbox's Tag must be a string; a box is checked unless its tag is in the
            // switched-off set.
            foreach (var box in Settings2.InstKinds.Children.OfType<CheckBox>())
                box.IsChecked = !off.Contains((string)box.Tag);
            Settings2.InstKinds.IsEnabled = s.InstallLabels;

            Settings2.ProxAxis.IsChecked = s.ProximityFromAxis;
            Settings2.Rural.IsChecked = s.Rural;
            SelectComboItem(Settings2.SoilGroup, s.SoilGroup);
            // A failure while rebuilding the transformer list is ignored so the remaining fields
            // still load.
            try { RebuildTransformerList(); }
            catch (System.Exception) { }

            // When no load method is set, the default method name is used in the note.
            string method = s.LoadMethod ?? StringTable.DefaultLoadMethod();
            Settings2.CalcHint.Text = StringTable.CalcHintText();
            // A positive growth is formatted with its suffix; zero or less shows the no-growth
            // text.
            string growth = s.GrowthPercent > 0
                ? App.Num(s.GrowthPercent, StringTable.NumberFormatShort()) + StringTable.Text1024()
                : StringTable.NoGrowthText();
            CalcNote.Text = $"{StringTable.CalcNotePrefix()}{method}{StringTable.CalcNoteGrowth()}{growth}{StringTable.CalcNoteSuffix()}";

            // Span details and the summary are rendered last, after every control holds the loaded
            // values.
            RenderSpanDetails(s);
            UpdateSummary(s);
        }
        finally
        {
            _loading = false;
        }
    }
}
