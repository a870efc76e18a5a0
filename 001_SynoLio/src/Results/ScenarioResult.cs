/*
 * Holds the outcome of one model run: run metadata copied from the model at construction, optional
 * optimization and sensitivity reports, and the per-entity data in ModelData. Equality and hashing
 * depend only on UniqueID. Tabular views are built by DataReport on background tasks, either for
 * all entity types at once (LoadDataSet, IsDataSetReady, GetDataSet) or one table at a time
 * (LoadDataTable, IsDataTableReady, GetDataTable). The lookup methods at the end read single
 * variables, time axes and name lists from ModelData and return null for unknown names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SynoLio.Model;
using SynoLio.Sensitivity;

namespace SynoLio.Results
{
    [Serializable]
    public sealed class ScenarioResult : IEquatable<ScenarioResult>
    {
        public RuntimeTaskReportOptimization OptimizationReport { get; set; }
        public RuntimeTaskReportSensitivity SensitivityReport { get; set; }
        /// <summary>
        /// Contains variable values of the system during its simulation,
        /// for some or all model variables, depending on the user's
        /// chosen settings at the time of the simulation.
        /// </summary>
        public ScenarioResultsDataSet DataReport { get; private set; }

        #region Other simulation properties

        /// <summary>
        /// The name of the model from which this result was obtained.
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// The version of the model
        /// </summary>
        public Version ModelVersion { get; set; }

        /// <summary>
        /// A notes field where the user can elaborate about the scenario that generated this result.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// The time (local to the computer running the model) when this result was completed.
        /// </summary>
        public DateTime CompletedAt { get; set; }

        /// <summary>
        /// Contains any error messages that resulted after running the model. Empty if no errors.
        /// </summary>
        public IEnumerable<string> ModelErrors { get; set; }

        /// <summary>
        /// Contains any warning messages that resulted after running the model. Empty if no warnings.
        /// </summary>
        public IEnumerable<string> ModelWarnings { get; set; }

        /// <summary>
        /// If file path is non-empty the ScenarioResult was saved to a file.
        /// </summary>
        public string Filepath { get; set; }

        public double RelativeEndTime { get; set; }

        public string ScenarioName { get; set; }

        public string UniqueID { get; set; }

        public TimeSpan RunDuration { get; set; }

        public bool RanSuccessfully { get; set; }

        public PM_ModelData ModelData { get; set; }

        public Version SerializationVersion { get; private set; }

        /// <summary>
        /// Assigned to SerializationVersion only by the model constructor. The parameterless
        /// constructor leaves it null.
        /// </summary>
        private static readonly Version CurrentVersion = new Version(1, 0, 0, 0);

        public DateTime ScenarioConstructionBegan { get; set; }
        public DateTime ScenarioConstructionCompleted { get; set; }
        public DateTime ScenarioExecutionBegan { get; set; }
        public DateTime ScenarioExecutionCompleted { get; set; }
        public DateTime CalendarEndTime { get; set; }
        public DateTime CalendarStartTime { get; set; }
        public TimeSpan CalendarTimeStep { get; set; }
        public double RelativeStartTime { get; set; }
        public double RelativeTimestep { get; set; }

        public int NoiseSeed { get; set; }

        public string UnitOfTime { get; set; }
        public bool IsRelativeTime { get; set; }
        public string Username { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Takes a snapshot of the model's run settings, names and messages. Error and warning
        /// texts are copied into arrays, so later changes to the model's lists do not reach this
        /// result.
        /// </summary>
        public ScenarioResult(IRuntimeModel model)
        {
            SerializationVersion = CurrentVersion;
            var runtimeModel = model as RuntimeModel;

            ModelName = model.Name;
            ModelVersion = model.Version;
            RanSuccessfully = !model.ModelErrors.Any();
            // ModelData is filled only for a run without errors. A failed run gets an empty
            // PM_ModelData instead of null.
            ModelData = RanSuccessfully ? PM_ModelData.FromModel((RuntimeModel)model) : new PM_ModelData();
            NoiseSeed = model.RandomSeed.Value;
            CalendarStartTime = model.ActiveRunConfig.InitialCalendarTime;
            CalendarEndTime = model.ActiveRunConfig.FinalCalendarTime;
            CalendarTimeStep = model.TimeStep;
            RelativeStartTime = model.ActiveRunConfig.InitialTime;
            RelativeEndTime = model.ActiveRunConfig.FinalTime;
            RelativeTimestep = runtimeModel.RTModel_RelativeTimeStep;
            UnitOfTime = model.ActiveRunConfig.UnitOfTime;
            IsRelativeTime = model.IsRelativeTime;
            Username = runtimeModel?.MyRuntimeContext.UserName;
            ModelErrors = model.ModelErrors.Select(m => m.ErrorDescription).ToArray();
            ModelWarnings = model.ModelWarnings.Select(w => w.ErrorDescription).ToArray();

            // DataReport is created last and is handed this instance.
            DataReport = new ScenarioResultsDataSet(this);
        }

        /// <summary>
        /// Leaves every property at its default, so ModelData and SerializationVersion stay null.
        /// Only DataReport is created.
        /// </summary>
        public ScenarioResult()
        {
            DataReport = new ScenarioResultsDataSet(this);
        }

        #endregion

        #region Operators

        public override string ToString()
        {
            // Example: ScenarioName "Base" and UniqueID "42" give "Base 42". A null part
            // contributes nothing.
            return ScenarioName + " " + UniqueID;
        }

        public bool Equals(ScenarioResult other)
        {
            // The == here resolves to the overload below, which calls object.Equals. That returns
            // false for a null argument without calling back into this method.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares UniqueID as an ordinal string, so two results whose UniqueID is null on
            // both sides count as equal.
            return string.Equals(UniqueID, other.UniqueID);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is ScenarioResult && Equals((ScenarioResult)obj);
        }

        /// <summary>
        /// The hash comes from UniqueID alone, to match Equals. A null UniqueID hashes as 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 31;
                // Multiplying by 1 leaves 31, so the hash is 31 plus the string hash, wrapping on
                // overflow under unchecked. A null UniqueID gives 31.
                hashCode = (hashCode * 1) + (UniqueID?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public static bool operator ==(ScenarioResult left, ScenarioResult right)
        {
            // object.Equals returns true for two nulls and false when only one side is null.
            // Otherwise it calls the Equals override above.
            return Equals(left, right);
        }

        public static bool operator !=(ScenarioResult left, ScenarioResult right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// True when the node's parent is an entity type that ModelData holds and the node is
        /// either an attribute or a variable with a non-negative index there. A node without a
        /// parent, or under an action, component or macro, gives false.
        /// </summary>
        public bool Contains(IModelTreeNode storedValueModelTreeNode)
        {
            var parent = storedValueModelTreeNode?.Parent;
            if (parent == null)
                return false;

            switch (parent.TargetTreeNodeType)
            {
                case ModelTreeNodeType.Action:
                case ModelTreeNodeType.Component:
                case ModelTreeNodeType.Macro:
                    return false;
            }

            // The key into ModelData is the parent's RuntimeName.
            var entityTypeData = ModelData.GetEntityTypeData(parent.RuntimeName);
            if (entityTypeData == null)
                return false;

            if (storedValueModelTreeNode.TargetTreeNodeType == ModelTreeNodeType.Attribute)
                return true; // Shortcut the extra map lookups.

            // Only an index of zero or more counts as a stored variable.
            var variableIndex = entityTypeData?.GetVariableIndex(storedValueModelTreeNode.Name);
            if (variableIndex.HasValue
                && variableIndex >= 0)
                return true;

            return false;
        }

        #endregion

        #region Dataset

        /// <summary>
        /// Per-table tasks keyed by table name. LoadDataTable fills them, and IsDataTableReady and
        /// GetDataTable read them.
        /// </summary>
        public Dictionary<string, Task<DataTable>> DataTableTaskDictionary = new Dictionary<string, Task<DataTable>>();
        public Dictionary<string, DataTable> DataTableDictionary = new Dictionary<string, DataTable>();
        /// <summary>
        /// Holds one task per entity type, created by LoadDataSet. It is null until LoadDataSet
        /// runs.
        /// </summary>
        List<Task<DataTable>> TableLoadingTasks { get; set; }


        public void SaveToFile(string filepath)
        {
            ScenarioResultSerializer.SaveToFileBinary(this, filepath, true);
        }

        public void LoadDataSet()
        {
            // Once tasks exist, further calls return without starting more.
            if (TableLoadingTasks != null && TableLoadingTasks.Any()) return;
            TableLoadingTasks = new List<Task<DataTable>>();

            foreach (var entityTypeName in ModelData.EntityTypes.Keys)
            {
                // Each task captures its own iteration's variable, so every table gets its own
                // entity type name.
                var newTask = new Task<DataTable>(() => DataReport.CreateNewTable(entityTypeName, false));
                TableLoadingTasks.Add(newTask);
                newTask.Start();
            }
        }

        /// <summary>
        /// TableLoadingTasks stays null until LoadDataSet has run, so calling this first reports not
        /// ready.
        /// </summary>
        public bool IsDataSetReady()
        {
            if (TableLoadingTasks == null || !TableLoadingTasks.Any()) return false;
            foreach (var task in TableLoadingTasks)
            {
                if (task.IsCompleted) continue;
                return false;
            }

            return true;
        }

        public DataSet GetDataSet()
        {
            Task.WhenAll(TableLoadingTasks);

            var newDataSet = new DataSet();
            // task.Result waits for each unfinished task. Tables are added in the order their
            // tasks were started.
            foreach (var task in TableLoadingTasks)
            {
                var table = task.Result;
                newDataSet.Tables.Add(table);
            }
            return newDataSet;
        }

        public void LoadDataTable(string tableName)
        {
            // Each table name is loaded at most once, and later calls for the same name return at
            // once.
            if (DataTableTaskDictionary.ContainsKey(tableName))
                return;

            var newTask = new Task<DataTable>(() => DataReport.CreateNewTable(tableName, false));
            DataTableTaskDictionary.Add(tableName, newTask);
            newTask.Start();
            // Reading Result blocks the caller until the table is built. If CreateNewTable fails,
            // the exception is rethrown wrapped in an AggregateException.
            var unused = newTask.Result;
        }

        public bool IsDataTableReady(string tableName)
        {
            return DataTableTaskDictionary.TryGetValue(tableName, out var task) && task.IsCompleted;
        }

        /// <summary>
        /// Returns a table only when its task exists and has finished, and null otherwise. A first
        /// call for a new name runs LoadDataTable, which waits for the build, and still returns
        /// null, so the table comes back on a later call.
        /// </summary>
        public DataTable GetDataTable(string tableName)
        {
            if (DataTableTaskDictionary.TryGetValue(tableName, out var task))
            {
                if (task.IsCompleted)
                    return task.Result;
            }
            else
                LoadDataTable(tableName);

            return null;
        }

        #endregion

        #region Results data
        public double[] GetResultsForOneVariable(string entityTypeName, string entityName, string variableName)
        {
            PM_EntityTypeData etd = ModelData.GetEntityTypeData(entityTypeName);
            var ed = etd?.GetEntityData(entityName);
            int? index = etd?.GetVariableIndex(variableName);
            // Null when the entity type, entity or variable is unknown. Otherwise returns the
            // entity's values at that variable index.
            return index != null ? ed?.VariableValues(index.Value) : null;
        }
        public DateTime[] GetDatesForEntity(string entityTypeName, string entityName)
        {
            PM_EntityData ed = ModelData.GetEntityTypeData(entityTypeName)?.GetEntityData(entityName);

            if (ed == null) return null;

            // Each entity covers the shared time axis from its ActiveStart on. Example: ActiveStart
            // 3 with 11 slices copies global slices 3 through 10.
            var start = ed.ActiveStart;
            var values = new DateTime[ed.NumberOfTimeSlices - start];

            Array.Copy(ModelData.TimeSlices, start, values, 0, values.Length);

            return values;
        }

        public double[] GetTimeStampsForEntity(string entityTypeName, string entityName)
        {
            PM_EntityData ed = ModelData.GetEntityTypeData(entityTypeName)?.GetEntityData(entityName);

            if (ed == null) return null;

            var start = ed.ActiveStart;
            // Same slicing as GetDatesForEntity, but taken from the shared TimeStamp array.
            var values = new double[ed.NumberOfTimeSlices - start];

            Array.Copy(ModelData.TimeStamp, start, values, 0, values.Length);

            return values;
        }

        public string[] GetEntityNamesForEntityType(string entityTypeName)
        {
            PM_EntityTypeData etd = ModelData.GetEntityTypeData(entityTypeName);
            // Null for an unknown entity type.
            return etd?.EntityNames;
        }

        public string[] GetVariableNamesForEntityType(string entityTypeName)
        {
            PM_EntityTypeData etd = ModelData.GetEntityTypeData(entityTypeName);
            // Null for an unknown entity type, as with the other name lookups.
            return etd?.VariableNames;
        }

        public string[] GetAttributeNamesForEntityType(string entityTypeName)
        {
            PM_EntityTypeData etd = ModelData.GetEntityTypeData(entityTypeName);
            return etd?.AttributeNames;
        }

        #endregion
    }
}
