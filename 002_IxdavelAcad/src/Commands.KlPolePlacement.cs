/*
 * Places and binds KL cable lines between a TP and a pole on a route, and reports what was done as
 * a "; "-joined Russian message. PlaceRoute drives the interactive command: it may insert a feed
 * at a middle pole, lists the route's circuits, collects turn points for every circuit after the
 * first, then runs BuildPlacementReport in one transaction and syncs topology and layers
 * afterwards. BuildPlacementReport adds the pole when missing, then either draws each line with
 * DrawLineRouteCore or re-binds an existing one through BindLineToPole, which uses
 * ValidateLineName to reject a conflicting bound line. PlanJointing separately copies a lead
 * line's geometry onto its sibling lines and describes their joint laying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Places one KL per circuit of the route and binds it to the pole, placing the pole first when
    /// the target has none. <paramref name="existing"/> (parallel to lines; ObjectId.Null for none) re-binds
    /// that existing line to the pole instead of drawing a new one. <paramref name="feeders"/>
    /// (parallel to lines, may be null) carries each circuit's previous feeder.</summary>
    internal static string BuildPlacementReport(Database db, Transaction tr, ProjectSettings s, TpRecord tp, Commands.PoleTarget target,
        List<List<Point3d>> namePoints, List<(string Name, int Circuit)> lines, IReadOnlyList<ObjectId>? existing = null, IReadOnlyList<FeederData?>? feeders = null)
    {
        // Line entries are inserted at index i rather than appended, so they come first in circuit
        // order, ahead of any pole note. Example: after a pole is placed, parts is [pole]; i=0
        // gives [line0, pole]; i=1 gives [line0, line1, pole].
        var parts = new List<string>();
        var route = (Polyline)tr.GetObject(target.RouteId, OpenMode.ForRead);
        var ri = Drawing.ReadRoute(tr, target.RouteId, s);
        ObjectId poleId;
        if (target.Pole != null) poleId = target.Pole.Id;
        else
        {
            var (pcode, pmark) = Drawing.SupportClass(ri);
            var si = App.Reference.FindSupport("KL", pcode, pmark)
                     ?? throw new InvalidOperationException($"код опоры {pcode} отсутствует в справочнике");
            // Takes the route vertex next to whichever end lies nearer target.At. If target.At is
            // near vertex 0, vertex 1 is used. The pole angle is the direction from target.At
            // toward that vertex, which needs at least two route vertices.
            var outward = route.GetPoint3dAt(0).DistanceTo(target.At) < route.GetPoint3dAt(route.NumberOfVertices - 1).DistanceTo(target.At)
                ? route.GetPoint3dAt(1) : route.GetPoint3dAt(route.NumberOfVertices - 2);
            poleId = AddPole(db, tr, s, si.Mark, target.At, target.RouteId, Math.Atan2(outward.Y - target.At.Y, outward.X - target.At.X));
            parts.Add($"установлена опора {si.Mark}");
        }
        // The pole is assumed readable here, whether it already existed or was just added.
        var pole = Drawing.ReadPole(tr, poleId)!;
        // The block that owns the route is opened for write and handed to DrawLineRouteCore for
        // each new line.
        var meta = (BlockTableRecord)tr.GetObject(route.OwnerId, OpenMode.ForWrite);
        // Runs only as far as the shorter of the two lists; extra entries in either are ignored.
        for (var i = 0; i < lines.Count && i < namePoints.Count; i++)
        {
            // feeders may be null or shorter than lines; missing entries mean no previous feeder.
            var fd = feeders != null && i < feeders.Count ? feeders[i] : null;
            // A non-null existing id makes that line be re-bound, and namePoints[i] is then not
            // used.
            if (existing != null && i < existing.Count && !existing[i].IsNull)
            {
                var rebound = BindLineToPole(db, tr, s, tp, existing[i], pole, lines[i].Name, lines[i].Circuit, fd);
                parts.Insert(i, $"линия {rebound.Name} у {tp.Name} заменена фидерной линией {pole.Number}:{rebound.CableText(CableLayout.Reference)}");
                continue;
            }
            var pts = namePoints[i].ToList();
            // The last collected point is replaced with the pole's position so the new line ends
            // on the pole itself.
            pts[^1] = pole.Position;
            // Circuits are 1-based, so index i is circuit i+1. A circuit's own section is used
            // when positive; otherwise the route's section applies, e.g. circuit 2 with section 0
            // falls back to ri.Section.
            var circuit = ri.Circuits.FirstOrDefault(c => c.Number == i + 1)?.Section;
            var section = circuit is > 0 ? circuit.Value : ri.Section;
            // A cable spec is passed only when a positive section is known; otherwise null.
            DrawLineRouteCore(db, tr, tp, meta, pts, s, lines[i].Name, fd, out var line, lines[i].Circuit,
                section > 0 ? ExitCableSpec(s, section, null) : ((string, int, int)?)null);
            // The length figure is BuildInstallationRows(pts) scaled by MetersPerUnit, or by 1.0
            // when unset, and printed with no decimals.
            parts.Insert(i, $"линия {lines[i].Name} у {tp.Name} (цепь {pole.Number}, {(ri.LineNames.Length > 0 ? ri.LineNames : lines[i].Name)}) {line.CableText(CableLayout.Reference)}, дл.~{App.Num(BuildInstallationRows(pts) * (s.MetersPerUnit ?? 1.0), "f0")}м");
        }

        // A pole whose reference type is not KL is switched to the KL support with the same
        // circuit count and post code, unless its mark is locked or no such KL support exists.
        if (App.Reference.Supports.TryGetValue(pole.Mark, out var ps) && ps.TypeCode != "KL")
        {
            if (pole.MarkLocked)
                parts.Add($"опора {pole.Number} промежуточная с маркой {pole.Mark} (опора окончания линии?) — марка зафиксирована, колонка подъема не изменена");
            else if (App.Reference.FindSupport("KL", ps.Circuits, ps.PostCode) is { } kl)
            {
                parts.Add($"опора {pole.Number} промежуточная ({pole.Mark}) → {kl.Mark} (на промежуточной опоре колонка подъема брускового ригеля)");
                pole.Mark = kl.Mark;
                Drawing.UpdatePole(db, tr, pole, s);
            }
        }
        // The pole is re-read so the rise uses the mark written above, falling back to the
        // in-memory mark.
        if (CableLayout.PoleRise(Drawing.ReadPole(tr, pole.Id)?.Mark ?? pole.Mark) is (var riseMm, var riseCount, _))
            parts.Add($"колонка подъема линий {App.Num(riseMm, "f0")} мм на {riseCount} опорах");
        // Struts at the route ends are recomputed only after all lines are bound.
        Drawing.SeriesStrutsAtEnds(db, tr, target.RouteId, s);
        parts.Add("марка и серия опор уточнены по реальным проводам");
        return string.Join("; ", parts);
    }

    /// <summary>Lays the lines running between the TP and the pole along the lead line: every other line
    /// takes the lead's geometry, then the joint laying is described.</summary>
    internal static string PlanJointing(Database db, ProjectSettings s, ObjectId tpId, ObjectId poleId)
    {
        List<KlLineRecord> laneAways;
        KlLineRecord lead;
        TrenchRecord? leadTrench;
        double length, distance;
        int? rise;
        string clear;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Only lines running from this TP to this pole count, in natural name order.
            var lines = CableLayout.AllLines(db, tr).Where(l => l.StartId == tpId && l.EndId == poleId).OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
            // With fewer than two lines there is nothing to joint, and the transaction is disposed
            // without commit.
            if (lines.Count < 2) return "";
            var trenches = CableLayout.AllTrenches(db, tr, s);
            // The lead is the line named like its own feeder, or else the first in natural order.
            lead = lines.FirstOrDefault(l => l.Name == l.Feeder.Name) ?? lines[0];
            var leadId = lead.Id;
            leadTrench = trenches.FirstOrDefault(t => t.Members.Contains(leadId));
            var lpl = (Polyline)tr.GetObject(lead.Id, OpenMode.ForRead);
            laneAways = lines.Where(l => l.Id != leadId).ToList();
            foreach (var laneAway in laneAways)
            {
                var lpl2 = (Polyline)tr.GetObject(laneAway.Id, OpenMode.ForWrite);
                // True when this line's first point is nearer the lead's last point, so the lead's
                // vertices must be reversed to match its direction.
                var farEnd = lpl2.GetPoint3dAt(0).DistanceTo(lpl.GetPoint3dAt(0)) > lpl2.GetPoint3dAt(0).DistanceTo(lpl.GetPoint3dAt(lpl.NumberOfVertices - 1));
                var lane = Enumerable.Range(0, lpl.NumberOfVertices).Select(i => (lpl.GetPoint2dAt(i), lpl.GetBulgeAt(i))).ToList();
                if (farEnd)
                {
                    lane.Reverse();
                    // On reversal, each segment takes the negated bulge of the vertex that
                    // followed it in the reversed list, and the last vertex gets 0. Example: A,B,C
                    // with bulges bA,bB,0 become C,B,A with bulges -bB,-bA,0.
                    lane = lane.Select((vb, j) => (vb.Item1, j + 1 < lane.Count ? -lane[j + 1].Item2 : 0.0)).ToList();
                }
                // The width is captured before rebuilding the vertices and reassigned afterwards.
                var width = lpl2.ConstantWidth;
                var old = lpl2.NumberOfVertices;
                // New vertices are appended before the old ones are removed from the front, so the
                // polyline is never left empty.
                foreach (var vb in lane) lpl2.AddVertexAt(lpl2.NumberOfVertices, vb.Item1, vb.Item2, 0, 0);
                for (var i = 0; i < old; i++) lpl2.RemoveVertexAt(0);
                lpl2.ConstantWidth = width;
            }
            length = lpl.Length;
            distance = length * (s.MetersPerUnit ?? 1.0);
            var all = new List<KlLineRecord> { lead };
            all.AddRange(laneAways);
            var lay = BuildJointLayingInfo(CableLayout.Plan(db, tr, s), all, leadTrench, distance, "", s, null, "");
            // A rise value is passed on only when the lead lies in no trench.
            rise = leadTrench == null ? lay.ClearMm : null;
            // The clearance text uses the clearance source when it is non-empty, otherwise the
            // hint.
            clear = $"{lay.ClearMm}мм{(lay.ClearSource.Length > 0 ? lay.ClearSource : lay.ClearHint)}";
            tr.Commit();
        }
        if (laneAways.Count == 0) return "";
        var labels = new List<KlLineRecord> { lead };
        labels.AddRange(laneAways);
        // Called after the transaction is committed, with the lead first in the label list.
        var layout = DescribeLayout(db, s, labels, lead, 0, length, distance, true, leadTrench, out _, 5, null, rise, false, false);
        return $"{string.Join(" + ", labels.Select(l => l.Name))}; просвет {clear}; " + layout;
    }

    /// <summary>Returns the name of the line already bound at the end pole that stands in the way of the
    /// new name and circuit, or null when there is none.</summary>
    internal static string? ValidateLineName(Transaction tr, KlLineRecord line, string name, int circuit)
    {
        // Returns null when the end is not a pole on a route, or when the line has the same
        // circuit and either no name or the requested name. Otherwise it returns the blocking
        // name, e.g. a line "L1" on circuit 1 blocks ("L2", 1). An unnamed line is reported by its
        // circuit.
        var pole = CableLayout.PoleEnd(tr, line.EndId);
        return pole == null || pole.RouteId.IsNull || line.VliCircuit == circuit && (line.Name.Length <= 0 || line.Name == name)
            ? null : line.Name.Length > 0 ? line.Name : "без номера -> " + line.VliCircuit;
    }

    /// <summary>The lines that start at the TP, in document order.</summary>
    internal static List<KlLineRecord> GetTpLines(Database db, Transaction tr, ObjectId tpId) => CableLayout.AllLines(db, tr).Where(l => l.StartId == tpId).ToList();

    /// <summary>Re-binds one line to the TP and the pole (name/circuit refreshed), moving its far end to the pole.</summary>
    private static KlLineRecord BindLineToPole(Database db, Transaction tr, ProjectSettings s, TpRecord tp, ObjectId lineId, PoleRecord pole, string name, int circuit, FeederData? feeder)
    {
        // This check and the next two reject an unreadable line, a line already counted as a pole
        // line, and a name or circuit conflict, all before any geometry changes.
        var line = CableLayout.ReadLine(tr, lineId) ?? throw new InvalidOperationException("невозможно прочитать существующую линию");
        if (PoleLayout.IsLine(line)) throw new InvalidOperationException($"линия {line.Name} уже отсоединена от опоры и не принимает линию-приращение");
        if (ValidateLineName(tr, line, name, circuit) is { } existingName)
            throw new InvalidOperationException($"на опоре уже была короткая линия \"{existingName}\" — невозможно добавить к \"{existingName}\" линию {name} непосредственно к {tp.Name}");
        var pl = (Polyline)tr.GetObject(lineId, OpenMode.ForWrite);
        if (pl.NumberOfVertices < 2) throw new InvalidOperationException($"линия {line.Name} имеет меньше двух точек");
        var tpPt = new Point2d(tp.Position.X, tp.Position.Y);
        // If vertex 0 is at least as close to the TP as the last vertex, the last vertex is moved
        // to the pole; otherwise vertex 0 is.
        var tpEnd = pl.GetPoint2dAt(0).GetDistanceTo(tpPt) <= pl.GetPoint2dAt(pl.NumberOfVertices - 1).GetDistanceTo(tpPt);
        pl.SetPointAt(tpEnd ? pl.NumberOfVertices - 1 : 0, new Point2d(pole.Position.X, pole.Position.Y));
        // Binding refreshes the line's end ids, so the TP start is checked only afterwards.
        CableLayout.BindEnds(db, tr, pl, line, s, false);
        if (line.StartId != tp.Id) throw new InvalidOperationException($"линия {line.Name} — стартовая точка не {tp.Name}");
        line.Name = name;
        line.VliCircuit = circuit;
        // A previous feeder is copied only onto a line with no apparatus type and no nominal
        // current, and the clone's name is cleared.
        if (feeder != null && line.Feeder.ApparatusType.Length == 0 && !line.Feeder.NominalA.HasValue)
        {
            var f = feeder.Clone();
            f.Name = "";
            line.Feeder = f;
        }
        CableLayout.WriteLine(tr, line);
        return line;
    }

    /// <summary>The ETran route segment: draws one KL line per circuit from the TP to the target pole
    /// and binds them there.</summary>
    private void PlaceRoute(Document doc, ProjectSettings s, TpRecord tp, Commands.PoleTarget target, List<Point3d> points)
    {
        var db = doc.Database; var ed = doc.Editor;
        // A tap point that falls on an outline aborts the command with a report before anything is
        // drawn.
        if (target.Obstacle.Length > 0) { Report("Сегмент ЭТРАН: точка отвода у " + target.Caption + " попадает на её контур — " + target.Obstacle); return; }
        List<(string Name, int Circuit)> lines;
        if (target.Middle && target.Pole != null)
        {
            // The console always takes option 1.
            var choice = App.IsConsole ? 1 : ChooseOption($"ЭТРАН от {tp.Name}", $"Середина линии у {target.Pole.Number}", "Дальше:",
                new() { ($"провести {target.Pole.Number}  В", 1), ($"начать {target.Pole.Number}  В", 2) }, null);
            if (choice == null) return;
            if (choice == 1)
            {
                using var tr0 = db.TransactionManager.StartTransaction();
                // Inserts a feed at the middle pole, then retargets to the pole with the returned
                // id at its own position, keeping the route. This is committed on its own.
                Slack.InsertFeed(db, tr0, target.Pole, 2.0, s, out var id0, true);
                target = new Commands.PoleTarget { Pole = Drawing.ReadPole(tr0, id0)!, RouteId = target.RouteId, At = Drawing.ReadPole(tr0, id0)!.Position };
                tr0.Commit();
            }
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Circuits are listed in a separate short transaction.
            lines = ListRouteCircuits(db, tr, s, tp, target.RouteId);
            tr.Commit();
        }
        // The first circuit uses the points passed in; each further circuit is asked for its own
        // turn points.
        var manyPoints = new List<List<Point3d>> { points };
        for (var i = 1; i < lines.Count; i++)
        {
            var pts = CollectRoutePoints(ed, s, tp.Position,
                $"ЭТРАН: точка поворота линии {lines[i].Name} от {tp.Name} к {target.Caption} или Enter",
                null, $"ЭТРАН: точка поворота линии {lines[i].Name} к {target.Caption} — ",
                "ЭТРАН: не со слоя ЛИНИИ, точка поворота линии " + lines[i].Name, 6, null, null);
            // Cancelling here abandons the command; any feed inserted above stays committed.
            if (pts == null) return;
            // Each path ends at the target, and that end is later replaced with the pole's
            // position.
            pts.Add(target.At);
            manyPoints.Add(pts);
        }
        string? fact;
        try
        {
            using var tr = db.TransactionManager.StartTransaction();
            fact = BuildPlacementReport(db, tr, s, tp, target, manyPoints, lines, null, null);
            tr.Commit();
        }
        catch (InvalidOperationException ex) { Report(ex.Message); return; }
        // Topology and layers are synced only after the placement transaction has committed.
        Topology.SyncAll(db, s, Confirm, Report, App.Message);
        SyncDrawingLayers(db, s);
        Report(fact + "; выкинуть угол до нормального состояния");
    }
}
