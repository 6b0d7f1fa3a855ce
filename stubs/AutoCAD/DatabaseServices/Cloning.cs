// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        public Point3d Insbase { get; set; } = Point3d.Origin;

        /// <summary>Copies the objects into the owner (a block, table or dictionary of this or another drawing), with what they need there.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation) =>
            new Cloner(this, id.Database, mapping, cloning).Run(identifiers, id);

        /// <summary>
        /// The deferXlation flag, like deferTranslation in WblockCloneObjects, is ignored:
        /// references are always translated at once, whereas AutoCAD leaves the translation for
        /// later when it is true. There is also no check that all objects share one owner, which
        /// AutoCAD requires of DeepCloneObjects.
        /// </summary>
        public void DeepCloneObjects(ObjectIdCollection objectIds, ObjectId owner, IdMapping idMap, bool deferXlation) =>
            new Cloner(this, this, idMap, DuplicateRecordCloning.Ignore).Run(objectIds, owner);

        /// <summary>A new drawing holding copies of the objects, its base point at basePoint.</summary>
        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            var db = new Database(true, true);
            WblockCloneObjects(outObjIds, SymbolUtilityServices.GetBlockModelSpaceId(db), new IdMapping(), DuplicateRecordCloning.Ignore, false);
            db.Insbase = basePoint;
            return db;
        }
    }

    /// <summary>
    /// Copies objects between or within drawings: owned objects (block contents, attributes,
    /// extension dictionaries, dictionary entries) are copied with their owner; references to
    /// symbol table records are found by name in the target drawing or copied there.
    /// </summary>
    internal sealed class Cloner
    {
        static readonly HashSet<string> OwnedKeys = new() { "OwnerId", "ExtensionDictionary", "IsErased", "Attributes", "Entities", "Records", "Entries", "DrawOrderTableId" };
        readonly Database src, dst;
        readonly IdMapping map;
        readonly DuplicateRecordCloning cloning;

        public Cloner(Database src, Database dst, IdMapping map, DuplicateRecordCloning cloning) { this.src = src; this.dst = dst; this.map = map; this.cloning = cloning; map.DestinationDatabase = dst; }

        public void Run(ObjectIdCollection ids, ObjectId owner)
        {
            foreach (ObjectId id in ids) if (!map.Contains(id) && id.Slot?.Obj != null) CloneInto(id, owner.Slot.Obj);
        }

        DBObject Copy(DBObject o)
        {
            var c = o.Snapshot();
            c.Slot = null;
            foreach (var k in OwnedKeys) c.Bag.Remove(k);
            if (c is BlockReference br) br.ForgetPending();
            return c;
        }

        ObjectId CloneInto(ObjectId id, DBObject owner)
        {
            var o = id.Slot.Obj;
            ObjectId newId;
            if (o is SymbolTableRecord rec && owner is SymbolTable table)
            {
                var existing = table.Lookup(rec.Name);
                if (!existing.IsNull && (cloning != DuplicateRecordCloning.Replace || existing == id))
                {
                    map.Map[id] = existing; map.NotCloned.Add(id);
                    return existing;
                }
                if (!existing.IsNull)
                {
                    // Replace: the record keeps its id, takes the source's settings and contents.
                    var target = existing.Slot.Obj;
                    target.WillChange();
                    if (target is BlockTableRecord old) foreach (var e in old.ToList()) e.Slot.Obj.Erase();
                    foreach (var kv in Copy(o).Bag) target.Bag[kv.Key] = kv.Value;
                    map.Map[id] = existing;
                    CopyContents(o, target);
                    return existing;
                }
                var c = (SymbolTableRecord)Copy(o);
                newId = table.Add(c);
                map.Map[id] = newId;
                CopyContents(o, c);
            }
            else
            {
                var c = Copy(o);
                if (owner is BlockTableRecord btr && c is Entity e) newId = btr.AppendEntity(e);
                else if (owner is DBDictionary dict) newId = dict.SetAt((o.OwnerId.Slot?.Obj as DBDictionary)?.NameAt(id) ?? o.Handle.ToString(), c);
                else newId = dst.AddObject(c, owner?.ObjectId ?? ObjectId.Null);
                map.Map[id] = newId;
                CopyContents(o, c);
            }
            return newId;
        }

        /// <summary>The copy's owned objects and references, after it has its own id.</summary>
        void CopyContents(DBObject o, DBObject c)
        {
            if (o is BlockTableRecord block) foreach (var e in block.ToList()) if (!map.Contains(e)) CloneInto(e, c);
            if (o is DBDictionary dict) foreach (var entry in dict.ToList()) if (!map.Contains(entry.Value)) CloneInto(entry.Value, c);
            if (o.Bag.TryGetValue("ExtensionDictionary", out var x) && x is ObjectId xd && xd.Slot?.Obj != null)
            {
                var d = new DBDictionary();
                c.Bag["ExtensionDictionary"] = dst.AddObject(d, c.ObjectId);
                map.Map[xd] = d.ObjectId;
                CopyContents(xd.Slot.Obj, d);
            }
            if (o is BlockReference br)
                foreach (var a in br.AttributeIds.ToList())
                    if (a.Slot?.Obj is AttributeReference ar && !ar.IsErased) ((BlockReference)c).AttributeIds.Add(CloneInto(a, c));
            foreach (var key in c.Bag.Keys.ToList())
            {
                if (OwnedKeys.Contains(key)) continue;
                if (c.Bag[key] is ObjectId r) c.Bag[key] = Translate(r);
                else if (c.Bag[key] is Items<ObjectId> list) c.Bag[key] = new Items<ObjectId>(list.Select(Translate).Where(t => !t.IsNull));
                else if (c.Bag[key] is Items<TypedValue> values)
                    c.Bag[key] = new Items<TypedValue>(values.Select(v => v.Value is ObjectId vr ? new TypedValue(v.TypeCode, Translate(vr)) : v));
            }
            if (src != dst && c is Entity ent)
            {
                Ensure(src.LayerTableId, dst.LayerTableId, ent.Layer);
                Ensure(src.LinetypeTableId, dst.LinetypeTableId, ent.Linetype);
                if (c.Bag.TryGetValue("TextStyleName", out var ts)) Ensure(src.TextStyleTableId, dst.TextStyleTableId, (string)ts);
            }
        }

        void Ensure(ObjectId srcTable, ObjectId dstTable, string name)
        {
            var table = (SymbolTable)dstTable.Slot.Obj;
            if (table.Has(name)) return;
            var from = ((SymbolTable)srcTable.Slot.Obj).Lookup(name);
            if (!from.IsNull) CloneInto(from, table);
        }

        /// <summary>A reference in the copy: to what was copied, else (another drawing) the record of that name there, else nothing.</summary>
        ObjectId Translate(ObjectId r)
        {
            if (r.IsNull) return r;
            if (map.Map.TryGetValue(r, out var m)) return m;
            if (src == dst || r.Database != src) return r;
            var o = r.Slot?.Obj;
            if (o is SymbolTableRecord rec && o.OwnerId.Slot?.Obj is SymbolTable t)
            {
                var dstTable = (SymbolTable)TableIn(dst, t).Slot.Obj;
                var found = dstTable.Lookup(rec.Name);
                return found.IsNull ? CloneInto(r, dstTable) : found;
            }
            if (o?.OwnerId.Slot?.Obj is DBDictionary owner && owner.OwnerId == src.NamedObjectsDictionaryId)
            {
                var key = ((DBDictionary)src.NamedObjectsDictionaryId.Slot.Obj).NameAt(owner.ObjectId);
                var nod = (DBDictionary)dst.NamedObjectsDictionaryId.Slot.Obj;
                if (key != null && nod.Contains(key))
                {
                    var dstDict = (DBDictionary)nod.GetAt(key).Slot.Obj;
                    var name = owner.NameAt(r);
                    return dstDict.Contains(name) ? dstDict.GetAt(name) : CloneInto(r, dstDict);
                }
            }
            return ObjectId.Null;
        }

        static ObjectId TableIn(Database db, SymbolTable t) => t switch
        {
            BlockTable => db.BlockTableId, LayerTable => db.LayerTableId, TextStyleTable => db.TextStyleTableId,
            LinetypeTable => db.LinetypeTableId, DimStyleTable => db.DimStyleTableId, RegAppTable => db.RegAppTableId,
            ViewportTable => db.ViewportTableId, UcsTable => db.UcsTableId, _ => db.ViewTableId,
        };
    }
}
