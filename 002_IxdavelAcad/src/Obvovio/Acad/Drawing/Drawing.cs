using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Obvovio.Acad.Drawing;

/// <summary>A layer of a drawing with its look: colour index and line weight (hundredths of a mm).</summary>
public sealed class LayerEntry
{
    public string Layer { get; set; } = "";
    public short Color { get; set; }
    public int Weight { get; set; }
}

/// <summary>The looks of the drawing's layers: colour index and line weight.</summary>
public static class LayerLook
{
    /// <summary>The layer's colour index and line weight; null when the drawing has no such layer.</summary>
    public static (short, int)? Current(Transaction tr, Database db, string layer)
    {
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (string.IsNullOrEmpty(layer) || !lt.Has(layer)) return null;
        var l = (LayerTableRecord)tr.GetObject(lt[layer], OpenMode.ForRead);
        return (l.Color.ColorIndex, (int)l.LineWeight);
    }

    /// <summary>Every layer of the drawing with its look; null means the active document's drawing.</summary>
    public static List<LayerEntry> Entries(Database db)
    {
        db ??= Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
        var list = new List<LayerEntry>();
        if (db == null) return list;
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        foreach (ObjectId id in lt)
        {
            var l = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
            list.Add(new LayerEntry { Layer = l.Name, Color = l.Color.ColorIndex, Weight = (int)l.LineWeight });
        }
        tr.Commit();
        return list;
    }

    /// <summary>
    /// Gives the drawing's layers their looks: colour index and line weight; a negative weight is
    /// the default weight. Layers the drawing lacks are not made.
    /// </summary>
    public static void Apply(Database db, IReadOnlyDictionary<string, (short, int)> looks)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        foreach (var kv in looks)
        {
            if (!lt.Has(kv.Key)) continue;
            var l = (LayerTableRecord)tr.GetObject(lt[kv.Key], OpenMode.ForWrite);
            l.Color = Color.FromColorIndex(ColorMethod.ByAci, kv.Value.Item1);
            l.LineWeight = kv.Value.Item2 < 0 ? LineWeight.ByLineWeightDefault : (LineWeight)kv.Value.Item2;
        }
        tr.Commit();
    }
}

/// <summary>The framework's drawing style: its table style, and scopes that give back the
/// drawing's current styles and layer when a command is done.</summary>
public static class DrawingStyle
{
    /// <summary>The framework's table style.</summary>
    public const string TableStyleName = "OBVOVIO";
    /// <summary>The mark in the named objects dictionary of a drawing the framework styled.</summary>
    public const string MarkKey = "OBVOVIO_TS";

    /// <summary>
    /// Makes (or brings up to date) the named table styles — the framework's own when no name is
    /// given — with the text style in every cell and the cell margins; the drawing is marked as
    /// styled by the framework. Returns the first style's id.
    /// </summary>
    public static ObjectId EnsureTableStyle(Database db, ObjectId textStyle, double cellMargin, string[] names)
    {
        var targets = names is { Length: > 0 } ? names : new[] { TableStyleName };
        var first = ObjectId.Null;
        using var tr = db.TransactionManager.StartTransaction();
        var dict = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);
        foreach (var name in targets)
        {
            TableStyle ts;
            ObjectId id;
            if (dict.Contains(name))
            {
                id = dict.GetAt(name);
                ts = (TableStyle)tr.GetObject(id, OpenMode.ForWrite);
            }
            else
            {
                ts = new TableStyle { Name = name };
                if (!dict.IsWriteEnabled) dict.UpgradeOpen();
                id = dict.SetAt(name, ts);
                tr.AddNewlyCreatedDBObject(ts, true);
            }
            foreach (var row in new[] { RowType.TitleRow, RowType.HeaderRow, RowType.DataRow })
                ts.SetTextStyle(textStyle, (int)row);
            ts.HorizontalCellMargin = cellMargin;
            ts.VerticalCellMargin = cellMargin;
            if (first.IsNull) first = id;
        }
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (!nod.Contains(MarkKey))
        {
            nod.UpgradeOpen();
            var x = new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, targets[0])) };
            nod.SetAt(MarkKey, x);
            tr.AddNewlyCreatedDBObject(x, true);
        }
        tr.Commit();
        return first;
    }

    /// <summary>While open, a command may switch the drawing's current text style, table style,
    /// dimension style and layer; disposing gives the ones it had back.</summary>
    public static IDisposable Scope(Database db) => new StyleScope(db);

    sealed class StyleScope : IDisposable
    {
        readonly Database _db;
        readonly ObjectId _text, _table, _dim, _layer;
        bool _done;

        public StyleScope(Database db)
        {
            _db = db;
            _text = db.Textstyle; _table = db.Tablestyle; _dim = db.Dimstyle; _layer = db.Clayer;
        }

        public void Dispose()
        {
            if (_done) return;
            _done = true;
            if (_db.IsDisposed) return;
            if (_db.Textstyle != _text && !_text.IsErased) _db.Textstyle = _text;
            if (_db.Tablestyle != _table && !_table.IsErased) _db.Tablestyle = _table;
            if (_db.Dimstyle != _dim && !_dim.IsErased) _db.Dimstyle = _dim;
            if (_db.Clayer != _layer && !_layer.IsErased) _db.Clayer = _layer;
        }
    }
}
