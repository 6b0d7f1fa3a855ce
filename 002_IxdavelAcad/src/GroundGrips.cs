/*
 * Changes grip editing for open polylines on the ground-device layer. IsApplicable filters by
 * layer. GetGripPoints also requires the ground-line kind in the extension dictionary, drops the
 * grip on vertex 0 and adds one extra grip past the last vertex. Dragging that grip, or calling
 * SetGripAngle, rotates every vertex from index 2 onward about vertex 1. The new angle is snapped
 * by AngleMath.SnapRotation. Start must run once so the overrule is registered.
 */
using App.Text;
using System;
using System.Linq;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad
{
    public sealed class GroundGrips : HeldGripsOverrule
    {
        static GroundGrips _instance;

        /// <summary>
        /// Registers only once. A failure is logged and _instance is reset so a later call can try
        /// again.
        /// </summary>
        public static void Start()
        {
            if (_instance != null) return;
            try
            {
                _instance = new GroundGrips();
                Overrule.AddOverrule(RXObject.GetClass(typeof(Polyline)), _instance, false);
                // SetCustomFilter makes AutoCAD consult IsApplicable before it applies this
                // overrule.
                _instance.SetCustomFilter();
                Overrule.Overruling = true;
            }
            catch (System.Exception ex) { ErrorLog.Note(ex); _instance = null; }
        }

        public override bool IsApplicable(RXObject overruledSubject)
        {
            try
            {
                return overruledSubject is Polyline p && !p.Closed
                    && string.Equals(p.Layer, GroundDevice.Layer, StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }

        /// <summary>
        /// Needs a database-resident polyline with an extension dictionary. Any exception,
        /// including a failed read, yields false.
        /// </summary>
        internal static bool IsGroundPolyline(Polyline pl)
        {
            try
            {
                if (pl.Database == null || pl.ExtensionDictionary.IsNull) return false;
                using var tr = pl.Database.TransactionManager.StartOpenCloseTransaction();
                bool ok = NzStore.Kind(tr, pl) == StringTable.GroundLineKind();
                tr.Commit();
                return ok;
            }
            catch { return false; }
        }

        internal sealed class GripState
        {
            /// <summary>
            /// GripPoint is where the extra grip sits. Center is vertex 1, the pivot.
            /// </summary>
            public Point3d GripPoint, Center;
            public double Angle;
            /// <summary>
            /// Angle of the nearest linked curve near vertex 0, or null when none is found; passed
            /// to the snapping step.
            /// </summary>
            public double? Line;
        }

        /// <summary>
        /// Carrying the state on its own GripData type lets MoveGripPointsAt tell this grip apart
        /// from the base grips.
        /// </summary>
        private sealed class PoleGripData : GripData { public GripState State = new(); }

        internal static GripState BuildGripState(Polyline b)
        {
            // Needs at least three vertices and a non-zero span from vertex 1 to the last vertex;
            // otherwise null.
            if (b.NumberOfVertices < 3) return null;
            var db = b.Database;
            var fixEnd = b.GetPoint2dAt(1);
            var openEnd = b.GetPoint2dAt(b.NumberOfVertices - 1);
            var dir = openEnd - fixEnd;
            if (dir.Length < 1e-9) return null;
            double? line;
            double gap;
            Point2d mark;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                var prj = ProjectSettings.Load(db);
                // Gap is the larger of one metre in drawing units and 1.2 times the pole block
                // scale.
                gap = Math.Max(prj.ToUnits(1.0), Drawing.PoleBlockScale(prj) * 1.2);
                var link = NzStore.ReadLink(tr, b);
                line = AngleMath.FindNearestCurveAngle(db, tr, b.GetPoint3dAt(0),
                    3.0 * prj.ToUnits(prj.PoleDiameterM), link, null);
                tr.Commit();
            }
            // With vertex 1 at (0,0), the last vertex at (10,0) and a gap of 2, the grip lands at
            // (12,0).
            mark = openEnd + dir.GetNormal() * gap;
            return new GripState { GripPoint = new Point3d(mark.X, mark.Y, b.Elevation),
                Center = new Point3d(fixEnd.X, fixEnd.Y, b.Elevation), Angle = DrawingMath.GetViewAngle(db), Line = line };
        }

        public override void GetGripPoints(Entity entity, GripDataCollection grips,
            double curViewUnitSize, int gripSize, Vector3d curViewDir, GetGripPointsFlags bitFlags)
        {
            base.GetGripPoints(entity, grips, curViewUnitSize, gripSize, curViewDir, bitFlags);
            try
            {
                if (!(entity is Polyline pl) || pl.NumberOfVertices < 2 || !IsGroundPolyline(pl)) return;
                var first = pl.GetPoint3dAt(0);
                // Iterates backwards so removing a grip does not shift indices not yet visited.
                for (int i = grips.Count - 1; i >= 0; i--)
                    if (grips[i].GripPoint.DistanceTo(first) < 1e-9) grips.Remove(grips[i]);
                // When Busy is true the vertex-0 grip is still removed, but no pole grip is added.
                if (Busy(entity)) return;
                var mark = BuildGripState(pl);
                if (mark != null) { grips.Add(new PoleGripData { GripPoint = mark.GripPoint, State = mark }); Held(entity); }
            }
            catch { }
        }

        public override void MoveGripPointsAt(Entity entity, GripDataCollection grips,
            Vector3d offset, MoveGripPointsFlags bitFlags)
        {
            // If the pole grip is among the moved grips, only the rotation runs and the other
            // grips are not passed to the base.
            var hold = grips.OfType<PoleGripData>().FirstOrDefault();
            if (!(hold == null) && entity is Polyline b)
            {
                try { RotateToGrip(b, hold.State, offset); } catch { }
                return;
            }
            base.MoveGripPointsAt(entity, grips, offset, bitFlags);
        }

        internal static void RotateToGrip(Polyline b, GripState h, Vector3d move)
        {
            if (b.NumberOfVertices < 3) return;
            var drag = h.GripPoint + move - h.Center;
            if (drag.Length < 1e-9) return;
            var fix = b.GetPoint2dAt(1);
            var far = b.GetPoint2dAt(b.NumberOfVertices - 1);
            // Current direction from vertex 1 to the last vertex, in radians.
            var meanDip = Math.Atan2(far.Y - fix.Y, far.X - fix.X);

            // With a current direction of 0 and a drag to (0,5) from the centre, an unsnapped
            // target gives a turn of π/2, so a last vertex at (10,0) moves to (0,10).
            var turn = AngleMath.SnapRotation(Math.Atan2(drag.Y, drag.X), h.Angle, h.Line, out _) - meanDip;
            // A turn that is a whole multiple of 2π leaves the polyline untouched and never opens
            // it for write.
            if (Math.Abs(Math.IEEERemainder(turn, 2 * Math.PI)) < 1e-12) return;
            if (!b.IsWriteEnabled) b.UpgradeOpen();
            var rotate = Matrix2d.Rotation(turn, fix);
            // Vertices 0 and 1 keep their places.
            for (int i = 2; i < b.NumberOfVertices; i++)
                b.SetPointAt(i, b.GetPoint2dAt(i).TransformBy(rotate));
        }

        internal static (int Held, double Angle) SetGripAngle(Polyline pl, double angle)
        {
            var h = BuildGripState(pl);
            if (h == null) return (0, double.NaN);
            var dist = (h.GripPoint - h.Center).Length;
            // The offset places the grip at the requested angle on a circle of its current radius
            // around the pivot.
            RotateToGrip(pl, h, h.Center + new Vector3d(Math.Cos(angle), Math.Sin(angle), 0) * dist - h.GripPoint);
            var fix = pl.GetPoint2dAt(1);
            var far = pl.GetPoint2dAt(pl.NumberOfVertices - 1);
            // Returns the direction after snapping, which can differ from the request. It returns
            // (0, NaN) when no grip state can be built.
            return (1, Math.Atan2(far.Y - fix.Y, far.X - fix.X));
        }
    }
}
