/*
 * Builds ADO.NET tables from one scenario's saved entity data and caches them in the inherited
 * Tables collection. There is one table per entity type, optionally limited to selected entities,
 * plus a long-form pivot table and filtered copies for scenario comparison. The async getters
 * first look in Tables. They then share one loading task per key through DataLoadingTasks, so
 * concurrent requests for the same table await a single build. The builders replay each entity's
 * attribute change list in time-slice order and read variable values by slice index. Stored tables
 * are added under a lock on Tables, and selection tables are never stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SynoLio.Naming;

namespace SynoLio.Results {
  /// <summary>
  /// A DataSet whose tables are filled on demand from Result.ModelData; Result must be set before
  /// any getter runs.
  /// </summary>
  public class ScenarioResultsDataSet : DataSet {
    #region Fields

    /// <summary>
    /// Built with a default CancellationToken, which can never be cancelled. Only
    /// GetScenarioDiffDataTable and GetPivotTable start work through it; the GetDataTable overloads
    /// start cold tasks with Task.Start.
    /// </summary>
    private readonly TaskFactory _factory;

    #endregion Fields

    #region Properties

    public ScenarioResult Result { get; internal set; }

    /// <summary>
    /// The same type list CreateNewPivotTable walks.
    /// </summary>
    public IEnumerable<string> StandardReportNames => Result.ModelData.EntityTypeNames;

    /// <summary>
    /// Keyed by table name for stored tables, or by the caller's taskId for selection loads.
    /// Nothing here removes an entry, so a key keeps returning its first task's outcome, including
    /// a null table or a fault.
    /// </summary>
    public ConcurrentDictionary<string, Task<DataTable>> DataLoadingTasks { get; }

    #endregion Properties

    #region Constructors

    public ScenarioResultsDataSet(ScenarioResult scenarioResult) {
      _factory = new TaskFactory(new CancellationToken());
      Result = scenarioResult;
      DataLoadingTasks = new ConcurrentDictionary<string, Task<DataTable>>();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// For a non-selection request the taskId argument is replaced by the table name. For example,
    /// "Truck" returns Tables["Truck"] if it is stored, and otherwise joins or starts the load
    /// under key "Truck". A selection request skips Tables and is cached only under its taskId, so
    /// reusing a taskId returns the earlier selection.
    /// </summary>
    public async Task<DataTable> GetDataTable(string entityTypeName, bool isSelection, string taskId) {
      string tableName = entityTypeName;

      if (!isSelection) {
        if (Tables.Contains(tableName)) return Tables[tableName];
        taskId = tableName;
      }

      Task<DataTable> task;

      if (!DataLoadingTasks.ContainsKey(taskId)) {
        // The task is created cold and started only after it is registered, so the dictionary
        // never holds a task that could finish before anyone can find it. Only the caller whose
        // task is registered starts it. A task that fails stays registered, and later awaits on
        // the same key rethrow its exception.
        task = new Task<DataTable>(() => GetNewDataTable(entityTypeName, isSelection, tableName));
        if (DataLoadingTasks.TryAdd(taskId, task)) task.Start();
        else task = DataLoadingTasks[taskId];
      }
      else
        task = DataLoadingTasks[taskId];

      return await task;
    }

    public async Task<DataTable> GetDataTable(IModelTreeNode entity, bool isSelection, string taskId) {
      // A runtime name containing "[" is treated as a collection and converted through
      // NamingService; any other name is used as is.
      string entityTypeName = entity.RuntimeName.Contains("[") ? NamingService.GetCollectionTypeNameFromRuntimeTypeName(entity.RuntimeName, true) : entity.RuntimeName;
      string tableName = entityTypeName;

      if (!isSelection) {
        if (Tables.Contains(tableName)) return Tables[tableName];
        taskId = tableName;
      }

      Task<DataTable> task;

      if (!DataLoadingTasks.ContainsKey(taskId)) {
        task = new Task<DataTable>(() => GetNewDataTable(entityTypeName, isSelection, tableName));
        // Only the caller whose task is registered starts it; another caller that got there
        // first has its task awaited instead.
        if (DataLoadingTasks.TryAdd(taskId, task)) task.Start();
        else task = DataLoadingTasks[taskId];
      }
      else
        task = DataLoadingTasks[taskId];

      return await task;
    }

    public async Task<DataTable> GetDataTable(IModelTreeNode entity, string scenarioName, bool isSelection, string taskId) {
      string entityTypeName = entity.RuntimeName.Contains("[") ? NamingService.GetCollectionTypeNameFromRuntimeTypeName(entity.RuntimeName, true) : entity.RuntimeName;
      // The scenario name only extends the cache key and table name: type "Truck" with scenario
      // "Base" gives "TruckBase". The rows are still built from this set's own Result.
      string tableName = entityTypeName + scenarioName;

      if (!isSelection) {
        if (Tables.Contains(tableName)) return Tables[tableName];
        taskId = tableName;
      }

      Task<DataTable> task;

      if (!DataLoadingTasks.ContainsKey(taskId)) {
        task = new Task<DataTable>(() => GetNewDataTable(entityTypeName, isSelection, tableName));
        // Only the caller whose task is registered starts it; another caller that got there
        // first has its task awaited instead.
        if (DataLoadingTasks.TryAdd(taskId, task)) task.Start();
        else task = DataLoadingTasks[taskId];
      }
      else
        task = DataLoadingTasks[taskId];

      return await task;
    }

    /// <summary>
    /// Synchronous variant that bypasses DataLoadingTasks and builds on the calling thread. Two
    /// concurrent calls can therefore build twice. Only the first table is stored, but each caller
    /// receives its own built instance.
    /// </summary>
    public DataTable GetDataTable(IModelTreeNode entity, string scenarioName, bool isSelection) {
      string entityTypeName = entity.RuntimeName.Contains("[") ? NamingService.GetCollectionTypeNameFromRuntimeTypeName(entity.RuntimeName, true) : entity.RuntimeName;
      string tableName = entityTypeName + scenarioName;

      if (!isSelection && Tables.Contains(tableName))
        return Tables[tableName];

      return GetNewDataTable(entityTypeName, isSelection, tableName);
    }

    /// <summary>
    /// The stored table's name is scenarioName followed by the component. A bracketed component
    /// becomes its element type name plus "Collection"; any other component becomes its normalized
    /// name. The parameters after componentName only shape the copy returned to the caller.
    /// </summary>
    public async Task<DataTable> GetScenarioDiffDataTable(string componentName, string elementName, string elementType, string entityId, string scenarioName) {
      string tableName = scenarioName;

      if (componentName.Contains("["))
        tableName += NamingService.GetElementTypeNameFromCollectionTypeName(componentName) + "Collection";
      else
        tableName += VarNameNormalizer.FromUserInputForm(componentName, false);

      Task<DataTable> task;

      if (Tables.Contains(tableName)) {
        var standardTable = Tables[tableName];
        DataTable dataTable;

        // An entity filter wins over an element projection. Single quotes are doubled so the id
        // stays one RowFilter string literal: a'b becomes 'a''b'.
        if (!string.IsNullOrEmpty(entityId)) {
          DataView dataView = new DataView(standardTable) {
            RowFilter = "EntityName = '" + entityId.Replace("'", "''") + "'"
          };
          dataTable = dataView.ToTable();
        }
        else if (!string.IsNullOrEmpty(elementName)) {
          DataView dataView = new DataView(standardTable);
          // ToTable(true, ...) keeps distinct rows over these four columns only. Rows that agree
          // on DateTime, Run, EntityName and the chosen element collapse to one.
          dataTable = dataView.ToTable(true, new[] {"DateTime", "Run", "EntityName", elementName});
        }
        else
          dataTable = standardTable.Copy();

        return dataTable;
      }

      // Checking and registering under one lock keeps two callers from starting two loads.
      lock (DataLoadingTasks) {
        // The type name passed to CreateNewTable is derived differently from the table name:
        // bracketed names go through GetCollectionTypeNameFromRuntimeTypeName here.
        if (!DataLoadingTasks.ContainsKey(tableName))
          DataLoadingTasks.TryAdd(tableName, task = _factory.StartNew(() => {
            string collectionType = componentName.Contains("[") ? NamingService.GetCollectionTypeNameFromRuntimeTypeName(componentName, true) : VarNameNormalizer.FromUserInputForm(componentName, false);
            DataTable collectionTable = CreateNewTable(collectionType);
            // An unknown entity type, or one with no entity list, gives no table.
            if (collectionTable == null) return null;
            // Renaming to the cache key lets the Tables check at the top find this table when the
            // method calls itself again.
            collectionTable.TableName = tableName;
            lock (Tables) Tables.Add(collectionTable);
            return collectionTable;
          }));
        else
          task = DataLoadingTasks[tableName];
      }

      // Every caller, whether or not it started the load, receives a copy of the stored table
      // with its own entity filter or column projection, through the Tables check above. The
      // stored table always keeps every entity.
      if (await task == null) return null;
      // The load stored the table under this same tableName, so this call takes the Tables branch
      // and returns the filtered or projected copy.
      return await GetScenarioDiffDataTable(componentName, elementName, elementType, entityId, scenarioName);
    }

    /// <summary>
    /// One pivot table covers every entity type. Unlike the comparison tables, callers receive the
    /// stored instance itself, not a copy.
    /// </summary>
    public async Task<VE_PivotDataTable> GetPivotTable() {
      string tableName = VE_PivotDataTable.PivotTableName;

      if (Tables.Contains(tableName)) return Tables[tableName] as VE_PivotDataTable;

      Task<DataTable> task;

      lock (DataLoadingTasks) {
        if (!DataLoadingTasks.ContainsKey(tableName))
          DataLoadingTasks.TryAdd(tableName, task = _factory.StartNew<DataTable>(() => {
            VE_PivotDataTable pivotDataTable = CreateNewPivotTable();
            lock (Tables) Tables.Add(pivotDataTable);
            return pivotDataTable;
          }));
        else
          task = DataLoadingTasks[tableName];
      }

      return await task as VE_PivotDataTable;
    }

    public DataTable GetActionLogDataTable() {
      return Result.ModelData.ActionLog.ActionDataTable;
    }

    /// <summary>
    /// Emits one row per entity, per saved time slice, per attribute or variable, with every value
    /// held in the string column FieldValue. For example, a type with 2 attributes and 3 variables
    /// and an entity saved over slices 5 to 7 gives 3 × 5 = 15 rows.
    /// </summary>
    private VE_PivotDataTable CreateNewPivotTable() {
      VE_PivotDataTable pivotTable = new VE_PivotDataTable();
      DataColumn dateColumn = null;
      DataColumn runColumn = pivotTable.Columns.AddOrGetColumn("Run", typeof(string));
      DataColumn entityColumn = null;
      DataColumn entityTypeColumn = null;
      DataColumn fieldNameColumn = null;
      DataColumn fieldTypeColumn = null;
      DataColumn fieldValueColumn;
      // With relative time, DateTime holds doubles from TimeStamp; otherwise it holds DateTime
      // values from TimeSlices, both indexed by slice.
      Type dateType = Result.ModelData.IsRelativeTime ? typeof(double) : typeof(DateTime);
      dateColumn = pivotTable.Columns.AddOrGetColumn("DateTime", dateType);
      entityColumn = pivotTable.Columns.AddOrGetColumn("EntityName", typeof(string));
      entityTypeColumn = pivotTable.Columns.AddOrGetColumn("EntityType", typeof(string));
      fieldNameColumn = pivotTable.Columns.AddOrGetColumn("FieldName", typeof(string));
      fieldTypeColumn = pivotTable.Columns.AddOrGetColumn("FieldType", typeof(string));
      fieldValueColumn = pivotTable.Columns.AddOrGetColumn("FieldValue", typeof(string));

      foreach (string entityTypeName in Result.ModelData.EntityTypeNames) {
        PM_EntityTypeData entityTypeData = Result.ModelData.GetEntityTypeData(entityTypeName);
        string denormalizedTypeName = VarNameNormalizer.DenormalizeEntityTypeName(entityTypeName);
        int attributeCount = entityTypeData.AttributeNames.Count();

        foreach (var pmEntity in entityTypeData.Entities.OrderBy(ent => ent.ActiveStart)) {
          string[] attributeArray = new string[attributeCount];

          int changesCount = pmEntity.ChangesList.ChangesCount;
          SortedList<int, AttributeChange> changesList = pmEntity.ChangesList.ChangesList;
          AttributeChange attributeChange = null;
          int changesPosition = 0;
          double[][] varValues = pmEntity.VarValues;

          string entityName = pmEntity.UniqueName;
          // An entity without a unique name is labelled with its type's display name.
          if (string.IsNullOrEmpty(entityName))
            entityName = denormalizedTypeName;

          changesPosition = 0;
          if (changesCount > 0)
            attributeChange = changesList.ElementAt(0).Value;

          // Runs from FirstSave through LastSave inclusive.
          for (int scenarioTimeSlice = pmEntity.FirstSave; scenarioTimeSlice < pmEntity.LastSave + 1; scenarioTimeSlice++) {
            object currentTimeStamp = Result.ModelData.IsRelativeTime ? (object) Result.ModelData.TimeStamp[scenarioTimeSlice] : Result.ModelData.TimeSlices[scenarioTimeSlice];

            // Applies, in list order, every change whose TimeSlice is at or before the current
            // slice, so attribute values carry forward until changed. With changes at slices 3 and
            // 6 and slices 2 to 7, slice 2 is empty, 3 to 5 show the first value and 6 to 7 the
            // second. Here the raw slice is compared, without the SaveTimes mapping CreateNewTable
            // uses.
            while (changesPosition < changesCount) {
              if (scenarioTimeSlice < attributeChange.TimeSlice)
                break;

              attributeArray[attributeChange.AttributeIndex] = attributeChange.AttributeValue;
              changesPosition++;

              if (changesPosition < changesCount)
                attributeChange = changesList.ElementAt(changesPosition).Value;
            }

            var attributeIndex = 0;

            foreach (var attName in entityTypeData.AttributeNames) {
              var dataRow = pivotTable.NewRow();

              dataRow.SetField(dateColumn, currentTimeStamp);
              dataRow.SetField(entityColumn, entityName);
              dataRow.SetField(entityTypeColumn, denormalizedTypeName);
              dataRow.SetField(fieldNameColumn, attName);
              dataRow.SetField(fieldTypeColumn, "Attribute");
              dataRow.SetField(runColumn, Result.ScenarioName);
              // An attribute not yet set by any change is null here, and SetField stores DBNull.
              dataRow.SetField(fieldValueColumn, attributeArray[attributeIndex]);
              pivotTable.Rows.Add(dataRow);
              attributeIndex++;
            }

            var variableIndex = 0;

            foreach (var varName in entityTypeData.VariableNames) {
              var dataRow = pivotTable.NewRow();
              dataRow.SetField(dateColumn, currentTimeStamp);
              dataRow.SetField(entityColumn, entityName);
              dataRow.SetField(entityTypeColumn, denormalizedTypeName);
              dataRow.SetField(fieldNameColumn, varName);
              dataRow.SetField(fieldTypeColumn, "Variable");
              // VariableNames and VarValues are paired by position, so their orders must match. A
              // variable with no array, or one too short for this slice, leaves the value empty, as
              // in the per-type tables.
              double[] values = varValues[variableIndex++];
              if (values != null && values.Length > scenarioTimeSlice)
                dataRow.SetField(fieldValueColumn, values[scenarioTimeSlice]);
              dataRow.SetField(runColumn, Result.ScenarioName);
              pivotTable.Rows.Add(dataRow);
            }
          }
        }
      }

      return pivotTable;
    }

    /// <summary>
    /// Builds the same columns as CreateNewTable, but orders entities by ActiveStart and writes
    /// slices from ActiveStart up to, but not including, ActiveEnd. Changes are matched against the
    /// raw slice.
    /// </summary>
    public DataTable CreateNewTablex(string entityTypeName, bool isSelection = false) {
      PM_EntityTypeData entityTypeData = Result.ModelData.GetEntityTypeData(entityTypeName);

      if (entityTypeData == null) return null;

      if (entityTypeData.Entities == null) return null;

      DataTable table = new EntityTypeDataTable(entityTypeName) {EntityTypeName = entityTypeName.MakeLegalName(false)};
      table.Columns.AddOrGetColumn("DateTime", Result.ModelData.IsRelativeTime ? typeof(double) : typeof(DateTime));
      table.Columns.AddOrGetColumn("EntityName", typeof(string));
      table.Columns.AddOrGetColumn("Run", typeof(string));
      // After the three fixed columns this is 3. With 2 attributes and 3 variables, attributes
      // fill columns 3 to 4 and variables fill 5 to 7. That gives firstAttributeIndex = 5 and
      // firstVariableIndex = 8 as the loop bounds below.
      int referenceIndex = table.Columns.Count;

      foreach (string attributeName in entityTypeData.AttributeNames)
        table.Columns.Add(attributeName);

      foreach (string variableName in entityTypeData.VariableNames)
        table.Columns.Add(variableName, typeof(double));

      int attributeCount = entityTypeData.AttributeNames.Count();
      int firstAttributeIndex = referenceIndex + attributeCount;
      int firstVariableIndex = firstAttributeIndex + entityTypeData.VariableNames.Count();

      // Defers notifications, index maintenance and constraint checks until EndLoadData, and
      // AcceptChanges then marks every row unchanged.
      table.BeginLoadData();

      foreach (PM_EntityData pmEntity in entityTypeData.Entities.OrderBy(ent => ent.ActiveStart))
        if (!isSelection || pmEntity.IsSelected) {
          string[] attributeArray = new string[attributeCount];

          int changesCount = pmEntity.ChangesList.ChangesCount;
          SortedList<int, AttributeChange> changesList = pmEntity.ChangesList.ChangesList;
          AttributeChange attributeChange = null;
          double[][] varValues = null;
          varValues = pmEntity.VarValues;
          int changesPosition = 0;

          if (changesCount > 0)
            attributeChange = changesList.ElementAt(0).Value;

          for (int scenarioTimeSlice = pmEntity.ActiveStart; scenarioTimeSlice < pmEntity.ActiveEnd; scenarioTimeSlice++) {
            var row = table.NewRow();
            object currentTimestamp;

            if (!Result.ModelData.IsRelativeTime)
              row[0] = currentTimestamp =Result.ModelData.TimeSlices[scenarioTimeSlice];
            else
              row[0] = currentTimestamp = Result.ModelData.TimeStamp[scenarioTimeSlice];

            row[1] = pmEntity.UniqueName;
            row[2] = Result.ScenarioName;

            // The null check covers an entity with no changes, whose attributeChange stays null.
            while (changesPosition < changesCount && attributeChange != null && scenarioTimeSlice >= attributeChange.TimeSlice) {
              attributeArray[attributeChange.AttributeIndex] = attributeChange.AttributeValue;

              if (++changesPosition < changesCount)
                attributeChange = changesList.ElementAt(changesPosition).Value;
            }

            int indexer = 0;

            for (int i = referenceIndex; i < firstAttributeIndex; i++)
              row[i] = attributeArray[indexer++];

            indexer = 0;

            for (int i = firstAttributeIndex; i < firstVariableIndex; i++) {
              if (varValues[indexer] != null && varValues[indexer].Length > scenarioTimeSlice)
                row[i] = varValues[indexer][scenarioTimeSlice];

              indexer++;
            }

            table.Rows.Add(row);
          }
        }

      table.EndLoadData();
      table.AcceptChanges();
      return table;
    }

    /// <summary>
    /// Returns null for an unknown type or a type with no entity list. Otherwise it writes one row
    /// per entity per slice, from FirstSave through LastSave inclusive, with entities ordered by
    /// FirstSave.
    /// </summary>
    public DataTable CreateNewTable(string entityTypeName, bool isSelection = false) {
      PM_EntityTypeData entityTypeData = Result.ModelData.GetEntityTypeData(entityTypeName);

      if (entityTypeData == null) return null;

      if (entityTypeData.Entities == null) return null;

      // The three fixed columns must stay first: rows are filled by position, with 0 for time, 1
      // for entity name and 2 for run.
      DataTable table = new EntityTypeDataTable(entityTypeName) {EntityTypeName = entityTypeName.MakeLegalName(false)};
      table.Columns.AddOrGetColumn("DateTime", Result.ModelData.IsRelativeTime ? typeof(double) : typeof(DateTime));
      table.Columns.AddOrGetColumn("EntityName", typeof(string));
      table.Columns.AddOrGetColumn("Run", typeof(string));
      int referenceIndex = table.Columns.Count;

      foreach (string attributeName in entityTypeData.AttributeNames)
        table.Columns.Add(attributeName);

      foreach (string variableName in entityTypeData.VariableNames)
        table.Columns.Add(variableName, typeof(double));

      int attributeCount = entityTypeData.AttributeNames.Count();
      int firstAttributeIndex = referenceIndex + attributeCount;
      int firstVariableIndex = firstAttributeIndex + entityTypeData.VariableNames.Count();

      table.BeginLoadData();

      foreach (PM_EntityData pmEntity in entityTypeData.Entities.OrderBy(ent => ent.FirstSave))
        if (!isSelection || pmEntity.IsSelected) {
          // Holds the entity's current attribute values across its slices, indexed by each
          // change's AttributeIndex.
          string[] attributeArray = new string[attributeCount];

          int changesCount = pmEntity.ChangesList.ChangesCount;
          SortedList<int, AttributeChange> changesList = pmEntity.ChangesList.ChangesList;
          AttributeChange attributeChange = null;
          double[][] varValues = null;
          varValues = pmEntity.VarValues;
          int changesPosition = 0;

          if (changesCount > 0)
            attributeChange = changesList.ElementAt(0).Value;

          for (int scenarioTimeSlice = pmEntity.FirstSave; scenarioTimeSlice <= pmEntity.LastSave; scenarioTimeSlice++) {
            var row = table.NewRow();
            object currentTimestamp;

            if (!Result.ModelData.IsRelativeTime)
              row[0] = currentTimestamp = Result.ModelData.TimeSlices[scenarioTimeSlice];
            else
              row[0] = currentTimestamp = Result.ModelData.TimeStamp[scenarioTimeSlice];

            row[1] = pmEntity.UniqueName;
            row[2] = Result.ScenarioName;

            // When the entity has SaveTimes, the slice is mapped through that array before
            // comparing with the change's TimeSlice; otherwise the raw slice is used. Changes are
            // applied in the SortedList's key order, so that order must follow time for values to
            // carry forward correctly.
            while (changesPosition < changesCount && attributeChange != null && (pmEntity?.SaveTimes != null ? pmEntity.SaveTimes[scenarioTimeSlice] : scenarioTimeSlice) >= attributeChange.TimeSlice) {
              attributeArray[attributeChange.AttributeIndex] = attributeChange.AttributeValue;

              if (++changesPosition < changesCount)
                attributeChange = changesList.ElementAt(changesPosition).Value;
            }

            int indexer = 0;

            for (int i = referenceIndex; i < firstAttributeIndex; i++)
              row[i] = attributeArray[indexer++];

            indexer = 0;

            for (int i = firstAttributeIndex; i < firstVariableIndex; i++) {
              // Variable arrays are indexed by slice. A missing array, or one too short for this
              // slice, leaves the cell DBNull.
              if (varValues[indexer] != null && varValues[indexer].Length > scenarioTimeSlice)
                row[i] = varValues[indexer][scenarioTimeSlice];

              indexer++;
            }

            table.Rows.Add(row);
          }
        }

      table.EndLoadData();
      table.AcceptChanges();
      return table;
    }

    /// <summary>
    /// Names the table with the cache key and stores it only for non-selection requests not already
    /// present. The table is returned even when it is not stored. A null from CreateNewTable is
    /// passed back, and async callers keep seeing it through the cached task.
    /// </summary>
    private DataTable GetNewDataTable(string entityTypeName, bool isSelection, string tableName) {
      DataTable standardTable = CreateNewTable(entityTypeName, isSelection);

      if (standardTable == null) return standardTable;

      standardTable.TableName = tableName;

      lock (Tables)
        if (!isSelection && !Tables.Contains(tableName))
          Tables.Add(standardTable);

      return standardTable;
    }

    #endregion Methods
  }
}
