/*
 * Places a pole by dragging. On each sample the cursor is converted to meters and projected onto
 * every route. The nearest projection within the snap distance sets Target, RouteId and
 * DirectionRad. WorldDraw draws the pole circle at Target and a label, which on a route lists the
 * spans to the neighbouring poles and flags any span over the route's maximum. The caller reads
 * the three properties after the drag ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Placement;

namespace Ixdavel.Acad
{
    // Snaps to the nearest route under the cursor and shows where the pole goes, with the spans to its neighbours on that route.
    // Away from any route the pick itself is kept.
    public sealed class PlacePoleJig : DrawJig
    {
        // What the jig reads of a route.
        public sealed class RouteView
        {
            public ObjectId Id;
            /// <summary>
            /// Vertices are in meters, because they are compared with the cursor after it is
            /// converted by meters-per-unit.
            /// </summary>
            public List<Pt> Vertices = new List<Pt>();
            /// <summary>
            /// Stations in meters along the route; the neighbour lookup in WorldDraw finds the
            /// nearest poles only when these are sorted ascending.
            /// </summary>
            public List<double> PoleStations = new List<double>();
            public double? MaxSpanM;
            /// <summary>
            /// Used directly as the Z of the snapped target, in drawing units.
            /// </summary>
            public double Elevation;
            public bool IsService;
        }

        private readonly List<RouteView> _routes;
        private readonly string _mark;
        private readonly double _mpu, _radius, _textHeight, _snapM;
        private Point3d _cursor;
        private RouteView _hit;
        private double _station;

        public PlacePoleJig(List<RouteView> routes, string mark, ProjectSettings s)
        {
            _routes = routes; _mark = mark;
            // With no meters-per-unit setting, drawing units are taken as meters.
            _mpu = s.MetersPerUnit ?? 1.0;
            _radius = s.ToUnits(s.PoleDiameterM) / 2;
            _textHeight = s.ToUnits(s.TextHeightM);
            // The snap distance is in meters, 1.5 pole diameters; a 0.3 m pole gives 0.45 m.
            _snapM = 1.5 * s.PoleDiameterM;
        }

        public Point3d Target { get; private set; }          // on the line where it is, where the cursor is otherwise
        public ObjectId RouteId { get; private set; }        // Null: free ground
        public double DirectionRad { get; private set; }     // along the line it is on

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var o = new JigPromptPointOptions("\n" + _mark + ": точка стійки")
            {
                UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates
            };
            var r = prompts.AcquirePoint(o);
            // Any status other than OK ends the drag as a cancel, including the empty Enter that
            // the options allow.
            if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;

            Point3d raw = r.Value;
            // A default Target stands for "not yet evaluated", so the first sample is always
            // evaluated.
            if (raw.DistanceTo(_cursor) < 1e-9 && Target != default) return SamplerStatus.NoChange;
            _cursor = r.Value;
            Evaluate();
            return SamplerStatus.OK;
        }

        // Which route the cursor is over, and where the pole stands on it, at the route's elevation.
        private void Evaluate()
        {
            Pt c = new Pt(_cursor.X * _mpu, _cursor.Y * _mpu);
            _hit = null;
            RouteId = ObjectId.Null;
            Target = _cursor;                // free ground: the pick itself
            DirectionRad = 0.0;

            // A route is skipped only when it lies farther away than the best found so far, so on
            // equal distance the later route wins; nothing outside the snap distance is taken.
            double best = _snapM;
            foreach (var route in _routes)
            {
                // Returns the projected point together with the segment index, the parameter and
                // the station along the route in meters.
                Pt p = RouteEditPlanner.Project(route.Vertices, c, out (int Seg, double T, double Station) h);
                double d = p.DistanceTo(c);
                if (d > best) continue;
                best = d;
                _hit = route;
                _station = h.Station;
                RouteId = route.Id;
                // Converted back to drawing units; the route's elevation replaces the cursor's Z.
                Target = new Point3d(p.X / _mpu, p.Y / _mpu, route.Elevation);
                var from = route.Vertices[h.Seg];
                var to = route.Vertices[h.Seg + 1];
                // The angle points from the segment's end vertex back toward its start, so a
                // segment from (0,0) to (10,0) gives π.
                DirectionRad = Math.Atan2(from.Y - to.Y, from.X - to.X);
            }
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            var g = draw.Geometry;
            g.Circle(Target, _radius, Vector3d.ZAxis);

            string label;
            if (_hit == null)
                label = _mark + RuText.PickRouteHint;
            else if (_hit.IsService)
                label = RuText.ServicePlace;
            else
            {
                // Poles within 1e-6 m of the station are not counted as neighbours; back is the
                // nearest pole below the station and fore the nearest above it.
                double? back = _hit.PoleStations.Where(s => s < _station - 1e-6).Select(s => (double?)s).LastOrDefault();
                double? fore = _hit.PoleStations.Where(s => s > _station + 1e-6).Select(s => (double?)s).FirstOrDefault();
                var parts = new System.Collections.Generic.List<string>();
                // At station 120 with poles at 80 and 170, the label lists spans of 40 and 50.
                if (back != null) parts.Add(FormatSpan(_station - back.Value));
                if (fore != null) parts.Add(FormatSpan(fore.Value - _station));
                label = _mark + RuText.PickPolePlace
                    + (parts.Count > 0 ? RuText.PickPoleRoute + string.Join(RuText.ListSep, parts) + RuText.LabelClose : "");
            }
            // The label is offset diagonally by the pole radius plus one text height, so it clears
            // the circle.
            g.Text(Target + new Vector3d(_radius + _textHeight, _radius + _textHeight, 0), Vector3d.ZAxis, Vector3d.XAxis,
                   _textHeight, 1.0, 0, label);
            return true;
        }

        /// <summary>
        /// Shows one decimal and adds the limit only when the span exceeds the maximum by more than
        /// 0.005 m; with a 50 m maximum, 50.004 is not flagged but 51 is.
        /// </summary>
        private string FormatSpan(double m) => App.Num(m, "0.#") + (_hit.MaxSpanM.HasValue && m > _hit.MaxSpanM.Value + 0.005
                                        ? RuText.PickMaxChars + App.Num(_hit.MaxSpanM.Value, "0") + RuText.PickMaxCharsClose : "");
    }
}
