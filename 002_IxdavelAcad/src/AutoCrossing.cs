/*
 * A mutable record with only auto-properties and no logic, pairing two drawing object ids with a
 * point and descriptive strings; every string property starts empty, so it is never null unless a
 * caller assigns null.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    /// <summary>Автоматическое пересечение линии с чужой линией.</summary>
    public sealed class AutoCrossing
    {
        public ObjectId LineId { get; set; }

        public string LineName { get; set; } = "";

        public string Layer { get; set; } = "";

        public Point3d Point { get; set; }

        public ObjectId ForeignId { get; set; }

        public string Kind { get; set; } = "";

        public string Title { get; set; } = "";

        public string VariantKey { get; set; } = "";

        public string VariantText { get; set; } = "";

        /// <summary>
        /// Pipe defaults to false and Reserve to zero until set, since neither has an initializer.
        /// </summary>
        public bool Pipe { get; set; }

        public int Reserve { get; set; }
    }
}
