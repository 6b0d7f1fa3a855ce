/*
 * Edits element properties and runs an end-to-end self-test in console mode. EditProperties shows
 * a modal PropertiesWindow in a loop and hands each confirmed round to ApplyChanges, which calls
 * the setter and action delegates stored in the rows. SelfTestReal fills a CommandRunner with the
 * document, database, settings, log and failure counter, runs a fixed sequence of labelled steps
 * through it, and writes the log beside the drawing. RunLineTest builds a sample line with poles,
 * consumers and a branch, then checks that entities on RuL_ layers keep ByLayer linetype and
 * colour. The remaining helpers read symbol names, table style names, unit scale and extents.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Reference;
using Obvovio.Acad;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Nothing is shown when App.IsConsole is true, which is the only mode SelfTestReal runs
        /// in. Callers pass at least one id, because ids[0] is read after the palette check.
        /// </summary>
        internal static void EditProperties(ObjectId[] ids)
        {
            if (App.IsConsole)
            {
                return;
            }
            // Each id is mapped through Props.Current so later lookups act on the current object.
            // The same mapping is applied again before every reread and before the action runs.
            ids = ids.Select(Props.Current).ToArray();
            // If the palette takes the selection, no window is opened.
            if (ShowPaletteSelection(ids))
            {
                return;
            }
            // Item2 of the hit holds the element kind that the title logic compares with Drawing
            // constants. A null hit means no recognised element, so the command reports and stops.
            var hit = PropertyHost.Find(ids[0]);
            if (hit == null)
            {
                Report(Strings.NoElementsHere);
                return;
            }
            // A single object gets its full row list and several objects get only their common
            // rows. Each row is a dictionary read here by "Name" and "Value". ApplyChanges also
            // reads the optional "__setter" and "__action" keys.
            var rows = ids.Length == 1 ? PropertyHost.Describe(ids[0]) : PropertyHost.Common(ids);
            string objectLabel = ids.Length > 1
                ? Strings.Several(hit.Value.Item2, ids.Length)
                : Strings.SingleObject;
            string title = ids.Length > 1
                ? (hit.Value.Item2 == Drawing.RuKl
                    ? Strings.TitleLineSection
                    : Strings.TitleSame)
                : (hit.Value.Item2 == Drawing.RuSupport
                    ? Strings.TitleSupport
                    : (hit.Value.Item2 == Drawing.RuEquipmentLegacy
                        ? Strings.TitleBuildingsSection
                        : (hit.Value.Item2 == Drawing.RuKl
                            ? Strings.TitleLineSection
                            : Strings.TitleElement)));
            // For the RuKl kind, Props.DescribeSelection replaces the whole title at any selection
            // size.
            if (hit.Value.Item2 == Drawing.RuKl)
            {
                title = Props.DescribeSelection(ids);
            }
            else if (ids.Length == 1)
            {
                // For one non-RuKl object, the title gains a suffix from the first row found, in
                // priority order: the first literal name, then the second, then the third but only
                // when its value is a non-empty string.
                var p0 = rows.FirstOrDefault((Dictionary<string, object> p) => p["Name"] == "Провод");
                if (p0 != null)
                {
                    title += Strings.Wire + p0["Value"];
                }
                else
                {
                    var p1 = rows.FirstOrDefault((Dictionary<string, object> p) => p["Name"] == "Уровень напряжения, кВ");
                    if (p1 != null)
                    {
                        title += Strings.Voltage + p1["Value"];
                    }
                    else
                    {
                        var p2 = rows.FirstOrDefault((Dictionary<string, object> p) => p["Name"] == "Назначение");
                        if (p2 != null && p2["Value"] is string v && v.Length > 0)
                        {
                            title += Strings.Voltage + v;
                        }
                    }
                }
            }
            // At most 20 rounds are shown, so repeated reopen requests or declined confirmations
            // cannot loop forever. After the last round the method simply ends.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                // From the second round on, rows are rebuilt from the current objects so the
                // window shows what the previous ApplyChanges wrote.
                if (attempt > 0)
                {
                    rows = ids.Length == 1
                        ? PropertyHost.Describe(Props.Current(ids[0]))
                        : PropertyHost.Common(ids.Select(Props.Current).ToArray());
                }
                var win = new PropertiesWindow(title, objectLabel, rows);
                // Any result other than true ends the command without applying this round's
                // changes. Changes written in earlier rounds stay in place.
                if (Modal.Show(win) != true)
                {
                    return;
                }
                // This is read before ApplyChanges. When an action row was chosen, the save
                // question is skipped.
                bool hadAction = win.ActionRow != null;
                ApplyChanges(ids, win);
                // A reopen request shows the window again with fresh rows and skips the save
                // question.
                if (win.Reopen)
                {
                    continue;
                }
                if (!hadAction)
                {
                    // A null question means there is nothing to confirm. Declining the
                    // confirmation reopens the window instead of finishing.
                    string toast = Props.SaveQuestion(ids);
                    if (toast != null && !Dialogs.Confirm(toast + Strings.SaveAgainHint))
                    {
                        continue;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Calls each changed row's setter on every selected object and collects the messages. It
        /// then redraws the screen, reports the collected errors and finally runs the chosen row's
        /// action.
        /// </summary>
        private static void ApplyChanges(ObjectId[] ids, PropertiesWindow win)
        {
            var errs = new List<string>();
            var doc = Doc;
            foreach (var ch in win.Changes)
            {
                var row = ch.Item1;
                var val = ch.Item2;
                // Rows without a "__setter" entry, or whose setter is not a Func<ObjectId, object,
                // string>, are skipped without any message.
                if (!row.TryGetValue("__setter", out var s))
                {
                    continue;
                }
                if (s is System.Func<ObjectId, object, string> f)
                {
                    foreach (var id in ids)
                    {
                        try
                        {
                            // A non-empty return string is an error message. Equal messages are
                            // kept once, so five objects failing the same rule give one line.
                            // Exception lines skip that duplicate check.
                            var m = f(Props.Current(id), val);
                            if (m != null && m.Length > 0 && !errs.Contains(m))
                            {
                                errs.Add(m);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            ErrorLog.Note(ex, Strings.WriteField, Domain.PropertiesCommand);
                            errs.Add(Strings.FieldError + row["Name"] + Strings.Dash + ex.Message);
                        }
                    }
                }
            }
            // The redraw depends only on there being changes, even if every setter failed.
            if (win.Changes.Count > 0)
            {
                doc.Editor.UpdateScreen();
            }
            if (errs.Count > 0)
            {
                Report(string.Join(Strings.Sep, errs));
            }
            // The action runs after all setters, on freshly remapped ids, so it sees the objects
            // as written.
            if (win.ActionRow != null && win.ActionRow.TryGetValue("__action", out var a))
            {
                if (a is System.Action<ObjectId[]> act)
                {
                    act(ids.Select(Props.Current).ToArray());
                }
            }
        }

        /// <summary>
        /// Console-only command. Each RunStep runs one step under a label and records its outcome
        /// in run.log and run.failed. The steps share run.doc, run.db and run.s, so their order
        /// matters.
        /// </summary>
        [CommandMethod("NZ_SELFTEST_REAL")]
        public void SelfTestReal()
        {
            var run = new CommandRunner();
            run.owner9 = this;
            run.doc = Doc;
            run.db = run.doc.Database;
            // In an interactive session the command only shows a message and returns; no report
            // file is written.
            if (!App.IsConsole)
            {
                App.Message(Strings.SelfTestBoth);
                return;
            }
            run.log = new StringBuilder();
            run.failed = 0;
            run.report = Path.ChangeExtension(run.doc.Name, Strings.TxtExt);
            run.s = ProjectSettings.Load(run.db);
            run.log.AppendLine(Strings.Drawing + Path.GetFileName(run.doc.Name)
                + Strings.Autocad + run.db.Insunits
                + Strings.From + (run.s.MetersPerUnit?.ToString() ?? Strings.empty)
                + Strings.Text + run.s.TextHeightM
                + Strings.Load + (run.s.LoadMethod ?? Strings.no)
                + Strings.fact + run.s.IsComplete);

            run.RunStep(Strings.NotLocked, run.WriteCounts);
            bool isEmpty;
            using (var tr = run.db.TransactionManager.StartOpenCloseTransaction())
            {
                // The drawing counts as fresh only when it has no routes and no cable lines. Only
                // then does the common-report step run.
                isEmpty = Drawing.AllRoutes(run.db, tr).Count == 0 && CableLayout.AllLines(run.db, tr).Count == 0;
                tr.Commit();
            }
            if (isEmpty)
            {
                run.RunStep(Strings.FreshDrawing, run.RunCommonReport);
            }

            // Settings are reloaded so every later step uses the values stored after the earlier
            // steps.
            run.s = ProjectSettings.Load(run.db);
            run.RunStep(Strings.Consumer, run.SyncTopology);
            // The calculation runs once per method, each time with its own CalculationRunner.
            // Because run is the job, both results land in the same log and failure count.
            foreach (string m in new[] { LineMaterial.Material, LineMaterial.Insulation })
            {
                var calc = new CalculationRunner();
                calc.job = run;
                calc.method = m;
                calc.job.RunStep(Strings.Material + calc.method, calc.RunCalculation);
            }
            run.RunStep(Strings.KlPole1, run.ScheduleSchemes);
            run.RunStep(Strings.ConsumerMenu, run.ExportXlsx);
            run.RunStep(Strings.Chains, run.UnifyTextStyles);
            // This call is not wrapped in RunStep, so an exception here leaves the command before
            // the report is written.
            App.ConfigureSheetHost();
            run.RunStep(Strings.Rubber, run.ReportExtents);
            run.RunStep(Strings.SheetFrames, run.ReplaceSheetFrames);
            run.RunStep(Strings.SheetList, run.PlaceSheetList);
            run.RunStep(Strings.SheetsPdf, run.ExportSheetsPdf);

            // The final line states either that every check passed or how many failed. The file is
            // written as UTF-8 with a byte order mark.
            run.log.AppendLine(run.failed == 0 ? Strings.AllChecksPassed : Strings.FailedN + run.failed);
            File.WriteAllText(Path.ChangeExtension(run.doc.Name, Strings.TxtExt), run.log.ToString(), new UTF8Encoding(true));
            run.doc.Editor.WriteMessage(Strings.Report + (run.failed == 0 ? Strings.OK : Strings.issues) + Strings.sep);
        }

        /// <summary>
        /// The result is lazy: names are read only when enumerated, so the caller must enumerate it
        /// while tr is still open.
        /// </summary>
        private static IEnumerable<string> SymbolNames(Transaction tr, ObjectId tableId)
        {
            return ((SymbolTable)tr.GetObject(tableId, OpenMode.ForRead))
                .Cast<ObjectId>()
                .Select(delegate (ObjectId id)
                {
                    return ((SymbolTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name;
                });
        }

        /// <summary>
        /// Keys are copied into a list so the names stay usable after the transaction ends.
        /// </summary>
        private static IEnumerable<string> TableStyleNames(Transaction tr, Database db)
        {
            var names = new List<string>();
            foreach (DBDictionaryEntry entry in (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead))
            {
                names.Add(entry.Key);
            }
            return names;
        }

        private static double GetLabelSpacing(Database db, ProjectSettings s)
        {
            // Both values are in metres, so the result is the text height measured in corridor
            // gaps.
            return s.TextHeightM / CorridorGapM;
        }

        private static double GetUnitScale(ProjectSettings s)
        {
            // A missing MetersPerUnit counts as 1. With 0.001 (millimetres) the result is 1000, so
            // 120.0 * mpu means 120 m, which is 120000 drawing units.
            return 1.0 / s.MetersPerUnit.GetValueOrDefault(1.0);
        }

        private static Extents3d GetDrawingExtents(Database db)
        {
            // Extents are recomputed before Extmin and Extmax are read, so they reflect the
            // current entities.
            db.UpdateExt(true);
            return new Extents3d(db.Extmin, db.Extmax);
        }

        /// <summary>
        /// Returns the union of the geometric extents of all routes and cable lines, or null when
        /// none gives extents. Entities that throw while giving extents are skipped.
        /// </summary>
        private static Extents3d? GetEntityExtents(Database db)
        {
            Extents3d? box = null;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in Drawing.AllRoutes(db, tr).Concat(CableLayout.AllLines(db, tr).Select(row => row.Id)))
                {
                    try
                    {
                        Extents3d g = ((Entity)tr.GetObject(id, OpenMode.ForRead)).GeometricExtents;
                        if (!box.HasValue)
                        {
                            box = g;
                        }
                        else
                        {
                            // Extents3d is a struct, so the value is copied, widened and stored
                            // back.
                            Extents3d e = box.Value;
                            e.AddExtents(g);
                            box = e;
                        }
                    }
                    catch
                    {
                    }
                }
                tr.Commit();
            }
            return box;
        }

        /// <summary>
        /// Fills missing settings with defaults and saves them, then builds a sample network around
        /// the drawing centre. The network is a transformer point, a four-vertex line with poles
        /// and service consumers, and a branch from the middle pole ending in a cable consumer. It
        /// counts RuL_ entities not using ByLayer linetype or colour, restores the current linetype
        /// and colour, and throws on any mismatch.
        /// </summary>
        private void RunLineTest(Database db, StringBuilder log)
        {
            var settings = ProjectSettings.Load(db);
            if (settings.MetersPerUnit == null)
            {
                // Millimetre drawings get 0.001 metres per unit; all other units get 1.
                settings.MetersPerUnit = db.Insunits == UnitsValue.Millimeters ? 0.001 : 1.0;
            }
            if (settings.Wind == null)
            {
                settings.Wind = Strings.rm;
            }
            if (settings.Ice == null)
            {
                settings.Ice = Strings.r4;
            }
            if (settings.BuiltUp == null)
            {
                settings.BuiltUp = true;
            }
            if (settings.Section == null)
            {
                settings.Section = 35;
            }
            settings.Save(db);
            // Reloading makes the test use the values as stored, not the in-memory object.
            settings = ProjectSettings.Load(db);
            double mpu = GetUnitScale(settings);
            Extents3d bounds = GetDrawingExtents(db);
            // The centre of the drawing extents at z = 0 anchors all sample geometry.
            Point3d mid = new Point3d((bounds.MinPoint.X + bounds.MaxPoint.X) / 2.0, (bounds.MinPoint.Y + bounds.MaxPoint.Y) / 2.0, 0.0);
            ObjectId roadLayer = ObjectId.Null;
            ObjectId savedLinetype = db.Celtype;
            Color savedColor = db.Cecolor;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                // The first non-dependent linetype with more than one dash, and red (ACI 1), are
                // made current. Objects that took the current linetype or colour instead of
                // ByLayer would then be counted as wrong below.
                foreach (ObjectId lt in (LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead))
                {
                    var rec = (LinetypeTableRecord)tr.GetObject(lt, OpenMode.ForRead);
                    if (rec.NumDashes > 1 && !rec.IsDependent)
                    {
                        roadLayer = lt;
                        break;
                    }
                }
                tr.Commit();
            }
            if (!roadLayer.IsNull)
            {
                db.Celtype = roadLayer;
            }
            db.Cecolor = Color.FromColorIndex(ColorMethod.ByAci, 1);
            ObjectId dashed = db.Celtype;
            Color redColor = db.Cecolor;
            EnsureLabelBlock(db);
            using (OwnStyle.ForActiveDocument())
            {
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                        // The transformer point sits 4 m left of the centre.
                        ObjectId tp = FeedChecks.Insert(db, tr, space, new Point3d(mid.X - 4.0 * mpu, mid.Y, 0.0), FeedChecks.NextTpName(db, tr), settings, false);
                        TpRecord tpr = FeedChecks.Read(tr, tp);
                        tpr.TransformerKey = Strings.kv35er;
                        FeedChecks.Write(db, tr, tpr, settings);
                        // Vertices lie at 0 and 120 m along X, then at 220 and 320 m after a 40 m
                        // rise in Y.
                        Point3d[] pts = new Point3d[4]
                        {
                            new Point3d(mid.X, mid.Y, 0.0),
                            new Point3d(mid.X + 120.0 * mpu, mid.Y, 0.0),
                            new Point3d(mid.X + 220.0 * mpu, mid.Y + 40.0 * mpu, 0.0),
                            new Point3d(mid.X + 320.0 * mpu, mid.Y + 40.0 * mpu, 0.0)
                        };
                        ObjectId klId = FeedChecks.CreateLine(db, tr, FeedChecks.Read(tr, tp), pts, settings, out var name, null);
                        Drawing.PlacePoles(db, tr, klId, settings, true, 1, out SpanLookup spans, out string placement, false, null, null, null, null, null);
                        var tower = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(klId, OpenMode.ForRead), settings).Select(row => row.Item1).ToList();
                        // Every pole except the first gets a service consumer of count 2 with a 16
                        // section and 15 m length, written back to its block reference.
                        foreach (PoleRecord pole5 in tower.Skip(1))
                        {
                            pole5.Consumers = new List<Ixdavel.Core.Loads.Consumer>
                            {
                                new Ixdavel.Core.Loads.Consumer {
                                    Kind = Ixdavel.Core.Loads.ConsumerKind.Service,
                                    Name = Strings.BuildingDots,
                                    Count = 2,
                                    StpRow = Strings.r1,
                                    SpRow = Strings.r2,
                                    ServiceSection = 16,
                                    ServiceLengthM = 15.0
                                }
                            };
                            Drawing.WritePole(tr, (BlockReference)tr.GetObject(pole5.Id, OpenMode.ForWrite), pole5);
                        }
                        // The middle pole is index Count / 2; with 7 poles that is index 3. The
                        // branch runs to a single point 90 m below it.
                        PoleRecord pole = tower[tower.Count / 2];
                        Database db2 = db;
                        Transaction tr2 = tr;
                        PoleRecord fork = Drawing.ReadPole(tr, pole.Id);
                        Point3d[] forkPts = new Point3d[1] { new Point3d(pole.Position.X, pole.Position.Y - 90.0 * mpu, 0.0) };
                        ObjectId branch = Network.CreateBranch(db2, tr2, fork, forkPts, settings, out string branchName, null, 4, false, false);
                        Drawing.PlacePoles(db, tr, branch, settings, true, 1, out spans, out branchName, false, null, null, null, null, null);
                        // The last pole on the branch gets a three-phase 15 kW cable consumer with
                        // cos φ 0.9.
                        PoleRecord last = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(branch, OpenMode.ForRead), settings).Last().Item1;
                        last.Consumers = new List<Ixdavel.Core.Loads.Consumer>
                        {
                            new Ixdavel.Core.Loads.Consumer {
                                Kind = Ixdavel.Core.Loads.ConsumerKind.Cable,
                                Name = Strings.cat1,
                                Phases = 3,
                                PowerKw = 15.0,
                                CosPhi = 0.9,
                                Source = Strings.adj
                            }
                        };
                        Drawing.WritePole(tr, (BlockReference)tr.GetObject(last.Id, OpenMode.ForWrite), last);
                        Labels.Sync(db, tr, settings);
                        log.AppendLine(Strings.psg
                            + name.Replace(Strings.sep, Strings.semi)
                            + Strings.points
                            + tower.Count
                            + Strings.suitable2
                            + placement
                            + Strings.forkAt
                            + pole.Number);
                        tr.Commit();
                    }
            }
            int onLayer = 0;
            int wrong = 0;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    // The layer prefix is matched case-insensitively. Among matching entities, any
                    // that is not ByLayer in linetype or colour counts as wrong.
                    if (ent != null && ent.Layer.StartsWith(Drawing.RuL_, System.StringComparison.OrdinalIgnoreCase))
                    {
                        onLayer++;
                        if (ent.LinetypeId != db.ByLayerLinetype || !ent.Color.IsByLayer)
                        {
                            wrong++;
                        }
                    }
                }
                tr.Commit();
            }
            bool roadKept = db.Celtype == dashed && db.Cecolor.ColorIndex == redColor.ColorIndex;
            log.AppendLine(Strings.road + !roadLayer.IsNull + Strings.wires + onLayer + Strings.awaywrong + wrong + Strings.protected2 + roadKept);
            // The user's linetype and colour are restored before a possible throw, so a failed
            // check does not leave them changed.
            db.Celtype = savedLinetype;
            db.Cecolor = savedColor;
            if (wrong > 0 || !roadKept)
            {
                throw new System.InvalidOperationException(Strings.BrokenLayer);
            }
        }
    }
}
