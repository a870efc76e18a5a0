/*
 * Keeps one registry of entities of type T, each keyed by a uint ID that AddNew either accepts
 * from the caller or derives from a numbered user name. Each accepted item is stored in both
 * AllContainedEntitiesDictionaryU and etbDictU, queued in InitializationList, and, while the model
 * is at end of cycle, in the end-of-cycle lists as well. Changes clear ActiveArrayIsCurrent and
 * the model's RTModel_MainArraysAreSafe flag. The starting size read at construction presizes
 * etbDictU and is compared with the live count in UpdateSuggestedSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Entity;
using SynoLio.Model;
using SynoLio.Utils;

namespace SynoLio.Collections
{
    public class VE_MainCollection<T> : VE_Collection<T> where T : VE_EntityTypeBase
    {
        public Dictionary<uint, T> AllContainedEntitiesDictionaryU = new Dictionary<uint, T>();
        public int initialMainSize;
        /// <summary>
        /// One counter shared by both name-generating paths in AddNew; it advances on every
        /// attempt, so suffixes are not numbered separately per name.
        /// </summary>
        private int m_instanceNdx = 1;

        public VE_MainCollection( IRuntimeModel myRuntimeModel, VE_EntityTypeBase parent, string filterAttributeValues) : base( myRuntimeModel, null, "")
        {
            BaseTypeName = typeof(T).Name + "_";
            NameTemplate = BaseTypeName + "_{0:D4}";
            EndOfCycleCreationList = new List<T>();
            InitializationList = new List<T>();
            MainName = FullyQualifiedName + "MAIN";
            // The size is looked up under MainName, the same key UpdateSuggestedSize later writes
            // back to.
            initialMainSize = runtimeCollectionSizing.StartingSize( MainName);
            etbDictU = new Dictionary<uint,T>( initialMainSize);
        }

        public void UpdateSuggestedSize()
        {
            int currentSize = AllContainedEntitiesDictionaryU.Count;
            // Only growth is reported; a count at or below the starting size leaves the stored
            // size unchanged.
            if( currentSize > initialMainSize)
            {
                runtimeCollectionSizing.UpdateSize( MainName, currentSize);
            }
        }

        public string BaseTypeName { get; set; }

        public string NameTemplate { get; set; }

        public List<T> EndOfCycleCreationList { get; set; }

        public List<T> InitializationList { get; set; }

        public String MainName { get; set; }

        public bool InitialEquationsRequired { get; set; }

        public override bool AddNew( uint EUID, VE_EntityTypeBase item)
        {
            bool hasNonNullUID = false;
            String userName;
            string hashMapKey = null;
            // A nonzero EUID, or any collection item, keeps the caller's key; EUID 0 on a plain
            // entity means a numbered name is generated instead.
            if( (EUID > 0) || ( item.IsCollection))
            {
                if( AllContainedEntitiesDictionaryU.ContainsKey( EUID))
                {
                    // Multiple entities have the same user name.
                    // All but the first copy get a '_' and a number appended to the user name.
                    if( EUID >= UIDManager.MULTIKEY_START)
                    {
                        // Keys at or above MULTIKEY_START are not renamed: the duplicate is
                        // rejected with a warning, and nothing is stored, counted or queued.
                        String euidUserName = MyRuntimeModel.MyUIDManager.UIDName( EUID);
                        String warningMessage = "Duplicate Entity Create for type " + item.GetEntityTypeName() + " Key = " + euidUserName;
                        MyRuntimeModel.AddWarning( warningMessage, this);
                        return false;
                    }
                    // For lower keys the user name plus "_" becomes the prefix for the loop below,
                    // e.g. name "Pump" with m_instanceNdx at 3 first tries "Pump_0003".
                    hashMapKey = MyRuntimeModel.MyStringManager.GetUserName( (int)EUID) + "_";
                    hasNonNullUID = true;
                } else
                {
                    AllContainedEntitiesDictionaryU.Add( EUID, item as T);
                    ActiveArrayIsCurrent = false;
                    MyRuntimeModel.RTModel_MainArraysAreSafe = false;
                }
            } else
            {
                // first assume instance is numbered...
                string instanceNdxStr = m_instanceNdx.ToString( "D4");
                // BaseTypeName already ends in "_", so type Valve with index 12 gives
                // "Valve_0012".
                userName = BaseTypeName + instanceNdxStr;
                m_instanceNdx++;

                try
                {
                    // Dictionary.Add throws when the key already exists; the catch then falls back
                    // to the retry loop with BaseTypeName as prefix, starting from the already
                    // advanced index.
                    EUID = (uint)MyRuntimeModel.MyStringManager.GetStringIndex( userName);
                    AllContainedEntitiesDictionaryU.Add( EUID, item as T);
                    ActiveArrayIsCurrent = false;
                    MyRuntimeModel.RTModel_MainArraysAreSafe = false;
                }
                catch( Exception)
                {
                    hashMapKey = BaseTypeName;
                    hasNonNullUID = true;
                }
            }

            if(hasNonNullUID)
            {
                bool keyAlreadyInUse = true;
                // Each failed lookup or Add bumps the index and retries, so the loop ends only
                // once an unused key is stored.
                while( keyAlreadyInUse)
                {
                    string tempStr;
                    try
                    {
                        string instanceNdxStr = m_instanceNdx.ToString( "D4");
                        tempStr = hashMapKey + instanceNdxStr;
                        EUID = (uint)MyRuntimeModel.MyStringManager.GetStringIndex( tempStr);
                        AllContainedEntitiesDictionaryU.Add( EUID, item as T);
                        ActiveArrayIsCurrent = false;
                        MyRuntimeModel.RTModel_MainArraysAreSafe = false;
                    }
                    catch( Exception)
                    {
                        m_instanceNdx++;
                        continue;
                    }
                    break;
                }
                // The index also advances after success so the next generated name does not reuse
                // the number just taken.
                m_instanceNdx++;
            }

            // EUID now holds the final key; etbDictU.Add below throws if that key is already
            // present there.
            item.EntityUID = EUID;
            _MyCount++;

            ActiveArrayIsCurrent = false;
            etbDictU.Add( EUID, item as T);

            // Items created during end of cycle are also handed to the model, which is flagged to
            // process them.
            if( MyRuntimeModel.EndOfCycle)
            {
                EndOfCycleCreationList.Add( item as T);
                MyRuntimeModel.EndOfCycleCreationRequired = true;
                MyRuntimeModel.EndOfCycleEntities.Add( item as T);
            }

            // Every accepted item stays here until ResetInitialization swaps in an empty list.
            InitializationList.Add( item as T);
            return true;
        }

        public void ResetInitialization()
        {
            InitializationList = new List<T>();
        }

        public override VE_EntityTypeBase GetEntityOrNull( uint key)
        {
            // Returns null for an unknown key rather than throwing.
            return DictionaryUtils.GetValueOrNull( AllContainedEntitiesDictionaryU, key);
        }

        // This is to allow lookup by string name
        public T GetEntity( string key)
        {
            // Uses the same string manager that AddNew uses for generated names, so a name like
            // "Valve_0012" resolves to its stored key.
            uint eUID = (uint) MyRuntimeModel.MyStringManager.GetStringIndex(key);
            return DictionaryUtils.GetValueOrNull( AllContainedEntitiesDictionaryU, eUID);
        }

        public T GetEntity( uint EUID)
        {
            T result = null;
            AllContainedEntitiesDictionaryU.TryGetValue( EUID, out result);
            return result; 
        }

        public T[] AllEntitiesOfType
        {
            get 
            {
                 // ToArray builds a new array, so later adds or removals do not change an array
                 // already returned.
                 return AllContainedEntitiesDictionaryU.Values.ToArray(); 
            }
        }

        public override string MemberTypeName
        {
            get
            {
                return typeof( T).Name;
            }
        }

        public override VE_EntityTypeBase[] AllEntitiesOfType_EntityTypeBases
        {
            get
            {
                return AllContainedEntitiesDictionaryU.Values.ToArray();
            }
        }

        public override void Add( T item)
        {
            // This goes through the base collection only and does not touch the keyed
            // dictionaries; it just marks the model's arrays unsafe.
            base.Add( item);
            MyRuntimeModel.RTModel_MainArraysAreSafe = false;
        }

        public override void Remove( T item)
        {
            base.Remove( item);
            MyRuntimeModel.RTModel_MainArraysAreSafe = false;
        }
    }
}
