// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A database's place for one object: the id points at it; an aborted change swaps the object back.</summary>
    internal sealed class ObjectSlot
    {
        public Database Db;
        public long Handle;
        public DBObject Obj;
    }

    public struct Handle : IEquatable<Handle>
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(Handle h) => Value == h.Value;
        public override bool Equals(object obj) => obj is Handle h && Equals(h);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(Handle a, Handle b) => a.Value == b.Value;
        public static bool operator !=(Handle a, Handle b) => a.Value != b.Value;
        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);
    }

    public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        internal readonly ObjectSlot Slot;
        internal ObjectId(ObjectSlot slot) { Slot = slot; }

        public static ObjectId Null => default;
        public bool IsNull => Slot == null;
        public bool IsValid => Slot?.Obj != null;
        public bool IsErased => Slot?.Obj == null || Slot.Obj.IsErased;
        public Handle Handle => new Handle(Slot?.Handle ?? 0);
        public Database Database => Slot?.Db;
        public RXClass ObjectClass => Slot?.Obj == null ? null : RXClass.GetClass(Slot.Obj.GetType());

        /// <summary>Opens the object in the database's top transaction (or directly when none is running).</summary>
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);
        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);
        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) =>
            Database.OpenObject(this, mode, openErased, forceOpenOnLockedLayer, Database.TransactionManager.TopTransaction);
        public DBObject Open(OpenMode mode) => Open(mode, false, false);
        public DBObject Open(OpenMode mode, bool openErased) => Open(mode, openErased, false);
        public DBObject Open(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) =>
            Database.OpenObject(this, mode, openErased, forceOpenOnLockedLayer, null);

        public bool Equals(ObjectId other) => ReferenceEquals(Slot, other.Slot);
        public override bool Equals(object obj) => obj is ObjectId id && Equals(id);
        public override int GetHashCode() => Slot == null ? 0 : Slot.GetHashCode();
        public int CompareTo(ObjectId other) => (Slot?.Handle ?? 0).CompareTo(other.Slot?.Handle ?? 0);
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public static bool operator <(ObjectId a, ObjectId b) => a.CompareTo(b) < 0;
        public static bool operator >(ObjectId a, ObjectId b) => a.CompareTo(b) > 0;
        /// <summary>
        /// Writes the handle in decimal inside parentheses, where AutoCAD writes a number taken
        /// from the object's in-memory id, so the text differs from AutoCAD's.
        /// </summary>
        public override string ToString() => "(" + (Slot?.Handle ?? 0).ToString(CultureInfo.InvariantCulture) + ")";
    }

    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public class ObjectIdCollection : IList, IEnumerable<ObjectId>
    {
        readonly List<ObjectId> items = new();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { items.AddRange(ids); }
        public ObjectIdCollection(IEnumerable<ObjectId> ids) { items.AddRange(ids); }
        public int Count => items.Count;
        public ObjectId this[int index] { get => items[index]; set => items[index] = value; }
        public int Add(ObjectId id) { items.Add(id); return items.Count - 1; }
        public void AddRange(IEnumerable<ObjectId> ids) => items.AddRange(ids);
        public void Insert(int index, ObjectId id) => items.Insert(index, id);
        public bool Contains(ObjectId id) => items.Contains(id);
        public int IndexOf(ObjectId id) => items.IndexOf(id);
        public void Remove(ObjectId id) => items.Remove(id);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public void Clear() => items.Clear();
        public void CopyTo(ObjectId[] array, int index) => items.CopyTo(array, index);
        public ObjectId[] ToArray() => items.ToArray();
        public IEnumerator<ObjectId> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        object IList.this[int index] { get => items[index]; set => items[index] = (ObjectId)value; }
        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => false;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        int IList.Add(object value) => Add((ObjectId)value);
        bool IList.Contains(object value) => value is ObjectId id && Contains(id);
        int IList.IndexOf(object value) => value is ObjectId id ? IndexOf(id) : -1;
        void IList.Insert(int index, object value) => Insert(index, (ObjectId)value);
        void IList.Remove(object value) => Remove((ObjectId)value);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    }

    public class DBObjectCollection : List<DBObject>, IDisposable
    {
        public void Dispose() { foreach (var o in this) o?.Dispose(); }
    }

    /// <summary>Source id to clone id, filled by DeepCloneObjects/WblockCloneObjects.</summary>
    public class IdMapping : IEnumerable<IdPair>, IDisposable
    {
        internal readonly Dictionary<ObjectId, ObjectId> Map = new();
        internal readonly HashSet<ObjectId> NotCloned = new();
        public IdPair this[ObjectId key] => new IdPair(key, Map[key], !NotCloned.Contains(key));
        public bool Contains(ObjectId key) => Map.ContainsKey(key);
        /// <summary>
        /// Keeps only the key and value and drops the pair's IsCloned flag. The pair then reads as
        /// cloned unless its key is in NotCloned, whereas AutoCAD keeps the flags it was given.
        /// </summary>
        public void Add(IdPair pair) => Map[pair.Key] = pair.Value;
        internal Database DestinationDatabase { get; set; }
        public IEnumerator<IdPair> GetEnumerator() { foreach (var kv in Map) yield return new IdPair(kv.Key, kv.Value, !NotCloned.Contains(kv.Key)); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public struct IdPair
    {
        public IdPair(ObjectId key, ObjectId value, bool isCloned) { Key = key; Value = value; IsCloned = isCloned; IsPrimary = true; }
        public ObjectId Key { get; }
        public ObjectId Value { get; }
        public bool IsCloned { get; }
        /// <summary>Every pair the stand-in makes is for an object asked for or one it owns; all are marked primary.</summary>
        public bool IsPrimary { get; }
    }

    public enum DuplicateRecordCloning { NotApplicable = 0, Ignore = 1, Replace = 2, XrefMangleName = 3, MangleName = 4 }
}
