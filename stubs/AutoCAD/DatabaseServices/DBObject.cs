// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A value kept in an object's property bag that must be copied, not shared, when the object is snapshot or cloned.</summary>
    internal interface IBagValue { object Copy(); Type ElementType { get; } System.Collections.IEnumerable Values { get; } }

    /// <summary>A list in a property bag (vertices, ids, cells ...): copied with the object.</summary>
    internal sealed class Items<T> : List<T>, IBagValue
    {
        public Items() { }
        public Items(IEnumerable<T> items) : base(items) { }
        public object Copy() => new Items<T>(this.Select(x => x is IBagValue inner ? (T)inner.Copy() : x));
        public Type ElementType => typeof(T);
        public System.Collections.IEnumerable Values => this;
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject obj) { DBObject = obj; }
        public DBObject DBObject { get; }
    }

    public class ObjectErasedEventArgs : ObjectEventArgs
    {
        public ObjectErasedEventArgs(DBObject obj, bool erased) : base(obj) { Erased = erased; }
        public bool Erased { get; }
    }

    /// <summary>
    /// A database object. Its state lives in a property bag (name to value), so that a transaction can
    /// snapshot it before the first change and put it back on abort, and a drawing file or a clone can
    /// copy it whole.
    /// </summary>
    public abstract class DBObject : Autodesk.AutoCAD.GraphicsInterface.Drawable
    {
        internal Dictionary<string, object> Bag = new();
        internal ObjectSlot Slot;
        bool writeEnabled = true;

        protected T Get<T>(T fallback = default, [CallerMemberName] string name = null) =>
            Bag.TryGetValue(name, out var v) ? (T)v : fallback;
        protected void Set<T>(T value, [CallerMemberName] string name = null) { WillChange(); Bag[name] = value; }
        /// <summary>A list of the bag, created on first use.</summary>
        internal Items<T> List<T>(string name)
        {
            if (!Bag.TryGetValue(name, out var v)) Bag[name] = v = new Items<T>();
            return (Items<T>)v;
        }

        /// <summary>Before a change: the running transaction keeps the state as it was, for an abort.</summary>
        internal void WillChange() => Slot?.Db?.TransactionManager.TopTransaction?.Keep(this);

        /// <summary>A copy with its own bag (same slot until the copy is given another).</summary>
        internal DBObject Snapshot()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.Bag = new Dictionary<string, object>(Bag.Count);
            foreach (var kv in Bag) copy.Bag[kv.Key] = kv.Value is IBagValue b ? b.Copy() : kv.Value;
            return copy;
        }

        public ObjectId ObjectId => Slot == null || Slot.Obj == null ? ObjectId.Null : new ObjectId(Slot);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(Slot?.Handle ?? 0);
        public Database Database => Slot?.Db;
        public ObjectId OwnerId { get => Get<ObjectId>(); internal set => Set(value); }
        public bool IsErased { get => Get<bool>(); private set => Set(value); }
        public bool IsWriteEnabled => writeEnabled;

        public event ObjectEventHandler Modified;
        public event ObjectErasedEventHandler Erased;
        public event ObjectEventHandler Copied;
        internal void RaiseModified() => Modified?.Invoke(this, new ObjectEventArgs(this));
        internal void RaiseCopied(DBObject copy) => Copied?.Invoke(this, new ObjectEventArgs(copy));

        internal void SetOpenMode(OpenMode mode) => writeEnabled = mode == OpenMode.ForWrite || Slot == null;
        public void UpgradeOpen()
        {
            if (this is Entity e && Database != null && Database.IsLayerLocked(e.Layer)) throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
            writeEnabled = true;
        }
        public void DowngradeOpen() => writeEnabled = false;
        public void Close() { }
        /// <summary>Fields (live texts) are not kept by the stand-in: nothing has any.</summary>
        public bool HasFields => false;
        public void RemoveField() { }
        public void Cancel() { }

        public void Erase() => Erase(true);
        public virtual void Erase(bool erasing)
        {
            if (Slot == null) throw new Runtime.Exception(ErrorStatus.NotApplicable);
            if (IsErased == erasing) return;
            IsErased = erasing;
            Erased?.Invoke(this, new ObjectErasedEventArgs(this, erasing));
            Database.RaiseErased(this, erasing);
        }

        // ---- extension dictionary and xdata
        public ObjectId ExtensionDictionary => Get<ObjectId>();
        public void CreateExtensionDictionary()
        {
            if (!ExtensionDictionary.IsNull) return;
            var dict = new DBDictionary();
            Database.AddObject(dict, ObjectId);
            Set(dict.ObjectId, nameof(ExtensionDictionary));
        }

        /// <summary>All xdata: per registered application, its values (the first value is the app name, code 1001).</summary>
        public ResultBuffer XData
        {
            get
            {
                var all = new ResultBuffer();
                foreach (var kv in Bag)
                    if (kv.Key.StartsWith("XData:", StringComparison.Ordinal))
                        foreach (var tv in (Items<TypedValue>)kv.Value) all.Add(tv);
                return all.Count == 0 ? null : all;
            }
            set
            {
                if (value == null) return;
                string app = null;
                foreach (var tv in value)
                {
                    if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName) { app = (string)tv.Value; Set(new Items<TypedValue>(), "XData:" + app); }
                    if (app != null) ((Items<TypedValue>)Bag["XData:" + app]).Add(tv);
                }
                foreach (var kv in new List<KeyValuePair<string, object>>(Bag))
                    if (kv.Key.StartsWith("XData:", StringComparison.Ordinal) && ((Items<TypedValue>)kv.Value).Count == 1) Bag.Remove(kv.Key);
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            var key = "XData:" + applicationName;
            foreach (var kv in Bag)
                if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)) return new ResultBuffer(((Items<TypedValue>)kv.Value).ToArray());
            return null;
        }




        /// <summary>A copy of this object, not in any database.</summary>
        public virtual object Clone()
        {
            var copy = Snapshot();
            copy.Slot = null;
            copy.Bag.Remove(nameof(ExtensionDictionary));
            copy.Bag.Remove(nameof(OwnerId));
            copy.Bag.Remove(nameof(IsErased));
            copy.writeEnabled = true;
            return copy;
        }

        protected override void DeleteUnmanagedObject() { }
        public override string ToString() => GetType().FullName;
    }
}
