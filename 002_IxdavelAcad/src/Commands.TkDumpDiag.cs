/*
 * Builds a plain-text diagnostic report of the drawing's cable layout and saves it to a file. It
 * loads project settings, opens one transaction, computes the layout plan, and then appends blocks
 * in a fixed order: trenches, lines, short segments, short sections, the section count, trench
 * table rows, a model-space entity count, all sections, selected trench rows, crossing and
 * bill-of-materials rows, check results and per-line inputs. Every database read goes through that
 * single transaction, which is committed before the file is written. The report text is kept in a
 * StringBuilder until the end, so an exception outside the inner try block means no file is
 * written.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    public void KlDump()
    {
        var db = Doc.Database;
        var ps = ProjectSettings.Load(db);
        // When the settings give no scale, the factor falls back to 1 and lengths print in drawing
        // units. For example, a length of 250 with 0.001 metres per unit prints as 0.2.
        var m2u = ps.MetersPerUnit ?? 1;
        var sb = new System.Text.StringBuilder();
        // The using declaration disposes the transaction when the method exits, including when an
        // exception escapes before the commit.
        using var tr = db.TransactionManager.StartTransaction();
        var plan = CableLayout.Plan(db, tr, ps);
        // Ordering by handle value keeps the order of trench lines the same from run to run.
        foreach (var t in plan.Trenches.OrderBy(t => t.Id.Handle.Value))
        {
            // Segments are matched to a trench through CableLayout.HandleOf, not by comparing
            // ObjectIds directly.
            var segs = plan.Segments.Where(s => s.TrenchId == CableLayout.HandleOf(t.Id)).ToList();
            // The cast requires every trench object to be a Polyline. Any other type throws, and
            // the whole report is lost.
            var pl = (Polyline)tr.GetObject(t.Id, OpenMode.ForRead);
            // Max throws on an empty sequence, so a trench with no segments prints 0 as its cable
            // count. A member id that plan.Line cannot resolve adds an empty name to the join.
            sb.AppendLine($"{StringTable.GetString16774()}{t.Id.Handle}{StringTable.NM()}{t.Name}{StringTable.GN()}{CableLayout.TrenchShown(plan, t)}{StringTable.afu()}{pl.Length*m2u:0.#}{StringTable.Bzj()}{pl.NumberOfVertices}{StringTable.GetString223()}{StringTable.GetString16775()}{pl.StartPoint.X:0.#}{StringTable.eu()}{pl.StartPoint.Y:0.#}{StringTable.GetString16776()}{pl.EndPoint.X:0.#}{StringTable.eu()}{pl.EndPoint.Y:0.#}{StringTable.GetString16777()}{string.Join(StringTable.GetString223(), t.Members.Select(id => plan.Line(id)?.Name))}{StringTable.Fc()}{StringTable.asJ()}{segs.Count}{StringTable.GetString16778()}{(segs.Count> 0 ? segs.Max(s => s.CableCount) : 0)}{StringTable.GetString16779()}{string.Join(StringTable.Fc(), segs.Select(s => $"{s.Title}:{s.LengthM:0.#}{StringTable.GetString16813()}{s.CableCount}"))}{StringTable.LoadString11186()}{t.Settings.TypeName}");
        }
        // полная инфо по линиям: геометрия + резерв + терминология
        foreach (var l in plan.Lines.OrderBy(l => l.Name, Ixdavel.Core.Spec.NaturalComparer.Instance))
        {
            var pl = (Polyline)tr.GetObject(l.Id, OpenMode.ForRead);
            // A null start or end id prints a placeholder instead of a handle.
            sb.AppendLine($"{StringTable.GetString16780()}{l.Id.Handle}{StringTable.NM()}{l.Name}{(PoleLayout.IsLine(l) ? StringTable.GetString16781() : StringTable.GetString30())}{StringTable.mV()}{pl.Length*m2u:0.#}{StringTable.GetString16782()}{CableLayout.TerminalText(tr, l.StartId, StringTable.XD())}{StringTable.aCn()}{(l.StartId.IsNull? StringTable.GetString30() : l.StartId.Handle.ToString())}{StringTable.GetString16783()}{StringTable.GetString16784()}{CableLayout.TerminalText(tr, l.EndId, StringTable.XD())}{StringTable.aCn()}{(l.EndId.IsNull? StringTable.GetString30() : l.EndId.Handle.ToString())}{StringTable.GetString16785()}{plan.Line(l.ReserveId)?.Name ?? StringTable.XD()}{(l.CategoryI ? StringTable.GetString16786() : StringTable.GetString30())}{StringTable.GetString16787()}{CableLayout.NoCalcReason(tr, plan, l)}{StringTable.GK()}");
        }
        // Only segments shorter than 6 m are listed, ordered by section number.
        foreach (var g in plan.Segments.Where(s => s.LengthM < 6).OrderBy(s => s.SectionNo))
        {
            // длину берём как её увидит пользователь: полилиния линии в единицах чертежа → м
            var ln = plan.Lines.FirstOrDefault(l => l.Name == g.Cables.FirstOrDefault()?.LineName);
            // A segment is matched to its line by the name on its first cable. With no cables or
            // no matching line, the drawn length is 0.
            var lenM = ln is null ? 0 : ((Polyline)tr.GetObject(ln.Id, OpenMode.ForRead)).Length * m2u;
            sb.AppendLine($"{StringTable.GetString16788()}{g.Title}{(g.Own ? StringTable.GetString16789() : StringTable.GetString30())}{StringTable.mV()}{g.LengthM:0.0}{StringTable.GetString16790()}{g.FromM:0.#}{StringTable.td()}{g.ToM:0.#}{StringTable.GetString16791()}{string.Join(StringTable.GetString223(), g.Cables.Select(c => $"{c.LineName}:{c.FromM:0.#}-{c.ToM:0.#}"))}{StringTable.GetString16792()}{lenM:0.#}");
        }
        // Sections shorter than 3 m are listed in plan order, not sorted.
        foreach (var sec in plan.Sections.Where(s => s.ToM - s.FromM < 3))
        {
            sb.AppendLine($"{StringTable.GetString16793()}{sec.Name}{StringTable.mV()}{(sec.ToM - sec.FromM):0.0}{StringTable.GetString16794()}{(sec.Own ? StringTable.BWL() : StringTable.GetString30())}{sec.TrenchName}{StringTable.BeY()}{sec.FromM:0.#}{StringTable.td()}{sec.ToM:0.#}{StringTable.GetString16791()}{string.Join(StringTable.GetString223(), sec.Segments.SelectMany(s => s.Cables).Select(c => c.LineName).Distinct())}");
        }
        sb.AppendLine($"{StringTable.GetString16795()}{plan.Sections.Count}");
        // Only the first nine columns are printed. Column 13 is added only when the row has more
        // than 13 cells and that cell is not empty.
        foreach (var r in CableLayout.Trenches(db, tr, ps).Rows)
            sb.AppendLine(StringTable.GetString16796() + string.Join(StringTable.Nm(), r.Take(9)) + (r.Length>13 && r.ElementAt(13).Length>0 ? StringTable.GetString16797()+r[13] : StringTable.GetString30()));
        // The ids are counted by their DXF class name without opening each object.
        sb.AppendLine($"{StringTable.GetString16798()}{((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Count(id => id.ObjectClass.DxfName == StringTable.DFc())}");
        foreach (var s in plan.Sections.OrderBy(s => s.Number))
            sb.AppendLine($"{StringTable.mu()}{s.Name}{StringTable.mV()}{(s.Own ? StringTable.BWL() : StringTable.GetString30())}{s.TrenchName}{StringTable.GetString53()}{s.ToM-s.FromM:0.#}{StringTable.uO()}{string.Join(StringTable.GetString223(), s.Segments.SelectMany(g => g.Cables).Select(c => c.LineName).Distinct())}");
        // The trench table is computed again here. Rows are kept when their first cell starts with
        // a fixed prefix, using an ordinal comparison.
        var ads = CableLayout.Trenches(db, tr, ps).Rows.Where(r => r[0].StartsWith(StringTable.Bvn(), System.StringComparison.Ordinal)).ToList();
        // This prints the row count, the number of distinct first cells, and how many first cells
        // repeat. For example, keys A, A, B give 3, 2 and 1.
        sb.AppendLine($"{StringTable.GetString16799()}{ads.Count}{StringTable.GetString16800()}{ads.Select(r => r[0]).Distinct().Count()}{StringTable.GetString16801()}{ads.GroupBy(r => r[0]).Count(g => g.Count() > 1)}");
        // A comma in the third cell is turned into a dot before an invariant-culture parse, so
        // "0,5" becomes 0.5 and its row is listed. Rows that fail to parse are skipped.
        foreach (var g in ads.Where(r => double.TryParse(r[2].Replace(',','.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) && v < 1))
            sb.AppendLine($"{StringTable.GetString16802()}{string.Join(StringTable.Nm(), g.Take(6))}");
        // A failure in the crossing or bill-of-materials part is written into the report as its
        // message, and the remaining blocks still run. A row is included when any of its cells
        // starts with either of two prefixes.
        try { foreach (var r in CrossingMarks.WorksAll(db, tr, ps).Rows.Where(r => r.Any(c => c.StartsWith(StringTable.bis(), System.StringComparison.Ordinal) || c.StartsWith(StringTable.GetString16814(), System.StringComparison.Ordinal)))) sb.AppendLine($"{StringTable.GetString16803()}{string.Join(StringTable.Nm(), r)}");
            var entry = CableLayout.SpecEntry(db, tr, ps);
            // The bill is built from the single entry and its out value is discarded. Only items
            // not at level 1 whose name starts with a fixed prefix are printed.
            if (entry != null) { var bom = Ixdavel.Core.Spec.SpecBuilder.Bom(new List<Ixdavel.Core.Spec.PoleEntry> { entry }, App.Reference, out _, ps.SpecByPurpose); foreach (var b in bom.Where(b => b.Level != 1 && b.Name.StartsWith(StringTable.qp(), System.StringComparison.Ordinal))) sb.AppendLine($"{StringTable.GetString16804()}{b.Number}{StringTable.GetString53()}{b.Name}{StringTable.aCn()}{b.Designation.Replace(StringTable.GetString63(),StringTable.aAL())}{StringTable.LookupString16401()}{App.Qty(b.Qty, b.Unit)}{StringTable.GetString53()}{b.Unit}{StringTable.GetString16805()}{b.Note}"); }
        }
        catch (System.Exception ex) { sb.AppendLine($"{StringTable.GetString16806()}{ex.Message}"); }
        foreach (var r in CableLayout.Checks(db, tr, ps).Rows) sb.AppendLine($"{StringTable.GetString16807()}{string.Join(StringTable.Nm(), r)}");
        foreach (var s in PoleLayout.Check(db, tr, ps)) sb.AppendLine($"{StringTable.GetString16808()}{s}");
        // For each input, the line name and node count are printed first, followed by the notes
        // that contain either of two substrings.
        foreach (var inp in CableLayout.BuildInputs(db, tr, ps)) { sb.AppendLine($"{StringTable.GetString16809()}{inp.LineName}{StringTable.aYc()}{inp.Nodes.Count}"); foreach (var d in inp.Notes.Where(s => s.Contains(StringTable.GetString16815()) || s.Contains(StringTable.GetString16816()))) sb.AppendLine($"{StringTable.GetString16810()}{d}"); }
        // The commit comes only after every read through the transaction has finished.
        tr.Commit();
        var user = System.Environment.GetEnvironmentVariable(StringTable.UE());
        // An unset or empty variable falls back to the system temp folder.
        var dir = user != null && user.Length > 0 ? user : System.IO.Path.GetTempPath();
        // UTF8Encoding(true) writes a byte-order mark, and WriteAllText replaces any existing file
        // with the same name.
        System.IO.File.WriteAllText(System.IO.Path.Combine(dir, StringTable.GetString16811()), sb.ToString(),
            new System.Text.UTF8Encoding(true));
        // The path is rebuilt exactly as it was for the write, so the message shows where the file
        // went.
        App.Message($"{StringTable.GetString16812()}{System.IO.Path.Combine(dir, StringTable.GetString16811())}");
    }
}
