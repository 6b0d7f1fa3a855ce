using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Ixdavel.Acad;

/// <summary>
/// Picks a run of spans on one overhead line. The cursor lights the span nearest to it; the first
/// click chooses that line and span, every further click extends the run on the same line to the
/// clicked span; Enter ends the pick. Spans are numbered from 0: span i runs from pole i to pole
/// i + 1.
/// </summary>
public sealed class SpanPickJig : DrawJig
{
    /// <summary>One line offered to the pick: its route, its poles in order and their numbers.</summary>
    public sealed class LineView
    {
        public ObjectId RouteId;
        public List<Point3d> Poles = new();
        public List<string> Numbers = new();
        public List<int> Sections = new();
    }

    readonly List<LineView> _lines;
    readonly double _mark;
    Point3d _cursor;
    int _hoverLine = -1, _hoverSpan = -1, _anchor = -1;

    /// <summary>Index of the chosen line in the views; -1 while none is chosen.</summary>
    public int Line { get; private set; } = -1;

    /// <summary>First and last span of the chosen run.</summary>
    public int From { get; private set; } = -1;
    public int To { get; private set; } = -1;

    public SpanPickJig(List<LineView> lines, ProjectSettings s)
    {
        _lines = lines;
        // The lit span is marked with circles of half a text height at its poles.
        double h = s.ToUnits(s.TextHeightM);
        _mark = h > 0 ? h / 2 : 1;
    }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var res = prompts.AcquirePoint(new JigPromptPointOptions("")
        { UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted });
        // Enter (None) and Esc both end the drag; the caller tells them apart by the status.
        if (res.Status != PromptStatus.OK) return SamplerStatus.Cancel;
        if (res.Value.DistanceTo(_cursor) < 1e-9 && _hoverSpan >= 0) return SamplerStatus.NoChange;
        _cursor = res.Value;
        (_hoverLine, _hoverSpan) = Nearest(_cursor);
        return SamplerStatus.OK;
    }

    /// <summary>The span nearest to the point in plan; once a line is chosen only its spans count.</summary>
    (int Line, int Span) Nearest(Point3d p)
    {
        int bestLine = -1, bestSpan = -1;
        double best = double.MaxValue;
        for (int l = 0; l < _lines.Count; l++)
        {
            if (Line >= 0 && l != Line) continue;
            var poles = _lines[l].Poles;
            for (int i = 0; i + 1 < poles.Count; i++)
            {
                double d = DistanceToSegment(p, poles[i], poles[i + 1]);
                if (d < best) { best = d; bestLine = l; bestSpan = i; }
            }
        }
        return (bestLine, bestSpan);
    }

    static double DistanceToSegment(Point3d p, Point3d a, Point3d b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y;
        double len2 = dx * dx + dy * dy;
        double t = len2 > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2)) : 0;
        double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
        return Math.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// Takes the lit span: the first click chooses the line and starts the run there, later clicks
    /// stretch the run from that first span to the clicked one.
    /// </summary>
    public void Click()
    {
        if (_hoverLine < 0 || _hoverSpan < 0) return;
        if (Line < 0)
        {
            Line = _hoverLine;
            _anchor = From = To = _hoverSpan;
            return;
        }
        if (_hoverLine != Line) return;
        From = Math.Min(_anchor, _hoverSpan);
        To = Math.Max(_anchor, _hoverSpan);
    }

    /// <summary>The chosen run as the numbers of its first and last pole, e.g. "3-7".</summary>
    public string Summary()
    {
        if (Line < 0) return "";
        var numbers = _lines[Line].Numbers;
        string first = From < numbers.Count ? numbers[From] : (From + 1).ToString();
        string last = To + 1 < numbers.Count ? numbers[To + 1] : (To + 2).ToString();
        return first + "-" + last;
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
        var g = draw.Geometry;
        if (Line >= 0)
        {
            var poles = _lines[Line].Poles;
            for (int i = From; i <= To && i + 1 < poles.Count; i++)
                g.WorldLine(poles[i], poles[i + 1]);
        }
        if (_hoverLine >= 0 && _hoverSpan >= 0)
        {
            var poles = _lines[_hoverLine].Poles;
            g.Circle(poles[_hoverSpan], _mark, Vector3d.ZAxis);
            g.Circle(poles[_hoverSpan + 1], _mark, Vector3d.ZAxis);
            g.WorldLine(poles[_hoverSpan], poles[_hoverSpan + 1]);
        }
        return true;
    }
}
