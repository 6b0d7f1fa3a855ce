/*
 * Registers this plugin's pages and service entries with the Obvovio palette for each of the three
 * sections in OurSections. It shows the palette on a tab chosen by the caller or by the current
 * selection's category. The five views are static singletons built together in EnsurePanels, and
 * that is also where document-manager events are hooked, so nothing is subscribed until a page or
 * Show first needs a view. Document activation, document destruction and matching command ends
 * schedule a deferred reload of the three input views. Implied-selection changes defer
 * SyncSelection, which pushes the selection into those views and may switch the input page to
 * match it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Obvovio.Ui;
using Obvovio.Acad;
using Obvovio.Core.Support;
using AcadTools;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Мост Obvovio palette к Ixdavel: регистрация страниц нашего раздела
/// (Ввод / Параметры / Библиотека / Справка) под каждое из трёх направлений,
/// показ палитры и синхронизация с выбором.
/// </summary>
public static class PaletteHost
{
    /// <summary>Caption of a circuit of a line in the palette's pickers.</summary>
    internal static string LEP(int number) => "ЛЕП-" + number;

    /// <summary>
    /// Documents that already have event handlers. Watch subscribes only when Add returns true,
    /// which stops handlers from being attached twice, and BeginDocumentClose removes the entry
    /// again.
    /// </summary>
    private static readonly HashSet<object> Watched = new();

    /// <summary>
    /// All five views are created at once in EnsurePanels and then kept. While _view is null the
    /// palette has not been built, and every null-conditional call below does nothing.
    /// </summary>
    private static PaletteView? _view;
    private static KlPaletteView? _kl;
    private static EnPaletteView? _en;
    private static LibraryView? _library;
    private static ReferenceView? _reference;

    /// <summary>
    /// Names of the three sections. Section-specific page ids are built as a section name plus a
    /// suffix, and IndexOf against this array decides whether the current or primary section
    /// belongs to this plugin.
    /// </summary>
    private static readonly string[] OurSections =
        [StringTable.GetString106(), StringTable.GetString107(), StringTable.GetString108()];

    /// <summary>Вкладки нашей панели — по смыслу, не по позиции в группе.</summary>
    public const int TabWork = 0;
    public const int TabKl = 1;
    public const int TabEn = 2;
    /// <summary>
    /// The settings, library and reference tabs resolve to pages of the current section in
    /// PageForTab, while the three input tabs always map to fixed pages.
    /// </summary>
    public const int TabSettings = 3;
    public const int TabLibrary = 4;
    public const int TabReference = 5;

    /// <summary>Вкладка не задана: оставить, какая была выбрана.</summary>
    public const int TabCurrent = -1;

    public static ObjectId PendingRoute { get; set; }
    public static ObjectId ChosenRoute { get; set; }

    public static int PendingCircuit { get; set; } = 1;
    public static int ChosenCircuit { get; set; } = 1;

    /// <summary>
    /// Registers the three input pages, one per section, each backed by its own input view and
    /// refreshed through LoadAllFromDocument. Each section then gets settings, library and
    /// reference pages with order numbers 2, 3 and 4. Every factory lambda goes through
    /// EnsurePanels, so views are built only when a page first asks for its control. All three
    /// settings pages return the same PaletteView.Settings control and have no refresh callback.
    /// </summary>
    public static void RegisterPages()
    {
        Obvovio.Ui.PalettePages.Add(StringTable.NarInputPage(), StringTable.GetString106(),
            StringTable.InputPageTitle(), StringTable.Text1033(), 1,
            () => EnsurePanels().Item1, LoadAllFromDocument);
        Obvovio.Ui.PalettePages.Add(StringTable.KlInputPage(), StringTable.GetString107(),
            StringTable.InputPageTitle(), StringTable.KlInputKey(), 1,
            () => EnsurePanels().Item2, LoadAllFromDocument);
        Obvovio.Ui.PalettePages.Add(StringTable.EnInputPage(), StringTable.GetString108(),
            StringTable.InputPageTitle(), StringTable.Text1043(), 1,
            () => EnsurePanels().Item3, LoadAllFromDocument);

        foreach (var section in OurSections)
        {
            Obvovio.Ui.PalettePages.Add(section + StringTable.SettingsPageSuffix(), section,
                StringTable.SettingsPageTitle(), StringTable.GetString279(), 2,
                () => EnsurePanels().Item1.Settings, null);
            Obvovio.Ui.PalettePages.Add(section + StringTable.LibraryPageSuffix(), section,
                StringTable.GetString126(), StringTable.GetString237(), 3,
                () => EnsurePanels().Item4, RefreshLibrary);
            // The reference page refresh swallows any exception from ReferenceView.Refresh.
            Obvovio.Ui.PalettePages.Add(section + StringTable.ReferencePageSuffix(), section,
                StringTable.GetString128(), StringTable.GetString240(), 4,
                () => EnsurePanels().Item5,
                () => { try { _reference?.Refresh(); } catch { } });
        }

        RegisterLibraryServices();
    }

    /// <summary>
    /// These service entries build no view; each one only sends a command from StringTable through
    /// Commands.SendCommand.
    /// </summary>
    private static void RegisterLibraryServices()
    {
        foreach (var section in OurSections)
        {
            Obvovio.Ui.PalettePages.AddService(section + StringTable.ParamServiceSuffix(), section,
                StringTable.ParamServiceTitle(), StringTable.ParamServiceKey(),
                StringTable.ParamServiceGroup(), 20,
                () => Commands.SendCommand(StringTable.ParamCommand()), null);
            Obvovio.Ui.PalettePages.AddService(section + StringTable.BlocksServiceSuffix(), section,
                StringTable.BlocksServiceTitle(), StringTable.BlocksServiceKey(),
                StringTable.BlocksServiceGroup(), 12,
                () => Commands.SendCommand(StringTable.BlocksCommand()), null);
        }
    }

    /// <summary>
    /// For each section, the Obvovio panel opens the palette on TabSettings and receives that
    /// section's library and reference page ids. The drawing action sends DrawingCommand.
    /// </summary>
    public static void RegisterPanel()
    {
        foreach (var section in OurSections)
        {
            Obvovio.Acad.ObvovioPanel.Register(section, () => Show(TabSettings),
                section + StringTable.LibraryPageSuffix(),
                section + StringTable.ReferencePageSuffix());

            Obvovio.Acad.ObvovioPanel.RegisterDrawing(section,
                () => Commands.SendCommand(StringTable.DrawingCommand()), null);
        }
    }

    /// <summary>
    /// Only _view is checked for null. The other four fields are assigned right after it, which is
    /// what makes the null-forgiving returns hold.
    /// </summary>
    private static (PaletteView, KlPaletteView, EnPaletteView, LibraryView, ReferenceView) EnsurePanels()
    {
        if (_view == null)
        {
            _view = new PaletteView();
            _kl = new KlPaletteView();
            _en = new EnPaletteView();
            _library = new LibraryView();
            _reference = new ReferenceView();
            // If hooking fails, the error is logged and the views are still returned and loaded,
            // but no document events are wired.
            try { HookDocumentEvents(); }
            catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.HookEventsContext(), StringTable.PaletteHostSource()); }
            // Fills the input views before their first display.
            LoadAllFromDocument();
        }
        return (_view, _kl!, _en!, _library!, _reference!);
    }

    /// <summary>
    /// Does nothing until the views exist, and any exception is swallowed.
    /// </summary>
    public static void ShowFeeder()
    {
        try { _view?.ShowSelection(); _view?.FocusFeeder(); } catch { }
    }

    public static void RefreshLibrary()
    {
        try { _library?.Reload(null); } catch { }
    }

    /// <summary>
    /// Reloads only PaletteView, not the Kl and En views.
    /// </summary>
    public static void RefreshSettings()
    {
        try { _view?.LoadFromDocument(); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.RefreshSettingsContext(), StringTable.PaletteHostSource()); }
    }

    public static void Show(bool library) => Show(library ? TabLibrary : TabWork);

    /// <summary>
    /// Maps the selection category from ContextMenus.SelectionCategory to one of the three input
    /// tabs. An unrecognised category gives TabCurrent, which leaves the palette on whatever page
    /// it already shows.
    /// </summary>
    public static void ShowForSelection()
    {
        var tag = ContextMenus.SelectionCategory(out _);
        int tab;
        if (tag == StringTable.WorkCategory1() || tag == StringTable.WorkCategory2()
            || tag == StringTable.WorkCategory3() || tag == StringTable.Text1033())
        {
            tab = TabWork;
        }
        else if (tag == StringTable.GetString107() || tag == StringTable.KlCategory1()
            || tag == StringTable.KlCategory2())
        {
            tab = TabKl;
        }
        else if (tag == StringTable.EnCategory1() || tag == StringTable.EnCategory2()
            || tag == StringTable.EnCategory3() || tag == StringTable.EnCategory4())
        {
            tab = TabEn;
        }
        else
        {
            tab = TabCurrent;
        }
        Show(tab);
    }

    public static void Toggle()
    {
        if (Obvovio.Acad.SectionPalette.Visible)
        {
            Obvovio.Acad.SectionPalette.Toggle();
        }
        else
        {
            ShowForSelection();
        }
    }

    /// <summary>
    /// When the current section is not one of ours, section-specific pages fall back to the
    /// GetString106 section. For example, TabLibrary while a foreign section is current yields
    /// GetString106() plus LibraryPageSuffix. Unknown tabs, including TabCurrent, yield null.
    /// </summary>
    private static string? PageForTab(int tab)
    {
        var current = Sections.Current;
        var section = System.Array.IndexOf(OurSections, current) >= 0
            ? current
            : StringTable.GetString106();
        return tab switch
        {
            TabWork => StringTable.NarInputPage(),
            TabKl => StringTable.KlInputPage(),
            TabEn => StringTable.EnInputPage(),
            TabSettings => section + StringTable.SettingsPageSuffix(),
            TabLibrary => section + StringTable.LibraryPageSuffix(),
            TabReference => section + StringTable.ReferencePageSuffix(),
            _ => null,
        };
    }

    public static void Show(int tab = TabCurrent)
    {
        // Ensures the page factories and document events exist before the palette is shown.
        EnsurePanels();
        var page = PageForTab(tab);
        // A null page normally keeps the current page. When the palette is hidden and the current
        // section is foreign, it opens on NarInputPage instead.
        if (page == null && System.Array.IndexOf(OurSections, Sections.Current) < 0
            && !Obvovio.Acad.SectionPalette.Visible)
        {
            page = StringTable.NarInputPage();
        }
        Obvovio.Acad.SectionPalette.Show(page);
        LoadAllFromDocument();
    }

    /// <summary>
    /// Every reload request is deferred through SelectionWatch.Defer under the single
    /// ReloadDeferKey, and the reason is written to the trace first.
    /// </summary>
    private static void ScheduleReload(string after)
    {
        TraceLog.Write(StringTable.ReloadLogPrefix() + after);
        SelectionWatch.Defer(StringTable.ReloadDeferKey(), () =>
        {
            TraceLog.Write(StringTable.ReloadStartLog());
            LoadAllFromDocument();
            TraceLog.Write(StringTable.ReloadEndLog());
        });
    }

    /// <summary>
    /// Each view loads inside its own try, so an exception in one is logged and the other two still
    /// load.
    /// </summary>
    private static void LoadAllFromDocument()
    {
        try { _view?.LoadFromDocument(); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.LoadFromDocumentContext(), StringTable.PaletteHostSource()); }

        try { _kl?.LoadFromDocument(); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.LoadFromDocumentContext(), StringTable.PaletteHostSource()); }

        try { _en?.LoadFromDocument(); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.LoadFromDocumentContext(), StringTable.PaletteHostSource()); }
    }

    /// <summary>
    /// Returns early while the palette is hidden. Otherwise it pushes the selection into the three
    /// input views, each guarded separately.
    /// </summary>
    private static void SyncSelection()
    {
        if (!Obvovio.Acad.SectionPalette.Visible)
        {
            TraceLog.Write(StringTable.PaletteHiddenLog());
            return;
        }

        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        // Selection descriptions are traced before and after the push only when tracing is on and
        // a document is active.
        if (TraceLog.On
            && doc != null)
            TraceLog.Write($"{StringTable.SyncStartLog()}{TraceLog.DescribeSelection(doc)}");

        try { _view?.ShowSelection(); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.ShowSelectionContext(), StringTable.PaletteHostSource()); }

        try { _kl?.ShowSelection(); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.ShowSelectionContext(), StringTable.PaletteHostSource()); }

        try { _en?.ShowSelection(); }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.ShowSelectionContext(), StringTable.PaletteHostSource()); }

        if (TraceLog.On
            && doc != null)
            TraceLog.Write($"{StringTable.SyncEndLog()}{TraceLog.DescribeSelection(doc)}");

        var frame = Obvovio.Ui.PaletteFrame.Primary();
        // Page switching happens only when the primary frame is one of our sections and its
        // selected page is that frame's input page.
        if (System.Array.IndexOf(OurSections, frame) < 0
            || Obvovio.Ui.PalettePages.Selected(frame) != frame + StringTable.InputPageSuffix())
            return;

        // For example, if the frame is the GetString106 section and the selection tag equals
        // KlCategory1, phase becomes GetString107 and the palette shows GetString107() plus
        // InputPageSuffix. An unrecognised tag keeps phase equal to frame, so nothing switches.
        var tag = ContextMenus.SelectionCategory(out _);
        string phase;
        if (tag == StringTable.GetString107() || tag == StringTable.KlCategory1()
            || tag == StringTable.KlCategory2())
            phase = StringTable.GetString107();
        else if (tag == StringTable.WorkCategory2() || tag == StringTable.WorkCategory3()
            || tag == StringTable.Text1033())
            phase = StringTable.GetString106();
        else if (tag == StringTable.EnCategory1() || tag == StringTable.EnCategory2()
            || tag == StringTable.EnCategory3() || tag == StringTable.EnCategory4())
            phase = StringTable.GetString108();
        else
            phase = frame;

        if (phase != frame)
        {
            try { Obvovio.Acad.SectionPalette.Show(phase + StringTable.InputPageSuffix()); }
            catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.ShowSelectionContext(), StringTable.PaletteHostSource()); }
        }
    }

    /// <summary>
    /// NoInlining keeps this body out of EnsurePanels, so it is compiled separately. A failure to
    /// load the AutoCAD types it uses is raised at the call, inside EnsurePanels' try.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void HookDocumentEvents()
    {
        var dm = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
        // Each newly activated document is watched, the views are reloaded, and the UCS monitor is
        // refreshed.
        dm.DocumentActivated += (_, _) =>
        {
            Watch(dm.MdiActiveDocument);
            ScheduleReload(StringTable.DocumentActivatedReason());
            UcsStatusMonitor.RefreshOnSelection();
        };

        // Destruction only schedules a reload; the Watched entry is removed earlier, in
        // BeginDocumentClose.
        dm.DocumentDestroyed += (_, _) =>
            ScheduleReload(StringTable.DocumentDestroyedReason());

        // The document already active when hooking happens gets no activation event, so it is
        // watched here directly.
        Watch(dm.MdiActiveDocument);
        UcsStatusMonitor.HookSystemVariables();
    }

    private static void Watch(Document? doc)
    {
        // Два раза одна и та же подписка дублирует обновления.
        if (doc == null || !Watched.Add(doc))
            return;

        // Selection changes defer SyncSelection under the GetString231 key unless the
        // SelectionTraceKey switch disables it.
        doc.ImpliedSelectionChanged += (_, _) =>
        {
            if (!TraceLog.IsDisabled(StringTable.SelectionTraceKey()))
                SelectionWatch.Defer(StringTable.GetString231(), SyncSelection);
        };

        // Reloads only while the palette is visible and the command name starts with
        // CommandPrefix, compared ordinally and so case-sensitively.
        doc.CommandEnded += (_, e) =>
        {
            if (Obvovio.Acad.SectionPalette.Visible
                && e.GlobalCommandName.StartsWith(StringTable.CommandPrefix(), StringComparison.Ordinal))
            {
                ScheduleReload(StringTable.CommandEndedReason() + e.GlobalCommandName);
            }
        };

        // This separate handler runs after every command, whether or not the palette is visible.
        doc.CommandEnded += (_, _) => UcsStatusMonitor.RefreshOnSelection();

        // Before each command, ResetStaleCount gets this document's database and the command name;
        // a failure is logged, not rethrown.
        doc.CommandWillStart += (_, e) =>
        {
            try { Commands.ResetStaleCount(doc.Database, e.GlobalCommandName); }
            catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.CommandLogContext(), StringTable.PaletteHostSource()); }
        };

        // Removing the closed document lets a later Document object be watched again.
        doc.BeginDocumentClose += (_, _) => Watched.Remove(doc);
    }
}
