namespace Ixdavel.Acad;

public sealed partial class KlPlan
{
    /// <summary>
    /// The shared stretch lies in a trench drawn with its own wall outlines (one with more than
    /// one layout), so the line's own outline leaves that stretch out.
    /// </summary>
    public bool IncludesLine(SharedSpan? shared) =>
        shared != null
        && Layouts.TryGetValue(CableLayout.HandleOf(shared.Trench.Id), out var layouts)
        && layouts.Count > 1;
}
