/*
 * Runs a time-sliced simulation. ApplyTimeControlToModel copies the time grid from a TimeControl,
 * FindDataTimeSlices works out which slices receive input data, and RunTheModel runs slice zero
 * and then each later slice up to RTModel_NumberOfTimeSlices. At each slice it loads data
 * entities, instantiates scheduled entities and calls virtual per-slice hooks, which are empty
 * here and are supplied by a derived model. Entities fill initialization queues (initial
 * equations, references, attributes), and slice zero drains them. Clock values are mirrored into
 * static fields of VE_PrimitiveBase. Warnings and errors are counted, capped and forwarded to a
 * ModelErrorKeeper, and every error that raises ErrorHappened aborts the run through the handler
 * the constructor installs.
 */
using MathNet.Numerics.Distributions;
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Context;
using SynoLio.Entity;
using SynoLio.Naming;
using SynoLio.Runtime;
using SynoLio.Utils;
using SynoLio.VLogger;

namespace SynoLio.Model
{
    /// <summary>
    /// Holds the clock, cursors, queues and error lists for one run; entity creation and the
    /// per-slice work come from a derived class overriding the virtual members whose base bodies
    /// are empty or return defaults.
    /// </summary>
    public class RuntimeModel : IRuntimeModel
    {
        /// <summary>
        /// Index of the slice being processed: RunTheModel sets it to 0, and each slice step
        /// increments it together with VE_PrimitiveBase's static copy, so the two stay equal.
        /// </summary>
        public int RTModel_CurrentTimeSlice { get; set; }
        public bool RTModel_InitialEquationsRequired { get; set; }
        public bool RTModel_InitializeReferencesRequired { get; set; }
        public bool RTModel_InitializationRequired { get; set; }
        /// <summary>
        /// When false at slice zero, CheckArrays is called; initialization and the end of slice
        /// zero set it back to false.
        /// </summary>
        public bool RTModel_MainArraysAreSafe { get; set; }
        public int RTModel_NumberOfTimeSlices { get; set; }
        public double RTModel_CurrentTimeStamp { get; set; }
        public double RTModel_RelativeTimeStep { get; set; }
        public double RTModel_RelativeSaveTimeStep { get; set; }
        /// <summary>
        /// Overwritten in RunTheModel with TimesliceToFlowUnitRatio, so the 1.0 only holds before a
        /// run.
        /// </summary>
        public double RTModel_IntegrationFactor = 1.0;
        public double RTModel_FinalTime { get; set; }
        public double RTModel_InitialTime { get; set; }
        public DateTime RTModel_CurrentSimDateTime { get; set; }
        /// <summary>
        /// False while Instantiator.InstantiateEntities runs and true afterwards, from the end of
        /// the slice-zero load onward.
        /// </summary>
        public bool RTModel_InitialLoad { get; set; }
        public RuntimeContext MyRuntimeContext { get; set; }
        public UIDManager MyUIDManager { get; set; }
        public StringManager MyStringManager { get; set; }
        public CollectionSizing MyCollectionSizingManager { get; set; }

        public bool EndOfCycleCreationRequired { get; set; }
        public VentityRandomServer MyVentityRandomServer { get; set; }

        public EntityInstantiator Instantiator { get; set; }
        public DataEntityInstantiator InstantiatorOfDataEntities { get; set; }

        /// <summary>
        /// Relative time of the next data-entity attribute change; RunTheModel resets it to
        /// double.MaxValue until slice zero returns the first real value.
        /// </summary>
        private double _nextAttributeChangeTime { get; set; }
        private DateTime _nextAttributeChangeDateTime { get; set; }
        /// <summary>
        /// Cleared only in relative time, once the next change lies beyond RTModel_FinalTime; in
        /// calendar time it stays true and the date comparison runs every slice.
        /// </summary>
        private bool _AttributeChangesRemain { get; set; }

        /// <summary>
        /// Cursor into DataTimeSlices: entries before it have already been instantiated.
        /// </summary>
        private int _dataTimeSliceIndex = 0;
        private int _countDataTimeSlices = 0;
        /// <summary>
        /// Cursor into ModelTimeControl.SaveTimes, reset to 0 in slice zero and advanced each time
        /// a slice matches the next save slice.
        /// </summary>
        private int _nextSavedTimeIndex;

        private readonly IRuntimeTaskBase _task;
        private int? m_randomSeed;
        /// <summary>
        /// Counted outside this class; when positive at the end of a run, one warning reports the
        /// total.
        /// </summary>
        public int InactiveInvocations;

        /// <summary>
        /// MaxValue and -1 make the first read of CurrentSimYearString compute the string rather
        /// than return the empty cache.
        /// </summary>
        private DateTime _currentSimDateTime = DateTime.MaxValue;
        private string _currentSimYearString = string.Empty;
        private int _currentTimeSlice = -1;

        /// <summary>
        /// Ascending, distinct slice indices that carry input data, built by FindDataTimeSlices;
        /// RunTheModel reads its Count, so it must be set before a run.
        /// </summary>
        public List<int> DataTimeSlices { get; set; }
        /// <summary>
        /// One dictionary per entry of RuntimeInputData, at the same index, mapping a slice to the
        /// calendar keys that fall due at that slice.
        /// </summary>
        public List<Dictionary<int, List<DateTime>>> MapDataTimeSlicesToCalendarTimeKeys { get; set; }
        /// <summary>
        /// Relative-time counterpart of the calendar map, filled by FindTimeSlicesRelativeTimeData.
        /// </summary>
        public List<Dictionary<int, List<double>>> MapDataTimeSlicesToRelativeTimeKeys { get; set; }

        /// <summary>
        /// A null assignment is replaced by the current tick count cast to int, so the stored seed
        /// is never null after a set.
        /// </summary>
        public int? RandomSeed
        {
            get { return m_randomSeed; }
            set { m_randomSeed = value ?? (int)DateTime.Now.Ticks; }
        }

        public DateTime[] TimeSliceDates { get; private set; }
        public double[] TimeStamps { get; set; }
        public int Iteration { get; set; }
        /// <summary>
        /// The constructor subscribes Abort, so every error passed on by AddError halts the slice
        /// loop.
        /// </summary>
        public event ModelErrorEvent ErrorHappened;
        public event ModelWarningEvent WarningHappened;

