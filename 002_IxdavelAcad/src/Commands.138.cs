using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using TransientDrawingMode = Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode;
using TransientManager = Autodesk.AutoCAD.GraphicsInterface.TransientManager;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Расстояние точки до ломаной (проекция на каждый сегмент).</summary>
    internal static double DistanceToPolyline(Point2d point2d, List<Point2d> points2d)
    {
        // A single point gives the plain distance to it. With no points the loop never runs and
        // double.MaxValue is returned.
        double num = points2d.Count == 1 ? point2d.GetDistanceTo(points2d[0]) : double.MaxValue;

        for (int index = 1; index < points2d.Count; ++index)
        {
            Point2d    point2d1  = points2d[index - 1];
            Vector2d   vector2d  = points2d[index] - point2d1;
            double     num1      = vector2d.DotProduct(vector2d);
            // The projection parameter is clamped to [0, 1] so the nearest point stays between the
            // segment's ends. A segment with squared length below 1E-18 uses its start point,
            // which avoids dividing by zero. Example: for segment (0,0)–(10,0) and point (15,3),
            // the raw value 1.5 clamps to 1, giving a distance to (10,0) of about 5.83.
            double     num2      = num1 < 1E-18 ? 0.0 : Math.Max(0.0, Math.Min(1.0, (point2d - point2d1).DotProduct(vector2d) / num1));
            Point2d    point2d2  = point2d1 + vector2d * num2;
            num = Math.Min(num, point2d.GetDistanceTo(point2d2));
        }
        return num;
    }

    private void ResetTpRecord() =>
        this.ConnectSelectedTp(null);

    private void DrawPreview() =>
        this.RunRouting(false);

    private void ErasePreview() =>
        this.RunRouting(true);

    /// <summary>Имя без четырёхсимвольного префикса.</summary>
    internal static string StripShortPrefix(string text) =>
        text.StartsWith("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal) ? text.Substring(4) : text;

    /// <summary>Имя без четырёхсимвольного префикса.</summary>
    internal static string StripShortPrefixCopy(string text) =>
        text.StartsWith("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal) ? text.Substring(4) : text;

    /// <summary>Имя с префиксом и завершающим разделителем.</summary>
    internal static string WrapWithSeparators(string text) =>
        "\x00A0\x00A0\x00A0\x00A0" + text + (text.EndsWith("\x00A0") ? "" : "\x00A0");

    /// <summary>Часть имени до разделителя.</summary>
    internal static string TrimAfterMarker(string text)
    {
        int num = text.IndexOf("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal);
        // With no marker, or a marker at index 0, the whole text is returned. A prefixed name is
        // therefore never cut to empty.
        return num <= 0 ? text : text.Substring(0, num);
    }

    /// <summary>Участок «к абоненту»: цель либо число домов; для нулевой нагрузки — пометка холостого участка.</summary>
    internal static string DescribeSubstationTarget(SubstationLine sub)
    {
        string  text;

        if (sub.Target.Length <= 0)
        {
            // No target and no houses gives empty text.
            if (sub.Load.Houses <= 0)
            {
                text = "";
            }
            else
            {
                DefaultInterpolatedStringHandler isH = new DefaultInterpolatedStringHandler(13, 1);
                isH.AppendLiteral("ГО_МКД_");
                isH.AppendFormatted(sub.Load.Houses);
                text = isH.ToStringAndClear();
            }
        }
        else
        {
            text = sub.Target;
        }
        // A load of at most 1E-09 kW counts as zero and appends the idle suffix: "/ТП" when a
        // target exists, followed by IdleNote or the default suffix.
        return text + (sub.Load.Kw <= 1E-09
                           ? (sub.Target.Length > 0
                                  ? "/ТП"
                                  : "")
                           + (sub.IdleNote.Length > 0
                                  ? sub.IdleNote
                                  : "_ГО_СП_Б_1…3")
                           : "");
    }

    internal static string FormatCount(int count)
    {
        // Zero or negative counts show as a dash.
        if (count <= 0)
        {
            return "-";
        }
        return count.ToString(App.Ru);
    }

    internal static string TrimToMarker(string text)
    {
        int index = text.IndexOf("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal);
        return index <= 0 ? text : text.Substring(0, index);
    }

    internal static string FormatCountLabel(int count)
    {
        if (count <= 0)
        {
            return "";
        }
        return $"Количество домов по проекту: {count} шт.";
    }

    internal static int MapCheckStatusCode(CheckStatus status)
    {
        // Statuses not listed map to 0.
        return status switch
        {
            CheckStatus.Ok      => 1,
            CheckStatus.Warning => 2,
            CheckStatus.Error   => 3,
            _                   => 0
        };
    }

    internal static string FormatPositive(double value)
    {
        // Values up to 1E-09 show as a dash.
        return value > 1E-09 ? FormatNumber(value, "0.0") : "-";
    }

    internal static string StripLeadingTag(string text) =>
        text.StartsWith("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal) ? text.Substring(4) : text;

    internal static string StripSixCharPrefix(string text) =>
        text.StartsWith("Фидер ", StringComparison.Ordinal) ? text.Substring(6) : text;

    internal static Dictionary<string, string> BuildCoordinateMap(Point3d point)
    {
        return new Dictionary<string, string>
        {
            ["x"] = point.X.ToString("0.###", CultureInfo.InvariantCulture),
            ["y"] = point.Y.ToString("0.###", CultureInfo.InvariantCulture)
        };
    }

    private static double ParseDoubleOrZero(string key, ref TableProperties props)
    {
        // A missing key or unparsable text gives 0. The invariant culture means a comma decimal
        // does not parse.
        return double.TryParse(props.textMap.GetValueOrDefault(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                   ? value
                   : 0.0;
    }

    internal static double FindRowByPart(List<BomRow> rows, string name)
    {
        // Only top-level rows count. Rows sharing the name are summed, and the result is 0 when
        // none match.
        return rows.Where(row => row.Level == 0 && row.Name == name).Sum(row => row.Qty);
    }

    internal static string DescribeSectionPlan(SectionPlan plan)
    {
        return $"changed={plan.Changed}; marks=[{string.Join(", ", plan.MarkChanges)}]; warnings=[{string.Join(", ", plan.Warnings)}]";
    }

    internal static string DescribeVariant(OptimizedVariant variant)
    {
        return variant.Title + ": " + string.Join("; ",
            variant.Failures
                   .Concat(variant.Lines.SelectMany(line => line.Failures))
                   .Concat(variant.ServiceIssues)
                   .Concat(variant.Notes));
    }

    internal static double ParseFourthColumn(string[] row)
    {
        // Commas become dots so both decimal marks parse. A failure gives NaN, which keeps it
        // apart from a real zero.
        return double.TryParse(row[3].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                   ? value
                   : double.NaN;
    }

    internal static double SumSplitLines(string text)
    {
        if (text.Length == 0)
        {
            return 0.0;
        }
        // Unparsable lines count as 0.
        return text.Split('\n').Sum(line =>
            double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0.0);
    }

    internal static int CountNodes(CalcInput input)
    {
        // Sums Count over every consumer of every node.
        return input.Nodes.Sum(node => node.Consumers.Sum(consumer => consumer.Count));
    }

    internal static string JoinNodeNames(CalcInput input)
    {
        return string.Join(", ", input.Nodes.Select(node => node.Name));
    }
}
