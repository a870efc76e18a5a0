using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Model;
using SynoLio.Variables;

namespace SynoLio.Entity
{
    /// <summary>
    /// Adds no members; the type parameter only ties an information object to an entity type that
    /// derives from VE_EntityTypeBase.
    /// </summary>
    public class VE_EntityTypeInformation<T> : VE_EntityTypeInformationBase where T : VE_EntityTypeBase
    {

    }

    /// <summary>
    /// Holds the per-type metadata. The name arrays and AllHistoryTypes must be assigned before
    /// InitializeTypeInformation is called, because the lookup dictionaries and counts are built
    /// from them.
    /// </summary>
    public class VE_EntityTypeInformationBase
    {
        public string EntityTypeName { get; set; }
        /// <summary>
        /// Maps each saved name to its position in SavedVariableNames, not to its position in
        /// AllVariableNames.
        /// </summary>
        public Dictionary<string, int> SavedVariableIndex { get; set; }
        public Dictionary<string,int> AllVariableIndexDictionary { get; set; }
        public Dictionary<string, int> AttributeIndex { get; set; }
        public Dictionary<string, int> TableLookupIndexDictionary { get; set; }
        public string[] SavedVariableNames { get; set; }
        public string[] AllVariableNames { get; set; }
        public string[] AttributeNames { get; set; }
        public string[] KeyAttributeNames { get; set; }
        public bool IsSingular { get; set; }
        public bool IsCollection { get; set; }
        public bool IsDataEntity { get; set; }
        public int EntityTypeIndexNumber { get; set; }
        public ValueHistoryType[] SavedDataHistoryTypes { get; set; }

        /// <summary>
        /// Runs parallel to AllVariableNames, so it is indexed by the all-variable index.
        /// </summary>
        public ValueHistoryType[] AllHistoryTypes { get; set; }
        
        public int NumberConstantVariables { get; set; }
        public int NumberHistoryRangeVariables { get; set; }


