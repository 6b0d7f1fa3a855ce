// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices.Filters): not AutoCAD, only what the plug-in calls.
namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    /// <summary>Clip boundary of a block reference; the plug-in only imports the namespace.</summary>
    public class SpatialFilter : DBObject { }
}
