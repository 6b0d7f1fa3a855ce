using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

/// <summary>Данные трасс по id и заметки подписей пролётов.</summary>
public static partial class Drawing
{
    /// <summary>Опора, которой начата трасса <paramref name="routeId"/>, иначе Null.</summary>
    public static ObjectId StartPoleId(Transaction tr, ObjectId routeId) =>
        tr.GetObject(routeId, OpenMode.ForRead) is Polyline pl ? StartPoleOf(tr, pl) : ObjectId.Null;

    /// <summary>Данные трассы (пустые, если их нет).</summary>
    public static Dictionary<string, string> ReadRouteData(Transaction tr, ObjectId routeId) =>
        NzStore.Read(tr, tr.GetObject(routeId, OpenMode.ForRead)) ?? new Dictionary<string, string>();

    /// <summary>Заметки, накопленные при расстановке подписей пролётов; список очищается.</summary>
    public static List<string> TakeSpanLabelNotes()
    {
        var notes = new List<string>(SpanLabelNotes);
        SpanLabelNotes.Clear();
        return notes;
    }
}
