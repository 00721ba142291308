/*
 * Moves DataTables to and from spreadsheet files with GemBox.Spreadsheet. The Export overloads
 * write each table to its own worksheet with column headers in the first row. One overload can
 * also size columns and place image files beside rows. Import reads the first worksheet into a
 * DataTable, using row 0 as headers, and can return its pictures as images keyed by a target file
 * path. CheckColumn then lists the expected headers the table lacks.
 */
using GemBox.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;

namespace RendaDex.Media.Serialization
{
    /// <summary>
    /// excle相关操作（需要引入GemBox.Spreadsheet.dll）
    /// </summary>
    public class ExcelFileHelper
    {
        /// <summary>
        /// Runs once before any member of this class is used, because GemBox needs SetLicense
        /// before workbook objects are created.
        /// </summary>
        static ExcelFileHelper()
        {
            SpreadsheetInfo.SetLicense("LICENSE-KEY-PLACEHOLDER");
        }
        /// <summary>
        /// 导出excle直接把数据集合导出成excle，每个worksheet对应一个表
        /// </summary>
        /// <param name="fullFileName">文件完整路径</param>
        /// <param name="insertDataTables">表集合,以sheetname为键</param>
        /// <returns>是否成功</returns>
        public static bool Export(string fullFileName, Dictionary<string, DataTable> insertDataTables)
        {
            ExcelFile ef = new ExcelFile();
            try
            {
                foreach (KeyValuePair<string, DataTable> keyValuePair in insertDataTables)
                {
                    ExcelWorksheet ws = ef.Worksheets.Add(keyValuePair.Key);
                    DataTable insertDataTable = keyValuePair.Value;
                    InsertDataTableOptions options = new InsertDataTableOptions();
                    options.ColumnHeaders = true;
                    options.StartColumn = 0;
                    options.StartRow = 0;

                    ws.InsertDataTable(insertDataTable, options);
                }
                // Any exception from adding sheets, inserting data or saving is caught and
                // reported only as false.
                ef.Save(fullFileName);
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// 导出excle
        /// </summary>
        /// <param name="fullFileName">文件需要存储在本地的完整路径</param>
        /// <param name="insertDataSets">DataSet</param>
        /// <returns>是否成功</returns>
        public static bool Export(string fullFileName, DataSet insertDataSets)
        {
            ExcelFile ef = new ExcelFile();
            try
            {
                foreach (DataTable insertDataTable in insertDataSets.Tables)
                {
                    // A table without a name gets a random number from 0 to 19999 as its sheet
                    // name.
                    ExcelWorksheet ws = ef.Worksheets.Add(string.IsNullOrEmpty(insertDataTable.TableName) ? new Random().Next(0, 20000).ToString() : insertDataTable.TableName);
                    InsertDataTableOptions options = new InsertDataTableOptions();
                    options.ColumnHeaders = true;
                    options.StartColumn = 0;
                    options.StartRow = 0;

                    ws.InsertDataTable(insertDataTable, options);
                }
                ef.Save(fullFileName);
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// 导出excle
        /// </summary>
        /// <param name="fullFileName">文件需要存储在本地的完整路径</param>
        /// <param name="insertDataTable">DataTable</param>
        /// <returns>是否成功</returns>
        public static bool Export(string fullFileName, DataTable insertDataTable, List<int> widthList = null, string appPath = "", int picIndex = 0)
        {

            // Unlike the other overloads this one has no try/catch, so failures throw and true is
            // its only return value.
            ExcelFile ef = new ExcelFile();
            string sheetName = string.IsNullOrEmpty(insertDataTable.TableName) ? "导出" : insertDataTable.TableName;
            ExcelWorksheet ws = ef.Worksheets.Add(sheetName);

            // 7680 (2560 * 3) is the width of every column that widthList does not set.
            ws.DefaultColumnWidth = 2560 * 3;

            CellStyle style = new CellStyle();
            style.HorizontalAlignment = HorizontalAlignmentStyle.Center;
            style.VerticalAlignment = VerticalAlignmentStyle.Center;
            if (widthList != null)
            {
                int i = 0;
                // Widths apply by position: widthList[0] goes to the first column and so on, and
                // only these columns also get the centered style.
                foreach (int itemwidth in widthList)
                {
                    ws.Columns[i].Style = style;
                    ws.Columns[i].Width = itemwidth;
                    i++;
                }
            }
            //插入图片
            if (!string.IsNullOrWhiteSpace(appPath))
            {
                // Each row needs a FilePath value, which is appended to appPath with no separator
                // added, so one of the two must supply it.
                foreach (DataRow item in insertDataTable.Rows)
                {
                    string filePath = appPath + item["FilePath"].ToString();

                    if (File.Exists(filePath))
                    {
                        int index = insertDataTable.Rows.IndexOf(item);
                        // Sheet row index + 1 because row 0 will hold the column headers; data row
                        // 0 therefore sits on sheet row 1, made 1280 tall to fit the picture.
                        ws.Rows[index + 1].Height = 1280;
                        // Counted from the right while FilePath still exists: with 6 columns and
                        // picIndex 0 the 100 by 80 pixel picture goes into column 3.
                        int newIndex = insertDataTable.Columns.Count - 3 - picIndex;
                        // The anchor uses ws.Rows[index + 1], the same row made taller.
                        ws.Pictures.Add(filePath, new AnchorCell(ws.Columns[newIndex], ws.Rows[index + 1], false), 100, 80, LengthUnit.Pixel);
                    }
                }
                // Removes FilePath from the caller's own table, so it is not exported and is gone
                // after the call returns.
                insertDataTable.Columns.Remove("FilePath");
            }
            InsertDataTableOptions options = new InsertDataTableOptions();
            options.ColumnHeaders = true;
            options.StartColumn = 0;
            options.StartRow = 0;
            // Inserted after the heights and pictures are set, filling from the first cell with
            // headers on row 0.
            ws.InsertDataTable(insertDataTable, options);
            if (!Directory.Exists(Path.GetDirectoryName(fullFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullFileName));
            }
            ef.Save(fullFileName);
            return true;
        }

        /// <summary>
        /// 导入excel
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="columnsCount">需要获取信息的列数</param>
        /// <param name="importDataTable">获取的信息表</param>
        /// <returns>导入是否成功</returns>
        public static bool Import(string filePath, int columnsCount, out DataTable importDataTable)
        {
            // Passes an empty picture folder, so no picture columns are added and the dictionary
            // comes back empty.
            Dictionary<string, System.Drawing.Image> pictureDic = new Dictionary<string, Image>();
            return Import(filePath, columnsCount, out importDataTable, "", out pictureDic);
        }

        /// <summary>
        /// 导入excel
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="columnsCount">需要获取信息的列数</param>
        /// <param name="importDataTable">获取的信息表</param>
        /// <returns>导入是否成功</returns>
        public static bool Import(string filePath, int columnsCount, out DataTable importDataTable, string savePicturesDir, out Dictionary<string, System.Drawing.Image> pictureDic)
        {
            importDataTable = new DataTable();
            pictureDic = new Dictionary<string, Image>();
            try
            {
                Path.GetExtension(filePath);
                ExcelFile ef;
                switch (Path.GetExtension(filePath).ToLower())
                {
                    case ".xlsx":
                        ef = ExcelFile.Load(filePath, LoadOptions.XlsxDefault);
                        break;
                    case ".xls":
                        ef = ExcelFile.Load(filePath, LoadOptions.XlsDefault);
                        break;
                    default:
                        ef = ExcelFile.Load(filePath);
                        break;
                }
                List<DataColumn> dataColumns = new List<DataColumn>();
                // Headers come from the first row, read left to right for up to columnsCount cells
                // and stopping at the first empty cell; with columnsCount 5 and the fourth cell
                // empty, only three columns result.
                for (int i = 0; i < columnsCount; i++)
                {
                    object cellValue = ef.Worksheets[0].Cells[0, i].Value;
                    if (cellValue == null)
                    {
                        break;
                    }
                    dataColumns.Add(new DataColumn(cellValue.ToString()));
                }
                // Repeated header text makes AddRange throw a DuplicateNameException, which the
                // catch turns into false.
                importDataTable.Columns.AddRange(dataColumns.ToArray());

                // Starts at row 1, below the headers, in column 0, and asks for Rows.Count - 1
                // rows, the sheet's row count without the header.
                ef.Worksheets[0].ExtractToDataTable(importDataTable, new ExtractToDataTableOptions(1, 0, ef.Worksheets[0].Rows.Count - 1));


                if (!string.IsNullOrWhiteSpace(savePicturesDir))
                {
                    // Creates the parent of savePicturesDir, not the path itself: with a trailing
                    // separator that parent is the named folder, and without one it is the folder
                    // above it.
                    if (!Directory.Exists(Path.GetDirectoryName(savePicturesDir)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(savePicturesDir));
                    }
                    //保存图片
                    ExcelPictureCollection pictures = ef.Worksheets[0].Pictures;
                    if (pictures.Count > 0)
                    {
                        // These three columns are added only when the sheet has pictures and are
                        // filled only on rows that carry one.
                        importDataTable.Columns.Add("pictureName");
                        importDataTable.Columns.Add("pictureSize");
                        importDataTable.Columns.Add("pictureFormat");
                        foreach (var item in ef.Worksheets[0].Pictures)
                        {
                            // 获取图片所在行
                            int rowIndex = item.Position.To.Row.Cells.FirstRowIndex;

                            // A picture ending on the header row has no table row and is skipped.
                            if (rowIndex != 0)
                            {
                                // The name is the row number, a millisecond timestamp and the
                                // format name, so row 3 gives "3", 17 timestamp digits, "." and
                                // the format. Two pictures ending on one row in the same
                                // millisecond share a name, and the repeated dictionary key makes
                                // Add throw, so the method returns false.
                                string pictureName = rowIndex + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "." + item.PictureFormat.ToString();
                                importDataTable.Rows[rowIndex - 1]["pictureName"] = pictureName;
                                importDataTable.Rows[rowIndex - 1]["pictureSize"] = item.PictureStream.Length;
                                importDataTable.Rows[rowIndex - 1]["pictureFormat"] = item.PictureFormat.ToString();
                                // Images are only returned, keyed by their target path; nothing is
                                // written to savePicturesDir here.
                                pictureDic.Add(Path.Combine(savePicturesDir, pictureName), item.ToImage());
                            }
                        }
                    }


                }
                return true;
            }
            catch
            {
                // Any failure, such as a missing file or a picture row beyond the table, gives
                // false, and importDataTable may already be partly filled.
                return false;
            }

        }

        /// <summary>
        /// Returns each name from columnList that columns lacks, each followed by a space, or an
        /// empty string when all are present: columns A and B with list A, C, D give "C D ".
        /// </summary>
        public static string CheckColumn(DataColumnCollection columns, List<string> columnList)
        {

            string notCotainCoulumn = "";
            foreach (string item in columnList)
            {
                if (!columns.Contains(item))
                {
                    notCotainCoulumn += item + " ";
                }
            }
            return notCotainCoulumn;
        }
    }
}
