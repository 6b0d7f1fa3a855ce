namespace Ixdavel.Core.Placement;

/// <summary>What a placed pole does on the route: an end pole, a tangent (intermediate) pole, an
/// angle pole that stays intermediate, or an angle anchor.</summary>
public enum PoleRole
{
    Intermediate,
    End,
    AngleIntermediate,
    AngleAnchor,
}
