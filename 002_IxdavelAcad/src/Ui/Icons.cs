/*
 * Draws command icons as vector strokes on a 32×32 unit grid and hands them out as cached images.
 * Get checks a dictionary keyed by (key, size), and on a miss opens a DrawingVisual. It scales the
 * 32-unit grid to the requested pixel size and lets Paint draw the shapes for the key. Paint
 * compares the key against StringTable strings and calls the small helpers Line, Dot, Rect, Poly,
 * Hex and Arrow, which all take their pens from Pen. The result is rendered into a frozen
 * RenderTargetBitmap and stored. GetIcon reuses Get at 16 px, passes the bitmap through PNG into a
 * System.Drawing Icon and caches that separately; this class only ever adds to the two private
 * static caches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using App.Text;
using WpfImgSource = System.Windows.Media.ImageSource;
using WpfPoint = System.Windows.Point;
using WpfGeometry = System.Windows.Media.Geometry;
using WpfPathFigure = System.Windows.Media.PathFigure;
using WpfPathGeometry = System.Windows.Media.PathGeometry;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Wektorowe ikony poleceń rysowane w kodzie na siatce 32×32: kreska główna
/// niebieska, drugorzędna szara. Bitmapy buforowane według klucza i rozmiaru.
/// </summary>
public static class Icons
{
    /// <summary>
    /// Holds one bitmap per key and size pair, so the same key at 16 and 32 px produces two
    /// separate renders. Entries are only ever added here, so the dictionary grows with each
    /// distinct pair requested.
    /// </summary>
    private static readonly Dictionary<(string Key, int Size), WpfImgSource> Cache = new();

    /// <summary>Kolor kreski głównej (#4C8DFF).</summary>
    private static readonly System.Windows.Media.Color Main = System.Windows.Media.Color.FromRgb(0x4C, 0x8D, 0xFF);
    /// <summary>Kolor kreski drugorzędnej (#8A93A0).</summary>
    private static readonly System.Windows.Media.Color Dim = System.Windows.Media.Color.FromRgb(0x8A, 0x93, 0xA0);

    /// <summary>Pióro kreski — kolor główny lub drugorzędny, zaokrąglone końce
    /// i złącza.</summary>
    private static System.Windows.Media.Pen Pen(double w = 2.2, bool dim = false) => new(
        new SolidColorBrush(dim ? Dim : Main),
        w) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };

    /// <summary>
    /// Draws a straight stroke with round caps from the shared Pen factory: blue at width 2.2 by
    /// default, grey when dim is set. Widths are in grid units, so 2.2 becomes 1.1 px at size 16.
    /// </summary>
    private static void Line(DrawingContext dc, double x1, double y1, double x2, double y2, double w = 2.2, bool dim = false)
        => dc.DrawLine(Pen(w, dim), new WpfPoint(x1, y1), new WpfPoint(x2, y2));

    /// <summary>Kółko o promieniu r obrysowane kreską główną; z flagą —
    /// wypełnione kolorem głównym.</summary>
    private static void Dot(DrawingContext dc, double x, double y, double r, bool dim = false)
        => dc.DrawEllipse(dim ? new SolidColorBrush(Main) : null, Pen(), new WpfPoint(x, y), r, r);

    /// <summary>Prostokąt (sam obrys).</summary>
    private static void Rect(DrawingContext dc, double x, double y, double w, double h, bool dim = false)
        => dc.DrawRectangle(null, Pen(dim: dim), new Rect(x, y, w, h));

    /// <summary>Wielokąt zamknięty lub linia łamana.</summary>
    private static void Poly(DrawingContext dc, bool closed, double w, params double[] xy)
    {
        // Reads coordinates as consecutive x,y pairs: the first pair is the start point and each
        // later pair adds one straight segment. The array needs an even length of at least two; a
        // shorter array fails on the xy[1] read, and an odd length fails on xy[i + 1] in the loop.
        var fig = new WpfPathFigure { StartPoint = new WpfPoint(xy[0], xy[1]), IsClosed = closed };
        // The true flag marks each segment as stroked, so the pen is drawn along all of them.
        // Example: (9,22, 19,8, 26,13, 16,27) with closed=true gives three segments, and the
        // figure closes back to (9,22).
        for (int i = 2; i < xy.Length; i += 2) fig.Segments.Add(new LineSegment(new WpfPoint(xy[i], xy[i + 1]), true));
        // Draws with no fill brush, so even closed outlines stay hollow. This helper always uses
        // the main colour; only the width is chosen by the caller.
        dc.DrawGeometry(null, Pen(w), new WpfPathGeometry(new[] { fig }));
    }

    /// <summary>Pięciobok w kształcie domku, opcjonalnie wypełniony kolorem
    /// głównym o krycie 48/255.</summary>
    private static void Hex(DrawingContext dc, double x0, double y0, double s, bool fill = false)
    {
        // Starts at the top apex, centred horizontally over the s-wide base. Example with x0=6,
        // y0=5, s=20: apex (16,5), shoulders (26,13.4) and (6,13.4), base corners (26,25) and
        // (6,25).
        var fig = new WpfPathFigure { StartPoint = new WpfPoint(x0 + s / 2d, y0), IsClosed = true };
        // Walks clockwise from the right shoulder, at 42% of the height, through the two base
        // corners to the left shoulder. IsClosed on the figure supplies the final edge back to the
        // apex.
        foreach (var (hx, hy) in new[] { (x0 + s, y0 + s * 0.42d), (x0 + s, y0 + s), (x0, y0 + s), (x0, y0 + s * 0.42d) })
            fig.Segments.Add(new LineSegment(new WpfPoint(hx, hy), true));
        // The fill keeps the main RGB with alpha 48, so the shape is a faint tint of the stroke
        // colour. The outline is always drawn with the default main pen.
        dc.DrawGeometry(
            fill ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(48, Main.R, Main.G, Main.B)) : null,
            Pen(),
            new WpfPathGeometry(new[] { fig }));
    }

    /// <summary>Strzałka (grot) na końcu odcinka (x2,y2).</summary>
    private static void Arrow(DrawingContext dc, double x1, double y1, double x2, double y2)
    {
        // The shaft runs to the tip, and the two barbs then start from that same tip point.
        Line(dc, x1, y1, x2, y2);
        // Normalising needs distinct endpoints, because a zero-length vector has no direction to
        // scale to unit length.
        var v = new Vector(x2 - x1, y2 - y1);
        v.Normalize();
        // p is v turned by a right angle and serves as the sideways axis for the barbs.
        var p = new Vector(-v.Y, v.X);
        var tip = new WpfPoint(x2, y2);
        // Each barb ends 5 units back along the shaft and 3.5 units to one side. Example:
        // (8,16)→(19,16) gives v=(1,0), p=(0,1), so the barbs end at (14,19.5) and, on the next
        // line, at (14,12.5). The barb size does not depend on the shaft length.
        Line(dc, tip.X, tip.Y, tip.X - v.X * 5 + p.X * 3.5, tip.Y - v.Y * 5 + p.Y * 3.5);
        Line(dc, tip.X, tip.Y, tip.X - v.X * 5 - p.X * 3.5, tip.Y - v.Y * 5 - p.Y * 3.5);
    }

    /// <summary>Klucz → rysunek na danym płótnie; nieznany klucz daje kółko.</summary>
    private static void Paint(DrawingContext dc, string key)
    {
        // Tests the keys one by one with string equality, and each matched branch returns right
        // after drawing. If two StringTable entries held the same text, only the earlier branch
        // could ever run; a key that matches nothing falls through to the circle at the end.
        if (key == StringTable.IconKey01())
        {
            // The dim flag here turns the frame grey; the closed polygon and the arrow over it
            // stay blue.
            Rect(dc, 3, 5, 26, 22, true);
            Poly(dc, true, 2.2, 9, 22, 19, 8, 26, 13, 16, 27);
            Arrow(dc, 9, 22, 17, 11);
            return;
        }
        if (key == StringTable.IconKey02())
        {
            // The circle is drawn first, so the arrow-like polygon and the grey stem are painted
            // over its outline.
            Dot(dc, 16, 18, 10);
            Poly(dc, true, 2, 16, 4, 20, 18, 16, 15, 12, 18);
            Line(dc, 16, 15, 16, 26, 1.6, true);
            return;
        }
        if (key == StringTable.GetString231())
        {
            Rect(dc, 4, 5, 24, 22);
            Line(dc, 12, 5, 12, 27);
            Line(dc, 16, 11, 24, 11, dim: true);
            Line(dc, 16, 16, 24, 16, dim: true);
            Line(dc, 16, 21, 22, 21, dim: true);
            return;
        }
        if (key == StringTable.IconKey03())
        {
            Line(dc, 5, 9, 27, 9, dim: true);
            // In Dot the flag does not grey the shape: it fills the disc with the main colour. The
            // blue 2.2 outline adds 1.1 units, so a radius-3 dot reads about 8 units across.
            Dot(dc, 12, 9, 3, true);
            Line(dc, 5, 16, 27, 16, dim: true);
            Dot(dc, 21, 16, 3, true);
            Line(dc, 5, 23, 27, 23, dim: true);
            Dot(dc, 10, 23, 3, true);
            return;
        }
        if (key == StringTable.GetString189())
        {
            Rect(dc, 7, 5, 18, 22);
            Line(dc, 11, 5, 11, 27);
            Line(dc, 15, 11, 21, 11, dim: true);
            Line(dc, 15, 16, 21, 16, dim: true);
            return;
        }
        if (key == StringTable.IconKey04())
        {
            Dot(dc, 12, 16, 7);
            Dot(dc, 20, 16, 7);
            return;
        }
        if (key == StringTable.IconKey05())
        {
            Rect(dc, 3, 11, 8, 10);
            Line(dc, 11, 16, 23, 16);
            Dot(dc, 26, 16, 3);
            return;
        }
        if (key == StringTable.IconKey06())
        {
            Dot(dc, 5, 16, 2.5);
            Arrow(dc, 8, 16, 19, 16);
            Rect(dc, 21, 10, 8, 12);
            return;
        }
        if (key == StringTable.Text1033())
        {
            // Open polyline (closed=false): the four points form a zigzag with no closing edge.
            Poly(dc, false, 2.2, 4, 25, 12, 9, 20, 20, 28, 6);
            return;
        }
        if (key == StringTable.IconKey07())
        {
            Poly(dc, false, 2.2, 5, 24, 13, 11, 21, 19, 27, 7);
            Dot(dc, 5, 24, 2.5, true);
            Dot(dc, 13, 11, 2.5, true);
            Dot(dc, 21, 19, 2.5, true);
            return;
        }
        if (key == StringTable.IconKey08())
        {
            Line(dc, 3, 20, 15, 20);
            Dot(dc, 15, 20, 3, true);
            Line(dc, 15, 20, 24, 10, dim: true);
            Arrow(dc, 24, 10, 29, 5);
            return;
        }
        if (key == StringTable.IconKey09())
        {
            Line(dc, 3, 16, 17, 16);
            Dot(dc, 17, 16, 3, true);
            Line(dc, 20, 16, 29, 16, 1.6, true);
            Line(dc, 22, 10, 28, 22);
            Line(dc, 28, 10, 22, 22);
            return;
        }
        if (key == StringTable.IconKey10())
        {
            Line(dc, 3, 16, 13, 16);
            Line(dc, 19, 16, 29, 16);
            Dot(dc, 16, 16, 3, true);
            Arrow(dc, 9, 8, 14, 13);
            Arrow(dc, 23, 8, 18, 13);
            return;
        }
        if (key == StringTable.IconKey11())
        {
            Line(dc, 4, 12, 28, 12);
            Line(dc, 4, 20, 28, 20);
            Dot(dc, 10, 16, 3, true);
            Dot(dc, 22, 16, 3, true);
            return;
        }
        if (key == StringTable.IconKey12())
        {
            Line(dc, 4, 16, 12, 16);
            Line(dc, 12, 16, 20, 9);
            Line(dc, 20, 9, 28, 9);
            Line(dc, 12, 16, 20, 23);
            Line(dc, 20, 23, 28, 23);
            Dot(dc, 12, 16, 2.5, true);
            return;
        }
        if (key == StringTable.IconKey13())
        {
            Line(dc, 4, 12, 28, 12);
            Line(dc, 4, 20, 13, 20);
            Line(dc, 17, 16, 25, 24, dim: true);
            Line(dc, 25, 16, 17, 24, dim: true);
            return;
        }
        if (key == StringTable.IconKey14())
        {
            Line(dc, 4, 21, 28, 21);
            Line(dc, 16, 21, 16, 6);
            Dot(dc, 16, 21, 3, true);
            Dot(dc, 16, 6, 2.5);
            return;
        }
        if (key == StringTable.IconKey15())
        {
            Line(dc, 3, 16, 29, 16);
            Dot(dc, 7, 16, 3, true);
            Dot(dc, 16, 16, 3, true);
            Dot(dc, 25, 16, 3, true);
            return;
        }
        if (key == StringTable.IconKey16())
        {
            Line(dc, 3, 20, 29, 20);
            Dot(dc, 6, 20, 3, true);
            Dot(dc, 13, 20, 3, true);
            Dot(dc, 26, 20, 3, true);
            // This three-point polyline and the two-point one after it share the point (19,14).
            // Together they draw a small downward chevron at width 1.8 above the line.
            Poly(dc, false, 1.8, 19, 6, 19, 14, 16, 11);
            Poly(dc, false, 1.8, 19, 14, 22, 11);
            return;
        }
        if (key == StringTable.IconKey17())
        {
            Dot(dc, 16, 8, 4);
            Line(dc, 16, 12, 16, 19);
            Line(dc, 8, 19, 24, 19);
            Line(dc, 10.5, 23, 21.5, 23);
            Line(dc, 13, 27, 19, 27);
            return;
        }
        if (key == StringTable.IconKey18())
        {
            Dot(dc, 11, 16, 6);
            Line(dc, 17, 16, 26, 16);
            Dot(dc, 28, 16, 2.5);
            return;
        }
        if (key == StringTable.IconKey19())
        {
            Dot(dc, 16, 16, 5);
            Arrow(dc, 10, 16, 3, 16);
            Arrow(dc, 22, 16, 29, 16);
            return;
        }
        if (key == StringTable.IconKey20())
        {
            Line(dc, 3, 20, 29, 20);
            Dot(dc, 5, 20, 3, true);
            Dot(dc, 16, 20, 2.5);
            Dot(dc, 27, 20, 3, true);
            Line(dc, 5, 10, 16, 10);
            Line(dc, 16, 10, 27, 10);
            Line(dc, 5, 7, 5, 13);
            Line(dc, 16, 7, 16, 13);
            Line(dc, 27, 7, 27, 13);
            return;
        }
        if (key == StringTable.IconKey21())
        {
            Line(dc, 3, 22, 29, 22, 1.6);
            Dot(dc, 8, 22, 3);
            Line(dc, 8, 22, 22, 8, 1.6);
            Dot(dc, 22, 8, 3);
            return;
        }
        if (key == StringTable.IconKey22())
        {
            // A width of 3 makes this vertical stroke heavier than the default 2.2 of the thinner
            // parts beside it.
            Line(dc, 7, 28, 7, 5, 3);
            Line(dc, 7, 16, 13, 16, 1.6);
            Poly(dc, true, 2, 13, 9, 28, 9, 28, 23, 13, 23);
            Line(dc, 16, 14, 25, 14, 1.6);
            Line(dc, 16, 18, 22, 18, 1.6);
            return;
        }
        if (key == StringTable.IconKey23())
        {
            Line(dc, 8, 28, 8, 16, 3);
            Line(dc, 21, 28, 21, 9, 3);
            Line(dc, 4, 28, 28, 28, 1.6);
            Arrow(dc, 26, 14, 26, 4);
            return;
        }
        if (key == StringTable.IconKey24())
        {
            // The first and last pairs are both (3,16), so the open polyline still ends where it
            // started. The diagonal drawn afterwards crosses over it.
            Poly(dc, false, 2, 3, 16, 9, 10, 16, 8, 23, 10, 29, 16, 23, 22, 16, 24, 9, 22, 3, 16);
            Dot(dc, 16, 16, 3.5, true);
            Line(dc, 5, 27, 27, 5);
            return;
        }
        if (key == StringTable.IconKey25())
        {
            Line(dc, 3, 12, 29, 12);
            Line(dc, 3, 22, 29, 22);
            // The shaft is only 3.5 units long, but barbs reach back 5 units, so the heads spread
            // past the shaft start. The two arrows point toward the two horizontal lines.
            Arrow(dc, 16, 16, 16, 12.5);
            Arrow(dc, 16, 18, 16, 21.5);
            return;
        }
        if (key == StringTable.GetString117())
        {
            Poly(dc, true, 1.8, 4, 12, 16, 6, 28, 12, 16, 18);
            Poly(dc, false, 1.8, 4, 18, 16, 24, 28, 18);
            return;
        }
        if (key == StringTable.IconKey26())
        {
            Line(dc, 3, 10, 29, 10, 2.4);
            Line(dc, 3, 14, 29, 14);
            Line(dc, 3, 24, 29, 24);
            return;
        }
        if (key == StringTable.IconKey27())
        {
            Line(dc, 3, 10, 12, 10);
            Line(dc, 20, 10, 29, 10);
            Dot(dc, 13, 10, 2.5, true);
            Dot(dc, 19, 10, 2.5, true);
            Line(dc, 16, 12, 16, 28);
            Line(dc, 12, 28, 20, 28);
            return;
        }
        if (key == StringTable.IconKey28())
        {
            Dot(dc, 5, 10, 3);
            Dot(dc, 27, 10, 3, true);
            Poly(dc, false, 1.8, 8, 10, 12, 16, 16, 18, 20, 16, 24, 10);
            Line(dc, 3, 26, 29, 26);
            // At y=30 the round cap and the half width reach to 31.1, still inside the 32-unit
            // canvas; anything beyond 32 would be cut off by the bitmap edge.
            Line(dc, 3, 30, 29, 30);
            return;
        }
        if (key == StringTable.IconKey29())
        {
            Dot(dc, 10, 20, 5);
            Line(dc, 14, 17, 24, 9);
            Dot(dc, 26, 7, 2.5, true);
            return;
        }
        if (key == StringTable.IconKey30())
        {
            Poly(dc, true, 2, 3, 10, 11, 10, 11, 22, 3, 22);
            Line(dc, 11, 16, 15, 16);
            Line(dc, 20, 16, 29, 16);
            Line(dc, 15, 11, 20, 21);
            return;
        }
        if (key == StringTable.Text824())
        {
            // This branch and the next draw the same closed body. They differ only in the last
            // point of the arc above it: here it returns to y=15 and meets the body, while the
            // next one stops at y=11 and leaves a gap.
            Poly(dc, true, 2, 9, 15, 23, 15, 23, 27, 9, 27);
            Poly(dc, false, 2, 12, 15, 12, 9, 16, 5, 20, 9, 20, 15);
            return;
        }
        if (key == StringTable.IconKey31())
        {
            Poly(dc, true, 2, 9, 15, 23, 15, 23, 27, 9, 27);
            // The arc ends at (20,11), 4 units above the body's top edge at y=15, so the loop is
            // open on the right.
            Poly(dc, false, 2, 12, 15, 12, 9, 16, 5, 20, 9, 20, 11);
            return;
        }
        if (key == StringTable.IconKey32())
        {
            Line(dc, 4, 26, 28, 26);
            Line(dc, 10, 26, 10, 8);
            Line(dc, 22, 26, 22, 8);
            Line(dc, 10, 12, 22, 12);
            Arrow(dc, 16, 18, 16, 13);
            Arrow(dc, 16, 20, 16, 25);
            return;
        }
        if (key == StringTable.IconKey33())
        {
            Dot(dc, 9, 16, 6);
            Dot(dc, 9, 16, 3, true);
            Arrow(dc, 18, 11, 29, 11);
            Arrow(dc, 29, 21, 18, 21);
            return;
        }
        if (key == StringTable.IconKey34())
        {
            Poly(dc, false, 2.2, 5, 26, 16, 11, 27, 26);
            Dot(dc, 16, 11, 3, true);
            return;
        }
        if (key == StringTable.IconKey35())
        {
            // Traces an open arc of thirteen points around the right side. The small closed
            // triangle on the next line sits at the arc's upper-left start.
            Poly(dc, false, 2.2, 9, 9, 13, 6.5, 17, 6, 21, 7, 24.5, 10, 26, 14, 26, 18, 24.5, 22, 21, 25, 17, 26, 13, 25.5, 9.5, 23);
            Poly(dc, true, 1.6, 5, 5, 11, 12, 4, 13);
            return;
        }
        if (key == StringTable.IconKey36())
        {
            Poly(dc, false, 1.6, 4, 3, 17, 3, 21, 7, 21, 15);
            Poly(dc, false, 1.6, 4, 3, 4, 27, 13, 27);
            Line(dc, 8, 10, 17, 10, 1.2);
            Line(dc, 8, 14, 15, 14, 1.2);
            Line(dc, 8, 18, 12, 18, 1.2);
            // Traces a second open arc in the lower right. Together with the small closed triangle
            // that follows, it draws over the corner of the page outline made by the two earlier
            // polylines.
            Poly(dc, false, 2.2, 17, 18, 19.5, 16.2, 23, 15.6, 26.3, 17, 28, 20.5, 27.6, 24.3, 25, 27, 21.5, 27.8, 18.2, 26.6);
            Poly(dc, true, 1.4, 14, 15, 19.8, 15.3, 17.4, 20.6);
            return;
        }
        if (key == StringTable.IconKey37())
        {
            Poly(dc, false, 1, 5, 22, 16, 9, 27, 22);
            Line(dc, 3, 22, 29, 22);
            Dot(dc, 16, 22, 3, true);
            return;
        }
        if (key == StringTable.Text1038())
        {
            Line(dc, 3, 22, 29, 22);
            Dot(dc, 8, 22, 3, true);
            Dot(dc, 24, 22, 3, true);
            Poly(dc, false, 2.6, 11, 11, 15, 15, 22, 6);
            return;
        }
        if (key == StringTable.IconKey38())
        {
            Poly(dc, false, 2, 5, 14, 5, 28, 27, 28, 27, 14);
            Dot(dc, 12, 23, 2.6, true);
            Dot(dc, 20, 23, 2.6, true);
            Poly(dc, false, 2.6, 10, 8, 14, 12, 22, 3);
            return;
        }
        if (key == StringTable.IconKey39())
        {
            Line(dc, 5, 20, 27, 20);
            Line(dc, 5, 14, 5, 26);
            Line(dc, 27, 14, 27, 26);
            Line(dc, 5, 20, 9, 17);
            Line(dc, 5, 20, 9, 23);
            Line(dc, 27, 20, 23, 17);
            Line(dc, 27, 20, 23, 23);
            return;
        }
        if (key == StringTable.IconKey40())
        {
            Dot(dc, 4, 16, 2.5, true);
            Line(dc, 6, 16, 15, 16);
            // Fills the left half (7 of 14 units wide) with solid main colour and no pen. The
            // full-width outline drawn next frames both halves.
            dc.DrawRectangle(new SolidColorBrush(Main), null, new Rect(15, 9, 7, 14));
            Rect(dc, 15, 9, 14, 14);
            return;
        }
        if (key == StringTable.IconKey41())
        {
            // Hex is called unfilled here; the small rectangle inside sits on the Hex base, which
            // lies at y=25 (5+20).
            Hex(dc, 6, 5, 20);
            Rect(dc, 13, 18, 6, 7);
            return;
        }
        if (key == StringTable.IconKey42())
        {
            // The first, filled Hex is drawn before the second, unfilled one, so the second
            // outline lies on top where they overlap.
            Hex(dc, 3, 10, 15, true);
            Hex(dc, 13, 5, 16);
            return;
        }
        if (key == StringTable.IconKey43())
        {
            // Builds a six-vertex closed figure in place rather than through Poly, because Poly
            // never takes a fill brush.
            var ring = new WpfPathFigure { StartPoint = new WpfPoint(18, 3), IsClosed = true };
            foreach (var (x, y) in new[] { (8d, 18d), (15d, 18d), (13d, 29d), (24d, 13d), (17d, 13d) })
                ring.Segments.Add(new LineSegment(new WpfPoint(x, y), true));
            // Fills the figure with solid main colour and outlines it with a thinner 1.6 pen, so
            // it reads as a solid shape.
            dc.DrawGeometry(new SolidColorBrush(Main), Pen(1.6), new WpfPathGeometry(new[] { ring }));
            return;
        }
        if (key == StringTable.IconKey44())
        {
            Line(dc, 5, 8, 27, 8, 1.6);
            Line(dc, 5, 16, 27, 16, 3.2);
            Line(dc, 5, 25, 27, 25, 5.5);
            return;
        }
        if (key == StringTable.IconKey45())
        {
            Rect(dc, 3, 5, 7, 7);
            Line(dc, 10, 8, 13, 8);
            Line(dc, 6, 12, 6, 26);
            Line(dc, 6, 19, 13, 19);
            Line(dc, 6, 26, 13, 26);
            Rect(dc, 13, 5, 16, 23);
            Line(dc, 13, 12, 29, 12);
            Line(dc, 13, 19, 29, 19);
            Line(dc, 21, 5, 21, 28);
            return;
        }
        if (key == StringTable.IconKey46())
        {
            Line(dc, 12, 8, 29, 8, 1.6);
            Line(dc, 12, 16, 29, 16, 3.2);
            Line(dc, 12, 25, 29, 25, 5.5);
            Line(dc, 3, 4, 3, 10);
            Line(dc, 3, 22, 9, 13);
            Line(dc, 3, 22, 3, 28);
            Line(dc, 3, 28, 12, 28, 1.6, true);
            return;
        }
        if (key == StringTable.IconKey47())
        {
            Line(dc, 3, 16, 29, 16, 1.6, true);
            Line(dc, 11, 16, 21, 16, 5.5);
            Dot(dc, 11, 16, 3, true);
            Dot(dc, 21, 16, 3, true);
            return;
        }
        if (key == StringTable.IconKey48())
        {
            Line(dc, 4, 16, 28, 16, 5.5);
            Dot(dc, 4, 16, 3, true);
            Dot(dc, 28, 16, 3, true);
            return;
        }
        if (key == StringTable.IconKey49())
        {
            Rect(dc, 12, 3, 8, 6);
            Line(dc, 16, 9, 16, 15);
            Line(dc, 7, 15, 25, 15);
            Line(dc, 7, 15, 7, 22);
            Line(dc, 25, 15, 25, 22);
            Dot(dc, 7, 25, 3);
            Dot(dc, 25, 25, 3);
            return;
        }
        if (key == StringTable.IconKey50())
        {
            Rect(dc, 4, 6, 24, 16);
            Line(dc, 4, 11, 28, 11);
            Line(dc, 4, 16, 28, 16);
            Line(dc, 12, 6, 12, 22);
            Arrow(dc, 16, 24, 16, 30);
            return;
        }
        if (key == StringTable.IconKey51())
        {
            Poly(dc, true, 2.2, 8, 4, 19, 4, 24, 9, 24, 28, 8, 28);
            Line(dc, 12, 13, 20, 13, dim: true);
            Line(dc, 12, 18, 20, 18, dim: true);
            Line(dc, 12, 23, 17, 23, dim: true);
            return;
        }
        if (key == StringTable.IconKey52())
        {
            Dot(dc, 10, 16, 6);
            Poly(dc, true, 2.2, 19, 6, 25, 6, 29, 10, 29, 26, 19, 26);
            Line(dc, 22, 14, 26, 14, dim: true);
            Line(dc, 22, 19, 26, 19, dim: true);
            return;
        }
        if (key == StringTable.Text847())
        {
            Rect(dc, 4, 6, 24, 20);
            Line(dc, 4, 13, 28, 13);
            Line(dc, 4, 19, 28, 19);
            Line(dc, 12, 6, 12, 26);
            return;
        }
        if (key == StringTable.IconKey53())
        {
            Line(dc, 5, 9, 27, 9, 1.8);
            Dot(dc, 5, 9, 2, true);
            Line(dc, 5, 16, 27, 16, 3);
            Dot(dc, 5, 16, 2, true);
            Line(dc, 5, 23, 27, 23, 4.5);
            Dot(dc, 5, 23, 2, true);
            return;
        }
        if (key == StringTable.IconKey54())
        {
            Rect(dc, 4, 5, 24, 22);
            Line(dc, 4, 12, 28, 12);
            Line(dc, 13, 5, 13, 27);
            // The label text comes from StringTable and is set in a bold face from the StringTable
            // font family at size 12. The size is in grid units, so the surrounding scale
            // transform shrinks it along with the strokes. The final 1 is the pixels-per-DIP
            // value.
            var text = new FormattedText(
                StringTable.IconText(),
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(new System.Windows.Media.FontFamily(StringTable.Text769()), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                12,
                new SolidColorBrush(Main),
                1);
            // Places the text's top-left corner just inside the cell to the right of x=13 and
            // below y=12, where the two dividing lines cross.
            dc.DrawText(text, new WpfPoint(16.5, 12.5));
            return;
        }
        if (key == StringTable.GetString237())
        {
            Poly(dc, true, 2.2, 5, 7, 16, 10, 27, 7, 27, 24, 16, 27, 5, 24);
            Line(dc, 16, 10, 16, 27);
            Line(dc, 9, 14, 13, 15, 1.8, true);
            Line(dc, 19, 15, 23, 14, 1.8, true);
            return;
        }
        if (key == StringTable.GetString192())
        {
            Poly(dc, true, 2.2, 5, 6, 27, 6, 27, 21, 15, 21, 9, 27, 9, 21, 5, 21);
            Line(dc, 10, 11, 22, 11, 1.8, true);
            Line(dc, 10, 16, 18, 16, 1.8, true);
            return;
        }
        if (key == StringTable.GetString191())
        {
            Dot(dc, 10, 16, 5);
            Line(dc, 15, 16, 28, 16);
            Line(dc, 23, 16, 23, 21);
            Line(dc, 27, 16, 27, 20);
            return;
        }
        if (key == StringTable.IconKey55())
        {
            Dot(dc, 6, 25, 2.5, true);
            Line(dc, 6, 25, 14, 10);
            Line(dc, 14, 10, 28, 10);
            Line(dc, 17, 6, 26, 6, 1.8, true);
            Line(dc, 17, 15, 24, 15, 1.8, true);
            return;
        }
        if (key == StringTable.IconKey56())
        {
            Line(dc, 3, 22, 29, 22, 1.8, true);
            Dot(dc, 7, 22, 3, true);
            Dot(dc, 16, 22, 3, true);
            Dot(dc, 25, 22, 3, true);
            Line(dc, 6, 8, 7, 7, 1.8);
            Line(dc, 7, 7, 7, 14, 1.8);
            Poly(dc, false, 1.8, 14, 8, 18, 8, 14, 14, 18, 14);
            Poly(dc, false, 1.8, 23, 7, 27, 7, 25, 10, 27, 12, 23, 14);
            return;
        }
        if (key == StringTable.IconKey57())
        {
            Line(dc, 8, 28, 8, 8);
            Line(dc, 8, 8, 20, 8);
            Poly(dc, true, 2.2, 16, 8, 26, 8, 24, 13, 18, 13);
            Line(dc, 18, 18, 16, 22, 1.8, true);
            Line(dc, 21, 18, 21, 23, 1.8, true);
            Line(dc, 24, 18, 26, 22, 1.8, true);
            return;
        }
        if (key == StringTable.IconKey58())
        {
            Line(dc, 6, 4, 6, 28, 2.6);
            Line(dc, 3, 8, 6, 5, 1.2);
            Line(dc, 3, 14, 6, 11, 1.2);
            Line(dc, 3, 20, 6, 17, 1.2);
            Line(dc, 3, 26, 6, 23, 1.2);
            Line(dc, 6, 10, 18, 10);
            Poly(dc, true, 2.2, 16, 10, 27, 10, 25, 15, 18, 15);
            Line(dc, 19, 19, 17, 24, 1.8, true);
            Line(dc, 22, 19, 22, 25, 1.8, true);
            Line(dc, 25, 19, 27, 24, 1.8, true);
            return;
        }
        if (key == StringTable.IconKey59())
        {
            Dot(dc, 7, 22, 4, true);
            Line(dc, 7, 18, 7, 6);
            Line(dc, 7, 6, 12, 6);
            Arrow(dc, 12, 22, 20, 22);
            Dot(dc, 25, 22, 4);
            Line(dc, 25, 18, 25, 6);
            Line(dc, 25, 6, 30, 6, 1.8, true);
            return;
        }
        if (key == StringTable.IconKey60())
        {
            Poly(dc, true, 2.2, 6, 6, 20, 6, 17, 13, 9, 13);
            Line(dc, 13, 13, 13, 18, 1.8, true);
            Line(dc, 5, 24, 27, 24, dim: true);
            Dot(dc, 20, 24, 3, true);
            return;
        }
        if (key == StringTable.IconKey61())
        {
            Poly(dc, true, 2.2, 4, 24, 12, 12, 28, 12, 20, 24);
            Dot(dc, 16, 5, 2.5, true);
            Line(dc, 16, 8, 12, 18, 1.6, true);
            Line(dc, 16, 8, 16, 18, 1.6, true);
            Line(dc, 16, 8, 20, 18, 1.6, true);
            return;
        }
        if (key == StringTable.IconKey62())
        {
            Line(dc, 16, 3, 16, 10);
            Line(dc, 16, 22, 9, 11);
            Line(dc, 16, 22, 16, 29);
            Line(dc, 13, 7, 19, 13, 1.8);
            Line(dc, 19, 7, 13, 13, 1.8);
            return;
        }
        if (key == StringTable.GetString152())
        {
            Rect(dc, 9, 4, 17, 20, true);
            Rect(dc, 5, 8, 17, 20);
            Line(dc, 9, 14, 18, 14, 1.8, true);
            Line(dc, 9, 19, 18, 19, 1.8, true);
            Line(dc, 9, 24, 15, 24, 1.8, true);
            return;
        }
        if (key == StringTable.IconKey63())
        {
            Dot(dc, 8, 9, 3.5);
            Dot(dc, 8, 22, 3.5);
            Line(dc, 15, 9, 27, 9, dim: true);
            Line(dc, 15, 22, 27, 22, dim: true);
            return;
        }
        if (key == StringTable.IconKey64())
        {
            Line(dc, 5, 6, 5, 26);
            Dot(dc, 5, 8, 2.5, true);
            Dot(dc, 5, 16, 2.5, true);
            Dot(dc, 5, 24, 2.5, true);
            Line(dc, 11, 8, 27, 8, dim: true);
            Line(dc, 11, 16, 27, 16, dim: true);
            Line(dc, 11, 24, 22, 24, dim: true);
            return;
        }
        if (key == StringTable.IconKey65())
        {
            Line(dc, 5, 6, 5, 27);
            Line(dc, 27, 6, 27, 27);
            var curve = new WpfPathFigure { StartPoint = new WpfPoint(5, 9) };
            // A single quadratic curve from (5,9) to (27,9) with its control point at (16,26)
            // bends down between the two vertical lines. The figure has no IsClosed flag, so it
            // stays an open arc.
            curve.Segments.Add(new QuadraticBezierSegment(new WpfPoint(16, 26), new WpfPoint(27, 9), true));
            dc.DrawGeometry(null, Pen(), new WpfPathGeometry(new[] { curve }));
            Line(dc, 16, 9, 16, 17, 1.6, true);
            return;
        }
        if (key == StringTable.IconKey66())
        {
            Rect(dc, 3, 11, 7, 10);
            Poly(dc, false, 2.2, 10, 16, 15, 16, 15, 24, 22, 24, 22, 16, 25, 16);
            // The solid filled block has no pen, so its edges are not rounded the way the stroked
            // shapes are.
            dc.DrawRectangle(new SolidColorBrush(Main), null, new Rect(25, 11, 4, 10));
            return;
        }
        if (key == StringTable.IconKey67())
        {
            Poly(dc, false, 2.2, 4, 12, 14, 12, 22, 6, 28, 6);
            Poly(dc, false, 2.2, 4, 20, 16, 20, 24, 14, 28, 14);
            Arrow(dc, 9, 23, 9, 29);
            return;
        }
        if (key == StringTable.IconKey68())
        {
            Dot(dc, 16, 6, 3.6);
            Dot(dc, 16, 11, 3.6);
            Line(dc, 3, 17, 29, 17, 3);
            // Repeats the same grey post with a pair of blue barbs at three x positions spread
            // across the heavy bar.
            foreach (var x in new[] { 7d, 16d, 25d })
            {
                Line(dc, x, 17, x, 29, 1.6, true);
                Line(dc, x - 2, 22, x, 20, 1.6);
                Line(dc, x + 2, 22, x, 20, 1.6);
            }
            return;
        }
        if (key == StringTable.IconKey69())
        {
            Dot(dc, 9, 6, 3.4);
            Dot(dc, 23, 6, 3.4);
            Line(dc, 9, 9.5, 9, 14, 1.6);
            Line(dc, 23, 9.5, 23, 14, 1.6);
            Line(dc, 3, 14, 14, 14, 3);
            Line(dc, 18, 14, 29, 14, 3);
            Line(dc, 7, 14, 7, 22, 1.6, true);
            Line(dc, 25, 14, 25, 22, 1.6, true);
            Arrow(dc, 9, 27, 23, 27);
            return;
        }
        if (key == StringTable.IconKey70())
        {
            Line(dc, 3, 22, 29, 22, 3.2, true);
            Dot(dc, 12, 22, 2.2);
            Poly(dc, false, 2.2, 12, 22, 20, 12, 29, 12);
            Arrow(dc, 24, 12, 29, 12);
            return;
        }
        if (key == StringTable.IconKey71())
        {
            Line(dc, 3, 6, 29, 6, 3.2, true);
            Rect(dc, 3, 14, 7, 13);
            Rect(dc, 12.5, 14, 7, 13);
            Rect(dc, 22, 14, 7, 13);
            // The three tiny dots line up under the three rectangles, at each rectangle's
            // horizontal centre.
            foreach (var x in new[] { 6.5, 16d, 25.5 })
                Dot(dc, x, 23, 1.6);
            return;
        }
        if (key == StringTable.IconKey72())
        {
            Line(dc, 3, 16, 13, 16, 3.2, true);
            Poly(dc, false, 2, 13, 16, 19, 9, 29, 9);
            Poly(dc, false, 2, 13, 16, 19, 23, 29, 23);
            return;
        }
        if (key == StringTable.IconKey73())
        {
            Poly(dc, false, 2, 3, 6, 11, 6, 17, 16);
            Poly(dc, false, 2, 3, 26, 11, 26, 17, 16);
            Line(dc, 3, 16, 17, 16, 2);
            Line(dc, 17, 16, 29, 16, 3.2, true);
            return;
        }
        if (key == StringTable.IconKey74())
        {
            Line(dc, 3, 24, 29, 24, 3.2, true);
            Line(dc, 3, 29, 11, 29, 1.6);
            Line(dc, 21, 29, 29, 29, 1.6);
            Poly(dc, false, 2.4, 8, 11, 14, 17, 25, 4);
            return;
        }
        if (key == StringTable.IconKey75())
        {
            Line(dc, 3, 25, 29, 25, 3.2, true);
            Rect(dc, 8, 4, 16, 13);
            Poly(dc, false, 1.8, 14, 7, 18, 7, 16, 10, 18, 13, 14, 13);
            Line(dc, 16, 17, 16, 22, 1.6);
            return;
        }
        if (key == StringTable.IconKey76())
        {
            Line(dc, 3, 25, 10, 25, 3.2);
            Line(dc, 12, 25, 20, 25, 3.2, true);
            Line(dc, 22, 25, 29, 25, 3.2);
            Poly(dc, true, 1.6, 13, 4, 13, 18, 16, 15, 19, 21, 21, 20, 18, 14, 22, 14);
            return;
        }
        if (key == StringTable.IconKey77())
        {
            Poly(dc, false, 2.2, 4, 7, 10, 7, 14, 15, 28, 15);
            Poly(dc, false, 2.2, 4, 25, 10, 25, 14, 17, 28, 17);
            Line(dc, 14, 11, 26, 11, 1.6, true);
            Line(dc, 14, 21, 26, 21, 1.6, true);
            return;
        }
        if (key == StringTable.IconKey78())
        {
            Line(dc, 4, 8, 12, 8, 3.2);
            Line(dc, 4, 16, 12, 16, 3.2);
            Line(dc, 4, 24, 12, 24, 3.2);
            Line(dc, 16, 8, 28, 8, dim: true);
            Line(dc, 16, 16, 28, 16, dim: true);
            Line(dc, 16, 24, 24, 24, dim: true);
            return;
        }
        if (key == StringTable.GetString234())
        {
            Rect(dc, 4, 6, 24, 20);
            Line(dc, 4, 12, 28, 12);
            Line(dc, 8, 17, 15, 17, 1.8, true);
            Line(dc, 8, 22, 13, 22, 1.8, true);
            Rect(dc, 19, 16, 6, 6, true);
            return;
        }
        if (key == StringTable.IconKey79())
        {
            Line(dc, 3, 20, 10, 20);
            Rect(dc, 10, 15, 12, 10);
            Line(dc, 10, 20, 22, 20, 1.6, true);
            Line(dc, 22, 20, 29, 20);
            Arrow(dc, 16, 4, 16, 12);
            return;
        }
        if (key == StringTable.IconKey80())
        {
            Poly(dc, false, 2.2, 3, 8, 9, 8, 9, 25, 23, 25, 23, 8, 29, 8);
            Line(dc, 9, 19, 23, 19, 1.6, true);
            return;
        }
        if (key == StringTable.Text849())
        {
            Poly(dc, false, 2.2, 3, 7, 8, 7, 8, 26, 24, 26, 24, 7, 29, 7);
            Dot(dc, 13, 21, 2.5, true);
            Dot(dc, 19, 21, 2.5, true);
            Line(dc, 10, 14, 22, 14, dim: true);
            return;
        }
        if (key == StringTable.IconKey81())
        {
            Line(dc, 3, 16, 29, 16);
            Line(dc, 16, 4, 16, 28, dim: true);
            Dot(dc, 16, 16, 5);
            return;
        }
        if (key == StringTable.IconKey82())
        {
            Line(dc, 3, 8, 12, 8);
            Line(dc, 20, 8, 29, 8);
            Poly(dc, false, 2.2, 3, 16, 9, 16, 12, 24, 20, 24, 23, 16, 29, 16);
            Line(dc, 12, 5, 12, 11, 1.8, true);
            Line(dc, 20, 5, 20, 11, 1.8, true);
            Line(dc, 12, 8, 20, 8, 1.6, true);
            return;
        }
        if (key == StringTable.IconKey83())
        {
            Rect(dc, 6, 4, 20, 24);
            Line(dc, 10, 4, 10, 28);
            Line(dc, 14, 10, 22, 10, 1.8, true);
            Line(dc, 14, 15, 22, 15, 1.8, true);
            Line(dc, 14, 20, 22, 20, 1.8, true);
            Dot(dc, 6, 10, 1.2, true);
            Dot(dc, 6, 22, 1.2, true);
            return;
        }
        if (key == StringTable.IconKey84())
        {
            Rect(dc, 4, 6, 24, 20);
            Line(dc, 4, 13, 28, 13);
            Line(dc, 12, 6, 12, 26);
            Line(dc, 17, 17, 23, 23, 1.8);
            Line(dc, 23, 17, 17, 23, 1.8);
            return;
        }
        if (key == StringTable.IconKey85())
        {
            Rect(dc, 4, 6, 24, 20);
            Line(dc, 4, 13, 28, 13);
            Line(dc, 12, 6, 12, 26);
            Poly(dc, false, 1.8, 15, 17, 17, 17, 17, 23, 23, 23, 23, 17, 25, 17);
            return;
        }
        if (key == StringTable.IconKey86())
        {
            Dot(dc, 10, 12, 6);
            Dot(dc, 10, 12, 2.5, true);
            Dot(dc, 22, 12, 6);
            Dot(dc, 22, 12, 2.5, true);
            Line(dc, 5, 25, 27, 25, dim: true);
            return;
        }
        if (key == StringTable.IconKey87())
        {
            Rect(dc, 5, 4, 22, 24);
            Poly(dc, false, 1.8, 8, 10, 10, 12, 13, 8);
            Line(dc, 16, 10, 24, 10, 1.8, true);
            Poly(dc, false, 1.8, 8, 17, 10, 19, 13, 15);
            Line(dc, 16, 17, 24, 17, 1.8, true);
            Line(dc, 16, 24, 24, 24, 1.8, true);
            return;
        }
        if (key == StringTable.IconKey88())
        {
            Rect(dc, 5, 4, 22, 24);
            Line(dc, 9, 10, 23, 10, 1.8, true);
            Line(dc, 9, 16, 23, 16, 1.8, true);
            Line(dc, 16, 20, 16, 26, 2.4);
            Line(dc, 13, 23, 19, 23, 2.4);
            return;
        }

        // Fallback for any unmatched key: a blue ring of radius 9 at the grid centre, so an
        // unknown key still yields a visible image.
        Dot(dc, 16, 16, 9);
    }

    /// <summary>Ikona w danym rozmiarze (RenderTargetBitmap).</summary>
    public static WpfImgSource Get(string key, int size)
    {
        // A hit returns the same frozen bitmap instance for every later caller with the same key
        // and size.
        if (Cache.TryGetValue((key, size), out var cached)) return cached;
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            // Maps the 32-unit grid onto the requested pixel size. Example: size 24 gives scale
            // 0.75, so the centre (16,16) lands at (12,12) and a 2.2 stroke becomes 1.65 px. The
            // Pop after Paint balances this push before the context closes.
            dc.PushTransform(new ScaleTransform(size / 32d, size / 32d));
            Paint(dc, key);
            dc.Pop();
        }
        // At 96 DPI one device-independent unit equals one pixel, so the bitmap is exactly
        // size×size pixels and matches the scaled 32-unit drawing. Premultiplied BGRA keeps the
        // transparent background around the strokes.
        var rtb = new RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
        rtb.Render(dv);
        // Freezing makes the bitmap read-only, so the one cached instance can be shared by many
        // image controls and used from other threads.
        rtb.Freeze();
        // Stored only after rendering and freezing finish, so the cache never holds a half-built
        // image.
        Cache[(key, size)] = rtb;
        return rtb;
    }

    /// <summary>Ikony System.Drawing (16 px) — pamięć podręczna według klucza.</summary>
    private static readonly Dictionary<string, Icon> IconCache = new();

    public static Icon GetIcon(string key)
    {
        // Keyed by the string alone because the size is fixed at 16 px; this cache sits alongside
        // the WPF cache that Get fills.
        if (IconCache.TryGetValue(key, out var cached)) return cached;
        var png = new System.Windows.Media.Imaging.PngBitmapEncoder();
        // The cast holds because Get only returns RenderTargetBitmap instances, which derive from
        // BitmapSource. This also fills Get's own cache for (key, 16).
        png.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create((System.Windows.Media.Imaging.BitmapSource)Get(key, 16)));
        using var ms = new MemoryStream();
        // Encodes to PNG in memory as the bridge from the WPF bitmap to a System.Drawing bitmap,
        // and keeps the alpha channel on the way.
        png.Save(ms);
        // Rewinds the stream so that the Bitmap constructor reads the PNG from its first byte
        // rather than from the end left by Save.
        ms.Position = 0;
        using var bmp = new System.Drawing.Bitmap(ms);
        // GetHicon makes a separate native icon handle from the pixels, which is why the source
        // Bitmap can be disposed when the method returns. Icon.FromHandle wraps that handle for
        // the returned Icon.
        var icon = Icon.FromHandle(bmp.GetHicon());
        // The same Icon object is returned on every later call for this key.
        IconCache[key] = icon;
        return icon;
    }
}
