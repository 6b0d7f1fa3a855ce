/*
 * Lets the operator pick a labelled line or block by moving the cursor. Candidates turns a catalog
 * into a hit list, and the jig is built from that list. While dragging, Sampler passes each new
 * cursor to Snap, which sets the shared Hit and Tip that WorldDraw then renders. When the drag
 * ends, the caller reads Hit, Tip and Entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

/// <summary>
/// Picks a labelled object by hovering: lines and block labels of a catalog are the candidates, the one under
/// the cursor is highlighted, and its label text is drawn beside a leader so the cursor itself stays exact.
/// </summary>
public sealed class LabelPickJig : DrawJig
{
    /// <summary>
    /// A candidate with an empty Path is a block label and uses Point and Radius. A line candidate
    /// has at least two path vertices.
    /// </summary>
    public sealed class Candidate
    {
        public ObjectId Id;
        public bool Closed;
        public List<Point2d> Path = [];
        public Point3d Point;
        public double Elevation, Radius;   // block labels: half the larger side of their extents
        public CableLayout.LabelItem Item = new();
    }

    private readonly List<Candidate> _all;
    private readonly string _prompt;
    /// <summary>
    /// All three are in drawing units. For example, with a text height of 2.5 units, _snap is 10
    /// and _onLine is at least 0.875.
    /// </summary>
    private readonly double _snap, _h, _onLine;
    private Point3d _cursor;
    /// <summary>
    /// This is needed because the default _cursor is the origin, so a first pick exactly there
    /// would otherwise read as "no change".
    /// </summary>
    private bool _sampled;

    public LabelPickJig(List<Candidate> candidates, string prompt, ProjectSettings s)
    {
        _all = candidates;
        _prompt = prompt;
        _h = s.ToUnits(s.TextHeightM);
        _snap = 4 * _h;
        _onLine = Math.Max(0.5 * CableLayout.LineWidth(s), 0.35 * _h);
    }

    /// <summary>
    /// The catalog's polylines (two vertices or more) and block references as candidates, ordered by the kind
    /// of their label.
    /// </summary>
    public static List<Candidate> Candidates(Transaction tr, Dictionary<ObjectId, CableLayout.LabelItem> catalog)
    {
        var list = new List<Candidate>();
        // OrderBy is stable and Snap only replaces a best match on a strictly smaller distance, so
        // at equal distance the earlier kind in this order wins.
        foreach (var (id, item) in catalog.OrderBy(
                     x => x.Value.What == StringTable.Bzr() ? 0 : x.Value.What == StringTable.agV() ? 1 : 2))
        {
            var e = tr.GetObject(id, OpenMode.ForRead);
            if (e is Polyline pl && pl.NumberOfVertices >= 2)
            {
                var c = new Candidate { Id = id, Item = item, Closed = pl.Closed, Elevation = pl.Elevation };
                for (int i = 0; i < pl.NumberOfVertices; i++)
                    c.Path.Add(pl.GetPoint2dAt(i));
                list.Add(c);
            }
            else if (e is BlockReference br)
            {
                var r = 0.0;
                // GeometricExtents can throw for a reference without extents. The radius then
                // stays 0, and SnapRadius falls back to one text height.
                try
                {
                    var ext = br.GeometricExtents;
                    r = 0.5 * Math.Max(ext.MaxPoint.X - ext.MinPoint.X, ext.MaxPoint.Y - ext.MinPoint.Y);
                }
                catch
                {
                    // no extents: the radius stays 0
                }
                list.Add(new Candidate { Id = id, Item = item, Point = br.Position, Radius = r });
            }
        }
        return list;
    }

    /// <summary>
    /// True when the operator pressed Enter for an empty answer. Sampler still returns Cancel, so
    /// this flag is what tells Enter apart from Escape.
    /// </summary>
    public bool Entered { get; private set; }
    public Candidate? Hit { get; private set; }
    /// <summary>Tip point: a label's own position, or the snapped point on a line.</summary>
    public Point3d Tip { get; private set; }
    /// <summary>
    /// The caller owns the returned polyline and must dispose of it, as WorldDraw0 does with its
    /// using statement.
    /// </summary>
    public Polyline? Highlight()
    {
        if (Hit == null || Hit.Path.Count < 2)
            return null;
        var h = new Polyline { ColorIndex = 2, Elevation = Hit.Elevation };
        for (int i = 0; i < Hit.Path.Count; i++)
            h.AddVertexAt(i, Hit.Path[i], 0, 0.35 * _h, 0.35 * _h);
        if (Hit.Closed && Hit.Path.Count > 2)
            h.Closed = true;
        return h;
    }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var r = prompts.AcquirePoint(new JigPromptPointOptions(_prompt)
        {
            UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted,
        });
        if (r.Status == PromptStatus.None)
            Entered = true;
        if (r.Status != PromptStatus.OK)
            return SamplerStatus.Cancel;
        // Skips the snap and redraw while the cursor has not moved.
        if (_sampled && r.Value.DistanceTo(_cursor) < 1e-9)
            return SamplerStatus.NoChange;
        _cursor = r.Value;
        _sampled = true;
        Snap(_cursor);
        return SamplerStatus.OK;
    }

    /// <summary>
    /// The object under the cursor. A block label close to its centre (half its snap radius) wins first, then a
    /// line within <c>_onLine</c>, then a block label within its snap radius, then any line within snapping
    /// distance, and last a block label within its snap radius plus the snapping distance.
    /// </summary>
    public void Snap(Point3d cursor)
    {
        Hit = null;
        Tip = cursor;
        var c2 = new Point2d(cursor.X, cursor.Y);
        Candidate? bestCircle = null;
        var dCircle = double.MaxValue;
        Candidate? bestLine = null;
        // dLine starts at _snap, so only lines within snapping distance are recorded. dCircle
        // starts at the maximum value, so the nearest block label is always recorded.
        var dLine = _snap;
        Point3d tipLine = cursor;
        foreach (var k in _all)
        {
            if (k.Path.Count == 0)
            {
                var d = new Point2d(k.Point.X, k.Point.Y).GetDistanceTo(c2);
                if (d < dCircle)
                {
                    dCircle = d;
                    bestCircle = k;
                }
                continue;
            }
            var n = k.Path.Count;
            // Closed paths add a segment from the last vertex back to the first, through the
            // modulo.
            for (int i = 0; i < (k.Closed ? n : n - 1); i++)
            {
                var a = k.Path[i];
                var ab = k.Path[(i + 1) % n] - a;
                var len2 = ab.DotProduct(ab);
                // Projects the cursor onto the segment and clamps the parameter to 0–1. A
                // zero-length segment uses its start point. Example: a=(0,0), b=(10,0) and cursor
                // (12,3) give t=1.2, clamped to 1, so q=(10,0) and d≈3.61.
                var t = len2 < 1e-18 ? 0 : Math.Max(0, Math.Min(1, (c2 - a).DotProduct(ab) / len2));
                var q = a + ab * t;
                var d = q.GetDistanceTo(c2);
                if (d < dLine)
                {
                    dLine = d;
                    bestLine = k;
                    tipLine = new Point3d(q.X, q.Y, k.Elevation);
                }
            }
        }
        // Example: with h=2.5 and Radius 4, the snap radius is 4. A label 1.5 away is within half
        // of that and wins at once. At 3 away it wins only if no line lies within _onLine.
        var rCircle = bestCircle != null ? SnapRadius(bestCircle) : 0;
        if (bestCircle != null && dCircle <= 0.5 * rCircle)
        {
            Hit = bestCircle;
            Tip = bestCircle.Point;
            return;
        }
        if (bestLine != null && dLine <= _onLine)
        {
            Hit = bestLine;
            Tip = tipLine;
            return;
        }
        if (bestCircle != null && dCircle <= rCircle)
        {
            Hit = bestCircle;
            Tip = bestCircle.Point;
            return;
        }
        if (bestLine != null)
        {
            Hit = bestLine;
            Tip = tipLine;
            return;
        }
        if (bestCircle != null && dCircle <= rCircle + _snap)
        {
            Hit = bestCircle;
            Tip = bestCircle.Point;
        }
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
        // After the first exception, drawing is skipped for the rest of the jig, so the error is
        // logged only once.
        if (_drawFailed)
            return true;
        try
        {
            WorldDraw0(draw);
        }
        catch (Exception e)
        {
            _drawFailed = true;
            ErrorLog.Note(e, StringTable.CXu(), StringTable.CXV());
        }
        return true;
    }

    private bool _drawFailed;

    private bool WorldDraw0(WorldDraw draw)
    {
        if (Hit == null)
        {
            draw.Geometry.Text(_cursor + new Vector3d(_h, _h, 0), Vector3d.ZAxis, Vector3d.XAxis,
                _h, 1.0, 0.0, StringTable.CXv());
            return true;
        }
        if (Hit.Path.Count >= 2)
        {
            using var h = Highlight();
            if (h != null)
                draw.Geometry.Draw(h);
        }
        else
        {
            // The previous colour is restored so geometry drawn after the circles is not coloured
            // yellow.
            var old = draw.SubEntityTraits.Color;
            draw.SubEntityTraits.Color = 2;
            var r = SnapRadius(Hit);
            draw.Geometry.Circle(Hit.Point, 1.15 * r, Vector3d.ZAxis);
            draw.Geometry.Circle(Hit.Point, 1.15 * r + 0.15 * _h, Vector3d.ZAxis);
            draw.SubEntityTraits.Color = old;
        }
        // When the cursor is within two text heights of the tip, the label is moved to a fixed
        // diagonal offset so the text does not cover the tip.
        var lead = _cursor.DistanceTo(Tip) < 2 * _h
            ? Tip + new Vector3d(3 * _h, 3 * _h, 0)
            : _cursor;
        draw.Geometry.WorldLine(Tip, lead);
        draw.Geometry.Circle(Tip, 0.25 * _h, Vector3d.ZAxis);
        if (Hit.Item.Top.Length > 0)
            draw.Geometry.Text(lead + new Vector3d(0.6 * _h, 0.4 * _h, 0), Vector3d.ZAxis, Vector3d.XAxis,
                _h, 1.0, 0.0, Hit.Item.Top);
        if (Hit.Item.Bottom.Length > 0)
            draw.Geometry.Text(lead + new Vector3d(0.6 * _h, -1.3 * _h, 0), Vector3d.ZAxis, Vector3d.XAxis,
                _h, 1.0, 0.0, Hit.Item.Bottom);
        return true;
    }

    private double SnapRadius(Candidate k)
    {
        // Keeps the radius between half a text height and three text heights. With h=2.5: Radius 0
        // gives 2.5, Radius 20 gives 7.5, and Radius 0.5 gives 1.25.
        return Math.Max(0.5 * _h, Math.Min(3 * _h, k.Radius > 0 ? k.Radius : _h));
    }
}
