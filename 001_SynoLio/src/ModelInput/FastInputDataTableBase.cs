/*
 * Extends DataTable for one entity type, whose name is the table name. It adds a cached runtime
 * form of that name, overridable row factories, columns for source file info, and a
 * LookupTableFields column list kept as a comma-joined string in ExtendedProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SynoLio.Naming;

namespace SynoLio.ModelInput
{
    public class FastInputDataTableBase : DataTable
    {
        private string _runtimeName = string.Empty;
        public string Name { get; set; }

        //Added to avoid multiple conversions of the Entity Type name
        public string RuntimeEntityTypeName()
        {
            // An empty cache means not yet computed; once set, it is not refreshed if
            // EntityTypeName changes later.
            if (string.IsNullOrEmpty(_runtimeName))
            {
                _runtimeName = VarNameNormalizer.FromUserInputForm(this.EntityTypeName,false);
            }
            return _runtimeName;
        }

        /// <summary>
        /// All four slots hold -1 when the table is created.
        /// </summary>
        public int[] KeyColumnIndexes = new int[4] { -1, -1, -1, -1 };

        public FastInputDataTableBase() { }

        public FastInputDataTableBase(string tablename) : base(tablename) {}

        public virtual DataRow GetNewDataRow()
        {
            return NewRow();
        }

        /// <summary>
        /// The base version ignores key1 and returns a new row that is not yet added to Rows.
        /// </summary>
        public virtual DataRow GetDataRow(string key1)
        {
            return GetNewDataRow();
        }


        public virtual void AddDateTimeColumn()
        {
            Columns.Add("DateTime", typeof(string));
        }
        public void AddFileInfoColumns()
        {
            DataColumn dtcol = Columns.Add("SourceDateTime", typeof(DateTime));
            dtcol.DateTimeMode = DataSetDateTime.Unspecified;
            Columns.Add("SourceSize", typeof(long));
        }

        public string EntityTypeName
        {
            get { return this.TableName; }
            set { this.TableName = value; }
        }

        public bool IsEntityTypeSingular { get; set; }

        public virtual bool ContainsKey(string entityName)
        {
            // Rows.Find needs a primary key on the table and throws MissingPrimaryKeyException
            // without one.
            return Rows.Find(entityName) != null;
        }

        protected string CollectionToString(IEnumerable<DataColumn> collection)
        {
            return String.Join(",", from c in collection select c.ColumnName);
        }

        public IEnumerable<DataColumn> StringToCollection(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return Enumerable.Empty<DataColumn>();
            }
            int autoOrdinal = 0;
            // The result is lazy, so columns are added only when it is enumerated. Missing names
            // become string columns moved to ordinals 0, 1 and so on in order: "A,B" with neither
            // present puts A first and B second.
            return str.Split(',').Select(s =>
            {
                if (!Columns.Contains(s))
                {
                    DataColumn column = Columns.Add(s, typeof(string));
                    column.SetOrdinal(autoOrdinal++);
                    return column;
                }
                return Columns[s];
            });
        }


        public IEnumerable<DataColumn> LookupTableFields
        {
            get
            {
                // Reading before the property is set throws, because the missing entry is null.
                return StringToCollection(ExtendedProperties["LookupTableFields"].ToString());

            }
            set
            {
                ExtendedProperties["LookupTableFields"] = CollectionToString(value);
            }
        }

    }
}
