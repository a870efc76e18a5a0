/*
 * Keeps a registry of entity collections keyed by type and a registry of single instances keyed by
 * their runtime type, and answers lookups by type, key or type name. Adding a collection also
 * records the collection object as a singleton. Lookups by key or for the first entity try the
 * collection for the type first, then fall back to the singleton stored under that same type.
 * Arrays of both registries and a name-to-type map are cached, and the add methods clear flags so
 * the next read rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Utils;
using SynoLio.Entity;

namespace SynoLio.Model
{
    public class MainCollectionManager
    {
        /// <summary>
        /// Maps a short type name (Type.Name, no namespace) to its Type; it is rebuilt only when
        /// AllTypeDictionaryCurrent is false.
        /// </summary>
        private Dictionary<string, Type> AllTypesDictionary = new Dictionary<string, Type>();
        /// <summary>
        /// These flags start false, so the first read of each cache builds it.
        /// </summary>
        private bool AllTypesArrayCurrent { get; set; }
        private bool AllSingletonsArrayCurrent { get; set; }
        private bool AllTypeDictionaryCurrent { get; set; }

        public Dictionary<Type, VE_EntityTypeBase> MainCollectionDictionary;

        public Dictionary<Type, VE_EntityTypeBase> SingletonDictionary;

        private VE_EntityTypeBase[] m_AllMainCollectionsArray;
        private VE_EntityTypeBase[] m_AllSingletonsArray;

        public MainCollectionManager()
        {
            MainCollectionDictionary = new Dictionary<Type, VE_EntityTypeBase>();
            SingletonDictionary = new Dictionary<Type, VE_EntityTypeBase>();
        }

        public VE_EntityTypeBase MainCollection(Type T)
        {
            return MainCollectionDictionary.GetValueOrNull(T);
        }

        public void AddMainCollection(Type T, VE_EntityTypeBase mainCollection)
        {
            // Dictionary.Add throws on a duplicate T, so each type can hold only one collection.
            MainCollectionDictionary.Add(T, mainCollection);
            // The singleton is keyed by the collection's own runtime type, not by T.
            AddSingleton(mainCollection); // otherwise the singletons array won't get created
            AllTypeDictionaryCurrent = false; // trigger refresh all
            AllTypesArrayCurrent = false;
        }

        public void AddSingleton(VE_EntityTypeBase singletonentity)
        {
            var T = singletonentity.GetType();
            // A second instance of an already registered type is ignored, so the first one added
            // stays.
            if (!SingletonDictionary.ContainsKey(T))
            {
                SingletonDictionary.Add(T, singletonentity);
                AllTypeDictionaryCurrent = false; //  trigger refresh all
                AllSingletonsArrayCurrent = false; //  trigger refresh all
            }
        }


        public VE_EntityTypeBase GetEntity(Type T, uint keyvalue)
        {
            VE_EntityTypeBase retval = null;
            var mainCollection = MainCollection(T);

            if (mainCollection != null)
            {
                retval = mainCollection.GetEntityOrNull(keyvalue);
            }

            // Reached when no collection exists for T or the key is absent from it.
            if (retval == null)
            {
                SingletonDictionary.TryGetValue(T, out retval);
            }

            return retval;
        }

        public VE_EntityTypeBase GetFirstEntityByType(Type T)
        {
            VE_EntityTypeBase retval = null;
            var mainCollection = MainCollection(T);

            if (mainCollection != null)
            {
                retval = mainCollection.GetFirstEntityByType();
            }

            if (retval == null)
            {
                SingletonDictionary.TryGetValue(T, out retval);
            }

            return retval;
        }

        public Type GetTypeFromName(string entitytypename)
        {
            if (!AllTypeDictionaryCurrent)
            {
                BuildAllTypesDictionary();
            }

            // Returns null for an unknown name.
            AllTypesDictionary.TryGetValue(entitytypename, out var retval);
            return retval;
        }


        public bool AddToMainCollection(int mainCollectionIndex, uint UID, VE_EntityTypeBase etb)
        {
            if (!AllTypesArrayCurrent)
            {
                // The index refers to a position in this snapshot of the collection values; an
                // index outside it throws IndexOutOfRangeException.
                m_AllMainCollectionsArray = MainCollectionDictionary.Values.ToArray();
                AllTypesArrayCurrent = true;
            }

            return m_AllMainCollectionsArray[mainCollectionIndex].AddNew(UID, etb);
        }

        public VE_EntityTypeBase GetSingleton(Type T)
        {
            VE_EntityTypeBase retval = null;
            SingletonDictionary.TryGetValue(T, out retval);
            return retval;
        }

        public VE_EntityTypeBase[] AllTypesArray
        {
            get
            {
                if (!AllTypesArrayCurrent)
                {
                    m_AllMainCollectionsArray = MainCollectionDictionary.Values.ToArray();
                    AllTypesArrayCurrent = true;
                }

                return m_AllMainCollectionsArray;
            }
        }

        public VE_EntityTypeBase[] AllSingletonsArray
        {
            get
            {
                if (!AllSingletonsArrayCurrent)
                {
                    m_AllSingletonsArray = SingletonDictionary.Values.ToArray();
                    AllSingletonsArrayCurrent = true;
                }

                return m_AllSingletonsArray;
            }
        }

        public void BuildAllTypesDictionary()
        {
            // A fresh dictionary drops names left over from the previous build.
            AllTypesDictionary = new Dictionary<string, Type>();
            VE_EntityTypeBase[] items = AllTypesArray;
            foreach (VE_EntityTypeBase etb in items)
            {
                try
                {
                    // Collections register the type they hold, not their own type, so a collection
                    // of X is found under "X".
                    var T = etb.GetCollectedType();
                    // Add throws on a repeated name, and the empty catch swallows it, so the first
                    // type with a given short name wins. For example, if a collection of X is
                    // registered and a singleton whose type is also named X follows, only the
                    // collection's type is kept.
                    AllTypesDictionary.Add(T.Name, T);
                }
                catch (Exception)
                {
                }
            }

            items = AllSingletonsArray;
            foreach (var etb in items)
            {
                try
                {
                    var T = etb.GetType();
                    // Singletons register their runtime type; any failure here is silently skipped
                    // too.
                    AllTypesDictionary.Add(T.Name, T);
                }
                catch (Exception)
                {
                }
            }

            AllTypeDictionaryCurrent = true;
        }
    }
}
