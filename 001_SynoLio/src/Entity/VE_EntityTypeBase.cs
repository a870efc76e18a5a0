/*
 * Base class for model entities that keeps each entity's simulated results in one flat array and
 * offers the helpers that derived types and calculation callbacks use. ResultOffsets maps a
 * saved-variable index to its start in ResultsValues. A Constant variable takes one slot there,
 * and a Range variable takes one slot per time slice starting at ActiveStartIndex. ExpandResults
 * builds that layout, and the getters, sums and delay lookups read it. ConfigureInternals
 * registers a new entity in the runtime model's main collection by its key attributes, applies
 * matching timeless input data through the virtual setters and then marks the entity active. The
 * initialization wrappers guard calculations, catch exceptions and report each variable's problem
 * at most once through the shared VariableWarningGiven set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SynoLio.Attributes;
using SynoLio.Model;
using SynoLio.Variables;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace SynoLio.Entity
{
  public abstract class VE_EntityTypeBase
  {
    /// <summary>
    /// Keyed by the all-variables index that GetDataVariableIndex resolves from a name, so a lookup
    /// by an unknown name uses key -1.
    /// </summary>
    public Dictionary<int, VE_DataVariable> DataVariables = new Dictionary<int, VE_DataVariable>();
    public VE_EntityTypeInformationBase EntityTypeInformation { get; set; }

    /// <summary>
    /// Flat result storage for every saved variable; it is read only through ResultOffsets, and
    /// ExpandResults replaces it as a whole.
    /// </summary>
    public double[] ResultsValues;

    /// <summary>
    /// Indexed by saved-variable index; each entry is the position in ResultsValues of that
    /// variable's first value, which for a Range variable is the value at ActiveStartIndex.
    /// </summary>
    public int[] ResultOffsets;

    /// <summary>
    /// All-variable indices whose VariableValue calculation is currently running; meeting an index
    /// here again means the calculation has reached itself.
    /// </summary>
    private HashSet<int> VariablesInCalculationStack = new HashSet<int>();
    /// <summary>
    /// Shared by every guard method below, so once an index is here no further circular, NaN or
    /// exception message is raised for that variable by any of them.
    /// </summary>
    private HashSet<int> VariableWarningGiven = new HashSet<int>();
    /// <summary>
    /// One flag per entity, not per variable, so only the first undefined variable reported on this
    /// entity produces a message.
    /// </summary>
    private bool _initialequationexceptionGiven;
    /// <summary>
    /// Set only when a message was actually added, so an entity whose report was held back by the
    /// model-wide count keeps checking on later calls.
    /// </summary>
    private bool _emptyAggregateWarningGiven;
    private bool _nullAggregateWarningGiven;

    public ValueLog[] AttributeValueLogs;
    private string m_uniqueNameOnCreation;

    public uint EntityUID;
    public RuntimeModel MyRuntimeModel;

    public RawData[] RawDataValues { get; set; }

    public Type BaseType { get; set; }
    protected LookupTable[] m_lookupTables;

    public void InitialEquationExceptionWarning(string callstack, string variablename)
    {
      if (!_initialequationexceptionGiven)
      {
        var s = string.Format("Undefined value for variable [{0}] in {1}.", variablename, FullyQualifiedName);
        MyRuntimeModel.AddWarning(s, this, GetEntityTypeName() + "." + variablename);
        _initialequationexceptionGiven = true;
      }
    }

    /// <summary>
    /// Reports at most once per entity. Across the model, counts 1 to 10 for this type and
    /// aggregate are reported, and the tenth message carries the suppression note. Beyond that
    /// nothing is added, and the once flag is left unset.
    /// </summary>
    public void EmptyAggregateExeceptionWarning(string aggregatename, bool settozero = false)
    {
      if (!_emptyAggregateWarningGiven)
      {
        int errors = MyRuntimeModel.ErrorCountByTypeAndVariable("Empty", this.GetEntityTypeName(), aggregatename);
        if (errors < 11)
        {
          // This method assigns no value to the aggregate; settozero only changes the wording of
          // the message.
          var assignTozero = "undefined";
          if (settozero)
          {
            assignTozero = "0";
          }
          var s = string.Format("Empty collection {1}. Aggregate [{0}] set to {2}.", aggregatename, FullyQualifiedName, assignTozero);
          if(errors == 10)
          {
            s = s + "  ** SUPPRESSING any more messages for this type/variable";
          }
          MyRuntimeModel.AddWarning(s, this, GetEntityTypeName() + "." + aggregatename);
          _emptyAggregateWarningGiven = true;
        }

      }
    }
    /// <summary>
    /// Same pattern as the empty-collection warning, counted under the "AggregateNAN" category: a
    /// message is added while the existing count for this type and aggregate is below 11, the
    /// suppression note is appended when it is exactly 10, and the per-entity flag is set only when
    /// a message goes out.
    /// </summary>
    public void NullAggregateExeceptionWarning(string aggregatename)
    {
      if (!_nullAggregateWarningGiven)
      {
        int errors = MyRuntimeModel.ErrorCountByTypeAndVariable("AggregateNAN", this.GetEntityTypeName(), aggregatename);
        if (errors < 11)
        {
          var s = string.Format("Undefined value for aggregate [{0}] in  collection: {1} because of input.", aggregatename, FullyQualifiedName);
          if (errors == 10)
          {
            s = s + "  ** SUPPRESSING any more messages for this type/variable";
          }
          MyRuntimeModel.AddWarning(s, this, GetEntityTypeName() + "." + aggregatename);
          _nullAggregateWarningGiven = true;
        }
      }
    }
    
    

    /// <summary>
    /// Returns null when the name is unknown or when no data variable is stored under its index.
    /// </summary>
    public VE_DataVariable GetDataVariable(string varname)
    {
      VE_DataVariable dv;
      DataVariables.TryGetValue(GetDataVariableIndex(varname), out dv);
      return dv;
    }

    public int GetDataVariableIndex(string varname)
    {
      int vi = -1;
      // TryGetValue sets vi to 0 on failure, so -1 is reassigned to mark an unknown name.
      if (!EntityTypeInformation.AllVariableIndexDictionary.TryGetValue(varname, out vi)) vi = -1;
      return vi;
    }

    /// <summary>
    /// Returns null when GetDataVariable finds no variable for the name.
    /// </summary>
    public int[] GetRawDataTimes(string varname)
    {
      VE_DataVariable dv = GetDataVariable(varname);
      return dv?.RawDataValues.RawDataTimes;
    }

    public double[] GetRawDataAlignedValues(string varname)
    {
      VE_DataVariable dv = GetDataVariable(varname);
      return dv?.RawDataValues.AlignedValues;
    }

    /// <summary>
    /// Resolves the name to a saved index and its history type, then defers to the three-argument
    /// overload.
    /// </summary>
    public double[] GetSavedVariableValues(string varname)
    {
      var savedVariableIndex = EntityTypeInformation.GetSavedVariableIndex(varname);
      var actionType = EntityTypeInformation.GetValueHistoryType(savedVariableIndex);
      return GetSavedVariableValues(savedVariableIndex, actionType);
    }

    public double[] GetSavedVariableValues(int savedVariableIndex)
    {
      var actionType = EntityTypeInformation.GetValueHistoryType(savedVariableIndex);
      return GetSavedVariableValues(savedVariableIndex, actionType);
    }

    /// <summary>
    /// Returns a whole-run array of length NumberOfTimeSlices + 1 in which only ActiveStartIndex
    /// through ActiveEndIndex are filled, and slices outside that stay 0. A negative index or a
    /// history type other than Constant or Range gives null.
    /// </summary>
    public double[] GetSavedVariableValues(int savedVariableIndex, ValueHistoryType historyType)
    {
      if (savedVariableIndex >= 0)
      {
        switch (historyType)
        {
          case ValueHistoryType.Constant:
            {
              // A Constant variable has one stored value, which is repeated into every active
              // slice.
              double val = ResultsValues[ResultOffsets[savedVariableIndex]];
              // The extra element leaves room for index NumberOfTimeSlices, which
              // ConfigureInternals uses as ActiveEndIndex.
              var d = new double[MyRuntimeModel.RTModel_NumberOfTimeSlices + 1];
              for (var i = ActiveStartIndex; i <= ActiveEndIndex; i++)
              {
                d[i] = val;
              }

              return d;
            }
          case ValueHistoryType.Range:
            {
              // Range values are stored from ActiveStartIndex on, so the variable's first stored
              // value lands at d[ActiveStartIndex]; with start 3 and end 7, five values are copied
              // into d[3] through d[7].
              var begin = ActiveStartIndex;
              var len = ActiveEndIndex - begin + 1;
              var d = new double[MyRuntimeModel.RTModel_NumberOfTimeSlices + 1];
              var resoffset = ResultOffsets[savedVariableIndex];
              Array.Copy(ResultsValues, resoffset, d, begin, len);
              return d;
            }
        }
      }

      return null;
    }
    /// <summary>
    /// Sums over len = ActiveEndIndex - ActiveStartIndex slots. A Constant contributes its value
    /// times len, and a Range adds its first len stored values. With start 2 and end 6, len is 4,
    /// so a constant 2.5 sums to 10.
    /// </summary>
    public double GetVariableSum(int savedVariableIndex)
    {
      double sum = 0;
      if (savedVariableIndex >= 0)
      {
        var len = ActiveEndIndex - ActiveStartIndex;
        switch (EntityTypeInformation.GetValueHistoryType(savedVariableIndex))
        {
          case ValueHistoryType.Constant:
            return ResultsValues[ResultOffsets[savedVariableIndex]] * len;
          case ValueHistoryType.Range:
            int resoffset = ResultOffsets[savedVariableIndex];
            while (len > 0)
            {
              sum = sum + ResultsValues[resoffset++];
              len--;
            }
            break;
        }
      }
      return sum;
    }

    /// <summary>
    /// Sum of natural logarithms over the same len slots as GetVariableSum; a negative index gives
    /// 0.
    /// </summary>
    public double GetVariableLogSum(int savedVariableIndex)
    {
      double sum = 0;
      if (savedVariableIndex < 0)
      {
        return sum;
      }

      var len = ActiveEndIndex - ActiveStartIndex;
      switch (EntityTypeInformation.GetValueHistoryType(savedVariableIndex))
      {
        case ValueHistoryType.Constant:
            {
            double val = ResultsValues[ResultOffsets[savedVariableIndex]];
            // Written as a negated test, so a NaN constant is not filtered out and gives NaN,
            // while zero or a negative value gives 0.
            if (!(val <= 0.0))
            {
              return Math.Log(val) * len;
            }
            return 0;
            }
        case ValueHistoryType.Range:
          {
            int resoffset = ResultOffsets[savedVariableIndex];
            while (len > 0)
            {
              var val = ResultsValues[resoffset++];
              // NaN, zero and negative entries are skipped here, because the comparison is false
              // for all of them.
              if (val > 0)
              {
                sum = sum + Math.Log(val);
              }
              len--;
            }

            break;
          }
      }

      return sum;
    }
    public int GetSavedVariableIndex(string name)
    {
      return EntityTypeInformation.GetSavedVariableIndex(name);
    }

    public int GetIndexOfVariableNamed(string name)
    {
      return EntityTypeInformation.GetAllVariablesIndex(name);
    }

    public string GetVariableName(int allVariablesIndex)
    {
      return EntityTypeInformation.VariableName(allVariablesIndex);
    }
    /// <summary>
    /// For example, type Region and variable Population give "Region.Population". The prefix comes
    /// from EntityTypeInformation.EntityTypeName, while several warnings build theirs from
    /// GetEntityTypeName.
    /// </summary>
    public string GetQualifiedVariableName(int allVariablesIndex)
    {
      return EntityTypeInformation.EntityTypeName + "." + EntityTypeInformation.VariableName(allVariablesIndex);
    }
    /// <summary>
    /// Bounds-checked first stored value, which for a Range variable is the value at
    /// ActiveStartIndex; an index outside ResultOffsets gives NaN.
    /// </summary>
    public double GetStartingValue(int savedVariableIndex)
    {
      if (savedVariableIndex >= 0 && savedVariableIndex < ResultOffsets.Length)
      {
        return ResultsValues[ResultOffsets[savedVariableIndex]];
      }

      return Double.NaN;
    }

    /// <summary>
    /// For a Range variable the last value sits ActiveEndIndex - ActiveStartIndex slots past the
    /// offset, so start 0 and end 9 read offset + 9. Other history types and negative indices give
    /// NaN.
    /// </summary>
    public double GetEndingValue(int savedVariableIndex)
    {
      if (savedVariableIndex >= 0)
      {
        switch (EntityTypeInformation.GetValueHistoryType(savedVariableIndex))
        {
          case ValueHistoryType.Constant:
            return ResultsValues[ResultOffsets[savedVariableIndex]];
          case ValueHistoryType.Range:
            var begin = ActiveStartIndex;
            var len = ActiveEndIndex - begin;
            return ResultsValues[ResultOffsets[savedVariableIndex] + len];
        }
      }
      return Double.NaN;
    }

    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// This is a useful function for the initialization functions. It prevents
    /// loops and pops off messages for users.
    /// </summary>
    /// <param name="variableIndex">All variable index</param>
    /// <param name="calcFunc">Call back function to C# code that calculates the value or the initial assignment</param>
    /// <returns></returns>
    public double VariableValue(int variableIndex, Func<double> calcFunc)
    {
      double returnValue = Double.NaN;
      // The index is still on the stack, so this call was reached from inside its own calculation.
      // NaN is returned to break the loop, and the cycle is logged once as an error rather than a
      // warning.
      if (VariablesInCalculationStack.Contains(variableIndex))
      {
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var varName = GetVariableName(variableIndex);
          var s = "Circular reference while initializing variable " + varName + " in " + FullyQualifiedName;
          MyRuntimeModel.AddError(s, this);
          VariableWarningGiven.Add(variableIndex);
        }
        return Double.NaN;
      }

      try
      {
        // Pushed before invoking, so that a nested VariableValue call for the same index is caught
        // by the check above.
        VariablesInCalculationStack.Add(variableIndex);
        returnValue = calcFunc.Invoke();
        // returnValue != returnValue is true only for NaN.
        if (returnValue != returnValue && !VariableWarningGiven.Contains(variableIndex))
        {
          var varName = GetVariableName(variableIndex);
          var s = "Initial not a number " + varName + " in " + FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this.EntityName + "." + varName);
          VariableWarningGiven.Add(variableIndex);
        }
      }
      catch (NullReferenceException)
      {
        // The invoke threw before its result was assigned, so returnValue is still NaN, and that
        // is what the caller receives.
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var varName = GetVariableName(variableIndex);
          var s = "Undefined reference while initializing variable  " + GetVariableName(variableIndex) + " in " +
                  FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this, this.EntityName + "." + varName);
          VariableWarningGiven.Add(variableIndex);
        }
      }
      catch (Exception e)
      {
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var s = "Exception while initializing variable  " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this);
          VariableWarningGiven.Add(variableIndex);
        }
      }
      // Popped after the success path and after either handler, so the index is free again for
      // later calls; both handlers swallow the exception, so control reaches this line.
      VariablesInCalculationStack.Remove(variableIndex);
      return returnValue;
    }

    public virtual void ResetReferences()
    {

    }


    /// <summary>
    /// Performs the same check-and-log as the circular branch of VariableValue, for callers that
    /// detect the cycle themselves, and returns NaN as the substitute value.
    /// </summary>
    public double CircularInitializationError(int variableIndex)
    {
      if (!VariableWarningGiven.Contains(variableIndex))
      {
        string s = "Circular reference while initializing variable " + GetVariableName(variableIndex) + " in " +
                   FullyQualifiedName;
        MyRuntimeModel.AddError(s, this, GetQualifiedVariableName(variableIndex));
        VariableWarningGiven.Add(variableIndex);
      }

      return Double.NaN;
    }


    /// <summary>
    /// Behaves the same as CircularInitializationError and uses the same message text.
    /// </summary>
    public double CircularOnDemandError(int variableIndex)
    {
      if (!VariableWarningGiven.Contains(variableIndex))
      {
        string s = "Circular reference while initializing variable " + GetVariableName(variableIndex) + " in " +
                   FullyQualifiedName;
        MyRuntimeModel.AddError(s, this, GetQualifiedVariableName(variableIndex));
        VariableWarningGiven.Add(variableIndex);
      }
      return Double.NaN;
    }
    // ReSharper disable once InconsistentNaming
    public double InitialValue(int variableIndex, double varValue)
    {
      // varValue is returned unchanged in every case; only the first NaN seen for a variable
      // produces a warning.
      try
      {
        if (varValue != varValue)
        {
          if (!VariableWarningGiven.Contains(variableIndex))
          {
            var s = "Initial not a number " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
            MyRuntimeModel.AddWarning(s, this, GetQualifiedVariableName(variableIndex));
            VariableWarningGiven.Add(variableIndex);
          }
        }
      }
      catch (NullReferenceException)
      {
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var varName = GetVariableName(variableIndex);
          var s = "Undefined reference while initializing variable  " + varName + " in " +
                  FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this, GetEntityTypeName() + "." + varName);
          VariableWarningGiven.Add(variableIndex);
        }
      }
      catch (Exception e)
      {
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var s = "Exception while initializing variable  " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this, GetQualifiedVariableName(variableIndex));
          VariableWarningGiven.Add(variableIndex);
        }
      }
      return varValue;
    }

    /// <summary>
    /// Unlike VariableValue, this keeps no circular-reference stack and returns a NaN result
    /// without a message; only exceptions are reported, and they yield NaN.
    /// </summary>
    public double OnDemandValue(int variableIndex, Func<double> calcFunc)
    {
      double val = Double.NaN;
      try
      {
        val = calcFunc.Invoke();
      }
      catch (NullReferenceException)
      {
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var varName = GetVariableName(variableIndex);
          var s = "Undefined reference while initializing variable  " + varName + " in " +
                  FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this, GetEntityTypeName() + "." + varName);
          VariableWarningGiven.Add(variableIndex);
        }
      }
      catch (Exception e)
      {
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var s = "Exception while initializing variable  " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this, GetQualifiedVariableName(variableIndex));
          VariableWarningGiven.Add(variableIndex);
        }
      }
      return val;
    }

    /// <summary>
    /// Pass-through for an already computed value that logs a one-time warning when the value is
    /// NaN.
    /// </summary>
    public double OnDemandValue(int variableIndex, double value)
    {
      var returnval = value;
      if (value != value)
      {
        if (!VariableWarningGiven.Contains(variableIndex))
        {
          var s = "Initial not a number " + GetVariableName(variableIndex) + " in " + FullyQualifiedName;
          MyRuntimeModel.AddWarning(s, this, GetQualifiedVariableName(variableIndex));
          VariableWarningGiven.Add(variableIndex);
        }
      }
      return returnval;
    }

    #region Diagnostics

    public LookupTable[] LookupTables
    {
      get { return m_lookupTables; }
    }

    #endregion

    /// <summary>
    /// For example, an entity of class Region whose UID name is North prints as "Region:
    /// Region[North]".
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0}: {1}", GetType().Name, FullyQualifiedName);
    }


    /// <summary>
    /// This is the name for the Entity that comes from the specific CSV file, whether
    /// it is Primary, Secondary, or Dataset.
    /// </summary>
    public string Name
    {
      // Looks the name up through the UID manager on every read; nothing is cached on the entity.
      get
      {
        return MyRuntimeModel.MyUIDManager.UIDName(EntityUID);
      }
    }

    /// <summary>
    /// This is similar to a system option type flag, in that it could determine the
    /// way a set of formulae are executed. Might not be needed.
    /// </summary>
    public bool IsActive { get; set; }

    public bool AttributeInitializationException { get; set; }

    public bool SubCollectionInitializationComplete { get; set; }

    public int ActiveStartIndex { get; set; }
    public int ActiveEndIndex { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime DeactivatedAt { get; set; }

    public bool HasBeenInternallyConfigured { get; set; }

    public bool CreateActionIsOngoing { get; set; }
    public bool IsCollection { get; set; }

    public int RetryReferencesCounter { get; set; }
    
    /// <summary>
    /// An example would be VensimEntityType.Category
    /// </summary>
    public string GetEntityTypeName()
    {
      // Uses the runtime class name, so it names the concrete derived type rather than this base.
      return this.GetType().Name;
    }

    /// <summary>
    /// Creates a base VensimExecutableEntity.
    /// </summary>
    /// <param name="rtModel"></param>
    /// <param name="parent"></param>
    /// <param name="entityName"></param>
    protected VE_EntityTypeBase(IRuntimeModel rtModel, VE_EntityTypeBase parent, string entityName)
    {
      MyRuntimeModel = rtModel as RuntimeModel;
      HasBeenInternallyConfigured = false;
      m_uniqueNameOnCreation = entityName;
      // The initial window runs from the current slice to NumberOfTimeSlices - 1;
      // ConfigureInternals later resets the end to NumberOfTimeSlices.
      ActiveStartIndex = MyRuntimeModel.RTModel_CurrentTimeSlice;
      ActiveEndIndex = MyRuntimeModel.RTModel_NumberOfTimeSlices - 1;
    }

    /// <summary>
    /// The registration path depends on NumberOfKeyAttributes. Several keys register under
    /// GetEntityUID, one key registers under the key attribute's value or a string index, and no
    /// keys register the entity as a singleton. Each path calls InitializeAttributes before
    /// applying timeless data, so the input values overwrite the defaults.
    /// </summary>
    public virtual void ConfigureInternals()
    {
      var timelessMap = MyRuntimeModel.Instantiator;
      var etTypeIndex = EntityTypeInformation.EntityTypeIndexNumber;
      // Timeless input entries for this entity type, keyed by UID or value index; null when the
      // instantiator holds nothing for the type index.
      var entityMap =
        timelessMap.TimelessMapByTypeIndex.TryGetValue(etTypeIndex, out var ireaderEntityMap) ? ireaderEntityMap : null;
      if (NumberOfKeyAttributes() > 1)
      {
        var entuid = GetEntityUID();
        InitializeAttributes();
        if (entityMap != null)
        {
          if (entityMap.ContainsKey(entuid))
          {
            ApplyTimelessData(entityMap[entuid]);
          }
        }

        // If the main collection refuses the UID, the method returns here. Sub-collections, the
        // active window, IsActive and HasBeenInternallyConfigured are then left as they were.
        if (!MyRuntimeModel.MyMainCollectionManager.AddToMainCollection(MainCollectionIndex(), entuid, this))
        {
          return;
        }

        AddToSubCollections();
      }
      else if (NumberOfKeyAttributes() == 1)
      {
        var attr = GetSingleKeyAttribute();
        if (attr != null)
        {
          if (IsCollection)
          {
            // Two possible approaches for enumerating time-less data
            // #1 -- save reader objects and aggregate at the end
            // #2 -- copy data from readers into runtime objects for primary collections
            // #2 is preferred as it defers the cost of aggregation until (if) the model
            // attempts to aggregate or otherwise access the data.  
            InitializeAttributes();

            // INITIALIZE DATA DIRECTLY INTO VARSDVARIABLES (THIS IS A "READER" ORIENTED MODEL)
            if (entityMap != null)
            {
              // In the collection case the map is keyed by the key attribute's value index, and
              // that same index is the main-collection key; sub-collections are not joined on this
              // path.
              if (entityMap.ContainsKey((uint) attr.ValueIndex))
              {
                ApplyTimelessData(entityMap[(uint) attr.ValueIndex]);
              }
            }
            MyRuntimeModel.MyMainCollectionManager.AddToMainCollection(MainCollectionIndex(), (uint) attr.ValueIndex, this);

          }
          else
          {
            int value = 0;
            // The key text comes from the creation name or, failing that, from the attribute's
            // initial-value callback; with neither, the string index stays 0.
            String vsrc = m_uniqueNameOnCreation;
            if (string.IsNullOrEmpty(vsrc) && attr.InitialValue != null)
            {
              vsrc = attr.InitialValue();
            }
            if (!string.IsNullOrEmpty(vsrc))
            {
              value = MyRuntimeModel.MyStringManager.GetStringIndex(vsrc);
            }
            InitializeAttributes();
            MyRuntimeModel.MyMainCollectionManager.AddToMainCollection(MainCollectionIndex(), (uint)value, this);
            // The key attribute is set to EntityUID as read after registration. The timeless
            // lookup below is keyed by that UID, not by the string index.
            attr.SetCurrentValue((int)EntityUID);
            if (entityMap != null)
            {
              if (entityMap.ContainsKey(EntityUID))
              {
                ApplyTimelessData(entityMap[EntityUID]);
              }
            }
            AddToSubCollections();
          }
        }
        
      }
      else
      {
        // With no key attributes the entity is a singleton and takes the first timeless entry for
        // its type, whatever its key; First throws if the map exists but is empty.
        InitializeAttributes();
        if (entityMap != null)
        {
          this.ApplyTimelessData(entityMap.Values.First());
        }
        this.MyRuntimeModel.AddSingletonToMyMainCollection(this);
      }
      // Reached on every path except a refused multi-key registration, including a single-key
      // entity whose key attribute was null and which was never registered.
      this.ActiveStartIndex = this.MyRuntimeModel.RTModel_CurrentTimeSlice;
      this.ActiveEndIndex = this.MyRuntimeModel.RTModel_NumberOfTimeSlices;
      this.CreatedAt = this.MyRuntimeModel.RTModel_CurrentSimDateTime;
      this.DeactivatedAt = DateTime.MaxValue;
      this.IsActive = true;
      // Signal that the internals have been initialized.
      this.HasBeenInternallyConfigured = true;
    }

    /// <summary>
    /// Applies attributes, then variable values, then lookup tables. The attribute and value
    /// setters do nothing in this base class unless a derived type overrides them, whereas
    /// SetLookup writes directly into m_lookupTables.
    /// </summary>
    public void ApplyTimelessData(IFastInputEntity data)
    {
      bool dataApplied = false;

      foreach (var x in data.AttributeValues)
      {
        SetAttribute(x.Item1, x.Item2);
        dataApplied = true;
      }

      foreach (var x in data.VariableValues)
      {
        // Null variable entries are skipped; attribute and table entries are not checked.
        if (x != null)
        {
          SetValue(x.Item1, x.Item2);
          dataApplied = true;
        }
      }

      foreach (var x in data.TableFunctionValues)
      {
        SetLookup(x.Item1, x.Item2);
        dataApplied = true;
      }

      if (!dataApplied)
      {
        Console.WriteLine("Nothing in timeless data: " + data.EntityTypeName + ": " + data.EntityKey.Name);
      }

      // The entry is flagged as used even when it held nothing.
      data.used = true;
    }

    public virtual bool AddToMainCollection(uint euid)
    {
      return false;
    }

    /// <summary>
    /// This is overriden by a more specific/targeted VensimExecutableEntity.
    /// </summary>
    public virtual void InitializeAttributes()
    {
    }

    /// <summary>
    /// This is overriden by a more specific/targeted VensimExecutableEntity.
    /// </summary>
    public virtual void Initialize()
    {
    }


    /// <summary>
    /// This is overriden inside VensimEntity types; the override will list all of those
    /// VensimEntities that are of a certain time, and are inside the RuntimeModel SD
    /// collection manager.
    /// </summary>
    public virtual VE_EntityTypeBase[] AllEntitiesOfType_EntityTypeBases
    {
      get { return null; }
    }

    /// <summary>
    /// This is very useful for diagnositics.
    /// </summary>
    /// <param name="attributeindex"></param>
    /// <returns></returns>
    public string GetUserAttributeName(int attributeindex)
    {
      return EntityTypeInformation.AttributeName(attributeindex);
    }

    public virtual void Deactivate()
    {
    }

    public virtual void ReActivate()
    {
    }

    public string FullyQualifiedName
    {
      get
      {
        // A UID of 0 falls back to the bare type name; otherwise the result looks like
        // Region[North].
        if (EntityUID > 0)
        {
          return this.GetEntityTypeName() + "[" + MyRuntimeModel.MyUIDManager.UIDName(EntityUID) + "]";
        }

        // Not sure if this is possible... it's not obvious at this point when the fully qualified name might be asked
        // for when this object hasn't been allocated an EUID
        return this.GetEntityTypeName();
      }
    }

    public string EntityName
    {
      get
      {
        // Returns the empty string when the UID is 0, because no name is looked up for it.
        if (EntityUID > 0)
        {
          return MyRuntimeModel.MyUIDManager.UIDName(EntityUID);
        }
        return string.Empty;
      }
    }


    public virtual void ShrinkResults()
    {

    }

    /// <summary>
    /// Rebuilds ResultsValues into the compact layout for the current window. Each Constant gets
    /// one slot, and each Range variable gets len = ActiveEndIndex - ActiveStartIndex + 1 slots, in
    /// saved-variable order.
    /// </summary>
    public virtual void ExpandResults()
    {
      if (EntityTypeInformation == null)
      {
        return;
      }

      ValueHistoryType[] htypes = EntityTypeInformation.SavedDataHistoryTypes;
      // Nothing is rebuilt when the type has no saved Constant or Range variables.
      if (EntityTypeInformation.NumberConstantVariables + EntityTypeInformation.NumberHistoryRangeVariables < 1)
      {
        return;
      }

      int len = ActiveEndIndex - ActiveStartIndex + 1;
      // For example, types [Range, Constant, Range] with start 0 and end 4 give len 5, an array of
      // 1 + 2 * 5 = 11 values and offsets 0, 5 and 6.
      double[] vals = new double[EntityTypeInformation.NumberConstantVariables + EntityTypeInformation.NumberHistoryRangeVariables * len];
      int[] offsets = new int[ResultOffsets.Length];

      int newstart = 0;
      for (int i = 0; i < ResultOffsets.Length; i++)
      {
        switch (htypes[i])
        {
          case ValueHistoryType.Constant:
            vals[newstart] = ResultsValues[ResultOffsets[i]];
            offsets[i] = newstart;
            newstart++;
            continue;
          case ValueHistoryType.Range:
            {
              // Copies len values from the old offset, so the old array must already hold that
              // many values for the variable.
              Array.Copy(ResultsValues, ResultOffsets[i], vals, newstart, len);
              offsets[i] = newstart;
              newstart += len;
            }
            break;
          // Other history types get no slot and keep offset 0.
          default:
            break;
        }
      }

      ResultOffsets = offsets;
      ResultsValues = vals;
    }

    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// This function is for use with Delay and Initial.  Sometimes, due to issues with the
    /// aggregation of population data, the result is out of bounds of the result array and
    /// an out of bounds error is thrown.  This was a "hot fix" but it's not robust.  This
    /// same problem should be addresed if possible/appropriate in the initialization orders
    /// stuff and in the aggregation stuff (though the populating-time-variant data certainly
    /// should not cuase this problem...).
    /// </summary>
    public double GetValueAtTime(int variableIndex, int timeslice, double defaultValue)
    {
      ValueHistoryType[] htypes = EntityTypeInformation?.AllHistoryTypes;
      if (timeslice < 0 || variableIndex < 0 || variableIndex > htypes.Length)
      {
        return defaultValue;
      }
      else
      {
        int start = ResultOffsets[variableIndex];
        if (htypes[variableIndex] == ValueHistoryType.Range)
        {
          // Range values start at ActiveStartIndex, so slice t is at offset + (t -
          // ActiveStartIndex); offset 20, start 5 and slice 8 read index 23. A slice before the
          // window returns defaultValue, and one past the array returns NaN.
          int idx = start + (timeslice - ActiveStartIndex);
          // Call out of bounds condition and will set val to default
          if (idx < start) // will be < 0 "idx" not "start"
            return defaultValue;
          if (idx >= ResultsValues.Length)
            return double.NaN;
          var val = ResultsValues[idx];
          return ResultsValues[idx];
        }
        else
        {
          // Constant variables ignore the timeslice.
          return ResultsValues[start];
        }
      }
    }

    /// <summary>
    /// First stored value, which for a Range variable is the value at ActiveStartIndex; NaN when
    /// the offset lies past the array.
    /// </summary>
    public double GetFirstValue(int variableIndex)
    {
      ValueHistoryType[] htypes = EntityTypeInformation?.AllHistoryTypes;
      if (variableIndex < 0 || variableIndex > htypes.Length)
      {
        return double.NaN;
      }
      else
      {
        int start = ResultOffsets[variableIndex];
        if (start >= ResultsValues.Length)
          return double.NaN;
        return ResultsValues[start];
      }

    }

    // ReSharper disable once InconsistentNaming
    public double DelayInformation(double delay, double earlyvalue, int savedvariableIndex)
    {
      // Converts the delay into a count of time slices and looks back that far; a delay of 3 with
      // step 0.5 is 6 slices, so at slice 10 it reads slice 4.
      double units = delay / this.MyRuntimeModel.RTModel_RelativeTimeStep;
      // The cast truncates toward zero, so a lookback landing between -1 and 0 becomes slice 0
      // instead of returning the early value.
      int tsindex = (int)(this.MyRuntimeModel.RTModel_CurrentTimeSlice - units);
      if (tsindex < 0)
      {
        return earlyvalue;
      }
      // Slices at or beyond NumberOfTimeSlices also fall back to earlyvalue.
      if (tsindex < this.MyRuntimeModel.RTModel_NumberOfTimeSlices)
      {
        return GetValueAtTime(savedvariableIndex, tsindex, earlyvalue);
      }
      else
      {
        return earlyvalue;
      }
    }

    // Without the early value, just do like we do in the DelayForward
    // ReSharper disable once InconsistentNaming
    public double DelayInformation(double delay, int savedvariableIndex)
    {
      // Same lookback as the overload above, but before the run the fallback is the variable's
      // first stored value, and a slice at or past NumberOfTimeSlices gives NaN.
      double units = delay / this.MyRuntimeModel.RTModel_RelativeTimeStep;
      int tsindex = (int)(this.MyRuntimeModel.RTModel_CurrentTimeSlice - units);
      double earlyvalue = GetFirstValue(savedvariableIndex);
      if (tsindex < 0)
      {
        return earlyvalue;
      }
      if (tsindex < this.MyRuntimeModel.RTModel_NumberOfTimeSlices)
      {
        return GetValueAtTime(savedvariableIndex, tsindex, earlyvalue);
      }
      else
      {
        return Double.NaN;
      }
    }

    // ReSharper disable once InconsistentNaming
    public double INITIAL(int savedvariableindex)
    {
      // The initial value is read as the variable's first stored value.
      return GetFirstValue(savedvariableindex);
    }

    public virtual VE_EntityTypeBase GetFirstEntityByType()
    {
      return null;
    }

    public virtual bool AddNew(uint EUID, VE_EntityTypeBase etBase)
    {
      return false;
    }

    public virtual VE_EntityTypeBase GetEntityOrNull(uint EUID)
    {
      return null;
    }

    public virtual string MemberTypeName
    {
      get { return null; }
    }

    public virtual Type GetCollectedType()
    {
      return null;
    }

    public bool NoResetRequired()
    {
      return true;
    }

    public virtual int NumberOfKeyAttributes()
    {
      // This is the core value for this type of entity.  Identified as the single 
      // attribute that represents an Entity that does not have a parent or hierarchy
      return 0;
    }

    public virtual void StoreStocksToResults()
    {

    }

    public virtual void StoreVariablesToResults()
    {
    }



    public virtual void InitialEquations()
    {

    }

    /// <summary>
    /// The base returns false; InitialCreateReferences passes on whatever an override reports.
    /// </summary>
    public virtual bool InitializeReferences()
    {
      return false;
    }

    /// <summary>
    /// CreateActionIsOngoing is true while InitializeReferences runs, so code reading the flag
    /// during that call sees true; the flag is cleared only when the call returns normally.
    /// </summary>
    public bool InitialCreateReferences()
    {
      CreateActionIsOngoing = true;
      bool returnVal = InitializeReferences();
      CreateActionIsOngoing = false;
      return returnVal;
    }

    public bool ReferencesAreOK { get; set; }

    #region Hybrid Helpers

    /// <summary>
    /// Writes directly into m_lookupTables, which must already hold an entry at idx; this is the
    /// only setter in this block that acts without an override.
    /// </summary>
    public void SetLookup(int idx, IProcessedLookupTable processedLookupTable)
    {
      m_lookupTables[idx].SetProcessedLookupTable(processedLookupTable);
    }

    public void SetVariable(int idx, double value)
    {
      SetValue(idx, value);
    }

    public virtual void SetVariable(int idx, Func<double> val)
    {
    }

    public virtual void SetValue(int idx, double value)
    {
    }

    public virtual void SetAttribute(int idx, string value)
    {
    }

    public virtual void SetAttribute(int idx, int value)
    {
    }

    /// <summary>
    /// The double is passed on as text from ToString, which uses the current culture's number
    /// format.
    /// </summary>
    public void SetAttribute(int idx, double value)
    {
      SetAttribute(idx, value.ToString());
    }

    public virtual void ProcessLocalInitializationGroup()
    {
    }

    #endregion

    public virtual uint GetEntityUID()
    {
      return 0;
    }

    public virtual bool IsMemberOf(VE_EntityTypeBase member)
    {
      return false;
    }

    public virtual int GetCategory(double value)
    {
      return 0;
    }

    public virtual void BuildCategoryTable()
    {
    }

    public virtual bool Contains(uint valueidx)
    {
      return false;
    }

    public virtual void AddToSubCollections()
    {

    }
    /// <summary>
    /// Only for use after executing the timeless input data hack, which is a little odd because
    /// it resets the values to be in the right collections. Only for timeless data, which is
    /// why it is called just after the PopulateCollections method.
    /// </summary>
    public virtual void ChangeSubCollections()
    {

    }


    public virtual void RemoveFromSubCollections()
    {

    }

    // ReSharper disable once InconsistentNaming
    public virtual void FlowsUpdateStocks()
    {
    }

    public virtual void ResetOffsets()
    {
    }
    public virtual VE_EntityAttribute GetSingleKeyAttribute()
    {
      return null;
    }
    /// <summary>
    /// The base returns -1; ConfigureInternals uses this value as the main-collection index.
    /// </summary>
    public virtual int MainCollectionIndex()
    {
      return -1;
    }

    #region Output count override support

    /// <summary>
    /// A base entity counts as 1.
    /// </summary>
    public virtual double GetCount()
    {
      return 1;
    }

    #endregion
    #region DateTime interpretation function
    [VentityFuncSpec("DateTimeForString",
      "Returns a long integer that represents the date and time in the string passed into the function.",
      ObjectIdentifierType.Numerical)]
    public long datetimeforstring(string datetime)
    {
      // Lowercase entry point registered through VentityFuncSpec; it only forwards to
      // DateTimeForString.
      return DateTimeForString(datetime);
    }

    public long DateTimeForString(string datetime)
    {
      DateTime outParam;
      // Parsed with the current culture, treating strings without zone information as local time;
      // the result is Ticks, counted in 100-nanosecond units from DateTime.MinValue.
      if (DateTime.TryParse(datetime, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out outParam))
      {
        return outParam.Ticks;
      }

      var message = string.Format("Attempt to parse string \"{0}\" as a DateTime failed.", datetime);
      // A failed parse logs an error with Fatal status but still returns a value,
      // DateTime.MinValue.Ticks, which is 0.
      MyRuntimeModel.AddError(new VModelRuntimeError(VErrorStatus.Fatal, message, this));

      return DateTime.MinValue.Ticks;
    }
    #endregion
  }
}
