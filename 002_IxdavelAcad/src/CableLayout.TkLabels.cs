/*
 * Reconciles trench section labels in model space with the set the plan calls for, inside the
 * caller's transaction. It first collects existing labels that carry the label kind marker. It
 * then builds desired keys from section windows, split along each host polyline into parts of
 * about one step length, and asks PlaceLabels for a distance and an offset for each key. Unwanted
 * labels are rebound to the nearest desired key or erased, and DBText labels are replaced by
 * MText. A label is moved only when its angle differs, or when it still sits at its stored spot.
 * Created or moved labels are raised to the top of the draw order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using Ixdavel.Core;

using static Ixdavel.Acad.ErrorLog;

namespace Ixdavel.Acad {

public static partial class CableLayout {
    /// <summary>
    /// Синхронизация подписей участков траншей по плану. Желаемые подписи строятся по
    /// сечениям с шагом <c>ProjectSettings.TrenchLabelStepM</c>; существующие подписи
    /// привязываются к ближайшему желаемому ключу, дубликаты и лишние удаляются,
    /// неповёрнутые пользователем подписи переставляются, недостающие создаются.
    /// Возвращает число изменённых объектов.
    /// </summary>
    public static int SyncTkLabels(Database db, Transaction tr, ProjectSettings s, KlPlan plan) {
        // With no scale set, metres and drawing units are taken as equal; further down, metre
        // distances are divided by mpu to get distances along the polyline.
        double mpu = s.MetersPerUnit ?? 1.0;
        double h = s.ToUnits(s.TkTextHeightM);
        var ctx = new LabelContext();
        ctx.Transaction = tr;
        ctx.Settings = s;
        ctx.plan = plan;
        ctx.MetersPerUnit = mpu;
        ctx.TextHeight = h;

        // Уже существующие подписи: ключ - токен из XData, без токена - служебный ключ по хэндлу.
        var exA = new Dictionary<string, ObjectId>(StringComparer.Ordinal);
        // Only entities whose DXF class matches one of the two StringTable names are opened, and
        // of those only ones whose stored kind equals the label application name count as existing
        // labels.
        ctx.ModelSpaceId = SymbolUtilityServices.GetBlockModelSpaceId(db);
        var ms = (BlockTableRecord) tr.GetObject(ctx.ModelSpaceId, OpenMode.ForRead);
        foreach (ObjectId id in ms) {
            string cls = id.ObjectClass.DxfName;
            if (cls != StringTable.LineDxfName() && cls != StringTable.MultilineDxfName()) continue;
            var rd = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
            if (rd == null || rd.GetValueOrDefault(StringTable.KindKey()) != StringTable.TkLabelAppName()) continue;
            string tok = rd.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30();
            // A label whose key is empty or already used by an earlier entity is filed under the
            // orphan prefix plus its handle, so every label keeps its own entry in exA.
            if (tok.Length > 0 && !exA.ContainsKey(tok)) exA[tok] = id;
            else exA[StringTable.OrphanKeyPrefix() + HandleOf(id)] = id;
        }

        ctx.want = new Dictionary<string, (Ixdavel.Core.Kl.TkSection Sec, Polyline Host, double MAlong, string TypeLabel)>(StringComparer.Ordinal);
        ctx.span = new Dictionary<string, (double A, double B)>(StringComparer.Ordinal);
        // A zero or negative setting falls back to 50 m.
        double step = s.TrenchLabelStepM > 0 ? s.TrenchLabelStepM : 50.0;
        // Окна подписей: при нескольких зонах в траншее - рез по всем границам сечений,
        // тип окна - объединение имён покрывающих сечений; соседние окна одного типа склеиваются.
        var windows = new List<(Ixdavel.Core.Kl.TkSection Sec, double FromM, double ToM, string TypeLabel)>();
        foreach (var secGroup in plan.Sections.GroupBy(sec => sec.TrenchId)) {
            var members = secGroup.ToList();
            // When all sections of a trench share one slot, each section becomes its own window
            // unchanged.
            bool regions = members.Select(m => m.Slot).Distinct().Count() > 1;
            if (!regions) {
                // Все сечения затрассы - одна зона: окна граница-в-границу, прежняя логика без окна.
                foreach (var m in members) windows.Add((m, m.FromM, m.ToM, m.Name));
                continue;
            }
            // Every section boundary becomes a cut; for slot A over 0–100 m and slot B over 40–160
            // m the cuts are 0, 40, 100 and 160, giving windows A, A+B and B, each tested by its
            // midpoint.
            var cuts = new SortedSet<double>(members.SelectMany(d => new[] { d.FromM, d.ToM })).ToList();
            for (int k = 0; k + 1 < cuts.Count; k++) {
                double a = cuts[k], b = cuts[k + 1];
                double mid = (a + b) / 2;
                var of = members.Where(d => d.FromM <= mid && mid < d.ToM)
                    .OrderBy(d => d.Number).ThenBy(d => d.Slot).ToList();
                // Gaps covered by no section and windows shorter than 1e-6 m are dropped.
                if (of.Count == 0 || b - a < 1e-6) continue;
                var type = string.Join(StringTable.GetString223(), of.Select(d => d.Name).Distinct());
                // A window of the same trench and type that starts within 0.005 m of the previous
                // window's end extends that window, which keeps its first covering section.
                if (windows.Count > 0 && windows[windows.Count - 1].Sec.TrenchId == secGroup.Key
                    && windows[windows.Count - 1].TypeLabel == type
                    && Math.Abs(windows[windows.Count - 1].ToM - a) < 0.005)
                    windows[windows.Count - 1] = (windows[windows.Count - 1].Sec,
                        windows[windows.Count - 1].FromM, b, type);
                else
                    windows.Add((of[0], a, b, type));
            }
        }
        foreach (var (sec, fromM, toM, typeLabel) in windows) {
            // For Own sections the trench id is the Cfi prefix plus a plan line's handle, so the
            // host is that line; otherwise the host is the trench whose handle equals the id.
            ObjectId hostId = sec.Own
                ? plan.Lines.FirstOrDefault(d => StringTable.Cfi() + HandleOf(d.Id) == sec.TrenchId)?.Id ?? ObjectId.Null
                : plan.Trenches.FirstOrDefault(d => HandleOf(d.Id) == sec.TrenchId)?.Id ?? ObjectId.Null;
            double span_ = (toM - fromM);
            if (hostId.IsNull) continue; // полное плато без своей сечённой геометрии - пропуск
            // Hosts that are not polylines or have no length are skipped, and so are windows
            // shorter than 0.05 m.
            if (!(tr.GetObject(hostId, OpenMode.ForRead) is Polyline host) || host.Length <= 0) continue;
            if (span_ < 0.05) continue;
            // Label count is the span divided by the step, rounded, at least one: 130 m with a 50
            // m step gives round(2.6) = 3 labels at 21.7, 65 and 108.3 m from the window start; 20
            // m gives round(0.4) = 0, raised to 1.
            int q = Math.Max(1, (int) Math.Round(span_ / step));
            for (int e = 0; e < q; e++) {
                // The distance is clamped to the polyline so GetPointAtDist stays within its
                // length.
                double am = Math.Max(0, Math.Min(host.Length,
                    (fromM + (e + 0.5) * span_ / q) / mpu));
                var pt = host.GetPointAtDist(am);
                // The key is the trench id plus the point's X and Y in metres, formatted with
                // CoordFormat. An existing label keeps its key only while its point formats to the
                // same text.
                string key = sec.TrenchId + StringTable.KeySeparator() + (pt.X * mpu).ToString(StringTable.CoordFormat(), Inv) +
                             StringTable.KeySeparator() + (pt.Y * mpu).ToString(StringTable.CoordFormat(), Inv);
                // If two sub-spans land on the same formatted point, the first one is kept.
                if (ctx.want.ContainsKey(key)) continue;
                ctx.want[key] = (sec, host, am, typeLabel);
                // Sub-span bounds are stored in drawing units for PlaceLabels.
                ctx.span[key] = ((fromM + e * span_ / q) / mpu, (fromM + (e + 1) * span_ / q) / mpu);
            }
        }

        // Every plan line and trench that resolves to a polyline is passed to PlaceLabels. Its
        // result is read below as Item1, a distance along the host, and Item2, an offset added to
        // the placed point.
        var hosts = plan.Lines.Select(d => d.Id).Concat(plan.Trenches.Select(d => d.Id))
            .Where(id => !id.IsNull)
            .Select(ctx.GetPolyline).Where(p => p != null).Cast<Polyline>().ToList();
        var trackFit = PlaceLabels(
            ctx.want.ToDictionary(kv => kv.Key,
                kv => (kv.Value.Host, kv.Value.MAlong, kv.Value.TypeLabel, ctx.span[kv.Key].A, ctx.span[kv.Key].B)),
            s, h, db, hosts);

        int changed = 0;
        // Existing labels whose keys are already wanted start out as taken.
        ctx.taken = new HashSet<string>(exA.Keys.Where(ctx.want.ContainsKey), StringComparer.Ordinal);
        // Подписи без желаемого ключа привязываются к ближайшему желаемому; из нескольких
        // подписей одного ключа остаётся одна.
        var byTarget = new Dictionary<string, List<(string Key, ObjectId Id)>>(StringComparer.Ordinal);
        foreach (var g in exA.Where(ctx.IsUnwantedLabel).ToList()) {
            var parts = new LabelKeyParts();
            parts.Context = ctx;
            // A key is only rebound if it splits on ';' into three parts whose second and third
            // parse as numbers; others stay in exA for the erase pass below.
            parts.Keys = g.Key.Split(';');
            if (parts.Keys.Length != 3 ||
                !double.TryParse(parts.Keys[1], NumberStyles.Float, Inv, out parts.X2) ||
                !double.TryParse(parts.Keys[2], NumberStyles.Float, Inv, out parts.Y2)) continue;
            // The nearest wanted key is searched with true first and false as fallback; a label
            // with no target is left as it is.
            string target = parts.FindNearestLabel(true) ?? parts.FindNearestLabel(false);
            if (target == null) continue;
            if (!byTarget.TryGetValue(target, out var list))
                byTarget[target] = list = new List<(string Key, ObjectId Id)>();
            list.Add((g.Key, g.Value));
        }
        foreach (var (target, list) in byTarget) {
            // Of all labels drawn to one target, the lowest UnmovedRank survives and the rest are
            // erased; every old key is dropped and the survivor is re-entered under the target.
            var keep = list.OrderBy(ctx.UnmovedRank).First();
            foreach (var e in list) exA.Remove(e.Key);
            foreach (var e in list.Where(x => x.Id != keep.Id)) {
                tr.GetObject(e.Id, OpenMode.ForWrite).Erase();
                changed++;
                TkLog?.Add(StringTable.LogDuplicateErased() + HandleOf(e.Id) + StringTable.LogKeptLabel() + HandleOf(keep.Id));
            }
            exA[target] = keep.Id;
            ctx.taken.Add(target);
            var obj = tr.GetObject(keep.Id, OpenMode.ForRead);
            // The stale and kind entries are removed and the new key is written, linked to the
            // target's host.
            var data = NzStore.Read(tr, obj) ?? new Dictionary<string, string>();
            data.Remove(StringTable.StaleKey());
            data.Remove(StringTable.KindKey());
            data[StringTable.GetString191()] = target;
            // The object was opened for read above, so it must be upgraded before writing.
            if (!obj.IsWriteEnabled) obj.UpgradeOpen();
            NzStore.Write(tr, obj, StringTable.TkLabelAppName(), data, ctx.want[target].Host.ObjectId);
            TkLog?.Add(StringTable.LogRebound() + HandleOf(keep.Id) + StringTable.LogKeyPrefix() + keep.Key
                       + StringTable.LogArrow() + target);
        }
        // Whatever is still not wanted is erased; the label text and the wanted keys sharing its
        // trench prefix are looked up only when logging is on.
        foreach (var kv in exA.Where(ctx.IsNotWantedKey)) {
            if (TkLog != null) {
                var obj = tr.GetObject(kv.Value, OpenMode.ForRead);
                string text = obj is MText mt ? mt.Text
                    : obj is DBText dt ? dt.TextString : StringTable.NoText();
                var entry = new LabelEntry();
                entry.Pair = kv;
                var near = ctx.want.Keys.Where(entry.HasSameTrenchPrefix).ToList();
                TkLog.Add(StringTable.LogOrphanErased() + text + StringTable.GetString53() + HandleOf(kv.Value)
                          + StringTable.LogKeyPrefix() + kv.Key + StringTable.LogWantedKeys()
                          + string.Join(StringTable.ListSeparator(), near));
            }
            tr.GetObject(kv.Value, OpenMode.ForWrite).Erase();
            changed++;
        }
        // With nothing wanted, no text style or layer is touched.
        if (ctx.want.Count == 0) return changed;

        ctx.ModelSpace = null;
        ctx.style = Labels.EnsureTextStyle(tr, db);
        var moved = new List<(ObjectId Label, ObjectId Host)>();
        foreach (var kv in ctx.want) {
            var (sec, host, along, typeLabel) = kv.Value;
            if (exA.TryGetValue(kv.Key, out ObjectId labelId)) {
                DBObject obj = tr.GetObject(labelId, OpenMode.ForRead);
                // A DBText is replaced by an MText with the same rotation, layer and colour.
                // Left-baseline text is positioned by Position, and any other justification by
                // AlignmentPoint.
                if (obj is DBText dt) {
                    Point3d at = dt.HorizontalMode == TextHorizontalMode.TextLeft && dt.VerticalMode == TextVerticalMode.TextBase
                        ? dt.Position : dt.AlignmentPoint;
                    obj = ctx.CreateLabel2(at, dt.Rotation, dt.LayerId, dt.Color, kv.Key, host.ObjectId);
                    dt.UpgradeOpen();
                    dt.Erase();
                    moved.Add((obj.ObjectId, host.ObjectId));
                    changed++;
                }
                // Objects that are neither DBText nor MText are skipped.
                if (!(obj is MText mt)) continue;
                bool updated = ctx.UpdateLabelText(mt, typeLabel);
                if (updated && TkLog != null) {
                    var members = plan.Trenches.FirstOrDefault(t => HandleOf(t.Id) == sec.TrenchId)?.Members ?? new List<ObjectId>();
                    TkLog.Add(StringTable.LogTextUpdated() + typeLabel + StringTable.LogTrench() + sec.TrenchId
                              + StringTable.Text710() + string.Join(StringTable.GetString223(), members.Select(ctx.LineNameOrUnknown))
                              + StringTable.LogFrom() + sec.FromM.ToString(StringTable.MetersFormat())
                              + StringTable.Text1012() + sec.LengthM.ToString(StringTable.MetersFormat())
                              + StringTable.LogSuffix());
                }
                var data = NzStore.Read(tr, mt);
                string angText = data?.GetValueOrDefault(StringTable.AngleKey());
                // Угол подписи изменён пользователем - подпись не трогаем.
                bool userTurned = double.TryParse(angText, NumberStyles.Float, Inv, out double storedAng)
                                  && Math.Abs(Math.Sin(DrawingMath.GetTextAngle(mt) - storedAng)) > 1e-6;
                double view = DrawingMath.GetViewAngle(db);
                Point3d onHost = host.GetPointAtDist(trackFit[kv.Key].Item1);
                double ang = TkAngle(host, onHost, view, s);
                // A same angle needs a near-zero sine and a positive cosine, so a label flipped by
                // 180° is not the same and gets moved.
                bool sameAngle = Math.Abs(Math.Sin(DrawingMath.GetTextAngle(mt) - ang)) < 1e-6
                                 && Math.Cos(DrawingMath.GetTextAngle(mt) - ang) > 0;
                Point3d place = TkPlace(host, onHost, typeLabel, view, s, h, ang) + trackFit[kv.Key].Item2;
                string posText = data?.GetValueOrDefault(StringTable.PositionKey());
                string[] pos = posText?.Split(';');
                bool atStored;
                // With a stored position, the label is at home when within SnapMergeM·h of it.
                // Without one, its position is compared with where TkPlace would put it at the
                // original distance and its current angle.
                if (pos != null && pos.Length == 2
                    && double.TryParse(pos[0], NumberStyles.Float, Inv, out double px)
                    && double.TryParse(pos[1], NumberStyles.Float, Inv, out double py))
                    atStored = new Point3d(px, py, mt.Location.Z).DistanceTo(mt.Location) < SnapMergeM * h;
                else
                    atStored = mt.Location.DistanceTo(TkPlace(host, host.GetPointAtDist(along), typeLabel, view, s, h,
                        DrawingMath.GetTextAngle(mt))) < SnapMergeM * h;
                // Labels turned by the user never move. Others move when the angle differs, or
                // when they still sit at home and the new place is more than SnapMergeM·h away, so
                // a label dragged off with the right angle stays put.
                bool move = !userTurned && (!sameAngle || (atStored && mt.Location.DistanceTo(place) > SnapMergeM * h));
                if (move) {
                    if (!mt.IsWriteEnabled) mt.UpgradeOpen();
                    Point3d at = place;
                    mt.Attachment = AttachmentPoint.MiddleCenter;
                    mt.Location = at;
                    DrawingMath.SetTextAngle(mt, ang);
                    var stored = new Dictionary<string, string> {
                        [StringTable.GetString191()] = kv.Key,
                        [StringTable.AngleKey()] = ang.ToString(StringTable.RoundTripFormat(), Inv)
                    };
                    // The position is stored in round-trip format so that the next run's home test
                    // compares exact coordinates.
                    stored[StringTable.PositionKey()] = at.X.ToString(StringTable.RoundTripFormat(), Inv)
                        + StringTable.KeySeparator() + at.Y.ToString(StringTable.RoundTripFormat(), Inv);
                    NzStore.Write(tr, mt, StringTable.TkLabelAppName(), stored, host.ObjectId);
                    TkLog?.Add(StringTable.LogMoved() + typeLabel + StringTable.GetString53() + HandleOf(mt.ObjectId)
                               + StringTable.LogAngleFrom()
                               + (DrawingMath.GetTextAngle(mt) * 180.0 / Math.PI).ToString(StringTable.DegreesFormat())
                               + StringTable.LogAngleTo()
                               + (ang * 180.0 / Math.PI).ToString(StringTable.DegreesFormat())
                               + StringTable.LogAngleSuffix());
                    updated = true;
                }
                // Both a text change and a move count once and bring the label to the top of the
                // draw order.
                if (updated) {
                    moved.Add((mt.ObjectId, host.ObjectId));
                    changed++;
                }
                // Runs for every kept MText, whether or not it changed.
                StoreLabelText(tr, mt, host.ObjectId);
            } else {
                double view = DrawingMath.GetViewAngle(db);
                Point3d onHost = host.GetPointAtDist(trackFit[kv.Key].Item1);
                double ang = TkAngle(host, onHost, view, s);
                TkLog?.Add(StringTable.LogNewLabel() + typeLabel + StringTable.LogKeyPrefix() + kv.Key);
                Point3d at = TkPlace(host, onHost, typeLabel, view, s, h, ang) + trackFit[kv.Key].Item2;
                // New labels go on the label layer, created with colour index 7 if missing;
                // attachment and location are set after creation.
                MText label = ctx.CreateLabel2(at, ang, Drawing.EnsureLayer(db, tr, StringTable.TkLabelLayer(), 7),
                    null, kv.Key, host.ObjectId);
                label.Attachment = AttachmentPoint.MiddleCenter;
                label.Location = at;
                var stored = new Dictionary<string, string> {
                    [StringTable.GetString191()] = kv.Key,
                    [StringTable.AngleKey()] = ang.ToString(StringTable.RoundTripFormat(), Inv)
                };
                stored[StringTable.PositionKey()] = at.X.ToString(StringTable.RoundTripFormat(), Inv)
                    + StringTable.KeySeparator() + at.Y.ToString(StringTable.RoundTripFormat(), Inv);
                NzStore.Write(tr, label, StringTable.TkLabelAppName(), stored, host.ObjectId);
                // The text is written after the extended data, using the window's type label.
                ctx.UpdateLabelText(label, typeLabel);
                StoreLabelText(tr, label, host.ObjectId);
                moved.Add((label.ObjectId, host.ObjectId));
                changed++;
            }
        }
        if (moved.Count > 0) {
            // Labels added twice, such as a replaced DBText that is then updated, are made
            // distinct. A failure here is only noted and does not undo the edits already made.
            try {
                var space = (BlockTableRecord) tr.GetObject(ctx.ModelSpaceId, OpenMode.ForRead);
                var order = (DrawOrderTable) tr.GetObject(space.DrawOrderTableId, OpenMode.ForWrite);
                order.MoveToTop(new ObjectIdCollection(moved.Select(m => m.Label).Distinct().ToArray()));
            } catch (Exception ex) {
                ErrorLog.Note(ex, StringTable.LogDrawOrderContext(), StringTable.LogDrawOrderStep());
            }
        }
        // Erasures, replacements, updates and creations each count, so a replaced DBText that is
        // also updated counts twice.
        return changed;
    }
}
}
