using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

/// <summary>Reads cable-plan geometry through a transaction: <c>tr.Kl().Polyline(id)</c>.</summary>
internal static class KlTransaction
{
    public static KlReader Kl(this Transaction tr) => new KlReader(tr);

    internal readonly struct KlReader
    {
        private readonly Transaction _tr;

        public KlReader(Transaction tr) => _tr = tr;

        /// <summary>The polyline of a line or trench; null for a null, erased or non-polyline id.</summary>
        public Polyline? Polyline(ObjectId id) =>
            id.IsNull || id.IsErased ? null : _tr.GetObject(id, OpenMode.ForRead) as Polyline;
    }
}
