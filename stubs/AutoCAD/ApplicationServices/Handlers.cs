// Stand-in for AutoCAD's managed API: not AutoCAD. How the stand-in raises the events of the
// application and its documents: each handler on its own, so that one that throws is reported
// and the others, and the host's script, go on.
using System;

namespace Autodesk.AutoCAD.ApplicationServices
{
    internal static class Handlers
    {
        /// <summary>
        /// Calls each handler of an event in turn; one that throws is reported in one line, as the
        /// host reports a command that throws, and the next one is called.
        /// </summary>
        internal static void Raise<T>(T handlers, string eventName, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (T handler in handlers.GetInvocationList())
            {
                try { call(handler); }
                catch (Exception ex)
                {
                    Console.WriteLine("\n*Handler " + handler.Method.DeclaringType?.FullName + "." + handler.Method.Name + " of " + eventName
                        + " failed: " + ex.GetType().Name + ": " + ex.Message.Trim() + "*");
                }
            }
        }
    }
}
