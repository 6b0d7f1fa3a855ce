/*
 * Turns calculation results and drawing data into text: labels for network nodes and consumers,
 * rows for the calculation and load report tables, and cells for spreadsheet export. It also holds
 * geometry and preview helpers for the line being drawn. Most methods are static and take their
 * shared state as a ref struct (BuildState, CalcContext, ReportBlockHolder, SheetStyles, RootCache
 * and others), so each call reads or appends to data owned by its caller. The report helpers
 * append a row to Rows and a 0 to Kinds together, which keeps the two lists the same length. The
 * section-header helpers record the header's row index before adding the row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using TransientDrawingMode = Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode;
using TransientManager = Autodesk.AutoCAD.GraphicsInterface.TransientManager;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Мощность, dU от источника и Ik1 для узла (без абонента) или для абонента.</summary>
    private static (string, string, string) BuildConsumerLabels(
        string node, string consumer,
        ref BuildState state
    )
    {
        // Results are searched in order, and the first one that yields a match returns at once, so
        // later results are never consulted. In node mode, a result with no segment ending at the
        // node is skipped. In consumer mode, a result where the consumer is in neither list falls
        // through to the next result.
        foreach (CalcResult result in state.results)
        {
            if (consumer == null)
            {
                // Node mode uses the segment whose ToId is the node, meaning the segment that
                // feeds it, together with every service attached at that node.
                SegmentResult segment = result.Segments.FirstOrDefault(item => item.ToId == node);
                if (segment == null)
                {
                    continue;
                }

                List<ServiceResult> calcServices = result.Services
                                                         .Where(service => service.NodeId == node)
                                                         .ToList();

                // The segment's own value is concatenated in, so the sequence is never empty and
                // Max cannot throw. For example, services at 2.1 and 3.4 with a segment at 1.8
                // give 3.4.
                double service_dU_max = calcServices.Select(service => service.DeltaUFromSourcePercent)
                                                    .Concat(new double[] { segment.DeltaUFromSourcePercent })
                                                    .Max();
                // Only known Ik1 values are collected, and the label shows the smallest of them.
                // If neither the services nor the segment has a value, the label is "-".
                List<double> ik1Values = calcServices.Where(service => service.Ik1A.HasValue)
                                                     .Select(service => service.Ik1A.Value)
                                                     .Concat(segment.Ik1A.HasValue
                                                                 ? new double[] { segment.Ik1A.Value }
                                                                 : Array.Empty<double>())
                                                     .ToList();

                return (FormatNumber(segment.Load.Kw, "0.0"),
                        FormatNumber(service_dU_max, "0.0"),
                        ik1Values.Count > 0 ? FormatNumber(ik1Values.Min(), "0") : "-");
            }

            // The search in Services matches by consumer only. The fallback search in
            // WithoutService also requires the node to match.
            ServiceResult found = result.Services.FirstOrDefault(service => service.Consumer == consumer);
            // onlyWithoutService marks a consumer found only in WithoutService. Its dU and Ik1 labels get an
            // asterisk.
            bool onlyWithoutService = found == null;
            if (found == null)
            {
                found = result.WithoutService.FirstOrDefault(
                    service => service.NodeId == node && service.Consumer == consumer);
            }

            if (found != null)
            {
                string kw     = FormatNumber(found.Kw, "0.0");
                string deltaU = FormatNumber(found.DeltaUFromSourcePercent, "0.0") + (onlyWithoutService ? "*" : "");
                double? ik1_a = found.Ik1A;
                string ik1Text = ik1_a.HasValue ? FormatNumber(ik1_a.GetValueOrDefault(), "0") : "-";
                return (kw, deltaU, ik1Text + (onlyWithoutService ? "*" : ""));
            }
        }
        // No result matched the node or consumer, so all three labels are dashes.
        return ("-", "-", "-");
    }

    /// <summary>Полная текстовая расшифровка по короткому индикатору счётчика.</summary>
    internal static string MatchMeterChoice(string shortText, string fallback) =>
        Props.MeterChoices.FirstOrDefault(choice => choice.StartsWith(shortText, StringComparison.Ordinal)) ?? fallback;

    /// <summary>Запись подключений на потребителя (строка СП/СТП и мощности).</summary>
    private static void ApplyConnectionItem(
        Consumer consumer, ConnectionsWindow.Item item, ref ApplyState2 state
    )
    {
        // Only consumers of the default kind are updated. Any other kind returns here with its
        // rows and its loads untouched.
        if (consumer.Kind != default(ConsumerKind))
        {
            return;
        }
        string  currentRow = state.spFlag
                          ? consumer.SpRow
                          : consumer.StpRow;

        // state.spFlag chooses between SpRow and StpRow. An empty row leaves the stored one alone,
        // and RowDefault is cleared only when the row actually changes.
        if (item.Row.Length > 0 && item.Row != currentRow)
        {
            if (state.spFlag)
            {
                consumer.SpRow = item.Row;
            }
            else
            {
                consumer.StpRow = item.Row;
            }
            consumer.RowDefault = false;
        }
        // The three loads are overwritten every time, whether or not the row changed, with
        // whatever Parse returns for the item's text.
        consumer.InstalledKw  = ConnectionsWindow.Item.Parse(item.HouseholdLoad);
        consumer.HeatingKw    = ConnectionsWindow.Item.Parse(item.Heat);
        consumer.HotWaterKw   = ConnectionsWindow.Item.Parse(item.HotWaterLoad);
    }

    /// <summary>Расстояние точки до ломаной (проекция на каждый сегмент).</summary>
    internal static double DistanceToPolyline(Point2d point, List<Point2d> points)
    {
        // A single-point list measures straight to that point. An empty list skips the loop and
        // returns double.MaxValue.
        double minDistance = points.Count == 1 ? point.GetDistanceTo(points[0]) : double.MaxValue;

        for (int index = 1; index < points.Count; ++index)
        {
            Point2d    start         = points[index - 1];
            Vector2d   segment       = points[index] - start;
            double     lengthSquared = segment.DotProduct(segment);
            // The projection of the point onto the segment is clamped to the range [0,1], and a
            // near-zero segment uses its start point. Example: segment (0,0)–(10,0) and point
            // (4,3) give a fraction of 40/100 = 0.4, nearest point (4,0) and distance 3. Point
            // (15,0) gives 1.5, clamped to 1, so the distance is 5 from (10,0).
            double     fraction      = lengthSquared < 1E-18 ? 0.0 : Math.Max(0.0, Math.Min(1.0, (point - start).DotProduct(segment) / lengthSquared));
            Point2d    nearest       = start + segment * fraction;
            minDistance = Math.Min(minDistance, point.GetDistanceTo(nearest));
        }
        return minDistance;
    }

    /// <summary>
    /// Живое превью линии: подпись у первой точки и тонкая ломаная по набранным точкам.
    /// </summary>
    private static void RefreshPreview(
        [Optional, DefaultParameterValue(false)] bool clearOnly,
        ref PreviewState state
    )
    {
        try
        {
            TransientManager currentTransientManager = TransientManager.CurrentTransientManager;

            // Any earlier transients are erased and disposed first, so repeated calls never stack
            // graphics. With clearOnly set, this clearing is the whole effect.
            if (state.preview != null)
            {
                currentTransientManager.EraseTransient(state.preview, new IntegerCollection());
                state.preview.Dispose();
                state.preview = null;
            }

            if (state.label != null)
            {
                currentTransientManager.EraseTransient(state.label, new IntegerCollection());
                state.label.Dispose();
                state.label = null;
            }

            if (clearOnly || state.Points.Count < 1)
            {
                return;
            }

            // The tag label appears as soon as one point exists. The polyline below needs at least
            // two points.
            if (state.tag != null)
            {
                // The label is 1.6 times the configured text height, and it sits one text height
                // up and to the right of the first point.
                state.label = new DBText
                {
                    TextString = FontSafe.Clean(state.tag),
                    Height     = state.Settings.U(state.Settings.TextHeightM) * 1.6,
                    Position   = state.Points[0] + new Vector3d(state.Settings.U(state.Settings.TextHeightM), state.Settings.U(state.Settings.TextHeightM), 0.0),
                    ColorIndex = state.color
                };
                currentTransientManager.AddTransient(state.label, TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
            }
            if (state.Points.Count < 2)
            {
                return;
            }

            state.preview = new Polyline
            {
                ColorIndex = state.color
            };

            for (int i = 0; i < state.Points.Count; i++)
            {
                state.preview.AddVertexAt(i, new Point2d(state.Points[i].X, state.Points[i].Y), 0.0, 0.0, 0.0);
            }
            // The width is 0.4 times UnitsPerPaperMm, so the line keeps the same paper thickness
            // whatever the drawing scale.
            state.preview.ConstantWidth = state.Settings.UnitsPerPaperMm * 0.4;
            currentTransientManager.AddTransient(state.preview, TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
        }
        catch (Exception ex)
        {
            // Errors are logged and shown to the user rather than rethrown, so a preview failure
            // does not abort the command in progress.
            ErrorLog.Note(ex, "preview", "DraggingAction");
            App.Message("Предпросмотр: " + ex.Message);
        }
    }

    private void ResetTpRecord() =>
        this.ConnectSelectedTp(null);

    /// <summary>
    /// DrawPreview and ErasePreview differ only by the flag they pass to RunRouting.
    /// </summary>
    private void DrawPreview() =>
        this.RunRouting(false);

    private void ErasePreview() =>
        this.RunRouting(true);

    /// <summary>Имя без четырёхсимвольного префикса.</summary>
    internal static string StripShortPrefix(string text) =>
        text.StartsWith("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal) ? text.Substring(4) : text;

    /// <summary>Имя без четырёхсимвольного префикса.</summary>
    internal static string StripShortPrefixCopy(string text) =>
        text.StartsWith("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal) ? text.Substring(4) : text;

    /// <summary>Имя с префиксом и завершающим разделителем.</summary>
    internal static string WrapWithSeparators(string text) =>
        "\x00A0\x00A0\x00A0\x00A0" + text + (text.EndsWith("\x00A0") ? "" : "\x00A0");

    /// <summary>Часть имени до разделителя.</summary>
    internal static string TrimAfterMarker(string text)
    {
        // A marker at index 0 counts as not found, so the text comes back unchanged. For "A"
        // followed by the marker and then "B", the result is "A".
        int index = text.IndexOf("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal);
        return index <= 0 ? text : text.Substring(0, index);
    }

    /// <summary>Участок «к абоненту»: цель либо число домов; для нулевой нагрузки — пометка холостого участка.</summary>
    internal static string DescribeSubstationTarget(SubstationLine sub)
    {
        string  text;

        // A non-empty Target always wins. Without one, a positive house count gives "ГО_МКД_" plus
        // the count, for example "ГО_МКД_3", and otherwise the text starts empty.
        if (sub.Target.Length <= 0)
        {
            if (sub.Load.Houses <= 0)
            {
                text = "";
            }
            else
            {
                DefaultInterpolatedStringHandler isH = new DefaultInterpolatedStringHandler(13, 1);
                isH.AppendLiteral("ГО_МКД_");
                isH.AppendFormatted(sub.Load.Houses);
                text = isH.ToStringAndClear();
            }
        }
        else
        {
            text = sub.Target;
        }
        // The idle suffix is added only when Kw is at most 1e-9. It starts with "/ТП" when a
        // target exists and ends with IdleNote, or with the default text if IdleNote is empty. For
        // example, Target "X" with zero load and no note gives "X/ТП_ГО_СП_Б_1…3".
        return text + (sub.Load.Kw <= 1E-09
                           ? (sub.Target.Length > 0
                                  ? "/ТП"
                                  : "")
                           + (sub.IdleNote.Length > 0
                                  ? sub.IdleNote
                                  : "_ГО_СП_Б_1…3")
                           : "");
    }

    /// <summary>Загрузка трансформатора, %.</summary>
    private static string FormatTransformerLoadPercent(double kva, ref CalcContext context)
    {
        TransformerInfo transformer = context.sub.Transformer;

        // The negated comparison also rejects a NaN rating, so an absent or non-positive rating
        // leaves the cell empty. For example, 250 kVA on a 400 kVA transformer is 62.5 percent
        // before formatting.
        if (transformer == null || !(transformer.SnKva > 0.0))
        {
            return "";
        }
        return App.Num(kva / transformer.SnKva * 100.0, "0");
    }

    /// <summary>Ток = мощность / (√3 · U линии).</summary>
    private static string FormatCurrentPerPhase(double kva, ref CalcContext context)
    {
        // The current is the power divided by √3 times the line voltage. For example, 100 with
        // uLine 0.4 gives about 144.3 before formatting.
        return App.Num(kva / (Math.Sqrt(3) * context.uLine), "0");
    }

    /// <summary>Строка ведомости расчёта (семь колонок).</summary>
    private static void AddCalcRow(
        string name,
        string note,
        double? kw,
        double? cos,
        double? kva,
        bool    withLoading,
        ref CalcContext context,
        ref ReportBlockHolder reportHolder
    )
    {
        // There are seven cells: name, note, kW, cos, kVA, current and loading. Any absent value
        // becomes an empty string rather than a zero.
        List<string[]> rows = reportHolder.Block2.Rows;
        string[] cells = new string[7];
        cells[0] = name;
        cells[1] = note;
        cells[2] = (kw.HasValue
                              ? App.Num(kw.GetValueOrDefault(), "0")
                              : "");
        cells[3] = (cos.HasValue
                              ? App.Num(cos.GetValueOrDefault(), "0.0")
                              : "");
        cells[4] = (kva.HasValue
                              ? App.Num(kva.GetValueOrDefault(), "0")
                              : "");
        // The current column, and the loading column when withLoading is set, are both derived from
        // kva, so they stay empty without it.
        cells[5] = (kva.HasValue
                              ? FormatCurrentPerPhase(kva.GetValueOrDefault(), ref context)
                              : "");
        cells[6] = ((withLoading && kva.HasValue)
                              ? FormatTransformerLoadPercent(kva.GetValueOrDefault(), ref context)
                              : "");
        rows.Add(cells);
        // A 0 goes into Kinds for every row, which keeps Kinds parallel to Rows.
        reportHolder.Block2.Kinds.Add(0);
    }

    /// <summary>Заголовок секции ведомости расчёта.</summary>
    private static void AddSectionHeader(
        string text,
        ref         CalcContext context,
        ref         ReportBlockHolder reportHolder
    )
    {
        // The index is taken before AddCalcRow appends, so it equals the position of the header
        // row itself.
        reportHolder.Block2.Sections.Add(reportHolder.Block2.Rows.Count);
        AddCalcRow(text, "", null, null, null, false, ref context, ref reportHolder);
    }

    /// <summary>Ток = мощность / (√3 · U линии) (колонка нагрузок).</summary>
    private static string FormatPhaseCurrent(double kva, ref CalcContext context)
    {
        // This uses the same formula as FormatCurrentPerPhase. Here it receives designKw from
        // AddLoadRow.
        return App.Num(kva / (Math.Sqrt(3) * context.uLine), "0");
    }

    /// <summary>Загрузка трансформатора, % (колонка нагрузок).</summary>
    private static string FormatTransformerPercent(double kva, ref CalcContext context)
    {
        TransformerInfo transformer = context.sub.Transformer;

        if (transformer == null || !(transformer.SnKva > 0.0))
        {
            return "";
        }
        return App.Num(kva / transformer.SnKva * 100.0, "0");
    }

    internal static string FormatCount(int count)
    {
        // Zero and negative counts show as "-".
        if (count <= 0)
        {
            return "-";
        }
        return count.ToString(App.Ru);
    }

    /// <summary>Строка ведомости нагрузок (десять колонок).</summary>
    private static void AddLoadRow(
        string name,
        string col1,
        string col2,
        string col3,
        string col4,
        double? installedKw,
        double? factor,
        [Optional] double? designKw,
        ref CalcContext context
    )
    {
        // There are ten cells. The current and transformer-percent columns are both computed from
        // designKw, so they are empty whenever designKw is absent.
        List<string[]> rows = context.load.Rows;
        string[] cells = new string[10];
        cells[0] = name;
        cells[1] = col1;
        cells[2] = col2;
        cells[3] = col3;
        cells[4] = col4;
        cells[5] = installedKw.HasValue ? App.Num(installedKw.GetValueOrDefault(), "0") : "";
        cells[6] = factor.HasValue ? App.Num(factor.GetValueOrDefault(), "0.0") : "";
        cells[7] = designKw.HasValue ? App.Num(designKw.GetValueOrDefault(), "0") : "";
        cells[8] = designKw.HasValue ? FormatPhaseCurrent(designKw.GetValueOrDefault(), ref context) : "";
        cells[9] = designKw.HasValue ? FormatTransformerPercent(designKw.GetValueOrDefault(), ref context) : "";
        rows.Add(cells);
        context.load.Kinds.Add(0);
    }

    /// <summary>Заголовок секции ведомости нагрузок.</summary>
    private static void AddLoadSectionHeader(string text, ref CalcContext context)
    {
        // The section start is recorded before the header row is appended, just as in
        // AddSectionHeader.
        context.load.Sections.Add(context.load.Rows.Count);
        AddLoadRow(text, "", "", "", "", null, null, null, ref context);
    }

    private static double PickDayValue(double nightValue, double dayValue, ref CalcContext context)
    {
        // The day flag in the context selects the day value, and otherwise the night value is
        // used.
        return context.day ? dayValue : nightValue;
    }

    internal static string TrimToMarker(string text)
    {
        // A marker found at index 0 or not found at all leaves the text whole. Otherwise
        // everything from the marker onward is dropped.
        int index = text.IndexOf("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal);
        return index <= 0 ? text : text.Substring(0, index);
    }

    internal static string FormatCountLabel(int count)
    {
        // Non-positive counts give an empty string, so no label line is produced.
        if (count <= 0)
        {
            return "";
        }
        return $"Количество домов по проекту: {count} шт.";
    }

    internal static int MapCheckStatusCode(CheckStatus status)
    {
        // The mapping is Ok → 1, Warning → 2 and Error → 3. Any other status maps to 0.
        return status switch
        {
            CheckStatus.Ok      => 1,
            CheckStatus.Warning => 2,
            CheckStatus.Error   => 3,
            _                   => 0
        };
    }

    internal static string FormatPositive(double value)
    {
        // Values at or below 1e-9, including zero and negatives, show as "-".
        return value > 1E-09 ? FormatNumber(value, "0.0") : "-";
    }

    internal static string StripLeadingTag(string text) =>
        text.StartsWith("\x00A0\x00A0\x00A0\x00A0", StringComparison.Ordinal) ? text.Substring(4) : text;

    private static int GetOrderIndex(string key, ref DropOrderMap map)
    {
        // A key absent from the map gets int.MaxValue, so it sorts after every mapped key.
        return map.order.TryGetValue(key, out int index) ? index : int.MaxValue;
    }

    internal static string StripSixCharPrefix(string text) =>
        text.StartsWith("Фидер ", StringComparison.Ordinal) ? text.Substring(6) : text;

    /// <summary>Корневая трасса: подъём по опорам начала трасс (не более 64 шагов), с кэшем.</summary>
    private static ObjectId FindRootRoute(ObjectId routeId, ref RootCache cache)
    {
        // Only the starting route's answer is cached. Routes passed through on the way up get no
        // entries of their own.
        if (cache.rootOf.TryGetValue(routeId, out ObjectId cached))
        {
            return cached;
        }

        ObjectId current = routeId;
        // Each step reads the route, then its start pole, then moves to the route that pole
        // belongs to. The climb stops when the route or pole is missing, the pole has no route, or
        // the pole points back at the current route. Longer cycles are cut off by the 64-step
        // limit, and the last route reached becomes the root.
        for (int step = 0; step < 64; step++)
        {
            RouteInfo route = Drawing.ReadRoute(cache.tr, current, cache.s);
            if (route == null || route.StartPoleId.IsNull)
            {
                break;
            }
            PoleRecord pole = Drawing.ReadPole(cache.tr, route.StartPoleId);
            if (pole == null || pole.RouteId.IsNull || pole.RouteId == current)
            {
                break;
            }
            current = pole.RouteId;
        }

        cache.rootOf[routeId] = current;
        return current;
    }

    internal static Dictionary<string, string> BuildCoordinateMap(Point3d point)
    {
        // Coordinates use the invariant culture and at most three decimals, so 3.14159 becomes
        // "3.142" and 12.5 becomes "12.5".
        return new Dictionary<string, string>
        {
            ["x"] = point.X.ToString("0.###", CultureInfo.InvariantCulture),
            ["y"] = point.Y.ToString("0.###", CultureInfo.InvariantCulture)
        };
    }

    private static double ParseDoubleOrZero(string key, ref TableProperties props)
    {
        // An absent key or an unparsable value yields 0.0, and the value is parsed with the
        // invariant culture.
        return double.TryParse(props.textMap.GetValueOrDefault(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                   ? value
                   : 0.0;
    }

    private static void AddStyledRow(string text, XlsxStyle style, ref SheetStyles styles)
    {
        // The single text cell is merged across columns 0 to 6. Its height fits the wrapped text
        // over the summed column widths, plus 4 extra for fonts larger than 10.
        int row = styles.Sheet.AddStyled(style, new object[] { text });
        styles.Sheet.Merge(row, 0, 6, style);
        styles.Sheet.RowHeights[row] = XlsxSheet.HeightFor(text, styles.Widths.Sum(), style.Size, style.Bold) + (style.Size > 10.0 ? 4 : 0);
    }

    private static void AddMergedTextRow(string label, string value, ref SheetStyles styles)
    {
        // Empty or whitespace-only values add no row at all.
        if (value.Trim().Length == 0)
        {
            return;
        }
        // The label is merged over columns 0–1 and the value over columns 2–6. The row height is
        // the taller of the bold label and the plain value, each wrapped at size 10 in its own
        // width.
        int row = styles.Sheet.AddRow(new object[] { label, null, value });
        styles.Sheet.Merge(row, 0, 1, styles.label);
        styles.Sheet.Merge(row, 2, 6, styles.left);
        styles.Sheet.RowHeights[row] = Math.Max(
            XlsxSheet.HeightFor(label, styles.Widths[0] + styles.Widths[1], 10.0, true),
            XlsxSheet.HeightFor(value, styles.Widths.Skip(2).Sum(), 10.0, false));
    }

    internal static double FindRowByPart(List<BomRow> rows, string name)
    {
        // This sums Qty over every top-level row (Level 0) with exactly this name, and returns 0
        // when none match.
        return rows.Where(row => row.Level == 0 && row.Name == name).Sum(row => row.Qty);
    }

    internal static string DescribeSectionPlan(SectionPlan plan)
    {
        return $"changed={plan.Changed}; marks=[{string.Join(", ", plan.MarkChanges)}]; warnings=[{string.Join(", ", plan.Warnings)}]";
    }

    private static string FindBomQty(string name, ref BomLookup lookup)
    {
        // Only the first row with the name is used, matched at any level. Its quantity is returned
        // as invariant-culture text, or "0" if no row has the name.
        BomRow row = lookup.bomD.FirstOrDefault(item => item.Name == name);
        return row?.Qty.ToString(CultureInfo.InvariantCulture) ?? "0";
    }

    internal static string DescribeVariant(OptimizedVariant variant)
    {
        // The title is followed by the variant's failures, then each line's failures, then the
        // service issues and then the notes, all joined with "; ".
        return variant.Title + ": " + string.Join("; ",
            variant.Failures
                   .Concat(variant.Lines.SelectMany(line => line.Failures))
                   .Concat(variant.ServiceIssues)
                   .Concat(variant.Notes));
    }

    internal static double ParseFourthColumn(string[] row)
    {
        // Commas become dots, so "1,5" parses as 1.5. Unparsable text gives NaN, not 0. The row
        // needs at least four entries.
        return double.TryParse(row[3].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                   ? value
                   : double.NaN;
    }

    internal static double SumSplitLines(string text)
    {
        // Each line is parsed on its own and bad lines count as 0, so "1.5\n2\nx" gives 3.5. Empty
        // text gives 0.
        if (text.Length == 0)
        {
            return 0.0;
        }
        return text.Split('\n').Sum(line =>
            double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0.0);
    }

    internal static int CountNodes(CalcInput input)
    {
        // This sums the Count of every consumer in every node. The result is a consumer total, not
        // a number of nodes.
        return input.Nodes.Sum(node => node.Consumers.Sum(consumer => consumer.Count));
    }

    internal static string JoinNodeNames(CalcInput input)
    {
        // Node names are listed in input order, separated by ", ".
        return string.Join(", ", input.Nodes.Select(node => node.Name));
    }
}