        private readonly List<VModelRuntimeError> m_modelErrors = new List<VModelRuntimeError>();
        private readonly List<VModelRuntimeError> m_modelWarnings = new List<VModelRuntimeError>();
        /// <summary>
        /// Set to the current slice at slice zero and to slice minus one on later slices;
        /// Deactivate stores it plus one.
        /// </summary>
        public int ActiveEndTimeSlice { get; set; }

        public string RunConfigGuid => _task?.RunConfigGuid;

        public Version Version { get; private set; }
        public string Name { get; private set; }
        public string Owner { get; private set; }
        public DateTime CreatedOrModified { get; private set; }
        public IModelRunConfig ActiveRunConfig { get; set; }
        public List<IModelInputData> RuntimeInputData { get; set; }
        public List<IModelTimeSeriesData> TimeSeriesData { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan TimeStep { get; private set; }
        public bool IsRelativeTime { get; set; }
        public double RelativeStartTime { get; set; }
        public double RelativeEndTime { get; set; }
        public double RelativeSaveStartTime { get; set; }
        public double RelativeSaveEndTime { get; set; }
        public double[] SaveTimeStamps { get; set; }
        public DateTime SaveStartTime { get; set; }
        public DateTime SaveEndTime { get; set; }
        public DateTime[] SaveTimeSliceDates { get; private set; }
        public TimeSpan SaveTimeStep { get; private set; }
        public int[] HasSaveTimes { get; set; }

        public bool EndOfCycle { get; set; }
        public double TimesliceToFlowUnitRatio { get; set; }

        public bool AfterInitialEntityLoad { get; set; }

        public TimeControl ModelTimeControl { get; set; }
        public List<VE_EntityTypeBase> EndOfCycleEntities = new List<VE_EntityTypeBase>();

        public MainCollectionManager MyMainCollectionManager = new MainCollectionManager();
        public IEnumerable<VModelRuntimeError> ModelErrors { get { return m_modelErrors; } }
        /// <summary>
        /// In relative time a monthly period gives whole years by integer division (slice 30 gives
        /// "2") and any other period gives the slice number; in calendar time the year of the
        /// current date is cached and recomputed only when the date changes.
        /// </summary>
        public string CurrentSimYearString
        {
            get
            {
                if (IsRelativeTime)
                {
                    if (RTModel_CurrentTimeSlice != _currentTimeSlice)
                    {
                        if (ModelTimeControl.CustomPeriod == CustomPeriod.Monthly)
                        {
                            _currentSimYearString = (RTModel_CurrentTimeSlice / 12).ToString();
                        }
                        else
                        {
                            _currentSimYearString = RTModel_CurrentTimeSlice.ToString();
                        }
                    }
                }
                else
                {
                    if (_currentSimDateTime != RTModel_CurrentSimDateTime)
                    {
                        _currentSimYearString = RTModel_CurrentSimDateTime.Year.ToString();
                        _currentSimDateTime = RTModel_CurrentSimDateTime;
                    }
                }
                return _currentSimYearString;
            }
        }

        public VE_ActionLog VActionLog { get; set; }
        bool _actionLoggingEnabled = false;
        /// <summary>
        /// Enabling creates the action log on first use; disabling keeps any existing log.
        /// </summary>
        public bool ActionLoggingEnabled
        {
            get { return _actionLoggingEnabled; }
            set
            {
                _actionLoggingEnabled = value;
                if (_actionLoggingEnabled && VActionLog == null)
                    VActionLog = new SynoLio.VLogger.VE_ActionLog();
            }
        }

        /// <summary>
        /// Writes straight to VActionLog, so logging must have been enabled at some point, or the
        /// log set, before this is called.
        /// </summary>
        public void ActionLogAddInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType)
        {
            VActionLog.AddInvocation(this, parent, invoker, actionName, actionType);
        }
        public void ActionLogAddInactiveInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType)
        {
            VActionLog.AddInActiveInvocation(this, parent, invoker, actionName, actionType);
        }
        public int TimeSeriesDataChangeCount { get; set; }

        public string FullyQualifiedName => Name;

        #region RunModel

        /// <summary>
        /// Requires ApplyTimeControlToModel and FindDataTimeSlices to have run, and
        /// RuntimeInputData and TimeSeriesData to be set. It resets the clock, the cursors and the
        /// attribute-change state, builds both instantiators, runs slice zero, and then runs one
        /// step per later slice. Warnings about inactive invocations and unused data are added at
        /// the end.
        /// </summary>
        public void RunTheModel()
        {
            RTModel_CurrentTimeStamp = RelativeStartTime;
            VE_PrimitiveBase.RTModel_CurrentTimeStamp = RelativeStartTime;
            Instantiator = new EntityInstantiator(this, RuntimeInputData);
            InstantiatorOfDataEntities = new DataEntityInstantiator(this, TimeSeriesData);
            RTModel_IntegrationFactor = TimesliceToFlowUnitRatio;
            RTModel_CurrentTimeSlice = 0;
            VE_PrimitiveBase.RTModel_CurrentTimeSlice = 0;
            RTModel_InitialTime = RelativeStartTime;
            RTModel_FinalTime = RelativeEndTime;
            RTModel_InitialLoad = false;
            _nextAttributeChangeTime = double.MaxValue;
            _nextAttributeChangeDateTime = DateTime.MaxValue;
            _AttributeChangesRemain = true;
            _dataTimeSliceIndex = 0;
            _countDataTimeSlices = DataTimeSlices.Count;
            RTModel_CurrentSimDateTime = StartTime;
            VE_PrimitiveBase.RTModel_CurrentSimDateTime = RTModel_CurrentSimDateTime;
            // Inclusive bound: with 10 time slices, slices 0 through 10 run, so TimeSliceDates
            // needs 11 entries.
            int lastTimeSlice = RTModel_NumberOfTimeSlices;

            // A run aborted before it starts returns without touching collections, and
            // CompletedSuccessfully is left unchanged.
            if (Aborted || _task?.Aborted == true)
                return;

            PerformTimeSliceZero();
            // Abort flags are checked before each slice, so an error raised during a slice stops
            // the run once that slice has finished.
            while (!Aborted && _task?.Aborted != true && RTModel_CurrentTimeSlice <= lastTimeSlice)
            {
                // Later slices take their date from TimeSliceDates; slice zero keeps StartTime.
                RTModel_CurrentSimDateTime = TimeSliceDates[RTModel_CurrentTimeSlice];
                VE_PrimitiveBase.RTModel_CurrentSimDateTime = RTModel_CurrentSimDateTime;
                PerformOneTimeSliceNonZero();
            }

            if (InactiveInvocations > 0)
                AddWarning("There were " + InactiveInvocations.ToString() + " ignored actions by inactive entities", null);

            // These warnings go through AddWarning, so they are subject to the Iteration check and
            // the 500-warning cap.
            List<string> unusedData = Instantiator.UnusedTimeless();
            if (unusedData.Count > 0)
            {
                AddWarning("There were " + unusedData.Count.ToString() + " unused non-scheduled data:", null);
                foreach (string unused in unusedData)
                {
                    AddWarning("Unused data: " + unused, null);
                }
            }

            // Taken from the model's own abort flag, which Abort sets and AddError reaches through
            // ErrorHappened.
            CompletedSuccessfully = !Aborted;
        }

