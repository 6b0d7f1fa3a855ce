using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

// Helpers of the self-test NZ_SELFTEST_EK3 (Commands.KlDocsAndCalcTests.cs).
public partial class Commands
{
    /// <summary>What a calculation check verifies, as the self-test tells them apart.</summary>
    private enum CheckType
    {
        Other,
        /// <summary>The earthing verdict (statuses Separate / NotSource belong only to it).</summary>
        Ground,
        /// <summary>The protection (breaker) check: its source is the reference's protection source.</summary>
        Breaker
    }

    private static CheckType KindOf(CheckLine check) =>
        check.Status is CheckStatus.Separate or CheckStatus.NotSource ? CheckType.Ground
        : check.Source.Length > 0 && check.Source == NetCalc.Reference.ProtectionSource ? CheckType.Breaker
        : CheckType.Other;

    /// <summary>The numbers of the trench sections (ТК) the line is laid through.</summary>
    private static List<int> LinePath(KlPlan plan, KlLineRecord line)
    {
        string key = CableLayout.HandleOf(line.Id);
        return plan.Segments.Where(seg => seg.Cables.Any(c => c.LineId == key))
            .Select(seg => seg.SectionNo).Distinct().OrderBy(n => n).ToList();
    }

    /// <summary>The candidate's current exceeds its allowed current.</summary>
    private static bool Overheats(CableLayout.SectionCandidate candidate) =>
        candidate.AllowableA is double allowed && candidate.CurrentA > allowed;

    /// <summary>
    /// The substation's calculation as one result: the checks and segments of all its lines,
    /// in the order EkScheme.Calc gives them.
    /// </summary>
    private static CalcResult ComputeCalcResult(Database db, Transaction tr, ProjectSettings s, TpRecord tp)
    {
        var all = EkScheme.Calc(db, tr, s, tp, CableLayout.Plan(db, tr, s));
        var result = new CalcResult { LineName = tp.Name, SourceId = CableLayout.HandleOf(tp.Id) };
        foreach (var (_, r) in all)
        {
            result.Checks.AddRange(r.Checks);
            result.Segments.AddRange(r.Segments);
        }
        return result;
    }
}
