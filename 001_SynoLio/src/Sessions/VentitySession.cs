using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SynoLio.Context;
using SynoLio.Entity;
using SynoLio.Model;
using SynoLio.ModelInput;
using SynoLio.Results;
using SynoLio.Utils;

namespace SynoLio.Sessions
{
    /// <summary>
    /// The main (run-time) class that implements the model execution functions.
    /// </summary>
    public class VentitySession
    {
        public VentitySession(IVentityRuntimeGlobals ventityRuntimeGlobals)
        {
            MyVentityRuntimeGlobals = ventityRuntimeGlobals;
            // Shares the globals' dictionary rather than copying it, so changes through either
            // reference are seen by both.
            EntityTypeInfoDictionary = MyVentityRuntimeGlobals.EntityTypeInfoDictionary;

            // Create the runtime context object from the entity information
            myRuntimeContext = new RuntimeContext();
            // Indexes must be set before initialising, which reads from the same globals.
            myRuntimeContext.EntityTypeIndexes = MyVentityRuntimeGlobals.EntityTypeIndices;
            myRuntimeContext.InitializeFromEntityTypeInformation(MyVentityRuntimeGlobals);

            ModelInputDataTasks = new List<Task<ModelInputData>>();
            ModelTimeSeriesDataTasks = new List<Task<ModelTimeSeriesData>>();

            myParameterSet = new ParameterSet();
            NextModelRunNumber = 1;

            ModelTimeSeriesDataSets = new List<DataSet>();
        }

        /// <summary>
        /// Contains the runtime type information for the various entity types defined in the
        /// model structre. This dictionary is populated before starting ventity execution and
        /// is used for a variety of different purposes.
        /// 1) It allows us to create an appropriate input spreadsheet for an arbitrary VENTITY model structure.
        /// 2) It allows us to create an appropriate output spreadsheet for an arbitrary VENTITY model structure.
        /// 3) The information in this dictionary is is passed along to the run-time enviornment 
        ///    (which is represented by RuntimeContext). Thus, the runtime enviornment has access 
        ///    to the structure of the model. This was necessary in order to create an "OuputListSet"
        ///    that will be used to hold the output DataSet.
        /// </summary>
        public Dictionary<string, VE_EntityTypeInformationBase> EntityTypeInfoDictionary { get; set; }

        /// <summary>
        /// A list of tasks that load the input data sets. Each of these data sets is loaded
        /// before a model run, so that the various objects can query the data during model execution.
        /// </summary>
        public List<Task<ModelInputData>> ModelInputDataTasks { get; set; }

        public List<Task<ModelTimeSeriesData>> ModelTimeSeriesDataTasks { get; set; }

        public int NextModelRunNumber { get; set; }

        public ModelRunConfig MyRunConfig { get; set; }

        /// <summary>
        /// An instance of the ParameterSet class that will be passed to the ProcessModelInputData
        /// function in order to initialize the model parameters.
        /// </summary>
        public ParameterSet myParameterSet { get; set; }

        public Dictionary<int, ModelRunStatus> ModelRunStatusDictionary = new Dictionary<int, ModelRunStatus>();

        /// <summary>
        /// A list of the time series data sets added to the session.
        /// </summary>
        public List<DataSet> ModelTimeSeriesDataSets { get; set; }

        /// <summary>
        /// Adds the input data from a DataSet to the collection of input data.
        /// When the model runs, it will include all of the model input data added to the collection.
        /// </summary>
        /// <param name="inputDataSet"></param>
        public void AddInputData(DataSet inputDataSet)
        {
            // Loading runs as a task; a run later reads its Result, and a fault there marks the
            // run as an error.
            Task<ModelInputData> testTask = LoadInputDataAsync(inputDataSet);

            ModelInputDataTasks.Add(testTask);
        }

        public void AddInputData(DataTable inputDataTable)
        {
            Task<ModelInputData> testTask = LoadInputDataAsync(inputDataTable);

            ModelInputDataTasks.Add(testTask);
        }

