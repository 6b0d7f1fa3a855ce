namespace Ixdavel.Core.Reference
{
    /// <summary>Limits on the overhead line outlet of a package substation.</summary>
    public sealed class KtpOutletLimits
    {
        public double MaxDistanceKtpToSupportM { get; set; }
        public double MinDistanceBetweenEndSupportsM { get; set; }
        /// <summary>
        /// Null means the catalog sets no such limit; zero is a real value.
        /// </summary>
        public double? MinSagZeroSpanM { get; set; }
        /// <summary>
        /// Null means no forbidden sector is defined.
        /// </summary>
        public double? ForbiddenSectorHalfAngleDeg { get; set; }
        /// <summary>Where the limit is written down.</summary>
        public string Source { get; set; } = "";
    }
}
