using System.Text;

namespace Ixdavel.Acad;

// Body of the NZ_DIAG_POLE diagnostic dump of Commands.ServiceLoadsDiag.cs.
public partial class Commands
{
    /// <summary>NZ_DIAG_POLE: the picked pole's record: mark, statuses, route and consumers.</summary>
    private static void BuildReport2()
    {
        var doc = Doc;
        var pole = PickPole(doc, "опоры для отчёта");
        if (pole is null) return;
        var sb = new StringBuilder();
        sb.AppendLine($"Опора {pole.Number}: {pole.Mark}");
        sb.AppendLine($"Состояние: {LineStatus.Title(pole.StatusOwn)}; после опоры: {LineStatus.Title(pole.StatusAfter)}");
        sb.AppendLine($"Трасса: {(pole.RouteId.IsNull ? "—" : pole.RouteId.Handle.ToString())}");
        sb.AppendLine($"Потребителей: {pole.Consumers.Count}");
        foreach (var c in pole.Consumers)
            sb.AppendLine($"  {(c.Name.Length > 0 ? c.Name : Ixdavel.Core.Loads.ConsumerText.KindName(c.Kind))}: {(c.PowerKw is double kw ? App.Num(kw) : "—")} кВт × {c.Count}");
        Report(sb.ToString().TrimEnd());
    }
}