        /// <summary>
        /// No await inside, so this runs synchronously on the caller's thread; any exception is
        /// stored in the task instead of being thrown here.
        /// </summary>
        private async Task<ModelInputData> LoadInputDataAsync(DataSet inputDataSet)
        {
            ModelInputData modelInputData = new ModelInputData(myRuntimeContext);
            modelInputData.LoadFastDataSet(inputDataSet, myRuntimeContext);
            // Sorted key arrays are taken once after loading so the entity maps can be searched by
            // time in order.
            modelInputData.SortedKeysOfMapEntitiesByTime = modelInputData.MapEntitiesByTime.Keys.ToArray();
            Array.Sort(modelInputData.SortedKeysOfMapEntitiesByTime);
            modelInputData.SortedKeysOfMapEntitiesByCalendarTime = modelInputData.MapEntitiesByCalendarTime.Keys.ToArray();
            Array.Sort(modelInputData.SortedKeysOfMapEntitiesByCalendarTime);
            return modelInputData;
        }

        private async Task<ModelInputData> LoadInputDataAsync(DataTable inputDataTable)
        {
            ModelInputData modelInputData = new ModelInputData(myRuntimeContext);
            modelInputData.LoadFastDataTable(inputDataTable, myRuntimeContext);
            modelInputData.SortedKeysOfMapEntitiesByTime = modelInputData.MapEntitiesByTime.Keys.ToArray();
            Array.Sort(modelInputData.SortedKeysOfMapEntitiesByTime);
            modelInputData.SortedKeysOfMapEntitiesByCalendarTime = modelInputData.MapEntitiesByCalendarTime.Keys.ToArray();
            Array.Sort(modelInputData.SortedKeysOfMapEntitiesByCalendarTime);

            return modelInputData;
        }

        public void ClearInputData()
        {
            // Replaces the list instead of clearing it, so runs already started keep the list they
            // captured.
            ModelInputDataTasks = new List<Task<ModelInputData>>();
        }

        /// <summary>
        /// Adds the time series data from a DataSet to the collection.
        /// Management of the collection of time series data is not currently implemented.
        /// </summary>
        /// <param name="timeSeriesDataSet"></param>
        public void AddTimeSeriesData(DataSet timeSeriesDataSet)
        {
            Task<ModelTimeSeriesData> testTask = LoadTimeSeriesDataAsync(timeSeriesDataSet);
            ModelTimeSeriesDataTasks.Add(testTask);
            ModelTimeSeriesDataSets.Add(timeSeriesDataSet);
        }

        /// <summary>
        /// Reads MyRunConfig and the active time control, so the time control must be set before
        /// adding time-series data.
        /// </summary>
        private async Task<ModelTimeSeriesData> LoadTimeSeriesDataAsync(DataSet timeSeriesDataSet)
        {
            var modelTimeSeriesData = new ModelTimeSeriesData(myRuntimeContext, MyRunConfig);
            // A load error is thrown on, so this task faults and the run's fault check marks the
            // run as an error.
            try
            {
                modelTimeSeriesData.LoadTimeSeriesDataSet(timeSeriesDataSet);
                modelTimeSeriesData.FillTimeAndValueArrays();
                modelTimeSeriesData.CreateInterpolatedVariables(myRuntimeContext.ActiveTimeControl);
                modelTimeSeriesData.CalculateInterpolatedValues(modelTimeSeriesData, myRuntimeContext,
                    myRuntimeContext.ActiveTimeControl);
            }
            catch (Exception)
            {
                throw;
            }
            return modelTimeSeriesData;
        }

        public void AddTimeSeriesData(DataTable timeSeriesDataTable)
        {
            var dataset = new DataSet();
            // A DataTable can belong to only one DataSet, so a table already in another set throws
            // here.
            dataset.Tables.Add(timeSeriesDataTable);
            AddTimeSeriesData(dataset);
        }
        public void ClearTimeSeriesData()
        {
            // Both lists are replaced, so later runs no longer use the cleared series while runs
            // already started keep the list they captured.
            ModelTimeSeriesDataSets = new List<DataSet>();
            ModelTimeSeriesDataTasks = new List<Task<ModelTimeSeriesData>>();
        }

        public IVentityRuntimeGlobals MyVentityRuntimeGlobals { get; }

        public TimeControl MyTimeControl { get; set; }

        private RuntimeContext myRuntimeContext { get; set; }

        private ModelErrorKeeper myModelErrorKeeper = new ModelErrorKeeper();

        /// <summary>
        /// Executes the model only using the time control parameter defined in the Summary section
        /// of the input data.
        /// </summary>
        /// <returns></returns>
        public int RunScenario()
        {
            var randomServer = new VentityRandomServer();
            int randomSeed = randomServer.NextInt();
            return RunScenario(randomSeed);
        }

