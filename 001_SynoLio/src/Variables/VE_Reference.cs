using System;
using System.Collections.Generic;
using SynoLio.Attributes;
using SynoLio.Entity;
using SynoLio.Model;

namespace SynoLio.Variables
{
    /// <summary>
    /// Creates a reference by Reference name for an entity located by the selector function
    /// </summary>
    /// <typeparam name="T">The type of entity</typeparam>
    public class VE_Reference<T> : IReferenceReset where T : VE_EntityTypeBase
    {
        /// <summary>
        /// Selector function that selects a specified type of entity.
        /// </summary>
        [NonSerialized]
        private Func<T> m_selector;
        /// <summary>
        /// Selector function that creates a new sub collected class instance
        /// </summary>
        [NonSerialized]
        private Func<T> m_newSubCollection;
        /// <summary>
        /// selector function to get UID if lookup fails
        /// </summary>
        [NonSerialized]
        private Func<uint> m_getUID;
        /// <summary> Name of this Reference </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Owner of this reference
        /// </summary>
        public string OwnerName { get;  private set; }
        /// <summary>
        /// Owner of this reference
        /// </summary>
        [NonSerialized]
        private VE_EntityTypeBase m_ownerEntity;

        /// <summary>
        /// Attributes that depend on this reference
        /// </summary>
        public List<VE_EntityAttribute> LinkedEntityAttributes = new List<VE_EntityAttribute>();

