/*
 * Holds the state one run shares: a string-to-index table, ID and sizing helpers, the cached time
 * grid, and name-to-index maps built from entity-type metadata. RuntimeContext creates its
 * StringManager first and passes itself to the UIDManager. Its per-entity maps stay null until
 * InitializeFromEntityTypeInformation runs. StringManager turns names into stable integer indices,
 * matching them case-insensitively and keeping the first spelling seen for display. TimeControl
 * turns a run configuration into a time grid: its constructors set start, end and step, count the
 * active and save slices, and then GenerateSavePeriods fills the per-slice times and dates and
 * marks which slices are saved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Entity;
using SynoLio.Naming;
using SynoLio.Variables;

namespace SynoLio
{
    public class RuntimeContext {

        public IModelTimeSeriesDataManager MyModelTimeSeriesDataManager;

        public ProcessedDataVariableMaster MyDataVariableMaster;

        public UIDManager RuntimeUIDManager {
            get;
            set;
        }

        public StringManager RuntimeStringManager {
            get;
            set;
        }

        public SynoLio.Context.CollectionSizing RuntimeCollectionSizing {
            get;
            set;
        }

        public TimeControl ActiveTimeControl {
            get;
            set;
        }

        public IModelInputDataManager MyModelInputDataManager {
            get;
            set;
        }

        public IModelDataSetFile MostRecentGuiDataSet {
            get;
            set;
        }     
        public String UserName;

        /// <summary>
        /// Taken as-is from the globals passed to InitializeFromEntityTypeInformation, so it is
        /// that same dictionary object and its keys are not normalized.
        /// </summary>
        public Dictionary<string, int> EntityTypeIndexes { get; set; }
        /// <summary>
        /// Maps a normalized entity-type name to its normalized attribute names and their indices;
        /// an entity type appears only when it has at least one attribute.
        /// </summary>
        public Dictionary<string, Dictionary<string, int> > AttributeIndexesByEntityType { get; set; }
        /// <summary>
        /// Maps a normalized entity-type name to its normalized variable names and their indices;
        /// an entity type appears only when it has at least one variable.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> VariableIndexesByEntityType { get; set; }
        /// <summary>
        /// Holds the entity type's own table-lookup dictionary under the normalized entity name,
        /// with its keys as given rather than normalized.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> TableFunctionsByEntityType { get; set; }
        /// <summary>
        /// Key attribute names per entity type, normalized, in their source order, with duplicates
        /// kept.
        /// </summary>
        public Dictionary<string, List<string> > KeyAttributesByEntityType { get; set; }
        public HashSet<string> SingularEntityHashSet { get; set; }
        public String StorageDirPath { get; set; }
        public bool IsOverWriteResults { get; set; }

        /// <summary>
        /// The string manager is built before the UIDManager, which receives this context.
        /// ActiveTimeControl and the entity-type maps are left null here.
        /// </summary>
        public RuntimeContext() {
            RuntimeStringManager = new StringManager();
            RuntimeUIDManager = new UIDManager(this);
            RuntimeCollectionSizing = new SynoLio.Context.CollectionSizing(20);
            UserName = Environment.UserName;
        }

        /// <summary>
        /// Returns the cached TimeControl while it matches the run config and builds a new one
        /// otherwise. The new instance replaces ActiveTimeControl, so later callers share it.
        /// </summary>
        public TimeControl GetActiveTimeControl(IModelRunConfig runConfig) {
            var atme = ActiveTimeControl;
            // IsRelativeTime is stored as the negation of UsingCalendarTime, so the two being
            // equal means the time mode changed. Every comparison is exact, and any single
            // difference, or no cached grid, forces a rebuild.
            if (atme == null || 
                atme.CalendarStartTime != runConfig.InitialCalendarTime ||
                atme.CalendarEndTime != runConfig.FinalCalendarTime ||
                atme.UnitOfTime != runConfig.UnitOfTime ||
                atme.IsRelativeTime == runConfig.UsingCalendarTime ||
                atme.RelativeTimeStep != runConfig.Timestep) {
                ActiveTimeControl = new TimeControl(runConfig);
            }
            return ActiveTimeControl;
        }

        /// <summary>
        /// Rebuilds every per-entity map from the globals and discards maps from any earlier call.
        /// Only non-collection entity types are indexed, each under its normalized name. If two
        /// such types normalize to the same name and both add to one map, Dictionary.Add throws
        /// ArgumentException.
        /// </summary>
        public void InitializeFromEntityTypeInformation(IVentityRuntimeGlobals vrg) {
            EntityTypeIndexes = vrg.EntityTypeIndices;
            AttributeIndexesByEntityType = new Dictionary<string, Dictionary<string, int> >();
            VariableIndexesByEntityType = new Dictionary<string, Dictionary<string, int>>();
            TableFunctionsByEntityType = new Dictionary<string, Dictionary<string, int>>();
            KeyAttributesByEntityType = new Dictionary<string, List<string>>();
            SingularEntityHashSet = new HashSet<string>();
            foreach (VE_EntityTypeInformationBase entityTypeInfo in vrg.EntityTypeInfoDictionary.Values) {
                if (!entityTypeInfo.IsCollection) {
                    string normalizedEntity = VarNameNormalizer.FromUserInputForm(entityTypeInfo.EntityTypeName, false);

                    Dictionary<String, int> NormalizedNameToIndexDict = new Dictionary<string, int>();
                    // When several variable names normalize to the same text, the first one
                    // enumerated keeps its index and the rest are dropped, so these collisions do
                    // not throw.
                    foreach (KeyValuePair<string, int> varIndexPair in entityTypeInfo.AllVariableIndexDictionary) {
                        string normalizedName = VarNameNormalizer.FromUserInputForm(varIndexPair.Key, false);
                        if (!NormalizedNameToIndexDict.ContainsKey(normalizedName))
                            NormalizedNameToIndexDict.Add(normalizedName, varIndexPair.Value);
                    }
                    // Entity types with no variables get no entry, so readers must use TryGetValue
                    // or ContainsKey rather than the indexer.
                    if (NormalizedNameToIndexDict.Any())
                        VariableIndexesByEntityType.Add(normalizedEntity, NormalizedNameToIndexDict);

                    // Attribute names follow the same rule: the first index seen for a normalized
                    // name wins.
                    Dictionary<String, int> AttributeNormalizedToIndexDict = new Dictionary<string, int>();
                    foreach (KeyValuePair<string, int> attIndexPair in entityTypeInfo.AttributeIndex) {
                        string normalizedName = VarNameNormalizer.FromUserInputForm(attIndexPair.Key, false);
                        if (!AttributeNormalizedToIndexDict.ContainsKey(normalizedName))
                            AttributeNormalizedToIndexDict.Add(normalizedName, attIndexPair.Value);
                    }
                    if (AttributeNormalizedToIndexDict.Any())
                        AttributeIndexesByEntityType.Add(normalizedEntity, AttributeNormalizedToIndexDict);

                    // A null or empty key list leaves the entity type out of
                    // KeyAttributesByEntityType.
                    if (entityTypeInfo.KeyAttributeNames != null && entityTypeInfo.KeyAttributeNames.Any()) {
                        List<String> keyAttributeNamesNormalized = new List<string>();
                        foreach (string keyAtt in entityTypeInfo.KeyAttributeNames) {
                            string normalizedKeyAtt = VarNameNormalizer.FromUserInputForm(keyAtt, false);
                            keyAttributeNamesNormalized.Add(normalizedKeyAtt);
                        }
                        KeyAttributesByEntityType.Add(normalizedEntity, keyAttributeNamesNormalized);
                    }
                    // The source dictionary object itself is stored, so changes made to it later
                    // show through this map.
                    if (entityTypeInfo.TableLookupIndexDictionary != null && entityTypeInfo.TableLookupIndexDictionary.Any())
                        TableFunctionsByEntityType.Add(normalizedEntity, entityTypeInfo.TableLookupIndexDictionary);
                    // Singular types are recorded even when they have no variables, attributes or
                    // key attributes.
                    if(entityTypeInfo.IsSingular)
                        SingularEntityHashSet.Add(normalizedEntity);
                }
            }
        }
    }
        
    /// <summary>
    /// Interns strings as integer indices. Index 0 is the empty string, and each new text gets the
    /// next free index. Lookups ignore case by way of a lowercase key, but UserVisibleText keeps
    /// the first spelling seen.
    /// </summary>
    [Serializable]
    public class StringManager{
        /// <summary>
        /// Index to lowercase form; entries are added only while the lock is held.
        /// </summary>
        private Dictionary<int, string> normalizedNamesDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Next index to hand out; it starts at 1 because 0 belongs to the empty string.
        /// </summary>
        private int nextIndexValue;
        // Concurrent, so the lookup outside the lock in GetStringIndex is safe while another
        // thread adds a name.
        private IDictionary<string, int> NamesToIndexDictionary = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Indexed by string index. GetStringIndex swaps in a larger array when it grows, so a
        /// reference taken before a growth does not see strings added afterwards.
        /// </summary>
        public string[] UserVisibleText = new string[1000];
        /// <summary>
        /// Current length of UserVisibleText, doubled together with it.
        /// </summary>
        public int arraySize;
        private readonly object lockString = new object();
        

        /// <summary>
        /// Seeds index 0 with the empty string, so GetStringIndex("") returns 0 on the lock-free
        /// path.
        /// </summary>
        public StringManager() {
            UserVisibleText[0] = "";
            if (!NamesToIndexDictionary.TryGetValue("", out var val2))
                NamesToIndexDictionary.Add("", 0);
            nextIndexValue = 1;
            arraySize = 1000;
        }

        /// <summary>
        /// Returns the index for value and adds value if it is new. On a fresh manager, "Foo" gets
        /// 1, with both "Foo" and "foo" keyed to 1. A later "FOO" misses, finds "foo", is added as
        /// a third key for 1 and returns 1, while UserVisibleText[1] stays "Foo".
        /// </summary>
        public int GetStringIndex(string value) {
            
            if(NamesToIndexDictionary.TryGetValue(value, out int val))
                return val;
            lock (lockString) {
                // Checked again under the lock because another thread may have added value between
                // the first lookup and entering the lock.
                if (NamesToIndexDictionary.TryGetValue(value, out int val2))
                    return val2;
                //to be case insensitive we should refer to the first instance of this string
                string lowercase = value.ToLower();
                if (NamesToIndexDictionary.TryGetValue(lowercase, out int val3)) {
                    NamesToIndexDictionary.Add(value, val3);
                    return val3;
                }
                normalizedNamesDictionary.Add(nextIndexValue, lowercase);
                try {
                    // Grows when the new index reaches the end. With arraySize 1000, the string
                    // given index 1000 doubles the array to 2000 after copying indices 0 to 999.
                    if (nextIndexValue >= arraySize) {
                        var tempStringArray = UserVisibleText;
                        var resizedArray = new string[this.arraySize * 2];
                        tempStringArray.CopyTo(resizedArray, 0);
                        this.arraySize *= 2;
                        this.UserVisibleText = resizedArray;
                    }
                } catch (Exception) {
                }
                UserVisibleText[nextIndexValue] = value;
                // Keying both the original spelling and its lowercase form lets any later case
                // variant reach this index through the lowercase entry.
                NamesToIndexDictionary.Add(value, nextIndexValue);
                if (value != lowercase)
                    NamesToIndexDictionary.Add(lowercase, nextIndexValue);
                val2 = nextIndexValue;
                nextIndexValue++;
                return val2;
            }
            
        }


        /// <summary>
        /// Returns the stored spelling for an index handed out by GetStringIndex. Index 0 (the
        /// empty string), negative indices and indices not yet issued all give null.
        /// </summary>
        public string GetUserName(int index) {
            if (index > 0 && index < nextIndexValue) {
                return UserVisibleText[index];
            }
            return null;
        }

    }

    /// <summary>
    /// Builds the grid of active time slices and the subset of them that are saved, from relative
    /// times in a unit or from calendar dates. Relative times are mapped to dates counted from
    /// DateTime.MinValue, so both modes can be walked by date.
    /// </summary>
    public class TimeControl
    {
        /// <summary>
        /// Days given to one year when a year step becomes a TimeSpan, and when a fractional year
        /// becomes days.
        /// </summary>
        private const int CanonicalYearInDays = 366; //matches what VE uses
        /// <summary>
        /// Days given to one month when a month step becomes a TimeSpan.
        /// </summary>
        private const int CanonicalMonthInDays = 31; 

        public DateTime CalendarStartTime => _calendarStartTime;
        public DateTime CalendarEndTime => _calendarEndTime;
        private readonly DateTime _calendarStartTime;
        /// <summary>
        /// Not readonly: PrepareNumberOfTimeSlices moves it forward by one step, month or year
        /// after counting, except in its plain-division branch. After construction it then lies
        /// past the configured end.
        /// </summary>
        private DateTime _calendarEndTime;

        public TimeSpan CalendarTimeStep => _calendarTimeStep;
        private TimeSpan _calendarTimeStep;

        /// <summary>
        /// Monthly or Annual only for a month or year unit. It selects the counting branches when
        /// the step is one unit, and it turns on the day pull-back in TickCounter.
        /// </summary>
        public CustomPeriod CustomPeriod { get; }

        public double RelativeTimeStep { get; }

        public double RelativeStartTime { get; set; }
        /// <summary>
        /// In calendar mode this ends up equal to NumberOfTimeSlices.
        /// </summary>
        public double RelativeEndTime { get; set; }
        /// <summary>
        /// The per-slice arrays hold one more entry than this count, for indices 0 through
        /// NumberOfTimeSlices.
        /// </summary>
        public int NumberOfTimeSlices { get; set; }
        public bool IsRelativeTime { get; set; }
        public string UnitOfTime { get; set; }

        public DateTime[] TimeSliceDates { get; set; }
        public double[] TimeStamps { get; set; }

        public TimeSpan IntrinsicDeltaT => _intrinsicDeltaT;
        public TimeSpan TimeSlice => CalendarTimeStep;

        private TimeSpan _intrinsicDeltaT;
        private TimeSpan _saveIntrinsicDeltaT;

        public int NumberOfSaveTimeSlices { get; set; }

        public DateTime CalendarSaveStartTime => _calendarSaveStartTime;
        public DateTime CalendarSaveEndTime => _calendarSaveEndTime;
        public TimeSpan CalendarSaveTimeStep => _calendarSaveTimeStep;
        public DateTime[] SaveTimeSliceDates { get; set; }

        public double RelativeSaveStartTime { get; set; }
        public double RelativeSaveEndTime { get; set; }
        public double RelativeSaveTimeStep { get; }

        private readonly DateTime _calendarSaveStartTime;
        private DateTime _calendarSaveEndTime;
        private TimeSpan _calendarSaveTimeStep;
        public double[] SaveTimeStamps { get; set; }
        /// <summary>
        /// One entry per active slice index: 1 where that slice is saved and 0 elsewhere.
        /// </summary>
        public int[] HasSaveTimes { get; set; }
        public bool SavePeriod { get; set; }
        /// <summary>
        /// For each save slot, the active slice index where it is saved, in increasing order.
        /// </summary>
        public int[] SaveTimes { get; set; }
        /// <summary>
        /// Builds the grid from a run config. Save step and save window come from the save list
        /// when there is one and from the run's own values otherwise. Both steps are raised to at
        /// least 1e-7, so the slice counts, which divide by the step, stay finite.
        /// </summary>
        public TimeControl(IModelRunConfig mrc)
        {
            IsRelativeTime = !mrc.UsingCalendarTime;
            UnitOfTime = mrc.UnitOfTime;
            CustomPeriod = GetCustomPeriod(mrc.UnitOfTime);
            RelativeTimeStep = Math.Max(mrc.Timestep, 0.0000001); //Map the real timestep to the TimeControl timestep so needed Vensim stuff
            GetCalendarAndIntrinsicTimeStep(mrc.UnitOfTime, RelativeTimeStep, out _calendarTimeStep, out _intrinsicDeltaT );
            var saveTimeStep = mrc.SaveList?.TimeCfg.TimeStep ?? mrc.Timestep;
            RelativeSaveTimeStep = Math.Max(saveTimeStep, 0.0000001); 
            SavePeriod = mrc.SaveList?.TimeCfgEnabled ?? false ;
            GetCalendarAndIntrinsicTimeStep(mrc.UnitOfTime, RelativeSaveTimeStep, out _calendarSaveTimeStep, out _saveIntrinsicDeltaT);
            // Relative mode derives calendar dates from the relative window so the date-based
            // counting can run, and maps the save window the same way.
            if (IsRelativeTime) {
                RelativeStartTime = mrc.InitialTime;
                RelativeEndTime = mrc.FinalTime;
                GetCalendarDatesFromRelatives(mrc.InitialTime, mrc.FinalTime, mrc.UnitOfTime, out _calendarStartTime,
                    out _calendarEndTime);
                RelativeSaveStartTime = mrc.SaveList?.TimeCfg.InitialTime ?? mrc.InitialTime;
                RelativeSaveEndTime = mrc.SaveList?.TimeCfg.FinalTime ?? mrc.FinalTime;
                GetCalendarDatesFromRelatives(RelativeSaveStartTime, RelativeSaveEndTime, mrc.UnitOfTime, out _calendarSaveStartTime,
                    out _calendarSaveEndTime);
            }
            else {
                // Calendar mode takes the dates as given. RelativeSaveStartTime stays 0, and
                // PrepareNumberOfTimeSlices replaces RelativeEndTime with the slice count.
                _calendarStartTime = mrc.InitialCalendarTime;
                _calendarEndTime = mrc.FinalCalendarTime;
                RelativeStartTime = 0;
                RelativeEndTime = 120;
                _calendarSaveStartTime = mrc.SaveList?.TimeCfg.InitialCalendarTime ?? mrc.InitialCalendarTime;
                _calendarSaveEndTime = mrc.SaveList?.TimeCfg.FinalCalendarTime ?? mrc.FinalCalendarTime;
            }

            // Order matters: GenerateSavePeriods sizes its arrays from both counts, and the active
            // count also moves the calendar end forward.
            PrepareNumberOfTimeSlices();
            PrepareNumberOfSaveTimeSlices();
            GenerateSavePeriods();
        }


        /// <summary>
        /// Relative-mode grid with saves on the same window and step. Here the step is not clamped
        /// and SavePeriod stays false.
        /// </summary>
        public TimeControl(string unitOfTime, double relativeStartTime, double relativeEndTime, double relativeTimeStep) {
            IsRelativeTime = true;
            UnitOfTime = unitOfTime;
            CustomPeriod = GetCustomPeriod(unitOfTime);
            RelativeTimeStep = relativeTimeStep;
            RelativeStartTime = relativeStartTime;
            RelativeEndTime = relativeEndTime;
            GetCalendarAndIntrinsicTimeStep(UnitOfTime, RelativeTimeStep, out _calendarTimeStep, out _intrinsicDeltaT);
            RelativeSaveTimeStep = relativeTimeStep;
            GetCalendarAndIntrinsicTimeStep(UnitOfTime, RelativeSaveTimeStep, out _calendarSaveTimeStep,
                out _saveIntrinsicDeltaT);
            GetCalendarDatesFromRelatives(relativeStartTime, relativeEndTime, UnitOfTime, out _calendarStartTime,
                out _calendarEndTime);
            RelativeSaveStartTime = relativeStartTime;
            RelativeSaveEndTime = relativeEndTime;
            GetCalendarDatesFromRelatives(relativeStartTime, relativeEndTime, UnitOfTime, out _calendarSaveStartTime,
                out _calendarSaveEndTime);
            PrepareNumberOfTimeSlices();
            PrepareNumberOfSaveTimeSlices();
            GenerateSavePeriods();
        }

        /// <summary>
        /// Calendar-mode grid with saves on the same dates. As in the run-config form,
        /// RelativeEndTime becomes the slice count.
        /// </summary>
        public TimeControl(string unitOfTime, DateTime calendarStartTime, DateTime calendarEndTime, double timestep) {
            IsRelativeTime = false;
            UnitOfTime = unitOfTime;
            CustomPeriod = GetCustomPeriod(unitOfTime);
            _calendarStartTime = calendarStartTime;
            _calendarEndTime = calendarEndTime;
            _calendarSaveStartTime = calendarStartTime;
            _calendarSaveEndTime = calendarEndTime;
            RelativeStartTime = 0;
            RelativeEndTime = 120;
            RelativeTimeStep = timestep;
            // Saves use the run's step, as in the relative form; the save metronome and the save
            // slice count read it.
            RelativeSaveTimeStep = timestep;
            GetCalendarAndIntrinsicTimeStep(UnitOfTime, timestep, out _calendarTimeStep, out _intrinsicDeltaT);
            GetCalendarAndIntrinsicTimeStep(UnitOfTime, timestep, out _calendarSaveTimeStep, out _saveIntrinsicDeltaT);
            PrepareNumberOfTimeSlices();
            PrepareNumberOfSaveTimeSlices();
            GenerateSavePeriods();
        }

        /// <summary>
        /// Walks each active slice from 0 to NumberOfTimeSlices, stamping it with a relative time
        /// and a date, while a second clock steps through the save times. For relative days 0 to 10
        /// with step 1 and save step 2, there are 11 slices, giving 12 entries, and 6 save slots,
        /// and SaveTimes ends as 0, 2, 4, 6, 8, 10.
        /// </summary>
        public void GenerateSavePeriods() {
            int[] hasSaveTimes = new int[NumberOfTimeSlices+1];
            SaveTimes = new int[NumberOfSaveTimeSlices];
            DateTime[] savedDates = new DateTime[NumberOfSaveTimeSlices];
            double[] savedTimeStamps = new double[NumberOfSaveTimeSlices];
            double savedRelativeTime = RelativeSaveStartTime;
            VMetronomeFast savedMetronome = VMetronomeFast.GetSavePerMetronomeFromTimeControl(this);
            DateTime savedCalTime = CalendarSaveStartTime;
            int savedIndex = 0;
            DateTime[] timeSliceDates = new DateTime[NumberOfTimeSlices+1];
            double[] timeStamps = new double[NumberOfTimeSlices+1];
            double activeRelativeTime = RelativeStartTime;
            VMetronomeFast activeMetronome = VMetronomeFast.GetMetronomeFromTimeControl(this);
            DateTime activeCalTime = CalendarStartTime;
            int activeIndex = 0; //used for both time slices and runtime.date[startat0] and runtime.timestamp[startat0] and t[index of startstep is 0]

            //if savePeriod, then Vensim only saves savePeriod, g
            // so Vensim code only saves starTimeSave(usually same as startTime),and saveEndTimeFakePeriod and saveEndTime
            //Vensim updates variables from start to end based on timestep (starttimestep is 0)
            //if your unitOfTime is month and given date 1/1/2017 - vensim starttimstep -1/31/2017, second timestep 2/31/2017 (based on the timestep being constant 1/12 (month in unit of year))
            //if your unit is days and given date 1/1/2017 - and user says timestep is 3 - timsteps are on either side of month changes and year changes.
            //so save period
            //given date 1/1 to 1/1 - timestep 1 - start index is 0 and end index is one - -the search explicitly checks whether not finalindex == lastindex
            //so save period
            //given date 1/1 to 1/1 - timestep 2- start index is 0 and end index is one - -the search explicitly checks whether not finalindex == lastindex
            //because this is what is being extracted t[0] ts[0] time[0] and t[1] ts[1] time[1]
            //so end index must be 2 again that is what UpdateVenStampForTiming is doing. 
            //so vensim always saves for UpdateVenStampForTiming endtimestep past given date (yuck - that is actually what the PrepareBBTimes is doing in 17be and before and it's what VoUnits is doing)
            int needsSaveTimesSavePeriodOffset = SavePeriod ? 1: 0; //if save period PrepareBBTimes uses nextindex = 1 and thus we need to advance the metronomes an extra step
            for (; activeIndex <= NumberOfTimeSlices; activeIndex++) {
                timeStamps[activeIndex] = activeRelativeTime;
                timeSliceDates[activeIndex] = activeCalTime;
              
                if (savedIndex < NumberOfSaveTimeSlices - needsSaveTimesSavePeriodOffset) { // minus one because savePeriod saves E[0] only in VensimAndCsim
                    // Relative times are running sums of different steps, so they are compared
                    // within the metronome's tolerance rather than exactly.
                    if ((IsRelativeTime && savedMetronome.ApproximatelyEqual(savedRelativeTime, activeRelativeTime)) || (!IsRelativeTime && savedCalTime == activeCalTime)) {
                        savedTimeStamps[savedIndex] = savedRelativeTime;
                        savedDates[savedIndex] = savedCalTime;
                        SaveTimes[savedIndex++] = activeIndex;
                        hasSaveTimes[activeIndex] = 1;
                    }

                    // The save clock moves only once it has reached or passed the active time. A
                    // save time that falls between two slices, such as 1.5 with slices at 1 and 2,
                    // is therefore skipped rather than matched late.
                    if ((IsRelativeTime && (savedRelativeTime < activeRelativeTime || savedMetronome.ApproximatelyEqual(savedRelativeTime, activeRelativeTime))) || (!IsRelativeTime && savedCalTime <= activeCalTime)) {
                        savedCalTime = savedMetronome.GetTimeOfNextTick(savedCalTime);
                        savedRelativeTime += RelativeSaveTimeStep;
                    }
                }
                else if (SavePeriod && savedIndex == NumberOfSaveTimeSlices - needsSaveTimesSavePeriodOffset) {
                    if ((IsRelativeTime && savedMetronome.ApproximatelyEqual(RelativeSaveEndTime, activeRelativeTime)) || (!IsRelativeTime && CalendarSaveEndTime == activeCalTime)) {
                        savedTimeStamps[savedIndex] = RelativeSaveEndTime; //makes save happen at same time as final index only for vensimAndCsim
                        savedDates[savedIndex] = CalendarSaveEndTime;
                        SaveTimes[savedIndex++] = activeIndex;
                        hasSaveTimes[activeIndex] = 1;
                    }
                }
                // Dates come from metronome ticks while relative times are summed, so the two
                // advance independently for each slice.
                activeCalTime = activeMetronome.GetTimeOfNextTick(activeCalTime);
                activeRelativeTime += RelativeTimeStep;
            }

            // The properties keep their earlier arrays until the walk finishes, and then all five
            // are replaced together.
            TimeSliceDates = timeSliceDates;
            TimeStamps = timeStamps;
            SaveTimeSliceDates = savedDates;
            SaveTimeStamps = savedTimeStamps;
            HasSaveTimes = hasSaveTimes;
        }

        
        
        /// <summary>
        /// private void function to implement repetitive bits of time control code for all versions of the Timecontrol constructor
        /// </summary>
        private void PrepareNumberOfTimeSlices() {
            
            // A step more than 0.0001 away from one unit is counted tick by tick, and the calendar
            // end then moves forward one step.
            if (RelativeTimeStep < 0.9999 || RelativeTimeStep > 1.0001) {
                NumberOfTimeSlices = TickCounter(CalendarStartTime, CalendarEndTime, CalendarTimeStep, RelativeTimeStep);
                _calendarEndTime = _calendarEndTime.AddTicks(CalendarTimeStep.Ticks);
            }
            else {
                // For a step of one unit, months or years are counted inclusively: January to
                // December 2017 gives 0*12 + 12 - 1 + 1 = 12, and the end moves forward one month
                // or year.
                switch (CustomPeriod) {
                case CustomPeriod.Monthly:
                    NumberOfTimeSlices =
                        (CalendarEndTime.Year - CalendarStartTime.Year) * 12 + CalendarEndTime.Month -
                        CalendarStartTime.Month + 1;
                    _calendarEndTime = CalendarEndTime.AddMonths(1);
                    break;
                case CustomPeriod.Annual:
                    NumberOfTimeSlices = CalendarEndTime.Year - CalendarStartTime.Year + 1;
                    _calendarEndTime = CalendarEndTime.AddYears(1);
                    break;
                default:
                    // Other units divide the span by the step, add one for the start slice and
                    // round any fraction above 1e-8 up. A 10.5-day span with a 1-day step gives
                    // 11.5, then 12.5, and truncates to 12; a 10-day span gives 11.
                    double timeSpans = ((double)CalendarEndTime.Ticks - (double)CalendarStartTime.Ticks) /
                                       CalendarTimeStep.Ticks;
                    timeSpans = timeSpans + 1;
                    const double tolerance = 0.00000001;
                    if (Math.Abs(timeSpans % 1) > tolerance)
                        timeSpans++;
                    NumberOfTimeSlices = (int)timeSpans;
                    break;
                }

            }
            
            // In calendar mode the relative end is expressed as the slice count.
            if (!IsRelativeTime) {
                RelativeEndTime = NumberOfTimeSlices;
            }
        }


        /// <summary>
        /// Counts save slots the same way as active slices, except that relative mode uses the
        /// relative save window directly. A window of 0 to 10 with step 2 gives 10/2 + 1 = 6 slots;
        /// with step 3 it gives 4.33, which rounds up to 5.
        /// </summary>
        private void PrepareNumberOfSaveTimeSlices() {
            if (IsRelativeTime) {
                //Vensim does this in logic that is created with T= ... statements that are created by the translator
                var NumberOfRelativeSaveTimeSlices = ((RelativeSaveEndTime - RelativeSaveStartTime)/RelativeSaveTimeStep) + 1; //doesn't guarantee final save point is matching time in vensim, but is an accurate number of saves
                const double tolerance = 0.00000001;
                if (Math.Abs(NumberOfRelativeSaveTimeSlices % 1) > tolerance)
                    NumberOfRelativeSaveTimeSlices++;
                NumberOfSaveTimeSlices = (int)NumberOfRelativeSaveTimeSlices ;
                return;
            }
            // Calendar mode uses the same branches as PrepareNumberOfTimeSlices, applied to the
            // save window and save step.
            if (RelativeSaveTimeStep < 0.9999 || RelativeSaveTimeStep > 1.0001) {
                NumberOfSaveTimeSlices = TickCounter(CalendarSaveStartTime, CalendarSaveEndTime, CalendarSaveTimeStep, RelativeSaveTimeStep);
            }
            else {
                switch (CustomPeriod) {
                case CustomPeriod.Monthly:
                    NumberOfSaveTimeSlices =
                        (CalendarSaveEndTime.Year - CalendarSaveStartTime.Year) * 12 + CalendarSaveEndTime.Month -
                        CalendarSaveStartTime.Month + 1;
                    _calendarSaveEndTime = CalendarSaveEndTime.AddMonths(1);
                    break;
                case CustomPeriod.Annual:
                    NumberOfSaveTimeSlices = CalendarSaveEndTime.Year - CalendarSaveStartTime.Year + 1;
                    _calendarSaveEndTime = CalendarSaveEndTime.AddYears(1);
                    break;
                default:
                    double RCsaveTimeSpans = ((double)CalendarSaveEndTime.Ticks - (double)CalendarSaveStartTime.Ticks) / (double)CalendarSaveTimeStep.Ticks;
                    RCsaveTimeSpans = RCsaveTimeSpans + 1;
                    const double tolerance = 0.00000001;
                    if (Math.Abs(RCsaveTimeSpans % 1) > tolerance)
                        RCsaveTimeSpans++;
                    NumberOfSaveTimeSlices = (int)RCsaveTimeSpans;
                    break;
                }
            }

            // Reached only in calendar mode, where the relative save end becomes the save slot
            // count.
            RelativeSaveEndTime = NumberOfSaveTimeSlices;
        }

        /// <summary>
        /// Maps relative start and end times to dates counted from DateTime.MinValue. The unit
        /// match ignores case, and any unit other than hour, week, month or year is read as days.
        /// Negative times in the hour, week and day branches would fall before DateTime.MinValue
        /// and throw ArgumentOutOfRangeException.
        /// </summary>
        public static void GetCalendarDatesFromRelatives(double initialTime, double finalTime, string unitOfTime,
            out DateTime calendarStartTime, out DateTime calendarEndTime)
        {
            if (String.Equals(unitOfTime, "hour", StringComparison.InvariantCultureIgnoreCase)) {
                calendarStartTime = DateTime.MinValue + TimeSpan.FromHours(initialTime);
                calendarEndTime = DateTime.MinValue + TimeSpan.FromHours(finalTime);
            }
            else if (String.Equals(unitOfTime, "week", StringComparison.InvariantCultureIgnoreCase)) {
                calendarStartTime = DateTime.MinValue + TimeSpan.FromDays(7* initialTime); 
                calendarEndTime = DateTime.MinValue + TimeSpan.FromDays(7 * finalTime); 
            }
            else if (String.Equals(unitOfTime, "month", StringComparison.InvariantCultureIgnoreCase)) {
                // Months keep only the whole part, so 2.9 becomes 2 months and fractional month
                // times collapse onto the same date.
                calendarStartTime = DateTime.MinValue.AddMonths((int)initialTime);
                calendarEndTime = DateTime.MinValue.AddMonths((int)finalTime);
            }
            else if (String.Equals(unitOfTime, "year", StringComparison.InvariantCultureIgnoreCase)) {
                // Years use AddYears for the whole part and add the fraction as days of a 366-day
                // year, so 1.5 gives one year plus 183 days. Fractions of 1e-6 or less are
                // dropped.
                var integerPart = (int)initialTime;
                var decimalPart = initialTime - integerPart;
                calendarStartTime = DateTime.MinValue.AddYears(integerPart);
                if (decimalPart > 0.000001) {
                    calendarStartTime = calendarStartTime + TimeSpan.FromDays(CanonicalYearInDays * decimalPart);
                }
                integerPart = (int)finalTime;
                decimalPart = finalTime - integerPart;
                calendarEndTime = DateTime.MinValue.AddYears(integerPart);
                if (decimalPart > 0.000001) {
                    calendarEndTime = calendarEndTime + TimeSpan.FromDays(CanonicalYearInDays * decimalPart);
                }
            }
            else {
                calendarStartTime = DateTime.MinValue + TimeSpan.FromDays(initialTime);
                calendarEndTime = DateTime.MinValue + TimeSpan.FromDays(finalTime);
            }
        }

        /// <summary>
        /// Turns a relative step into a calendar TimeSpan by multiplying it by one unit's length,
        /// and returns that one-unit length as the intrinsic delta. Months count as 31 days and
        /// years as 366, so a month step of 0.25 becomes 7.75 days. Unknown units are read as days.
        /// </summary>
        public static void GetCalendarAndIntrinsicTimeStep(string unitOfTime, double relativeTimeStep, out TimeSpan calendarTimeStep, out TimeSpan intrinsicDeltaT)
        {
            if (String.Equals(unitOfTime, "hour", StringComparison.InvariantCultureIgnoreCase))
            {
                calendarTimeStep = TimeSpan.FromHours(relativeTimeStep);
                intrinsicDeltaT = TimeSpan.FromHours(1);
            }
            else if (String.Equals(unitOfTime, "week", StringComparison.InvariantCultureIgnoreCase))
            {
                calendarTimeStep = TimeSpan.FromDays(7 * relativeTimeStep);
                intrinsicDeltaT = TimeSpan.FromDays(7);
            }
            else if (String.Equals(unitOfTime, "month", StringComparison.InvariantCultureIgnoreCase))
            {
                calendarTimeStep = TimeSpan.FromDays(CanonicalMonthInDays * relativeTimeStep);
                intrinsicDeltaT = TimeSpan.FromDays(CanonicalMonthInDays);
            }
            else if (String.Equals(unitOfTime, "year", StringComparison.InvariantCultureIgnoreCase))
            {
                calendarTimeStep = TimeSpan.FromDays(CanonicalYearInDays * relativeTimeStep);
                intrinsicDeltaT = TimeSpan.FromDays(CanonicalYearInDays);
            }
            else //days
            {
                calendarTimeStep = TimeSpan.FromDays(relativeTimeStep);
                intrinsicDeltaT = TimeSpan.FromDays(1);
            }
        }

        /// <summary>
        /// Calls Equals on unitOfTime itself, so a null unit throws NullReferenceException; every
        /// constructor calls this, so each needs a non-null unit.
        /// </summary>
        private CustomPeriod GetCustomPeriod(string unitOfTime) {
            if (unitOfTime.Equals("month", StringComparison.OrdinalIgnoreCase))
                return SynoLio.CustomPeriod.Monthly;
            if (unitOfTime.Equals("year", StringComparison.OrdinalIgnoreCase))
                return SynoLio.CustomPeriod.Annual;
            return CustomPeriod.None;
        }

        /// <summary>
        /// Counts the steps from the start date to the end date, with both ends included. When a
        /// month or year unit is used, the day of the month is pulled back to the start day after
        /// each block of 1/relativeTimeStep steps, so the fixed 31-day or 366-day step does not
        /// drift. relativeTimeStep is the step that interval was made from.
        /// </summary>
        public int TickCounter(DateTime stDateTime, DateTime enDateTime, TimeSpan interval, double relativeTimeStep)
        {
            // Steps per whole unit: a step of 0.25 gives 4, so the day is pulled back every fourth
            // step. A step above 1 gives 0, which step never equals, so no pull-back happens.
            int StepsInDuration = (int)(1 / relativeTimeStep);
            int step = 0;
            int tickCounter = 0;
            var dateInLoop = stDateTime;
            // From 1 January to 20 January with a 7.75-day step, the dates at 0, 7.75 and 15.5
            // days are counted. The next one, at 23.25 days, ends the loop, so the result is 3.
            while (dateInLoop <= enDateTime)
            {
                tickCounter++;
                step++;
                dateInLoop += interval;
                if (step == StepsInDuration)
                {
                    step = 0;
                    if (CustomPeriod != CustomPeriod.None)
                    {
                        // Pulled back as in VMetronomeFast, so the count follows the dates it
                        // walks: the start day is capped at the month's length, and a start on
                        // the 31st is not carried into the next month.
                        dateInLoop = VMetronomeFast.NearestDayOfMonth(dateInLoop, stDateTime.Day);
                    }
                }
            }
            return tickCounter;
        }
    }
}
