/*
 * A WPF control that lists the drawing libraries held by `LibraryCommands.Store` in a combo box.
 * For the selected library it shows each group as a heading above a wrap of tile buttons, and each
 * tile carries the DWG's embedded thumbnail. `Reload` fills the combo while `_loading` mutes its
 * selection handler, then builds the groups once. Tiles and "From selection" do not act on their
 * own: they put a path into a static slot on `LibraryCommands` (`PendingFile` or
 * `PendingGroupDir`) and then send a localized command name, which lets the command handler read
 * that slot. All visible text is English when the UI language is "en" and Russian for every other
 * language.
 */
using System.Globalization;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Text;
using Microsoft.Win32;
using Ixdavel.Core.Library;
using Brushes = System.Windows.Media.Brushes;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using UserControl = System.Windows.Controls.UserControl;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// "Library" tab of the palette: a list of drawing libraries, their group folders and a
/// grid of drawings. Clicking a drawing sends it to the command line.
/// </summary>
public sealed class LibraryView : UserControl
{
    /// <summary>Язык панели: русский, если интерфейс не английский.</summary>
    private static class P
    {
        /// <summary>
        /// Used to upper-case group headings, whatever the UI language is.
        /// </summary>
        public static CultureInfo Ru => App.Ru;
        /// <summary>
        /// Only an exact "en" two-letter code counts as English; any other UI language gets the
        /// Russian strings.
        /// </summary>
        private static bool English => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en";
        /// <summary>
        /// For example, on an English UI `Text("Обновить", "Refresh")` gives "Refresh"; on a German
        /// or Russian UI it gives "Обновить".
        /// </summary>
        public static string Text(string ru, string en) => English ? en : ru;
        /// <summary>
        /// Dates follow the user's current culture in English mode and Russian formatting
        /// otherwise.
        /// </summary>
        public static CultureInfo DateCulture => English ? CultureInfo.CurrentCulture : App.Ru;
    }

    /// <summary>Ключи стилей темы палитры.</summary>
    private static class PaletteTheme
    {
        /// <summary>
        /// These keys resolve through `Resources`, so they only work after the constructor has
        /// merged the theme dictionary.
        /// </summary>
        public const string StyleTitle = "PaletteTitle";
        public const string StyleSectionHead = "PaletteSectionHead";
    }

    /// <summary>
    /// A shared static store owned by `LibraryCommands`; this view reads from it and changes it
    /// through its methods.
    /// </summary>
    private static LibraryStore Store => LibraryCommands.Store;

    private readonly ComboBox _libs;
    private readonly StackPanel _groups;
    private readonly TextBlock _status;
    /// <summary>
    /// True while `Reload` swaps `ItemsSource` and `SelectedItem`, so the selection events those
    /// assignments raise do not rebuild the groups halfway through.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// Null when the list is empty or nothing is selected; every action checks for this before
    /// doing anything.
    /// </summary>
    private DrawingLibrary? Current => _libs.SelectedItem as DrawingLibrary;

    public LibraryView()
    {
        FontFamily = new FontFamily(StringTable.Text769());
        FontSize = 12.5;
        // The merge must come first, because every `Resources[...]` lookup below, including the
        // background brush and the styles, reads from this dictionary.
        Resources.MergedDictionaries.Add(new ResourceDictionary
        {
            Source = new Uri(StringTable.Text765(), UriKind.Relative)
        });
        Background = (Brush)Resources[StringTable.Text767()];

        _libs = new ComboBox { Height = 24 };
        _groups = new StackPanel();
        _status = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Margin = new Thickness(0, 6, 0, 0)
        };
        _status.Foreground = (Brush)Resources[StringTable.Text772()];

        // The top and status children are docked, and the scroll viewer added last fills the space
        // left between them.
        var root = new DockPanel { Margin = new Thickness(10) };

