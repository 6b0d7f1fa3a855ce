/*
 * Computes road illuminance over a user-picked polyline area, labels the drawing with the results
 * and reports them, and also places document tables and regroups them later.
 * RunIlluminanceCalculation reads the outline vertices and calls CalculateRoadLighting, which
 * turns them into metres and evaluates a lux grid. WriteResultLabels then replaces the area's
 * earlier labels with one text per grid point, and BuildReport assembles the report blocks. The
 * static LuxSnapshot links the two steps: CalculateRoadLighting sets it and WriteResultLabels
 * stores it on the outline, so their order matters. InsertDocumentWithLength tags every newly
 * added model-space entity with source data that GroupModelSpaceByKey and CollectGroup later read
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Lighting;
using static Ixdavel.Acad.Ui.Dialogs;
using Ax = Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Hands the work to RunIlluminanceCalculation through ErrorLog.Run, passing a display
        /// title.
        /// </summary>
        [Ax.CommandMethod("NZ_OSVESHCHENNOST", Ax.CommandFlags.UsePickSet)]
        public void IlluminanceCommand() => ErrorLog.Run("ОСВЕЩЕННОСТЬ", RunIlluminanceCalculation);

        private void RunIlluminanceCalculation()
        {
            var doc = Doc; var ed = doc.Editor; var db = doc.Database;
            // Settings come from the drawing database; an incomplete set or console mode ends the
            // command before the user is prompted to pick anything.
            var set = ProjectSettings.Load(db);
            if (!CheckSettingsComplete(set)) return;
            if (App.IsConsole) return;

            var opts = new PromptEntityOptions("Район (замкнутая полилиния):");
            opts.SetRejectMessage("\nНужна полилиния.");
            // The true argument requires an exact Polyline match, so classes derived from Polyline
            // are rejected.
            opts.AddAllowedClass(typeof(Polyline), true);
            var res = ed.GetEntity(opts);
            if (res.Status != PromptStatus.OK) return;

            List<string> notes = new List<string>();
            RoadLightResult result = null;
            Photometry ph = null; int n = 0; int count = 0;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var pl = (Polyline)tr.GetObject(res.ObjectId, OpenMode.ForRead);
                // An outline already tagged as KMsArea is refused; returning inside the using
                // block disposes the transaction without committing, so the drawing is unchanged.
                if (NzStore.Kind(tr, pl) == NzStore.KMsArea)
                {
                    Report("По району уже построено освещение. Его нельзя пересчитывать:\nудалите район или сделайте копию.");
                    return;
                }
                if (pl.NumberOfVertices < 3) { Report("Слишком мало вершин."); return; }
                // Open outlines and arcs are accepted but recorded in notes: only the vertices are
                // read, so bulges become straight chords and the last vertex joins the first.
                if (!pl.Closed) notes.Add("контур был не замкнут - взято замыкающее ребро");
                if (pl.HasBulges) notes.Add("есть дуги - используется спрямление по вершинам");
                // Points stay in drawing units here; CalculateRoadLighting scales them to metres.
                var poly = Enumerable.Range(0, pl.NumberOfVertices)
                    .Select(i => pl.GetPoint3dAt(i)).ToList();

                // This must precede WriteResultLabels, because it sets LuxSnapshot, which
                // WriteResultLabels writes onto the outline.
                result = CalculateRoadLighting(db, tr, set, poly, out ph, out n, notes);
                if (result != null && result.Points.Count > 0) count = WriteResultLabels(db, tr, set, res.ObjectId, result);
                tr.Commit();
            }
            // A null result means CalculateRoadLighting has already put the reason into notes.
            if (result == null || ph == null) { Report(string.Join("\n", notes)); return; }
            if (result.Points.Count == 0) { Report("В районе не уложилось ни одной точки — слишком малая площадь."); return; }
            notes.Add($"расставлено текстов: {count}, слой {AcadTools.DrawingMath.SigRoad} — переставляются после смены высоты или полигона.");
            BuildReportItem("Отчёт об освещённости (автомагистраль, прямолинейное распространение)",
                BuildReport(ph, result, n, set, notes));
        }

        /// <summary>Блоки отчёта о расчёте освещённости: светильник и режим, нормируемые величины, выводы</summary>
        internal static List<ReportBlock> BuildReport(Photometry photometry, RoadLightResult result, int lampCount, ProjectSettings set, List<string> notes)
        {
            var lamp = new ReportBlock { Heading = "Светильник и режим" };
            // The manufacturer is appended only when it is non-empty.
            lamp.Lines.Add($"Светильник: {photometry.Name}{(photometry.Manufacturer.Length > 0 ? ", " + photometry.Manufacturer : "")}, {App.Num(photometry.PowerW, "Вт")}, {App.Num(photometry.LuminaireFluxLm, "лм")}; опор по плану подложки (Лк/Км дают всем): {lampCount}.");
            lamp.Lines.Add($"Сетка, распространение: {App.Num(result.AreaM2, "м²")}, {result.Points.Count} точек, шаг {App.Num(result.StepM, "м")}, без отражений.");
            // When LampKz is null, a fixed text is shown instead of a number.
            lamp.Lines.Add($"Kз, наклон, вынос: {(set.LampKz is double kz ? App.Num(kz, "Кз") : "замечания замещения")}, {App.Num(set.LampTiltDeg, "°")}, {App.Num(set.LampArmM, "м")}.");

            // Each row added below is followed by its Kinds entry, so Rows and Kinds stay
            // index-aligned.
            var norms = new ReportBlock { Heading = "Освещённость · нормы РК 3.03-48-2025", Head = new[] { "величина", "значение" }, Wide = 0 };
            norms.Rows.Add(new[] { "Eср её/мин", App.Num(result.EAvg, "Лк") });
            norms.Kinds.Add(Note.Out);
            norms.Rows.Add(new[] { "Eмин", App.Num(result.EMin, "Лк") });
            norms.Kinds.Add(Note.Out);
            norms.Rows.Add(new[] { "Eмакс её/макс", App.Num(result.EMax, "Лк") });
            norms.Kinds.Add(Note.Out);
            norms.Rows.Add(new[] { "U0 её/мин", App.Num(result.U0, "ед") });
            norms.Kinds.Add(Note.Out);

            var conclusions = new ReportBlock { Heading = "Выводы" };
            conclusions.Lines.Add("Состояние строкой: выдержано / не выдержано / не выдержано по CIE 140.");
            conclusions.Lines.Add("Проектная СКЦ означает контрольную проверку точечного расчёта: строка СКЦ в листе не выводится (п.4.5.2–4.5.3, п.5.4.5).");
            conclusions.Lines.AddRange(notes);
            return new List<ReportBlock> { lamp, norms, conclusions };
        }

        /// <summary>Расчёт освещённости района; null — нет фотометрии или световых опор (причина — в заметках)</summary>
        internal static RoadLightResult CalculateRoadLighting(Database db, Transaction tr, ProjectSettings set, IReadOnlyList<Point3d> outline, out Photometry ph, out int lampCount, List<string> notes)
        {
            // Assigned first so that the out parameter is set on every return path.
            lampCount = 0;
            var unplaced = new List<string>(); var unfilled = new List<string>();
            // Places fills unplaced and unfilled with the names of poles it could not use.
            var lamps = Lighting.Places(db, tr, set, unplaced, unfilled);
            // Photometry from the settings wins; otherwise the first lamp carrying its own is
            // taken, and loadNote is reported only when both are missing.
            ph = Lighting.Load(set, out var loadNote) ?? lamps.Select(p => p.Photo).FirstOrDefault(p => p != null);
            if (ph == null) { notes.Add(loadNote); return null; }
            foreach (var v in ph.Validate()) notes.Add("ИЭС: " + v + ".");
            if (unplaced.Count > 0) notes.Add("К опорам по плану не прицепились: нет высоты (заполните свойство «Высота опоры»): " + string.Join(", ", unplaced) + ".");
            // an plus bn always equals lamps.Count, so this note appears whenever there is at
            // least one lamp.
            int an = lamps.Count(p => p.Illuminates), bn = lamps.Count(p => !p.Illuminates);
            if (an + bn > 0) notes.Add($"Опор: {lamps.Count}; с односторонним освещением: {an + bn} (над проезжей частью по Лк/Км, {an} своих — возле и с освещением по одной стороне; сбоку от трассы — {bn} освещают проезжую часть, но не освещаются).");
            if (unfilled.Count > 0) notes.Add("В районе опоры без заполнения — в расчёт не вошли: " + string.Join(", ", unfilled) + ".");
            // Copied into a local because an out parameter cannot be captured by a lambda.
            var common = ph;
            // Lamps without their own photometry are grouped under the common one; grouping is by
            // object, so two objects with the same name both appear in the list.
            var kinds = lamps.GroupBy(p => p.Photo ?? common).Select(g => g.Key.Name).ToList();
            if (kinds.Count > 1) notes.Add("В расчёт взято смешанное освещение: " + string.Join(", ", kinds) + ".");
            // Set before the empty check, so the caller receives the count even when null is
            // returned.
            lampCount = lamps.Count;
            if (lamps.Count == 0) { notes.Add("В районе нет световых опор — расчёт не выполнен."); return null; }
            // Shared static state that WriteResultLabels reads in the same transaction.
            LuxSnapshot = PoleLayout.LampSignature(db, tr);
            double mpu = set.MetersPerUnit ?? 1.0;
            var poly = outline.Select(p => (p.X * mpu, p.Y * mpu)).ToList();
            // The step defaults to 2 m and grows by a factor of 1.5 until the grid has at most
            // 6000 cells; for example, 60000 m² gives 15000 cells at 2 m, 6667 at 3 m and 2963 at
            // 4.5 m, so the step ends at 4.5.
            double step = set.LuxStepM > 0 ? set.LuxStepM : 2, area = RoadLighting.Area(poly);
            while (area / (step * step) > 6000) step *= 1.5;
            // Without LampKz, a factor of 1.0 is passed.
            return RoadLighting.Evaluate(ph, lamps, poly, step, set.LampKz ?? 1.0);
        }

        /// <summary>Подписи освещённости по точкам сетки; прежние подписи этого района снимаются</summary>
        internal static int WriteResultLabels(Database db, Transaction tr, ProjectSettings set, ObjectId outline, RoadLightResult result)
        {
            var pl = (Entity)tr.GetObject(outline, OpenMode.ForRead);
            // The outline's handle string becomes the owner key that links its labels to it.
            string own = pl.Handle.ToString();
            var set0 = NzStore.Read(tr, pl);
            // The snapshot is written only when the outline has no stored data or is already of
            // kind "1", so outlines carrying another kind keep their data.
            if (LuxSnapshot.Length > 0 && (set0 == null || set0.GetValueOrDefault(NzStore.KKind) == "1"))
                NzStore.Write(tr, pl, "1", new Dictionary<string, string> { [NzStore.PKGridH] = LuxSnapshot });
            // Labels go into the same block as the outline, opened for write so that texts can be
            // appended.
            var btr = (BlockTableRecord)tr.GetObject(pl.OwnerId, OpenMode.ForWrite);
            // Only DBText entities tagged KGridLux with this outline's handle are erased, so
            // labels belonging to other areas survive.
            foreach (ObjectId id in btr)
                if (id.ObjectClass.DxfName == NzStore.DxfDBText)
                {
                    var ent = tr.GetObject(id, OpenMode.ForRead);
                    var stored = NzStore.Read(tr, ent);
                    if (stored != null && stored.GetValueOrDefault(NzStore.KKind) == NzStore.KGridLux
                        && stored.GetValueOrDefault(NzStore.KOwner) == own) { ent.UpgradeOpen(); ent.Erase(); }
                }

            double mpu = set.MetersPerUnit ?? 1.0;
            var layer = Drawing.EnsureLayer(db, tr, AcadTools.DrawingMath.SigRoad, 3);
            var styleId = Labels.EnsureTextStyle(tr, db);
            // Height is the smaller of 0.6 times the configured text height in drawing units and a
            // limit derived from the grid step converted back to units.
            double h = Math.Min(set.ToUnits(set.TextHeightM) * 0.6, result.StepM / mpu * SameAxisM);
            // Every label shares the current view angle as its rotation.
            int added = 0; double rot = AcadTools.DrawingMath.GetViewAngle(db);
            foreach (var (x, y, lux) in result.Points)
            {
                // Grid points are in metres and are divided by mpu to return to drawing units,
                // with z set to 0.
                var p = new Point3d(x / mpu, y / mpu, 0);
                var t = new DBText
                {
                    TextString = App.Num(lux, lux < 10 ? "qB" : "DP"),
                    Height = h, TextStyleId = styleId, LayerId = layer, Rotation = rot,
                    HorizontalMode = TextHorizontalMode.TextCenter, VerticalMode = TextVerticalMode.TextVerticalMid,
                    AlignmentPoint = p, Position = p,
                };
                btr.AppendEntity(t); tr.AddNewlyCreatedDBObject(t, true);
                // Any exception from AdjustAlignment is swallowed, and the text stays where
                // Position and AlignmentPoint put it.
                try { t.AdjustAlignment(db); } catch { }
                // This tag is exactly what the erase loop matches on the next run for the same
                // outline.
                NzStore.Write(tr, t, NzStore.KGridLux, new Dictionary<string, string> { [NzStore.KOwner] = own });
                added++;
            }
            return added;
        }

        /// <summary>Подпись слепка документа — для проверки актуальности: md5 текста и значений</summary>
        internal static string ComputeTableHash(DocTable t)
        {
            var sb = new System.Text.StringBuilder();
            // A composite table hashes each of its parts; a plain table hashes itself, so the
            // signature changes whenever any part's title, head, rows, notes or bold line changes.
            foreach (var part in t.Composite ?? [t])
            {
                sb.Append(part.Title).Append('\u0001').Append(string.Join("", part.Head)).Append('\u0001');
                foreach (var r in part.Rows) sb.Append(string.Join("", r)).Append('\u0003');
                sb.Append('\u0001').Append(string.Join("", part.Notes)).Append('\u0001').Append(part.BoldLine);
            }
            // The digest is returned as 32 hex characters with the dashes removed.
            using var md5 = System.Security.Cryptography.MD5.Create();
            return BitConverter.ToString(md5.ComputeHash(
                System.Text.Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "");
        }

        /// <summary>Расставляет таблицу и ставит добавленным объектам паспорт источника</summary>
        internal static List<ObjectId> InsertDocument(Database db, Transaction tr, ProjectSettings set, DocTable doc, string src,
            Point3d at, double? width = null, string mode = null, int page = 0, IReadOnlyDictionary<string, string> extra = null, string key = "kldoc")
            => InsertDocumentWithLength(db, tr, set, doc, src, at, out _, width, mode, page, extra, key);

        /// <summary>
        /// The length out value reports what Tables.InsertDoc laid out; InsertDocument discards it.
        /// </summary>
        internal static List<ObjectId> InsertDocumentWithLength(Database db, Transaction tr, ProjectSettings set, DocTable doc, string src,
            Point3d at, out double length, double? width = null, string mode = null, int page = 0, IReadOnlyDictionary<string, string> extra = null, string key = "kldoc")
        {
            // Every model-space object missing from this snapshot after insertion is treated as
            // part of the new document.
            var before = Tables.Snapshot(db, tr);
            var added = new List<ObjectId>();
            // NotesSink is redirected to collect ids during the insert and restored in finally,
            // even if InsertDoc throws.
            var prev = Tables.NotesSink;
            Tables.NotesSink = added;
            try { Tables.InsertDoc(db, tr, doc, at, set, out length, mode, page); }
            finally { Tables.NotesSink = prev; }
            Tables.ToView(db, tr, before, at, width);
            // LastMode is read only after the insert, so it reflects this document's layout.
            string sig = ComputeTableHash(doc), laid = Tables.LastMode;
            // mult is true if any table has more than one part.
            bool mult = (doc.Composite ?? [doc]).Any(d => d.Parts().Count > 1);
            var ids = new List<ObjectId>();
            var mspace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId id in mspace)
            {
                if (before.Contains(id) || id.IsErased) continue;
                // A fresh dictionary for each entity; extra is applied last, so its keys override
                // the standard ones.
                var setts = new Dictionary<string, string> { [NzStore.KSrc] = src, [NzStore.KSig] = sig, [NzStore.KMulti] = mult ? NzStore.VYes : NzStore.VNo };
                if (laid.Length > 0) setts[NzStore.KLaid] = laid;
                // Ids gathered through NotesSink are additionally marked VTie.
                if (added.Contains(id)) setts[NzStore.KGroup] = NzStore.VTie;
                if (extra != null) foreach (var kv in extra) setts[kv.Key] = kv.Value;
                var ex = tr.GetObject(id, OpenMode.ForWrite);
                NzStore.Write(tr, ex, key, setts);
                // Only Table and MText entities also receive a stored text hash.
                if (ex is Table or MText) AcadTools.EntityTextHashing.StoreTextHash(tr, ex);
                ids.Add(id);
            }
            return ids;
        }

        /// <summary>Вставленные раньше объекты документов, сгруппированные по источнику</summary>
        internal static Dictionary<string, DocGroup> GroupModelSpaceByKey(Database db, Transaction tr)
        {
            // Ordinal comparison keeps source keys case-sensitive and culture-independent.
            var groups = new Dictionary<string, DocGroup>(StringComparer.Ordinal);
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (id.IsErased) continue;
                var cls = id.ObjectClass.DxfName;
                // Filtering on the DXF class name first avoids opening entities of unrelated
                // types.
                if (cls != NzStore.DxfTable && cls != NzStore.DxfMText && cls != NzStore.DxfAsciiTextEx &&
                    cls != NzStore.DxfDBText && cls != NzStore.DxfLine && cls != NzStore.DxfWipeout &&
                    cls != NzStore.DxfLwPolyline &&
                    cls != NzStore.DxfHatch && cls != NzStore.DxfSolid && cls != NzStore.DxfCircle &&
                    cls != NzStore.DxfArc && cls != NzStore.DxfTD && cls != NzStore.DxfInsert) continue;
                var ent = tr.GetObject(id, OpenMode.ForRead);
                var ext = NzStore.Read(tr, ent);
                if (ext == null || ext.GetValueOrDefault(NzStore.KKind) != NzStore.KDoc) continue;
                // Entities with no source value are grouped under the empty key.
                string key = ext.GetValueOrDefault(NzStore.KSrc) ?? "";
                if (!groups.TryGetValue(key, out var g)) groups[key] = g = new DocGroup { Key = key };
                ApplyEntityData(tr, g, id, ent, ext);
            }
            return groups;
        }

        /// <summary>
        /// Unlike GroupModelSpaceByKey, this applies no class or kind filter: any live entity with
        /// stored data is added to the single group.
        /// </summary>
        internal static DocGroup CollectGroup(Transaction tr, IEnumerable<ObjectId> ids, string key)
        {
            var g = new DocGroup { Key = key };
            foreach (var id in ids)
                if (!id.IsErased && tr.GetObject(id, OpenMode.ForRead) is { } e && NzStore.Read(tr, e) is { } ext)
                    ApplyEntityData(tr, g, id, e, ext);
            return g;
        }
    }
}