        /// <summary>
        /// Execute the model with the selected inputs from input sheets and the parameters sent
        /// from SET function calls and the time control parameters defined in the summary section.
        /// </summary>
        /// <param name="randomSeed"></param>
        /// <returns></returns>
        public int RunScenario(int randomSeed)
        {
            // Run numbers start at 1 and each call takes the next; the increment is not atomic, so
            // concurrent callers could receive the same number and Add would throw on the
            // duplicate key.
            int runNumber = NextModelRunNumber++;

            // The status captures the current task lists and parameter set, so later Clear or
            // Reset calls, which replace those objects, do not affect this run.
            var modelRunStatus = new ModelRunStatus(runNumber, ModelInputDataTasks, ModelTimeSeriesDataTasks, myParameterSet);
            ModelRunStatusDictionary.Add(runNumber, modelRunStatus);
            // The time control is taken now too, so a later SetModelTimeControl call does not
            // change this run.
            var timeControl = MyTimeControl;

            // Fire and forget: an exception thrown inside the run marks the run as an error.
            Task.Run(() => RunScenarioTask(runNumber, randomSeed, modelRunStatus, timeControl))
                .ContinueWith(run => modelRunStatus.CurrentStatus = ModelRunStatusCodes.Error, TaskContinuationOptions.OnlyOnFaulted);

            return runNumber;
        }

        private int RunScenarioTask(int runNumber, int randomSeed, ModelRunStatus modelRunStatus, TimeControl timeControl)
        {
            modelRunStatus.CurrentStatus = ModelRunStatusCodes.Initializing;
            // Create an instance of the VENTITY model for execution. To start off with,
            //   the only information about the model structure is the list of entity types.
            //   There are concrete classes for each entity type. 
            RuntimeModel runtimeModel = MyVentityRuntimeGlobals.NewRuntimeModel(myRuntimeContext, null, "name", null,
                "owner", DateTime.Now, timeControl, randomSeed, myModelErrorKeeper);
            modelRunStatus.RuntimeModel = runtimeModel;

            List<IModelInputData> loadedInputData = new List<IModelInputData>();

            // IsFaulted is checked before Result because Result would block on an unfinished task
            // and rethrow a faulted one wrapped in an AggregateException.
            foreach (var inputDataTask in modelRunStatus.ModelInputDataTasks)
            {
                if (inputDataTask.IsFaulted)
                {
                    modelRunStatus.CurrentStatus = ModelRunStatusCodes.Error;
                    return runNumber;
                }
                loadedInputData.Add(inputDataTask.Result);
            }

            List<IModelTimeSeriesData> loadedTimeSeriesData = new List<IModelTimeSeriesData>();
            foreach (var timeSeriesDataTask in modelRunStatus.ModelTimeSeriesDataTasks)
            {
                if (timeSeriesDataTask.IsFaulted)
                {
                    modelRunStatus.CurrentStatus = ModelRunStatusCodes.Error;
                    return runNumber;
                }
                loadedTimeSeriesData.Add(timeSeriesDataTask.Result);
            }
            // Assigns the local lists, so the parameter data added next joins a list owned by this
            // run only.
            runtimeModel.RuntimeInputData = loadedInputData;
            runtimeModel.TimeSeriesData = loadedTimeSeriesData;

            // This reads any specified parameters sent from the interface.
            // It may be possible to change the input spreadsheet here.
            List<IModelInputData> parameterModelInputData = new List<IModelInputData>()
            {
                modelRunStatus.MyParameterSet.CreateModelInputData(myRuntimeContext)
            };
            // Parameter data is appended after the loaded inputs.
            runtimeModel.RuntimeInputData.AddRange(parameterModelInputData);

            // Requires a time control set earlier by one of the SetModelTimeControl methods;
            // otherwise this is null.
            runtimeModel.ApplyTimeControlToModel(timeControl);

            runtimeModel.ActiveRunConfig = new ModelRunConfig()
            {
                InitialCalendarTime = timeControl.CalendarStartTime,
                FinalCalendarTime = timeControl.CalendarEndTime,
                InitialTime = timeControl.RelativeStartTime,
                FinalTime = timeControl.RelativeEndTime,
                UnitOfTime = timeControl.UnitOfTime,
            };

            runtimeModel.FindDataTimeSlices();

            // Status moves Initializing, Running, Saving, Complete; Error is set when an input task
            // faulted or the run throws.
            modelRunStatus.CurrentStatus = ModelRunStatusCodes.Running;
            DateTime startOfExecution = DateTime.Now;
            runtimeModel.RunTheModel();
            DateTime endOfExecution = DateTime.Now;
            TimeSpan runDuration = endOfExecution - startOfExecution;

            modelRunStatus.CurrentStatus = ModelRunStatusCodes.Saving;

            // Fixed version and placeholder name and summary are written into every result.
            Version version = new Version(1, 0);
            ScenarioResult resultsSet = new ScenarioResult(runtimeModel)
            {
                UniqueID = IdentifierUtils.GenerateUniqueIdString(),
                Summary = "message",
                RunDuration = runDuration,
                CompletedAt = DateTime.Now,
                ScenarioName = "Name",
                ModelVersion = version,
                ScenarioExecutionBegan = startOfExecution,
                ScenarioExecutionCompleted = endOfExecution
            };

            // The result is stored before Complete is set, so a caller that sees Complete can read
            // it.
            modelRunStatus.Result = resultsSet;
            
            modelRunStatus.CurrentStatus = ModelRunStatusCodes.Complete;

            return runNumber;
        }

