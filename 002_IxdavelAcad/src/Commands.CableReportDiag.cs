/*
 * Builds two diagnostic text reports from the current drawing and writes each as UTF-8 with a byte
 * order mark to the folder named by an environment variable, or to the temp folder when that
 * variable is unset or empty. ExportCableReport edits the drawing. In one transaction it records
 * label transforms, erases service blocks and house leaders, re-runs the label sync routines, and
 * scans and rotates labels while DrawingMath.Override holds the angle. A second transaction then
 * turns the model by the negative angle and reports boxes around the moved labels.
 * ExportPlanReport2 only reads: it lists the cable plan, stray edge blocks and pairs of lines that
 * run too close. The static delegate fields are filled lazily with ??= so each LINQ projection
 * reuses one delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Static and assigned on first use, so every instance shares the delegate bound to
        /// Instance.FormatCableLabel.
        /// </summary>
        public static Func<Ixdavel.Core.Kl.CableOccupancy, string>? CableLabelSelector;
        public static Func<(double A, double B), double>? SegmentLengthSelector;

        /// <summary>
        /// Чистка служебной разметки, пересборка подписей и поворот модели на угол вида.
        /// Отчёт — в папку из окружения или во временную папку.
        /// </summary>
        internal void ExportCableReport()
        {
            Database db = Commands.Doc.Database;
            ProjectSettings set = ProjectSettings.Load(db);
            // Test mode is on only when the string-table-named variable exactly equals the string
            // table value; it picks the view angle, otherwise the UpdTh field is used.
            bool isTest = Environment.GetEnvironmentVariable(StringTable.LookupString16565()) == StringTable.GetString13();
            double angle = isTest ? DrawingMath.GetViewAngle(db) : UpdTh;
            var sb = new StringBuilder();
            // In test mode the angle is printed in degrees to one decimal, e.g. π/6 radians gives
            // 30.0deg.
            sb.AppendLine(isTest
                ? $"{StringTable.LookupString16567()}{angle * 180 / Math.PI:F1}deg"
                : StringTable.LookupString16566());
            // Filled by the second ScanBlockAngles call and read only after the rotation
            // transaction, to print label boxes.
            var movedLabels = new Dictionary<string, ObjectId>();
            // The override is cleared in the finally block, so an exception cannot leave it set
            // for other callers.
            if (!isTest)
                DrawingMath.Override = angle;
            var sync = new SyncContext();
            try
            {
                using (sync.Transaction = db.TransactionManager.StartTransaction())
                {
                    Transaction tr = sync.Transaction;
                    var marks = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    // Snapshot taken before anything is rebuilt: MText maps to a rotation about
                    // its location, a block reference to its BlockTransform, any other label
                    // entity to null.
                    var xrecardBlocks = new Dictionary<ObjectId, Matrix3d?>();
                    foreach (ObjectId id in marks)
                    {
                        if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not Entity e)
                            continue;
                        string k = NzStore.Kind(tr, e);
                        if (k != NzStore.LabelKind && k != NzStore.MlLabelKind)
                            continue;
                        xrecardBlocks[id] = e is MText mt ? Matrix3d.Rotation(mt.Rotation, Vector3d.ZAxis, mt.Location)
                            : (e as BlockReference)?.BlockTransform;
                    }
                    // Only erases that succeed are counted; a failing erase is skipped and the
                    // loop continues.
                    int orphans = 0;
                    foreach (ObjectId id in marks)
                    {
                        if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not BlockReference br)
                            continue;
                        string k = NzStore.Kind(tr, br);
                        if (k != NzStore.CuffKind && k != NzStore.RingKind)
                            continue;
                        try { br.UpgradeOpen(); br.Erase(); orphans++; }
                        catch { }
                    }
                    int viaProxy = Grounding.SyncSymbols(db, tr, set) + LockMarks.Sync(db, tr, set);
                    sb.AppendLine($"очищено служебки: {orphans}  обсадки и замки (через proxy): {viaProxy}");
                    // House-number leaders are erased here and then recreated by the two Sync
                    // calls, so the counts compare the state before and after.
                    int lbl = 0, lblSurviving = 0;
                    foreach (ObjectId id in marks)
                    {
                        if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not MLeader ml)
                            continue;
                        string k = NzStore.Kind(tr, ml);
                        if (k != NzStore.HouseKind && k != NzStore.HouseListKind)
                            continue;
                        try { ml.UpgradeOpen(); ml.Erase(); lbl++; } catch { }
                    }
                    HouseLabels.Sync(db, tr, set);
                    InstallLabels.Sync(db, tr, set);
                    // This pass runs after the syncs, so it counts every house leader present
                    // after them, including the newly created ones.
                    foreach (ObjectId id in marks)
                        if (!id.IsErased && tr.GetObject(id, OpenMode.ForRead) is MLeader ml &&
                            NzStore.Kind(tr, ml) is var lk && (lk == NzStore.HouseKind || lk == NzStore.HouseListKind))
                            lblSurviving++;
                    sb.AppendLine($"подписи номеров вершин: убрано {lbl}  осталось {lblSurviving}");
                    sb.AppendLine("== стопка выносок вершин ==");
                    // The first scan passes null and only reports; the second, after RotateLabels,
                    // also fills movedLabels.
                    Commands.ScanBlockAngles(db, tr, angle, sb, null);
                    sb.AppendLine(StringTable.LookupString16572() + Commands.RotateLabels(db, tr, set, null, angle)
                        .Replace(StringTable.LookupString16463(), StringTable.LookupString16573()));
                    sb.AppendLine(StringTable.LookupString16574());
                    Commands.ScanBlockAngles(db, tr, angle, sb, movedLabels);
                    // Counts the recorded labels whose transform sync reports as changed while the
                    // transaction is still open.
                    int changed = xrecardBlocks.Count(sync.IsTransformChanged);
                    sb.AppendLine($"{StringTable.LookupString16575()}{xrecardBlocks.Count}{StringTable.LookupString16576()}{changed}");
                    // Reached only without an exception; otherwise the transaction is disposed
                    // uncommitted and all erasures and syncs are rolled back.
                    tr.Commit();
                }
            }
            finally
            {
                DrawingMath.Override = null;
            }
            using (var rotation = db.TransactionManager.StartTransaction())
            {
                // A rotation by -angle about the world origin, i.e. clockwise by the view angle.
                Matrix3d turn = Matrix3d.Rotation(-angle, Vector3d.ZAxis, Point3d.Origin);
                foreach (ObjectId id in (BlockTableRecord)rotation.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    // Entities on locked layers are left unmoved, and an entity whose TransformBy
                    // throws is skipped without stopping the loop.
                    if (id.IsErased || rotation.GetObject(id, OpenMode.ForRead) is not Entity e
                        || ((LayerTableRecord)rotation.GetObject(e.LayerId, OpenMode.ForRead)).IsLocked)
                        continue;
                    e.UpgradeOpen();
                    // The text rotation is read before transforming, and only a nonzero value is
                    // rewritten below.
                    double textRotation = e is Dimension d ? d.TextRotation : 0;
                    try { e.TransformBy(turn); }
                    catch { continue; }
                    if (e is Dimension dim && textRotation != 0)
                    {
                        // The new value is the old one minus the angle, normalized. If it lands on
                        // zero (sine near 0, cosine positive), 1e-6 is written, so the stored
                        // value stays nonzero and is not read as "no rotation" by the check above.
                        // Example: textRotation equal to angle gives 1e-6.
                        double normalized = DrawingMath.NormalizeAngle(textRotation - angle);
                        dim.TextRotation = Math.Abs(Math.Sin(normalized)) < 1e-9 && Math.Cos(normalized) > 0 ? 1e-6 : normalized;
                    }
                }
                // Boxes are numbered from 1 in the dictionary's enumeration order.
                int index = 0;
                foreach (KeyValuePair<string, ObjectId> pair in movedLabels)
                {
                    if (rotation.GetObject(pair.Value, OpenMode.ForRead) is not Entity e)
                        continue;
                    Extents3d bounds;
                    try { bounds = e.GeometricExtents; }
                    catch { continue; }
                    // The extents are read in the same transaction after TransformBy, so they are
                    // post-rotation. The box is 2·half wide and 1.6·half tall, where half is the
                    // larger side times CoaxialDupShare plus 8 converted by set.ToUnits.
                    Point3d center = bounds.MinPoint + (bounds.MaxPoint - bounds.MinPoint) / 2;
                    double half = Math.Max(bounds.MaxPoint.X - bounds.MinPoint.X, bounds.MaxPoint.Y - bounds.MinPoint.Y) * CoaxialDupShare + set.ToUnits(8);
                    sb.AppendLine($"{StringTable.BoundsPrefix()}{Commands.FormatDimension(center.X - half)}{StringTable.GetString149()}{Commands.FormatDimension(center.Y - half * 0.8)}{StringTable.GetString150()}{Commands.FormatDimension(center.X + half)}{StringTable.GetString149()}{Commands.FormatDimension(center.Y + half * 0.8)}{StringTable.LookupString16577()}{(++index).ToString(StringTable.IndexFormat())}{StringTable.GetString150()}{pair.Key}");
                }
                rotation.Commit();
            }
            sb.AppendLine(StringTable.LookupString16578());
            string folder = Environment.GetEnvironmentVariable(StringTable.DiagFolderVariable());
            string dir = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
            // Overwrites any earlier report of the same name.
            File.WriteAllText(Path.Combine(dir, StringTable.LookupString16579()), sb.ToString(), new UTF8Encoding(true));
            App.Message(StringTable.LookupString16580() + Path.Combine(dir, StringTable.LookupString16579()));
        }

        /// <summary>
        /// True for any non-empty text, including whitespace only.
        /// </summary>
        internal bool HasText(AttributeReference attribute)
            => attribute.TextString.Length > 0;

        /// <summary>
        /// Диагностики по фактическому состоянию чертежа (обратный путь: проекция из DWG в модель + сверка решений).
        /// Ничего не меняет и не обновляет слои — только анализ. Отчёт — в zaboiKl.txt.
        /// </summary>
        internal void ExportPlanReport2()
        {
            var db = Commands.Doc.Database;
            ProjectSettings set = ProjectSettings.Load(db);
            var sb = new StringBuilder();

            // The using declaration disposes the transaction at method end; nothing in it is
            // opened for write.
            using var tr = db.TransactionManager.StartTransaction();

            var lookup = new LineNameLookup { plan = CableLayout.Plan(db, tr, set) };
            // Without a scale, lengths are printed in drawing units, since the factor falls back
            // to 1.
            double mpu = set.MetersPerUnit ?? 1;

            foreach (KlLineRecord rec in lookup.plan.Lines)
            {
                // The cast assumes every plan line record refers to a polyline; any other entity
                // type throws.
                var pl = (Polyline)tr.GetObject(rec.Id, OpenMode.ForRead);
                // The reserve column shows a dash for a null id; the nearby list is mapped through
                // a name selector cached on the lookup.
                sb.AppendLine($"К {rec.Name}  id={rec.Id.Handle}  {(PoleLayout.IsLine(rec) ? "линия" : "кабель")}  калибр {rec.CableText(CableLayout.Reference)}  {pl.Length * mpu:F1} м  резерв {(rec.ReserveId.IsNull ? "—" : lookup.plan.Line(rec.ReserveId)?.Name)}  рядом {string.Join(", ", rec.Beside.Select(lookup.NameSelector ??= lookup.GetLineName))}");
            }
            foreach (TrenchRecord rec in lookup.plan.Trenches)
                sb.AppendLine($"Т {rec.Name}  id={rec.Id.Handle}  контура: {string.Join(", ", rec.Members.Select(lookup.HandleNameSelector ??= lookup.GetLineNameOrHandle))}");
            foreach (Ixdavel.Core.Kl.TrenchSegment seg in lookup.plan.Segments)
                sb.AppendLine($"Сегмент {seg.Title}: траншея {seg.TrenchName}{(seg.Own ? " (своя)" : "")}  {seg.FromM:F1}–{seg.ToM:F1} м  кабели: {string.Join(", ", seg.Cables.Select(CableLabelSelector ??= Instance.FormatCableLabel))}  угольник: {seg.Type?.Name}");

            // орфаны: блоки бортика и угольники без записи в модели
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                // Only block references whose stored attributes carry the edge kind in the tag
                // field are reported; a null attribute set is skipped.
                if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) as BlockReference is not { } br) continue;
                Dictionary<string, string> attrs = NzStore.Read(tr, br);
                if (attrs is not null && attrs.GetValueOrDefault(NzStore.Tag) == NzStore.EdgeKind)
                    sb.AppendLine($"Орфан бортика id={id.Handle} точки {attrs.GetValueOrDefault(NzStore.Num)}/{attrs.GetValueOrDefault("MLAST")}");
            }

            // пары, обдёрнутые не точно
            var lines = lookup.plan.Lines;
            // Each unordered pair is checked once, so n lines give n(n−1)/2 checks, e.g. 5 lines
            // give 10.
            for (int i = 0; i < lines.Count; i++)
                for (int j = i + 1; j < lines.Count; j++)
                {
                    var a = (Polyline)tr.GetObject(lines[i].Id, OpenMode.ForRead);
                    var b = (Polyline)tr.GetObject(lines[j].Id, OpenMode.ForRead);
                    // Near returns intervals where the two polylines are close; the three limits
                    // are converted from the settings' units by ToUnits.
                    List<(double A, double B)> inset = KlStack.Near(a, b, set.ToUnits(1.05), set.ToUnits(0.25), set.ToUnits(2));
                    if (inset.Count == 0) continue;
                    double floor = KlStack.MinDistance(a, b, inset, set.ToUnits(0.25)) * mpu;
                    // The total is the sum of B−A over the intervals times mpu, e.g. (2,5) and
                    // (10,11) give 4 units.
                    sb.AppendLine($"ТРЕВОГА обдёртые не точно: {lines[i].Name} ↔ {lines[j].Name}, отрезков {inset.Count}, {inset.Sum(SegmentLengthSelector ??= Instance.FirstItemIsBql) * mpu:F1} м, дальше {floor:F2} м");
                }

            tr.Commit();

            string folder = Environment.GetEnvironmentVariable(StringTable.DiagFolderVariable());
            // Same folder rule as the cable report, with a fixed file name.
            string path = Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, "zaboiKl.txt");
            File.WriteAllText(path, sb.ToString(), new System.Text.UTF8Encoding(true));
            App.Message($"Диагностика в {path}");
        }

        /// <summary>
        /// Appends ×count only for counts above 1: "A" with count 2 gives "A×2", count 1 gives "A".
        /// </summary>
        internal string FormatCableLabel(Ixdavel.Core.Kl.CableOccupancy occupancy)
            => $"{occupancy.LineName}{(occupancy.Count > 1 ? "×" + occupancy.Count : "")}";

        /// <summary>
        /// Interval length B−A; negative if B is less than A.
        /// </summary>
        internal double FirstItemIsBql((double A, double B) x)
            => x.B - x.A;
    }
}
