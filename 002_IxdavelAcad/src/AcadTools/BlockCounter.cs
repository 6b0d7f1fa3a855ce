/*
 * Counts live references to listed block definitions in an AutoCAD drawing database, adding one
 * when any listed layer exists. The three public methods each pick a name list and pass it to one
 * shared routine, which reads the block table and layer table inside a single open-close
 * transaction. Input that isn't a Database, and any exception, gives zero.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadTools
{
    internal static class BlockCounter
    {
        private static readonly string[] VliBlocks = {
            "7cb28debbbee430bbc7026c9b5b06be6", "eaaa0c5d29bc428994809aeb73470031",
            "e32dbfccfda743f796ff0e450616b815", "15c66aaba1ca4973bed18aad3fa80a2f",
            "f79469821e444e88b7d7509113915813", "544461ef6e284bad8e67e597470c98cd",
            "43bc0b96b875481c9c9739e5a36a52dd", "3a169b2e50c1496a8bb3830b56bb40ff" };
        private static readonly string[] EnBlocks =
            { "Z16", "71d60ac209dd43af881118720f38c00d", "da34c670a0f74b20897fb2e2b07bcc53",
              "d5f9dcf74a544158891ab662f717c72a", "b2c90c0943a147e3af1cbf2478117fba", "Z1",
              "aa3a492f732642ad883f0f0295fcc0c3", "31bbcef453b94003ad35d3196b18b123", "e84af2e53ad546979109b87f8f6972e5" };
        private static readonly string[] KlBlocks = { "c57dd1b8d5f54bf3a4780b0a1e313419" };
        private static readonly string[] KlLayers = { "to_dirt", "to_gravel" };

        public static int CountVliBlocks(object row) => CountBlocks(row, VliBlocks, null);
        public static int CountEnBlocks(object row) => CountBlocks(row, EnBlocks, null);
        public static int CountKlBlocks(object row) => CountBlocks(row, KlBlocks, KlLayers);

        private static int CountBlocks(object row, string[] blocks, string[] layers)
        {
            try
            {
                if (row is not Database db) return 0;
                var n = 0;
                using var tr = db.TransactionManager.StartOpenCloseTransaction();
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Names missing from the block table are skipped; each non-erased direct reference
                // adds one. For example, two present definitions with 3 and 2 live references give
                // 5.
                foreach (var x in blocks)
                    if (bt.Has(x))
                        foreach (ObjectId id in ((BlockTableRecord)tr.GetObject(bt[x], OpenMode.ForRead)).GetBlockReferenceIds(true, false))
                            if (!id.IsErased) n++;
                // The layer check adds at most one, whatever number of listed layers exist, so 5
                // references plus both layers present gives 6.
                if (layers != null)
                {
                    var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    foreach (var y in layers)
                        if (lt.Has(y)) { n++; break; }
                }
                tr.Commit();
                return n;
            }
            catch { return 0; }
        }
    }
}
