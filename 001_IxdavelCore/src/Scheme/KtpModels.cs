/*
 * Defines the plain data objects for one KTP sheet: KtpSheetModel gathers the input sources,
 * couplers, feeders, reserves, section loads and format settings, and KtpSheet holds the laid-out
 * result as a drawing with columns and bands. None of these classes contains logic. String and
 * nested-object properties start with initialised defaults, so they are null only if a caller
 * assigns null. Every collection is get-only and is filled in place rather than replaced.
 */
using System;
using System.Collections.Generic;

namespace Ixdavel.Core.Scheme
{
    /// <summary>Ввод КТП.</summary>
    public sealed class KtpSource
    {
        public string Id { get; set; } = Semantics.Core.E;
        public bool Generator { get; set; }
        public string Designation { get; set; } = Semantics.Core.E;
        /// <summary>
        /// Sections are numbered from 1 by default, matching the Section defaults on loads, columns
        /// and the coupler's first side.
        /// </summary>
        public int Section { get; set; } = 1;
        public string Type { get; set; } = Semantics.Core.E;
        public string Connection { get; set; } = Semantics.Core.E;
        public string Voltage { get; set; } = Semantics.Core.E;
        /// <summary>
        /// Null means no rating was given; it is never computed here.
        /// </summary>
        public double? SnKva { get; set; }
        public OneLineDevice Apparatus { get; set; } = new OneLineDevice();
        public bool Withdrawable { get; set; }
        public bool MotorDrive { get; set; }
        public RuInputMeter Meter { get; set; } = new RuInputMeter();
        public RuApparatus Release { get; set; } = new RuApparatus();
        public bool Rkn { get; set; }
    }

    /// <summary>Секционный аппарат.</summary>
    public sealed class KtpCoupler
    {
        /// <summary>
        /// By default a coupler joins sections 1 and 2.
        /// </summary>
        public int SectionA { get; set; } = 1;
        public int SectionB { get; set; } = 2;
        public OneLineDevice Apparatus { get; set; } = new OneLineDevice();
        public bool Withdrawable { get; set; }
        public bool MotorDrive { get; set; }
        public RuApparatus Release { get; set; } = new RuApparatus();
    }

    /// <summary>Нагрузка секции.</summary>
    public sealed class KtpSectionLoad
    {
        public int Section { get; set; } = 1;
        /// <summary>
        /// All four values are nullable and independent, with null meaning not given; nothing here
        /// derives one value from another.
        /// </summary>
        public double? Kw { get; set; }
        public double? Kva { get; set; }
        public double? CosPhi { get; set; }
        public double? CurrentA { get; set; }
        public string Emergency { get; set; } = Semantics.Core.E;
    }

    /// <summary>Входные данные листа КТП.</summary>
    public sealed class KtpSheetModel
    {
        public string TpName { get; set; } = Semantics.Core.E;
        public int Sections { get; set; } = 1;
        public List<KtpSource> Sources { get; } = new List<KtpSource>();
        public List<KtpCoupler> Couplers { get; } = new List<KtpCoupler>();
        public string Conductors { get; set; } = Semantics.Core.E;
        public string Shn { get; set; } = Semantics.Core.E;
        public List<OneLineFeeder> Feeders { get; } = new List<OneLineFeeder>();
        public List<RuReserve> Reserves { get; } = new List<RuReserve>();
        public List<KtpSectionLoad> Loads { get; } = new List<KtpSectionLoad>();
        /// <summary>
        /// The initializer indexes KtpFormat.All[0], so that list must be non-empty when a model is
        /// constructed, or the constructor throws.
        /// </summary>
        public KtpFormat Format { get; set; } = KtpFormat.All[0];
        /// <summary>
        /// FitFormat stays null unless assigned, so callers must check it before invoking. It takes
        /// two doubles and returns a KtpFormat.
        /// </summary>
        public Func<double, double, KtpFormat> FitFormat { get; set; }
        public string VoltageLabel { get; set; } = Semantics.Cyrillic.u400V;
        public bool Ats { get; set; }
        public bool FeedersWithdrawable { get; set; }
        /// <summary>
        /// Empty by default; it maps int keys to int values.
        /// </summary>
        public Dictionary<int, int> PanelLines { get; } = new Dictionary<int, int>();
        public string PanelType { get; set; } = Semantics.Core.E;
        public RuConfig Ru { get; set; } = new RuConfig();
        /// <summary>
        /// Keys are compared case-insensitively, unlike the ordinal dictionaries in KtpGraphics.
        /// </summary>
        public Dictionary<string, double> FrameA { get; } =
            new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Полоса листа.</summary>
    public sealed class KtpBand
    {
        public string Key { get; set; } = Semantics.Core.E;
        public string Title { get; set; } = Semantics.Core.E;
        public double Y { get; set; }
        public double H { get; set; }
    }

    public sealed class KtpColumn
    {
        /// <summary>
        /// String constants that name column kinds. Kind itself is a free string defaulting to
        /// Semantics.Core.EA.
        /// </summary>
        public const string Input = "input";
        public const string Line = "feeder";
        public const string Reserve = "reserve";
        public const string Tie = "coupler";
        public const string Generator = "generator";

        /// <summary>
        /// Source, Coupler and Feeder default to null, and nothing here enforces that exactly one
        /// of them is set.
        /// </summary>
        public KtpSource Source { get; set; }
        public KtpCoupler Coupler { get; set; }
        public OneLineFeeder Feeder { get; set; }
        public string Kind { get; set; } = Semantics.Core.EA;
        public int Section { get; set; } = 1;
        public double X { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        /// <summary>
        /// Both are nullable, and null leaves the value unset for the column.
        /// </summary>
        public double? ReserveA { get; set; }
        public string Pos { get; set; } = Semantics.Core.E;
        public bool? Withdrawable { get; set; }
        public int Panel { get; set; }
    }

    /// <summary>Готовая раскладка листа КТП.</summary>
    public sealed class KtpSheet
    {
        public OneLineDrawing Drawing { get; set; } = new OneLineDrawing();
        public List<KtpColumn> Columns { get; } = new List<KtpColumn>();
        public List<KtpBand> Bands { get; } = new List<KtpBand>();
        /// <summary>
        /// Rows is a separate list of the same KtpBand type, independent of Bands.
        /// </summary>
        public List<KtpBand> Rows { get; } = new List<KtpBand>();
        public double ColumnsLeft { get; set; }
        public double ColumnsRight { get; set; }
        /// <summary>
        /// Defaults to 1.0, meaning no scaling unless changed.
        /// </summary>
        public double BandScale { get; set; } = 1.0;
    }
}
