/*
 * Places a sign by dragging. On each sample the jig measures the plan distance from the cursor to
 * every given line end and snaps to the nearest one within reach, keeping the cursor's Z. It
 * records that end's text in Hit. WorldDraw draws a hatched sign outline at Target and a label
 * that names the end it sits on or says it is placed freely.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    // Snaps the sign to the nearest line end within reach of the cursor.
    public sealed class PlaceVruJig : DrawJig
    {
        /// <summary>
        /// Point is a candidate snap location in drawing units; Text is what the label shows when
        /// the sign snaps there.
        /// </summary>
        public sealed class EndView { public Point3d Point; public string Text = ""; }

        private readonly List<EndView> _ends;
        private readonly double _k, _textHeight, _snap;
        private Point3d _cursor;
        private bool _started;

        public PlaceVruJig(List<EndView> ends, ProjectSettings s)
        {
            _ends = ends;
            _k = Drawing.PoleBlockScale(s);
            _textHeight = s.ToUnits(s.TextHeightM);
            // The snap reach is 3 block-scale units, just beyond the sign's half-width of 2.
            _snap = 3 * _k;
        }

        public Point3d Target { get; private set; }
        public string Hit { get; private set; } = "";

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var o = new JigPromptPointOptions(RuText.PickSignPoint) { UserInputControls = UserInputControls.Accept3dCoordinates };
            var r = prompts.AcquirePoint(o);
            if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            if (_started && r.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;
            _cursor = r.Value;
            _started = true;
            Target = _cursor;
            Hit = "";
            double best = _snap;
            foreach (var e in _ends)
            {
                // Only X and Y are measured; the height difference is ignored.
                double d = Math.Sqrt((e.Point.X - _cursor.X) * (e.Point.X - _cursor.X) + (e.Point.Y - _cursor.Y) * (e.Point.Y - _cursor.Y));
                // Because of <=, the later end wins when two are equally near.
                if (d <= best) { best = d; Target = new Point3d(e.Point.X, e.Point.Y, _cursor.Z); Hit = e.Text; }
            }
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            var g = draw.Geometry;
            // the sign outline, 4×2 of the device scale
            g.WorldLine(P(-2, -1.0), P(2, -1.0)); g.WorldLine(P(2, -1.0), P(2, 1.0));
            g.WorldLine(P(2, 1.0), P(-2, 1.0)); g.WorldLine(P(-2, 1.0), P(-2, -1.0));
            g.WorldLine(P(-2, 0.0), P(2, 0.0));
            // Strokes start at x = -2, -1.2, -0.4, 0.4 and 1.2, five in all, the last ending at 2;
            // the 1.99 bound keeps rounding drift from adding a sixth.
            for (double x = -2; x < 1.99; x += 0.8) g.WorldLine(P(x, -1.0), P(x + 0.8, 0.0));
            string label = Hit.Length > 0 ? RuText.PickSignOn + Hit + RuText.PickSignSuffix : RuText.PickSignFree;
            g.Text(Target + new Vector3d(2 * _k + _textHeight, 1.2 * _k + _textHeight, 0), Vector3d.ZAxis, Vector3d.XAxis,
                   _textHeight, 1.0, 0, label);
            return true;
        }

        /// <summary>
        /// Converts a sign-local offset to drawing coordinates around Target, scaled by the pole
        /// block scale.
        /// </summary>
        private Point3d P(double a, double b) => Target + new Vector3d(a * _k, b * _k, 0);
    }
}
