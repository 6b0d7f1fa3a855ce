using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Geo;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>
/// Обстановка вокруг трассы: объекты подложки (геодезии) по слоям, их виды сетей, нормы
/// расстояний до них и метки сближений на чертеже.
/// </summary>
public static class GeoScan
{
    /// <summary>Слой меток сближений (его включает и выключает протокол).</summary>
    public const string MarkLayer = "ObvovioNzCall";

    /// <summary>Запись назначенных видов слоёв в словаре чертежа.</summary>
    const string AssignedKey = "NZ_GEO_LAYERS";
    const string AssignedKind = "geolayers";

    /// <summary>Шаг, которым окружность превращается в ломаную.</summary>
    const int CircleSegments = 16;

    static GeoKinds _kinds;
    static VliNorms _vli;
    static bool _vliRead;

    /// <summary>Виды сетей подложки; нет файла — <see cref="FileNotFoundException"/>.</summary>
    public static GeoKinds Kinds => _kinds ??= GeoKinds.Load(Path.Combine(App.ReferenceDir, "geo_kinds.json"));

    /// <summary>Нормы расстояний от ВЛИ; null, если справочника нет.</summary>
    public static VliNorms VliData
    {
        get
        {
            // Read once: a missing file stays null without retrying.
            if (_vliRead) return _vli;
            _vliRead = true;
            var path = Path.Combine(App.ReferenceDir, "ДЕРЕВО", "normy_vli.json");
            _vli = File.Exists(path) ? VliNorms.Load(path) : null;
            return _vli;
        }
    }

    /// <summary>Норма от кабельной линии до сети этого вида (справочник расстояний КЛ).</summary>
    public static DistanceNorm KlNorm(GeoKind kind)
    {
        if (kind == null || kind.Kl.Length == 0) return null;
        var rec = CableLayout.Reference?.Distances?.Records.FirstOrDefault(r => r.Id == kind.Kl);
        return DistanceNorm.FromKl(rec);
    }

    /// <summary>Норма от опоры ВЛИ до сети этого вида.</summary>
    public static DistanceNorm PoleNorm(GeoKind kind) => kind == null ? null : DistanceNorm.FromVli(Vli(kind.Pole));

    /// <summary>Норма от провода ВЛИ до сети этого вида; сокращённая — по записи «вблизи».</summary>
    public static DistanceNorm WireNorm(GeoKind kind)
    {
        if (kind == null) return null;
        var near = Vli(kind.WireNear);
        return DistanceNorm.FromVli(Vli(kind.Wire), near, near?.Reduced ?? "");
    }

    static VliNorm Vli(string id) =>
        string.IsNullOrEmpty(id) ? null : VliData?.Records.FirstOrDefault(r => r.Id == id);

    /// <summary>
    /// Полуширина стойки опоры этой марки, м; null — справочник опор размеров стойки не даёт,
    /// и расстояние меряется от оси.
    /// </summary>
    public static double? PostHalfM(string mark)
    {
        // The support catalogue holds no post cross-section, so no half width can be read for any
        // mark.
        return null;
    }

