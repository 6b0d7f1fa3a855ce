/*
 * Plain data holders for section optimization: OptimizeOptions carries the limits and callbacks,
 * each OptimizedLine records one line's chosen sections, measurements and problems, and
 * OptimizedVariant groups lines and derives its totals from them on every read. ServiceChange
 * describes one change that applies to the listed nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Calc
{
    public sealed class OptimizeOptions
    {
        public int MinSection { get; set; }

        public string MinSectionSource { get; set; } = CoreStringTable.C();

        public double LossLimitPercent { get; set; }

        /// <summary>
        /// Defaults to 3 unless a caller sets it.
        /// </summary>
        public int MaxSections { get; set; } = 3;

        public string MaxSectionsSource { get; set; } = CoreStringTable.C();

        public List<int> Row { get; set; } = new List<int>();

        public Func<int, double?> MaxSpanM { get; set; }

        public bool KeepSpans { get; set; } = true;

        public Func<int, int, bool> WireExists { get; set; }

        public bool FixServices { get; set; } = true;
    }

    public sealed class ServiceChange
    {
        public List<string> NodeIds { get; } = new List<string>();

        public string Title { get; set; } = CoreStringTable.C();

        public string From { get; set; } = CoreStringTable.C();

        public string To { get; set; } = CoreStringTable.C();

        public string Reason { get; set; } = CoreStringTable.C();

        public int Phases { get; set; }

        public int Section { get; set; }
    }

    public sealed class OptimizedLine
    {
        public string LineName { get; set; } = CoreStringTable.C();

        public CalcInput Input { get; set; } = new CalcInput();

        public CalcResult Result { get; set; } = new CalcResult();

        public Dictionary<string, int> Sections { get; } = new Dictionary<string, int>();

        public List<string> AnchorPoles { get; } = new List<string>();

        public List<string> SpansOverMax { get; } = new List<string>();

        /// <summary>
        /// A SortedDictionary, so enumerating it yields entries in ascending section order.
        /// </summary>
        public SortedDictionary<int, double> LengthBySection { get; } = new SortedDictionary<int, double>();

        public double VolumeDm3 { get; set; }

        public double MaxLossPercent { get; set; }

        public string MaxLossAt { get; set; } = CoreStringTable.C();

        public double? MinIk1A { get; set; }

        public string MinIk1At { get; set; } = CoreStringTable.C();

        public double? MaxApparatusA { get; set; }

        public List<string> Failures { get; } = new List<string>();

        public List<string> ServiceIssues { get; } = new List<string>();

        public List<ServiceChange> ServiceChanges { get; } = new List<ServiceChange>();
    }

    public sealed class OptimizedVariant
    {
        public string Title { get; set; } = CoreStringTable.C();

        public SectionChangeMode? Mode { get; set; }

        public List<OptimizedLine> Lines { get; } = new List<OptimizedLine>();

        public bool IsProbe { get; set; }

        public List<string> Failures { get; } = new List<string>();

        public List<string> Notes { get; } = new List<string>();

        /// <summary>
        /// Rebuilt on each read from the lines. Distinct drops an issue text repeated across lines.
        /// The result is a fresh list, so adding to it leaves the lines unchanged.
        /// </summary>
        public List<string> ServiceIssues => this.Lines.SelectMany(line => line.ServiceIssues).Distinct().ToList();

        /// <summary>
        /// Unlike ServiceIssues, this keeps duplicates and follows line order; it is also a fresh
        /// list on each read.
        /// </summary>
        public List<ServiceChange> ServiceChanges => this.Lines.SelectMany(line => line.ServiceChanges).ToList();

        /// <summary>
        /// True only when the variant has no failures of its own, has at least one line, and no
        /// line has failures. A variant with no lines is never feasible.
        /// </summary>
        public bool Feasible
        {
            get
            {
                if (this.Failures.Count == 0 && this.Lines.Count > 0) { return this.Lines.All(line => line.Failures.Count == 0); }
                return false;
            }
        }

        /// <summary>
        /// Merges every line's section values, removes duplicates and sorts ascending: lines using
        /// {70, 16} and {70, 35} give [16, 35, 70].
        /// </summary>
        public List<int> DistinctSections => this.Lines.SelectMany(line => line.Sections.Values).Distinct().OrderBy(section => section).ToList();

        public double VolumeDm3 => this.Lines.Sum(line => line.VolumeDm3);

        public int AnchorPoles => this.Lines.Sum(line => line.AnchorPoles.Count);

        public int SpansOverMax => this.Lines.Sum(line => line.SpansOverMax.Count);

        public double MaxLossPercent
        {
            get
            {
                // Max throws on an empty sequence, so no lines yields 0 instead.
                if (this.Lines.Count != 0) { return this.Lines.Max(line => line.MaxLossPercent); }
                return 0d;
            }
        }

        public double? MinIk1A
        {
            get
            {
                // Min over nullable doubles skips nulls, and DefaultIfEmpty supplies null when no
                // line has a value: 120, none and 95 give 95, and no values give null.
                return this.Lines.Where(line => line.MinIk1A.HasValue).Select(line => line.MinIk1A).DefaultIfEmpty().Min();
            }
        }
    }
}
