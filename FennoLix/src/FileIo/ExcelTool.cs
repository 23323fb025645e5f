/*
 * Reads the first worksheet of an Excel workbook into a DataTable of strings with Aspose.Cells,
 * using the first row as column names and returning null on any error.
 */
using System;
using Aspose.Cells;

using System.Data;

namespace FennoLix.FileIo
{
    public class ExcelTool
    {
        public static DataTable getExcelToTable(string excelUrl)
        {
            try
            {
                Workbook workbook = new Workbook();
                workbook.Open(excelUrl);
                Cells cells = workbook.Worksheets[0].Cells;
                return cells.ExportDataTableAsString(0, 0, cells.MaxDataRow + 1, cells.MaxColumn + 1, true);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
