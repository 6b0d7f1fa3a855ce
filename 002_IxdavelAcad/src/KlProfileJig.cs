/*
 * Draws a drag preview of a bore profile around the picked point: the ground line, the red bore
 * axis, and a grey frame with a title line. Sampler stores the cursor, and WorldDraw redraws
 * everything relative to it. After the drag ends, Target returns the last sampled point.
 */
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

/// <summary>
/// Podgląd profilu przy przeciąganiu, przed wstawieniem: ziemia, oś i zarys
/// obwiedni względem punktu wstawienia (Target). Klik lewy = wstaw w tym momencie;
/// ENTER/ESC = anuluj.
/// </summary>
public sealed class KlProfileJig : DrawJig
{
    private readonly ProfileData _p;
    private readonly ClosedGroup _g;
    private readonly BoreResult _r;
    private readonly ProjectSettings _s;
    private readonly int _notes;
    private Point3d _cursor;
    private bool _started;

    public KlProfileJig(ProfileData p, ClosedGroup g, BoreResult r, ProjectSettings s, int notesLines)
    {
        _p = p; _g = g; _r = r; _s = s; _notes = notesLines;
    }

    public Point3d Target => _cursor;

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        var r = prompts.AcquirePoint(new JigPromptPointOptions(StringTable.KlProfileJig_0())
        {
            UserInputControls =
                UserInputControls.Accept3dCoordinates
        });
        if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;
        // Skips a redraw for sub-1e-9 moves. _started lets the first sample through even when it
        // equals the default origin.
        if (_started && r.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;
        _cursor = r.Value;
        _started = true;
        return SamplerStatus.OK;
    }

    protected override bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw)
    {
        var g = draw.Geometry;
        double kx, datum, ky;
        // Pt scales station by kx and height above datum by ky, so kx must be assigned before Pt
        // is called. For example, station 10 and z = datum + 2, with kx = 1 and ky = 10, gives an
        // offset of (10, 20).
        Point3d Pt(double st, double z) =>
            _cursor + new Vector3d(st * kx, (z - datum) * ky, 0);
        (kx, ky) = KlProfile.Scales(_p, _s);
        var th = _s.ToUnits(_s.TextHeightM);
        datum = KlProfile.Datum(_p, _g, _r);
        var L = _g.LengthM;

        // ziemia
        var bs = new List<double> { 0, L };
        // Adds only ground breakpoints lying more than 0.005 inside both ends, so none sit next to
        // the 0 and L ends. Distinct then drops exact repeats.
        bs.AddRange(_p.Ground.Select(b => b.StationM).Where(b => b > 0.005 && b < L - 0.005));
        bs = bs.Distinct().OrderBy(b => b).ToList();
        for (int i = 1; i < bs.Count; i++)
            g.WorldLine(Pt(bs[i - 1], BoreProfile.GroundAt(_p.Ground, bs[i - 1])),
                        Pt(bs[i], BoreProfile.GroundAt(_p.Ground, bs[i])));

        // oś (czerwona)
        draw.SubEntityTraits.Color = 1;
        for (int i = 1; i < _r.Axis.Count; i++)
            g.WorldLine(Pt(_r.Axis[i - 1].Item1, _r.Axis[i - 1].Item2),
                        Pt(_r.Axis[i].Item1, _r.Axis[i].Item2));

        // obwiednia
        var (L2, Rt, T2, Bm) = KlProfile.Extents(_p, _g, _r, _s, _notes);
        // The frame runs L2 left and Rt right of the cursor, between T2 above and Bm below it.
        var pBl = _cursor + new Vector3d(-L2, T2, 0);
        var pTr = _cursor + new Vector3d(Rt, T2, 0);
        var pBr = _cursor + new Vector3d(Rt, -Bm, 0);
        var pTl = _cursor + new Vector3d(-L2, -Bm, 0);
        draw.SubEntityTraits.Color = 8;
        g.WorldLine(pBl, pTr); g.WorldLine(pTr, pBr);
        g.WorldLine(pBr, pTl); g.WorldLine(pTl, pBl);
        // Baseline at the cursor's height, from the frame's left edge to the profile end at L *
        // kx.
        g.WorldLine(_cursor + new Vector3d(-L2, 0, 0), _cursor + new Vector3d(L * kx, 0, 0));
        // Colour 256 is ByLayer, so the text follows its layer.
        draw.SubEntityTraits.Color = 256;
        g.Text(pBl + new Vector3d(th, -2.2 * th, 0), Vector3d.ZAxis, Vector3d.XAxis, th, 1.0, 0,
            StringTable.KlProfileJig_1() + $"{_g.Title}" + StringTable.KlProfileJig_2() + $"{_p.ScaleH}" + StringTable.KlProfileJig_4() + $"{_p.ScaleV}"   );
        return true;
    }
}