        /// <summary>
        /// Order inside a slice: apply due attribute changes from time-series data, instantiate
        /// entities scheduled for this slice, run the save or no-save processing hook, then advance
        /// the time stamp and slice counter.
        /// </summary>
        private void PerformOneTimeSliceNonZero()
        {
            int timeSlice = RTModel_CurrentTimeSlice;
            // Set one below the slice, so an entity deactivated during slice 5 gets ActiveEndIndex
            // 5 through Deactivate.
            ActiveEndTimeSlice = timeSlice - 1;
            EndOfCycle = false;

            if (_AttributeChangesRemain)
            {
                if (IsRelativeTime)
                {
                    // Each call applies the changes now due and returns the time of the next
                    // change, so the instantiator is only called at slices where a change falls
                    // due.
                    if (RTModel_CurrentTimeStamp >= _nextAttributeChangeTime)
                        _nextAttributeChangeTime = InstantiatorOfDataEntities.SetAttributesToDataEntities_RelativeTime(timeSlice);
                    if (_nextAttributeChangeTime > RTModel_FinalTime)
                        _AttributeChangesRemain = false;
                }
                else if (RTModel_CurrentSimDateTime >= _nextAttributeChangeDateTime)
                {
                    // The returned date is the next change; the comparison runs again every later
                    // slice.
                    _nextAttributeChangeDateTime = InstantiatorOfDataEntities.SetAttributesToDataEntities_CalendarTime(timeSlice);
                }
            }

            // DataTimeSlices is ascending and the cursor moves only on a match, so each listed
            // slice is instantiated once. With [0, 3, 7], slice zero takes 0, and slices 3 and 7
            // each match here in turn.
            if (_dataTimeSliceIndex < _countDataTimeSlices && timeSlice == DataTimeSlices[_dataTimeSliceIndex])
            {
                RTModel_InitialLoad = false;
                Instantiator.InstantiateEntities(timeSlice);
                _dataTimeSliceIndex++;
                RTModel_InitialLoad = true;
            }

            // SaveTimes holds ascending slice numbers. A slice equal to the next entry is
            // processed with saving and moves the cursor on; every other slice, and every slice
            // after the list is used up, is processed without saving. With [0, 5, 10], only slices
            // 0, 5 and 10 are saved.
            if (ModelTimeControl.SavePeriod)
            {
                if (ModelTimeControl.SaveTimes.Length <= _nextSavedTimeIndex || timeSlice != ModelTimeControl.SaveTimes[_nextSavedTimeIndex])
                {
                    ProcessOneSliceNoSave_GC(timeSlice);
                }
                else
                {
                    _nextSavedTimeIndex++;
                    ProcessOneSlice_GC(timeSlice);
                }
            }
            else
            {
                ProcessOneSlice_GC(timeSlice);
            }

            EndOfCycle = false;
            // Static copies advance with the model's values, so primitives read the same clock.
            RTModel_CurrentTimeStamp += RTModel_RelativeTimeStep;
            VE_PrimitiveBase.RTModel_CurrentTimeStamp += RTModel_RelativeTimeStep;
            RTModel_CurrentTimeSlice++;
            VE_PrimitiveBase.RTModel_CurrentTimeSlice++;
        }

        /// <summary>
        /// Slice zero creates the main collections, loads data entities (which yields the first
        /// attribute change), creates singulars and the entities scheduled at slice 0, and checks
        /// arrays if needed. It then links singletons, runs start-up actions, runs queued
        /// initialization, and prepares category tables. After that it writes the time axis into
        /// the model entity's results and processes the slice like any other.
        /// </summary>
        private void PerformTimeSliceZero()
        {
            int timeSlice = RTModel_CurrentTimeSlice;
            AfterInitialEntityLoad = false;
            ActiveEndTimeSlice = timeSlice;
            CreateMainCollections(RTModel_NumberOfTimeSlices);

            // The returned value seeds the attribute-change check used by every later slice.
            if (IsRelativeTime)
                _nextAttributeChangeTime = InstantiatorOfDataEntities.InstantiateDataEntities_RelativeTime();
            else
                _nextAttributeChangeDateTime = InstantiatorOfDataEntities.InstantiateDataEntities_CalendarTime();

            Instantiator.InstantiateSingulars();
            // Same cursor test as in later slices, but InitialLoad is only set afterwards, so it
            // is false during this first load.
            if (_dataTimeSliceIndex < _countDataTimeSlices && timeSlice == DataTimeSlices[_dataTimeSliceIndex])
            {
                Instantiator.InstantiateEntities(timeSlice);
                _dataTimeSliceIndex++;
            }
            RTModel_InitialLoad = true;

            if (!RTModel_MainArraysAreSafe)
                CheckArrays();

            ConnectToSingletons();
            ProcessModelStartUpActions(timeSlice);

            // Set by any AddTo... queue method, so initialization runs here only when some entity
            // queued work.
            if (RTModel_InitializationRequired)
            {
                RTModel_MainArraysAreSafe = false;
                ProcessInitialization();
                AfterInitialEntityLoad = false;
            }

            PrepareCategoryTables();

            // The model entity's saved Time variable gets the whole time axis at once: the save
            // stamps when a save period is used, otherwise every slice's stamp. The copy happens
            // only when the variable exists and its offset is positive.
            VE_EntityTypeBase modelEntity = GetEntity("model", "");
            if (modelEntity != null)
            {
                int timeVariableIndex = modelEntity.EntityTypeInformation.GetSavedVariableIndex("Time");
                if (timeVariableIndex >= 0)
                {
                    int resultOffset = modelEntity.ResultOffsets[timeVariableIndex];
                    if (resultOffset > 0)
                    {
                        if (!ModelTimeControl.SavePeriod)
                            Array.Copy(ModelTimeControl.TimeStamps, 0, modelEntity.ResultsValues, resultOffset, ModelTimeControl.TimeStamps.Length);
                        else
                            Array.Copy(ModelTimeControl.SaveTimeStamps, 0, modelEntity.ResultsValues, resultOffset, ModelTimeControl.SaveTimeStamps.Length);
                    }
                }
            }

            EndOfCycle = false;
            RTModel_MainArraysAreSafe = false;
            // Reset before the first save check, so slice 0 is saved only when SaveTimes begins
            // with 0.
            _nextSavedTimeIndex = 0;

            if (ModelTimeControl.SavePeriod)
            {
                if (ModelTimeControl.SaveTimes.Length <= _nextSavedTimeIndex || timeSlice != ModelTimeControl.SaveTimes[_nextSavedTimeIndex])
                {
                    ProcessOneSliceNoSave_GC(timeSlice);
                }
                else
                {
                    _nextSavedTimeIndex++;
                    ProcessOneSlice_GC(timeSlice);
                }
            }
            else
            {
                ProcessOneSlice_GC(timeSlice);
            }

            EndOfCycle = false;
            // As after the later slices, both the model's and VE_PrimitiveBase's time stamps
            // advance.
            RTModel_CurrentTimeStamp += RTModel_RelativeTimeStep;
            VE_PrimitiveBase.RTModel_CurrentTimeStamp += RTModel_RelativeTimeStep;
            RTModel_CurrentTimeSlice++;
            VE_PrimitiveBase.RTModel_CurrentTimeSlice++;
        }

