// Stand-in for the paid spreadsheet library that 012 ExcelFileHelper calls (no registry serves it):
// only the members ExcelFileHelper uses, handing the work to NPOI, which reads and writes real
// .xls (HSSF) and .xlsx (XSSF) files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        /// <summary>The stand-in needs no key; the call is accepted as the caller makes it.</summary>
        public static void SetLicense(string key) { }
    }

    public enum LengthUnit { Pixel }
    public enum HorizontalAlignmentStyle { General, Left, Center, Right }
    public enum VerticalAlignmentStyle { Top, Center, Bottom }

    public class CellStyle
    {
        public HorizontalAlignmentStyle HorizontalAlignment { get; set; }
        public VerticalAlignmentStyle VerticalAlignment { get; set; }
    }

    public class LoadOptions
    {
        internal bool? Xlsx;
        public static readonly LoadOptions XlsxDefault = new LoadOptions { Xlsx = true };
        public static readonly LoadOptions XlsDefault = new LoadOptions { Xlsx = false };
    }

    public class InsertDataTableOptions
    {
        public bool ColumnHeaders { get; set; }
        public int StartColumn { get; set; }
        public int StartRow { get; set; }
    }

    public class ExtractToDataTableOptions
    {
        public int StartRow, StartColumn, NumberOfRows;
        public ExtractToDataTableOptions(int startRow, int startColumn, int numberOfRows)
        {
            StartRow = startRow; StartColumn = startColumn; NumberOfRows = numberOfRows;
        }
    }

    /// <summary>A workbook: new ones are written as .xlsx unless saved under .xls.</summary>
    public class ExcelFile
    {
        internal IWorkbook Book;
        public ExcelWorksheetCollection Worksheets { get; private set; }

        public ExcelFile() : this(null) { }

        private ExcelFile(IWorkbook book)
        {
            Worksheets = new ExcelWorksheetCollection(this);
            Book = book;
            if (book != null)
                for (int i = 0; i < book.NumberOfSheets; i++) Worksheets.List.Add(new ExcelWorksheet(this, book.GetSheetAt(i)));
        }

        public static ExcelFile Load(string path) { return Load(path, null); }

        public static ExcelFile Load(string path, LoadOptions options)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                bool? xlsx = options == null ? (bool?)null : options.Xlsx;
                IWorkbook book = xlsx == true ? new XSSFWorkbook(fs) : xlsx == false ? (IWorkbook)new HSSFWorkbook(fs) : WorkbookFactory.Create(fs);
                return new ExcelFile(book);
            }
        }

        /// <summary>Writes the workbook in the format its extension names.</summary>
        public void Save(string path)
        {
            bool xls = string.Equals(Path.GetExtension(path), ".xls", StringComparison.OrdinalIgnoreCase);
            IWorkbook book = xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            // Only what was set through this stub is written into a fresh workbook: Values,
            // Widths, Heights, centred columns and added pictures. A loaded sheet's own cells,
            // formats and pictures are dropped, unlike GemBox, which saves the loaded workbook
            // together with the changes.
            foreach (ExcelWorksheet ws in Worksheets.List) ws.WriteTo(book);
            using (FileStream fs = File.Create(path)) book.Write(fs);
        }
    }

    public class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly ExcelFile file;
        internal readonly List<ExcelWorksheet> List = new List<ExcelWorksheet>();
        internal ExcelWorksheetCollection(ExcelFile file) { this.file = file; }

        public ExcelWorksheet this[int index] { get { return List[index]; } }

        public ExcelWorksheet Add(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 31 || name.IndexOfAny(new[] { '\\', '/', '?', '*', '[', ']', ':' }) >= 0 || List.Exists(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Invalid or duplicate worksheet name: " + name);
            ExcelWorksheet ws = new ExcelWorksheet(file, null) { Name = name };
            List.Add(ws);
            return ws;
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return List.GetEnumerator(); }
    }

    /// <summary>
    /// A sheet. A loaded sheet reads from NPOI's sheet; a new one keeps its cells, widths, heights
    /// and pictures until the workbook is saved.
    /// </summary>
    public class ExcelWorksheet
    {
        internal readonly ISheet Sheet;
        internal readonly Dictionary<long, object> Values = new Dictionary<long, object>();
        internal readonly Dictionary<int, int> Widths = new Dictionary<int, int>();
        internal readonly Dictionary<int, int> Heights = new Dictionary<int, int>();
        internal readonly HashSet<int> Centered = new HashSet<int>();
        public string Name { get; internal set; }
        public int DefaultColumnWidth { get; set; }
        public CellRange Cells { get; private set; }
        public RowCollection Rows { get; private set; }
        public ColumnCollection Columns { get; private set; }
        public ExcelPictureCollection Pictures { get; private set; }

        internal ExcelWorksheet(ExcelFile file, ISheet sheet)
        {
            Sheet = sheet;
            Name = sheet == null ? null : sheet.SheetName;
            Cells = new CellRange(this);
            Rows = new RowCollection(this);
            Columns = new ColumnCollection(this);
            Pictures = new ExcelPictureCollection(this);
        }

        internal object GetValue(int row, int col)
        {
            if (Sheet == null)
            {
                object v;
                return Values.TryGetValue(((long)row << 16) + col, out v) ? v : null;
            }
            ICell cell = Sheet.GetRow(row) == null ? null : Sheet.GetRow(row).GetCell(col);
            if (cell == null) return null;
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric: return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                case CellType.String: return string.IsNullOrEmpty(cell.StringCellValue) ? null : cell.StringCellValue;
                default: return null;
            }
        }

        internal int RowCount
        {
            get
            {
                if (Sheet != null) return Sheet.LastRowNum + 1;
                int max = -1;
                foreach (long key in Values.Keys) max = Math.Max(max, (int)(key >> 16));
                return max + 1;
            }
        }

        public void InsertDataTable(DataTable table, InsertDataTableOptions options)
        {
            int row = options.StartRow;
            if (options.ColumnHeaders)
            {
                for (int c = 0; c < table.Columns.Count; c++) Values[((long)row << 16) + options.StartColumn + c] = table.Columns[c].ColumnName;
                row++;
            }
            foreach (DataRow dr in table.Rows)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                    if (dr[c] != DBNull.Value) Values[((long)row << 16) + options.StartColumn + c] = dr[c];
                row++;
            }
        }

        /// <summary>Fills the table's columns, in order, from the rows asked for; empty cells give DBNull.</summary>
        public void ExtractToDataTable(DataTable table, ExtractToDataTableOptions options)
        {
            for (int r = options.StartRow; r < options.StartRow + options.NumberOfRows; r++)
            {
                DataRow dr = table.NewRow();
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    object v = GetValue(r, options.StartColumn + c);
                    dr[c] = v == null ? (object)DBNull.Value : v is double || v is bool || v is DateTime ? Convert.ToString(v) : v;
                }
                table.Rows.Add(dr);
            }
        }

        internal void WriteTo(IWorkbook book)
        {
            ISheet sheet = book.CreateSheet(Name);
            if (DefaultColumnWidth > 0) sheet.DefaultColumnWidth = Math.Max(1, DefaultColumnWidth / 256);
            ICellStyle center = book.CreateCellStyle();
            center.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            center.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            foreach (var w in Widths) sheet.SetColumnWidth(w.Key, Math.Min(w.Value, 255 * 256));
            foreach (var v in Values)
            {
                int r = (int)(v.Key >> 16), c = (int)(v.Key & 0xFFFF);
                IRow row = sheet.GetRow(r) ?? sheet.CreateRow(r);
                ICell cell = row.CreateCell(c);
                if (v.Value is double || v.Value is int || v.Value is long || v.Value is decimal || v.Value is float) cell.SetCellValue(Convert.ToDouble(v.Value));
                else cell.SetCellValue(Convert.ToString(v.Value));
                if (Centered.Contains(c)) cell.CellStyle = center;
            }
            foreach (var h in Heights) (sheet.GetRow(h.Key) ?? sheet.CreateRow(h.Key)).Height = (short)Math.Min(h.Value, short.MaxValue);
            if (Pictures.Added.Count == 0) return;
            IDrawing drawing = sheet.CreateDrawingPatriarch();
            foreach (ExcelPicture p in Pictures.Added)
            {
                int index = book.AddPicture(p.Bytes, p.PictureFormat == PictureFormat.Jpeg ? PictureType.JPEG : PictureType.PNG);
                IClientAnchor anchor = book.GetCreationHelper().CreateClientAnchor();
                anchor.Col1 = p.Column; anchor.Row1 = p.Row; anchor.Col2 = p.Column + 1; anchor.Row2 = p.Row + 1;
                drawing.CreatePicture(anchor, index);
            }
        }
    }

    public class CellRange
    {
        private readonly ExcelWorksheet ws;
        internal CellRange(ExcelWorksheet ws) { this.ws = ws; }
        public ExcelCell this[int row, int column] { get { return new ExcelCell(ws, row, column); } }
        /// <summary>Of a row's cells: the index of that row.</summary>
        public int FirstRowIndex { get; internal set; }
    }

    public class ExcelCell
    {
        private readonly ExcelWorksheet ws;
        private readonly int row, column;
        internal ExcelCell(ExcelWorksheet ws, int row, int column) { this.ws = ws; this.row = row; this.column = column; }
        public object Value
        {
            get { return ws.GetValue(row, column); }
            // The value always goes to Values, but on a loaded sheet the getter reads the NPOI
            // sheet, so a value set here is not read back. GemBox returns the value just set.
            set { ws.Values[((long)row << 16) + column] = value; }
        }
    }

    public class ExcelRow
    {
        private readonly ExcelWorksheet ws;
        internal readonly int Index;
        internal ExcelRow(ExcelWorksheet ws, int index) { this.ws = ws; Index = index; Cells = new CellRange(ws) { FirstRowIndex = index }; }
        public CellRange Cells { get; private set; }
        public int Height { get { int h; return ws.Heights.TryGetValue(Index, out h) ? h : 0; } set { ws.Heights[Index] = value; } }
    }

    public class ExcelColumn
    {
        private readonly ExcelWorksheet ws;
        internal readonly int Index;
        internal ExcelColumn(ExcelWorksheet ws, int index) { this.ws = ws; Index = index; }
        public int Width { get { int w; return ws.Widths.TryGetValue(Index, out w) ? w : ws.DefaultColumnWidth; } set { ws.Widths[Index] = value; } }
        /// <summary>
        /// In this stub the getter gives null, and the setter records only a centred horizontal
        /// alignment, which WriteTo turns into centred cells of that column. GemBox returns the
        /// column's style object and applies every setting of the style given.
        /// </summary>
        public CellStyle Style
        {
            get { return null; }
            set { if (value != null && value.HorizontalAlignment == HorizontalAlignmentStyle.Center) ws.Centered.Add(Index); }
        }
    }

    public class RowCollection
    {
        private readonly ExcelWorksheet ws;
        internal RowCollection(ExcelWorksheet ws) { this.ws = ws; }
        public ExcelRow this[int index] { get { return new ExcelRow(ws, index); } }
        public int Count { get { return ws.RowCount; } }
    }

    public class ColumnCollection
    {
        private readonly ExcelWorksheet ws;
        internal ColumnCollection(ExcelWorksheet ws) { this.ws = ws; }
        public ExcelColumn this[int index] { get { return new ExcelColumn(ws, index); } }
    }

    public class AnchorCell
    {
        internal readonly int Column, Row;
        /// <summary>
        /// moveWithCells is ignored and only the column and row indexes are kept; GemBox also
        /// records whether the picture moves with its cells.
        /// </summary>
        public AnchorCell(ExcelColumn column, ExcelRow row, bool moveWithCells) { Column = column.Index; Row = row.Index; }
    }

    public enum PictureFormat { None, Png, Jpeg, Gif, Bmp }

    public class PicturePosition
    {
        public AnchorCell From { get; internal set; }
        public ExcelRowAnchor To { get; internal set; }
    }

    public class ExcelRowAnchor
    {
        public ExcelRow Row { get; internal set; }
    }

    public class ExcelPicture
    {
        internal byte[] Bytes;
        internal int Column, Row;
        public PictureFormat PictureFormat { get; internal set; }
        public PicturePosition Position { get; internal set; }
        public MemoryStream PictureStream { get { return new MemoryStream(Bytes); } }
        public Image ToImage() { return Image.FromStream(new MemoryStream(Bytes)); }
    }

    /// <summary>A loaded sheet's pictures (read through NPOI), or those added to a new sheet.</summary>
    public class ExcelPictureCollection : IEnumerable<ExcelPicture>
    {
        private readonly ExcelWorksheet ws;
        internal readonly List<ExcelPicture> Added = new List<ExcelPicture>();
        internal ExcelPictureCollection(ExcelWorksheet ws) { this.ws = ws; }

        /// <summary>
        /// width, height and unit are ignored, and WriteTo later anchors the picture over exactly
        /// one cell; GemBox sizes the picture to the given width and height. Any extension other
        /// than .jpg or .jpeg is taken as PNG.
        /// </summary>
        public void Add(string path, AnchorCell anchor, int width, int height, LengthUnit unit)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            Added.Add(new ExcelPicture { Bytes = File.ReadAllBytes(path), Column = anchor.Column, Row = anchor.Row, PictureFormat = ext == ".jpg" || ext == ".jpeg" ? PictureFormat.Jpeg : PictureFormat.Png });
        }

        private List<ExcelPicture> Loaded()
        {
            List<ExcelPicture> list = new List<ExcelPicture>();
            if (ws.Sheet == null) return Added;
            IDrawing drawing = ws.Sheet.DrawingPatriarch;
            IEnumerable shapes = drawing is XSSFDrawing ? (IEnumerable)((XSSFDrawing)drawing).GetShapes() : drawing is HSSFPatriarch ? ((HSSFPatriarch)drawing).Children : null;
            if (shapes == null) return list;
            foreach (object shape in shapes)
            {
                IPicture pic = shape as IPicture;
                if (pic == null) continue;
                IClientAnchor a = pic.ClientAnchor;
                IPictureData data = pic.PictureData;
                PictureFormat format = data.PictureType == PictureType.JPEG ? PictureFormat.Jpeg : data.PictureType == PictureType.PNG ? PictureFormat.Png : data.PictureType == PictureType.BMP ? PictureFormat.Bmp : PictureFormat.None;
                list.Add(new ExcelPicture
                {
                    Bytes = data.Data, Column = a.Col1, Row = a.Row1, PictureFormat = format,
                    Position = new PicturePosition { To = new ExcelRowAnchor { Row = new ExcelRow(ws, a.Row1) } }
                });
            }
            return list;
        }

        public int Count { get { return Loaded().Count; } }
        public IEnumerator<ExcelPicture> GetEnumerator() { return Loaded().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
