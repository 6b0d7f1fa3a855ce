// Members of Commands.137.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Str = App.Text.StringTable;

namespace Ixdavel.Acad
{
public partial class Commands
{
        /// <summary>
        /// Keys are compared ordinally and must match the keys in LiveNames exactly.
        /// </summary>
        internal static readonly Dictionary<string, Func<Database, Transaction,
            ProjectSettings, DocTable>> LiveDocs = new(StringComparer.Ordinal)
        {
            ["Кабоз”Рж’"] = CableLayout.Journal,
            ["Кпг”Рж’"] = CrossingMarks.Table,
            ["Рабочие”Рж’"] = CrossingMarks.WorksAll,
            ["Трубоз”Рж’"] = CableLayout.Pipes,
            ["Траншоз”Рж’"] = CableLayout.Trenches,
            ["Них”Рж’"] = BuildPoleTable,
            ["Неы”Рж’"] = BuildCableTable,
            ["Коо”Рж’"] = BuildDocTable,
        };
}
}

