/*
 * Holds the results for one entity type: its variable and attribute names, name-to-position
 * lookups, one PM_EntityData per entity, and the distinct values seen for each attribute. The
 * first constructor builds all of this from live entities. It reads names from the first entity's
 * type information and merges each entity's attribute logs into the distinct-value sets. The
 * name-only constructor leaves the arrays to be set later, with BuildIndexes rebuilding the
 * lookups from them. ApplyCriterion turns visibility-criteria changes into each entity's
 * IsSelected flag, and the entity name list and name dictionary are built lazily and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;
using SynoLio.Utils;
using SynoLio.Entity;
using SynoLio.Naming;
using SynoLio.Variables;
namespace SynoLio.Results
{
    [Serializable]
    public class PM_EntityTypeData
    {
        /// <summary>
        /// The Index of the Variable defintions, the key for this Index is the variable name
        /// </summary>
        private Dictionary<string, int> _VariableIndex { get; set; }

        /// <summary>
        /// The Index of the Attribute defintions, the key for this Index is the attribute name
        /// </summary>
        private Dictionary<string, int> _AttributeIndex { get; set; }

        public string[] VariableNames { get; set; }
        public string[] AttributeNames { get; set; }
        /// <summary>
        /// Same order and length as AttributeNames; these normalized forms, not the user names, are
        /// the keys of _AttributeIndex.
        /// </summary>
        public string[] NormalizedAttributeNames { get; set; }
        public string EntityTypeName { get; private set; }
        public PM_EntityData[] Entities { get; set; }

        /// <summary>
        /// Cache behind EntityNames, filled on first read and kept sorted.
        /// </summary>
        private string[] entityNames { get; set; }
        /// <summary>
        /// This class only clears the flag, at the end of ApplyCriterion.
        /// </summary>
        public bool CriteriaUpdateInProgress { get; set; }

        /// <summary>
        /// A dictionary used to access entities by thier user names. Carefull as this does not check to make sure that the keys us unique. 
        /// </summary>
        private Dictionary<string, PM_EntityData> EntityByNameDictionary { get; set; }
        public int NumberOfAttributes { get; private set; }
        public int NumberOfVariables { get; private set; }

        /// <summary>
        /// This property is set AFTER the variable names and types are determined.
        /// </summary>
        public ValueHistoryType[] HistoryTypes { get; set; }
        /// <summary>
        /// Either taken from the entity type information or derived from HistoryTypes by
        /// GetSavedDataHistoryTypes.
        /// </summary>
        public ValueHistoryType[] SavedDataHistoryTypes { get; set; }
        /// <summary>
        /// One set per attribute, in AttributeNames order, holding the union of the values logged
        /// by every entity for that attribute.
        /// </summary>
        public HashSet<string>[] AttributeDistinctValues { get; set; }
        public UIDManager MyUIDManager { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PM_EntityTypeData(string etName, VE_EntityTypeBase[] entities)
        {
            EntityTypeName = etName;
            // The entities array must not be empty, and the names and indexes of its first element
            // stand for the whole type.
            var et = entities[0];

            VariableNames = et.EntityTypeInformation.SavedVariableNames;
            AttributeNames = et.EntityTypeInformation.AttributeNames;
            SavedDataHistoryTypes = et.EntityTypeInformation.SavedDataHistoryTypes;
            _VariableIndex = et.EntityTypeInformation.SavedVariableIndex;
            NumberOfVariables = VariableNames.Length;
           
            // When the saved index is empty but the type has variables, construction stops here.
            // NumberOfAttributes stays 0 and the attribute index, distinct-value sets and Entities
            // stay null.
            if ((_VariableIndex.Count < 1) && (et.EntityTypeInformation.AllVariableNames.Any()))
            {
                return;
            }

            MyUIDManager = et.MyRuntimeModel.MyRuntimeContext.RuntimeUIDManager;

            _AttributeIndex = new Dictionary<string, int>();
            var nAttributes = AttributeNames.Count();
            NumberOfAttributes = nAttributes;

            this.AttributeDistinctValues = new HashSet<string>[nAttributes];
            this.NormalizedAttributeNames = new string[nAttributes];
            for (int ind = 0; ind < nAttributes; ind++)
            {
                this.NormalizedAttributeNames[ind] = VarNameNormalizer.FromUserInputForm(AttributeNames[ind]);
                // Add throws if two attribute names normalize to the same key.
                this._AttributeIndex.Add(NormalizedAttributeNames[ind], ind);
                this.AttributeDistinctValues[ind] = new HashSet<string>();
            }

            int nEntities = entities.Length;
            this.Entities = new PM_EntityData[nEntities];

            for (int ie = 0; ie < nEntities; ie++)
            {
                // Each entity gets a back-reference to this object and the attribute count, and
                // its logged values are merged into AttributeDistinctValues at once.
                this.Entities[ie] = new PM_EntityData(this, entities[ie], nAttributes, MyUIDManager);
                UpdateDistinctValues(this.Entities[ie]);
            }
        }

        /// <summary>
        /// Leaves every array and index null and both counts zero until they are assigned and
        /// BuildIndexes is called.
        /// </summary>
        public PM_EntityTypeData(string entityTypeName)
        {
            EntityTypeName = entityTypeName;
        }

        /// <summary>
        /// THis migration method was added when V3 was not using ValueHistoryType.Collected and ValueHistoryType.Range and there was no SavedDataHitoryTypes
        /// So the older V3 version of the the PMED loader, loads HistoryTypes and this method determine SavedDataHistoryTypes
        /// 
        /// it should not be called from somewhere else (although right now it is, beware !!!!
        /// </summary>
        public void GetSavedDataHistoryTypes()
        {
            // Runs only when SavedDataHistoryTypes is missing and HistoryTypes is present;
            // otherwise nothing changes. The first pass counts the matches so the second can fill
            // an array of exact size, for example [Collected, other, Range] gives [Collected,
            // Range].
            if ((SavedDataHistoryTypes == null) && HistoryTypes != null)
            {
                int i = 0;
                foreach (var type in HistoryTypes)
                {
                    if (type == ValueHistoryType.Collected || type == ValueHistoryType.Range)
                    {
                        i++;
                    }
                }
                SavedDataHistoryTypes = new ValueHistoryType[i];
                i = 0;
                foreach (var type in HistoryTypes)
                {
                    if (type == ValueHistoryType.Collected || type == ValueHistoryType.Range)
                    {
                        SavedDataHistoryTypes[i++] = type;
                    }
                }
            }
        }

        /// <summary>
        /// The variable index maps both the user name and, when different, its normalized form to
        /// the same position. Add throws on any duplicate key, including a normalized name equal to
        /// another variable's user name. The attribute part replaces AttributeDistinctValues with
        /// empty sets, so UpdateDistinctValues must be called again for each entity.
        /// </summary>
        public void BuildIndexes()
        {
            if (VariableNames != null)
            {
                _VariableIndex = new Dictionary<string, int>();
                for (int i = 0; i < VariableNames.Length; i++)
                {
                    string userVariableName = VariableNames[i];
                    _VariableIndex.Add(userVariableName, i);
                    string normedName = VarNameNormalizer.FromUserInputForm(userVariableName);
                    if (normedName != userVariableName)
                    {
                        _VariableIndex.Add(normedName, i);
                    }
                }
            }

            if (AttributeNames != null)
            {
                _AttributeIndex = new Dictionary<string, int>();

                NumberOfAttributes = AttributeNames.Length;
                this.AttributeDistinctValues = new HashSet<string>[NumberOfAttributes];
                this.NormalizedAttributeNames = new string[NumberOfAttributes];

                for (int ind = 0; ind < NumberOfAttributes; ind++)
                {
                    this.NormalizedAttributeNames[ind] = VarNameNormalizer.FromUserInputForm(AttributeNames[ind]);
                    this._AttributeIndex.Add(NormalizedAttributeNames[ind], ind);
                    this.AttributeDistinctValues[ind] = new HashSet<string>();
                }
            }
        }

        /// <summary>
        /// Assumes the entity's AttrValueLogs has at least NumberOfAttributes entries in
        /// AttributeNames order. Merging the same entity twice adds nothing, since these are sets.
        /// </summary>
        public void UpdateDistinctValues(PM_EntityData entityData)
        {
            for (int iatt = 0; iatt < this.NumberOfAttributes; iatt++)
            {
                this.AttributeDistinctValues[iatt].UnionWith(entityData.AttrValueLogs[iatt].DistinctValues);
            }
        }

        /// <summary>
        /// Retrieves the index of a variable from the ResultsDatabase index
        /// This method is written to be very forgiving of the varname input, however the system is 
        /// case sensitive.
        /// </summary>
        /// <param name="varname"></param>
        /// <returns></returns>
        public int? GetVariableIndex(string varname)
        {
            // Null, empty or whitespace-only names return null without a lookup. Other names must
            // match a key exactly, using the default case-sensitive string comparison.
            if (string.IsNullOrWhiteSpace(varname)) { return null; }
            int index;
            if (_VariableIndex.TryGetValue(varname, out index))
            {
                return index;
            }
            return null;
        }

        /// <summary>
        /// Retrieves the index of an attribute from the ResultsDatabase index
        /// This method is written to be very forgiving of the varname input, however the system is 
        /// case sensitive.
        /// </summary>
        /// <param name="varname"></param>
        /// <returns></returns>
        public int? GetAttributeIndex(string varname)
        {
            // The attribute index holds only normalized names, so a user-form name that differs
            // from its normalized form returns null.
            if (string.IsNullOrWhiteSpace(varname)) { return null; }
            int index;
            if (_AttributeIndex.TryGetValue(varname, out index))
            {
                return index;
            }
            return null;
        }

        /// <summary>
        /// The returned array is sorted, so its positions do not match Entities. No entities gives
        /// null, which is not cached, so the count is checked again on the next read; a filled
        /// cache is never rebuilt.
        /// </summary>
        public string[] EntityNames
        {
            get
            {
                if (entityNames == null)
                {
                    int numberOfEntities = this.Entities.Length;
                    if (numberOfEntities == 0) { return null; }
                    entityNames = new string[numberOfEntities];
                    for (int i = 0; i < numberOfEntities; i++)
                    {
                        entityNames[i] = Entities[i].UniqueName;
                    }
                    Array.Sort(entityNames);
                }
                return entityNames;
            }
        }

        /// <summary>
        /// The dictionary is built once, on the first call. Add throws if two entities share a
        /// UniqueName. Later changes to Entities are not reflected in it.
        /// </summary>
        public PM_EntityData GetEntityData(string entityUniqueName)
        {
            if (EntityByNameDictionary == null)
            {
                EntityByNameDictionary = new Dictionary<string, PM_EntityData>();
                foreach (var entityData in Entities)
                {
                    EntityByNameDictionary.Add(entityData.UniqueName, entityData);
                }
            }
            return EntityByNameDictionary.GetValueOrNull(entityUniqueName);
        }

        private void SetAllEntityFlags(bool flag)
        {
            // Entities stays null when the constructor stopped early, as in MarkSelectedEntities.
            if (Entities == null)
            {
                return;
            }
            foreach (PM_EntityData entity in Entities)
            {
                entity.IsSelected = flag;
            }
        }

        /// <summary>
        /// The case is chosen by the runtime type of args. ClearAll deselects everything, while
        /// Scenario and Attribute changes rerun the filter. An EntityType change acts only when
        /// this type is listed: tracked reruns the filter and untracked deselects all. Any other
        /// args type leaves the flags as they are, but CriteriaUpdateInProgress is still cleared.
        /// </summary>
        public void ApplyCriterion(DataVisibilityCriteria criteria, VisibilityCriteriaChangedEventArgs args)
        {
            if (args is ClearAll_VisibilityCriteriaChangedEventArgs)
            {
                SetAllEntityFlags(false);
            }
            else if (args is Scenario_VisibilityCriteriaChangedEventArgs)
            {
                MarkSelectedEntities(criteria);
            }
            else if (args is EntityType_VisibilityCriteriaChangedEventArgs)
            {
                if (args.EntityTypeNames.Contains(this.EntityTypeName))
                {
                    if (args.Tracked)
                    {
                        SetAllEntityFlags(true);
                        MarkSelectedEntities(criteria);
                    }
                    else
                    {
                        SetAllEntityFlags(false);
                    }
                }
            }
            else if (args is Attribute_VisibilityCriteriaChangedEventArgs)
            {
                MarkSelectedEntities(criteria);
            }
            CriteriaUpdateInProgress = false;
        }

        /// <summary>
        /// An entity is deselected when, for some attribute with an ignore list, all its logged
        /// values are in that list. With ignore list {A,B}, values {A} deselect and {A,C} keep the
        /// entity. An entity with no logged values is kept.
        /// </summary>
        private void MarkSelectedEntities(DataVisibilityCriteria criteria)
        {
            if (Entities == null)
            {
                return;
            }

            // If the criteria select the whole type, per-attribute checks are skipped.
            if (criteria.AllEntitiesSelected(EntityTypeName))
            {
                foreach (var entData in Entities)
                {
                    entData.IsSelected = true;
                }
                return;
            }

            // Ignore lists are fetched once per attribute, keyed by user-form attribute names, and
            // reused for every entity. A null list means that attribute filters nothing.
            HashSet<string>[] ignoreSets = new HashSet<string>[NumberOfAttributes];

            for (int ia = 0; ia < NumberOfAttributes; ia++)
            {
                ignoreSets[ia] = criteria.AttributeIgnoreList(EntityTypeName, this.AttributeNames[ia]);
            }

            foreach (var entData in Entities)
            {
                entData.IsSelected = true;
                for (int ia = 0; ia < NumberOfAttributes; ia++)
                {
                    if (ignoreSets[ia] != null)
                    {
                        var es = entData.AttrValueLogs[ia].DistinctValues;

                        if (es.Count > 0 && es.IsSubsetOf(ignoreSets[ia]))
                        {
                            entData.IsSelected = false;
                            // The first attribute that rejects the entity settles it, so the
                            // remaining attributes are not checked.
                            break;
                        }
                    }
                }
            }
        }
    }
}