        /// <summary>
        /// This and the hooks below are called by the slice-zero and per-slice steps; with no
        /// override they do nothing.
        /// </summary>
        public virtual void CheckArrays()
        {
        }

        public virtual void ConnectToSingletons()
        {
        }

        public virtual void PrepareCategoryTables()
        {
        }

        public virtual void CreateMainCollections(int numberoftimeslices)
        {
        }

        public virtual void UpdateMainCollectionSizes()
        {
        }

        /// <summary>
        /// Processing for a slice whose results are saved; the no-save variant below is called for
        /// every other slice when a save period is set.
        /// </summary>
        public virtual void ProcessOneSlice_GC(int currenttimeslice)
        {
        }

        public virtual void ProcessOneSliceNoSave_GC(int currenttimeslice)
        {
        }

        public virtual void ProcessModelStartUpActions(int currenttimeslice)
        {
        }

        /// <summary>
        /// A quiet pass requeues failing or retrying entities. When any were requeued, a second
        /// pass over them reports failures as warnings. AfterInitialEntityLoad is raised only while
        /// initial equations run; PerformTimeSliceZero clears it again.
        /// </summary>
        public void ProcessInitialization()
        {
            ProcessInitializeReferences(false);
            if (RTModel_InitializeReferencesRequired)
                ProcessInitializeReferences(true);
            AfterInitialEntityLoad = true;
            ProcessInitialEquations();
        }

        public void AfterEndOfCycle(bool exceptionMsg)
        {
        }

        /// <summary>
        /// Merges each data set's ascending calendar keys against the slice dates, giving each key
        /// to the first slice whose date is on or after it. With slice dates Jan 1, Feb 1, Mar 1
        /// and keys Jan 15 and Feb 1, both keys go to slice 1 and the result is [1]. Keys before
        /// the start go to slice 0, and keys after the last slice date go nowhere. The per-data-set
        /// cursor makes each key visited once.
        /// </summary>
        private List<int> FindTimeSlicesCalendarTimeData(List<IModelInputData> inputData, TimeControl timeControl)
        {
            var dataTimeSlices = new SortedSet<int>();
            DateTime[] sliceDates = timeControl.TimeSliceDates;
            int numberOfTimeSlices = timeControl.NumberOfTimeSlices;
            int[] nextKeyIndex = new int[inputData.Count];
            // Each entry is the index of the first key of that data set not yet placed in a slice.
            if (inputData.Count > 0)
                ArrayExtensions.Fill(nextKeyIndex, new[] { 0 });

            MapDataTimeSlicesToCalendarTimeKeys = new List<Dictionary<int, List<DateTime>>>();
            for (int i = 0; i < inputData.Count; i++)
                MapDataTimeSlicesToCalendarTimeKeys.Add(new Dictionary<int, List<DateTime>>());

            for (int slice = 0; slice <= numberOfTimeSlices; slice++)
            {
                DateTime sliceDate = sliceDates[slice];
                for (int dataIndex = 0; dataIndex < inputData.Count; dataIndex++)
                {
                    var keysInSlice = new List<DateTime>();
                    DateTime[] sortedKeys = inputData[dataIndex].SortedKeysOfMapEntitiesByCalendarTime;
                    if (sortedKeys != null)
                    {
                        for (int k = nextKeyIndex[dataIndex]; k < sortedKeys.Length; k++)
                        {
                            DateTime key = sortedKeys[k];
                            // Keys are assumed ascending, so the first key later than this slice
                            // ends the scan for this data set until the next slice.
                            if (!(key <= sliceDate))
                                break;
                            keysInSlice.Add(key);
                            dataTimeSlices.Add(slice);
                            nextKeyIndex[dataIndex]++;
                        }
                    }
                    if (keysInSlice.Count > 0)
                        MapDataTimeSlicesToCalendarTimeKeys[dataIndex].Add(slice, keysInSlice);
                }
            }

            return dataTimeSlices.ToList();
        }

