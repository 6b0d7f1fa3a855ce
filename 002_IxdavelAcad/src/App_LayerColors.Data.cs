using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

/// Project-wide system layers: the group, title, default colour and, for some, a fixed line weight of each.
/// Existing drawings are restyled once when the plugin opens them (see <see cref="MigrateOnce"/>).
public static class LayerColors
{
    /// Group: substations, service entries and distribution boards.
    public const string Common = "ТП, вводы и ВРУ";
    /// Group: cable lines.
    public const string Cable = "Кабельные линии";
    /// Group: overhead lines.
    public const string Overhead = "Воздушные линии";
    /// Group: power supply scheme.
    public const string Scheme = "Схема электроснабжения";

    /// Restyles all lines of a drawing once; a marker in the named objects dictionary records that it was done.
    public static void MigrateOnce(Database db, Transaction tr, ProjectSettings s)
        => LookMigration.ApplyLook(db, tr, s);

    /// Default ACI for a known layer, otherwise <paramref name="fallback"/>.
    public static short DefaultOf(string layer, short fallback)
        => All.FirstOrDefault(e => e.Layer == layer)?.Default ?? fallback;

    /// Forced line width (1/100 mm) for a known layer, or null when width is left free.
    public static int? WeightOf(string layer)
        => All.FirstOrDefault(e => e.Layer == layer)?.Weight;

    /// Current color index of the layer, or null when the layer does not exist.
    public static short? Current(Database db, Transaction tr, string layer)
    {
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (!lt.Has(layer)) return null;
        var c = ((LayerTableRecord)tr.GetObject(lt[layer], OpenMode.ForRead)).Color;
        // A layer coloured by true colour or colour book reports 0 here, so callers can tell it
        // apart from a real ACI without a second lookup.
        return c.ColorMethod == ColorMethod.ByAci ? c.ColorIndex : (short)0;
    }

    public static void Set(Database db, Transaction tr, string layer, short aci)
    {
        // Creates the layer with the requested colour if it is missing; the check below then
        // covers an existing layer with another colour.
        var id = Drawing.EnsureLayer(db, tr, layer, aci);
        var ltr = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
        // Skips the write open when the colour already matches, so an unchanged layer is not
        // modified in the transaction.
        if (ltr.Color.ColorMethod == ColorMethod.ByAci && ltr.Color.ColorIndex == aci) return;
        ltr.UpgradeOpen();
        ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, aci);
    }

    /// <summary>
    /// Lookups take the first entry whose layer name matches, so a duplicate layer further down
    /// would never be seen. Weight is in 1/100 mm: 13 means 0.13 mm, 25 means 0.25 mm.
    /// </summary>
    public static readonly IReadOnlyList<Entry> All = new[]
    {
        new Entry { Group = StringTable.Pc(), Layer = StringTable.CZZ(), Title = StringTable.sY(), Default = 7 },
        new Entry { Group = StringTable.Pc(), Layer = StringTable.CZz(), Title = StringTable.CzA(), Default = 7 },
        new Entry { Group = StringTable.Pd(), Layer = StringTable.qJ(), Title = StringTable.Pd(), Default = 1 },
        new Entry { Group = StringTable.Pd(), Layer = StringTable.agj(), Title = StringTable.zw(), Default = 7 },
        new Entry { Group = StringTable.Pd(), Layer = StringTable.CRz(), Title = StringTable.Cza(), Default = 7 },
        new Entry { Group = StringTable.Pd(), Layer = StringTable.CrK(), Title = StringTable.zx(), Default = 5 },
        new Entry { Group = StringTable.Pd(), Layer = StringTable.CwY(), Title = StringTable.zy(), Default = 1 },
        new Entry { Group = StringTable.Pd(), Layer = StringTable.Cre(), Title = StringTable.CzB(), Default = 7 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.Qy(), Title = StringTable.Czb(), Default = 5 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.Pe(), Title = StringTable.CzC(), Default = 5, Weight = 13 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.bMU(), Title = StringTable.Czc(), Default = 5, Weight = 18 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.bMu(), Title = StringTable.CzD(), Default = 7, Weight = 25 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.aJQ(), Title = StringTable.Czd(), Default = 7, Weight = 13 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.aJq(), Title = StringTable.CzE(), Default = 7, Weight = 18 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.bMV(), Title = StringTable.Cze(), Default = 1, Weight = 25 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.bpI(), Title = StringTable.CzF(), Default = 7 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.Czf(), Title = StringTable.CzG(), Default = 7 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.aQJ(), Title = StringTable.Czg(), Default = 1 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.CPE(), Title = StringTable.CzH(), Default = 7 },
        new Entry { Group = StringTable.PD(), Layer = StringTable.Czh(), Title = StringTable.CPX(), Default = 7 },
        new Entry { Group = StringTable.PE(), Layer = StringTable.bee(), Title = StringTable.CzI(), Default = 1, Weight = 9 },
        new Entry { Group = StringTable.PE(), Layer = StringTable.beF(), Title = StringTable.Czi(), Default = 116, Weight = 30 },
    };

    /// One system layer: its group and title for display, default ACI and optional fixed line weight.
    public sealed class Entry
    {
        /// <summary>
        /// ACI index; 7 is the white/black colour that follows the background.
        /// </summary>
        public short Default;
        public int? Weight;
        public string Layer = StringTable.GetString30();
        public string Title = StringTable.GetString30();
        public string Group = StringTable.GetString30();
    }

    /// One-time restyle of a drawing, checked once per database per session.
    private static class LookMigration
    {
        /// <summary>
        /// Keyed by database instance for the session, so a drawing is examined once even if it is
        /// opened many times in one session; entries are never removed.
        /// </summary>
        private static readonly HashSet<Database> Checked = new HashSet<Database>();

        public static void ApplyLook(Database db, Transaction tr, ProjectSettings s)
        {
            // The database is marked as checked before the work, so a failure below is logged once
            // and not retried this session.
            if (!Checked.Add(db)) return;
            try
            {
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                // The marker in the named objects dictionary makes the restyle persist as done
                // across sessions once the drawing is saved.
                if (nod.Contains(StringTable.DvX())) return;
                // The restyle runs before the marker is written; if it throws, no marker is added
                // and the drawing is examined again in a later session.
                CableLayout.Restyle(tr, CableLayout.AllLines(db, tr), s);
                nod.UpgradeOpen();
                var xr = new Xrecord
                {
                    Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, StringTable.GetString13()))
                };
                nod.SetAt(StringTable.DvX(), xr);
                // The new Xrecord must be registered with the transaction, or it is not written
                // with the commit.
                tr.AddNewlyCreatedDBObject(xr, true);
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.Dvx(), StringTable.DvY());
            }
        }
    }
}
