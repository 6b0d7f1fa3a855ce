namespace Ixdavel.Acad;

public sealed partial class TrenchRecord
{
    /// <summary>
    /// A cable-line trench confirmed in the drawing. Work trenches are the pending ones the tool
    /// made itself (they are erased on rebuild), so they are the only ones widened or merged
    /// automatically.
    /// </summary>
    public bool IsKl => !Work;
}
