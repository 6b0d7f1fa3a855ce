/*
 * Drives the cable page of a WPF palette hosted in AutoCAD. On construction it restores the state
 * of five step expanders, routes every button click inside the view to the command line, and loads
 * the active document. LoadFromDocument shows the summary that BuildSummary builds inside an
 * open-close transaction, updates the guide card when training mode is on, and then calls
 * ShowSelection. ShowSelection asks ContextMenus for the selection category and count, lets
 * Describe produce a title and text for five known kinds, and passes them to ShowCard. ShowCard
 * either shows the object card with command buttons or falls back to the summary card. Most
 * failures are logged through ErrorLog and shown as text rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using App.Text;

namespace Ixdavel.Acad.Ui
{
    /// <summary>Cable page of the palette: the drawing summary, a card for the selected object with
    /// launchers for its commands, and the guide card. Clicking a launcher sends its command
    /// to the AutoCAD command line.</summary>
    public partial class KlPaletteView
    {
        /// <summary>
        /// Assigned in the constructor only after the expanders are set up; LoadFromDocument and
        /// ShowGuide use it, so they must not run before that assignment.
        /// </summary>
        private readonly GuideCard _guide;
        /// <summary>
        /// Read on every access, so each method sees whichever document is active at that moment;
        /// it is null when no drawing is open.
        /// </summary>
        private static Document Doc
            => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        /// <summary>Shows the given step on the guide card.</summary>
        public void ShowGuide(GuideStep step) => _guide.Show(step);

        /// <summary>Expanders restore the state from <see cref="UiState"/> and each toggle saves it there.</summary>
        public KlPaletteView()
        {
            InitializeComponent();
            var steps = new[] { KStep1, KStep2, KStep3, KStep4, KStep5 };
            // ReadSteps returns one flag per expander in the same order as steps. The same key
            // string is passed to WriteSteps, so reads and writes refer to the same stored entry.
            var open = UiState.ReadSteps(steps.Length, StringTable.GetString107());
            for (int i = 0; i < steps.Length; i++)
            {
                steps[i].IsExpanded = open[i];
                // Both handlers save the current state of all five expanders, not just the toggled
                // one, so the stored array stays aligned with the steps array.
                steps[i].Expanded += (_, _) => UiState.WriteSteps(steps.Select(e => e.IsExpanded).ToArray(), StringTable.GetString107());
                steps[i].Collapsed += (_, _) => UiState.WriteSteps(steps.Select(e => e.IsExpanded).ToArray(), StringTable.GetString107());
            }
            // A single handler on the routed Button.ClickEvent catches clicks from any button
            // inside the view, including those ShowCard creates later, so no button needs its own
            // handler.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(OnCommand));
            AcadTools.UcsStatusMonitor.BindTextBlock(ViewStateText);
            CommandHelp.Apply(this);
            // The guide card receives the expanders and named elements, so it is built after
            // InitializeComponent and after the expanders are prepared.
            _guide = new GuideCard(steps, GuideBox, GuideText, GuideAction, GuideOff, Status);
            // When training mode changes, help is reapplied and the page reloaded so the guide
            // card follows the mode. A failure here hides the guide instead of writing to the
            // status line.
            UiState.TrainingChanged += () =>
            {
                CommandHelp.Apply(this);
                try { LoadFromDocument(); }
                catch (Exception ex) { ErrorLog.Note(ex, StringTable.GetString15200(), StringTable.GetString15266()); _guide.Show(null); }
            };
            try { LoadFromDocument(); }
            catch (Exception ex) { ErrorLog.Note(ex, StringTable.GetString15200(), StringTable.GetString15266()); Status.Text = StringTable.GetString15202() + ex.Message; }
        }

        /// <summary>A launcher button sends its command to the AutoCAD command line.</summary>
        private void OnCommand(object sender, RoutedEventArgs e)
        {
            // Acts only on buttons whose Tag is a string and only when a document is active. Other
            // buttons bubbling up through the view are ignored. A suffix from the string table is
            // appended before the command is queued, with echo turned off.
            if (e.OriginalSource is Button b && b.Tag is string command && Doc is { } doc)
                doc.SendStringToExecute(command + StringTable.GetString53(), true, false, false);
        }

        /// <summary>Drawing summary: cable count and length, and what is left to do.</summary>
        public void LoadFromDocument()
        {
            var doc = Doc;
            // Disabling the whole view when there is no document greys out every launcher, so none
            // can fire without a drawing.
            IsEnabled = doc != null;
            if (doc == null)
            {
                DocName.Text = StringTable.GetString15203();
                SummaryText.Text = StringTable.GetString30();
                ObjectCard.Visibility = System.Windows.Visibility.Collapsed;
                SummaryCard.Visibility = System.Windows.Visibility.Visible;
                _guide.Show(null);
                return;
            }
            DocName.Text = Path.GetFileName(doc.Name);
            // This call sits outside the try below, so an exception from it reaches the caller;
            // both the constructor and the training handler catch it.
            UpdateDocsButton.Content = Commands.DescribeStaleCount(doc.Database);
            try
            {
                var settings = ProjectSettings.Load(doc.Database);
                // Read-only work. The using declaration disposes the transaction at the end of the
                // try block, after Commit.
                using var tr = doc.Database.TransactionManager.StartOpenCloseTransaction();
                SummaryText.Text = BuildSummary(doc.Database, tr, settings);
                // The guide reads the drawing through the same transaction, so it must be built
                // before Commit.
                _guide.Show(UiState.Training
                    ? Guide.Cable(Guide.Read(doc.Database, tr, settings))
                    : null);
                tr.Commit();
            }
            catch (Exception ex)
            {
                ErrorLog.Note(ex, StringTable.GetString15204(), StringTable.GetString15266());
                SummaryText.Text = StringTable.GetString15205() + ex.Message;
                _guide.Show(null);
            }
            // Runs whether or not the summary failed, so the object card is still refreshed.
            ShowSelection();
        }

        internal static string BuildSummary(Database db, Transaction tr, ProjectSettings settings)
        {
            // Without a drawing scale, no length can be converted to metres, so the summary stops
            // here with a fixed message.
            if (settings.MetersPerUnit == null)
                return StringTable.GetString15206();
            var mpu = settings.MetersPerUnit.Value;
            var lines = CableLayout.AllLines(db, tr);
            if (lines.Count == 0)
                return StringTable.GetString15267();
            double metres = 0.0;
            int open = 0;
            foreach (var ln in lines)
            {
                if (tr.GetObject(ln.Id, OpenMode.ForRead) is Polyline pl)
                    metres += pl.Length * mpu * Math.Max(1, ln.Parallel);
                // A cable counts as open when either end is not attached to an object.
                if (ln.StartId.IsNull || ln.EndId.IsNull)
                    open++;
            }

            // The head starts with the cable count and the total length formatted by App.Num.
            var parts = new List<string> { StringTable.GetString15268() + lines.Count + StringTable.GetString15269() + App.Num(metres, StringTable.GetString1718()) + StringTable.GetString1912() };
            int trenches = CableLayout.AllTrenches(db, tr, settings).Count;
            int windows = CrossingMarks.All(db, tr).Count;
            // Trench and crossing counts are added only when they are above zero; all parts are
            // then joined with one separator.
            if (trenches > 0)
                parts.Add(StringTable.GetString15270() + trenches);
            if (windows > 0)
                parts.Add(StringTable.GetString15271() + windows);
            string head = string.Join(StringTable.GetString525(), parts);
            string tail = StringTable.GetString203();
            // The tail always starts with the same text; the open-end count is added only when at
            // least one cable lacks an end.
            if (open > 0)
                tail += StringTable.GetString15272() + open + StringTable.GetString15273();
            else
                tail += StringTable.GetString30();
            return head + tail;
        }

        /// <summary>Card for what is selected: its own information and launchers for its commands.
        /// An empty title hides the card.</summary>
        public void ShowSelection()
        {
            var doc = Doc;
            // These defaults reach ShowCard unchanged when there is no document.
            string title = StringTable.GetString30(), text = StringTable.GetString30(), kind = StringTable.GetString1643();
            if (doc != null)
            {
                try
                {
                    kind = ContextMenus.SelectionCategory(out var count);
                    // Only these five categories open a transaction and call Describe. Any other
                    // category keeps the default title and text, but its kind is still passed to
                    // ShowCard.
                    if (kind == StringTable.GetString107() || kind == StringTable.GetString8095() || kind == StringTable.GetString4280()
                        || kind == StringTable.GetString3598() || kind == StringTable.GetString3599())
                    {
                        var settings = ProjectSettings.Load(doc.Database);
                        using var tr = doc.Database.TransactionManager.StartOpenCloseTransaction();
                        (title, text) = Describe(tr, ContextMenus.SelectedObjects(doc, tr), kind, count, settings);
                        tr.Commit();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Note(ex, StringTable.GetString15211(), StringTable.GetString15266());
                    // On failure, the title is reset to the default string. kind keeps whatever
                    // SelectionCategory returned, if it got that far.
                    title = StringTable.GetString30();
                }
            }
            ShowCard(title, text, kind);
        }

        /// <summary>Fills the card with the title, the text and a button per command of the kind;
        /// a long list gets a caption over each group of buttons.</summary>
        public void ShowCard(string title, string text, string kind)
        {
            // A title with no characters hides the object card and shows the summary card. The two
            // cards are always switched together, so exactly one is visible.
            bool shown = title.Length > 0;
            ObjectCard.Visibility = shown ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            SummaryCard.Visibility = shown ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (!shown)
                return;
            ObjectTitle.Text = title;
            ObjectText.Text = text;
            // Old content is removed first; without this, each refresh would append another set of
            // buttons.
            ObjectActions.Children.Clear();
            var items = ContextMenus.ItemsFor(kind);
            int group = -1;
            foreach (var (caption, command, itemGroup) in items)
            {
                // Captions appear only when the kind has seven or more commands. A caption is
                // inserted each time the group number changes from the previous item, so items are
                // expected to arrive grouped. For example, groups 0,0,1,0 produce three captions.
                // Because group starts at -1, the first item gets a caption unless its group is
                // -1.
                if (items.Count >= 7 && itemGroup != group)
                {
                    group = itemGroup;
                    // The first child gets no top margin; later captions get 6 to separate them
                    // from the buttons above.
                    ObjectActions.Children.Add(new TextBlock
                    {
                        Text = ContextMenus.Group(itemGroup),
                        Style = (Style)FindResource(StringTable.GetString15212()),
                        Margin = new Thickness(0, ObjectActions.Children.Count == 0 ? 0 : 6, 0, 4),
                    });
                }
                // The command string is stored in Tag, which OnCommand reads when the click
                // bubbles up to the view.
                var button = new Button
                {
                    Content = caption,
                    Tag = command,
                    Style = (Style)FindResource(StringTable.GetString15213()),
                };
                CommandHelp.Attach(button, command);
                ObjectActions.Children.Add(button);
            }
        }

        /// <summary>
        /// Upper-cases only the first character using the App.Ru culture; an empty string is
        /// returned as is.
        /// </summary>
        private static string Ucfirst(string s) => s.Length == 0 ? s : char.ToUpper(s[0], App.Ru) + s[1..];

        /// <summary>Card title and text for the selection of the given kind.</summary>
        private static (string title, string text) Describe(Transaction tr, ObjectId[] ids, string kind,
            int count, ProjectSettings settings)
        {
            // With no scale, the factor falls back to 1, so lengths here are raw drawing units.
            double mpu = settings.MetersPerUnit ?? 1.0;
            // ids must hold at least one element; only the first object is described.
            var id = ids[0];
            if (kind == StringTable.GetString107())
            {
                // One selected cable gives its route figures; more than one is just counted.
                if (count > 1)
                    return (StringTable.GetString15274(), StringTable.GetString15275() + count + StringTable.GetString15276());
                // When ReadLine gives null, the default title and text are returned.
                var line = CableLayout.ReadLine(tr, id);
                if (line == null)
                    return (StringTable.GetString30(), StringTable.GetString30());
                // Unlike BuildSummary, this length is not multiplied by Parallel, so it is the
                // length of one run.
                double len = tr.GetObject(id, OpenMode.ForRead) is Polyline pl ? pl.Length * mpu : 0.0;
                // An end that yields no text is shown with a placeholder string instead.
                string a = CableLayout.TerminalText(tr, line.StartId, line.StartText);
                string b = CableLayout.TerminalText(tr, line.EndId, line.EndText);
                var info = new List<string>
                {
                    line.Name + StringTable.GetString1344() + line.CableText(CableLayout.Reference),
                    (a.Length > 0 ? a : StringTable.GetString5834()) + StringTable.GetString1935() + (b.Length > 0 ? b : StringTable.GetString5834()),
                    StringTable.GetString10848() + App.Num(len, StringTable.GetString1718()) + StringTable.GetString1912(),
                };
                info.Add(StringTable.GetString10849() + (CableLayout.FeederText(line.Feeder) is { Length: > 0 } fd ? fd : StringTable.GetString9395()));
                info.Add(StringTable.GetString10850() + line.Own.Summary(settings, CableLayout.Reference.Norms));
                // The reserve is described only when its id is set and it reads back as a cable
                // record. The pair label uses the plan's versions of both cables where the plan
                // has them, otherwise the records just read.
                if (!line.ReserveId.IsNull && CableLayout.ReadLine(tr, line.ReserveId) is KlLineRecord rs)
                {
                    string pr = null;
                    try
                    {
                        var plan = CableLayout.Plan(id.Database, tr, settings);
                        pr = CableLayout.BuildPairLabel(plan, plan.Line(line.Id) ?? line, plan.Line(rs.Id) ?? rs, settings);
                    }
                    catch (Exception ex) { ErrorLog.Note(ex, StringTable.GetString15277(), StringTable.GetString15266()); }
                    // If building the plan failed or the label came back null, a prefix with the
                    // reserve's name is used instead.
                    info.Add(pr ?? StringTable.GetString15278() + rs.Name);
                }
                // The plan is built again here, separately from the reserve block; a failure only
                // drops this line from the card.
                try { info.Add(Ucfirst(CableLayout.DescribeLine(tr, settings, line, CableLayout.Plan(id.Database, tr, settings), true))); }
                catch (Exception ex) { ErrorLog.Note(ex, StringTable.GetString15277(), StringTable.GetString15266()); }
                return (StringTable.GetString15279(), string.Join(StringTable.GetString63(), info));
            }

            if (kind == StringTable.GetString8095())
            {
                var t = CableLayout.ReadTrench(tr, id);
                if (t == null)
                    return (StringTable.GetString30(), StringTable.GetString30());
                double metres = tr.GetObject(id, OpenMode.ForRead) is Polyline tpl ? tpl.Length * mpu : 0.0;
                // Members that do not read back as cables are left out of the name list.
                var lines = t.Members.Select(m => CableLayout.ReadLine(tr, m)?.Name).Where(n => n != null).ToList();
                string feeding = StringTable.GetString30();
                try
                {
                    // Names come from plan sections pinned to this trench, matched by its handle.
                    // A plan failure leaves the feeding text at its default.
                    var names = CableLayout.Plan(id.Database, tr, settings).Sections
                        .Where(s => s.Pinned && s.TrenchId == CableLayout.HandleOf(id))
                        .Select(s => s.Name).ToList();
                    if (names.Count > 0)
                        feeding = StringTable.GetString15280() + string.Join(StringTable.GetString223(), names) + StringTable.GetString15281();
                }
                catch (Exception ex) { ErrorLog.Note(ex, StringTable.GetString15277(), StringTable.GetString15266()); }
                return (StringTable.GetString15282(), CableLayout.TrenchShown(tr.GetObject(id, OpenMode.ForRead).Database, tr, settings, t)
                    + StringTable.GetString223() + App.Num(metres, StringTable.GetString1718()) + StringTable.GetString15283()
                    + Ucfirst(t.Settings.Summary(settings, CableLayout.Reference.Norms)) + StringTable.GetString63()
                    + (lines.Count > 0 ? StringTable.GetString15285() + string.Join(StringTable.GetString223(), lines) : StringTable.GetString15284()) + feeding);
            }

            if (kind == StringTable.GetString4280())
            {
                // The card text shows the crossing number, its title or a placeholder, the number
                // of cables through it, and an extra phrase when Pipe is set.
                var x = CrossingMarks.Read(tr, id);
                if (x == null)
                    return (StringTable.GetString30(), StringTable.GetString30());
                return (StringTable.GetString15286(), StringTable.GetString2216() + x.Number + StringTable.GetString1342()
                    + (x.Title.Length > 0 ? x.Title : StringTable.GetString6138()) + StringTable.GetString15287() + x.Lines.Count
                    + (x.Pipe ? StringTable.GetString15288() : StringTable.GetString30()));
            }

            if (kind == StringTable.GetString3598())
            {
                var p = FeedChecks.Read(tr, id);
                if (p == null)
                    return (StringTable.GetString30(), StringTable.GetString30());
                // How many cables start at this point.
                int routed = CableLayout.AllLines(id.Database, tr).Count(ln => ln.StartId == id);
                // InfoText is called twice: once to test whether it has text and once to append
                // it.
                return (StringTable.GetString15289(), p.Name + (FeedChecks.InfoText(p).Length > 0 ? StringTable.GetString223() + FeedChecks.InfoText(p) : StringTable.GetString15290())
                    + StringTable.GetString15291() + routed + StringTable.GetString15292());
            }

            if (kind == StringTable.GetString3599())
            {
                var h = DistributionBoard.Read(tr, id);
                if (h == null)
                    return (StringTable.GetString30(), StringTable.GetString30());
                // Cables whose end is this board are listed by name. With none, the text depends
                // on whether the board has a pole link.
                var run = CableLayout.AllLines(id.Database, tr).Where(ln => ln.EndId == id).Select(ln => ln.Name).ToList();
                DistributionBoard.Caption(h);
                // The title depends on whether the board's term equals one fixed string.
                return (DistributionBoard.Term(h) == StringTable.GetString2292() ? StringTable.GetString15294() : StringTable.GetString15293(),
                    DistributionBoard.Title(h) + StringTable.GetString63() + (run.Count > 0 ? StringTable.GetString15297() + string.Join(StringTable.GetString223(), run)
                        : h.PoleId.IsNull ? StringTable.GetString15295() : StringTable.GetString15296()));
            }

            // Any other kind yields the default title and text.
            return (StringTable.GetString30(), StringTable.GetString30());
        }
    }
}