        /// <summary>
        /// Same merge as the calendar version, over relative time stamps. With slice times 0, 1, 2
        /// and keys 0.5, 1, 3, keys 0.5 and 1 go to slice 1, key 3 is never placed, and the result
        /// is [1].
        /// </summary>
        private List<int> FindTimeSlicesRelativeTimeData(List<IModelInputData> inputData, TimeControl timeControl)
        {
            var dataTimeSlices = new SortedSet<int>();
            double[] sliceTimes = timeControl.TimeStamps;
            int numberOfTimeSlices = timeControl.NumberOfTimeSlices;
            int[] nextKeyIndex = new int[inputData.Count];
            if (inputData.Count > 0)
                ArrayExtensions.Fill(nextKeyIndex, new[] { 0 });

            MapDataTimeSlicesToRelativeTimeKeys = new List<Dictionary<int, List<double>>>();
            for (int i = 0; i < inputData.Count; i++)
                MapDataTimeSlicesToRelativeTimeKeys.Add(new Dictionary<int, List<double>>());

            for (int slice = 0; slice <= numberOfTimeSlices; slice++)
            {
                double sliceTime = sliceTimes[slice];
                for (int dataIndex = 0; dataIndex < inputData.Count; dataIndex++)
                {
                    var keysInSlice = new List<double>();
                    double[] sortedKeys = inputData[dataIndex].SortedKeysOfMapEntitiesByTime;
                    if (sortedKeys != null)
                    {
                        for (int k = nextKeyIndex[dataIndex]; k < sortedKeys.Length; k++)
                        {
                            double key = sortedKeys[k];
                            if (!(key <= sliceTime))
                                break;
                            keysInSlice.Add(key);
                            dataTimeSlices.Add(slice);
                            nextKeyIndex[dataIndex]++;
                        }
                    }
                    if (keysInSlice.Count > 0)
                        MapDataTimeSlicesToRelativeTimeKeys[dataIndex].Add(slice, keysInSlice);
                }
            }

            return dataTimeSlices.ToList();
        }

        /// <summary>
        /// Needs ModelTimeControl and RuntimeInputData set; fills DataTimeSlices and the key map
        /// that matches the time mode.
        /// </summary>
        public void FindDataTimeSlices()
        {
            if (IsRelativeTime)
            {
                DataTimeSlices = FindTimeSlicesRelativeTimeData(RuntimeInputData, ModelTimeControl);
                return;
            }
            DataTimeSlices = FindTimeSlicesCalendarTimeData(RuntimeInputData, ModelTimeControl);
        }

        /// <summary>
        /// Counts the save slices at or after start, plus one. With SaveTimes [0, 5, 10] and start
        /// 6, the scan stops at index 2, so the result is 3 - 2 + 1 = 2.
        /// </summary>
        public int RemainingSaves(int start)
        {
            int index = 0;
            while (index < ModelTimeControl.SaveTimes.Length && ModelTimeControl.SaveTimes[index] < start)
                index++;
            return ModelTimeControl.SaveTimes.Length - index + 1;
        }

        #endregion

        #region InitialEquations

        /// <summary>
        /// Entities waiting for InitialEquations, kept in three lists so that singletons run before
        /// ordinary entities and collections run last.
        /// </summary>
        private List<VE_EntityTypeBase> m_InitialEquationEntities = new List<VE_EntityTypeBase>();
        private List<VE_EntityTypeBase> m_InitialEquationSingletons = new List<VE_EntityTypeBase>();
        private List<VE_EntityTypeBase> m_InitialEquationCollections = new List<VE_EntityTypeBase>();
        public bool InitialSingletonEquationsRequired { get; set; }
        public bool InitialCollectionEquationsRequired { get; set; }
        
        /// <summary>
        /// Queuing any entity marks initialization as required, which makes slice zero call
        /// ProcessInitialization.
        /// </summary>
        public void AddToInitialEquationList(VE_EntityTypeBase vetb)
        {
            m_InitialEquationEntities.Add(vetb);
            RTModel_InitializationRequired = true;
        }

        public void AddToInitialEquationSingletonList(VE_EntityTypeBase vetb)
        {
            m_InitialEquationSingletons.Add(vetb);
            InitialSingletonEquationsRequired = true;
            RTModel_InitializationRequired = true;
        }

        public void AddToInitialEquationCollectionList(VE_EntityTypeBase veetb)
        {
            InitialCollectionEquationsRequired = true;
            m_InitialEquationCollections.Add(veetb);
            RTModel_InitializationRequired = true;
        }

        public void AddMainCollection(Type T, VE_EntityTypeBase mainCollection)
        {
            MyMainCollectionManager.AddMainCollection(T, mainCollection);
        }

        /// <summary>
        /// Runs singletons, then ordinary entities, then collections, and replaces each processed
        /// list with an empty one, so a later call runs only entities queued since this one.
        /// </summary>
        public virtual void ProcessInitialEquations()
        {
            if (InitialSingletonEquationsRequired)
            {
                for (int i = 0; i < m_InitialEquationSingletons.Count; i++)
                {
                    m_InitialEquationSingletons[i].InitialEquations();
                }

                m_InitialEquationSingletons = new List<VE_EntityTypeBase>();
                InitialSingletonEquationsRequired = false;
            }

            for (int i = 0; i < m_InitialEquationEntities.Count; i++)
            {
                m_InitialEquationEntities[i].InitialEquations();
            }

            if (InitialCollectionEquationsRequired)
            {
                for (int i = 0; i < m_InitialEquationCollections.Count; i++)
                {
                    m_InitialEquationCollections[i].InitialEquations();
                }

                m_InitialEquationCollections = new List<VE_EntityTypeBase>();
                InitialCollectionEquationsRequired = false;

            }

            m_InitialEquationEntities = new List<VE_EntityTypeBase>();
        }

        #endregion

        #region InitializeReferences

        /// <summary>
        /// Entities waiting for InitializeReferences, and those to try again on the next call.
        /// </summary>
        List<VE_EntityTypeBase> _mInitializeReferencesList = new List<VE_EntityTypeBase>();
        List<VE_EntityTypeBase> _mReInitializeReferencesList = new List<VE_EntityTypeBase>();

        public void AddToInitializeReferences(VE_EntityTypeBase vetb)
        {
            _mInitializeReferencesList.Add(vetb);
            RTModel_InitializationRequired = true;
        }

        public void AddToReInitializeReferences(VE_EntityTypeBase vetb)
        {
            _mReInitializeReferencesList.Add(vetb);
        }

