/*
 * Previews the placement of a mast. It snaps the cursor to the nearest line within a small radius
 * and draws the mast with lamp arms or top ticks, plus a label giving the distances to the
 * neighbouring poles on that line. Sampler takes each cursor point and calls Recompute, which sets
 * Target, LineId, Rotation, the hit line and the station; WorldDraw draws only from those values.
 * After the drag, the caller reads Target, LineId and Rotation. LineId stays null when the point
 * is not near any line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Ixdavel.Acad;

public sealed class PlaceEnPoleJig : DrawJig
{
    public sealed class LineView
    {
        public ObjectId Id;
        public Polyline Curve = null!;
        public string Name = "";
        /// <summary>
        /// These are stations along Curve, in drawing units. The label takes the last smaller entry
        /// and the first larger one, so the list is expected in ascending order.
        /// </summary>
        public List<double> PoleStations = new();
    }

    private readonly List<LineView> _lines;
    private readonly string _mark;
    private readonly int _lamps;
    private readonly bool _top;
    private readonly double _mpu;
    private readonly double _radius;
    private readonly double _textHeight;
    private readonly double _snap;
    private Point3d _cursor;
    private LineView? _hit;
    private double _station;

    public Point3d Target { get; private set; }
    public ObjectId LineId { get; private set; }
    public double Rotation { get; private set; }

    public PlaceEnPoleJig(List<LineView> lines, string mark, int lamps, bool top, ProjectSettings s)
    {
        _lines = lines; _mark = mark; _lamps = lamps; _top = top;
        // A null MetersPerUnit makes the label treat one drawing unit as one meter.
        _mpu = s.MetersPerUnit ?? 1.0;
        _radius = s.ToUnits(s.PoleDiameterM) / 2.0;
        _textHeight = s.ToUnits(s.TextHeightM);
        // Прилипание к линии: в пределах полутора диаметров мачты от оси.
        _snap = s.ToUnits(1.5 * s.PoleDiameterM);
    }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var o = new JigPromptPointOptions($"\nМачта {_mark} — на линию или в сторону (* на уровне чертежа): ");
        o.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted;
        var r = prompts.AcquirePoint(o);
        if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;
        // On the first sample Target is still the default origin, so a first point at the origin
        // is not dropped as unchanged.
        if (r.Value.DistanceTo(_cursor) < 1e-9 && Target != default) return SamplerStatus.NoChange;
        _cursor = r.Value;
        Recompute();
        return SamplerStatus.OK;
    }

    private void Recompute()
    {
        _hit = null;
        LineId = ObjectId.Null;
        Target = _cursor;
        Rotation = 0;
        // Starting from _snap means only lines within the snap distance qualify. Because of the d
        // > bestD test, a later line at an equal distance replaces an earlier one.
        double bestD = _snap;
        foreach (var v in _lines)
        {
            Point3d closest;
            // Distance is measured in XY at the curve's elevation, so cursor height does not
            // affect snapping. A curve that throws is skipped.
            try { closest = v.Curve.GetClosestPointTo(new Point3d(_cursor.X, _cursor.Y, v.Curve.Elevation), false); }
            catch { continue; }
            double d = Math.Sqrt(Math.Pow(closest.X - _cursor.X, 2) + Math.Pow(closest.Y - _cursor.Y, 2));
            if (d > bestD) continue;
            bestD = d; _hit = v; LineId = v.Id; Target = closest;
            // If the station or tangent fails, the snap still stands, the station becomes 0, and
            // Rotation keeps what it held before this line.
            try
            {
                _station = v.Curve.GetDistAtPoint(closest);
                var m = v.Curve.GetFirstDerivative(closest);
                // Rotation points along the normal on the cursor's side. For a line heading east,
                // a cursor to the north gives π/2 and a cursor to the south gives -π/2.
                var m2 = new Vector3d(-m.Y, m.X, 0); // лево от движения
                if (m2.DotProduct(_cursor - closest) < 0) m2 = -m2;
                Rotation = Math.Atan2(m2.Y, m2.X);
            }
            catch { _station = 0; }
        }
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
        var g = draw.Geometry;
        g.Circle(Target, _radius, Vector3d.ZAxis);
        // The top view draws four ticks at 45° offsets from Rotation, between 1.25 and 2 radii.
        // Otherwise each arm is a stalk out to 3.2 radii, ending in a lamp rectangle 1.6 radii
        // long and 1.1 radii wide.
        if (_top)
        {
            for (int i = 0; i < 4; i++)
            {
                double a = Rotation + Math.PI / 4 + i * Math.PI / 2;
                g.WorldLine(Target + new Vector3d(Math.Cos(a), Math.Sin(a), 0) * 1.25 * _radius,
                            Target + new Vector3d(Math.Cos(a), Math.Sin(a), 0) * 2.0 * _radius);
            }
        }
        else
        {
            foreach (double shape in PoleLayout.ArmAngles(_lamps))
            {
                double a = Rotation + shape;
                var side = new Vector3d(Math.Cos(a), Math.Sin(a), 0);
                var left = new Vector3d(-side.Y, side.X, 0);
                g.WorldLine(Target + side * _radius, Target + side * 3.2 * _radius);
                var p1 = Target + side * 3.2 * _radius - left * 0.55 * _radius;
                var p2 = Target + side * 4.8 * _radius - left * 0.55 * _radius;
                var p3 = Target + side * 4.8 * _radius + left * 0.55 * _radius;
                var p4 = Target + side * 3.2 * _radius + left * 0.55 * _radius;
                g.WorldLine(p1, p2); g.WorldLine(p2, p3); g.WorldLine(p3, p4); g.WorldLine(p4, p1);
            }
        }
        string line;
        if (_hit is null) line = $"{_mark}: укажи линию дороги";
        else
        {
            // Stations within 1e-6 of the current one are ignored. Example: with stations 10 and
            // 50, station 30 and one meter per unit, the label shows 20 and 20. At station 5, the
            // first part gives the distance from the start of the line.
            var prevTc = _hit.PoleStations.Where(s => s < _station - 1e-6).Select(s => (double?)s).LastOrDefault();
            var nextTc = _hit.PoleStations.Where(s => s > _station + 1e-6).Select(s => (double?)s).FirstOrDefault();
            var parts = new List<string>();
            if (prevTc.HasValue) parts.Add(App.Num((_station - prevTc.Value) * _mpu));
            else parts.Add($"от ТД {App.Num(_station * _mpu)}");
            if (nextTc.HasValue) parts.Add(App.Num((nextTc.Value - _station) * _mpu));
            line = $"{_mark} → {_hit.Name}: {string.Join("   ", parts)} м";
        }
        // The label offset is fixed in world X and Y and does not follow Rotation.
        g.Text(Target + new Vector3d(5.2 * _radius, 1.5 * _radius, 0), Vector3d.ZAxis, Vector3d.XAxis,
               _textHeight, 1.0, 0.0, line);
        return true;
    }
}
