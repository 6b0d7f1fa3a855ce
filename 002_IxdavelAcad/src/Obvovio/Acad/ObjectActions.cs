using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Obvovio.Acad;

/// <summary>
/// The objects' menus: each owner says what kind the selected object is and lists its actions by
/// kind; the object's right-click menu shows the actions of its kind, group by group, the drawing's
/// menu with nothing selected shows the section's start actions, and a double click opens the
/// object by its kind's open action.
/// </summary>
public static class ObjectActions
{
    sealed class Entry
    {
        public string Owner;
        public string[] Kinds;
        public int Group;
        public string Text;
        public string Command;
        public Func<bool> Show;
        public Action Open;
        public bool Main;
        public System.Drawing.Icon Icon;
    }

    static readonly Dictionary<string, Func<string>> KindOf = new(StringComparer.Ordinal);
    static readonly List<Entry> Entries = new();
    static readonly Dictionary<string, (string Text, string Command)[]> Starts = new(StringComparer.Ordinal);
    static ContextMenuExtension _objectMenu, _defaultMenu;

    /// <summary>Sets how an owner tells the selected object's kind (null or empty: not its object).</summary>
    public static void SetKind(string owner, Func<string> kind)
    {
        KindOf[owner] = kind;
        Hook();
    }

    /// <summary>Adds an action for objects of the kinds; <paramref name="show"/> null means always
    /// shown, <paramref name="open"/> is run on a double click.</summary>
    public static void Add(string owner, string[] kinds, int group, string text, string command,
        Func<bool> show, Action open, bool main, System.Drawing.Icon icon)
    {
        Entries.Add(new Entry { Owner = owner, Kinds = kinds ?? Array.Empty<string>(), Group = group, Text = text,
            Command = command, Show = show, Open = open, Main = main, Icon = icon });
        Hook();
    }

    /// <summary>Sets a section's start actions: caption and command.</summary>
    public static void SetStart(string section, (string Text, string Command)[] actions)
    {
        Starts[section] = actions ?? Array.Empty<(string, string)>();
        Hook();
    }

    /// <summary>The actions for the selected object: main ones first, then group by group in the
    /// order added; hidden ones left out.</summary>
    internal static List<(string Text, string Command, System.Drawing.Icon Icon)> ForSelection()
    {
        var res = new List<(string, string, System.Drawing.Icon)>();
        foreach (var (owner, kindOf) in KindOf.ToList())
        {
            var kind = kindOf?.Invoke();
            if (string.IsNullOrEmpty(kind)) continue;
            res.AddRange(Entries.Where(e => e.Owner == owner && e.Kinds.Contains(kind) && (e.Show?.Invoke() ?? true))
                .OrderByDescending(e => e.Main).ThenBy(e => e.Group)
                .Select(e => (e.Text, e.Command, e.Icon)));
        }
        return res;
    }

    static void Hook()
    {
        if (_objectMenu != null) return;
        _objectMenu = new ContextMenuExtension { Title = "OBVOVIO" };
        _objectMenu.Popup += (_, _) => Fill(_objectMenu, ForSelection());
        Autodesk.AutoCAD.ApplicationServices.Application.AddObjectContextMenuExtension(RXObject.GetClass(typeof(Entity)), _objectMenu);
        _defaultMenu = new ContextMenuExtension { Title = "OBVOVIO" };
        _defaultMenu.Popup += (_, _) =>
            Fill(_defaultMenu, Starts.TryGetValue(Obvovio.Core.Support.Sections.Current ?? "", out var s)
                ? s.Select(a => (a.Text, a.Command, (System.Drawing.Icon)null)).ToList()
                : new List<(string, string, System.Drawing.Icon)>());
        Autodesk.AutoCAD.ApplicationServices.Application.AddDefaultContextMenuExtension(_defaultMenu);
        Autodesk.AutoCAD.ApplicationServices.Application.BeginDoubleClick += (_, _) =>
        {
            foreach (var (owner, kindOf) in KindOf.ToList())
            {
                var kind = kindOf?.Invoke();
                var e = string.IsNullOrEmpty(kind) ? null
                    : Entries.FirstOrDefault(x => x.Owner == owner && x.Open != null && x.Kinds.Contains(kind));
                if (e != null) { e.Open(); return; }
            }
        };
    }

    static void Fill(ContextMenuExtension menu, List<(string Text, string Command, System.Drawing.Icon Icon)> items)
    {
        menu.MenuItems.Clear();
        foreach (var (text, command, icon) in items)
        {
            var item = icon != null ? new MenuItem(text, icon) : new MenuItem(text);
            var c = command;
            item.Click += (_, _) =>
                Application.DocumentManager.MdiActiveDocument?.SendStringToExecute(c + " ", true, false, false);
            menu.MenuItems.Add(item);
        }
    }
}
