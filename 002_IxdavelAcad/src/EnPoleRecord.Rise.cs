namespace Ixdavel.Acad;

public sealed partial class EnPoleRecord
{
    /// <summary>Cable rises installed on the pole: 1 when the pole has a rise (RiseM &gt; 0), else none.</summary>
    public int? RiseInstall => RiseM > 0 ? 1 : null;
}
