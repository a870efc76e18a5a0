using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using MiniExcel = MiniExcelLibs.MiniExcel;
using SynoLio.Results;

namespace VentityAPI
{
    /// <summary>
    /// Writes a result as csv or xlsx. Horizontal gives one table per entity type (a section of
    /// the csv file, a sheet of the workbook); Vertical and Tidy give the one long pivot table.
    /// </summary>
    public static class TabularFileReporter
    {
        /// <param name="entityTypeNames">The entity types to report; null reports every type.</param>
        /// <param name="encoding">The csv text encoding; null gives UTF-8.</param>
        public static void CreateReport(ScenarioResult result, string filePath, IEnumerable<string> entityTypeNames, Encoding encoding,
            string format, ReportingStyle style, bool overwrite)
        {
            if (!overwrite && File.Exists(filePath))
            {
                throw new IOException("File already exists: " + filePath);
            }
            var tables = new DataSet();
            if (style == ReportingStyle.Horizontal)
            {
                foreach (var entityTypeName in entityTypeNames ?? result.ModelData.EntityTypeNames)
                {
                    tables.Tables.Add(result.DataReport.CreateNewTable(entityTypeName));
                }
            }
            else
            {
                tables.Tables.Add(result.DataReport.GetPivotTable().Result.Copy());
            }

            if (format == "xlsx")
            {
                File.Delete(filePath);
                MiniExcel.SaveAs(filePath, tables);
                return;
            }
            using (var writer = new StreamWriter(filePath, false, encoding ?? Encoding.UTF8))
            {
                foreach (DataTable table in tables.Tables)
                {
                    if (style == ReportingStyle.Horizontal)
                    {
                        writer.WriteLine("#" + table.TableName + "#");
                    }
                    writer.WriteLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => CsvField(c.ColumnName))));
                    foreach (DataRow row in table.Rows)
                    {
                        writer.WriteLine(string.Join(",", row.ItemArray.Select(v => CsvField(v.ToString()))));
                    }
                }
            }
        }

        private static string CsvField(string text)
        {
            return text.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
