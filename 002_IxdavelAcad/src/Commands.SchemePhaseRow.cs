namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>The label of the phase row in the overhead-line scheme tables (EnumerateDocTables).</summary>
    private const string SchemePhaseRow = "Фаза";
}
