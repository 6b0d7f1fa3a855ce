/*
 * Lets the user drag a trench cross-section sketch around with the cursor before picking its
 * insertion point. Sampler stores each accepted point in _cursor. WorldDraw then redraws the
 * trench outline, cable circles, a frame of the extents from KlSection.Extents and the label
 * relative to that point. Target exposes the last accepted point once the drag ends.
 */
using App.Text;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad
{
    /// Перетаскивание схемы разреза с курсором.
    public sealed class KlSectionJig : DrawJig
    {
        readonly TrenchSection _sec;
        readonly double _k, _h;
        readonly string _label;
        Point3d _cursor;
        bool _started;
        public KlSectionJig(TrenchSection sec, double k, double h, string label)
        { _sec = sec; _k = k; _h = h; _label = label; }
        public Point3d Target => _cursor;

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var jo = new JigPromptPointOptions(StringTable.CyT());
            jo.UserInputControls = UserInputControls.Accept3dCoordinates;
            var pr = prompts.AcquirePoint(jo);
            if (pr.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            // Returning NoChange for an unmoved cursor skips a redraw. The check needs _started
            // because _cursor starts at the origin, which the user may genuinely pick first.
            if (_started && pr.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;
            _cursor = pr.Value; _started = true;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            var g = draw.Geometry;
            // tag is the length of the ground-level stubs on each side of the trench and is at
            // least 225: width 400 gives 0.45×500 = 225, width 1000 gives 450.
            double w = _sec.WidthMm, d = _sec.DepthMm,
                   tag = 0.45 * System.Math.Max(w, 500);
            // контур траншеи с выносками уровня земли
            g.WorldLine(A(-tag, 0), A(0, 0));
            g.WorldLine(A(0, 0), A(0, d));
            g.WorldLine(A(0, d), A(w, d));
            g.WorldLine(A(w, d), A(w, 0));
            g.WorldLine(A(w, 0), A(w + tag, 0));
            // The sand line is drawn only when the sand top is above the trench bottom.
            if (_sec.SandTopMm < d) g.WorldLine(A(0, _sec.SandTopMm), A(w, _sec.SandTopMm));
            // A cable in a pipe is centred at the pipe's Y, but the radius always comes from
            // OuterMm, scaled by _k.
            foreach (var ca in _sec.Cables)
                g.Circle(A(ca.XMm, ca.PipeOuterMm.HasValue ? ca.PipeYMm : ca.YMm),
                         ca.OuterMm / 2.0 * _k, Vector3d.ZAxis);
            var (left, right, up, down) = KlSection.Extents(_sec, _k, _h);
            var p1 = _cursor + new Vector3d(-left, up, 0);
            var p2 = _cursor + new Vector3d(right, up, 0);
            var p3 = _cursor + new Vector3d(right, -down, 0);
            var p4 = _cursor + new Vector3d(-left, -down, 0);
            // The extents frame uses colour index 8, then the colour is reset to 256 (ByLayer) for
            // the label.
            draw.SubEntityTraits.Color = 8;
            g.WorldLine(p1, p2); g.WorldLine(p2, p3); g.WorldLine(p3, p4); g.WorldLine(p4, p1);
            draw.SubEntityTraits.Color = 256;
            g.Text(_cursor + new Vector3d(0, 3.2 * _h, 0), Vector3d.ZAxis,
                   Vector3d.XAxis, _h, 1.0, 0, _label);
            return true;
        }

        /// <summary>
        /// Maps section millimetres to world coordinates around the cursor: x is scaled by _k, and
        /// y is negated and scaled so depth grows downward.
        /// </summary>
        Point3d A(double x, double y) => _cursor + new Vector3d(x * _k, -y * _k, 0);
    }
}
