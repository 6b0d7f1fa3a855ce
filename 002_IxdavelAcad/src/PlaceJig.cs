/*
 * Runs a drag that asks for one point and draws a preview shape supplied by the caller at the
 * cursor. When a base point is given, the drag also draws a rubber-band line from that point. Pick
 * builds the jig, moves focus to the drawing and runs Editor.Drag. Sampler stores each new cursor
 * position, and WorldDraw redraws the line and calls the preview delegate at that position. Box,
 * Corner, TpSign and VruSign build those delegates: Box and Corner rotate their outline by the
 * view angle read once when they are built, while the two sign previews are scaled by the pole
 * block scale and stay aligned to the world axes.
 */
using System;
using AcadTools;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Ixdavel.Acad
{
    public sealed class PlaceJig : DrawJig
    {
        private readonly string _prompt;
        private readonly Action<WorldGeometry, Point3d> _draw;
        /// <summary>
        /// When set, the prompt uses this as its base point and WorldDraw draws a line from it to
        /// the cursor.
        /// </summary>
        private readonly Point3d? _from;
        private Point3d _cursor;
        /// <summary>
        /// Stays false until the first accepted sample, so the no-change test is never made against
        /// the default cursor at the origin.
        /// </summary>
        private bool _started;

        private PlaceJig(string prompt, Action<WorldGeometry, Point3d> draw, Point3d? from)
        {
            _prompt = prompt; _draw = draw; _from = from;
        }

        public Point3d Target => _cursor;

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var o = new JigPromptPointOptions(_prompt)
            {
                UserInputControls = UserInputControls.Accept3dCoordinates
            };
            if (_from.HasValue) { o.UseBasePoint = true; o.BasePoint = _from.Value; }
            var r = prompts.AcquirePoint(o);
            if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            // Movement under 1e-9 drawing units returns NoChange, so no redraw is asked for.
            if (_started && r.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;
            _cursor = r.Value;
            _started = true;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            // Any exception from the preview delegate is swallowed and true is still returned, so
            // a failing preview does not stop the drag.
            try
            {
                if (_from.HasValue) draw.Geometry.WorldLine(_from.Value, _cursor);
                _draw(draw.Geometry, _cursor);
            }
            catch { }
            return true;
        }

        public static Point3d? Pick(Editor ed, string prompt, Action<WorldGeometry, Point3d> draw, Point3d? from = null)
        {
            var j = new PlaceJig(prompt, draw, from);
            Modal.FocusDrawing();
            // Any status other than OK, such as a cancel, gives null; otherwise the result is the
            // last sampled cursor.
            return ed.Drag(j).Status == PromptStatus.OK ? j.Target : null;
        }

        /// <summary>
        /// The pick point is the top-left corner: the rectangle runs width along the rotated +x and
        /// height along the rotated -y; for example width 10, height 4 and angle 0 give corners
        /// (0,0), (10,0), (10,-4) and (0,-4) relative to the pick.
        /// </summary>
        public static Action<WorldGeometry, Point3d> Box(double width, double height, string title, double textHeight)
        {
            // The outline turns with the drawing's view angle.
            double th = ProjectRotation();
            return (d, at) =>
            {
                Point3d P(double x, double y) => at + DrawingMath.RotateOffset(x, y, th);
                d.WorldLine(P(0, 0), P(width, 0));
                d.WorldLine(P(width, 0), P(width, -height));
                d.WorldLine(P(width, -height), P(0, -height));
                d.WorldLine(P(0, -height), P(0, 0));
                // The title sits half a text height above the top edge and runs along the rotated
                // x axis; an empty title is not drawn.
                if (title.Length > 0) d.Text(P(0, 0.5 * textHeight), Vector3d.ZAxis, DrawingMath.RotateOffset(1, 0, th), textHeight, 1, 0, title);
            };
        }

        // The active drawing's view angle; none without an active document.
        private static double ProjectRotation() { try { var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument; return doc != null ? DrawingMath.GetViewAngle(doc.Database) : 0.0; } catch { return 0.0; } }

        /// <summary>
        /// Draws an L marker: two legs of length size from the pick point along the rotated +x and
        /// -y, with the title offset right by half a text height and down by one and a half.
        /// </summary>
        public static Action<WorldGeometry, Point3d> Corner(double size, string title, double textHeight)
        {
            // The angle is read once when the delegate is built, not on every redraw.
            double th = ProjectRotation();
            return (d, at) =>
            {
                d.WorldLine(at, at + DrawingMath.RotateOffset(size, 0, th));
                d.WorldLine(at, at + DrawingMath.RotateOffset(0, -size, th));
                if (title.Length > 0) d.Text(at + DrawingMath.RotateOffset(0.5 * textHeight, -1.5 * textHeight, th), Vector3d.ZAxis, DrawingMath.RotateOffset(1, 0, th), textHeight, 1, 0, title);
            };
        }

        /// <summary>
        /// Draws a 4 by 4 square in scaled units centred on the pick point, with a peak drawn from
        /// both bottom corners up to the middle of the top edge; with scale 2 the square spans -4
        /// to 4 on each axis.
        /// </summary>
        public static Action<WorldGeometry, Point3d> TpSign(ProjectSettings s, string name)
        {
            double k = Drawing.PoleBlockScale(s);
            double h = s.ToUnits(s.TextHeightM);
            return (d, at) =>
            {
                Point3d P(double x, double y) => at + new Vector3d(x * k, y * k, 0);
                d.WorldLine(P(-2, -2), P(2, -2)); d.WorldLine(P(2, -2), P(2, 2));
                d.WorldLine(P(2, 2), P(-2, 2)); d.WorldLine(P(-2, 2), P(-2, -2));
                d.WorldLine(P(-2, -2), P(0, 2)); d.WorldLine(P(0, 2), P(2, -2));
                // The name starts one text height to the right of the top-right corner.
                d.Text(P(2, 2) + new Vector3d(h, 0, 0), Vector3d.ZAxis, Vector3d.XAxis, h, 1, 0, name);
            };
        }

        /// <summary>
        /// Draws a 4 by 2.4 rectangle in scaled units centred on the pick point, with a vertical
        /// divider down the middle and an X across the left half; the text goes up and to the right
        /// of the top-right corner and is left out when empty.
        /// </summary>
        public static Action<WorldGeometry, Point3d> VruSign(ProjectSettings s, string text)
        {
            double k = Drawing.PoleBlockScale(s);
            double h = s.ToUnits(s.TextHeightM);
            return (d, at) =>
            {
                Point3d P(double x, double y) => at + new Vector3d(x * k, y * k, 0);
                d.WorldLine(P(-2, -1.2), P(2, -1.2)); d.WorldLine(P(2, -1.2), P(2, 1.2));
                d.WorldLine(P(2, 1.2), P(-2, 1.2)); d.WorldLine(P(-2, 1.2), P(-2, -1.2));
                d.WorldLine(P(0, -1.2), P(0, 1.2));
                d.WorldLine(P(-2, -1.2), P(0, 1.2)); d.WorldLine(P(-2, 1.2), P(0, -1.2));
                if (text.Length > 0) d.Text(P(2, 1.2) + new Vector3d(h, h, 0), Vector3d.ZAxis, Vector3d.XAxis, h, 1, 0, text);
            };
        }
    }
}
