using System;
using System.Linq;
using System.Collections.Generic;
using SynoLio.Entity;
using SynoLio.Variables;
using SynoLio.Attributes;

namespace SynoLio.Results
{
    /// <summary>
    /// Class that contains the results for one entity instance.
    /// Can be subclassed to make entity type-specific descendants.
    /// </summary>
    [Serializable]
    public class PM_EntityData
    {
        private AttributeChangesList m_attributeChangesList;

        /// <summary>
        /// Gets the entity type data.
        /// </summary>
        /// <value>The entity type data.</value>
        public PM_EntityTypeData EntityTypeData { get; private set; }
        public RawData[] RawDataValues;

        /// <summary>
        /// Gets or sets the index of the first time slice that this entity was active.
        /// This is a zero-based index into the ResultValues based arrays.
        /// </summary>
        /// <value>The active start.</value>
        public int ActiveStart { get; set; }
        /// <summary>
        /// Gets or sets the index of the last time slice that this entity was active.
        /// </summary>
        /// <value>The active end.</value>
        public int ActiveEnd { get; set; }

        /// <summary>
        /// Contains the actual results for all of the time slices of all variables.
        /// </summary>
        /// <value>The results.</value>
        public double[] ResultValues { get; set; }
        /// <summary>
        /// Contains the beginning index of each variable in the ResultValues array.
        /// </summary>
        /// <value>The result offsets.</value>
        public int[] ResultOffsets { get; set; }

