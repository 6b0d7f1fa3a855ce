using System;
using AcadTools;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using AcGe = Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    /// <summary>
    /// Шаг расстановки: шаг вручную или максимальный пролёт маршрута.
    /// Можно указать сечение больше сечения маршрута: тогда шаг равен максимальному
    /// пролёту этого сечения, если он не больше максимального пролёта маршрута.
    /// Шаг вручную больше максимального пролёта - ошибка, её исправляют в свойствах.
    /// </summary>
    public static double PlacementStep(int section, ProjectSettings s,
        SpanLookup routeMax, out string explanation, Func<int, SpanLookup> maxFor = null)
    {
        if (s.ManualStep)
        {
            // The 1e-9 tolerance lets a manual step equal to the maximum span pass despite
            // rounding.
            if (s.ManualStepM > routeMax.SpanM + 1e-9)
                throw new InvalidOperationException(
                    $"Шаг вручную {App.Num(s.ManualStepM, "0.#")} м больше максимального пролёта {App.Num(routeMax.SpanM, "0.#")} м ({routeMax.Source}). Уменьшите шаг в свойствах линии.");
            explanation = "шаг " + App.Num(s.ManualStepM, "0.#") + " м";
            return s.ManualStepM;
        }
        // The step section is used only when it is larger than the route's section.
        if (s.StepSection is int ss && ss > section)
        {
            // maxFor, when given, replaces the reference-table lookup.
            SpanLookup lk = maxFor != null
                ? maxFor(ss)
                : App.Reference.MaxSpan(new[] { ss }, s.Wind, s.Ice, s.BuiltUp.Value);
            // A missing lookup, or a span longer than the route's own maximum, falls back to the
            // route maximum.
            if (lk != null && lk.SpanM <= routeMax.SpanM)
            {
                explanation = $"макс. пролёт С-{ss} {App.Num(lk.SpanM, "0.#")} м ({lk.Source})";
                return lk.SpanM;
            }
        }
        explanation = "макс. пролёт маршрута " + App.Num(routeMax.SpanM, "0.#") + " м";
        return routeMax.SpanM;
    }
}
