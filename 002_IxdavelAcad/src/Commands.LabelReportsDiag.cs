/*
 * Two diagnostic routines on the partial Commands class. Each opens one transaction on the current
 * drawing, collects findings into text builders and writes two files next to the drawing, or into
 * the temp folder when the drawing has no directory. WriteLabelReport measures sample label
 * strings, then lays out each calculated document of one kind as a sheet frame with its inserted
 * tables and records a bounding box per sheet. DrawSpanReport first draws span dimensions on
 * routes, then scans model space for tagged text and leaders. A caught exception is appended to
 * the report, and the files are still written.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Spec;
namespace Ixdavel.Acad;
public partial class Commands
{
    /// <summary>
    /// Each report line holds measurements, and each boxes line holds a formatted rectangle around
    /// one laid-out sheet.
    /// </summary>
    internal void WriteLabelReport()
    {
        Database db = Doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        var sb = new StringBuilder();
        var boxes = new StringBuilder();
        // k converts paper millimetres to drawing units, and every sheet size and offset below is
        // scaled by it. For example, an A4 width of 210 mm with k = 2 becomes 420 units.
        double k = settings.UnitsPerPaperMm;
        string dir; try
        {
            using var tr = db.TransactionManager.StartTransaction();
            var style = Labels.EnsureTextStyle(tr, db);
            var sample = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            foreach (var txt in new[] { StringTable.DmZ(), StringTable.Dmz(), StringTable.DNA(), StringTable.DNa(), StringTable.DNB(), StringTable.DNb(), StringTable.LookupString16422(), StringTable.aIS(), StringTable.aeQ(), StringTable.cES(), StringTable.CachedString17580(), StringTable.Yi(), StringTable.CachedString17581(), StringTable.CachedString17582(), StringTable.CachedString17583(), StringTable.CachedString17584(), StringTable.td() })
            {
                // The height is CorridorGapM, so the last ratio in the report line is average
                // character width relative to text height.
                var t = new DBText { TextString = txt, Height = CorridorGapM, TextStyleId = style, Position = new Point3d(0, 0, 0) };
                sample.AppendEntity(t); tr.AddNewlyCreatedDBObject(t, true);
                // GeometricExtents is read after the text is appended and registered. Erasing it
                // afterwards keeps the sample out of the committed drawing.
                var ge = t.GeometricExtents;
                double w = ge.MaxPoint.X - ge.MinPoint.X;
                sb.AppendLine($"{StringTable.CachedString17585()}{txt}{StringTable.Gn()}{App.Num(w, StringTable.tl())}{StringTable.CachedString17586()}{App.Num(w / txt.Length, StringTable.PH())}{StringTable.Cyg()}{App.Num(w / txt.Length / CorridorGapM, StringTable.PH())}{StringTable.CachedString17587()}");
                t.Erase();
            }
            // Only calculated parts whose first item equals one specific string are kept for
            // layout.
            var docs = Documents.CalcParts(NetCalc.CalculateAll(db, tr, settings), settings, false).Where(p => p.Item1 == StringTable.YN()).ToList();
            var ms0 = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);

            // Draws a closed rectangle into model space, with its top-left corner at (x, y) and
            // extending right and down.
            void AddRect(double x, double y, double width, double height)
            {
                var pl = new Polyline();
                pl.AddVertexAt(0, new Point2d(x, y), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(x + width, y), 0, 0, 0);
                pl.AddVertexAt(2, new Point2d(x + width, y - height), 0, 0, 0);
                pl.AddVertexAt(3, new Point2d(x, y - height), 0, 0, 0);
                pl.Closed = true;
                ms0.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
            }

            var ext = db.Extmax;
            // Sheets start 500 paper mm to the right of the drawing's maximum X, or of 0 when that
            // X is negative. Their top edge sits at the maximum Y.
            double xc = Math.Max(ext.X, 0) + 500 * k; double cy = ext.Y; int docNo = 0;
            foreach (var (_, title, tbl) in docs)
            {
                // A missing Sheet or a width of 300 mm or less gives a 210 mm portrait sheet. Only
                // wider sheets get 420 mm.
                bool narrow = !(tbl.Sheet?.WidthMm > 300);
                double W = (narrow ? 210 : 420) * k, H = 297 * k;
                // Draws the outer sheet, an inner frame inset by CoaxialDupM on the left and 5 mm
                // elsewhere, and a 185 by 55 mm title block 5 mm in from the bottom-right corner.
                AddRect(xc, cy, W, H); AddRect(xc + CoaxialDupM * k, cy - 5 * k, W - 25 * k, H - 10 * k); AddRect(xc + W - 5 * k - 185 * k, cy - H + 5 * k + 55 * k, 185 * k, 55 * k); // рамка+штамп
                // The IDs present before insertion are snapshotted, so the set difference
                // afterwards gives exactly what InsertDoc added.
                var before = new HashSet<ObjectId>(ms0.Cast<ObjectId>());
                Tables.InsertDoc(db, tr, tbl, new Point3d(xc + CoaxialDupM * k, cy - 5 * k, 0), settings, out double ver, null, 0);
                // Added objects that are not tables become null and appear as empty entries in the
                // types list.
                var added = ms0.Cast<ObjectId>().Where(id => !before.Contains(id)).Select(id => tr.GetObject(id, OpenMode.ForRead) as Table).ToList();
                string types = string.Join(StringTable.Fc(), added.Select(tb => tb == null ? "" : $"{tb.Rows.Count}x{tb.Columns.Count} {App.Num(tb.Width / k, "F0")}"));
                sb.AppendLine($"{title}{StringTable.CachedString17588()}{(narrow ? StringTable.CachedString17590() : StringTable.CachedString17589())}{StringTable.CachedString17591()}{tbl.Head.Length}{StringTable.vd()}{string.Join(StringTable.Nm(), tbl.Head)}{StringTable.LoadString11014()}{added.Count}{StringTable.mV()}{types}{StringTable.CachedString17592()}{App.Num(ver / k, StringTable.qB())}{StringTable.tM()}");
                sb.AppendLine($"{StringTable.CachedString17593()}{tbl.MinWidthWhy}");
                sb.AppendLine($"{StringTable.CachedString17594()}{App.Num(tbl.MinWidthMm, StringTable.qB())}{StringTable.CachedString17595()}{string.Join(StringTable.GetString53(), tbl.Widths.Select(x => App.Num(x, StringTable.qB())))}{StringTable.aTe()}{string.Join(StringTable.aAL(), tbl.Notes)}{StringTable.CachedString17596()}{tbl.BoldLine}");
                string name = $"{StringTable.CachedString17597()}{++docNo}";
                // The box covers one sheet width per added table, with a minimum of one, plus a 2
                // mm margin on every side.
                boxes.AppendLine(string.Format(CultureInfo.InvariantCulture, StringTable.aoX(), name, xc - 2 * k, cy - H - 2 * k, xc + W * Math.Max(1, added.Count) + 2 * k, cy + 2 * k));
                // The next sheet starts 40 mm further right. For example, a narrow sheet with two
                // tables and k = 1 advances 2·210 + 40 = 460 units.
                xc += W * Math.Max(1, added.Count) + 40 * k;
            }
            tr.Commit();
        }
        catch (System.Exception e) { sb.AppendLine(StringTable.Bbb() + e); }
        // This runs after the try, so the report is written even on failure. An uncommitted
        // transaction is aborted on dispose, which discards the drawn frames.
        dir = Path.GetDirectoryName(db.Filename);
        string outDir = !string.IsNullOrEmpty(dir) ? dir : Path.GetTempPath();
        // The report is written with a UTF-8 byte order mark, and the boxes file without one.
        File.WriteAllText(Path.Combine(outDir, StringTable.CachedString17598()), sb.ToString(), new UTF8Encoding(true));
        File.WriteAllText(Path.Combine(outDir, StringTable.CachedString17599()), boxes.ToString(), new UTF8Encoding(false));
    }
    internal void DrawSpanReport()
    {
        var doc = Doc.Database;
        var proj = ProjectSettings.Load(doc);
        var sb = new StringBuilder();
        var rects = new StringBuilder();
        string dir; try
        {
            using var tr = doc.TransactionManager.StartTransaction();
            foreach (var rid in Drawing.AllRoutes(doc, tr))
            {
                var rpl = (Polyline)tr.GetObject(rid, OpenMode.ForRead);
                var rr = NzStore.Read(tr, rpl);
                // Dimensions are drawn only for routes whose stored length parses as an
                // invariant-culture number. Routes with a missing or non-numeric value are
                // skipped.
                if (double.TryParse(rr?.GetValueOrDefault(StringTable.amk()), System.Globalization.NumberStyles.Float,
                                    System.Globalization.CultureInfo.InvariantCulture, out double lenMm)) Drawing.DrawSpanDimensions(doc, tr, rid, proj, lenMm);
            }
            // This enumeration follows the dimension drawing in the same transaction, so newly
            // created entities are scanned too.
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(doc), OpenMode.ForRead);
            int mn = 0;
            // hh2 is 50 paper mm in drawing units. Each recorded region is 3.2·hh2 wide and 2·hh2
            // tall, centred on the text location.
            double hh2 = 25 * proj.UnitsPerPaperMm * 2;
            foreach (ObjectId id in ms)
            {
                if (id.IsErased) continue;
                var txt = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (txt == null) continue; var rr = NzStore.Read(tr, txt);
                // Entities without stored data, or whose tag differs from the expected value, are
                // skipped.
                if (rr?.GetValueOrDefault(StringTable.boq()) != StringTable.GetString13()) continue;
                // Leader text gets a fixed prefix, and any other entity type gets a fixed string
                // instead of its content.
                string s = txt is MText mt ? mt.Text : txt is MLeader ml ? StringTable.CachedString17600() + ml.MText?.Text : StringTable.GetString30();
                if (!s.Contains(StringTable.LookupString16422()) && !s.Contains(StringTable.CachedString17601())) continue;
                // Uses the MText location, or the leader's text location, or the origin when the
                // leader has no text.
                var loc = txt is MText mt0 ? mt0.Location : ((MLeader)txt).MText?.Location ?? Point3d.Origin;
                sb.AppendLine($"{s}{StringTable.CachedString17602()}{rr.GetValueOrDefault(StringTable.Text1033())}");
                // Only the first four matching entities get a numbered region. Later matches are
                // still listed in the report.
                if (mn < 4) rects.AppendLine(string.Format(CultureInfo.InvariantCulture, StringTable.CachedString17603(), ++mn, loc.X - hh2 * 1.6, loc.Y - hh2, loc.X + hh2 * 1.6, loc.Y + hh2));
            }
            tr.Commit();
        }
        catch (System.Exception e) { sb.AppendLine(StringTable.Bbb() + e); }
        // The same output-folder fallback is used as in WriteLabelReport.
        dir = Path.GetDirectoryName(doc.Filename);
        string outDir = !string.IsNullOrEmpty(dir) ? dir : Path.GetTempPath();
        File.WriteAllText(Path.Combine(outDir, StringTable.CachedString17604()), sb.ToString(), new UTF8Encoding(true));
        File.WriteAllText(Path.Combine(outDir, StringTable.CachedString17605()), rects.ToString(), new UTF8Encoding(false));
    }
}
