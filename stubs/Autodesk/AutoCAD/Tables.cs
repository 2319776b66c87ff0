// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.DatabaseServices): tables, table styles and raster images.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum CellAlignment { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9 }
    [Flags] public enum RowType { UnknownRow = 0, DataRow = 1, TitleRow = 2, HeaderRow = 4 }
    public enum TableBreakFlowDirection { Right = 1, Vertical = 2, Left = 4 }
    public enum CellType { Unknown = 0, Text = 1, Block = 2, Multiple = 3 }

    public class CellData
    {
        public string Value = "";
        public double TextHeight = 2.5;
        public CellAlignment Alignment = CellAlignment.TopLeft;
        public ObjectId TextStyleId;
    }

    /// <summary>One cell of a table, or a range of cells when written through Cells[r1,c1,r2,c2].</summary>
    public class Cell
    {
        private readonly Table table;
        private readonly int row, column;
        internal Cell(Table table, int row, int column) { this.table = table; this.row = row; this.column = column; }
        private CellData Data => table.Data(row, column);
        public object Value { get => Data.Value; set => Data.Value = value?.ToString() ?? ""; }
        public string TextString { get => Data.Value; set => Data.Value = value ?? ""; }
        public double? TextHeight { get => Data.TextHeight; set => Data.TextHeight = value ?? 2.5; }
        public CellAlignment? Alignment { get => Data.Alignment; set => Data.Alignment = value ?? CellAlignment.TopLeft; }
        public ObjectId TextStyleId { get => Data.TextStyleId; set => Data.TextStyleId = value; }
        public int Row => row;
        public int Column => column;
        /// <summary>
        /// Gives null in this stub; in AutoCAD a cell's Borders gives an object for reading and
        /// setting that cell's borders.
        /// </summary>
        public CellRange Borders => null;
        public string GetTextString(FormatOption option) => Data.Value;
        public void SetValue(object value, ParseOption option) => Value = value;
        /// <summary>
        /// Always false here, since MergeCells keeps nothing; in AutoCAD it reports whether the
        /// cell belongs to a merged range.
        /// </summary>
        public bool IsMerged => false;
    }

    public enum FormatOption { FormatOptionNone = 0, ForEditing = 1, ForExpression = 2, UseMaximumPrecision = 4, IgnoreMtextFormat = 8 }
    public enum ParseOption { ParseOptionNone = 0, SetDefaultFormat = 1 }
    public class CellRange { }

    public class CellCollection
    {
        private readonly Table table;
        internal CellCollection(Table table) { this.table = table; }
        public Cell this[int row, int column] => new Cell(table, row, column);
    }

    public class Row
    {
        private readonly Table table; private readonly int index;
        internal Row(Table table, int index) { this.table = table; this.index = index; }
        public double Height { get => table.rowHeights[index]; set => table.rowHeights[index] = value; }
        public RowType Style => index == 0 ? RowType.TitleRow : index == 1 ? RowType.HeaderRow : RowType.DataRow;
    }

    public class Column
    {
        private readonly Table table; private readonly int index;
        internal Column(Table table, int index) { this.table = table; this.index = index; }
        public double Width { get => table.columnWidths[index]; set => table.columnWidths[index] = value; }
    }

    public class RowsCollection : IEnumerable<Row>
    {
        private readonly Table table;
        internal RowsCollection(Table table) { this.table = table; }
        public int Count => table.rowHeights.Count;
        public Row this[int i] => new Row(table, i);
        public IEnumerator<Row> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ColumnsCollection : IEnumerable<Column>
    {
        private readonly Table table;
        internal ColumnsCollection(Table table) { this.table = table; }
        public int Count => table.columnWidths.Count;
        public Column this[int i] => new Column(table, i);
        public IEnumerator<Column> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ClassInfo("AcDbTable", "ACAD_TABLE")]
    public class Table : BlockReference
    {
        internal List<List<CellData>> cells = new List<List<CellData>>();
        internal List<double> rowHeights = new List<double>();
        internal List<double> columnWidths = new List<double>();
        internal ObjectId tableStyle;

        public Table() { SetSize(1, 1); }
        public CellCollection Cells => new CellCollection(this);
        public RowsCollection Rows => new RowsCollection(this);
        public ColumnsCollection Columns => new ColumnsCollection(this);
        public int NumRows => rowHeights.Count;
        public int NumColumns => columnWidths.Count;
        public ObjectId TableStyle { get => tableStyle; set => tableStyle = value; }
        public string TableStyleName => tableStyle.Target is TableStyle s ? s.Name : "Standard";
        public TableBreakFlowDirection BreakFlowDirection { get; set; }
        public bool IsTitleSuppressed { get; set; }
        public bool IsHeaderSuppressed { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public double Width => columnWidths.Sum();
        public double Height => rowHeights.Sum();

        internal CellData Data(int row, int column)
        {
            if (row < 0 || row >= rowHeights.Count || column < 0 || column >= columnWidths.Count)
                throw new Runtime.Exception(ErrorStatus.InvalidIndex, "Cell " + row + "," + column + " is outside the table");
            return cells[row][column];
        }

        public void SetSize(int numRows, int numColumns)
        {
            while (rowHeights.Count < numRows) { rowHeights.Add(10); cells.Add(Enumerable.Range(0, columnWidths.Count).Select(_ => new CellData()).ToList()); }
            while (rowHeights.Count > numRows) { rowHeights.RemoveAt(rowHeights.Count - 1); cells.RemoveAt(cells.Count - 1); }
            while (columnWidths.Count < numColumns) { columnWidths.Add(40); foreach (var r in cells) r.Add(new CellData()); }
            while (columnWidths.Count > numColumns) { columnWidths.RemoveAt(columnWidths.Count - 1); foreach (var r in cells) r.RemoveAt(r.Count - 1); }
        }

        public void InsertRows(int row, double height, int rows)
        {
            for (int i = 0; i < rows; i++)
            {
                int at = Math.Min(row, rowHeights.Count);
                rowHeights.Insert(at, height);
                cells.Insert(at, Enumerable.Range(0, columnWidths.Count).Select(_ => new CellData()).ToList());
            }
        }

        public void InsertColumns(int col, double width, int columns)
        {
            for (int i = 0; i < columns; i++)
            {
                int at = Math.Min(col, columnWidths.Count);
                columnWidths.Insert(at, width);
                foreach (var r in cells) r.Insert(at, new CellData());
            }
        }

        public void DeleteRows(int row, int rows) { for (int i = 0; i < rows; i++) { rowHeights.RemoveAt(row); cells.RemoveAt(row); } }
        public void DeleteColumns(int col, int columns) { for (int i = 0; i < columns; i++) { columnWidths.RemoveAt(col); foreach (var r in cells) r.RemoveAt(col); } }
        public void SetRowHeight(double height) { for (int i = 0; i < rowHeights.Count; i++) rowHeights[i] = height; }
        public void SetRowHeight(int row, double height) => rowHeights[row] = height;
        public void SetColumnWidth(double width) { for (int i = 0; i < columnWidths.Count; i++) columnWidths[i] = width; }
        public void SetColumnWidth(int col, double width) => columnWidths[col] = width;
        public void SetTextHeight(int row, int col, double height) => Data(row, col).TextHeight = height;
        public void SetTextString(int row, int col, string text) => Data(row, col).Value = text;
        public string GetTextString(int row, int col, int content) => Data(row, col).Value;
        public void SetAlignment(int row, int col, CellAlignment alignment) => Data(row, col).Alignment = alignment;
        /// <summary>
        /// Empty in this stub, so cells always stay separate; AutoCAD merges the given range into
        /// one cell.
        /// </summary>
        public void MergeCells(CellRange range) { }
        /// <summary>
        /// Both are empty here, so no graphics are built from the cells; in AutoCAD they rebuild
        /// the table's block from its rows, columns and contents.
        /// </summary>
        public void GenerateLayout() { }
        public void RecomputeTableBlock(bool forceUpdate) { }

        protected internal override IEnumerable<Point3d> ExtentPoints() =>
            new[] { Position, Position + new Vector3d(Width, -Height, 0) };

        /// <summary>
        /// Produces only MText for cells that hold text, each placed at its cell's top-left corner,
        /// with no grid lines; AutoCAD's exploded table also holds the lines of the grid.
        /// </summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            double y = Position.Y;
            for (int r = 0; r < NumRows; r++)
            {
                double x = Position.X;
                for (int c = 0; c < NumColumns; c++)
                {
                    var d = cells[r][c];
                    if (!string.IsNullOrEmpty(d.Value))
                        entitySet.Add(new MText { Contents = d.Value, Location = new Point3d(x, y, Position.Z), TextHeight = d.TextHeight, LayerId = LayerId });
                    x += columnWidths[c];
                }
                y -= rowHeights[r];
            }
        }
    }

    public class TableStyle : DBObject
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public double HorizontalCellMargin { get; set; } = 1;
        public double VerticalCellMargin { get; set; } = 1;
        public bool IsTitleSuppressed { get; set; }
        public bool IsHeaderSuppressed { get; set; }
        internal Dictionary<string, double> textHeights = new Dictionary<string, double>();
        public void SetTextHeight(double height, int rowTypes) => textHeights[rowTypes.ToString()] = height;
        public double TextHeight(RowType rowType) => textHeights.TryGetValue(((int)rowType).ToString(), out var h) ? h : 2.5;
        /// <summary>
        /// Both are empty in this stub, so a text style or alignment set for row types is not kept;
        /// AutoCAD stores them in the table style.
        /// </summary>
        public void SetTextStyle(ObjectId id, int rowTypes) { }
        public void SetAlignment(CellAlignment alignment, int rowTypes) { }
        public ObjectId PostTableStyleToDatabase(Database db, string styleName)
        {
            Name = styleName;
            return ((DBDictionary)db.TableStyleDictionaryId.Target).SetAt(styleName, this);
        }
    }

    public enum ImageOrientation { }

    public class RasterImageDef : DBObject
    {
        public string SourceFileName { get; set; } = "";
        internal string activeFileName;
        public string ActiveFileName { get => string.IsNullOrEmpty(activeFileName) ? SourceFileName : activeFileName; set => activeFileName = value; }
        public bool IsLoaded { get; private set; }
        internal Vector2d size;
        public Vector2d Size => size;
        public Vector2d ResolutionMMPerPixel => new Vector2d(1, 1);
        public int ResolutionUnits { get; set; }

        /// <summary>Loads the image file; its width and height in pixels become Size.</summary>
        public void Load()
        {
            if (!System.IO.File.Exists(SourceFileName)) throw new Runtime.Exception(ErrorStatus.FileNotFound, SourceFileName);
            try
            {
                using (var img = System.Drawing.Image.FromFile(SourceFileName)) size = new Vector2d(img.Width, img.Height);
            }
            catch (System.Exception e) when (!(e is Runtime.Exception))
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "Cannot read image " + SourceFileName);
            }
            IsLoaded = true;
        }
        public void Unload(bool modifyDatabase) => IsLoaded = false;
        /// <summary>
        /// Does nothing here; AutoCAD updates the raster images that use this definition.
        /// </summary>
        public void UpdateEntities() { }

        public static ObjectId GetImageDictionary(Database db)
        {
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.Target;
            return nod.Contains("ACAD_IMAGE_DICT") ? nod.GetAt("ACAD_IMAGE_DICT") : ObjectId.Null;
        }

        public static ObjectId CreateImageDictionary(Database db)
        {
            var existing = GetImageDictionary(db);
            if (!existing.IsNull) return existing;
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.Target;
            var d = new DBDictionary();
            var id = nod.SetAt("ACAD_IMAGE_DICT", d);
            db.TransactionManager.TopTransaction?.Track(d);
            return id;
        }
    }

    public class RasterImageDefReactor : DBObject
    {
        /// <summary>
        /// Empty in this stub; in AutoCAD it turns the raster image definition reactors on or off.
        /// </summary>
        public static void SetEnable(bool enable) { }
    }

    [ClassInfo("AcDbRasterImage", "IMAGE")]
    public class RasterImage : Entity
    {
        internal ObjectId imageDefId;
        internal Point3d origin;
        internal Vector3d u = Vector3d.XAxis, v = Vector3d.YAxis;
        public ObjectId ImageDefId { get => imageDefId; set => imageDefId = value; }
        public bool ShowImage { get; set; } = true;
        public bool ImageTransparency { get; set; }
        public double Brightness { get; set; } = 50;
        public double Contrast { get; set; } = 50;
        public double Fade { get; set; }
        public string Name { get; set; }
        public Geometry.CoordinateSystem3d Orientation
        {
            get => new Geometry.CoordinateSystem3d(origin, u, v);
            set { origin = value.Origin; u = value.Xaxis; v = value.Yaxis; }
        }
        public Point3d Position => origin;
        public double Width => u.Length;
        public double Height => v.Length;
        public void AssociateRasterDef(RasterImageDef definition) => imageDefId = definition.ObjectId;
        /// <summary>
        /// Ignores the type and points and always returns true, so no image is ever clipped here;
        /// AutoCAD applies the boundary as the image's clip.
        /// </summary>
        public bool SetClipBoundary(ClipBoundaryType type, Point2dCollection points) => true;
        public void SetDatabaseDefaults2() { }
        protected internal override IEnumerable<Point3d> ExtentPoints() => new[] { origin, origin + u + v };
    }

    public enum ClipBoundaryType { Invalid = 0, Rect = 1, Poly = 2 }
}
