using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadTools;

namespace Ixdavel.Acad;

/// <summary>Контуры надписей на плане (четыре угла против часовой стрелки) и их взаимное положение.</summary>
public static partial class Drawing
{
    /// <summary>Ширина знака текста в долях высоты (как у шрифта надписей).</summary>
    const double OutlineCharWidth = 0.8;

    /// <summary>Прямоугольник w×h от угла <paramref name="at"/>, повёрнутый на <paramref name="angle"/>.</summary>
    static Point2d[] Rect(Point3d at, double w, double h, double angle, double dx = 0, double dy = 0)
    {
        var u = new Vector2d(Math.Cos(angle), Math.Sin(angle));
        var v = new Vector2d(-u.Y, u.X);
        var o = new Point2d(at.X, at.Y) - u * (dx * w) - v * (dy * h);
        return new[] { o, o + u * w, o + u * w + v * h, o + v * h };
    }

    /// <summary>Контур однострочного текста (или атрибута) от точки вставки по его повороту.</summary>
    static Point2d[] GetRotatedCorners(Entity text, Point3d position, double angle)
    {
        switch (text)
        {
            case DBText t:
                return Rect(position, t.TextString.Length * t.Height * t.WidthFactor * OutlineCharWidth, t.Height, angle);
            case MText m:
                return Rect(position, m.ActualWidth, m.ActualHeight, angle,
                    ((int)m.Attachment - 1) % 3 * 0.5, m.Attachment <= AttachmentPoint.TopRight ? 1 : m.Attachment <= AttachmentPoint.MiddleRight ? 0.5 : 0);
            default:
                return GetSquareCorners(position, 0);
        }
    }

    /// <summary>Контур многострочного текста по выравниванию и направлению, расширенный на <paramref name="margin"/>.</summary>
    static Point2d[] GetTextCorners(MText m, double margin)
    {
        double w = m.ActualWidth + 2 * margin, h = m.ActualHeight + 2 * margin;
        double dx = ((int)m.Attachment - 1) % 3 * 0.5;
        double dy = m.Attachment <= AttachmentPoint.TopRight ? 1 : m.Attachment <= AttachmentPoint.MiddleRight ? 0.5 : 0;
        return Rect(m.Location, w, h, DrawingMath.GetTextAngle(m), dx, dy);
    }

    /// <summary>Квадрат со стороной <paramref name="size"/> с центром в <paramref name="center"/>.</summary>
    static Point2d[] GetSquareCorners(Point3d center, double size) =>
        Rect(center, size, size, 0, 0.5, 0.5);

    /// <summary>
    /// Контуры ближе друг к другу, чем <paramref name="gap"/> (или пересекаются): по каждой оси — нормали
    /// сторон обоих контуров — их проекции, раздвинутые на gap, перекрываются.
    /// </summary>
    static bool AreSeparated(Point2d[] a, Point2d[] b, double gap)
    {
        if (a == null || b == null || a.Length == 0 || b.Length == 0) return false;
        foreach (var poly in new[] { a, b })
        {
            for (int i = 0; i < poly.Length; i++)
            {
                var e = poly[(i + 1) % poly.Length] - poly[i];
                if (e.Length < 1e-12) continue;
                var n = new Vector2d(-e.Y, e.X).GetNormal();
                double aMin = a.Min(p => n.DotProduct(p.GetAsVector())), aMax = a.Max(p => n.DotProduct(p.GetAsVector()));
                double bMin = b.Min(p => n.DotProduct(p.GetAsVector())), bMax = b.Max(p => n.DotProduct(p.GetAsVector()));
                if (aMax + gap < bMin || bMax + gap < aMin) return false;
            }
        }
        return true;
    }

    /// <summary>Первая сторона контура идёт вдоль направления <paramref name="angle"/> (с точностью до 5° и разворота).</summary>
    static bool IsNearlyAligned(double angle, Point2d[] box)
    {
        if (box == null || box.Length < 2) return false;
        var e = box[1] - box[0];
        if (e.Length < 1e-12) return false;
        double d = Math.Abs(DrawingMath.NormalizeAngle(Math.Atan2(e.Y, e.X) - angle));
        d = Math.Min(d, Math.Abs(Math.PI - d));
        return d <= 5 * Math.PI / 180;
    }
}
