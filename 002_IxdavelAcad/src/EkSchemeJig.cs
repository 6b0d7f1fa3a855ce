/*
 * Shows a draggable preview of a one-line scheme while the user picks a point for the EK blank.
 * Sampler reads each cursor position and stores it in _cursor, and WorldDraw then redraws the
 * wires, a grey frame and the label relative to that stored point. Every drawn coordinate goes
 * through ToWorld, which multiplies it by _k and passes it with _th through
 * DrawingMath.RotateOffset before adding it to the cursor. Target returns the last accepted point
 * once the drag ends.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Ixdavel.Core.Scheme;
using AcadTools;
using AcGe = Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

/// <summary>
/// Перетаскивает заготовку ЕК, связанную с однолинейной схемой.
/// </summary>
public sealed class EkSchemeJig : DrawJig
{
    private readonly OneLineDrawing _d;
    private readonly double _k;
    private readonly double _extraW;
    private readonly double _h;
    private readonly string _label;
    private readonly double _th;
    private Point3d _cursor;
    private bool _started;

    public EkSchemeJig(OneLineDrawing d, double k, double extraWidthMm,
        double textHeight, string label, double th = 0)
    {
        _d = d; _k = k; _extraW = extraWidthMm; _h = textHeight; _label = label; _th = th;
    }

    public Point3d Target => _cursor;

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var opt = new JigPromptPointOptions("\nТочка заготовки ЕК: ")
        {
            UserInputControls = UserInputControls.Accept3dCoordinates
        };
        var res = prompts.AcquirePoint(opt);
        if (res.Status != PromptStatus.OK) return SamplerStatus.Cancel;
        // A move under 1e-9 returns NoChange, so there is no redraw. _started makes the first
        // sample count even when it lands on the default origin held by _cursor.
        if (_started && res.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;
        _cursor = res.Value;
        _started = true;
        return SamplerStatus.OK;
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
        var w = draw.Geometry;
        foreach (var ln in _d.Wires)
        {
            for (int i = 1; i < ln.Points.Count; i++)
                w.WorldLine(ToWorld(ln.Points[i - 1].Item1, ln.Points[i - 1].Item2), ToWorld(ln.Points[i].Item1, ln.Points[i].Item2));
            // Requiring more than two points keeps a two-point wire from getting a second segment
            // that repeats its only one.
            if (ln.Closed && ln.Points.Count > 2)
                w.WorldLine(ToWorld(ln.Points[ln.Points.Count - 1].Item1, ln.Points[ln.Points.Count - 1].Item2), ToWorld(ln.Points[0].Item1, ln.Points[0].Item2));
        }
        draw.SubEntityTraits.Color = 8;
        // The frame runs from y = 2 down to -(Height + 10), widened by _extraW. For example, Width
        // 100, extra 20 and Height 50 give corners (0, 2) and (120, -60) before scaling by _k.
        double wdt = _d.Width + _extraW, hgt = _d.Height + 10;
        w.WorldLine(ToWorld(0, 2), ToWorld(wdt, 2));
        w.WorldLine(ToWorld(wdt, 2), ToWorld(wdt, -hgt));
        w.WorldLine(ToWorld(wdt, -hgt), ToWorld(0, -hgt));
        w.WorldLine(ToWorld(0, -hgt), ToWorld(0, 2));

        // Colour index 256 is ByLayer, which undoes the grey (8) set for the frame.
        draw.SubEntityTraits.Color = 256;
        // The label sits 1.6 text heights above the cursor, and that offset is not scaled by _k.
        // Its direction comes from the same _th as the wires.
        w.Text(_cursor + DrawingMath.RotateOffset(0, 1.6 * _h, _th), AcGe.Vector3d.ZAxis,
            DrawingMath.RotateOffset(1, 0, _th), _h, 1.0, 0, _label);
        return true;
    }

    /// <summary>
    /// With _k = 2, the drawing point (10, -5) becomes the offset (20, -10) before RotateOffset and
    /// the cursor are applied.
    /// </summary>
    private Point3d ToWorld(double a, double b) => _cursor + DrawingMath.RotateOffset(a * _k, b * _k, _th);
}
