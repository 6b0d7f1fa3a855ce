// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.ApplicationServices.Application): not
// AutoCAD. The same application as ApplicationServices.Core.Application, under its other name.
using System;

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
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        internal SystemVariableChangedEventArgs(string name) { Name = name; }
        public string Name { get; }
    }
}
