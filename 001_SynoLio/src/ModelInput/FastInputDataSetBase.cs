/*
 * Wraps a DataSet whose tables are FastInputDataTableBase instances, one per entity type and named
 * after it, and saves and reloads them as XML with an embedded schema. Tables come in through
 * AddFastInputDataTable or the read methods, are found by name through the indexer, and are
 * enumerated sorted by name. AddSourceFileInfo adds a one-row table recording a source file's time
 * and size, which is enumerated like the others.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;

namespace SynoLio.ModelInput
{
    public class FastInputDataSetBase : DataSet, IEnumerable<FastInputDataTableBase>
    {
        public FastInputDataSetBase(string name) : base(name)
        { }

        public IEnumerable<string> EntityTypeNames
        {
            get
            {
                // The foreach cast needs every table, including _SourceInfoTable, to be a
                // FastInputDataTableBase; names come out in Tables order, not sorted.
                foreach (FastInputDataTableBase dt in Tables)
                {
                    yield return dt.EntityTypeName;
                }
            }
        }

        public IEnumerable<FastInputDataTableBase> EntityTypeData
        {
            get
            {
                return from dt in Tables.Cast<FastInputDataTableBase>()
                       select dt;
            }
        }

        public void RemoveEntityType(string entityTypeName)
        {
            // Stops at the first exact name match; the break also leaves the loop before the
            // changed collection is enumerated again.
            foreach (FastInputDataTableBase dt in Tables)
            {
                if (Object.Equals(dt.TableName, entityTypeName))
                {
                    Tables.Remove(dt);
                    break;
                }
            }
        }
        public void AddFastInputDataTable(FastInputDataTableBase fastInputDataTable)
        {
            // A name already present is ignored, so the existing table is kept and the new one is
            // dropped without notice.
            if (Tables[fastInputDataTable.TableName] == null)
            {
                Tables.Add(fastInputDataTable);
            }
        }

        public void AddSourceFileInfo(FileInfo sourceFileInfo)
        {
            // A missing file adds nothing; otherwise the row holds the UTC last write time in
            // column 0 and the size in bytes in column 1.
            if (!sourceFileInfo.Exists) return;
            DateTime lastWriteTime = sourceFileInfo.LastWriteTimeUtc;
            long fileSize = sourceFileInfo.Length;
            var sourceInfoTable = new FastInputDataTableBase("_SourceInfoTable");
            sourceInfoTable.AddFileInfoColumns();
            var newRow = sourceInfoTable.GetNewDataRow();
            newRow[0] = lastWriteTime;
            newRow[1] = fileSize;
            sourceInfoTable.Rows.Add(newRow);
            Tables.Add(sourceInfoTable);
        }

        public FastInputDataTableBase this[string Name]
        {
            get { return Tables[Name] as FastInputDataTableBase; }
        }

        public IEnumerator<FastInputDataTableBase> GetEnumerator()
        {
            // Sorting by table name makes the order independent of the order the tables were added
            // in; a plain DataTable becomes a null entry through the as cast.
            SortedList<string, FastInputDataTableBase> TableList = new SortedList<string, FastInputDataTableBase>();
            foreach (DataTable table in Tables)
            {
                TableList.Add(table.TableName, table as FastInputDataTableBase);
            }
            return TableList.Values.GetEnumerator();
        }

        void RemoveTimezone()
        {
            foreach (DataTable table in Tables)
            {
                foreach (DataColumn dc in table.Columns)
                {
                    if (dc.DataType == typeof(DateTime))
                    {
                        // Unspecified makes WriteXml store times without an offset, so they are
                        // not shifted when read back in another time zone.
                        dc.DateTimeMode = DataSetDateTime.Unspecified;
                    }
                }
            }
        }

        public void WriteData(string filepath)
        {
            RemoveTimezone();
            // WriteSchema keeps the column types so that ReadData can restore them with
            // XmlReadMode.ReadSchema.
            WriteXml(filepath, XmlWriteMode.WriteSchema);
        }

        public void ReadData(string fileName)
        {
            DataSet importDataSet = new DataSet();
            importDataSet.ReadXml(fileName, XmlReadMode.ReadSchema);
            // Tables are appended to any already here, and a name already present makes Tables.Add
            // throw.
            this.DataSetName = importDataSet.DataSetName;
            foreach (DataTable table in importDataSet.Tables)
            {
                // ReadXml creates plain DataTables, so each one is copied through a reader into a
                // FastInputDataTableBase of the same name.
                FastInputDataTableBase DTBase = new FastInputDataTableBase(table.TableName);
                DTBase.Load(table.CreateDataReader());
                this.Tables.Add(DTBase);
                // Load carries only rows and columns, so extended properties such as
                // LookupTableFields are copied by hand.
                foreach (DictionaryEntry de in table.ExtendedProperties)
                {
                    DTBase.ExtendedProperties.Add(de.Key, de.Value);
                }
            }
        }

        public void ReadXLSData(string fileName)
        {
            // Same as ReadData, except that extended properties are not copied, so
            // LookupTableFields stays unset on these tables.
            DataSet importDataSet = new DataSet();
            importDataSet.ReadXml(fileName, XmlReadMode.ReadSchema);
            this.DataSetName = importDataSet.DataSetName;
            foreach (DataTable table in importDataSet.Tables)
            {
                FastInputDataTableBase DTBase = new FastInputDataTableBase(table.TableName);
                DTBase.Load(table.CreateDataReader());
                this.Tables.Add(DTBase);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            SortedList<string, FastInputDataTableBase> TableList = new SortedList<string, FastInputDataTableBase>();
            foreach (FastInputDataTableBase table in Tables)
            {
                TableList.Add(table.TableName, table);
            }
            return TableList.Values.GetEnumerator();
        }
    }
}
