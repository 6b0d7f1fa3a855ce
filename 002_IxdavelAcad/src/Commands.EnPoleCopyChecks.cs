/*
 * Runs self-checks for copying pole properties and for counting cable joints. Every routine edits
 * the drawing inside transactions that it aborts, so the database is left unchanged. Results go
 * through the check callback as a pass flag plus a text, and a summary line is appended to the
 * report builder. ApplyChanges copies groups of pole properties selected by a seven-slot flag
 * array and refuses a panel the catalog marks as not fitting. ComputeRotation carries orientation
 * over relative to each pole's own direction, and RunCheck exercises both on poles found by fixed
 * numbers. The other routines compare joint counts across specification outputs and check remarks
 * for a distant lamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;

namespace Ixdavel.Acad
{
  public partial class Commands
  {
    /// <summary>
    /// Flag slots map to groups in this order: 0 series with height, 1 bracket, 2 foundation, 3
    /// panel, 4 lamp data, 5 rise, 6 rotation. An array shorter than seven throws. The result is
    /// null unless the panel copy was refused, in which case it is the message text.
    /// </summary>
    internal static string? ApplyChanges(Transaction tr, EnPoleRecord source, EnPoleRecord target, bool[] flags)
    {
      string? refusal = null;
      if (flags[0])
      {
        // Series and height are applied before the panel group, so the catalog size lookup for the
        // panel check already sees the copied values when both flags are set.
        target.Series = source.Series;
        target.HeightM = source.HeightM;
      }
      if (flags[1])
        target.Bracket = source.Bracket;
      if (flags[2])
        target.Foundation = source.Foundation;
      // Equal panel marks need no work. Otherwise the panel is either copied or refused with a
      // message.
      if (flags[3] && source.Panel != target.Panel)
      {
        // The target's line may be missing. Its cores and section then fall back to 0 in the
        // catalog query.
        KlLineRecord? line = CableLayout.ReadLine(tr, target.LineId);
        Ixdavel.Core.En.PoleSeries? series = target.SeriesInfo; Ixdavel.Core.En.PoleSize? size;
        // If the source panel is empty, the target has no series info, or the series has no size
        // for the target height, no fit check is possible and the mark is copied as is. An empty
        // source panel therefore clears the target's panel.
        if (!(source.Panel.Length == 0 || series == null || (size = series.Size(target.HeightM)) == null))
        {
          var choices = Ixdavel.Core.En.PoleCatalogRules.Panels(PoleLayout.Reference, series, size, line?.Cores ?? 0, line?.Section ?? 0);
          // The first catalog choice accepted by a PanelSelector built from the flags and the
          // source is taken. If no choice matches, choice is null and the panel is copied.
          var choice = choices.FirstOrDefault(new PanelSelector { what = flags, Pole8 = source }.PanelMarkMatches);

          // Only a matched choice flagged as not fitting blocks the copy. The target then keeps
          // its current panel.
          if (choice != null && !choice.Fits)
          {
            // Distinct marks of the fitting choices are offered in the message as alternatives.
            var allowedMarks = choices.Where(DelegateCache.Instance.IsChoiceFitting).Select(DelegateCache.Instance.GetChoiceMark).Distinct().ToList();
            // The pole is named by its number, or by its mark when the number is empty. An empty
            // kept panel is shown with the "none" text.
            refusal = $"{StringTable.PanelRejectedPole()}{(target.Number.Length > 0 ? target.Number : target.Mark)}{StringTable.PanelRejectedPanel()}{source.Panel}{StringTable.PanelRejectedLine()}{line?.Name}{StringTable.GetString53()}{line?.CableOne(CableLayout.Reference)}{StringTable.Text710()}{choice.Remark}{StringTable.PanelRejectedKept()}{(target.Panel.Length > 0 ? target.Panel : StringTable.PanelNone())}" +
              (allowedMarks.Count > 0 ? StringTable.PanelAllowedPrefix() + string.Join(StringTable.GetString223(), allowedMarks) + StringTable.PanelAllowedSuffix() : StringTable.PanelNoneAllowed());
          }
          else
            target.Panel = source.Panel;
        }
        else
          target.Panel = source.Panel;
      }
      if (flags[4])
      {
        // Power, cos phi and their manual flags travel together, so a copied manual override stays
        // paired with the value it protects.
        target.Lamp = source.Lamp;
        target.LampInfo = source.LampInfo;
        target.LampW = source.LampW;
        target.CosPhi = source.CosPhi;
        target.LampWManual = source.LampWManual;
        target.CosManual = source.CosManual;
      }
      if (flags[5])
        target.RiseM = source.RiseM;
      if (flags[6])
        target.Rotation = ComputeRotation(tr, source, target);
      return refusal;
    }

    /// <summary>
    /// Keeps the target facing the same way relative to its own direction as the source faces
    /// relative to its own. Example: source rotation 0 with source direction (1,0) gives sign +1;
    /// target direction (0,1) then yields π/2. With source rotation π the sign is -1 and the result
    /// is -π/2. If either direction is unavailable, the source angle is returned unchanged.
    /// </summary>
    internal static double ComputeRotation(Transaction tr, EnPoleRecord source, EnPoleRecord target)
    {
      LineContext5 context;
      context.tr = tr;
      Vector3d? sourceDir = GetPoleDirection(source, ref context);
      // Both lookups share one context carrying the transaction. The target is looked up only when
      // the source direction exists.
      Vector3d? targetDir = sourceDir.HasValue ? GetPoleDirection(target, ref context) : null;
      int sign;
      if (!sourceDir.HasValue || !targetDir.HasValue)
        return source.Rotation;
      // A dot product of exactly 0, i.e. a rotation perpendicular to the direction, counts as +1.
      sign = new Vector3d(Math.Cos(source.Rotation), Math.Sin(source.Rotation), 0).DotProduct(sourceDir.Value) >= 0 ? 1 : -1;
      Vector3d facing = targetDir.Value * sign;
      return Math.Atan2(facing.Y, facing.X);
    }

    /// <summary>
    /// Copies every group from one source pole to two target poles, then checks for no refusals,
    /// unchanged pole keys, standard-pole matching and rotation. It then tests the panel refusal
    /// path and the report item text, aborting everything at the end.
    /// </summary>
    internal static void RunCheck(Database db, StringBuilder report, Action<bool, string> check)
    {
      PoleFinder finder = new PoleFinder();
      using Transaction tr = db.TransactionManager.StartTransaction();
      finder.poles = PoleLayout.AllPoles(db, tr);
      finder.Pole9 = finder.FindPoleByNumber(StringTable.CopySourcePoleNumber());
      EnPoleRecord firstPole = finder.FindPoleByNumber(StringTable.CopyFirstPoleNumber());
      EnPoleRecord secondPole = finder.FindPoleByNumber(StringTable.CopySecondPoleNumber());

      // The source gets distinctive rise and manual lamp power values, so the copy produces
      // visible changes on the targets.
      finder.Pole9.RiseM = 1.7;
      finder.Pole9.LampW = 150;
      finder.Pole9.LampWManual = true;
      // ComputeRotation with the same pole on both sides snaps the rotation onto the pole's own
      // direction, on the side nearest its current angle. Adding π turns it to the opposite side,
      // so the rotation copy is tested away from the default.
      finder.Pole9.Rotation = ComputeRotation(tr, finder.Pole9, finder.Pole9) + Math.PI;
      // Keys are captured before copying and compared afterwards, to prove the copy leaves these
      // fields untouched.
      List<(string, string, ObjectId)> keysBefore = new[] { firstPole, secondPole }.Select(DelegateCache.Instance.GetPoleKeyA).ToList();
      // One flag per EnCopyItems entry. Fewer than seven entries would make ApplyChanges throw.
      bool[] allFlags = EnCopyItems.Select(DelegateCache.Instance.AlwaysTrueText2).ToArray();
      string? firstRefusal = ApplyChanges(tr, finder.Pole9, firstPole, allFlags);
      string? secondRefusal = ApplyChanges(tr, finder.Pole9, secondPole, allFlags);
      bool keysKept = new[] { firstPole, secondPole }.Select(DelegateCache.Instance.GetPoleKeyB).SequenceEqual(keysBefore);
      bool allStandard = new[] { firstPole, secondPole }.All(finder.MatchesStandardPole);
      Vector3d sourceDir = new(Math.Cos(finder.Pole9.Rotation), Math.Sin(finder.Pole9.Rotation), 0);
      // Angles are compared after NormalizeAngle, within a tolerance of 1e-6.
      bool sameRotation = Math.Abs(NormalizeAngle(firstPole.Rotation) - NormalizeAngle(finder.Pole9.Rotation)) < 1E-6;
      // The line id must open as a Polyline, or the cast throws.
      Polyline secondPolyline = (Polyline)tr.GetObject(secondPole.LineId, OpenMode.ForRead);
      Vector3d secondLineDir = (secondPolyline.EndPoint - secondPolyline.StartPoint).GetNormal();
      // Turns the line direction 90° counterclockwise to get its left normal, for example (1,0)
      // becomes (0,1).
      Vector3d secondLeft = new(-secondLineDir.Y, secondLineDir.X, 0);
      Polyline sourcePolyline = (Polyline)tr.GetObject(finder.Pole9.LineId, OpenMode.ForRead);
      Vector3d sourceLineDir = (sourcePolyline.EndPoint - sourcePolyline.StartPoint).GetNormal();
      Vector3d sourceLeft = new(-sourceLineDir.Y, sourceLineDir.X, 0);
      // A negative dot product with the left normal means the source faces the right side of its
      // line.
      bool sourceFacesRight = sourceDir.DotProduct(sourceLeft) < 0;
      Vector3d secondDir = new(Math.Cos(secondPole.Rotation), Math.Sin(secondPole.Rotation), 0);
      // The second pole must face the same side as the source and lie exactly across its line,
      // i.e. the absolute dot product equals 1 within 1e-6.
      bool secondSideOk = secondDir.DotProduct(secondLeft) < 0 == sourceFacesRight && Math.Abs(Math.Abs(secondDir.DotProduct(secondLeft)) - 1) < 1E-6;
      check(firstRefusal == null && secondRefusal == null && keysKept && allStandard && sameRotation && secondSideOk, $"{StringTable.CopyReportFirst()}{firstRefusal}{StringTable.CopyReportSecond()}{secondRefusal}{StringTable.CopyReportMarksKept()}{keysKept}{StringTable.CopyReportStandard()}{allStandard}{StringTable.CopyReportRotation()}{sameRotation}{StringTable.CopyReportSide()}{secondSideOk}");

      KlLineRecord secondLine = CableLayout.ReadLine(tr, secondPole.LineId)!;
      // Section 95 is written to the line to match the section passed to the expected-choice query
      // below.
      secondLine.Section = 95;
      CableLayout.WriteLine(tr, secondLine);

      EnPoleRecord panelPole = finder.FindPoleByNumber(StringTable.PanelTestPoleNumber());
      // The source takes the test pole's panel mark when it has one, and otherwise keeps its own.
      string panel = panelPole.Panel; finder.Pole9.Panel = panel.Length > 0 ? panel : finder.Pole9.Panel;
      Ixdavel.Core.En.PoleSize? panelSize = panelPole.SeriesInfo?.Size(panelPole.HeightM);
      // The expected choice is computed independently with 4 cores and section 95. It is null when
      // the pole has no series info or size.
      var panelChoice = panelPole.SeriesInfo != null && panelSize != null
        ? Ixdavel.Core.En.PoleCatalogRules.Panels(PoleLayout.Reference, panelPole.SeriesInfo, panelSize, 4, 95).FirstOrDefault(finder.PanelMarkMatches) : null;
      // The target's mark is overwritten first, so a successful copy shows up as a change.
      panelPole.Panel = StringTable.GetString30();
      // Only slot 3 is set, so the panel is the only group processed.
      string? panelRefusal = ApplyChanges(tr, finder.Pole9, panelPole, new[] { false, false, false, true, false, false, false });
      // With no choice or a fitting choice the mark must have been copied. Otherwise there must be
      // a refusal text containing the marker, and the overwritten mark must have been kept.
      bool panelOk = panelChoice == null || panelChoice.Fits ? panelPole.Panel == finder.Pole9.Panel : panelRefusal != null && panelRefusal.Contains(StringTable.PanelRejectedMarker()) && panelPole.Panel == StringTable.GetString30();
      check(panelOk, $"{StringTable.PanelReportPrefix()}{(panelChoice == null ? StringTable.PanelNoChoiceText() : panelChoice.Fits ? StringTable.PanelFitsText() : StringTable.PanelNotFitsPrefix() + panelChoice.Remark)}{StringTable.PanelReportPanel()}{panelPole.Panel}{StringTable.PanelReportMessage()}{panelRefusal}{StringTable.ReportSuffix()}");

      string itemText = BuildReportItem(finder.Pole9.Number, new List<EnPoleRecord> { firstPole, finder.FindPoleByNumber(StringTable.ItemThirdPoleNumber()), finder.FindPoleByNumber(StringTable.ItemFourthPoleNumber()), secondPole });
      check(itemText.Contains(StringTable.ItemMarker()) && itemText.Contains(StringTable.CopyFirstPoleNumber()), StringTable.ItemReportPrefix() + itemText);

      report.AppendLine($"{StringTable.RunCheckSummaryPrefix()}{(panelChoice != null && !panelChoice.Fits ? StringTable.RunCheckSummaryRejected() : StringTable.RunCheckSummaryAccepted())}{StringTable.RunCheckSummaryItem()}{itemText}{StringTable.SummaryTail()}");
      // Aborting discards the pole edits and the line write alike.
      tr.Abort();
    }

    /// <summary>
    /// Cross-checks joint quantities between the pole specification, the bill of materials and the
    /// works table. It then builds a new line from a board, places poles on it, and checks its
    /// segment, joint and cable-end counts, all within aborted transactions.
    /// </summary>
    internal static void RunSpecReport(Database db, StringBuilder report, Action<bool, string> check)
    {
      string summary;
      List<string> warnings;
      // The counter carries the settings, the open transaction and the pole list used by its
      // CountSegments delegate.
      LineSegmentCounter segmentCounter = new LineSegmentCounter();
      segmentCounter.Settings = ProjectSettings.Load(db);
      segmentCounter.OpenTx = db.TransactionManager.StartTransaction();
      try
      {
        segmentCounter.poles = PoleLayout.AllPoles(db, segmentCounter.OpenTx);
        int segmentCount = PoleLayout.AllLines(db, segmentCounter.OpenTx).Sum(segmentCounter.CountSegments);
        Ixdavel.Core.Spec.PoleEntry poleSpec = GetPoleSpec(db, segmentCounter.OpenTx, segmentCounter.Settings);
        var rows = poleSpec.Assemblies[0].Rows;
        double jointQty = rows.Where(DelegateCache.Instance.IsInstallationPrefixC).Sum(DelegateCache.Instance.GetInstallationQtyD);
        double otherQty = rows.Where(DelegateCache.Instance.IsInstallationPrefixD).Sum(DelegateCache.Instance.GetInstallationQtyE);
        bool notesOk = rows.Where(DelegateCache.Instance.IsInstallationPrefixE).All(DelegateCache.Instance.NoteContainsEndJoint);
        // Expects exactly two joints per segment, no quantity in the other category, and the
        // reference end-joint place equal to the expected text.
        check(jointQty == 2 * segmentCount && otherQty == 0 && notesOk && PoleLayout.Reference.EndJointPlace == StringTable.EndJointPlaceExpected(), $"{StringTable.SpecReportJoints()}{jointQty}{StringTable.SpecReportSegments()}{segmentCount}{StringTable.SpecReportOther()}{otherQty}{StringTable.SpecReportNotes()}{notesOk}{StringTable.SpecReportPlace()}{PoleLayout.Reference.EndJointPlace}{StringTable.SummaryTail()}");

        List<Ixdavel.Core.Spec.PoleEntry> entries = new();
        // The cable entry is optional. The bill of materials is built from the pole entry alone
        // when it is null.
        Ixdavel.Core.Spec.PoleEntry? kl = CableLayout.SpecEntry(db, segmentCounter.OpenTx, segmentCounter.Settings, null, null, true);
        if (kl != null)
          entries.Add(kl);

        entries.Add(poleSpec);
        var bom = Ixdavel.Core.Spec.SpecBuilder.Bom(entries, App.Reference, out warnings, false);

        // header tracks the most recent level-1 row. Each joint row below it is added to the joint
        // section's total or to the total for other sections.
        string header = StringTable.GetString30(); double headerJoints = 0, otherJoints = 0;
        foreach (var r in bom)
        {
          if (r.Level == 1)
            header = r.Name;
          else if (r.Name.StartsWith(StringTable.JointNamePrefix(), StringComparison.Ordinal))
          {
            if (header == StringTable.JointSectionName())
              headerJoints += r.Qty;
            else
              otherJoints += r.Qty;
          }
        }
        check(headerJoints == jointQty && otherJoints > 0, $"{StringTable.BomReportPrefix()}{StringTable.JointSectionName()}{StringTable.BomReportCount()}{headerJoints}{StringTable.ExpectedLabel()}{jointQty}{StringTable.BomReportOther()}{otherJoints}");

        DocTable works = CrossingMarks.WorksAll(db, segmentCounter.OpenTx, segmentCounter.Settings);
        // The works block starts after the first row matched by the delegate. A result of -1 skips
        // the loop and fails the check.
        int blockStart = works.Rows.FindIndex(DelegateCache.Instance.IsSecondFieldNonEmpty);
        double worksJoints = 0;
        // Summing stops at the end of the table or at a row index listed in Sections.
        for (int row = blockStart + 1; blockStart >= 0 && row < works.Rows.Count && !works.Sections.Contains(row); row++)
        {
          if (works.Rows[row][1].StartsWith(StringTable.JointNamePrefix(), StringComparison.Ordinal))
            worksJoints += double.Parse(works.Rows[row][3], App.Ru);
        }
        check(blockStart >= 0 && worksJoints == jointQty, $"{StringTable.WorksReportPrefix()}{worksJoints}{StringTable.ExpectedLabel()}{jointQty}{StringTable.WorksReportSuffix()}");

        summary = $"{StringTable.SummaryJoints()}{jointQty}{StringTable.SummarySegments()}{segmentCount}{StringTable.SummaryOther()}{otherJoints}{StringTable.SummaryWorks()}{worksJoints}";
        // Aborting discards the specification run. The finally block disposes the transaction even
        // when an exception occurs.
        segmentCounter.OpenTx.Abort();
      }
      finally
      {
        segmentCounter.OpenTx?.Dispose();
      }

      using (Transaction tr = db.TransactionManager.StartTransaction())
      {
        JointCounter jointCounter = new JointCounter();
        VruRecord board = DistributionBoard.All(db, tr).First(DelegateCache.Instance.IsVruNamedA);
        // The new line runs from the board position straight down, toward negative Y, by
        // ToUnits(1250).
        jointCounter.line = CreateLine(db, tr, new[] { board.Position, board.Position + new Vector3d(0, -segmentCounter.Settings.ToUnits(1250), 0) }, segmentCounter.Settings, out Polyline _, out warnings);
        // The test pole template is placed with 1200 as the spacing argument, and the count of
        // placed poles is kept.
        int poleCount = PlacePolesOnLine(db, tr, jointCounter.line, new EnPoleRecord { Series = StringTable.TestPoleSeries(), HeightM = 9, Bracket = StringTable.TestPoleBracket(), LampW = 84, CosPhi = 0.95, RiseM = 1 }, 1200, false, false, segmentCounter.Settings).Count;
        Ixdavel.Core.Reference.InstallationInfo installation = new();
        AddCableRows(installation, tr, jointCounter.line, PoleLayout.AllPoles(db, tr), segmentCounter.Settings);
        List<PoleLayout.Segment> segments = PoleLayout.Segments(tr, jointCounter.line, PoleLayout.AllPoles(db, tr), segmentCounter.Settings);
        // built is null when the cable mark or its size is not found. A null built makes built > 0
        // false, so the check fails.
        jointCounter.built = CableLayout.Reference.Cable(jointCounter.line.Mark)?.Size(jointCounter.line.Section, jointCounter.line.Cores)?.ConstructionLengthM;
        int jointCount = segments.Sum(jointCounter.CountJoints);
        double cableQty = installation.Rows.Where(DelegateCache.Instance.IsInstallationPrefixF).Sum(DelegateCache.Instance.GetInstallationQtyF);
        double endQty = installation.Rows.Where(DelegateCache.Instance.IsInstallationPrefixG).Sum(DelegateCache.Instance.GetInstallationQtyG);
        // One pole per segment, every segment beyond the construction length, at least one joint
        // per segment, cable rows equal to joints, and two ends per segment.
        check(poleCount == segments.Count && jointCounter.built > 0 && segments.All(jointCounter.IsBeyondBuilt) && jointCount >= segments.Count && cableQty == jointCount && endQty == 2 * segments.Count, $"{StringTable.LineReportPoles()}{poleCount}{StringTable.LineReportSegments()}{string.Join(StringTable.ListSeparator(), segments.Select(DelegateCache.Instance.FormatSegmentPlanA))}{StringTable.LineReportBuilt()}{jointCounter.built}{StringTable.LineReportCable()}{cableQty}{StringTable.LineReportJoints()}{jointCount}{StringTable.LineReportEnds()}{endQty}");

        summary += $"{StringTable.LineSummarySegments()}{string.Join(StringTable.ListSeparator(), segments.Select(DelegateCache.Instance.FormatSegmentPlanB))}{StringTable.LineReportBuilt()}{App.Num(jointCounter.built.Value, StringTable.GetString342())}{StringTable.LineReportCable()}{cableQty}{StringTable.LineSummaryEnds()}{endQty}";
        tr.Abort();
      }
      report.AppendLine(StringTable.SpecSummaryPrefix() + summary);
    }

    [CommandMethod("NZ_DIAG_P223")]
    public void DiagP223() => ErrorLog.Run(StringTable.DiagP223Title(), DelegateCache.Instance.ExportReport4);

    /// <summary>
    /// Checks the built test report for one required text and three forbidden ones. It then inserts
    /// an outdoor lamp far from the first pole and checks that the remarks flag it through the
    /// filter's predicates.
    /// </summary>
    internal static void RunFarLampTest(Database db, StringBuilder report, Action<bool, string> check)
    {
      FarEndTextFilter filter = new FarEndTextFilter();
      string testReport = BuildTestReport(db, null);
      check(!testReport.Contains(StringTable.ReportForbiddenFirst()) && testReport.Contains(StringTable.ReportRequired()) && !testReport.Contains(StringTable.ReportForbiddenSecond()) && !testReport.Contains(StringTable.ReportForbiddenThird()), StringTable.FarLampReportPrefix() + testReport);

      ProjectSettings settings = ProjectSettings.Load(db);
      Transaction tr = db.TransactionManager.StartTransaction();
      try
      {
        EnPoleRecord pole = PoleLayout.AllPoles(db, tr).First();
        // The lamp is placed ToUnits(10000) along +X from the first pole at a height of 6. First
        // throws if the drawing has no poles.
        filter.FarEnd = EnOut.Insert(db, tr, new EnOutLampRecord { Position = pole.Position + new Vector3d(settings.ToUnits(10000), 0, 0), HeightM = 6 }, settings);
        List<string> remarks = EnOut.Remarks(db, tr, settings, PoleLayout.AllPoles(db, tr));
        // At least one remark must mention the far-end lamp together with the tag, and no remark
        // may carry the tag without it.
        check(remarks.Any(filter.ContainsFarEndAndTag) && !remarks.Any(filter.ContainsTagWithoutFar), StringTable.FarLampRemarksPrefix() + string.Join(StringTable.LineSeparator(), remarks));
        // Aborting removes the inserted lamp before the summary line is written.
        tr.Abort();

        report.AppendLine(StringTable.FarLampSummary());
      }
      finally
      {
        tr?.Dispose();
      }
    }
  }
}
