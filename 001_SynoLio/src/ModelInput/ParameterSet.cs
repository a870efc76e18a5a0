/*
 * Holds a list of entity/variable/value parameter entries and turns them into an IModelInputData.
 * Each entry becomes an entity record at time 0 with its one field set. The time-key arrays are
 * then sorted so they can be aligned into slices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Model;
using SynoLio.Naming;

namespace SynoLio.ModelInput
{
	/// <summary>
	/// A single value of a parameter set.
	/// </summary>
	public class ParameterSetItem
	{
		public string EntityType { get; set; }
		public string EntityName { get; set; }
		public string VariableName { get; set; }
		public double ParameterValue { get; set; }

		public ParameterSetItem(string entitytype, string entityname, string variablename, double parametervalue)
		{
			EntityType = entitytype;
			EntityName = entityname;
			VariableName = variablename;
			ParameterValue = parametervalue;
		}
	}

	/// <summary>
	/// A list of parameter set items.
	/// </summary>
	public class ParameterSet
	{
		public List<ParameterSetItem> ParameterList;

		public ParameterSet()
		{
			ParameterList = new List<ParameterSetItem>();
		}

		/// <summary>
		/// Makes a new list, but it holds the same item objects, so editing an item changes both
		/// sets.
		/// </summary>
		public ParameterSet(ParameterSet parameterSet)
		{
			ParameterList = new List<ParameterSetItem>();
			foreach (var parameterSetItem in parameterSet.ParameterList)
			{
				ParameterList.Add(parameterSetItem);
			}
		}

		/// <summary>
		/// Append a parameter to the list.
		/// </summary>
		/// <param name="entitytype"></param>
		/// <param name="entityname"></param>
		/// <param name="variablename"></param>
		/// <param name="value"></param>
		public void AddParameter(string entitytype, string entityname, string variablename, double value)
		{
			var variable = new ParameterSetItem(entitytype, entityname, variablename, value);
			ParameterList.Add(variable);
		}

		/// <summary>
		/// Empty the list.
		/// </summary>
		public void ClearList()
		{
			// A new list is assigned instead of clearing the old one, so references taken earlier
			// keep their items.
			ParameterList = new List<ParameterSetItem>();
		}

		/// <summary>
		/// Produce ModelInputData from a ParameterSet.
		/// </summary>
		/// <param name="myRuntimeContext"></param>
		/// <returns></returns>
		public IModelInputData CreateModelInputData(RuntimeContext myRuntimeContext)
		{
			// Every entry is placed at relative time 0 and calendar time DateTime.MinValue, so all
			// parameters fall into the earliest time key.
			var modelInputData = new ModelInputData(myRuntimeContext);
			var time = 0.0;
			var calendarTime = DateTime.MinValue;
			foreach (var parameterSetItem in ParameterList)
			{
				var dictionaryOfKeys = new Dictionary<string, string> { { "", parameterSetItem.EntityName } };
				var normalizedEntityType = VarNameNormalizer.FromUserInputForm(parameterSetItem.EntityType, false);
				var entity = modelInputData.CreateNewFastEntityRecord(myRuntimeContext, time, calendarTime, dictionaryOfKeys
					, normalizedEntityType, 0);
				// Entries that produce no record are skipped without an error.
				if (entity == null) continue;
				// A composite name such as "a|b" is split into its key values, so the UID is built
				// from them rather than from the whole string.
				var namesList = parameterSetItem.EntityName.Split('|').ToList();
				var entityKeyUid = ModelInputData.CalculateUid(myRuntimeContext.RuntimeUIDManager, myRuntimeContext.RuntimeStringManager, namesList);
				entity.EntityUID = entityKeyUid;
				// The value is passed as text formatted with the current culture.
				modelInputData.AssignFieldValueToFastEntity(myRuntimeContext, entity, parameterSetItem.VariableName, parameterSetItem.ParameterValue.ToString());
			}
			// Both key arrays are rebuilt and sorted ascending, because AlignInputData walks them
			// in order and stops at the first key later than a slice's timestamp.
			modelInputData.SortedKeysOfMapEntitiesByTime = modelInputData.MapEntitiesByTime.Keys.ToArray();
			Array.Sort(modelInputData.SortedKeysOfMapEntitiesByTime);
			modelInputData.SortedKeysOfMapEntitiesByCalendarTime = modelInputData.MapEntitiesByCalendarTime.Keys.ToArray();
			Array.Sort(modelInputData.SortedKeysOfMapEntitiesByCalendarTime);
			return modelInputData;
		}
	}
}
