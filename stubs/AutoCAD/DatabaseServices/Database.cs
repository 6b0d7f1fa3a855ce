// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum UnitsValue { Undefined = 0, Inches = 1, Feet = 2, Millimeters = 4, Centimeters = 5, Meters = 6 }
    public enum DwgVersion { AC1015 = 23, AC1800 = 25, AC1021 = 27, AC1024 = 29, AC1027 = 31, AC1032 = 33, Current = 33, Newest = 33 }
    public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }

    /// <summary>An in-memory drawing: objects by handle, the symbol tables and dictionaries, system variables.</summary>
    public partial class Database : DisposableWrapper
    {
        readonly SortedDictionary<long, ObjectSlot> slots = new();
        long nextHandle = 1;

        public Database() : this(true, true) { }
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (buildDefaultDrawing) BuildDefault();
        }

        public TransactionManager TransactionManager { get; }
        public string Filename { get; internal set; } = "";

        public event ObjectEventHandler ObjectAppended;
        public event ObjectEventHandler ObjectModified;
        public event ObjectErasedEventHandler ObjectErased;
        public event EventHandler DatabaseToBeDestroyed;
        protected override void DeleteUnmanagedObject() { Autodesk.AutoCAD.ApplicationServices.Handlers.Raise(DatabaseToBeDestroyed, nameof(DatabaseToBeDestroyed), h => h(this, EventArgs.Empty)); FreePointer(); }
        internal void RaiseModified(DBObject obj) => ObjectModified?.Invoke(this, new ObjectEventArgs(obj));
        internal void RaiseErased(DBObject obj, bool erased) => ObjectErased?.Invoke(this, new ObjectErasedEventArgs(obj, erased));

        // ---- objects and handles
        /// <summary>
        /// Puts a new object in the drawing under a new handle, owned by owner (place puts it in the
        /// owner's list before ObjectAppended is raised); the running transaction can take it back.
        /// </summary>
        internal ObjectId AddObject(DBObject obj, ObjectId owner, Action<ObjectId> place = null)
        {
            if (obj.Slot != null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "The object is already in a database.");
            var slot = new ObjectSlot { Db = this, Handle = nextHandle++, Obj = obj };
            slots[slot.Handle] = slot;
            obj.Slot = slot;
            obj.Bag["OwnerId"] = owner;
            TransactionManager.TopTransaction?.Added.Add(slot);
            var id = new ObjectId(slot);
            place?.Invoke(id);
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            return id;
        }

        /// <summary>Takes an object out again (an aborted transaction's new object).</summary>
        internal void Forget(ObjectSlot slot)
        {
            slots.Remove(slot.Handle);
            slot.Obj = null;
        }

        internal DBObject OpenObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer, Transaction tr)
        {
            var obj = id.Slot?.Obj ?? throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite && !forceOpenOnLockedLayer && obj is Entity e && IsLayerLocked(e.Layer))
                throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
            obj.SetOpenMode(mode);
            return obj;
        }

        internal bool IsLayerLocked(string layer)
        {
            var id = Table<LayerTable>(LayerTableId).Lookup(layer);
            return !id.IsNull && ((LayerTableRecord)id.Slot.Obj).IsLocked;
        }

        /// <summary>Every live object, in handle order.</summary>
        internal IEnumerable<ObjectId> AllObjectIds() =>
            slots.Values.Where(s => s.Obj != null && !s.Obj.IsErased).Select(s => new ObjectId(s)).ToList();

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = slots.TryGetValue(handle.Value, out var s) && s.Obj != null ? new ObjectId(s) : ObjectId.Null;
            return !id.IsNull;
        }

        /// <summary>
        /// createIfNotFound and identifier are ignored in this stub, so a handle with no live
        /// object always throws KeyNotFound. AutoCAD instead hands back a new id for that handle
        /// when createIfNotFound is true.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier) =>
            TryGetObjectId(objHandle, out var id) ? id : throw new Runtime.Exception(ErrorStatus.KeyNotFound);

        /// <summary>
        /// Here Handseed is a read-only long holding the next handle to be issued, unlike AutoCAD,
        /// where it is a settable Handle.
        /// </summary>
        public long Handseed => nextHandle;

        internal T Table<T>(ObjectId id) where T : DBObject => (T)id.Slot.Obj;

        // ---- tables and dictionaries
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId TextStyleTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId DimStyleTableId { get; private set; }
        internal ObjectId RegAppTableId { get; private set; }
        internal ObjectId ViewportTableId { get; private set; }
        public ObjectId UcsTableId { get; private set; }
        internal ObjectId ViewTableId { get; private set; }
        public ObjectId NamedObjectsDictionaryId { get; private set; }
        public ObjectId LayoutDictionaryId => NamedEntry("ACAD_LAYOUT");
        public ObjectId TableStyleDictionaryId => NamedEntry("ACAD_TABLESTYLE");
        ObjectId NamedEntry(string key) { var d = Table<DBDictionary>(NamedObjectsDictionaryId); return d.Contains(key) ? d.GetAt(key) : ObjectId.Null; }

        internal void SetTables(ObjectId blocks, ObjectId layers, ObjectId textStyles, ObjectId linetypes, ObjectId dimStyles, ObjectId regApps,
            ObjectId viewports, ObjectId ucs, ObjectId views, ObjectId namedObjects, ObjectId activeViewport)
        {
            BlockTableId = blocks; LayerTableId = layers; TextStyleTableId = textStyles; LinetypeTableId = linetypes; DimStyleTableId = dimStyles;
            RegAppTableId = regApps; ViewportTableId = viewports; UcsTableId = ucs; ViewTableId = views; NamedObjectsDictionaryId = namedObjects;
            CurrentViewportTableRecordId = activeViewport;
        }

        ObjectId NewTable(SymbolTable table) => AddObject(table, ObjectId.Null);

        /// <summary>What a new drawing holds: the tables with their standard records, model and paper space, the named-object dictionaries.</summary>
        void BuildDefault()
        {
            BlockTableId = NewTable(new BlockTable());
            LayerTableId = NewTable(new LayerTable());
            TextStyleTableId = NewTable(new TextStyleTable());
            LinetypeTableId = NewTable(new LinetypeTable());
            DimStyleTableId = NewTable(new DimStyleTable());
            RegAppTableId = NewTable(new RegAppTable());
            ViewportTableId = NewTable(new ViewportTable());
            UcsTableId = NewTable(new UcsTable());
            ViewTableId = NewTable(new ViewTable());
            NamedObjectsDictionaryId = AddObject(new DBDictionary(), ObjectId.Null);
            var nod = Table<DBDictionary>(NamedObjectsDictionaryId);
            foreach (var key in new[] { "ACAD_GROUP", "ACAD_LAYOUT", "ACAD_TABLESTYLE", "ACAD_MLEADERSTYLE" })
                nod.SetAt(key, new DBDictionary());

            var blocks = Table<BlockTable>(BlockTableId);
            var model = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            var paper = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            var layouts = Table<DBDictionary>(LayoutDictionaryId);
            AddLayout(layouts, "Model", 0, model);
            AddLayout(layouts, "Layout1", 1, paper);

            Clayer = Table<LayerTable>(LayerTableId).Add(new LayerTableRecord { Name = "0" });
            var ltypes = Table<LinetypeTable>(LinetypeTableId);
            ltypes.Add(new LinetypeTableRecord { Name = "ByBlock" });
            Celtype = ltypes.Add(new LinetypeTableRecord { Name = "ByLayer" });
            ltypes.Add(new LinetypeTableRecord { Name = "Continuous" });
            Textstyle = Table<TextStyleTable>(TextStyleTableId).Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt" });
            Dimstyle = Table<DimStyleTable>(DimStyleTableId).Add(new DimStyleTableRecord { Name = "Standard" });
            Table<RegAppTable>(RegAppTableId).Add(new RegAppTableRecord { Name = "ACAD" });
            CurrentViewportTableRecordId = Table<ViewportTable>(ViewportTableId).Add(new ViewportTableRecord { Name = "*Active" });
            Tablestyle = Table<DBDictionary>(TableStyleDictionaryId).SetAt("Standard", new TableStyle());
            CurrentSpaceId = model;
        }

        void AddLayout(DBDictionary layouts, string name, int order, ObjectId block)
        {
            var layout = new Layout { LayoutName = name, TabOrder = order, BlockTableRecordId = block };
            layouts.SetAt(name, layout);
            ((BlockTableRecord)block.Slot.Obj).LayoutId = layout.ObjectId;
        }

        // ---- system variables
        public ObjectId Clayer { get; set; }
        public ObjectId Celtype { get; set; }
        public ObjectId Textstyle { get; set; }
        public ObjectId Dimstyle { get; set; }
        public ObjectId Tablestyle { get; set; }
        public ObjectId CurrentSpaceId { get; internal set; }
        public ObjectId CurrentViewportTableRecordId { get; private set; }
        public Color Cecolor { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public LineWeight Celweight { get; set; } = LineWeight.ByLayer;
        public UnitsValue Insunits { get; set; } = UnitsValue.Millimeters;
        public double Ltscale { get; set; } = 1;
        public double Celtscale { get; set; } = 1;
        public double Pdsize { get; set; }
        public int Pdmode { get; set; }
        public double Elevation { get; set; }
        public bool TileMode { get; set; } = true;
        public Point3d Ucsorg { get; set; } = Point3d.Origin;
        public Vector3d Ucsxdir { get; set; } = Vector3d.XAxis;
        /// <summary>The current UCS record; the stand-in works in the world UCS, so it is ObjectId.Null.</summary>
        public ObjectId Ucsname => ObjectId.Null;
        public ObjectId ByLayerLinetype => Table<LinetypeTable>(LinetypeTableId)["ByLayer"];
        public ObjectId ContinuousLinetype => Table<LinetypeTable>(LinetypeTableId)["Continuous"];

        /// <summary>The model space's extents, as AutoCAD keeps them after a regen (empty drawing: the inverted default).</summary>
        public Point3d Extmin => ModelExtents()?.MinPoint ?? new Point3d(1e20, 1e20, 1e20);
        public Point3d Extmax => ModelExtents()?.MaxPoint ?? new Point3d(-1e20, -1e20, -1e20);
        /// <summary>
        /// The body is empty in this stub. Extmin and Extmax are worked out again from model space
        /// on every read, so there is nothing to refresh. AutoCAD stores them in the drawing and
        /// recomputes them here.
        /// </summary>
        public void UpdateExt(bool doBestFit) { }

        Extents3d? ModelExtents()
        {
            Extents3d? ext = null;
            var ms = (BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(this).Slot.Obj;
            foreach (ObjectId id in ms)
            {
                var e = (Entity)id.Slot.Obj;
                var b = e.Bounds;
                if (b == null) continue;
                if (ext == null) ext = b; else { var x = ext.Value; x.AddExtents(b.Value); ext = x; }
            }
            return ext;
        }

        /// <summary>Names a linetype from a .lin file; the stand-in has no .lin files and makes a plain (continuous) record.</summary>
        public void LoadLineTypeFile(string ltName, string filename)
        {
            var table = Table<LinetypeTable>(LinetypeTableId);
            if (table.Has(ltName)) throw new Runtime.Exception(ErrorStatus.DuplicateKey);
            table.Add(new LinetypeTableRecord { Name = ltName, AsciiDescription = ltName });
        }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.Table<BlockTable>(db.BlockTableId)[BlockTableRecord.ModelSpace];
    }
}
