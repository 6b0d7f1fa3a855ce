using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands
{
    // The files of the P211 regression run: the plan it saves in the temp folder, and the names
    // of its two modes (comparing against a saved plan, or writing one from the default TP).
    private static class OpusStructureExact
    {
        public const string RegressionPlan = "ixdavel_p211_plan.txt";

        public static class AutoPlanRow { public const string Name = "автоплан"; }

        public static class DefaultTpRow { public const string Name = "default"; }
    }

    // Catalogue key of the breaker series the P211 check must not find on a changed line.
    private const string KiskiiSeriesKey = "KISKII_020_630_PL";

    // The catalogue breaker series of a feeder; null when the catalogue holds none for it.
    private static BreakerInfo FeederBreaker(FeederData f) => CableLayout.SeriesOf(f);

    // One line of the TP table for the report: name, target, bus, cable, feeder, calculated values
    // and whether the row is locked.
    private static string DescribeLineRow(CableLayout.TpLineRow r) =>
        $"{r.Name} → {r.To}: ш.{r.Bus} {r.CableText} | {CableLayout.FeederText(r.Feeder)} | I {App.Num(r.CurrentA)} А"
        + $" Iдоп {(r.AllowA is double a ? App.Num(a) : "—")} ΔU {(r.DeltaU is double u ? App.Num(u) : "—")}"
        + $" Iкз1 {(r.Ik1 is double k ? App.Num(k) : "—")}{(r.Locked ? " [закреплено]" : "")}";
}
