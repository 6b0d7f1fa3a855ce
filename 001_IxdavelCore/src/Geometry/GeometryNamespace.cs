namespace Ixdavel.Core.Geometry
{
    /// <summary>
    /// The planar geometry namespace that core and plug-in files import. Its points and helpers
    /// live beside their users (Placement.Pt, Kl.RouteGeometry); this declaration makes the
    /// namespace exist in the built library so those imports resolve.
    /// </summary>
    internal static class GeometryNamespace
    {
    }
}
