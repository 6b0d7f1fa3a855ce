using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public partial class Commands {
  /// <summary>
  /// Adds the branch <paramref name="name"/> on section <paramref name="section"/> of the route under
  /// <paramref name="start"/> as one more circuit, re-marks the poles it touches and returns the report text.
  /// </summary>
  internal static string AddCircuit(
      Database db, Transaction tr, ObjectId start, string name, int section,
      Ui.CircuitPoleAction action, ProjectSettings s)
  {
    var route = Drawing.ReadRoute(tr, start, s) ?? throw new InvalidOperationException("Маршрута под линией нет — она построена ручным режимом.");
    var wrong = CheckRouteStatus(tr, route);
    if (wrong != null) throw new InvalidOperationException(wrong);
    var own = FeedChecks.FeederTp(db, tr, route, s);
    var standalone = route.SourceId.IsNull;
    // The name is trimmed first, so a name of only spaces is rejected and the duplicate check
    // compares the trimmed text.
    name = name.Trim();
    if (name.Length == 0) throw new InvalidOperationException("Введите обозначение ответвления.");
    if (FeedChecks.TakenNames(db, tr, own.Id, s).Contains(name)) throw new InvalidOperationException($"{name}: на понизительной подстанции {own.Name} такое ответвление уже есть.");
    if (section <= 0) throw new InvalidOperationException("Выберите фидер, с которым ответвление начинается.");

    var plan = PlanCircuits(db, tr, route, section, s);
    // This is the circuit count after the branch is added.
    var circuits = route.Circuits.Count + 1;
    var line = route.LineName;
    // An unset scale counts as one meter per drawing unit.
    var perUnit = s.MetersPerUnit ?? 1;

    //The plan is decided before anything is written, so a rejected route leaves the drawing as it was.
    var model = (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(start, OpenMode.ForWrite);
    var request = new CircuitRequest { circuits = circuits, name = name, section = section, Transaction = tr };
    Drawing.UpdateRouteData(tr, model, request.AddRouteCircuit);
    // Keyed by the handle text, as the plan's mark changes name their poles.
    var poles = Drawing.OwnPolesOnRoute(db, tr, model, s).ToDictionary(p => p.Item1.Id.Handle.ToString(), p => p.Item1);
    // This count comes from the route as it was read before the circuit was added. Only routes
    // that leave from a circuit above it are shifted.
    var linesBefore = route.Circuits.Count;
    request.poles = poles;
    request.linesBefore = linesBefore;
    // Boards on this route's poles that name a circuit above the old count go back to circuit 1.
    foreach (var consumer in DistributionBoard.All(db, tr).Where(request.IsNewCircuitPole))
    { consumer.Circuit = 1; DistributionBoard.Write(db, tr, consumer, s); }

    //Routes that start from one of this route's poles and leave it from a circuit after the existing ones.
    foreach (var id in Drawing.AllRoutes(db, tr))
    {
      var polyline = (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(id, OpenMode.ForRead);
      var head = Drawing.StartPoleOf(tr, polyline);
      if (!head.IsNull && poles.Values.Any(p => p.Id == head))
      {
        var other = Drawing.ReadRoute(tr, id, s);
        if (other != null && other.FromCircuit > linesBefore)
          Drawing.UpdateRouteData(tr, polyline, data => ShiftFromCircuit(data));
      }
    }

    string? note = null;
    foreach (var marked in plan.Marks)
    {
      // A planned mark with no matching pole on this route is skipped.
      if (!poles.TryGetValue(marked.Id, out var pole)) continue;
      var changed = false;
      // Consumers that name a circuit above the old count are moved to circuit 1.
      foreach (var consumer in pole.Consumers.Where(request.IsNewConsumer)) { consumer.Circuit = 1; changed = true; }
      //The mark follows the plan unless the pole's mark is locked.
      if (!marked.Missing && marked.To != pole.Mark && !pole.MarkLocked) { pole.Mark = marked.To; changed = true;
        // A variant index past the new mark's variant list drops back to 0. Variant 3 on a mark
        // with two variants becomes 0.
        if (App.Reference.Supports.TryGetValue(pole.Mark, out var newMark) && pole.Variant >= newMark.Variants.Count) pole.Variant = 0; }
      if (!string.IsNullOrEmpty(pole.MarkBefore) && App.Reference.Supports.TryGetValue(pole.MarkBefore, out var previous))
      {
        var counterpart = Ixdavel.Core.Placement.CircuitRules.Counterpart(previous, circuits, App.Reference, out note, null);
        if (counterpart is not null && counterpart.Mark != pole.MarkBefore) { pole.MarkBefore = counterpart.Mark; changed = true; }
      }
      // The pole is written only when a consumer, its mark or its earlier mark actually changed.
      if (changed) Drawing.UpdatePole(db, tr, pole, s);
    }

    var result = new System.Text.StringBuilder();
    // The route is read again so that the line names include the new circuit.
    result.AppendLine($"Добавлена ТП-{name} на {section}-й секции {line} на ПС {own.Name} ({Drawing.ReadRoute(tr, start, s).LineNames}).");
    if (standalone)
    {
      // The head is the first exit-cable head that resolves to a pole. When there is none, the
      // standalone check is skipped.
      var head = FeedChecks.ExitCables(db, tr, route).Values.Select(request.EndPole).FirstOrDefault(p => p is not null);
      if (head is not null)
      {
        var pole = Drawing.ReadPole(tr, head.Id);
        if (pole is not null)
        {
          var exit = Drawing.SupportClass(Drawing.ReadRoute(tr, start, s)).Item2;
          var rule = App.Reference.FindSupport("П", circuits, exit);
          // A missing rule, a mark that already matches and a locked pole only add a report line.
          // Only the last case re-marks the pole.
          if (rule is null) result.AppendLine($"Опора № {pole.Number}: в условных обозначениях нет опоры П на {circuits} цепей — на {circuits}-й ВЛ подберите её вручную.");
          else if (pole.Mark == rule.Mark) result.AppendLine($"Опора № {pole.Number}: {pole.Mark} — на ПС горизонтальное подключение, отдельная П-опора не нужна (h выбора {CableLayout.PoleRise(pole.Mark)?.Item2.ToString() ?? "?"} мм).");
          else if (pole.MarkLocked) result.AppendLine($"Опора № {pole.Number} ({pole.Mark}): помечена Дисп.exe, в схему не входит — на {circuits}-й ВЛ заменить её вручную на {rule.Mark} (h выбора {CableLayout.PoleRise(rule.Mark)?.Item2.ToString() ?? "?"} мм).");
          else
          {
              result.AppendLine($"Опора № {pole.Number}: {pole.Mark} → {rule.Mark} (на {circuits}-й ВЛ место для среднего провода, h выбора {CableLayout.PoleRise(rule.Mark)?.Item2.ToString() ?? "?"} мм).");
              pole.Mark = rule.Mark;
              if (App.Reference.Supports.TryGetValue(pole.Mark, out var newMark) && pole.Variant >= newMark.Variants.Count) pole.Variant = 0;
              Drawing.UpdatePole(db, tr, pole, s);
          }
        }
      }
    }
    // Only texts flagged for output are kept, with their placeholders filled in.
    foreach (var text in Ui.CircuitTexts.Describe(plan).Where(t => t.Item2))
    {
        result.AppendLine(text.Item1
            .Replace("{circuits}", $"{circuits}")
            .Replace("{step}", "—"));
    }
    if (action == Ui.CircuitPoleAction.AddPoles && plan.ExtraStations.Count > 0)
    {
      //A station in the middle of the section gets an ordinary support of the style the section already carries.
      var (sec, exit) = Drawing.SupportClass(Drawing.ReadRoute(tr, start, s));
      var span = App.Reference.FindSupport("Ord.", sec, exit) ?? throw new InvalidOperationException("В условных обозначениях нет подходящей опоры Ord.");
      foreach (var station in plan.ExtraStations)
      {
        // Stations are in meters and the polyline is in drawing units. With 0.5 m per unit, a
        // station at 120 m sits 240 units along the route.
        var point = model.GetPointAtDist(station / perUnit);
        var tangent = model.GetFirstDerivative(point);
        // The pole's rotation is the route's tangent angle at that point, in radians.
        AddPole(db, tr, s, span.Mark, point, start, Math.Atan2(tangent.Y, tangent.X));
      }
      // Poles are renumbered after all the inserts so the numbering follows the route order.
      var drawn = RenumberRoutePoles(db, tr, start, s);
      result.AppendLine($"Линия развита общей процедурой: {span.Mark} в {plan.ExtraStations.Count} вершине(й), место /—/ у каждой." + (drawn > 0 ? $" {drawn} столб(ов) без описания условлено общей процедурой." : ""));
    }
    else if (action == Ui.CircuitPoleAction.Replace)
    {
      //The line's own poles, read off the drawing; numbering continues from the first of them.
      var all = Drawing.OwnPolesOnRoute(db, tr, model, s);
      // NumberStyles.None rejects signs, spaces and suffixes. "12" continues from 12, while "12а"
      // or an empty list starts again from 1.
      var firstNo = all.Count > 0 && int.TryParse(all[0].Item1.Number, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 1;
      var beyond = Drawing.PlacePoles(db, tr, start, s, true, firstNo, out _, out var end, true);
      result.AppendLine($"Линия развита общей процедурой: переградка {beyond.Poles.Count} опор — цепочка встала впритык к {end}.");
      foreach (var warning in beyond.Warnings.Concat(beyond.Poles.SelectMany(p => p.Warnings))) result.AppendLine($"Внимание: {warning}");
    }
    // Spans are refreshed after every pole change so that lengths match the final positions.
    RefreshRouteSpans(db, tr, start, s);
    var spans = Drawing.Spans(db, tr, start, s).Count(sp => sp.Max is not null);
    result.AppendLine(spans > 0 ? $"Габариты участков переписаны ({spans} пролёт.)." : "Габариты участков переписаны.");
    result.Append($"Описание столбов {line} и состав ТП {name} переписаны по общей процедуре. Если линия не развита до вершины-гасителя — компл. ТП {name} допишите вручную.");
    foreach (var w in BuildRouteWarnings(Drawing.ReadRoute(tr, start, s), s)) result.Append("\n" + w);
    // The three-circuit note is used for any count of three or more.
    if (circuits >= 3 && App.Reference.CircuitNotes.TryGetValue(3, out var circuitNote))
      result.Append($"\nВ «Допфидера» записано: {circuitNote.Item1} — {circuitNote.Item2}.");
    return result.ToString();
  }

  /// <summary>
  /// The circuit marks the poles of <paramref name="route"/> take on when <paramref name="circuit"/> is added to it.
  /// </summary>
  internal static Ixdavel.Core.Placement.CircuitPlan PlanCircuit(
      Database db, Transaction tr, RouteInfo route, int circuit, string postCode, ProjectSettings s)
  {
    var model = (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(route.Id, OpenMode.ForRead);
    var poles = Drawing.OwnPolesOnRoute(db, tr, model, s);
    var spans = Drawing.Spans(db, tr, route.Id, s);
    var crossing = route.Circuits.Skip(1).Select(c => c.Number).ToList();
    // The post code is passed to the plan only when no other circuit besides the first remains.
    var same = route.Circuits.Skip(1).Where(c => c.Number != circuit).Select(c => c.Number).ToList();
    return Ixdavel.Core.Placement.CircuitRules.Plan(
      poles.Select(DelegateCache.Instance.CalcResultOf).ToList(), spans.Select(DelegateCache.Instance.SpanSection3).ToList(), crossing, same,
      App.Reference, count => Drawing.SpanLookup(db, tr, route.Id, count, s),
      same.Count == 0 ? postCode : null);
  }
}
