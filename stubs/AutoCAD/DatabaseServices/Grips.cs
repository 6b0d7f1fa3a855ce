// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    [Flags] public enum GetGripPointsFlags { GripPointsOnly = 1, CyclableGripsOnly = 2, DynamicDimMode = 4 }
    [Flags] public enum MoveGripPointsFlags { Osnapped = 1, Polar = 2, Otrack = 4, Zdir = 8, Keyboard = 16, DragDropped = 32 }
    public enum GripStatus { GripsDone = 0, GripsToBeDeleted = 1, DimDataToBeDeleted = 2, GripStart = 3, GripEnd = 4, GripAbort = 5 }

    /// <summary>A grip: a point the user can drag. Index is the entity's own grip number (-1 for grips an overrule added).</summary>
    public class GripData : RXObject
    {
        public Point3d GripPoint { get; set; }
        public IntPtr AppData { get; set; }
        public int SubEntityMarker { get; set; }
        internal int Index = -1;
    }

    public class GripDataCollection : List<GripData>, IDisposable
    {
        public void Dispose() { }
    }

    public enum SubentityType { Null = 0, Face = 1, Edge = 2, Vertex = 3 }

    public struct SubentityId
    {
        public SubentityId(SubentityType type, IntPtr index) { Type = type; IndexPtr = index; }
        public SubentityType Type { get; }
        public IntPtr IndexPtr { get; }
    }

    /// <summary>The path to a (nested) entity: outermost first.</summary>
    public struct FullSubentityPath
    {
        readonly ObjectId[] ids;
        public FullSubentityPath(ObjectId[] objectIds, SubentityId subentId) { ids = objectIds; SubentId = subentId; }
        public ObjectId[] GetObjectIds() => ids ?? Array.Empty<ObjectId>();
        public SubentityId SubentId { get; }
    }

    /// <summary>Overrules registered per runtime class; the entity's grip functions ask them while Overruling is on.</summary>
    public abstract class Overrule : RXObject
    {
        internal static readonly List<(RXClass cls, Overrule rule)> Registered = new();
        public static bool Overruling { get; set; }
        public static void AddOverrule(RXClass targetClass, Overrule overrule, bool addAtLast)
        {
            if (addAtLast) Registered.Add((targetClass, overrule)); else Registered.Insert(0, (targetClass, overrule));
        }
        public virtual bool IsApplicable(RXObject overruledSubject) => true;
        /// <summary>
        /// Does nothing here, and For calls IsApplicable on every matching overrule; in AutoCAD,
        /// IsApplicable is only asked once SetCustomFilter has been called.
        /// </summary>
        public void SetCustomFilter() { }

        /// <summary>The overrule of type T that applies to the entity, after the given one (the next in the chain).</summary>
        internal static T For<T>(Entity e, Overrule after) where T : Overrule
        {
            if (!Overruling) return null;
            bool passed = after == null;
            var cls = RXClass.GetClass(e.GetType());
            foreach (var (c, r) in Registered.ToList())
            {
                if (!passed) { passed = r == after; continue; }
                if (r is T t && cls.IsDerivedFrom(c) && r.IsApplicable(e)) return t;
            }
            return null;
        }
    }

    public abstract class GripOverrule : Overrule
    {
        public virtual void GetGripPoints(Entity entity, GripDataCollection grips, double curViewUnitSize, int gripSize, Vector3d curViewDir, GetGripPointsFlags bitFlags)
        {
            var next = For<GripOverrule>(entity, this);
            if (next != null) next.GetGripPoints(entity, grips, curViewUnitSize, gripSize, curViewDir, bitFlags);
            else entity.OwnGripPoints(grips);
        }
        public virtual void MoveGripPointsAt(Entity entity, GripDataCollection grips, Vector3d offset, MoveGripPointsFlags bitFlags)
        {
            var next = For<GripOverrule>(entity, this);
            if (next != null) next.MoveGripPointsAt(entity, grips, offset, bitFlags);
            else entity.OwnMoveGripPoints(grips, offset);
        }
        public virtual void OnGripStatusChanged(Entity entity, GripStatus status)
        {
            For<GripOverrule>(entity, this)?.OnGripStatusChanged(entity, status);
        }
    }

    public abstract class TransformOverrule : Overrule
    {
        /// <summary>
        /// Goes straight to the entity, so later TransformOverrules in the chain are skipped; in
        /// AutoCAD, the base method hands on to the next overrule first.
        /// </summary>
        public virtual void TransformBy(Entity entity, Matrix3d transform) => entity.TransformBy(transform);
        public virtual void Explode(Entity entity, DBObjectCollection entitySet) => entity.Explode(entitySet);
    }

    public partial class Entity
    {
        public void GetGripPoints(GripDataCollection grips, double curViewUnitSize, int gripSize, Vector3d curViewDir, GetGripPointsFlags bitFlags)
        {
            var rule = Overrule.For<GripOverrule>(this, null);
            if (rule != null) rule.GetGripPoints(this, grips, curViewUnitSize, gripSize, curViewDir, bitFlags);
            else OwnGripPoints(grips);
        }
        public void MoveGripPointsAt(GripDataCollection grips, Vector3d offset, MoveGripPointsFlags bitFlags)
        {
            var rule = Overrule.For<GripOverrule>(this, null);
            if (rule != null) rule.MoveGripPointsAt(this, grips, offset, bitFlags);
            else OwnMoveGripPoints(grips, offset);
        }
        public void SetGripStatus(GripStatus status) => Overrule.For<GripOverrule>(this, null)?.OnGripStatusChanged(this, status);

        internal void OwnGripPoints(GripDataCollection grips)
        {
            var pts = GripPoints();
            for (int i = 0; i < pts.Count; i++) grips.Add(new GripData { GripPoint = pts[i], Index = i });
        }
        internal void OwnMoveGripPoints(GripDataCollection grips, Vector3d offset)
        {
            foreach (var g in grips) if (g.Index >= 0) MoveGrip(g.Index, offset);
        }

        /// <summary>The entity's own grips: vertices and ends for curves, the insertion point for the rest.</summary>
        internal virtual IList<Point3d> GripPoints() => this switch
        {
            Polyline p => Enumerable.Range(0, p.NumberOfVertices).Select(p.GetPoint3dAt).ToList(),
            Line l => new[] { l.StartPoint, l.EndPoint },
            Circle c => new[] { c.Center },
            Arc a => new[] { a.StartPoint, a.EndPoint, a.Center },
            BlockReference b => new[] { b.Position },
            DBText t => new[] { t.Position },
            MText m => new[] { m.Location },
            DBPoint d => new[] { d.Position },
            _ => Bounds is Extents3d x ? new[] { x.MinPoint } : Array.Empty<Point3d>(),
        };
        /// <summary>
        /// Grips here are fewer than AutoCAD's: a circle has no quadrant grips and a line has no
        /// midpoint grip. Any entity except a polyline or line moves whole on its first grip and
        /// ignores the others, so dragging an arc's start grip moves the arc instead of stretching
        /// it.
        /// </summary>
        internal virtual void MoveGrip(int index, Vector3d offset)
        {
            switch (this)
            {
                case Polyline p: var v = p.GetPoint2dAt(index); p.SetPointAt(index, new Point2d(v.X + offset.X, v.Y + offset.Y)); break;
                case Line l: if (index == 0) l.StartPoint += offset; else l.EndPoint += offset; break;
                default: if (index == 0) TransformBy(Matrix3d.Displacement(offset)); break;
            }
        }
    }
}
