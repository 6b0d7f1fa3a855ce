/*
 * Writes a diagnostic text dump of poles, distribution boards and nearby drawing objects, and can
 * also place lamps on selected poles. Everything is read inside one transaction: first it builds
 * presence sets (route start poles, poles carrying boards, cable endpoints), then an optional
 * board snapshot, then an optional lamp pass, then one line per pole. When a single pole is
 * targeted, it adds detailed lines about that pole's blocks, board labels and neighbours, and
 * writes a view-window file. The accumulated text goes to dump_state.json in the NZ_NETWLOG folder
 * or the temp folder, after the transaction commits.
 */
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Выгрузить состояние опор, ВРУ и связанных с ними объектов чертежа
    /// в диагностический файл.
    /// </summary>
    [CommandMethod("DUMPST")]
    public void DumpState()
    {
        var db = Doc!.Database;
        // Project settings supply ToUnits, which converts the metre-like values below into drawing
        // units, plus the pole diameter and text height.
        var settings = ProjectSettings.Load(db);
        // An unset NZ_DUMP_FILTER becomes an empty string, which later means "all poles, no
        // detail".
        string want = Environment.GetEnvironmentVariable(
            "NZ_DUMP_FILTER") ?? "";
        var sb = new StringBuilder();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Опоры, с которых начинаются трассы, и опоры с прилипшими
            // ВРУ — множества присутствия, не атрибуты опоры.
            var nodeIds = Drawing.AllRoutes(db, tr)
                .Select(id => NzStore.ReadLink(tr, (Entity)tr.GetObject(id, OpenMode.ForRead)))
                .Where(id => !id.IsNull)
                .ToHashSet();
            // Boards not attached to a pole contribute their null PoleId, which no real pole Id
            // matches.
            var onPoleVruIds = DistributionBoard.All(db, tr).Select(v => v.PoleId)
                .ToHashSet();
            // A pole counts as a cable endpoint if it is either end of any cable line.
            var cableIds = CableLayout.AllLines(db, tr)
                .SelectMany(l => new[] { l.StartId, l.EndId })
                .ToHashSet();

            if (want == StringTable.LoadString17050())
            {
                // Снимок уже существующего состояния ВРУ и щитов.
                var poleNames = Drawing.ReadPoles(db, tr, null)
                    .ToDictionary(x => x.Id, x => x.Number);
                foreach (var w in DistributionBoard.All(db, tr))
                {
                    // The pole column shows the pole number if known, "—" for no pole, or "?" plus
                    // the handle when PoleId points to something that is not in the pole list.
                    sb.AppendLine($"ВРУ {w.Id.Handle} «{w.Name}» опора="
                                  + (poleNames.TryGetValue(w.PoleId, out var pn)
                                      ? pn
                                      : w.PoleId.IsNull ? "—" : "?" + w.PoleId.Handle.ToString())
                                  + $" cx={w.Meter} c2={DistributionBoard.Branches(w).Count} bn="
                                  + string.Join(',', HouseLabels.MeterLines(new[] { w }))
                                  + $" X={w.Position.X:F2} Y={w.Position.Y:F2}");
                }
                // Boards are grouped by the pole they sit on, and unattached boards are skipped,
                // so each pole with boards yields exactly one summary line.
                foreach (var g in DistributionBoard.All(db, tr).Where(w => !w.PoleId.IsNull)
                             .GroupBy(w => w.PoleId))
                {
                    sb.AppendLine("Щ опора=" + (poleNames.TryGetValue(g.Key, out var gn) ? gn : "?")
                                  + " cc=" + string.Join(',', HouseLabels.MeterLines(g))
                                  + StringTable.Text482());
                }
                want = StringTable.Text865();
            }

            // A comma-separated list of pole numbers from a second environment variable selects
            // poles for lamp placement.
            string filter = Environment.GetEnvironmentVariable(StringTable.LoadString17056());
            if (filter != null && filter.Length > 0)
            {
                // Split does no trimming, so "12, 13" looks for " 13" and misses pole 13.
                var numbers = new HashSet<string>(filter.Split(','));
                var picks = Drawing.ReadPoles(db, tr, null)
                    .Where(x => numbers.Contains(x.Number)).ToList();
                // Lamps are applied only when something matched. The anchor point is 10 units
                // below the first picked pole; e.g. with ToUnits(10)=10 and the pole at (100,200),
                // the anchor is (100,190).
                if (picks.Count > 0)
                    ApplyLampsToPoles(db, tr, picks, true,
                        picks[0].Position + new Vector3d(0, -settings.ToUnits(10), 0), settings);
                // The list line is written even when no pole matched, giving an empty list.
                sb.AppendLine("=опоры={"
                              + string.Join(';', picks.Select(x => x.Number + ":маркировка№" + x.Mark)));
            }

            // An empty filter lists every pole; otherwise only the pole whose number equals the
            // filter exactly.
            foreach (var p in Drawing.ReadPoles(db, tr, null)
                         .Where(x => want.Length == 0 || x.Number == want))
            {
                var route = p.RouteId.IsNull
                    ? null
                    : (Polyline)tr.GetObject(p.RouteId, OpenMode.ForRead);
                // Default vertex description used when the pole has no route.
                string before = StringTable.LoadString17058();
                if (route != null)
                {
                    // опора как вершина трассы — в пределах допуска узлов сети
                    int idx = -1;
                    // Vertices are scanned in full and idx is overwritten, so the last vertex
                    // within 0.2 units of the pole wins, not the first.
                    for (int i = 0; i < route.NumberOfVertices; i++)
                        if (route.GetPoint2dAt(i).GetDistanceTo(
                                new Point2d(p.Position.X, p.Position.Y)) <= settings.ToUnits(0.2))
                            idx = i;
                    // For a 5-vertex route, a match at index 0 or 4 is reported as an edge vertex,
                    // 1–3 as internal with the turn angle, and -1 as "not a vertex".
                    before = idx >= 0
                        ? idx != 0 && idx != route.NumberOfVertices - 1
                            ? " внутренняя[" + idx + StringTable.LoadString6769()
                              + App.Num(Network.PoleTurnAngle(route, p, settings), "N0")
                              + StringTable.LoadString3504()
                            : " краевая[" + idx
                        : " вершиной нет";
                }
                // One line per pole combines stored pole flags with the three presence sets built
                // before the loop.
                sb.AppendLine("опора " + p.Number + StringTable.GetString53() + p.Mark
                              + StringTable.GetString53() + p.Id.Handle
                              + " ставлена=" + p.PlaceLocked
                              + " пометкаЗаморожена=" + p.MarkLocked
                              + " абрис=" + nodeIds.Contains(p.Id)
                              + " вру=" + onPoleVruIds.Contains(p.Id)
                              + " жителей=" + p.Consumers.Count + StringTable.Text525()
                              + " отсекаТрассыНомером=" + (p.SectionAfter?.ToString() ?? "—")
                              + " промеры=" + string.Join(';', p.Installations.Select(i => i.Key))
                              + " земля=" + p.GroundManual
                              + " перемычка=" + p.GroundCrossing + StringTable.Text525()
                              + " подкос=" + (p.StrutManual?.ToString() ?? "—")
                              + " фонарь=" + p.Lamp
                              + " запасПолетом=" + p.SlackAfter
                              + " питание=" + p.FeedPoint
                              + " кл=" + cableIds.Contains(p.Id) + StringTable.Text525()
                              + before);
                // Detailed output runs only when a filter is active, i.e. for a single pole
                // number.
                if (want.Length > 0)
                {
                    // блоки, привязанные к этой опоре
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(
                             SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        // Cheap checks on the ObjectId run before opening the object, to avoid
                        // opening every entity in model space.
                        if (id.ObjectClass.DxfName != "INSERT" || id.IsErased) continue;
                        if (!(tr.GetObject(id, OpenMode.ForRead) is BlockReference blk)) continue;
                        // Only "host" blocks whose stored link points at this pole are reported.
                        if (NzStore.Kind(tr, blk) != "host") continue;
                        if (NzStore.ReadLink(tr, blk) != p.Id) continue;
                        var ex = blk.GeometricExtents;
                        // The larger side of the block's extents, in units of ToUnits(1); e.g.
                        // extents 0.5 by 0.3 with ToUnits(1)=1 give 0.5, and the ratio to the pole
                        // diameter follows.
                        double dinm = Math.Max(ex.MaxPoint.X - ex.MinPoint.X,
                            ex.MaxPoint.Y - ex.MinPoint.Y) / settings.ToUnits(1);
                        sb.AppendLine($"  блок {((BlockTableRecord)tr.GetObject(blk.BlockTableRecord, OpenMode.ForRead)).Name} масштаб={blk.ScaleFactors.X:F4} кабельСм={dinm:F2} диаметрСтойкиСм={settings.PoleDiameterM:F2} коэффициент={dinm / settings.PoleDiameterM:F3}"
                                      + StringTable.LoadString17078());
                    }
                    // Ids of this pole's boards, used below to find labels linked to them.
                    var bset = new HashSet<ObjectId>(DistributionBoard.All(db, tr)
                        .Where(v2 => v2.PoleId == p.Id).Select(v2 => v2.Id));
                    foreach (var v in DistributionBoard.All(db, tr).Where(v3 => v3.PoleId == p.Id))
                    {
                        sb.AppendLine(StringTable.LoadString17079() + v.Id.Handle + " «" + v.Name
                                      + "» cx=" + v.Meter
                                      + " c2=" + DistributionBoard.Branches(v).Count
                                      + StringTable.Text710()
                                      + string.Join(';', DistributionBoard.Branches(v)
                                          .Select(b => b.Title + "×" + b.Section))
                                      + StringTable.LoadString17081()
                                      + string.Join(',', HouseLabels.MeterLines(new[] { v }))
                                      + $" X={v.Position.X:F2} Y={v.Position.Y:F2}");
                    }
                    sb.AppendLine(StringTable.LoadString17082()
                                  + string.Join(',', HouseLabels.MeterLines(
                                      DistributionBoard.All(db, tr).Where(v4 => v4.PoleId == p.Id)))
                                  + StringTable.Text482());
                    // метки ВРУ этой опоры
                    foreach (ObjectId id2 in (BlockTableRecord)tr.GetObject(
                             SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        string oc = id2.ObjectClass.DxfName;
                        // Both block inserts and a second entity class pass this filter; anything
                        // that is not a BlockReference is later read as DBText.
                        if (oc != "INSERT" && oc != StringTable.LoadString7313()) continue;
                        if (id2.IsErased) continue;
                        if (!(tr.GetObject(id2, OpenMode.ForRead) is Entity ent2)) continue;
                        // Only "tree"-kind entities linked to one of this pole's boards count as
                        // its board labels.
                        if (NzStore.Kind(tr, ent2) != "tree" || !bset.Contains(NzStore.ReadLink(tr, ent2)))
                            continue;
                        string line;
                        if (!(ent2 is BlockReference br))
                        {
                            line = StringTable.LoadString17083() + ((DBText)ent2).TextString;
                        }
                        else
                        {
                            // Visible, non-empty attribute values are joined top to bottom,
                            // because they are sorted by descending Y.
                            string attrs = string.Join(StringTable.LoadString2726(),
                                br.AttributeCollection.Cast<ObjectId>()
                                    .Select(a => (AttributeReference)tr.GetObject(a, OpenMode.ForRead))
                                    .Where(a => !a.Invisible && !string.IsNullOrEmpty(a.TextString))
                                    .OrderByDescending(a => a.Position.Y)
                                    .Select(a => a.TextString));
                            string flip = Labels.IsFlippedFlagSet(br)
                                ? StringTable.LoadString4229()
                                : StringTable.LoadString4228();
                            // The tip is described as below or above the insertion point, with its
                            // distance in ToUnits(1) units; "?" when no tip point is stored.
                            string tip = Labels.GetTipPoint(br) is Point3d tp
                                ? (tp.Y < br.Position.Y ? StringTable.LoadString17088() : StringTable.LoadString17087())
                                  + StringTable.LoadString17089()
                                  + App.Num(br.Position.DistanceTo(tp) / settings.ToUnits(1), "F3")
                                  + StringTable.Text1912()
                                : "?";
                            string shelf = Labels.DescribeShelfConflict(tr, br, 0.2);
                            // Collisions are counted against route segments collected from the
                            // whole drawing, using the project text height as size.
                            var crossings = Labels.CountLabelCollisions(db, tr, br,
                                settings.ToUnits(settings.TextHeightM), HouseLabels.CollectRouteSegments(db, tr));
                            line = StringTable.LoadString17084()
                                   + attrs
                                   + StringTable.LoadString17085() + flip
                                   + StringTable.LoadString17086() + tip + StringTable.Text525()
                                   + (shelf != null && shelf.Length > 0
                                       ? StringTable.LoadString7511() + shelf
                                       : StringTable.LoadString7512())
                                   + StringTable.LoadString17090() + crossings.Item1
                                   + StringTable.LoadString17091() + crossings.Item2
                                   + StringTable.LoadString17092() + CountOverlappingBlocks(db, tr, br);
                        }
                        sb.AppendLine(line);
                    }
                    // тексты и линии у самой опоры, широкие чужие блоки над ней
                    int texts = 0, curves = 0;
                    foreach (ObjectId id3 in (BlockTableRecord)tr.GetObject(
                             SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        if (id3.IsErased) continue;
                        if (!(tr.GetObject(id3, OpenMode.ForRead) is Entity ent3)) continue;
                        // Entities whose extents cannot be computed throw here and are skipped,
                        // not reported.
                        Extents3d ex;
                        try
                        {
                            ex = ent3.GeometricExtents;
                        }
                        catch
                        {
                            continue;
                        }
                        // True when the pole's position lies inside the entity's bounding box,
                        // edges included.
                        bool covers = ex.MinPoint.X <= p.Position.X && ex.MaxPoint.X >= p.Position.X &&
                                      ex.MinPoint.Y <= p.Position.Y && ex.MaxPoint.Y >= p.Position.Y;
                        // A block wider than 50 units that covers the pole is reported with its
                        // width and layer, and is left out of the text and curve counts.
                        if (ent3 is BlockReference br4 && covers &&
                            ex.MaxPoint.X - ex.MinPoint.X > settings.ToUnits(50))
                        {
                            sb.AppendLine("тРаспахнутые["
                                          + ((BlockTableRecord)tr.GetObject(br4.BlockTableRecord, OpenMode.ForRead)).Name
                                          + "] масштаб="
                                          + ((ex.MaxPoint.X - ex.MinPoint.X) / settings.ToUnits(1)).ToString(StringTable.GetString342())
                                          + " слой=" + br4.Layer);
                            continue;
                        }
                        // Only the extents' minimum corner is compared with the pole position,
                        // against the CoaxialDupM distance.
                        if (ex.MinPoint.DistanceTo(p.Position) < settings.ToUnits(CoaxialDupM))
                        {
                            if (ent3 is DBText or MText) texts++;
                            else if (ent3 is Curve) curves++;
                        }
                    }
                    sb.AppendLine(StringTable.LoadString17095() + texts
                                  + StringTable.LoadString6305() + curves);
                    // окно вида вокруг опоры
                    double half = settings.ToUnits(30);
                    string viewDir = Environment.GetEnvironmentVariable("NZ_NETWLOG");
                    // Invariant formatting keeps a dot as the decimal separator whatever the
                    // culture. The file name is fixed, so each matching pole overwrites it.
                    File.WriteAllText(
                        Path.Combine(viewDir != null && viewDir.Length > 0 ? viewDir : Path.GetTempPath(),
                            StringTable.LoadString17096()),
                        FormattableString.Invariant(FormattableStringFactory.Create(
                            StringTable.LoadString9552(),
                            p.Position.X - half, p.Position.Y - half * 0.6,
                            p.Position.X + half, p.Position.Y + half * 0.6)));
                }
            }
            // Commit keeps any lamps placed above; read-only work would be unaffected by
            // committing.
            tr.Commit();
        }
        // Uses the same folder rule as the view window file: NZ_NETWLOG if set and non-empty, else
        // the temp path.
        var path = Path.Combine(
            Environment.GetEnvironmentVariable("NZ_NETWLOG")
                is { Length: > 0 } envLog
                ? envLog
                : Path.GetTempPath(),
            "dump_state.json");
        // UTF8Encoding(true) writes a byte-order mark before the text.
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
        App.Message(StringTable.LoadString17098());
    }
}
