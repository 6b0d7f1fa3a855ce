/*
 * Supplies the angle that labels should follow and the geometry for placing MText along it.
 * GetViewAngle chooses the angle in this order: the static Override if it is set, then a system
 * variable of the active document, then the UCS X direction, and finally 0. The other helpers
 * rotate offsets by that angle, keep text reading upright and measure the box a rotated label
 * covers.
 */
using System;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcadTools;

internal static class DrawingMath
{
    internal static double? Override;

    /// <summary>The layer of the illuminance labels a road lighting calculation places.</summary>
    internal const string SigRoad = "NZ_ОСВЕЩЁННОСТЬ";

    internal static double GetViewAngle(Database db)
    {
        var o = Override;
        // A set Override skips all drawing state. It is still normalized, so −π/2 becomes 3π/2.
        if (o is { } ov) return NormalizeAngle(ov);
        try
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The system variable is read only when the active document owns db, TileMode is off
            // and a second variable exceeds 1.
            if (doc != null && doc.Database == db && !db.TileMode
                && Convert.ToInt32(Application.GetSystemVariable(StringTable.TwistCheckVariable())) > 1)
            {
                // The value is negated before it is normalized, so 0.5 becomes 2π − 0.5 ≈ 5.783.
                return NormalizeAngle(-Convert.ToDouble(Application.GetSystemVariable(StringTable.ViewAngleVariable())));
            }
        }
        catch (System.Exception ex)
        {
            TraceLog.Write(StringTable.ViewAngleReadError() + ex.Message);
        }
        try
        {
            var d = db.Ucsxdir;
            // A near-zero X direction returns 0 instead of calling Atan2. A direction of (0, 1)
            // gives π/2.
            return Math.Abs(d.X) + Math.Abs(d.Y) < 1e-12 ? 0.0 : NormalizeAngle(Math.Atan2(d.Y, d.X));
        }
        catch (System.Exception ex)
        {
            TraceLog.Write(StringTable.UcsAngleReadError() + ex.Message);
            return 0.0;
        }
    }

    internal static void SetTextAngle(MText t, double wa)
        => t.Direction = new Vector3d(Math.Cos(wa), Math.Sin(wa), 0.0);

    internal static MText WithTextAngle(MText t, double wa) { SetTextAngle(t, wa); return t; }

    internal static double GetTextAngle(MText t) => Math.Atan2(t.Direction.Y, t.Direction.X);

    internal static double NormalizeAngle(double wa)
    {
        // C# % keeps the sign of the dividend, so a negative input is lifted by 2π. Results within
        // 1e-12 of 0 or 2π snap to 0.
        wa %= 2.0 * Math.PI;
        if (wa < 0.0) wa += 2.0 * Math.PI;
        return (wa < 1e-12 || 2.0 * Math.PI - wa < 1e-12) ? 0.0 : wa;
    }

    internal static Vector3d RotateOffset(double u, double v, double wa) => new(
        wa == 0 ? u : (u * Math.Cos(wa) - v * Math.Sin(wa)),
        wa == 0 ? v : (u * Math.Sin(wa) + v * Math.Cos(wa)), 0.0);

    internal static Point2d RelativeRotatedPoint(Point3d p, Point3d o, double wa)
    {
        var dx = p.X - o.X;
        var dy = p.Y - o.Y;
        if (wa == 0) return new Point2d(dx, dy);
        // Rotates by −wa, which gives p in a frame turned by wa. For example, wa = π/2 and p − o =
        // (0, 1) gives (1, 0).
        return new Point2d(dx * Math.Cos(wa) + dy * Math.Sin(wa), -dx * Math.Sin(wa) + dy * Math.Cos(wa));
    }

    /// <summary>Угол направления, развёрнутый для чтения, в диапазоне (-π..π].</summary>
    internal static double AlignAngleToVector(Vector3d v, double wa)
    {
        var a = Math.Atan2(v.Y, v.X) - wa;
        while (a > Math.PI) a -= 2.0 * Math.PI;
        while (a <= -Math.PI) a += 2.0 * Math.PI;
        // Directions more than 90° from the view are turned by π so the text reads left to right.
        // With wa = 0 and v = (−1, 0), a goes from π to 2π and the result is 0. Straight down
        // (−π/2) becomes π/2.
        if (a > Math.PI / 2.0 + 1e-6 || a <= -Math.PI / 2.0 + 1e-6) a += Math.PI;
        var r = a + wa;
        while (r > Math.PI) r -= 2.0 * Math.PI;
        while (r <= -Math.PI) r += 2.0 * Math.PI;
        return r;
    }

    internal static Extents3d BuildExtents(Point3d p, double width, double h, double wa)
    {
        // The four corners span width along the angle and ±h across it from p. Their minimum and
        // maximum give an axis-aligned box with Z set to 0.
        var pts = new[]
        {
            p + RotateOffset(0.0, -h, wa), p + RotateOffset(0.0, h, wa), p + RotateOffset(width, -h, wa), p + RotateOffset(width, h, wa)
        };
        return new Extents3d(
            new Point3d(pts.Min(q => q.X), pts.Min(q => q.Y), 0.0),
            new Point3d(pts.Max(q => q.X), pts.Max(q => q.Y), 0.0));
    }
}
