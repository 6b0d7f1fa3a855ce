namespace Ixdavel.Acad;

/// <summary>Имена классов DXF объектов чертежа (ObjectId.ObjectClass.DxfName).</summary>
public static class DxfNames
{
    public const string Insert = "INSERT";
    public const string Mtext = "MTEXT";
    public const string Text = "TEXT";
    public const string Polyline = "LWPOLYLINE";
}
