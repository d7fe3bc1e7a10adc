using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace AutopayAutogate
{
    /// <summary>
    /// Row of field values for CsvFileWriter. LineText is filled in by WriteRow with the exact text
    /// written, so it stays empty until the row is written.
    /// </summary>
    public class CsvRow : List<string>
    {
        public string LineText { get; set; }
    }

    /// <summary>
    /// StreamWriter that writes CsvRow values as comma-separated lines.
    /// </summary>
    public class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(Stream stream)
            : base(stream)
        {

        }

        public CsvFileWriter(string filename)
            : base(filename)
        {

        }

        /// <summary>
        /// Writes a single row to a CSV file.
        /// </summary>
        /// <param name="row">The row to be written</param>
        public void WriteRow(CsvRow row)
        {
            // Each row becomes exactly one WriteLine call. An empty row writes an empty line.
            StringBuilder builder = new StringBuilder();
            bool firstColumn = true;
            // A null value throws on IndexOfAny, so every value must be non-null. For example,
            // a"b,c is written as "a""b,c".
            foreach (string value in row)
            {
                // Add separator if this isn't the first value
                if (!firstColumn)
                    builder.Append(',');
                // Implement special handling for values that contain comma or quote
                // Enclose in quotes and double up any double quotes
                if (value.IndexOfAny(new char[] { '"', ',' }) != -1)
                    builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
                else
                    builder.Append(value);
                firstColumn = false;
            }
            // LineText is overwritten each time the same row is written.
            row.LineText = builder.ToString();
            WriteLine(row.LineText);
        }
    }
}
