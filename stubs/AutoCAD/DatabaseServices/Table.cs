// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum CellAlignment { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9 }
    public enum RowType { DataRow = 1, TitleRow = 2, HeaderRow = 4 }

    /// <summary>A cell's stored state (one per row and column).</summary>
    internal struct CellData
    {
        public string Text; public double TextHeight; public CellAlignment Alignment; public string TextStyle;
        public int MergeRows, MergeCols; public bool MergedInto;
    }

    internal struct TrackData { public double Size; public string Style; }

    /// <summary>A table: row heights, column widths and the cells' texts; Position is its top left corner.</summary>
    public class Table : BlockReference
    {
        public Table()
        {
            List<TrackData>("RowData").Add(new TrackData { Size = 10, Style = "_DATA" });
            List<TrackData>("ColData").Add(new TrackData { Size = 20, Style = "" });
            List<CellData>("Cells").Add(NewCell());
        }

        internal Items<TrackData> RowData => List<TrackData>("RowData");
        internal Items<TrackData> ColData => List<TrackData>("ColData");
        Items<CellData> CellList => List<CellData>("Cells");
        static CellData NewCell() => new CellData { Text = "", TextHeight = 0, Alignment = CellAlignment.TopLeft, MergeRows = 1, MergeCols = 1 };

        internal CellData GetCell(int row, int col)
        {
            if (row < 0 || row >= RowData.Count || col < 0 || col >= ColData.Count) throw new Runtime.Exception(ErrorStatus.InvalidIndex, "eInvalidIndex");
            return CellList[row * ColData.Count + col];
        }
        internal void SetCell(int row, int col, Func<CellData, CellData> change) { var c = GetCell(row, col); WillChange(); CellList[row * ColData.Count + col] = change(c); }

        public ObjectId TableStyle { get => Get<ObjectId>(); set => Set(value); }
        public double VerticalCellMargin { get => Get(0.06 * 25.4); set => Set(value); }
        public double HorizontalCellMargin { get => Get(0.06 * 25.4); set => Set(value); }
        public int NumRows => RowData.Count;
        public int NumColumns => ColData.Count;
        public double Width => ColData.Sum(c => c.Size);
        public double Height => RowData.Sum(r => r.Size);
        public Vector3d Direction => new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0);

        public RowsCollection Rows => new RowsCollection(this);
        public ColumnsCollection Columns => new ColumnsCollection(this);
        public CellsCollection Cells => new CellsCollection(this);

        public void SetSize(int rows, int columns)
        {
            if (rows < 1 || columns < 1) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            WillChange();
            while (RowData.Count < rows) InsertRows(RowData.Count, RowData[^1].Size, 1);
            if (RowData.Count > rows) DeleteRows(rows, RowData.Count - rows);
            while (ColData.Count < columns) InsertColumns(ColData.Count, ColData[^1].Size, 1);
            if (ColData.Count > columns) DeleteColumns(columns, ColData.Count - columns);
        }

        public void InsertRows(int row, double height, int rows)
        {
            WillChange();
            int cols = ColData.Count;
            for (int k = 0; k < rows; k++)
            {
                RowData.Insert(row, new TrackData { Size = height, Style = "_DATA" });
                CellList.InsertRange(row * cols, Enumerable.Repeat(NewCell(), cols));
            }
        }
        public void InsertColumns(int col, double width, int columns)
        {
            WillChange();
            for (int k = 0; k < columns; k++)
            {
                int cols = ColData.Count;
                for (int r = RowData.Count - 1; r >= 0; r--) CellList.Insert(r * cols + col, NewCell());
                ColData.Insert(col, new TrackData { Size = width, Style = "" });
            }
        }
        public void DeleteRows(int row, int rows)
        {
            WillChange();
            int cols = ColData.Count;
            RowData.RemoveRange(row, rows);
            CellList.RemoveRange(row * cols, rows * cols);
        }
        public void DeleteColumns(int col, int columns)
        {
            WillChange();
            for (int k = 0; k < columns; k++)
            {
                int cols = ColData.Count;
                for (int r = RowData.Count - 1; r >= 0; r--) CellList.RemoveAt(r * cols + col);
                ColData.RemoveAt(col);
            }
        }

        public void MergeCells(CellRange range)
        {
            for (int r = range.TopRow; r <= range.BottomRow; r++)
                for (int c = range.LeftColumn; c <= range.RightColumn; c++)
                    SetCell(r, c, d => { d.MergedInto = r != range.TopRow || c != range.LeftColumn; d.MergeRows = 1; d.MergeCols = 1; return d; });
            SetCell(range.TopRow, range.LeftColumn, d => { d.MergeRows = range.BottomRow - range.TopRow + 1; d.MergeCols = range.RightColumn - range.LeftColumn + 1; return d; });
        }
        public void UnmergeCells(CellRange range)
        {
            for (int r = range.TopRow; r <= range.BottomRow; r++)
                for (int c = range.LeftColumn; c <= range.RightColumn; c++)
                    SetCell(r, c, d => { d.MergedInto = false; d.MergeRows = 1; d.MergeCols = 1; return d; });
        }

        /// <summary>
        /// GenerateLayout does nothing in this stub, unlike AutoCAD, where it recomputes the
        /// table's layout from its contents; here row heights and column widths change only when
        /// they are set.
        /// </summary>
        public void GenerateLayout() { }
        /// <summary>
        /// RecomputeTableBlock ignores forceUpdate and does nothing here, while AutoCAD rebuilds
        /// the table's block from its data; this stub draws the table only in ExplodeParts.
        /// </summary>
        public void RecomputeTableBlock(bool forceUpdate) { }

        public override Extents3d? Bounds
        {
            get
            {
                var x = Direction; var down = new Vector3d(Math.Sin(Rotation), -Math.Cos(Rotation), 0);
                return BoxOf(new[] { Position, Position + x * Width, Position + down * Height, Position + x * Width + down * Height });
            }
        }

        /// <summary>Its grid lines and the cells' texts.</summary>
        internal override IEnumerable<Entity> ExplodeParts()
        {
            var list = new List<Entity>();
            var x = Direction; var down = new Vector3d(Math.Sin(Rotation), -Math.Cos(Rotation), 0);
            double y = 0;
            for (int r = 0; r <= NumRows; r++) { list.Add(new Line(Position + down * y, Position + down * y + x * Width)); if (r < NumRows) y += RowData[r].Size; }
            double cx = 0;
            for (int c = 0; c <= NumColumns; c++) { list.Add(new Line(Position + x * cx, Position + x * cx + down * Height)); if (c < NumColumns) cx += ColData[c].Size; }
            y = 0;
            for (int r = 0; r < NumRows; r++)
            {
                cx = 0;
                for (int c = 0; c < NumColumns; c++)
                {
                    var d = GetCell(r, c);
                    // Each text is centred in its own cell here, whatever the cell's Alignment and
                    // margins and even when that cell heads a merged range; AutoCAD places cell
                    // text by its alignment across the whole merged area.
                    if (!d.MergedInto && d.Text.Length > 0)
                        list.Add(new MText { Contents = d.Text, TextHeight = d.TextHeight > 0 ? d.TextHeight : 2.5, Attachment = AttachmentPoint.MiddleCenter, Direction = x,
                            Location = Position + x * (cx + ColData[c].Size / 2) + down * (y + RowData[r].Size / 2) });
                    cx += ColData[c].Size;
                }
                y += RowData[r].Size;
            }
            foreach (var e in list) e.SetPropertiesFrom(this);
            return list;
        }
    }

    public class CellRange
    {
        CellRange(int topRow, int leftColumn, int bottomRow, int rightColumn) { TopRow = topRow; LeftColumn = leftColumn; BottomRow = bottomRow; RightColumn = rightColumn; }
        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn) => new CellRange(topRow, leftColumn, bottomRow, rightColumn);
        public int TopRow { get; }
        public int LeftColumn { get; }
        public int BottomRow { get; }
        public int RightColumn { get; }
    }

    /// <summary>A view of one cell of a table.</summary>
    public class Cell
    {
        readonly Table table;
        internal Cell(Table table, int row, int column) { this.table = table; Row = row; Column = column; }
        public int Row { get; }
        public int Column { get; }
        CellData D => table.GetCell(Row, Column);
        public string TextString { get => D.Text; set => table.SetCell(Row, Column, d => { d.Text = value ?? ""; return d; }); }
        /// <summary>
        /// Value is stored as the value's text in the current culture, so reading it back gives a
        /// string; in AutoCAD a cell keeps the value with its own data type.
        /// </summary>
        public object Value { get => D.Text; set => TextString = Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture); }
        public double? TextHeight { get => D.TextHeight; set => table.SetCell(Row, Column, d => { d.TextHeight = value ?? 0; return d; }); }
        public CellAlignment? Alignment { get => D.Alignment; set => table.SetCell(Row, Column, d => { d.Alignment = value ?? CellAlignment.TopLeft; return d; }); }
        public ObjectId? TextStyleId
        {
            get { var db = table.Database ?? HostApplicationServices.WorkingDatabase; return db.Table<TextStyleTable>(db.TextStyleTableId).Lookup(D.TextStyle ?? "Standard"); }
            set => table.SetCell(Row, Column, d => { d.TextStyle = value == null ? null : ((TextStyleTableRecord)value.Value.Slot.Obj).Name; return d; });
        }
        public bool? IsMerged => D.MergedInto || D.MergeRows > 1 || D.MergeCols > 1;
        /// <summary>
        /// Setting Style is ignored and reading it gives the row's style, unlike AutoCAD, where
        /// each cell can carry a cell style of its own.
        /// </summary>
        public string Style { get => table.RowData[Row].Style; set { } }
        /// <summary>
        /// ContentColor is always ByBlock here and setting it is ignored, unlike AutoCAD, which
        /// stores the colour of the cell's content.
        /// </summary>
        public Color ContentColor { get => Color.FromColorIndex(ColorMethod.ByBlock, 0); set { } }
    }


    public class CellsCollection
    {
        readonly Table table;
        internal CellsCollection(Table table) { this.table = table; }
        public Cell this[int row, int column] => new Cell(table, row, column);
    }

    public class Row
    {
        readonly Table table; readonly int index;
        internal Row(Table table, int index) { this.table = table; this.index = index; }
        public double Height
        {
            get => table.RowData[index].Size;
            set { table.WillChange(); var t = table.RowData[index]; t.Size = value; table.RowData[index] = t; }
        }
        public string Style
        {
            get => table.RowData[index].Style;
            set { table.WillChange(); var t = table.RowData[index]; t.Style = value; table.RowData[index] = t; }
        }
    }

    public class Column
    {
        readonly Table table; readonly int index;
        internal Column(Table table, int index) { this.table = table; this.index = index; }
        public double Width
        {
            get => table.ColData[index].Size;
            set { table.WillChange(); var t = table.ColData[index]; t.Size = value; table.ColData[index] = t; }
        }
    }

    public class RowsCollection : IEnumerable<Row>
    {
        readonly Table table;
        internal RowsCollection(Table table) { this.table = table; }
        public int Count => table.RowData.Count;
        public Row this[int index] => index >= 0 && index < Count ? new Row(table, index) : throw new Runtime.Exception(ErrorStatus.InvalidIndex);
        public IEnumerator<Row> GetEnumerator() { for (int i = 0; i < Count; i++) yield return new Row(table, i); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ColumnsCollection : IEnumerable<Column>
    {
        readonly Table table;
        internal ColumnsCollection(Table table) { this.table = table; }
        public int Count => table.ColData.Count;
        public Column this[int index] => index >= 0 && index < Count ? new Column(table, index) : throw new Runtime.Exception(ErrorStatus.InvalidIndex);
        public IEnumerator<Column> GetEnumerator() { for (int i = 0; i < Count; i++) yield return new Column(table, i); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TableStyle : DBObject
    {
        public string Name { get => Get(""); set => Set(value); }
        public double HorizontalCellMargin { get => Get(1.5); set => Set(value); }
        public double VerticalCellMargin { get => Get(1.5); set => Set(value); }
        public ObjectId TextStyle(RowType rowType) => Get<ObjectId>(default, "TextStyle" + rowType);
        public void SetTextStyle(ObjectId id, int rowTypes) { foreach (RowType t in Enum.GetValues<RowType>()) if ((rowTypes & (int)t) != 0) Set(id, "TextStyle" + t); }
        public void SetTextHeight(double height, int rowTypes) { foreach (RowType t in Enum.GetValues<RowType>()) if ((rowTypes & (int)t) != 0) Set(height, "TextHeight" + t); }
        public double TextHeight(RowType rowType) => Get(2.5, "TextHeight" + rowType);
        public CellAlignment Alignment(RowType rowType) => Get(CellAlignment.TopLeft, "Alignment" + rowType);
    }
}
