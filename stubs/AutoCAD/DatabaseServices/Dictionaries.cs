// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>Named objects, keys case-insensitive, in the order they were set.</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        Items<DBDictionaryEntry> Entries => List<DBDictionaryEntry>("Entries");
        int Find(string key) => Entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && !e.Value.IsErased);

        public int Count => Entries.Count(e => !e.Value.IsErased);
        public bool Contains(string key) => Find(key) >= 0;
        public bool Contains(ObjectId id) => Entries.Any(e => e.Value == id && !id.IsErased);
        public ObjectId GetAt(string key) { int i = Find(key); return i >= 0 ? Entries[i].Value : throw new Runtime.Exception(ErrorStatus.KeyNotFound, key); }
        public ObjectId this[string key] => GetAt(key);
        public string NameAt(ObjectId id) => Entries.FirstOrDefault(e => e.Value == id).Key;

        /// <summary>Sets the key to the object; a new object goes into the database, owned by this dictionary.</summary>
        public ObjectId SetAt(string key, DBObject value)
        {
            if (Database == null) throw new Runtime.Exception(ErrorStatus.NotApplicable);
            WillChange();
            int i = Find(key);
            void Place(ObjectId id)
            {
                if (i < 0) { Entries.Add(new DBDictionaryEntry(key, id)); return; }
                var old = Entries[i].Value;
                Entries[i] = new DBDictionaryEntry(key, id);
                if (old != id) old.Slot.Obj?.Erase();
            }
            if (value.Slot != null) { Place(value.ObjectId); return value.ObjectId; }
            return Database.AddObject(value, ObjectId, Place);
        }

        public ObjectId Remove(string key)
        {
            int i = Find(key);
            if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
            WillChange();
            var id = Entries[i].Value;
            Entries.RemoveAt(i);
            return id;
        }
        public void Remove(ObjectId id)
        {
            int i = Entries.FindIndex(e => e.Value == id);
            if (i < 0) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            WillChange();
            Entries.RemoveAt(i);
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => Entries.Where(e => !e.Value.IsErased).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// IncludingErased gives back this same dictionary, so enumerating it still skips erased
        /// entries. In AutoCAD it yields the erased entries as well.
        /// </summary>
        public DBDictionary IncludingErased => this;
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data
        {
            get { var d = Get<Items<TypedValue>>(); return d == null ? null : new ResultBuffer(d.ToArray()); }
            set => Set(value == null ? null : new Items<TypedValue>(value));
        }
    }

    public struct TypedValue : IEquatable<TypedValue>
    {
        public TypedValue(int typeCode) : this(typeCode, null) { }
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public bool Equals(TypedValue o) => TypeCode == o.TypeCode && Equals(Value, o.Value);
        public override bool Equals(object obj) => obj is TypedValue t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(TypeCode, Value);
        public static bool operator ==(TypedValue a, TypedValue b) => a.Equals(b);
        public static bool operator !=(TypedValue a, TypedValue b) => !a.Equals(b);
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        readonly List<TypedValue> values = new();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public void Add(TypedValue value) => values.Add(value);
        public void Add(object value) => values.Add((TypedValue)value);
        public TypedValue[] AsArray() => values.ToArray();
        internal int Count => values.Count;
        public IEnumerator<TypedValue> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override bool Equals(object obj) => obj is ResultBuffer rb && values.SequenceEqual(rb.values);
        public override int GetHashCode() => values.Count;
    }

    public enum DxfCode
    {
        Start = 0,
        Text = 1,
        SoftPointerId = 330,
        ExtendedDataRegAppName = 1001,
    }

    public class Layout : PlotSettings
    {
        public string LayoutName { get => Get(""); set => Set(value); }
        public int TabOrder { get => Get(0); set => Set(value); }
        public ObjectId BlockTableRecordId { get => Get<ObjectId>(); set => Set(value); }
        public bool ModelType => LayoutName == "Model";
        public ObjectIdCollection GetViewports()
        {
            var ids = new ObjectIdCollection();
            foreach (var id in (BlockTableRecord)BlockTableRecordId.Slot.Obj) if (id.Slot.Obj is Viewport) ids.Add(id);
            return ids;
        }
    }

    public class PlotSettings : DBObject
    {
    }

    /// <summary>Layouts by name and the current one (model space unless set).</summary>
    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();
        /// <summary>
        /// The current layout name lives in this one static manager rather than in each database,
        /// so it stays as it was when the working database changes. In AutoCAD the current layout
        /// belongs to the drawing.
        /// </summary>
        string current = "Model";
        public string CurrentLayout
        {
            get => current;
            set
            {
                current = value;
                var db = HostApplicationServices.WorkingDatabase;
                if (db == null) return;
                var id = GetLayoutId(value);
                if (!id.IsNull) { db.CurrentSpaceId = ((Layout)id.Slot.Obj).BlockTableRecordId; db.TileMode = value == "Model"; }
            }
        }
        public ObjectId GetLayoutId(string name)
        {
            var db = HostApplicationServices.WorkingDatabase;
            var dict = (DBDictionary)db.LayoutDictionaryId.Slot.Obj;
            return dict.Contains(name) ? dict.GetAt(name) : ObjectId.Null;
        }

        /// <summary>A new paper-space layout with its own block.</summary>
        public ObjectId CreateLayout(string newName)
        {
            var db = HostApplicationServices.WorkingDatabase;
            var dict = (DBDictionary)db.LayoutDictionaryId.Slot.Obj;
            if (dict.Contains(newName)) throw new Runtime.Exception(ErrorStatus.DuplicateKey, newName);
            var blocks = (BlockTable)db.BlockTableId.Slot.Obj;
            int n = 0; while (blocks.Has(BlockTableRecord.PaperSpace + n)) n++;
            var block = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace + n });
            var layout = new Layout { LayoutName = newName, TabOrder = dict.Count, BlockTableRecordId = block };
            var id = dict.SetAt(newName, layout);
            ((BlockTableRecord)block.Slot.Obj).LayoutId = id;
            return id;
        }
        /// <summary>
        /// Nothing here stops the Model layout or the last paper-space layout from being deleted;
        /// AutoCAD refuses to delete either.
        /// </summary>
        public void DeleteLayout(string delName)
        {
            var id = GetLayoutId(delName);
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.KeyNotFound, delName);
            if (string.Equals(CurrentLayout, delName, StringComparison.OrdinalIgnoreCase)) CurrentLayout = "Model";
            var layout = (Layout)id.Slot.Obj;
            layout.BlockTableRecordId.Slot.Obj?.Erase();
            ((DBDictionary)HostApplicationServices.WorkingDatabase.LayoutDictionaryId.Slot.Obj).Remove(delName);
            layout.Erase();
        }
    }
}
