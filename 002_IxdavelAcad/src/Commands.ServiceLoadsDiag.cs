/*
 * Diagnostic and helper AutoCAD commands for poles, service boards (VRU), labels and cable joints.
 * Most commands pass their work to ErrorLog.Run with a caption. LoadsToServices moves a pole's
 * consumers one at a time into new VRU records at picked points, each in its own transaction, then
 * lowers the pole's consumer counts in a final transaction. SelfTestJoints checks the cable joint
 * layout inside a transaction that is always aborted, and writes the result to a text file. The
 * static helpers scan model space to count overlapping pole blocks and to collect label texts too
 * wide on paper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

namespace Ixdavel.Acad;

/// <summary>Команды AutoCAD.</summary>
public partial class Commands
{
    // -------------------------------------------------------------------------
    // Диагностические дампы
    // -------------------------------------------------------------------------

    [CommandMethod("NZ_DIAG_DEM")]
    public void DiagDem() => ErrorLog.Run("Демонтируемая часть", DelegateCache.Instance.ExportDrawingSummary);

    [CommandMethod("NZ_DIAG_VVOD")]
    public void DiagService() => ErrorLog.Run("Ввод", DelegateCache.Instance.RunSyncReport);

    [CommandMethod("NZ_DIAG_FEED")]
    public void DiagFeed() => ErrorLog.Run("Питание", DelegateCache.Instance.ExportTextReport);

    [CommandMethod("NZ_DIAG_P53")]
    public void DiagP53() => ErrorLog.Run("Грани разметки", ExportPoleReport);

    [CommandMethod("NZ_DIAG_PODBOR")]
    public void DiagPodbor() => ErrorLog.Run("Подбор", ExportOptimizeReport);

    /// <summary>Сколько блоков того же вида в пространстве модели перекрывают габарит блока.</summary>
    internal static int CountOverlappingBlocks(Database db, Transaction tr, BlockReference block)
    {
        // With no Extents3d for the block, nothing can overlap it, so the count is 0.
        if (Labels.C(tr, block) is not Extents3d box)
            return 0;
        int count = 0;
        // The DXF class name of BlockReference lets the loop skip other entity types by
        // ObjectClass without opening them.
        string insertName = RXObject.GetClass(typeof(BlockReference)).DxfName;
        foreach (ObjectId oid in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            // The block itself is never counted against its own box.
            if (oid.IsErased || oid == block.ObjectId || oid.ObjectClass.DxfName != insertName) continue;
            // Only references of kind PoleNew are counted, whatever the kind of the given block.
            if (tr.GetObject(oid, OpenMode.ForRead) is not BlockReference other || NzStore.Kind(tr, other) != NzKind.PoleNew) continue;
            if (Labels.C(tr, other) is not Extents3d o) continue;
            // The test is strict, so boxes that only touch do not count: box X 0..10 and other X
            // 10..20 give no overlap.
            if (o.MinPoint.X < box.MaxPoint.X && o.MaxPoint.X > box.MinPoint.X
                && o.MinPoint.Y < box.MaxPoint.Y && o.MaxPoint.Y > box.MinPoint.Y)
                count++;
        }
        return count;
    }

    [CommandMethod("NZ_DIAG_POLE")]
    public void DiagPole() => ErrorLog.Run("Опора", BuildReport2);

    /// <summary>Надписи, которые не помещаются в заданный размер на бумаге.</summary>
    internal static List<string> CollectLabelIssues(Database db, Transaction tr, ProjectSettings s, double maxMm)
    {
        var bad = new List<string>();
        // Only entities tagged with one of these kinds are measured; untagged entities and other
        // kinds are skipped.
        var filled = new HashSet<string> { NzKind.PoleNew, NzKind.PoleService, NzKind.Cabinet, NzKind.Breaker, NzKind.SetNorm, NzKind.SetGap, NzKind.SetFigure };
        // Drawing units per paper millimetre, used by CheckTextFit to turn text heights into paper
        // sizes.
        double unit = s.UnitsPerPaperMm;
        foreach (ObjectId oid in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (oid.IsErased) continue;
            var ent = tr.GetObject(oid, OpenMode.ForRead);
            string? kind = NzStore.Kind(tr, ent);
            if (kind is null || !filled.Contains(kind)) continue;
            if (ent is DBText t)
                CheckTextFit(t.TextString, t.Height, kind, true, maxMm, unit, bad);
            else if (ent is MText m)
                CheckTextFit(m.Contents, m.TextHeight, kind, false, maxMm, unit, bad);
            else if (ent is MLeader ml)
            {
                // Leaders with block content have no text to measure.
                if (ml.ContentType != ContentType.MTextContent) continue;
                var mt = ml.MText;
                // The leader's own text height is used when positive, otherwise the height stored
                // in its MText.
                CheckTextFit(mt.Contents, ml.TextHeight > 0 ? ml.TextHeight : mt.TextHeight, kind, false, maxMm, unit, bad);
                mt.Dispose();
            }
            else if (ent is BlockReference br)
                foreach (ObjectId aid in br.AttributeCollection)
                    if (tr.GetObject(aid, OpenMode.ForRead) is AttributeReference a && !a.IsMTextAttribute && a.TextString.Length > 0)
                        CheckTextFit(a.TextString, a.Height, kind + "," + a.Tag, true, maxMm, unit, bad);
        }
        return bad;
    }

    /// <summary>Разнос потребителей опоры по отдельным ВРУ.</summary>
    [CommandMethod("NZ_V_VVODY", CommandFlags.UsePickSet)]
    public void LoadsToServices() => ErrorLog.Run("Подбор нагрузки", () =>
    {
        var doc = Doc;
        var ed = doc.Editor;
        var db = doc.Database;
        var s = ProjectSettings.Load(db);
        // The command stops when EnsureMetersPerUnit returns false.
        if (!EnsureMetersPerUnit(s))
            return;
        EnsureLabelBlock(db);
        var pole = PickPole(doc, "диапазона подбора");
        if (pole is null)
            return;
        if (pole.Consumers.Count == 0)
        {
            Report("Опора " + pole.Number + " — нет потребителя, подбирать некуда.");
            return;
        }
        // Each consumer is expanded into slots that carry the consumer's index in the pole list,
        // the pass number and the total, so one record may yield several picks.
        var items = pole.Consumers.SelectMany((c, i) => DelegateCache.Instance.ConsumerSlots(c, i)).ToList();
        int done = 0;
        var took = new Dictionary<int, int>(); // сколько отдали из каждой записи
        foreach (var (index, pass, total, consumer) in items)
        {
            string name = consumer.Name.Length > 0 ? consumer.Name : Ixdavel.Core.Loads.ConsumerText.KindName(consumer.Kind);
            string what = name + (total <= 1 ? "" : $" ({pass} из {total})");
            // The jig shows a VRU sign for the current slot and starts from the pole position.
            var picked = PlaceJig.Pick(ed, $"Точка подбора для {what} → опора {pole.Number}\r\nРяд — рядом с опорой", PlaceJig.VruSign(s, what), pole.Position);
            // Any result other than a point ends the loop; the slots already placed stay
            // committed.
            if (picked is not Point3d p) break;
            using var btr = db.TransactionManager.StartTransaction();
            // When a house is already found at the picked point, its caption is reported and the
            // transaction is left uncommitted, so nothing changes and the loop goes on to the next
            // slot.
            var house = DistributionBoard.HouseAt(db, btr, new Point3d(p.X, p.Y, 0), s);
            if (house != null)
            {
                Report(BuildServiceCaption(btr, house).Replace("Перемещен", "Перемещён"));
                continue;
            }
            var br = (BlockReference)btr.GetObject(pole.Id, OpenMode.ForRead);
            // The new VRU is inserted into the block table record that owns the pole.
            var btt = (BlockTableRecord)btr.GetObject(br.OwnerId, OpenMode.ForWrite);
            // Each VRU gets a copy of the consumer with Count 1, so a record with Count 3 needs
            // three picks.
            var cons = App.HouseDefaults(consumer.Clone());
            cons.Count = 1;
            var v = new VruRecord { Position = new Point3d(p.X, p.Y, br.Position.Z), Name = consumer.Name, PoleId = pole.Id, End = Ixdavel.Acad.Q.VruEnd.Name, Circuit = consumer.Circuit, Meter = consumer.Meter, Phases = consumer.Phases, EntryGround = s.EntryGroundDefault };
            if (consumer.ServiceSection is int sect) v.Section = sect;
            v.Consumers.Add(cons);
            DistributionBoard.Insert(db, btr, btt, v, s);
            DistributionBoard.SyncLines(db, btr, s);
            btr.Commit();
            // Counts how many units were taken from each consumer index, used after the loop to
            // shrink the pole's records.
            took[index] = took.TryGetValue(index, out int lost) ? lost + 1 : 1;
            done++;
            ed.UpdateScreen();
        }
        // Without any placed VRU the pole is left untouched.
        if (done == 0)
            return;
        using (var btr = db.TransactionManager.StartTransaction())
        {
            // The pole is read again, and its consumers are matched to the taken counts by list
            // index.
            var fresh = Drawing.ReadPole(btr, pole.Id);
            var keep = new List<Ixdavel.Core.Loads.Consumer>();
            for (int i = 0; i < fresh.Consumers.Count; i++)
            {
                var c = fresh.Consumers[i];
                // A count below 1 is treated as 1: Count 3 with 2 taken leaves 1, while Count 0
                // with 1 taken leaves 0 and the record is dropped.
                int left = Math.Max(1, c.Count) - (took.TryGetValue(i, out int lost) ? lost : 0);
                if (left > 0)
                {
                    c.Count = left;
                    keep.Add(c);
                }
            }
            fresh.Consumers = keep;
            Drawing.WritePole(btr, (BlockReference)btr.GetObject(fresh.Id, OpenMode.ForWrite), fresh);
            Labels.Sync(db, btr, s);
            SignLabels.Fix(db, btr, s);
            btr.Commit();
        }
        // When not every slot was placed, the message adds the number still left at the pole.
        Report("Опора " + pole.Number + ": подобрано " + done + (done >= items.Count ? "" : " из " + (items.Count - done) + " осталось у опоры") + ".");
    });

    [CommandMethod("NZ_SELFTEST_JOINTS")]
    public void SelfTestJoints()
    {
        var doc = Doc;
        var db = doc.Database;
        var report = new StringBuilder();
        try
        {
            var mistakes = new List<string>();
            var settings = ProjectSettings.Load(db);
            var reference = CableLayout.Reference;
            double shift = reference.Norms.JointShiftMinM;
            // NZ_SELFTEST_FACTOR is parsed with invariant culture; a missing, unparsable or
            // non-positive value leaves factor null and the plan as computed.
            double? factor = double.TryParse(Environment.GetEnvironmentVariable("NZ_SELFTEST_FACTOR"), NumberStyles.Float, CultureInfo.InvariantCulture, out var raise) && raise > 0 ? raise : null;
            using var tr = db.TransactionManager.StartTransaction();
            KlPlan plan = CableLayout.Plan(db, tr, settings);
            // With a factor the joints are placed again; the finally block places them back with
            // null before aborting.
            if (factor.HasValue)
                CableLayout.PlaceJoints(plan, reference, factor);
            try
            {
                var endsOnLine = new List<(KlLineRecord Line, double AtM, Ixdavel.Core.Kl.RoutePoint Point, bool Already)>();
                int checkedN = 0, wrongN = 0;
                // Lines are walked in natural name order so the report lists them in a stable
                // order.
                foreach (var lay in plan.Layout.Values.OrderBy(l => l.Line.Name, Ixdavel.Core.Spec.NaturalComparer.Instance))
                {
                    var jointsOf = CableLayout.JointsOf(plan, lay.Line);
                    if (jointsOf.Count == 0)
                        continue;
                    var notes = plan.JointNotes.TryGetValue(lay.Line.Id, out List<string>? n) ? n : new List<string>();
                    // The points' length per metre of the line, used to turn AtM into a point along
                    // the route. The points are already in metres, so it is about 1.
                    double length = Ixdavel.Core.Kl.RouteGeometry.Length(lay.Points) / lay.LengthM;
                    var crossings = plan.Crossings.Where(c => c.Item1 == lay.Line.Id).Select(c => c.At).ToList();
                    foreach (var j in jointsOf)
                    {
                        checkedN++;
                        // A joint counts as not in place when it is more than 0.01 m from even
                        // spacing: on a 300 m line with 2 joints, joint 1 is expected at 100 m.
                        if (Math.Abs(j.AtM - lay.LengthM * j.Number / (jointsOf.Count + 1)) > 0.01) wrongN++;
                        // A joint already noted in JointNotes with this position to two decimals
                        // is only listed, not checked.
                        bool already = notes.Any(note => note.StartsWith("🫸 " + j.AtM.ToString("F2", CultureInfo.InvariantCulture)));
                        endsOnLine.Add((lay.Line, j.AtM, Ixdavel.Core.Kl.RouteGeometry.PointAt(lay.Points, j.AtM * length), already));
                        if (already)
                            continue;
                        // The joint must sit within 0.01 m of the start or end of a piece whose
                        // laying is Parallel.
                        var laying = lay.Pieces.FirstOrDefault(p => Math.Abs(p.FromM - j.AtM) <= 0.01 || Math.Abs(p.ToM - j.AtM) <= 0.01);
                        if (laying == null || laying.Laying.Kind != Laying.Parallel)
                            mistakes.Add($"{lay.Line.Name}: муфта @{j.AtM:F2} не в признаки ({laying?.Laying.Kind ?? "нет данных"})");
                        foreach (var other in lay.Pieces.Where(DelegateCache.Instance.HasNonDefaultLaying))
                        {
                            // Distance from the joint to the piece interval, 0 when the joint lies
                            // inside it; anything under about 1 m is reported.
                            double d = j.AtM < other.FromM ? other.FromM - j.AtM : j.AtM > other.ToM ? j.AtM - other.ToM : 0;
                            if (d < 0.999999)
                                mistakes.Add($"{lay.Line.Name}: муфта @{j.AtM:F2} — на {d:F2} м не туда под {Ixdavel.Core.Kl.LayingKinds.Title(other.Laying.Kind)} {other.FromM:F2}…{other.ToM:F2}");
                        }
                        // Crossings of this line closer than about 1 m to the joint are reported.
                        foreach (double c in crossings.Where(c => Math.Abs(c - j.AtM) < 0.999999))
                            mistakes.Add($"{lay.Line.Name}: муфта @{j.AtM:F2} — на {Math.Abs(c - j.AtM):F2} м от пересечения");
                    }
                }
                // Every pair of joints on different lines is compared by plan distance; pairs
                // where both are already noted are skipped.
                for (int i = 0; i < endsOnLine.Count; i++)
                    for (int j = i + 1; j < endsOnLine.Count; j++)
                    {
                        if (endsOnLine[i].Line.Id == endsOnLine[j].Line.Id || endsOnLine[i].Already && endsOnLine[j].Already) continue;
                        double distance = Math.Sqrt(Math.Pow(endsOnLine[i].Point.X - endsOnLine[j].Point.X, 2) + Math.Pow(endsOnLine[i].Point.Y - endsOnLine[j].Point.Y, 2));
                        // Pairs closer than JointShiftMinM, less a small tolerance, are reported.
                        if (distance < shift - 1e-6)
                            mistakes.Add($"{endsOnLine[i].Line.Name} @{endsOnLine[i].AtM:F2} и {endsOnLine[j].Line.Name} @{endsOnLine[j].AtM:F2} — на {distance:F2} м вместо {shift} м");
                    }
                report.AppendLine($"Коэффициент {(factor.HasValue ? factor.ToString() + "×" : "(нет)")}: муфт {checkedN}, не на месте {wrongN}, уже разнесено {endsOnLine.Count(e => e.Already)}");
                foreach (var (Line, AtM, Point, Already) in endsOnLine)
                    report.AppendLine($"  {Line.Name} @{AtM:F2} ({Point.X:F2}, {Point.Y:F2}){(Already ? " — уже разнесена" : "")}");
                // With a factor given, at least one joint is expected off even spacing; none off
                // is itself reported as a mistake.
                if (factor.HasValue && wrongN == 0)
                    mistakes.Add("результат не тот же, что просчитано");
                // All mistakes go into one exception, whose message becomes the report's mistake
                // line.
                if (mistakes.Count > 0)
                    throw new InvalidOperationException(string.Join(Environment.NewLine, mistakes));
                report.AppendLine("ok");
            }
            finally
            {
                // The transaction is always aborted, so the self-test leaves the drawing
                // unchanged.
                if (factor.HasValue) CableLayout.PlaceJoints(plan, reference, null);
                tr.Abort();
            }
        }
        catch (Exception ex)
        {
            report.AppendLine("mistake: " + ex.Message);
        }
        // The report goes to NZ_SELFTEST_DIR or the temp folder, written as UTF-8 with a byte
        // order mark.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("NZ_SELFTEST_DIR") ?? Path.GetTempPath(), "nz-selftest-joints.txt"), report.ToString(), new UTF8Encoding(true));
        // Success is judged by whether the report text contains "ok".
        doc.Editor.WriteMessage("Самопроверка муфт: " + (report.ToString().Contains("ok") ? "всё сходится." : "смотри nz-selftest-joints.txt.") + Environment.NewLine);
    }

    /// <summary>Новая запись КЛ с данными последнего кабеля, если они есть.</summary>
    static KlLineRecord CabinetLine(Database db, Transaction tr)
    {
        var line = new KlLineRecord { Name = CableLayout.NextLineName(db, tr) };
        // When _klLast holds a value, its four parts seed mark, cores, section and parallel count;
        // otherwise only the name is set.
        if (_klLast is var seed && seed.HasValue)
        {
            line.Mark = seed.Value.Item1;
            line.Cores = seed.Value.Item2;
            line.Section = seed.Value.Item3;
            line.Parallel = seed.Value.Item4;
        }
        return line;
    }

    /// <summary>
    /// Adds the text to bad when its widest line is wider on paper than maxMm. The height is in
    /// drawing units, unit is drawing units per paper millimetre; MText format codes are dropped
    /// and its paragraphs measured one by one.
    /// </summary>
    private static void CheckTextFit(string text, double height, string kind, bool singleLine, double maxMm, double unit, List<string> bad)
    {
        // Empty text, a non-positive height or a non-positive unit adds nothing.
        if (string.IsNullOrEmpty(text) || height <= 0 || unit <= 0) return;
        string plain = singleLine ? text : AcadTools.EntityTextHashing.StripFormatCodes(text);
        // Height in paper millimetres, for example 500 drawing units at 100 units per mm gives 5
        // mm.
        double heightMm = height / unit;
        // Documents.TextWidth measures a 2.5 mm high text.
        double widthMm = plain.Split('\n').Max(l => Documents.TextWidth(l)) / 2.5 * heightMm;
        // The small tolerance keeps a width equal to maxMm from being reported.
        if (widthMm > maxMm + 1e-9)
            bad.Add(kind + ": " + plain.Replace('\n', ' ') + " (" + App.Num(widthMm) + " > " + App.Num(maxMm) + ")");
    }
}
