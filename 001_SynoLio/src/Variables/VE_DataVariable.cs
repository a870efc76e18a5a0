/*
 * Holds one numbered data variable of an entity as an array of values aligned to the model's time
 * slices, and reads it at the model's current slice. The constructors first make sure the owner is
 * configured. They then fill the array through SetFastDataToVariable, which searches the model's
 * time series sets for the owner's data entity and takes its ready-made interpolated values, or
 * falls back to NaN data sized to the slices. SetDataToVariable is a second route: it builds raw
 * data from the time series, aligns it to the model's time control and caches it in the context's
 * data variable master under the variable's qualified name.
 */
using System;
using System.Linq;
using SynoLio.Attributes;
using SynoLio.Entity;
using SynoLio.Model;
using SynoLio.Utils;

namespace SynoLio.Variables
{
    /// <summary>
    /// This class represents an indexed data value for an Entity.  Thus an age value for a model
    /// entity like person could be set to a specific variable index and the variables set and
    /// instantiated on an entity wide basis.  An Entity could then have a variety of numeric
    /// values such as age, bmi, height attached to it and each of these could have a variable
    /// index that could be used to access the values at runtime.  The values are held aligned
    /// to the model time slices and are read for the current time slice of the model.
    /// </summary>
    public class VE_DataVariable
    {
        public int VariableIndex { get; private set; }
        public VE_EntityTypeBase Owner { get; set; }
        public RuntimeModel MyRuntimeModel { get; set; }
        public DataInterpolationType InterpolationType { get; set; }
        public RawData RawDataValues { get; set; }
        /// <summary>
        /// Holds one value per time slice, indexed by RTModel_CurrentTimeSlice. After a match in
        /// SetFastDataToVariable it is the same array object the data entity holds, so a write
        /// through either reference is seen by the other.
        /// </summary>
        public double[] InterpolatedValues { get; set; }

        /// <summary>
        /// Fills the variable as the shorter constructor does, then copies the whole aligned array
        /// into historyBuffer starting at historyOffset. Array.Copy throws if the buffer has fewer
        /// than historyOffset plus the array's length slots.
        /// </summary>
        public VE_DataVariable(int varindex, VE_EntityTypeBase owner, string inputDataName, DataInterpolationType interpolationType, double[] historyBuffer, int historyOffset)
        {
            // The owner is configured before init, because init reads the owner's model and that
            // model's time series data.
            if (!owner.HasBeenInternallyConfigured)
            {
                owner.ConfigureInternals();
            }
            initVE_DataVariable(varindex, owner, inputDataName, interpolationType);
            Array.Copy(InterpolatedValues, 0, historyBuffer, historyOffset, InterpolatedValues.Length);
        }

        public VE_DataVariable(int varindex, VE_EntityTypeBase owner, string inputDataName, DataInterpolationType interpolationType)
        {
            if (!owner.HasBeenInternallyConfigured)
            {
                owner.ConfigureInternals();
            }
            initVE_DataVariable(varindex, owner, inputDataName, interpolationType);
        }

        public void initVE_DataVariable(int varindex, VE_EntityTypeBase owner, string inputDataName, DataInterpolationType interpolationType)
        {
            VariableIndex = varindex;
            Owner = owner;
            MyRuntimeModel = owner.MyRuntimeModel;
            InterpolationType = interpolationType;
            // Fills InterpolatedValues and RawDataValues from the model's list of time series
            // sets.
            SetFastDataToVariable(owner, interpolationType, VariableIndex, owner.MyRuntimeModel.TimeSeriesData);
        }


        #region SecondaryProperties

        /// <summary>
        /// All three accessors return the value at the model's current slice. A slice index past
        /// the array's end throws IndexOutOfRangeException.
        /// </summary>
        public virtual double CurrentValue
        {
            get { return InterpolatedValues[MyRuntimeModel.RTModel_CurrentTimeSlice]; }
        }
        public virtual double InitialValue
        {
            get { return InterpolatedValues[MyRuntimeModel.RTModel_CurrentTimeSlice]; }
        }
        public virtual double CurrentDataValue
        {
            get { return InterpolatedValues[MyRuntimeModel.RTModel_CurrentTimeSlice]; }
        }

        #endregion

        /// <summary>
        /// Uses the same owner-name dot variable-name form that SetDataToVariable uses as its cache
        /// key.
        /// </summary>
        public string FullyQualifiedName => Owner.FullyQualifiedName + "." + Owner.GetVariableName(VariableIndex);

