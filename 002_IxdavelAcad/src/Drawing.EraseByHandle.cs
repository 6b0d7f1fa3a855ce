using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    /// <summary>
    /// Удаляет лишние объекты по их handle (шестнадцатеричный текст); пустые, нечисловые,
    /// неизвестные и уже удалённые пропускаются. Топологию после этого синхронизирует вызывающий.
    /// </summary>
    public static int CloseExtra(Database db, Transaction tr, ISet<string> handles)
    {
        int n = 0;
        foreach (var h in handles)
        {
            if (!long.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)
                || !db.TryGetObjectId(new Handle(v), out var id) || id.IsErased)
                continue;
            tr.GetObject(id, OpenMode.ForWrite).Erase();
            n++;
        }
        return n;
    }
}