        /// <summary>
        /// An entity whose InitializeReferences returns true is requeued, at most five times,
        /// through RetryReferencesCounter. An exception in the quiet pass requeues the entity. In
        /// the warning pass an exception adds a warning instead, without requeuing, and the
        /// post-increment test stops the pass at the twelfth failure. Both flags are cleared only
        /// when nothing was requeued.
        /// </summary>
        public void ProcessInitializeReferences(bool givewarnings = false)
        {
            int giveUpCount = 0;
            bool retryRequired = false;


            for (int i = 0; i < _mInitializeReferencesList.Count; i++)
            {
                try
                {
                    var retryReference = _mInitializeReferencesList[i].InitializeReferences();
                    if (retryReference && _mInitializeReferencesList[i].RetryReferencesCounter<5)
                    {
                        AddToReInitializeReferences(_mInitializeReferencesList[i]);
                        retryRequired = true;
                        _mInitializeReferencesList[i].RetryReferencesCounter++;
                    }
                }
                catch (Exception)
                {
                    if (givewarnings == true)
                    {
                        string message = "Unable to resolve some or all of the references for " +
                                         _mInitializeReferencesList[i]?.FullyQualifiedName;
                        AddWarning(message, _mInitializeReferencesList[i]);
                        if (giveUpCount++ > 10)
                            break;
                    }
                    else
                    {
                        // A failure in the quiet pass is retried in the pass that gives warnings.
                        AddToReInitializeReferences(_mInitializeReferencesList[i]);
                        retryRequired = true;
                    }
                }
            }

            // Only requeued entities survive into the next call; the rest are dropped once
            // processed.
            _mInitializeReferencesList = _mReInitializeReferencesList;
            _mReInitializeReferencesList = new List<VE_EntityTypeBase>();

            if (retryRequired == true)
            {
                RTModel_InitializeReferencesRequired = true;
            }
            else
            {
                RTModel_InitializeReferencesRequired = false;
                RTModel_InitializationRequired = false;
            }
        }
        #endregion

        #region InitializeAttributes

        /// <summary>
        /// Entities whose attributes are to be set up, and those whose setup raised an exception
        /// and wait for the next call.
        /// </summary>
        List<VE_EntityTypeBase> _mInitializeAttributesList = new List<VE_EntityTypeBase>();
        List<VE_EntityTypeBase> _mReInitializeAttributesList = new List<VE_EntityTypeBase>();

        public void AddToInitializeAttributess(VE_EntityTypeBase vetb)
        {
            _mInitializeAttributesList.Add(vetb);
        }

        public void AddToReInitializeAttributes(VE_EntityTypeBase vetb)
        {
            _mReInitializeAttributesList.Add(vetb);
        }

        /// <summary>
        /// Each entity leaves its sub-collections, reinitializes its attributes and rejoins only if
        /// no exception flag was raised. A flagged entity stays out of its sub-collections and is
        /// retried on the next call, with no retry limit.
        /// </summary>
        public void ProcessInitializeAttributes()
        {

            for (int i = 0; i < _mInitializeAttributesList.Count; i++)
            {
                var entity = _mInitializeAttributesList[i];
                entity.RemoveFromSubCollections();
                entity.AttributeInitializationException = false;
                entity.InitializeAttributes();
                if (entity.AttributeInitializationException)
                    AddToReInitializeAttributes(_mInitializeAttributesList[i]);
                else
                    entity.AddToSubCollections();
            }

            _mInitializeAttributesList = _mReInitializeAttributesList;
            _mReInitializeAttributesList = new List<VE_EntityTypeBase>();
        }
        #endregion

        #region EDIT FOR COMPILE

        /// <summary>
        /// Installs Abort on ErrorHappened first, so every later error halts the run. The seed is
        /// taken from the random server, and the managers come from the runtime context. The time
        /// grid is applied separately through ApplyTimeControlToModel. AddWarning and AddError pass
        /// their items to the keeper given here.
        /// </summary>
        public RuntimeModel(RuntimeContext myRuntimeContext, IRuntimeTaskBase parentTask,
            string name, Version version, string owner, DateTime createdOrModified, TimeControl timeControl,
            int? randomSeed = null, ModelErrorKeeper keeper = null)
        {
            _task = parentTask;
            this.myModelErrorKeeper = keeper;
            ErrorHappened += (ime => { Abort(); });

            MyVentityRandomServer = VentityRandomServer.GetRandomServer(randomSeed);
            RandomSeed = MyVentityRandomServer.InitialSeed;

            ModelErrorCount = 0;
            ModelWarningCount = 0;
            m_modelErrors.Clear();
            Name = name;
            
            // Clients don't have owners.
            Owner = owner ?? myRuntimeContext.UserName;
            // An unset timestamp (DateTime's default) is replaced by the current local time.
            CreatedOrModified = createdOrModified == default(DateTime) ? DateTime.Now : createdOrModified;
            Version = version;
            MyRuntimeContext = myRuntimeContext;
            this.MyStringManager = myRuntimeContext.RuntimeStringManager;
            this.MyUIDManager = myRuntimeContext.RuntimeUIDManager;
            MyCollectionSizingManager = myRuntimeContext.RuntimeCollectionSizing;

        }


        // By adding the current time slice at the moment of the deactivation call,
        // we avoid having to later pass the current time slice into every unknown method
        // that might require this type of resource on behalf of a VE entity.
        public void Deactivate<T>(T dearlyDeparted) where T : VE_EntityTypeBase
        {
            // During slice 5, ActiveEndTimeSlice is 4, so the entity gets ActiveEndIndex 5; during
            // slice zero it gets 1.
            dearlyDeparted.ActiveEndIndex = ActiveEndTimeSlice + 1;
        }

        /// <summary>
        /// The presence of a Reactivate method might make it less of a mystery to tell whether
        /// logic is being validated at runtime, for cases in which something becomes inactive
        /// and then becomes available again in the same simulation run.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dearlyDeparted"></param>
        public void Reactivate<T>(T dearlyDeparted) where T : VE_EntityTypeBase
        {
        }



        /// <summary>
        /// The name's string index is the key within T's main collection; the as cast yields null
        /// when the entity found is not a T.
        /// </summary>
        public T EntityWithName<T>(string name) where T : VE_EntityTypeBase
        {

            var ty = typeof(T);
            uint key = (uint)MyStringManager.GetStringIndex(name);
            VE_EntityTypeBase ve;
            ve = MyMainCollectionManager.GetEntity(ty, key);

            return ve as T;
        }

        public T EntityWithKey<T>(uint key) where T : VE_EntityTypeBase
        {

            var ty = typeof(T);

            return MyMainCollectionManager.GetEntity(ty, key) as T;
        }

