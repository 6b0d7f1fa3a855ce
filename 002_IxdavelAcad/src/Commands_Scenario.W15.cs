using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// State of a route for the scenario self-check: the colour index and lineweight of the
        /// route and of each of its stored parts, so two reports show what a sync kept or replaced.
        /// </summary>
        internal static string DescribeRoute(Database db, ObjectId routeId)
        {
            using var tr = db.TransactionManager.StartOpenCloseTransaction();
            var route = (Entity)tr.GetObject(routeId, OpenMode.ForRead);
            var parts = new List<string> { route.ColorIndex + "/" + route.LineWeight };
            foreach (var handle in NzStore.Read(tr, route).GetValueOrDefault(Str.Text3670()).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                if (db.TryGetObjectId(new Handle(Convert.ToInt64(handle, 16)), out var id) && tr.GetObject(id, OpenMode.ForRead) is Entity entity)
                    parts.Add(entity.ColorIndex + "/" + entity.LineWeight);
            }
            return string.Join("; ", parts);
        }
    }
}
