/*
 * Extends an entity attribute so that its value also names an entity of type T. The entity is
 * found by passing the attribute's string index as the key to a main collection's GetEntity. The
 * result is cached in referredtoentity until ResetReference or the setter clears it;
 * SetCurrentValue calls ResetReference on every change. When the lookup fails after the initial
 * entity load and outside a create action, one warning per attribute is sent to the runtime model.
 */
using System;
using SynoLio;
using SynoLio.Entity;
using SynoLio.Context;
using SynoLio.Collections;
using MathNet.Numerics.Distributions;
using SynoLio.Model;
namespace SynoLio.Attributes
{
    public class VE_EntityConstrainedAttribute<T> : VE_EntityAttribute where T : VE_EntityTypeBase
    {
        private T m_referredToEntity;
        private bool m_firstwarninggiven = false;

        // updated for version x14 issue #79
        private SynoLio.Collections.VE_MainCollection<T> _myMainCollection;

        public VE_EntityConstrainedAttribute(int attributeIndex, string attributename, VE_EntityTypeBase mainCollection) : base(attributeIndex, attributename)
        {
            // The cast yields null when mainCollection is not a VE_MainCollection<T>, and lookups
            // then return default without a warning.
            this._myMainCollection = mainCollection as VE_MainCollection<T>;
            this.MyRuntimeModel = mainCollection.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
        }

        /// <summary>
        /// The base constructor takes MyStringManager from the owner's runtime model, so it is not
        /// reassigned here.
        /// </summary>
        public VE_EntityConstrainedAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename, Func<string> initialvalue, VE_EntityTypeBase mainCollection) : base(owner, attributeIndex, attributename, initialvalue)
        {
            this._myMainCollection = mainCollection as VE_MainCollection<T>;
            this.MyRuntimeModel = mainCollection.MyRuntimeModel;
        }
       

        public VE_EntityConstrainedAttribute(int attributeIndex, string attributename, VE_EntityTypeBase mainCollection, Func<bool> resetFunction) : base(attributeIndex, attributename, resetFunction)
        {
            this._myMainCollection = mainCollection as VE_MainCollection<T>;
            this.MyRuntimeModel = mainCollection.MyRuntimeModel;
            MyStringManager = MyRuntimeModel.MyStringManager;
        }


 
        public VE_EntityConstrainedAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename, Func<string> initialvalue, VE_EntityTypeBase mainCollection, Func<bool> resetFunction) : base(owner, attributeIndex, attributename, initialvalue, resetFunction)
        {
            this._myMainCollection = mainCollection as VE_MainCollection<T>;
            this.MyRuntimeModel = mainCollection.MyRuntimeModel;
        }


        public T referredtoentity
        {
            get
            {
                if (m_referredToEntity == null)
                {
                    // ValueIndex is cast to uint, so the never-read value -1 becomes 4294967295. A
                    // null result is not cached, so each read retries the lookup until it
                    // succeeds.
                    m_referredToEntity = (this._myMainCollection == null) ? (default) : this._myMainCollection.GetEntity((uint)ValueIndex);
                    // m_firstwarninggiven stays true for the life of this attribute, so later
                    // failed lookups stay silent. An ownerless attribute never warns.
                    if (m_referredToEntity == null &&
                        m_firstwarninggiven == false &&
                        this.Owner != null &&
                        this.Owner.CreateActionIsOngoing == false &&
                        this._myMainCollection != null &&
                        this._myMainCollection.MyRuntimeModel.AfterInitialEntityLoad == true)
                    { //warning to user    // must be in collection to reference, will get dynamoc binding warning here
                        // Reading CurrentValue here can itself run the initializer and log a
                        // value.
                        var str = String.Format("Unable to reference Entity Type [{4}] from {1} [{2}] using Attribute [{0}]  = \"{3}\" ", this.Owner.GetUserAttributeName(this.AttributeIndex), this.Owner.GetType().Name, this.Owner.FullyQualifiedName, CurrentValue, BaseTypeName());


                        // issue #79 add custom warning as we now need to send into post the object and what set it here
                        this._myMainCollection.MyRuntimeModel.AddWarning(str, this, this.Owner.GetType().Name + "." + this.Name);


                        m_firstwarninggiven = true;
                    }
                }
                return m_referredToEntity;
            }
            // The assigned value is ignored; an assignment only clears the cache, so the next read
            // looks the entity up again.
            set
            { m_referredToEntity = null; }
        }


        // for SQA a test to check from CSharp code on constrained attributes good code
        public T CheckEntity
        {
            get
            {
                // Same lookup and caching as referredtoentity, but it never warns, so it can probe
                // a reference without adding a warning.
                if (m_referredToEntity == null)
                {
                    m_referredToEntity = (this._myMainCollection == null) ? (default) : this._myMainCollection.GetEntity((uint)ValueIndex);
                    
                }
                    return m_referredToEntity;
            }
        }

        public override void ResetReference()
        {
            m_referredToEntity = null;
        }
        /// <summary>
        /// Used as the entity type name in the lookup warning.
        /// </summary>
        public override string BaseTypeName()
        {
            return typeof(T).Name;
        }

        public override string ToString()
        {
            // Needs Owner for the user-facing attribute name, unlike the base ToString.
            return String.Format("Attribute {0}={1}, constrained to {2}.", Owner.GetUserAttributeName(this.AttributeIndex), CurrentValue, typeof(T).Name);
        }

    }
}
