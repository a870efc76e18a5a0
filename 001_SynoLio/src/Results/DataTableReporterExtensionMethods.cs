/*
 * Extension helpers that fetch or create DataSet tables and columns by name, and that turn
 * generated type or variable names into readable table and entity names through MakeLegalName.
 * Each AddOrGet method returns the existing item when the name is present and builds a new one
 * only otherwise, so repeated calls with one name share a single table or column.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace SynoLio.Results
{
    public static class DataTableReporterExtensionMethods
    {
        public static DataColumn AddOrGetColumn(this DataColumnCollection columns, string columnName, Type t)
        {
            if (columns.Contains(columnName))
                return columns[columnName];
            // An existing column is returned as is, even when its type differs from t.
            return columns.Add(columnName, t);
        }
        public static VE_PivotDataTable AddOrGetPivotDataTable(this DataTableCollection tables)
        {
            VE_PivotDataTable dataTable;
            var tableName = MakeLegalName(VE_PivotDataTable.PivotTableName, true);
            if (!tables.Contains(VE_PivotDataTable.PivotTableName))
                tables.Add(dataTable = new VE_PivotDataTable());
            else
                dataTable = tables[tableName] as VE_PivotDataTable;
            return dataTable;
        }
        public static EntityTypeDataTable AddOrGetEntityTypeDataTable(this DataTableCollection tables, string entityTypeName)
        {
            EntityTypeDataTable dataTable;
            string tableName = MakeLegalName(entityTypeName, true);
            if (!tables.Contains(tableName))
                tables.Add(dataTable = new EntityTypeDataTable(tableName) { EntityTypeName = MakeLegalName(entityTypeName, false) });
            else
                dataTable = tables[tableName] as EntityTypeDataTable;
            return dataTable;
        }

        public static DataTable AddOrGetTable(this DataTableCollection tables, string tableName)
        {
            if (tables.Contains(tableName))
                return tables[tableName];
            return tables.Add(tableName);
        }
        public static string MakeLegalName(this string entityType, bool forTable)
        {
            // Rewrites generic collection type names, reduces generated-code type names to the
            // captured type name without their assembly suffix, then strips the characters : / ? *
            // [ and ].
            entityType = Regex.Replace(entityType, @"SynoLio.Collections.VE_Collection`[0-9]*", "Collection of ");
            entityType = Regex.Replace(entityType, @"GeneratedCode.[^\.]*\.([^,]*)[^\]]*", "$1");
            entityType = Regex.Replace(entityType, @"[:\/?*\[\]]*", "");

            // For names of the form et_.rest, a rest other than the default collection variable
            // gives et.rest, with underscores turned to spaces for tables, e.g. Tank_.fuel_level
            // gives Tank.fuel level; a group-by collection gives et[by] for tables or et_by_by
            // otherwise; the default collection gives et[] for tables or the collection prefix
            // plus et otherwise.
            if (entityType.Contains("_."))
            {
                string varName = string.Empty;
                string et = entityType.Substring(0, entityType.IndexOf("_.", StringComparison.Ordinal));
                string by = string.Empty;
                var defaultCollPrefix = et + "_." + SynoLio.Naming.NamingService.COLLECTION_VAR_PREFIX + et;
                var groupByPrefix = defaultCollPrefix + "_by_";
                if (entityType.Contains(groupByPrefix))
                    by = entityType.Replace(groupByPrefix, "");
                else if (!entityType.Contains(defaultCollPrefix))
                    varName = entityType.Substring(entityType.IndexOf("_.", StringComparison.Ordinal) + 2);

                if (!string.IsNullOrEmpty(varName))
                {
                    if (forTable)
                        return string.Format("{0}.{1}", et, varName.Replace("_", " "));
                    return string.Format("{0}.{1}", et, varName);
                }

                if (forTable)
                    return string.Format("{0}[{1}]", et, by);
                if (string.IsNullOrEmpty(by))
                    return SynoLio.Naming.NamingService.COLLECTION_VAR_PREFIX + et;
                return string.Format("{0}_by_{1}", et, by);

            }

            return entityType;
        }
    }
}
