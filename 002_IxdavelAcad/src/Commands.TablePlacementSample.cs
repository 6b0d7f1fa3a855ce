/*
 * Measures and checks sample table layouts in the drawing. WriteReport calls a placement delegate,
 * such as BuildSampleTables, inside a transaction. BuildEntityRecord turns each returned entity
 * into a record of description and extents. WriteReport then appends a Russian-language summary to
 * the shared log and increments BadCount for each problem found. Outside report mode it first
 * places a reference copy 200000 units to the right with DrawingMath.Override set to 0.0, then
 * places the real copy and stores its handles in a text file; report mode only reloads those
 * handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public partial class Commands
    {
        private sealed partial class Dz
        {
            /// <summary>
            /// Returns extents relative to basePoint, measured after rotating the geometry by
            /// −angle, so a group drawn at angle comes out axis-aligned. Outside report mode a
            /// table is opened for write and its block is recomputed first, so the measurement
            /// reflects the current cell contents.
            /// </summary>
            internal (string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) BuildEntityRecord(Transaction tr, ObjectId id, Point3d basePoint, double angle)
            {
                var pivot = basePoint;
                var ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                var pts = new List<Point3d>();
                if (ent is Table tbl && !report)
                {
                    tbl.UpgradeOpen();
                    tbl.RecomputeTableBlock(true);
                }

                // Rotating back by −angle about the pivot lines the geometry up with the axes, so the
                // axis-aligned extents are measured in the group's own frame.
                var back = Matrix3d.Rotation(-angle, Vector3d.ZAxis, pivot);

                // Adds both extent corners of a back-rotated temporary copy. An entity that throws
                // while being copied or measured is skipped silently and contributes nothing.
                void CollectExtents(Entity e)
                {
                    try
                    {
                        using (var copy = e.GetTransformedCopy(back))
                        {
                            var ex = copy.GeometricExtents;
                            pts.Add(ex.MinPoint);
                            pts.Add(ex.MaxPoint);
                        }
                    }
                    catch
                    {
                    }
                }

                var parts = new DBObjectCollection();
                // Tables and block references are exploded so each piece is measured separately in
                // the rotated frame; if exploding fails the list stays empty.
                if (ent is Table || ent is BlockReference)
                {
                    // Раскладываем таблицу/блок на графику, чтобы измерить её по углу
                    try
                    {
                        ent.Explode(parts);
                    }
                    catch
                    {
                    }
                }

                foreach (DBObject part in parts)
                {
                    if (part is Entity e)
                    {
                        CollectExtents(e);
                    }

                    // Exploded pieces are not in the database, so each one is disposed here
                    // whether or not it was an entity.
                    part.Dispose();
                }

                // Falls back to the entity itself when it was not exploded or none of its pieces
                // yielded extents.
                if (pts.Count == 0)
                {
                    CollectExtents(ent);
                }

                // With no measurable geometry at all, the record becomes a zero-size box at the
                // pivot, so all four extents are 0.
                if (pts.Count == 0)
                {
                    pts.Add(pivot);
                }

                // Shifts every point so the pivot becomes the origin; for example, a corner at
                // (1500, 200) with the pivot at (1000, 0) becomes (500, 200).
                var pp = pts.Select(p => new Point2d(p.X - pivot.X, p.Y - pivot.Y)).ToList();
                var tb = ent as Table;
                var mt = ent as MText;
                // For a table the description holds its size and direction angle in degrees; a
                // 12-row, 3-column table with Direction (0,1,0) gives "табл 12x3, 90°".
                // IsNotAngleLabel later searches this text for the expected angle.
                var desc = tb != null
                    ? $"табл {tb.Rows.Count}x{tb.Columns.Count}, {Math.Atan2(tb.Direction.Y, tb.Direction.X) * 180 / Math.PI:0.#}°"
                    : mt != null ? $"мтекст {(global::AcadTools.DrawingMath.GetTextAngle(mt) * 180 / Math.PI):0.#}°" : ent.GetType().Name;
                return (desc, pp.Min(p => p.X), pp.Min(p => p.Y), pp.Max(p => p.X), pp.Max(p => p.Y), ent is Table);
            }

            /// <summary>
            /// place receives a transaction and an insertion point and returns the entities it
            /// created; outside report mode it is called twice, so it must be able to place a fresh
            /// set each time. checkOverlap enables the pairwise clash test, and schemeMode lists
            /// every record instead of only tables.
            /// </summary>
            internal void WriteReport(string title, Point3d basePoint, global::System.Func<Transaction, Point3d, IEnumerable<ObjectId>> place, bool checkOverlap, bool schemeMode)
            {
                var scheme = schemeMode;
                // The handle file is keyed by basePoint.Y in thousands, truncated: Y = 25400 gives
                // o25.txt, so samples whose Y values fall in the same thousand share a file.
                var path = Path.Combine(dir, $"o{(int)(basePoint.Y / 1000)}.txt");
                var before = new List<(string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable)>();
                var after = new List<(string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable)>();
                if (!report)
                {
                    // The reference copy is measured at angle 0 about its own insertion point, so
                    // its relative extents can be compared directly with the main records.
                    var qz = basePoint + new Vector3d(200000, 0, 0);
                    global::AcadTools.DrawingMath.Override = 0.0;
                    try
                    {
                        using (var qT = this.Database.TransactionManager.StartTransaction())
                        {
                            foreach (var qb in place(qT, qz).Where(q => !q.IsErased).ToList())
                            {
                                after.Add(this.BuildEntityRecord(qT, qb, qz, 0));
                            }

                            qT.Commit();
                        }
                    }
                    finally
                    {
                        // Resetting Override in finally keeps a failed reference placement from
                        // leaving it at 0.0 for the main placement.
                        global::AcadTools.DrawingMath.Override = null;
                    }
                }

                using (var tr = this.Database.TransactionManager.StartTransaction())
                {
                    var ids = new List<ObjectId>();
                    if (report)
                    {
                        // Report mode re-measures the entities saved by an earlier run, and a
                        // missing file yields no ids. Each line is parsed as a hexadecimal handle;
                        // handles that no longer resolve, or that point to erased objects, are
                        // dropped.
                        foreach (var ln in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
                        {
                            if (this.Database.TryGetObjectId(new Handle(Convert.ToInt64(ln, 16)), out var o) && !o.IsErased)
                            {
                                ids.Add(o);
                            }
                        }
                    }
                    else
                    {
                        ids = place(tr, basePoint).Where(i => !i.IsErased).ToList();
                        // Handles are written with Handle.ToString(), the hexadecimal form that
                        // report mode reads back.
                        File.WriteAllLines(path, ids.Select(i => i.Handle.ToString()));
                    }

                    foreach (var i in ids)
                    {
                        before.Add(this.BuildEntityRecord(tr, i, basePoint, Angle2));
                    }
                    tr.Commit();
                }

                var sb = log;
                sb.AppendLine($"--- {title} (до {before.Count})");
                // An empty result ends the report here, so no bounds or comparisons are logged for
                // that group.
                if (before.Count == 0)
                {
                    log.AppendLine("    до: блок ИСЧЕЗ (сброшен пересчётом/обработкой)");
                    return;
                }

                // Item2..Item5 are MinX, MinY, MaxX and MaxY, printed divided by Factor with two
                // decimals.
                foreach (var e in before.Where(q => scheme || q.IsTable))
                {
                    sb.AppendLine($"    {e.Desc}  {e.Item2 / Factor:0.##}..{e.Item4 / Factor:0.##}  {e.Item3 / Factor:0.##}..{e.Item5 / Factor:0.##} м");
                }

                // Counts tables whose description lacks the expected angle; a single BadCount
                // increment covers all of them.
                var orphans = before.Where(q => q.IsTable).ToList().Count(this.IsNotAngleLabel);
                if (orphans > 0)
                {
                    BadCount++;
                    log.AppendLine($"    сирот-таблиц без блока (её разложила автоматика — пересчёт/обработка): {orphans}");
                }

                if (checkOverlap)
                {
                    var ds = before.Where(q => !q.IsTable).ToList();
                    var ol = 0;
                    for (var a = 0; a < ds.Count; a++)
                    {
                        for (var b2 = a + 1; b2 < ds.Count; b2++)
                        {
                            // Two non-table boxes count as overlapping only if their shared width
                            // and shared height both exceed 0.01 × Factor. With Factor 1000, boxes
                            // spanning 0..5000 and 4995..9000 share 5 units, which is below the
                            // 10-unit threshold. Each pair is tested once.
                            if (Math.Min(ds[a].MaxX, ds[b2].MaxX) - Math.Max(ds[a].MinX, ds[b2].MinX) > 0.01 * Factor
                                && Math.Min(ds[a].MaxY, ds[b2].MaxY) - Math.Max(ds[a].MinY, ds[b2].MinY) > 0.01 * Factor)
                            {
                                ol++;
                            }
                        }
                    }

                    sb.AppendLine($"    наложений перемычек: {ol}");
                    if (ol > 0)
                    {
                        BadCount++;
                        log.AppendLine("    ?? перекрытие: схему перестроить под новый угол в этой группе");
                    }
                }

                log.AppendLine("    до : " + this.FormatBounds(before) + (after.Count > 0 ? "  после: " + this.FormatBounds(after) : "  (снимка после нет)"));
                if (after.Count > 0)
                {
                    // AreClose treats the two overall bounds as matching when every edge differs
                    // by at most 0.5 × Factor.
                    var (beforeX, beforeY, beforeMx, beforeMy) = (before.Min(q => q.MinX), before.Min(q => q.MinY), before.Max(q => q.MaxX), before.Max(q => q.MaxY));
                    var (afterX, afterY, afterMx, afterMy) = (after.Min(q => q.MinX), after.Min(q => q.MinY), after.Max(q => q.MaxX), after.Max(q => q.MaxY));
                    // Non-table records are sorted by rounded top edge, then rounded left edge, so
                    // Zip can pair them in order. A record is flagged unchanged only when the
                    // overall bounds, the counts and every pair all match.
                    var sis = before.Where(q => !q.IsTable).OrderBy(a => Math.Round(a.MaxY / Factor)).ThenBy(b => Math.Round(b.MinX / Factor)).ToList();
                    var his = after.Where(q => !q.IsTable).OrderBy(a => Math.Round(a.MaxY / Factor)).ThenBy(b => Math.Round(b.MinX / Factor)).ToList();
                    if (this.AreClose(("до (диапазон ветви)", beforeX, beforeY, beforeMx, beforeMy, false), ("после(диапазон ветви)", afterX, afterY, afterMx, afterMy, false))
                        && sis.Count == his.Count && sis.Zip(his, this.IsSameRecord).All(q => q))
                    {
                        BadCount++;
                        log.AppendLine("    ‼ геометрия не изменилась (но зазор возможен только у «раскрывшихся» плит — проверь по коду °, см. 034_SortRepro.md)");
                    }
                }
            }

            internal bool IsNotAngleLabel((string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) b)
            {
                var d = b.Desc;
                // True when the description lacks the Angle2 label; for example, Angle2 = π/6
                // formats as "30°". When Angle2 is exactly 0, the description must also lack the
                // fixed marker text.
                return !d.Contains($"{this.Angle2 * 180 / Math.PI:0.#}°") && (this.Angle2 != 0 || !b.Desc.Contains(" с 0Рёв"));
            }

            /// <summary>
            /// Min and Max throw on an empty sequence; WriteReport calls this only after checking
            /// its lists are non-empty.
            /// </summary>
            internal string FormatBounds(IEnumerable<(string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable)> bs)
                => $"XY {bs.Min(q => q.MinX) / Factor:0.##}..{bs.Max(q => q.MaxX) / Factor:0.##}  {bs.Min(q => q.MinY) / Factor:0.##}..{bs.Max(q => q.MaxY) / Factor:0.##} м";

            /// <summary>
            /// Compares only the four edges, each within half a Factor unit; the description and
            /// the table flag are ignored.
            /// </summary>
            internal bool AreClose((string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) a, (string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) b)
                => Math.Abs(a.MinX - b.MinX) <= 0.5 * Factor && Math.Abs(a.MaxX - b.MaxX) <= 0.5 * Factor && Math.Abs(a.MinY - b.MinY) <= 0.5 * Factor && Math.Abs(a.MaxY - b.MaxY) <= 0.5 * Factor;

            /// <summary>
            /// Math.Round defaults to MidpointRounding.ToEven, so an exact .5 rounds to the even
            /// neighbour.
            /// </summary>
            internal double RoundedTopY((string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) b) => Math.Round(b.MaxY / Factor);

            internal double RoundedLeftX((string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) b) => Math.Round(b.MinX / Factor);

            /// <summary>
            /// Gives the same values as RoundedTopY, and the next member the same as RoundedLeftX.
            /// </summary>
            internal double RoundedTopYAlt((string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) b) => Math.Round(b.MaxY / Factor);

            internal double RoundedLeftXAlt((string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) b) => Math.Round(b.MinX / Factor);

            /// <summary>
            /// Serves as the pairing predicate for Zip in WriteReport and is equal to AreClose.
            /// </summary>
            internal bool IsSameRecord((string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) a, (string Desc, double MinX, double MinY, double MaxX, double MaxY, bool IsTable) b)
                => this.AreClose(a, b);

            // объекты пространства модели, которых не было в снимке до вставки
            internal IEnumerable<ObjectId> GetAddedEntityIds(Transaction tr, HashSet<ObjectId> before)
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(this.Database), OpenMode.ForRead);
                // ToList fixes the result, so entities added to model space later are not
                // included.
                return ms.Cast<ObjectId>().Where(id => !before.Contains(id)).ToList();
            }

            /// <summary>
            /// Builds three sample tables of 12, 20 and 8 rows and has PlaceTables lay them out at
            /// basePoint. The result is every model-space entity that was not in the snapshot taken
            /// first.
            /// </summary>
            internal IEnumerable<ObjectId> BuildSampleTables(Transaction tr, Point3d basePoint)
            {
                var before = Tables.Snapshot(this.Database, tr);
                var defs = new List<((string Layer, string Cola, DocTable Table) Def, string Cur, string Bot)>();
                foreach (var n in new[] { 12, 20, 8 })
                {
                    var dt = new DocTable
                    {
                        Title = $"ПЕРЕМ.РАМЫ ВЕРХ.КОНТ.ДОЗВУК КОЛОН{n}ВСЕГО",
                        Head = ["№", "ВЕРХНИЙ ПОРЯДОК", "НИЖНИЙ ПОРЯДОК"],
                        Widths = [30, CoaxialDupM, CoaxialDupM]
                    };
                    // Row labels run "0..1", "1..2" up to "(n−1)..n", and every row shares the
                    // same two content strings.
                    for (var j = 1; j <= n; j++)
                    {
                        dt.Rows.Add([
                            $"{j - 1}..{j}",
                            "КФ8Ч3ЛФ25+КФ4ЛФ27+100Ч2",
                            "КФ8Ч3ЛФ25+КФ4ЛФ27+47Ч2"
                        ]);
                    }

                    dt.Notes.Add("КЛАДКА ВЕРХНИХ КОНТУРОВ ДОЗВУКОВ ПО ИХ НОМЕРАМ В RФК");
                    // Each definition carries the layer name, a "табл n" label and "ВЕРХ. n", with
                    // null as its last element.
                    defs.Add((("ПЕРЕМЫЧКИ ДОЗВУКОВЫЕ", "табл " + n, dt), "ВЕРХ. " + n, null));
                }

                // Only defs is filled; the other collection arguments are passed empty and the
                // trailing arguments as null.
                Commands.PlaceTables(this.Database, tr, this.Settings, new List<((string, string, DocTable), string, string)>(), new Dictionary<string, (Point3d, List<ObjectId>)>(), defs, basePoint, null, null, null);
                return this.GetAddedEntityIds(tr, before);
            }
        }
    }
