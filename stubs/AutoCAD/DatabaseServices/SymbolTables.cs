// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A symbol table: its records by name (case-insensitive), in the order they were added.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable
    {
        internal Items<ObjectId> Records => List<ObjectId>("Records");

        internal ObjectId Lookup(string name)
        {
            foreach (var id in Records)
                if (id.Slot.Obj != null && !id.Slot.Obj.IsErased && string.Equals(((SymbolTableRecord)id.Slot.Obj).Name, name, StringComparison.OrdinalIgnoreCase))
                    return id;
            return ObjectId.Null;
        }

        public bool Has(string key) => !Lookup(key).IsNull;
        public bool Has(ObjectId id) => Records.Contains(id) && !id.IsErased;
        public ObjectId this[string key] => Lookup(key) is var id && !id.IsNull ? id : throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Database == null) throw new Runtime.Exception(ErrorStatus.NotApplicable);
            if (Has(record.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateKey, record.Name);
            WillChange();
            return Database.AddObject(record, ObjectId, Records.Add);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var id in Records.ToArray()) if (id.Slot.Obj != null && !id.Slot.Obj.IsErased) yield return id;
        }
        /// <summary>
        /// Returns the same table, whose enumerator skips erased records; in AutoCAD,
        /// IncludingErased also yields erased records.
        /// </summary>
        public SymbolTable IncludingErased => this;
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get => Get(""); set => Set(value); }
        public bool IsDependent => Name.Contains('|');
    }

    public sealed class BlockTable : SymbolTable { }
    public sealed class LayerTable : SymbolTable { }
    public sealed class TextStyleTable : SymbolTable { }
    public sealed class LinetypeTable : SymbolTable { }
    public sealed class DimStyleTable : SymbolTable { }
    public sealed class RegAppTable : SymbolTable { }
    public sealed class ViewportTable : SymbolTable { }
    public sealed class UcsTable : SymbolTable { }
    public sealed class ViewTable : SymbolTable { }

    public sealed class RegAppTableRecord : SymbolTableRecord { }

    public sealed class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get => Get(Color.FromColorIndex(ColorMethod.ByAci, 7)); set => Set(value); }
        public bool IsOff { get => Get<bool>(); set => Set(value); }
        public bool IsFrozen { get => Get<bool>(); set => Set(value); }
        public bool IsLocked { get => Get<bool>(); set => Set(value); }
        public bool IsPlottable { get => Get(true); set => Set(value); }
        public ObjectId LinetypeObjectId
        {
            get => Get((Database ?? HostApplicationServices.WorkingDatabase)?.ContinuousLinetype ?? ObjectId.Null);
            set => Set(value);
        }
        public LineWeight LineWeight { get => Get(LineWeight.ByLineWeightDefault); set => Set(value); }
        public string Description { get => Get(""); set => Set(value); }
    }

    public sealed class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get => Get(""); set => Set(value); }
        public double TextSize { get => Get(0.0); set => Set(value); }
        public double ObliquingAngle { get => Get(0.0); set => Set(value); }
        public FontDescriptor Font { get => Get(new FontDescriptor("", false, false, 0, 0)); set => Set(value); }
    }

    public struct FontDescriptor
    {
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        { TypeFace = typeFace; Bold = bold; Italic = italic; CharacterSet = characterSet; PitchAndFamily = pitchAndFamily; }
        public string TypeFace { get; }
        public bool Bold { get; }
        public bool Italic { get; }
        public int CharacterSet { get; }
        public int PitchAndFamily { get; }
    }

    /// <summary>A linetype: its dash pattern (positive dash, negative gap, zero dot).</summary>
    public sealed class LinetypeTableRecord : SymbolTableRecord
    {
        public string AsciiDescription { get => Get(""); set => Set(value); }
        public double PatternLength { get => Get(0.0); set => Set(value); }
        Items<double> Dashes => List<double>("Dashes");
        public int NumDashes
        {
            get => Dashes.Count;
            set { WillChange(); while (Dashes.Count < value) Dashes.Add(0); if (Dashes.Count > value) Dashes.RemoveRange(value, Dashes.Count - value); }
        }
        public double DashLengthAt(int index) => Dashes[index];
        public void SetDashLengthAt(int index, double value) { WillChange(); Dashes[index] = value; }
    }


    public sealed class DimStyleTableRecord : SymbolTableRecord
    {
        public ObjectId Dimtxsty { get => Get<ObjectId>(); set => Set(value); }
    }

    public sealed class ViewportTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get => Get(Point2d.Origin); set => Set(value); }
        public double Height { get => Get(1000.0); set => Set(value); }
        public double Width { get => Get(1000.0); set => Set(value); }
        public Point3d Target { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d ViewDirection { get => Get(Vector3d.ZAxis); set => Set(value); }
        public double ViewTwist { get => Get(0.0); set => Set(value); }
        public ObjectId UcsName { get => Get<ObjectId>(); private set => Set(value); }
        public void SetUcs(ObjectId ucsId) => UcsName = ucsId;
        public void SetUcsToWorld() => UcsName = ObjectId.Null;
    }

    public sealed class UcsTableRecord : SymbolTableRecord
    {
        public Point3d Origin { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d XAxis { get => Get(Vector3d.XAxis); set => Set(value); }
        public Vector3d YAxis { get => Get(Vector3d.YAxis); set => Set(value); }
    }

    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get => Get(Point2d.Origin); set => Set(value); }
        public double Height { get => Get(1000.0); set => Set(value); }
        public double Width { get => Get(1000.0); set => Set(value); }
        public Point3d Target { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d ViewDirection { get => Get(Vector3d.ZAxis); set => Set(value); }
        public double ViewTwist { get => Get(0.0); set => Set(value); }
    }

    /// <summary>A block definition: its entities in drawing order (erased ones are skipped when enumerating).</summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        internal Items<ObjectId> Entities => List<ObjectId>("Entities");

        public ObjectId AppendEntity(Entity entity)
        {
            if (Database == null) throw new Runtime.Exception(ErrorStatus.NotApplicable);
            WillChange();
            // What the entity was not given comes from the drawing's current settings, as in AutoCAD.
            var db = Database;
            if (!entity.Bag.ContainsKey("Layer")) entity.Bag["Layer"] = ((SymbolTableRecord)db.Clayer.Slot.Obj).Name;
            if (!entity.Bag.ContainsKey("Linetype")) entity.Bag["Linetype"] = ((SymbolTableRecord)db.Celtype.Slot.Obj).Name;
            if (!entity.Bag.ContainsKey("Color")) entity.Bag["Color"] = db.Cecolor;
            if (!entity.Bag.ContainsKey("LineWeight")) entity.Bag["LineWeight"] = db.Celweight;
            var id = db.AddObject(entity, ObjectId, Entities.Add);
            if (entity is BlockReference br) br.AfterAppend();
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            foreach (var id in Entities.ToArray()) if (id.Slot.Obj != null && !id.Slot.Obj.IsErased) yield return id;
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Returns the same block, whose enumerator skips erased entities; in AutoCAD,
        /// IncludingErased also yields erased entities.
        /// </summary>
        public BlockTableRecord IncludingErased => this;

        public Point3d Origin { get => Get(Point3d.Origin); set => Set(value); }
        public bool IsLayout => Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);
        /// <summary>Blocks of attached drawings: the stand-in attaches none.</summary>
        public bool IsFromExternalReference => false;
        public bool IsAnonymous => Name.StartsWith("*", StringComparison.Ordinal) && !IsLayout;
        /// <summary>
        /// Always false here, while in AutoCAD it is true for block definitions that have dynamic
        /// parameters, so any handling of dynamic blocks never runs against this stub.
        /// </summary>
        public bool IsDynamicBlock => false;
        public UnitsValue Units { get => Get(UnitsValue.Undefined); set => Set(value); }
        public ObjectId LayoutId { get => Get<ObjectId>(); set => Set(value); }
        /// <summary>The block's draw order object, made on first use.</summary>
        public ObjectId DrawOrderTableId
        {
            get
            {
                var id = Get<ObjectId>();
                if (id.IsNull && Database != null) Set(id = Database.AddObject(new DrawOrderTable(), ObjectId));
                return id;
            }
        }

        /// <summary>The references that show this block (erased ones left out).</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var ids = new ObjectIdCollection();
            if (Database == null) return ids;
            foreach (var id in Database.AllObjectIds())
                if (id.Slot.Obj is BlockReference br && br.BlockTableRecord == ObjectId) ids.Add(id);
            return ids;
        }
        /// <summary>
        /// Always empty here; in AutoCAD, it lists the anonymous blocks made from this block, such
        /// as the variants of a dynamic block.
        /// </summary>
        public ObjectIdCollection GetAnonymousBlockIds() => new ObjectIdCollection();
    }

}
