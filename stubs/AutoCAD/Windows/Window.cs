// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Windows): not AutoCAD. The main window
// and palettes exist only as values; nothing is shown.
using System;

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
        public bool Visible { get; set; }
        public bool RolledUp { get; set; }
    }
}
