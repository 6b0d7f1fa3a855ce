using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Reference;
using Obvovio.Acad;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// The query is lazy: records are opened only while the result is enumerated, so it must be
        /// consumed before tr ends.
        /// </summary>
        private static IEnumerable<string> SymbolNames(Transaction tr, ObjectId tableId)
        {
            return ((SymbolTable)tr.GetObject(tableId, OpenMode.ForRead))
                .Cast<ObjectId>()
                .Select(delegate (ObjectId id)
                {
                    return ((SymbolTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name;
                });
        }

        private static IEnumerable<string> TableStyleNames(Transaction tr, Database db)
        {
            var names = new List<string>();
            foreach (DBDictionaryEntry entry in (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead))
            {
                names.Add(entry.Key);
            }
            return names;
        }

        private static double GetLabelSpacing(Database db, ProjectSettings s)
        {
            return s.TextHeightM / CorridorGapM;
        }

        private static double GetUnitScale(ProjectSettings s)
        {
            // Returns drawing units per metre; a missing MetersPerUnit counts as 1. With 0.001 m
            // per unit this gives 1000, so 120.0 * mpu below is 120 m.
            return 1.0 / s.MetersPerUnit.GetValueOrDefault(1.0);
        }

        private static Extents3d GetDrawingExtents(Database db)
        {
            // Extmin and Extmax are recomputed first so the stored header values are not stale.
            db.UpdateExt(true);
            return new Extents3d(db.Extmin, db.Extmax);
        }

        /// <summary>
        /// Returns null when there are no routes or lines, or when none of them yields extents.
        /// Entities whose extents throw are skipped.
        /// </summary>
        private static Extents3d? GetEntityExtents(Database db)
        {
            Extents3d? box = null;
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in Drawing.AllRoutes(db, tr).Concat(CableLayout.AllLines(db, tr).Select(row => row.Id)))
                {
                    try
                    {
                        Extents3d g = ((Entity)tr.GetObject(id, OpenMode.ForRead)).GeometricExtents;
                        if (!box.HasValue)
                        {
                            box = g;
                        }
                        else
                        {
                            // Extents3d is a struct, so the box is copied out, grown and stored
                            // back; calling AddExtents on box.Value directly would change only a
                            // temporary copy.
                            Extents3d e = box.Value;
                            e.AddExtents(g);
                            box = e;
                        }
                    }
                    catch
                    {
                    }
                }
                tr.Commit();
            }
            return box;
        }

    }
}
