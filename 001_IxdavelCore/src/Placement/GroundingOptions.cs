/*
 * Holds the per-pole input for grounding placement and the distance settings with their defaults.
 * A node is linked to another node through ParentId and carries flags and lengths describing its
 * situation. The shown code only stores these values and applies no rules to them.
 */
namespace Ixdavel.Core.Placement;

/// <summary>Описание опоры для заземления.</summary>
public sealed class GroundNode
{
    public string Id { get; set; } = "";
    public string Number { get; set; } = "";
    public string? ParentId { get; set; }
    public double LengthM { get; set; }
    public bool IsFirstFromTp { get; set; }
    public bool HasServiceDrops { get; set; }
    public bool ImportantBuilding { get; set; }
    public bool IsBranchEnd { get; set; }
    public double BranchLengthM { get; set; }
    public bool IsServicePole { get; set; }
    public bool Crossing { get; set; }
    public string Manual { get; set; } = "";
}

public sealed class GroundingOptions
{
    public double IntervalM { get; set; } = 120d;
    public double EndDistanceM { get; set; } = 50d;
    public double ServicePoleDistanceM { get; set; } = 40d;
    public double BranchRepeatLengthM { get; set; } = 200d;
    public bool GroundFirstPole { get; set; } = true;
}
