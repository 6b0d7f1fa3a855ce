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
            var id = Database.AddObject(record, ObjectId);
            Records.Add(id);
            return id;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var id in Records.ToArray()) if (id.Slot.Obj != null && !id.Slot.Obj.IsErased) yield return id;
        }
        public SymbolTable IncludingErased => this;
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get => Get(""); set => Set(value); }
        public bool IsDependent => Name.Contains('|');
        public bool IsResolved => true;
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
        public bool IsHidden { get => Get<bool>(); set => Set(value); }
        public ObjectId LinetypeObjectId
        {
            get => (Database ?? HostApplicationServices.WorkingDatabase)?.ContinuousLinetype is ObjectId c && Get(c) is var id ? id : ObjectId.Null;
            set => Set(value);
        }
        public LineWeight LineWeight { get => Get(LineWeight.ByLineWeightDefault); set => Set(value); }
        public string Description { get => Get(""); set => Set(value); }
        public bool IsUsed => true;
    }

    public sealed class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get => Get(""); set => Set(value); }
        public string BigFontFileName { get => Get(""); set => Set(value); }
        public double TextSize { get => Get(0.0); set => Set(value); }
        public double XScale { get => Get(1.0); set => Set(value); }
        public double ObliquingAngle { get => Get(0.0); set => Set(value); }
        public double PriorSize { get => Get(2.5); set => Set(value); }
        public bool IsShapeFile { get => Get<bool>(); set => Set(value); }
        public bool IsVertical { get => Get<bool>(); set => Set(value); }
        public bool Annotative { get => Get<bool>(); set => Set(value); }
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
        public string Comments { get => Get(""); set => Set(value); }
        public double PatternLength { get => Get(0.0); set => Set(value); }
        public bool IsScaledToFit { get => Get<bool>(); set => Set(value); }
        Items<double> Dashes => List<double>("Dashes");
        public int NumDashes
        {
            get => Dashes.Count;
            set { WillChange(); while (Dashes.Count < value) Dashes.Add(0); if (Dashes.Count > value) Dashes.RemoveRange(value, Dashes.Count - value); }
        }
        public double DashLengthAt(int index) => Dashes[index];
        public void SetDashLengthAt(int index, double value) { WillChange(); Dashes[index] = value; }
        public void SetShapeStyleAt(int index, ObjectId id) { }
        public void SetShapeNumberAt(int index, int number) { }
        public void SetShapeOffsetAt(int index, Vector2d offset) { }
        public void SetShapeScaleAt(int index, double scale) { }
        public void SetShapeRotationAt(int index, double rotation) { }
        public void SetShapeIsUcsOrientedAt(int index, bool value) { }
        public void SetTextAt(int index, string text) { }
        public string TextAt(int index) => "";
    }

    public sealed class DimStyleTableRecord : SymbolTableRecord
    {
        public double Dimscale { get => Get(1.0); set => Set(value); }
        public double Dimtxt { get => Get(2.5); set => Set(value); }
        public double Dimasz { get => Get(2.5); set => Set(value); }
        public double Dimexe { get => Get(1.25); set => Set(value); }
        public double Dimexo { get => Get(0.625); set => Set(value); }
        public double Dimgap { get => Get(0.625); set => Set(value); }
        public int Dimdec { get => Get(4); set => Set(value); }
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
            var id = Database.AddObject(entity, ObjectId);
            Entities.Add(id);
            if (entity is BlockReference br) br.AfterAppend();
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            foreach (var id in Entities.ToArray()) if (id.Slot.Obj != null && !id.Slot.Obj.IsErased) yield return id;
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public BlockTableRecord IncludingErased => this;

        public Point3d Origin { get => Get(Point3d.Origin); set => Set(value); }
        public string Comments { get => Get(""); set => Set(value); }
        public bool IsLayout => Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);
        public bool IsAnonymous => Name.StartsWith("*", StringComparison.Ordinal) && !IsLayout;
        public bool IsFromExternalReference => Get<bool>();
        public bool IsFromOverlayReference => false;
        public bool IsDynamicBlock => false;
        public bool HasAttributeDefinitions
        {
            get { foreach (var id in this) if (id.Slot.Obj is AttributeDefinition) return true; return false; }
        }
        public bool Explodable { get => Get(true); set => Set(value); }
        public UnitsValue Units { get => Get(UnitsValue.Undefined); set => Set(value); }
        public BlockScaling BlockScaling { get => Get(BlockScaling.Any); set => Set(value); }
        public ObjectId LayoutId { get => Get<ObjectId>(); set => Set(value); }
        public string PathName { get => Get(""); set => Set(value); }
        public XrefStatus XrefStatus => IsFromExternalReference ? XrefStatus.Resolved : XrefStatus.NotAnXref;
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
        public ObjectIdCollection GetAnonymousBlockIds() => new ObjectIdCollection();
    }

    public enum BlockScaling { Any = 0, Uniform = 1 }
    public enum XrefStatus { NotAnXref = 0, Resolved = 1, Unloaded = 2, Unreferenced = 3, FileNotFound = 4, Unresolved = 5 }
}
