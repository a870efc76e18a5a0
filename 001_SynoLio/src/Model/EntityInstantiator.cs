/*
 * Builds runtime entities from one or more input data sets and loads them into a RuntimeModel. The
 * constructor merges the timeless records of every input by entity type index and UID.
 * InstantiateSingulars creates the singular and default model entities, then reads the singular
 * types found in input at time slice 0. InstantiateEntities is then called per time slice for
 * non-singular types, using calendar or relative time keys depending on IsRelativeTime. Entities
 * touched during a pass are gathered in localProcessingEntities so their local initialization
 * group can be processed together at the end of the pass, after which the set is emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Entity;
using SynoLio.ModelInput;
using SynoLio.Variables;

namespace SynoLio.Model
{
    public class EntityInstantiator
    {
        public RuntimeModel MyRuntimeModel { get; set; }
        public List<IModelInputData> InputData { get; set; }

        /// <summary>
        /// Outer key is the entity type index and inner key the entity UID. Each value is a
        /// FastInputEntity built from the first input holding that pair, with the values of later
        /// inputs appended to its lists.
        /// </summary>
        public Dictionary<int, Dictionary<uint, IFastInputEntity>> TimelessMapByTypeIndex { get; set; }
        /// <summary>
        /// Collects entities created during one pass. Being a HashSet, an entity added more than
        /// once is processed once, as judged by the set's equality.
        /// </summary>
        public HashSet<VE_EntityTypeBase> localProcessingEntities { get; set; }

        public EntityInstantiator(
            IRuntimeModel model, 
            List<IModelInputData> modelInputData)
        {
            // Requires a RuntimeModel: `as` yields null for any other IRuntimeModel, and every
            // instantiation method dereferences MyRuntimeModel.
            MyRuntimeModel = model as RuntimeModel;
            InputData = modelInputData;

            TimelessMapByTypeIndex = new Dictionary<int, Dictionary<uint, IFastInputEntity>>();
            foreach (var inputDatum in InputData)
            {
                foreach (int entityTypeIndex in inputDatum.MapTimelessEntitiesByEntityTypeIndex.Keys)
                {
                    if (!TimelessMapByTypeIndex.ContainsKey(entityTypeIndex))
                        TimelessMapByTypeIndex[entityTypeIndex] = new Dictionary<uint, IFastInputEntity>();
                    foreach (uint entityUID in inputDatum.MapTimelessEntitiesByEntityTypeIndex[entityTypeIndex].Keys)
                    {
                        var entity = inputDatum.MapTimelessEntitiesByEntityTypeIndex[entityTypeIndex][entityUID];
                        // The first input to mention a type/UID pair creates the merged record.
                        // Later inputs only append their values, so the lists follow InputData
                        // order. Example: inputs 0 and 1 both hold type 3, UID 7, which gives one
                        // record with input 0's values followed by input 1's.
                        if (!TimelessMapByTypeIndex[entityTypeIndex].ContainsKey(entityUID))
                        {
                            TimelessMapByTypeIndex[entityTypeIndex][entityUID] = new FastInputEntity(entity);
                        }
                        else
                        {
                            TimelessMapByTypeIndex[entityTypeIndex][entityUID].AttributeValues.AddRange(entity.AttributeValues);
                            TimelessMapByTypeIndex[entityTypeIndex][entityUID].TableFunctionValues.AddRange(entity.TableFunctionValues);
                            TimelessMapByTypeIndex[entityTypeIndex][entityUID].VariableValues.AddRange(entity.VariableValues);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles one time slice across every input file, passing the file index so each file's
        /// own slice-to-key map is used. Local initialization runs only after all files have been
        /// instantiated for the slice.
        /// </summary>
        public void InstantiateEntities(int currentTimeSlice)
        {
            var maxFileCount = InputData.Count;
            localProcessingEntities = new HashSet<VE_EntityTypeBase>();
            if (!MyRuntimeModel.IsRelativeTime)
            {
                for (var fileIndex = 0; fileIndex < maxFileCount; fileIndex++)
                {
                    InstantiateFastInputEntitiesByCalendarTime(fileIndex, currentTimeSlice);
                }
            }
            else
            {
                for (var fileIndex = 0; fileIndex < maxFileCount; fileIndex++)
                {
                    InstantiateFastInputEntitiesByRelativeTime(fileIndex, currentTimeSlice);
                }
            }
            foreach (var entity in localProcessingEntities)
            {
                entity.ProcessLocalInitializationGroup();
            }

            // Cleared so entities from this slice are not processed again by a later call.
            localProcessingEntities = new HashSet<VE_EntityTypeBase>();
        }

        public void InstantiateSingulars()
        {
            // Starts empty because the singular instantiations below add the entities they read
            // from input through InstantiateEntity.
            localProcessingEntities = new HashSet<VE_EntityTypeBase>();
            InstantiateSingularEntities();
            InstantiateDefaultModelEntity();
            //next, the entities that are singular that are read in

            var maxFileCount = InputData.Count;
            if (!MyRuntimeModel.IsRelativeTime)
            {
                for (var fileIndex = 0; fileIndex < maxFileCount; fileIndex++)
                {
                    InstantiateSingletonEntitiesByCalendarTime(fileIndex);
                }
            }
            else
            {
                for (var fileIndex = 0; fileIndex < maxFileCount; fileIndex++)
                {
                    InstantiateSingletonEntitiesByRelativeTime(fileIndex);
                }
            }

            // Local initialization here follows the model's singular type list rather than
            // localProcessingEntities, which is then cleared without being iterated.
            LocalInitializationSingularEntities();

            localProcessingEntities = new HashSet<VE_EntityTypeBase>();
        }

        private void InstantiateFastInputEntitiesByRelativeTime(int inputDataIndex, int currentTimeSlice)
        {
            var modelInput = InputData[inputDataIndex];
            // One map per input file, looked up by the file's index, so the model must hold an
            // entry for every element of InputData.
            var timeConversionBetweenTimeSlicesAndRelativeTime = MyRuntimeModel.MapDataTimeSlicesToRelativeTimeKeys[inputDataIndex];
            // When the slice has no keys for this file, nothing is created and
            // ProcessInitializeAttributes is not called for it.
            if (timeConversionBetweenTimeSlicesAndRelativeTime.ContainsKey(currentTimeSlice))
            {
                //gives us a list of lookup keys that should be processed for this timeslice
                //this was done to make sure relational and calendar time processing are seperate operations
                foreach (var localRelativeTime in timeConversionBetweenTimeSlicesAndRelativeTime[currentTimeSlice])
                {
                    //foreach entity type at the specified time
                    foreach (var typeInfo in modelInput.MapEntitiesByTime[localRelativeTime])
                    {
                        // Singular types are left out here because InstantiateSingulars handles
                        // them from slice 0.
                        if (!modelInput.SingularEntityTypes.Contains(typeInfo.Key))
                        {
                            foreach (var entity in typeInfo.Value.Entities)
                            {
                                InstantiateEntity(entity.Value);
                            }
                        }
                    }
                }
                // Runs once for each file that has keys for this slice, after all of that file's
                // entities are created. It handles entities queued by AddToInitializeAttributess
                // in InstantiateEntity.
                MyRuntimeModel.ProcessInitializeAttributes();
            }
        }
        private void InstantiateSingletonEntitiesByRelativeTime(int inputDataIndex)
        {
            // Singular entities from input are always taken from time slice 0. Unlike the
            // non-singular path, no ProcessInitializeAttributes call follows.
            var currentTimeSlice = 0;
            var modelInput = InputData[inputDataIndex];
            var timeConversionBetweenTimeSlicesAndRelativeTime = MyRuntimeModel.MapDataTimeSlicesToRelativeTimeKeys[inputDataIndex];
            if (timeConversionBetweenTimeSlicesAndRelativeTime.ContainsKey(currentTimeSlice))
            {
                //gives us a list of lookup keys that should be processed for this timeslice
                //this was done to make sure relational and calendar time processing are seperate operations
                foreach (var localRelativeTime in timeConversionBetweenTimeSlicesAndRelativeTime[currentTimeSlice])
                {
                    //foreach entity type at the specified time
                    foreach (var typeInfo in modelInput.MapEntitiesByTime[localRelativeTime])
                    {
                        if (modelInput.SingularEntityTypes.Contains(typeInfo.Key))
                        {
                            foreach (var entity in typeInfo.Value.Entities)
                            {
                                InstantiateEntity(entity.Value);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as the relative-time version, but driven by calendar date keys. Dates absent
        /// from the file's calendar map are skipped.
        /// </summary>
        private void InstantiateFastInputEntitiesByCalendarTime(int inputDataIndex, int currentTimeSlice)
        {
            var modelInput = InputData[inputDataIndex];
            var timeConversionBetweenTimeSlicesAndCalendarTime = MyRuntimeModel.MapDataTimeSlicesToCalendarTimeKeys[inputDataIndex];
            if (timeConversionBetweenTimeSlicesAndCalendarTime.ContainsKey(currentTimeSlice))
            {
                //gives us a list of lookup keys that should be processed for this timeslice
                //this was done to make sure relational and calendar time processing are seperate operations
                foreach (var localCalendarDate in timeConversionBetweenTimeSlicesAndCalendarTime[currentTimeSlice])
                {
                    //foreach entity type at the specified time
                    if (modelInput.MapEntitiesByCalendarTime.TryGetValue(localCalendarDate, out var outerDictionary))
                    {
                        foreach (var typeInfo in outerDictionary)
                        {
                            if (!modelInput.SingularEntityTypes.Contains(typeInfo.Key))
                            {
                                foreach (var entity in typeInfo.Value.Entities)
                                {
                                    InstantiateEntity(entity.Value);
                                }
                            }
                        }
                    }
                }

                MyRuntimeModel.ProcessInitializeAttributes();
            }
        }
        private void InstantiateSingletonEntitiesByCalendarTime(int inputDataIndex)
        {
            int currentTimeSlice = 0;
            var modelInput = InputData[inputDataIndex];
            var timeConversionBetweenTimeSlicesAndCalendarTime = MyRuntimeModel.MapDataTimeSlicesToCalendarTimeKeys[inputDataIndex];
            if (timeConversionBetweenTimeSlicesAndCalendarTime.ContainsKey(currentTimeSlice))
            {
                //gives us a list of lookup keys that should be processed for this timeslice
                //this was done to make sure relational and calendar time processing are seperate operations
                foreach (var localCalendarDate in timeConversionBetweenTimeSlicesAndCalendarTime[currentTimeSlice])
                {
                    //foreach entity type at the specified time
                    if (modelInput.MapEntitiesByCalendarTime.TryGetValue(localCalendarDate, out var outerDictionary))
                    {
                        foreach (var typeInfo in outerDictionary)
                        {
                            // Only the singular types are taken, which is the reverse of the
                            // filter in InstantiateFastInputEntitiesByCalendarTime.
                            if (modelInput.SingularEntityTypes.Contains(typeInfo.Key))
                            {
                                foreach (var entity in typeInfo.Value.Entities)
                                {
                                    InstantiateEntity(entity.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void InstantiateEntity(IFastInputEntity inputEntity)
        {
            // When CreateEntity returns null, the input entity is dropped: no values are set, no
            // timeless data is applied and it is not queued for local initialization.
            var entity = MyRuntimeModel.CreateEntity(inputEntity.EntityTypeIndex, inputEntity.EntityUID, inputEntity.EntityKey.Name);

            if (entity == null)
            {
                return;
            }

            // Input values are set before ConfigureInternals and Initialize, so a newly configured
            // entity initializes with them. An entity that is already configured receives them
            // without being initialized again.
            foreach (var value in inputEntity.AttributeValues)
            {
                entity.SetAttribute(value.Item1, value.Item2);
            }
            foreach (var value in inputEntity.VariableValues)
            {
                entity.SetValue(value.Item1, value.Item2);
            }
            foreach (var value in inputEntity.TableFunctionValues)
            {
                entity.SetLookup(value.Item1, value.Item2);
            }

            if (!entity.HasBeenInternallyConfigured)
            {
                entity.ConfigureInternals();
                entity.Initialize();
            }

            // Timeless data is applied after initialization, on top of the values set above.
            if (TimelessMapByTypeIndex.ContainsKey(inputEntity.EntityTypeIndex))
            {
                if (entity.EntityTypeInformation.IsSingular)
                {
                    // A singular entity takes the first timeless record of its type whatever its
                    // UID. Example: timeless records for type 3 exist only for UID 7, and the
                    // singular entity of type 3 still receives UID 7's data.
                    entity.ApplyTimelessData(TimelessMapByTypeIndex[inputEntity.EntityTypeIndex].Values.First());
                }
                else
                {
                    // Non-singular entities need a timeless record with their exact UID; otherwise
                    // none is applied.
                    if (TimelessMapByTypeIndex[inputEntity.EntityTypeIndex].ContainsKey(inputEntity.EntityUID))
                        entity.ApplyTimelessData(TimelessMapByTypeIndex[inputEntity.EntityTypeIndex][inputEntity.EntityUID]);
                }
            }

            if (entity.AttributeInitializationException)
            {
                // Queued so the ProcessInitializeAttributes call at the end of the file's slice
                // can handle it.
                MyRuntimeModel.AddToInitializeAttributess(entity);
            }

            localProcessingEntities.Add(entity);
        }

        #region Singular Instantiations

        /// <summary>
        /// Creates the entity of type "model" named "Model" and loads the run settings into its
        /// Initial Time, Final Time, Time Step and Noise Seed variables. Unlike InstantiateEntity,
        /// a null result here is treated as fatal.
        /// </summary>
        private void InstantiateDefaultModelEntity()
        {
            var modelNameIndex = MyRuntimeModel.GetEntityTypeNameIndex("model");
            var modelEntity = MyRuntimeModel.CreateEntity(modelNameIndex, "Model");
            if (modelEntity == null)
            {
                throw new ApplicationException("Could not instantiate model entity");
            }

            var varIndex = modelEntity.GetIndexOfVariableNamed("Initial Time");
            modelEntity.SetValue(varIndex, MyRuntimeModel.RelativeStartTime);
            varIndex = modelEntity.GetIndexOfVariableNamed("Final Time");
            modelEntity.SetValue(varIndex, MyRuntimeModel.RelativeEndTime);
            varIndex = modelEntity.GetIndexOfVariableNamed("Time Step");
            modelEntity.SetValue(varIndex, MyRuntimeModel.RTModel_RelativeTimeStep);
            varIndex = modelEntity.GetIndexOfVariableNamed("Noise Seed");
            modelEntity.SetValue(varIndex, MyRuntimeModel.RandomSeed.Value);

            if (!modelEntity.HasBeenInternallyConfigured)
            {
                modelEntity.ConfigureInternals();
                modelEntity.Initialize();
            }
        }

        /// <summary>
        /// Creates one entity for each singular type the model reports, using the type name as the
        /// entity name. No null check is made on the result.
        /// </summary>
        private void InstantiateSingularEntities()
        {
            var singularEntityTypes = MyRuntimeModel.GetSingularEntityTypes();
            foreach (var singularEntityType in singularEntityTypes)
            {
                var nameIndex = MyRuntimeModel.GetEntityTypeNameIndex(singularEntityType);

                var currentEntity = MyRuntimeModel.CreateEntity(nameIndex, singularEntityType);
                if (!currentEntity.HasBeenInternallyConfigured)
                {
                    currentEntity.ConfigureInternals();
                    currentEntity.Initialize();
                }
            }
        }

        /// <summary>
        /// Calls CreateEntity again with the same name index and name as
        /// InstantiateSingularEntities, then processes the local initialization group of the entity
        /// it returns.
        /// </summary>
        private void LocalInitializationSingularEntities()
        {
            var singularEntityTypes = MyRuntimeModel.GetSingularEntityTypes();
            foreach (var singularEntityType in singularEntityTypes)
            {
                var nameIndex = MyRuntimeModel.GetEntityTypeNameIndex(singularEntityType);

                var currentEntity = MyRuntimeModel.CreateEntity(nameIndex, singularEntityType);
                currentEntity.ProcessLocalInitializationGroup();
            }
        }

        #endregion

        /// <summary>
        /// Lists every merged timeless record whose used flag is false, formatted as "TypeName:
        /// KeyName". A record without an EntityKey yields "TypeName: " because of the
        /// null-conditional access.
        /// </summary>
        public List<string> UnusedTimeless()
        {
            var unused = new List<string>();
            foreach (var key1 in TimelessMapByTypeIndex.Keys)
            {
                foreach (var key2 in TimelessMapByTypeIndex[key1])
                {
                    if (TimelessMapByTypeIndex[key1].ContainsKey(key2.Key))
                    {
                        var timekeeper = TimelessMapByTypeIndex[key1][key2.Key];

                        if (!key2.Value.used)
                            unused.Add(timekeeper.EntityTypeName + ": " + timekeeper.EntityKey?.Name);
                    }
                }
            }

            return unused;
        }
    }
}
