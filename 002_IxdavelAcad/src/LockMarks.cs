/*
 * Keeps lock marks, small padlock block references, in step with each pole's placement lock. Sync
 * first indexes existing model-space marks by the pole each one links to, erasing broken or
 * duplicate ones. It then walks the poles: unlocked poles lose their mark, and locked ones get a
 * new mark or have their existing one moved and rescaled. The padlock block and its non-plotting
 * layer are created on first need inside the caller's transaction. AddToBlock fills the block
 * through a shared context.
 */
using System;
using System.Collections.Generic;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public static class LockMarks
{
    public const string BlockName = "NZ_ZAMOK";
    public const string Layer = "NZ_ЗАКРЕПЛЕНО";
    public const string Kind = "lockmark";

    /// <summary>
    /// Определение блока замка: корпус из замкнутой полилинии и дужка из дуги.
    /// Создаётся один раз, при повторном вызове возвращается существующее.
    /// </summary>
    private static ObjectId EnsureLockBlock(Database database, Transaction transaction)
    {
        LockBlockContext context = default(LockBlockContext);
        context.Tx = transaction;
        BlockTable blockTable = (BlockTable)context.Tx.GetObject(database.BlockTableId, OpenMode.ForRead);
        if (blockTable.Has(StringTable.LockBlockName()))
        {
            return (((SymbolTable)blockTable)[StringTable.LockBlockName()]);
        }

        blockTable.UpgradeOpen();
        context.BlockRecord = new BlockTableRecord();
        context.BlockRecord.Name = StringTable.LockBlockName();
        context.BlockRecord.Origin = Point3d.Origin;
        ObjectId result = blockTable.Add(context.BlockRecord);
        context.Tx.AddNewlyCreatedDBObject(context.BlockRecord, true);
        Polyline body = new Polyline
        {
            Closed = true
        };
        // The body is a rectangle 1 unit wide spanning y from -0.45 to 0.25, so the block origin
        // lies inside it, below its centre.
        body.AddVertexAt(0, new Point2d(-0.5, -0.45), 0.0, 0.0, 0.0);
        body.AddVertexAt(1, new Point2d(0.5, -0.45), 0.0, 0.0, 0.0);
        body.AddVertexAt(2, new Point2d(0.5, 0.25), 0.0, 0.0, 0.0);
        body.AddVertexAt(3, new Point2d(-0.5, 0.25), 0.0, 0.0, 0.0);
        AddToBlock(body, ref context);
        // The shackle is a half circle of radius 0.32 centred on the body's top edge, swept from 0
        // to π. It meets that edge at x = ±0.32 and rises 0.32 above it.
        Arc arc = new Arc(new Point3d(0.0, 0.25, 0.0), 0.32, 0.0, Math.PI);
        AddToBlock(arc, ref context);
        return result;
    }

    private static ObjectId EnsureLockLayer(Database db, Transaction tr)
    {
        // The layer is opened for write only while it still plots, so repeated calls change
        // nothing.
        ObjectId result = Drawing.EnsureLayer(db, tr, StringTable.LockLayerName(), 1);
        LayerTableRecord layerTableRecord = (LayerTableRecord)tr.GetObject(result, OpenMode.ForRead);
        if (layerTableRecord.IsPlottable)
        {
            layerTableRecord.UpgradeOpen();
            layerTableRecord.IsPlottable = false;
        }

        return result;
    }

    /// <summary>
    /// Приводит замки в соответствие с фиксацией опор: у закреплённых опор замок создаётся или
    /// подтягивается к опоре, у незакреплённых удаляется; замки без живой опоры и дубли удаляются.
    /// Возвращает число замков после синхронизации.
    /// </summary>
    public static int Sync(Database db, Transaction tr, ProjectSettings s)
    {
        Dictionary<ObjectId, ObjectId> marks = [];
        // First pass: only model-space inserts whose stored kind equals the lock-mark kind are
        // considered.
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(
                     SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != StringTable.InsertDxfName())
            {
                continue;
            }

            DBObject mark = tr.GetObject(id, OpenMode.ForRead);
            if (!(NzStore.Kind(tr, mark) != StringTable.LockMarkKind()))
            {
                ObjectId poleId = NzStore.ReadLink(tr, mark);
                // A mark is erased if its link is null, erased, invalid or from another database.
                // A later mark for a pole already indexed is also erased, so the first one found
                // is kept.
                if (poleId.IsNull || poleId.IsErased || !poleId.IsValid ||
                    poleId.Database != db || marks.ContainsKey(poleId))
                {
                    mark.UpgradeOpen();
                    mark.Erase();
                }
                else
                {
                    marks[poleId] = id;
                }
            }
        }

        int count = 0;
        ObjectId blockId = ObjectId.Null;
        ObjectId layerId = ObjectId.Null;
        // Second pass over the poles. The count ends as the number of placement-locked poles, each
        // of which has a mark afterwards.
        foreach (PoleRecord pole in Drawing.ReadPoles(db, tr))
        {
            marks.TryGetValue(pole.Id, out var markId);
            if (!pole.PlaceLocked)
            {
                if (!markId.IsNull)
                {
                    tr.GetObject(markId, OpenMode.ForWrite).Erase();
                }

                continue;
            }

            // Block and layer are ensured on the first locked pole only, so a drawing with no
            // locked poles gets neither.
            if (blockId.IsNull)
            {
                blockId = EnsureLockBlock(db, tr);
                layerId = EnsureLockLayer(db, tr);
            }

            double scale = Drawing.PoleBlockScale(s);
            // A new mark takes the current view angle. An existing mark keeps its own rotation,
            // which also turns its offset.
            double rotation = (markId.IsNull ? DrawingMath.GetViewAngle(db) : ((BlockReference)tr.GetObject(markId, OpenMode.ForRead)).Rotation);
            // The mark sits up and to the left of the pole. With scale 2 the offset before
            // rotation is (-3.2, 3.2) drawing units.
            Point3d position = pole.Position + DrawingMath.RotateOffset(-1.6 * scale, 1.6 * scale, rotation);
            count++;
            if (markId.IsNull)
            {
                // The new mark goes into the block record that owns the pole. It is linked back to
                // the pole through NzStore, which the first pass reads on the next sync.
                BlockReference poleReference = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead);
                BlockTableRecord owner =
                    (BlockTableRecord)tr.GetObject(poleReference.OwnerId, OpenMode.ForWrite);
                BlockReference markReference = new BlockReference(position, blockId)
                {
                    ScaleFactors = new Scale3d(scale),
                    Rotation = rotation,
                    LayerId = layerId
                };
                owner.AppendEntity(markReference);
                tr.AddNewlyCreatedDBObject(markReference, true);
                NzStore.Write(tr, markReference, StringTable.LockMarkKind(),
                    new Dictionary<string, string>(), pole.Id);
            }
            else
            {
                BlockReference markReference =
                    (BlockReference)tr.GetObject(markId, OpenMode.ForWrite);
                // An existing mark is written only when its position or X scale drifts beyond
                // 1e-9. Its rotation and layer are left untouched.
                if (markReference.Position.DistanceTo(position) > 1E-09)
                {
                    markReference.Position = position;
                }

                if (Math.Abs(markReference.ScaleFactors.X - scale) > 1E-09)
                {
                    markReference.ScaleFactors = new Scale3d(scale);
                }
            }
        }

        return count;
    }

    private static void AddToBlock(Entity entity, ref LockBlockContext context)
    {
        // Colour index 0 is ByBlock, so the parts take the colour of the inserted reference.
        entity.Layer = StringTable.GetString342();
        entity.ColorIndex = 0;
        context.BlockRecord.AppendEntity(entity);
        context.Tx.AddNewlyCreatedDBObject(entity, true);
    }

    /// <summary>
    /// Bundles the new block record and the transaction so that EnsureLockBlock can hand both to
    /// AddToBlock by reference.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(
        global::System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct LockBlockContext
    {
        public BlockTableRecord BlockRecord;

        public Transaction Tx;
    }
}