    /// <summary>
    /// Слои модели с объектами подложки: имя, число объектов и цвет слоя. Собственные объекты
    /// (с данными) и метки не считаются.
    /// </summary>
    public static List<(string Name, int Count, string Assigned)> Layers(Database db, Transaction tr)
    {
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var e in Foreign(db, tr))
            counts[e.Layer] = counts.TryGetValue(e.Layer, out var c) ? c + 1 : 1;
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        var res = new List<(string, int, string)>();
        foreach (var kv in counts.OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase))
        {
            var color = lt.Has(kv.Key) ? ((LayerTableRecord)tr.GetObject(lt[kv.Key], OpenMode.ForRead)).Color.ColorIndex.ToString() : "";
            res.Add((kv.Key, kv.Value, color));
        }
        return res;
    }

    /// <summary>Назначенные пользователем виды слоёв: слой → ключ вида.</summary>
    public static Dictionary<string, string> ReadAssigned(Transaction tr, Database db)
    {
        var res = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (!nod.Contains(AssignedKey)) return res;
        var data = NzStore.Parse((Xrecord)tr.GetObject(nod.GetAt(AssignedKey), OpenMode.ForRead));
        foreach (var kv in data)
            if (kv.Key != NzStore.FieldKind && kv.Key != NzStore.FieldLinkCount) res[kv.Key] = kv.Value;
        return res;
    }

    /// <summary>Записывает назначенные виды слоёв; прежняя запись заменяется целиком.</summary>
    public static void WriteAssigned(Transaction tr, Database db, Dictionary<string, string> assigned)
    {
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
        var rb = NzStore.Build(AssignedKind, assigned);
        if (nod.Contains(AssignedKey))
            ((Xrecord)tr.GetObject(nod.GetAt(AssignedKey), OpenMode.ForWrite)).Data = rb;
        else
        {
            var x = new Xrecord { Data = rb };
            nod.SetAt(AssignedKey, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
    }

    /// <summary>
    /// Объекты подложки в полосе <paramref name="corridorM"/> от данных линий (координаты в м).
    /// Слои, которые не узнаны ни по словам, ни назначением, попадают в <paramref name="unknown"/>.
    /// </summary>
    public static List<GeoShape> Shapes(Database db, Transaction tr, ProjectSettings s,
        IEnumerable<IReadOnlyList<Pt>> lines, double corridorM, out List<string> unknown)
    {
        var kinds = Kinds;
        var assigned = ReadAssigned(tr, db);
        var mpu = s.MetersPerUnit ?? 1.0;
        var near = lines.Where(l => l != null && l.Count > 0).ToList();
        var res = new List<GeoShape>();
        var unknownSet = new List<string>();
        foreach (var e in Foreign(db, tr))
        {
            var shape = ToShape(e, mpu);
            if (shape == null || !Within(shape, near, corridorM)) continue;
            var block = e is BlockReference br ? br.Name : "";
            var kind = kinds.Classify(e.Layer, block, assigned);
            if (kind == null)
            {
                if (!unknownSet.Contains(e.Layer, StringComparer.OrdinalIgnoreCase)) unknownSet.Add(e.Layer);
                continue;
            }
            if (kind.IsNone) continue;
            shape.Kind = kind;
            res.Add(shape);
        }
        unknown = unknownSet;
        return res;
    }

    /// <summary>
    /// Ставит метку сближения: кружок в точке объекта и отрезок до точки трассы; нарушение —
    /// красным, остальное — жёлтым. Возвращает дескрипторы меток.
    /// </summary>
    public static List<long> Mark(Database db, Transaction tr, ProjectSettings s, Pt at, Pt near, bool bad)
    {
        var layer = Drawing.EnsureLayer(db, tr, MarkLayer, 1);
        var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
        short color = bad ? (short)1 : (short)2;
        var a = new Point3d(s.ToUnits(at.X), s.ToUnits(at.Y), 0);
        var b = new Point3d(s.ToUnits(near.X), s.ToUnits(near.Y), 0);
        var made = new List<Entity> { new Circle(a, Vector3d.ZAxis, s.ToUnits(0.5)) };
        if (a.DistanceTo(b) > 1e-9) made.Add(new Line(a, b));
        var res = new List<long>();
        foreach (var e in made)
        {
            e.LayerId = layer;
            e.ColorIndex = color;
            space.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
            res.Add(e.Handle.Value);
        }
        return res;
    }

    /// <summary>Стирает все метки сближений.</summary>
    public static void ClearMarks(Database db, Transaction tr)
    {
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in ms)
        {
            if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
            if (!string.Equals(e.Layer, MarkLayer, StringComparison.OrdinalIgnoreCase)) continue;
            e.UpgradeOpen();
            e.Erase();
        }
    }

    /// <summary>Стирает метки с данными дескрипторами (что уже стёрто, пропускается).</summary>
    public static void DropMarks(Database db, Transaction tr, IEnumerable<long> places)
    {
        foreach (var h in places)
        {
            if (!db.TryGetObjectId(new Handle(h), out var id) || id.IsErased) continue;
            var e = (Entity)tr.GetObject(id, OpenMode.ForWrite);
            e.Erase();
        }
    }

    /// <summary>Чужие объекты модели: без данных программы, не метки и не кромки.</summary>
    static IEnumerable<Entity> Foreign(Database db, Transaction tr)
    {
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in ms)
        {
            if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
            if (string.Equals(e.Layer, MarkLayer, StringComparison.OrdinalIgnoreCase)) continue;
            // Kerbs are read on their own (Kerbs.All) with their road norms.
            if (string.Equals(e.Layer, Kerbs.Layer, StringComparison.OrdinalIgnoreCase)) continue;
            if (NzStore.Read(tr, e) != null) continue;
            yield return e;
        }
    }

    /// <summary>Примитив в метрах; null — объект без геометрии, нужной для расчёта.</summary>
    static GeoShape ToShape(Entity e, double mpu)
    {
        var g = new GeoShape { Id = e.Handle.Value.ToString("X"), Layer = e.Layer };
        Pt P(Point3d p) => new Pt(p.X * mpu, p.Y * mpu);
        switch (e)
        {
            case Polyline pl:
                for (var i = 0; i < pl.NumberOfVertices; i++) g.Points.Add(P(pl.GetPoint3dAt(i)));
                g.Closed = pl.Closed;
                break;
            case Line ln:
                g.Points.Add(P(ln.StartPoint)); g.Points.Add(P(ln.EndPoint));
                break;
            case Circle c:
                for (var i = 0; i < CircleSegments; i++)
                {
                    var a = 2 * Math.PI * i / CircleSegments;
                    g.Points.Add(P(new Point3d(c.Center.X + c.Radius * Math.Cos(a), c.Center.Y + c.Radius * Math.Sin(a), 0)));
                }
                g.Closed = true;
                break;
            case BlockReference br:
                g.Points.Add(P(br.Position));
                break;
            case DBPoint dp:
                g.Points.Add(P(dp.Position));
                break;
            default:
                return null;
        }
        return g.Points.Count == 0 ? null : g;
    }

    /// <summary>Лежит ли примитив в полосе от какой-нибудь линии.</summary>
    static bool Within(GeoShape shape, List<IReadOnlyList<Pt>> lines, double corridorM)
    {
        foreach (var line in lines)
        {
            if (shape.Points.Any(p => Proximity.Distance(p, line, false, out _) <= corridorM)) return true;
            if (shape.Points.Count > 1 && line.Any(p => Proximity.Distance(p, shape.Points, shape.Closed, out _) <= corridorM)) return true;
        }
        return false;
    }
}
