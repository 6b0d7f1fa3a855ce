// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1,
        LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13, LineWeight015 = 15, LineWeight018 = 18,
        LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35, LineWeight040 = 40, LineWeight050 = 50,
        LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70, LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100,
        LineWeight106 = 106, LineWeight120 = 120, LineWeight140 = 140, LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211,
    }

    /// <summary>A drawable object with layer, color, linetype, line weight; geometry in the derived classes.</summary>
    public abstract partial class Entity : DBObject
    {
        Database Db => Database ?? HostApplicationServices.WorkingDatabase;

        public string Layer { get => Get("0"); set => Set(value); }
        public ObjectId LayerId
        {
            get => Db == null ? ObjectId.Null : Db.Table<LayerTable>(Db.LayerTableId).Lookup(Layer);
            set => Layer = ((LayerTableRecord)value.Slot.Obj).Name;
        }
        public Color Color { get => Get(Color.FromColorIndex(ColorMethod.ByLayer, 256)); set => Set(value); }
        public short ColorIndex { get => Color.ColorIndex; set => Color = Color.FromColorIndex(value == 256 ? ColorMethod.ByLayer : value == 0 ? ColorMethod.ByBlock : ColorMethod.ByAci, value); }
        public EntityColor EntityColor => Color.EntityColor;
        public string Linetype { get => Get("ByLayer"); set => Set(value); }
        public ObjectId LinetypeId
        {
            get => Db == null ? ObjectId.Null : Db.Table<LinetypeTable>(Db.LinetypeTableId).Lookup(Linetype);
            set => Linetype = ((LinetypeTableRecord)value.Slot.Obj).Name;
        }
        public double LinetypeScale { get => Get(1.0); set => Set(value); }
        public LineWeight LineWeight { get => Get(LineWeight.ByLayer); set => Set(value); }
        public bool Visible { get => Get(true); set => Set(value); }
        public string Material { get => Get("ByLayer"); set => Set(value); }
        public string BlockName => OwnerId.Slot?.Obj is BlockTableRecord b ? b.Name : "";

        public void SetDatabaseDefaults() => SetDatabaseDefaults(Db);
        public void SetDatabaseDefaults(Database db)
        {
            if (db == null) return;
            Layer = ((SymbolTableRecord)db.Clayer.Slot.Obj).Name;
            Linetype = ((SymbolTableRecord)db.Celtype.Slot.Obj).Name;
            Color = db.Cecolor;
            LineWeight = db.Celweight;
            LinetypeScale = db.Celtscale;
        }

        public void SetPropertiesFrom(Entity other)
        {
            Layer = other.Layer; Color = other.Color; Linetype = other.Linetype; LinetypeScale = other.LinetypeScale;
            LineWeight = other.LineWeight; Visible = other.Visible;
        }

        /// <summary>The box around the entity, or null where it has none (empty text, no vertices).</summary>
        public virtual Extents3d? Bounds => null;
        public Extents3d GeometricExtents => Bounds ?? throw new Runtime.Exception(ErrorStatus.NotApplicable, "eInvalidExtents");

        internal static Extents3d? BoxOf(IEnumerable<Point3d> points)
        {
            Extents3d? ext = null;
            foreach (var p in points)
            {
                if (ext == null) { ext = new Extents3d(p, p); continue; }
                var e = ext.Value; e.AddPoint(p); ext = e;
            }
            return ext;
        }

        public virtual void TransformBy(Matrix3d transform) => throw new Runtime.Exception(ErrorStatus.NotApplicable, GetType().Name + ".TransformBy");
        public Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = (Entity)Clone();
            copy.TransformBy(transform);
            return copy;
        }

        /// <summary>The simpler entities this one breaks into (not in any database).</summary>
        public void Explode(DBObjectCollection entitySet) { foreach (var e in ExplodeParts()) entitySet.Add(e); }
        internal virtual IEnumerable<Entity> ExplodeParts() => throw new Runtime.Exception(ErrorStatus.NotApplicable, GetType().Name + ".Explode");

        /// <summary>
        /// These methods do nothing in this stub, whereas in AutoCAD Highlight and Unhighlight
        /// change how the entity is shown on screen, List writes the entity's data to the command
        /// line and Draw redraws its graphics.
        /// </summary>
        public void Highlight() { }
        public void Unhighlight() { }
        public void RecordGraphicsModified(bool setModified) { }
        public void List() { }
        public void Draw() { }
    }
}
