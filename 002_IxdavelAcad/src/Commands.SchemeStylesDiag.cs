/*
 * Two AutoCAD diagnostic commands each collect findings in a StringBuilder and an error list. They
 * write the result as a text file into the directory named by an environment variable, or the temp
 * path if it is unset, and then notify the user in the editor. DiagP206 derives one view angle,
 * first from a polyline found by handle and then from scheme MText. It carries that angle in a
 * shared AngleState2 passed by ref to GetRotatedBounds and UnrotatePointTo3d. For each record it
 * measures the existing scheme, inserts a second scheme beside it and checks the new polylines'
 * styles. DiagP207 runs optional stages switched on by environment variables and routes host error
 * reports into its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Support;

namespace Ixdavel.Acad;

/// <summary>Команды AutoCAD.</summary>
public partial class Commands
{
    /// <summary>Диагностика П-206: дамп полилиний и схем ЭК.</summary>
    [CommandMethod("NZ_DIAG_P206")]
    public void DiagP206()
    {
        Database db = Doc.Database;
        StringBuilder log = new();
        List<string> errors = new();
        try
        {
            // The angle starts at zero, so bounds are taken unrotated when neither source below
            // supplies an angle.
            AngleState2 state = default;
            ProjectSettings s = ProjectSettings.Load(db);
            double u = s.UnitsPerPaperMm;
            state.angle = 0;
            log.AppendLine($"{StringTable.GetString8575()}{FormatWidth(u)}{StringTable.GetString8215()}{FormatWidth(s.RouteLtScale)}{StringTable.GetString8216()}{FormatWidth(db.Ltscale)}");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Each of the four handles is resolved separately. A handle that is missing or is
                // not an Entity is logged and skipped, so one absent object does not stop the
                // dump.
                foreach (string handle in new[] { StringTable.GetString8576(), StringTable.GetString8577(), StringTable.GetString8578(), StringTable.GetString8579() })
                {
                    ObjectId id = CableLayout.HandleToId(db, handle);
                    if (id.IsNull || tr.GetObject(id, OpenMode.ForRead) is not Entity e)
                    {
                        log.AppendLine($"{handle}{StringTable.GetString506()}");
                        continue;
                    }
                    // The linetype name comes from the entity's own linetype record, so a ByLayer
                    // entity reports the ByLayer record rather than the layer's linetype.
                    string lt = ((LinetypeTableRecord)tr.GetObject(e.LinetypeId, OpenMode.ForRead)).Name;
                    log.AppendLine($"{handle}{StringTable.GetString1342()}{e.GetType().Name}{StringTable.GetString8580()}{e.Layer}{StringTable.GetString8581()}{e.Color}{StringTable.GetString3409()}{lt}{StringTable.GetString3221()}{FormatWidth(e.LinetypeScale)}{StringTable.GetString3678()}{e.LineWeight}{(e is Polyline pl ? StringTable.GetString2091() + pl.NumberOfVertices : StringTable.GetString30())}");
                    // Only the first handle sets the angle, and only when it is a polyline. Its
                    // first segment gives atan2(dy, dx); for example, vertices (0,0) and (10,10)
                    // give π/4. The code assumes the polyline has at least two vertices.
                    if (handle == StringTable.GetString8576() && e is Polyline axis)
                    {
                        state.angle = Math.Atan2(axis.GetPoint2dAt(1).Y - axis.GetPoint2dAt(0).Y, axis.GetPoint2dAt(1).X - axis.GetPoint2dAt(0).X);
                    }
                }
                tr.Commit();
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Every record's scheme entities are scanned, and each MText on the matching layer
                // overwrites the angle. The last one found therefore wins over the polyline angle
                // above.
                foreach (TpRecord t in FeedChecks.All(db, tr))
                {
                    string code = CableLayout.HandleOf(t.Id);
                    foreach ((ObjectId id, string layer) in EkScheme.Existing(db, tr, code))
                    {
                        if (layer == StringTable.GetString8582() && tr.GetObject(id, OpenMode.ForRead) is MText mt)
                        {
                            state.angle = Math.Atan2(mt.Direction.Y, mt.Direction.X);
                        }
                    }
                }
                tr.Commit();
            }
            // The angle is logged in degrees, for example π/2 → 90.
            log.AppendLine($"{StringTable.GetString8583()}{FormatWidth(state.angle * 180 / Math.PI)}{StringTable.GetString3504()}");

            // The records are materialised in a short transaction first, so that each record can
            // then get its own transaction and commit its insertion independently.
            List<TpRecord> tpList;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                tpList = FeedChecks.All(db, tr).ToList();
                tr.Commit();
            }
            foreach (TpRecord t in tpList)
            {
                string code = CableLayout.HandleOf(t.Id);
                using Transaction tr = db.TransactionManager.StartTransaction();
                List<ObjectId> all = EkScheme.Existing(db, tr, code).Select(x => x.Item1).ToList();
                // A record with no existing scheme entities is committed empty and skipped, so
                // GetRotatedBounds never receives an empty list.
                if (all.Count == 0)
                {
                    tr.Commit();
                    continue;
                }
                (double minX, double minY, double maxX, double maxY) r0 = GetRotatedBounds(all, tr, ref state);
                log.AppendLine($"{t.Name}{StringTable.GetString8584()}{FormatWidth(r0.minX)}{StringTable.GetString149()}{FormatWidth(r0.minY)}{StringTable.GetString1344()}{FormatWidth(r0.maxX)}{StringTable.GetString149()}{FormatWidth(r0.maxY)}");
                // The entity under the first handle is measured with the same angle state, so its
                // bounds can be compared with the scheme's bounds in the log.
                ObjectId plan = CableLayout.HandleToId(db, StringTable.GetString8576());
                if (!plan.IsNull)
                {
                    (double minX, double minY, double maxX, double maxY) pr = GetRotatedBounds(
            new ObjectId[] { plan }, tr, ref state);
                    log.AppendLine($"{StringTable.GetString8585()}{FormatWidth(pr.minX)}{StringTable.GetString149()}{FormatWidth(pr.minY)}{StringTable.GetString1344()}{FormatWidth(pr.maxX)}{StringTable.GetString149()}{FormatWidth(pr.maxY)}");
                }
                KlPlan kl = CableLayout.Plan(db, tr, s);
                List<(CalcInput, CalcResult)> tp = EkScheme.Calc(db, tr, s, t, kl);
                Ixdavel.Core.Scheme.OneLineDrawing model = Ixdavel.Core.Scheme.OneLineLayout.Build(EkScheme.Model(db, tr, s, t, kl, tp), EkScheme.Rules());
                // The new table origin sits 60 paper millimetres right of the scheme's top-right
                // corner. With u = 100 drawing units per paper mm, that is 6000 units past maxX at
                // the same maxY. The point is still in the rotated frame and is converted back on
                // the next line.
                var tblClr = new Point2d(r0.maxX + 60 * u, r0.maxY);
                Point3d tblO = UnrotatePointTo3d(tblClr.X, tblClr.Y, ref state);
                // The set of tables taken before insertion is handed to Tables.ToView together
                // with the origin and angle.
                HashSet<ObjectId> before3 = Tables.Snapshot(db, tr);
                // The second scheme is inserted under the record's code plus a suffix, with an
                // empty table list.
                EkScheme.Insert(db, tr, s, code + StringTable.GetString8586(), model, new List<Ixdavel.Core.Scheme.OneLineTable>(), tblO);
                Tables.ToView(db, tr, before3, tblO, state.angle);
                // The entities of the inserted scheme are read back under the suffixed code. Their
                // bounds and count are logged, and they are the ones whose styles are checked
                // below.
                List<ObjectId> all1 = EkScheme.Existing(db, tr, code + StringTable.GetString8586()).Select(x => x.Item1).ToList();
                (double minX, double minY, double maxX, double maxY) r1 = GetRotatedBounds(all1, tr, ref state);
                log.AppendLine($"{StringTable.GetString8587()}{FormatWidth(r1.minX)}{StringTable.GetString149()}{FormatWidth(r1.minY)}{StringTable.GetString1344()}{FormatWidth(r1.maxX)}{StringTable.GetString149()}{FormatWidth(r1.maxY)}{StringTable.GetString6549()}{all1.Count}");
                foreach (ObjectId id in all1)
                {
                    // Only polylines whose layer starts with the prefix are considered, and of
                    // those only the two exact layers tested next.
                    if (tr.GetObject(id, OpenMode.ForRead) is Polyline pl && pl.Layer.StartsWith(StringTable.GetString8588(), StringComparison.Ordinal))
                    {
                        if (pl.Layer == StringTable.GetString8589() || pl.Layer == StringTable.GetString8590())
                        {
                            LayerTableRecord ly = (LayerTableRecord)tr.GetObject(pl.LayerId, OpenMode.ForRead);
                            string lt = ((LinetypeTableRecord)tr.GetObject(pl.LinetypeId, OpenMode.ForRead)).Name;
                            LinetypeTableRecord ltr = (LinetypeTableRecord)tr.GetObject(pl.LinetypeId, OpenMode.ForRead);
                            // Dash and gap are converted to paper millimetres: the linetype's
                            // first element × the entity linetype scale × the global LTSCALE ÷ u.
                            // For example, 5 × 2 × 1 ÷ 1 = 10. AutoCAD stores spaces as negative
                            // lengths, so the second element is negated to get a positive gap.
                            // Missing elements give 0.
                            double dash = ltr.NumDashes > 0 ? ltr.DashLengthAt(0) * pl.LinetypeScale * db.Ltscale / u : 0, gap = ltr.NumDashes > 1 ? -ltr.DashLengthAt(1) * pl.LinetypeScale * db.Ltscale / u : 0;
                            // Only closed polylines on the first layer get their own bounds line.
                            if (pl.Layer == StringTable.GetString8589() && pl.Closed)
                            {
                                (double minX, double minY, double maxX, double maxY) vr = GetRotatedBounds(
                        new[] { id }, tr, ref state);
                                log.AppendLine($"{StringTable.GetString8591()}{FormatWidth(vr.minX)}{StringTable.GetString149()}{FormatWidth(vr.minY)}{StringTable.GetString1344()}{FormatWidth(vr.maxX)}{StringTable.GetString149()}{FormatWidth(vr.maxY)}");
                            }
                            log.AppendLine($"{StringTable.GetString1341()}{pl.Layer}{StringTable.GetString8592()}{pl.NumberOfVertices}{StringTable.GetString8593()}{pl.Color}{StringTable.GetString8594()}{ly.Color}{StringTable.GetString8595()}{ly.LineWeight}{StringTable.GetString3409()}{lt}{StringTable.GetString3221()}{FormatWidth(pl.LinetypeScale)}{StringTable.GetString8596()}{FormatWidth(dash)}{StringTable.GetString2726()}{FormatWidth(gap)}{StringTable.GetString8597()}{FormatWidth(db.Ltscale)}");
                            // The expected dash is CorridorGapM on one layer and 10 on the other,
                            // each multiplied by RouteLtScale. With RouteLtScale 1 on the second
                            // layer, the dash must be 10 within 1e-6.
                            if (Math.Abs(dash - (pl.Layer == StringTable.GetString8590() ? CorridorGapM : 10) * s.RouteLtScale) > 1e-6)
                            {
                                errors.Add(pl.Layer + StringTable.GetString8598() + FormatWidth(dash) + StringTable.GetString2052());
                            }
                            if (pl.Layer == StringTable.GetString8589())
                            {
                                // The layer record, not the entity, must carry colour index 1,
                                // lineweight 0.09 mm and the named linetype; otherwise one fixed
                                // message is added.
                                if (ly.Color.ColorIndex != 1 || ly.LineWeight != LineWeight.LineWeight009 || lt != StringTable.GetString8599())
                                {
                                    errors.Add(StringTable.GetString8600());
                                }
                            }
                            if (pl.Layer == StringTable.GetString8590())
                            {
                                // For the other layer only the layer's colour index and the
                                // linetype name are checked; the lineweight is not.
                                if (ly.Color.ColorIndex != 116 || lt != StringTable.GetString8601())
                                {
                                    errors.Add(StringTable.GetString8602());
                                }
                            }
                            // Any entity colour other than ByLayer is reported, because it would
                            // override the layer colour checked above.
                            if (!pl.Color.IsByLayer)
                            {
                                errors.Add(pl.Layer + StringTable.GetString8603());
                            }
                        }
                    }
                }
                tr.Commit();
            }
            // The same message can repeat for many polylines and records, so the errors are
            // de-duplicated before joining.
            log.AppendLine((errors.Count == 0) ? StringTable.GetString2115() : StringTable.GetString2116() + string.Join(StringTable.GetString525(), errors.Distinct()));
        }
        catch (System.Exception ex)
        {
            // Any exception ends the checks but is appended to the log, so the report file is
            // still written below.
            log.AppendLine(StringTable.GetString2116() + ex);
        }
        string tf = System.IO.Path.Combine(Environment.GetEnvironmentVariable(StringTable.GetString2088()) ?? System.IO.Path.GetTempPath(), StringTable.GetString8604());
        // UTF8Encoding(true) writes a byte-order mark at the start of the file.
        System.IO.File.WriteAllText(tf, log.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage(StringTable.GetString8605());
    }

    /// <summary>Диагностика П-207: миграция маркеров и перенумерация листов.</summary>
    [CommandMethod("NZ_DIAG_P207")]
    public void DiagP207()
    {
        Database db = Doc.Database;
        StringBuilder log = new();
        List<string> errors = new();
        // Marks in the report that a stage has run, with the errors reported up to then.
        void MarkStage(string stage) => log.AppendLine(stage + ": " + errors.Count);
        try
        {
            // When this environment variable is non-empty, it names a section to configure before
            // any stage runs.
            string? dev = Environment.GetEnvironmentVariable(StringTable.GetString8606());
            if (dev is not null && dev.Length > 0)
            {
                App.ConfigureSheetHost();
                // That section and one fixed id are registered only if they are absent, each with
                // an empty list and a predicate that always returns true.
                foreach (string id2 in new[] { dev, StringTable.GetString107() })
                {
                    if (!Sections.Ids.Contains(id2))
                    {
                        Sections.Register(id2, id2, StringTable.GetString8607(), Array.Empty<string>(), null, () => true);
                    }
                }
                // The AppDomain slot holds a dictionary of per-key dictionaries. If the chosen
                // section has an entry, a loader returning ProjectCard.Load for a database is
                // stored in it.
                if (AppDomain.CurrentDomain.GetData(StringTable.GetString686()) is Dictionary<string, Dictionary<string, object>> ms && ms.TryGetValue(dev, out Dictionary<string, object>? p))
                {
                    p[StringTable.GetString234()] = (Func<Database, Dictionary<string, string>>)(d => Ixdavel.Acad.ProjectCard.Load(d));
                }
                Sections.Switch(dev);
                _ = log.AppendLine($"{StringTable.GetString8608()}{dev}{StringTable.GetString8609()}{string.Join(StringTable.GetString223(), Sections.Ids)}{StringTable.GetString371()}");
            }
            // Every entry in that slot gets a callback that appends to this command's error list.
            // Each message is prefixed with the entry's key and, when there is an exception, its
            // type name and message.
            if (AppDomain.CurrentDomain.GetData(StringTable.GetString686()) is Dictionary<string, Dictionary<string, object>> reg)
            {
                foreach (KeyValuePair<string, Dictionary<string, object>> kv in reg)
                {
                    string who = kv.Key;
                    kv.Value[StringTable.GetString681()] = new Action<string, System.Exception?>((msg, ex) =>
                        errors.Add(who + StringTable.GetString8919() + msg + (ex is null ? "" : StringTable.GetString8921() + ex.GetType().Name + StringTable.GetString8923() + ex.Message)));
                }
            }

            // The previous reporter is kept and put back after the stages, while host reports in
            // the meantime go into the error list.
            Action<string, System.Exception?>? oldR = SheetHost.Report;
            SheetHost.Report = (msg, ex) =>
                errors.Add(msg + (ex is null ? "" : StringTable.GetString8925() + ex.GetType().Name + StringTable.GetString8923() + ex.Message));
            MarkStage(StringTable.GetString5531());
            // Each stage runs only when its environment variable equals the same fixed string, so
            // any combination of stages can be chosen.
            if (Environment.GetEnvironmentVariable(StringTable.GetString8610()) == StringTable.GetString13())
            {
                ProjectSettings s = ProjectSettings.Load(db);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    int m = 0;
                    // Model space is walked by id, and erased objects and those of another DXF
                    // class are skipped before opening, which avoids opening unrelated objects.
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        if (id.IsErased || id.ObjectClass.DxfName != StringTable.GetString454())
                        {
                            continue;
                        }
                        DBObject o = tr.GetObject(id, OpenMode.ForRead);
                        // Only objects whose stored data exists and whose tag key holds the
                        // expected value are migrated. That key and one more are removed, a third
                        // is set, and the data is written back under the same name.
                        Dictionary<string, string>? d = NzStore.Read(tr, o);
                        if (d is null || d.GetValueOrDefault(StringTable.GetString1397()) != StringTable.GetString2786())
                        {
                            continue;
                        }

                        // The object was opened for read, so it must be upgraded before
                        // NzStore.Write changes it.
                        o.UpgradeOpen();
                        _ = d.Remove(StringTable.GetString1397());
                        _ = d.Remove(StringTable.GetString2322());
                        d[StringTable.GetString4370()] = StringTable.GetString30();
                        NzStore.Write(tr, o, StringTable.GetString2786(), d);
                        m++;
                    }

                    // The migrated count and the result of UpdateDocuments2 are logged inside the
                    // same transaction, before the commit.
                    _ = log.AppendLine($"{StringTable.GetString5537()}{m}{StringTable.GetString5538()}{UpdateDocuments2(db, tr, s)}");
                    tr.Commit();
                }
                MarkStage(StringTable.GetString8611());
            }
            if (Environment.GetEnvironmentVariable(StringTable.GetString8612()) == StringTable.GetString13())
            {
                // DiagP194 is expected to leave its report in the same directory. From that file
                // only the part before the first ';' of the first line with the given prefix is
                // copied. If no such line exists, nothing is appended after the label.
                DiagP194();
                string rf = System.IO.Path.Combine(Environment.GetEnvironmentVariable(StringTable.GetString2088()) ?? System.IO.Path.GetTempPath(), StringTable.GetString8270());
                if (System.IO.File.Exists(rf))
                {
                    _ = log.AppendLine(StringTable.GetString8613() + System.IO.File.ReadAllLines(rf).FirstOrDefault(l => l.StartsWith(StringTable.GetString303(), StringComparison.Ordinal))?.Split(';')[0]);
                }
                MarkStage(StringTable.GetString8614());
            }
            if (Environment.GetEnvironmentVariable(StringTable.GetString8615()) == StringTable.GetString13())
            {
                // Sheet renumbering works on the database directly, with no transaction from this
                // method.
                SheetDrawing.Renumber(db);
                MarkStage(StringTable.GetString8616());
            }
            SheetHost.Report = oldR;
            // Unlike DiagP206, the errors here are joined in order without de-duplication, so the
            // stage marks above can be matched against the running count.
            _ = log.AppendLine((errors.Count == 0) ? StringTable.GetString8617() : StringTable.GetString8618() + string.Join(StringTable.GetString346(), errors));
        }
        catch (System.Exception ex)
        {
            _ = log.AppendLine(StringTable.GetString2116() + ex);
        }

        string f = System.IO.Path.Combine(Environment.GetEnvironmentVariable(StringTable.GetString2088()) ?? System.IO.Path.GetTempPath(), StringTable.GetString8619());
        System.IO.File.WriteAllText(f, log.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage(StringTable.GetString8620());
    }

    /// <summary>A scale, width or angle for the log.</summary>
    private static string FormatWidth(double v) => App.Num(v);
}
