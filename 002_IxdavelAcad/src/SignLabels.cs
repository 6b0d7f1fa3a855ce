using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Выноски-обозначения ТП и ВРУ на плане: у каждой ТП и каждого ВРУ — одна выноска (имя сверху,
/// мощность или назначение снизу), созданная <see cref="CableLayout.CreateLabel"/> с видом <see cref="What"/>.
/// </summary>
public static class SignLabels
{
    /// <summary>Вид выноски-обозначения в её данных.</summary>
    public const string What = "sign";

    /// <summary>Ключ данных знака: отметка, что обозначение уже ставилось (сохраняется при перезаписи данных).</summary>
    public const string MarkKey = "signmark";

    /// <summary>Переносит отметку обозначения из прежних данных вставки в новые.</summary>
    public static void KeepMark(Transaction tr, DBObject obj, Dictionary<string, string> data)
    {
        if (NzStore.Read(tr, obj)?.GetValueOrDefault(MarkKey) is { } mark) data[MarkKey] = mark;
    }

    /// <summary>Текст обозначения ТП: имя и мощность трансформаторов.</summary>
    public static CableLayout.LabelItem TpItem(TpRecord tp) =>
        new() { Top = tp.Name ?? "", Bottom = FeedChecks.InfoText(tp), What = What };

    /// <summary>Текст обозначения ВРУ: заголовок щита и дополнительные строки.</summary>
    public static CableLayout.LabelItem VruItem(VruRecord v, List<string> lines, ProjectSettings s) =>
        new() { Top = DistributionBoard.Title(v), Bottom = string.Join(StringTable.LineBreak(), lines ?? new List<string>()), What = What };

    static bool IsSign(Transaction tr, DBObject o, out ObjectId owner)
    {
        owner = ObjectId.Null;
        var d = NzStore.Read(tr, o);
        if (d == null || d.GetValueOrDefault(StringTable.Text786()) != What) return false;
        owner = NzStore.ReadLink(tr, o);
        return true;
    }

    internal static Dictionary<ObjectId, ObjectId> Signs(Database db, Transaction tr, List<ObjectId> orphans)
    {
        var map = new Dictionary<ObjectId, ObjectId>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.IsErased || !IsSign(tr, tr.GetObject(id, OpenMode.ForRead), out var owner)) continue;
            if (owner.IsNull || owner.IsErased || map.ContainsKey(owner)) orphans?.Add(id);
            else map[owner] = id;
        }
        return map;
    }

    /// <summary>У объекта есть выноска-обозначение.</summary>
    public static bool HasLabel(Database db, Transaction tr, ObjectId owner) => Signs(db, tr, null).ContainsKey(owner);

    /// <summary>
    /// Приводит обозначения к ТП и ВРУ: недостающие создаются у вставки, тексты обновляются,
    /// обозначения без объекта (и лишние) удаляются.
    /// </summary>
    public static int Fix(Database db, Transaction tr, ProjectSettings s)
    {
        var orphans = new List<ObjectId>();
        var signs = Signs(db, tr, orphans);
        int changed = 0;
        foreach (var id in orphans) { tr.GetObject(id, OpenMode.ForWrite).Erase(); changed++; }
        var wanted = FeedChecks.All(db, tr).Select(tp => (tp.Id, tp.Position, Item: TpItem(tp)))
            .Concat(DistributionBoard.All(db, tr).Select(v => (v.Id, Position: ((BlockReference)tr.GetObject(v.Id, OpenMode.ForRead)).Position, Item: VruItem(v, new List<string>(), s))))
            .ToList();
        List<Extents3d> boxes = null;
        foreach (var (owner, at, item) in wanted)
        {
            if (signs.TryGetValue(owner, out var labelId))
            {
                if (tr.GetObject(labelId, OpenMode.ForRead) is BlockReference br
                    && Labels.UpdateLeader(db, tr, br, Labels.GetTipPoint(br) ?? at, item.Top, item.Bottom)) changed++;
                continue;
            }
            boxes ??= Labels.LeaderBoxes(db, tr);
            CableLayout.CreateLabel(db, tr, s, owner, at, item, boxes);
            changed++;
        }
        return changed;
    }
}