        /// <summary>
        /// Gets or sets the number of time slices in the model
        /// </summary>
        /// <value>The number of time slices.</value>
        public int NumberOfTimeSlices { get; set; }
        /// <summary>
        /// Gets or sets the save times.
        /// </summary>
        /// <value>The save times.</value>
        public int[] SaveTimes { get; set; }
        /// <summary>
        /// Gets or sets the index of the first time step that is to be used in the filtering.
        /// </summary>
        /// <value>The first save.</value>
        public int FirstSave { get; set; }
        /// <summary>
        /// Gets or sets the index of the last time step that is to be used in the filtering.
        /// </summary>
        /// <value>The last save.</value>
        public int LastSave { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the given entity type is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected { get; set; }
        /// <summary>
        /// Gets or sets the name of the unique.
        /// </summary>
        /// <value>The name of the unique.</value>
        public string UniqueName { get; set; }

        /// <summary>
        /// Gets or sets the attribute value logs.
        /// </summary>
        public ValueLog[] AttrValueLogs { get; set; }

        /// <summary>
        /// Contains the initial indexes of the attribute values.
        /// </summary>
        /// <value>The initial attribute values.</value>
        public int[] InitialAttributeValues { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="PM_EntityData"/> class.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        internal PM_EntityData(PM_EntityTypeData entityType)
        {
            this.EntityTypeData = entityType;
            this.IsSelected = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VE_ResultsPresentationModels.Output.PM_EntityData"/> class.
        /// </summary>
        /// <param name="entityTypeData">Type of the entity.</param>
        /// <param name="veetb">The veetb.</param>
        /// <param name="nAttributes">The n attributes.</param>
        /// <param name="myUIDManager">My UID manager.</param>
        internal PM_EntityData(PM_EntityTypeData entityTypeData, VE_EntityTypeBase veetb, int nAttributes, UIDManager myUIDManager)
        {
            this.EntityTypeData = entityTypeData;
            this.IsSelected = true;
            UniqueName = myUIDManager.UIDName(veetb.EntityUID);
            ActiveStart = veetb.ActiveStartIndex;
            ActiveEnd = veetb.ActiveEndIndex;
            NumberOfTimeSlices = veetb.MyRuntimeModel.RTModel_NumberOfTimeSlices;
            ResultOffsets = veetb.ResultOffsets;
            ResultValues = veetb.ResultsValues;
            RawDataValues = veetb.RawDataValues;

            AttrValueLogs = veetb.AttributeValueLogs;

            // With a save period the window is expressed as indexes into SaveTimes rather than
            // time slices; FirstSave ends at SaveTimes.Length when every save time falls before
            // ActiveStart.
            if (veetb.MyRuntimeModel.ModelTimeControl.SavePeriod)
            {
                SaveTimes = veetb.MyRuntimeModel.ModelTimeControl.SaveTimes;
                FirstSave = 0;
                LastSave = SaveTimes.Length - 1;
                // The loop test runs before the bounds check, so SaveTimes must hold at least one
                // entry whose value reaches ActiveStart or the read past the end throws.
                while (SaveTimes[FirstSave] < ActiveStart)
                {
                    FirstSave++;
                    if (FirstSave == SaveTimes.Length) break;
                }
                // LastSave stops at FirstSave, so at least one save index is kept even when every
                // save time is at or after ActiveEnd.
                while (SaveTimes[LastSave] >= ActiveEnd)
                {
                    if (LastSave == FirstSave) break;
                    LastSave--;
                }
            }
            else
            {
                SaveTimes = null;
                FirstSave = ActiveStart;
                LastSave = ActiveEnd - 1;
            }

        }

        /// <summary>
        /// Returns the variable values for the entity as a simple double[]
        /// with the time slices filtered down by the first and last save criteria.
        /// </summary>
        /// <param name="idx">The idx.</param>
        /// <returns>System.Double[].</returns>
        public double[] VariableValues(int idx)
        {
            if (ResultValues != null)
                switch (EntityTypeData.SavedDataHistoryTypes[idx])
                {
                    case ValueHistoryType.None:
                        break;

                    case ValueHistoryType.Constant:
                        {
                            double val = ResultValues[ResultOffsets[idx]];
                            double[] result;
                            if (SaveTimes != null)
                            {
                                result = new double[SaveTimes.Length];
                                // FirstSave equal to SaveTimes.Length means the entity has no
                                // saved step, so the all-zero array is returned.
                                if (FirstSave == SaveTimes.Length) return result;
                                if (LastSave == FirstSave)
                                {
                                    result[LastSave] = val;
                                    return result;
                                }
                                // Only the save indexes from FirstSave to LastSave are filled,
                                // as for a Range.
                                for (int i = FirstSave; i <= LastSave; i++)
                                    result[i] = val;
                            }
                            else
                            {
                                // One more slot than NumberOfTimeSlices so that index ActiveEnd
                                // itself can be written.
                                result = new double[NumberOfTimeSlices + 1];
                                for (int i = ActiveStart; i <= ActiveEnd; i++)
                                    result[i] = val;
                            }
                            return result;
                        }

                    case ValueHistoryType.Range:
                        {
                            double[] result = SaveTimes == null ? new double[NumberOfTimeSlices + 1] : new double[SaveTimes.Length];
                            int idxStart = ResultOffsets[idx];
                            if (SaveTimes != null)
                            {
                                if (FirstSave == SaveTimes.Length) return result;
                                // Range data is stored packed from the variable's offset, so it is
                                // copied back into place starting at FirstSave; the count is
                                // LastSave - FirstSave + 1, e.g. FirstSave 3 and LastSave 7 copy 5
                                // values.
                                Array.Copy(ResultValues, idxStart, result, FirstSave, LastSave - FirstSave + 1);
                            }
                            else
                            {
                                // Here the copy includes ActiveEnd, e.g. ActiveStart 2 and
                                // ActiveEnd 10 copy 9 values into slots 2 to 10.
                                Array.Copy(ResultValues, idxStart, result, ActiveStart, ActiveEnd - ActiveStart + 1);
                            }
                            return result;
                        }
                }
            // Reached when ResultValues is null or the history type is None.
            return null;
        }

        /// <summary>
        /// Gets the starting index for a variable of the entity.
        /// </summary>
        /// <param name="idx">The zero-based index of the variable in question</param>
        /// <returns>System.Int32.</returns>
        public int VariableOffset(int idx)
        {
            // -1 signals an index past the last variable; a negative idx is not checked.
            int result = -1;
            if (idx < ResultOffsets.Length)
                result = ResultOffsets[idx];
            return result;
        }

        /// <summary>
        /// Returns the values of the specified Attribute for the entity
        /// as an IEnumerator using the start and end time slices supplied.
        /// </summary>
        /// <param name="idx">The index of the attribute in the entity type</param>
        /// <returns>IEnumerable{System.String}.</returns>
        public IEnumerable<string> AttributeValues(int idx)
        {
            return AttrValueLogs[idx].Values;
        }

        /// <summary>
        /// Resets the distinct values of edit data. Useful when the data is reset to full.
        /// </summary>
        public void ResetDistinctValues()
        {
            foreach (var aLog in AttrValueLogs)
            {
                aLog.ResetDistinct();
            }
            // Distinct values are reset on every log before the entity type recomputes them from
            // this entity.
            EntityTypeData.UpdateDistinctValues(this);
        }

        /// <summary>
        /// Gets or sets the var values.
        /// </summary>
        /// <value>The var values.</value>
        public double[][] VarValues
        {
            get
            {
                if (ResultOffsets == null) return null;
                var varCount = ResultOffsets.Length;
                var result = new double[varCount][];
                for (int i = 0; i < varCount; i++)
                    result[i] = VariableValues(i);
                return result;
            }
            set
            {
                ValueHistoryType[] types;
                int[] offsets;
                // Setting replaces the packed results and offsets; the history types are taken
                // only when the entity type has none yet.
                ResultValues = GetEntityResults(value, out offsets, out types);

                if (EntityTypeData.HistoryTypes == null)
                {
                    EntityTypeData.HistoryTypes = types;
                    EntityTypeData.GetSavedDataHistoryTypes();
                }
                ResultOffsets = offsets;
            }
        }

        /// <summary>
        /// Gets the entity results.
        /// </summary>
        /// <param name="varValues">The variable values.</param>
        /// <param name="resultOffets">The result offets.</param>
        /// <param name="historyTypes">The history types.</param>
        /// <returns>The result values in a single array of doubles.</returns>
        public double[] GetEntityResults(double[][] varValues, out int[] resultOffets, out ValueHistoryType[] historyTypes)
        {
            var numvars = varValues.Length;
            if (numvars == 0)
            {
                resultOffets = null;
                historyTypes = null;
                return null;
            }
            // The first variable's length is taken as the slice count for all variables; the
            // arrays hold one more entry than NumberOfTimeSlices.
            var entityTimeSlices = varValues[0].Length;
            resultOffets = new int[numvars];
            historyTypes = new ValueHistoryType[numvars];
            NumberOfTimeSlices = entityTimeSlices - 1;
            // Slices kept per variable: LastSave - FirstSave + 2 without save times, one fewer
            // with them, e.g. FirstSave 0 and LastSave 9 keep 11 or 10.
            var numSlices = LastSave - FirstSave + 2;
            if (SaveTimes != null) numSlices--;
            var resultLocation = 0;
            var resultValues = new double[numvars * numSlices];
            for (int i = 0; i < numvars; i++)
            {
                resultOffets[i] = resultLocation;
                // Each source array must hold at least FirstSave + numSlices values or Array.Copy
                // throws.
                Array.Copy(varValues[i], FirstSave, resultValues, resultLocation, numSlices);
                resultLocation += numSlices;
            }
            for (int i = 0; i < numvars; i++)
            {
                // Every variable is marked Range since each is stored as a full copied series.
                historyTypes[i] = ValueHistoryType.Range;
            }
            return resultValues;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format("PM_EntityData for {0}", UniqueName);
        }

        /// <summary>
        /// Gets a set of the variable values for the specified variable as read-only.
        /// Since this data is filtered by first save and last save,
        /// this is probably not the same data as in RTModel.GetVariableValues().
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <returns>IReadOnlyCollection&lt;System.Double&gt;.</returns>
        public IReadOnlyCollection<double> GetVariableValues(string variableName)
        {
            var idx = EntityTypeData.GetVariableIndex(variableName);
            if (!idx.HasValue) return null;

            return VariableValues(idx.Value);
        }

        /// <summary>
        /// Gets a list of the attribute changes (positive cost, positive time)
        /// for this entity. Does not include the attributes from the last save
        /// time step prior to the start of the entity.
        /// </summary>
        public AttributeChangesList ChangesList
        {
            get
            {
                // Building the list is retried on exceptions; after the fourth failure the loop
                // exits and null is returned.
                int trys = 0;
                while (m_attributeChangesList == null)
                {
                    try
                    {
                        var tempList = new AttributeChangesList();
                        var attrCount = AttrValueLogs.Count();
                        for (int i = 0; i < attrCount; i++)
                        {
                            // keep track of how many times we store the same
                            // attribute value per time period.
                            int counter = 0;
                            // track the time period.
                            int timeper = 0;
                            foreach (var logval in AttrValueLogs[i].RLLValues)
                            {
                                // if this rll value is from a new time period,
                                // reset the counter
                                if (logval.startingTimeSlice > timeper)
                                    counter = 0;
                                // add this rll value
                                tempList.AddChange(i, logval.startingTimeSlice, logval.attributeValue, logval.valueIndex, counter++);
                                timeper = logval.startingTimeSlice;
                            }
                        }
                        // Assigned only if still unset, so a list finished meanwhile is kept.
                        if (m_attributeChangesList == null)
                            m_attributeChangesList = tempList;
                    }
                    catch
                    {
                        if (trys++ > 2) break;
                    }
                }
                return m_attributeChangesList;
            }
        }
    }
}
