using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AcadTools;

/// <summary>
/// What the drawing keeps about each generated document (a sheet by its key): where it was put,
/// at what scale, and the signature of the data it was made from — pairs of strings in an
/// Xrecord under the key in <see cref="DictName"/> of the named objects dictionary.
/// </summary>
internal static class DocumentStateStore
{
    public const string DictName = "NZ_DOCUMENTS";
    const string X = "X", Y = "Y", Z = "Z", Scale = "Scale";

    /// <summary>The values kept for a document: its insertion point, scale and signature.</summary>
    public static Dictionary<string, string> BuildRecordValues(Point3d point, double scale, string signature) => new()
    {
        [X] = point.X.ToString("R", CultureInfo.InvariantCulture),
        [Y] = point.Y.ToString("R", CultureInfo.InvariantCulture),
        [Z] = point.Z.ToString("R", CultureInfo.InvariantCulture),
        [Scale] = scale.ToString("R", CultureInfo.InvariantCulture),
        [StringTable.GetString4370()] = signature ?? "",
    };

    /// <summary>The insertion point and scale kept in the values; null when they are missing or
    /// not numbers.</summary>
    public static (Point3d, double)? ParsePoint(Dictionary<string, string> values)
    {
        if (values == null) return null;
        double? D(string k) => values.TryGetValue(k, out var s)
            && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
        if (D(X) is not { } x || D(Y) is not { } y || D(Scale) is not { } sc) return null;
        return (new Point3d(x, y, D(Z) ?? 0), sc);
    }

    /// <summary>Keeps the document's values, replacing what was kept under the key.</summary>
    public static void SaveDocumentData(Database db, Transaction tr, string key, Dictionary<string, string> values)
    {
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        DBDictionary dict;
        if (nod.Contains(DictName)) dict = (DBDictionary)tr.GetObject(nod.GetAt(DictName), OpenMode.ForWrite);
        else
        {
            nod.UpgradeOpen();
            dict = new DBDictionary();
            nod.SetAt(DictName, dict);
            tr.AddNewlyCreatedDBObject(dict, true);
        }
        var rb = new ResultBuffer();
        foreach (var kv in values)
        {
            rb.Add(new TypedValue((int)DxfCode.Text, kv.Key));
            rb.Add(new TypedValue((int)DxfCode.Text, kv.Value ?? ""));
        }
        if (dict.Contains(key)) ((Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForWrite)).Data = rb;
        else
        {
            var x = new Xrecord { Data = rb };
            dict.SetAt(key, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
    }

    /// <summary>The values kept for the document; null when none are.</summary>
    public static Dictionary<string, string> LoadDocumentData(Database db, Transaction tr, string key)
    {
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (!nod.Contains(DictName)) return null;
        var dict = (DBDictionary)tr.GetObject(nod.GetAt(DictName), OpenMode.ForRead);
        if (!dict.Contains(key)) return null;
        var a = ((Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForRead)).Data?.AsArray() ?? Array.Empty<TypedValue>();
        var res = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var i = 0; i + 1 < a.Length; i += 2)
            if (a[i].Value is string k) res[k] = a[i + 1].Value as string ?? "";
        return res;
    }
}
