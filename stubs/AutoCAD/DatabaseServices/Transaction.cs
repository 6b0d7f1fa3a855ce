// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Objects are live in memory; a transaction keeps each object's state from before its first change
    /// in it and the objects it added. Commit hands both to the outer transaction (or forgets them at
    /// the outermost level); Abort, or Dispose without Commit, puts the old states back and removes
    /// the added objects.
    /// </summary>
    public class Transaction : DisposableWrapper
    {
        internal readonly Dictionary<ObjectSlot, DBObject> Kept = new();
        internal readonly List<ObjectSlot> Added = new();
        internal readonly HashSet<ObjectSlot> Changed = new();
        internal Transaction Outer;
        bool ended;

        internal Transaction(TransactionManager manager, Transaction outer) { TransactionManager = manager; Outer = outer; }
        public TransactionManager TransactionManager { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (id.IsNull) throw new Exception(ErrorStatus.NullObjectId);
            return id.Database.OpenObject(id, mode, openErased, forceOpenOnLockedLayer, this);
        }

        /// <summary>The object is already in the database (AppendEntity, Add, SetAt put it there); this only marks it as this transaction's.</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.Slot == null) return;
            if (!add) { obj.Slot.Db.Forget(obj.Slot); Added.Remove(obj.Slot); return; }
            if (!Added.Contains(obj.Slot) && !Owns(obj.Slot)) Added.Add(obj.Slot);
        }

        bool Owns(ObjectSlot slot) { for (var t = this; t != null; t = t.Outer) if (t.Added.Contains(slot)) return true; return false; }

        internal void Keep(DBObject obj)
        {
            var slot = obj.Slot;
            Changed.Add(slot);
            if (Kept.ContainsKey(slot) || Added.Contains(slot)) return;
            Kept[slot] = obj.Snapshot();
        }

        public virtual void Commit()
        {
            if (ended) return;
            ended = true;
            TransactionManager.End(this);
            if (Outer != null)
            {
                foreach (var kv in Kept) if (!Outer.Kept.ContainsKey(kv.Key) && !Outer.Added.Contains(kv.Key)) Outer.Kept[kv.Key] = kv.Value;
                foreach (var s in Added) if (!Outer.Added.Contains(s)) Outer.Added.Add(s);
                Outer.Changed.UnionWith(Changed);
                return;
            }
            foreach (var s in Changed)
                if (s.Obj != null && !s.Obj.IsErased && !Added.Contains(s)) s.Db.RaiseModified(s.Obj);
        }

        public virtual void Abort()
        {
            if (ended) return;
            ended = true;
            TransactionManager.End(this);
            // Undone erasures are reported as unerased, undone appends as erased (as AutoCAD's undo does).
            foreach (var kv in Kept)
            {
                bool wasErased = kv.Key.Obj?.IsErased ?? false;
                kv.Key.Obj = kv.Value;
                if (wasErased != kv.Value.IsErased) kv.Key.Db.RaiseErased(kv.Value, kv.Value.IsErased);
            }
            for (int i = Added.Count - 1; i >= 0; i--)
            {
                var obj = Added[i].Obj;
                if (obj != null && !obj.IsErased) { obj.Bag["IsErased"] = true; Added[i].Db.RaiseErased(obj, true); }
                Added[i].Db.Forget(Added[i]);
            }
        }

        protected override void DeleteUnmanagedObject() { if (!ended) Abort(); }
    }

    /// <summary>Same as Transaction here (AutoCAD opens and closes the objects instead of a transaction).</summary>
    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager manager, Transaction outer) : base(manager, outer) { }
    }

    public class TransactionManager : DisposableWrapper
    {
        readonly List<Transaction> stack = new();
        internal TransactionManager(Database db) { Database = db; }
        internal Database Database { get; }

        public Transaction TopTransaction => stack.Count == 0 ? null : stack[stack.Count - 1];
        public int NumberOfActiveTransactions => stack.Count;
        public Transaction StartTransaction() { var t = new Transaction(this, TopTransaction); stack.Add(t); return t; }
        public OpenCloseTransaction StartOpenCloseTransaction() { var t = new OpenCloseTransaction(this, TopTransaction); stack.Add(t); return t; }
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (TopTransaction == null) throw new Exception(ErrorStatus.NoActiveTransactions);
            return TopTransaction.GetObject(id, mode, openErased, forceOpenOnLockedLayer);
        }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => TopTransaction?.AddNewlyCreatedDBObject(obj, add);

        /// <summary>Ends a transaction; inner ones still running end with it (aborted), as in AutoCAD.</summary>
        internal void End(Transaction t)
        {
            int i = stack.IndexOf(t);
            if (i < 0) return;
            while (stack.Count > i + 1) stack[stack.Count - 1].Abort();
            stack.RemoveAt(i);
        }
    }
}
