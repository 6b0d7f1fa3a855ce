using System;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

public partial class Commands
{

    // ─── DEV/TEST ─────────────────────────────────────────────────────────

    /// <summary>Self-test: writes fixture project settings and clears the last
    /// numbering recipe.</summary>
    [CommandMethod("NZ_SELFTEST_KL_INIT")]
    public void SelfTestKlInit()
    {
        var s = new ProjectSettings
        {
            MetersPerUnit = 1,
            TrenchSlopeM = 0,
            TrenchSections = false,
            KlNamePrefix = Strings.KlSelfTestPrefix,
            TapeEverywhere = Environment.GetEnvironmentVariable(Strings.SelfTestTapeEnv) == Strings.SelfTestTapeOn
        };
        s.Save(Doc.Database);
        _klLast = null;
        App.Message(Strings.KlSelfTestInit);
    }
}