        /// <summary>
        /// Looks up the name as a UID key first and, when that finds nothing, as a string-index
        /// key; the second lookup's result is returned as it is.
        /// </summary>
        public VE_EntityTypeBase EntityByTypeAndName(string entitytypename, string entityname)
        {

            var ty = MyMainCollectionManager.GetTypeFromName(entitytypename);
            var key = MyUIDManager.GetUID(entityname);
            var entity = MyMainCollectionManager.GetEntity(ty, key);
            if (entity.NotNull())
                return entity;
            key = (uint)MyStringManager.GetStringIndex(entityname);
            return MyMainCollectionManager.GetEntity(ty, key);

        }
        /// <summary>
        /// A null time control leaves the model unchanged. The flow ratio is the slice length over
        /// the intrinsic step in ticks: a one-day slice over a one-hour step gives 24. RunTheModel
        /// uses that ratio as the integration factor. The slice count is also written into
        /// VE_PrimitiveBase's static field.
        /// </summary>
        public void ApplyTimeControlToModel(TimeControl timeControl)
        {
            if (timeControl.IsNull())
                return;
            ModelTimeControl = timeControl;
            IsRelativeTime = timeControl.IsRelativeTime;
            TimesliceToFlowUnitRatio = (double) timeControl.TimeSlice.Ticks / timeControl.IntrinsicDeltaT.Ticks;
            StartTime = timeControl.CalendarStartTime;
            EndTime = timeControl.CalendarEndTime;
            RTModel_RelativeTimeStep = timeControl.RelativeTimeStep;
            RelativeStartTime = timeControl.RelativeStartTime;
            RelativeEndTime = timeControl.RelativeEndTime;
            RTModel_NumberOfTimeSlices = timeControl.NumberOfTimeSlices;
            VE_PrimitiveBase.RTModel_NumberOfTimeSlices = timeControl.NumberOfTimeSlices;
            TimeStep = timeControl.CalendarTimeStep;

            //Special case of StandardDeltaT = TimeSlice
            RTModel_CurrentTimeSlice = 0;

            TimeSliceDates = timeControl.TimeSliceDates;
            TimeStamps = timeControl.TimeStamps;
            RelativeSaveStartTime = timeControl.RelativeSaveStartTime;
            RelativeSaveEndTime = timeControl.RelativeSaveEndTime;
            SaveTimeStamps = timeControl.SaveTimeStamps;
            RTModel_RelativeSaveTimeStep = timeControl.RelativeSaveTimeStep;
            SaveStartTime = timeControl.CalendarSaveStartTime;
            SaveEndTime = timeControl.CalendarSaveEndTime;
            SaveTimeSliceDates = timeControl.SaveTimeSliceDates;
            SaveTimeStep = timeControl.CalendarSaveTimeStep;
            HasSaveTimes = timeControl.HasSaveTimes;

        }

        /// <summary>
        /// Relative time gives only "[12] ". Calendar time appends the slice's short date, with the
        /// index clamped to the last date, because the counter passes the last index after the
        /// final slice.
        /// </summary>
        public string ModelTimeString()
        {
            var mttime = "[" + RTModel_CurrentTimeSlice.ToString() + "] ";
            if (IsRelativeTime)
                return mttime;
            var timeindex = Math.Min(TimeSliceDates.Length - 1, RTModel_CurrentTimeSlice);
            return mttime + TimeSliceDates[timeindex].ToShortDateString() + " ";
        }

        bool m_aborted = false;

        /// <summary>
        /// Only the first call records anything: a warning summary if there were warnings, and a
        /// fatal entry with the halt time. The slice loop checks Aborted before each slice.
        /// </summary>
        public void Abort()
        {
            if (!m_aborted)
            {
                if (ModelWarningCount>0)
                    m_modelWarnings.Add(new VModelRuntimeError(
                        VErrorStatus.Warning,
                        ModelWarningCount.ToString() + " warnings", this));

                m_modelErrors.Add(new VModelRuntimeError(
                    VErrorStatus.Fatal,
                    $"Execution of model {Name} was halted at simulation time " + ModelTimeString() + ".", this));
                m_aborted = true;
            }
        }

        public bool CompletedSuccessfully { get; set; }
        public bool Aborted => m_aborted;

        /// <summary>
        /// Passes the abort to the owning task; RunTheModel also stops when the task reports itself
        /// aborted.
        /// </summary>
        public void NotifyTaskAborted()
        {
            _task?.Abort();
        }

        public virtual void ProcessInitialConstants()
        {
        }

        public void AddSingletonToMyMainCollection(VE_EntityTypeBase entity)
        {
            MyMainCollectionManager.AddSingleton(entity);
        }

        public VE_EntityTypeBase GetSingleton(Type T)
        {
            return MyMainCollectionManager.GetSingleton(T);
        }

        /// <summary>
        /// Create an appropriate type, given the index "type" -- as per SVELTEList
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual VE_EntityTypeBase CreateEntity(int type, string name)
        {
            return null;
        }

        /// <summary>
        /// Create an entity with a uid provided as a parameter
        /// (should be the unique name for the data, as it will not be interpreted here)
        /// and use name to provide any decoration wanted (like a string index value)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual VE_EntityTypeBase CreateEntity(int type, uint key, string name)
        {
            return null;
        }


        /// <summary>
        /// Base versions return 0 or null; a derived model supplies real type indexes and singular
        /// type names.
        /// </summary>
        public virtual int GetEntityTypeNameIndex(string typeName)
        {
            return 0;
        }

        public virtual IEnumerable<string> GetSingularEntityTypes()
        {
            return null;
        }

        /// <summary>
        /// Skips data times before entityStartTime and returns 0 when none is at or after it. From
        /// the first qualifying data time, it sums squared differences up to entityEndTime, clipped
        /// to the result length; NaN differences are skipped. With dataTimes [2, 5, 9], a start of
        /// 4 and 8 results, indexes 5 to 7 are summed. Both value arrays are indexed by model time.
        /// </summary>
        public double GetSumSquaredDifferences(double[] resultValues, double[] dataValues, int[] dataTimes,
            int entityStartTime = 0, int entityEndTime = Int32.MaxValue)
        {
            double sqrErrorSum = 0;
            int entityTime = 0;
            int N = dataTimes.Length;
            int M = resultValues.Length;
            if (M < entityEndTime)
                entityEndTime = M;

            //guard against not starting on first index.
            int modelTime = dataTimes[entityTime];
            while (modelTime < entityStartTime)
            {
                if (entityTime >= N - 1)
                    return 0;
                modelTime = dataTimes[++entityTime];
            }

            for (int i = modelTime; i < entityEndTime; i++)
            {
                var diff = resultValues[i] - dataValues[i];
                if (!double.IsNaN(diff))
                    sqrErrorSum += diff * diff;
            }

            return sqrErrorSum;
        }

