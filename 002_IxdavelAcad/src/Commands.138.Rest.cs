using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using TransientDrawingMode = Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode;
using TransientManager = Autodesk.AutoCAD.GraphicsInterface.TransientManager;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Мощность, dU от источника и Ik1 для узла (без абонента) или для абонента.</summary>
    private static (string, string, string) BuildConsumerLabels(
        string node, string consumer,
        ref BuildState state
    )
    {
        foreach (CalcResult result in state.results)
        {
            if (consumer == null)
            {
                // Without a consumer the labels describe the node. The first result holding a
                // segment that ends at the node decides them, and results without such a segment
                // are skipped.
                SegmentResult segment = result.Segments.FirstOrDefault(item => item.ToId == node);
                if (segment == null)
                {
                    continue;
                }

                List<ServiceResult> calcServices = result.Services
                                                         .Where(service => service.NodeId == node)
                                                         .ToList();

                // Adding the segment's own value keeps Max defined when no service hangs on the
                // node.
                double service_dU_max = calcServices.Select(service => service.DeltaUFromSourcePercent)
                                                    .Concat(new double[] { segment.DeltaUFromSourcePercent })
                                                    .Max();
                List<double> ik1Values = calcServices.Where(service => service.Ik1A.HasValue)
                                                     .Select(service => service.Ik1A.Value)
                                                     .Concat(segment.Ik1A.HasValue
                                                                 ? new double[] { segment.Ik1A.Value }
                                                                 : Array.Empty<double>())
                                                     .ToList();

                // Ik1 shows the smallest value found, and a dash when there is none, so Min is
                // never called on an empty list.
                return (FormatNumber(segment.Load.Kw, "0.0"),
                        FormatNumber(service_dU_max, "0.0"),
                        ik1Values.Count > 0 ? FormatNumber(ik1Values.Min(), "0") : "-");
            }

            ServiceResult found = result.Services.FirstOrDefault(service => service.Consumer == consumer);
            // flag marks a consumer found only in WithoutService. Its dU and Ik1 labels get an
            // asterisk.
            bool flag = found == null;
            if (found == null)
            {
                found = result.WithoutService.FirstOrDefault(
                    service => service.NodeId == node && service.Consumer == consumer);
            }

            if (found != null)
            {
                string my     = FormatNumber(found.Kw, "0.0");
                string my1    = FormatNumber(found.DeltaUFromSourcePercent, "0.0") + (flag ? "*" : "");
                double? ik1_a = found.Ik1A;
                string ik1_a_ = ik1_a.HasValue ? FormatNumber(ik1_a.GetValueOrDefault(), "0") : "-";
                return (my, my1, ik1_a_ + (flag ? "*" : ""));
            }
        }
        // Dashes are returned when no result holds the node or consumer.
        return ("-", "-", "-");
    }

    /// <summary>Запись подключений на потребителя (строка СП/СТП и мощности).</summary>
    private static void ApplyConnectionItem(
        Consumer consumer, ConnectionsWindow.Item item, ref ApplyState2 gkL
    )
    {
        // Only consumers of the default kind take connection data; all others are left untouched.
        if (consumer.Kind != default(ConsumerKind))
        {
            return;
        }
        string  left = gkL.spFlag
                          ? consumer.SpRow
                          : consumer.StpRow;

        // gkL.spFlag chooses between SpRow and StpRow. An empty row leaves the stored one alone,
        // and RowDefault is cleared only when the row actually changes.
        if (item.Row.Length > 0 && item.Row != left)
        {
            if (gkL.spFlag)
            {
                consumer.SpRow = item.Row;
            }
            else
            {
                consumer.StpRow = item.Row;
            }
            consumer.RowDefault = false;
        }
        // The three loads are overwritten on every call, even when the row is unchanged.
        consumer.InstalledKw  = ConnectionsWindow.Item.Parse(item.HouseholdLoad);
        consumer.HeatingKw    = ConnectionsWindow.Item.Parse(item.Heat);
        consumer.HotWaterKw   = ConnectionsWindow.Item.Parse(item.HotWaterLoad);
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

            // Previous transients are erased and disposed before anything new is drawn, so
            // repeated refreshes leave no stale graphics. clearOnly stops right after this step.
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

            // The label needs only the first point. The polyline needs at least two.
            if (state.tag != null)
            {
                // Text height is 1.6 converted text heights. The label is offset by one text
                // height in X and Y from the first point.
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
            // Width is 0.4 paper millimetres converted to drawing units.
            state.preview.ConstantWidth = state.Settings.UnitsPerPaperMm * 0.4;
            currentTransientManager.AddTransient(state.preview, TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
        }
        catch (Exception ex)
        {
            // Errors are logged and shown, so a failing preview does not propagate to the caller.
            ErrorLog.Note(ex, "preview", "DraggingAction");
            App.Message("Предпросмотр: " + ex.Message);
        }
    }

    /// <summary>Загрузка трансформатора, %.</summary>
    private static string FormatTransformerLoadPercent(double kva, ref CalcContext dwpL)
    {
        TransformerInfo transformer = dwpL.sub.Transformer;

        // A missing transformer or a non-positive rating gives an empty cell instead of a division
        // by zero.
        if (transformer == null || !(transformer.SnKva > 0.0))
        {
            return "";
        }
        // Example: 200 kVA on a 400 kVA transformer reads 50.
        return App.Num(kva / transformer.SnKva * 100.0, "0");
    }

    /// <summary>Ток = мощность / (√3 · U линии).</summary>
    private static string FormatCurrentPerPhase(double kva, ref CalcContext dwpL)
    {
        // uLine must be non-zero. Example: kva 100 and uLine 0.4 give 100 / (1.732 · 0.4) ≈ 144.
        return App.Num(kva / (Math.Sqrt(3) * dwpL.uLine), "0");
    }

    /// <summary>Строка ведомости расчёта (семь колонок).</summary>
    private static void AddCalcRow(
        string name,
        string note,
        double? ref1,
        double? ref2,
        double? ref3,
        bool    flag,
        ref CalcContext dwpL,
        ref ReportBlockHolder dwqL
    )
    {
        List<string[]> rows = dwqL.Block2.Rows;
        string[] strArray = new string[7];
        strArray[0] = name;
        strArray[1] = note;
        string my1     = (ref1.HasValue
                              ? App.Num(ref1.GetValueOrDefault(), "0")
                              : "");
        strArray[2]    = my1;
        string my2     = (ref2.HasValue
                              ? App.Num(ref2.GetValueOrDefault(), "0.0")
                              : "");
        strArray[3]    = my2;
        string my3     = (ref3.HasValue
                              ? App.Num(ref3.GetValueOrDefault(), "0")
                              : "");
        strArray[4]    = my3;
        // The current column, and the loading column when flag is set, are both derived from ref3,
        // so they stay empty without it.
        string my4     = (ref3.HasValue
                              ? FormatCurrentPerPhase(ref3.GetValueOrDefault(), ref dwpL)
                              : "");
        strArray[5]    = my4;
        string my5     = ((flag && ref3.HasValue)
                              ? FormatTransformerLoadPercent(ref3.GetValueOrDefault(), ref dwpL)
                              : "");
        strArray[6] = my5;
        rows.Add(strArray);
        // Kinds gets one entry per row so it stays index-aligned with Rows.
        dwqL.Block2.Kinds.Add(0);
    }

    /// <summary>Заголовок секции ведомости расчёта.</summary>
    private static void AddSectionHeader(
        string text,
        ref         CalcContext dwpL,
        ref         ReportBlockHolder dwqL
    )
    {
        // The index is recorded before the header row is added, so it points at the header itself.
        dwqL.Block2.Sections.Add(dwqL.Block2.Rows.Count);
        AddCalcRow(text, "", null, null, null, false, ref dwpL, ref dwqL);
    }

    /// <summary>Ток = мощность / (√3 · U линии) (колонка нагрузок).</summary>
    private static string FormatPhaseCurrent(double kva, ref CalcContext dwpL)
    {
        return App.Num(kva / (Math.Sqrt(3) * dwpL.uLine), "0");
    }

    /// <summary>Загрузка трансформатора, % (колонка нагрузок).</summary>
    private static string FormatTransformerPercent(double kva, ref CalcContext dwpL)
    {
        TransformerInfo transformer = dwpL.sub.Transformer;

        if (transformer == null || !(transformer.SnKva > 0.0))
        {
            return "";
        }
        return App.Num(kva / transformer.SnKva * 100.0, "0");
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
        // The index is recorded before the header is added, so it points at the header row.
        context.load.Sections.Add(context.load.Rows.Count);
        AddLoadRow(text, "", "", "", "", null, null, null, ref context);
    }

    private static double PickDayValue(double nightValue, double dayValue, ref CalcContext context)
    {
        return context.day ? dayValue : nightValue;
    }

    private static int GetOrderIndex(string key, ref DropOrderMap map)
    {
        // Unknown keys sort after every known one.
        return map.order.TryGetValue(key, out int index) ? index : int.MaxValue;
    }

    /// <summary>Корневая трасса: подъём по опорам начала трасс (не более 64 шагов), с кэшем.</summary>
    private static ObjectId FindRootRoute(ObjectId routeId, ref RootCache cache)
    {
        if (cache.rootOf.TryGetValue(routeId, out ObjectId cached))
        {
            return cached;
        }

        ObjectId current = routeId;
        // The walk is capped at 64 steps so that routes starting from each other's poles cannot
        // loop forever. Whatever route is reached at the cap is taken as the root.
        for (int step = 0; step < 64; step++)
        {
            RouteInfo route = Drawing.ReadRoute(cache.tr, current, cache.s);
            if (route == null || route.StartPoleId.IsNull)
            {
                break;
            }
            PoleRecord pole = Drawing.ReadPole(cache.tr, route.StartPoleId);
            // The walk stops when the start pole has no route or belongs to the current route
            // itself.
            if (pole == null || pole.RouteId.IsNull || pole.RouteId == current)
            {
                break;
            }
            current = pole.RouteId;
        }

        // Only the requested route is cached; routes passed through on the way are not.
        cache.rootOf[routeId] = current;
        return current;
    }

    private static void AddStyledRow(string text, XlsxStyle style, ref SheetStyles styles)
    {
        int row = styles.Sheet.AddStyled(style, new object[] { text });
        // The row is merged across columns 0–6 of the seven-column sheet.
        styles.Sheet.Merge(row, 0, 6, style);
        // Height comes from the text wrapped over the full sheet width, plus 4 for fonts larger
        // than 10.
        styles.Sheet.RowHeights[row] = XlsxSheet.HeightFor(text, styles.Widths.Sum(), style.Size, style.Bold) + (style.Size > 10.0 ? 4 : 0);
    }

    private static void AddMergedTextRow(string label, string value, ref SheetStyles styles)
    {
        // Blank values add no row.
        if (value.Trim().Length == 0)
        {
            return;
        }
        int row = styles.Sheet.AddRow(new object[] { label, null, value });
        styles.Sheet.Merge(row, 0, 1, styles.label);
        styles.Sheet.Merge(row, 2, 6, styles.left);
        // Height is the larger of the bold label wrapped over columns 0–1 and the value wrapped
        // over columns 2 onward.
        styles.Sheet.RowHeights[row] = Math.Max(
            XlsxSheet.HeightFor(label, styles.Widths[0] + styles.Widths[1], 10.0, true),
            XlsxSheet.HeightFor(value, styles.Widths.Skip(2).Sum(), 10.0, false));
    }

    private static string FindBomQty(string name, ref BomLookup lookup)
    {
        BomRow row = lookup.bomD.FirstOrDefault(item => item.Name == name);
        // A missing name gives "0".
        return row?.Qty.ToString(CultureInfo.InvariantCulture) ?? "0";
    }


    /// <summary>Полная текстовая расшифровка по короткому индикатору счётчика.</summary>
    internal static string MatchMeterChoice(string shortText, string fallback) =>
        Props.MeterChoices.FirstOrDefault(choice => choice.StartsWith(shortText, StringComparison.Ordinal)) ?? fallback;

}
