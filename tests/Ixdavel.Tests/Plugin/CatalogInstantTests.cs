/*
 * Checks that NetCalc.CatalogInstant accepts an instantaneous setting listed for the feeder's
 * nominal in the catalogue. It swaps NetCalc's private static reference in by reflection and
 * restores it in finally.
 */
using System.Collections.Generic;
using System.Reflection;
using Ixdavel.Acad;
using Ixdavel.Core.Calc;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>The instantaneous settings of a breaker catalogue in the network calculation.</summary>
[Collection(nameof(ConsoleCollection))]
public class CatalogInstantTests
{
    [Fact]
    public void CatalogInstant_AcceptsAnyOfTheSettingsTheCatalogueHoldsForTheNominal()
    {
        var field = typeof(NetCalc).GetField("_reference", BindingFlags.NonPublic | BindingFlags.Static);
        var was = field.GetValue(null);
        var rf = new CalcReference();
        var breaker = new BreakerInfo { Maker = "M", Name = "VA" };
        rf.Breakers.Add(breaker);
        rf.InstantOptions["VA"] = new Dictionary<double, List<double>> { [160] = new List<double> { 800, 1600 } };
        field.SetValue(null, rf);
        try
        {
            // 1600 is the second of the two settings held for 160 A, so a match is not limited to
            // the first one.
            Assert.True(NetCalc.CatalogInstant(new FeederData { CatalogKey = breaker.Key, NominalA = 160, InstantaneousA = 1600 }));
        }
        finally { field.SetValue(null, was); }
    }
}
