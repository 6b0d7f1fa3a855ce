using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Kl
{
    /// <summary>Odcinek kanału – część jednej nitki między dwoma kilometrażami.</summary>
    public sealed partial class TrenchSegment
    {
        public bool Own { get; set; }
        public int Slot { get; set; }
        public string TrenchId { get; set; } = CoreStringTable.C();
        public string TrenchName { get; set; } = CoreStringTable.C();
        public double AxisOffsetMm { get; set; }
        public int Slots { get; set; } = 1;
        public int SectionNo { get; set; }
        /// <summary>Ordering key of the section the segment belongs to: its section number.</summary>
        public int SectionGroup => SectionNo;
        public string Section { get; set; } = CoreStringTable.C();
        /// <summary>Nagłówek: nazwa odcinka, a bez niej nazwa nitki.</summary>
        public string Title => Section.Length > 0 ? Section : (Own ? CoreStringTable.tS() : CoreStringTable.C()) + TrenchName;
        public double FromM { get; set; }
        public double ToM { get; set; }
        public double ExtraM { get; set; }
        /// <summary>
        /// Negative spans (ToM before FromM) count as zero before ExtraM is added, so ExtraM alone
        /// can make LengthM positive. With FromM 120, ToM 100 and ExtraM 5, the length is 5 m.
        /// </summary>
        public double LengthM => Math.Max(0, ToM - FromM) + ExtraM;
        public bool AtCrossing { get; set; }
        public string CrossingNote { get; set; } = CoreStringTable.C();
        public List<CableOccupancy> Cables { get; } = new List<CableOccupancy>();
        public int CableCount => Cables.Sum(b => b.Count);
        /// <summary>
        /// Distinct line ids are counted, so several occupancies of one line count once, while
        /// CableCount adds their Count values.
        /// </summary>
        public int LineCount => Cables.Select(b => b.LineId).Distinct().Count();
        /// <summary>Ids of the lines laid in the segment, each once, in the order of their cables.</summary>
        public List<string> Colors => Cables.Select(b => b.LineId).Distinct().ToList();
        public int ReservePipes { get; set; }
        public double ReservePipeOuterMm { get; set; }
        public TrenchType? SectionType { get; set; }

        public double? MaxDiameterMm { get; set; }
        public TrenchType? Type { get; set; }
        public string TypeSource { get; set; } = CoreStringTable.C();
        public bool Custom { get; set; }
        public int WidthMm { get; set; }
        public int TrenchDepthMm { get; set; }
        public double DepthM { get; set; }
        public double DigM3 { get; set; }
        public double BackfillM3 { get; set; }
        public double SandM3 { get; set; }
        public double SlopeM { get; set; }
        public string SlopeSource { get; set; } = CoreStringTable.C();
        /// <summary>Szerokość u góry.</summary>
        public double TopWidthMm => WidthMm + 2 * SlopeM * TrenchDepthMm;
        public string SlopeSoil { get; set; } = CoreStringTable.C();
        /// <summary>What the slope rests on: the soil when one is named, else the source of the slope.</summary>
        public string SlopeNote => SlopeSoil.Length > 0 ? SlopeSoil : SlopeSource;
        /// <summary>Metres of the segment where a crossing stands in for the trench.</summary>
        public double CrossSubstitutedM { get; set; }
        public double BricksPcs { get; set; }
        public double SlabsPcs { get; set; }
        public string Protection { get; set; } = CoreStringTable.HN();
        public string ProtectionSource { get; set; } = CoreStringTable.C();
        public int MinDepthMm { get; set; }
        public string SlabSize { get; set; } = CoreStringTable.C();
        public List<int> TapeWidthsMm { get; } = new List<int>();
        public double TapeM { get; set; }

        /// <summary>Szerokości taśm od najszerszej, z liczbą taśm przy powtórzeniach.</summary>
        public string TapeText => TapeWidthsMm.Count == 0 ? CoreStringTable.C()
            : string.Join(CoreStringTable.kx(), TapeWidthsMm.GroupBy(w => w)
                .OrderByDescending(g => g.Key)
                .Select(g => (g.Count() > 1 ? g.Count().ToString() + CoreStringTable.Zd() : CoreStringTable.C()) + g.Key.ToString())) + CoreStringTable.J();
        public string NoTapeWhy { get; set; } = CoreStringTable.C();
        public double PipeM { get; set; }
        public string DeepWhy { get; set; } = CoreStringTable.C();
        /// <summary>Długość taśmy każdej szerokości: liczba taśm × długość odcinka.</summary>
        public IEnumerable<(int Width, double LengthM)> TapeByWidth
            => TapeWidthsMm.GroupBy(w => w).Select(g => (g.Key, g.Count() * LengthM));
        public TrenchType? BaseType { get; set; }
        /// <summary>
        /// Only a positive OverfullOver marks the segment overfull. Zero or negative values leave
        /// OverfullNote empty.
        /// </summary>
        public bool Overfull => OverfullOver > 0;
        public int OverfullOver { get; set; }
        public string OverfullNote => Overfull ? string.Format(CoreStringTable.ts(), OverfullOver) : CoreStringTable.C();
        /// <summary>
        /// A set Type wins. Otherwise BaseType's name gets a suffix, and then Custom decides
        /// between two fixed texts.
        /// </summary>
        public string TypeTitle => Type?.Name
                                   ?? (BaseType != null ? BaseType.Name + CoreStringTable.tt()
                                   : Custom ? CoreStringTable.tT() : CoreStringTable.C());
        public double? AmpacityK { get; set; }
        public string AmpacitySource { get; set; } = CoreStringTable.C();
        public List<string> Warnings { get; } = new List<string>();
        /// <summary>
        /// A segment of a line's own trench whose cables lie flat in earth, none in a pipe: the
        /// trench under the pieces laid in the ground outside every shared trench.
        /// </summary>
        public bool Flat => Own && !Cables.Any(c => c.InPipe);
    }

    public sealed partial class TkSection
    {
        public int Number { get; set; }
        /// <summary>
        /// Numbers of zero or below mean an unnumbered section, which gets an empty name.
        /// </summary>
        public string Name => Number <= 0 ? CoreStringTable.C() : CoreStringTable.tU() + Number.ToString(CultureInfo.InvariantCulture);
        public bool Own { get; set; }
        public string TrenchId { get; set; } = CoreStringTable.C();
        public string TrenchName { get; set; } = CoreStringTable.C();
        /// <summary>The section lies in an existing trench.</summary>
        public bool Existing { get; set; }
        /// <summary>Label written on the plan by hand; null when the section shows its name.</summary>
        public string Label { get; set; }
        /// <summary>Name the sections of one trench share and are ordered by: the trench name.</summary>
        public string Prefix => TrenchName;
        public int Slot { get; set; }
        public double FromM { get; set; }
        public double ToM { get; set; }
        /// <summary>
        /// Unlike the segment length, a section adds no extra metres, and a reversed range gives
        /// zero.
        /// </summary>
        public double LengthM => Math.Max(0, ToM - FromM);
        public List<TrenchSegment> Segments { get; } = new List<TrenchSegment>();
        /// <summary>
        /// One line of the section summary: number, trench, slot, ends in metres (two decimals)
        /// and the own-trench flag, so any change of a section changes the summary.
        /// </summary>
        public string Export() => string.Join(";", Number.ToString(CultureInfo.InvariantCulture), TrenchId,
            Slot.ToString(CultureInfo.InvariantCulture), FromM.ToString("0.00", CultureInfo.InvariantCulture),
            ToM.ToString("0.00", CultureInfo.InvariantCulture), Own ? "1" : "0");
        /// <summary>
        /// Set when a TkPin fixes where this section starts.
        /// </summary>
        public bool Pinned { get; set; }
    }

    public sealed class TkPin
    {
        public int Number { get; set; }
        public int Slot { get; set; }
        public double StationM { get; set; }
        public string TrenchId { get; set; } = CoreStringTable.C();
    }
}
