using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Obvovio.Acad.Sheets;

/// <summary>
/// The project card a drawing keeps: the stamp's fields by their drawing names, as pairs of
/// strings in an Xrecord under <see cref="DictKey"/> in the named objects dictionary.
/// </summary>
public static class ProjectCard
{
    /// <summary>The shared stamp key.</summary>
    public const string DictKey = "OBVOVIO_STAMP";

    /// <summary>The stored card; null when the drawing keeps none.</summary>
    public static Dictionary<string, string> Stored(Database db)
    {
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        Dictionary<string, string> res = null;
        if (nod.Contains(DictKey) && tr.GetObject(nod.GetAt(DictKey), OpenMode.ForRead) is Xrecord x)
        {
            res = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (x.Data != null)
            {
                var a = x.Data.AsArray();
                // Pairs of strings; a trailing odd item and pairs not both strings are ignored.
                for (var i = 0; i + 1 < a.Length; i += 2)
                    if (a[i].Value is string k && a[i + 1].Value is string v) res[k] = v;
            }
        }
        tr.Commit();
        return res;
    }

    /// <summary>The stored card, empty when the drawing keeps none.</summary>
    public static Dictionary<string, string> Get(Database db) =>
        Stored(db) ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Stores the given fields over the card: fields not given keep their values.</summary>
    public static void Set(Database db, IReadOnlyDictionary<string, string> fields)
    {
        var all = Get(db);
        foreach (var kv in fields) all[kv.Key] = kv.Value ?? "";
        using var tr = db.TransactionManager.StartTransaction();
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        var rb = new ResultBuffer();
        foreach (var kv in all)
        {
            rb.Add(new TypedValue((int)DxfCode.Text, kv.Key));
            rb.Add(new TypedValue((int)DxfCode.Text, kv.Value));
        }
        if (nod.Contains(DictKey))
        {
            var x = (Xrecord)tr.GetObject(nod.GetAt(DictKey), OpenMode.ForWrite);
            x.Data = rb;
        }
        else
        {
            nod.UpgradeOpen();
            var x = new Xrecord { Data = rb };
            nod.SetAt(DictKey, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
        tr.Commit();
    }
}
