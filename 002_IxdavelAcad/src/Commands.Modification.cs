/*
 * Builds calculation and document tables from the model and places them in the drawing's model
 * space. Each command computes its data in a short transaction that is committed before any
 * dialog, preview or point pick, then writes the result in a separate transaction.
 * AttachPlacements matches the computed tables against tables already placed in model space, which
 * ScanPlacedTables groups by a stored key. PlaceTables then rebuilds the matched tables in place,
 * erases superseded line tables and stacks the new ones downward from a picked point.
 * PlaceAllTables runs the same path without inserting anything new.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Export;
using Obvovio.Core.Licensing;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Пересобирает ведомость по актуальной модели и расставляет её таблицы
    /// на чертеже после просмотра.
    /// </summary>
    private void UpdateDocumentTables()
    {
        Document doc = Doc;
        Database db = doc.Database;
        var settings = ProjectSettings.Load(db);
        if (!CheckSettingsComplete(settings)) return;
        DocTable all;
        using (Transaction tr0 = db.TransactionManager.StartTransaction())
        {
            // The table is built and the transaction committed before the preview, so no
            // transaction stays open while the user looks at it.
            all = Documents.Sag(db, tr0, settings);
            tr0.Commit();
        }
        // An empty result stops the command with a report, and no preview is shown.
        if (all.Rows.Count == 0)
        {
            Report(StringTable.zc());
            return;
        }

        if (!ShowPreview(all)) return;

        PlaceDocTable(doc, settings, all, StringTable.zE(), null);
    }

    /// <summary>
    /// Таблицы расчёта: выбор таблиц, обновление уже расставленных на месте
    /// и вставка новых в указанную точку.
    /// </summary>
    [CommandMethod("NZ_RASCHET_TABL")]
    public void CalcTables()
    {
        ErrorLog.Run(StringTable.ze(), CalculateAndPlaceTables);
    }

    private void CalculateAndPlaceTables()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        var settings = ProjectSettings.Load(db);

        List<(string File, string Line, DocTable Doc)> calc;
        using (Transaction tr0 = db.TransactionManager.StartTransaction())
        {
            // All calculation happens here, and the transaction is committed before the selection
            // window opens.
            calc = Documents.CalcParts(NetCalc.CalculateAll(db, tr0, settings), settings, false);
            tr0.Commit();
        }
        if (calc.Count == 0)
        {
            Report(StringTable.zF());
            return;
        }

        // The saved kinds are comma-separated and the switched-off entries are pipe-separated.
        // Empty entries are dropped, so empty settings give empty sets.
        var kinds = new HashSet<string>(settings.CalcTableKinds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        var off = new HashSet<string>(settings.CalcTableOff.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));

        // In console mode no window is shown, and the saved selection is used as it is.
        if (!App.IsConsole)
        {
            // состав таблиц в каждой книге — сразу из модели
            var books = new List<(string Heading, List<string> Kinds)>();
            // Distinct headings are taken in order of first appearance. A heading with the xK
            // prefix, or the first heading, starts a new book, and any other heading becomes a
            // kind of the last book. For example, A(xK), b, c, D(xK) gives A:[b,c] and D:[]. A
            // book-starting heading with the Rr prefix gets a fixed title and lists itself as its
            // only kind.
            foreach (var h in calc.Select(c => c.File).Distinct())
            {
                if (h.StartsWith(StringTable.xK(), StringComparison.Ordinal)
                    || books.Count == 0)
                    books.Add((h.StartsWith(StringTable.Rr(), StringComparison.Ordinal)
                        ? StringTable.GetString30() : h,
                        h.StartsWith(StringTable.Rr(), StringComparison.Ordinal)
                            ? new List<string> { h } : new List<string>()));
                else books[^1].Kinds.Add(h);
            }
            // A book with no kinds is kept only when its heading is shorter than 30 characters.
            var win = new CalcTablesWindow(books.Where(b => b.Kinds.Count > 0 || b.Heading.Length < 30)
                .ToList(), kinds, off);
            // Any result other than true ends the command without saving the selection.
            if (Modal.Show(win) != true) return;
            kinds = win.SelectedKinds;
            off = win.Off;
            settings.CalcTableKinds = string.Join(StringTable.GetString149(), kinds);
            settings.CalcTableOff = string.Join(StringTable.GetString150(), off);
            settings.Save(db);
        }

        // The selected kinds are turned into titles through CalcTablesWindow.Kinds. Calculation
        // entries are kept only when their File equals one of those titles.
        var headings = new HashSet<string>(CalcTablesWindow.Kinds.Where(k => kinds.Contains(k.Kind)).Select(k => k.Title));
        var chosen = calc.Where(c => headings.Contains(c.File)).ToList();
        if (chosen.Count == 0)
        {
            Report(StringTable.zf());
            return;
        }

        // Placements are read in their own open-close transaction, before the write transaction
        // starts.
        var placedCalc = GetPlacedTables(db);
        var knownCalc = AttachPlacements(chosen, placedCalc);
        var freshCalc = knownCalc.Where(x => x.PlacedKey == null).ToList();

        Point3d insertCalc = Point3d.Origin;
        int repCalc = 0;

        // A point is asked for only when running interactively and at least one new table exists.
        // Otherwise the insert point stays at the origin.
        if (!App.IsConsole && freshCalc.Count > 0)
        {
            string count = freshCalc.Count != 1
                ? $"{StringTable.zg()}{freshCalc.Count}{StringTable.zH()}"
                : StringTable.zh();
            // The jig previews the first new table at the cursor.
            Point3d? pt = PlaceJig.Pick(ed, StringTable.zG() + count + StringTable.mV(),
                BuildPlacementJig(freshCalc[0].Table.Doc, settings), null);
            // If the pick is cancelled, the new tables are skipped and counted in repCalc, while
            // the placed tables are still updated. For example, with 3 new tables, repCalc becomes
            // 3 and nothing is inserted.
            if (pt == null) { repCalc = freshCalc.Count; freshCalc.Clear(); }
            else insertCalc = pt.Value;
        }

        int updCalc;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            updCalc = PlaceTables(db, tr, settings, knownCalc, placedCalc, freshCalc, insertCalc);
            tr.Commit();
        }

        // When anything was updated or inserted, the message gives both counts and adds the
        // skipped count if it is positive. Otherwise a separate message is shown.
        string msgC = updCalc + freshCalc.Count != 0
            ? $"{StringTable.zI()}{updCalc}{StringTable.zi()}{freshCalc.Count}"
                + (repCalc <= 0
                    ? StringTable.GetString203()
                    : $"{StringTable.zJ()}{repCalc}{StringTable.GetString203()}")
            : StringTable.zj();
        App.Message(msgC);
    }

    /// <summary>Сопоставляет выбранные таблицы с уже расставленными на чертеже.</summary>
    internal static List<((string File, string Line, DocTable Doc) Table, string Key, string PlacedKey)> AttachPlacements(
        List<(string File, string Line, DocTable Doc)> chosen,
        Dictionary<string, (Point3d Origin, List<ObjectId> Ids)> placed)
    {
        // One PlacementState, with fresh ordinal-keyed seen and legacyUsed collections, serves
        // every chosen entry of this call in order.
        var state = new PlacementState
        {
            placed = placed,
            seen = new Dictionary<string, int>(StringComparer.Ordinal),
            legacyUsed = new HashSet<string>(StringComparer.Ordinal)
        };
        return chosen.Select(state.ResolvePole).ToList();
    }

    /// <summary>Обновляет на месте уже расставленные таблицы, удаляет
    /// неактуальные и вставляет новые под точкой <paramref name="insertAt"/>.</summary>
    internal static int PlaceTables(
        Database db, Transaction tr, ProjectSettings settings,
        List<((string File, string Line, DocTable Doc) Table, string Key, string PlacedKey)> known,
        Dictionary<string, (Point3d Origin, List<ObjectId> Ids)> placed,
        List<((string File, string Line, DocTable Doc) Table, string Key, string PlacedKey)> fresh, Point3d insertAt,
        ICollection<string> only = null,
        List<UpdateReport> report = null, List<string> messages = null)
    {
        // The reader uses the caller's transaction to read block names and objects.
        var reader = new BlockNameReader { Transaction = tr };
        int n = 0;
        // Only entries that already have a placement are updated, and only those listed in the
        // only set when it is given. n counts the entries actually rebuilt.
        foreach (var k in known)
        {
            if (k.PlacedKey == null) continue;
            if (only != null && !only.Contains(k.PlacedKey)) continue;
            // The indexer requires every PlacedKey to come from this same placed dictionary.
            DocGroup g = CollectGroup(tr, placed[k.PlacedKey].Ids, k.Key);
            var rows = g.ReadTables(tr);
            // A group with no readable tables is skipped and not counted.
            if (rows.Count == 0) continue;
            // The old rows are captured before PlaceFrames rewrites the group, so the report can
            // compare before and after.
            var oldC = TableDiffReporter.BuildTableRows(rows);
            bool hasObj = NeedsNoteUpdate(g, k.Table.Doc);
            bool edited = hasObj && !g.NoNotes;
            // Live parts are read only when a report is requested.
            bool withChange = report != null && g.ReadLiveParts(tr).Count > 0;
            var ids2 = PlaceFrames(db, tr, settings, g, k.Table.Doc, messages ?? new List<string>(), hasObj,
                StringTable.sW());
            if (report != null)
            {
                // The report heading depends on how many distinct, non-empty block names the
                // remaining frames have: none, one, or several joined together.
                var fs = g.Frames.Where(id => !id.IsErased).Select(reader.ReadBlockName)
                    .Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
                UpdateReport rep = TableDiffReporter.BuildUpdateReport(k.Table.Doc.Title,
                    fs.Count == 0 ? StringTable.GetString30()
                        : fs.Count == 1 ? StringTable.Gm() + fs[0]
                            : StringTable.zK() + string.Join(StringTable.GetString223(), fs), oldC,
                    TableDiffReporter.BuildTableRows(ids2.Select(reader.GetDbObject).OfType<Table>().ToList()),
                    40);
                if (edited)
                    rep.Lines.Add(new UpdateLine { Text = StringTable.zk() });
                if (withChange)
                    rep.Lines.Add(new UpdateLine { Text = StringTable.zL(), Warn = true });
                report.Add(rep);
            }
            n++;
        }
        // прежние таблицы линий, которые больше не соответствуют ни одной
        // из сохранённых, удаляются
        var placedLines = new HashSet<string>(known
            .Where(x => x.PlacedKey != null).Select(x => x.PlacedKey), StringComparer.Ordinal);
        // Each entry, known or fresh, whose Line appears in KlCovered expands its covered lines
        // into three labels each. A label that is placed but not being updated has all its
        // non-erased objects erased.
        foreach (var entry in known.Concat(fresh).Where(x => Documents.KlCovered.ContainsKey(x.Table.Line)))
        {
            foreach (string key in Documents.KlCovered[entry.Table.Line].SelectMany(BuildLineLabels))
            {
                if (!placedLines.Contains(key) && placed.TryGetValue(key, out var h))
                {
                    foreach (var id in h.Ids)
                        if (!id.IsErased) tr.GetObject(id, OpenMode.ForWrite).Erase();
                }
            }
        }
        // The view angle makes the new tables stack along the screen's vertical rather than the
        // world Y axis.
        double angle = DrawingMath.GetViewAngle(db);
        foreach (var entry in fresh)
        {
            InsertDocumentWithLength(db, tr, settings, entry.Table.Doc, entry.Key, insertAt, out double pHeight, null, null, 0,
                BuildCoordinateMap(insertAt), StringTable.sW());
            // The next table goes below the previous one by its height plus 10 paper millimetres,
            // rotated by the view angle. For example, a height of 50 with 1 unit per mm moves the
            // point down by 60.
            insertAt += DrawingMath.RotateOffset(0d, -(pHeight + 10d * settings.UnitsPerPaperMm), angle);
        }
        // Only updated tables are counted, not inserted ones.
        return n;
    }

    /// <summary>Обновляет все уже расставленные таблицы расчёта.</summary>
    internal static int PlaceAllTables(Database db, Transaction tr, ProjectSettings settings)
    {
        var placed = ScanPlacedTables(db, tr);
        if (placed.Count == 0) return 0;  // до расстановки — рано
        // Only placed entries are kept, and fresh is empty, so the origin insert point is never
        // used.
        var known = AttachPlacements(Documents.CalcParts(NetCalc.CalculateAll(db, tr, settings), settings, false), placed)
            .Where(x => x.PlacedKey != null).ToList();
        return PlaceTables(db, tr, settings, known, placed,
            new List<((string File, string Line, DocTable Doc) Table, string Key, string PlacedKey)>(),
            Point3d.Origin);
    }

    internal static string JoinKeys(string first, string second)
    {
        return first + StringTable.GetString150() + second;
    }

    /// <summary>
    /// Each line gives three labels, one for each fixed string resolved through ResolveOwner.
    /// </summary>
    private static IEnumerable<string> BuildLineLabels(string line)
    {
        var owner = new LineOwnerLabels { lineOwner = line };
        return new[] { StringTable.YN(), StringTable.YT(), StringTable.zl() }.Select(owner.ResolveOwner);
    }

    internal static Dictionary<string, (Point3d Origin, List<ObjectId> Ids)> GetPlacedTables(Database db)
    {
        // The read-only scan uses an open-close transaction, and the collected ObjectIds stay
        // usable after it ends.
        using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            var placed = ScanPlacedTables(db, tr);
            tr.Commit();
            return placed;
        }
    }

    /// <summary>Расставленные таблицы в пространстве модели, сгруппированные по ключу.</summary>
    internal static Dictionary<string, (Point3d Origin, List<ObjectId> Ids)> ScanPlacedTables(Database db, Transaction tr)
    {
        var placed = new Dictionary<string, (Point3d Origin, List<ObjectId> Ids)>(StringComparer.Ordinal);
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in ms)
        {
            // Erased entities are skipped.
            if (id.IsErased) continue;
            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
            if (obj == null) continue;
            var props = new TableProperties { textMap = NzStore.Read(tr, obj) };
            // Objects without stored text, or whose marker value differs from sW, are not placed
            // tables.
            if (props.textMap == null || props.textMap.GetValueOrDefault(StringTable.Nw()) != StringTable.sW()) continue;
            // Objects with no stored key fall back to a single shared key.
            string key = props.textMap.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30();
            // The origin comes from the first object found for a key, and later objects only add
            // their ids.
            if (!placed.TryGetValue(key, out var entry))
            {
                entry = (new Point3d(ParseDoubleOrZero(StringTable.GQ(), ref props),
                    ParseDoubleOrZero(StringTable.zM(), ref props), 0d), new List<ObjectId>());
                placed[key] = entry;
            }
            entry.Ids.Add(id);
        }
        return placed;
    }

    internal static XlsxBook CreateWorkbook(Database db, ProjectSettings settings)
    {
        // A null file name falls back to a fixed string before the extension is removed.
        string fileName = Path.GetFileNameWithoutExtension(db.Filename ?? StringTable.GetString30());
        string objectName = ProjectCard.ObjectName(db, settings).Trim();
        // The trimmed object name is used when it is not empty, and the file name otherwise.
        string title = objectName.Length > 0 ? objectName : fileName;
        return new XlsxBook
        {
            Title = title,
            HeaderLeft = title,
            Program = StringTable.zm() + LicenseManager.VersionText
        };
    }
}
