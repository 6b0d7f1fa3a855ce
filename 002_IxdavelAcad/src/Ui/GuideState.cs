/*
 * Plain mutable flags and counters, with a GuideStep record pairing a text with a command.
 */
using App.Text;

namespace Ixdavel.Acad.Ui;

public sealed class GuideState
{
   public bool SettingsComplete, UnitsSet, HasLoads;
   public int Tps, Routes, RoutesWithoutPoles, Poles, KlLines, KlNoSource, KlNoEnd, KlVruNoLoad;
   public string Missing = StringTable.GetString30();
}

public sealed record GuideStep(string Text, string Command);