        public void SetFastDataToVariable(VE_EntityTypeBase datavariableOwner, DataInterpolationType interpolationType, int variableIndex, System.Collections.Generic.List<IModelTimeSeriesData> timeSeriesData)
        {
            // The lookup key holds the owner's EntityName and UID, with both time fields set to
            // their minimum values.
            var entityKey = new EntityKey
            {
                Time = double.MinValue,
                CalendarTime = DateTime.MinValue,
                Name = datavariableOwner.EntityName,
                UId = datavariableOwner.EntityUID
            };

            IDataEntity dataEntity = null;

            // Data is grouped under the entity type name with a trailing "Data" removed.
            var entityName = FindNameOfEntityType(datavariableOwner.GetEntityTypeName());
            if (timeSeriesData != null)
            {
                foreach (var modelTimeSeriesData in timeSeriesData)
                {
                    if (modelTimeSeriesData.MapDataEntitiesByEntityTypeName.ContainsKey(entityName))
                    {
                        var dataEntityTypeData = modelTimeSeriesData.MapDataEntitiesByEntityTypeName[entityName];

                        if (dataEntityTypeData.DataEntities.ContainsKey(entityKey))
                        {
                            // Only an entity that holds the variable is kept, so a later set
                            // without it leaves the earlier match in place.
                            var foundEntity = dataEntityTypeData.DataEntities[entityKey];

                            if (foundEntity.VariableInterpolatedValues.ContainsKey(variableIndex))
                            {
                                dataEntity = foundEntity;
                                // Takes the array for the requested interpolation type; the
                                // dictionary indexer throws KeyNotFoundException if the data
                                // entity has no array of that type for this variable.
                                InterpolatedValues = dataEntity.VariableInterpolatedValues[variableIndex][interpolationType];
                            }
                        }
                    }
                }
            }

            if (InterpolatedValues != null)
            {
                // dataEntity is the match from the last set that held the variable, and the raw
                // data is built from that entity's stored points.
                RawDataValues = CreateRawData(variableIndex, dataEntity, datavariableOwner);

                return;
            }
            // Nothing matched, or there is no time series data, so the variable falls back to NaN
            // data sized to the time slices.
            RawDataValues = GetNanRawData(datavariableOwner.MyRuntimeModel, interpolationType);

            // The fallback's aligned array is the NaN array for Raw interpolation and an all-zero
            // array for any other type. Only this path writes the owner's raw data slot for this
            // index.
            InterpolatedValues = RawDataValues.AlignedValues;
            datavariableOwner.RawDataValues[variableIndex] = RawDataValues;
        }
        
        private RawData CreateRawData(int variableIndex, IDataEntity dataEntity, VE_EntityTypeBase datavariableOwner)
        {
            // Finds the variable's (index, times, values) entry. Callers reach here only after
            // VariableInterpolatedValues held the index, and this code relies on VariableValues
            // holding that index as well.
            var tuple = dataEntity.VariableValues.Find(tuple1 => tuple1.Item1.Equals(variableIndex));
            RawData rawData;
            double[] times = tuple.Item2;
            var values = tuple.Item3;

            // Relative-time models pass the times as doubles in the second argument; calendar-time
            // models convert the OLE Automation date doubles to DateTime and pass them in the
            // first.
            if (datavariableOwner.MyRuntimeModel.IsRelativeTime)
            {
                rawData = new RawData(null, times, values);
            }
            else
            {
                var dateTimes = new System.Collections.Generic.List<DateTime>();
                foreach(var time in times)
                {
                    dateTimes.Add(DateTime.FromOADate(time));
                }
                rawData = new RawData(dateTimes.ToArray(), null, values);
            }

            rawData.RawDataTimes = dataEntity.RawDataTimes.ToArray();

            // AlignedValues is the Raw interpolation array, whatever interpolation type the
            // variable itself uses.
            rawData.AlignedValues = dataEntity.VariableInterpolatedValues[variableIndex][DataInterpolationType.Raw];
            return rawData;
        }

