/*
 * Data types nested in the static partial CableLayout class: pipe runs and places in trenches with
 * their reserve pipes, a grouper that turns cable lengths into installation rows, options and
 * result rows for a mass cable pick, ampacity check results, existing trench marks, and TpLineRow
 * rows. Most members are plain fields. The logic sits in a few computed members: pipe lengths and
 * shortfall, CableGrouper.BuildRows, the unlock checks of MassPickOptions, and the change
 * detection and text of TpLineRow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
namespace Ixdavel.Acad;
public static partial class CableLayout
{
    /// <summary>
    /// Одна труба в траншее. PipeLengthM — длина по документу плюс запас PipeEndsM с каждого конца.
    /// </summary>
    public sealed partial class PipeRun
    {
        public int Count { get; set; } = 1;
        public PipeChoice Choice { get; set; } = new();
        public string TrenchName { get; set; } = "";

        /// <summary>
        /// ProfileLengthM takes precedence over LengthM whenever it is non-null.
        /// </summary>
        public double DocLengthM => ProfileLengthM ?? LengthM;

        public double PipeEndsM { get; set; }
        /// <summary>
        /// Ends are added at both sides, so a 12 m document length with PipeEndsM 0.5 gives a 13 m
        /// pipe.
        /// </summary>
        public double PipeLengthM => DocLengthM + 2 * PipeEndsM;
        /// <summary>
        /// The default of -1 marks a reserve that has not been set.
        /// </summary>
        public int Reserve { get; set; } = -1;
        public string Transport { get; set; } = "";
        public bool FromCrossing { get; set; }
        public ClosedCrossing? Closed { get; set; }
        public double DepthM { get; set; }
        public bool Floor { get; set; }
    }

    public sealed class PipePlace
    {
        public List<PipeRun> Runs = new();
        /// <summary>
        /// Throws when Runs is empty, and Metres reads it, so a place needs at least one run before
        /// Metres is read, even with no reserve.
        /// </summary>
        public PipeRun First => Runs[0];

        public int Reserve;
        /// <summary>
        /// A negative Reserve, such as the -1 default of a run, counts as zero reserve pipes.
        /// </summary>
        public int ReserveCount => Math.Max(0, Reserve);
        /// <summary>
        /// Worked Short: Need 5, Cables 2 and Reserve -1 give 5 - 2 - 0 = 3 missing pipes.
        /// </summary>
        public int Cables, Need;
        /// <summary>Metres of the reserve pipes: one pipe length (with its ends) per reserve pipe.</summary>
        public double Metres => ReserveCount * First.PipeLengthM;
        /// <summary>Pipes the place lacks against the pipes it needs; 0 when cables and reserve cover them.</summary>
        public int Short => Math.Max(0, Need - Cables - ReserveCount);
    }

    public sealed class ReservePipes
    {
        public string Column = "", Note = "";
        public PipeInfo Pipe = null!;
        public int Count;
        /// <summary>
        /// Total length is one pipe's length times the number of pipes.
        /// </summary>
        public double TotalM => LengthM * Count;
        public double LengthM;
        public double FromM, ToM;
        public PipeRun? Run;
        public bool Closed;
    }

    internal sealed class CableGrouper
    {
        /// <summary>
        /// Holds one entry per added cable piece; entries with the same sheet, mark, cores and
        /// section are merged only when BuildRows runs.
        /// </summary>
        private readonly List<(string Sheet, string Cable, int Cores, int Section, double Meter)> _items = new();
        public void Add2(string sheet, string cable, int cores, int section, double meters) => _items.Add((sheet, cable, cores, section, meters));
        /// <summary>
        /// The descending sort followed by Reverse yields ascending section order. Pieces of 1250 m
        /// and 300 m in one group sum to 1.55 km, rounded to 6 decimals. When the reference has no
        /// such mark, Name falls back to the mark and cores x section, and Designation is empty.
        /// MassKg stays null when no size matches.
        /// </summary>
        public IEnumerable<(string Sheet, InstallationRow Row)> BuildRows(KlReference rf) => _items.GroupBy(x => (x.Sheet, x.Cable, x.Cores, x.Section)).OrderByDescending(g => g.Key.Section).Select(g =>
        {
            CableMark? cm = rf.Cable(g.Key.Cable);
            CableSize? cs = cm?.Size(g.Key.Section, g.Key.Cores);
            return (g.Key.Sheet, new InstallationRow
            {
                Name = cm?.SpecName(g.Key.Cores, g.Key.Section) ?? $"{g.Key.Cable} {g.Key.Cores}x{g.Key.Section}",
                Designation = cm == null ? "" : cm.SpecMark + " " + CableLayout.NormalizeText(cm.Standard),
                Unit = "км", Qty = Math.Round(g.Sum(x => x.Meter) / 1000, 6), MassKg = cs?.MassKgPerKm, Note = ""
            });
        }).Reverse();
    }

    public sealed class MassPickOptions
    {
        public string? Mark;
        public int? Cores;
        public bool UnlockAllCable;
        public bool UnlockAllFeeder;
        /// <summary>
        /// A key listed in Unlocked frees both the cable and the feeder. A key in UnlockedCable
        /// frees only the cable.
        /// </summary>
        public bool CableFree(string key) => UnlockAllCable || Unlocked.Contains(key) || UnlockedCable.Contains(key);
        public bool FeederFree(string key) => UnlockAllFeeder || Unlocked.Contains(key) || UnlockedFeeder.Contains(key);

        public bool WithUnz = true;

        /// <summary>
        /// Together with MaxSection this sets an inclusive range, 4 to 240 by default, checked by
        /// FeederAllows.
        /// </summary>
        public int MinSection = 4;

        public int MaxSection = 240;
        /// <summary>The section lies within the allowed range.</summary>
        public bool FeederAllows(int section) => section >= MinSection && section <= MaxSection;

        public string Maker = "XLPE";

        /// <summary>
        /// Uses an ordinal comparer, so keys must match exactly, including letter case.
        /// </summary>
        public HashSet<string> Unlocked = new(StringComparer.Ordinal);
        public HashSet<string> UnlockedCable = new(StringComparer.Ordinal);
        public HashSet<string> UnlockedFeeder = new(StringComparer.Ordinal);
        /// <summary>
        /// True as soon as any global flag is set or any of the three key sets is non-empty.
        /// </summary>
        public bool AnyUnlock => UnlockAllCable || UnlockAllFeeder || Unlocked.Count > 0 || UnlockedCable.Count > 0 || UnlockedFeeder.Count > 0;
    }

    public sealed class MassPickRow
    {
        public ObjectId LineId;
        public string Key = "", Name = "", To = "", Now = "", Proposed = "", Would = "", Reason = "";
        /// <summary>Number of the pole the line starts at, when it starts at one; rows are listed by it.</summary>
        public string Pole = "";
        public double CurrentA;
        public double? DeltaU, Ik1;
        public int Cores, Section;
        public FeederData? Feeder;
        public bool Passes, Skipped;
        public bool SectionLocked, FeederLocked;
        public bool CableManual, FeederManual;
        public bool Changes;
        public string Need = "";
        public string PairName = "";
        public string Warn = "";
        public string Mark = "";
        public int Parallel = 1;
        public List<string> Why = new();
    }

    private sealed class AmpacityEvaluation
    {
        public double CurrentA;
        public double? DeltaU, Ik1;
        public bool InCalc;
        public double? UpDu;
        public string UpAt = "", UpLine = "";
        public double Limit;
        public double? AllowA;
        public bool KzPass, KzFail, KzOpen, Kz3Fail, Kz5Fail;
        public readonly List<string> Fails = new(), Open = new(), OwnOpen = new();
        public string Need = "";
    }

    internal sealed class ExistingTkMark
    {
        public int Number;
        public int Slot;
        public double X, Y;
        public string TrenchId = "";
    }

    public sealed class TpLineRow
    {
        public ObjectId LineId;
        public string Key = "", Name = "", To = "", Root = "";
        public string PairKey = "", PairName = "";
        public int Bus = 1;
        public bool Locked;
        public int OrigCores, OrigSection;
        public bool OrigLocked;
        public double CurrentA;
        public double? AllowA, DeltaU, Ik1, Limit;
        public bool InCalc, KzPass, KzFail, KzOpen, Kz3Fail, Kz5Fail;
        /// <summary>
        /// Fail outranks open, and open outranks pass. A failure with both Kz3Fail and Kz5Fail set
        /// reads "трёхфазные, однофазные". A failure with neither set gets the fixed note. With no
        /// flags set the text is a dash.
        /// </summary>
        public string KzText => KzFail ? (!Kz3Fail && !Kz5Fail ? "не проходит (однофазные не считаются)" : string.Join(", ", new[] { Kz3Fail ? "трёхфазные" : "", Kz5Fail ? "однофазные" : "" }.Where(x => x.Length > 0)))
            : KzOpen ? "открыт (проверить)" : KzPass ? "проходит" : "—";
        public string Skip = "";

        public string Mark = "";
        /// <summary>
        /// Defaults give a 4x16 cable with one run unless the row is filled otherwise.
        /// </summary>
        public int Cores = 4, Section = 16;
        public int Parallel = 1;
        public FeederData Feeder = new();
        public string OrigMark = "";
        public int OrigParallel = 1;
        public FeederData OrigFeeder = new();
        public List<string> Fails = new();
        public List<string> Open = new();
        /// <summary>
        /// Compares the mark, cores, section, parallel count and feeder with their Orig values.
        /// Feeders are compared through TpLineTools.SameFeeder. A change of the lock alone is
        /// reported by LockChanged, not here.
        /// </summary>
        public bool Changed => Mark != OrigMark || Cores != OrigCores || Section != OrigSection || Parallel != OrigParallel || !TpLineTools.SameFeeder(Feeder, OrigFeeder);
        public bool LockChanged => Locked != OrigLocked;
        public string CableText => $"{Mark} {Cores}x{Section}" + (Parallel > 1 ? $" [×{Parallel}" : "");
        public string Warn = "";
    }
}
