// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        /// <summary>Writes the drawing in the stand-in's own format (JSON text, see DrawingFile), whatever the extension.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            // version is ignored, and the text written is JSON rather than DWG, so AutoCAD cannot
            // open the file. Any bag value that DrawingFile cannot encode makes the save throw
            // NotSupportedException.
            File.WriteAllText(fileName, DrawingFile.Write(this));
            Filename = fileName;
        }

        /// <summary>Reads a drawing written by SaveAs into this (emptied) database.</summary>
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) => ReadDwgFile(fileName, FileShare.Read, allowCPConversion, password);
        /// <summary>
        /// shareMode, allowCPConversion and password are not used. A file not written by SaveAs,
        /// such as a real DWG, fails either in JSON parsing or at the format check. The database is
        /// emptied first whatever it held, whereas AutoCAD expects one built with
        /// buildDefaultDrawing false.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare shareMode, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName)) throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
            DrawingFile.Read(this, File.ReadAllText(fileName));
            Filename = fileName;
        }
        /// <summary>
        /// The body is empty here because ReadDwgFile has already read the whole file into memory
        /// and keeps no file open. AutoCAD's CloseInput instead loads any objects not yet read and
        /// then closes the file.
        /// </summary>
        public void CloseInput(bool closeFile) { }

        internal void Clear() { foreach (var s in slots.Values) s.Obj = null; slots.Clear(); nextHandle = 1; }
        internal ObjectSlot SlotFor(long handle)
        {
            var slot = new ObjectSlot { Db = this, Handle = handle };
            slots[handle] = slot;
            if (handle >= nextHandle) nextHandle = handle + 1;
            return slot;
        }
        internal IEnumerable<ObjectSlot> Slots => slots.Values;
    }

    /// <summary>
    /// The stand-in's drawing file: one JSON document with the database's settings and every object
    /// (handle, type, property bag). Values carry a tag: ["d",1.5], ["p3",x,y,z], ["id",handle], ["L","p3",[...]] ...
    /// </summary>
    internal static class DrawingFile
    {
        const string Format = "AutoCAD stand-in drawing";

        public static string Write(Database db)
        {
            // Only these settings travel with the file. Ucsorg, Ucsxdir and the other variables
            // are not written, so after ReadDwgFile they keep whatever the reading database held,
            // whereas a DWG stores them with the drawing.
            var vars = new JsonObject
            {
                ["BlockTableId"] = Enc(db.BlockTableId), ["LayerTableId"] = Enc(db.LayerTableId), ["TextStyleTableId"] = Enc(db.TextStyleTableId),
                ["LinetypeTableId"] = Enc(db.LinetypeTableId), ["DimStyleTableId"] = Enc(db.DimStyleTableId), ["RegAppTableId"] = Enc(db.RegAppTableId),
                ["ViewportTableId"] = Enc(db.ViewportTableId), ["UcsTableId"] = Enc(db.UcsTableId), ["ViewTableId"] = Enc(db.ViewTableId),
                ["NamedObjectsDictionaryId"] = Enc(db.NamedObjectsDictionaryId), ["Clayer"] = Enc(db.Clayer), ["Celtype"] = Enc(db.Celtype),
                ["Textstyle"] = Enc(db.Textstyle), ["Dimstyle"] = Enc(db.Dimstyle), ["Tablestyle"] = Enc(db.Tablestyle),
                ["CurrentSpaceId"] = Enc(db.CurrentSpaceId), ["CurrentViewportTableRecordId"] = Enc(db.CurrentViewportTableRecordId),
                ["Cecolor"] = Enc(db.Cecolor), ["Celweight"] = Enc(db.Celweight), ["Insunits"] = Enc(db.Insunits), ["Ltscale"] = Enc(db.Ltscale),
                ["Celtscale"] = Enc(db.Celtscale), ["Pdsize"] = Enc(db.Pdsize), ["Pdmode"] = Enc(db.Pdmode),
                ["Elevation"] = Enc(db.Elevation), ["TileMode"] = Enc(db.TileMode), ["Insbase"] = Enc(db.Insbase),
            };
            var objects = new JsonArray();
            foreach (var slot in db.Slots.Where(s => s.Obj != null))
                objects.Add(new JsonObject { ["handle"] = slot.Handle, ["type"] = slot.Obj.GetType().Name, ["bag"] = EncBag(slot.Obj) });
            var doc = new JsonObject { ["format"] = Format, ["version"] = 1, ["vars"] = vars, ["objects"] = objects };
            return doc.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
        }

        public static void Read(Database db, string text)
        {
            var doc = JsonNode.Parse(text) as JsonObject;
            if (doc == null || (string)doc["format"] != Format) throw new Runtime.Exception(ErrorStatus.InvalidInput, "Not a drawing of the AutoCAD stand-in.");
            db.Clear();
            var objects = doc["objects"].AsArray();
            var read = new List<(DBObject obj, JsonObject bag)>();
            foreach (var o in objects)
            {
                var obj = New((string)o["type"]);
                var slot = db.SlotFor((long)o["handle"]);
                slot.Obj = obj; obj.Slot = slot;
                read.Add((obj, o["bag"].AsObject()));
            }
            foreach (var (obj, bag) in read) obj.Bag = DecBag(db, bag);
            var v = doc["vars"].AsObject();
            T Var<T>(string name) => (T)Dec(db, v[name]);
            db.SetTables(Var<ObjectId>("BlockTableId"), Var<ObjectId>("LayerTableId"), Var<ObjectId>("TextStyleTableId"), Var<ObjectId>("LinetypeTableId"),
                Var<ObjectId>("DimStyleTableId"), Var<ObjectId>("RegAppTableId"), Var<ObjectId>("ViewportTableId"), Var<ObjectId>("UcsTableId"),
                Var<ObjectId>("ViewTableId"), Var<ObjectId>("NamedObjectsDictionaryId"), Var<ObjectId>("CurrentViewportTableRecordId"));
            db.Clayer = Var<ObjectId>("Clayer"); db.Celtype = Var<ObjectId>("Celtype"); db.Textstyle = Var<ObjectId>("Textstyle");
            db.Dimstyle = Var<ObjectId>("Dimstyle"); db.Tablestyle = Var<ObjectId>("Tablestyle"); db.CurrentSpaceId = Var<ObjectId>("CurrentSpaceId");
            db.Cecolor = Var<Color>("Cecolor"); db.Celweight = Var<LineWeight>("Celweight"); db.Insunits = Var<UnitsValue>("Insunits");
            db.Ltscale = Var<double>("Ltscale"); db.Celtscale = Var<double>("Celtscale");
            db.Pdsize = Var<double>("Pdsize"); db.Pdmode = Var<int>("Pdmode"); db.Elevation = Var<double>("Elevation");
            db.TileMode = Var<bool>("TileMode"); db.Insbase = Var<Point3d>("Insbase");
        }

        static JsonObject EncBag(DBObject o)
        {
            var bag = new JsonObject();
            foreach (var kv in o.Bag) bag[kv.Key] = Enc(kv.Value);
            return bag;
        }
        static Dictionary<string, object> DecBag(Database db, JsonObject bag) => bag.ToDictionary(kv => kv.Key, kv => Dec(db, kv.Value));

        static JsonArray A(params JsonNode[] items) => new JsonArray(items);
        static string Tag(Type t) => t == typeof(double) ? "d" : t == typeof(int) ? "i" : t == typeof(ObjectId) ? "id" : t == typeof(Point3d) ? "p3"
            : t == typeof(Point2d) ? "p2" : t == typeof(PolylineVertex) ? "pv" : t == typeof(TypedValue) ? "tv" : t == typeof(DBDictionaryEntry) ? "de"
            : t == typeof(CellData) ? "cell" : t == typeof(TrackData) ? "tr" : t == typeof(Items<Point3d>) ? "Lp3" : throw new NotSupportedException(t.Name);

        static JsonNode Enc(object value) => value switch
        {
            null => null,
            double d => A("d", d),
            int i => A("i", i),
            short h => A("h", h),
            long l => A("l", l),
            bool b => A("b", b),
            string s => A("s", s),
            Enum e => A("e", e.GetType().Name, e.ToString()),
            ObjectId id => A("id", id.IsNull || id.Slot.Obj == null ? 0 : id.Handle.Value),
            Point3d p => A("p3", p.X, p.Y, p.Z),
            Point2d p => A("p2", p.X, p.Y),
            Vector3d v => A("v3", v.X, v.Y, v.Z),
            Scale3d s => A("sc", s.X, s.Y, s.Z),
            Color c => A("c", (int)c.ColorMethod, c.ColorIndex, c.Red, c.Green, c.Blue),
            PolylineVertex v => A("pv", v.Point.X, v.Point.Y, v.Bulge, v.StartWidth, v.EndWidth),
            TypedValue t => A("tv", t.TypeCode, Enc(t.Value)),
            DBDictionaryEntry e => A("de", e.Key, Enc(e.Value)),
            CellData c => A("cell", c.Text, c.TextHeight, (int)c.Alignment, c.TextStyle, c.MergeRows, c.MergeCols, c.MergedInto),
            TrackData t => A("tr", t.Size, t.Style),
            FontDescriptor f => A("fd", f.TypeFace, f.Bold, f.Italic, f.CharacterSet, f.PitchAndFamily),
            DBObject o => A("obj", o.GetType().Name, EncBag(o)),
            IBagValue list => A("L", Tag(list.ElementType), new JsonArray(list.Values.Cast<object>().Select(Enc).ToArray())),
            _ => throw new NotSupportedException("The drawing file cannot hold a " + value.GetType().Name),
        };

        static double D(JsonNode n) => (double)n;

        static object Dec(Database db, JsonNode node)
        {
            if (node == null) return null;
            var a = node.AsArray();
            switch ((string)a[0])
            {
                case "d": return D(a[1]);
                case "i": return (int)a[1];
                case "h": return (short)a[1];
                case "l": return (long)a[1];
                case "b": return (bool)a[1];
                case "s": return (string)a[1];
                case "e": return EnumValue((string)a[1], (string)a[2]);
                case "id": { long h = (long)a[1]; return h == 0 || !db.TryGetObjectId(new Handle(h), out var id) ? ObjectId.Null : id; }
                case "p3": return new Point3d(D(a[1]), D(a[2]), D(a[3]));
                case "p2": return new Point2d(D(a[1]), D(a[2]));
                case "v3": return new Vector3d(D(a[1]), D(a[2]), D(a[3]));
                case "sc": return new Scale3d(D(a[1]), D(a[2]), D(a[3]));
                case "c":
                    var method = (ColorMethod)(int)a[1];
                    return method == ColorMethod.ByColor ? Color.FromRgb((byte)a[3], (byte)a[4], (byte)a[5]) : Color.FromColorIndex(method, (short)a[2]);
                case "pv": return new PolylineVertex(new Point2d(D(a[1]), D(a[2])), D(a[3]), D(a[4]), D(a[5]));
                case "tv": return new TypedValue((short)a[1], Dec(db, a[2]));
                case "de": return new DBDictionaryEntry((string)a[1], (ObjectId)Dec(db, a[2]));
                case "cell": return new CellData { Text = (string)a[1], TextHeight = D(a[2]), Alignment = (CellAlignment)(int)a[3], TextStyle = (string)a[4], MergeRows = (int)a[5], MergeCols = (int)a[6], MergedInto = (bool)a[7] };
                case "tr": return new TrackData { Size = D(a[1]), Style = (string)a[2] };
                case "fd": return new FontDescriptor((string)a[1], (bool)a[2], (bool)a[3], (int)a[4], (int)a[5]);
                case "obj": { var o = New((string)a[1]); o.Bag = DecBag(db, a[2].AsObject()); return o; }
                case "L":
                    var items = a[2].AsArray().Select(x => Dec(db, x));
                    return (string)a[1] switch
                    {
                        "d" => new Items<double>(items.Cast<double>()),
                        "i" => new Items<int>(items.Cast<int>()),
                        "id" => new Items<ObjectId>(items.Cast<ObjectId>()),
                        "p3" => new Items<Point3d>(items.Cast<Point3d>()),
                        "p2" => new Items<Point2d>(items.Cast<Point2d>()),
                        "pv" => new Items<PolylineVertex>(items.Cast<PolylineVertex>()),
                        "tv" => new Items<TypedValue>(items.Cast<TypedValue>()),
                        "de" => new Items<DBDictionaryEntry>(items.Cast<DBDictionaryEntry>()),
                        "cell" => new Items<CellData>(items.Cast<CellData>()),
                        "tr" => new Items<TrackData>(items.Cast<TrackData>()),
                        "Lp3" => new Items<Items<Point3d>>(items.Cast<Items<Point3d>>()),
                        var t => throw new NotSupportedException("list of " + t),
                    };
                default: throw new Runtime.Exception(ErrorStatus.InvalidInput, "Unknown value in drawing file: " + a.ToJsonString());
            }
        }

        static object EnumValue(string type, string name) => type switch
        {
            nameof(LineWeight) => Enum.Parse<LineWeight>(name),
            nameof(UnitsValue) => Enum.Parse<UnitsValue>(name),
            nameof(AttachmentPoint) => Enum.Parse<AttachmentPoint>(name),
            nameof(TextHorizontalMode) => Enum.Parse<TextHorizontalMode>(name),
            nameof(TextVerticalMode) => Enum.Parse<TextVerticalMode>(name),
            nameof(FlowDirection) => Enum.Parse<FlowDirection>(name),
            nameof(LineSpacingStyle) => Enum.Parse<LineSpacingStyle>(name),
            nameof(HatchPatternType) => Enum.Parse<HatchPatternType>(name),
            nameof(ContentType) => Enum.Parse<ContentType>(name),
            nameof(TextAngleType) => Enum.Parse<TextAngleType>(name),
            nameof(TextAttachmentType) => Enum.Parse<TextAttachmentType>(name),
            nameof(CellAlignment) => Enum.Parse<CellAlignment>(name),
            _ => throw new NotSupportedException("enum " + type),
        };

        static DBObject New(string type) => type switch
        {
            nameof(BlockTable) => new BlockTable(), nameof(LayerTable) => new LayerTable(), nameof(TextStyleTable) => new TextStyleTable(),
            nameof(LinetypeTable) => new LinetypeTable(), nameof(DimStyleTable) => new DimStyleTable(), nameof(RegAppTable) => new RegAppTable(),
            nameof(ViewportTable) => new ViewportTable(), nameof(UcsTable) => new UcsTable(), nameof(ViewTable) => new ViewTable(),
            nameof(BlockTableRecord) => new BlockTableRecord(), nameof(LayerTableRecord) => new LayerTableRecord(),
            nameof(TextStyleTableRecord) => new TextStyleTableRecord(), nameof(LinetypeTableRecord) => new LinetypeTableRecord(),
            nameof(DimStyleTableRecord) => new DimStyleTableRecord(), nameof(RegAppTableRecord) => new RegAppTableRecord(),
            nameof(ViewportTableRecord) => new ViewportTableRecord(), nameof(UcsTableRecord) => new UcsTableRecord(), nameof(ViewTableRecord) => new ViewTableRecord(),
            nameof(DBDictionary) => new DBDictionary(), nameof(Xrecord) => new Xrecord(), nameof(Layout) => new Layout(),
            nameof(TableStyle) => new TableStyle(), nameof(DrawOrderTable) => new DrawOrderTable(),
            nameof(Line) => new Line(), nameof(Circle) => new Circle(), nameof(Arc) => new Arc(), nameof(Ellipse) => new Ellipse(),
            nameof(Polyline) => new Polyline(), nameof(Xline) => new Xline(), nameof(Ray) => new Ray(), nameof(Spline) => new Spline(),
            nameof(DBText) => new DBText(), nameof(AttributeDefinition) => new AttributeDefinition(), nameof(AttributeReference) => new AttributeReference(),
            nameof(MText) => new MText(), nameof(BlockReference) => new BlockReference(), nameof(Table) => new Table(),
            nameof(DBPoint) => new DBPoint(), nameof(Solid) => new Solid(), nameof(Wipeout) => new Wipeout(), nameof(Viewport) => new Viewport(),
            nameof(Hatch) => new Hatch(), nameof(AlignedDimension) => new AlignedDimension(), nameof(RotatedDimension) => new RotatedDimension(),
            nameof(LineAngularDimension2) => new LineAngularDimension2(), nameof(Leader) => new Leader(), nameof(MLeader) => new MLeader(),
            nameof(Filters.SpatialFilter) => new Filters.SpatialFilter(),
            _ => throw new Runtime.Exception(ErrorStatus.InvalidInput, "Unknown object type in drawing file: " + type),
        };
    }
}
