using System;
using System.Collections.Generic;

namespace Ixdavel.Core.Kl;

public sealed partial class KlReference
{
    /// <summary>
    /// Prices of makers' items keyed by the item key and the item joined by the key separator;
    /// the reference files carry no prices, so it is filled only where data is given.
    /// </summary>
    public Dictionary<string, decimal> MakerPrices { get; } = new(StringComparer.Ordinal);
}
