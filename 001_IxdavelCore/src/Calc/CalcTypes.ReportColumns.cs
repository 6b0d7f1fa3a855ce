using System.Linq;

namespace Ixdavel.Core.Calc
{
    // Values of the calculation report's segment table (Commands.CalcReport in the plug-in). The
    // calculator does not fill the plain ones yet: they read as zero, false or empty until it does.
    public sealed partial class SegmentResult
    {
        /// <summary>Номер участка; к нему привязаны вводы (<see cref="ServiceResult.Segment"/>).</summary>
        public int Number { get; set; }
        public string LineType { get; set; } = "";
        public string PoleType { get; set; } = "";
        /// <summary>Марка провода или кабеля участка.</summary>
        public string Cable => WireText;
        public bool Precise { get; set; }
        public bool SPrime { get; set; }
        public bool Sav { get; set; }
        /// <summary>Допустимый ток участка задан вручную.</summary>
        public bool AmOverridden { get; set; }
        public double ITableA { get; set; }
        public double SumM0 { get; set; }
        public double KSigma { get; set; }
        public double Ms0 { get; set; }
        public double M2Sigma { get; set; }
        public double R0 { get; set; }
        public double AddCoef { get; set; }
        public double MCoef { get; set; }
        public double R0K { get; set; }
        public double UkKv { get; set; }
        /// <summary>Индуктивное сопротивление участка, Ом.</summary>
        public double Xsr => XOhm;
        /// <summary>Активное сопротивление участка, Ом.</summary>
        public double Rsr => ROhm;
        public double Zph { get; set; }
        public double ZphK { get; set; }
        public double Xs { get; set; }
        public double Rs { get; set; }
        public double UkPercent { get; set; }
        /// <summary>Наименьший ток однофазного КЗ в конце участка: при нагретом проводе, если он посчитан.</summary>
        public double IkMinA => Ik1HotA ?? Ik1A ?? 0;
    }

    public sealed partial class ServiceResult
    {
        /// <summary>Номер участка-ответвления, к которому присоединён ввод; 0 — ввод от узла.</summary>
        public int Segment { get; set; }
    }

    public sealed partial class CalcResult
    {
        /// <summary>Участок линии с наименьшим током однофазного КЗ; null — токи КЗ не посчитаны.</summary>
        public SegmentResult ShortCircuit =>
            Segments.Where(s => s.Ik1A != null).OrderBy(s => s.Ik1A.Value).FirstOrDefault();
    }

    public sealed partial class LoadResult
    {
        /// <summary>Момент нагрузки, кВт·м.</summary>
        public double MomentKwm { get; set; }
    }
}
