/*
 * Builds two plain-text diagnostic reports about trenches and cable lines in the current drawing.
 * Each report is written as UTF-8 with a byte-order mark, to the folder named by an environment
 * variable, or to the temp folder when that variable is unset or empty. ExportLineReport reads
 * layout state inside one transaction and lists trenches, the plan's unused line/top pairs, and
 * every line. ExportSpanReport runs a trench rebuild, a member-on-axis layout and an optional join
 * in transactions nested under an outer one, logging summed trench length after each step. It then
 * aborts the outer transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Txt = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands {

  private sealed partial class DelegateCache {
    /// <summary>
    /// These static delegate fields are each filled from an Instance method the first time a LINQ
    /// call reaches them through ??=, and later calls reuse the same delegate.
    /// </summary>
    public static Func<TrenchRecord, long> HandleKeySelector;
    public static Func<(KlLineRecord, List<SharedSpan>), bool> LineHasSpansSelector;
    public static Func<SharedSpan, string> SpanLabelSelector;
    public static Func<(KlLineRecord, List<SharedSpan>), string> LineSpanLabelSelector;
    public static Func<double, string> MeterFormatSelector;
    public static Func<KlLineRecord, string> LineNameSelector;
    public static Func<TrenchRecord, string> TrenchLabelSelector;
    public static Func<TrenchRecord, bool> HasMembersSelector;
    public static Func<string, string> TrimSelector;
    public static Func<string, bool> NonEmptySelector;
    public static Func<(double, double), double> SpanLengthSelector;

    internal void ExportLineReport() {
      var db = Commands.Doc.Database;
      var s = ProjectSettings.Load(db);
      var sb = new StringBuilder();
      // The plan is applied and layers synced before the read transaction opens, only when the
      // system variable is a string exactly equal to the table value; a non-string value becomes
      // null and skips this step.
      if (AcadApp.GetSystemVariable(Txt.LookupString7105()) as string == Txt.LookupString16485()) {
        sb.AppendLine(string.Concat(Txt.LookupString16486(), Commands.ConfirmAndApplyPlan(db, s, 1).ToString(), Txt.LookupString16487(), Commands.ListUnusedItems(db, s), Txt.GetString644()));
        Commands.SyncDrawingLayers(db, s);
      }
      var ctx = new ExportContext4();
      // The transaction is kept on ctx so the finally block can dispose it; if any step throws,
      // Commit is skipped and disposing the uncommitted transaction aborts it.
      ctx.Transaction = db.TransactionManager.StartTransaction();
      try {
        ctx.plan = CableLayout.Plan(db, ctx.Transaction, s);
        // A null MetersPerUnit setting falls back to 1.0, so lengths stay in drawing units; with
        // 0.01, a 250-unit polyline reports 2.5.
        ctx.MetersPerUnit = s.MetersPerUnit ?? 1.0;
        ctx.lines = CableLayout.AllLines(db, ctx.Transaction);
        // Sorting by numeric handle value keeps trench order stable between runs of the same
        // drawing.
        var trenches = CableLayout.AllTrenches(db, ctx.Transaction, s).OrderBy(HandleKeySelector ??= Instance.GetHandleValue).ToList();
        sb.AppendLine(string.Concat(Txt.LookupString16488(), Commands.ListUnusedItems(db, s), Txt.GetString644()));
        sb.AppendLine($"{Txt.LookupString16489()}{trenches.Count}{Txt.LookupString6305()}{ctx.lines.Count}{Txt.LookupString16490()}{s.TrenchSections}");
        foreach (var t in trenches) {
          var collector = new SharedSpanCollector { NameResolver = ctx, Trench15 = t };
          var poly = (Polyline)ctx.Transaction.GetObject(t.Id, OpenMode.ForRead);
          // Each line is paired with its shared spans in this trench; lines with no spans are
          // dropped, and the rest become the line name followed by its span ranges.
          var segs = ctx.lines.Select(collector.CollectSharedSpans).Where(LineHasSpansSelector ??= Instance.HasSpans).Select(LineSpanLabelSelector ??= Instance.LabelText).ToList();
          sb.AppendLine($"{Txt.GetString2024()}{t.Id.Handle}{Txt.GetString650()}{t.Name}{Txt.LookupString16491()}{CableLayout.TrenchShown(ctx.plan, t)}{Txt.GetString525()}{(poly.Length * ctx.MetersPerUnit).ToString(Txt.GetString1718())}{Txt.LookupString8079()}{poly.NumberOfVertices}{Txt.LookupString16492()}{t.Settings.TypeName}{Txt.LookupString16493()}{string.Join(Txt.GetString223(), t.Members.Select(ctx.ResolveName))}{Txt.LookupString16494()}{string.Join(Txt.GetString223(), segs)}");
        }
        // Distinct drops repeated (line, top) pairs, so each pair is reported once.
        foreach (var (lineId, topId) in ctx.plan.Unused.Distinct()) {
          var matcher = new TargetLineMatcher { NameResolver = ctx, LineId = lineId };
          var measure = new CoaxialOffsetMeasure { Context = matcher };
          measure.LinePolyline = (Polyline)ctx.Transaction.GetObject(lineId, OpenMode.ForRead);
          measure.TopPolyline = (Polyline)ctx.Transaction.GetObject(topId, OpenMode.ForRead);
          // Offsets are taken at the 21 indices 0 through 20.
          var offsets = Enumerable.Range(0, 21).Select(measure.MeasureOffset).ToList();
          // First throws if no record in ctx.lines matches lineId, which ends the report without
          // writing a file.
          measure.Line36 = ctx.lines.First(matcher.MatchesLineId);
          string reserve;
          // Reserve offsets, at indices 0 through 10, are listed only when the line has a reserve
          // that is neither null nor erased.
          if (!measure.Line36.ReserveId.IsNull && !measure.Line36.ReserveId.IsErased) {
            reserve = Txt.LookupString16495() + string.Join(Txt.GetString53(), Enumerable.Range(0, 11).Select(measure.FormatOffset));
          } else {
            reserve = Txt.GetString30();
          }
          sb.AppendLine($"{Txt.LookupString16496()}{measure.Line36.Name}{Txt.LookupString5818()}{topId.Handle}{Txt.LookupString16497()}{string.Join(Txt.GetString53(), offsets.Select(MeterFormatSelector ??= Instance.FormatMeters))}{Txt.GetString1912()}{reserve}{Txt.LookupString16498()}{(measure.LinePolyline.Length * ctx.MetersPerUnit).ToString(Txt.GetString1718())}{Txt.LookupString8079()}{measure.LinePolyline.NumberOfVertices}");
        }
        foreach (var line in ctx.lines.OrderBy(LineNameSelector ??= Instance.GetLineName3, Ixdavel.Core.Spec.NaturalComparer.Instance)) {
          var lineCtx = new LineContext2 { Line37 = line };
          var inTrench = trenches.Where(lineCtx.ContainsLine).Select(TrenchLabelSelector ??= Instance.FormatTrench).ToList();
          // Lines without a reserve get the placeholder text; otherwise PairCatI compares the line
          // with the line matched by IsReserveOf, or with itself when none matches. More than one
          // containing trench appends an extra marker.
          sb.AppendLine($"{Txt.GetString1977()}{line.Id.Handle}{Txt.GetString53()}{line.Name}{Txt.LookupString7025()}{(line.ReserveId.IsNull ? Txt.GetString2398() : ctx.ResolveName(line.ReserveId))}{(line.ReserveId.IsNull ? Txt.GetString30() : CableLayout.PairCatI(line, ctx.lines.FirstOrDefault(lineCtx.IsReserveOf) ?? line) ? Txt.LookupString16500() : Txt.LookupString16499())}{Txt.LookupString16501()}{(inTrench.Count == 0 ? Txt.GetString2398() : string.Join(Txt.GetString223(), inTrench))}{(inTrench.Count > 1 ? Txt.LookupString16502() : Txt.GetString30())}{Txt.LookupString11540()}{string.Join(Txt.GetString223(), line.Beside.Select(ctx.ResolveName))}");
        }
        ctx.Transaction.Commit();
      } finally { if (ctx.Transaction != null) { ctx.Transaction.Dispose(); } }
      // A null or empty variable sends both reports to the system temp folder.
      var diag = System.Environment.GetEnvironmentVariable(Txt.GetString2088());
      File.WriteAllText(Path.Combine(string.IsNullOrEmpty(diag) ? Path.GetTempPath() : diag, Txt.LookupString16503()), sb.ToString(), new UTF8Encoding(true));
    }

    internal long GetHandleValue(TrenchRecord trench) => trench.Id.Handle.Value;

    internal bool HasSpans((KlLineRecord, List<SharedSpan>) x) => x.Item2.Count > 0;

    internal string LabelText((KlLineRecord, List<SharedSpan>) x) =>
      x.Item1.Name + Txt.GetString53() + string.Join(Txt.GetString53(), x.Item2.Select(SpanLabelSelector ??= Instance.FormatSpanRange));

    /// <summary>
    /// Min and Max print the range in ascending order whatever the span's direction; from 12.5 to
    /// 3.0 prints 3.0 first.
    /// </summary>
    internal string FormatSpanRange(SharedSpan span) =>
      $"{Txt.LookupString16504()}{Math.Min(span.TrenchFromM, span.TrenchToM).ToString(Txt.GetString1718())}{Txt.GetString2035()}{Math.Max(span.TrenchFromM, span.TrenchToM).ToString(Txt.GetString1718())}{Txt.GetString482()}";

    /// <summary>
    /// The invariant culture keeps the decimal separator the same on every machine locale.
    /// </summary>
    internal string FormatMeters(double meters) => meters.ToString(Txt.GetString2051(), CultureInfo.InvariantCulture);

    internal string GetLineName3(KlLineRecord line) => line.Name;

    internal string FormatTrench(TrenchRecord trench) => $"{trench.Id.Handle}{Txt.GetString650()}{trench.Name}{Txt.GetString644()}";

    internal void ExportSpanReport() {
      // The default struct is filled field by field, so later steps all read the same database and
      // settings.
      DbSettingsState state = default;
      state.db = Commands.Doc.Database;
      state.s = ProjectSettings.Load(state.db);
      var sb = new StringBuilder();
      // This first total is the baseline taken before any rebuild, to compare with the totals
      // logged after each step.
      sb.AppendLine($"{Txt.LookupString16505()}{Commands.SumTrenchLength(state.db, state.s).ToString(Txt.GetString1718())}{Txt.LookupString16506()}{Commands.ListUnusedItems(state.db, state.s)}{Txt.GetString644()}");
      // The outer transaction wraps each inner transaction, so the Abort at the end rolls back
      // what those inner commits wrote.
      using (var tr = state.db.TransactionManager.StartTransaction())
      {
        var filter = new NameFilterState();
        using (var tr2 = state.db.TransactionManager.StartTransaction())
        {
          // The rebuild's returned items are joined into one log line.
          sb.AppendLine(Txt.LookupString16507() + string.Join(Txt.GetString525(), CableLayout.RebuildTrenches(state.db, tr2, state.s, null)));
          tr2.Commit();
        }
        Commands.SyncDrawingLayers(state.db, state.s);
        sb.AppendLine($"{Txt.LookupString16508()}{Commands.SumTrenchLength(state.db, state.s).ToString(Txt.GetString1718())}{Txt.LookupString7113()}");
        using (var tr2 = state.db.TransactionManager.StartTransaction()) {
          // Only trenches with at least one member are laid out, and each gets one log line saying
          // whether anything was placed on the axis.
          foreach (var t in CableLayout.AllTrenches(state.db, tr2, state.s).Where(HasMembersSelector ??= Instance.HasMembers3)) {
            var onAxis = CableLayout.LayMembersOnAxis(tr2, t, state.s);
            sb.AppendLine(Txt.LookupString16509() + t.Name + Txt.GetString1342() + (onAxis.Count > 0 ? Txt.LookupString16511() + string.Join(Txt.GetString223(), onAxis) : Txt.LookupString16510()));
          }
          tr2.Commit();
        }
        Commands.SyncDrawingLayers(state.db, state.s);
        sb.AppendLine($"{Txt.LookupString16508()}{Commands.SumTrenchLength(state.db, state.s).ToString(Txt.GetString1718())}{Txt.LookupString7113()}");
        // The variable is split on commas, trimmed and stripped of blanks, so "A, B,,C" gives A,
        // B, C; a non-string value falls back to a table string before splitting.
        filter.names = ((AcadApp.GetSystemVariable(Txt.LookupString16512()) as string) ?? Txt.GetString30()).Split(',', StringSplitOptions.None).Select(TrimSelector ??= Instance.TrimText6).Where(NonEmptySelector ??= Instance.IsNonEmpty6).ToList();
        // A join needs at least two names: the first names the candidate line and the rest name
        // the lines to move.
        if (filter.names.Count >= 2) {
          ObjectId candId = ObjectId.Null; List<ObjectId> movingIds = new(); Point3d mid = default;
          using (var tr2 = state.db.TransactionManager.StartTransaction()) {
            var byName = new LineIdByName { all = CableLayout.AllLines(state.db, tr2) };
            // First throws when no line matches the first name.
            candId = byName.all.First(filter.HasFirstName).Id;
            movingIds = filter.names.Skip(1).Select(byName.FindLineId).ToList();
            var cand = (Polyline)tr2.GetObject(candId, OpenMode.ForRead);
            var m1 = (Polyline)tr2.GetObject(movingIds[0], OpenMode.ForRead);
            // Near results are ordered by length, Item2 minus Item1, and the longest is taken; (2,
            // 10) with length 8 beats (0, 5). An empty result makes First throw.
            var snap = KlStack.Near(cand, m1, state.s.ToUnits(SameAxisM), state.s.ToUnits(0.25), state.s.ToUnits(5.0), 0.0).OrderByDescending(SpanLengthSelector ??= Instance.DescribeCountedItem).First();
            // The join point lies halfway along the chosen range, so (2, 10) gives distance 6 on
            // the candidate.
            mid = cand.GetPointAtDist((snap.Item1 + snap.Item2) / 2.0);
            tr2.Commit();
          }
          sb.AppendLine(Txt.LookupString16513() + string.Join(Txt.GetString223(), filter.names) + Txt.GetString1342() + Commands.DescribeJoinedTrench(state.db, state.s, candId, mid, movingIds));
          Commands.SyncDrawingLayers(state.db, state.s);
          sb.AppendLine($"{Txt.LookupString16508()}{Commands.SumTrenchLength(state.db, state.s).ToString(Txt.GetString1718())}{Txt.LookupString16506()}{Commands.ListUnusedItems(state.db, state.s)}{Txt.GetString644()}");
        }
        // Aborting rolls back the rebuild, layout and join changes made through the nested
        // transactions.
        tr.Abort();
      }
      // The total is read again after the abort, so it can be compared with the baseline.
      sb.AppendLine($"{Txt.LookupString16514()}{Commands.SumTrenchLength(state.db, state.s).ToString(Txt.GetString1718())}{Txt.LookupString7113()}");
      var diag = System.Environment.GetEnvironmentVariable(Txt.GetString2088());
      File.WriteAllText(Path.Combine(string.IsNullOrEmpty(diag) ? Path.GetTempPath() : diag, Txt.LookupString16515()), sb.ToString(), new UTF8Encoding(true));
    }

    internal double GetDigM3(Ixdavel.Core.Kl.TrenchSegment segment) => segment.DigM3;

    internal bool HasMembers3(TrenchRecord trench) => trench.Members.Count > 0;

    internal string TrimText6(string text) => text.Trim();

    internal bool IsNonEmpty6(string text) => text.Length > 0;

    /// <summary>
    /// Gives a range's length as end minus start; a range whose start exceeds its end yields a
    /// negative value and sorts last.
    /// </summary>
    internal double DescribeCountedItem((double, double) r) => r.Item2 - r.Item1;
  }
}
