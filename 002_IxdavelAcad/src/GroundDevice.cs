/*
 * Keeps one grounding polyline per distribution board, plus its electrode marks, in step with the
 * board blocks in model space, and reports its quantities. Index scans model space and pairs each
 * device polyline with its board and each electrode mark with its device. Sync uses that pairing
 * to erase orphans, build or repair devices and marks, and store label points per database in
 * LabelIndex.Map. Of, CloseElectrodes and Assembly read the same pairing to measure a device and
 * produce a specification whose quantities come from the drawn geometry. All methods work inside
 * the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>
/// Устройство заземления ВРУ: горизонтальная линия на NZ_ЗАЗЕМЛИТЕЛЬ с
/// вертикальными электродами на ней.
/// </summary>
/// <remarks>
/// <para>
/// Идентичность — NZ_KIND gdev у Polyline на NZ_ЗАЗЕМЛИТЕЛЬ,
/// привязанного к блоку ВРУ (RefId); владелец — блок ВРУ: без ВРУ
/// заземлитель и его электроды удаляются.
/// </para>
/// </remarks>
public static class GroundDevice
{
    /// <summary>Начала наименований строк комплекта заземлителя: электроды, заземляющий и горизонтальный проводники.</summary>
    const string GroundDeviceElectrodeName = "Электрод";
    const string GroundDeviceConductorName = "Заземляющий проводник";
    const string GroundDeviceHorizontalConductorName = "Горизонтальный заземлитель";
    /// <summary>Примечания к рассчитанным количествам.</summary>
    const string GroundDeviceApproximateNote = "длина ориентировочная";
    const string GroundDeviceDistributedNote = "между электродами";

    /// <summary>Тип заземлителя в NZ_KIND.</summary>
    public const string Kind = "gdev";

    /// <summary>Тип электрода заземлителя в NZ_KIND.</summary>
    public const string KindPoint = "gdevpt";

    /// <summary>Слой линии заземлителя.</summary>
    public const string Layer = "NZ_ЗАЗЕМЛИТЕЛЬ";

    /// <summary>Слой электродов заземлителя.</summary>
    public const string LayerPoints = "NZ_ЗАЗЕМЛИТЕЛЬ_ЭЛЕКТРОДЫ";

    /// <summary>
    /// LinetypeId creates this linetype the first time it is requested; EnsureLayer assigns it only
    /// to a newly created layer.
    /// </summary>
    public const string Linetype = "OBVOVIO_ШТРИХПУНКТИРНАЯ_КОРОТКАЯ";

    // Штрихпунктирная линия: тире 5 мм, разрывы 1.5 мм
    private const double DashMm = 5.0;
    private const double GapMm  = 1.5;

    // Размер отметки вертикального электрода
    private const double PointK = 0.6;
    /// <summary>
    /// Both mark sizes are multiplied by Drawing.PoleBlockScale in Sync. A mark whose width equals
    /// the scaled old size is treated as an old mark and resized to the scaled PointK size.
    /// </summary>
    private const double OldPointK = 0.3;

    private const LineWeight LayerWeight = LineWeight.LineWeight018;

    private const string LtKey    = "lts";
    private const string PointKey = "pk";

    /// <summary>Отступ первого электрода от ВРУ.</summary>
    private const double FirstDefaultM = 1.0;

    /// <summary>
    /// A layer that uses one of these linetypes is switched by RepairLayer. Sync turns their
    /// pattern lengths into linetype scales that identify device polylines still drawn in the old
    /// way.
    /// </summary>
    private static readonly string[] OldLinetypes =
    {
        "LEGACY_GROUND_LT_1",
        "LEGACY_GROUND_LT_2",
        "LEGACY_GROUND_LT_3",
    };

    /// <summary>
    /// Filled by Of from the device vertices. Lengths are in metres, converted with the project's
    /// metres per unit, or 1.0 when that is unset.
    /// </summary>
    public sealed class Quantities
    {
        public int Electrodes;
        public double ConductorM;
        public double HorizontalM;
    }

    public static ObjectId LinetypeId(Database db, Transaction tr)
    {
        var lt = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
        if (lt.Has(Linetype)) return lt[Linetype];
        lt.UpgradeOpen();
        // The pattern totals 5 + 1.5 + 1.5 = 8 mm: a 5 mm dash, a 1.5 mm gap, a zero-length dot
        // and another 1.5 mm gap. Negative lengths are gaps.
        var ltr = new LinetypeTableRecord
        {
            Name = Linetype,
            AsciiDescription = "__________ __ __ __ __   заземлитель ЩС 4.266",
            PatternLength = DashMm + GapMm + GapMm,
            NumDashes = 4,
        };
        ltr.SetDashLengthAt(0, DashMm);
        ltr.SetDashLengthAt(1, -GapMm);
        ltr.SetDashLengthAt(2, 0.0);
        ltr.SetDashLengthAt(3, -GapMm);
        var id = lt.Add(ltr);
        tr.AddNewlyCreatedDBObject(ltr, true);
        return id;
    }

    /// <summary>
    /// Only lightweight polylines directly in model space are examined. The result maps a board id
    /// to its device id. Orphans collects devices and electrodes that have no valid owner.
    /// Projections lists each valid device's electrode marks in model-space enumeration order.
    /// </summary>
    private static Dictionary<ObjectId, ObjectId> Index(
        Database db,
        Transaction tr,
        out List<ObjectId> orphans,
        out Dictionary<ObjectId, List<ObjectId>> projections)
    {
        var byVru = new Dictionary<ObjectId, ObjectId>();
        orphans = new List<ObjectId>();
        projections = new Dictionary<ObjectId, List<ObjectId>>();
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        var pendingProjections = new List<(ObjectId Id, ObjectId ParentId)>();
        foreach (var id in ms)
        {
            if (id.ObjectClass.DxfName != "LWPOLYLINE") continue;
            var d = tr.GetObject(id, OpenMode.ForRead);
            var kind = NzStore.Kind(tr, d);
            if (kind == Kind)
            {
                var vru = NzStore.ReadLink(tr, d);
                // When two devices link to the same board, the first one enumerated keeps it and
                // every later one becomes an orphan.
                if (vru.IsNull || vru.IsErased || !vru.IsValid || vru.Database != db || byVru.ContainsKey(vru))
                    orphans.Add(id);
                else
                    byVru[vru] = id;
                continue;
            }
            if (kind == KindPoint)
                pendingProjections.Add((id, NzStore.ReadLink(tr, d)));
        }

        // Electrodes are checked only after the scan finishes, because one can be enumerated
        // before its device. An electrode whose device was itself orphaned becomes an orphan too.
        var validDevices = new HashSet<ObjectId>(byVru.Values);
        foreach (var (id, parentId) in pendingProjections)
        {
            if (parentId.IsNull || !validDevices.Contains(parentId))
                orphans.Add(id);
            else
            {
                if (!projections.TryGetValue(parentId, out var children))
                    projections[parentId] = children = new List<ObjectId>();
                children.Add(id);
            }
        }
        return byVru;
    }

    /// <summary>
    /// Пересборка заземлителей; возвращает число НОВЫХ. На выходе заодно заполняет карту
    /// точек разметки заземлителей и их электродов.
    /// </summary>
    public static int Sync(Database db, Transaction tr, ProjectSettings s)
    {
        var created = 0;
        var fresh = new Dictionary<ObjectId, List<(double WorldX, double WorldY, string Type)>>();
        try
        {
        var devices = Index(db, tr, out var orphans, out var projections);
        // Orphans are erased before any rebuilding, so a board's old duplicate device cannot stay
        // next to the one that is kept.
        foreach (var id in orphans)
            tr.GetObject(id, OpenMode.ForWrite).Erase();
        var vrus = DistributionBoard.All(db, tr);
        // Returning here skips the map update at the end, so LabelIndex.Map for this database
        // keeps its previous entry.
        if (vrus.Count == 0 && devices.Count == 0) return 0;
        var unit = s.ToUnits(1.0);
        var gndPointK = PointK * Drawing.PoleBlockScale(s);
        var gndOldPointK = OldPointK * Drawing.PoleBlockScale(s);
        var vruScale = s.UnitsPerPaperMm * s.RouteLtScale;
        var ltTable = (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead);
        // Each old pattern length k yields the scale at which that pattern's gap would appear 1.5
        // mm long. For example, with unit 100 and k 3, the scale is 1.5 * 100 / 3 = 50.
        // Non-positive lengths are skipped to avoid dividing by them.
        var oldScales = OldLinetypes
            .Where(ltTable.Has)
            .Select(d => ((LinetypeTableRecord)tr.GetObject(ltTable[d], OpenMode.ForRead)).PatternLength)
            .Where(k => k > 0)
            .Select(k => GapMm * unit / k)
            .ToList();

        // The layer is repaired only when a device exists or will be created, so drawings without
        // grounding are left untouched.
        if (devices.Count > 0 || vrus.Any(DistributionBoard.HasEntryGround))
            RepairLayer(db, tr);

        foreach (var v in vrus)
        {
            devices.TryGetValue(v.Id, out var id);

            // A board with no entry ground loses its device and that device's electrode marks, and
            // is then skipped.
            if (!DistributionBoard.HasEntryGround(v))
            {
                if (!id.IsNull)
                {
                    if (projections.TryGetValue(id, out var stale))
                        foreach (var p in stale)
                            tr.GetObject(p, OpenMode.ForWrite).Erase();
                    tr.GetObject(id, OpenMode.ForWrite).Erase();
                }
                continue;
            }

            var block = tr.GetObject(v.Id, OpenMode.ForRead) as BlockReference;
            if (block is null) continue;
            // The board's insertion point is the device's first vertex. Every later vertex is an
            // electrode.
            var anchor = new Point2d(block.Position.X, block.Position.Y);
            Polyline pl;
            if (id.IsNull)
            {
                // The electrode count comes from the quantity on the first installation row whose
                // name starts with the electrode prefix, rounded and kept at 1 or more. For
                // example, 2.6 gives 3. It is 2 when there is no key, installation or row.
                var count = 2;
                var key = App.Reference.EntryGroundKey(v.EntryGround);
                if (key != null && App.Reference.Installations.TryGetValue(key, out var installation))
                    count = Math.Max(1, (int)Math.Round(installation.Rows.FirstOrDefault(it => it.Name.StartsWith(GroundDeviceElectrodeName, StringComparison.Ordinal))?.Qty ?? 2));
                var spacing = 0.0;
                if (App.Reference.EntryGroundSpacingM.TryGetValue(v.EntryGround, out var configuredSpacing))
                    spacing = configuredSpacing;
                // A missing, zero or negative configured spacing falls back to 5 m.
                if (spacing <= 0)
                    spacing = 5.0;

                // Electrodes run opposite to the block's local X axis. With 2 electrodes and 5 m
                // spacing, the vertices sit 0, 1 and 6 m from the board. All distances are
                // multiplied by the drawing units per metre.
                var dir = new Vector2d(-1, 0).RotateBy(block.Rotation);
                pl = new Polyline { Elevation = block.Position.Z };
                pl.AddVertexAt(0, anchor, 0, 0, 0);
                for (var k = 0; k < count; k++)
                    pl.AddVertexAt(k + 1, anchor + dir * ((FirstDefaultM + k * spacing) * unit), 0, 0, 0);
                pl.LayerId = EnsureLayer(db, tr, LinetypeId(db, tr));
                pl.LinetypeScale = vruScale;
                pl.Plinegen = true;
                id = ((BlockTableRecord)tr.GetObject(block.OwnerId, OpenMode.ForWrite))
                    .AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                // The "lts" flag marks a device already drawn with the current linetype scale and
                // Plinegen, so the repair branch below can recognise it.
                NzStore.Write(tr, pl, Kind, new Dictionary<string, string>
                {
                    ["lts"] = "1",
                }, v.Id);
                ++created;
            }
            else
            {
                pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                // The first vertex is snapped back to the board whenever the block has moved. The
                // other vertices stay where they are.
                if (pl.NumberOfVertices > 0 && pl.GetPoint2dAt(0).GetDistanceTo(anchor) > 1e-9)
                {
                    pl.UpgradeOpen();
                    pl.SetPointAt(0, anchor);
                }
                var data = NzStore.Read(tr, pl)
                    ?? new Dictionary<string, string>();
                // Repair applies to flagged devices, and to unflagged ones that use the ByLayer
                // linetype at one of the old scales. Any other linetype or scale is treated as the
                // user's choice and kept.
                if (data.GetValueOrDefault("lts") == "1"
                    || (pl.LinetypeId == db.ByLayerLinetype
                        && oldScales.Any(k => Math.Abs(pl.LinetypeScale - k) <= 1e-6 * Math.Max(1, k))))
                {
                    if (Math.Abs(pl.LinetypeScale - vruScale) > 1e-9 || !pl.Plinegen || data.GetValueOrDefault("lts") != "1")
                    {
                        if (!pl.IsWriteEnabled) pl.UpgradeOpen();
                        pl.LinetypeScale = vruScale;
                        pl.Plinegen = true;
                        // The "_pk" and "_pv" entries are dropped whenever the device's data is
                        // rewritten during repair.
                        data.Remove("_pk"); data.Remove("_pv");
                        data["lts"] = "1";
                        NzStore.Write(tr, pl, Kind, data, v.Id);
                    }
                }
            }

            // Электроды: по одной отметке на каждую вершину шины после ВРУ
            projections.TryGetValue(id, out var points);
            // Marks are paired with vertices by list position, so mark n belongs to vertex n + 1
            // in enumeration order.
            points ??= new List<ObjectId>();
            var electrodes = Math.Max(0, pl.NumberOfVertices - 1);
            // The loop covers whichever is longer, vertices or marks. Surplus marks are erased,
            // and missing ones are created for the remaining vertices.
            for (var n = 0; n < Math.Max(electrodes, points.Count); n++)
            {
                if (n >= electrodes)
                {
                    tr.GetObject(points[n], OpenMode.ForWrite).Erase();
                    continue;
                }
                var at = pl.GetPoint2dAt(n + 1);
                if (n < points.Count)
                {
                    var ep = (Polyline)tr.GetObject(points[n], OpenMode.ForRead);
                    // A mark's position is the midpoint of its first two vertices. A mark with
                    // fewer vertices is treated as already being in place.
                    var center = ep.NumberOfVertices >= 2
                        ? new Point2d((ep.GetPoint2dAt(0).X + ep.GetPoint2dAt(1).X) / 2, (ep.GetPoint2dAt(0).Y + ep.GetPoint2dAt(1).Y) / 2)
                        : at;
                    if (center.GetDistanceTo(at) > 1e-9)
                    {
                        ep.UpgradeOpen();
                        ep.TransformBy(Matrix3d.Displacement(new Vector3d(at.X - center.X, at.Y - center.Y, 0)));
                    }
                    var pointData = NzStore.Read(tr, ep) ?? new Dictionary<string, string>();
                    var width = ep.NumberOfVertices == 2 ? ep.GetStartWidthAt(0) : 0.0;
                    // Only two-vertex marks that carry the "pk" flag, or have the old width, are
                    // reshaped, and only if their width or flag differs from the current state.
                    // Other marks keep their shape.
                    if ((pointData.GetValueOrDefault(PointKey) == "1"
                            || Math.Abs(width - gndOldPointK) <= 1e-6 * Math.Max(1, gndOldPointK))
                        && ep.NumberOfVertices == 2
                        && (Math.Abs(width - gndPointK) > 1e-9 || pointData.GetValueOrDefault(PointKey) != "1"))
                    {
                        if (!ep.IsWriteEnabled) ep.UpgradeOpen();
                        ep.SetPointAt(0, new Point2d(at.X - gndPointK / 2, at.Y));
                        ep.SetPointAt(1, new Point2d(at.X + gndPointK / 2, at.Y));
                        for (var k = 0; k < 2; k++)
                        {
                            // A bulge of 1 turns each segment into a half circle. Two half circles
                            // of diameter K drawn with width K close into a solid dot of diameter
                            // 2K.
                            ep.SetBulgeAt(k, 1);
                            ep.SetStartWidthAt(k, gndPointK);
                            ep.SetEndWidthAt(k, gndPointK);
                        }
                        pointData.Remove("_pk"); pointData.Remove("_pv");
                        pointData[PointKey] = "1";
                        NzStore.Write(tr, ep, KindPoint, pointData, id);
                    }
                }
                else
                {
                    // A new mark gets the same closed, two-arc, full-width shape as a reshaped one
                    // and is stored in the device's owner block.
                    var ep = new Polyline
                    {
                        Closed = true,
                        Elevation = pl.Elevation,
                        LayerId = Drawing.EnsureLayer(db, tr, LayerPoints, 3),
                    };
                    ep.AddVertexAt(0, new Point2d(at.X - gndPointK / 2, at.Y), 1, gndPointK, gndPointK);
                    ep.AddVertexAt(1, new Point2d(at.X + gndPointK / 2, at.Y), 1, gndPointK, gndPointK);
                    ((BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite)).AppendEntity(ep);
                    tr.AddNewlyCreatedDBObject(ep, true);
                    NzStore.Write(tr, ep, KindPoint, new Dictionary<string, string>
                    {
                        [PointKey] = "1",
                    }, id);
                    points.Add(ep.ObjectId);
                }
            }

            var metersPerUnit = s.MetersPerUnit;
            // The device and all of its kept electrodes share one list of label points, built from
            // the device polyline.
            var tickPoints = AcadTools.LabelIndex.BuildLabels(pl, metersPerUnit ?? 1.0);
            fresh[id] = tickPoints;
            // связанные электроды = та же разметка
            foreach (var child in points.Take(electrodes))
                if (!child.IsErased) fresh[child] = tickPoints;
        }
        }
        catch (Exception ex) { ErrorLog.Note(ex, "устройство заземления", "пересборка"); }
        // The whole map for this database is replaced under the lock. If an exception was logged
        // above, whatever was collected before it is still stored.
        lock (AcadTools.LabelIndex.Map) AcadTools.LabelIndex.Map[db] = fresh;
        return created;
    }

    /// <summary>
    /// Заземлитель, к которому привязан электрод (Polyline на слое электродов с NZ_KIND электрода);
    /// иначе ObjectId.Null.
    /// </summary>
    public static ObjectId DeviceOfPoint(Transaction tr, ObjectId id)
    {
        // An id passes only if it is a live lightweight polyline on the electrode layer, compared
        // case-insensitively, with the electrode kind. Otherwise the result is Null.
        if (id.IsNull || id.IsErased || id.ObjectClass.DxfName != "LWPOLYLINE") return ObjectId.Null;
        var d = tr.GetObject(id, OpenMode.ForRead);
        if (d is not Polyline pl || !string.Equals(pl.Layer, LayerPoints, StringComparison.OrdinalIgnoreCase)
            || NzStore.Kind(tr, d) != KindPoint) return ObjectId.Null;
        var owner = NzStore.ReadLink(tr, d);
        // The stored link is returned if it is non-null, not erased and valid. Its kind is not
        // checked here.
        return !owner.IsNull && !owner.IsErased && owner.IsValid ? owner : ObjectId.Null;
    }

    private static ObjectId EnsureLayer(Database db, Transaction tr, ObjectId linetypeId)
    {
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        // An existing layer is returned unchanged. Fixing its linetype or weight is left to
        // RepairLayer.
        if (lt.Has(Layer)) return lt[Layer];
        var id = Drawing.EnsureLayer(db, tr, Layer, 3);
        var ltr = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
        // ByLayer cannot be a layer's own linetype, so that value and Null leave the layer's
        // default linetype in place.
        if (!linetypeId.IsNull && linetypeId != db.ByLayerLinetype) ltr.LinetypeObjectId = linetypeId;
        ltr.LineWeight = LayerWeight;
        return id;
    }

    /// <summary>
    /// Слой существующего чертежа с прежней настройкой: старый тип линии заменяется
    /// текущим, вес линии «по умолчанию» — весом слоя.
    /// </summary>
    private static void RepairLayer(Database db, Transaction tr)
    {
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (!lt.Has(Layer)) return;
        var ltr = (LayerTableRecord)tr.GetObject(lt[Layer], OpenMode.ForRead);
        // A layer with no linetype gets an empty name, which matches no old linetype.
        var ltName = ltr.LinetypeObjectId.IsNull
            ? "" : ((LinetypeTableRecord)tr.GetObject(ltr.LinetypeObjectId, OpenMode.ForRead)).Name;
        if (OldLinetypes.Any(d => string.Equals(d, ltName, StringComparison.OrdinalIgnoreCase)))
        {
            ltr.UpgradeOpen();
            ltr.LinetypeObjectId = LinetypeId(db, tr);
        }
        // -3 is the LineWeight enum's by-default value. It is replaced with the fixed layer
        // weight.
        if ((int)ltr.LineWeight == -3)
        {
            if (!ltr.IsWriteEnabled) ltr.UpgradeOpen();
            ltr.LineWeight = LayerWeight;
        }
    }

    /// <summary>
    /// Состав устройства по линии заземлителя: число электродов, длина проводника от ВРУ
    /// до первого электрода и длина горизонтального заземлителя между электродами.
    /// </summary>
    public static Quantities? Of(Database db, Transaction tr, ProjectSettings s, ObjectId vruId)
    {
        // Null is returned when the board has no device, the id is not a polyline, or there is no
        // electrode vertex.
        if (!Index(db, tr, out _, out _).TryGetValue(vruId, out var id)
            || tr.GetObject(id, OpenMode.ForRead) is not Polyline pl || pl.NumberOfVertices < 2)
            return null;
        var unit = s.MetersPerUnit ?? 1.0;
        // For vertices at 0, 1 and 6 m, this gives 2 electrodes, a 1 m conductor from the board to
        // the first electrode, and a horizontal length of 5 m.
        var q = new Quantities
        {
            Electrodes = pl.NumberOfVertices - 1,
            ConductorM = pl.GetPoint2dAt(0).GetDistanceTo(pl.GetPoint2dAt(1)) * unit,
        };
        for (var k = 1; k < pl.NumberOfVertices - 1; k++)
            q.HorizontalM += pl.GetPoint2dAt(k).GetDistanceTo(pl.GetPoint2dAt(k + 1)) * unit;
        return q;
    }

    /// <summary>
    /// Пары электродов, стоящих ближе заданного для ВРУ интервала (по умолчанию 0.05).
    /// </summary>
    public static List<(int I, int J, double M)> CloseElectrodes(Database db, Transaction tr, ProjectSettings s,
        VruRecord v)
    {
        var close = new List<(int I, int J, double M)>();
        if (!Index(db, tr, out _, out _).TryGetValue(v.Id, out var id)
            || tr.GetObject(id, OpenMode.ForRead) is not Polyline pl) return close;
        var unit = s.MetersPerUnit ?? 1.0;
        // The threshold is the board's configured spacing in metres, or 0.05 when none is set or
        // it is not positive. A small tolerance keeps pairs spaced exactly at the threshold from
        // being reported.
        var gap = App.Reference.EntryGroundSpacingM.TryGetValue(v.EntryGround, out var configuredGap) && configuredGap > 0
            ? configuredGap : 0.05;
        for (var i = 1; i < pl.NumberOfVertices; i++)
            for (var j = i + 1; j < pl.NumberOfVertices; j++)
            {
                var m = pl.GetPoint2dAt(i).GetDistanceTo(pl.GetPoint2dAt(j)) * unit;
                if (m < gap - 1e-6) close.Add((i, j, m));
            }
        return close;
    }

    /// <summary>Спецификация установки с количествами по фактическому устройству.</summary>
    public static InstallationInfo Assembly(InstallationInfo sheet, Quantities q)
    {
        // The copy has an empty Key. Its rows keep every field except Qty and Note, which change
        // only for the three recognised name prefixes.
        var assembly = new InstallationInfo
        {
            Key = "",
            Sheet = sheet.Sheet,
            Title = sheet.Title,
            Kind = sheet.Kind,
            InstalledOn = sheet.InstalledOn,
            Note = sheet.Note,
            Source = sheet.Source,
        };
        foreach (var r in sheet.Rows)
        {
            double? qty = r.Qty;
            string? note = r.Note;
            if (r.Name.StartsWith(GroundDeviceElectrodeName, StringComparison.Ordinal))
            {
                qty = q.Electrodes;
                note = "";
            }
            else if (r.Name.StartsWith(GroundDeviceConductorName, StringComparison.Ordinal))
            {
                qty = Math.Round(q.ConductorM, 1);
                note = GroundDeviceApproximateNote;
            }
            else if (r.Name.StartsWith(GroundDeviceHorizontalConductorName, StringComparison.Ordinal))
            {
                // With a single electrode there is no horizontal run, so the quantity is left
                // empty while the note is still set.
                qty = q.Electrodes > 1 ? Math.Round(q.HorizontalM, 1) : null;
                note = GroundDeviceDistributedNote;
            }
            assembly.Rows.Add(new InstallationRow
            {
                Group = r.Group, Pos = r.Pos, Designation = r.Designation, Name = r.Name,
                Qty = qty, Unit = r.Unit, MassKg = r.MassKg, Note = note,
            });
        }
        return assembly;
    }
}
