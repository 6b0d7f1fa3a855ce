using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

/// <summary>
/// Правки пользователя над знаками, которые ставит программа: какой знак чей (<see cref="RecordAlias"/>),
/// какие знаки пользователь стёр (<see cref="NoteErased"/>, вне <see cref="Program"/>), и список скрытых
/// ключей чертежа — то, что программа больше не рисует (запись в словаре чертежа).
/// </summary>
public static class SymbolEdits
{
    const string HiddenRecord = "NZ_HIDDEN";

    static int _programDepth;
    static readonly Dictionary<Database, Dictionary<ObjectId, (string Kind, ObjectId Owner)>> Aliases = new();
    static readonly Dictionary<Database, Dictionary<string, HashSet<ObjectId>>> ErasedByKind = new();
    static readonly Dictionary<Database, HashSet<ObjectId>> ErasedOwners = new();
    static readonly List<string> Notes = new();

    sealed class ProgramScope : IDisposable
    {
        bool _done;
        public void Dispose()
        {
            if (_done) return;
            _done = true;
            if (--_programDepth < 0) _programDepth = 0;
        }
    }

    /// <summary>Правки внутри области — программные: стирания в ней не считаются правками пользователя.</summary>
    public static IDisposable Program()
    {
        _programDepth++;
        return new ProgramScope();
    }

    /// <summary>Ключ скрытия знака владельца.</summary>
    public static string Key(ObjectId owner) => "sym|" + owner.Handle.ToString();

    /// <summary>Запоминает, что знак <paramref name="symbol"/> вида <paramref name="kind"/> принадлежит <paramref name="owner"/>.</summary>
    public static void RecordAlias(Database db, ObjectId symbol, string kind, ObjectId owner)
    {
        if (!Aliases.TryGetValue(db, out var map)) Aliases[db] = map = new Dictionary<ObjectId, (string, ObjectId)>();
        map[symbol] = (kind, owner);
    }

    /// <summary>Стирание (erased) или восстановление знака; программные правки не отмечаются.</summary>
    public static void NoteErased(Database db, DBObject obj, bool erased)
    {
        if (db == null || obj == null || _programDepth > 0) return;
        if (!Aliases.TryGetValue(db, out var map) || !map.TryGetValue(obj.ObjectId, out var alias)) return;
        if (!ErasedByKind.TryGetValue(db, out var byKind)) ErasedByKind[db] = byKind = new Dictionary<string, HashSet<ObjectId>>();
        if (!byKind.TryGetValue(alias.Kind ?? "", out var owners)) byKind[alias.Kind ?? ""] = owners = new HashSet<ObjectId>();
        if (!ErasedOwners.TryGetValue(db, out var all)) ErasedOwners[db] = all = new HashSet<ObjectId>();
        if (erased) { owners.Add(alias.Owner); all.Add(alias.Owner); }
        else { owners.Remove(alias.Owner); all.Remove(alias.Owner); }
    }

    /// <summary>Владельцы, чей знак вида <paramref name="kind"/> пользователь стёр и которого сейчас нет среди <paramref name="present"/>.</summary>
    public static List<ObjectId> CollectByKind(Database db, Transaction tr, string kind, IEnumerable<ObjectId> present)
    {
        if (!ErasedByKind.TryGetValue(db, out var byKind) || !byKind.TryGetValue(kind ?? "", out var owners)) return new List<ObjectId>();
        var now = new HashSet<ObjectId>(present ?? Enumerable.Empty<ObjectId>());
        return owners.Where(o => !now.Contains(o) && !o.IsNull && !o.IsErased && o.Database == db).ToList();
    }

    /// <summary>Забывает отмеченные стирания знаков вида <paramref name="kind"/>.</summary>
    public static void ForgetKind(Database db, string kind)
    {
        if (ErasedByKind.TryGetValue(db, out var byKind)) byKind.Remove(kind ?? "");
    }

    /// <summary>Стёртые пользователем знаки скрываются: ключи их владельцев уходят в скрытые.</summary>
    public static int HideErasedEntities(Database db, Transaction tr)
    {
        if (!ErasedOwners.TryGetValue(db, out var owners) || owners.Count == 0) return 0;
        int n = HideNewNames(db, tr, owners.Select(Key).ToList());
        owners.Clear();
        return n;
    }

    /// <summary>Скрытые ключи чертежа.</summary>
    public static HashSet<string> Hidden(Database db, Transaction tr)
    {
        var set = new HashSet<string>(StringComparer.Ordinal);
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (nod.Contains(HiddenRecord) && tr.GetObject(nod.GetAt(HiddenRecord), OpenMode.ForRead) is Xrecord x && x.Data != null)
            foreach (TypedValue tv in x.Data)
                if (tv.TypeCode == (int)DxfCode.Text && tv.Value is string s) set.Add(s);
        return set;
    }

    static void Save(Database db, Transaction tr, HashSet<string> set)
    {
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
        var rb = new ResultBuffer(set.OrderBy(k => k, StringComparer.Ordinal).Select(k => new TypedValue((int)DxfCode.Text, k)).ToArray());
        if (nod.Contains(HiddenRecord))
            ((Xrecord)tr.GetObject(nod.GetAt(HiddenRecord), OpenMode.ForWrite)).Data = rb;
        else
        {
            var x = new Xrecord { Data = rb };
            nod.SetAt(HiddenRecord, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
    }

    /// <summary>Добавляет ключи в скрытые; возвращает число новых.</summary>
    public static int HideNewNames(Database db, Transaction tr, IEnumerable<string> keys)
    {
        var set = Hidden(db, tr);
        int added = keys.Count(set.Add);
        if (added > 0) Save(db, tr, set);
        return added;
    }

    /// <summary>Снимает со скрытия ключи, подходящие под <paramref name="match"/>; возвращает их число.</summary>
    public static int Unhide(Database db, Transaction tr, Func<string, bool> match)
    {
        var set = Hidden(db, tr);
        int removed = set.RemoveWhere(k => match(k));
        if (removed > 0) Save(db, tr, set);
        return removed;
    }

    /// <summary>
    /// Данные знака владельца (вид, данные, связь с владельцем) обновляются, если изменились;
    /// возвращает точку, в которой знак должен стоять.
    /// </summary>
    public static Autodesk.AutoCAD.Geometry.Point3d SyncBlockOrigin(Transaction tr, BlockReference symbol, Autodesk.AutoCAD.Geometry.Point3d origin,
        string kind, ObjectId owner, Dictionary<string, string> data)
    {
        var stored = NzStore.Read(tr, symbol);
        var want = new Dictionary<string, string>(data ?? new Dictionary<string, string>(), StringComparer.Ordinal);
        bool same = stored != null && stored.GetValueOrDefault(NzStore.FieldKind) == kind && NzStore.ReadLink(tr, symbol) == owner
            && want.All(kv => stored.GetValueOrDefault(kv.Key) == kv.Value);
        if (!same) NzStore.Write(tr, symbol, kind, want, owner);
        return origin;
    }

    /// <summary>Заметка для сводки после синхронизации.</summary>
    public static void AddNote(string note)
    {
        lock (Notes) Notes.Add(note);
    }

    /// <summary>Накопленные заметки; список очищается.</summary>
    public static List<string> TakeNotes()
    {
        lock (Notes)
        {
            var list = Notes.ToList();
            Notes.Clear();
            return list;
        }
    }
}
