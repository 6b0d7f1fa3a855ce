// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Internal, Autodesk.AutoCAD.PlottingServices,
// Autodesk.Windows): not AutoCAD. There is no drawing view to focus; the two other namespaces are
// named by the plug-in's using directives only.
namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        public static void SetFocusToDwgView() { }
    }
}

namespace Autodesk.AutoCAD.PlottingServices
{
    /// <summary>Keeps the namespace, which the plug-in names in using directives and calls nothing from.</summary>
    internal static class NamespaceMarker { }
}

namespace Autodesk.Windows
{
    /// <summary>Keeps the namespace, which the plug-in names in a using directive and calls nothing from.</summary>
    internal static class NamespaceMarker { }
}
