/*
 * Turns per-entity time series data into model entities and a time-keyed lookup of attribute
 * values that is replayed as the model advances. The two Instantiate methods walk every data
 * entity in every time series set and create a model entity for it. For each of that entity's
 * attributes, they keep only the data points inside the model's time window, sort them by time and
 * record one (entity, attribute index, value index) entry for every time slice. Relative-time
 * models key these entries by a double time, and calendar-time models key them by a slice date.
 * The SetAttributes methods then apply the entries for the model's current time, so the matching
 * Instantiate method must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Entity;

namespace SynoLio.Model
{
    /// <summary>
    /// Responsible for creating data entities from the DataEntity time series data
    /// </summary>
    public class DataEntityInstantiator
    {
        /// <summary>
        /// Set by casting the constructor's model. An IRuntimeModel that is not a RuntimeModel
        /// leaves this null, and every later method that reaches the model then throws
        /// NullReferenceException.
        /// </summary>
        public RuntimeModel MyRuntimeModel { get; set; }
        public IEnumerable<IModelTimeSeriesData> TimeSeriesData { get; set; }

        /// <summary>
        /// Each time key maps to a list of object arrays laid out as {entity, attribute index,
        /// value index}. The SetAttributes methods unpack them by position with casts, so this
        /// layout must match the one written in AddObjectRelativeTime and AddObjectCalendarTime.
        /// Entries accumulate: running an Instantiate method again appends more entries rather than
        /// replacing them.
        /// </summary>
        Dictionary<double, List<object[]>> mapRelativeTimeAttributes = new Dictionary<double, List<object[]>>();
        Dictionary<DateTime, List<object[]>> mapCalendarTimeAttributes = new Dictionary<DateTime, List<object[]>>();

        public DataEntityInstantiator(IRuntimeModel model, IEnumerable<IModelTimeSeriesData> timeSeriesData)
        {
            MyRuntimeModel = model as RuntimeModel;
            TimeSeriesData = timeSeriesData;
        }

        public double InstantiateDataEntities_RelativeTime()
        {
            // Starts at double.MaxValue so any earlier attribute start replaces it. With no time
            // series data, or no attribute points inside the window, double.MaxValue is returned.
            var startTime = double.MaxValue;
            if (TimeSeriesData != null && TimeSeriesData.Any())
            {
                foreach (var timeData in TimeSeriesData)
                {
                    foreach (var type in timeData.MapDataEntitiesByEntityTypeName)
                    {
                        foreach (var pair in type.Value.DataEntities) // IDataEntity
                        {
                            var entity = InstantiateDataEntity(pair.Value);
                            // Records this entity's per-slice entries and returns the earliest
                            // in-window data time among its attributes, which is folded into the
                            // overall minimum.
                            var entityStartTime = PrepareDataEntityAttributes_RelativeTime(entity, pair.Value);
                            if (entityStartTime < startTime)
                            {
                                startTime = entityStartTime;
                            }

                            // Each entity is initialized only after all of its attribute entries
                            // have been recorded.
                            entity.Initialize();
                        }
                    }
                }
            }
            return startTime;
        }

        public DateTime InstantiateDataEntities_CalendarTime()
        {
            // Same walk as the relative-time version, with DateTime.MaxValue as the result when no
            // data lies inside the window; entities are created and their entries recorded, but
            // Initialize is not called on this path.
            var startTime = DateTime.MaxValue;
            if (TimeSeriesData != null && TimeSeriesData.Any())
            {
                foreach (var timeData in TimeSeriesData)
                {
                    foreach (var type in timeData.MapDataEntitiesByEntityTypeName)
                    {
                        foreach (var pair in type.Value.DataEntities) // IDataEntity
                        {
                            var entity = InstantiateDataEntity(pair.Value);
                            var entityStartTime = PrepareDataEntityAttributes_CalendarTime(entity, pair.Value);
                            if (entityStartTime < startTime)
                            {
                                startTime = entityStartTime;
                            }
                        }
                    }
                }
            }
            return startTime;
        }

        VE_EntityTypeBase InstantiateDataEntity(IDataEntity dataEntity)
        {
            // Creates the runtime entity from the data entity's type index, its UID and the name
            // in its key.
            return MyRuntimeModel.CreateEntity(dataEntity.EntityTypeIndex, dataEntity.EntityUID, dataEntity.EntityKey.Name);
        }

        public double SetAttributesToDataEntities_RelativeTime(int currentTimeSlice)
        {
            // The lookup needs an exact double match between the model's current time stamp and a
            // key built in PrepareAttributesRelativeTime. A time with no key applies nothing, and
            // the method returns 0 in every case.
            if (this.mapRelativeTimeAttributes.ContainsKey(MyRuntimeModel.RTModel_CurrentTimeStamp))
            {
                foreach (var attribute in this.mapRelativeTimeAttributes[MyRuntimeModel.RTModel_CurrentTimeStamp])
                {
                    VE_EntityTypeBase entity = (VE_EntityTypeBase)attribute[0];
                    int attributeId = (int)attribute[1];
                    int valueId = (int)attribute[2];

                    entity.SetAttribute(attributeId, valueId);
                }
            }
            return 0;
        }

        public DateTime SetAttributesToDataEntities_CalendarTime(int currentTimeSlice)
        {
            // The key is the date of the model's current slice, so it matches only dates stored by
            // PrepareAttributesCalendarTime. The method returns DateTime.MinValue in every case.
            if (this.mapCalendarTimeAttributes.ContainsKey(MyRuntimeModel.TimeSliceDates[MyRuntimeModel.RTModel_CurrentTimeSlice]))
            {
                foreach (var attribute in this.mapCalendarTimeAttributes[MyRuntimeModel.TimeSliceDates[MyRuntimeModel.RTModel_CurrentTimeSlice]])
                {
                    VE_EntityTypeBase entity = (VE_EntityTypeBase)attribute[0];
                    int attributeId = (int)attribute[1];
                    int valueId = (int)attribute[2];

                    entity.SetAttribute(attributeId, valueId);
                }
            }
            return DateTime.MinValue;
        }

        /// <returns>Returns minimum time</returns>
        DateTime PrepareDataEntityAttributes_CalendarTime(VE_EntityTypeBase entity, IDataEntity dataEntity)
        {
            // Holds the earliest first-data time across all of the entity's attributes, and stays
            // at DateTime.MaxValue if no attribute has data inside the model window.
            DateTime startTime = DateTime.MaxValue;
            foreach (var attributeData in dataEntity.AttributeValues)
            {
                // Each attribute tuple holds the attribute index, its times as OLE Automation date
                // doubles, and value indexes parallel to those times.
                var attIndex = attributeData.Item1;
                var attTimes = attributeData.Item2; // Dates
                var attStringIndex = attributeData.Item3;

                // A fresh list for each attribute, which the callee fills with the value indexes
                // of the in-window points, in the same order as their times.
                var selectedValues = new List<int>();

                var entityMinTime = this.PrepareAttributesCalendarTime(entity, attTimes,
                                                                       selectedValues,
                                                                       attStringIndex, attIndex);

                if (entityMinTime < startTime)
                {
                    startTime = entityMinTime;
                }
            }
            return startTime;
        }

        /// <returns>Returns minimum time</returns>
        double PrepareDataEntityAttributes_RelativeTime(VE_EntityTypeBase entity, IDataEntity dataEntity)
        {
            // Same minimum fold as the calendar version, using double times; the result stays
            // double.MaxValue when no attribute has in-window data.
            double startTime = double.MaxValue;
            foreach (var attributeData in dataEntity.AttributeValues)
            {
                var attIndex = attributeData.Item1;
                var attTimes = attributeData.Item2;
                var attStringIndex = attributeData.Item3;

                var selectedValues = new List<int>();

                var entityMinTime = this.PrepareAttributesRelativeTime(entity, attTimes,
                                                                       selectedValues,
                                                                       attStringIndex, attIndex);

                if (entityMinTime < startTime)
                {
                    startTime = entityMinTime;
                }
            }
            return startTime;
        }

        /// <summary>
        /// Returns a date time of minimum time for entity attribute
        /// </summary>
        DateTime PrepareAttributesCalendarTime(
            VE_EntityTypeBase entity,
            double[] attributeTimeArray, // Calendar Time
            List<int> selectedValues,
            int[] attributeDataArray,
            int attributeIndex)
        {
            // The window is inclusive at both ends, so points exactly at StartTime or EndTime are
            // kept.
            DateTime startTime = entity.MyRuntimeModel.StartTime;
            DateTime endTime = entity.MyRuntimeModel.EndTime;

            var timesArray = new List<DateTime>();
            var calendarTimes = new List<DateTime>();
            foreach (var time in attributeTimeArray)
            {
                // DateTime.FromOADate converts each double time and throws ArgumentException for
                // values outside its range.
                calendarTimes.Add(DateTime.FromOADate(time));
            }

            // Get all entity attribute values
            for (int tempIndex = 0; tempIndex < attributeTimeArray.Length; tempIndex++)
            {
                if (startTime <= calendarTimes[tempIndex] && calendarTimes[tempIndex] <= endTime)
                {
                    timesArray.Add(calendarTimes[tempIndex]);
                    selectedValues.Add(attributeDataArray[tempIndex]);
                }
            }

            //Sort the values into chronological order
            var sortedTimes = timesArray.ToArray();
            var sortedValues = selectedValues.ToArray();
            // Array.Sort with two arrays sorts the times and moves each value index along with its
            // time. This sort is not stable, so if two points share a time, the value that IndexOf
            // picks below does not follow input order.
            Array.Sort(sortedTimes, sortedValues);

            // Ensure that an entity attribute exists for each time slice
            for (int timeIndex = 0; timeIndex <= MyRuntimeModel.RTModel_NumberOfTimeSlices; timeIndex++)
            {
                var modelTime = this.MyRuntimeModel.TimeSliceDates[timeIndex];
                if (sortedTimes.Contains(modelTime))
                {
                    var dataIndex = sortedValues[Array.IndexOf(sortedTimes, modelTime)];
                    this.AddObjectCalendarTime(entity, attributeIndex, modelTime, dataIndex);
                }
                else
                {
                    // A slice with no matching point still gets an entry, holding the index the
                    // string manager returns for an empty string. This gives every slice date one
                    // entry per attribute.
                    this.AddObjectCalendarTime(entity, attributeIndex, modelTime, entity.MyRuntimeModel.MyRuntimeContext.RuntimeStringManager.GetStringIndex(""));
                }
            }

            // Returns the earliest in-window data time, which need not fall on a slice date.
            if (sortedTimes.Length != 0)
            {
                return sortedTimes[0];
            }
            else
            {
                return DateTime.MaxValue; // this is to allow the sim to progress and potentially pick up these time series data if they're adjusted via external IPSourceComp
            }
        }

        /// <summary>
        /// Returns a double of minimum time for entity attribute
        /// </summary>
        /// <returns>double minimum time </returns>
        double PrepareAttributesRelativeTime(
            VE_EntityTypeBase entity,
            double[] attributeTimeArray,
            List<int> selectedValues,
            int[] attributeDataArray,
            int attributeIndex)
        {
            var startTime = MyRuntimeModel.RelativeStartTime;
            var endTime = MyRuntimeModel.RelativeEndTime;
            var timeStep = MyRuntimeModel.RTModel_RelativeTimeStep;

            var timesArray = new List<double>();
            for (int tempIndex = 0; tempIndex < attributeTimeArray.Length; tempIndex++)
            {
                // Same inclusive window filter as the calendar version, applied directly to the
                // double times.
                if (startTime <= attributeTimeArray[tempIndex] && attributeTimeArray[tempIndex] <= endTime)
                {
                    timesArray.Add(attributeTimeArray[tempIndex]);
                    selectedValues.Add(attributeDataArray[tempIndex]);
                }
            }

            //Sort the values into chronological order
            var sortedTimes = timesArray.ToArray();
            var sortedValues = selectedValues.ToArray();
            Array.Sort(sortedTimes, sortedValues);

            // Ensure that an entity attribute exists for each time slice
            for (var minTime = startTime; minTime <= endTime + timeStep; minTime += timeStep)
            {
                // minTime is a running sum of the step, so a data time on the slice is matched
                // within a millionth of a step rather than exactly.
                var dataPosition = Array.FindIndex(sortedTimes, time => Math.Abs(time - minTime) <= timeStep * 0.000001);
                // With a tolerance of a millionth of a step, a step of 0.5 accepts data times
                // within 0.0000005 of the slice time. FindIndex returns the first such point in
                // sorted order.
                if (dataPosition >= 0)
                {
                    var dataIndex = sortedValues[dataPosition];
                    this.AddObjectRelativeTime(entity, attributeIndex, minTime, dataIndex);
                }
                else
                {
                    // As in the calendar version, a slice without data gets the empty-string
                    // index, taken here from the model's MyStringManager.
                    this.AddObjectRelativeTime(entity, attributeIndex, minTime, entity.MyRuntimeModel.MyStringManager.GetStringIndex(""));
                }
            }

            if (sortedTimes.Length != 0)
            {
                return sortedTimes[0];
            }
            else
            {
                return double.MaxValue;
            }
        }

        /// <summary>
        /// Adds entity attribute value to data dictionary after aligning it to time slice
        /// </summary>
        void AddObjectCalendarTime(VE_EntityTypeBase entity, int attributeIndex, DateTime currentSimDateTime, int valueIndex)
        {
            List<object[]> list;
            // Creates the list the first time a date is seen and appends to it afterwards, so
            // entries for every entity and attribute at the same date share one list in insertion
            // order.
            if (!this.mapCalendarTimeAttributes.ContainsKey(currentSimDateTime))
            {
                list = new List<object[]>();
                this.mapCalendarTimeAttributes.Add(currentSimDateTime, list);
            }
            else
            {
                list = this.mapCalendarTimeAttributes[currentSimDateTime];
            }
            var value = new object[] { entity, attributeIndex, valueIndex };
            list.Add(value);
        }

        /// <summary>
        /// Adds entity attribute value to data dictionary after aligning it to time slice
        /// </summary>
        void AddObjectRelativeTime(VE_EntityTypeBase entity, int attributeIndex, double currentSimTime, int valueIndex)
        {
            List<object[]> list;
            // Keys are compared exactly, so two running sums that differ only in their last bits
            // produce separate lists.
            if (!this.mapRelativeTimeAttributes.ContainsKey(currentSimTime))
            {
                list = new List<object[]>();
                this.mapRelativeTimeAttributes.Add(currentSimTime, list);
            }
            else
            {
                list = this.mapRelativeTimeAttributes[currentSimTime];
            }
            var value = new object[] { entity, attributeIndex, valueIndex};
            list.Add(value);
        }
    }
}
