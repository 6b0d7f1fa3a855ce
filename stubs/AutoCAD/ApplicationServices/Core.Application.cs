// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.ApplicationServices.Core.Application):
// not AutoCAD. One process-wide application with its documents, system variables and idle event;
// windows are not shown.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "VIEWTWIST", 0.0 },
            { "PICKFIRST", (short)1 },
            { "CMDECHO", (short)1 },
            { "OSMODE", (short)0 },
            { "INSUNITS", (short)4 },
            { "LUNITS", (short)2 },
            { "LUPREC", (short)4 },
            { "DIMSCALE", 1.0 },
            { "LTSCALE", 1.0 },
            { "CLAYER", "0" },
            { "USERS1", "" }, { "USERS2", "" }, { "USERS3", "" }, { "USERS4", "" }, { "USERS5", "" },
            { "USERI1", (short)0 }, { "USERI2", (short)0 }, { "USERI3", (short)0 }, { "USERI4", (short)0 }, { "USERI5", (short)0 },
            { "USERR1", 0.0 }, { "USERR2", 0.0 }, { "USERR3", 0.0 }, { "USERR4", 0.0 }, { "USERR5", 0.0 },
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>The version of the AutoCAD this stand-in answers for.</summary>
        public static Version Version { get; } = new Version(25, 0);

        public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new Autodesk.AutoCAD.Windows.Window();

        /// <summary>Raised by the host when it has nothing to do (after each command); a handler that throws is reported.</summary>
        public static event EventHandler Idle;

        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        /// <summary>The value of a system variable, or null for one this stand-in does not know.</summary>
        public static object GetSystemVariable(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (string.Equals(name, "DWGNAME", StringComparison.OrdinalIgnoreCase))
                return System.IO.Path.GetFileName(DocumentManager.MdiActiveDocument?.Name ?? "Drawing1.dwg");
            if (string.Equals(name, "DWGPREFIX", StringComparison.OrdinalIgnoreCase))
            {
                string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(DocumentManager.MdiActiveDocument?.Name ?? "Drawing1.dwg"));
                return dir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? dir : dir + System.IO.Path.DirectorySeparatorChar;
            }
            return SystemVariables.TryGetValue(name, out object value) ? value : null;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            SystemVariables[name] = value;
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name));
        }

        /// <summary>A modal WPF window is not shown: it counts as closed without a result.</summary>
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition)
        {
            Console.WriteLine("[window not shown: " + window?.GetType().Name + "]");
            return null;
        }

        /// <summary>A modeless WPF window is not shown.</summary>
        public static void ShowModelessWindow(System.Windows.Window window)
        {
            Console.WriteLine("[window not shown: " + window?.GetType().Name + "]");
        }

        internal static void RaiseIdle()
        {
            Handlers.Raise(Idle, nameof(Idle), h => h(null, EventArgs.Empty));
        }
    }
}
