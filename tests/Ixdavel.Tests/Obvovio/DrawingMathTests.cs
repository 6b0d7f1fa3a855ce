/*
 * Checks the geometry helpers in DrawingMath: angle wrapping, keeping a direction upright against
 * the view, rotating offsets in and out, and the extents of a rotated line.
 */
using System;
using AcadTools;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace Ixdavel.Tests;

public class DrawingMathTests
{
    /// <summary>
    /// Angles wrap into one turn from 0, and values a tiny amount from either end snap to 0, so a
    /// full turn less a rounding error does not read as almost 2π.
    /// </summary>
    [Theory]
    [InlineData(-Math.PI / 2, 3 * Math.PI / 2)]
    [InlineData(5 * Math.PI, Math.PI)]
    [InlineData(2 * Math.PI - 1e-13, 0)]
    [InlineData(1e-13, 0)]
    public void NormalizeAngle_WrapsIntoOneTurnAndSnapsItsEnds(double a, double expected) =>
        Assert.Equal(expected, DrawingMath.NormalizeAngle(a), 12);

    /// <summary>
    /// A direction that would read upside down is turned by π. For example, 170° against view 0
    /// becomes −10° and −100° becomes 80°.
    /// </summary>
    [Theory]
    [InlineData(170, 0, -10)]     // pointing left reads flipped
    [InlineData(80, 0, 80)]
    [InlineData(-100, 0, 80)]
    [InlineData(200, 90, 20)]     // judged against the view angle, not the world's x axis
    public void AlignAngleToVector_NeverReadsUpsideDown(double dirDeg, double viewDeg, double expectedDeg)
    {
        double r(double d) => d * Math.PI / 180;
        var v = new Vector3d(Math.Cos(r(dirDeg)), Math.Sin(r(dirDeg)), 0);
        Assert.Equal(r(expectedDeg), DrawingMath.AlignAngleToVector(v, r(viewDeg)), 9);
    }

    [Fact]
    public void RelativeRotatedPoint_UndoesRotateOffset_AndExtentsHoldTheRotatedLine()
    {
        var o = new Point3d(10, 5, 0);
        var p = o + DrawingMath.RotateOffset(3, 4, 0.7);
        // RelativeRotatedPoint undoes RotateOffset at the same angle, recovering the offset (3,
        // 4).
        var back = DrawingMath.RelativeRotatedPoint(p, o, 0.7);
        Assert.Equal(3, back.X, 9);
        Assert.Equal(4, back.Y, 9);
        // The arguments 10 and 1, turned by π/2, give a box 10 long up the y axis and 1 to either
        // side of it in x.
        var e = DrawingMath.BuildExtents(Point3d.Origin, 10, 1, Math.PI / 2);
        Assert.Equal((-1.0, 0.0, 1.0, 10.0), (Math.Round(e.MinPoint.X, 9), Math.Round(e.MinPoint.Y, 9), Math.Round(e.MaxPoint.X, 9), Math.Round(e.MaxPoint.Y, 9)));
    }
}
