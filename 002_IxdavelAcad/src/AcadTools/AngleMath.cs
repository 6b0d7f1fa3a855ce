/*
 * Finds the direction of the model-space curve nearest a point, turns it to face a sign's own
 * angle, and snaps rotation angles to quarter turns of that curve or of the view angle.
 * SnapAngleNearPole chains FindNearestCurveAngle into NormalizeAngle. SnapRotation is shared by
 * RotationJig, which calls it on every cursor sample and draws a rotated preview copy with a label
 * showing either the angle or the axis it stuck to.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using App.Text;
using Ixdavel.Acad;

namespace AcadTools;

internal static class AngleMath
{
    /// <summary>порог прилипания поворота к осям, градусы</summary>
    internal const double SnapDeg = 6;

    /// <summary>угол знака у ближайшей к опоре линии: направление линии, развёрнутое к own;
    /// без линии рядом — own</summary>
    internal static double SnapAngleNearPole(Database db, Transaction tr, Point3d p, ProjectSettings s, double own)
    {
        // The search radius is 0.6 of the pole diameter in drawing units; alsoKind is null, so
        // curves that carry any kind are skipped.
        double r = 0.6 * s.ToUnits(s.PoleDiameterM);
        if (FindNearestCurveAngle(db, tr, p, r, ObjectId.Null, null) is double h)
            return NormalizeAngle(h, own);
        return own;
    }

    /// <summary>направление линии, развёрнутое на π, если оно отходит от own больше чем на четверть оборота</summary>
    internal static double NormalizeAngle(double line, double own)
    {
        double m = DrawingMath.NormalizeAngle(line - own);
        if (m > System.Math.PI / 2 + 1e-9 && m <= 3 * System.Math.PI / 2 + 1e-9)
            line += System.Math.PI;
        return DrawingMath.NormalizeAngle(line);
    }

    /// <summary>ближайшая к точке кривая пространства модели в пределах field.</summary>
    /// <param name="alsoKind">вид объекта, чьи кривые тоже годятся; кривые других видов пропускаются</param>
    /// <returns>направление касательной в ближайшей точке, или null</returns>
    internal static double? FindNearestCurveAngle(Database db, Transaction tr, Point3d p3, double field, ObjectId self, string? alsoKind = null)
    {
        // best is both the running minimum distance and the margin of the extents prefilter, so
        // the filter tightens as closer curves are found.
        double best = field;
        double? bestAng = null;
        // The point is flattened to Z 0, and distances below are taken in XY only.
        var p2 = new Point3d(p3.X, p3.Y, 0);
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)!)
        {
            // The caller's own object and erased entries are never candidates.
            if (id == self || id.IsErased) continue;
            string an = id.ObjectClass.DxfName;
            // Only entities whose DXF class name matches one of four table strings are opened.
            if (an != StringTable.Bsb() && an != StringTable.aaj() && an != StringTable.Bsc() && an != StringTable.BsC()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Curve c) continue;
            try
            {
                // A cheap bounding-box rejection runs before the closest-point query; curves whose
                // extents throw are dropped by the catch below.
                var x = c.GeometricExtents;
                if (p2.X < x.MinPoint.X - best || p2.X > x.MaxPoint.X + best
                    || p2.Y < x.MinPoint.Y - best || p2.Y > x.MaxPoint.Y + best) continue;
                // Tagged curves pass only when their kind equals alsoKind; curves without a
                // dictionary or without a kind are accepted.
                if (!c.ExtensionDictionary.IsNull)
                {
                    string? k = NzStore.Kind(tr, c);
                    if (k != null && k != alsoKind) continue;
                }
                // Polylines are queried at their own elevation so the closest point lies in their
                // plane; other curves get Z 0.
                Point3d cp = c.GetClosestPointTo(new Point3d(p2.X, p2.Y, c is Polyline pl ? pl.Elevation : p2.Z), false);
                double d = new Point2d(cp.X, cp.Y).GetDistanceTo(new Point2d(p2.X, p2.Y));
                if (d > best) continue;
                Vector3d d1 = c.GetFirstDerivative(c.GetParameterAtPoint(cp));
                // A zero tangent gives no direction, so that curve is skipped.
                if (System.Math.Abs(d1.X) + System.Math.Abs(d1.Y) < 1e-12) continue;
                // Atan2 gives the tangent angle in (-π, π]. Its sense follows the curve's
                // direction, which callers may flip with NormalizeAngle.
                best = d; bestAng = System.Math.Atan2(d1.Y, d1.X);
            }
            catch { }
        }
        return bestAng;
    }

    /// <summary>прилипание угла к осям линии и вида (через четверть оборота) в пределах SnapDeg</summary>
    internal static double SnapRotation(double ang, double th, double? line, out string what)
    {
        // bestD starts at SnapDeg in radians, so only candidates closer than 6° can win, and each
        // win narrows the window for later candidates.
        double bestD = SnapDeg * System.Math.PI / 180, best = ang;
        string found = StringTable.GetString30();

        void SnapTo(double axis, string name)
        {
            for (int i = 0; i < 4; i++)
            {
                // IEEERemainder wraps the difference into [-π, π], so its absolute value is the
                // true angular distance. For ang 93° and th 0 the candidates are 0°, 90°, 180° and
                // 270°, and 90° wins at 3°.
                double cand = axis + i * System.Math.PI / 2, d = System.Math.Abs(System.Math.IEEERemainder(ang - cand, 2 * System.Math.PI));
                if (d < bestD) { bestD = d; best = cand; found = name; }
            }
        }

        if (line is double ln)
            SnapTo(ln, StringTable.bpv());
        // The line axes are tried first; the view axes replace them only when strictly closer.
        SnapTo(th, StringTable.bpj());
        what = found; return DrawingMath.NormalizeAngle(best);
    }

    /// <summary>jig поворота знака вокруг точки вставки с прилипанием к осям и подписью угла</summary>
    internal sealed class RotationJig : DrawJig
    {
        /// <summary>
        /// _preview is a separate copy, so dragging never changes the jigged reference; Angle
        /// starts at that reference's rotation.
        /// </summary>
        readonly BlockReference _preview;
        readonly Point3d _at;
        readonly double _th;
        readonly double _h;
        readonly double? _line;

        public double Angle { get; private set; }

        public string What { get; private set; } = StringTable.GetString30();

        public RotationJig(BlockReference br, double th, double? line, double h)
        {
            _at = br.Position;
            _th = th;
            _line = line;
            _h = h;
            Angle = br.Rotation;
            _preview = new BlockReference(br.Position, br.BlockTableRecord)
            {
                ScaleFactors = br.ScaleFactors,
                Rotation = br.Rotation,
                Normal = br.Normal,
            };
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var o = new JigPromptPointOptions(StringTable.Dwc())
            {
                BasePoint = _at,
                UseBasePoint = true,
                Cursor = CursorType.RubberBand,
            };
            PromptPointResult r = prompts.AcquirePoint(o);
            if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            Vector3d v = r.Value - _at;
            // With the cursor on the insertion point there is no direction, so the previous angle
            // is kept.
            if (v.Length < 1e-9) return SamplerStatus.NoChange;
            double a = SnapRotation(System.Math.Atan2(v.Y, v.X), _th, _line, out string what);
            // An unchanged angle and snap name return NoChange and spare a redraw.
            if (System.Math.Abs(a - Angle) < 1e-9 && what == What) return SamplerStatus.NoChange;
            Angle = a;
            What = what;
            _preview.Rotation = a;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw)
        {
            draw.Geometry.Draw(_preview);
            // Label degrees are measured from the view angle _th, not from world X.
            double deg = DrawingMath.NormalizeAngle(Angle - _th) * 180 / System.Math.PI;
            // When What is empty the label is the formatted degrees plus a suffix; otherwise it is
            // the snap name.
            string label = What.Length <= 0
                ? deg.ToString(StringTable.GetString342()) + StringTable.DwD()
                : What;
            Vector3d dir = DrawingMath.RotateOffset(1, 0, _th);
            // The label sits 2h right and 2h up from the insertion point in view axes, runs along
            // the view direction and has height _h.
            draw.Geometry.Text(_at + DrawingMath.RotateOffset(2 * _h, 2 * _h, _th), Vector3d.ZAxis, dir, _h, 1, 0, label);
            return true;
        }
    }
}
