using App.Text;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

/// <summary>
/// Names the plan edits (<see cref="KlPlanEdits"/>) read the pipe symbols, pits and laying marks
/// of the cable plan by.
/// </summary>
public static class KlOverview
{
    /// <summary>DXF class name of the polylines pipe outlines and pits are drawn with.</summary>
    public const string AcDbPolyline = "LWPOLYLINE";
    /// <summary>Layer of the pipe outlines.</summary>
    public const string LayerName = CableLayout.LayerPipes;
    /// <summary>Record key that holds the kind of a symbol.</summary>
    public const string KindKey = NzStore.FieldKind;
    /// <summary>Kind of a pipe outline, as the pipe symbols are written.</summary>
    public static string KindPipe => StringTable.PipeSymbolKind();
    /// <summary>Kind of a pit outline.</summary>
    public const string KindPit = NzStore.XListPit;
    /// <summary>Laying marks drawn with a sign along the line: pipe stretches.</summary>
    public const string KindOverview = LayingKinds.Pipe;
    /// <summary>Laying marks of closed crossings (drilling, puncture).</summary>
    public const string KindRadial = LayingKinds.Closed;
    /// <summary>Tag prefix of a sign that stands for one crossing.</summary>
    public const string Mark = "x:";
    /// <summary>Tag prefix of a merged sign that stands for several crossings, listed after it.</summary>
    public const string OverMarkPrefix = "xs:";
    public const string OverMarkSep = ",";
    /// <summary>Marker in a pit's stored text when the pit starts the protection.</summary>
    public const string PitFromMark = ">";
}
