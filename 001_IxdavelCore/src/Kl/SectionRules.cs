using System;

namespace Ixdavel.Core.Kl
{
    /// <summary>
    /// Numeric defaults for the cross-section geometry. A project overrides only what it
    /// knows; the rest stays on the default.
    /// </summary>
    public sealed class SectionRules
    {
        public double SandLayerMm { get; set; }
        public DepthReference DepthTo { get; set; }
        public string SandSource { get; set; } = "Умолчания";

        /// <summary>Depth to the top of the markup tape, from the top reference.</summary>
        public double TapeAboveMm { get; set; }

        public double TapeOverhangMm { get; set; }

        /// <summary>
        /// Default gap between neighbouring cables, in millimetres.
        /// </summary>
        public double ClearMm { get; set; } = 100;
        public string DepthSource { get; set; } = "Умолчания";
        public string ClearSource { get; set; } = "Умолчания";
        public string TapeSource { get; set; } = "Умолчания";

        /// <summary>A cable with no markup diameter at all gets this diameter.</summary>
        public double FallbackDiameterMm { get; set; } = 50;
    }

    /// <summary>One cable, drawn across the trench. Presentation only — no DB.</summary>
    public sealed class SectionCable
    {
        public int Number { get; set; }
        public string LineName { get; set; } = "";
        public string Text { get; set; } = "";
        public double DiameterMm { get; set; }
        public bool DiameterAssumed { get; set; }
        public bool Reserve { get; set; }
        public double? PipeOuterMm { get; set; }
        public double? PipeInnerMm { get; set; }
        public string PipeText { get; set; } = "";

        public double XMm { get; set; }
        public double YMm { get; set; }
        public double PipeYMm { get; set; }

        /// <summary>
        /// The space a cable takes across the row: its pipe if it has one, else its own diameter.
        /// </summary>
        public double OuterMm => PipeOuterMm ?? DiameterMm;
        /// <summary>
        /// With a pipe the top and bottom edges follow the pipe, centred on PipeYMm; otherwise the
        /// cable itself, centred on YMm.
        /// </summary>
        public double TopMm => PipeOuterMm is double p ? PipeYMm - p / 2 : YMm - DiameterMm / 2;
        public double BottomMm => PipeOuterMm is double p ? PipeYMm + p / 2 : YMm + DiameterMm / 2;
    }

    /// <summary>A dimension of the section: a crosswise leader or a depth line.</summary>
    public sealed partial class SectionDim
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public bool Vertical { get; set; }
        public double LineAtMm { get; set; }
        public string Text { get; set; } = "";
    }

    /// <summary>
    /// Cross-section of one trench for drawing. Every number the drawing uses is already here
    /// in millimetres; the renderer has no rules of its own.
    /// </summary>
    public sealed class TrenchSection
    {
        public double WidthMm { get; set; }

        public double SlopeDeg { get; set; }
        public double SlopeM { get; set; }
        public string SlopeSource { get; set; } = "";

        public double DepthMm { get; set; }
        public double SandTopMm { get; set; }
        public string Title { get; set; } = "";
        public System.Collections.Generic.List<SectionCable> Cables { get; } = new System.Collections.Generic.List<SectionCable>();
        public string Protection { get; set; } = NarRules.ProtectionChoice.Tile;
        public double ProtectionYMm { get; set; }
        public double ProtectionX1Mm { get; set; }
        public double ProtectionX2Mm { get; set; }
        public string ProtectionText { get; set; } = "";
        public System.Collections.Generic.List<SectionDim> Dims { get; } = new System.Collections.Generic.List<SectionDim>();
        public System.Collections.Generic.List<string> Legend { get; } = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> Notes { get; } = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> Warnings { get; } = new System.Collections.Generic.List<string>();

        /// <summary>Sideways offset of a sloping wall at the given height above the bottom (mm).</summary>
        public double WallOffsetMm(double aboveBottomMm)
        {
            // A zero or negative slope means vertical walls, so there is no offset at any height.
            if (SlopeDeg <= 0) return 0;
            // Heights below the bottom count as zero, so the offset never turns negative.
            var m = Math.Max(0, aboveBottomMm);
            // Offset is height times the tangent of the slope; at 45 degrees and 800 mm up, it is
            // 800 mm.
            return m * Math.Tan(SlopeDeg * Math.PI / 180.0);
        }

        /// <summary>
        /// The wall moves out on both sides, so the offset at full depth is added twice. A 600 mm
        /// bottom, 1000 mm deep at 45 degrees, gives 2600 mm.
        /// </summary>
        public double TopWidthMm => WidthMm + 2 * WallOffsetMm(DepthMm);
    }
}
