/*
 * Drives an interactive drag that moves one pole, previewed as a circle with a label. With a
 * vertex index of zero or more, the pole is a route vertex and follows the cursor freely. With a
 * negative index it slides along the route, the cursor being projected onto the vertex polyline.
 * Vertices and stations are in meters while AutoCAD points are in drawing units, so every crossing
 * divides or multiplies by meters per unit. Sampler updates Target from the cursor, and WorldDraw
 * draws from Target alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public sealed class MovePoleJig : DrawJig
{
    /// <summary>
    /// Route vertices are in meters. _vertex indexes into them, and a negative value selects
    /// along-route mode.
    /// </summary>
    private readonly List<Pt> _vertices;
    private readonly int _vertex;
    private readonly string _mark;
    private readonly double _mpu;
    private readonly double _elevation;
    private readonly double _radius;
    private readonly double _textHeight;
    /// <summary>
    /// Stations of the neighbouring poles along the route, in meters. A missing one drops that span
    /// from the label.
    /// </summary>
    private readonly double? _prevStation;
    private readonly double? _nextStation;
    private readonly double? _maxSpan;
    private readonly bool _sourceStart;
    private Point3d _cursor;

    public MovePoleJig(List<Pt> verticesM, int vertex, string mark, Point3d start,
        ProjectSettings s, double elevation, double? prevStationM, double? nextStationM,
        double? maxSpanM, bool sourceStart = false)
    {
        _sourceStart = sourceStart;
        _vertices = verticesM;
        _vertex = vertex;
        _mark = mark;
        _cursor = start;
        _elevation = elevation;
        // Meters per unit falls back to 1 when unset. Radius and text height are converted into
        // drawing units.
        _mpu = s.MetersPerUnit ?? 1.0;
        _radius = s.U(s.PoleDiameterM) / 2.0;
        _textHeight = s.U(s.TextHeightM);
        _prevStation = prevStationM;
        _nextStation = nextStationM;
        _maxSpan = maxSpanM;
        Target = start;
    }

    /// <summary>Новое положение опоры по результатам <see cref="Jig"/> — в чертёжных, не в метрах.</summary>
    public Point3d Target { get; private set; }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        string message = (_vertex >= 0)
            ? StringTable.MoveVertexPrompt()
            : StringTable.MoveAlongRoutePrompt();
        PromptPointResult result = prompts.AcquirePoint(new JigPromptPointOptions(message)
        {
            UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NoZeroResponseAccepted
        });
        if (result.Status != PromptStatus.OK)
        {
            return SamplerStatus.Cancel;
        }

        // A move of less than 1e-9 reports NoChange, so the preview is not redrawn.
        if (result.Value.DistanceTo(_cursor) < 1E-09)
        {
            return SamplerStatus.NoChange;
        }

        _cursor = result.Value;
        if (_vertex >= 0)
        {
            // In vertex mode only X and Y come from the cursor. Z is always the stored elevation.
            Target = new Point3d(_cursor.X, _cursor.Y, _elevation);
        }
        else
        {
            (int, double, double) projection = default;
            // The cursor is converted to meters, projected, then converted back. With 0.001 meters
            // per unit, a cursor at (5000, 2000) is projected as (5, 2).
            Pt point = RouteEditPlanner.Project(_vertices,
                new Pt(_cursor.X * _mpu, _cursor.Y * _mpu), out projection);
            Target = new Point3d(point.X / _mpu, point.Y / _mpu, _elevation);
        }

        return SamplerStatus.OK;
    }

    private Point3d ToPoint(Pt point)
    {
        return new Point3d(point.X / _mpu, point.Y / _mpu, _elevation);
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
        WorldGeometry geometry = draw.Geometry;
        geometry.Circle(Target, _radius, Vector3d.ZAxis);
        string label;
        if (_vertex >= 0)
        {
            Pt point = new Pt(Target.X * _mpu, Target.Y * _mpu);
            // The first and last vertices count as ends, and with a source start so does vertex 1.
            // For that pole the label gives its distance in meters from vertex 0.
            bool isEnd = _vertex == 0 ||
                         _vertex == _vertices.Count - 1 ||
                         (_sourceStart && _vertex == 1);
            if (_vertex > 0)
            {
                geometry.WorldLine(ToPoint(_vertices[_vertex - 1]), Target);
            }

            if (_vertex < _vertices.Count - 1)
            {
                geometry.WorldLine(Target, ToPoint(_vertices[_vertex + 1]));
            }

            if (isEnd)
            {
                label = string.Concat(StringTable.EndPoleLabel(), _mark, (_sourceStart && _vertex == 1)
                    ? string.Concat(StringTable.FromSourceLabel(), App.Num(point.DistanceTo(_vertices[0]), StringTable.MetersFormat()), StringTable.ClosingParen())
                    : StringTable.GetString30());
            }
            else
            {
                // A vertex that is not an end has both neighbours, so the turn angle can be
                // measured and a mark suggested for it.
                double angle = RoutePlacer.TurnAngleDeg(_vertices[_vertex - 1], point,
                    _vertices[_vertex + 1]);
                label = string.Concat(StringTable.TurnAngleLabel(), App.Num(angle, StringTable.AngleFormat()), StringTable.AngleMarkSeparator(), SuggestMark(angle));
            }
        }
        else
        {
            (int, double, double) projection = default;
            RouteEditPlanner.Project(_vertices,
                new Pt(Target.X * _mpu, Target.Y * _mpu), out projection);
            List<string> spans = new List<string>();
            if (_prevStation.HasValue)
            {
                // The third projection value serves as the station in meters. With the previous
                // pole at 40 and the projection at 95, the span shown is 55.
                spans.Add(FormatSpan(projection.Item3 - _prevStation.Value));
            }

            if (_nextStation.HasValue)
            {
                spans.Add(FormatSpan(_nextStation.Value - projection.Item3));
            }

            label = StringTable.SpansLabel() + string.Join(StringTable.SpanSeparator(), spans) + StringTable.ClosingParen();
        }

        // The label sits diagonally beyond the circle, up and to the right by radius plus text
        // height.
        Vector3d offset = new Vector3d(_radius + _textHeight, _radius + _textHeight, 0.0);
        geometry.Text(Target + offset, Vector3d.ZAxis, Vector3d.XAxis,
            _textHeight, 1.0, 0.0, label);
        return true;
    }

    private string FormatSpan(double span)
    {
        // The over-limit note appears only when the absolute span exceeds the maximum by more than
        // 0.005. With a limit of 70, a span of 70.004 passes and 70.006 is flagged.
        return string.Concat(App.Num(Math.Abs(span), StringTable.MetersFormat()),
            (_maxSpan.HasValue && Math.Abs(span) > _maxSpan.Value + 0.005)
                ? StringTable.OverMaxSpanPrefix() + App.Num(_maxSpan.Value, StringTable.MaxSpanFormat()) + StringTable.OverMaxSpanSuffix()
                : StringTable.GetString30());
    }

    /// <summary>
    /// Подбирает марку опоры той же серии, что и текущая, под угол поворота трассы в вершине.
    /// </summary>
    private string SuggestMark(double angle)
    {
        SupportInfo current;
        // The mark is unknown if the reference lacks it, it has extra data, or its type code is
        // none of the four handled series.
        bool unknown = !App.Reference.Supports.TryGetValue(_mark, out current) ||
                       current.Extra != null ||
                       current.TypeCode != StringTable.StraightTypeCode() &&
                       current.TypeCode != StringTable.FirstAngleTypeCode() &&
                       current.TypeCode != StringTable.SecondAngleTypeCode() &&
                       current.TypeCode != StringTable.AnchorTypeCode();
        if (unknown)
        {
            return _mark + StringTable.UnknownMarkSuffix();
        }

        SupportInfo firstAngle = App.Reference.FindSupport(StringTable.FirstAngleTypeCode(), current.Circuits, current.PostCode);
        SupportInfo secondAngle = App.Reference.FindSupport(StringTable.SecondAngleTypeCode(), current.Circuits, current.PostCode);
        // Up to 1 degree counts as straight. The current mark is kept if no straight support with
        // the same Circuits and PostCode exists.
        if (angle <= 1.0)
        {
            return App.Reference.FindSupport(StringTable.StraightTypeCode(), current.Circuits, current.PostCode)
                ?.Mark ?? _mark;
        }

        // A missing maximum reads as 0. With limits of 30 and 60, a 45 degree turn gets the second
        // angle mark, and a 75 degree turn needs an anchor.
        if (firstAngle != null && angle <= firstAngle.MaxLineAngleDeg.GetValueOrDefault())
        {
            return firstAngle.Mark;
        }

        if (secondAngle != null && angle <= secondAngle.MaxLineAngleDeg.GetValueOrDefault())
        {
            return secondAngle.Mark;
        }

        // Without a second angle support, the first is still offered with its maximum noted.
        // Otherwise an anchor is asked for, quoting the second's maximum, or 90 when there is
        // none.
        if (secondAngle == null && firstAngle != null)
        {
            return firstAngle.Mark + StringTable.MaxAngleText() + firstAngle.MaxLineAngleDeg + StringTable.MaxAngleSuffix();
        }

        return StringTable.AnchorNeededPrefix() + (secondAngle?.MaxLineAngleDeg).GetValueOrDefault(90) + StringTable.DegreesSuffix();
    }
}
