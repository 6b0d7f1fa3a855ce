/*
 * Builds offset polylines on both sides of a source polyline, one per step from 1 to count at that
 * multiple of the distance, keeping only the longest polyline each offset yields. While the jig
 * runs, Sampler reads the cursor, Pick selects the side whose first curve is nearer in plan, and
 * WorldDraw draws that side with the label beside the cursor. Dispose(keepChosen) then releases
 * the previews once, optionally leaving the Chosen curves to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using App.Text;
using AcPoly = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

/// <summary>
/// Dragging previews the offset curves on both sides of a polyline, with a label next to the cursor.
/// The side nearer the cursor is the one that gets drawn.
/// </summary>
public sealed class KlOffsetJig : DrawJig, IDisposable
{
    private readonly double _textHeight;
    private readonly string _label;
    private readonly List<AcPoly> _plus = new();
    private readonly List<AcPoly> _minus = new();
    private Point3d _cursor;
    private bool _usePlus = true;
    private bool _released;

    public KlOffsetJig(AcPoly source, double distance, int count,
                       string label, ProjectSettings s)
    {
        _label = label;
        _textHeight = s.ToUnits(s.TextHeightM);
        // Example: distance 2 and count 3 request offsets at 2, 4, 6 and -2, -4, -6; a failed
        // offset is skipped, so the sides can differ in length and Ready turns false.
        for (int i = 1; i <= count; i++)
        {
            var p = Offset(source, i * distance);
            if (p is not null) _plus.Add(p);
            var m = Offset(source, -i * distance);
            if (m is not null) _minus.Add(m);
        }
    }

    public static AcPoly? Offset(AcPoly source, double offset)
    {
        // Any exception from GetOffsetCurves becomes a null result, which the constructor skips.
        try
        {
            AcPoly? best = null;
            foreach (var obj in source.GetOffsetCurves(offset))
            {
                // Non-polylines and shorter polylines are disposed, and a replaced best is
                // disposed too, so only the returned curve stays alive.
                if (obj is AcPoly p && (best is null || p.Length > best.Length))
                {
                    best?.Dispose();
                    best = p;
                }
                else obj.Dispose();
            }
            return best;
        }
        catch { return null; }
    }

    /// <summary>Both sides produced offsets, and the same number of them.</summary>
    public bool Ready => _plus.Count > 0 && _minus.Count > 0
                         && _plus.Count == _minus.Count;

    /// <summary>The curves on the side that was picked.</summary>
    public List<AcPoly> Chosen => _usePlus ? _plus : _minus;

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var options = new JigPromptPointOptions(StringTable.UiHolesPoint());
        options.UserInputControls = UserInputControls.Accept3dCoordinates;
        var r = prompts.AcquirePoint(options);
        if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;
        // A point within 1e-9 of the last one reports NoChange, so an unmoved cursor causes no
        // redraw.
        if (r.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;

        _cursor = r.Value;
        Pick(_cursor);
        return SamplerStatus.OK;
    }

    public void Pick(Point3d point)
    {
        if (!Ready) return;
        // The cursor is moved to the curve's elevation and Z is ignored, so sides compare by XY
        // distance only.
        double Dist(AcPoly a)
        {
            var c = a.GetClosestPointTo(
                new Point3d(point.X, point.Y, a.Elevation), false);
            return Math.Sqrt(
                (c.X - point.X) * (c.X - point.X)
                + (c.Y - point.Y) * (c.Y - point.Y));
        }
        // Only the first surviving curve of each side is compared; a tie picks the plus side.
        _usePlus = Dist(_plus[0]) <= Dist(_minus[0]);
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
        foreach (var p in Chosen)
        {
            // The colour is set on the curve objects themselves, so curves kept after the jig keep
            // it.
            p.ColorIndex = 2;
            draw.Geometry.Draw(p);
        }
        draw.Geometry.Text(_cursor + new Vector3d(1.5 * _textHeight, 1.5 * _textHeight, 0),
                           Vector3d.ZAxis, Vector3d.XAxis, _textHeight, 1.0, 0, _label);
        return true;
    }

    /// <summary>Releases the preview curves; with keepChosen the curves on the
    /// picked side are kept and only the other side is released.</summary>
    public void Dispose(bool keepChosen)
    {
        if (_released) return;
        _released = true;
        // _released is set first, so any later call, including the parameterless Dispose, does
        // nothing.
        var drop = keepChosen ? (_usePlus ? _minus : _plus)
                              : _plus.Concat(_minus);
        foreach (var p in drop) p.Dispose();
    }

    public void Dispose() => Dispose(false);
}
