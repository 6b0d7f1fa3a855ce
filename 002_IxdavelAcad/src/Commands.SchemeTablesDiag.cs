/*
 * Runs a diagnostic AutoCAD command that sets every record from FeedChecks.All to a fixed test
 * setup, places its scheme sheet twice, and checks the placed tables, blocks, attributes and
 * stored overrides against the computed sheet model. Each record goes through one write
 * transaction that edits its RU data and cable lines, a first PlaceSheetDrawings call, read
 * transactions that compare geometry and attributes, a second placement at the same origin, and a
 * last transaction that re-reads stored data and a rebuilt questionnaire. Findings go to a text
 * log and failures to a separate list, and the log is written to a file even after an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Scheme;
using Str = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Registers the command; it edits and commits drawing data, so it changes the open drawing
    /// rather than only reading it.
    /// </summary>
    [CommandMethod("NZ_DIAG_P205")]
    public void DiagP205()
    {
        // This is the Database, not the Document; every transaction below starts from its
        // TransactionManager.
        var doc = Doc.Database;
        var log = new StringBuilder();
        // Failure messages; an empty list at the end gives the success line, otherwise the failure
        // prefix followed by all entries.
        var bad = new List<string>();
        // Shared source of the predicate and selector delegates passed to the LINQ calls below.
        var cache = DelegateCache.Instance;
        try
        {
            // Settings are loaded once and shared by every record; KtpFactoryBlocks is forced on
            // only in this in-memory copy.
            var s = ProjectSettings.Load(doc);
            s.KtpFactoryBlocks = true;
            // Set for the whole run and reset to null in finally, so later commands see no
            // override even when a check throws.
            DrawingMath.Override = 0.0;
            // Drawing units per paper millimetre: positions are divided by it to log paper mm, and
            // tolerances are multiplied by it, so with 100 a 0.05 mm tolerance is 5 drawing units.
            var sh = s.UnitsPerPaperMm;
            // Mode is 1 when the environment variable equals the compared string and 2 otherwise,
            // including when it is unset; it sets the section count and decides whether a coupler
            // is added.
            var mode = Environment.GetEnvironmentVariable(Str.Text8427()) == Str.GetString13() ? 1 : 2;
            List<TpRecord> tps;
            // Only the names of this snapshot are used later; each record is looked up again in
            // its own transaction.
            using (var tr = doc.TransactionManager.StartTransaction()) { tps = FeedChecks.All(doc, tr).ToList(); tr.Commit(); }
            // Extents are read once before the loop, so sheets placed for earlier records do not
            // move later origins.
            var ext = doc.Extmax;
            foreach (var tp0 in tps)
            {
                TpRecord tp;
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    // First throws if the name no longer exists; the outer catch then ends the
                    // whole run, not just this record.
                    tp = FeedChecks.All(doc, tr).First(x => x.Name == tp0.Name);
                    var ru = tp.RuOrDefault();
                    ru.Sections = mode;
                    ru.Ats = true;
                    ru.FeedersWithdrawable = false;
                    ru.BusMaterial = Str.Text8428();
                    ru.MeteringScheme = Str.Text8429();
                    ru.Shn = Str.Text6526();
                    ru.Segregation = Str.GetString13();
                    ru.Telemechanics = Str.Text8430();
                    ru.SheetFormat = Environment.GetEnvironmentVariable(Str.Text8431()) ?? Str.GetString30();
                    // A generator is added only when none exists, and 100 is set on the returned
                    // source.
                    if (!ru.Sources.Any(x => x.IsGenerator)) ru.AddGenerator(mode).SnKva = 100;
                    // The coupler links sections 1 and 2, so it is added only in two-section mode
                    // and only when none is present.
                    if (mode == 2 && ru.Couplers.Count == 0) ru.Couplers.Add(new RuCoupler { SectionA = 1, SectionB = 2, Apparatus = new RuApparatus { Kind = Str.Text6427(), Type = Str.Text6506(), NominalA = 630 } });
                    // Generators end up fixed and every other source withdrawable, with motor
                    // drive on all of them.
                    foreach (var rs in ru.Sources) { rs.Apparatus.Withdrawable = !rs.IsGenerator; rs.Apparatus.MotorDrive = true; }
                    // Takes the first source apparatus that passes the kind check, else the first
                    // coupler's, else null.
                    var mech = ru.Sources.FirstOrDefault(cache.HasApparatusKind)?.Apparatus ?? ru.Couplers.FirstOrDefault()?.Apparatus;
                    // Electronic trip settings apply only when the kind equals the same string
                    // used for the added coupler's apparatus.
                    if (mech != null && mech.Kind == Str.Text6427()) { mech.Electronic = true; mech.Ir = 630; mech.Isd = 3150; mech.Tsd = SameAxisM; mech.Ii = 6300; }
                    log.AppendLine($"{Str.Text8432()}{(mech != null ? $"{mech.Kind}{Str.GetString53()}{mech.Type}{Str.Text1344()}{mech.SettingsText()}" : Str.Text8433())}{Str.Text8434()}{string.Join(Str.GetString223(), ru.Sources.Select(cache.SourceDescription))}{Str.Text8435()}{ru.Couplers.Count}");
                    foreach (var c in ru.Couplers) c.Apparatus.MotorDrive = true;
                    // Clearing overrides keeps text left by earlier runs from masking what the
                    // later checks read back.
                    ru.SheetOverrides.Clear();
                    tp.Ru = ru;
                    // The RU is assigned and converted to scheme data before Write persists it, so
                    // the model built next sees these edits.
                    tp.RuToScheme();
                    FeedChecks.Write(doc, tr, tp, s);
                    var model = BuildSheetModel(doc, tr, s, tp);
                    // The first two feeders that resolve to a readable cable line get Unz on, all
                    // later ones off; skipped feeders do not advance the counter.
                    int unz = 0; foreach (var f in model.Feeders) { var id = CableLayout.HandleToId(doc, f.Id); if (id.IsNull) continue; var ln = CableLayout.ReadLine(tr, id); if (ln == null) continue; ln.Feeder.Unz = unz++ < 2; CableLayout.WriteLine(tr, ln); }
                    tr.Commit();
                }
                // Sixty paper millimetres right of the extents at their top: with Extmax X of 1000
                // and sh 100 the origin X is 7000.
                var origin = new Point3d(ext.X + 60 * sh, ext.Y, 0);
                var sw = Stopwatch.StartNew();
                // Runs outside any transaction; Item1 is the placed sheet and Item2 a line count,
                // and the stopwatch times only this call.
                var res = PlaceSheetDrawings(doc, s, tp, origin, null);
                var sheet = res.Item1;
                int lines = res.Item2;
                log.AppendLine($"{tp.Name}{Str.Text8330()}{mode}{Str.Text8436()}{sheet.Columns.Count}{Str.Text8335()}{lines}{Str.GetString223()}{sw.ElapsedMilliseconds}{Str.Text8437()}{FormatDistance(sheet.Drawing.Width)}{Str.GetString343()}{FormatDistance(sheet.Drawing.Height)}{Str.Text8353()}{FormatDistance(origin.X)}{Str.GetString149()}{FormatDistance(origin.Y)}{Str.Text8438()}{FormatDistance(sh)}{Str.Text371()}");
                foreach (var n in sheet.Drawing.Notes) log.AppendLine(Str.Text8439() + n);
                // LastFit is read as the messages left by the placement that just ran.
                foreach (var w in BlockTools.LastFit) log.AppendLine(Str.Text8440() + w);
                log.AppendLine($"{Str.Text8441()}{FormatDistance(sheet.Drawing.Width)}{Str.GetString343()}{FormatDistance(sheet.Drawing.Height)}{Str.Text8442()}{sheet.Drawing.Notes.Count}");
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    // Takes the first scheme object that passes the filter; the position check
                    // runs only when it is MText.
                    var spId = EkScheme.Existing(doc, tr, SheetKey(tp)).Where(cache.DescribeCountedItem).Select(t => t.Item1).FirstOrDefault();
                    if (!spId.IsNull && tr.GetObject(spId, OpenMode.ForRead) is MText vt)
                    {
                        var p = vt.Location;
                        // Below means lower than the sheet's bottom edge: with height 297 and sh 1
                        // the text must sit under origin Y minus 297, otherwise a failure is
                        // recorded.
                        bool below = p.Y - origin.Y < -sheet.Drawing.Height * sh;
                        log.AppendLine($"{Str.Text8443()}{FormatDistance((p.X - origin.X) / sh)}{Str.GetString149()}{FormatDistance((p.Y - origin.Y) / sh)}{Str.Text8444()}{(below ? Str.Text8446() : Str.Text8445())}");
                        if (!below) bad.Add(Str.Text8447());
                    }
                    tr.Commit();
                }
                // Any LastFit message matching the prefix counts as a failure.
                if (BlockTools.LastFit.Any(cache.StartsWithPrefixB)) bad.Add(Str.Text8448());
                var unc = sheet.Drawing.Elements.Where(cache.RoleStartsWithPrefix).Select(cache.AttributeOrDefault).FirstOrDefault();
                log.AppendLine($"{Str.Text8449()}{unc}{Str.Text644()}");
                // A non-empty attribute on the first matching element is a failure; null or empty
                // passes.
                if (!string.IsNullOrEmpty(unc)) bad.Add(Str.Text8450());
                int multi = sheet.Drawing.Elements.Count(cache.SymbolStartsWithPrefix);
                log.AppendLine($"{Str.Text8451()}{multi}{Str.Text1342()}" + string.Join(Str.GetString223(), sheet.Drawing.Elements.Where(cache.SymbolHasPrefix).GroupBy(cache.SymbolText).Select(cache.GetGroupKey)));
                // Logs the first four columns plus every column passing the kind filter, so a
                // column can appear twice.
                foreach (var c in sheet.Columns.Take(4).Concat(sheet.Columns.Where(cache.IsKindSetColumn))) log.AppendLine($"{Str.Text8452()}{c.Pos}{Str.Text710()}{c.Kind}{Str.Text8453()}{FormatDistance(c.Left)}{Str.Text1339()}{FormatDistance(c.Left + c.Width)}{Str.Text2052()}");
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    // Unlike the later GroupBy maps, ToDictionary throws when two objects share a
                    // role name.
                    var tables = EkScheme.Existing(doc, tr, SheetKey(tp)).Where(cache.GetInstallationName).ToDictionary(t => t.Item2, t => (Table)tr.GetObject(t.Item1, OpenMode.ForRead));
                    if (!tables.TryGetValue(Str.Text8454(), out var ppTable)) bad.Add(Str.Text8455());
                    else
                    {
                        // Expected size is the model's row heights and column widths scaled to
                        // drawing units, compared with a 0.05 paper mm tolerance.
                        var expH = sheet.Rows.Sum(r => r.H) * sh;
                        var expW = sheet.Columns.Sum(c => c.Width) * sh;
                        log.AppendLine($"{Str.Text8456()}{ppTable.Rows.Count}{Str.Text8402()}{ppTable.Columns.Count}{Str.Text4577()}{FormatDistance(ppTable.Height / sh)}{Str.Text8457()}{FormatDistance(expH / sh)}{Str.Text8102()}{FormatDistance(ppTable.Width / sh)}{Str.Text8458()}{FormatDistance(expW / sh)}{Str.Text8459()}{(tables.ContainsKey(Str.Text8460()) ? Str.Text8461() : Str.Text522())}");
                        if (Math.Abs(ppTable.Height - expH) > 0.05 * sh) bad.Add(Str.Text8462() + FormatDistance(ppTable.Height / sh) + Str.Text8463() + FormatDistance(expH / sh));
                        if (Math.Abs(ppTable.Width - expW) > 0.05 * sh) bad.Add(Str.Text8464());
                        // Rows are paired by index, so table row i is taken to be sheet row i;
                        // mismatches here are only logged, not counted as failures.
                        for (int i = 0; i < ppTable.Rows.Count; i++) if (Math.Abs(ppTable.Rows[i].Height - sheet.Rows[i].H * sh) > 0.05 * sh) log.AppendLine($"{Str.Text8465()}{i}{Str.Text710()}{sheet.Rows[i].Key}{Str.Text2243()}{FormatDistance(ppTable.Rows[i].Height / sh)}{Str.Text8463()}{FormatDistance(sheet.Rows[i].H)}");
                    }
                    // The first matching object is opened as an Entity and later cast to
                    // BlockReference for its insertion point.
                    var vaBr = EkScheme.Existing(doc, tr, SheetKey(tp)).Where(cache.HasTagKindX).Select(t => tr.GetObject(t.Item1, OpenMode.ForRead) as Entity).FirstOrDefault();
                    if (vaBr != null && tables.TryGetValue(Str.Text8460(), out var slot))
                    {
                        var r = vaBr.GeometricExtents; var sr = slot.GeometricExtents;
                        // e0 and e1 are the block's left edge and insertion X, s0 and s1 the slot
                        // table's left and right edges, all in paper mm from the origin; each pair
                        // must agree within 0.2 mm.
                        double e0 = (r.MinPoint.X - origin.X) / sh, e1 = (((BlockReference)vaBr).Position.X - origin.X) / sh, s0 = (sr.MinPoint.X - origin.X) / sh, s1 = (sr.MaxPoint.X - origin.X) / sh;
                        log.AppendLine($"{Str.Text8466()}{FormatDistance(e0)}{Str.Text1339()}{FormatDistance(e1)}{Str.Text8467()}{FormatDistance(s0)}{Str.Text1339()}{FormatDistance(s1)}{Str.Text2052()}");
                        if (Math.Abs(e0 - s0) > .2 || Math.Abs(e1 - s1) > .2) bad.Add($"{Str.Text8468()}{FormatDistance(s0)}{Str.Text1339()}{FormatDistance(s1)}{Str.Text3892()}{FormatDistance(e0)}{Str.Text1339()}{FormatDistance(e1)}{Str.Text2066()}");
                    }
                    tr.Commit();
                }
                // The role keys below index line columns 2 and 3, so at least four line columns
                // are needed or the run ends in the catch.
                var lineColumns = sheet.Columns.Where(cache.IsColumnKindC).ToList();
                var first = sheet.Columns.First(cache.IsColumnKindD);
                var l3 = Str.Text6444() + lineColumns[2].Feeder.Id + Str.Text6446();
                var l4 = Str.Text6444() + lineColumns[3].Feeder.Id + Str.Text6446();
                var va = Str.Text7201() + first.Source.Id + Str.Text8469();
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    // GroupBy then First keeps the first object for a repeated role instead of
                    // throwing.
                    var byRole = EkScheme.Existing(doc, tr, SheetKey(tp)).GroupBy(t => t.Item2).ToDictionary(g => g.Key, g => g.First().Item1);
                    // Each call gets a role key, a tag string and an expected string along with
                    // the log, failure list and open transaction.
                    ValidateRoleBlock(l3, Str.Text8470(), Str.Text8471(), log, bad, tr, byRole);
                    ValidateRoleBlock(va, Str.Text7218(), Str.Text8472(), log, bad, tr, byRole);
                    ValidateRoleBlock(l4, Str.Text7218(), Str.Text8473(), log, bad, tr, byRole);
                    tr.Commit();
                }
                sw.Restart();
                // Placement repeated at the same origin with the same data; the checks from here
                // on use this second sheet.
                var res2 = PlaceSheetDrawings(doc, s, tp, origin, null);
                var sheet2 = res2.Item1;
                int lines2 = res2.Item2;
                log.AppendLine($"{Str.Text8474()}{lines2}{Str.GetString223()}{sw.ElapsedMilliseconds}{Str.Text3918()}");
                // Only notes passing the filter are logged this time.
                foreach (var n in sheet2.Drawing.Notes.Where(cache.StartsWithOrContains)) log.AppendLine(Str.Text8439() + n);
                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    // Read again after the second placement to see what the stored record now
                    // holds.
                    var tpNow = FeedChecks.All(doc, tr).First(x => x.Name == tp.Name);
                    var ru = tpNow.RuOrDefault();
                    // A handle that does not resolve or a line that cannot be read yields false,
                    // which is recorded as a failure below.
                    bool unzOn = CableLayout.ReadLine(tr, CableLayout.HandleToId(doc, lineColumns[2].Feeder.Id))?.Feeder?.Unz ?? false;
                    bool withdrawable = ru.Sources.First(x => x.Id == first.Source.Id).Apparatus.Withdrawable;
                    // A missing override falls back to the default string, which then faces the
                    // prefix check.
                    var unzText = ru.SheetOverrides.TryGetValue(l4, out var u) ? u : Str.GetString30();
                    log.AppendLine($"{Str.Text8475()}{lineColumns[2].Feeder.Name}{Str.Text1344()}{(unzOn ? Str.Text520() : Str.Text522())}{Str.Text525()}{first.Pos}{Str.Text8476()}{(withdrawable ? Str.Text520() : Str.Text522())}{Str.Text8477()}{lineColumns[3].Feeder.Name}{Str.Text815()}{unzText}{Str.Text644()}");
                    if (!unzOn) bad.Add(Str.Text8478());
                    bool isBreaker = ru.Sources.First(x => x.Id == first.Source.Id).Apparatus.Kind == Str.Text6427();
                    var vaText = ru.SheetOverrides.TryGetValue(va, out var a) ? a : Str.GetString30();
                    log.AppendLine($"{Str.Text8479()}{first.Pos}{Str.Text8480()}{(isBreaker ? Str.Text8482() : Str.Text8481())}{Str.Text8483()}{vaText}{Str.Text644()}");
                    // For a breaker, withdrawable is the failure; for any other kind, override
                    // text lacking the prefix is.
                    if (isBreaker ? withdrawable : !vaText.StartsWith(Str.Text8484(), StringComparison.Ordinal)) bad.Add(Str.Text8485());
                    if (!unzText.StartsWith(Str.Text8486(), StringComparison.Ordinal)) bad.Add(Str.Text8487());
                    if (ru.SheetOverrides.Values.Any(cache.ContainsMarker2)) bad.Add(Str.Text8488());
                    var byRole = EkScheme.Existing(doc, tr, SheetKey(tp)).GroupBy(t => t.Item2).ToDictionary(g => g.Key, g => g.First().Item1);
                    // The context carries the role map and the second sheet, and the transaction
                    // travels by reference in AcadContext.
                    var cellContext = new SheetCellContext { byRole = byRole, Context = new SheetMatchContext { sheet2 = sheet2 } };
                    var acad = new AcadContext { tr = tr };
                    log.AppendLine($"{Str.Text8489()}{l3}{Str.Text8490()}{cellContext.ReadAttribute(l3, Str.Text8470(), ref acad)}{Str.Text525()}{va}{Str.Text8491()}{cellContext.ReadAttribute(va, Str.Text7218(), ref acad)}{Str.Text525()}{l4}{Str.Text8491()}{cellContext.ReadAttribute(l4, Str.Text7218(), ref acad)}");
                    // Each attribute is read again for the comparison, independent of the logged
                    // values.
                    if (cellContext.ReadAttribute(l3, Str.Text8470(), ref acad) != Str.Text8471() || cellContext.ReadAttribute(va, Str.Text7218(), ref acad) != Str.Text8472() || cellContext.ReadAttribute(l4, Str.Text7218(), ref acad) != Str.Text8473()) bad.Add(Str.Text8492());
                    var table2 = sheet2.Drawing.Tables.Single(cache.IsTableRole);
                    // Cell at the band row found by the key filter and the column of the third
                    // line column's feeder; FindIndex returning -1 would fail the indexing.
                    var unzCell = table2.Rows[sheet2.Rows.FindIndex(cache.IsBandKeyA)][sheet2.Columns.FindIndex(c => c.Feeder?.Id == lineColumns[2].Feeder.Id)];
                    log.AppendLine($"{Str.Text8493()}{lineColumns[2].Feeder.Name}{Str.Text815()}{unzCell}{Str.Text644()}");
                    if (!unzCell.StartsWith(Str.Text5313(), StringComparison.Ordinal)) bad.Add(Str.Text8494());
                    var vaCol = sheet2.Columns.FindIndex(c => c.Feeder?.Id == lineColumns[3].Feeder.Id);
                    // One substring is replaced before the ending check below.
                    var snCell = table2.Rows[sheet2.Rows.FindIndex(cache.IsBandKeyB)][vaCol].Replace(Str.GetString63(), Str.GetString53());
                    // The questionnaire is rebuilt from a model of the re-read record, using the
                    // second sheet's columns and the scheme rules.
                    var q = KtpQuestionnaire.Build(BuildSheetModel(doc, tr, s, tpNow), sheet2.Columns, EkScheme.Rules());
                    // Takes the first table row that mentions this column's position, or a fixed
                    // fallback when none does.
                    var colText = q.Tables.Where(cache.TableRoleHasPrefix).SelectMany(t => t.Rows).Where(r => r.Contains(sheet2.Columns[vaCol].Pos)).Select(cache.ColumnThreeText).FirstOrDefault() ?? Str.Text3465();
                    var svcText = q.Tables.Where(cache.TableRoleHasPrefixB).SelectMany(t => t.Rows).Where(cache.RowTypeMatches).Select(cache.ColumnTwoText).FirstOrDefault() ?? Str.Text3465();
                    log.AppendLine($"{Str.Text8495()}{sheet2.Columns[vaCol].Pos}{Str.Text8496()}{snCell}{Str.Text8497()}{colText}{Str.Text8498()}{svcText}{Str.Text644()}");
                    if (!snCell.EndsWith(Str.Text8499(), StringComparison.Ordinal) || !colText.Contains(Str.Text8499()) || !svcText.Contains(sheet2.Columns[vaCol].Pos)) bad.Add(Str.Text8500());
                    // With no column passing the filter, ec is -1 and a failure is recorded
                    // instead of these cell checks.
                    var ec = sheet2.Columns.FindIndex(cache.HasRelease);
                    if (ec >= 0)
                    {
                        var row = q.Tables.Where(cache.TableRoleHasPrefixC).SelectMany(t => t.Rows).FirstOrDefault(r => r.Contains(sheet2.Columns[ec].Pos));
                        var cells = row?.Select(NormalizeText).ToArray();
                        cellContext.Table = table2;
                        cellContext.CellColumn = ec;
                        // Cells 3, 5 and 6 are read whenever a row is found, so such a row needs
                        // at least seven cells.
                        log.AppendLine($"{Str.Text8501()}{sheet2.Columns[ec].Pos}{Str.Text8502()}{cellContext.LookupCell(Str.Text8503())}{Str.Text8504()}{cellContext.LookupCell(Str.Text8505())}{Str.Text8506()}{cellContext.LookupCell(Str.Text8507())}{Str.Text8508()}{(cells != null ? cells[3] : null)}{Str.Text8509()}{(cells != null ? cells[5] : null)}{Str.Text8510()}{(cells != null ? cells[6] : null)}{Str.Text644()}");
                        if (cellContext.LookupCell(Str.Text8503()) != Str.Text8511() || cellContext.LookupCell(Str.Text8505()) != Str.Text8512() || !cellContext.LookupCell(Str.Text8507()).Contains(Str.Text8513()) || cells == null || cells[5] != Str.Text8511() || !cells[3].Contains(Str.Text8514())) bad.Add(Str.Text8515());
                    }
                    else bad.Add(Str.Text8516());
                    var frRow = table2.Rows[sheet2.Rows.FindIndex(cache.IsBandKeyC)];
                    // Logs up to the first eight columns as position and cell text pairs.
                    log.AppendLine(Str.Text8517() + string.Join(Str.Text1377(), sheet2.Columns.Select((c, i) => c.Pos + ":" + frRow[i]).Take(8)));
                    // Fails only when some column matches the device type filter and every cell in
                    // this row is empty.
                    if (sheet2.Columns.Any(cache.FeederDeviceTypeMatches) && frRow.All(string.IsNullOrEmpty)) bad.Add(Str.Text8518());
                    // Flattens the table into text, row and column triples and keeps those passing
                    // the filter; any hit is a failure, listing at most five.
                    var ef = table2.Rows.SelectMany((r, row) => r.Select((c, col) => (c, row, col))).Where(cache.CalcLineName).ToList();
                    log.AppendLine($"{Str.Text8519()}{ef.Count}{Str.Text8520()}{(sheet2.Rows.Any(cache.IsBandKeyD) ? Str.Text3300() : Str.Text522())}");
                    if (ef.Count > 0) bad.Add(Str.Text8521() + string.Join(Str.GetString223(), ef.Take(5).Select(p => sheet2.Rows[p.row].Key + ":" + sheet2.Columns[p.col].Pos)));
                    tr.Commit();
                }
            }
            // File size in KiB by integer division: 1536000 bytes log as 1500.
            log.AppendLine($"{Str.Text8522()}{new FileInfo(BlockTools.FilePath).Length / 1024}{Str.Text8523()}");
            log.AppendLine(bad.Count == 0 ? Str.Text2115() : Str.Text2116() + string.Join(Str.Text525(), bad));
        }
        catch (System.Exception ex) { log.AppendLine(Str.Text2116() + ex); }
        finally { DrawingMath.Override = null; }
        // The folder comes from the environment variable or the temp path; UTF8Encoding(true)
        // writes a byte order mark, and this line runs after the catch, so exception text is saved
        // too.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(Str.Text2088()) ?? Path.GetTempPath(), Str.Text8524()), log.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage(Str.Text8525());
    }

    /// <summary>A size or coordinate for the sheet log.</summary>
    private static string FormatDistance(double v) => App.Num(v);
}
