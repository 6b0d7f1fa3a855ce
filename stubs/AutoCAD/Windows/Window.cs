// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Windows): not AutoCAD. The main window,
// palettes and context menus exist only as values; nothing is shown and no menu pops up.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>AutoCAD's main window: a fixed 1600 x 900 frame at the screen's origin, with no real handle.</summary>
    public class Window
    {
        internal Window() { }
        public IntPtr Handle => IntPtr.Zero;
        public System.Windows.Point DeviceIndependentLocation => new System.Windows.Point(0, 0);
        public System.Windows.Size DeviceIndependentSize => new System.Windows.Size(1600, 900);
    }

    /// <summary>A palette set: never shown here.</summary>
    public class PaletteSet
    {
        public PaletteSet(string name, Guid toolId) { }
        public bool Visible { get; set; }
        public bool RolledUp { get; set; }

        /// <summary>Adds a WPF page; it is not shown.</summary>
        public void AddVisual(string name, System.Windows.Media.Visual control) { }
    }

    /// <summary>A context menu added to AutoCAD's right-click menus; it never pops up here.</summary>
    public class ContextMenuExtension
    {
        public string Title { get; set; }
        public event EventHandler Popup { add { } remove { } }
        public List<MenuItem> MenuItems { get; } = new List<MenuItem>();
    }

    public class MenuItem
    {
        public MenuItem(string text) { }
        public MenuItem(string text, System.Drawing.Icon icon) { }
        public event EventHandler Click { add { } remove { } }
    }
}
