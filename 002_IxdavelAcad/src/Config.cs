using App.Text;

namespace Ixdavel.Acad;

/// <summary>DXF class names and record kinds the drawing report (Commands.Test) looks for.</summary>
public static class Config
{
    /// <summary>DXF class name of a block reference.</summary>
    public const string InsertDxf = NzStore.DxfInsert;

    /// <summary>DXF class name of a lightweight polyline.</summary>
    public const string PolylineDxf = NzStore.DxfLwPolyline;

    /// <summary>Kind of a house mark: the label HouseLabels links to a pole (block or leader).</summary>
    public static string KindHouseMark => StringTable.WQ();
}
