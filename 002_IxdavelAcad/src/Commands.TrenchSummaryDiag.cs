/*
 * Three AutoCAD commands write diagnostic text reports about the drawing's trench and cable
 * layout, and a helper rereads line records. Each command loads the project settings, opens a
 * transaction, appends report lines to a StringBuilder, and then writes that text to a file. The
 * file goes to the folder named by an environment variable, or to the temp path if it is unset,
 * and a message is printed afterwards. Exceptions are caught and appended to the report, so
 * partial output still reaches the file. The first command builds the trench summary twice and
 * logs where the two runs differ; the other two run CableLayout.Plan and dump lines, trenches and
 * sections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_DIAG_P175B")]
    public void DiagP175B()
    {
        Document document = Doc;
        var db = document.Database;
        // The log lives outside the try block so that the text gathered before a failure can still
        // be written by the File.WriteAllText call below.
        var log = new StringBuilder();
        try
        {
            // The settings are read before the transaction starts; their TrenchSections and
            // PairsCat2Apart values are echoed in the header line.
            var stored = ProjectSettings.Load(db);
            using var tr = db.TransactionManager.StartTransaction();
            // sel ends up as one of three things: this default when the named objects dictionary
            // has no entry or the entry is not an Xrecord, Text7687 when the Xrecord lacks the
            // key, or the Text7688 prefix followed by the stored value.
            string sel = StringTable.Text7686();
            var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
            if (nod.Contains(StringTable.Text1587())
                && tr.GetObject(nod.GetAt(StringTable.Text1587()), OpenMode.ForRead) is Xrecord xrec)
                sel = NzStore.Parse(xrec).TryGetValue(StringTable.Text1651(), out var v)
                    ? StringTable.Text7688() + v
                    : StringTable.Text7687();
            log.AppendLine(StringTable.Text7689() + sel + StringTable.Text7690() + stored.TrenchSections
                + StringTable.Text7691() + (stored.PairsCat2Apart ? StringTable.Text7692() : StringTable.Text5088()));

            // Both summary runs share this one transaction, and state is passed by ref, so
            // anything the first call leaves in state is seen by the second.
            var holder = new TransactionHolder { ActiveTransaction = tr };
            var state = new DatabaseLogState { db = db, log = log };
            (List<string> Lines, Dictionary<string, string> Points) a1 = holder.BuildTrenchSummary(true, ref state);
            (List<string> Lines, Dictionary<string, string> Points) b1 = holder.BuildTrenchSummary(false, ref state);
            // Compares the two runs up to the longer line count, with a missing line replaced by
            // GetString30. For example, if a1 has 5 lines and b1 has 3, indexes 3 and 4 compare
            // a1's lines against that filler.
            var common = Math.Max(a1.Lines.Count, b1.Lines.Count);
            for (int i = 0; i < common; i++)
            {
                var x = i < a1.Lines.Count ? a1.Lines[i] : StringTable.GetString30();
                var y = i < b1.Lines.Count ? b1.Lines[i] : StringTable.GetString30();
                // Only lines that differ are logged; equal lines produce no output.
                if (x != y)
                    log.AppendLine(StringTable.Text7693() + x + StringTable.Text7694() + y);
            }
            // onlyB counts the point keys found only in b1, and the last figure counts the keys of
            // a1 that also occur in b1. For example, keys {P1,P2} against {P2,P3} give onlyB 1 and
            // common 1.
            var onlyB = b1.Points.Count(kv => !a1.Points.ContainsKey(kv.Key));
            log.AppendLine(StringTable.Text7695() + a1.Points.Count + StringTable.Text7696() + b1.Points.Count
                + StringTable.Text7697() + onlyB
                + StringTable.Text7698() + a1.Points.Count(kv => b1.Points.ContainsKey(kv.Key)));

            // Counts the model space entities that IsAuditedEntity accepts, read through the same
            // transaction.
            int ents = ((BlockTableRecord)tr.GetObject(
                SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                .Cast<ObjectId>().Count(id => IsAuditedEntity(tr, id));
            log.AppendLine(StringTable.Text7699() + ents + StringTable.Text7700());

            // Aborting rolls back any changes made through tr by the two summary runs, so the
            // drawing is left as it was.
            tr.Abort();
            // This end marker is reached only when every step above succeeds; its absence in the
            // file shows that the run failed.
            log.AppendLine(StringTable.Text2115());
        }
        catch (System.Exception ex)
        {
            // Appending ex gives its ToString text, which includes the stack trace.
            log.AppendLine(StringTable.Text2116() + ex);
        }

        // UTF8Encoding(true) writes a byte order mark, and any earlier file of the same name is
        // overwritten.
        File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(StringTable.Text2088()) ?? Path.GetTempPath(), StringTable.Text7701()),
            log.ToString(), new UTF8Encoding(true));
        document.Editor.WriteMessage(StringTable.Text7702());
    }

    /// <summary>
    /// Reads each record again from the drawing in one committed transaction, so the copies carry
    /// its current state (a record that can no longer be read is kept as is). Order is preserved,
    /// and an empty list gives an empty list.
    /// </summary>
    private static List<KlLineRecord> CopyLineRecords(Database db, List<KlLineRecord> lines)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var kept = lines.Select(r => CableLayout.ReadLine(tr, r.Id) ?? r).ToList();
        tr.Commit();
        return kept;
    }

    [CommandMethod("NZ_DIAG_P177")]
    public void DiagP177()
    {
        var doc = Doc;
        var db = doc.Database;
        var sb = new StringBuilder();
        try
        {
            var stored = ProjectSettings.Load(db);
            // When no scale is stored, MetersPerUnit falls back to 1.0, so drawing units count as
            // meters. With 0.001, a polyline length of 250 is reported as 0.25.
            double mpu = stored.MetersPerUnit ?? 1.0;
            // The names come from a comma-separated environment variable or a default list;
            // entries are trimmed and blanks are dropped, so " A, ,B" gives [A, B].
            var names = (Environment.GetEnvironmentVariable(StringTable.Text7703()) ?? StringTable.Text7704())
                .Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, stored);
            sb.AppendLine(StringTable.Text7705() + (stored.PairsCat2Apart ? StringTable.Text7692() : StringTable.Text5088()) + StringTable.Text7706() + plan.Sections.Count);
            foreach (var name in names)
            {
                // Only the first line with a matching Name is reported, so later duplicates are
                // ignored.
                var line = plan.Lines.FirstOrDefault(r => r.Name == name);
                // A name with no planned line, or whose object is not a Polyline, gets one marker
                // line and is skipped.
                if (line == null
                    || tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline pl)
                {
                    sb.AppendLine(name + StringTable.Text506());
                    continue;
                }

                sb.AppendLine(StringTable.Text2883() + name + StringTable.Text710() + CableLayout.HandleOf(line.Id) + StringTable.Text4102()
                    + (pl.Length * mpu).ToString(StringTable.Text1574()) + StringTable.Text1912());
                // Vertex coordinates use the invariant culture with three decimals, so the decimal
                // separator does not depend on the user's locale.
                sb.AppendLine(StringTable.Text7707() + string.Join(StringTable.Text525(), Enumerable.Range(0, pl.NumberOfVertices)
                    .Select(i => pl.GetPoint3dAt(i).X.ToString("F3", CultureInfo.InvariantCulture)
                        + StringTable.GetString149() + pl.GetPoint3dAt(i).Y.ToString("F3", CultureInfo.InvariantCulture))));
                // A line may have no layout entry; its shared stretches and pieces are then left
                // out, but its trenches are still listed below.
                if (plan.Layout.TryGetValue(line.Id, out var lo))
                {
                    // Each shared stretch is given as a range along the line and the matching
                    // range along the trench, plus its OnAxis flag.
                    foreach (var s in lo.Shared)
                        sb.AppendLine(StringTable.Text7708() + CableLayout.TrenchShown(plan, s.Trench) + StringTable.Text2939()
                            + CableLayout.HandleOf(s.Trench.Id) + StringTable.Text7709()
                            + s.FromM.ToString(StringTable.Text1574()) + StringTable.Text2035()
                            + s.ToM.ToString(StringTable.Text1574()) + StringTable.Text7710()
                            + s.TrenchFromM.ToString(StringTable.Text1574()) + StringTable.Text2035()
                            + s.TrenchToM.ToString(StringTable.Text1574()) + StringTable.Text7711()
                            + s.OnAxis);
                    // Pieces with no shared trench print the Text7713 marker instead of a trench
                    // name.
                    foreach (var lp in lo.Pieces)
                        sb.AppendLine(StringTable.Text7712()
                            + lp.FromM.ToString(StringTable.Text1574()) + StringTable.Text2035()
                            + lp.ToM.ToString(StringTable.Text1574()) + StringTable.GetString53()
                            + lp.Laying.Kind
                            + (lp.Shared != null ? StringTable.Text5818() + CableLayout.TrenchShown(plan, lp.Shared.Trench) : StringTable.Text7713()));
                }

                // Lists the trenches whose Own value equals the line's; trench objects that are
                // not polylines are skipped silently.
                foreach (var trench in plan.Trenches.Where(r => r.Own == line.Own))
                    if (tr.GetObject(trench.Id, OpenMode.ForRead) is Polyline tp)
                        sb.AppendLine(StringTable.Text2107() + CableLayout.TrenchShown(plan, trench) + StringTable.Text2939()
                            + CableLayout.HandleOf(trench.Id) + StringTable.Text7714()
                            + (tp.Length * mpu).ToString(StringTable.Text1574()) + StringTable.Text7715()
                            + string.Join(StringTable.Text525(), Enumerable.Range(0, tp.NumberOfVertices)
                                .Select(i => tp.GetPoint3dAt(i).X.ToString("F3", CultureInfo.InvariantCulture)
                                    + StringTable.GetString149() + tp.GetPoint3dAt(i).Y.ToString("F3", CultureInfo.InvariantCulture))));
            }

            // Own sections are listed in Slot order, and Slot is printed plus one. The final field
            // joins the distinct categories of the cables laid across all of a section's segments.
            foreach (var s in plan.Sections.Where(s => s.Own).OrderBy(s => s.Slot))
                sb.AppendLine(StringTable.Text1341() + s.Name + StringTable.Text7716() + s.TrenchId + StringTable.Text1376() + (s.Own ? StringTable.Text7718() + s.TrenchName : StringTable.Text7717()) + StringTable.Text7719() + (s.Slot + 1) + StringTable.GetString223() + s.FromM.ToString(StringTable.Text1574()) + StringTable.Text2035() + s.ToM.ToString(StringTable.Text1574()) + StringTable.Text710() + s.LengthM.ToString(StringTable.Text1574()) + StringTable.Text7720() + string.Join(StringTable.GetString223(), s.Segments.SelectMany(g => LaidCables(g)).Select(g => g.Category).Distinct()));
            // Nothing is written to the drawing here, so committing changes no data.
            tr.Commit();
            sb.AppendLine(StringTable.Text2115());
        }
        catch (System.Exception ex)
        {
            sb.AppendLine(StringTable.Text2116() + ex);
        }

        File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(StringTable.Text2088()) ?? Path.GetTempPath(), StringTable.Text7721()),
            sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.Text7722());
    }

    [CommandMethod("NZ_DIAG_P179")]
    public void DiagP179()
    {
        var doc = Doc;
        var db = doc.Database;
        var sb = new StringBuilder();
        try
        {
            var stored = ProjectSettings.Load(db);
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, stored);
            var tk = Environment.GetEnvironmentVariable(StringTable.Text4337()) ?? StringTable.Text7723();
            sb.AppendLine(StringTable.Text7724() + plan.Sections.Count + StringTable.Text7725() + (stored.PairsCat2Apart ? StringTable.Text7692() : StringTable.Text5088()));
            // For each own section this gives the total cable count summed over the laid cables of
            // every segment, the distinct count×category pairs, and each segment's range with its
            // FreeSlots value.
            foreach (var s in plan.Sections.Where(s => s.Own))
                sb.AppendLine(StringTable.Text1341() + s.Name + StringTable.Text7716() + s.TrenchId + StringTable.Text1376() + (s.Own ? StringTable.Text7718() + s.TrenchName : StringTable.Text7717()) + StringTable.Text7719() + (s.Slot + 1) + StringTable.GetString53() + s.FromM.ToString(StringTable.Text1574()) + StringTable.Text2035() + s.ToM.ToString(StringTable.Text1574()) + StringTable.Text7726() + s.Segments.Sum(g => LaidCables(g).Sum(c => c.Cables)) + StringTable.Text1342() + string.Join(StringTable.GetString223(), s.Segments.SelectMany(g => LaidCables(g)).Select(g => $"{g.Cables}×{g.Category}").Distinct()) + StringTable.Text7727() + string.Join(StringTable.GetString53(), s.Segments.Select(g => $"[{g.FromM.ToString("F1", CultureInfo.InvariantCulture)}..{g.ToM.ToString("F1", CultureInfo.InvariantCulture)}:{FreeSlots(g)}]")));
            // The vertex count is checked first because StartPoint is read from the polyline right
            // after.
            foreach (var trench in plan.Trenches)
                if (tr.GetObject(trench.Id, OpenMode.ForRead) is Polyline tp && tp.NumberOfVertices > 0)
                    sb.AppendLine(StringTable.Text2107() + CableLayout.TrenchShown(plan, trench) + StringTable.Text2939() + CableLayout.HandleOf(trench.Id) + StringTable.Text7714() + trench.LengthM.ToString(StringTable.Text1574()) + StringTable.Text7728() + tp.StartPoint.X.ToString(StringTable.Text516()) + StringTable.GetString149() + tp.StartPoint.Y.ToString(StringTable.Text516()) + StringTable.Text7729() + trench.Drawn);
            foreach (var line in plan.Lines)
                if (plan.Layout.TryGetValue(line.Id, out var lo))
                {
                    // Lines whose layings are all Free are skipped, and so is a line with an empty
                    // Laying list, since All returns true for it.
                    if (!lo.Laying.All(l => l.Kind == LayingKind.Free))
                    {
                        // A null StartId prints the Text2398 marker instead of calling
                        // TerminalText.
                        sb.AppendLine(StringTable.Text2883() + line.Name + StringTable.Text5492() + lo.LengthM.ToString(StringTable.Text1574()) + StringTable.Text7730() + (line.StartId.IsNull ? StringTable.Text2398() : CableLayout.TerminalText(tr, line.StartId, StringTable.GetString30())));
                        sb.AppendLine(StringTable.Text7731() + string.Join(StringTable.Text525(), lo.Laying.Select(l => l.Kind.ToString())));
                        // A piece shows its CablesOverride after an arrow only when that value is
                        // set.
                        sb.AppendLine(StringTable.Text7732() + string.Join(StringTable.Text525(), lo.Pieces.Select(p => $"[{p.FromM.ToString("F1", CultureInfo.InvariantCulture)}..{p.ToM.ToString("F1", CultureInfo.InvariantCulture)}] {p.Laying.Kind}{(p.Laying.CablesOverride is { } o ? $" →{o}" : string.Empty)}")));

                        // This section listing is not filtered by the current line, so the same
                        // list of own sections repeats after each reported line.
                        foreach (var s in plan.Sections.Where(s => s.Own))
                            sb.AppendLine(StringTable.Text1341() + s.Name + StringTable.Text7733() + s.FromM.ToString(StringTable.Text1574()) + StringTable.Text2035() + s.ToM.ToString(StringTable.Text1574()) + StringTable.Text710() + s.LengthM.ToString(StringTable.Text1574()) + StringTable.Text7734() + string.Join(StringTable.GetString223(), s.Segments.Select(g => $"[{g.FromM.ToString("F1", CultureInfo.InvariantCulture)}..{g.ToM.ToString("F1", CultureInfo.InvariantCulture)}:{FreeSlots(g)}]")));
                    }
                }
            tr.Commit();
            sb.AppendLine(StringTable.Text2115());
        }
        catch (System.Exception ex)
        {
            sb.AppendLine(StringTable.Text2116() + ex);
        }

        // The same output folder rule as the other commands applies, with a separate file name, so
        // the three reports do not overwrite one another.
        File.WriteAllText(
            Path.Combine(Environment.GetEnvironmentVariable(StringTable.Text2088()) ?? Path.GetTempPath(), StringTable.Text7735()),
            sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.Text7736());
    }
}
