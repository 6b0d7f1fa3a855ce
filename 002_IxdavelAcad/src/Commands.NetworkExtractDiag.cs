/*
 * Gathers the network calculation results and the scheme drawings for the current drawing and
 * writes them out as two pipe-separated text reports. For each calculated line, nodes whose name
 * holds the filter text are listed with their matching segment, their parts and their child cable
 * ends. Then each feed check gets four scheme variants drawn, stacked downwards to the right of
 * the drawing. Entities that were not in the current space before a draw are taken as that draw's
 * output. Their extents, table boxes, marks and title box go to tables.txt.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Writes the network and scheme diagnostics to extract.txt and the placement boxes to tables.txt beside the drawing.</summary>
    internal static void WriteReport2()
    {
        var db = Doc.Database;
        var proj = ProjectSettings.Load(db);
        var sb = new System.Text.StringBuilder();
        var sbT = new System.Text.StringBuilder();
        // Text height in drawing units. gapU = CorridorGapM / kUnit turns the fixed sizes below
        // into drawing units: sizes are divided by it, and scheme extents are multiplied by it for
        // the SCHEME line.
        double kUnit = proj.ToUnits(proj.TextHeightM);
        double gapU = CorridorGapM / kUnit;
        _ = sb.AppendLine("PROJECT|" + db.Filename + "|" + proj.TextHeightM + "|" + proj.LampName + "|" + App.Num(proj.LampPowerW, "0"));
        // Any exception ends up as an error line in extract.txt, so both files are still written.
        // A throw inside the using also disposes the transaction without Commit, so it aborts and
        // the schemes drawn so far are discarded.
        try
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var all = NetCalc.CalculateAll(db, tr, proj);
                foreach (var input in NetCalc.BuildInputs(db, tr, proj))
                {
                    // Results are matched to inputs by LineName, and the first match wins. If
                    // there is no result, seg stays null and the node line ends with the
                    // "generated" marker instead of the segment fields.
                    var result = System.Linq.Enumerable.FirstOrDefault(all, r => r.LineName == input.LineName);
                    foreach (var nd in System.Linq.Enumerable.Where(input.Nodes, n => n.Name.Contains("ВЛ")))
                    {
                        var seg = result is not null ? System.Linq.Enumerable.FirstOrDefault(result.Segments, s => s.ToName == nd.Name) : null;
                        var parent = System.Linq.Enumerable.FirstOrDefault(input.Nodes, x => x.Id == nd.ParentId);
                        _ = sb.AppendLine(input.LineName + "|" + nd.Name + "|" + parent?.Name + "|"
                            + App.Num(nd.LengthM, "0.#") + "|" + nd.WireText + "|" + nd.Section + "|" + nd.Phases + "|" + nd.IsService + "|" + nd.ServiceBranch
                            + "|" + nd.Parts.Count + (seg is null ? "generated" : "|" + seg.FromName + "|" + seg.ToName + "|" + App.Num(seg.LengthM, "0.#") + "|" + seg.WireText));
                        // The wire count comes from the phases: three-phase parts are written as 4
                        // and any other value as 2, e.g. Phases 1 gives 2.
                        foreach (var sp in nd.Parts) _ = sb.AppendLine("PERESLEN|" + sp.Name + "|" + App.Num(sp.LengthM, "0.#") + "|" + (sp.Phases == 3 ? 4 : 2) + "|" + sp.Section);
                        // Child nodes are found by ParentId and written with all their parts on
                        // the same CABLEEND line.
                        foreach (var end in input.Nodes.Where(n => n.ParentId == nd.Id))
                        {
                            _ = sb.AppendLine("CABLEEND|" + end.Name + "|" + App.Num(end.LengthM, "0.#") + "|" + end.WireText + "|" + end.IsService + "|" + end.Parts.Count
                                + string.Concat(System.Linq.Enumerable.Select(end.Parts, bsp => "|" + bsp.Name + "|" + App.Num(bsp.LengthM, "0.#") + "|" + (bsp.Phases == 3 ? 4 : 2) + "|" + bsp.Section)));
                        }
                    }
                }
                // Schemes start 300 project units to the right of the larger of Extmax.X and 0, so
                // a drawing lying wholly at negative X still gets them right of the origin.
                double tableLeft = System.Math.Max(db.Extmax.X, 0) + proj.ToUnits(300);
                double tableTop = db.Extmax.Y;
                var tps = FeedChecks.All(db, tr).ToList();
                foreach (var tp in tps)
                {
                    var lines = BuildSchemeLines(db, tr, proj, tp);
                    if (lines.Count == 0) continue;
                    // ToDictionary throws on a repeated LineName, and the outer catch then records
                    // it as the error.
                    var bothById = System.Linq.Enumerable.ToDictionary(lines, l => l.Item1.LineName, l => BuildReportText(l.Item2, lines.Select(x => x.Res)));
                    // Each tuple gives the name suffix, the label written to SCHEME, the fire-only
                    // flag, whether to include existing items, and the post-only flag passed to
                    // Scheme.Draw.
                    var variants = new[] { ("_full", "схема", false, true, false), ("_fires", "схемы пожаротушения", true, true, false), ("_signal", "схемы табло пожаротушения", true, false, false), ("_fx", "схема ПЧ", true, true, true) };
                    foreach (var (suffix, blockSuffix, fireOnly, includeExisting, postOnly) in variants)
                    {
                        // Snapshot of the current space before drawing; the entities added by this
                        // draw are found by difference against it.
                        var oldIds = new System.Collections.Generic.HashSet<Autodesk.AutoCAD.DatabaseServices.ObjectId>(
                            System.Linq.Enumerable.Cast<Autodesk.AutoCAD.DatabaseServices.ObjectId>((Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(db.CurrentSpaceId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)));
                        Scheme.Draw(db, tr, proj, tp, lines, postOnly,
                            new Autodesk.AutoCAD.Geometry.Point3d(tableLeft, tableTop, 0), includeExisting, null, null, null, bothById, false, "Нsx_Scheme_" + suffix, fireOnly);
                        // Only the post-only variant reports its nodes: the count, then at most
                        // the first 30.
                        if (postOnly) _ = sb.AppendLine("FXNODES|" + Scheme.LastNodes.Count + "|" + string.Join(";", System.Linq.Enumerable.Take(Scheme.LastNodes, 30)));
                        Autodesk.AutoCAD.DatabaseServices.Extents3d? ext = null;
                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(db.CurrentSpaceId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
                        {
                            if (oldIds.Contains(id)) continue;
                            // Entities whose GeometricExtents throws are left out of the union and
                            // do not stop the loop.
                            if (tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is not Autodesk.AutoCAD.DatabaseServices.Entity e) continue;
                            try
                            {
                                var ge = e.GeometricExtents;
                                if (ext is null) ext = ge;
                                else { var merged = ext.Value; merged.AddExtents(ge); ext = merged; }
                            }
                            catch { }
                        }
                        // If the draw added nothing, no lines are written for this variant and
                        // tableTop keeps its value.
                        if (ext is null) continue;
                        double w = (ext.Value.MaxPoint.X - ext.Value.MinPoint.X) * gapU, h = (ext.Value.MaxPoint.Y - ext.Value.MinPoint.Y) * gapU;
                        // Spaces become hyphens and the suffix already starts with an underscore,
                        // so a feed check named "A 1" with "_fx" ends in "A-1-_fx".
                        string blockName = ("Нsx_СТРУКТУРА_ТП_" + tp.Name + "-" + suffix).Replace(" ", "-");
                        // Invariant formatting keeps the decimal point a dot in any culture, so it
                        // cannot clash with the "|" and "," separators.
                        _ = sb.AppendLine(System.FormattableString.Invariant(
                            @$"SCHEME|{tp.Name}|{blockSuffix}|{w}|{h}|{Scheme.LastParts}|{Scheme.LastTables}|{Scheme.LastLamps}|{Scheme.LastGroundSigns}|{Scheme.LastUzFrames}|{Scheme.LastCrossings}|{Scheme.LastTableOverlaps}|{blockName}"));
                        var texts = new List<string>();
                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(db.CurrentSpaceId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead))
                        {
                            if (oldIds.Contains(id)) continue;
                            if (tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is not Autodesk.AutoCAD.DatabaseServices.Table table || table.Rows.Count == 0) continue;
                            // Only the first row of each new table is read, one text per column,
                            // with character substitutions applied.
                            for (int col = 0; col < table.Columns.Count; col++) texts.Add(table.Cells[0, col].TextString.Replace(" ", " ").Replace("", " "));
                        }
                        _ = sb.AppendLine("NORMTEXT|" + string.Join(";", System.Linq.Enumerable.Take(texts.Where(t => t.Length > 0), 40)));
                        // The insert box is the scheme extents padded by 2 project units on every
                        // side.
                        _ = sbT.AppendLine(System.FormattableString.Invariant(
                            @$"INSERT now.{blockName} AT {ext.Value.MinPoint.X - proj.ToUnits(2)},{ext.Value.MinPoint.Y - proj.ToUnits(2)},{ext.Value.MaxPoint.X + proj.ToUnits(2)},{ext.Value.MaxPoint.Y + proj.ToUnits(2)} X 1 ANGLE 0"));
                        if (Scheme.LastTableBoxes.Count > 0)
                        {
                            // The widest table box is taken, and a fixed 200/gapU by 140/gapU box
                            // is centred on it rather than its own size.
                            var box = System.Linq.Enumerable.First(System.Linq.Enumerable.OrderByDescending(Scheme.LastTableBoxes, e => e.MaxPoint.X - e.MinPoint.X));
                            double cx = (box.MinPoint.X + box.MaxPoint.X) / 2, cy = (box.MinPoint.Y + box.MaxPoint.Y) / 2;
                            double hw = 100 / gapU, hh = 70 / gapU;
                            _ = sbT.AppendLine(System.FormattableString.Invariant(
                                @$"TABLES|now.{blockName}|{cx - hw},{cy - hh},{cx + hw},{cy + hh}"));
                        }
                        foreach (var (markKind, markAt) in new[] { ("GROUND", Scheme.LastGroundAt), ("UZ", Scheme.LastUzAt) })
                        {
                            // A mark is written only when Scheme recorded a position for it. Its
                            // box is 80/gapU wide and runs from 30/gapU below the point to
                            // CoaxialDupM/gapU above it.
                            if (markAt is not { } at) continue;
                            _ = sbT.AppendLine(System.FormattableString.Invariant(
                                @$"MARK|now.{blockName}|{markKind}|{at.X - 40 / gapU},{at.Y - 30 / gapU},{at.X + 40 / gapU},{at.Y + CoaxialDupM / gapU}"));
                        }
                        // The title box starts at the left edge of the extents, with its top
                        // 28/gapU below the extents top, and is 110/gapU wide and 80/gapU high.
                        double titleX = ext.Value.MinPoint.X, titleTop = ext.Value.MaxPoint.Y - 28 / gapU;
                        _ = sbT.AppendLine(System.FormattableString.Invariant(
                            @$"TITLE|now.{blockName}|{titleX},{titleTop - 80 / gapU},{titleX + 110 / gapU},{titleTop}"));
                        // The next variant or feed check is drawn 150 project units below this
                        // one's bottom, so the schemes stack vertically.
                        tableTop = ext.Value.MinPoint.Y - proj.ToUnits(150);
                    }
                }
                // Committing keeps all drawn schemes in the drawing.
                tr.Commit();
            }
        }
        catch (System.Exception ex) { _ = sb.AppendLine("Инструментальная ошибка|" + ex.ToString()); }
        string? baseDirectory = System.IO.Path.GetDirectoryName(db.Filename);
        // An unsaved drawing can have an empty directory, so the temp folder is used then.
        string dir = baseDirectory is { Length: > 0 } ? baseDirectory : System.IO.Path.GetTempPath();
        // extract.txt is written with a UTF-8 byte order mark, while tables.txt below is written
        // without one.
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "extract.txt"), sb.ToString(), new System.Text.UTF8Encoding(true));
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "tables.txt"), sbT.ToString(), new System.Text.UTF8Encoding(false));
    }
}
