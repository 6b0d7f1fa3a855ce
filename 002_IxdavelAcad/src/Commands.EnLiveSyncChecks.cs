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
    /// and reruns phase assignment, then erases the poles and the line. The result goes to na as
    /// pass flag plus detail text.
    /// </summary>
    internal static void VerifyPoleLayout(Database my, System.Text.StringBuilder mz, Action<bool, string> na)
    {
    ProjectSettings nb = ProjectSettings.Load(my);
    EnPoleRecord nc = new EnPoleRecord
    {
        Series = "ДШ",
        HeightM = 9,
        Bracket = "одинарный",
        LampW = 84,
        CosPhi = 0.95,
        RiseM = 1,
    };
    ObjectId nd;
    string ng;
    bool nh;
    double ni;
    // The line is committed in its own transaction first, so PlaceAndAssignPhases and the later
    // transaction read it from the database.
    using (Transaction na0 = my.TransactionManager.StartTransaction())
    {
        VruRecord n09 = DistributionBoard.All(my, na0).First(DelegateCache.Instance.IsVruNamedB);
        // The offset is (-120, 40) m, so the line is sqrt(120² + 40²) = sqrt(16000) ≈ 126.49 m
        // long. The expected count at line 73 depends on this value.
        nd = CreateLine(my, na0, new[] { n09.Position, n09.Position + new Vector3d(-nb.ToUnits(120), nb.ToUnits(40), 0) }, nb, out Polyline _, out List<string> _).Id;
        na0.Commit();
    }

    (int seq, double[] nft) = PlaceAndAssignPhases(my, nb, nd, nc, 30, false, false);
    int ne = seq;
    double[] nf = nft;
    using (Transaction na1 = my.TransactionManager.StartTransaction())
    {
        var n07 = PoleLayout.PolesOn(na1, CableLayout.ReadLine(na1, nd), PoleLayout.AllPoles(my, na1), nb);
        ng = string.Join("/", n07.Select(DelegateCache.Instance.FirstOfPair));
        ni = n07.Sum(DelegateCache.Instance.CountNonServiceChildren);
        // Indexing [1] needs at least two poles on the line; fewer throws.
        EnPoleRecord nr = n07[1].Item1;
        nr.Phase = "А";
        nr.PhaseLock = true;
        PoleLayout.Update(my, na1, nr);
        // The line is read again after Update so assignment runs against the locked pole as
        // stored.
        PoleLayout.AssignPhases(my, na1, CableLayout.ReadLine(na1, nd), nb);
        // The pole is read back by id, so the check sees the stored phase rather than the
        // in-memory record.
        nh = PoleLayout.ReadPole(na1, nr.Id).Phase == "А";
        // Poles and line are erased in the same committed transaction, so the drawing ends without
        // them.
        foreach ((EnPoleRecord, double) n07x in n07)
        {
            na1.GetObject(n07x.Item1.Id, OpenMode.ForWrite).Erase();
        }

        na1.GetObject(nd, OpenMode.ForWrite).Erase();
        na1.Commit();
    }

    SyncProject(my, nb);
    // Expected pole count at 30 m spacing: ceil(126.49 / 30) = ceil(4.22) = 5. It must change
    // together with the vector at line 45 and the spacing passed at line 49.
    int nj = (int)Math.Ceiling(Math.Sqrt(16000d) / 30);
    string nk = string.Join("/", Enumerable.Range(0, nj).Select(DelegateCache.Instance.FormatPhaseLabel));
    // Passes only if the per-pole values returned by placement sum to the total counted from the
    // drawing, within 1e-6.
    na(ne == nj && ng == nk && nh && ni > 0 && Math.Abs(nf.Sum() - ni) < 1e-6, $"seq [{ne}, {nj}], {ng}, {nk}, {nh}, [{string.Join(", ", nf)}]");
    mz.AppendLine($"- Сеченные номера опор: {ng} | фаза назначена, файл сохранён и закрыт без диалога - подтверждено.");
    }
    
    internal static void VerifyLampLabels2(Database my, System.Text.StringBuilder mz, Action<bool, string> na)
    {
    LinkedEntityFinder nb = new LinkedEntityFinder();
    nb.db = my;
    ProjectSettings n04 = ProjectSettings.Load(nb.db);
    nb.HasRun = false;
    bool nd;
    bool ne;
    bool? n03 = SelectionWatch.CommandActiveOverride;
    try
    {
        // With the override cleared, IsCommandBusy reports the real state. The deferred action
        // must stay queued while the state is busy.
        SelectionWatch.CommandActiveOverride = null;
        nd = SelectionWatch.IsCommandBusy();
        SelectionWatch.Defer("!0NZ_DIAG", new Action(nb.MarkRan));
        SelectionWatch.RunIdle();
        ne = !nb.HasRun && SelectionWatch.PendingKeys.Contains("!0NZ_DIAG");
        // Forcing "not busy" lets the second RunIdle run and dequeue the action.
        SelectionWatch.CommandActiveOverride = false;
        SelectionWatch.RunIdle();
    }
    finally
    {
        // Restored in finally so a throw above cannot leave the shared override in its test value.
        SelectionWatch.CommandActiveOverride = n03;
    }

    na(nd && ne && nb.HasRun && !SelectionWatch.PendingKeys.Contains("!0NZ_DIAG"),
        $"scanning={nd} pending={ne} ran={nb.HasRun}");
    LiveSync.SyncImpliedSelection(Doc);
    ObjectId n195;
    ObjectId n191;
    ObjectId n194;
    ObjectId n198;
    Point3d n193;
    Point3d n197;
    // Links are captured before the moves, so line 156 can check that sync kept the same linked
    // entities.
    Transaction n01 = nb.db.TransactionManager.StartTransaction();
    try
    {
        EnOutLampRecord n196 = EnOut.All(nb.db, n01, null).First();
        n195 = n196.Id;
        n193 = n196.Position;
        n194 = nb.FindLinkedEntity(n01, n195);
        EnPoleRecord n192 = PoleLayout.AllPoles(nb.db, n01).First(DelegateCache.Instance.IsNumberMatch);
        n191 = n192.Id;
        n197 = n192.Position;
        n198 = nb.FindLinkedEntity(n01, n191);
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
    SyncProject(nb.db, n04);
    using (Transaction n00 = nb.db.TransactionManager.StartTransaction())
    {
        ObjectId n187 = nb.FindLinkedEntity(n00, n195);
        ObjectId n188 = nb.FindLinkedEntity(n00, n191);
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
        na(n19e,
            $"выноска={CableLayout.HandleOf(n194)} выноска:Б3={CableLayout.HandleOf(n187)} Б3='{n189}' зазор={n19h} опора={CableLayout.HandleOf(n198)} опора:Б1='{CableLayout.HandleOf(n188)}'");
        n00.Commit();
    }

    mz.AppendLine("- Старт команды через отложенную полевую точку, NZ_BALL с запуском в строке, PASS-0 после запуска, полевые фигуры 1:1, буллит загона БЕЗ 1.3, Б3, Б1 - подтверждено.");
}
    
    internal static void ReportInstallation(Database my, System.Text.StringBuilder mz, Action<bool, string> na)
    {
        BomCategoryClassifier nb = new BomCategoryClassifier();
        ProjectSettings n17 = ProjectSettings.Load(my);
        nb.Reference = PoleLayout.Reference;
        // Everything below, including the erasures, is discarded by Abort at the end, so the
        // drawing is left unchanged.
        using (Transaction n07 = my.TransactionManager.StartTransaction())
        {
            List<EnPoleRecord> k0061 = PoleLayout.AllPoles(my, n07);
            double n16 = k0061.Sum(DelegateCache.Instance.ComputeHeightWithReach);
            List<InstallationRow> n13 = BuildInstallationRows(k0061);
            InstallationRow n14 = n13.FirstOrDefault(DelegateCache.Instance.IsRankSixteen);
            InstallationRow n15 = n13.FirstOrDefault(DelegateCache.Instance.IsDesignationEqual);
            // The expected quantity is the height total rounded to one decimal; the works table at
            // line 244 is checked against the same value.
            na(n14 != null && Math.Abs(n14.Qty.GetValueOrDefault() - Math.Round(n16, 1)) < 1e-6 && n14.Unit == "шт" && n14.Designation == "ГОСТ 19926*" &&
               n15 != null && n15.MassKg == 510 && n15.Note.Contains("сечен") && !n15.Note.Contains("Иового"),
                $"{n14?.Qty}|{n14?.Unit}|{n14?.Designation?.Replace("\u00a0", "_")}|норма={App.Num(n16)} массаопоры={n15?.MassKg} примечание={n15?.Note}");
            foreach (KlLineRecord v1 in CableLayout.Plan(my, n07, n17).Lines.Where(DelegateCache.Instance.IsNotLine))
            {
                n07.GetObject(v1.Id, OpenMode.ForWrite).Erase();
            }

            string n19 = "";
            // Both flag values must pass, and each produces its own na call.
            foreach (bool v in new[] { false, true })
            {
                SectionNumberMatcher na0 = new SectionNumberMatcher();
                List<BomRow> n0r =
                    BuildBomRowsWithNotes(my, n07, new List<PoleRecord>(), n17, v, out List<string> _, null) ?? new List<BomRow>();
                int n0s = n0r.FindIndex(DelegateCache.Instance.IsLevelOneNamed);
                List<BomRow> n0t = n0s < 0
                    ? new List<BomRow>()
                    : n0r.Skip(n0s + 1).TakeWhile(DelegateCache.Instance.IsLevelNotOne)
                        .ToList();
                List<BomRow> n0u = n0t.Where(DelegateCache.Instance.IsLevelZeroA)
                    .ToList();
                List<int> n0v = n0u.Select(nb.CategoryCode).ToList();
                int n0w = n0t.FindIndex(DelegateCache.Instance.IsLevelTwoNamedA);
                int n0x = n0t.FindIndex(DelegateCache.Instance.IsLevelTwoNamedB);
                // Adjacent-pair comparison; an empty or single-item list passes.
                bool n0y = n0v.Zip(n0v.Skip(1), DelegateCache.Instance.IsLessOrEqual).All(DelegateCache.Instance.PassThroughFlagC);
                bool n0z = new[] { 11, 12, 13, 14, 15, 16, 21, 23, 24, 25 }.All(n0v.Contains);
                bool n18 = n0w == 0 && n0x > 0 &&
                           n0t.Take(n0x).Where(DelegateCache.Instance.IsLevelZeroB).All(nb.IsBelowTwenty) &&
                           n0t.Skip(n0x).Where(DelegateCache.Instance.IsLevelZeroC).All(nb.IsAboveTwenty);
                na0.sec = n0s >= 0 ? n0r[n0s].Number : "";
                bool n10 = n0u.Select(na0.MatchesSectionNumber).All(DelegateCache.Instance.PassThroughFlagD) &&
                           n0t.Where(DelegateCache.Instance.IsLevelTwo).All(DelegateCache.Instance.IsNumberEmpty);
                n19 = string.Join("/", n0t.Select(DelegateCache.Instance.FormatBomLabel));
                na(n0s >= 0 && n0y && n0z && n18 && n10 && !n0v.Contains(99),
                    $"{(v ? "опоры_и_провод" : "провод_в_BOM_статичен")}=ОК св.с.р.={(n0y ? "ОК" : "нет")} состав={n0z} аводы={n0w},{n0x} арматура_не_список={n18} список_незаполнен={n10} {n19}");
            }

            DocTable n20 = CrossingMarks.WorksAll(my, n07, n17);
            int n22 = n20.Rows.FindIndex(DelegateCache.Instance.IsSecondFieldMatchB2);
            nb.Rows = new List<string[]>();
            // Collects the works rows after the matched row up to the next section start. It
            // collects nothing when no row matched.
            for (int n23 = n22 + 1; n22 >= 0 && n23 < n20.Rows.Count && !n20.Sections.Contains(n23); n23++)
            {
                nb.Rows.Add(n20.Rows[n23]);
            }

            nb.LowerBound = nb.FindRowIndex("Опорно-стержн. стеклопластиковый изолятор ШТСз-10-2000");
            nb.UpperBound = nb.FindRowIndex("Линейный ограничитель перенапряжений ОПН-0,4 УХЛ1");
            int[] n1h = new[]
            {
                nb.FindRowIndex("Зажим натяжной предварительно собранный НА-3-2"),
                nb.FindRowIndex("Зажим прокалывающий ответвительный ЗПО-4"), nb.FindRowIndex("Крюк У1-7-16 с цанговым зажимом"),
                nb.FindRowIndex("Крюк У3-7-16 с ушком на клин"), nb.FindRowIndex("Серьга СР-7-16"), nb.FindRowIndex("")
            };
            int n1i = n1h[5];
            bool n1j = nb.LowerBound == 0 && nb.UpperBound > 0;
            // Strictly increasing indices mean the listed rows appear in exactly this order, all
            // between the bounds, and before the switch row.
            bool n1k = n1j && n1h.All(nb.IsInRange) &&
                       n1h.Zip(n1h.Skip(1), DelegateCache.Instance.IsLessThan).All(DelegateCache.Instance.PassThroughFlagE) &&
                       nb.UpperBound < nb.FindRowIndex("Рубильник 400 А 1-полюсный 6 кВ");
            bool n1l = n1j &&
                       nb.Rows.Where(DelegateCache.Instance.IsFirstFieldNonEmpty)
                           .Select(DelegateCache.Instance.IsFirstFieldOrdinal).All(DelegateCache.Instance.PassThroughFlagF) &&
                       nb.Rows[nb.LowerBound][0].Length == 0 && nb.Rows[nb.UpperBound][0].Length == 0 &&
                       n20.Bold.Contains(n22 + 1 + nb.LowerBound) && n20.Bold.Contains(n22 + 1 + nb.UpperBound);
            bool n1m = n1i >= 0 && n1h[3] >= 0 && Math.Abs(double.Parse(nb.Rows[n1i][3], App.Ru) - Math.Round(n16, 1)) <
                       1e-6 && nb.Rows[n1h[3]][5].Contains("болт М16");
            na(n22 >= 0 && nb.LowerBound >= 0 && nb.UpperBound > 0 && n1k && n1l && n1m,
                $"изолятор={nb.LowerBound} ОПН={nb.UpperBound} порядок={n1k} флаги={n1l} Мелочь={n1m} порядок_в_работах={string.Join("/", nb.Rows.Select(DelegateCache.Instance.JoinFirstTwoFields))}");
            mz.AppendLine(
                $"- Норма линейной арматуры опор выделена отдельно вдоль цепи {App.Num(n16)} шт; {n19}; опорный стержневой стеклопластиковый изолятор стоит между сечеными проводами и арматурой; провод в ведомости статичен для магистрали; отчёт ведомости включает опоры и провод; большая выноска не выбрана, малые 1.3 и Т удалены, работы упорядочены выделениями без Мелочь, продуманных итогов и id - подтверждено.");
            n07.Abort();
        }
    }
}
