using System;
using System.Collections.Generic;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Check states of the plug-in's ribbon toggles: whoever shows a toggle registers how to refresh
/// it; RefreshChecks runs them after a setting behind a toggle changed.
/// </summary>
public static class RibbonUi
{
    private static readonly List<Action> Refreshers = new();

    public static void Register(Action refresh)
    {
        if (refresh != null) Refreshers.Add(refresh);
    }

    public static void RefreshChecks()
    {
        foreach (var r in Refreshers.ToArray()) r();
    }
}
