/*
 * Builds the cable layout plan inside a transaction and writes a plain-text diagnostic report. The
 * transaction is rolled back at the end, so the drawing is left unchanged. The first pass picks
 * every trench that has a segment whose type name is in a fixed string-table set. For each one it
 * lists all the trench's segments, its stored data and its member lines. The second pass scans
 * model space for marked section blocks with matching titles, dumps details of their long MText
 * and appends rectangle records to a side file. It then rebuilds each section with its pair,
 * siblings and neighbours and reports how their extents overlap.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Txt = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_DIAG_P185")]
    public void DiagP185()
    {
        Document doc = Doc;
        Database db = doc.Database;
        // Collects the whole report, which is written to disk once at the end even if a step
        // throws.
        var log = new System.Text.StringBuilder();
        try
        {
            var pj = ProjectSettings.Load(db);
            // Factor from drawing units to metres, defaulting to 1.0 when the project sets none;
            // for example, 2500 units with k = 0.001 gives 2.5 m.
            double k = pj.MetersPerUnit.GetValueOrDefault(1.0);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The same plan serves both passes, so trench segments and section lookups stay
                // consistent.
                var plan = CableLayout.Plan(db, tr, pj);
                var want = new HashSet<string> { Txt.ayj(), Txt.Bzc(), Txt.BzD(), Txt.Bzd() };
                // Distinct keeps each trench once even when several of its segments match the type
                // set.
                foreach (var tid in plan.Segments.Where(x => want.Contains(x.Type?.Name ?? "")).Select(x => x.TrenchId).Distinct())
                {
                    log.AppendLine($"{Txt.BzE()}{tid}");
                    // Lists every segment of the trench, not only the matching ones, sorted by
                    // start distance and then by slot.
                    foreach (var s in plan.Segments.Where(x => x.TrenchId == tid).OrderBy(x => x.FromM).ThenBy(x => x.Slot))
                        log.AppendLine($"{Txt.mu()}{s.Section,-6}{Txt.Bze()}{s.Slot}{Txt.Text775()}{s.Slots}{Txt.GetString53()}{FormatNumber2(s.FromM)}{Txt.td()}{FormatNumber2(s.ToM)}{Txt.BzF()}{s.Type?.Name ?? Txt.XD()}"
                            + $"{(s.SectionType != null ? Txt.Bzf() + s.SectionType.Name + Txt.dd() : Txt.GetString30())}{Txt.GetString223()}{s.WidthMm}{Txt.GetString343()}{s.TrenchDepthMm}{Txt.BzG()}{App.Num(s.DepthM, Txt.tl())}"
                            + $"{Txt.SU()}{(s.Custom ? Txt.Bzg() : Txt.GetString30())}{Txt.BzH()}{s.TypeSource}{Txt.Bzh()}{s.CableCount}{Txt.mV()}{string.Join(Txt.GetString223(), s.Cables.Select(c => c.LineName + " " + c.Display))}"
                            + $"{(s.ReservePipes <= 0 ? Txt.GetString30() : Txt.BzI() + s.ReservePipes)}");
                    // Any segment of the trench supplies its handle, which resolves to the trench
                    // entity; a handle that does not resolve gives a null id and skips the block.
                    var first = plan.Segments.FirstOrDefault(x => x.TrenchId == tid);
                    if (first != null)
                    {
                        var tid4 = CableLayout.HandleToId(db, first.TrenchId);
                        if (!tid4.IsNull)
                        {
                            var td = CableLayout.ReadTrench(tr, tid4);
                            if (td != null)
                            {
                                // The trench entity may not be a polyline; its length then prints
                                // as a placeholder and the member lines below are skipped.
                                var tl = tr.GetObject(tid4, OpenMode.ForRead) as Polyline;
                                log.AppendLine($"{Txt.Bzi()}{first.TrenchId}{Txt.GN()}{td.Name}{Txt.BzJ()}{(tl != null ? FormatNumber2(tl.Length * k) : Txt.qd())}{Txt.Bzj()}{tl?.NumberOfVertices}"
                                    + $"{Txt.BzK()}{string.Join(Txt.GetString223(), td.Members.Select(m => App.HandleOf(tr, m)))}{Txt.Bzk()}{td.Pins.Count}{Txt.BzL()}"
                                    + string.Join(Txt.Fc(), (NzStore.Read(tr, tr.GetObject(tid4, OpenMode.ForRead)) ?? new Dictionary<string, string>())
                                        .Where(e => e.Key != Txt.Ab())
                                        .Select(e => e.Key + "=" + e.Value)));
                                // For each member that reads as a cable line, reports its length
                                // and the distances along it of the points nearest the trench's
                                // start and end. Passing false to GetClosestPointTo keeps those
                                // points on the line. The end terminal is printed before the start
                                // terminal.
                                if (tl != null)
                                    foreach (var line in td.Members.Select(m => CableLayout.ReadLine(tr, m)).Where(l => l != null))
                                    {
                                        // The hard cast throws for a non-polyline member, and the
                                        // outer catch then ends the report.
                                        var pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
                                        var p1 = pl.GetClosestPointTo(tl.StartPoint, false); var p2 = pl.GetClosestPointTo(tl.EndPoint, false);
                                        log.AppendLine($"{Txt.mu()}{line.Name}{Txt.BaQ()}{FormatNumber2(pl.Length * k)}{Txt.Bzl()}"
                                            + $"{FormatNumber2(CableLayout.DistAt(pl, new Point2d(p1.X, p1.Y)) * k)}{Txt.td()}"
                                            + $"{FormatNumber2(CableLayout.DistAt(pl, new Point2d(p2.X, p2.Y)) * k)}{Txt.BzM()}"
                                            + $"{CableLayout.TerminalText(tr, line.EndId, line.EndText)}{Txt.Bzm()}"
                                            + $"{CableLayout.TerminalText(tr, line.StartId, line.StartText)}");
                                    }
                            }
                        }
                    }
                }
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                foreach (ObjectId oid in ms)
                {
                    // Comparing the DXF class name first avoids opening every model-space object.
                    if (oid.ObjectClass.DxfName != Txt.fn()) continue;
                    if (!(tr.GetObject(oid, OpenMode.ForRead) is BlockReference br)) continue;
                    var d = NzStore.Read(tr, br);
                    // Only block references whose stored data holds one specific marker value are
                    // treated as sections.
                    if (d == null || d.GetValueOrDefault(Txt.Nw()) != Txt.aPH()) continue;
                    string title = d.GetValueOrDefault(Txt.Ev()) ?? Txt.GetString30();
                    if (!new[] { Txt.ayj(), Txt.Bzc(), Txt.BzN(), Txt.Bzn() }.Any(x => title.Contains(x))) continue;
                    // Appends the block's rotated bounds to the side file, tagged by whether the
                    // title contains one particular string.
                    string ang = GetRotatedBoundsText(tr, new[] { oid }, br.Rotation);
                    if (ang != null) File.AppendAllText(Path.Combine(Environment.GetEnvironmentVariable(Txt.UE()) ?? Path.GetTempPath(),
                        Txt.BzO()), ang + Txt.Bzo() + (title.Contains(Txt.Bzc()) ? Txt.Bzp() : Txt.BzP()) + Txt.GetString63());
                    // Rotation is converted from radians to degrees, for example π/2 becomes 90.
                    // The line name comes from the handle stored on the block.
                    log.AppendLine($"{Txt.BzQ()}{title}{Txt.Bzq()}{App.Num(br.Rotation * 180.0 / Math.PI, Txt.eX())}{Txt.BzR()}{plan.Line(CableLayout.HandleToId(db, d.GetValueOrDefault(Txt.aHz())))?.Name}"
                        + $"{Txt.BeY()}{d.GetValueOrDefault(Txt.ahA())}{Txt.BWH()}{d.GetValueOrDefault(Txt.Bzr())}{Txt.BzS()}{(d.GetValueOrDefault(Txt.EG()) != Txt.GetString342() ? Txt.FA() : Txt.FB())}");
                    foreach (ObjectId oth in (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead))
                    {
                        if (!(tr.GetObject(oth, OpenMode.ForRead) is MText mt)) continue;
                        // Only MText whose raw contents exceed 200 characters is reported.
                        if (mt.Contents.Length <= 200) continue;
                        var ts = (TextStyleTableRecord)tr.GetObject(mt.TextStyleId, OpenMode.ForRead);
                        // Collects distinct characters from the private-use range E890 to E89F as
                        // four-digit hex, so U+E891 is logged as "E891".
                        var chars = mt.Text.Where(c => 0xE890 <= c && c <= 0xE89F).Distinct().Select(c => ((int)c).ToString("X4", CultureInfo.InvariantCulture)).ToList();
                        var naw = mt.Text.Where(c => char.IsControl(c)).Distinct().Select(c => ((int)c).ToString("X4", CultureInfo.InvariantCulture)).ToList();
                        log.AppendLine($"{Txt.Bzs()}{ts.Name}{Txt.BzT()}{ts.FileName}{Txt.aTM()}{ts.Font.TypeFace}{Txt.Bzt()}{App.Num(mt.TextHeight, Txt.eY())}{Txt.BzU()}{App.Num(mt.LineSpaceDistance, Txt.eY())}"
                            + $"{Txt.Text710()}{mt.LineSpacingStyle}{Txt.Bzu()}{App.Num(mt.LineSpacingFactor, Txt.eW())}{Txt.BzV()}{App.Num(mt.Width, Txt.eX())}{Txt.Bzv()}{mt.Text.Length}");
                        log.AppendLine($"{Txt.BzW()}{string.Join(Txt.GetString223(), naw)}{Txt.Bzw()}{(chars.Count == 0 ? Txt.FB() : string.Join(Txt.GetString223(), chars))}");
                        log.AppendLine(Txt.BzX() + mt.Text.Replace(Txt.GetString159(), Txt.GetString53()).Replace(Txt.GetString63(), Txt.Bzx()));
                        // Extent or transform failures are swallowed so that one bad text does not
                        // stop the report.
                        try
                        {
                            var tx = mt.GeometricExtents;
                            // Corners are mapped from the block definition to world space, then
                            // rotated back by the block's rotation about the origin. This makes
                            // the box axis-aligned, so plain min and max work.
                            var trm = br.BlockTransform; var rot = Matrix3d.Rotation(-br.Rotation, Vector3d.ZAxis, Point3d.Origin);
                            var rotFwd = Matrix3d.Rotation(br.Rotation, Vector3d.ZAxis, Point3d.Origin);
                            var pts = new[] { tx.MinPoint, tx.MaxPoint, new Point3d(tx.MinPoint.X, tx.MaxPoint.Y, 0), new Point3d(tx.MaxPoint.X, tx.MinPoint.Y, 0) }.Select(p => p.TransformBy(trm).TransformBy(rot)).ToList();
                            double x0 = pts.Min(p => p.X), x1 = pts.Max(p => p.X), y0 = pts.Min(p => p.Y), y1 = pts.Max(p => p.Y);
                            double half = (x1 - x0) / 2;
                            // Splits the box into left and right halves, for example x0 = 0 and x1
                            // = 10 give [0, 5] and [5, 10]. Each half's two opposite corners are
                            // rotated forward again before they are written.
                            foreach (var (a0, a1, label) in new[] { (x0, x0 + half, Txt.BzY()), (x0 + half, x1, Txt.Bzy()) })
                            {
                                var a = new Point3d(a0, y0, 0).TransformBy(rotFwd); var b = new Point3d(a1, y1, 0).TransformBy(rotFwd);
                                string f = Path.Combine(Environment.GetEnvironmentVariable(Txt.UE()) ?? Path.GetTempPath(), Txt.BzO());
                                File.AppendAllText(f, $"{Txt.BzZ()}{a.X.ToString(Txt.eY())}{Txt.GetString149()}{a.Y.ToString(Txt.eY())}{Txt.GetString150()}{b.X.ToString(Txt.eY())}{Txt.GetString149()}{b.Y.ToString(Txt.eY())}"
                                    + $"{Txt.Bzz()}{(title.Contains(Txt.Bzc()) ? Txt.Bzp() : Txt.BzP())}{Txt.fh()}{label}{Txt.GetString63()}");
                            }
                        }
                        catch { }
                    }
                    // Needs a resolvable polyline handle and a station that parses with invariant
                    // culture; otherwise the section analysis is skipped.
                    var of = CableLayout.HandleToId(db, d.GetValueOrDefault(Txt.aHz()));
                    if (!of.IsNull && tr.GetObject(of, OpenMode.ForRead) is Polyline br2
                        && double.TryParse(d.GetValueOrDefault(Txt.ahA()), NumberStyles.Float, CultureInfo.InvariantCulture, out double sc))
                    {
                        var seg = KlSection.SegmentAt(plan, of, sc, out var settings, out _);
                        if (seg == null) { log.AppendLine(Txt.bAA()); } else
                        {
                            // Uses the stored pick coordinates when both parse. Otherwise it
                            // converts the station from metres to units and clamps it to the line
                            // length: station 12 with k = 0.001 asks for 12000 units, capped at
                            // the line's length.
                            var pick = double.TryParse(d.GetValueOrDefault(Txt.apu()), NumberStyles.Float, CultureInfo.InvariantCulture, out double px)
                                && double.TryParse(d.GetValueOrDefault(Txt.apV()), NumberStyles.Float, CultureInfo.InvariantCulture, out double py)
                                ? new Point3d(px, py, br2.Elevation) : br2.GetPointAtDist(Math.Min(br2.Length, sc / k));
                            var sec = KlSection.Build(tr, plan, seg, settings, pick, pj, default(ObjectId));
                            var pair = KlSection.PairAt(tr, plan, of, pick, seg, pj, 3.0, out string pairWhy);
                            // Siblings and neighbours receive sec.Warnings, the same list that is
                            // printed after the span loop.
                            var siblings = KlSection.LayoutSiblings(tr, plan, of, pick, seg, pj, sec.Warnings);
                            var neighbours = KlSection.NeighboursAt(tr, plan, of, pick, seg, pj, 3.0, pair, sec.Warnings);
                            log.AppendLine($"{Txt.bAa()}{seg.Section}{Txt.Bze()}{seg.Slot}{Txt.Text775()}{seg.Slots}{Txt.GetString223()}{sec.WidthMm}{Txt.GetString343()}{sec.DepthMm}{Txt.bAB()}{App.Num(sec.WallOffsetMm(sec.DepthMm), Txt.GetString342())}"
                                + $"{Txt.bAb()}{sec.Cables.Count}{Txt.bAC()}{(pair != null ? pair.Caption : Txt.FB() + (pairWhy.Length > 0 ? Txt.Text710() + pairWhy + Txt.dd() : Txt.GetString30()))}");
                            double wall = sec.WallOffsetMm(sec.DepthMm);
                            // Occupied spans in millimetres start with the main section widened by
                            // its wall offset on both sides.
                            var spans = new List<(double a, double b)> { (-wall, sec.WidthMm + wall) };
                            // Candidates are checked in axis order. Each one's extent is [axis −
                            // wall, axis + width + wall], and it is tested against the first
                            // occupied span it overlaps.
                            foreach (var p in (pair != null ? new[] { pair } : Array.Empty<KlSection.Pair>()).Concat(siblings).Concat(neighbours).OrderBy(x => x.AxisMm))
                            {
                                double axis = KlSection.PairOffsetMm(sec, p);
                                double pwall = p.Sec.WallOffsetMm(p.Sec.DepthMm);
                                double l = axis - pwall, r = axis + p.Sec.WidthMm + pwall;
                                var over = spans.FirstOrDefault(x => x.a < r && l < x.b);
                                // With no overlap, FirstOrDefault returns (0, 0), whose b is not
                                // greater than a, so it counts as not clipped. For span (−100,
                                // 1100) and candidate (1000, 2200) the overlap is min(2200, 1100)
                                // − max(1000, −100) = 100.
                                bool clipped = over.b > over.a;
                                log.AppendLine($"{Txt.mu()}{(p.Layout ? Txt.bAd() : p.Neighbour ? Txt.bAD() : Txt.bAc())}{Txt.mV()}{p.Caption}{Txt.Fc()}{p.Sec.WidthMm}{Txt.GetString343()}{p.Sec.DepthMm}"
                                    + $"{Txt.bAE()}{App.Num(pwall, Txt.GetString342())}{Txt.bAe()}{App.Num(p.AxisMm, Txt.GetString342())}{Txt.bAF()}{(p.Left ? Txt.BdZ() : Txt.Bdy())}{Txt.sf()}"
                                    + $"{(clipped ? Txt.bAG() + App.Num(Math.Min(r, over.b) - Math.Max(l, over.a), Txt.GetString342()) + Txt.bAg() : Txt.bAf())}");
                                // Only unclipped candidates are added, so later ones are tested
                                // against the main section and earlier unclipped spans.
                                if (!clipped) spans.Add((l, r));
                            }
                            if (sec.Warnings.Count > 0) log.AppendLine(Txt.bAH() + string.Join(Txt.Nm(), sec.Warnings));
                        }
                    }
                }
                // Aborting rolls back any changes the layout or section builders made, so the
                // command only reports.
                tr.Abort();
                log.AppendLine(Txt.Ur());
            }
        }
        catch (Exception ex) { log.AppendLine(Txt.US() + ex); }
        // Written outside the try so a partial log survives an exception; UTF8Encoding(true)
        // prefixes a byte-order mark.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(Txt.UE()) ?? Path.GetTempPath(), Txt.bAh()), log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(Txt.bAI());
    }
}
