// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.GraphicsInterface): not AutoCAD, only what the plug-in calls.
// Nothing is drawn on a screen here: the primitives accept their input and draw nothing.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>Anything that can be drawn: base of the database objects.</summary>
    public abstract class Drawable : Autodesk.AutoCAD.Runtime.RXObject
    {
    }

    public enum TransientDrawingMode
    {
        DirectShortTerm = 0,
        Main = 1,
        Highlight = 2,
        DirectTopmost = 3,
        Contrast = 4,
    }

    /// <summary>Keeps the temporary graphics shown over the drawing (here only the list of them).</summary>
    public sealed class TransientManager
    {
        private readonly List<Drawable> shown = new List<Drawable>();
        private TransientManager() { }
        public static TransientManager CurrentTransientManager { get; } = new TransientManager();

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (drawable == null) return false;
            shown.Add(drawable);
            return true;
        }
        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => shown.Remove(drawable);
    }

    /// <summary>What a jig or drawable draws with; the host's drag creates one.</summary>
    public class WorldDraw
    {
        internal WorldDraw() { }
        public WorldGeometry Geometry { get; } = new WorldGeometry();
        public SubEntityTraits SubEntityTraits { get; } = new SubEntityTraits();
    }

    /// <summary>Drawing primitives. Each returns false ("go on"), as AutoCAD's do when the regeneration is not aborted.</summary>
    public class WorldGeometry
    {
        internal WorldGeometry() { }
        public bool Draw(Drawable value) => false;
        public bool WorldLine(Point3d startPoint, Point3d endPoint) => false;
        public bool Circle(Point3d center, double radius, Vector3d normal) => false;
        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker) => false;
        public bool Text(Point3d position, Vector3d normal, Vector3d direction, double height, double width, double oblique, string message) => false;
    }

    /// <summary>Properties of what is drawn next.</summary>
    public class SubEntityTraits
    {
        internal SubEntityTraits() { }
        public short Color { get; set; } = 256;
    }
}
