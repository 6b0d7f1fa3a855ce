using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Ixdavel.Acad;

/// <summary>
/// Picks the side of a line the span dimensions go on: the cursor's side of the nearest route
/// segment gives the sign, its distance from the route (at least the default offset) the size.
/// The spans are previewed as dimension lines at that offset, with their lengths when a label
/// format is given. A positive offset is to the left of the route's direction.
/// </summary>
public sealed class SpanDimJig : DrawJig
{
    readonly Polyline _route;
    readonly List<(Point3d From, Point3d To)> _spans;
    readonly Func<double, string> _label;
    readonly double _h, _offset;
    Point3d _cursor;

    /// <summary>The offset of the dimension lines from the route, signed by side.</summary>
    public double SignedOffset { get; private set; }

    public SpanDimJig(Polyline route, List<(Point3d From, Point3d To)> spans, Func<double, string> label, double textHeight, double offset)
    {
        _route = route;
        _spans = spans;
        _label = label;
        // A text height of zero or less falls back to 1 so the preview texts never collapse.
        _h = textHeight > 0 ? textHeight : 1;
        _offset = Math.Abs(offset);
        SignedOffset = _offset;
    }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var res = prompts.AcquirePoint(new JigPromptPointOptions("")
        { UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NoZeroResponseAccepted });
        if (res.Status != PromptStatus.OK) return SamplerStatus.Cancel;
        if (res.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;
        _cursor = res.Value;
        var p = new Point3d(_cursor.X, _cursor.Y, _route.Elevation);
        var at = _route.GetClosestPointTo(p, false);
        var dir = _route.GetFirstDerivative(at);
        // The cross product of the route direction and the way to the cursor tells the side.
        double cross = dir.X * (p.Y - at.Y) - dir.Y * (p.X - at.X);
        double dist = Math.Sqrt((p.X - at.X) * (p.X - at.X) + (p.Y - at.Y) * (p.Y - at.Y));
        SignedOffset = (cross >= 0 ? 1 : -1) * Math.Max(_offset, dist);
        return SamplerStatus.OK;
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
        var g = draw.Geometry;
        foreach (var (a, b) in _spans)
        {
            var d = b - a;
            if (d.Length < 1e-9) continue;
            var n = new Vector3d(-d.Y, d.X, 0).GetNormal() * SignedOffset;
            g.WorldLine(a, a + n);
            g.WorldLine(b, b + n);
            g.WorldLine(a + n, b + n);
            if (_label != null)
            {
                var mid = a + d / 2 + n;
                g.Text(mid, Vector3d.ZAxis, d.GetNormal(), _h, 1.0, 0, _label(d.Length));
            }
        }
        return true;
    }
}
