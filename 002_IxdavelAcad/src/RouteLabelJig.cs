/*
 * Drags a leader along a route polyline. Sampler snaps the public Tip to the closest point on the
 * route at its elevation for each cursor move. WorldDraw draws a circle at Tip, a 60° arm, a
 * horizontal shelf and two text lines. The lower line comes from WireAt, which converts the
 * distance along the route to meters and looks up the span containing it.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Ixdavel.Core;

namespace Ixdavel.Acad;

/// <summary>
/// Виноска, що рухається вздовж лінії: точка на лінії, злам під 60°, полиця з двома рядками;
/// нижній рядок — дріт прольоту під точкою.
/// </summary>
public sealed class RouteLabelJig : DrawJig
{
	readonly Polyline _route;
	readonly string _top, _wire;
	/// <summary>
	/// Span start and end in meters along the route, with the wire text.
	/// </summary>
	readonly List<(double A, double B, string W)> _spans;
	readonly double _mpu, _h;
	Point3d _cursor;

	public Point3d Tip { get; private set; }

	public RouteLabelJig(Polyline route, string top, string wire, List<(double A, double B, string W)> spans, double metersPerUnit, double textHeight)
	{
		_route = route; _top = top; _wire = wire; _spans = spans; _mpu = metersPerUnit;
		// A non-positive height is replaced by 1 so the drawn sizes never collapse to zero.
		_h = textHeight > 0 ? textHeight : 1;
		Tip = _cursor = route.StartPoint;
	}

	protected override SamplerStatus Sampler(JigPrompts prompts)
	{
		var opts = new JigPromptPointOptions("Вкажіть вузол приеднання")
		{ UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NoZeroResponseAccepted };
		var res = prompts.AcquirePoint(opts);
		if (res.Status != PromptStatus.OK) return SamplerStatus.Cancel;     // Esc — курсор лишається
		// Moves smaller than 1e-9 report NoChange and skip a redraw.
		if (res.Value.DistanceTo(_cursor) < 1e-9) return SamplerStatus.NoChange;
		_cursor = res.Value;
		// Extend is false, so Tip stays on the polyline itself.
		Tip = _route.GetClosestPointTo(new Point3d(_cursor.X, _cursor.Y, _route.Elevation), false);
		return SamplerStatus.OK;
	}

	string WireAt(Point3d pt)
	{
		try
		{
			// Example: 40 units at 0.5 m per unit gives 20 m, matched by span (15, 25); bounds
			// allow 0.01 m slack.
			var d = _route.GetDistAtPoint(pt) * _mpu;
			foreach (var (a, b, w) in _spans)
				if (d >= a - 0.01 && d <= b + 0.01) return w;
		}
		catch { }
		// Failures and gaps between spans fall back to the default wire text.
		return _wire;
	}

	protected override bool WorldDraw(WorldDraw draw)
	{
		var wire = WireAt(Tip);
		double arm = 3.5 * _h;
		var knee = Tip + new Vector3d(arm * Math.Cos(Math.PI / 3), arm * Math.Sin(Math.PI / 3), 0);
		// Example: a 10-character longer line at height 2 gives (8 + 1) × 2 = 18 units.
		double len = (Math.Max(_top.Length, wire.Length) * 0.8 + 1) * _h;
		var g = draw.Geometry;
		g.Circle(Tip, 0.3 * _h, Vector3d.ZAxis);
		g.WorldLine(Tip, knee);
		g.WorldLine(knee, knee + new Vector3d(len, 0, 0));
		g.Text(knee + new Vector3d(0.5 * _h, 0.35 * _h, 0), Vector3d.ZAxis, Vector3d.XAxis, _h, 1.0, 0, _top);
		g.Text(knee + new Vector3d(0.5 * _h, -1.35 * _h, 0), Vector3d.ZAxis, Vector3d.XAxis, _h, 1.0, 0, wire);
		return true;
	}
}