        var top = new StackPanel();
        top.Children.Add(new TextBlock
        {
            Text = P.Text("Чертёж в документ", "Put a drawing into the document"),
            Style = (Style)Resources[PaletteTheme.StyleTitle]
        });
        top.Children.Add(new TextBlock
        {
            Text = P.Text(
                "Выберите группу, а в ней чертёж. Он встанет на командную строку — если команда уже запущена, сразу, если нет — подцепит её, когда запустите (в компоновку, в центр...).",
                "Choose a group and a drawing. It goes onto the command line — right away if a command is running, otherwise it picks the command up when you start one (into a layout, at the center...)."),
            Foreground = (Brush)Resources[StringTable.Text772()],
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 2, 0, 8)
        });
        top.Children.Add(_libs);

        var actions = new WrapPanel { Margin = new Thickness(0, 8, 0, 4) };
        actions.Children.Add(Toolbar(P.Text("+ Из выделения", "+ From selection"),
            P.Text("Сохранить выделенные объекты чертежом в выбранную группу.", "Save the selected objects as a drawing into the selected group."),
            SaveToGroup, primary: true));
        actions.Children.Add(Toolbar(P.Text("+ Чертежи…", "+ Drawings…"),
            P.Text("Добавить файлы чертежей в выбранную группу.", "Add drawing files to the selected group."),
            ImportDrawings));
        actions.Children.Add(Toolbar(P.Text("+ Группа", "+ Group"),
            P.Text("Создать папку-группу в выбранной библиотеке.", "Create a group folder in the selected library."),
            NewGroup));
        actions.Children.Add(Toolbar(P.Text("+ Библиотека…", "+ Library…"),
            P.Text("Добавить папку на диске как ещё одну библиотеку. Добавленная библиотека привязывается на этот ПК: в другом коллективе окажется тот же путь или нет — неизвестно.", "Add a folder from disk as another library. A library added this way is tied to this PC: the same path may or may not exist on the another computer."),
            AddLibrary));
        actions.Children.Add(Toolbar(P.Text("Удалить", "Delete"),
            P.Text("Убрать обратившуюся папку из списка. Сами файлы не удаляются. Библиотеку, которая идёт в пакете, убрать нельзя, но она пропадёт, если её удалить в папке «Чертежи».", "Remove the chosen folder from the list. The files themselves are not deleted. A library that ships with the package cannot be removed, but it disappears if you delete it in the «Drawings» folder."),
            RemoveLibrary));
        actions.Children.Add(Toolbar(P.Text("Открыть папку", "Open folder"), P.Text("Показать папку библиотеки.", "Show the library folder."),
            ShowFolder));
        actions.Children.Add(Toolbar(P.Text("Обновить", "Refresh"), P.Text("Перечитать папки.", "Reload."),
            Refresh));
        top.Children.Add(actions);

        DockPanel.SetDock(top, Dock.Top);
        root.Children.Add(top);

        DockPanel.SetDock(_status, Dock.Bottom);
        root.Children.Add(_status);

        // Horizontal scrolling is disabled, so each group's `WrapPanel` gets a fixed width and
        // wraps its tiles into rows instead of one long line.
        root.Children.Add(new ScrollViewer
        {
            Content = _groups,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        });

        Content = root;

        // The handler ignores changes while `_loading` is set; the user's own selection changes
        // rebuild the tiles.
        _libs.SelectionChanged += (_, _) => { if (!_loading) BuildGroups(); };
        // If the store fails during construction, the error goes to the status line instead of
        // escaping control creation.
        try { Reload(); }
        catch (Exception ex) { _status.Text = P.Text("Ошибка: ", "Error: ") + ex.Message; }
    }

    /// <summary>Re-reads the libraries and keeps the current choice. When
    /// <paramref name="selectPath"/> is given, that library is selected instead
    /// (for example the one just added).</summary>
    public void Reload(string? selectPath = null)
    {
        _loading = true;
        try
        {
            // An explicit `selectPath` wins; otherwise the current library's path is kept. A newly
            // added folder therefore becomes selected, while a plain refresh stays where it was.
            var keep = selectPath ?? Current?.Path;
            var libs = Store.Libraries;
            _libs.ItemsSource = libs;
            // If the kept path is no longer listed, for example after removal, the first library
            // is chosen. An empty list gives null and no tiles.
            _libs.SelectedItem = libs.FirstOrDefault(l => l.Path == keep) ?? libs.FirstOrDefault();
        }
        finally { _loading = false; }
        // Runs after the finally block, so `_loading` is already false and this is the only
        // rebuild.
        BuildGroups();
    }

    /// <summary>Groups and their drawings as tiles (with previews taken from the files).</summary>
    private void BuildGroups()
    {
        // Cleared first, so no selection or a missing folder leaves no stale tiles behind.
        _groups.Children.Clear();
        var lib = Current;
        if (lib is null) return;

        var groups = LibraryStore.Groups(lib);
        // When the folder is missing, only the status message with its path is shown and no
        // headings are drawn.
        if (!Directory.Exists(lib.Path))
        {
            _status.Text = P.Text("Папка библиотеки не найдена: ", "Library folder not found: ") + lib.Path;
            return;
        }

        int total = 0;
        foreach (var g in groups)
        {
            // Empty groups still get a heading, marked " — empty", so the folder stays visible as
            // a target.
            _groups.Children.Add(new TextBlock
            {
                Text = g.Name.ToUpper(P.Ru) + (g.Items.Count == 0 ? P.Text(" — пусто", " — empty") : StringTable.GetString30()),
                Style = (Style)Resources[PaletteTheme.StyleSectionHead],
                Margin = new Thickness(0, 10, 0, 6)
            });

            var wrap = new WrapPanel();
            foreach (var item in g.Items)
            {
                wrap.Children.Add(Tile(item));
                total++;
            }
            _groups.Children.Add(wrap);
        }

        // Produces, for example, "Main — 3 groups, 12 drawings. Folder: …"; the group count
        // includes empty groups.
        _status.Text = lib.Name + " — " + groups.Count + P.Text(" групп(ы), ", " groups, ") + total + P.Text(" чертежей. Папка: ", " drawings. Folder: ") + lib.Path;
    }

    /// <summary>Tile of a drawing: a preview taken from the file, the name under it,
    /// a tooltip with the path and the date of change. Clicking sends the file to the
    /// command line. Body: <see cref="OnItem"/>.</summary>
    private Button Tile(LibraryItem item)
    {
        // The fixed width of 150 and box height of 100 keep the tiles aligned in rows inside the
        // wrap.
        var stack = new StackPanel { Width = 150 };

        var box = new Border
        {
            Height = 100,
            Background = Brushes.White,
            BorderBrush = (Brush)Resources[StringTable.Text838()],
            BorderThickness = new Thickness(1)
        };
        // The thumbnail is read right away for every tile, so each rebuild reads every drawing
        // file in the library.
        var pv = Preview(item.Path);
        // Uniform stretch keeps the thumbnail's aspect ratio; without a preview a grey placeholder
        // is shown instead.
        if (pv is not null) box.Child = new System.Windows.Controls.Image { Source = pv, Stretch = System.Windows.Media.Stretch.Uniform, Margin = new Thickness(2) };
        else box.Child = new TextBlock { Text = P.Text("нет\nпревью", "no\npreview"), Foreground = Brushes.Gray,
            FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(box);

        stack.Children.Add(new TextBlock
        {
            Text = item.Name,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = System.Windows.TextAlignment.Center,
            Margin = new Thickness(0, 4, 0, 2),
            FontSize = 11.5
        });

        // A Height of NaN means auto, so a long wrapped name makes the tile taller instead of
        // being clipped.
        var tile = new Button
        {
            Content = stack,
            Padding = new Thickness(6),
            Margin = new Thickness(0, 0, 8, 8),
            Style = (Style)Resources[StringTable.Text770()],
            Height = double.NaN,
            ToolTip = P.Text("Вставить чертёж: ", "Insert drawing: ") + item.Name
                + Environment.NewLine + item.Path
                + P.Text("\nИзменён: ", "\nModified: ") + item.Modified.ToString(P.DateCulture)
        };
        // The closure captures this item; this click bypasses `Toolbar`'s try/catch, so `OnItem`
        // runs unguarded.
        tile.Click += (_, _) => OnItem(item);
        return tile;
    }

    /// <summary>Preview of a DWG — the embedded thumbnail of the drawing. Null when
    /// the file has no preview image or cannot be read.</summary>
    private static ImageSource? Preview(string path)
    {
        try
        {
            // A null result means the file has no thumbnail; read errors are caught below.
            byte[]? bytes = DwgThumbnail.Read(path);
            if (bytes is null) return null;

            var bmp = new System.Windows.Media.Imaging.BitmapImage();
            using var ms = new MemoryStream(bytes);
            bmp.BeginInit();
            // With OnLoad the image is decoded inside `EndInit`, so disposing the memory stream
            // when the method returns is fine. `Freeze` makes the bitmap immutable and usable from
            // any thread.
            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bmp.StreamSource = ms;
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }
        catch { return null; }
    }

    /// <summary>Sends a command to the command line.</summary>
    private static void Put(string path) => Commands.SendCommand(path);

    private void OnItem(LibraryItem item)
    {
        // The slot must be set before the command is sent, because the command reads the file path
        // from it.
        LibraryCommands.PendingFile = item.Path;
        Put(P.Text("вставить чертёж", "insert drawing"));
    }

    /// <summary>Where to add: pick one of the group folders of the current library;
    /// a single folder is taken without asking.</summary>
    private string? PickGroup(string title)
    {
        var lib = Current;
        if (lib is null) return null;

        // The root group is excluded because only real subfolders can be targets.
        var groups = LibraryStore.Groups(lib).Where(g => g.Name != LibraryStore.RootGroupName).ToList();
        if (groups.Count == 0)
        {
            _status.Text = P.Text("Нет папок группы. Создайте через «+ Группа».", "No group folders. Create one via «+ Group».");
            return null;
        }
        if (groups.Count == 1) return groups[0].Path;                     // single — no need to ask

        // The index that `Choose` returns is used to index `groups`, so the options must keep the
        // same order as `groups`.
        var opts = groups.Select((g, i) => (g.Name, i)).ToList();

        int pick;
        int? got = Dialogs.Choose(title, P.Text("Выберите группу в библиотеке «", "Choose a group in library «") + lib.Name + StringTable.Text752(),
            P.Text("Папки групп", "Group folders"), opts, null);
        // Null means the user cancelled the dialog.
        if (got is null) return null;
        pick = got.Value;
        return groups[pick].Path;
    }

    private void SaveToGroup()
    {
        var path = PickGroup(P.Text("Сохранить в группу", "Save to group"));
        if (path is null) return;

        // Same handoff as `OnItem`: the target folder goes into the static slot, then the command
        // is sent.
        LibraryCommands.PendingGroupDir = path;
        Put(P.Text("сохранить в библиотеку", "save to library"));
    }

    private void NewGroup()
    {
        var lib = Current;
        if (lib is null) return;

        var name = Dialogs.AskText(P.Text("Новая группа", "New group"), P.Text("Имя группы (подпапка библиотеки «", "Group name (subfolder of library «") + lib.Name + P.Text("»).", "»)."), StringTable.GetString30());
        // Null means the user cancelled the dialog.
        if (name is null) return;

        // `AddGroup` returns a message or null. The message is shown after `Reload`, because
        // rebuilding the groups overwrites the status line.
        var warn = LibraryStore.AddGroup(lib, name);
        Reload();
        if (warn is not null) _status.Text = warn;
    }

    private void ImportDrawings()
    {
        var path = PickGroup(P.Text("Добавить чертежи", "Add drawings"));
        if (path is null) return;

        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Filter = P.Text("Чертежи DWG|*.dwg", "Drawings DWG|*.dwg"),
            Multiselect = true,
            Title = P.Text("Чертежи, которые нужно добавить в выбранную группу", "Drawings to add to the selected group")
        };
        if (dlg.ShowDialog() != true) return;
        // Files are imported one at a time. If one throws, the rest are skipped, `Reload` does not
        // run, and `Toolbar`'s handler shows the error.
        foreach (var file in dlg.FileNames) LibraryStore.ImportFile(path, file);
        Reload();
        // The count reported is the number of files selected in the dialog.
        _status.Text = P.Text("Ок: добавлено чертежей — ", "Done: drawings added — ") + dlg.FileNames.Length + StringTable.GetString203();
    }

    private void AddLibrary()
    {
        var dlg = new OpenFolderDialog { Title = P.Text("Папка библиотеки чертежей", "Drawing library folder") };
        if (dlg.ShowDialog() != true) return;
        var dir = dlg.FolderName;
        var warn = Store.AddLibrary(dir);
        Reload(dir);                                                   // show the added library, not the previous one
        // Set after `Reload`, so the rebuilt status line does not overwrite it.
        if (warn is not null) _status.Text = warn;
    }

    private void RemoveLibrary()
    {
        var lib = Current;
        if (lib is null) return;
        // Libraries the store marks as not removable are refused here, with a message.
        if (!Store.IsRemovable(lib))
        {
            _status.Text = StringTable.GetString205() + lib.Name + "» идёт в пакете — убрать нельзя.";
            return;
        }
        // Nothing changes unless the user confirms.
        if (!Dialogs.Confirm(P.Text("Убрать библиотеку «", "Remove library «") + lib.Name + P.Text("» из списка?\nФайлы в папке", "» from the list?\nThe files in the folder") + lib.Path + StringTable.GetString203()))
            return;
        Store.RemoveLibrary(lib);
        Reload();
    }

    private void ShowFolder()
    {
        var lib = Current;
        // A missing folder is ignored without any message.
        if (lib is null || !Directory.Exists(lib.Path)) return;
        // `UseShellExecute` lets the shell open the directory in a file window; without it,
        // `Process.Start` would try to run the path as a program.
        Process.Start(new ProcessStartInfo(lib.Path) { UseShellExecute = true });
    }

    private Button Toolbar(string text, string hint, Action click, bool primary = false)
    {
        var b = new Button
        {
            Content = text,
            ToolTip = hint,
            Height = 26,
            Padding = new Thickness(10, 0, 10, 0),
            Margin = new Thickness(0, 0, 6, 6),
            Style = (Style)Resources[primary ? StringTable.Text771() : StringTable.Text770()]
        };
        // Every toolbar action runs inside this catch, so an exception shows as "Error: …" in the
        // status line instead of reaching the dispatcher.
        b.Click += (_, _) => { try { click(); } catch (Exception ex) { _status.Text = P.Text("Ошибка: ", "Error: ") + ex.Message; } };
        return b;
    }

    /// <summary>
    /// Wraps `Reload` so it fits the `Action` parameter; `selectPath` stays null, so the current
    /// library stays selected.
    /// </summary>
    private void Refresh() => Reload();
}
