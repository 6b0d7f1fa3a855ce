using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Calc
{
    // Counts of the calculation summary in the drawing update scan (Commands.BuildItems).
    public sealed partial class CalcResult
    {
        /// <summary>Проверки линии, которые не проходят.</summary>
        public List<CheckLine> Violations => Checks.Where(c => c.Status == CheckStatus.Fail).ToList();

        /// <summary>Узлы (концы участков), к которым не приходит нагрузка.</summary>
        public List<string> UnderloadedNodes => Segments.Where(s => s.Load.Kw <= 0).Select(s => s.ToId).ToList();
    }
}
