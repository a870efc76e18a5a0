/*
 * Stores input entities either built one at a time or loaded row by row from data tables, and
 * indexes each scheduled entity three ways: by entity type name, by relative time and by calendar
 * time. An entity whose time is the max-value marker or past the active time control's end goes
 * into a separate map keyed by type index and UID, and never into the time maps. Both creation
 * paths return the existing entity when its key is already stored, and count the repeat in
 * DuplicateEntityKeys. LoadFastDataTable builds a key per row with BuildEntityKey, gets or creates
 * the entity, then writes attribute, lookup table and variable values from the remaining columns.
 * The index dictionaries are taken by reference from the RuntimeContext given to the constructor,
 * so the instance and the context share them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using SynoLio.Model;
using SynoLio.Naming;
using SynoLio.Variables;

namespace SynoLio.ModelInput
{
    /// <summary>
    /// This class maintains all input data. It also contains a map between entity types and time, and DateTime keys.
    /// </summary>
    [Serializable]
    public class ModelInputData : IModelInputData
    {
        /// <summary>
        /// Set once in the constructor to a new random GUID string, so each instance gets its own
        /// value.
        /// </summary>
        public string Guid { get; }
        /// <summary>
        /// Scheduled entities grouped by entity type. AddEntityTypeToInputMap stores the normalized
        /// type name as the key, and each value's Entities dictionary is keyed by the full
        /// EntityKey, including both times.
        /// </summary>
        public Dictionary<string, IEntityTypeData> MapEntitiesByEntityTypeName { get; set; }
        /// <summary>
        /// Unscheduled entities, keyed by entity type index and then by UID only. Two rows with the
        /// same UID but different times therefore resolve to one entity here.
        /// </summary>
        public Dictionary<int, Dictionary<uint, IFastInputEntity>> MapTimelessEntitiesByEntityTypeIndex { get; set; }
        /// <summary>
        /// Relative time, then type name, then a bucket of the entities at that time. An entity
        /// with a null Time is filed under double.MinValue. Only entities that are new in
        /// MapEntitiesByEntityTypeName are added here.
        /// </summary>
        public Dictionary<double, Dictionary<string, IEntityTypeData>> MapEntitiesByTime { get; set; }
        /// <summary>
        /// Same layout as MapEntitiesByTime but keyed by calendar time. A null CalendarTime is
        /// filed under DateTime.MinValue.
        /// </summary>
        public Dictionary<DateTime, Dictionary<string, IEntityTypeData>> MapEntitiesByCalendarTime { get; set; }
        public RuntimeContext MyRuntimeContext { get; set; }
        /// <summary>
        /// Counts repeats of each key after its first occurrence, so a key that arrives three times
        /// holds 2.
        /// </summary>
        public Dictionary<EntityKey, int> DuplicateEntityKeys { get; set; }
        /// <summary>
        /// Filled from the runtime context's set in the constructor. It is its own HashSet, so
        /// later changes to the context's set do not reach it.
        /// </summary>
        public HashSet<string> SingularEntityTypes { get; set; }
        /// <summary>
        /// Maps an entity type name to its index. It is the same dictionary object as the runtime
        /// context's, not a copy.
        /// </summary>
        public Dictionary<string, int> EntityTypeIndexes { get; set; }
        //These map the attribute, variable and table function names of each entity type to the index used in fast entities of that type
        public Dictionary<string, Dictionary<string, int>> AttributeIndexesByEntityType { get; set; }
        public Dictionary<string, Dictionary<string, int>> VariableIndexesByEntityType { get; set; }
        public Dictionary<string, Dictionary<string, int>> TableFunctionsByEntityType { get; set; }
        public double[] SortedKeysOfMapEntitiesByTime { get; set; }
        public DateTime[] SortedKeysOfMapEntitiesByCalendarTime { get; set; }
        public int LastSearchedIndex { get; set; }
        public DateTime NextDateTime { get; set; }
        public bool IsNotGuiData { get; set; }

        #region Constructors
        /// <summary>
        /// All four name-to-index maps are the runtime context's own dictionaries, so lookups here
        /// see whatever the context holds at call time. Every entity map starts empty.
        /// </summary>
        public ModelInputData(RuntimeContext myRuntimeContext)
        {
            MyRuntimeContext = myRuntimeContext;
            EntityTypeIndexes = myRuntimeContext.EntityTypeIndexes;
            AttributeIndexesByEntityType = myRuntimeContext.AttributeIndexesByEntityType;
            VariableIndexesByEntityType = myRuntimeContext.VariableIndexesByEntityType;
            TableFunctionsByEntityType = myRuntimeContext.TableFunctionsByEntityType;

            Guid = System.Guid.NewGuid().ToString();
            DuplicateEntityKeys = new Dictionary<EntityKey, int>();
            MapEntitiesByEntityTypeName = new Dictionary<string, IEntityTypeData>();
            MapTimelessEntitiesByEntityTypeIndex = new Dictionary<int, Dictionary<uint, IFastInputEntity>>();
            MapEntitiesByTime = new Dictionary<double, Dictionary<string, IEntityTypeData>>();
            MapEntitiesByCalendarTime = new Dictionary<DateTime, Dictionary<string, IEntityTypeData>>();
            LastSearchedIndex = 0;
           
            SingularEntityTypes = new HashSet<string>();
            // A null singular-entity set in the context leaves SingularEntityTypes empty instead
            // of throwing.
            if(myRuntimeContext.SingularEntityHashSet!=null) SingularEntityTypes.UnionWith(MyRuntimeContext.SingularEntityHashSet);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds one warning per duplicated key to the error keeper. The message names the key as
        /// Name|Time and reports the repeat count, which excludes the first occurrence.
        /// </summary>
        private void PrintTotalDuplicatesForAllDatasources(ModelErrorKeeper errorKeeper)
        {
            foreach (KeyValuePair<EntityKey,int> kp in DuplicateEntityKeys)
            {
                string message = $"Warning: The total number of duplicates for Entity with ID {kp.Key.Name+"|"+kp.Key.Time.ToString()} is {kp.Value}.";
                VModelRuntimeError error = new VModelRuntimeError(VErrorStatus.Warning, message, this);
                errorKeeper.Add(error);
            }
        }

        /// <summary>
        /// Returns null when the type name is empty or has no index. Otherwise it derives a key
        /// name and UID from the key attribute values, defaults missing times, and either returns
        /// the already stored entity for that key or creates and registers a new one. The function
        /// is the same as AddFastInputEntity, but it builds the key itself.
        /// </summary>
        public FastInputEntity CreateNewFastEntityRecord(RuntimeContext runtimeContext, double? time, DateTime? calendarTime, Dictionary<string, string> mapAttributeKeyNameKeyValue, string entityTypeName, int dataSourceIndex)
           
        {
            FastInputEntity myFastInputEntity = null;
            if (String.IsNullOrEmpty(entityTypeName) || !EntityTypeIndexes.ContainsKey(entityTypeName)) return null;

            int entitytypeindex = EntityTypeIndexes[entityTypeName];
            uint uid;
            string keyID;
            List<string> keyValues = new List<string>();
            // With one key attribute, the UID comes straight from the UID manager, and the key
            // name is the raw value.
            if (mapAttributeKeyNameKeyValue.Count == 1)
            {
                keyValues.Add(mapAttributeKeyNameKeyValue.Values.ElementAt(0));
                keyID = mapAttributeKeyNameKeyValue.Values.ElementAt(0);
                uid = runtimeContext.RuntimeUIDManager.GetUID(keyID);
            }
            else
            {
                // Throws KeyNotFoundException if the type has no attribute map, or if a given key
                // name is not one of its attributes. Two names that share an index would make
                // SortedDictionary.Add throw.
                Dictionary<string, int> mapAttributeKeyNameIndex = AttributeIndexesByEntityType[entityTypeName];
                SortedDictionary<int, string> mapAttributeIndexKeyValue = new SortedDictionary<int, string>();
                foreach (KeyValuePair<string, string> kp in mapAttributeKeyNameKeyValue)
                {
                    //we sort the attribute and value pair by attribute index
                    int index = mapAttributeKeyNameIndex[kp.Key];
                    mapAttributeIndexKeyValue.Add(index, kp.Value);
                }
                //then we take the key values in the order of the attribute indexes
                keyValues = mapAttributeIndexKeyValue.Values.ToList();

                // An empty attribute map also lands in this branch. CalculateUid swallows the
                // index error and yields UID 0, and the key name becomes an empty string.
                uid = CalculateUid(runtimeContext.RuntimeUIDManager, runtimeContext.RuntimeStringManager, keyValues);
                keyID = String.Join("|", keyValues);   

            }
            // Missing times become 0 and DateTime.MinValue, so such keys are filed in the time
            // maps under those values rather than under the null buckets.
            if (!time.HasValue) time = 0;
            if (!calendarTime.HasValue) calendarTime = DateTime.MinValue;
            EntityKey ek = new EntityKey { Name = keyID, UId = uid, Time = time, CalendarTime = calendarTime };

            // Unscheduled keys are matched by UID alone within their type. No time index is
            // touched.
            if (IsUnscheduled(runtimeContext.ActiveTimeControl, ek))
            {
                if (!MapTimelessEntitiesByEntityTypeIndex.ContainsKey(entitytypeindex)) AddTimelessEntityTypeToInputMap(entitytypeindex);
                // A repeated UID returns the first stored entity unchanged and only bumps the
                // duplicate counter.
                if (MapTimelessEntitiesByEntityTypeIndex[entitytypeindex].ContainsKey(uid))
                {
                    CalculateDuplicatesOfEntityKey(ek);
                    myFastInputEntity = (FastInputEntity)MapTimelessEntitiesByEntityTypeIndex[entitytypeindex][uid];
                    return myFastInputEntity;
                }
                else
                {
                    myFastInputEntity = new FastInputEntity(ek, entityTypeName, entitytypeindex);
                    MapTimelessEntitiesByEntityTypeIndex[entitytypeindex].Add(uid, myFastInputEntity);
                    return myFastInputEntity;
                }

            }
            else
            {
                // The type bucket must exist before the time dictionaries run, because both of
                // them read the type's attribute and variable name maps from
                // MapEntitiesByEntityTypeName.
                if (!MapEntitiesByEntityTypeName.ContainsKey(entityTypeName)) AddEntityTypeToInputMap(entityTypeName);
                if (MapEntitiesByEntityTypeName[entityTypeName].Entities.ContainsKey(ek))
                {
                    CalculateDuplicatesOfEntityKey(ek);
                    myFastInputEntity = (FastInputEntity)MapEntitiesByEntityTypeName[entityTypeName].Entities[ek];
                    return myFastInputEntity;
                }
                else
                {
                    myFastInputEntity = new FastInputEntity(ek, entityTypeName, entitytypeindex);
                    MapEntitiesByEntityTypeName[entityTypeName].Entities.Add(ek, myFastInputEntity);
                    // The entity is already in MapEntitiesByEntityTypeName at this point.
                    // AddEntityToCalendarTimeDictionary relies on that when it rebuilds a bucket
                    // by scanning the type's entities.
                    AddEntityToTimeDictionary(myFastInputEntity);
                    AddEntityToCalendarTimeDictionary(myFastInputEntity);
                    return myFastInputEntity;
                }
            }
        }

        /// <summary>
        /// The max-value marker in either time field makes a key unscheduled whatever the time
        /// control says. Otherwise only the field matching the control's mode is compared,
        /// strictly. For example, with a relative end time of 100, Time 150 is unscheduled and Time
        /// 100 is scheduled. A null time compares false and stays scheduled, as does everything
        /// when there is no time control.
        /// </summary>
        private bool IsUnscheduled(TimeControl timeControl, EntityKey entityKey)
        {
            if (entityKey.Time==double.MaxValue || entityKey.CalendarTime==DateTime.MaxValue) return true;
            if (timeControl != null)
            {
                if (timeControl.IsRelativeTime)
                {
                    if (entityKey.Time > timeControl.RelativeEndTime)
                        return true;
                }
                else
                {
                    if (entityKey.CalendarTime > timeControl.CalendarEndTime)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Gets or creates the entity for a ready-made key, using the same unscheduled and
        /// scheduled split and the same duplicate handling as CreateNewFastEntityRecord. The time
        /// control is passed in rather than read from the runtime context.
        /// </summary>
        public FastInputEntity AddFastInputEntity(EntityKey entityKey, string entityTypeName, int entitytypeindex, TimeControl timeControl)
        {
            FastInputEntity myFastInputEntity;
            if (IsUnscheduled(timeControl, entityKey))
            {
                if (!MapTimelessEntitiesByEntityTypeIndex.ContainsKey(entitytypeindex)) AddTimelessEntityTypeToInputMap(entitytypeindex);
                if (MapTimelessEntitiesByEntityTypeIndex[entitytypeindex].ContainsKey(entityKey.UId))
                {
                    CalculateDuplicatesOfEntityKey(entityKey);
                    myFastInputEntity = (FastInputEntity)MapTimelessEntitiesByEntityTypeIndex[entitytypeindex][entityKey.UId];
                }
                else
                {
                    myFastInputEntity = new FastInputEntity(entityKey, entityTypeName, entitytypeindex);
                    MapTimelessEntitiesByEntityTypeIndex[entitytypeindex].Add(entityKey.UId, myFastInputEntity);
                }

            }
            else
            {
                // The entity type's bucket is created on first use, so this check must stay before
                // the Entities lookup.
                if (!MapEntitiesByEntityTypeName.ContainsKey(entityTypeName)) AddEntityTypeToInputMap(entityTypeName);
                if (MapEntitiesByEntityTypeName[entityTypeName].Entities.ContainsKey(entityKey))
                {
                    CalculateDuplicatesOfEntityKey(entityKey);
                    myFastInputEntity = (FastInputEntity)MapEntitiesByEntityTypeName[entityTypeName].Entities[entityKey];
                }
                else
                {
                    myFastInputEntity = new FastInputEntity(entityKey, entityTypeName, entitytypeindex);
                    MapEntitiesByEntityTypeName[entityTypeName].Entities.Add(entityKey, myFastInputEntity);
                    AddEntityToTimeDictionary(myFastInputEntity);
                    AddEntityToCalendarTimeDictionary(myFastInputEntity);
                }
            }
            return myFastInputEntity;
        }
        /// <summary>
        /// The normalized name is used both to find the index and as the map key. The
        /// EntityTypeData keeps the raw name, and its name maps are looked up with the raw name.
        /// Throws if the normalized name has no index or is already in the map.
        /// </summary>
        public int AddEntityTypeToInputMap(String entityTypeName)
        {
            string entityTypeNormalizedName = VarNameNormalizer.FromUserInputForm(entityTypeName, false);
            int entitytypeindex = this.EntityTypeIndexes[entityTypeNormalizedName];
            EntityTypeData newEntityTypeRecord = CreateEntityTypeData(entityTypeName, entitytypeindex);
            MapEntitiesByEntityTypeName.Add(entityTypeNormalizedName, newEntityTypeRecord);

            return entitytypeindex;
        }
        /// <summary>
        /// Throws on an existing index, so callers check ContainsKey before calling it.
        /// </summary>
        public int AddTimelessEntityTypeToInputMap(int entityTypeIndex)
        {
            MapTimelessEntitiesByEntityTypeIndex.Add(entityTypeIndex, new Dictionary<uint, IFastInputEntity>());
            return entityTypeIndex;
        }
        /// <summary>
        /// The first repeat stores 1 and each further repeat adds 1. The original occurrence is
        /// never counted.
        /// </summary>
        private void CalculateDuplicatesOfEntityKey(EntityKey entityKey)
        {
            if (DuplicateEntityKeys.ContainsKey(entityKey))
            {
                DuplicateEntityKeys[entityKey]++;
                return;
            }
            DuplicateEntityKeys.Add(entityKey, 1);
        }
        /// <summary>
        /// Each name map is attached only if the type has one. The maps are the shared runtime
        /// dictionaries, so the record reflects later changes to them.
        /// </summary>
        private EntityTypeData CreateEntityTypeData(string entityTypeName, int entityTypeIndex)
        {
            EntityTypeData newEntityTypeData = new EntityTypeData
            {
                Index = entityTypeIndex,
                Name = entityTypeName
            };
            if (AttributeIndexesByEntityType.ContainsKey(entityTypeName)) newEntityTypeData.AttributeNames = AttributeIndexesByEntityType[entityTypeName];
            if (VariableIndexesByEntityType.ContainsKey(entityTypeName)) newEntityTypeData.VariableNames = VariableIndexesByEntityType[entityTypeName];
            if (TableFunctionsByEntityType.ContainsKey(entityTypeName)) newEntityTypeData.TableFunctionNames = TableFunctionsByEntityType[entityTypeName];
            return newEntityTypeData;
        }
        /// <summary>
        /// Files an entity under its Time, using double.MinValue when Time is null, and under its
        /// type name. The type's bucket is created on first use with the type's attribute and
        /// variable name maps. Adding the same key twice is ignored.
        /// </summary>
        private void AddEntityToTimeDictionary(FastInputEntity fastInputEntity)
        {
            double timeKey = double.MinValue;
            if (fastInputEntity.Time != null) timeKey = (double)fastInputEntity.Time;

            string entityTypeName = fastInputEntity.EntityTypeName;
            if (!MapEntitiesByTime.ContainsKey(timeKey))
                MapEntitiesByTime.Add(timeKey, new Dictionary<string, IEntityTypeData>());

            Dictionary<string, IEntityTypeData> mapEntitiesByTimeValue = MapEntitiesByTime[timeKey];
            if (!mapEntitiesByTimeValue.ContainsKey(entityTypeName))
            {
                // The per-time bucket gets only the attribute and variable name maps. Index, Name
                // and TableFunctionNames are left at their defaults.
                IEntityTypeData newEntitiesByTimeTypeData = new EntityTypeData
                {
                    AttributeNames = MapEntitiesByEntityTypeName[entityTypeName].AttributeNames,
                    VariableNames = MapEntitiesByEntityTypeName[entityTypeName].VariableNames
                };
                mapEntitiesByTimeValue.Add(entityTypeName, newEntitiesByTimeTypeData);
            }

            Dictionary<EntityKey, IFastInputEntity> entitiesByTime = mapEntitiesByTimeValue[entityTypeName].Entities;
            if (!entitiesByTime.ContainsKey(fastInputEntity.EntityKey))
                entitiesByTime.Add(fastInputEntity.EntityKey, fastInputEntity);
        }

        /// <summary>
        /// Builds a new bucket by scanning every entity of the type and keeping those whose Time
        /// equals timeKey. A null Time matches only double.MinValue. The cost grows with the number
        /// of entities of that type.
        /// </summary>
        private IEntityTypeData FindTypeDataByTimeKey(FastInputEntity fastInputEntity, double timeKey)
        {
            IEntityTypeData castedEntitiesByTimeTypeData = new EntityTypeData();
            castedEntitiesByTimeTypeData.AttributeNames = MapEntitiesByEntityTypeName[fastInputEntity.EntityTypeName].AttributeNames;
            castedEntitiesByTimeTypeData.VariableNames = MapEntitiesByEntityTypeName[fastInputEntity.EntityTypeName].VariableNames;
            //search loop for entity
            foreach (KeyValuePair<EntityKey, IFastInputEntity> kp in MapEntitiesByEntityTypeName[fastInputEntity.EntityTypeName].Entities)
            {
                if (kp.Value.Time == null && timeKey.Equals(double.MinValue))
                {
                    castedEntitiesByTimeTypeData.Entities.Add(kp.Key, kp.Value);
                }
                else if (kp.Value.Time.Equals(timeKey))
                {
                    castedEntitiesByTimeTypeData.Entities.Add(kp.Key, kp.Value);
                }
            }
            return castedEntitiesByTimeTypeData;
        }

        /// <summary>
        /// When the calendar key or its type bucket is new, the bucket is built by a full scan of
        /// the type's entities rather than by adding only this one. The scan picks up the new
        /// entity because callers insert it into MapEntitiesByEntityTypeName first. Existing
        /// buckets just add the key if it is absent.
        /// </summary>
        private void AddEntityToCalendarTimeDictionary(FastInputEntity fastInputEntity)
        {
            DateTime calendarTimeKey = DateTime.MinValue;
            if (fastInputEntity.CalendarTime != null) calendarTimeKey = (DateTime)fastInputEntity.CalendarTime;

            if (MapEntitiesByCalendarTime.ContainsKey(calendarTimeKey))
            {
                Dictionary<string, IEntityTypeData> mapEntitiesByCalendarTimeValue = MapEntitiesByCalendarTime[calendarTimeKey];
                if (mapEntitiesByCalendarTimeValue.ContainsKey(fastInputEntity.EntityTypeName))
                {
                    Dictionary<EntityKey, IFastInputEntity> entitiesByCalendarTime = mapEntitiesByCalendarTimeValue[fastInputEntity.EntityTypeName].Entities;
                    if (!entitiesByCalendarTime.ContainsKey(fastInputEntity.EntityKey))
                        entitiesByCalendarTime.Add(fastInputEntity.EntityKey, fastInputEntity);

                }
                else
                {
                    IEntityTypeData castedEntitiesByCalendarTimeTypeData = FindTypeDataByCalendarTimeKey(fastInputEntity, calendarTimeKey);
                    mapEntitiesByCalendarTimeValue.Add(fastInputEntity.EntityTypeName, castedEntitiesByCalendarTimeTypeData);
                }

            }
            else
            {
                Dictionary<string, IEntityTypeData> newMapEntitiesByCalendarTimeValue = new Dictionary<string, IEntityTypeData>();
                IEntityTypeData newCastedEntitiesByCalendarTimeTypeData = FindTypeDataByCalendarTimeKey(fastInputEntity, calendarTimeKey);

                newMapEntitiesByCalendarTimeValue.Add(fastInputEntity.EntityTypeName, newCastedEntitiesByCalendarTimeTypeData);
                MapEntitiesByCalendarTime.Add(calendarTimeKey, newMapEntitiesByCalendarTimeValue);
            }
        }

        /// <summary>
        /// Calendar-time counterpart of FindTypeDataByTimeKey. It matches on CalendarTime, and a
        /// null value matches only DateTime.MinValue.
        /// </summary>
        private IEntityTypeData FindTypeDataByCalendarTimeKey(FastInputEntity fastInputEntity, DateTime calendarTimeKey)
        {
            IEntityTypeData castedEntitiesByCalendarTimeTypeData = new EntityTypeData();
            castedEntitiesByCalendarTimeTypeData.AttributeNames = MapEntitiesByEntityTypeName[fastInputEntity.EntityTypeName].AttributeNames;
            castedEntitiesByCalendarTimeTypeData.VariableNames = MapEntitiesByEntityTypeName[fastInputEntity.EntityTypeName].VariableNames;
            //search loop for entity
            foreach (KeyValuePair<EntityKey, IFastInputEntity> kp in MapEntitiesByEntityTypeName[fastInputEntity.EntityTypeName].Entities)
            {
                if (kp.Value.CalendarTime == null && calendarTimeKey.Equals(DateTime.MinValue))
                {
                    castedEntitiesByCalendarTimeTypeData.Entities.Add(kp.Key, kp.Value);
                }
                else if (kp.Value.CalendarTime.Equals(calendarTimeKey))
                {
                    castedEntitiesByCalendarTimeTypeData.Entities.Add(kp.Key, kp.Value);
                }
            }
            return castedEntitiesByCalendarTimeTypeData;
        }
        /// <summary>
        /// One value is resolved by string through GetUID. Two or three values are first turned
        /// into string indexes and then combined by FindUID. Lists longer than three use only their
        /// first three values. Any exception, including an empty list, is swallowed and returns 0,
        /// which callers treat as no UID.
        /// </summary>
        public static uint CalculateUid(UIDManager myUIDManager, StringManager myStringManager, List<string> keyValuesList)
        {
            uint uid = 0;
            try
            {
                if (keyValuesList.Count() == 1)
                {
                    uid = myUIDManager.GetUID(keyValuesList[0]);
                }
                else if (keyValuesList.Count() == 2)  //users input two key attribute values
                {
                    uid = myUIDManager.FindUID(myStringManager.GetStringIndex(keyValuesList[0]), myStringManager.GetStringIndex(keyValuesList[1]));
                }
                else
                {
                    uid = myUIDManager.FindUID(myStringManager.GetStringIndex(keyValuesList[0]), myStringManager.GetStringIndex(keyValuesList[1]), myStringManager.GetStringIndex(keyValuesList[2]));
                }
            }
            catch (Exception )
            {
            }
            return uid;
        }

        /// <summary>
        /// The field is normalized and then tried as an attribute, then as a table function, then
        /// as a variable. Only the first map that knows the name receives the value, and an unknown
        /// field changes nothing. The lookup uses the entity's own type name as the map key.
        /// </summary>
        public void AssignFieldValueToFastEntity(RuntimeContext runtimeContext, FastInputEntity fastInputEntity, string field, string value)
        {
            string entityTypeName = fastInputEntity.EntityTypeName;
            string normalizedField = VarNameNormalizer.FromUserInputForm(field, false);
            //set entity attribute values
            if (AttributeIndexesByEntityType.ContainsKey(entityTypeName) && AttributeIndexesByEntityType[entityTypeName].ContainsKey(normalizedField))
            {
                int attributeIndex = AttributeIndexesByEntityType[entityTypeName][normalizedField];
                // An attribute index keeps a single value, so any earlier value for it is removed
                // before the new string index is added.
                if (fastInputEntity.AttributeValues.Any(tuple => tuple.Item1 == attributeIndex))
                {
                    fastInputEntity.AttributeValues.RemoveAll(tuple => tuple.Item1 == attributeIndex);
                }
                int stringIndex = runtimeContext.RuntimeStringManager.GetStringIndex(value);
                fastInputEntity.AddAttribute(attributeIndex, stringIndex);
            }

            //entity table functions
            else if (TableFunctionsByEntityType.ContainsKey(entityTypeName) && TableFunctionsByEntityType[entityTypeName].ContainsKey(normalizedField))
            {
                AddTableFunction(entityTypeName, fastInputEntity, normalizedField, value);
            }

            //set entity variable values
            else if (VariableIndexesByEntityType.ContainsKey(entityTypeName) && VariableIndexesByEntityType[entityTypeName].ContainsKey(normalizedField))
            {
                int variableIndex = VariableIndexesByEntityType[entityTypeName][normalizedField];
                // The check is taken before parsing, so an existing value is removed only when a
                // new one is about to replace it.
                bool hasVariableValue = fastInputEntity.VariableValues.Any(tuple => tuple.Item1 == variableIndex);

                // A blank value, or one that neither parses nor is an infinity word, leaves the
                // existing variable value in place.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    bool isValueSet = false;
                    double dValue;
                    // Double.TryParse uses the current culture, so the decimal separator follows
                    // the thread's settings.
                    if (Double.TryParse(value, out dValue))
                    {
                        isValueSet = true;
                    }
                    else if (value.Equals("Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        dValue = double.PositiveInfinity;
                        isValueSet = true;
                    }
                    else if (value.Equals("-Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        dValue = double.NegativeInfinity;
                        isValueSet = true;
                    }

                    if (isValueSet)
                    {
                        if (hasVariableValue)
                        {
                            fastInputEntity.VariableValues.RemoveAll(tuple => tuple.Item1 == variableIndex);
                        }

                        fastInputEntity.AddVariableValue(variableIndex, dValue);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts two formats and replaces the stored table only when at least one pair parses.
        /// The first format is parenthesized pairs such as "(1,2) (3, 4.5)", giving x [1,3] and y
        /// [2,4.5]. The second is a flat list whose first half holds the x values and whose second
        /// half holds the y values.
        /// </summary>
        private void AddTableFunction(string entityTypeName, FastInputEntity fastInputEntity, string normalizedField, string value)
        {
            int tableFunctionIndex = TableFunctionsByEntityType[entityTypeName][normalizedField];
            bool hasTableFunctionValue = fastInputEntity.TableFunctionValues.Any(tuple => tuple.Item1 == tableFunctionIndex);

            if (value.Contains("("))
            {
                List<double> xValues = new List<double>();
                List<double> yValues = new List<double>();
                // The pattern allows only digits, decimal points, commas and whitespace inside the
                // parentheses, so signed or exponent numbers produce no match.
                var regExForTuples = new Regex(@"\((\s*\d+(\.\d*)?|\.\d+|\s*,\s*)+\s*\)");
                foreach (var match in regExForTuples.Matches(value))
                {
                    // The surrounding parentheses are stripped before splitting. Values after the
                    // second one in a tuple are ignored.
                    var splittedTuple = match.ToString().Substring(1, match.ToString().Length - 2).Split(',');
                    if (splittedTuple.Length > 1 && !string.IsNullOrEmpty(splittedTuple[0]) && !string.IsNullOrEmpty(splittedTuple[1]))
                    {
                        double xTupleValue;
                        double yTupleValue;
                        // A pair is kept only if both sides parse, so the x and y lists stay the
                        // same length and stay aligned.
                        if (double.TryParse(splittedTuple[0].Trim(), out xTupleValue) &&
                           double.TryParse(splittedTuple[1].Trim(), out yTupleValue))
                        {
                            xValues.Add(xTupleValue);
                            yValues.Add(yTupleValue);
                        }
                    }
                }//end of the for loop
                if (xValues.Any() && yValues.Any())
                {
                    if (hasTableFunctionValue)
                    {
                        fastInputEntity.TableFunctionValues.RemoveAll(tuple => tuple.Item1 == tableFunctionIndex);
                    }
                    fastInputEntity.AddLookUpTableValue(tableFunctionIndex, xValues.ToArray(), yValues.ToArray());
                }
            }//end of if
            else
            {
                List<string> lookupValues = value.Split(',').ToList<string>();
                int count = lookupValues.Count;
                // An odd number of items skips the whole value. For example, "1,2,3,10,20,30" has
                // 6 items and pairs index i with i+3, giving (1,10), (2,20) and (3,30).
                if (count % 2 == 0)
                {
                    List<double> xValues = new List<double>();
                    List<double> yValues = new List<double>();
                    for (int i = 0; i < count / 2; i++)
                    {
                        int x = i; int y = i + count / 2;
                        if (!string.IsNullOrEmpty(lookupValues[x]) && !string.IsNullOrEmpty(lookupValues[y]))
                        {
                            double xTupleValue;
                            double yTupleValue;
                            if (double.TryParse(lookupValues[x].Trim(), out xTupleValue) &&
                               double.TryParse(lookupValues[y].Trim(), out yTupleValue))
                            {
                                xValues.Add(xTupleValue);
                                yValues.Add(yTupleValue);
                            }
                        }
                    }//end of for loop
                    if (xValues.Any() && yValues.Any())
                    {
                        if (hasTableFunctionValue)
                        {
                            fastInputEntity.TableFunctionValues.RemoveAll(tuple => tuple.Item1 == tableFunctionIndex);
                        }
                        fastInputEntity.AddLookUpTableValue(tableFunctionIndex, xValues.ToArray(), yValues.ToArray());
                    }
                }
            }//end of else
        }
        /// <summary>
        /// Loads every table in the set in order, each through LoadFastDataTable with the same
        /// runtime context.
        /// </summary>
        public void LoadFastDataSet(DataSet fastInputDataSet, RuntimeContext runtimeContext)
        {
            MyRuntimeContext = runtimeContext;
            foreach (DataTable fastInputDataTable in fastInputDataSet.Tables)
            {
                LoadFastDataTable(fastInputDataTable,runtimeContext);
            }
        }
        /// <summary>
        /// this function basically loads the entity attributes and variables into the relevant fastinputentity and entitytypedata objects
        /// </summary>
        /// <param name="fastInputDataTable"></param>
        /// <param name="runtimeContext"></param>
        public void LoadFastDataTable(DataTable fastInputDataTable, RuntimeContext runtimeContext)
        {
            // The context is stored before anything else, because the rest of the method reads the
            // string manager, UID manager and time control through MyRuntimeContext.
            MyRuntimeContext = runtimeContext;
            if (fastInputDataTable.Rows.Count < 1) return;

            FastInputDataTableInfo fastInputDataTableInfo = new FastInputDataTableInfo(fastInputDataTable, MyRuntimeContext, null);
            // A table whose entity type cannot be resolved is skipped entirely.
            if (fastInputDataTableInfo.EntityTypeIndex < 0) return;

            foreach (DataRow dataRow in fastInputDataTable.Rows)
            {
                // Tables with no key columns produce UID 0 and the type name as the key name.
                // Their rows therefore share one key for each time value.
                EntityKey entityKey = BuildEntityKey(dataRow, fastInputDataTableInfo.EntityKeyColumnInfo, fastInputDataTableInfo.NumberOfKeyColumns, fastInputDataTableInfo.EntityTypeName, MyRuntimeContext);
                //the entity key is based only on the key columns (columns marked with a *)
                //rows without a valid key are skipped
                if (entityKey.UId < 1 && fastInputDataTableInfo.NumberOfKeyColumns > 0) continue;
                // A row whose key already exists writes its column values into the stored entity
                // instead of creating a new one.
                FastInputEntity fastInputEntity = AddFastInputEntity(entityKey, fastInputDataTableInfo.EntityTypeName, fastInputDataTableInfo.EntityTypeIndex, MyRuntimeContext.ActiveTimeControl);
                foreach (DataColumnInfo dataColumnInfo in fastInputDataTableInfo.DataColumnInfos)
                {
                    // DBNull cells leave the entity untouched. Inside this switch, continue simply
                    // moves on to the next column.
                    object columnValue = dataRow[dataColumnInfo.ColumnIndex];
                    if (columnValue is DBNull) continue;
                    switch (dataColumnInfo.ColumnType)
                    {
                        case ColumnMappingType.Other:
                            continue;
                        case ColumnMappingType.Attribute:

                            // The direct cast throws InvalidCastException if an attribute cell
                            // holds a value that is not a string.
                            string strValue = (string)columnValue;
                            if (string.IsNullOrEmpty(strValue)) continue;
                            int stringIndex = MyRuntimeContext.RuntimeStringManager.GetStringIndex(strValue);
                            fastInputEntity.AddAttribute(dataColumnInfo.ItemIndex, stringIndex);
                            break;

                        case ColumnMappingType.LookupTable:
                            if (!(columnValue is string)) continue;
                            strValue = (string)columnValue;
                            // The column name is used as the field name here, so normalization and
                            // the attribute, then table function, then variable order in
                            // AssignFieldValueToFastEntity apply.
                            AssignFieldValueToFastEntity(MyRuntimeContext, fastInputEntity, dataColumnInfo.ColumnName, strValue);
                            break;

                        case ColumnMappingType.Variable:
                            if (columnValue is double)
                            {
                                fastInputEntity.AddVariableValue(dataColumnInfo.ItemIndex, (double)columnValue);
                            }
                            else if(columnValue is string)
                            {
                                string tempstringvalue = columnValue as String;
                                if (!string.IsNullOrEmpty(tempstringvalue))
                                {
                                    // Unlike AssignFieldValueToFastEntity, this uses double.Parse,
                                    // so text that is not a number throws FormatException and
                                    // stops the load. Cell types other than double and string are
                                    // ignored.
                                    double doubleValue = double.Parse(tempstringvalue);
                                    fastInputEntity.AddVariableValue(dataColumnInfo.ItemIndex, doubleValue);
                                }   
                            }
                            break;

                        default:
                            continue;
                    }
                }
            }
        }
        /// <summary>
        /// Key attribute values are placed at their KeyIndex slot, and time columns set the
        /// relative or calendar time. The slots are then combined into a UID and a name joined with
        /// "|". Columns are read in list order, so a later time column overwrites an earlier one.
        /// Empty key cells leave their slot as index 0 and a null name.
        /// </summary>
        public static EntityKey BuildEntityKey(DataRow dataRow, List<DataColumnInfo> entitykeyColumnInfos, int numberofkeycolumns, 
            string entitytypename, RuntimeContext runtimeContext)
        {
            
            int[] keyStringIndexes = new int[numberofkeycolumns];
            string[] keyStrings = new string[numberofkeycolumns];
            double time = 0;
            DateTime calendarTime = DateTime.MinValue;

            foreach (DataColumnInfo dataColumnInfo in entitykeyColumnInfos)
            {
                switch (dataColumnInfo.ColumnType)
                {
                    case ColumnMappingType.Attribute:
                        if (dataColumnInfo.KeyIndex >= 0)
                        {
                            var columnValue = dataRow[dataColumnInfo.ColumnIndex];
                            string strValue = string.Empty;
                            if (!(columnValue is DBNull))
                            {
                                strValue = (string)columnValue;
                            }
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                int stringIndex = runtimeContext.RuntimeStringManager.GetStringIndex(strValue);
                                // A KeyIndex at or above numberofkeycolumns throws
                                // IndexOutOfRangeException.
                                keyStringIndexes[dataColumnInfo.KeyIndex] = stringIndex;
                                keyStrings[dataColumnInfo.KeyIndex] = strValue;
                            }
                        }
                        break;
                    case ColumnMappingType.CalendarTime:
                        var calendarTimeValue = dataRow[dataColumnInfo.ColumnIndex];
                        if (calendarTimeValue is DateTime)
                        {
                            calendarTime = (DateTime)calendarTimeValue;
                        }
                        else if(calendarTimeValue is string)
                        {
                            // A failed parse sets calendarTime to DateTime.MinValue, the default
                            // for DateTime.
                            DateTime.TryParse((string)calendarTimeValue, out calendarTime);
                        }
                        break;
                    case ColumnMappingType.DateTime:
                        var columnDateTimeValue = dataRow[dataColumnInfo.ColumnIndex];
                        if (columnDateTimeValue is string)
                        {
                            string strValue = (string)columnDateTimeValue;
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // A string is tried as a number first and only then as a date. For
                                // example, "12.5" sets time to 12.5, while a date string leaves
                                // time at 0 and sets calendarTime.
                                if (!Double.TryParse(strValue, out time))
                                {
                                    DateTime.TryParse(strValue, out calendarTime);
                                }
                            }
                        }
                        else if (columnDateTimeValue is DateTime)
                        {
                            calendarTime = (DateTime)columnDateTimeValue;
                        }
                        else if (columnDateTimeValue is double)
                        {
                            time = (double)columnDateTimeValue;
                        }
                        break;
                    case ColumnMappingType.RelativeTime:
                        var columnRelativeTimeValue = dataRow[dataColumnInfo.ColumnIndex];
                        if (columnRelativeTimeValue is double)
                        {
                            time = (double)columnRelativeTimeValue;
                        }
                        else if (columnRelativeTimeValue is string)
                        {
                            // A failed parse sets time to 0.
                            double.TryParse((string)columnRelativeTimeValue, out time);
                        }
                        break;
                    case ColumnMappingType.Enabled:
                        break;
                }
            }

            uint entityKeyIndex = 0;
            string entityName=null;
            // With one key column the string index itself is the UID. An empty key therefore gives
            // UID 0, and LoadFastDataTable skips the row. More than four key columns match no case
            // and leave UID 0 and the name null.
            switch (numberofkeycolumns)
            {
                case 0:
                    entityName = entitytypename;
                    break;
                case 1:
                    entityKeyIndex = (uint)keyStringIndexes[0];
                    entityName = keyStrings[0];
                    break;
                case 2:
                    entityKeyIndex = runtimeContext.RuntimeUIDManager.FindUID(keyStringIndexes[0], keyStringIndexes[1]);
                    entityName = keyStrings[0]+"|"+ keyStrings[1];
                    break;
                case 3:
                    entityKeyIndex = runtimeContext.RuntimeUIDManager.FindUID(keyStringIndexes[0], keyStringIndexes[1], keyStringIndexes[2]);
                    entityName = keyStrings[0] + "|" + keyStrings[1] + "|" + keyStrings[2];
                    break;
                case 4:
                    entityKeyIndex = runtimeContext.RuntimeUIDManager.FindUID(keyStringIndexes[0], keyStringIndexes[1], keyStringIndexes[2], keyStringIndexes[3]);
                    entityName = keyStrings[0] + "|" + keyStrings[1] + "|" + keyStrings[2] + "|" + keyStrings[3];
                    break;
            }
            return new EntityKey { Name = entityName, UId = entityKeyIndex, Time = time, CalendarTime = calendarTime };
        }
        /// <summary>
        /// Builds a key from the key attribute columns only, as BuildEntityKey does, but never
        /// reads time columns. Time is fixed at double.MinValue and CalendarTime at
        /// DateTime.MinValue.
        /// </summary>
        public static EntityKey BuildDataEntityKey(DataRow dataRow, List<DataColumnInfo> entitykeyColumnInfos, int numberofkeycolumns, string entitytypename, RuntimeContext runtimeContext)
        {

            int[] keyStringIndexes = new int[numberofkeycolumns];
            string[] keyStrings = new string[numberofkeycolumns];
            double time = double.MinValue;
            DateTime calendarTime = DateTime.MinValue;
            
            foreach (DataColumnInfo dataColumnInfo in entitykeyColumnInfos)
            {
                if (dataColumnInfo.ColumnType == ColumnMappingType.Attribute)
                {
                    if (dataColumnInfo.KeyIndex >= 0)
                    {
                        var columnValue = dataRow[dataColumnInfo.ColumnIndex];
                        string strValue = string.Empty;
                        if (!(columnValue is DBNull))
                        {
                            strValue = (string)columnValue;
                        }
                        // This break leaves the foreach, not a switch. The first empty key value
                        // stops the scan, so every later key slot stays at 0 and null.
                        if (string.IsNullOrEmpty(strValue)) break;
                        int stringIndex = runtimeContext.RuntimeStringManager.GetStringIndex(strValue);
                        keyStringIndexes[dataColumnInfo.KeyIndex] = stringIndex;
                        keyStrings[dataColumnInfo.KeyIndex] = strValue;
                    }

                }
            }

            uint entityKeyIndex = 0;
            string entityName = null;
            switch (numberofkeycolumns)
            {
                case 0:
                    entityName = entitytypename;
                    break;
                case 1:
                    entityKeyIndex = (uint)keyStringIndexes[0];
                    entityName = keyStrings[0];
                    break;
                case 2:
                    entityKeyIndex = runtimeContext.RuntimeUIDManager.FindUID(keyStringIndexes[0], keyStringIndexes[1]);
                    entityName = keyStrings[0] + "|" + keyStrings[1];
                    break;
                case 3:
                    entityKeyIndex = runtimeContext.RuntimeUIDManager.FindUID(keyStringIndexes[0], keyStringIndexes[1], keyStringIndexes[2]);
                    entityName = keyStrings[0] + "|" + keyStrings[1] + "|" + keyStrings[2];
                    break;
                case 4:
                    entityKeyIndex = runtimeContext.RuntimeUIDManager.FindUID(keyStringIndexes[0], keyStringIndexes[1], keyStringIndexes[2], keyStringIndexes[3]);
                    entityName = keyStrings[0] + "|" + keyStrings[1] + "|" + keyStrings[2] + "|" + keyStrings[3];
                    break;
            }
            return new EntityKey { Name = entityName, UId = entityKeyIndex, Time = time, CalendarTime = calendarTime };
        }

        /// <summary>
        /// Returns the row's relative time as text in the current culture. Only DateTime and
        /// RelativeTime columns are read, the last matching column wins, and a DateTime-typed cell
        /// is ignored. A failed parse yields "0", and a row with no usable column yields
        /// double.MinValue as text.
        /// </summary>
        public static string GetRelativeTimeFromDataRow(DataRow dataRow, List<DataColumnInfo> entityColumnInfo)
        {
            double columnRelativeTimeValue1 = double.MinValue;
            foreach (DataColumnInfo dataColumnInfo in entityColumnInfo)
            {

                switch (dataColumnInfo.ColumnType)
                {
                    case ColumnMappingType.DateTime:
                        var columnDateTimeValue = dataRow[dataColumnInfo.ColumnIndex];
                        if (columnDateTimeValue is string)
                        {
                            string strValue = (string)columnDateTimeValue;
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // There is no date fallback here, unlike BuildEntityKey. Text that
                                // is not a number sets the value to 0.
                                double.TryParse(strValue, out columnRelativeTimeValue1);
                            }
                        }
                        else if (columnDateTimeValue is double)
                        {
                            columnRelativeTimeValue1 = (double)columnDateTimeValue;
                        }
                        break;
                    case ColumnMappingType.RelativeTime:
                        var columnRelativeTimeValue = dataRow[dataColumnInfo.ColumnIndex];
                        if (columnRelativeTimeValue is double)
                        {
                            columnRelativeTimeValue1 = (double)columnRelativeTimeValue;
                        }
                        else if (columnRelativeTimeValue is string)
                        {
                            double.TryParse((string)columnRelativeTimeValue, out columnRelativeTimeValue1);
                        }
                        break;
                }
            }

            return columnRelativeTimeValue1.ToString();
        }
        #endregion

    }
}
