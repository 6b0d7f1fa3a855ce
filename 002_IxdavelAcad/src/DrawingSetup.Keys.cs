using System.Collections.Generic;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

/// <summary>Names the label-anchor scan and the once-per-drawing span refresh read.</summary>
public static partial class Drawing
{
    private static class Const
    {
        /// <summary>DXF class names of the objects that can hold a label.</summary>
        internal static class T
        {
            public const string MText = "MTEXT";
            public const string DBText = "TEXT";
            public const string Dimension = "DIMENSION";
            public const string Insert = "INSERT";
        }

        /// <summary>
        /// Log texts of the label-anchor scan. Like the hidden string tables and the other
        /// catalogues, no text stands in for them: they read as the empty string.
        /// </summary>
        internal static class L
        {
            public const string MapReader = "";
            public const string OccupiedSearch = "";
        }
    }

    /// <summary>Kinds of plan texts.</summary>
    private static class Kind
    {
        public const string Pole = KindPole;
    }

    /// <summary>Route data keys of the span marks.</summary>
    private static class NextK
    {
        /// <summary>The signed offset the span marks were drawn with (as RedrawSpanMarks reads it).</summary>
        public static string StepM => StringTable.SignedOffsetKey();
    }

    /// <summary>Type of a span mark from its data, or null for an object without one.</summary>
    static string Typed(Database db, Transaction tr, ObjectId id) =>
        id.IsNull || id.IsErased ? null : NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead))?.GetValueOrDefault(StringTable.TypeKey());
}
