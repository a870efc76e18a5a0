/*
 * Builds time series per entity, grouped by entity type, from DataTables or from string arrays,
 * and then derives more series from them. Loading and record creation go through CreateDataEntity,
 * which makes a DataEntityTypeData the first time a type is seen and reuses an entity already
 * stored under the same key. Each variable's time/value pair is kept as a tuple keyed by variable
 * index. CreateInterpolatedVariables copies a base variable's series to its _Backwards, _Forwards
 * and _Raw companions. CalculateInterpolatedValues resamples every series onto the active time
 * control for every DataInterpolationType. Name-to-index maps come from the RuntimeContext passed
 * to the constructor, so only names known there are loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MathNet.Numerics.Statistics;
using SynoLio.DataLoaders;
using SynoLio.Naming;
using SynoLio.Utils;
using SynoLio.Variables;

namespace SynoLio.ModelInput
{
	/// <summary>
	/// Entities are stored as MapDataEntitiesByEntityTypeName[type].DataEntities[EntityKey].
	/// </summary>
	[Serializable]
	public class ModelTimeSeriesData : IModelTimeSeriesData
	{
		/// <summary>
		/// A new random identifier is made on each construction, so two instances never share one.
		/// </summary>
		public string Guid { get; }
		public Dictionary<string, int> DataEntityTypeIndexes { get; set; }
		public Dictionary<string, int> EntityTypeIndexes { get; set; }
		public Dictionary<string, Dictionary<string, int>> AttributeIndexesByEntityType { get; set; }
		public Dictionary<string, Dictionary<string, int>> VariableIndexesByEntityType { get; set; }

		public Dictionary<string, IDataEntityTypeData> MapDataEntitiesByEntityTypeName { get; set; }
		/// <summary>
		/// Counts how often each key was seen. A key's first sighting stores 1.
		/// </summary>
		public Dictionary<EntityKey, int> DuplicateEntityKeys { get; set; }
		public RuntimeContext MyRuntimeContext { get; set; }
		public IModelRunConfig MyModelRunConfig { get; set; }

		/// <summary>
		/// The entity, attribute and variable index maps are read from runtimeContext here, once.
		/// Later changes to the context's properties are not picked up.
		/// </summary>
		public ModelTimeSeriesData(RuntimeContext runtimeContext, ModelRunConfig modelRunConfig)
		{
			Guid = System.Guid.NewGuid().ToString();
			MapDataEntitiesByEntityTypeName = new Dictionary<string, IDataEntityTypeData>();
			DuplicateEntityKeys = new Dictionary<EntityKey, int>();
			MyRuntimeContext = runtimeContext;
			EntityTypeIndexes = runtimeContext.EntityTypeIndexes;
			AttributeIndexesByEntityType = runtimeContext.AttributeIndexesByEntityType;
			VariableIndexesByEntityType = runtimeContext.VariableIndexesByEntityType;
			MyModelRunConfig = modelRunConfig;
		}

		/// <summary>
		/// Calls CollectAllValuesIntoArrays on every entity of every type.
		/// </summary>
		public void FillTimeAndValueArrays()
		{
			foreach (var dataEntityType in MapDataEntitiesByEntityTypeName)
			{
				foreach (var dataEntity in dataEntityType.Value.DataEntities.Values)
				{
					dataEntity.CollectAllValuesIntoArrays();
				}
			}
		}

		/// <summary>
		/// Works on the entities of timeSeriesData, not on this instance, but takes a missing time
		/// control from MyModelRunConfig. It returns without doing anything when no time control
		/// can be found.
		/// </summary>
		public void CalculateInterpolatedValues(IModelTimeSeriesData timeSeriesData, RuntimeContext runtimeContext,
			TimeControl timeControl = null)
		{
			if (timeControl == null)
			{
				timeControl = runtimeContext?.GetActiveTimeControl(MyModelRunConfig);
			}
			if (timeControl == null)
			{
				return;
			}
			var interpTypes = Enum.GetValues(typeof(DataInterpolationType));
			foreach (var entityTypeData in timeSeriesData.MapDataEntitiesByEntityTypeName)
			{
				foreach (var dataEntity in entityTypeData.Value.DataEntities.Values)
				{
					foreach (var variableValues in dataEntity.VariableValues)
					{
						var variableIndex = variableValues.Item1;
						var timeValues = variableValues.Item2;
						var values = variableValues.Item3;
						var interpolatedData =
							new Dictionary<DataInterpolationType, double[]>();
						RawData rd;
						// Relative time series pass their numeric times directly. Calendar series
						// pass DateTime values, because their times are stored as OLE Automation
						// date numbers.
						if (timeControl.IsRelativeTime)
						{
							rd = new RawData(null, timeValues, values);
						}
						else
						{
							//convert to DateTime[] for raw data
							var timeList = new List<DateTime>();
							foreach (var timeValue in timeValues)
							{
								timeList.Add(DateTime.FromOADate(timeValue));
							}
							rd = new RawData(timeList.ToArray(), null, values);
						}
						// Every value of DataInterpolationType gets its own resampled array, so
						// the inner dictionary has one entry per enum member.
						foreach (DataInterpolationType interpType in interpTypes)
						{
							var interpolatedValues = rd.GetInterpolatedValues(interpType, timeControl);
							interpolatedData.Add(interpType, interpolatedValues);
						}
						// An earlier result for the same variable index is replaced, so it is safe
						// to run this again after the time control changes.
						if (dataEntity.VariableInterpolatedValues.ContainsKey(variableIndex))
						{
							dataEntity.VariableInterpolatedValues[variableIndex] = interpolatedData;
						}
						else
						{
							dataEntity.VariableInterpolatedValues.Add(variableIndex, interpolatedData);
						}

						// This is set once per variable, so the entity keeps the times of the last
						// tuple in VariableValues.
						dataEntity.RawDataTimes = rd.RawDataTimes.ToList();
					}
				}
			}
		}

		/// <summary>
		/// Create a record of a data entity.
		/// </summary>
		/// <param name="runtimeContext"></param>
		/// <param name="mapAttributeKeyNameKeyValue"></param>
		/// <param name="entityTypeName"></param>
		/// <param name="dataSource"></param>
		/// <param name="dataEntity"></param>
		public void CreateDataEntityRecord(RuntimeContext runtimeContext, Dictionary<string, string> mapAttributeKeyNameKeyValue, string entityTypeName, IModelDataSetFile dataSource,
			out DataEntity dataEntity)
		{
			// The output stays null when the entity type name is empty or unknown. Callers must
			// check it before use.
			dataEntity = null;
			if (string.IsNullOrEmpty(entityTypeName) || !EntityTypeIndexes.ContainsKey(entityTypeName))
			{
				return;
			}
			var entityTypeIndex = EntityTypeIndexes[entityTypeName];
			var listKeyValues = new List<string>();
			// With one key column its value is used whatever the attribute name is. With several,
			// the values are put in attribute-index order, so the resulting key does not depend on
			// dictionary order.
			if (mapAttributeKeyNameKeyValue.Count == 1)
			{
				listKeyValues.Add(mapAttributeKeyNameKeyValue.Values.ElementAt(0));
			}
			else
			{
				// Example: {B:"x", A:"y"} with A→0 and B→1 gives ["y","x"] and the name "y|x". A
				// key name missing from the map throws, and two names with the same index throw on
				// Add.
				var attributesMap = AttributeIndexesByEntityType[entityTypeName];
				var sortedKeyValues = new SortedDictionary<int, string>();
				foreach (var keyNameKeyValue in mapAttributeKeyNameKeyValue)
				{
					var keyIndex = attributesMap[keyNameKeyValue.Key];
					sortedKeyValues.Add(keyIndex, keyNameKeyValue.Value);
				}
				listKeyValues = sortedKeyValues.Values.ToList();
			}
			// Only the first three values feed the UID, while the joined name uses all of them. At
			// least one value is needed.
			var uid = CalculateUid(runtimeContext.RuntimeUIDManager, runtimeContext.RuntimeStringManager, listKeyValues);
			var uniqueString = string.Join("|", listKeyValues);
			// MinValue times make the key independent of time, so one record covers the entity
			// across all rows.
			var key = new EntityKey
			{
				Name = uniqueString,
				UId = uid,
				Time = double.MinValue,
				CalendarTime = DateTime.MinValue
			};
			if (!MapDataEntitiesByEntityTypeName.ContainsKey(entityTypeName))
			{
				var dataEntityType = CreateDataEntityType(entityTypeName, entityTypeIndex);
				MapDataEntitiesByEntityTypeName.Add(entityTypeName, dataEntityType);
			}

			// A record already stored under this key is returned as it is, and dataSource is not
			// applied to it.
			if (MapDataEntitiesByEntityTypeName[entityTypeName].DataEntities.ContainsKey(key))
			{
				dataEntity = (DataEntity)MapDataEntitiesByEntityTypeName[entityTypeName].DataEntities[key];
				return;
			}
			dataEntity = new DataEntity
			{
				EntityUID = uid,
				EntityKey = key,
				EntityTypeName = entityTypeName,
				EntityTypeIndex = entityTypeIndex,
				DataSource = dataSource,
				AttributeValues = new List<Tuple<int, double[], int[]>>(),
				VariableValues = new List<Tuple<int, double[], double[]>>(),
				VariableInterpolatedValues = new Dictionary<int, Dictionary<DataInterpolationType, double[]>>(),
				RawDataTimes = new List<int>()
			};
			MapDataEntitiesByEntityTypeName[entityTypeName].DataEntities.Add(key, dataEntity);
		}

		/// <summary>
		/// Same lookup and reuse as CreateDataEntityRecord, but it uses the caller's EntityKey as
		/// given, takes the UID from it, and leaves DataSource unset. It returns null for an empty
		/// or unknown type name.
		/// </summary>
		public DataEntity CreateDataEntity(RuntimeContext runtimeContext, EntityKey entityKey, string entityTypeName)
		{
			DataEntity dataEntity = null;
			if (string.IsNullOrEmpty(entityTypeName) || !EntityTypeIndexes.ContainsKey(entityTypeName))
			{
				return dataEntity;// Do nothing, no DataEntityTypeData defined
			}
			var entityTypeIndex = EntityTypeIndexes[entityTypeName];
			if (!MapDataEntitiesByEntityTypeName.ContainsKey(entityTypeName))
			{
				var dataEntityType = CreateDataEntityType(entityTypeName, entityTypeIndex);
				MapDataEntitiesByEntityTypeName.Add(entityTypeName, dataEntityType);
			}

			// This is potentially using a previously compiled dataEntity, and adding it on.
			if (MapDataEntitiesByEntityTypeName[entityTypeName].DataEntities.ContainsKey(entityKey))
			{
				dataEntity = (DataEntity)MapDataEntitiesByEntityTypeName[entityTypeName].DataEntities[entityKey];
			}
			else
			{
				dataEntity = new DataEntity
				{
					EntityUID = entityKey.UId,
					EntityKey = entityKey,
					EntityTypeName = entityTypeName,
					EntityTypeIndex = entityTypeIndex,
					AttributeValues = new List<Tuple<int, double[], int[]>>(),
					VariableValues = new List<Tuple<int, double[], double[]>>(),
					VariableInterpolatedValues = new Dictionary<int, Dictionary<DataInterpolationType, double[]>>(),
					RawDataTimes = new List<int>()
				};
				MapDataEntitiesByEntityTypeName[entityTypeName].DataEntities.Add(entityKey, dataEntity);
			}

			return dataEntity;
		}

		/// <summary>
		/// Copies the type's attribute and variable name→index maps and builds reverse lookups. It
		/// also links each variable to companion variables named with a _Backwards, _Forwards or
		/// _Raw suffix.
		/// </summary>
		DataEntityTypeData CreateDataEntityType(string entityTypeName, int entityTypeIndex)
		{

			var suffix = new List<string>
			{
				"Backwards", "Forwards", "Raw"
			};
			var dataEntityType = new DataEntityTypeData
			{
				Index = entityTypeIndex,
				Name = entityTypeName,
			};
			if (AttributeIndexesByEntityType.ContainsKey(entityTypeName))
			{
				var attributesMap = AttributeIndexesByEntityType[entityTypeName];
				foreach (var keyValuePair in attributesMap)
				{
					dataEntityType.AttributeNames.Add(keyValuePair.Key, keyValuePair.Value);
					// Only non-negative indexes get a reverse lookup entry.
					if (keyValuePair.Value >= 0)
					{
						dataEntityType.AttributeNameLookup.Add(keyValuePair.Value, keyValuePair.Key);
					}
				}
			}
			if (VariableIndexesByEntityType.ContainsKey(entityTypeName))
			{
				var variablesMap = VariableIndexesByEntityType[entityTypeName];
				foreach (var keyValuePair in variablesMap)
				{
					dataEntityType.VariableNames.Add(keyValuePair.Key, keyValuePair.Value);
					if (keyValuePair.Value >= 0)
					{
						dataEntityType.VariableNameLookup.Add(keyValuePair.Value,keyValuePair.Key);
					}
				}

				// Defining the derived variables for interpolation types at the creation of the data entity
				// Derived interpolated variables to be derived at the start of each model run on timeControl data
				foreach (var keyValuePair in variablesMap)
				{
					// Example: with "flow"→2 and "flow_Forwards"→5, DerivedDataVariables[2]
					// becomes [5]. Variables with no suffixed companion get no entry.
					var varName = keyValuePair.Key;
					var varNameIndex = keyValuePair.Value;
					List<int> interpolatedDataVariables = null;
					foreach (var suffixString in suffix)
					{
						// The suffixed name goes through the same normalization as user input so
						// that it matches the keys in VariableNames.
						var extension = VarNameNormalizer.FromUserInputForm(varName + "_" + suffixString, false);
						if (!dataEntityType.VariableNames.TryGetValue(extension, out var extensionVarNameIndex))
						{
							continue;
						}
						if (!dataEntityType.DerivedDataVariables.TryGetValue(varNameIndex, out interpolatedDataVariables))
						{
							interpolatedDataVariables = new List<int>();
							dataEntityType.DerivedDataVariables.Add(varNameIndex, interpolatedDataVariables);
						}
						interpolatedDataVariables?.Add(extensionVarNameIndex);
					}
				}
			}
			return dataEntityType;
		}

		/// <summary>
		/// Names that are not variables of the entity's type are ignored.
		/// </summary>
		public void AssignVariableValuesToDataEntity(DataEntity dataEntity, string field, string[] timeValues, string[] value)
		{
			var entityTypeName = dataEntity.EntityTypeName;
			var varName = VarNameNormalizer.FromUserInputForm(field, false);
			if (!VariableIndexesByEntityType.ContainsKey(entityTypeName) || !VariableIndexesByEntityType[entityTypeName].ContainsKey(varName))
			{
				return;
			}
			var varIndex = VariableIndexesByEntityType[entityTypeName][varName];
			var alreadyExists = dataEntity.VariableValues.Any(tuple => tuple.Item1 == varIndex);
			// A null or empty value array leaves any existing series for the variable unchanged.
			// Otherwise the new series replaces the old one instead of being added beside it.
			if (value != null && value.Any())
			{
				var doubleValue = ConvertAllToDouble(value);
				var doubleTimeValues = ConvertAllToDouble(timeValues);
				if (alreadyExists)
				{
					dataEntity.VariableValues.RemoveAll(tuple => tuple.Item1 == varIndex);
				}
				dataEntity.AddVariableValues(varIndex, doubleTimeValues, doubleValue);
			}
		}

		/// <summary>
		/// Attribute values are stored as string-table indexes from stringManager, not as text. The
		/// replace rule is the same as for variables.
		/// </summary>
		public void AssignAttributeValuesToDataEntity(StringManager stringManager, DataEntity dataEntity, string field, string[] timeValues, string[] value)
		{
			var entityTypeName = dataEntity.EntityTypeName;
			var attributeName = VarNameNormalizer.FromUserInputForm(field, false);
			if (!AttributeIndexesByEntityType.ContainsKey(entityTypeName) || !AttributeIndexesByEntityType[entityTypeName].ContainsKey(attributeName))
			{
				return;
			}
			var attributeIndex = AttributeIndexesByEntityType[entityTypeName][attributeName];
			var alreadyExists = dataEntity.AttributeValues.Any(tuple => tuple.Item1 == attributeIndex);
			if (value != null && value.Any())
			{
				var attributeValue = new int[value.Length];
				for (var index = 0; index < value.Length; index++)
				{
					attributeValue[index] = stringManager.GetStringIndex(value[index]);
				}
				// Unlike ConvertAllToDouble, this uses double.Parse, so a blank or non-numeric
				// time throws instead of becoming NaN.
				var timeList = Array.ConvertAll(timeValues, double.Parse);
				if (alreadyExists)
				{
					dataEntity.AttributeValues.RemoveAll(tuple=>tuple.Item1 == attributeIndex);
				}

				dataEntity.AddAttributeValues(attributeIndex, timeList, attributeValue);
			}
		}

		/// <summary>
		/// Falls back to the runtime context's active time control when none is passed.
		/// </summary>
		public void CreateInterpolatedVariables(TimeControl timeControl)
		{
			if (timeControl == null)
			{
				timeControl = MyRuntimeContext.GetActiveTimeControl(MyModelRunConfig);
			}
			var isRelative = timeControl.IsRelativeTime;
			var interpTypes = Enum.GetValues(typeof(DataInterpolationType));
			foreach (var dataEntityType in MapDataEntitiesByEntityTypeName)
			{
				if (dataEntityType.Value.DerivedDataVariables == null)
				{
					continue;
				}
				foreach (var dataEntity in dataEntityType.Value.DataEntities.Values)
				{
					// New tuples are collected first and appended after the loop, because adding
					// to VariableValues while enumerating it would throw.
					var variableValuesToConsider = new List<Tuple<int, double[], double[]>>();
					foreach (var variableValues in dataEntity.VariableValues)
					{
						var variableIndex = variableValues.Item1;
						if (!dataEntityType.Value.DerivedDataVariables.TryGetValue(variableIndex, out var dependentVarIndexList))
						{
							continue;
						}
						foreach (var dependentVarIndex in dependentVarIndexList)
						{
							// The derived tuple reuses the same time and value arrays as the base
							// variable. Each call appends again without removing tuples from an
							// earlier call.
							var returnVariableValues = new Tuple<int, double[], double[]>(dependentVarIndex, variableValues.Item2, variableValues.Item3);
							variableValuesToConsider.Add(returnVariableValues);
						}
					}

					foreach (var variableValues in variableValuesToConsider)
					{
						dataEntity.VariableValues.Add(variableValues);
					}
				}
			}
		}

		/// <summary>
		/// Maps one, two or three key strings to string indexes and then to an entity UID. With
		/// more than three, only the first three are used. An empty list throws.
		/// </summary>
		uint CalculateUid(UIDManager uidManager, StringManager stringManager, List<string> keyValuesList)
		{
			uint uid;
			if (keyValuesList.Count() == 1)
			{
				uid = uidManager.FindUID(stringManager.GetStringIndex(keyValuesList[0]));
			}
			else if (keyValuesList.Count() == 2)
			{
				uid = uidManager.FindUID(stringManager.GetStringIndex(keyValuesList[0]), stringManager.GetStringIndex(keyValuesList[1]));
			}
			else
			{
				uid = uidManager.FindUID(stringManager.GetStringIndex(keyValuesList[0]), stringManager.GetStringIndex(keyValuesList[1]), stringManager.GetStringIndex(keyValuesList[2]));
			}
			return uid;
		}

		void CalculateDuplicatesOfEntityKey(EntityKey entityKey)
		{
			if (DuplicateEntityKeys.ContainsKey(entityKey))
			{
				DuplicateEntityKeys[entityKey]++;
			}
			else
			{
				DuplicateEntityKeys.Add(entityKey, 1);
			}
		}

		/// <summary>
		/// Blank entries become NaN. Other entries are parsed with the current culture, and
		/// "Infinity" and "-Infinity" in any letter case become infinities. Any other text that
		/// fails to parse stays 0.
		/// </summary>
		static double[] ConvertAllToDouble(string[] items)
		{
			var arrayLength = items.Length;
			var values = new double[arrayLength];
			for (var i = 0; i < arrayLength; i++)
			{
				if (!string.IsNullOrWhiteSpace(items[i]))
				{
					if (double.TryParse(items[i], out var parsedValue))
					{
						values[i] = parsedValue;
					}
					else
					{
						// Handle strings like "Infinity" or "-Infinity"
						if (items[i].Equals("Infinity", StringComparison.OrdinalIgnoreCase))
						{
							values[i] = double.PositiveInfinity;
						}
						else if (items[i].Equals("-Infinity", StringComparison.OrdinalIgnoreCase))
						{
							values[i] = double.NegativeInfinity;
						}
					}
				}
				else
				{
					values[i] = double.NaN;
				}
			}
			return values;
		}

		/// <summary>
		/// Loads every table of the set with no entity type override.
		/// </summary>
		public void LoadTimeSeriesDataSet(DataSet fastInputDataSet)
		{
			foreach (DataTable fastInputDataTable in fastInputDataSet.Tables)
			{
				LoadTimeSeriesDataTable(fastInputDataTable);
			}
		}

		/// <summary>
		/// Each row adds one time point to the entity it names. The time column's value is used as
		/// the time for every attribute and variable cell in that row.
		/// </summary>
		public void LoadTimeSeriesDataTable(DataTable fastInputDataTable, string entityTypeName=null)
		{
			if (fastInputDataTable.Rows.Count < 1)
			{
				return;
			}
			var tableLoadInfo = new FastInputDataTableInfo(fastInputDataTable, MyRuntimeContext, entityTypeName);
			// A table without a time column, or without a known entity type, is skipped whole.
			if (tableLoadInfo.DateTimeIndex < 0 || tableLoadInfo.EntityTypeIndex < 0)
			{
				return;
			}
			foreach (DataRow dataRow in fastInputDataTable.Rows)
			{
				var dataEntityKey = ModelInputData.BuildDataEntityKey(dataRow, tableLoadInfo.EntityKeyColumnInfo, tableLoadInfo.NumberOfKeyColumns,
					tableLoadInfo.EntityTypeName, MyRuntimeContext);
				// Rows whose key resolves to no UID are dropped, but only when the table has key
				// columns.
				if (dataEntityKey.UId < 1 && tableLoadInfo.NumberOfKeyColumns > 0)
				{
					continue;
				}

				if (tableLoadInfo.DateTimeIndex < 0)
				{
					continue;
				}

				var timeCellString = string.Empty;
				var cellValue = dataRow[tableLoadInfo.DateTimeIndex];
				if (cellValue is DBNull)
				{
					continue;
				}
				// Numeric cells are turned to text and string cells are used as they are. Any
				// other type reaches ParseTimeValue as an empty string.
				if (cellValue is double)
				{
					timeCellString = cellValue.ToString();
				}
				else if (cellValue is string)
				{
					timeCellString = cellValue as string;
				}
				var timeString = ModelTimeUtils.ParseTimeValue(timeCellString);
				var dataEntity = CreateDataEntity(MyRuntimeContext, dataEntityKey, tableLoadInfo.EntityTypeName);
				// The normalized time string is parsed with the invariant culture.
				var currentTime = double.Parse(timeString, System.Globalization.CultureInfo.InvariantCulture);
				foreach (var dataColumnInfo in tableLoadInfo.DataColumnInfos)
				{
					var cellData = dataRow[dataColumnInfo.ColumnIndex];
					if (cellData is DBNull)
					{
						continue;
					}
					switch (dataColumnInfo.ColumnType)
					{
						case ColumnMappingType.Attribute:
							// Only string cells in non-key columns are stored as attributes. Key
							// columns already shaped the entity key.
							if (cellData is string && dataColumnInfo.KeyIndex < 0)
							{
								var cellValue1 = (string)cellData;
								var stringIndex = MyRuntimeContext.RuntimeStringManager.GetStringIndex(cellValue1);
								dataEntity.AddAttributeValue(dataColumnInfo.ItemIndex, currentTime, stringIndex);
							}
							break;

						case ColumnMappingType.Variable:
							double doubleValue;
							// Numeric cells are used directly and string cells go through
							// double.Parse. Any other type skips just this cell and moves to the
							// next column.
							if (cellData is double d)
							{
								doubleValue = d;
							}
							else if (cellData is string)
							{
								doubleValue = double.Parse((string)cellData);
							}
							else
							{
								continue;
							}
							dataEntity.AddVariableValue(dataColumnInfo.ItemIndex, currentTime, doubleValue);
							break;
					}
				}
			}
		}
	}
}