        public VE_EntityTypeInformationBase()
        {

        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate name, so the names within each
        /// array must be unique. Every saved name must also be present in
        /// AllVariableIndexDictionary, or the lookup that builds SavedDataHistoryTypes throws
        /// KeyNotFoundException.
        /// </summary>
        public void InitializeTypeInformation()
        {
            AllVariableIndexDictionary = new Dictionary<string, int>();
            int i;
            for (i=0; i< AllVariableNames.Length; i++)
            {
                string normname = Naming.VarNameNormalizer.FromUserInputForm(AllVariableNames[i], false);
                AllVariableIndexDictionary.Add(AllVariableNames[i], i);
                // Registers the normalized spelling as an extra key for the same index, so lookups
                // accept either form. If a normalized form equals another variable's name, Add
                // throws.
                if (normname!= AllVariableNames[i])
                {
                    AllVariableIndexDictionary.Add(normname, i);
                }
            }

            

            // One history type per saved variable, in saved order, so GetValueHistoryType can be
            // indexed by a saved variable index.
            SavedDataHistoryTypes = SavedVariableNames.Select(name => AllHistoryTypes[AllVariableIndexDictionary[name]]).ToArray();
            int numberconstants = 0;
            int numberranges = 0;
            // Only Constant and Range types take result slots; any other type is counted in
            // neither total.
            foreach (ValueHistoryType type in AllHistoryTypes)
            {
                switch (type)
                {
                    case ValueHistoryType.Constant:
                        numberconstants++;
                        break;
                    case ValueHistoryType.Range:
                        numberranges++;
                        break;
                    default:
                        break;
                }
            }

            NumberConstantVariables = numberconstants;
            NumberHistoryRangeVariables = numberranges;
            SavedVariableIndex = new Dictionary<string, int>();
            for (i = 0; i < SavedVariableNames.Length; i++)
            {
                SavedVariableIndex.Add(SavedVariableNames[i], i);
            }

            AttributeIndex = new Dictionary<string, int>();
            for(i=0;i<AttributeNames.Length;i++)
            {
                AttributeIndex.Add(AttributeNames[i], i);
            }

        }
        /// <summary>
        /// Gives each Constant or Range variable its starting offset in the flat results buffer.
        /// For example, with types [Constant, Range, Constant] and historyrange 3, the map is [0,
        /// 1, 4] and five doubles are used.
        /// </summary>
        public int[] GetResultsIndex(int historyrange)
        {
            int[] map = new int[NumberConstantVariables + NumberHistoryRangeVariables]; //This maps each allvariable to a single location. NormalRange are the indices of the beginning

            int mapindex = 0; // There are two indices needed here. One for map: and one for arresults
            int arresultsindex = 0;
            // If AllHistoryTypes is null, the zero-filled map is returned without computing any
            // offsets.
            if (AllHistoryTypes == null)
            {
                return map;
            }

            // The map position advances only for Constant and Range entries. It therefore matches
            // the all-variable index only while every type is one of those two.
            foreach (ValueHistoryType type in AllHistoryTypes)
            {
                switch (type)
                {
                    case ValueHistoryType.Constant:
                        map[mapindex++] = arresultsindex++; //For a contant, advance by 1
                        break;
                    case ValueHistoryType.Range:
                        map[mapindex++] = arresultsindex; //For a history entry, the map lookup is always at the beginning of the history range...
                        arresultsindex += historyrange;//but, move the array results offset to the next slot by adding the total number of results stored
                        break;
                    default:
                        break;
                }
            }
            return map;

        }

        /// <summary>
        /// Allocates one slot per constant and historyrange slots per range variable. The length
        /// matches the offsets from GetResultsIndex when both are called with the same
        /// historyrange.
        /// </summary>
        public double[] GetNewResultsBuffer(int historyrange)
        {
            return new double[NumberConstantVariables + NumberHistoryRangeVariables * historyrange];
        }

        public int GetSavedVariableIndex(string varname)
        {
            int returnval = -1;
            // On a miss, TryGetValue sets the out value to 0, which is a valid index, so -1 has to
            // be reassigned.
            if (!SavedVariableIndex.TryGetValue(varname, out returnval))
            {
                returnval = -1;
            }
            return returnval;
        }

        /// <summary>
        /// Accepts a variable's normalized spelling as well, because InitializeTypeInformation adds
        /// it as an alias. Returns -1 when the name is unknown.
        /// </summary>
        public int GetAllVariablesIndex(string varname)
        {
            int returnval = -1;
            if (!AllVariableIndexDictionary.TryGetValue(varname, out returnval ))
            {
                returnval = -1;
            }
            return returnval;
        }

        /// <summary>
        /// Takes a saved-variable index, not an all-variable index. Returns None for any index
        /// outside the saved range.
        /// </summary>
        public ValueHistoryType GetValueHistoryType(int savedvariableindex)
        {
            ValueHistoryType returnval = ValueHistoryType.None;
            if (savedvariableindex >=0 && savedvariableindex<SavedDataHistoryTypes.Length)
            {
                returnval = SavedDataHistoryTypes[savedvariableindex];
            }
            return returnval;
        }

        /// <summary>
        /// Returns an empty string, not an exception, when the index is out of range.
        /// </summary>
        public string AttributeName(int attributeindex)
        {
            if (attributeindex >= 0 && attributeindex < AttributeNames.Length)
            {
                return AttributeNames[attributeindex];
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the all-variable index. Returns an empty string when the index is out of range.
        /// </summary>
        public string VariableName(int variableindex)
        {
            if (variableindex >= 0 && variableindex < AllVariableNames.Length)
            {
                return AllVariableNames[variableindex];
            }
            return string.Empty;
        }
    }


    public abstract class VE_EntityType<T>: VE_EntityTypeBase where T : VE_EntityTypeBase
    {
        public VE_EntityType(IRuntimeModel myRuntimeModel, VE_EntityTypeBase parent, string entityName) : 
            base(myRuntimeModel, parent, entityName)
        {
        }        

        public override void Deactivate()
        {
            // Clearing IsActive before notifying the model makes repeated calls do nothing. It
            // also stops a re-entrant call made during the model's deactivation from running the
            // body again.
            if (IsActive)
            {
                IsActive = false;
                this.MyRuntimeModel.Deactivate(this);
                this.RemoveFromSubCollections();
            }
        }
    }
}