        /// <summary>
        /// Totals keep rising past the caps, so Abort's warning summary reports the full warning
        /// count.
        /// </summary>
        public int ModelErrorCount { get; set; }
        public int ModelWarningCount { get; set; }
        public ModelErrorKeeper myModelErrorKeeper { get; set; }
        public IEnumerable<VModelRuntimeError> ModelWarnings => m_modelWarnings;

        /// <summary>
        /// Prefixes the current slice and date to the message.
        /// </summary>
        public void AddWarning(string message, object refObject)
        {
            AddWarning(new VModelRuntimeError(VErrorStatus.Warning, ModelTimeString() + message, refObject));
        }

        public void AddError(string message, object refObject)
        {
            AddError(new VModelRuntimeError(VErrorStatus.Fatal, ModelTimeString() + message, refObject));
        }

        private Dictionary<string, int> errorcountDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Static, so it reaches the model through the owner. No time prefix is added, and the
        /// reference stored is null.
        /// </summary>
        public static void NullReferenceWarning(VE_EntityTypeBase owner, String referencename)
        {
            string reason = "Note - the value of the referred-to-reference of " + referencename + " in " + owner.FullyQualifiedName +
                            " is null. This may be a contributing factor to other errors and warnings.";
            owner.MyRuntimeModel.AddWarning(new VModelRuntimeError(VErrorStatus.Warning, reason, (string)null));
        }


        /// <summary>
        /// Add an error by passing in a new object containing all the information
        /// (instead of constructing the object outside and passing just the one)
        /// </summary>
        /// <param name="imw"></param>
        public void AddWarning(VModelRuntimeError imw)
        {
            if (Iteration>0)
                return;  // warnings are only reported on the first iteration.

            int wct = ++ModelWarningCount;
            if (wct > 500)
            {
                if (ModelWarningCount == (500 + 1))
                {
                    m_modelWarnings.Add(new VModelRuntimeError(VErrorStatus.Warning,
                        "More than 500 warnings  " + ModelWarningCount, this));

                }

                EventArgs e = null;
                myModelErrorKeeper.CountExtraWarning(e);
            }
            else
            {
                m_modelWarnings.Add(imw);
                myModelErrorKeeper.Add(imw);
                WarningHappened?.Invoke(imw);
            }
        }

        /// <summary>
        /// The error record references fullvariableName; refobject is not passed on.
        /// </summary>
        public void AddWarning(string message, object refobject, string fullvariableName)
        {
            AddWarning(new VModelRuntimeError(VErrorStatus.Warning, ModelTimeString() + message, fullvariableName));
        }

        public void AddError(string message, object refobject, string fullvariableName)
        {
            AddError(new VModelRuntimeError(VErrorStatus.Fatal, ModelTimeString() + message, fullvariableName));
        }

        /// <summary>
        /// Add an error by passing in a new object containing all the information
        /// (instead of constructing the object outside and passing just the one)
        /// </summary>
        /// <param name="ime"></param>
        public void AddError(VModelRuntimeError ime)
        {
            if (Iteration>0)
                return;// errors are only reported on the first iteration.

            int ect = ++ModelErrorCount;

            if (ect > 100)
            {
                if (ModelErrorCount == (100 + 1))
                {
                    m_modelErrors.Add(new VModelRuntimeError(VErrorStatus.Fatal,
                        "More than 100 errors", this));
                }

                this.Abort();
            }
            else
            {
                m_modelErrors.Add(ime);
                myModelErrorKeeper.Add(ime);
                ErrorHappened?.Invoke(ime);
            }
        }

        /// <summary>
        /// Counts calls per concatenated key of error type, entity type and variable name,
        /// returning 1 on the first call and 2 on the second.
        /// </summary>
        public int ErrorCountByTypeAndVariable(string errortype, string entitytypename, string variablename)
        {
            int bucket = 1;
            string key = errortype + entitytypename + variablename;
            if (!errorcountDictionary.TryGetValue(key, out bucket))
            {
                // TryGetValue set bucket to 0, so the first occurrence is counted here.
                bucket = 1;
                errorcountDictionary.Add(key, bucket);
            }
            else
            {
                bucket++;
                errorcountDictionary[key] = bucket;
            }

            return bucket;
        }

        /// <summary>
        /// Cache from runtime entity type names to the names used for collection lookups.
        /// </summary>
        private Dictionary<string, string> RuntimeEntityNames = new Dictionary<string, string>();

        /// <summary>
        /// Names containing "[" are converted through NamingService, and other names pass through
        /// unchanged; each result is cached on first use.
        /// </summary>
        private string RuntimeEntityTypeName(string entitytypename)
        {
            
            if (!RuntimeEntityNames.TryGetValue(entitytypename, out var result))
            {
                if (entitytypename.Contains("["))
                    result = NamingService.GetCollectionTypeNameFromRuntimeTypeName(entitytypename, true);
                else
                    result = entitytypename;
                RuntimeEntityNames.Add(entitytypename, result);
            }


            return result;
        }

        /// <summary>
        /// Slice zero uses this with "model" and an empty name to find the model entity for the
        /// Time variable copy.
        /// </summary>
        public VE_EntityTypeBase GetEntity(string entitytypename, string entityname)
        {
            string typename = RuntimeEntityTypeName(entitytypename);

            return EntityByTypeAndName(typename, entityname);
        }

        /// <summary>
        /// Resolves the type name as GetEntity does, then returns the collection manager's first
        /// entity of that type.
        /// </summary>
        public VE_EntityTypeBase FirstEntityByType(string entitytypename)
        {
            var ty = MyMainCollectionManager.GetTypeFromName(RuntimeEntityTypeName(entitytypename));
            return MyMainCollectionManager.GetFirstEntityByType(ty);
        }

        #endregion


    }


}
