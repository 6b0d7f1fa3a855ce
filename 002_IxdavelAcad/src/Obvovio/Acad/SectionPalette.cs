using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using Obvovio.Core.Support;
using Obvovio.Ui;

namespace Obvovio.Acad;

/// <summary>
/// The framework's palette: one palette set holding the section frame with its pages; made on
/// first showing.
/// </summary>
public static class SectionPalette
{
    static PaletteSet _set;
    static readonly Guid Id = new("6b1e52c4-5f0b-4c3e-9a53-0d4f3f1a7c21");

    /// <summary>Whether the palette is on the screen.</summary>
    public static bool Visible => _set != null && _set.Visible;

    static PaletteSet Set()
    {
        if (_set != null) return _set;
        _set = new PaletteSet("OBVOVIO", Id);
        // The palette views ask for the set by this slot to know whether they are on the screen.
        AppDomain.CurrentDomain.SetData("PaletteSetName", _set);
        _set.AddVisual("OBVOVIO", new PaletteFrame(Choose));
        return _set;
    }

    /// <summary>The frame's section button: one of the registered sections, by its title, is
    /// switched to.</summary>
    static void Choose()
    {
        var ids = Sections.Ids.ToList();
        if (ids.Count == 0) return;
        var pick = ModalHost.Choice(App.Text.StringTable.GetString120(), "", ids.Select(Sections.Title).ToArray());
        if (pick is int i && i >= 0 && i < ids.Count) Sections.Switch(ids[i]);
    }

    /// <summary>Shows the palette, on the page given; null keeps the page it is on.</summary>
    public static void Show(string page)
    {
        var set = Set();
        if (!string.IsNullOrEmpty(page)) PalettePages.Select(page);
        set.Visible = true;
    }

    /// <summary>Hides the palette when shown, shows it when hidden.</summary>
    public static void Toggle()
    {
        var set = Set();
        set.Visible = !set.Visible;
    }
}

/// <summary>
/// The section's fixed services on the palette: its settings, library and reference pages, and
/// the drawing action, each a service of the section.
/// </summary>
public static class ObvovioPanel
{
    /// <summary>Adds the section's settings action and the services opening its library and
    /// reference pages.</summary>
    public static void Register(string section, Action settings, string libraryPage, string referencePage)
    {
        PalettePages.AddService(section + ".settings", section, "", "Параметры", "", 10, settings);
        if (!string.IsNullOrEmpty(libraryPage))
            PalettePages.AddService(section + ".library", section, "", PalettePages.Caption(libraryPage), "", 20,
                () => SectionPalette.Show(libraryPage));
        if (!string.IsNullOrEmpty(referencePage))
            PalettePages.AddService(section + ".reference", section, "", PalettePages.Caption(referencePage), "", 30,
                () => SectionPalette.Show(referencePage));
    }

    /// <summary>Adds the section's drawing action; <paramref name="isOn"/>, when given, shows its state.</summary>
    public static void RegisterDrawing(string section, Action drawing, Func<bool> isOn)
        => PalettePages.AddService(section + ".drawing", section, "", "Чертёж", "", 40, drawing, isOn);
}
