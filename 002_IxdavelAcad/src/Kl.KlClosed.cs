/*
 * Works out, from a plan's pipe runs, the closed crossings and the drawing data that follows from
 * them. Groups() is the common source: it gathers the closed runs into numbered groups that share
 * a span text and a method. OnSameAxis() and SyncPits() start from those groups, and Merge() and
 * Align() rewrite the laying marks of each run's line through one shared crossing text. SyncPits()
 * makes the pit rectangles in model space match each group's pit sizes. ExtraWorks() and
 * SaveExtraWorks() keep table rows in an Xrecord of the named objects dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;
/// <summary>Закрытые переходы (проколы) трасс.</summary>
public static class KlClosed
{
    /// <summary>
    /// Default named-dictionary entry that ExtraWorks and SaveExtraWorks use when no key is passed.
    /// </summary>
    internal const string WorksKey = "IXDAVEL_KL_WORKS";
    /// <summary>
    /// Field separator inside each stored works row; ExtraWorks splits on exactly this string.
    /// </summary>
    const string Sep = " ¦ ";
    /// <summary>
    /// Another named-dictionary entry name; the key parameters of ExtraWorks and SaveExtraWorks
    /// accept any such name.
    /// </summary>
    public const string VliWorksKey = "IXDAVEL_VLI_WORKS";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Закрытые переходы, сгруппированные по месту и способу, с порядковыми номерами.</summary>
    public static List<ClosedGroup> Groups(Transaction tr, KlPlan plan, ProjectSettings s)
    {
        // Drawing units are treated as metres when the project sets no scale.
        double mpu = s.MetersPerUnit ?? 1.0;
        var byKey = new Dictionary<string, ClosedGroup>(StringComparer.Ordinal);
        var list = new List<ClosedGroup>();
        // The runs are sorted by line name and then by start, so the groups are numbered in the
        // order each key first appears.
        foreach (var r in CableLayout.PipeRuns(plan).Where(r => r.Closed != null)
                     .OrderBy(r => r.Line.Name, NaturalComparer.Instance).ThenBy(r => r.FromM))
        {
            // Runs whose span text and method are both the same share one group, even when they
            // lie on different lines.
            string k = CableLayout.FormatPipeRunSpan(tr, r, mpu) + " ¦ " + r.Closed.Method;
            if (!byKey.TryGetValue(k, out var g))
            {
                // A group takes its crossing data from the first run that creates it.
                g = new ClosedGroup { Key = k, Data = r.Closed };
                byKey[k] = g;
                list.Add(g);
            }
            g.Runs.Add(r);
        }
        for (int i = 0; i < list.Count; i++) list[i].Number = i + 1;
        return list;
    }

    /// <summary>Пары переходов одного способа, лежащих на одной оси.</summary>
    public static List<(ClosedGroup, ClosedGroup)> OnSameAxis(Transaction tr, KlPlan plan, ProjectSettings s)
    {
        // The tolerance is 0.2 m in drawing units; with 0.5 m per unit it becomes 0.4 units.
        double mpu = s.MetersPerUnit ?? 1.0, tol = 0.2 / mpu;
        var gs = Groups(tr, plan, s).Where(g => g.Runs.Count > 0).ToList();
        var pairs = new List<(ClosedGroup, ClosedGroup)>();
        for (int i = 0; i < gs.Count; i++)
            for (int j = i + 1; j < gs.Count; j++)
            {
                // Only groups with the same method are compared, and each group is represented by
                // its first run.
                if (gs[i].Data.Method != gs[j].Data.Method) continue;
                // The check runs in both directions, so each run's midpoint must fall within the
                // other's span.
                if (OnAxis(gs[i].Runs[0], gs[j].Runs[0]) && OnAxis(gs[j].Runs[0], gs[i].Runs[0]))
                    pairs.Add((gs[i], gs[j]));
            }
        return pairs;

        bool OnAxis(CableLayout.PipeRun d, CableLayout.PipeRun e)
        {
            var line = tr.GetObject(d.Line.Id, OpenMode.ForRead) as Polyline;
            var oth = tr.GetObject(e.Line.Id, OpenMode.ForRead) as Polyline;
            if (line == null || oth == null || line.Length <= 0 || oth.Length <= 0) return false;
            // The midpoint of the run span is taken in metres, converted to units and clamped to
            // the polyline length.
            var pt = line.GetPointAtDist(Math.Max(0, Math.Min(line.Length, (d.FromM + d.ToM) / 2 / mpu)));
            // The point is projected at the other polyline's elevation, and only its plan distance
            // is then compared.
            var p = oth.GetClosestPointTo(new Point3d(pt.X, pt.Y, oth.Elevation), false);
            if (new Point2d(p.X, p.Y).GetDistanceTo(new Point2d(pt.X, pt.Y)) > tol) return false;
            double along = CableLayout.DistAt(oth, new Point2d(p.X, p.Y)) * mpu;
            // A margin of 0.05 m at each end accepts a midpoint that sits right on the span
            // boundary.
            return along > e.FromM - 0.05 && along < e.ToM + 0.05;
        }
    }

    /// <summary>Объединить второй переход в первый: свои ряды этапа — в одну выработку.</summary>
    public static void Merge(Transaction tr, ClosedGroup into, ClosedGroup other, int reserve, ProjectSettings s)
        => Align(tr, into.Runs.Concat(other.Runs).ToList(), reserve, s);
    /// <summary>
    /// Rewriting only happens when the group's runs lie on more than one distinct line; runs on a
    /// single line keep their own marks.
    /// </summary>
    public static void Align(Transaction tr, ClosedGroup g, ProjectSettings s)
    {
        if (g.Runs.Select(r => r.Line.Id).Distinct().Count() > 1)
            Align(tr, g.Runs, g.Data.Reserve, s);
    }

    /// <summary>Перезаписать переходы трасс по сводной выработке первого перехода.</summary>
    static void Align(Transaction tr, IReadOnlyList<CableLayout.PipeRun> runs, int reserve, ProjectSettings s)
    {
        double mpu = s.MetersPerUnit ?? 1.0;
        // The first run is the anchor, and its closed laying mark gives the crossing text and the
        // end points.
        var first = CableLayout.ReadLine(tr, runs[0].Line.Id);
        if (first == null) return;
        var anchor = MarkOn(first, (Polyline)tr.GetObject(first.Id, OpenMode.ForRead), runs[0], mpu);
        if (anchor == null) return;
        var c = Ixdavel.Core.Kl.ClosedCrossing.Parse(anchor.Closed) ?? new Ixdavel.Core.Kl.ClosedCrossing();
        // The cable count becomes the sum over all runs, and a negative reserve is stored as zero.
        c.Cables = runs.Sum(r => r.Count);
        c.Reserve = Math.Max(0, reserve);
        string text = c.Serialize();

        for (int i = 0; i < runs.Count; i++)
        {
            var run = runs[i];
            var line = CableLayout.ReadLine(tr, run.Line.Id);
            if (line == null) continue;
            var pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
            var lm = MarkOn(line, pl, run, mpu);
            if (lm == null) continue;
            // The first run keeps its own ends and pipe and only receives the new text.
            if (i > 0)   // остальным трассам — концы перехода проецируются на их ось
            {
                // The anchor's end points are projected onto this polyline, so every line gets a
                // mark of the same extent.
                var a = pl.GetClosestPointTo(new Point3d(anchor.Start.X, anchor.Start.Y, pl.Elevation), false);
                var b = pl.GetClosestPointTo(new Point3d(anchor.End.X, anchor.End.Y, pl.Elevation), false);
                lm.Start = new Point2d(a.X, a.Y); lm.End = new Point2d(b.X, b.Y);
                lm.Pipe = anchor.Pipe;
            }
            lm.Closed = text;
            CableLayout.WriteLine(tr, line);
        }
    }

    /// <summary>
    /// Picks the closed laying mark whose extent in metres best matches the run span, or null if
    /// the line has none.
    /// </summary>
    static LayingMark? MarkOn(KlLineRecord line, Polyline pl, CableLayout.PipeRun run, double mpu)
        => line.Laying
            .Where(m => m.Kind == Ixdavel.Core.Kl.LayingKinds.Closed)
            .OrderBy(m =>
        {
            double a = CableLayout.DistAt(pl, m.Start) * mpu, b = CableLayout.DistAt(pl, m.End) * mpu;
            // The score is the sum of the gaps between the ends; for a mark at 10–20 m and a run
            // at 12–19 m it is 2 + 1 = 3.
            return Math.Abs(Math.Min(a, b) - run.FromM) + Math.Abs(Math.Max(a, b) - run.ToM);
        }).FirstOrDefault();

    /// <summary>Подпись перехода и сводка перехода для чертежа.</summary>
    public static (string Label, string Crossing) LabelTexts(ClosedGroup g)
    {
        // The count line is shown only for more than one cable, and the reserve line only when the
        // reserve is positive.
        string label = g.Title + "\nпром.\n" + (g.Cables <= 1 ? "" : g.Cables.ToString(Inv) + " шт.\n") + g.PipeText
                     + (g.Data.Reserve > 0 ? $"\nРезерв {g.Data.Reserve}" : "");
        string cross = g.Lines + "; длина " + App.Num(g.DocLengthM, "0.0") + " м"
                     + (g.Data.DepthM is { } d ? "; глубина до " + App.Num(d, "0.0") + " м" : "");
        return (label, cross);
    }

    /// <summary>Места выработок — участки трассы (от и до в единицах документа), с концов места.</summary>
    static (Point3d From, Point3d To, Vector3d Along)? Recess(Transaction tr, CableLayout.PipeRun r, double mpu)
    {
        // Returns null for a missing or empty polyline, or when both clamped ends fall on the same
        // point.
        if (tr.GetObject(r.Line.Id, OpenMode.ForRead) is not Polyline pl || pl.Length <= 0) return null;
        var from = pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, r.FromM / mpu)));
        var to = pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, r.ToM / mpu)));
        var along = to - from;
        if (along.Length < 1e-9) return null;
        // Along is a unit vector pointing from the run start towards the run end.
        return (from, to, along.GetNormal());
    }

    /// <summary>Контуры приямков в пространстве модели по их ключу.</summary>
    static Dictionary<string, ObjectId> PitsOnLayer(Database db, Transaction tr)
    {
        var d = new Dictionary<string, ObjectId>(StringComparer.Ordinal);
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            // Only lightweight polylines that carry the pit application data are collected.
            if (id.ObjectClass.DxfName != "LWPOLYLINE") continue;
            var xd = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
            if (xd == null || NzStore.App(xd) != NzStore.XListPit) continue;
            string w = xd.GetValueOrDefault(NzStore.KeyWho) ?? "";
            if (w.Length > 0 && !d.ContainsKey(w)) d[w] = id;
            else d["\0" + CableLayout.HandleOf(id)] = id;   // без ключа или повтор — по дескриптору
        }
        return d;
    }

    /// <summary>
    /// Erases pit contours whose key is no longer wanted and draws the wanted ones that are
    /// missing. Returns the number of contours erased plus the number created.
    /// </summary>
    public static int SyncPits(Database db, Transaction tr, ProjectSettings s, KlPlan plan)
    {
        double mpu = s.MetersPerUnit ?? 1.0;
        var have = PitsOnLayer(db, tr);
        var want = new Dictionary<string, (Point3d At, Vector3d Along, Ixdavel.Core.Kl.PitSize Size, ObjectId Line)>(StringComparer.Ordinal);
        foreach (var g in Groups(tr, plan, s))
        {
            if (g.Runs.Count == 0) continue;
            var rc = Recess(tr, g.Runs[0], mpu);
            if (rc == null) continue;
            // The size's serialized text is part of the key, so a changed size no longer matches
            // the old contour; that contour is erased and a new one is drawn. A start pit points
            // backwards from the run start, away from the crossing.
            if (g.Data.PitStart.Set) want[g.Key + "\0ps\0" + g.Data.PitStart.Serialize()] = (rc.Value.From, -rc.Value.Along, g.Data.PitStart, g.Runs[0].Line.Id);
            if (g.Data.PitEnd.Set) want[g.Key + "\0pe\0" + g.Data.PitEnd.Serialize()] = (rc.Value.To, rc.Value.Along, g.Data.PitEnd, g.Runs[0].Line.Id);
        }
        int n = 0;
        // The counter stays raised for the whole erase loop and is lowered in finally, even if an
        // erase throws.
        KlPlanEdits.ProgramErase++;
        try
        {
            foreach (var kv in have.Where(kv => !want.ContainsKey(kv.Key)))
            {
                tr.GetObject(kv.Value, OpenMode.ForWrite).Erase();
                n++;
            }
        }
        finally { KlPlanEdits.ProgramErase--; }
        // When nothing is missing, model space is never opened for write and the layer is never
        // ensured.
        if (want.Keys.All(have.ContainsKey)) return n;   // сберечь контуры колодцев
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var layer = Drawing.EnsureLayer(db, tr, "Плоскость трассы", 5);
        foreach (var kv in want.Where(kv => !have.ContainsKey(kv.Key)))
        {
            var (at, along, size, line) = kv.Value;
            // Perp is half the pit width in units, turned 90° in plan from the run direction.
            var perp = along.RotateBy(Math.PI / 2, Vector3d.ZAxis) * (size.WidthM / 2 / mpu);
            var end = at + along * (size.LengthM / mpu);
            var pl = new Polyline { Closed = true, Elevation = at.Z, LayerId = layer };
            // With a width of 2 m, a length of 3 m and 1 m per unit, the corners lie 1 unit to
            // each side and 3 units along from the pit point.
            var pts = new[] { at + perp, end + perp, end - perp, at - perp };
            for (int k = 0; k < 4; k++) pl.AddVertexAt(k, new Point2d(pts[k].X, pts[k].Y), 0, 0, 0);   // прямоугольник хода по трассе
            ms.AppendEntity(pl);
            tr.AddNewlyCreatedDBObject(pl, true);
            // The key written with the contour is the one PitsOnLayer reads back next time, which
            // lets the contour be matched again.
            NzStore.Write(tr, pl, NzStore.XListPit, new Dictionary<string, string> { [NzStore.KeyWho] = kv.Key, [NzStore.KeyCode] = size.Serialize() }, line);
            n++;
        }
        return n;
    }

    /// <summary>Строки «Прочие дополнительные работы» чертежа из своего реестра (5 полей).</summary>
    public static List<string[]> ExtraWorks(Database db, Transaction tr, string key = WorksKey, int fields = 5)
    {
        var rows = new List<string[]>();
        var reg = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (!reg.Contains(key)) return rows;
        if (tr.GetObject(reg.GetAt(key), OpenMode.ForRead) is not Xrecord x || x.Data == null) return rows;
        var d = NzStore.Parse(x);
        // Reading stops at the first missing index, so the rows must be numbered w0, w1 and so on
        // without gaps.
        for (int i = 0; d.TryGetValue("w" + i.ToString(Inv), out string? val); i++)
        {
            var f = val.Split(new[] { Sep }, StringSplitOptions.None);
            var row = new string[fields];
            // Short rows are padded with empty fields and extra fields are dropped.
            for (int k = 0; k < fields; k++) row[k] = k < f.Length ? f[k] : "";
            // Rows with an empty first field are skipped.
            if (row[0].Trim().Length > 0) rows.Add(row);
        }
        return rows;
    }

    public static void SaveExtraWorks(Database db, Transaction tr, IReadOnlyList<string[]> rows, string key = WorksKey, int fields = 5)
    {
        var d = new Dictionary<string, string>();
        int i = 0;
        // Rows with a blank first field are dropped, and the rest are renumbered from w0 so
        // ExtraWorks can read them without gaps.
        foreach (var r in rows.Where(r => r.Length > 0 && r[0].Trim().Length > 0))
            d["w" + (i++).ToString(Inv)] = string.Join(Sep, Enumerable.Range(0, fields).Select(k =>
                (k < r.Length ? r[k] ?? "" : "").Replace("\r", " ").Replace("\n", " ").Trim()));
        var reg = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
        // An existing record has its data replaced in full; otherwise a new Xrecord is added to
        // the dictionary and to the transaction.
        if (reg.Contains(key))
        {
            ((Xrecord)tr.GetObject(reg.GetAt(key), OpenMode.ForWrite)).Data = NzStore.Build(NzStore.XDataAppName, d);
        }
        else
        {
            var x = new Xrecord { Data = NzStore.Build(NzStore.XDataAppName, d) };
            reg.SetAt(key, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
    }
}
