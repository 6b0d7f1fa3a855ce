/*
 * Stores outdoor lamps in an AutoCAD drawing as block references in model space, keeping each
 * lamp's properties as a string dictionary through NzStore. Insert, Write and Update save a lamp,
 * and Read turns it back into an EnOutLampRecord, matching its lamp mark against a LampList. All
 * runs Read over every block reference in model space, and Places, SyncLabels, Remarks and
 * SignatureParts are built on All. A default label text for each source is kept in an Xrecord
 * under one key in the named objects dictionary. Every method works inside the transaction the
 * caller passes in.
 */
using App.Text;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad
{
    public static class EnOut
    {
        /// <summary>
        /// Read compares the stored kind field with Kind and returns null for any other value.
        /// </summary>
        public const string Kind = "enlamp", BlockName = "NZ_EN_SVET_VNE";
        /// <summary>
        /// Read maps any stored source other than SourceEo to SourceExisting.
        /// </summary>
        public const string SourceEo = "eo", SourceExisting = "exist";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private const string DefaultsKey = "IXDAVEL_ENOUT";
        public static string SourceShort(string source) => source == SourceEo ? "Н.ИО" : "сущ.";
        public static string BuiltInLabel(string source) => source == SourceEo ? "Н.ИО" : "Сущ.";

        /// <summary>
        /// Each source keeps its own field in the shared defaults Xrecord.
        /// </summary>
        private static string DefaultsLabelField(string source) => source == SourceEo ? "label_eo" : "label_existing";

        /// <summary>
        /// Returns the saved text for the source. It falls back to the built-in label when the key
        /// is missing, when the entry is not an Xrecord, or when the saved value is null or empty.
        /// </summary>
        public static string LabelDefault(Database db, Transaction tr, string source)
        {
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            if (nod.Contains(DefaultsKey) && tr.GetObject(nod.GetAt(DefaultsKey), OpenMode.ForRead) is Xrecord xr)
            {
                var d = NzStore.Parse(xr);
                if (d.GetValueOrDefault(DefaultsLabelField(source)) is { Length: > 0 } saved) return saved;
            }
            return BuiltInLabel(source);
        }

        public static void SetLabelDefault(Database db, Transaction tr, string source, string text)
        {
            // Pipes become slashes, as they do in Write. Text that is empty or only whitespace
            // leaves the stored defaults unchanged.
            text = text.Replace('|', '/').Trim();
            if (text.Length == 0) return;
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
            Dictionary<string, string> d = nod.Contains(DefaultsKey)
                && tr.GetObject(nod.GetAt(DefaultsKey), OpenMode.ForRead) is Xrecord xr
                    ? NzStore.Parse(xr)
                    : new Dictionary<string, string>();
            // The kind field and "lcount" are removed before the record is rebuilt under
            // NzStore.Link, so only the other parsed fields and the new label are written back.
            d.Remove(NzStore.FieldKind); d.Remove("lcount");
            d[DefaultsLabelField(source)] = text;
            // An existing Xrecord gets its data overwritten; otherwise a new one is created and
            // registered with the transaction.
            if (nod.Contains(DefaultsKey)) ((Xrecord)tr.GetObject(nod.GetAt(DefaultsKey), OpenMode.ForWrite)).Data =
                NzStore.Build(NzStore.Link, d);
            else
            {
                var created = new Xrecord { Data = NzStore.Build(NzStore.Link, d) };
                nod.SetAt(DefaultsKey, created); tr.AddNewlyCreatedDBObject(created, true);
            }
        }

        public static string LabelText(EnOutLampRecord p) =>
            p.Label.Length > 0 ? p.Label : BuiltInLabel(p.Source);

        public static string SourceText(string source) => source == SourceEo ? "нового освещения" : "существующего освещения";

        /// <summary>
        /// Returns the existing definition when there is one. Otherwise it builds one holding a
        /// vertical line from Y -0.8 to 0.8 and a nested reference to the Lighting block, rotated
        /// 90 degrees.
        /// </summary>
        public static ObjectId EnsureBlock(Database db, Transaction tr)
        {
            var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            if (bt.Has(BlockName)) return bt[BlockName];
            var lum = Lighting.EnsureBlock(db, tr);
            // The block table is opened again after Lighting.EnsureBlock and then upgraded to
            // write before the new record is added.
            bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            bt.UpgradeOpen();
            var btr = new BlockTableRecord { Name = BlockName, Origin = Point3d.Origin };
            var id = bt.Add(btr);
            tr.AddNewlyCreatedDBObject(btr, true);
            // Child entities go on layer 0 with colour index 0 (ByBlock), so they take the layer
            // and colour of each reference.
            void Add(Entity e) { e.Layer = "0"; e.ColorIndex = 0; btr.AppendEntity(e); tr.AddNewlyCreatedDBObject(e, true); }
            Add(new Line(new Point3d(0, -0.8, 0), new Point3d(0, 0.8, 0)));
            Add(new BlockReference(Point3d.Origin, lum) { Rotation = Math.PI / 2,
                ScaleFactors = new Scale3d(2.3188405797101455) });
            return id;
        }

        /// <summary>
        /// Places the reference at the record's position and rotation, using the pole block scale
        /// and the pole layer.
        /// </summary>
        public static ObjectId Insert(Database db, Transaction tr, EnOutLampRecord p, ProjectSettings s)
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            var br = new BlockReference(p.Position, EnsureBlock(db, tr))
            {
                Rotation = p.Rotation,
                ScaleFactors = new Scale3d(Drawing.PoleBlockScale(s)),
                LayerId = Drawing.EnsureLayer(db, tr, Drawing.LayerPole, 1),
            };
            // p.Id is assigned here before Write runs, so the caller gets the id back both from
            // the record and as the return value.
            p.Id = ms.AppendEntity(br);
            tr.AddNewlyCreatedDBObject(br, true);
            Write(tr, br, p);
            return p.Id;
        }

        public static void Write(Transaction tr, BlockReference br, EnOutLampRecord p)
        {
            // Numbers are written with two decimals in the invariant culture. For example, a
            // height of 7.5 becomes "7.50" and 6.1234 becomes "6.12".
            var d = new Dictionary<string, string> { [NzStore.FieldLamp] = p.Lamp, [NzStore.FieldSource] = p.Source,
                ["h"] = p.HeightM.ToString("F2", Inv), ["arm"] = p.ArmM.ToString("F2", Inv),
                ["tilt"] = p.TiltDeg.ToString("F2", Inv) };
            // Optional fields are written only when they are non-empty; Read turns a missing field
            // back into "".
            if (p.Note.Length > 0) d[NzStore.FieldNote] = p.Note.Replace('|', '/');
            if (p.Label.Length > 0) d["label"] = p.Label.Replace('|', '/');
            if (p.LeadMark.Length > 0) d[NzStore.FieldLeadMark] = p.LeadMark;
            NzStore.Write(tr, br, Kind, d);
        }

        /// <summary>
        /// The dictionary is fully rewritten. Only rotation is pushed back to the entity, and only
        /// when it differs by more than 1e-9 radians; position is not updated.
        /// </summary>
        public static void Update(Transaction tr, EnOutLampRecord p)
        {
            var br = (BlockReference)tr.GetObject(p.Id, OpenMode.ForWrite);
            if (Math.Abs(br.Rotation - p.Rotation) > 1e-9) br.Rotation = p.Rotation;
            Write(tr, br, p);
        }

        public static EnOutLampRecord Read(Transaction tr, ObjectId id, IReadOnlyList<LampMark> marks = null)
        {
            // Returns null for null, erased or invalid ids and for objects that are not block
            // references.
            if (id.IsNull || id.IsErased || !id.IsValid || id.ObjectClass.DxfName != RXClass.GetClass(typeof(BlockReference)).DxfName
                || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) return null;
            var d = NzStore.Read(tr, br);
            if (d == null || d.GetValueOrDefault(NzStore.FieldKind) != Kind) return null;
            // A missing or unparsable number reads as 0. The Float style accepts exponents but not
            // thousands separators.
            double D(string k) => double.TryParse(d.GetValueOrDefault(k), System.Globalization.NumberStyles.Float, Inv,
                out var v) ? v : 0;
            var p = new EnOutLampRecord
            {
                Id = id, Position = br.Position, Rotation = br.Rotation,
                Lamp = d.GetValueOrDefault(NzStore.FieldLamp) ?? "",
                Source = d.GetValueOrDefault(NzStore.FieldSource) == SourceEo ? SourceEo : SourceExisting,
                HeightM = D("h"), ArmM = D("arm"), TiltDeg = D("tilt"),
                Note = d.GetValueOrDefault(NzStore.FieldNote) ?? "",
                LeadMark = d.GetValueOrDefault(NzStore.FieldLeadMark) ?? "",
                Label = d.GetValueOrDefault("label") ?? "",
            };
            // Marks are loaded only when the caller passes none; All passes its own list so they
            // are not loaded again for each entity.
            marks ??= LampList.Load(br.Database, tr);
            // LampInfo is the first mark whose Key matches. It is null when Lamp is empty or
            // nothing matches.
            p.LampInfo = p.Lamp.Length > 0 ? System.Linq.Enumerable.FirstOrDefault(marks, e => e.Key == p.Lamp) : null;
            return p;
        }

        public static List<EnOutLampRecord> All(Database db, Transaction tr, IReadOnlyList<LampMark> marks = null)
        {
            var list = new List<EnOutLampRecord>();
            marks ??= LampList.Load(db, tr);
            foreach (ObjectId eid in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                // The class check is done on the id, so non-block entities are skipped without
                // being opened.
                if (eid.ObjectClass.DxfName != RXClass.GetClass(typeof(BlockReference)).DxfName) continue;
                if (Read(tr, eid, marks) is EnOutLampRecord p) list.Add(p);
            }
            return list;
        }

        public static CableLayout.LabelItem Item(EnOutLampRecord p) => new()
        {
            Top = LabelText(p), Bottom = "", What = "enlamp", Auto = false, Rise = 3.5,
            Title = "Лампа № " + SourceText(p.Source) + ".",
        };

        /// <summary>
        /// Lamps with no positive height are added to skipped, which must be non-null. Lamps
        /// without photometry are reported to noPhoto, which may be null. Neither kind is returned.
        /// </summary>
        public static List<LampPlace> Places(Database db, Transaction tr, ProjectSettings s, List<string> skipped, List<string> noPhoto)
        {
            // A missing MetersPerUnit means drawing units are taken as meters.
            var mpu = s.MetersPerUnit ?? 1.0;
            var list = new List<LampPlace>();
            foreach (var p in All(db, tr))
            {
                var tag = "Лампа № " + SourceShort(p.Source) + ".";
                if (p.HeightM <= 0) { skipped.Add(tag); continue; }
                var photo = p.LampInfo is { } inf ? LampList.Photometry(db, inf, out _) : null;
                if (photo == null) { noPhoto?.Add(tag + (p.LampInfo != null ? " « " + p.LampInfo.Mark + "." : " — пустая марка")); continue; }
                // The arm is added after scaling, so ArmM is already in meters. For example,
                // position (100, 50), scale 1, arm 1.5 and rotation 0 give X 101.5 and Y 50; a
                // rotation of π/2 gives an azimuth of 90.
                list.Add(new LampPlace
                {
                    X = p.Position.X * mpu + p.ArmM * Math.Cos(p.Rotation),
                    Y = p.Position.Y * mpu + p.ArmM * Math.Sin(p.Rotation),
                    Z = p.HeightM, AzimuthDeg = p.Rotation * 180 / Math.PI, TiltDeg = p.TiltDeg,
                    Photo = photo, Source = p.Source,
                });
            }
            return list;
        }

        /// <summary>
        /// The first pass refreshes existing labels that are linked to a lamp. The second pass
        /// creates labels for lamps that have none.
        /// </summary>
        public static void SyncLabels(Database db, Transaction tr, ProjectSettings s)
        {
            var list = All(db, tr);
            if (list.Count == 0 || !Labels.BlockAvailable(db, tr)) return;
            var byOwner = list.ToDictionary(p => p.Id);
            var labelled = new HashSet<ObjectId>();
            foreach (ObjectId eid in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (eid.ObjectClass.DxfName != RXClass.GetClass(typeof(BlockReference)).DxfName) continue;
                // Only block references whose NzStore kind equals StringTable.StoreAppName() are
                // treated as labels.
                if (tr.GetObject(eid, OpenMode.ForRead) is not BlockReference b || NzStore.Kind(tr, b) != StringTable.StoreAppName()) continue;
                var owner = NzStore.ReadLink(tr, b);
                // Labels whose link points at something other than a lamp are left untouched.
                if (!byOwner.ContainsKey(owner)) continue;
                labelled.Add(owner);
                CableLayout.RefreshLabel(db, tr, eid, owner, Item(byOwner[owner]));
            }
            List<Extents3d> boxes = null;
            foreach (var p in list.Where(p => !labelled.Contains(p.Id)))
            {
                var mark = CableLayout.HandleOf(p.Id);
                // A lamp whose LeadMark already equals its handle is skipped, so a label created
                // earlier that no longer exists is not created again.
                if (p.LeadMark == mark) continue;
                // Leader boxes are collected once, and only when at least one label is about to be
                // created.
                boxes ??= Labels.LeaderBoxes(db, tr);
                CableLayout.CreateLabel(db, tr, s, p.Id, p.Position, Item(p), boxes, false, true);
                // Update stores the new LeadMark so that later runs skip this lamp.
                p.LeadMark = mark; Update(tr, p);
            }
        }

        /// <summary>
        /// Builds readable warnings for each lamp: no pole or board within the far distance, a
        /// missing or non-photometric mark, a missing height, or a pole sitting within the near
        /// distance.
        /// </summary>
        public static List<string> Remarks(Database db, Transaction tr, ProjectSettings s, IReadOnlyList<EnPoleRecord> poles)
        {
            var list = new List<string>();
            var near = s.U(0.5);
            var far = s.U(5000);
            // Poles and distribution boards both count as anchors. With no anchors at all, the
            // distance check is skipped.
            var anchors = poles.Select(p => p.Position).Concat(DistributionBoard.All(db, tr).Select(v => v.Position)).ToList();
            foreach (var p in All(db, tr))
            {
                var tag = "№ " + SourceShort(p.Source) + " " + CableLayout.HandleOf(p.Id);
                if (anchors.Count > 0 && anchors.Min(o => o.DistanceTo(p.Position)) > far) list.Add(tag + " — нет опоры");
                var id = tag + ".";
                if (p.LampInfo == null) list.Add(id + "Марка лампы не указана");
                else if (!p.LampInfo.HasPhotometry) list.Add(id + "марка « " + p.LampInfo.Mark + " » без фотометрии, не искупается");
                if (p.HeightM <= 0) list.Add(id + "ВЫСОТА НЕ УКАЗАНА, не посчитается");
                // The first pole within the near distance gets a message naming its number, or its
                // mark when the number is empty.
                var owner = poles.FirstOrDefault(o => o.Position.DistanceTo(p.Position) <= near);
                if (owner != null) list.Add(id + "Марка « " + (owner.Number.Length > 0 ? owner.Number : owner.Mark)
                    + " » некорректна! Не удалось распознать ссылку на опору в начале сцены (опора должна быть указана..., номер и т.д)!");
            }
            return list;
        }

        /// <summary>
        /// Sorting by handle keeps the order stable. Each part is handle, then key and Sha (or the
        /// raw Lamp text when the mark is unresolved), then height, e.g. "1A3:key#sha#6.00".
        /// </summary>
        public static IEnumerable<string> SignatureParts(Database db, Transaction tr)
            => All(db, tr).OrderBy(p => p.Id.Handle.Value)
                .Select(p => p.Id.Handle.ToString() + ":" + (p.LampInfo is { } i ? i.Key + "#" + i.Sha : p.Lamp) + "#" + p.HeightM.ToString("F2", Inv));
    }
}
