using System;
using System.Linq;
using System.Collections.Generic;
using SynoLio.Entity;
using SynoLio.VLogger;
using SynoLio.Model;

namespace SynoLio.Results
{
    /// <summary>
    /// An object representing the output of a Viewpoint Engine Model.
    /// It includes the result values of all entities in the model with
    /// methods to get the data more easily for graphing.
    /// </summary>
    [Serializable]
    public class PM_ModelData
    {
        private Dictionary<string, PM_EntityTypeData> m_entityTypes;

        /// <summary>
        /// Gets or sets the name of the model.
        /// </summary>
        /// <value>The name of the model.</value>
        public string ModelName
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the name of the entity types shown in the outputs.
        /// </summary>
        /// <value>The name of the entity types.</value>
        public string[] EntityTypeNames
        {
            get;
            set;
        }
        private int _totalEntities = -1;
        /// <summary>
        /// Gets the total number of entities selected in this object.
        /// In this way, we don't need to maintain redundant entities in object.
        /// </summary>
        /// <value>The total entities.</value>
        public int TotalEntities
        {
            get
            {
                // Counted once and cached; later changes to EntityTypes do not refresh it.
                if (_totalEntities < 0)
                {
                    _totalEntities = 0;
                    foreach (var entitytype in m_entityTypes.Values)
                    {
                        if (entitytype.Entities != null)
                            _totalEntities += entitytype.Entities.Length;
                    }
                }
                return _totalEntities;
            }
        }

        /// <summary>
        /// Gets the unique time slices as DateTimes in the model.
        /// </summary>
        /// <value>The time slices.</value>
        public DateTime[] TimeSlices
        {
            get;
            set;
        }
        /// <summary>
        /// Gets the unique time slices as doubles in the model.
        /// </summary>
        /// <value>The time slices.</value>
        public double[] TimeStamp
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets entities with default entity type colors.
        /// </summary>
        /// <value>The entities.</value>
        public Dictionary<string, PM_EntityTypeData> EntityTypes
        {
            get
            {
                return m_entityTypes;
            }
            set
            {
                m_entityTypes = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the time is relative
        /// </summary>
        public bool IsRelativeTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scenario is visible
        /// </summary>
        public bool ScenarioIsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the action log.
        /// </summary>
        /// <value>The action log.</value>
        public VE_ActionLog ActionLog
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the simulation results from the RuntimeModel specified.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>PM_ModelData.</returns>
        public static PM_ModelData FromModel(RuntimeModel model)
        {
            var modelData = new PM_ModelData();
            modelData.ModelName = model.Name;

            modelData.m_entityTypes = new Dictionary<string, PM_EntityTypeData>();
            foreach (var aType in model.MyMainCollectionManager.AllTypesArray)
            {
                var entities = aType.AllEntitiesOfType_EntityTypeBases;
                // Types with no entities are left out, as are types whose entity array comes back
                // null.
                if (entities == null || entities.Length == 0)
                    continue;
                PM_EntityTypeData newETD = new PM_EntityTypeData(aType.MemberTypeName, entities);
                if (newETD.Entities != null)
                    modelData.m_entityTypes.Add(aType.MemberTypeName, newETD);
            }
            // One array is reused for every singleton; its single slot is overwritten on each
            // pass.
            var singleArray = new VE_EntityTypeBase[1];
            foreach (var aType in model.MyMainCollectionManager.AllSingletonsArray)
            {
                if (aType.EntityTypeInformation != null)
                {
                    singleArray[0] = aType;
                    var type = aType.GetType();

                    var newETD = new PM_EntityTypeData(type.Name, singleArray);
                    // Singletons are kept only when they expose at least one variable; a second
                    // singleton with the same type name makes Add throw.
                    if (newETD.NumberOfVariables > 0)
                        modelData.m_entityTypes.Add(type.Name, newETD);
                }
            }
            modelData.EntityTypeNames = modelData.m_entityTypes.Keys.ToArray();
            // Time slices come from the save dates whenever save times exist, matching how entity
            // values are filtered.
            if (model.ModelTimeControl.SaveTimes != null)
                modelData.TimeSlices = model.SaveTimeSliceDates.ToArray();
            else
                modelData.TimeSlices = model.TimeSliceDates.ToArray();

            PM_EntityTypeData etd;
            // The "Time" variable of the first entity of the "model" type supplies the time
            // stamps; TimeStamp stays null if absent.
            modelData.m_entityTypes.TryGetValue("model", out etd);
            if (etd != null)
                foreach (var entity in etd.Entities)
                {
                    var tstamps = entity.GetVariableValues("Time");
                    if (tstamps == null) break;
                    modelData.TimeStamp = tstamps.ToArray();
                    break;
                }

            modelData.ActionLog = model.VActionLog;
            modelData.IsRelativeTime = model.IsRelativeTime;
            modelData.ScenarioIsVisible = true;
            return modelData;
        }

        /// <summary>
        /// Applies the filter/coloring criteria to this instance.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <param name="args">The arguments.</param>
        public void ApplyCriteria(DataVisibilityCriteria criteria, VisibilityCriteriaChangedEventArgs args)
        {
            if (m_entityTypes == null)
                return;
            // A scenario that is ignored hides the whole model and skips applying any criteria.
            if (args is Scenario_VisibilityCriteriaChangedEventArgs)
                if (!((Scenario_VisibilityCriteriaChangedEventArgs)args).ScenarioIgnored)
                    this.ScenarioIsVisible = true;
                else
                {
                    this.ScenarioIsVisible = false;
                    return;
                }
            IEnumerable<PM_EntityTypeData> etypes = null;
            // Clear-all and scenario changes touch every type; entity type and attribute changes
            // touch only the named types; other kinds change nothing.
            if (args is ClearAll_VisibilityCriteriaChangedEventArgs || args is Scenario_VisibilityCriteriaChangedEventArgs)
                etypes = m_entityTypes.Values;
            else if (args is EntityType_VisibilityCriteriaChangedEventArgs ||
                        args is Attribute_VisibilityCriteriaChangedEventArgs)
                etypes = from m in m_entityTypes
                         where args.EntityTypeNames.Contains(m.Key)
                         select m.Value;
            if (etypes != null)
                foreach (var type in etypes)
                    type.ApplyCriterion(criteria, args);
        }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        /// <param name="entitytypename">Name of the entitytype.</param>
        /// <returns>PM_EntityTypeData.</returns>
        public PM_EntityTypeData GetEntityTypeData(string entitytypename)
        {
            PM_EntityTypeData entityTypeData;
            m_entityTypes.TryGetValue(entitytypename, out entityTypeData);
            return entityTypeData;
        }

        /// <summary>
        /// Sets the entity type criteria changing flag for the specified entity type.
        /// This causes subsequent requests to wait until the entity type is finished changing as well as sets up
        /// the entities in the data object so they can be updated properly.
        /// </summary>
        /// <param name="entitytypename">Name of the entitytype.</param>
        public void SetEntityTypeCriteriaChanging(string entitytypename)
        {
            PM_EntityTypeData entityVisiblility = GetEntityTypeData(entitytypename);
            // Unknown type names are ignored.
            if (entityVisiblility != null)
                entityVisiblility.CriteriaUpdateInProgress = true;
        }
    }
}
