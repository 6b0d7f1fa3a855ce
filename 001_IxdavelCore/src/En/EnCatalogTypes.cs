using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.En
{
    /// <summary>Normative mean illuminance (and luminance where given) of one street or area category.</summary>
    public sealed class LightNorm
    {
        public string Key { get; set; } = "";
        public string Group { get; set; } = "";
        public string GroupTitle { get; set; } = "";
        public string Name { get; set; } = "";
        public double EAvgLx { get; set; }
        public double? LuminanceCdM2 { get; set; }
        public string Source { get; set; } = "";
        public string Note { get; set; } = "";
    }

    /// <summary>One line of the designer's checklist for an outdoor lighting project.</summary>
    public sealed class ChecklistItem
    {
        public string Key { get; set; } = "";
        public string Text { get; set; } = "";
        public string Source { get; set; } = "";
    }

    /// <summary>One height of a pole series with its catalogue data.</summary>
    public sealed class PoleSize
    {
        public double HeightM { get; set; }
        public double? BuriedM { get; set; }
        public double? BottomDiameterMm { get; set; }
        public double? MassKg { get; set; }
        /// <summary>Wall thickness as printed in the catalogue, e.g. "8/5".</summary>
        public string WallMm { get; set; } = "";
        /// <summary>Anchor (foundation bolt set) mark for a flanged pole.</summary>
        public string Anchor { get; set; } = "";
        /// <summary>Foundation block mark.</summary>
        public string Block { get; set; } = "";
        /// <summary>Own mark of the size; empty when the series builds it from its marking and the height.</summary>
        public string Mark { get; set; } = "";
    }

    /// <summary>A pole series of one manufacturer's catalogue with its sizes.</summary>
    public sealed class PoleSeries
    {
        /// <summary>Mount value of a flanged pole (set on a foundation); any other value is a welded or buried pole.</summary>
        public const string FlangeMount = "flange";

        public string Key { get; set; } = "";
        public string Name { get; set; } = "";
        public string Designation { get; set; } = "";
        public string Manufacturer { get; set; } = "";
        public string Shape { get; set; } = "";
        public string Mount { get; set; } = "";
        public string PagesDir { get; set; } = "";
        public string Kind { get; set; } = "";
        public string BracketGroup { get; set; } = "";
        /// <summary>Built-in bracket (luminaire arm) of the pole; empty when the pole takes a separate bracket.</summary>
        public string BuiltinLuminaire { get; set; } = "";
        public string Tu { get; set; } = "";
        public int Page { get; set; }
        public string HatchMm { get; set; } = "";
        public List<string> Notes { get; } = new List<string>();
        public List<PoleSize> Sizes { get; } = new List<PoleSize>();

        /// <summary>The pole carries its bracket itself, so no separate bracket is chosen.</summary>
        public bool Builtin => BuiltinLuminaire.Length > 0;

        /// <summary>Flanged pole: it stands on a foundation item (anchor or block).</summary>
        public bool Flange => string.Equals(Mount, FlangeMount, StringComparison.OrdinalIgnoreCase);

        /// <summary>Marking of the series in the bill: its designation, else its name.</summary>
        public string Marking => Designation.Length > 0 ? Designation : Name;

        /// <summary>Size of the given height (to 1 cm), null when the series has no such height.</summary>
        public PoleSize Size(double heightM) => Sizes.FirstOrDefault(s => Math.Abs(s.HeightM - heightM) < 0.005);

        /// <summary>Mark of one size: its own mark, else the series marking with the height, e.g. "ОГК-8".</summary>
        public string MarkOf(PoleSize size) => size.Mark.Length > 0
            ? size.Mark
            : Marking + "-" + size.HeightM.ToString("0.##", System.Globalization.CultureInfo.GetCultureInfo("ru-RU"));
    }

    /// <summary>A bracket (arm) for lamps, from one bracket group of the catalogue.</summary>
    public sealed class Bracket
    {
        public string Group { get; set; } = "";
        public string ForSeries { get; set; } = "";
        public int Page { get; set; }
        public string PagesDir { get; set; } = "";
        public double? TiltDeg { get; set; }
        public string Mark { get; set; } = "";
        /// <summary>Reach (outreach) of the arm, m.</summary>
        public double ReachM { get; set; }
        public double HeightM { get; set; }
        public double MassKg { get; set; }
        public int Arms { get; set; } = 1;
        public double? TipMm { get; set; }
        /// <summary>The number of arms is taken from the drawing of the catalogue, not stated in it.</summary>
        public bool ArmsFromDrawing { get; set; }
        /// <summary>Key the poles name the bracket by: its mark.</summary>
        public string Key => Mark;
    }

    /// <summary>An inlet panel (fuse/breaker board in the pole door) of one panel family.</summary>
    public sealed class InletPanel
    {
        public string Family { get; set; } = "";
        public string Mark { get; set; } = "";
        public string Protection { get; set; } = "";
        public int Devices { get; set; } = 1;
        public double? RatedA { get; set; }
        /// <summary>Terminals as printed, e.g. "5×16".</summary>
        public string Terminals { get; set; } = "";
        public int CableMaxCores { get; set; }
        public double CableMaxMm2 { get; set; }
        public double? CableMinMm2 { get; set; }
        public double? MassKg { get; set; }
        public string ForPoles { get; set; } = "";
        public double? BottomDiameterExactMm { get; set; }
        public double? BottomDiameterMinMm { get; set; }
        public double? InnerDiameterOverMm { get; set; }
        public bool Wide { get; set; }
        public int Page { get; set; }
        public string PagesDir { get; set; } = "";
    }

    /// <summary>A foundation item (bored pile, screwed or block foundation, anchor set) for flanged poles.</summary>
    public sealed class FoundationItem
    {
        public string Kind { get; set; } = "";
        public double? HeightFromM { get; set; }
        public double? HeightToM { get; set; }
        public double? HeightOverM { get; set; }
        public double? DepthMm { get; set; }
        public double? BoreDiameterMm { get; set; }
        public double? ConcreteM3 { get; set; }
        public string ConcreteClass { get; set; } = "";
        public int Page { get; set; }
        public string PagesDir { get; set; } = "";
        public double? MassKg { get; set; }
        public string MassNote { get; set; } = "";
        public List<string> Marks { get; } = new List<string>();

        /// <summary>Identity of the item in the reference: its kind and marks.</summary>
        public string Id => Kind + ":" + string.Join("/", Marks);

        /// <summary>
        /// Whether the item takes a pole of the given height: up to HeightOverM ("for poles up to"),
        /// else within From..To inclusive, else not above To; an item with no bound takes none.
        /// </summary>
        public bool Fits(double heightM)
        {
            if (HeightOverM is double over) return heightM <= over + 1e-9;
            if (HeightFromM is double from && HeightToM is double to) return heightM >= from - 1e-9 && heightM <= to + 1e-9;
            if (HeightToM is double t) return heightM <= t + 1e-9;
            return false;
        }
    }
}
