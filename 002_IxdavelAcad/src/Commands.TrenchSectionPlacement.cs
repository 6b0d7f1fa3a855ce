/*
 * Builds trench cross-section blocks for named cable lines in the drawing, places them in a row,
 * and provides small helpers for plan, load, board and house reports. PlaceSectionOnLine finds a
 * line and a station on it, builds the section and lets an optional caller action edit it. It then
 * inserts the block and moves the shared placement cursor in the plan state. ApplyProtection,
 * AddSiblingCable and ResetSandTop each edit a TrenchSection in place and fit that action's
 * Action<TrenchSection> shape. BuildPlanReport runs the cable layout with temporarily changed
 * settings and logs long sections, while several of the remaining helpers open and commit their
 * own transactions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;

#pragma warning disable CA1416

namespace Ixdavel.Acad;

/// <summary>Команды плагина: расчёты из чертежа + отрисовка схемы в модели.</summary>
public partial class Commands
{
    /// <summary>
    /// Spec is a line name, then '@' and a station, or '*' and an "x,y" plan point. The cursor
    /// state.x, state.y marks where the block goes. If the line or a trench segment is not found, a
    /// message goes to report.log and nothing is drawn.
    /// </summary>
    private static void PlaceSectionOnLine(string caption, string spec, Action<TrenchSection>? change, bool withNeighbours, ref DiagLogContext report, ref PlanDiagState state)
    {
        string target = spec;
        // The first '@' or '*' splits the name from the position, and the name is matched
        // case-insensitively.
        int split = target.IndexOfAny(new[] { '@', '*' });
        KlLineRecord? line = state.plan.Lines.FirstOrDefault(l => string.Equals(l.Name, target[..split], StringComparison.OrdinalIgnoreCase));
        if (line == null)
        {
            report.log.AppendLine($"{caption}: нет отрезка «{target}».");
            return;
        }
        var polyline = (Polyline)state.tr.GetObject(line.Id, OpenMode.ForRead);
        CultureInfo culture = CultureInfo.InvariantCulture;
        double station = target[split] == '@'
            ? double.Parse(target[(split + 1)..], culture)
            : CableLayout.DistAt(polyline, new Point2d(
                double.Parse(target[(split + 1)..].Split(',')[0], culture),
                double.Parse(target[(split + 1)..].Split(',')[1], culture))) * state.mpu;
        // The station is turned back into drawing length and capped at the polyline length, so a
        // station past the end lands on the last point.
        Point3d point = polyline.GetPointAtDist(Math.Min(polyline.Length, station / state.mpu));
        // When no segment covers the station, why holds the reason, which is logged before
        // returning.
        TrenchSegment? segment = KlSection.SegmentAt(state.plan, line.Id, station, out TrenchSettings settings, out string why);
        if (segment == null) { report.log.AppendLine($"{caption}: {why}"); return; }
        TrenchSection section = KlSection.Build(state.tr, state.plan, segment, settings, point, state.s, line.Id);
        // The caller's edit runs after Build and before Insert, so its changes reach both the
        // drawn block and the log line.
        change?.Invoke(section);
        KlSection.Pair? pair = null;
        var siblings = new List<KlSection.Pair>();
        // The pair and neighbour lookups use a radius of 3.0, and their warnings are added to
        // section.Warnings.
        if (withNeighbours)
        {
            pair = KlSection.PairAt(state.tr, state.plan, line.Id, point, segment, state.s, 3.0, out string pairWarning);
            if (pairWarning.Length > 0) section.Warnings.Add(pairWarning);
            siblings = KlSection.LayoutSiblings(state.tr, state.plan, line.Id, point, segment, state.s, section.Warnings);
            siblings.AddRange(KlSection.NeighboursAt(state.tr, state.plan, line.Id, point, segment, state.s, 3.0, pair, section.Warnings));
        }
        Point3d origin = new Point3d(state.x, state.y, 0);
        // Override is set to 0 only for the Insert call, and the finally block restores it to null
        // even if Insert throws.
        DrawingMath.Override = 0;
        ObjectId blockId;
        try { blockId = KlSection.Insert(report.db, state.tr, section, origin, state.k, 20, state.s, segment.TrenchId, true, pair, point, line.Id, siblings); }
        finally { DrawingMath.Override = null; }
        var block = (BlockReference)state.tr.GetObject(blockId, OpenMode.ForRead);
        Extents3d? extents = null;
        // Merges the geometric extents of every entity in the block definition. Entities whose
        // extents throw are skipped.
        foreach (ObjectId entityId in (BlockTableRecord)state.tr.GetObject(block.BlockTableRecord, OpenMode.ForRead))
        {
#pragma warning disable CA1031
            try
            {
                Extents3d entityExtents = ((Entity)state.tr.GetObject(entityId, OpenMode.ForRead)).GeometricExtents;
                if (!extents.HasValue) extents = entityExtents;
                else { Extents3d merged = extents.Value; merged.AddExtents(entityExtents); extents = merged; }
            }
            catch { }
#pragma warning restore CA1031
        }
        // The definition's extents are relative to the block origin, so the insertion point's
        // offset is added to get model coordinates.
        Extents3d bounds = new Extents3d(extents!.Value.MinPoint + (origin - Point3d.Origin),
            extents!.Value.MaxPoint + (origin - Point3d.Origin));
        // Example: cursor x = 100 and block left edge = 96 give a shift of 4. The block moves 4
        // right so it starts at the cursor, and bounds moves with it. A block already right of the
        // cursor is left where it is.
        double shift = state.x - bounds.MinPoint.X;
        if (shift > 0)
        {
            block.UpgradeOpen();
            block.TransformBy(Matrix3d.Displacement(new Vector3d(shift, 0, 0)));
            bounds = new Extents3d(bounds.MinPoint + new Vector3d(shift, 0, 0), bounds.MaxPoint + new Vector3d(shift, 0, 0));
        }
        string labels = KlSection.ExtractLabels(state.tr, block, state.h);
        // Sand counts as present only when its top is more than 1 mm above the trench bottom, so
        // after ResetSandTop it reads as absent.
        report.log.AppendLine($"{caption} {target}: {section.Title}, уклон ={section.SlopeM} ({section.Protection}; песок={(section.SandTopMm < section.DepthMm - 1 ? "да" : "нет")}),"
            + $" доп.отвал={(pair == null ? "нет" : "да")} соседние={siblings.Count} габарит {FormatNumber4(bounds.MaxPoint.X - bounds.MinPoint.X)} м" + (labels.Length == 0 ? " — ВС не вставлен (нёт блока)" : " + " + labels));
        // Logs the block's area, with the bounds padded on every side by state.s.ToUnits(.5).
        report.log.AppendLine($"   область [{FormatNumber4(bounds.MinPoint.X - state.s.ToUnits(.5))}{StringTable.GetString149()}{FormatNumber4(bounds.MinPoint.Y - state.s.ToUnits(.5))}{StringTable.GetString150()}"
            + $"{FormatNumber4(bounds.MaxPoint.X + state.s.ToUnits(.5))}{StringTable.GetString149()}{FormatNumber4(bounds.MaxPoint.Y + state.s.ToUnits(.5))}{StringTable.GetString150()}{caption}");
        // The next section starts past this block's right edge plus a gap of state.s.ToUnits(10).
        state.x = bounds.MaxPoint.X + state.s.ToUnits(10);
    }

    /// <summary>Уклон траншеи: m = tg(β); задан явно → угол из тангенса.</summary>
    internal static void SetSlope(TrenchSection section, double slope)
    {
        // Example: slope 0.5 gives atan(0.5) ≈ 26.57°. A zero or negative slope gives 0 degrees,
        // while SlopeM keeps the value as given.
        section.SlopeM = slope;
        section.SlopeDeg = slope <= 0 ? 0 : Math.Atan(slope) * 180.0 / Math.PI;
    }

    /// <summary>Защита по верху песчаной подсыпки на всю ширину траншеи.</summary>
    internal static void ApplyProtection(TrenchSection section)
    {
        // Drops every dimension flagged IsTv and every DepositRight dimension before laying
        // protection across the full width at the sand top.
        section.Dims.RemoveAll(d => d.IsTv || d.Kind == SectionDimKind.DepositRight);
        section.Protection = StringTable.ahy();
        section.ProtectionYMm = section.SandTopMm;
        section.ProtectionX1Mm = 0;
        section.ProtectionX2Mm = section.WidthMm;
        section.ProtectionText = StringTable.CgV();
    }

    /// <summary>Второй кабель в траншее рядом с первым.</summary>
    internal static void AddSiblingCable(TrenchSection section)
    {
        // Needs at least one cable. Both cables use the first cable's outer size, with their edges
        // 100 mm apart and the pair centred in the trench. Example: width 800 and outer 100 give
        // left = (800 − 300)/2 + 50 = 300 and a second cable at 500.
        SectionCable first = section.Cables[0];
        double outer = first.OuterMm;
        double left = (section.WidthMm - (2 * outer + 100)) / 2 + outer / 2;
        var second = new SectionCable
        {
            Number = 2,
            LineName = first.LineName + StringTable.Cgv(),
            Text = first.Text,
            DiameterMm = first.DiameterMm,
            PipeOuterMm = first.PipeOuterMm,
            PipeInnerMm = first.PipeInnerMm,
            XMm = left + outer + 100,
            YMm = first.YMm,
            PipeYMm = first.PipeYMm
        };
        first.XMm = left;
        section.Cables.Add(second);

        // The span reaches 50 mm past both outer edges and is clamped to the trench. In the
        // example above, from = 200 and to = 600.
        double from = Math.Max(0, left - outer / 2 - 50);
        double to = Math.Min(section.WidthMm, second.XMm + outer / 2 + 50);
        // Only dimensions that are both IsTv and DepositRight are moved. ApplyProtection removes
        // those dimensions and resets the span to 0..WidthMm, so running it after this method
        // undoes the narrowing.
        foreach (SectionDim dim in section.Dims.Where(d => d.IsTv && d.Kind == SectionDimKind.DepositRight))
        {
            dim.X1 = from;
            dim.X2 = from;
        }
        section.ProtectionX1Mm = from;
        section.ProtectionX2Mm = to;
        section.Legend.Add(StringTable.CgW() + second.LineName);
    }

    /// <summary>Убирает размеры подсыпки: верх песка на дне траншеи.</summary>
    internal static void ResetSandTop(TrenchSection section)
    {
        // With IsTd dimensions gone and sand top equal to depth, the log shows no sand layer.
        section.Dims.RemoveAll(d => d.IsTd);
        section.SandTopMm = section.DepthMm;
    }

    /// <summary>Середина между первыми двумя вершинами полилинии.</summary>
    internal static Point2d GetPolylineMidpoint(Polyline polyline) => new((polyline.GetPoint2dAt(0).X + polyline.GetPoint2dAt(1).X) / 2.0, (polyline.GetPoint2dAt(0).Y + polyline.GetPoint2dAt(1).Y) / 2.0);

    /// <summary>
    /// Returns a map from section name to cable name, the number of sections over 2 km, and the
    /// total number of sections. The static P177Off flag is set to the opposite of showSegments
    /// while planning. The finally block sets it back to false, not to its earlier value, even on
    /// exception.
    /// </summary>
    private static (Dictionary<string, string> Cables, int, int) BuildPlanReport(bool showSegments, bool pairsApart, ref DatabaseLogStateIm state, ref ReportTrContext context)
    {
        ProjectSettings settings = ProjectSettings.Load(state.Database2);
        settings.PairsCat2Apart = pairsApart;
        CableLayout.P177Off = !showSegments;
        try
        {
            KlPlan plan = CableLayout.Plan(state.Database2, context.Transaction2, settings);
            var cables = plan.Sections.ToDictionary(s => s.Name, s => s.CableName);
            // Only sections with CatKm above 2.0 + 1e-4 are logged, so a section of exactly 2.0 km
            // is left out.
            foreach (TkSection section in plan.Sections.Where(s => s.CatKm > 2.0 + 1e-4))
            {
                var filter = new SectionOverlapFilter { Section = section };
                KlLineRecord? line = plan.Lines.FirstOrDefault(filter.IsLineInSection);
                // One cable entry is added for each layout piece that overlaps the section.
                string pieces = line != null && plan.Layout.TryGetValue(line.Id, out LineLayout layout)
                    ? string.Join(StringTable.Fc(), layout.Pieces.Where(filter.OverlapsSection).Select(_ => line.CableOne(CableLayout.Reference))) : StringTable.GetString30();
                // One marker is used when the section ends within 0.01 of the line's layout
                // length, another when it starts within 0.01 of zero, and GetString30 otherwise.
                string edge = line == null ? StringTable.GetString30()
                    : section.ToM >= (plan.Layout.TryGetValue(line.Id, out LineLayout lineLayout) ? lineLayout.LengthM : 0) - 0.01 ? StringTable.CgX()
                    : section.FromM < 0.01 ? StringTable.Cgw() : StringTable.GetString30();
                state.Log.AppendLine(StringTable.mu() + (showSegments ? StringTable.bAy() : StringTable.Cgx()) + StringTable.GetString53() + section.Name + StringTable.mV() + line?.Name + StringTable.GetString53() + $"{section.FromM:F1}" + StringTable.td() + $"{section.ToM:F1}{edge}" + StringTable.CgY() + pieces);
            }
            // When showSegments is set, lists only the segments whose Consumes flag is true.
            if (showSegments)
                foreach (TkSection section in plan.Sections)
                    foreach (TrenchSegment segment in section.Segments.Where(seg => seg.Consumes))
                        state.Log.AppendLine(StringTable.Cgy() + section.Name + StringTable.mV() + segment.TrenchId + StringTable.GetString53() + $"{segment.FromM:F1}" + StringTable.td() + $"{segment.ToM:F1}");
            // This count uses the same CatKm test as the logging loop above.
            return (cables, plan.Sections.Count(s => s.CatKm > 2.0 + 1e-4), plan.Sections.Count);
        }
        finally { CableLayout.P177Off = false; }
    }

    /// <summary>Сколько записей второго отчёта не совпадает с первым.</summary>
    internal static int CountMatchingReportEntries((Dictionary<string, string> Cables, int, int) first, (Dictionary<string, string> Cables, int, int) second)
        => second.Item1.Count(entry => !(first.Cables.TryGetValue(entry.Key, out string? value) && value == entry.Value));

    /// <summary>
    /// Keeps model-space MTexts whose stored NzStore data has the expected marker value, along with
    /// each text's angle and its sub field. The transaction commits before returning, so callers
    /// get ids and copies of the values, not open objects.
    /// </summary>
    private static List<(ObjectId Id, string Text, Point3d Location, double Angle, string Sub)> FindTaggedTexts(ref DatabaseHolderIp holder)
    {
        var found = new List<(ObjectId, string, Point3d, double, string)>();
        using (Transaction tr = holder.Database2.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(holder.Database2), OpenMode.ForRead))
                if (id.ObjectClass.DxfName == StringTable.awb())
                    if (tr.GetObject(id, OpenMode.ForRead) is MText text)
                    {
                        Dictionary<string, string>? data = NzStore.Read(tr, text);
                        if (data != null && data.GetValueOrDefault(StringTable.Nw()) == StringTable.aPj())
                            found.Add((id, text.Text, text.Location, DrawingMath.GetTextAngle(text), data.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30()));
                    }
            tr.Commit();
            return found;
        }
    }

    /// <summary>
    /// Adds a two-vertex polyline from x = −50 to 400 at height y, with constant width 300. It is
    /// committed in its own transaction.
    /// </summary>
    private static ObjectId CreateWidePolyline(double y, ref DatabaseHolderIx holder)
    {
        using (Transaction tr = holder.db.TransactionManager.StartTransaction())
        {
            var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(holder.db), OpenMode.ForWrite);
            var polyline = new Polyline();
            polyline.AddVertexAt(0, new Point2d(-50, y), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(400, y), 0, 0, 0);
            polyline.ConstantWidth = 300;
            ObjectId id = modelSpace.AppendEntity(polyline);
            tr.AddNewlyCreatedDBObject(polyline, true);
            tr.Commit();
            return id;
        }
    }

    /// <summary>
    /// Keys the map by each record's Id. ToDictionary throws if two records share an Id.
    /// </summary>
    internal static Dictionary<ObjectId, int> ToObjectIdMap(IReadOnlyDictionary<KlLineRecord, int> map)
        => map.ToDictionary(kv => kv.Key.Id, kv => kv.Value);

    /// <summary>
    /// Loads project settings fresh and collects peak loads for the given names inside one
    /// committed transaction.
    /// </summary>
    private static Dictionary<string, Dictionary<string, (double km, double k)>> LoadNamedValues(ref Database db, ref string[] names)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            Dictionary<string, Dictionary<string, (double km, double k)>> values = CollectPeakLoads(db, tr, ProjectSettings.Load(db), names);
            tr.Commit();
            return values;
        }
    }

    /// <summary>Первое значение пары по двум ключам или -1, если её нет.</summary>
    internal static double LookupValue(Dictionary<string, Dictionary<string, (double km, double k)>> table, string outerKey, string innerKey)
        => table.TryGetValue(outerKey, out Dictionary<string, (double, double)>? inner) && inner.TryGetValue(innerKey, out (double, double) pair) ? pair.Item1 : -1.0;

    /// <summary>
    /// Read, change and write of the board record happen in one transaction. If change throws,
    /// Commit is never reached and the transaction is disposed without committing.
    /// </summary>
    private static void UpdateVruRecord(Action<VruRecord> change, ref Database db, ref ObjectId vid)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            VruRecord record = DistributionBoard.Read(tr, vid);
            change(record);
            DistributionBoard.Write(db, tr, record, ProjectSettings.Load(db));
            tr.Commit();
        }
    }

    /// <summary>Равны с допуском 0,05.</summary>
    internal static bool IsNearlyEqual(double first, double second) => Math.Abs(first - second) < .05;

    /// <summary>
    /// Matches case-insensitively, and First throws InvalidOperationException when no line matches.
    /// </summary>
    private static KlLineRecord FindLineByName(string name, ref Database db, ref Transaction tr)
        => CableLayout.AllLines(db, tr).First(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unlike the line lookup, board names are matched ordinally and case-sensitively.
    /// </summary>
    private static VruRecord FindVruByName(string name, ref Database db, ref Transaction tr)
        => DistributionBoard.All(db, tr).First(board => string.Equals(board.Name, name, StringComparison.Ordinal));

    /// <summary>
    /// Rated kVA falls back to 0, which leaves out the load percentage. Example: 250 kVA on a 400
    /// kVA transformer shows 62.5. Problem details use BusLabels when both maps are given,
    /// otherwise the first listed problem.
    /// </summary>
    private static string BuildBusSummary(int bus, SubstationResult result, AcadTools.CableBalancer balancer,
        IReadOnlyDictionary<ObjectId, int>? busOf, IReadOnlyList<int>? work)
    {
        double ratedKva = balancer.TransformerRecord.TransformerOf(bus)?.SnKva ?? 0;
        string problems = StringTable.GetString30();
        if (result.Total.Problems.Count > 0)
        {
            List<string> details = busOf != null && work != null ? balancer.BusLabels(busOf, work, bus) : [];
            problems = StringTable.CgZ() + (details.Count > 0 ? StringTable.Cgz() + string.Join(StringTable.GetString223(), details) : result.Total.Problems.Count > 0 ? StringTable.Cgz() + result.Total.Problems[0] : StringTable.GetString30()) + StringTable.dd();
        }
        return StringTable.wW() + $"{bus}" + StringTable.GetString53() + App.Num(result.BusKva, StringTable.qB()) + StringTable.Xp() + (ratedKva > 0 ? StringTable.GetString223() + App.Num(result.BusKva / ratedKva * 100, StringTable.GetString342()) + StringTable.Text1024() : StringTable.GetString30()) + problems;
    }

    /// <summary>Строковое значение поля строки или пустая строка.</summary>
    internal static string GetStringValue(Dictionary<string, object> row) => (row[StringTable.GetString67()] as string) ?? StringTable.GetString30();

    /// <summary>
    /// Builds the property rows again on every call, so each lookup sees the record's current
    /// state.
    /// </summary>
    private static List<Dictionary<string, object>> DescribeHouseProps(ref HouseContext2 context) => Props.DescribeHouse(context.RecordId);

    /// <summary>
    /// Finds the row whose label matches case-insensitively and throws InvalidOperationException if
    /// none does. It then calls the setter delegate stored in that row with the record id and
    /// value, and returns its text.
    /// </summary>
    private static string InvokeHouseProperty(string label, object value, ref HouseContext2 context)
    {
        Dictionary<string, object> row = DescribeHouseProps(ref context).FirstOrDefault(r => string.Equals(r[StringTable.ajz()] as string, label, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException(StringTable.CHA() + label + StringTable.GK());
        return ((Func<ObjectId, object, string>)row[StringTable.ajY()]).Invoke(context.RecordId, value);
    }

    /// <summary>
    /// Takes the first row whose flag field is true. If there is none, GetString30 is returned.
    /// </summary>
    private static string GetFirstHouseName(ref HouseContext2 context) => DescribeHouseProps(ref context).FirstOrDefault(r => (bool)r[StringTable.ajS()])?[StringTable.GetString68()] as string ?? StringTable.GetString30();

    /// <summary>Число в формате отчётов.</summary>
    internal static string FormatNumber2(double value) => App.Num(value, StringTable.qB());

    /// <summary>Число в формате отчётов.</summary>
    internal static string FormatNumberValue(double value) => App.Num(value, StringTable.qB());
}
