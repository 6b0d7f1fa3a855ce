namespace Ixdavel.Acad;

public sealed partial class KlLineRecord
{
    /// <summary>A cable line proper: not an overhead line kept as a line record (PoleLayout.IsLine).</summary>
    public bool IsCable => !PoleLayout.IsLine(this);
}
