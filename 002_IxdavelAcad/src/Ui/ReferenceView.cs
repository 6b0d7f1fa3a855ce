/*
 * Builds a WPF panel inside AutoCAD that shows reference cards for the active drawing, stored
 * official letters, and buttons that open sheet images, all filtered by one search box. The
 * constructor lays out a fixed top area, a bottom status line and a scrolling stack, then calls
 * Refresh. Refresh reads project settings from the active drawing, rebuilds the card data through
 * ReferenceCards.Build and calls ApplyFilter. ApplyFilter clears the scrolling stack and refills
 * it in a fixed order: card groups, then letter groups, then sheet sections, each as an Expander.
 * Failures while opening files or building sections are logged and shown in the status line
 * instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Справочник: карточки значений по выбранным участкам чертежа, официальные письма,
/// вставки узлов и таблицы монтажа с поиском по тексту.
/// </summary>
public sealed class ReferenceView : UserControl
{
    /// <summary>
    /// Only assigned through ??= in AddLettersIfAny. Once it holds a list, the catalog is not read
    /// again by any instance of the view for the rest of the process, even across Refresh calls.
    /// </summary>
    private static List<OfficialLetter> _letters;
    /// <summary>
    /// ApplyFilter clears and refills this container on every pass. Its child count at the moment a
    /// card group is added decides whether that group starts expanded.
    /// </summary>
    private readonly StackPanel _groups = new();
    private readonly TextBox _search = new() { Height = 24, Margin = new Thickness(0, 6, 0, 6) };
    private readonly TextBlock _status = new()
    {
        TextWrapping = TextWrapping.Wrap, FontSize = 11, Margin = new Thickness(0, 6, 0, 0),
    };

    /// <summary>
    /// Holds the last result of ReferenceCards.Build. Typing in the search box filters this cached
    /// list without rereading the drawing, so the cards reflect the drawing as of the last Refresh.
    /// </summary>
    private List<RefGroup> _data = new();

    public ReferenceView()
    {
        FontFamily = new FontFamily(StringTable.Text769());
        FontSize = 12.5;
        // The dictionary must be merged before any Resources lookup. The background, the status
        // brush and every later brush and style lookup in this class read keys from it.
        Resources.MergedDictionaries.Add(new ResourceDictionary
        {
            Source = new Uri(StringTable.Text765(), UriKind.Relative),
        });
        Background = (Brush)Resources[StringTable.Text767()];
        _status.Foreground = (Brush)Resources[StringTable.Text772()];

        var root = new DockPanel { Margin = new Thickness(10) };
        var top = new StackPanel();
        top.Children.Add(new TextBlock { Text = StringTable.cwd(), Style = (Style)Resources[StringTable.cRO()] });
        top.Children.Add(new TextBlock
        {
            Text = StringTable.cwE(),
            Foreground = (Brush)Resources[StringTable.Text772()], FontSize = 11,
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 4),
        });
        _search.ToolTip = StringTable.cwe();
        // Each text change rebuilds every group from scratch through ApplyFilter.
        _search.TextChanged += OnSearchChanged;
        top.Children.Add(_search);
        var refresh = new Button
        {
            Content = StringTable.cwF(), Height = 24, Padding = new Thickness(10, 0, 10, 0),
            HorizontalAlignment = HorizontalAlignment.Left, Style = (Style)Resources[StringTable.Text770()],
        };
        refresh.Click += (_, _) => Refresh();
        top.Children.Add(refresh);
        var sheetCommand = new Button
        {
            Content = StringTable.cwf(), Height = 24, Padding = new Thickness(10, 0, 10, 0),
            Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Left,
            Style = (Style)Resources[StringTable.Text770()],
            ToolTip = StringTable.cwG(),
        };
        // Sends the command to AutoCAD and returns at once; the view neither waits for the command
        // nor refreshes afterwards.
        sheetCommand.Click += (_, _) => Commands.SendCommand(StringTable.aor());
        top.Children.Add(sheetCommand);
        var catalogCommand = new Button
        {
            Content = StringTable.cwg(), Height = 24, Padding = new Thickness(10, 0, 10, 0),
            Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Left,
            Style = (Style)Resources[StringTable.Text770()],
            ToolTip = StringTable.cwH(),
        };
        catalogCommand.Click += (_, _) => Commands.SendCommand(StringTable.BTZ());
        top.Children.Add(catalogCommand);
        // The climate-map row is built only here, once. Refresh does not touch it, so it reflects
        // App.Reference.ClimateMaps as it was at construction.
        if (App.Reference.ClimateMaps.Count > 0)
        {
            top.Children.Add(new TextBlock
            {
                Text = StringTable.cwh(),
                Foreground = (Brush)Resources[StringTable.Text772()], FontSize = 11,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 4),
            });
            var maps = new WrapPanel();
            foreach (var map in App.Reference.ClimateMaps)
            {
                var button = new Button
                {
                    Content = map.Button,
                    Style = (Style)Resources[StringTable.ctr()],
                    Height = 22, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(0, 0, 6, 4),
                    ToolTip = $"{map.Appendix}{StringTable.FM()}{map.Title}{StringTable.GetString63()}{string.Join(StringTable.GetString63(), map.Legend)}{StringTable.ctS()}{map.UsedFor}",
                };
                // Prefers the local file. When FilePath is empty, the Url is opened instead. The
                // choice is made per map and captured by that map's click handler.
                string target = map.FilePath.Length > 0 ? map.FilePath : map.Url;
                button.Click += (_, _) =>
                {
                    try
                    {
                        // UseShellExecute = true lets the operating system open the path or URL
                        // with its associated program, so one call covers both files and links.
                        System.Diagnostics.Process.Start(
                            new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
                    }
                    catch (System.Exception ex)
                    {
                        // A failed open is logged and reported in the status line; no exception
                        // leaves the click handler.
                        ErrorLog.Note(ex, StringTable.cQI(), StringTable.cwI());
                        _status.Text = StringTable.dFN() + ex.Message;
                    }
                };
                maps.Children.Add(button);
            }
            top.Children.Add(maps);
        }
        DockPanel.SetDock(top, Dock.Top);
        root.Children.Add(top);
        // Top and bottom are docked before the ScrollViewer is added. As the last child, the
        // ScrollViewer fills the remaining space, so this order matters.
        DockPanel.SetDock(_status, Dock.Bottom);
        root.Children.Add(_status);
        root.Children.Add(new ScrollViewer
        {
            Content = _groups, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        });
        Content = root;
        // Wrapped so that a failing first Refresh still leaves the fully built panel on screen
        // with the error text in the status line.
        try { Refresh(); }
        catch (Exception error)
        {
            ErrorLog.Note(error, StringTable.cQI(), StringTable.cwI());
            _status.Text = StringTable.cwi() + error.Message;
        }
    }

    /// <summary>Читает настройки активного чертежа под блокировкой документа.</summary>
    private static ProjectSettings LoadSettings()
    {
        // With no open drawing this is null and the method returns null. Refresh then builds the
        // default cards.
        Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        if (doc == null) return null;
        // The lock is held only while ProjectSettings.Load reads the database and is released when
        // the using block exits.
        using (doc.LockDocument())
            return ProjectSettings.Load(doc.Database);
    }

    /// <summary>Пересобирает карточки по актуальным выбранным участкам чертежа.</summary>
    public void Refresh()
    {
        ProjectSettings settings = null;
        // Any failure while reading settings counts as "no settings": ReferenceCards.Build
        // receives null and the status line takes the second branch below.
        try { settings = LoadSettings(); }
        catch { /* нет чертежа — карточки по умолчанию участка без выбора */ }
        _data = ReferenceCards.Build(settings);
        ApplyFilter();
        // Wind and ice come from the drawing settings. A null in either is replaced by the same
        // fallback string, so the line is always complete.
        _status.Text = settings != null
            ? StringTable.cwJ() + (settings.Wind ?? StringTable.XD()) + StringTable.Vc()
                + (settings.Ice ?? StringTable.XD()) + StringTable.GetString203()
            : StringTable.cwj();
    }

    /// <summary>Перестраивает карточки с учётом строки поиска.</summary>
    private void ApplyFilter()
    {
        _groups.Children.Clear();
        // Trimmed, so a query of only spaces counts as empty and shows every card with no
        // filtering.
        string q = _search.Text.Trim();
        var textB = (Brush)Resources[StringTable.Text768()];
        var mutedB = (Brush)Resources[StringTable.Text772()];
        var surfaceB = (Brush)Resources[StringTable.Text1023()];
        var warnB = (Brush)Resources[StringTable.Text825()];
        foreach (var group in _data)
        {
            // A card matches when the query appears, case-insensitively under the current culture,
            // anywhere in its Rule, Value, Note, Source and Where joined with a separator string.
            // With an empty query the group's card list is used unchanged.
            var cards = q.Length == 0
                ? group.Cards
                : group.Cards.Where(c => (c.Rule + StringTable.GetString53() + c.Value + StringTable.GetString53() + c.Note
                        + StringTable.GetString53() + c.Source + StringTable.GetString53() + c.Where)
                    .Contains(q, StringComparison.CurrentCultureIgnoreCase)).ToList();
            // Groups with no matching cards are dropped entirely, including their Expander.
            if (cards.Count == 0) continue;
            var stack = new StackPanel();
            foreach (var card in cards)
            {
                var border = new Border
                {
                    Background = surfaceB, CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8, 6, 8, 6), Margin = new Thickness(0, 0, 0, 6),
                };
                var body = new StackPanel();

                body.Children.Add(new TextBlock
                {
                    Text = card.Rule, Foreground = textB,
                    TextWrapping = TextWrapping.Wrap, FontSize = 11.5,
                });
                body.Children.Add(new TextBlock
                {
                    Text = card.Value, Foreground = textB,
                    FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 2, 0, 0),
                });
                // Note, Source and Where are read through .Length, so they must be non-null
                // strings; an empty one hides its row.
                if (card.Note.Length > 0) body.Children.Add(new TextBlock
                {
                    Text = card.Note, Foreground = textB, TextWrapping = TextWrapping.Wrap,
                    FontSize = 11, Margin = new Thickness(0, 2, 0, 0),
                });
                if (card.Source.Length > 0) body.Children.Add(new TextBlock
                {
                    Text = card.Source, Foreground = mutedB, TextWrapping = TextWrapping.Wrap,
                    FontSize = 11, Margin = new Thickness(0, 2, 0, 0),
                });
                if (card.Where.Length > 0) body.Children.Add(new TextBlock
                {
                    Text = StringTable.cwK() + card.Where, Foreground = mutedB, TextWrapping = TextWrapping.Wrap, FontSize = 11,
                });
                // Cards flagged as assumptions get one extra line drawn in the warning brush.
                if (card.Assumption) body.Children.Add(new TextBlock
                {
                    Text = StringTable.cwk(), Foreground = warnB, TextWrapping = TextWrapping.Wrap, FontSize = 11,
                });
                border.Child = body;
                stack.Children.Add(border);
            }
            // The group starts expanded while a search is active, or when it is the first group
            // added in this pass. For example, with no query and groups A, B and C, only A opens;
            // if A has no cards and is skipped, B opens instead.
            var expander = new Expander
            {
                Header = new TextBlock
                {
                    Text = group.Title + StringTable.Text710() + cards.Count + StringTable.dd(),
                    Foreground = textB, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap,
                },
                Content = stack, IsExpanded = q.Length > 0 || _groups.Children.Count == 0,
                Margin = new Thickness(0, 0, 0, 6), Foreground = textB,
            };
            _groups.Children.Add(expander);
        }

        // Official letters go below the calculation cards and link directly to the stored copy.
        try { AddLettersIfAny(q); }
        catch (Exception error)
        {
            // Letters and sheet sections run in separate try blocks, so a failure in one still
            // lets the other appear. If both fail, the second message overwrites the first in the
            // status line.
            ErrorLog.Note(error, StringTable.cwL(), StringTable.cwI());
            _status.Text = StringTable.cwl() + error.Message;
        }

        try { AddSheetSections(q); }
        catch (Exception error)
        {
            ErrorLog.Note(error, StringTable.cwL(), StringTable.cwI());
            _status.Text = StringTable.cwM() + error.Message;
        }
    }

    private void AddLettersIfAny(string q)
    {
        // The catalog path is resolved under App.RootDir on first use only.
        _letters ??= LettersCatalog.Load(System.IO.Path.Combine(App.RootDir, StringTable.GetString190()));
        var text = (Brush)Resources[StringTable.Text768()];
        var muted = (Brush)Resources[StringTable.Text772()];
        var surface = (Brush)Resources[StringTable.Text1023()];
        // Letters are filtered the same way as the cards, over five joined fields. They are then
        // sorted newest first; a letter with no Date is treated as DateTime.MinValue and sinks to
        // the end.
        var found = _letters
            .Where(letter => q.Length == 0
                || (letter.Title + StringTable.GetString53() + letter.Subject + StringTable.GetString53() + letter.Essence
                    + StringTable.GetString53() + letter.Changes + StringTable.GetString53() + letter.AppliesTo)
                    .Contains(q, StringComparison.CurrentCultureIgnoreCase))
            .OrderByDescending(letter => letter.Date ?? DateTime.MinValue)
            .ToList();
        // Two fixed groups, each taking the letters whose Group equals its third argument. A
        // letter whose Group matches neither value appears in no group.
        AddLetterGroup(StringTable.cwm(), StringTable.cwN(), StringTable.cwn());
        AddLetterGroup(StringTable.cwO(), StringTable.cwo(), StringTable.cNX());
        return;

        // Local function that reuses found and the brushes captured from the enclosing method.
        // Only non-empty groups reach _groups.
        void AddLetterGroup(string title, string emptyText, string group)
        {
        var values = found
            .Where(letter => letter.Group == group)
            .ToList();
        if (values.Count == 0)
        {
            // Пустые подпункты только размывают ответ; блок целиком пропускается.
            return;
        }

        var body = new StackPanel();
        // The second argument is shown as a muted intro line above the letter cards of a group
        // that does have letters.
        body.Children.Add(new TextBlock
        {
            Text = emptyText,
            Foreground = muted, FontSize = 11, TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 6),
        });
        foreach (var letter in values)
        {
            var item = new StackPanel();
            item.Children.Add(new TextBlock
            {
                Text = letter.Title, Foreground = text,
                FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap,
            });
            if (letter.Subject.Length > 0)
                item.Children.Add(new TextBlock
                {
                    Text = letter.Subject + (letter.Addressee.Length > 0 ? StringTable.dHD() + letter.Addressee : StringTable.GetString30()),
                    Foreground = text, TextWrapping = TextWrapping.Wrap, FontSize = 11.5,
                    Margin = new Thickness(0, 2, 0, 0),
                });
            if (letter.Essence.Length > 0)
                item.Children.Add(new TextBlock
                {
                    Text = letter.Essence, Foreground = muted, TextWrapping = TextWrapping.Wrap,
                    FontSize = 11, Margin = new Thickness(0, 4, 0, 0),
                });
            if (letter.Changes.Length > 0)
                item.Children.Add(new TextBlock
                {
                    Text = StringTable.dHd() + letter.Changes, Foreground = text,
                    TextWrapping = TextWrapping.Wrap, FontSize = 11, Margin = new Thickness(0, 4, 0, 0),
                });
            if (letter.AppliesTo.Length > 0)
                item.Children.Add(new TextBlock
                {
                    Text = StringTable.cwK() + letter.AppliesTo, Foreground = muted,
                    TextWrapping = TextWrapping.Wrap, FontSize = 11,
                });
            if (letter.Status.Length > 0)
                item.Children.Add(new TextBlock
                {
                    Text = StringTable.dHE() + letter.Status, Foreground = muted,
                    TextWrapping = TextWrapping.Wrap, FontSize = 11,
                });
            var links = new WrapPanel();
            // A single file gets one plain label. With several files each label carries a 1-based
            // number: three files give the base label followed by 1, 2 and 3.
            for (int fileIndex = 0; fileIndex < letter.Files.Count; fileIndex++)
                links.Children.Add(LetterLink(
                    letter.Files.Count == 1 ? StringTable.dHF() : StringTable.dHe() + (fileIndex + 1),
                    letter.Files[fileIndex], StringTable.Text926()));
            if (letter.TextPath.Length > 0)
                links.Children.Add(LetterLink(StringTable.dHf(), letter.TextPath,
                    StringTable.dHf()));
            if (letter.SourceUrl.Length > 0)
                links.Children.Add(LetterLink(StringTable.dHG(), letter.SourceUrl, StringTable.dAA()));
            // The link row is added only when at least one file, text path or source URL produced
            // a button.
            if (links.Children.Count > 0) item.Children.Add(links);

            body.Children.Add(new Border
            {
                Background = surface, CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 6, 8, 6), Margin = new Thickness(0, 0, 0, 6),
                Child = item,
            });
        }

        // Letter groups start collapsed unless a search is active, unlike the card groups, where
        // the first one opens.
        _groups.Children.Add(new Expander
        {
            Header = new TextBlock
            {
                Text = title + StringTable.Text710() + values.Count + StringTable.dd(),
                Foreground = text, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap,
            },
            Content = body, IsExpanded = q.Length > 0,
            Margin = new Thickness(0, 0, 0, 6), Foreground = text,
        });
        }

        // Local factory for link buttons. The tooltip shows the raw target, and on failure the
        // status line starts with the caller's what text, so the user can tell which kind of link
        // failed.
        Button LetterLink(string content, string target, string what)
        {
            var button = new Button
            {
                Content = content,
                Style = (Style)Resources[StringTable.ctr()],
                Height = 22, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(0, 6, 6, 0),
                ToolTip = target,
            };
            button.Click += (_, _) =>
            {
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true }); }
                catch (Exception error)
                {
                    ErrorLog.Note(error, StringTable.dHC(), StringTable.cwI());
                    _status.Text = what + StringTable.dHc() + error.Message;
                }
            };
            return button;
        }
    }

    private void AddSheetSections(string q)
    {
        var text = (Brush)Resources[StringTable.Text768()];
        var muted = (Brush)Resources[StringTable.Text772()];
        var info = App.Reference;
        // Supports are matched on Mark and Title and ordered by Sheet. Each becomes a tuple of
        // label, tooltip, image path and dialog caption. A null path from App.SheetImagePath
        // yields a disabled button.
        AddSection(StringTable.cwP(), StringTable.cwp(), info.Supports.Values
            .Where(e => Matches(e.Mark + StringTable.GetString53() + e.Title))
            .OrderBy(e => e.Sheet)
            .Select(e => (e.Mark, e.Title + StringTable.mW() + e.Source, App.SheetImagePath(e), e.Source + StringTable.mW() + e.Title)));
        // Installations are ordered by Source, then Sheet, then Key, with ordinal string
        // comparison. The label gets a sheet prefix only when Sheet > 0. Titles longer than 46
        // characters are cut to 45 plus a suffix: a 50-character title keeps 45 characters, while
        // a 46-character one stays whole.
        AddSection(StringTable.cwQ(), StringTable.cwq(), info.Installations.Values
            .Where(e => Matches(e.Title + StringTable.GetString53() + e.Source))
            .OrderBy(e => e.Source, StringComparer.Ordinal).ThenBy(e => e.Sheet).ThenBy(e => e.Key, StringComparer.Ordinal)
            .Select(e => ((e.Sheet > 0 ? StringTable.dHA() + e.Sheet + StringTable.GetString313() : StringTable.GetString30())
                    + (e.Title.Length > 46 ? e.Title.Substring(0, 45) + StringTable.mt() : e.Title),
                e.Title + StringTable.GetString63() + e.Source, App.SheetPath(e.PageImage), e.Source + StringTable.mW() + e.Title)));
        return;

        // Captures q from AddSheetSections; an empty query matches every entry.
        bool Matches(string value)
        {
            return q.Length == 0 || value.Contains(q, StringComparison.CurrentCultureIgnoreCase);
        }

        void AddSection(string title, string preface,
            IEnumerable<(string label, string tip, string path, string caption)> items)
        {
            // The query is materialized once, so the count in the header and the buttons come from
            // the same evaluation. An empty section adds nothing.
            var list = items.ToList();
            if (list.Count == 0) return;
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = preface, Foreground = muted, FontSize = 11,
                TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6),
            });
            var row = new WrapPanel();
            foreach (var (label, tip, path, caption) in list)
            {
                var button = new Button
                {
                    Content = label,
                    Style = (Style)Resources[StringTable.ctr()],
                    Height = 22, Padding = new Thickness(8, 0, 8, 0), Margin = new Thickness(0, 0, 6, 4),
                    ToolTip = tip + (path == null ? StringTable.dHB() : StringTable.dHa()),
                    IsEnabled = path != null,
                };
                if (path != null)
                    button.Click += (_, _) =>
                    {
                        // Errors from the sheet dialog are logged and shown in the status line
                        // instead of escaping the click handler.
                        try { Dialogs.ShowSheet(path, caption); }
                        catch (Exception error)
                        {
                            ErrorLog.Note(error, StringTable.dHb(), StringTable.cwI());
                            _status.Text = StringTable.Text993() + error.Message;
                        }
                    };
                row.Children.Add(button);
            }
            stack.Children.Add(row);
            _groups.Children.Add(new Expander
            {
                Header = new TextBlock
                {
                    Text = title + StringTable.Text710() + list.Count + StringTable.dd(),
                    Foreground = text, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap,
                },
                Content = stack, IsExpanded = q.Length > 0,
                Margin = new Thickness(0, 0, 0, 6), Foreground = text,
            });
        }
    }

    /// <summary>
    /// Only reruns ApplyFilter. It does not reload the drawing settings or the letter catalog,
    /// which change only through Refresh or the first load.
    /// </summary>
    private void OnSearchChanged(object sender, TextChangedEventArgs e)
    {
        ApplyFilter();
    }
}
