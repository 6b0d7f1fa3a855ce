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
    /// Flags by index: 0 series with height, 1 bracket, 2 foundation, 3 panel, 4 lamp group, 5
    /// rise, 6 rotation. Returns null unless the panel is refused; then the target keeps its own
    /// panel and the text lists the allowed marks.
    /// </summary>
    internal static string? ApplyChanges(Transaction my, EnPoleRecord mz, EnPoleRecord na, bool[] nb)
    {
      string? nd = null;
      // Series and height are copied before the panel step, so the catalogue check below sees the
      // target's new series and height.
      if (nb[0])
      {
        na.Series = mz.Series;
        na.HeightM = mz.HeightM;
      }
      if (nb[1])
        na.Bracket = mz.Bracket;
      if (nb[2])
        na.Foundation = mz.Foundation;
      if (nb[3] && mz.Panel != na.Panel)
      {
        KlLineRecord? ne = CableLayout.ReadLine(my, na.LineId);
        Ixdavel.Core.En.PoleSeries? nf = na.SeriesInfo; Ixdavel.Core.En.PoleSize? ng;
        // The panel is copied unchecked when the source panel is empty, the target series is
        // unknown, or the series has no size for this height.
        if (!(mz.Panel.Length == 0 || nf == null || (ng = nf.Size(na.HeightM)) == null))
        {
          // With no cable line read, cores and section are passed as 0.
          var nh = Ixdavel.Core.En.PoleCatalogRules.Panels(PoleLayout.Reference, nf, ng, ne?.Cores ?? 0, ne?.Section ?? 0);
          var ni = nh.FirstOrDefault(new PanelSelector { what = nb, Pole8 = mz }.PanelMarkMatches);

          // A mark with no catalogue choice is copied as well; only a matching choice that does
          // not fit is refused.
          if (ni != null && !ni.Fits)
          {
            var nj = nh.Where(DelegateCache.Instance.IsChoiceFitting).Select(DelegateCache.Instance.GetChoiceMark).Distinct().ToList();
            nd = $"{StringTable.PanelRejectedPole()}{(na.Number.Length > 0 ? na.Number : na.Mark)}{StringTable.PanelRejectedPanel()}{mz.Panel}{StringTable.PanelRejectedLine()}{ne?.Name}{StringTable.GetString53()}{ne?.CableOne(CableLayout.Reference)}{StringTable.Text710()}{ni.Remark}{StringTable.PanelRejectedKept()}{(na.Panel.Length > 0 ? na.Panel : StringTable.PanelNone())}" +
              (nj.Count > 0 ? StringTable.PanelAllowedPrefix() + string.Join(StringTable.GetString223(), nj) + StringTable.PanelAllowedSuffix() : StringTable.PanelNoneAllowed());
          }
          else
            na.Panel = mz.Panel;
        }
        else
          na.Panel = mz.Panel;
      }
      if (nb[4])
      {
        na.Lamp = mz.Lamp;
        na.LampInfo = mz.LampInfo;
        na.LampW = mz.LampW;
        na.CosPhi = mz.CosPhi;
        na.LampWManual = mz.LampWManual;
        na.CosManual = mz.CosManual;
      }
      if (nb[5])
        na.RiseM = mz.RiseM;
      if (nb[6])
        na.Rotation = ComputeRotation(my, mz, na);
      return nd;
    }

    /// <summary>
    /// Keeps the side the source faces relative to its own line and applies it to the target's
    /// line. Example: source rotation 0 with its direction (-1,0,0) gives sign -1; a target
    /// direction (0,1,0) then gives (0,-1,0), so -π/2.
    /// </summary>
    internal static double ComputeRotation(Transaction my, EnPoleRecord mz, EnPoleRecord na)
    {
      LineContext5 context;
      context.tr = my;
      Vector3d? ne = GetPoleDirection(mz, ref context);
      // The target direction is only looked up when the source has one.
      Vector3d? nf = ne.HasValue ? GetPoleDirection(na, ref context) : null;
      int ng;
      // Without both directions the source rotation is returned as is.
      if (!ne.HasValue || !nf.HasValue)
        return mz.Rotation;
      ng = new Vector3d(Math.Cos(mz.Rotation), Math.Sin(mz.Rotation), 0).DotProduct(ne.Value) >= 0 ? 1 : -1;
      Vector3d nh = nf.Value * ng;
      return Math.Atan2(nh.Y, nh.X);
    }

    internal static void RunCheck(Database my, StringBuilder mz, Action<bool, string> na)
    {
      PoleFinder nb = new PoleFinder();
      using Transaction nc = my.TransactionManager.StartTransaction();
      nb.poles = PoleLayout.AllPoles(my, nc);
      nb.Pole9 = nb.FindPoleByNumber(StringTable.CopySourcePoleNumber());
      EnPoleRecord nd = nb.FindPoleByNumber(StringTable.CopyFirstPoleNumber());
      EnPoleRecord ne = nb.FindPoleByNumber(StringTable.CopySecondPoleNumber());

      nb.Pole9.RiseM = 1.7;
      nb.Pole9.LampW = 150;
      nb.Pole9.LampWManual = true;
      // Aligning the pole with its own line and adding π turns it to the other side, so the copy
      // must carry a side change.
      nb.Pole9.Rotation = ComputeRotation(nc, nb.Pole9, nb.Pole9) + Math.PI;
      // Keys taken before copying; line 98 compares them afterwards to show the copy left them
      // unchanged.
      List<(string, string, ObjectId)> ng = new[] { nd, ne }.Select(DelegateCache.Instance.GetPoleKeyA).ToList();
      bool[] nh = EnCopyItems.Select(DelegateCache.Instance.AlwaysTrueText2).ToArray();
      string? ni = ApplyChanges(nc, nb.Pole9, nd, nh);
      string? nj = ApplyChanges(nc, nb.Pole9, ne, nh);
      bool nk = new[] { nd, ne }.Select(DelegateCache.Instance.GetPoleKeyB).SequenceEqual(ng);
      bool nl = new[] { nd, ne }.All(nb.MatchesStandardPole);
      Vector3d nm = new(Math.Cos(nb.Pole9.Rotation), Math.Sin(nb.Pole9.Rotation), 0);
      // Angles are normalised first so that values differing by a full turn compare equal.
      bool nn = Math.Abs(NormalizeAngle(nd.Rotation) - NormalizeAngle(nb.Pole9.Rotation)) < 1E-6;
      Polyline no = (Polyline)nc.GetObject(ne.LineId, OpenMode.ForRead);
      Vector3d np = (no.EndPoint - no.StartPoint).GetNormal();
      // Left normal of the second pole's line, taken from its first to its last point.
      Vector3d nq = new(-np.Y, np.X, 0);
      Polyline nr = (Polyline)nc.GetObject(nb.Pole9.LineId, OpenMode.ForRead);
      Vector3d ns = (nr.EndPoint - nr.StartPoint).GetNormal();
      Vector3d nt = new(-ns.Y, ns.X, 0);
      bool nu = nm.DotProduct(nt) < 0;
      Vector3d nv = new(Math.Cos(ne.Rotation), Math.Sin(ne.Rotation), 0);
      // The second pole must face the same side of its line as the source and stand square to it
      // (|dot| within 1E-6 of 1).
      bool nw = nv.DotProduct(nq) < 0 == nu && Math.Abs(Math.Abs(nv.DotProduct(nq)) - 1) < 1E-6;
      na(ni == null && nj == null && nk && nl && nn && nw, $"{StringTable.CopyReportFirst()}{ni}{StringTable.CopyReportSecond()}{nj}{StringTable.CopyReportMarksKept()}{nk}{StringTable.CopyReportStandard()}{nl}{StringTable.CopyReportRotation()}{nn}{StringTable.CopyReportSide()}{nw}");

      // Section 95 is written so that the line read inside ApplyChanges matches the 4 cores and
      // section 95 used for the expectation at line 120.
      KlLineRecord nx = CableLayout.ReadLine(nc, ne.LineId)!;
      nx.Section = 95;
      CableLayout.WriteLine(nc, nx);

      EnPoleRecord ny = nb.FindPoleByNumber(StringTable.PanelTestPoleNumber());
      string nz = ny.Panel; nb.Pole9.Panel = nz.Length > 0 ? nz : nb.Pole9.Panel;
      Ixdavel.Core.En.PoleSize? oa = ny.SeriesInfo?.Size(ny.HeightM);
      var ob = ny.SeriesInfo != null && oa != null
        ? Ixdavel.Core.En.PoleCatalogRules.Panels(PoleLayout.Reference, ny.SeriesInfo, oa, 4, 95).FirstOrDefault(nb.PanelMarkMatches) : null;
      // A known target panel lets a refusal show as the panel staying unchanged.
      ny.Panel = StringTable.GetString30();
      string? oc = ApplyChanges(nc, nb.Pole9, ny, new[] { false, false, false, true, false, false, false });
      // No choice, or a fitting one, means the panel must be copied; otherwise the message must
      // carry the refusal marker and the panel must stay.
      bool od = ob == null || ob.Fits ? ny.Panel == nb.Pole9.Panel : oc != null && oc.Contains(StringTable.PanelRejectedMarker()) && ny.Panel == StringTable.GetString30();
      na(od, $"{StringTable.PanelReportPrefix()}{(ob == null ? StringTable.PanelNoChoiceText() : ob.Fits ? StringTable.PanelFitsText() : StringTable.PanelNotFitsPrefix() + ob.Remark)}{StringTable.PanelReportPanel()}{ny.Panel}{StringTable.PanelReportMessage()}{oc}{StringTable.ReportSuffix()}");

      string oe = BuildReportItem(nb.Pole9.Number, new List<EnPoleRecord> { nd, nb.FindPoleByNumber(StringTable.ItemThirdPoleNumber()), nb.FindPoleByNumber(StringTable.ItemFourthPoleNumber()), ne });
      na(oe.Contains(StringTable.ItemMarker()) && oe.Contains(StringTable.CopyFirstPoleNumber()), StringTable.ItemReportPrefix() + oe);

      mz.AppendLine($"{StringTable.RunCheckSummaryPrefix()}{(ob != null && !ob.Fits ? StringTable.RunCheckSummaryRejected() : StringTable.RunCheckSummaryAccepted())}{StringTable.RunCheckSummaryItem()}{oe}{StringTable.SummaryTail()}");
      // Aborting undoes every edit made by this check.
      nc.Abort();
    }

    internal static void RunSpecReport(Database my, StringBuilder mz, Action<bool, string> na)
    {
      string nc;
      List<string> nr;
      LineSegmentCounter nb = new LineSegmentCounter();
      nb.Settings = ProjectSettings.Load(my);
      nb.OpenTx = my.TransactionManager.StartTransaction();
      try
      {
        nb.poles = PoleLayout.AllPoles(my, nb.OpenTx);
        int nd = PoleLayout.AllLines(my, nb.OpenTx).Sum(nb.CountSegments);
        Ixdavel.Core.Spec.PoleEntry ne = GetPoleSpec(my, nb.OpenTx, nb.Settings);
        var rows = ne.Assemblies[0].Rows;
        double nf = rows.Where(DelegateCache.Instance.IsInstallationPrefixC).Sum(DelegateCache.Instance.GetInstallationQtyD);
        double ng = rows.Where(DelegateCache.Instance.IsInstallationPrefixD).Sum(DelegateCache.Instance.GetInstallationQtyE);
        bool nh = rows.Where(DelegateCache.Instance.IsInstallationPrefixE).All(DelegateCache.Instance.NoteContainsEndJoint);
        // Two joints are expected per segment, one at each end; 3 segments give 6.
        na(nf == 2 * nd && ng == 0 && nh && PoleLayout.Reference.EndJointPlace == StringTable.EndJointPlaceExpected(), $"{StringTable.SpecReportJoints()}{nf}{StringTable.SpecReportSegments()}{nd}{StringTable.SpecReportOther()}{ng}{StringTable.SpecReportNotes()}{nh}{StringTable.SpecReportPlace()}{PoleLayout.Reference.EndJointPlace}{StringTable.SummaryTail()}");

        List<Ixdavel.Core.Spec.PoleEntry> entries = new();
        Ixdavel.Core.Spec.PoleEntry? kl = CableLayout.SpecEntry(my, nb.OpenTx, nb.Settings, null, null, true);
        if (kl != null)
          entries.Add(kl);

        entries.Add(ne);
        var bom = Ixdavel.Core.Spec.SpecBuilder.Bom(entries, App.Reference, out nr, false);

        string nk = StringTable.GetString30(); double nl = 0, nm = 0;
        foreach (var r in bom)
        {
          // Level-1 rows are section headers; the joint rows after them are counted against that
          // header.
          if (r.Level == 1)
            nk = r.Name;
          else if (r.Name.StartsWith(StringTable.JointNamePrefix(), StringComparison.Ordinal))
          {
            if (nk == StringTable.JointSectionName())
              nl += r.Qty;
            else
              nm += r.Qty;
          }
        }
        na(nl == nf && nm > 0, $"{StringTable.BomReportPrefix()}{StringTable.JointSectionName()}{StringTable.BomReportCount()}{nl}{StringTable.ExpectedLabel()}{nf}{StringTable.BomReportOther()}{nm}");

        DocTable works = CrossingMarks.WorksAll(my, nb.OpenTx, nb.Settings);
        // The block starts after the first row with a non-empty second field and ends at the next
        // section index; with no such row the loop does not run and the check fails.
        int guy = works.Rows.FindIndex(DelegateCache.Instance.IsSecondFieldNonEmpty);
        double ht = 0;
        for (int gr = guy + 1; guy >= 0 && gr < works.Rows.Count && !works.Sections.Contains(gr); gr++)
        {
          if (works.Rows[gr][1].StartsWith(StringTable.JointNamePrefix(), StringComparison.Ordinal))
            ht += double.Parse(works.Rows[gr][3], App.Ru);
        }
        na(guy >= 0 && ht == nf, $"{StringTable.WorksReportPrefix()}{ht}{StringTable.ExpectedLabel()}{nf}{StringTable.WorksReportSuffix()}");

        nc = $"{StringTable.SummaryJoints()}{nf}{StringTable.SummarySegments()}{nd}{StringTable.SummaryOther()}{nm}{StringTable.SummaryWorks()}{ht}";
        nb.OpenTx.Abort();
      }
      finally
      {
        nb.OpenTx?.Dispose();
      }

      using (Transaction nv = my.TransactionManager.StartTransaction())
      {
        JointCounter nw = new JointCounter();
        VruRecord vh = DistributionBoard.All(my, nv).First(DelegateCache.Instance.IsVruNamedA);
        // A straight line 1250 drawing units long running down from the board.
        nw.line = CreateLine(my, nv, new[] { vh.Position, vh.Position + new Vector3d(0, -nb.Settings.ToUnits(1250), 0) }, nb.Settings, out Polyline _, out nr);
        int ss = PlacePolesOnLine(my, nv, nw.line, new EnPoleRecord { Series = StringTable.TestPoleSeries(), HeightM = 9, Bracket = StringTable.TestPoleBracket(), LampW = 84, CosPhi = 0.95, RiseM = 1 }, 1200, false, false, nb.Settings).Count;
        Ixdavel.Core.Reference.InstallationInfo sb = new();
        AddCableRows(sb, nv, nw.line, PoleLayout.AllPoles(my, nv), nb.Settings);
        List<PoleLayout.Segment> sc = PoleLayout.Segments(nv, nw.line, PoleLayout.AllPoles(my, nv), nb.Settings);
        nw.built = CableLayout.Reference.Cable(nw.line.Mark)?.Size(nw.line.Section, nw.line.Cores)?.ConstructionLengthM;
        int se = sc.Sum(nw.CountJoints);
        double sf = sb.Rows.Where(DelegateCache.Instance.IsInstallationPrefixF).Sum(DelegateCache.Instance.GetInstallationQtyF);
        double sg = sb.Rows.Where(DelegateCache.Instance.IsInstallationPrefixG).Sum(DelegateCache.Instance.GetInstallationQtyG);
        // Every segment must be longer than the cable construction length, so it needs at least
        // one joint; cable rows must equal the joints, with two ends per segment.
        na(ss == sc.Count && nw.built > 0 && sc.All(nw.IsBeyondBuilt) && se >= sc.Count && sf == se && sg == 2 * sc.Count, $"{StringTable.LineReportPoles()}{ss}{StringTable.LineReportSegments()}{string.Join(StringTable.ListSeparator(), sc.Select(DelegateCache.Instance.FormatSegmentPlanA))}{StringTable.LineReportBuilt()}{nw.built}{StringTable.LineReportCable()}{sf}{StringTable.LineReportJoints()}{se}{StringTable.LineReportEnds()}{sg}");

        nc += $"{StringTable.LineSummarySegments()}{string.Join(StringTable.ListSeparator(), sc.Select(DelegateCache.Instance.FormatSegmentPlanB))}{StringTable.LineReportBuilt()}{App.Num(nw.built.Value, StringTable.GetString342())}{StringTable.LineReportCable()}{sf}{StringTable.LineSummaryEnds()}{sg}";
        nv.Abort();
      }
      mz.AppendLine(StringTable.SpecSummaryPrefix() + nc);
    }

    [CommandMethod("NZ_DIAG_P223")]
    public void DiagP223() => ErrorLog.Run(StringTable.DiagP223Title(), DelegateCache.Instance.ExportReport4);

    internal static void RunFarLampTest(Database my, StringBuilder mz, Action<bool, string> na)
    {
      FarEndTextFilter nb = new FarEndTextFilter();
      string nc = BuildTestReport(my, null);
      na(!nc.Contains(StringTable.ReportForbiddenFirst()) && nc.Contains(StringTable.ReportRequired()) && !nc.Contains(StringTable.ReportForbiddenSecond()) && !nc.Contains(StringTable.ReportForbiddenThird()), StringTable.FarLampReportPrefix() + nc);

      ProjectSettings nd = ProjectSettings.Load(my);
      Transaction ne = my.TransactionManager.StartTransaction();
      try
      {
        EnPoleRecord nf = PoleLayout.AllPoles(my, ne).First();
        // A lamp placed 10000 units along X from the first pole, to act as the far end.
        nb.FarEnd = EnOut.Insert(my, ne, new EnOutLampRecord { Position = nf.Position + new Vector3d(nd.ToUnits(10000), 0, 0), HeightM = 6 }, nd);
        List<string> ng = EnOut.Remarks(my, ne, nd, PoleLayout.AllPoles(my, ne));
        // The remark carrying the tag must name the far end, and no remark may carry the tag
        // without it.
        na(ng.Any(nb.ContainsFarEndAndTag) && !ng.Any(nb.ContainsTagWithoutFar), StringTable.FarLampRemarksPrefix() + string.Join(StringTable.LineSeparator(), ng));
        ne.Abort();

        mz.AppendLine(StringTable.FarLampSummary());
      }
      finally
      {
        ne?.Dispose();
      }
    }
  }
}
