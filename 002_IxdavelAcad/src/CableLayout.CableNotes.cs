using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Notes on the cable of a line against the reference: an unknown mark, a core count the mark
    /// is not made with, a section without a size, a size without a construction length.
    /// </summary>
    private static IEnumerable<string> CableNotes(Transaction tr, KlLineRecord line, CableMark cable, ProjectSettings s)
    {
        if (cable == null)
        {
            yield return "марка кабеля " + line.Mark + " не найдена в справочнике";
            yield break;
        }
        if (cable.CoresOptions.Length > 0 && !cable.CoresOptions.Contains(line.Cores))
            yield return "кабель " + line.Mark + " не выпускается с числом жил " + line.Cores;
        var size = cable.Size(line.Section, line.Cores);
        if (size == null)
            yield return "сечения " + line.Section + " мм² нет в справочнике кабеля " + line.Mark;
        else if (size.ConstructionLengthM == null)
            yield return "строительная длина кабеля " + line.Mark + " " + line.Cores + "×" + line.Section + " не задана";
    }
}
