// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.ApplicationServices.Application): not
// AutoCAD. The same application as ApplicationServices.Core.Application, under its other name.
using System;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static event EventHandler Idle
        {
            add { Core.Application.Idle += value; }
            remove { Core.Application.Idle -= value; }
        }

        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);

        /// <summary>Raised on a double click in the drawing: never here, as nothing is clicked.</summary>
        public static event BeginDoubleClickEventHandler BeginDoubleClick { add { } remove { } }

        /// <summary>Adds a right-click menu for objects of a class; menus never pop up here.</summary>
        public static void AddObjectContextMenuExtension(RXClass runtimeClass, Autodesk.AutoCAD.Windows.ContextMenuExtension extension) { }

        /// <summary>Adds a right-click menu for the drawing; menus never pop up here.</summary>
        public static void AddDefaultContextMenuExtension(Autodesk.AutoCAD.Windows.ContextMenuExtension extension) { }
    }

    public delegate void BeginDoubleClickEventHandler(object sender, BeginDoubleClickEventArgs e);

    public class BeginDoubleClickEventArgs : EventArgs
    {
        internal BeginDoubleClickEventArgs() { }
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        internal SystemVariableChangedEventArgs(string name) { Name = name; }
        public string Name { get; }
    }
}