        public void SetDataToVariable(VE_EntityTypeBase datavariableOwner, DataInterpolationType interpolationType, int variableIndex, System.Collections.Generic.List<IModelTimeSeriesData> timeSeriesData)
        {
            var context = datavariableOwner.MyRuntimeModel.MyRuntimeContext;
            var model = datavariableOwner.MyRuntimeModel;
            // The cache key takes the form "Town.Person1.Age" for a variable named Age on an owner
            // named Town.Person1. The lookup also uses the model's time control, and a null
            // manager means nothing is cached.
            var key = datavariableOwner.FullyQualifiedName + "." + datavariableOwner.GetVariableName(variableIndex);
            var manager = context.MyDataVariableMaster;
            var processedDataVariable =
                manager?.GetProcessedDataVariable(key, model.ModelTimeControl);

            RawData rawData;

            if (processedDataVariable != null)
            {
                rawData = processedDataVariable.MyRawData;
            }
            else
            {
                // On a cache miss, raw data is built from the time series and aligned to the
                // model's time control. The new processed variable is registered even when rawData
                // is null, so later calls with the same key and time control are answered from the
                // cache.
                rawData = CreateRawData(datavariableOwner, interpolationType, variableIndex, timeSeriesData);

                rawData?.AlignRawDataToModelTime(MyRuntimeModel.ModelTimeControl);
                processedDataVariable = new ProcessedDataVariable(key, MyRuntimeModel.ModelTimeControl, rawData);
                manager?.Add(key, model.ModelTimeControl, processedDataVariable);
            }

            if (rawData != null)
            {
                // Interpolation is done by the processed variable. For Raw interpolation, the raw
                // data's aligned values then become this same array.
                InterpolatedValues = processedDataVariable.GetInterpolatedValues(key, rawData, interpolationType);

                if (interpolationType.Equals(DataInterpolationType.Raw))
                {
                    rawData.AlignedValues = InterpolatedValues;
                }

                datavariableOwner.RawDataValues[variableIndex] = rawData;
            }
            else
            {
                // Happens for Param models
                var nanRawData = GetNanRawData(model, interpolationType);

                // The owner's slot gets NaN data sized to the slices, while InterpolatedValues
                // follows the same NaN-or-zero rule as GetNanRawData.
                InterpolatedValues = nanRawData.AlignedValues;
                datavariableOwner.RawDataValues[variableIndex] = nanRawData;
            }

            // Stores the found or cached raw data, which is null in the no-data branch above.
            RawDataValues = rawData;
        }

        /// <summary>
        /// Scans every time series set, and each set holding the owner's data entity with this
        /// variable replaces rawData, so the last match wins. Returns null when nothing matches.
        /// Here the key is named by the owner's FullyQualifiedName rather than its EntityName.
        /// </summary>
        public static RawData CreateRawData(VE_EntityTypeBase datavariableOwner, DataInterpolationType interpolationType, int variableIndex, System.Collections.Generic.List<IModelTimeSeriesData> timeSeriesData)
        {
            RawData rawData = null;

            var model = datavariableOwner.MyRuntimeModel;
            var entityName = FindNameOfEntityType(datavariableOwner.GetEntityTypeName());
            var isRelativeTime = model.IsRelativeTime;

            if (timeSeriesData != null)
            {
                foreach (var modelTimeSeriesData in timeSeriesData)
                {
                    if (modelTimeSeriesData.MapDataEntitiesByEntityTypeName.ContainsKey(entityName))
                    {
                        var dataEntityTypeData = modelTimeSeriesData.MapDataEntitiesByEntityTypeName[entityName];
                        var entityKey = new EntityKey
                        {
                            Time = double.MinValue,
                            CalendarTime = DateTime.MinValue,
                            Name = datavariableOwner.FullyQualifiedName,
                            UId = datavariableOwner.EntityUID
                        };
                        if (dataEntityTypeData.DataEntities.ContainsKey(entityKey))
                        {
                            IDataEntity dataEntity = dataEntityTypeData.DataEntities[entityKey];
                            if (dataEntity.VariableValues.Any(t => t.Item1.Equals(variableIndex)))
                            {
                                var tuple = dataEntity.VariableValues.Find(tuple1 => tuple1.Item1.Equals(variableIndex));
                                var values = tuple.Item3;
                                double[] times = tuple.Item2;
                                if (isRelativeTime)
                                {
                                    rawData = new RawData(null, times, values);
                                }
                                else
                                {
                                    var dateTimes = new System.Collections.Generic.List<DateTime>();
                                    foreach (var time in times)
                                    {
                                        dateTimes.Add(DateTime.FromOADate(time));
                                    }

                                    rawData = new RawData(dateTimes.ToArray(), null, values);
                                }
                            }
                        }
                    }
                }
            }

            return rawData;
        }

        private static RawData GetNanRawData(RuntimeModel myrRuntimeModel,
            DataInterpolationType interpolationType)
        {
            // N slices have N + 1 time breaks, so 10 slices give 11 entries.
            var numTimeBreaks = myrRuntimeModel.RTModel_NumberOfTimeSlices + 1;
            var nanArray = new double[numTimeBreaks];
            nanArray.Fill(double.NaN);

            // Raw interpolation uses the NaN array itself as its aligned values; every other type
            // gets a new all-zero array of the same length.
            var rawData = new RawData(null, null, nanArray)
            {
                AlignedValues = interpolationType.Equals(DataInterpolationType.Raw) ? nanArray : new double[numTimeBreaks]
            };
            return rawData;
        }

        public static string FindNameOfEntityType(string name)
        {
            var entityName = name;

            // Searches ordinally for the last "Data", so "PersonData" becomes "Person" and "Data"
            // becomes an empty string. Names that do not end in "Data" are returned unchanged.
            if (entityName.EndsWith("Data")) entityName = entityName.Substring(0, entityName.LastIndexOf("Data", System.StringComparison.Ordinal));
            return entityName;
        }
    }
}
