using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Ixdavel.Core.Kl;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

/// <summary>
/// Picks a point on a trace line. The cursor snaps onto the nearest trace line within four text heights, and
/// the chainage is read off that line.
/// <para>
/// The lines are read once, in metres, so the snap distance and the reported chainage do not depend on the
/// drawing's unit. The jig redraws the snap point and its marking on the screen; nothing is added to the
/// database.
/// </para></summary>
public sealed class KlPickJig : DrawJig
{
    /// <summary>
    /// One trace line as the jig sees it: its vertices already converted to metres, plus the
    /// polyline's elevation so the snapped point can be put back at the line's height.
    /// </summary>
    public sealed class LineView
    {
        public ObjectId Id;
        public string Name = StringTable.GetString30();
        public double Elevation;
        public List<RoutePoint> Points = [];
    }

    private readonly List<LineView> _lines;
    private readonly string _prompt, _what;
    private readonly double _mpu, _radius, _textHeight, _snapM;
    private readonly bool _allowNone;
    private readonly double? _fromM;

    private Point3d _cursor;
    private LineView? _hit;

    public KlPickJig(List<LineView> lines, string prompt, string what, ProjectSettings s, bool allowNone = false,
        double? fromM = null)
    {
        _lines = lines;
        _prompt = prompt;
        _what = what;
        _allowNone = allowNone;
        _fromM = fromM;
        // A drawing without a unit setting is treated as metres, so a factor of 1 leaves
        // coordinates unchanged.
        _mpu = s.MetersPerUnit ?? 1.0;
        _radius = CrossingMarks.Radius(s);
        _textHeight = s.ToUnits(s.TextHeightM);
        // The snap distance is kept in metres, since the cursor is converted to metres before it
        // is compared; with a 2.5 m text height a line snaps within 10 m.
        _snapM = 4 * s.TextHeightM;
    }

    /// <summary>
    /// Reads every trace line, or only those whose ids are in only, and scales each vertex by
    /// metres per unit; for example 0.001 m per unit turns a vertex at 12000 into 12 m.
    /// </summary>
    public static List<LineView> Views(Database db, Transaction tr, ProjectSettings s,
        IEnumerable<ObjectId>? only = null)
    {
        var mpu = s.MetersPerUnit ?? 1.0;
        // A null filter keeps all lines; an empty filter keeps none.
        var keep = only == null ? null : new HashSet<ObjectId>(only);
        var views = new List<LineView>();
        foreach (var l in CableLayout.AllLines(db, tr))
        {
            if (keep != null && !keep.Contains(l.Id))
                continue;
            var p = (Polyline)tr.GetObject(l.Id, OpenMode.ForRead);
            var v = new LineView { Id = l.Id, Name = l.Name, Elevation = p.Elevation };
            for (int i = 0; i < p.NumberOfVertices; i++)
            {
                var q = p.GetPoint2dAt(i);
                v.Points.Add(new RoutePoint(q.X * mpu, q.Y * mpu));
            }
            views.Add(v);
        }
        return views;
    }

    /// <summary>The nearest trace line within snapping distance, or <see cref="ObjectId.Null"/>.</summary>
    public ObjectId LineId => _hit?.Id ?? ObjectId.Null;

    /// <summary>The chainage along the snapped line, in metres; 0 when nothing was snapped.</summary>
    public double StationM { get; private set; }

    /// <summary>The snapped point in drawing units, at the line's own height; the raw cursor when nothing was snapped.</summary>
    public Point3d Target { get; private set; }

    /// <summary>Samples the mouse position and snaps it onto the nearest trace line. An unmoved cursor is
    /// reported as no change once a target has been set; an empty answer is accepted only when the caller
    /// allowed "none".</summary>
    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var r = prompts.AcquirePoint(new JigPromptPointOptions(_prompt)
        {
            UserInputControls = _allowNone
                ? UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted
                : UserInputControls.Accept3dCoordinates,
        });
        if (r.Status != PromptStatus.OK)
            return SamplerStatus.Cancel;
        // A default Target means nothing has been sampled yet, so the first sample is always
        // snapped even if the cursor sits at the origin.
        if (r.Value.DistanceTo(_cursor) < 1e-9 && Target != default(Point3d))
            return SamplerStatus.NoChange;
        _cursor = r.Value;
        Snap(_cursor);
        return SamplerStatus.OK;
    }

    /// <summary>Finds the nearest trace line to the cursor (within <c>_snapM</c> metres); clears the hit and
    /// keeps the raw cursor otherwise. The line is compared in metres and its point converted back to drawing
    /// units.</summary>
    public void Snap(Point3d cursor)
    {
        _hit = null;
        Target = cursor;
        StationM = 0;
        // Starting best at the snap distance rejects every line farther away; ties at the same
        // distance go to the later line, since only a greater distance is skipped.
        var best = _snapM;
        foreach (var l in _lines)
        {
            var (d, st) = RouteGeometry.Closest(l.Points, cursor.X * _mpu, cursor.Y * _mpu);
            if (d > best)
                continue;
            best = d;
            _hit = l;
            StationM = st;
            var m = RouteGeometry.PointAt(l.Points, st);
            // RouteGeometry works in metres, so the snapped point is divided back into drawing
            // units before it is drawn.
            Target = new Point3d(m.X / _mpu, m.Y / _mpu, l.Elevation);
        }
    }

    /// <summary>The circle at the snapped point, and — when the caller's <c>from</c> is on the same line — the
    /// part of the line between the two stations and the distance between them drawn next to it.</summary>
    protected override bool WorldDraw(WorldDraw draw)
    {
        draw.Geometry.Circle(Target, _radius, Vector3d.ZAxis);
        var text = _hit == null
            ? StringTable.CXU()
            : $"{_what}{StringTable.mV()}{_hit.Name}{StringTable.BeY()}{App.Num(StationM, StringTable.qB())}";
        // A span is drawn only when the two stations differ by more than 1 cm, so picking the
        // start point again shows just the single chainage.
        if (_hit != null && _fromM is { } f && Math.Abs(StationM - f) > 0.01)
        {
            // Sub is given the smaller station first, so the span is the same whichever end was
            // picked first.
            var run = RouteGeometry.Sub(_hit.Points, Math.Min(f, StationM), Math.Max(f, StationM));
            // A span of fewer than two points cannot form a polyline; the text still shows both
            // stations.
            if (run.Count >= 2)
            {
                using var part = new Polyline { ColorIndex = 2 };
                part.Elevation = _hit.Elevation;
                for (int i = 0; i < run.Count; i++)
                    part.AddVertexAt(i, new Point2d(run[i].X / _mpu, run[i].Y / _mpu), 0,
                        0.4 * _textHeight, 0.4 * _textHeight);
                draw.Geometry.Draw(part);
            }
            text = $"{_what}{StringTable.mV()}{_hit.Name}{StringTable.BeY()}{App.Num(Math.Min(f, StationM), StringTable.qB())}" +
                   $"{StringTable.td()}{App.Num(Math.Max(f, StationM), StringTable.qB())}{StringTable.GetString223()}" +
                   $"{App.Num(Math.Abs(StationM - f), StringTable.qB())}{StringTable.SU()}";
        }
        draw.Geometry.Text(Target + new Vector3d(_radius + _textHeight, _radius + _textHeight, 0),
            Vector3d.ZAxis, Vector3d.XAxis, _textHeight, 1.0, 0.0, text);
        return true;
    }
}
