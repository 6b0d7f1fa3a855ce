using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public static partial class Labels
{
    /// <summary>
    /// Поворачивает выноску к углу <paramref name="angle"/> вокруг точки вставки; остриё остаётся на
    /// месте (оно хранится от вставки в мировых координатах). true, если выноска повёрнута.
    /// </summary>
    public static bool A(Transaction tr, BlockReference br, double angle)
    {
        if (!IsLeader(tr, br)) return false;
        if (Math.Abs(Math.Sin(br.Rotation - angle)) < 1e-9 && Math.Cos(br.Rotation - angle) > 0) return false;
        if (!br.IsWriteEnabled) br.UpgradeOpen();
        br.TransformBy(Matrix3d.Rotation(angle - br.Rotation, Vector3d.ZAxis, br.Position));
        return true;
    }

    /// <summary>
    /// Builds the label block library: a new drawing with the label blocks saved to
    /// <paramref name="libraryPath"/>, and a JSON list of its blocks (name and attribute tags)
    /// under <paramref name="title"/> written to <paramref name="jsonPath"/>. Returns the report.
    /// </summary>
    public static string MakeLibrary(string libraryPath, string title, string jsonPath)
    {
        var blocks = new List<(string Name, List<string> Tags)>();
        using (var db = new Database(true, true))
        {
            EnsureBlock(db);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in bt)
                {
                    var btr = (BlockTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    if (btr.IsLayout) continue;
                    var tags = btr.Cast<ObjectId>().Select(e => tr.GetObject(e, OpenMode.ForRead)).OfType<AttributeDefinition>().Select(a => a.Tag).ToList();
                    blocks.Add((btr.Name, tags));
                }
                tr.Commit();
            }
            db.SaveAs(libraryPath, DwgVersion.Current);
        }
        var json = JsonSerializer.Serialize(new
        {
            title,
            library = libraryPath,
            blocks = blocks.Select(b => new { name = b.Name, attributes = b.Tags }).ToList(),
        }, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(jsonPath, json, new UTF8Encoding(false));
        return blocks.Count + ": " + string.Join(", ", blocks.Select(b => b.Name));
    }
}
