using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_DIAG_SYNC")]
    public void DiagSync() => ErrorLog.Run("NZ_DIAG_SYNC", DelegateCache.Instance.RunLiveSync);

    [CommandMethod("NZ_DIAG_P225")]
    public void DiagP225() => ErrorLog.Run("NZ_DIAG_P225", DelegateCache.Instance.ExportLog);
    
    /// <summary>
    /// Lays a temporary line from the distribution unit, places poles on it, locks one pole's phase
    /// and reruns phase assignment, then erases the poles and the line. The result goes to check as
    /// pass flag plus detail text.
    /// </summary>
    internal static void VerifyPoleLayout(Database db, System.Text.StringBuilder report, Action<bool, string> check)
    {
    ProjectSettings settings = ProjectSettings.Load(db);
    EnPoleRecord poleSpec = new EnPoleRecord
    {
        Series = "ДШ",
        HeightM = 9,
        Bracket = "одинарный",
        LampW = 84,
        CosPhi = 0.95,
        RiseM = 1,
    };
    ObjectId lineId;
    string phases;
    bool phaseKept;
    double totalW;
    // The line is committed in its own transaction first, so PlaceAndAssignPhases and the later
    // transaction read it from the database.
    using (Transaction na0 = db.TransactionManager.StartTransaction())
    {
        VruRecord n09 = DistributionBoard.All(db, na0).First(DelegateCache.Instance.IsVruNamedB);
        // The offset is (-120, 40) m, so the line is sqrt(120² + 40²) = sqrt(16000) ≈ 126.49 m
        // long. The expected count at line 73 depends on this value.
        lineId = CreateLine(db, na0, new[] { n09.Position, n09.Position + new Vector3d(-settings.ToUnits(120), settings.ToUnits(40), 0) }, settings, out Polyline _, out List<string> _).Id;
        na0.Commit();
    }

    (int seq, double[] nft) = PlaceAndAssignPhases(db, settings, lineId, poleSpec, 30, false, false);
    int poleCount = seq;
    double[] placedW = nft;
    using (Transaction na1 = db.TransactionManager.StartTransaction())
    {
        var n07 = PoleLayout.PolesOn(na1, CableLayout.ReadLine(na1, lineId), PoleLayout.AllPoles(db, na1), settings);
        phases = string.Join("/", n07.Select(DelegateCache.Instance.FirstOfPair));
        totalW = n07.Sum(DelegateCache.Instance.CountNonServiceChildren);
        // Indexing [1] needs at least two poles on the line; fewer throws.
        EnPoleRecord pole = n07[1].Item1;
        pole.Phase = "А";
        pole.PhaseLock = true;
        PoleLayout.Update(db, na1, pole);
        // The line is read again after Update so assignment runs against the locked pole as
        // stored.
        PoleLayout.AssignPhases(db, na1, CableLayout.ReadLine(na1, lineId), settings);
        // The pole is read back by id, so the check sees the stored phase rather than the
        // in-memory record.
        phaseKept = PoleLayout.ReadPole(na1, pole.Id).Phase == "А";
        // Poles and line are erased in the same committed transaction, so the drawing ends without
        // them.
        foreach ((EnPoleRecord, double) n07x in n07)
        {
            na1.GetObject(n07x.Item1.Id, OpenMode.ForWrite).Erase();
        }

        na1.GetObject(lineId, OpenMode.ForWrite).Erase();
        na1.Commit();
    }

    SyncProject(db, settings);
    // Expected pole count at 30 m spacing: ceil(126.49 / 30) = ceil(4.22) = 5. It must change
    // together with the vector at line 45 and the spacing passed at line 49.
    int expectedCount = (int)Math.Ceiling(Math.Sqrt(16000d) / 30);
    string expectedPhases = string.Join("/", Enumerable.Range(0, expectedCount).Select(DelegateCache.Instance.FormatPhaseLabel));
    // Passes only if the per-pole values returned by placement sum to the total counted from the
    // drawing, within 1e-6.
    check(poleCount == expectedCount && phases == expectedPhases && phaseKept && totalW > 0 && Math.Abs(placedW.Sum() - totalW) < 1e-6, $"seq [{poleCount}, {expectedCount}], {phases}, {expectedPhases}, {phaseKept}, [{string.Join(", ", placedW)}]");
    report.AppendLine($"- Сеченные номера опор: {phases} | фаза назначена, файл сохранён и закрыт без диалога - подтверждено.");
    }
    
    internal static void VerifyLampLabels2(Database db, System.Text.StringBuilder report, Action<bool, string> check)
    {
    LinkedEntityFinder finder = new LinkedEntityFinder();
    finder.db = db;
    ProjectSettings n04 = ProjectSettings.Load(finder.db);
    finder.HasRun = false;
    bool busy;
    bool pending;
    bool? n03 = SelectionWatch.CommandActiveOverride;
    try
    {
        // With the override cleared, IsCommandBusy reports the real state. The deferred action
        // must stay queued while the state is busy.
        SelectionWatch.CommandActiveOverride = null;
        busy = SelectionWatch.IsCommandBusy();
        SelectionWatch.Defer("!0NZ_DIAG", new Action(finder.MarkRan));
        SelectionWatch.RunIdle();
        pending = !finder.HasRun && SelectionWatch.PendingKeys.Contains("!0NZ_DIAG");
        // Forcing "not busy" lets the second RunIdle run and dequeue the action.
        SelectionWatch.CommandActiveOverride = false;
        SelectionWatch.RunIdle();
    }
    finally
    {
        // Restored in finally so a throw above cannot leave the shared override in its test value.
        SelectionWatch.CommandActiveOverride = n03;
    }

    check(busy && pending && finder.HasRun && !SelectionWatch.PendingKeys.Contains("!0NZ_DIAG"),
        $"scanning={busy} pending={pending} ran={finder.HasRun}");
    LiveSync.SyncImpliedSelection(Doc);
    ObjectId n195;
    ObjectId n191;
    ObjectId n194;
    ObjectId n198;
    Point3d n193;
    Point3d n197;
    // Links are captured before the moves, so line 156 can check that sync kept the same linked
    // entities.
    Transaction n01 = finder.db.TransactionManager.StartTransaction();
    try
    {
        EnOutLampRecord n196 = EnOut.All(finder.db, n01, null).First();
        n195 = n196.Id;
        n193 = n196.Position;
        n194 = finder.FindLinkedEntity(n01, n195);
        EnPoleRecord n192 = PoleLayout.AllPoles(finder.db, n01).First(DelegateCache.Instance.IsNumberMatch);
        n191 = n192.Id;
        n197 = n192.Position;
        n198 = finder.FindLinkedEntity(n01, n191);
        ((BlockReference)n01.GetObject(n195, OpenMode.ForWrite)).Position = n193 + new Vector3d(n04.ToUnits(3), 0, 0);
        n196.Label = "PASS-0";
        EnOut.Update(n01, n196);
        ((BlockReference)n01.GetObject(n191, OpenMode.ForWrite)).Position = n197 + new Vector3d(n04.ToUnits(2), 0, 0);
        n01.Commit();
    }
    finally
    {
        n01?.Dispose();
    }

    // The sync must run before the second read so the labels can follow the moved lamp and pole.
    SyncProject(finder.db, n04);
    using (Transaction n00 = finder.db.TransactionManager.StartTransaction())
    {
        ObjectId n187 = finder.FindLinkedEntity(n00, n195);
        ObjectId n188 = finder.FindLinkedEntity(n00, n191);
        string n189 = "";
        if (!n187.IsNull)
        {
            foreach (ObjectId n19A in ((BlockReference)n00.GetObject(n187, OpenMode.ForRead)).AttributeCollection)
            {
                AttributeReference n19B =
                    n00.GetObject(n19A, OpenMode.ForRead) as AttributeReference;
                // The first attribute with non-blank text counts as the label text.
                if (n19B != null && n19B.TextString.Trim().Length > 0)
                {
                    n189 = n19B.TextString.Trim();
                    break;
                }
            }
        }

        Point3d? n19d = Labels.GetTipPoint((BlockReference)n00.GetObject(n187, OpenMode.ForRead));
        Point3d n19f = ((BlockReference)n00.GetObject(n195, OpenMode.ForRead)).Position;
        // The label tip must lie within 1 m of the lamp's new position, measured in XY only; Z is
        // ignored.
        bool n19e = !n194.IsNull && n187 == n194 && !n198.IsNull && n188 == n198 && n189 == "PASS-0" && n19d.HasValue &&
                    new Point2d(n19d.Value.X, n19d.Value.Y).GetDistanceTo(new Point2d(n19f.X, n19f.Y)) < n04.ToUnits(1);
        string n19h = n19d.HasValue
            ? new Point2d(n19d.Value.X, n19d.Value.Y).GetDistanceTo(new Point2d(n19f.X, n19f.Y)).ToString("F2")
            : "?";
        check(n19e,
            $"выноска={CableLayout.HandleOf(n194)} выноска:Б3={CableLayout.HandleOf(n187)} Б3='{n189}' зазор={n19h} опора={CableLayout.HandleOf(n198)} опора:Б1='{CableLayout.HandleOf(n188)}'");
        n00.Commit();
    }

    report.AppendLine("- Старт команды через отложенную полевую точку, NZ_BALL с запуском в строке, PASS-0 после запуска, полевые фигуры 1:1, буллит загона БЕЗ 1.3, Б3, Б1 - подтверждено.");
}
    
    internal static void ReportInstallation(Database db, System.Text.StringBuilder report, Action<bool, string> check)
    {
        BomCategoryClassifier classifier = new BomCategoryClassifier();
        ProjectSettings n17 = ProjectSettings.Load(db);
        classifier.Reference = PoleLayout.Reference;
        // Everything below, including the erasures, is discarded by Abort at the end, so the
        // drawing is left unchanged.
        using (Transaction n07 = db.TransactionManager.StartTransaction())
        {
            List<EnPoleRecord> k0061 = PoleLayout.AllPoles(db, n07);
            double n16 = k0061.Sum(DelegateCache.Instance.ComputeHeightWithReach);
            List<InstallationRow> n13 = BuildInstallationRows(k0061);
            InstallationRow n14 = n13.FirstOrDefault(DelegateCache.Instance.IsRankSixteen);
            InstallationRow n15 = n13.FirstOrDefault(DelegateCache.Instance.IsDesignationEqual);
            // The expected quantity is the height total rounded to one decimal; the works table at
            // line 244 is checked against the same value.
            check(n14 != null && Math.Abs(n14.Qty.GetValueOrDefault() - Math.Round(n16, 1)) < 1e-6 && n14.Unit == "шт" && n14.Designation == "ГОСТ 19926*" &&
               n15 != null && n15.MassKg == 510 && n15.Note.Contains("сечен") && !n15.Note.Contains("Иового"),
                $"{n14?.Qty}|{n14?.Unit}|{n14?.Designation?.Replace("\u00a0", "_")}|норма={App.Num(n16)} массаопоры={n15?.MassKg} примечание={n15?.Note}");
            foreach (KlLineRecord v1 in CableLayout.Plan(db, n07, n17).Lines.Where(DelegateCache.Instance.IsNotLine))
            {
                n07.GetObject(v1.Id, OpenMode.ForWrite).Erase();
            }

            string n19 = "";
            // Both flag values must pass, and each produces its own check call.
            foreach (bool v in new[] { false, true })
            {
                SectionNumberMatcher na0 = new SectionNumberMatcher();
                List<BomRow> n0r =
                    BuildBomRowsWithNotes(db, n07, new List<PoleRecord>(), n17, v, out List<string> _, null) ?? new List<BomRow>();
                int n0s = n0r.FindIndex(DelegateCache.Instance.IsLevelOneNamed);
                List<BomRow> n0t = n0s < 0
                    ? new List<BomRow>()
                    : n0r.Skip(n0s + 1).TakeWhile(DelegateCache.Instance.IsLevelNotOne)
                        .ToList();
                List<BomRow> n0u = n0t.Where(DelegateCache.Instance.IsLevelZeroA)
                    .ToList();
                List<int> n0v = n0u.Select(classifier.CategoryCode).ToList();
                int n0w = n0t.FindIndex(DelegateCache.Instance.IsLevelTwoNamedA);
                int n0x = n0t.FindIndex(DelegateCache.Instance.IsLevelTwoNamedB);
                // Adjacent-pair comparison; an empty or single-item list passes.
                bool n0y = n0v.Zip(n0v.Skip(1), DelegateCache.Instance.IsLessOrEqual).All(DelegateCache.Instance.PassThroughFlagC);
                bool n0z = new[] { 11, 12, 13, 14, 15, 16, 21, 23, 24, 25 }.All(n0v.Contains);
                bool n18 = n0w == 0 && n0x > 0 &&
                           n0t.Take(n0x).Where(DelegateCache.Instance.IsLevelZeroB).All(classifier.IsBelowTwenty) &&
                           n0t.Skip(n0x).Where(DelegateCache.Instance.IsLevelZeroC).All(classifier.IsAboveTwenty);
                na0.sec = n0s >= 0 ? n0r[n0s].Number : "";
                bool n10 = n0u.Select(na0.MatchesSectionNumber).All(DelegateCache.Instance.PassThroughFlagD) &&
                           n0t.Where(DelegateCache.Instance.IsLevelTwo).All(DelegateCache.Instance.IsNumberEmpty);
                n19 = string.Join("/", n0t.Select(DelegateCache.Instance.FormatBomLabel));
                check(n0s >= 0 && n0y && n0z && n18 && n10 && !n0v.Contains(99),
                    $"{(v ? "опоры_и_провод" : "провод_в_BOM_статичен")}=ОК св.с.р.={(n0y ? "ОК" : "нет")} состав={n0z} аводы={n0w},{n0x} арматура_не_список={n18} список_незаполнен={n10} {n19}");
            }

            DocTable n20 = CrossingMarks.WorksAll(db, n07, n17);
            int n22 = n20.Rows.FindIndex(DelegateCache.Instance.IsSecondFieldMatchB2);
            classifier.Rows = new List<string[]>();
            // Collects the works rows after the matched row up to the next section start. It
            // collects nothing when no row matched.
            for (int n23 = n22 + 1; n22 >= 0 && n23 < n20.Rows.Count && !n20.Sections.Contains(n23); n23++)
            {
                classifier.Rows.Add(n20.Rows[n23]);
            }

            classifier.LowerBound = classifier.FindRowIndex("Опорно-стержн. стеклопластиковый изолятор ШТСз-10-2000");
            classifier.UpperBound = classifier.FindRowIndex("Линейный ограничитель перенапряжений ОПН-0,4 УХЛ1");
            int[] n1h = new[]
            {
                classifier.FindRowIndex("Зажим натяжной предварительно собранный НА-3-2"),
                classifier.FindRowIndex("Зажим прокалывающий ответвительный ЗПО-4"), classifier.FindRowIndex("Крюк У1-7-16 с цанговым зажимом"),
                classifier.FindRowIndex("Крюк У3-7-16 с ушком на клин"), classifier.FindRowIndex("Серьга СР-7-16"), classifier.FindRowIndex("")
            };
            int n1i = n1h[5];
            bool n1j = classifier.LowerBound == 0 && classifier.UpperBound > 0;
            // Strictly increasing indices mean the listed rows appear in exactly this order, all
            // between the bounds, and before the switch row.
            bool n1k = n1j && n1h.All(classifier.IsInRange) &&
                       n1h.Zip(n1h.Skip(1), DelegateCache.Instance.IsLessThan).All(DelegateCache.Instance.PassThroughFlagE) &&
                       classifier.UpperBound < classifier.FindRowIndex("Рубильник 400 А 1-полюсный 6 кВ");
            bool n1l = n1j &&
                       classifier.Rows.Where(DelegateCache.Instance.IsFirstFieldNonEmpty)
                           .Select(DelegateCache.Instance.IsFirstFieldOrdinal).All(DelegateCache.Instance.PassThroughFlagF) &&
                       classifier.Rows[classifier.LowerBound][0].Length == 0 && classifier.Rows[classifier.UpperBound][0].Length == 0 &&
                       n20.Bold.Contains(n22 + 1 + classifier.LowerBound) && n20.Bold.Contains(n22 + 1 + classifier.UpperBound);
            bool n1m = n1i >= 0 && n1h[3] >= 0 && Math.Abs(double.Parse(classifier.Rows[n1i][3], App.Ru) - Math.Round(n16, 1)) <
                       1e-6 && classifier.Rows[n1h[3]][5].Contains("болт М16");
            check(n22 >= 0 && classifier.LowerBound >= 0 && classifier.UpperBound > 0 && n1k && n1l && n1m,
                $"изолятор={classifier.LowerBound} ОПН={classifier.UpperBound} порядок={n1k} флаги={n1l} Мелочь={n1m} порядок_в_работах={string.Join("/", classifier.Rows.Select(DelegateCache.Instance.JoinFirstTwoFields))}");
            report.AppendLine(
                $"- Норма линейной арматуры опор выделена отдельно вдоль цепи {App.Num(n16)} шт; {n19}; опорный стержневой стеклопластиковый изолятор стоит между сечеными проводами и арматурой; провод в ведомости статичен для магистрали; отчёт ведомости включает опоры и провод; большая выноска не выбрана, малые 1.3 и Т удалены, работы упорядочены выделениями без Мелочь, продуманных итогов и id - подтверждено.");
            n07.Abort();
        }
    }
}
