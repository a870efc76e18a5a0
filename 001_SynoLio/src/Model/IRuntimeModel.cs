/*
 * Runtime contract for a simulation model: identity, absolute and relative start and end times
 * with a time step and TimeControl, entity lookup, error and warning collection, initialization
 * lists, action logging, entity deactivation, abort handling, and the run configuration with its
 * input and time-series data. Data time slices link to data sets through per-set maps from an int
 * index to calendar or relative time keys.
 */
using System;
using System.Collections.Generic;
using SynoLio.Context;
using SynoLio.Entity;
using SynoLio.Utils;


namespace SynoLio.Model
{
    /// <summary>
    /// The purpose of this interface is describe what a runtime model does
    /// without being suject to being modified by the Model Expression Editor.
    /// </summary>
    public interface IRuntimeModel
    {
        Version Version { get; }
        string Owner { get; }
        string Name { get; }
        DateTime CreatedOrModified { get; }
        int? RandomSeed { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        /// <summary>
        /// Relative times are doubles beside the DateTime StartTime and EndTime; IsRelativeTime is
        /// the settable flag kept with them.
        /// </summary>
        double RelativeStartTime { get; set; }
        double RelativeEndTime { get; set; }
        TimeSpan TimeStep { get; }

        string ModelTimeString();

        void RunTheModel();

        void FindDataTimeSlices();

        TimeControl ModelTimeControl { get; set; }

        /// <summary>
        /// Both lookups return the entity typed as T; the key is a uint, the same type as the
        /// entity UIDs.
        /// </summary>
        T EntityWithName<T>(string name) where T : VE_EntityTypeBase;
        T EntityWithKey<T>(uint key) where T : VE_EntityTypeBase;

        bool IsRelativeTime { get; set; }

        IEnumerable<VModelRuntimeError> ModelErrors { get; }

        IEnumerable<VModelRuntimeError> ModelWarnings { get; }


        /// <summary>
        /// Warnings come either as a prebuilt error object or as a message plus the object it
        /// refers to.
        /// </summary>
        void AddWarning(VModelRuntimeError imw);

        void AddWarning(string message, object refObject);

        void AddError(VModelRuntimeError ime );

        void AddSingletonToMyMainCollection(VE_EntityTypeBase entity);

        bool EndOfCycleCreationRequired { get; set; }

        /// <summary>
        /// Three separate initial-equation lists: general, singleton and collection entities.
        /// </summary>
        void AddToInitialEquationList(VE_EntityTypeBase vetb);
        void AddToInitialEquationSingletonList(VE_EntityTypeBase vetb);
        void AddToInitialEquationCollectionList(VE_EntityTypeBase vetb);

        void ProcessInitialization();



        /// <summary>
        /// Keeps track of the largest that the model wants to iterate. This information is sent back to the 
        /// user interface and can be used to set the progress bar minimums and maximums.
        /// </summary>
        int ActiveEndTimeSlice { get; set; }

        /// <summary>
        /// Singletons are fetched by System.Type, not by name or key.
        /// </summary>
        VE_EntityTypeBase GetSingleton(Type type);

        void AddToInitializeReferences(VE_EntityTypeBase vetb);

        void AddMainCollection(Type T, VE_EntityTypeBase mainCollection);



        bool ActionLoggingEnabled { get; set; }
        int TimeSeriesDataChangeCount { get; set; }

        /// <summary>
        /// Both log methods take the parent entity, the invoking entity, the action name and the
        /// action type; the second records inactive invocations.
        /// </summary>
        void ActionLogAddInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType);
        void ActionLogAddInactiveInvocation(VE_EntityTypeBase parent, VE_EntityTypeBase invoker, string actionName, string actionType);

        /// <summary>
        /// Abort, Aborted, CompletedSuccessfully and NotifyTaskAborted form the cancellation
        /// surface, matching Abort and Aborted on IRuntimeTaskBase.
        /// </summary>
        void Abort();

        bool CompletedSuccessfully { get; }

        bool EndOfCycle { get; set; }

        double TimesliceToFlowUnitRatio { get; }

        void Deactivate<T>(T dearlyDeparted) where T : VE_EntityTypeBase;
        void Reactivate<T>(T dearlyDeparted) where T : VE_EntityTypeBase;

        IModelRunConfig ActiveRunConfig { get; set; }
        List<IModelInputData> RuntimeInputData { get; set; }
        List<IModelTimeSeriesData> TimeSeriesData { get; set; }

        List<int> DataTimeSlices { get; set; }

        /// <summary>
        /// Each list element maps an int index to the calendar time keys grouped under it; the next
        /// property does the same for relative times.
        /// </summary>
        List<Dictionary<int, List<DateTime>>> MapDataTimeSlicesToCalendarTimeKeys { get; set; }

        List<Dictionary<int, List<double>>> MapDataTimeSlicesToRelativeTimeKeys { get; set; }

        /// <summary>
        /// Per-slice dates and numeric time stamps are read-only arrays.
        /// </summary>
        DateTime[] TimeSliceDates { get; }
        double[] TimeStamps { get; }
        int Iteration { get; set; }
        bool Aborted { get; }
        string RunConfigGuid { get; }
        void NotifyTaskAborted();
        /// <summary>
        /// The random server is settable, unlike the read-only collection sizing manager.
        /// </summary>
        VentityRandomServer MyVentityRandomServer { get; set; }
        CollectionSizing MyCollectionSizingManager { get; }
    }
}
