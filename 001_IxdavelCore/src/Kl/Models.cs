using System.Collections.Generic;

namespace Ixdavel.Core.Kl;

/// <summary>
/// Ground profile point: station along the route from start (m) and ground elevation (m).
/// </summary>
public sealed class GroundPoint
{
    public double StationM { get; set; }
    public double ElevM { get; set; }
}

/// <summary>
/// Reference line of an obstacle: top, axis or bottom.
/// </summary>
public static class ObstacleRefs
{
    public const string Top = "top";
    public const string Axis = "axis";
    public const string Bottom = "bottom";

    /// <summary>
    /// Anything unknown, null included, becomes Top, so stored data always maps to one of the three
    /// lines.
    /// </summary>
    public static string Normalize(string r) =>
        r == Axis ? Axis : (r == Bottom ? Bottom : Top);

    /// <summary>
    /// Titles follow the same fallback as Normalize, so an unknown value is shown as the top line.
    /// </summary>
    public static string Title(string r) =>
        r == Axis ? "Полка1" : (r == Bottom ? "Полка2" : "Базовая");
}

public sealed class ProfileObstacle
{
    public double StationM { get; set; }
    /// <summary>
    /// ProfileObstacle describes one obstacle on the ground profile at a station along the route.
    /// </summary>
    public bool Surface { get; set; }
    public double Value { get; set; }
    public double SizeMm { get; set; }
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    /// <summary>
    /// Known is set to true by default.
    /// </summary>
    public bool Known { get; set; } = true;

    /// <summary>
    /// True - Value is depth below the ground surface, false - Value is an elevation in meters.
    /// </summary>
    public bool ByDepth { get; set; } = true;

    /// <summary>
    /// The reference line is stored as text; ObstacleRefs.Normalize maps any other value to Top.
    /// </summary>
    public string Ref { get; set; } = ObstacleRefs.Top;

    /// <summary>Normative clearance [m] and where it comes from.</summary>
    public double? ClearanceM { get; set; }

    public string ClearanceSource { get; set; } = "";
}

/// <summary>Bore trajectory shape.</summary>
public static class BoreShapes
{
    public const string Straight = "straight";
    public const string Curved = "curved";
    /// <summary>The curved profile, built of entry and exit bends with a bottom stretch.</summary>
    public const string Complex = Curved;

    /// <summary>
    /// Any value other than "straight", null included, is treated as curved, which is also the
    /// default shape.
    /// </summary>
    public static string Normalize(string s) => s == Straight ? Straight : Curved;
}

/// <summary>
/// Input of the bore calculation: length, entry/exit depths and angles,
/// bend radius, ground profile and obstacles.
/// </summary>
public sealed class BoreInput
{
    public double LengthM { get; set; }
    public double EntryDepthM { get; set; }
    public double ExitDepthM { get; set; }
    public double EntryAngleDeg { get; set; }
    public double ExitAngleDeg { get; set; }
    public double RadiusM { get; set; }
    public double BottomElevM { get; set; }

    /// <summary>Outer bundle diameter [mm].</summary>
    public double BundleMm { get; set; }

    public string Shape { get; set; } = BoreShapes.Curved;

    public List<GroundPoint> Ground { get; } = new List<GroundPoint>();
    public List<ProfileObstacle> Obstacles { get; } = new List<ProfileObstacle>();
}

/// <summary>Segment of the bore axis.</summary>
public sealed class BoreSegment
{
    public double FromM { get; set; }
    public double ToM { get; set; }
    public double LengthM { get; set; }
    public double AngleDeg { get; set; }
    public double RadiusM { get; set; }
    public string Kind { get; set; } = "Начало";
    public string Text { get; set; } = "";
}

/// <summary>
/// ObstacleCheck holds the result for one obstacle: its elevation, the pipe's elevation there and
/// the clearance between them.
/// </summary>
public sealed class ObstacleCheck
{
    public ProfileObstacle Obstacle { get; set; } = new ProfileObstacle();
    /// <summary>
    /// ElevM and ClearM are nullable, so they may be missing while PipeElevM is always set.
    /// </summary>
    public double? ElevM { get; set; }
    public double PipeElevM { get; set; }
    public double? ClearM { get; set; }
    public bool Under { get; set; }
    /// <summary>
    /// Ok is nullable, so besides pass and fail it may hold no verdict at all.
    /// </summary>
    public bool? Ok { get; set; }
    public string Text { get; set; } = "";
}

public sealed class BoreResult
{
    /// <summary>
    /// A result counts as built only when the axis has at least two points, so an empty or
    /// single-point axis means nothing was built.
    /// </summary>
    public bool Built => Axis.Count >= 2;
    public double LengthM { get; set; }
    public double MinPlanLengthM { get; set; }
    public double MaxDepthM { get; set; }
    public double MaxDepthAtM { get; set; }
    public List<(double StationM, double ElevM)> Axis { get; } = new List<(double StationM, double ElevM)>();
    public List<BoreSegment> Segments { get; } = new List<BoreSegment>();
    public List<ObstacleCheck> Checks { get; } = new List<ObstacleCheck>();
    public List<string> Errors { get; } = new List<string>();
    public List<string> Warnings { get; } = new List<string>();
    public double EntryAngleDeg { get; set; }
    public double ExitAngleDeg { get; set; }
}
