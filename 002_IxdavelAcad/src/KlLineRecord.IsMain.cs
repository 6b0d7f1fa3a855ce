namespace Ixdavel.Acad;

public sealed partial class KlLineRecord
{
    /// <summary>A line of its own, not a copy made from another line (such as a reserve copy).</summary>
    public bool IsMain => !Copied;
}
