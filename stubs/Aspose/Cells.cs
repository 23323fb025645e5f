// A replacement of Aspose.Cells: the members that ExcelTool calls, reading .xls and .xlsx
// through ExcelDataReader.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using ExcelDataReader;

namespace Aspose.Cells
{
    public class Workbook
    {
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();

        public void Open(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int j = 0; j < row.Length; j++)
                        {
                            row[j] = reader.GetValue(j);
                        }
                        rows.Add(row);
                    }
                    Worksheets.Add(new Worksheet(new Cells(rows)));
                } while (reader.NextResult());
            }
        }
    }

    public class Worksheet
    {
        internal Worksheet(Cells cells)
        {
            Cells = cells;
        }

        public Cells Cells { get; }
    }

    public class Cells
    {
        private readonly List<object[]> rows;

        internal Cells(List<object[]> rows)
        {
            this.rows = rows;
            MaxDataRow = -1;
            MaxColumn = -1;
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    if (Text(i, j) != "")
                    {
                        MaxDataRow = i;
                        MaxColumn = Math.Max(MaxColumn, j);
                    }
                }
            }
        }

        /// <summary>Index of the last row holding data, -1 when there is none.</summary>
        public int MaxDataRow { get; }

        /// <summary>Index of the last column holding data, -1 when there is none.</summary>
        public int MaxColumn { get; }

        public DataTable ExportDataTableAsString(int firstRow, int firstColumn, int totalRows, int totalColumns, bool exportColumnName)
        {
            DataTable table = new DataTable();
            for (int j = 0; j < totalColumns; j++)
            {
                table.Columns.Add(exportColumnName ? Text(firstRow, firstColumn + j) : "", typeof(string));
            }
            for (int i = exportColumnName ? 1 : 0; i < totalRows; i++)
            {
                DataRow row = table.NewRow();
                for (int j = 0; j < totalColumns; j++)
                {
                    row[j] = Text(firstRow + i, firstColumn + j);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        private string Text(int row, int column)
        {
            if (row >= rows.Count || column >= rows[row].Length)
            {
                return "";
            }
            // Raw value in invariant culture, ignoring the cell's number format, which
            // Aspose.Cells applies when exporting as strings.
            return Convert.ToString(rows[row][column], CultureInfo.InvariantCulture);
        }
    }
}
