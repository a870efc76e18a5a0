/*
 * Holds entities of type T keyed by EntityUID in a dictionary, with a separate count and a lazily
 * rebuilt array snapshot for index-based iteration. Add, AddSafe and Remove mark the snapshot
 * stale, and ActiveArray and ActiveArraySize rebuild it on the next read. Growth of the snapshot
 * is reported to the shared CollectionSizing under the collection's fully qualified name. Later
 * collections with that name start their dictionary at the recorded size.
 */
using System.Collections.Generic;
using System;
using SynoLio.Attributes;
using SynoLio.Entity;
using SynoLio.Model;
using SynoLio.Context;
using MathNet.Numerics;
using System.Xml.Linq;

namespace SynoLio.Collections
{
    public class VE_Collection<T> : VE_EntityType<VE_Collection<T>>, IVE_Collection where T : VE_EntityTypeBase
    {
        /// <summary>
        /// Kept as a separate counter. Add changes it before the dictionary does, so a duplicate
        /// UID that makes Add throw leaves it one above etbDictU.Count.
        /// </summary>
        public double _MyCount  { get; set; }

        public SynoLio.Context.CollectionSizing runtimeCollectionSizing;

        private int intialSize;
        private int currentarraysize;

        string CollectionName;

        protected Dictionary<uint, T> etbDictU;

        /// <summary>
        /// False after any change. Read through ActiveArray or ActiveArraySize to get a fresh
        /// snapshot.
        /// </summary>
        public bool ActiveArrayIsCurrent = false;
        /// <summary>
        /// Never shrinks. Only the first SafeSize entries belong to the current members; later
        /// slots can keep entities from earlier snapshots.
        /// </summary>
        public T[] SafeActiveArray = null;
        public int SafeSize = 0;

        public T[] ActiveArray {
            get {
                if(!ActiveArrayIsCurrent) { UpdateActiveArray(); }
                return SafeActiveArray;
            }
        }

        public int ActiveArraySize {
            get {
                if (!ActiveArrayIsCurrent) { UpdateActiveArray(); }
                return SafeSize;
            }
        }

        public void UpdateActiveArray() {
            var currentitems = etbDictU.Count;
            // Grows to exactly the member count when that exceeds the current size. For example,
            // 12 members against a size of 10 make a 12-slot array and record 12 for this name.
            if (currentitems > currentarraysize)
            {
                SafeActiveArray = new T[currentitems];
                currentarraysize = currentitems;
                runtimeCollectionSizing.UpdateSize(CollectionName, currentitems);
            }
            if (SafeActiveArray == null) { SafeActiveArray = new T[currentarraysize]; }

            int ndx = 0;
            // The array is sized from the dictionary, so every member fits.
            try {
                foreach (var item in etbDictU.Values)
                {
                    SafeActiveArray[ndx++] = item;
                }
            }
            catch (Exception e)

            {
                // if entity is null something is wrong the model is ending
            }
            SafeSize = ndx;
            ActiveArrayIsCurrent = true;
        }

        /// <summary>
        /// This constructor leaves currentarraysize at 0, so the first rebuild with any members
        /// allocates a new array and reports its size.
        /// </summary>
        public VE_Collection(IRuntimeModel myRuntimeModel)
            : base(myRuntimeModel, null,"")
        {
            _MyCount = 0; IsCollection = true;
            runtimeCollectionSizing = myRuntimeModel.MyCollectionSizingManager;

            CollectionName = this.FullyQualifiedName;

            // Names that were never reported start at 10.
            intialSize = runtimeCollectionSizing.StartingSize(CollectionName);

            etbDictU = new Dictionary<uint, T>(intialSize);
        } 

        public VE_Collection(SynoLio.Model.IRuntimeModel myRuntimeModel, VE_EntityTypeBase parent, string entityName)
            : base(myRuntimeModel, parent, entityName)
        {
            _MyCount = 0; IsCollection = true;
            runtimeCollectionSizing = myRuntimeModel.MyCollectionSizingManager;

            CollectionName = this.FullyQualifiedName;

            intialSize = runtimeCollectionSizing.StartingSize(CollectionName);

            etbDictU = new Dictionary<uint, T>(intialSize);

            currentarraysize = intialSize;
        }

    public override bool IsMemberOf(Entity.VE_EntityTypeBase member)
    {
        // False for null, or for any entity whose UID is not a key.
        if (member !=null && etbDictU.ContainsKey(member.EntityUID))
        {
                // already a member
            return true;
        }

        return false;
    }

        /// <summary>
        /// Checks the key directly, so valueidx is treated as an entity UID.
        /// </summary>
        public override bool Contains(uint valueidx)
        {
            return etbDictU.ContainsKey(valueidx);

        }

        public override Type GetCollectedType()
        {
            return typeof(T);
        }

        public virtual void Add(T item)
        {
            _MyCount++;
            ActiveArrayIsCurrent = false;
            etbDictU.Add(item.EntityUID, item);
        }

        /// <summary>
        /// Skips an entity whose UID is already present, leaving the count unchanged.
        /// </summary>
        public virtual void AddSafe(T item)
        {
            // only add if isn't already a member
            if (!etbDictU.ContainsKey(item.EntityUID))
            {
                _MyCount++;
                ActiveArrayIsCurrent = false;
                etbDictU.Add(item.EntityUID, item);
            }
        }

        public virtual void Remove(T item)
        {
            ActiveArrayIsCurrent = false;
            // The count drops only when the item was a member.
            if (etbDictU.Remove(item.EntityUID)) _MyCount--;
        }

        public void Remove(uint entityUID)
        {
            ActiveArrayIsCurrent = false;
            if (etbDictU.Remove(entityUID)) _MyCount--;

        }

        #region Collection methodds

        /// <summary>
        /// Returns the separate counter, not etbDictU.Count.
        /// </summary>
        public override double GetCount()
        {
            return _MyCount;  
        }



        #endregion
    }
}
