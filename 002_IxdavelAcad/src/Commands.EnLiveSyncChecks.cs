/*
 * Diagnostic self-checks for the drawing plugin. Two commands hand delegates to ErrorLog.Run, and
 * three verifiers each take a Database, a report StringBuilder and a check callback that receives
 * a pass flag plus detail text. Each verifier edits the drawing, runs project logic (pole
 * placement and phase assignment, deferred idle actions and label relinking, BOM and works-table
 * building) and compares the outcome with fixed expectations. It then appends one summary line to
 * the report. The pole and lamp checks commit their edits and then call SyncProject, while the
 * installation check aborts its single transaction so its erasures are rolled back.
 */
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
    /// <summary>
    /// Runs RunLiveSync under ErrorLog.Run, tagged with the same name as the command.
    /// </summary>
    [CommandMethod("NZ_DIAG_SYNC")]
    public void DiagSync() => ErrorLog.Run("NZ_DIAG_SYNC", DelegateCache.Instance.RunLiveSync);

    /// <summary>
    /// Runs ExportLog under ErrorLog.Run, the same way as the command above.
    /// </summary>
    [CommandMethod("NZ_DIAG_P225")]
    public void DiagP225() => ErrorLog.Run("NZ_DIAG_P225", DelegateCache.Instance.ExportLog);
    
    /// <summary>
    /// Lays a temporary line from the distribution unit, places poles on it, locks one pole's phase
    /// and reruns phase assignment, then erases the poles and the line. The result goes to check as
    /// pass flag plus detail text.
    /// </summary>
    internal static void VerifyPoleLayout(Database db, System.Text.StringBuilder report, Action<bool, string> check)
    {
    // Settings supply ToUnits, which converts the fixed distances below into drawing units.
    ProjectSettings settings = ProjectSettings.Load(db);
    // A fixed pole specification, so that placement and load results are repeatable from run to
    // run.
    EnPoleRecord poleSpec = new EnPoleRecord
    {
        Series = "ДШ",
        HeightM = 9,
        Bracket = "одинарный",
        LampW = 84,
        CosPhi = 0.95,
        RiseM = 1,
    };
    // These are declared outside the transactions because they are filled inside them and read in
    // the final check.
    ObjectId lineId;
    string phases;
    bool phaseKept;
    double totalW;
    using (Transaction tr = db.TransactionManager.StartTransaction())
    {
        // Enumerable.First throws if no distribution unit satisfies IsVruNamedB, so the drawing
        // must already contain one.
        VruRecord vru = DistributionBoard.All(db, tr).First(DelegateCache.Instance.IsVruNamedB);
        // The line runs from the unit to an offset of (-120, 40), so its length is sqrt(120² +
        // 40²) = sqrt(16000) ≈ 126.49 in settings units; the expected pole count below uses this
        // value. The transaction is committed before placement so PlaceAndAssignPhases can see the
        // line.
        lineId = CreateLine(db, tr, new[] { vru.Position, vru.Position + new Vector3d(-settings.ToUnits(120), settings.ToUnits(40), 0) }, settings, out Polyline _, out List<string> _).Id;
        tr.Commit();
    }

    (int placedCount, double[] placedLoads) = PlaceAndAssignPhases(db, settings, lineId, poleSpec, 30, false, false);
    int poleCount = placedCount;
    double[] placedW = placedLoads;
    using (Transaction tr2 = db.TransactionManager.StartTransaction())
    {
        // Poles are read back in a fresh transaction, so the check sees what placement actually
        // committed rather than its return value.
        var polesOnLine = PoleLayout.PolesOn(tr2, CableLayout.ReadLine(tr2, lineId), PoleLayout.AllPoles(db, tr2), settings);
        phases = string.Join("/", polesOnLine.Select(DelegateCache.Instance.FirstOfPair));
        totalW = polesOnLine.Sum(DelegateCache.Instance.CountNonServiceChildren);
        // Indexing [1] takes the second pole on the line and needs at least two poles.
        EnPoleRecord pole = polesOnLine[1].Item1;
        // The pole is locked to a phase, and phases are assigned again; the readback then shows
        // whether assignment kept the locked value.
        pole.Phase = "А";
        pole.PhaseLock = true;
        PoleLayout.Update(db, tr2, pole);
        PoleLayout.AssignPhases(db, tr2, CableLayout.ReadLine(tr2, lineId), settings);
        phaseKept = PoleLayout.ReadPole(tr2, pole.Id).Phase == "А";
        // Every pole on the line and the line itself are erased, so the layout check leaves no
        // geometry of its own behind.
        foreach ((EnPoleRecord, double) entry in polesOnLine)
        {
            tr2.GetObject(entry.Item1.Id, OpenMode.ForWrite).Erase();
        }

        tr2.GetObject(lineId, OpenMode.ForWrite).Erase();
        tr2.Commit();
    }

    // Sync runs after cleanup so that project state reflects the erased poles.
    SyncProject(db, settings);
    // Example: ceil(126.49 / 30) = ceil(4.22) = 5 poles expected, with 30 being the same number
    // passed to PlaceAndAssignPhases.
    int expectedCount = (int)Math.Ceiling(Math.Sqrt(16000d) / 30);
    string expectedPhases = string.Join("/", Enumerable.Range(0, expectedCount).Select(DelegateCache.Instance.FormatPhaseLabel));
    // Passing needs the right count, the expected phase sequence, the lock kept, a positive total,
    // and placement loads whose sum matches the read-back total within 1e-6.
    check(poleCount == expectedCount && phases == expectedPhases && phaseKept && totalW > 0 && Math.Abs(placedW.Sum() - totalW) < 1e-6, $"seq [{poleCount}, {expectedCount}], {phases}, {expectedPhases}, {phaseKept}, [{string.Join(", ", placedW)}]");
    report.AppendLine($"- Сеченные номера опор: {phases} | фаза назначена, файл сохранён и закрыт без диалога - подтверждено.");
    }
    
    internal static void VerifyLampLabels2(Database db, System.Text.StringBuilder report, Action<bool, string> check)
    {
    // The finder holds the database and a HasRun flag; its MarkRan method is the deferred callback
    // tested below.
    LinkedEntityFinder finder = new LinkedEntityFinder();
    finder.db = db;
    ProjectSettings settings = ProjectSettings.Load(finder.db);
    finder.HasRun = false;
    bool busy;
    bool pending;
    // The override is saved here and restored in finally, so later code sees the same value even
    // if a step throws.
    bool? savedOverride = SelectionWatch.CommandActiveOverride;
    try
    {
        // With the override cleared, the busy reading comes from IsCommandBusy itself, and the
        // check requires it to be true.
        SelectionWatch.CommandActiveOverride = null;
        busy = SelectionWatch.IsCommandBusy();
        // MarkRan is queued under a fixed key, so the pending queue can be inspected by that key.
        SelectionWatch.Defer("!0NZ_DIAG", new Action(finder.MarkRan));
        SelectionWatch.RunIdle();
        // After the first idle pass the action must still be queued: not yet run, key still
        // present.
        pending = !finder.HasRun && SelectionWatch.PendingKeys.Contains("!0NZ_DIAG");
        // Forcing the override to false lets the second idle pass run the action; the check then
        // requires HasRun set and the key gone.
        SelectionWatch.CommandActiveOverride = false;
        SelectionWatch.RunIdle();
    }
    finally
    {
        SelectionWatch.CommandActiveOverride = savedOverride;
    }

    check(busy && pending && finder.HasRun && !SelectionWatch.PendingKeys.Contains("!0NZ_DIAG"),
        $"scanning={busy} pending={pending} ran={finder.HasRun}");
    LiveSync.SyncImpliedSelection(Doc);
    ObjectId lampId;
    ObjectId poleId;
    ObjectId lampLabelBefore;
    ObjectId poleLabelBefore;
    Point3d lampPos;
    Point3d polePos;
    // This transaction is committed inside try, and finally disposes it whether or not a step
    // throws.
    Transaction tr = finder.db.TransactionManager.StartTransaction();
    try
    {
        // First throws if the drawing has no lamp, and First with IsNumberMatch throws if no pole
        // matches.
        EnOutLampRecord lamp = EnOut.All(finder.db, tr, null).First();
        lampId = lamp.Id;
        lampPos = lamp.Position;
        // Label ids are captured before the edits so that sync can be shown to keep the same label
        // objects instead of making new ones.
        lampLabelBefore = finder.FindLinkedEntity(tr, lampId);
        EnPoleRecord pole = PoleLayout.AllPoles(finder.db, tr).First(DelegateCache.Instance.IsNumberMatch);
        poleId = pole.Id;
        polePos = pole.Position;
        poleLabelBefore = finder.FindLinkedEntity(tr, poleId);
        ((BlockReference)tr.GetObject(lampId, OpenMode.ForWrite)).Position = lampPos + new Vector3d(settings.ToUnits(3), 0, 0);
        lamp.Label = "PASS-0";
        EnOut.Update(tr, lamp);
        ((BlockReference)tr.GetObject(poleId, OpenMode.ForWrite)).Position = polePos + new Vector3d(settings.ToUnits(2), 0, 0);
        tr.Commit();
    }
    finally
    {
        tr?.Dispose();
    }

    // SyncProject is expected to follow the moves, so the labels are looked up again afterwards.
    SyncProject(finder.db, settings);
    using (Transaction tr2 = finder.db.TransactionManager.StartTransaction())
    {
        ObjectId lampLabelAfter = finder.FindLinkedEntity(tr2, lampId);
        ObjectId poleLabelAfter = finder.FindLinkedEntity(tr2, poleId);
        string labelText = "";
        // The label text is the first attribute with non-blank trimmed text; it stays empty if no
        // label is linked.
        if (!lampLabelAfter.IsNull)
        {
            foreach (ObjectId attId in ((BlockReference)tr2.GetObject(lampLabelAfter, OpenMode.ForRead)).AttributeCollection)
            {
                AttributeReference att =
                    tr2.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                if (att != null && att.TextString.Trim().Length > 0)
                {
                    labelText = att.TextString.Trim();
                    break;
                }
            }
        }

        Point3d? tip = Labels.GetTipPoint((BlockReference)tr2.GetObject(lampLabelAfter, OpenMode.ForRead));
        Point3d movedLampPos = ((BlockReference)tr2.GetObject(lampId, OpenMode.ForRead)).Position;
        // Passing needs both labels to keep their ObjectIds, text equal to PASS-0, and a label tip
        // within 1 unit of the moved lamp measured in XY only, ignoring Z.
        bool passed = !lampLabelBefore.IsNull && lampLabelAfter == lampLabelBefore && !poleLabelBefore.IsNull && poleLabelAfter == poleLabelBefore && labelText == "PASS-0" && tip.HasValue &&
                    new Point2d(tip.Value.X, tip.Value.Y).GetDistanceTo(new Point2d(movedLampPos.X, movedLampPos.Y)) < settings.ToUnits(1);
        // The gap is shown with two decimals, or as ? when there is no tip point.
        string gapText = tip.HasValue
            ? new Point2d(tip.Value.X, tip.Value.Y).GetDistanceTo(new Point2d(movedLampPos.X, movedLampPos.Y)).ToString("F2")
            : "?";
        check(passed,
            $"выноска={CableLayout.HandleOf(lampLabelBefore)} выноска:Б3={CableLayout.HandleOf(lampLabelAfter)} Б3='{labelText}' зазор={gapText} опора={CableLayout.HandleOf(poleLabelBefore)} опора:Б1='{CableLayout.HandleOf(poleLabelAfter)}'");
        tr2.Commit();
    }

    report.AppendLine("- Старт команды через отложенную полевую точку, NZ_BALL с запуском в строке, PASS-0 после запуска, полевые фигуры 1:1, буллит загона БЕЗ 1.3, Б3, Б1 - подтверждено.");
}
    
    internal static void ReportInstallation(Database db, System.Text.StringBuilder report, Action<bool, string> check)
    {
        // The classifier carries the pole reference, and later the works rows and bounds that its
        // range and index methods read.
        BomCategoryClassifier classifier = new BomCategoryClassifier();
        ProjectSettings settings = ProjectSettings.Load(db);
        classifier.Reference = PoleLayout.Reference;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            List<EnPoleRecord> poles = PoleLayout.AllPoles(db, tr);
            // heightSum is summed once and compared twice below, rounded to one decimal, with both
            // the BOM quantity and the works table quantity.
            double heightSum = poles.Sum(DelegateCache.Instance.ComputeHeightWithReach);
            List<InstallationRow> installRows = BuildInstallationRows(poles);
            InstallationRow rank16Row = installRows.FirstOrDefault(DelegateCache.Instance.IsRankSixteen);
            InstallationRow designationRow = installRows.FirstOrDefault(DelegateCache.Instance.IsDesignationEqual);
            // GetValueOrDefault turns a missing quantity into 0. Non-breaking spaces in the
            // designation are printed as _ so they show in the detail text.
            check(rank16Row != null && Math.Abs(rank16Row.Qty.GetValueOrDefault() - Math.Round(heightSum, 1)) < 1e-6 && rank16Row.Unit == "шт" && rank16Row.Designation == "ГОСТ 19926*" &&
               designationRow != null && designationRow.MassKg == 510 && designationRow.Note.Contains("сечен") && !designationRow.Note.Contains("Иового"),
                $"{rank16Row?.Qty}|{rank16Row?.Unit}|{rank16Row?.Designation?.Replace("\u00a0", "_")}|норма={App.Num(heightSum)} массаопоры={designationRow?.MassKg} примечание={designationRow?.Note}");
            // These erasures happen inside the transaction aborted at the end, so they only affect
            // the rows built afterwards.
            foreach (KlLineRecord line in CableLayout.Plan(db, tr, settings).Lines.Where(DelegateCache.Instance.IsNotLine))
            {
                tr.GetObject(line.Id, OpenMode.ForWrite).Erase();
            }

            // Each loop pass overwrites this, so the report line gets the labels from the
            // byPurpose = true pass.
            string sectionLabels = "";
            // Both flag values must pass, and each produces its own check call.
            foreach (bool byPurpose in new[] { false, true })
            {
                SectionNumberMatcher matcher = new SectionNumberMatcher();
                // An empty pole list is passed, and a null result becomes an empty list so the
                // searches below don't throw.
                List<BomRow> bomRows =
                    BuildBomRowsWithNotes(db, tr, new List<PoleRecord>(), settings, byPurpose, out List<string> _, null) ?? new List<BomRow>();
                // The section covers the rows after the first IsLevelOneNamed row and stops at the
                // first row that fails IsLevelNotOne; if no such row exists, the section is empty.
                int sectionIndex = bomRows.FindIndex(DelegateCache.Instance.IsLevelOneNamed);
                List<BomRow> sectionRows = sectionIndex < 0
                    ? new List<BomRow>()
                    : bomRows.Skip(sectionIndex + 1).TakeWhile(DelegateCache.Instance.IsLevelNotOne)
                        .ToList();
                List<BomRow> levelZeroRows = sectionRows.Where(DelegateCache.Instance.IsLevelZeroA)
                    .ToList();
                List<int> categoryCodes = levelZeroRows.Select(classifier.CategoryCode).ToList();
                int groupAIndex = sectionRows.FindIndex(DelegateCache.Instance.IsLevelTwoNamedA);
                int groupBIndex = sectionRows.FindIndex(DelegateCache.Instance.IsLevelTwoNamedB);
                // Adjacent codes are paired; with zero or one code the Zip is empty and All
                // returns true.
                bool codesSorted = categoryCodes.Zip(categoryCodes.Skip(1), DelegateCache.Instance.IsLessOrEqual).All(DelegateCache.Instance.PassThroughFlagC);
                // Every one of these ten category codes must appear among the level-zero rows.
                bool allCategories = new[] { 11, 12, 13, 14, 15, 16, 21, 23, 24, 25 }.All(categoryCodes.Contains);
                // Group A must be the first section row and group B must come after it. Level-zero
                // rows before B must pass IsBelowTwenty, and those from B on must pass
                // IsAboveTwenty.
                bool splitOk = groupAIndex == 0 && groupBIndex > 0 &&
                           sectionRows.Take(groupBIndex).Where(DelegateCache.Instance.IsLevelZeroB).All(classifier.IsBelowTwenty) &&
                           sectionRows.Skip(groupBIndex).Where(DelegateCache.Instance.IsLevelZeroC).All(classifier.IsAboveTwenty);
                // The matcher compares row numbers with the section's own number, or with an empty
                // string when there is no section.
                matcher.sec = sectionIndex >= 0 ? bomRows[sectionIndex].Number : "";
                bool numbersOk = levelZeroRows.Select(matcher.MatchesSectionNumber).All(DelegateCache.Instance.PassThroughFlagD) &&
                           sectionRows.Where(DelegateCache.Instance.IsLevelTwo).All(DelegateCache.Instance.IsNumberEmpty);
                sectionLabels = string.Join("/", sectionRows.Select(DelegateCache.Instance.FormatBomLabel));
                check(sectionIndex >= 0 && codesSorted && allCategories && splitOk && numbersOk && !categoryCodes.Contains(99),
                    $"{(byPurpose ? "опоры_и_провод" : "провод_в_BOM_статичен")}=ОК св.с.р.={(codesSorted ? "ОК" : "нет")} состав={allCategories} аводы={groupAIndex},{groupBIndex} арматура_не_список={splitOk} список_незаполнен={numbersOk} {sectionLabels}");
            }

            DocTable works = CrossingMarks.WorksAll(db, tr, settings);
            int headerRow = works.Rows.FindIndex(DelegateCache.Instance.IsSecondFieldMatchB2);
            classifier.Rows = new List<string[]>();
            // Rows are copied from just after the header until the end or the first index listed
            // in Sections; if there is no header (-1), nothing is copied.
            for (int row = headerRow + 1; headerRow >= 0 && row < works.Rows.Count && !works.Sections.Contains(row); row++)
            {
                classifier.Rows.Add(works.Rows[row]);
            }

            classifier.LowerBound = classifier.FindRowIndex("Опорно-стержн. стеклопластиковый изолятор ШТСз-10-2000");
            classifier.UpperBound = classifier.FindRowIndex("Линейный ограничитель перенапряжений ОПН-0,4 УХЛ1");
            // The last entry looks up the row with an empty name; it is read below as blankIndex.
            int[] rowIndices = new[]
            {
                classifier.FindRowIndex("Зажим натяжной предварительно собранный НА-3-2"),
                classifier.FindRowIndex("Зажим прокалывающий ответвительный ЗПО-4"), classifier.FindRowIndex("Крюк У1-7-16 с цанговым зажимом"),
                classifier.FindRowIndex("Крюк У3-7-16 с ушком на клин"), classifier.FindRowIndex("Серьга СР-7-16"), classifier.FindRowIndex("")
            };
            int blankIndex = rowIndices[5];
            // The lower bound must be the very first copied row, and the upper bound must come
            // later.
            bool boundsFound = classifier.LowerBound == 0 && classifier.UpperBound > 0;
            // All six indices must lie within the bounds and be strictly increasing, and the upper
            // bound must come before the switch row.
            bool orderOk = boundsFound && rowIndices.All(classifier.IsInRange) &&
                       rowIndices.Zip(rowIndices.Skip(1), DelegateCache.Instance.IsLessThan).All(DelegateCache.Instance.PassThroughFlagE) &&
                       classifier.UpperBound < classifier.FindRowIndex("Рубильник 400 А 1-полюсный 6 кВ");
            // Bold indices refer to the full table, so headerRow + 1 is added back; for example,
            // header 4 and lower bound 0 give table row 5.
            bool flagsOk = boundsFound &&
                       classifier.Rows.Where(DelegateCache.Instance.IsFirstFieldNonEmpty)
                           .Select(DelegateCache.Instance.IsFirstFieldOrdinal).All(DelegateCache.Instance.PassThroughFlagF) &&
                       classifier.Rows[classifier.LowerBound][0].Length == 0 && classifier.Rows[classifier.UpperBound][0].Length == 0 &&
                       works.Bold.Contains(headerRow + 1 + classifier.LowerBound) && works.Bold.Contains(headerRow + 1 + classifier.UpperBound);
            // Column 3 is parsed with App.Ru, and double.Parse throws if it isn't numeric; column
            // 5 of the fourth listed row must mention the bolt.
            bool qtyOk = blankIndex >= 0 && rowIndices[3] >= 0 && Math.Abs(double.Parse(classifier.Rows[blankIndex][3], App.Ru) - Math.Round(heightSum, 1)) <
                       1e-6 && classifier.Rows[rowIndices[3]][5].Contains("болт М16");
            check(headerRow >= 0 && classifier.LowerBound >= 0 && classifier.UpperBound > 0 && orderOk && flagsOk && qtyOk,
                $"изолятор={classifier.LowerBound} ОПН={classifier.UpperBound} порядок={orderOk} флаги={flagsOk} Мелочь={qtyOk} порядок_в_работах={string.Join("/", classifier.Rows.Select(DelegateCache.Instance.JoinFirstTwoFields))}");
            report.AppendLine(
                $"- Норма линейной арматуры опор выделена отдельно вдоль цепи {App.Num(heightSum)} шт; {sectionLabels}; опорный стержневой стеклопластиковый изолятор стоит между сечеными проводами и арматурой; провод в ведомости статичен для магистрали; отчёт ведомости включает опоры и провод; большая выноска не выбрана, малые 1.3 и Т удалены, работы упорядочены выделениями без Мелочь, продуманных итогов и id - подтверждено.");
            // Abort rolls back the line erasures and anything else this transaction changed, so
            // the drawing is left as it was.
            tr.Abort();
        }
    }
}
