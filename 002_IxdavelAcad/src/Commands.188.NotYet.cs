// Members of Commands.188.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class RemoveCircuitContext
{
      internal string BuildSummary(int index) {
        var counter = new CircuitConsumerCounter { parent = this, index3 = index };
        try {
          using var tr = Database.TransactionManager.StartTransaction();
          RouteInfo route = Drawing.ReadRoute(tr, routeId, Settings);
          CircuitPlan plan = PlanCircuit(Database, tr, route, choices[counter.index3].Item1, choices[counter.index3].Item2, Settings);
          int affected = Drawing.OwnPolesOnRoute(Database, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), Settings)
            .Sum(counter.SumConsumersOnCircuit);
          tr.Commit();
          // Text is built after the commit, so the transaction is closed before formatting.
          List<string> lines = Ui.CircuitTexts.Describe(plan).Select(DelegateCache.Instance.CalcLineName).ToList();
          // The affected-consumers line appears only when at least one consumer on the chosen
          // circuit hangs on the route's own poles.
          if (affected > 0)
            lines.Add($"{StringTable.DQz()}{affected}{StringTable.DqA()}{route.LineName}{StringTable.GetString203()}");
          lines.Add(StringTable.Dqa());
          return string.Join(StringTable.GetString63(), lines);
        } catch (Exception e) {
          return e.Message;
        }
      }
}
}
}