        public bool ModelExecutionIsComplete(int runNumber)
        {
            ModelRunStatusDictionary.TryGetValue(runNumber, out var modelRunStatus);
            // An unknown run number gives false rather than throwing.
            return modelRunStatus?.CurrentStatus == ModelRunStatusCodes.Complete;
        }

        public ScenarioResult GetScenarioResult(int runNumber)
        {
            ModelRunStatusDictionary.TryGetValue(runNumber, out var modelRunStatus);
            // Null both for an unknown run and for a run not yet finished.
            return modelRunStatus?.Result;
        }

        public void SaveResultToFile(int runNumber, string filepath)
        {
            var scenarioResult = GetScenarioResult(runNumber);
            // Does nothing when no result exists yet.
            if (scenarioResult != null)
                scenarioResult.SaveToFile(filepath);
        }

        public void SetVariableValue(string entityTypeName, string entityName, string variableName, double value)
        {
            myParameterSet.AddParameter(entityTypeName, entityName, variableName, value);
        }

        private void SetAttributeValue(string entityTypeName, string entityName, string attributeName,
                                       string value)
        {
        }

        public void ResetParameters()
        {
            // A new set is created instead of clearing, so runs already started keep the
            // parameters they captured.
            myParameterSet = new ParameterSet();
        }

        public void SetModelTimeControlRelative(double relativeStartTime, double relativeEndTime,
                                                double relativeTimeStep, string unitOfTime)
        {
            // Also updates the runtime context shared by every run in this session. Runs already
            // started keep the time control they took when they started.
            MyTimeControl = new TimeControl(unitOfTime, relativeStartTime, relativeEndTime, relativeTimeStep);
            MyRunConfig = new ModelRunConfig()
            {
                InitialCalendarTime = MyTimeControl.CalendarStartTime,
                FinalCalendarTime = MyTimeControl.CalendarEndTime,
                InitialTime = MyTimeControl.RelativeStartTime,
                FinalTime = MyTimeControl.RelativeEndTime,
                UnitOfTime = MyTimeControl.UnitOfTime
            };
            myRuntimeContext.ActiveTimeControl = MyTimeControl;
        }

        public void SetModelTimeControlCalendar(DateTime calendarStartTime, DateTime calendarEndTime,
                                                double timestep, string unitOfTime)
        {
            // Same as the relative form but from calendar dates; input loaded afterwards uses this
            // config.
            MyTimeControl = new TimeControl(unitOfTime, calendarStartTime, calendarEndTime, timestep);
            MyRunConfig = new ModelRunConfig()
            {
                InitialCalendarTime = MyTimeControl.CalendarStartTime,
                FinalCalendarTime = MyTimeControl.CalendarEndTime,
                InitialTime = MyTimeControl.RelativeStartTime,
                FinalTime = MyTimeControl.RelativeEndTime,
                UnitOfTime = MyTimeControl.UnitOfTime
            };
            myRuntimeContext.ActiveTimeControl = MyTimeControl;
        }

    }
}
