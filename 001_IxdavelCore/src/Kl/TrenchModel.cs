using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Spec;

namespace Ixdavel.Core.Kl
{
    /// <summary>
    /// Одна КЛ, лежащая в траншее на интервале FromM–ToM.
    /// </summary>
    public sealed class CableOccupancy
    {
        public string LineId { get; set; } = "";
        public string LineName { get; set; } = "";
        public double FromM { get; set; }
        public double ToM { get; set; }
        public string CableText { get; set; } = "";
        public int Count { get; set; } = 1;
        /// <summary>Кабель с бронёй</summary>
        public bool Armoured { get; set; } = true;
        public double? DiameterMm { get; set; }
        public int VoltageKv { get; set; }
        public bool CategoryI { get; set; }
        public string ReserveOfLineId { get; set; } = "";
        /// <summary>Кабель проложен в трубе</summary>
        public bool InPipe { get; set; }
        /// <summary>Наружный диаметр трубы, мм</summary>
        public double PipeOuterMm { get; set; }
        /// <summary>
        /// A reversed interval, with ToM below FromM, counts as length zero rather than negative.
        /// </summary>
        public double Length => Math.Max(0, ToM - FromM);
        /// <summary>Cables of one line with one cable text are listed once.</summary>
        public string Key => LineId + "|" + CableText;
        /// <summary>Pipes the line's cables take here: one per cable when laid in pipe, else none.</summary>
        public int PipesCount => InPipe ? Count : 0;
        /// <summary>Length in millimetres.</summary>
        public double LenMm => Length * 1000;
        /// <summary>The cable text, with the count in front when the line lays more than one.</summary>
        public string Display => Count > 1 ? Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + "×" + CableText : CableText;
    }

    /// <summary>Тип защиты КЛ от механических повреждений</summary>
    public static class ProtectionKinds
    {
        public const string Auto = "auto";
        public const string Brick = "brick";
        public const string Slab = "slab";
        public const string Tape = "tape";
        public const string None = "none";

        /// <summary>
        /// Any unknown or null kind, Auto included, gets the automatic title.
        /// </summary>
        public static string Title(string kind) => kind switch
        {
            Slab => "плитами",
            Brick => "кирпичиком",
            Tape => "сигнальной лентой",
            None => "не защищались",
            _ => "автоматически",
        };
    }

    /// <summary>
    /// Траншея, нарезанная вдоль на интервалы.
    /// </summary>
    public sealed class TrenchInput
    {
        public string TrenchId { get; set; } = "";
        public string Name { get; set; } = "";
        public double LengthM { get; set; }
        public List<CableOccupancy> Cables { get; } = new List<CableOccupancy>();
        /// <summary>
        /// Default cable laying depth of 700 mm. DeepZones list the intervals laid deeper than
        /// this.
        /// </summary>
        public int CableDepthMm { get; set; } = 700;
        public string TypeName { get; set; } = "";
        /// <summary>auto | brick | slab | tape | none</summary>
        public string Protection { get; set; } = ProtectionKinds.Auto;
        public string Slab { get; set; } = "";
        public int ClearMm { get; set; } = 100;
        /// <summary>
        /// Each zone is From/To in metres along the trench, in the same units as LengthM and
        /// CableOccupancy.FromM/ToM.
        /// </summary>
        public List<(double From, double To, string Reason)> NoTapeZones { get; } =
            new List<(double From, double To, string Reason)>();
        public List<(double From, double To)> NoDigZones { get; } =
            new List<(double From, double To)>();
        /// <summary>Зоны резерва: интервал, число резервов и ширина резерва, мм</summary>
        public List<(double From, double To, int Count, double ReserveMm)> ReserveZones { get; } =
            new List<(double From, double To, int Count, double ReserveMm)>();
        /// <summary>Интервалы глубже стандартного: глубина, мм, и причина</summary>
        public List<(double From, double To, int DepthMm, string Why)> DeepZones { get; } =
            new List<(double From, double To, int DepthMm, string Why)>();

        // — раскладка и форма
        public int Slots { get; set; } = 1;
        public bool SkipEmpty { get; set; }
        public bool Own { get; set; }
        public int CustomWidthMm { get; set; }
        public int CustomDepthMm { get; set; }
        public double? SlopeM { get; set; }
        public bool TapeEverywhere { get; set; }
        /// <summary>Ширина сигнальной ленты, мм</summary>
        public int TapeWidthMm { get; set; }
        /// <summary>
        /// The custom shape applies only when both width and depth are positive; one of them alone
        /// is ignored.
        /// </summary>
        public bool Custom => CustomWidthMm > 0 && CustomDepthMm > 0;
        public List<double> ExtraCuts { get; } = new List<double>();
        /// <summary>Зоны пересечений: интервал и пересекаемая коммуникация</summary>
        public List<(double From, double To, string Pipe)> CrossingZones { get; } =
            new List<(double From, double To, string Pipe)>();

        /// <summary>
        /// This is the slot index of this trench, matching LayoutResult.Slot numbering after Tidy.
        /// </summary>
        public int Slot { get; set; }
    }
}
