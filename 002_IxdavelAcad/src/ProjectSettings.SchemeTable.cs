namespace Ixdavel.Acad;

public sealed partial class ProjectSettings
{
    /// <summary>Scheme tables of lighting lines are drawn stepped (set for the current drawing of the scheme).</summary>
    public bool SchemeTableStepped { get; set; }
}
