/*
 * Builds text and geometry for AutoCAD commands: it reports a layer's state after a change, turns
 * a cable layout plan into named metre-based contours for cable lines and trench walls, formats
 * proximity-hit messages and derives a support figure from its post code. BuildPlacementPoints
 * reads entities through the caller's transaction. Its local SamplePoints walks polylines by
 * distance and converts drawing units to metres with the project's metres-per-unit factor. The
 * other helpers work only on their arguments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Ixdavel.Core.Geo;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad {
    public partial class Commands {
        /// <summary>Переключает состояние слоя <paramref name="level"/> и сообщает итог. Слоя нет —
        /// выводится <paramref name="missing"/>.</summary>
        void ReportLayerState(string level, string heading, string missing, string block) {
            // The layer table is checked first in a short open-close transaction, so a missing
            // layer is reported with the caller's own text before SetLayerState runs.
            var doc = Doc;
            ObjectId layerTable = doc.Database.LayerTableId;
            bool exists;
            using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                exists = ((SymbolTable)tr.GetObject(layerTable, OpenMode.ForRead)).Has(level);
            if (!exists) { Report(missing); return; }
            // SetLayerState gets null as its third argument. A null result is reported as neither
            // layer nor block found, false as no placement, and true as installed with the level
            // and block names.
            bool? placed = SetLayerState(doc.Database, level, null);
            if (placed == null)
                Report(Notices.OcttNoLayerOrBlockPrefix + level + Notices.OcttNoLayerOrBlockSuffix);
            else {
                // Regen runs only when SetLayerState returned a value, so the drawing is redrawn
                // before the message appears.
                doc.Editor.Regen();
                string suffix = !placed.Value
                    ? Notices.OcttNoPlacementSuffix
                    : Notices.OcttInstalledPrefix + level + Notices.OcttInstalledBlockInfix + block + Notices.OcttInstalledSuffix;
                Report(heading + suffix);
            }
        }

        /// <summary>
        /// Empty input comes back unchanged; otherwise only the first character is upper-cased,
        /// with char.ToUpper using the current culture.
        /// </summary>
        static string CapitalizeFirst(string s) => s.Length == 0 ? s : char.ToUpper(s[0]) + s.Substring(1);

        /// <summary>Контуры линий и бортов траншей в метрах: линия вне общих траншей берётся целиком,
        /// иначе — участками между чужими кусками; для траншей с несколькими раскладками — по два
        /// контура (низ и верх) на каждый занятый интервал.</summary>
        internal static System.Collections.Generic.List<(string Name, System.Collections.Generic.List<Pt> Poly)> BuildPlacementPoints(Database db, Transaction tr, ProjectSettings settings) {
            // Without a configured scale, one drawing unit counts as one metre.
            double mpu = settings.MetersPerUnit ?? 1.0;
            var all = new System.Collections.Generic.List<(string Name, System.Collections.Generic.List<Pt> Poly)>();
            var plan = CableLayout.Plan(db, tr, settings);
            foreach (var line in plan.Lines) {
                // Lines that are not polylines or have fewer than two vertices produce no contour.
                if (tr.GetObject(line.Id, OpenMode.ForRead) is not Autodesk.AutoCAD.DatabaseServices.Polyline pl || pl.NumberOfVertices < 2) continue;
                string name = line.Name.Length > 0 ? line.Name : "трасса";
                // When the line has no layout, or none of its pieces lies in a shared run the plan
                // includes, the whole polyline is emitted as its vertices in metres.
                if (!plan.Layout.TryGetValue(line.Id, out var ll) || !ll.Pieces.Any(p => plan.IncludesLine(p.Shared))) {
                    all.Add((name, Drawing.VerticesM(pl, mpu)));
                    continue;
                }
                // from holds the start, in metres, of an open run; -1 means no run is open.
                double from = -1;
                // Pieces are walked by start distance with a trailing null, so the last open run
                // closes at the line's full length. A piece whose shared run is not included opens
                // a run if none is open; an included piece or the end closes it. For example,
                // pieces at 0 (not included), 10 (included) and 25 (not included) on a 40 m line
                // give the runs 0–10 and 25–40.
                foreach (var piece in ll.Pieces.OrderBy(p => p.FromM).Append(null)) {
                    bool own = piece != null && plan.IncludesLine(piece.Shared);
                    if (piece != null && !own) { if (from < 0) from = piece.FromM; continue; }
                    double to = piece?.FromM ?? ll.LengthM;
                    // Runs of 0.1 m or less are dropped, and distances are divided by mpu to get
                    // drawing units.
                    if (from >= 0 && to - from > 0.1) all.Add((name, SamplePoints(pl, from / mpu, to / mpu, 0)));
                    from = -1;
                }
            }
            foreach (var tRec in plan.Trenches) {
                var tid = CableLayout.HandleOf(tRec.Id);
                // Only trenches with more than one layout get wall contours.
                if (!plan.Layouts.TryGetValue(tid, out var tl) || tl.Count <= 1) continue;
                if (tr.GetObject(tRec.Id, OpenMode.ForRead) is not Autodesk.AutoCAD.DatabaseServices.Polyline tp || tp.Length <= 0) continue;
                var segs = plan.Segments.Where(s => s.TrenchId == tid).ToList();
                // The sorted distinct segment ends split the trench into intervals where the set
                // of covering segments doesn't change, so each interval's midpoint decides which
                // segments apply.
                var offs = new SortedSet<double>(segs.SelectMany(s => new[] { s.FromM, s.ToM })).ToList();
                // k converts metres along the trench record to polyline units as drawn length over
                // recorded length. It falls back to 1/mpu when the recorded length is zero.
                double k = tRec.LengthM > 0 ? tp.Length / tRec.LengthM : 1.0 / mpu;
                for (int j = 0; j + 1 < offs.Count; j++) {
                    double from = offs[j], to = offs[j + 1], mid = (from + to) / 2;
                    var cover = segs.Where(s => s.FromM <= mid && mid <= s.ToM).ToList();
                    if (cover.Count == 0 || to - from < 0.1) continue;
                    string label = CableLayout.TrenchLabelAt(plan, tid, mid);
                    string brd = "ТР (борт) " + (label.Length > 0 ? label : CableLayout.TrenchShown(plan, tRec)) + "аша";
                    // The walls lie half a width either side of each segment's axis offset, in
                    // millimetres, converted to metres and then to units. For example, 700 mm with
                    // mpu 0.001 gives 700.
                    double zMm = cover.Min(s => s.AxisOffsetMm - s.WidthMm / 2.0), tMm = cover.Max(s => s.AxisOffsetMm + s.WidthMm / 2.0);
                    // Each interval yields two contours with the same label, one per wall. The low
                    // wall comes from the leftmost edge and the high wall from the rightmost edge
                    // over all covering segments.
                    all.Add((brd, SamplePoints(tp, from * k, to * k, zMm / 1000.0 / mpu)));
                    all.Add((brd, SamplePoints(tp, from * k, to * k, tMm / 1000.0 / mpu)));
                }
            }
            return all;

            // Points of the curve from one distance to another (drawing units): both ends and
            // every vertex between them, shifted to the left of the direction by off units,
            // returned in metres.
            System.Collections.Generic.List<Pt> SamplePoints(Curve c, double from, double to, double off) {
                // Sample distances are the start, each vertex distance strictly inside the range,
                // and the end, in that order. Curves other than polylines get only their two ends.
                var at = new System.Collections.Generic.List<double> { from };
                if (c is Autodesk.AutoCAD.DatabaseServices.Polyline p)
                    for (int i = 0; i < p.NumberOfVertices; i++) {
                        double d = p.GetDistanceAtParameter(i);
                        if (d > from && d < to) at.Add(d);
                    }
                at.Add(to);
                var pts = new System.Collections.Generic.List<Pt>();
                foreach (double d in at) {
                    var pt = c.GetPointAtDist(d);
                    if (off != 0) {
                        var dir = c.GetFirstDerivative(c.GetParameterAtDistance(d));
                        if (dir.Length > 0) {
                            // Turning the tangent 90 degrees counter-clockwise gives the left
                            // normal, so a positive off shifts left and a negative one right. A
                            // zero-length tangent leaves the point unshifted.
                            var n = new Vector3d(-dir.Y, dir.X, 0).GetNormal();
                            pt += n * off;
                        }
                    }
                    // Multiplying by mpu turns drawing units back into metres.
                    pts.Add(new Pt(pt.X * mpu, pt.Y * mpu));
                }
                return pts;
            }
        }

        /// <summary>Текст подсказки о близости к объекту: вид, слой, расстояние, растяжка,
        /// уровень, примечание.</summary>
        internal static string DescribeProximityHit(string whose, ProximityHit hit) {
            // The level and vector source start on a new indented line. The stretch, axis and note
            // parts are empty strings when absent, so Concat simply leaves them out.
            var kind = hit.Shape.Kind;
            string[] parts = {
                $"{whose} — {kind.Title}, слой «{hit.Shape.Layer}»" +
                    $"{(kind.Axis ? ", есть ось" : "")} — {ProximityHit.F(hit.DistanceM)} от контура",
                hit.StretchM > 0 ? $", растяжка {ProximityHit.F(hit.StretchM)} от контура" : "",
                $"\n   уровень {hit.LevelText}, вектор с «{hit.Norm.Source}»",
                kind.Axis ? ", по оси" : "",
                kind.Note.Length > 0 ? $"  ({CapitalizeFirst(kind.Note)})" : ""
            };
            return string.Concat(parts);
        }

        /// <summary>Заглубление опоры ниже земли, м: отметка из кода стойки (в дециметрах)
        /// минус заглубление (в миллиметрах). Без заглубления или кода — null.</summary>
        internal static double? ComputeSupportDepth(SupportInfo support) {
            // A null support or a missing embedment gives null.
            if (support?.EmbedmentMm is not int embed) return null;
            // The post must contain, as a separate word, one or two digits, a dot or comma, one
            // digit, a hyphen and two to four digits; only the part before the hyphen is used.
            Match code = Regex.Match(support.Post, @"\b(\d{1,2}[.,]\d)-\d{2,4}\b");
            if (code == null || !code.Success) return null;
            // Dropping the separator reads the mark as whole decimetres. For example, "10,5"
            // becomes 105, which is 10.5 m; with an embedment of 2500 mm the result is 10.5 − 2.5
            // = 8.0.
            double mark = int.Parse(code.Groups[1].Value.Replace(".", "").Replace(",", ""));
            return mark / 10.0 - embed / 1000.0;
        }
    }
}
