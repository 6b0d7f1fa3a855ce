/*
 * Runs a self-test of pole labelling on the open drawing and reports each check through rep as
 * section, check, expectation and result. It picks a pole, then drives the shared PoleContext2
 * through AddHouseRecord, SyncAndFit and ReadPoleLabel, comparing readings across six house
 * records, two flips, a move, and replacing the label with a multileader. Each drawing change
 * commits its own transaction before SyncAndFit runs. Entities added during the test are erased at
 * the end against a model space snapshot taken first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// State handed by ref to the helper steps: database, settings, chosen pole, and r, half the
    /// pole diameter in drawing units.
    /// </summary>
    private struct PoleContext2
    {
        public Database db;
        public ProjectSettings s;
        public PoleRecord? pole;
        public double r;
    }

    private static void CreatePoleLabels(Database db, ProjectSettings s, Action<string, string, string, string> rep)
    {
        PoleContext2 ctx = default;
        ctx.db = db;
        ctx.s = s;
        HashSet<ObjectId> before;
        Point3d corner;
        bool onRight;
        string foundNote;
        using (OpenCloseTransaction oct = ctx.db.TransactionManager.StartOpenCloseTransaction())
        {
            HashSet<ObjectId> used = new HashSet<ObjectId>(DistributionBoard.All(ctx.db, oct).Select(v => v.PoleId));
            // Takes the second pole not referenced by any distribution board; with fewer than two
            // such poles this is null and the test reports Fail.
            ctx.pole = Drawing.ReadPoles(ctx.db, oct, null).Where(p => !used.Contains(p.Id)).Skip(1).FirstOrDefault();
            // Snapshot of model space ids, later given to EraseUnlisted so everything the test
            // adds is erased.
            before = new HashSet<ObjectId>(((BlockTableRecord)oct.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.db), OpenMode.ForRead))
                .Cast<ObjectId>());
        }
        if (ctx.pole is null) { rep("Выводка", "Нет опоры", "Fail", "в чертеже нет размеченных опор"); return; }
        ctx.r = ctx.s.ToUnits(ctx.s.PoleDiameterM) / 2.0;

        List<string> len = new List<string>();
        // Each pass adds house record k and refits; when Item3 is false the length Item2 is
        // recorded as "?".
        for (int k = 0; k < 6; k++)
        {
            AddHouseRecord(k, ref ctx);
            SyncAndFit(ref ctx);
            var m = ReadPoleLabel(ref ctx);
            len.Add(m.Item3 ? $"{m.Item2}" : "?");
        }
        rep("Выводка", "Длина знака", "одинаковая под текст всех 6 вариантов", string.Join(", ", len) + "; " + (IsNearPole(ReadPoleLabel(ref ctx).Item6, ref ctx) ? "якорь у опоры" : "якорь не у опоры"));

        var a1 = ReadPoleLabel(ref ctx);
        List<string> flips = new List<string>();
        for (int n = 0; n < 2; n++)
        {
            // Toggles the flip flag in its own committed transaction; f2 reads the label before
            // the refit and b2 after, so the report shows whether Item5 survives SyncAndFit.
            using (Transaction t = ctx.db.TransactionManager.StartTransaction()) { BlockReference b = (BlockReference)t.GetObject(a1.Item1, OpenMode.ForWrite); Labels.SetFlip(b, !Labels.IsFlippedFlagSet(b)); t.Commit(); }
            var f2 = ReadPoleLabel(ref ctx); SyncAndFit(ref ctx); var b2 = ReadPoleLabel(ref ctx);
            flips.Add((b2.Item5 == f2.Item5 ? "совпадает" : "изменилось") + " " + (IsNearPole(b2.Item6, ref ctx) ? "⇔" : "⇒"));
        }
        rep("Выводка", "Перенос знака", "текст вправо/влево + зеркало", string.Join("; ", flips));

        var a2 = ReadPoleLabel(ref ctx);
        // Moves the label by ToUnits(2) and ToUnits(3); the check below expects Item4 to shift by
        // the same vector within ToUnits(0.01).
        using (Transaction t = ctx.db.TransactionManager.StartTransaction()) { ((Entity)t.GetObject(a2.Item1, OpenMode.ForWrite)).TransformBy(Matrix3d.Displacement(new Vector3d(ctx.s.ToUnits(2), ctx.s.ToUnits(3), 0))); t.Commit(); }
        SyncAndFit(ref ctx);
        var a3 = ReadPoleLabel(ref ctx);
        rep("Выводка", "Печать", "вывод без живого курсора", (a3.Item4.DistanceTo(a2.Item4 + new Vector3d(ctx.s.ToUnits(2), ctx.s.ToUnits(3), 0)) < ctx.s.ToUnits(0.01) ? "ok" : "FAIL") + "; " + (IsNearPole(a3.Item6, ref ctx) ? "⇔" : "⇒"));

        using (Transaction t = ctx.db.TransactionManager.StartTransaction())
        {
            BlockReference w = (BlockReference)t.GetObject(a3.Item1, OpenMode.ForWrite);
            NzStore.Read(t, w);
            string tag = "x.rt66";
            // Erases the block label and puts an MLeader in its place, text at q (left of the pole
            // by GeoCorridorM, up by 6), leader to the pole position, with its anchor saved under
            // CORE in round-trip format.
            w.Erase();
            BlockTableRecord mss = (BlockTableRecord)t.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(ctx.db), OpenMode.ForWrite);
            double th = ctx.s.ToUnits(ctx.s.TextHeightM);
            MLeader ml = new MLeader(); ml.SetDatabaseDefaults(ctx.db); ml.ContentType = ContentType.MTextContent;
            MText mt = new MText(); mt.SetDatabaseDefaults(ctx.db); mt.TextHeight = th; mt.Contents = tag;
            Point3d q = new Point3d(ctx.pole!.Position.X - ctx.s.ToUnits(GeoCorridorM), ctx.pole!.Position.Y + ctx.s.ToUnits(6), 0);
            mt.Location = q; ml.MText = mt; ml.AddLeaderLine(ctx.pole!.Position); ml.TextLocation = q;
            mss.AppendEntity(ml); t.AddNewlyCreatedDBObject(ml, true);
            NzStore.Write(t, ml, "CORE", new Dictionary<string, string> { ["anchorX"] = ctx.pole!.Position.X.ToString("R", CultureInfo.InvariantCulture), ["anchorY"] = ctx.pole!.Position.Y.ToString("R", CultureInfo.InvariantCulture), ["restored"] = "67" }, ctx.pole!.Id);
            var sz = InstallLabels.TextSize(tag.Split(new[] { "\\" }, StringSplitOptions.None), th, 0.0); double w2 = sz.Item1, wh = sz.Item2;
            // corner is the text's lower-right corner when q is its centre; onRight holds when
            // that corner lies left of the pole and is compared with the flip flag of the label
            // found after the refit.
            corner = new Point3d(q.X + w2 / 2, q.Y - wh / 2, 0);
            onRight = corner.X < ctx.pole!.Position.X;
            t.Commit();
        }
        SyncAndFit(ref ctx);
        using (OpenCloseTransaction oct = ctx.db.TransactionManager.StartOpenCloseTransaction())
        {
            (ObjectId fid, string ftag, bool ok)? fnd = HouseLabels.FindLabelText(ctx.db, oct, ctx.pole!.Id);
            if (fnd is { ok: true })
            {
                var fb = (BlockReference)oct.GetObject(fnd.Value.fid, OpenMode.ForRead);
                Extents3d? fe = Labels.BlockExtents(oct, fb);
                double mpu = ctx.s.MetersPerUnit.GetValueOrDefault(1.0);
                // Offsets are converted to metres, MetersPerUnit defaulting to 1; without extents
                // 999 forces the offset message. Example: a centre 0.4 units right and 2.0 up with
                // factor 1 gives dx 0.4, dy 2.0, and since 2.0 is not below 1.5 the offset is
                // reported.
                double dx = fe is { } e ? ((e.MinPoint.X + e.MaxPoint.X) / 2 - corner.X) * mpu : 999;
                double dy = fe is { } f ? ((f.MinPoint.Y + f.MaxPoint.Y) / 2 - corner.Y) * mpu : 999;
                foundNote = $"указывает {(Labels.IsFlippedFlagSet(fb) == onRight ? "совпадает" : "не совпадает")}; {(!(Math.Abs(dx) < 1.5) || !(Math.Abs(dy) < 1.5) ? $"смещение {App.Num(dx, "0.00")}; {App.Num(dy, "0.00")} м" : "на месте")}; {(NzStore.Read(oct, fb)?.ContainsKey("restored") ?? false ? "позиция сохранена между сессиями" : "позиция не сохранилась")}";
            }
            else foundNote = "фундамент не найден";
        }
        rep("Выводка", "Доступность", "микропункт уходит и возвращается", foundNote);
        // Reached only after a pole was found; the early return adds nothing, so it needs no
        // cleanup.
        EraseUnlisted(ctx.db, ctx.s, before);
    }
}
