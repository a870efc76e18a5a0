using System.Collections.Generic;
using System.Data;
using SynoLio.Naming;

namespace SynoLio.ModelInput
{
    /// <summary>
    /// Maps the columns of an input table onto the entity type it holds. The type is the one
    /// given, or else the table's name; column names are matched after normalizing, and a
    /// leading '*' (the mark of a key column) is ignored.
    /// </summary>
    public class FastInputDataTableInfo
    {
        public string EntityTypeName { get; }

        /// <summary>-1 when the model has no such entity type.</summary>
        public int EntityTypeIndex { get; } = -1;

        public int NumberOfKeyColumns { get; }

        /// <summary>Index of the time column (DateTime, Time or CalendarTime); -1 when none.</summary>
        public int DateTimeIndex { get; } = -1;

        public List<DataColumnInfo> DataColumnInfos { get; } = new List<DataColumnInfo>();

        /// <summary>The key attribute columns and the time columns.</summary>
        public List<DataColumnInfo> EntityKeyColumnInfo { get; } = new List<DataColumnInfo>();

        public FastInputDataTableInfo(DataTable dataTable, RuntimeContext runtimeContext, string entityTypeName)
        {
            EntityTypeName = VarNameNormalizer.FromUserInputForm(entityTypeName ?? dataTable.TableName, false);
            if (!runtimeContext.EntityTypeIndexes.TryGetValue(EntityTypeName, out var entityTypeIndex))
            {
                return;
            }
            EntityTypeIndex = entityTypeIndex;
            runtimeContext.AttributeIndexesByEntityType.TryGetValue(EntityTypeName, out var attributes);
            runtimeContext.VariableIndexesByEntityType.TryGetValue(EntityTypeName, out var variables);
            runtimeContext.TableFunctionsByEntityType.TryGetValue(EntityTypeName, out var lookupTables);
            runtimeContext.KeyAttributesByEntityType.TryGetValue(EntityTypeName, out var keyAttributes);
            NumberOfKeyColumns = keyAttributes?.Count ?? 0;

            foreach (DataColumn column in dataTable.Columns)
            {
                var name = VarNameNormalizer.FromUserInputForm(column.ColumnName.TrimStart('*'), false);
                var info = new DataColumnInfo { ColumnIndex = column.Ordinal, ColumnName = name, ColumnType = ColumnMappingType.Other };
                if (attributes != null && attributes.TryGetValue(name, out var index))
                {
                    info.ColumnType = ColumnMappingType.Attribute;
                    info.ItemIndex = index;
                    info.KeyIndex = keyAttributes?.IndexOf(name) ?? -1;
                }
                else if (variables != null && variables.TryGetValue(name, out index))
                {
                    info.ColumnType = ColumnMappingType.Variable;
                    info.ItemIndex = index;
                }
                else if (lookupTables != null && lookupTables.TryGetValue(name, out index))
                {
                    info.ColumnType = ColumnMappingType.LookupTable;
                    info.ItemIndex = index;
                }
                else
                {
                    switch (name.ToLower())
                    {
                        case InputColumnNames.NORMALIZED_DATE_TIME_COLUMN:
                            info.ColumnType = ColumnMappingType.DateTime;
                            break;
                        case InputColumnNames.NORMALIZED_RELATIVE_TIME_COLUMN:
                            info.ColumnType = ColumnMappingType.RelativeTime;
                            break;
                        case InputColumnNames.NORMALIZED_CALENDAR_TIME_COLUMN:
                            info.ColumnType = ColumnMappingType.CalendarTime;
                            break;
                        case InputColumnNames.NORMALIZED_ENABLED_COLUMN:
                            info.ColumnType = ColumnMappingType.Enabled;
                            break;
                    }
                }

                var isTime = info.ColumnType == ColumnMappingType.DateTime || info.ColumnType == ColumnMappingType.RelativeTime
                    || info.ColumnType == ColumnMappingType.CalendarTime;
                if (isTime && DateTimeIndex < 0)
                {
                    DateTimeIndex = info.ColumnIndex;
                }
                if (isTime || info.KeyIndex >= 0)
                {
                    EntityKeyColumnInfo.Add(info);
                }
                DataColumnInfos.Add(info);
            }
        }
    }
}
