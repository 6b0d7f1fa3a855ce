/*
 * Holds the inputs of one bore profile: depths, angles, radius, bottom settings, ground points and
 * obstacles, plus drawing and label settings with defaults.
 */
using System.Collections.Generic;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>Input data of a bore profile.</summary>
public sealed class ProfileData
{
    public double EntryDepthM { get; set; }
    public double ExitDepthM { get; set; }
    public double EntryAngleDeg { get; set; }
    public double ExitAngleDeg { get; set; }
    public double RadiusM { get; set; }
    public double? BottomElevM { get; set; }
    public double? BottomDepthM { get; set; }
    public double? MinDepthM { get; set; }
    public double PipeEndsM { get; set; }
    public string Id { get; set; } = StringTable.GetString30();
    public string Shape { get; set; } = StringTable.DefaultShape();
    /// <summary>
    /// When true, KlProfileNumbers.BottomElev ignores BottomElevM and returns the lowest ground
    /// minus BottomDepthM, or null if no depth is set.
    /// </summary>
    public bool BottomByDepth { get; set; } = true;
    /// <summary>
    /// The list itself cannot be replaced, only filled. LowGround checks the ground at both ends
    /// and every point strictly between them.
    /// </summary>
    public List<Ixdavel.Core.Kl.GroundPoint> Ground { get; } = new List<Ixdavel.Core.Kl.GroundPoint>();
    public List<Ixdavel.Core.Kl.ProfileObstacle> Obstacles { get; } = new List<Ixdavel.Core.Kl.ProfileObstacle>();
    public int ScaleH { get; set; } = 500;
    public int ScaleV { get; set; } = 100;
    public string Soil { get; set; } = StringTable.GetString30();
    public string Transport { get; set; } = StringTable.DefaultTransport();
    public bool UseProfileLength { get; set; } = true;
}
