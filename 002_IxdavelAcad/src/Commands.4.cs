using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using System.Text;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

        internal static string DescribeSectionChange(Database db, Transaction tr,
                                                     ObjectId routeId, int circuit,
                                                     int section, ProjectSettings settings)
        {
            var route = Drawing.ReadRoute(tr, routeId, settings)
                ?? throw new InvalidOperationException("Маршрут не распознан.");

            var cur = route.Circuits
                .FirstOrDefault(c => c.Number == circuit)
                ?? throw new InvalidOperationException("Цепь не найдена на маршруте.");

            Drawing.UpdateRouteData(tr, (Polyline)tr.GetObject(routeId, OpenMode.ForWrite),
                d =>
                {
                    // The circuit's section changes; the other circuits are written back as read.
                    var circuits = RouteCircuits.Read(d);
                    circuits.First(c => c.Number == circuit).Section = section;
                    RouteCircuits.Write(d, circuits);
                });

            // Re-read so the span limit and warnings use the route with the updated section.
            var newRoute = Drawing.ReadRoute(tr, routeId, settings)!;
            var spans = Drawing.Spans(db, tr, routeId, settings);

            RefreshRouteSpans(db, tr, routeId, settings);

            int split = spans.Count(s => s.TooLong);

            string head = $"Цепь {cur.LineName} — ДПР №{section}.\n";
            string maxSpan = CircuitTexts.MaxSpan(Drawing.CircuitSections(newRoute, newRoute.Section),
                                                  Drawing.MaxSpanFor(newRoute, settings));
            // Empty when there are no spans or when any span has no MaxM.
            var lines = split > 0
                ? $"Пролётов с разрезанными проводами: {split} — цепи развести отдельными проводами."
                : spans.Count > 0 && spans.All(s => s.Max != null)
                ? "Состав и длины пролётов не менялись."
                : "";

            return string.Concat(head, maxSpan, lines,
                string.Concat(BuildRouteWarnings(newRoute, settings).Select(r => "\n" + r)));
        }

        /// <summary>
        /// Read-only. It works out the span limits as if the circuit were moved to section, without
        /// changing the drawing.
        /// </summary>
        private static string DescribeCircuitSpans(Database db, Transaction tr,
                                                   RouteInfo route, int circuit,
                                                   int section, ProjectSettings settings)
        {
            // First throws if the circuit is not on the route.
            if (route.Circuits.First(c => c.Number == circuit).Section == section)
                return "Цепь уже на этом ДПР — ничего не изменено.";

            // Skip(1) leaves the first circuit out of the list, the same as the circuit lists
            // elsewhere.
            var after = route.Circuits.Skip(1)
                .Select(c => c.Number == circuit ? section : c.Section)
                .ToList();

            var oldSpans = Drawing.Spans(db, tr, route.Id, settings);

            var detail = new StringBuilder();

            // Spans are grouped by their own section, and each group is checked against the limit
            // for that section combined with the new circuit sections.
            foreach (var span in oldSpans.GroupBy(s => s.Section))
            {
                int[] sections = CircuitRules.SpanSections(span.Key, after);
                var max = Drawing.MaxSpanForSections(sections, settings);

                detail.AppendLine(CircuitTexts.MaxSpan(sections, max));

                if (max != null)
                {
                    int over = span.Count(sp => sp.LengthM > max.SpanM);

                    if (over > 0)
                        detail.AppendLine($"  {over} пролётов длиннее допустимого: " +
                                          string.Join(", ", span.Where(sp => sp.LengthM > max.SpanM)
                                              .Take(12)
                                              .Select(sp => App.Num(sp.LengthM, "м"))) +
                                          ".");
                }
            }

            // With no spans on the route, only the limit for the route's own section is reported.
            if (oldSpans.Count == 0)
            {
                detail.AppendLine(CircuitTexts.MaxSpan(CircuitRules.SpanSections(route.Section, after),
                    Drawing.MaxSpanForSections(CircuitRules.SpanSections(route.Section, after), settings)));
            }

            detail.Append("Длины пролётов проверены по новому составу цепей.");

            return detail.ToString();
        }
    }
}
