/*
 * Extension that returns the widest start or end width over all polyline vertices, or 0 when there
 * are none.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadTools;

internal static class PolylineMath
{
    public static double MaxWidth(this Polyline p)
    {
        double r = 0;
        for (int i = 0; i < p.NumberOfVertices; i++) r=Math.Max(r,Math.Max(p.GetStartWidthAt(i),p.GetEndWidthAt(i)));
        return r;
    }
}
