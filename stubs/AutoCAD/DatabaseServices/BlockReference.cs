// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>An insert of a block: position, rotation, scale; its attributes are objects it owns.</summary>
    public class BlockReference : Entity
    {
        List<AttributeReference> pending = new();

        public BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }

        public Point3d Position { get => Get(Point3d.Origin); set => Set(value); }
        public double Rotation { get => Get(0.0); set => Set(value); }
        public Scale3d ScaleFactors { get => Get(new Scale3d(1, 1, 1)); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public ObjectId BlockTableRecord { get => Get<ObjectId>(); set => Set(value); }
        /// <summary>
        /// Gives the same id as BlockTableRecord in this stub, whereas AutoCAD gives a dynamic
        /// block reference's dynamic definition, which can differ from the anonymous record the
        /// reference shows.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;
        /// <summary>
        /// Always false in this stub, unlike AutoCAD, which returns true for references to dynamic
        /// blocks.
        /// </summary>
        public bool IsDynamicBlock => false;
        public string Name => BlockTableRecord.Slot?.Obj is BlockTableRecord b ? b.Name : "";
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection { get; } = new DynamicBlockReferencePropertyCollection();

        internal Items<ObjectId> AttributeIds => List<ObjectId>("Attributes");
        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        /// <summary>Where the block's own coordinates land: position, rotation about the normal, scale, less the block's base point.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                var origin = BlockTableRecord.Slot?.Obj is BlockTableRecord b ? b.Origin : Point3d.Origin;
                var s = ScaleFactors;
                var scale = new Matrix3d(new[] { s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1.0 });
                return Matrix3d.Displacement(Position.GetAsVector()) * Matrix3d.Rotation(Rotation, Normal, Point3d.Origin) * scale
                    * Matrix3d.Displacement(Point3d.Origin - origin);
            }
        }

        /// <summary>Adds an attribute owned by this reference (kept until the reference is in a drawing).</summary>
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            WillChange();
            if (Database == null) { pending.Add(attribute); return ObjectId.Null; }
            return Database.AddObject(attribute, ObjectId, AttributeIds.Add);
        }
        internal void ForgetPending() => pending = new List<AttributeReference>();
        internal void AfterAppend()
        {
            foreach (var a in pending) AppendAttribute(a);
            pending.Clear();
        }

        public override Extents3d? Bounds
        {
            get
            {
                var points = new List<Point3d>();
                var m = BlockTransform;
                if (BlockTableRecord.Slot?.Obj is BlockTableRecord b)
                    foreach (ObjectId id in b)
                    {
                        if (id.Slot.Obj is AttributeDefinition || id.Slot.Obj is not Entity e || e.Bounds is not Extents3d x) continue;
                        var corners = new[] { x.MinPoint, x.MaxPoint, new Point3d(x.MinPoint.X, x.MaxPoint.Y, x.MinPoint.Z), new Point3d(x.MaxPoint.X, x.MinPoint.Y, x.MaxPoint.Z) };
                        points.AddRange(corners.Select(p => p.TransformBy(m)));
                    }
                foreach (var id in AttributeIds)
                    if (id.Slot?.Obj is AttributeReference a && !a.IsErased && !a.Invisible && a.Bounds is Extents3d ax) { points.Add(ax.MinPoint); points.Add(ax.MaxPoint); }
                return points.Count == 0 ? new Extents3d(Position, Position) : BoxOf(points);
            }
        }

        public override void TransformBy(Matrix3d m)
        {
            var p = Position.TransformBy(m);
            var x = (Position + new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0)).TransformBy(m) - p;
            double k = x.Length;
            var cs = m.CoordinateSystem3d;
            bool mirrored = cs.Xaxis.CrossProduct(cs.Yaxis).Z < 0;
            var s = ScaleFactors;
            ScaleFactors = new Scale3d(s.X * k, s.Y * k * (mirrored ? -1 : 1), s.Z * k);
            Rotation = Seg.Norm(Math.Atan2(x.Y, x.X));
            Position = p;
            foreach (var id in AttributeIds) if (id.Slot?.Obj is AttributeReference a) { a.WillChange(); a.TransformBy(m); }
            foreach (var a in pending) a.TransformBy(m);
        }

        internal override IEnumerable<Entity> ExplodeParts()
        {
            var list = new List<Entity>();
            if (BlockTableRecord.Slot?.Obj is not BlockTableRecord b) return list;
            var m = BlockTransform;
            foreach (ObjectId id in b)
            {
                if (id.Slot.Obj is AttributeDefinition ad && !ad.Constant) continue;
                var e = (Entity)((Entity)id.Slot.Obj).Clone();
                e.TransformBy(m);
                if (e.Layer == "0") e.Layer = Layer;
                list.Add(e);
            }
            return list;
        }

        public override object Clone()
        {
            var copy = (BlockReference)base.Clone();
            copy.Bag.Remove("Attributes");
            copy.pending = new List<AttributeReference>();
            foreach (var id in AttributeIds) if (id.Slot?.Obj is AttributeReference a && !a.IsErased) copy.pending.Add((AttributeReference)a.Clone());
            return copy;
        }

        public override void Erase(bool erasing)
        {
            base.Erase(erasing);
            foreach (var id in AttributeIds) if (id.Slot?.Obj is AttributeReference a && a.IsErased != erasing) a.Erase(erasing);
        }
    }

    /// <summary>The attribute ids of a reference (a view over it).</summary>
    public class AttributeCollection : IEnumerable<ObjectId>
    {
        readonly BlockReference owner;
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        List<ObjectId> Live => owner.AttributeIds.Where(id => !id.IsErased).ToList();
        public int Count => Live.Count;
        public ObjectId this[int index] => Live[index];
        public ObjectId AppendAttribute(AttributeReference attribute) => owner.AppendAttribute(attribute);
        public IEnumerator<ObjectId> GetEnumerator() => Live.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DynamicBlockReferenceProperty
    {
        internal DynamicBlockReferenceProperty(string name, object value) { PropertyName = name; Value = value; }
        public string PropertyName { get; }
        public object Value { get; set; }
        /// <summary>
        /// ReadOnly, Show, Description and GetAllowedValues return fixed values in this stub,
        /// whereas AutoCAD reports those of the property itself.
        /// </summary>
        public bool ReadOnly => false;
        public bool Show => true;
        public string Description => "";
        public object[] GetAllowedValues() => Array.Empty<object>();
    }

    /// <summary>A static block has no dynamic properties: the collection stays empty.</summary>
    public class DynamicBlockReferencePropertyCollection : IEnumerable<DynamicBlockReferenceProperty>
    {
        readonly List<DynamicBlockReferenceProperty> items = new();
        public int Count => items.Count;
        public DynamicBlockReferenceProperty this[int index] => items[index];
        public IEnumerator<DynamicBlockReferenceProperty> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