        /// <summary> Entity does it? exist? </summary>
        public bool Exists => TargetEntity != null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ownername">Name of the owner</param>
        /// <param name="referenceName">Name of the Reference</param>
        /// <param name="selector">Selects an entity</param>
        public VE_Reference(string ownername,string referenceName,Func<T> selector)
        {
            OwnerName = ownername;
            Name = referenceName;
            m_selector = selector;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ownerEntity">Name of the owner</param>
        /// <param name="referenceName">Name of the Reference</param>
        /// <param name="selector">Selects an entity</param>
        public VE_Reference(VE_EntityTypeBase ownerEntity, string referenceName, Func<T> selector)
        {
            m_ownerEntity = ownerEntity;
            Name = referenceName;
            m_selector = selector;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ownername">Name of the owner</param>
        /// <param name="referenceName">Name of the Reference</param>
        /// <param name="selector">Selects an entity</param>
        /// <param name="getUID">Selector fxn to get UID if lookup fails</param>
        public VE_Reference(string ownername, string referenceName, Func<T> selector, Func<uint> getUID)
        {
            OwnerName = ownername;
            Name = referenceName;
            m_selector = selector;
            m_getUID = getUID;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ownerEntity">Name of the owner</param>
        /// <param name="referenceName">Name of the Reference</param>
        /// <param name="selector">Selects an entity</param>
        /// <param name="getUID">Selector fxn to get UID if lookup fails</param>
        public VE_Reference(VE_EntityTypeBase ownerEntity, string referenceName, Func<T> selector, Func<uint> getUID)
        {
            m_ownerEntity = ownerEntity;
            Name = referenceName;
            m_selector = selector;
            m_getUID = getUID;
        }

        public VE_Reference(string ownername, string referenceName, Func<T> selector, Func<T> newSubCollection)
        {
            OwnerName = ownername;
            Name = referenceName;
            m_selector = selector;
            m_newSubCollection = newSubCollection;
        }

        public VE_Reference(VE_EntityTypeBase ownerEntity, string referenceName, Func<T> selector, Func<T> newSubCollection)
        {
            m_ownerEntity = ownerEntity;
            Name = referenceName;
            m_selector = selector;
            m_newSubCollection = newSubCollection;
        }

        //
        // Summary:
        //     Resets this instance.
        public void Reset()
        {
            // Clears only the cached target; the next read calls the selector again.
            TargetEntity = default(T);
        }

        /// <summary>
        /// Ensures the null-reference warning is issued at most once per instance, including after
        /// Reset.
        /// </summary>
        private bool warninggiven = false;

        /// <summary>
        /// Returns the referred to entity.
        /// </summary>
        public T referredtoentity
        {
            // Resolves the target lazily. The selector is tried first, then the sub-collection
            // factory, and any exception from the selector is swallowed so the target stays null.
            get
            {
                //-----------------------------------------------------------------
                // Null case - this may occur is orphaned case without a pilot and 
                // other events may cause this case also.  It should be evaluated in other ways.
                // For the time being it eliminates spurious runtime outages.
                //- This probably happens when a VE_ references a VE_, the referenced VE_ is deleted
                // (in the editor) when an other person's child instance is not deleted.  In this case the
                // instance can't find the data and is null.  The two current examples are at school for 
                // household members (no one to go to school with) and at work for family members expecting
                // a family network.
                if (TargetEntity == null)
                {
                    try
                    {
                        TargetEntity = m_selector();
                    }
                    catch (Exception)
                    {
                        //-- do nothing - typically happens for Orphaned references
                    }
                    // Limit to only cases where TargetEntity is still null.  Somehow task succeeds but reference is then null.
                    //- This probably happens when a VE_ references a VE_, the referenced VE_ is deleted
                    // (in the editor) when an other person's child instance is not deleted.  In this case the
                    // instance can't find the data and is null.  The two current examples are at school for 
                    // household members (no one to go to school with) and at work for family members expecting
                    // a family network.
                    if(TargetEntity == null && m_newSubCollection != null)
                        TargetEntity = m_newSubCollection();

                    //- This event is not allowed and should no longer occur with the
                    //  post or editor compilation checks in place.
                    if (TargetEntity == null && !warninggiven && m_ownerEntity != null && !m_ownerEntity.CreateActionIsOngoing)
                    {
                        RuntimeModel runtimeModel = m_ownerEntity?.MyRuntimeModel;

                        if (runtimeModel != null && runtimeModel.RTModel_InitialLoad == true)
                        {
                            // Name-only constructors leave m_ownerEntity null, so this fills
                            // OwnerName only for the entity-based constructors.
                            if (String.IsNullOrEmpty(OwnerName) && m_ownerEntity != null)
                            {
                                OwnerName = m_ownerEntity.FullyQualifiedName;
                            }

                            try
                            {
                                // Without a UID function the message reports UID 0, whatever name
                                // the UID manager gives that.
                                uint desiredUID = 0;
                                if(m_getUID != null)
                                {
                                    desiredUID = m_getUID();
                                }
                                // If reference was located by name instead of UID, using Desired UID may be incorrect.
                                var message = "Null reference " + Name + "  in " + OwnerName + " using \"" + 
                                    runtimeModel.MyUIDManager.UIDName(desiredUID) + "\". This may cause other errors and warnings.";
                                runtimeModel.AddWarning(message, this, m_ownerEntity.GetEntityTypeName() + "." + Name);
                                // Repeatedly getting this if children are not automatically deleted when parents are
                                warninggiven = true;
                            }
                            catch (Exception e)
                            {
                                var message = " Null reference " + Name + " in " + OwnerName + 
                                              " Exception message:  \"" + e.Message + "\". This may cause other errors and warnings.";

                                runtimeModel.AddWarning(message, this, m_ownerEntity.GetEntityTypeName() + "." + Name);
                                warninggiven = true;
                            }
                        }
                    }
                }
                return this.TargetEntity;
            }
            set{ this.TargetEntity = value;}
        }
        
        /// <summary>
        /// Public field; writing it directly skips the lazy lookup, the fallbacks and the warning.
        /// </summary>
        public T TargetEntity;

        /// <summary>
        /// Check the referredTo entity - but don't create a warning if it is null.
        /// </summary>
        public T CheckEntity
        {
            // Unlike referredtoentity, exceptions from the selector propagate here and the
            // sub-collection factory is never used.
            get
            {
                if (TargetEntity == null)
                {
                    TargetEntity = m_selector();
                }
                return this.TargetEntity;
            }
        }

        /// <summary>
        /// Adds an entity attribute only if it does not already exist
        /// This is needed when added edges to a mulitedge.
        /// </summary>
        /// <param name="attribute"></param>
        public bool AddReferencedAttribute(VE_EntityAttribute attribute)
        {
            // Duplicates are found by reference equality, and the check is a linear scan over all
            // linked attributes.
            foreach (VE_EntityAttribute att in LinkedEntityAttributes)
            {
                if (att == attribute)
                    return false;
            }
            LinkedEntityAttributes.Add(attribute);
            return true;
        }

        /// <summary>
        /// Returns a value that is 1 if the value is null
        /// </summary>
        /// <returns>
        /// <c>1</c> if this instance is null; otherwise, <c>0</c>.
        /// </returns>
        public double IsNull
        {
            // Reads the cached field only and never triggers the selector, so it returns 1 before
            // the first resolution.
            get
            {
                if (TargetEntity == null)
                {
                    return 1.0;
                }
                else
                {
                    return 0.0;
                }
            }
        }
    }
}
