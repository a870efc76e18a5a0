using System;
using SynoLio;
using SynoLio.Model;
using SynoLio.Entity;
using SynoLio.Context;
using SynoLio.Collections;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;

namespace SynoLio.Attributes
{
    /// <summary>
    /// Holds a string value whose string index is resolved lazily and cached.
    /// </summary>
    public class VE_ActionAttribute
    {
        // the attribute either can be a refereence to an entity, 
        //    an attribute of a referenced Entities, 
        //    or an attribute of {self} e.g. current entity inside the scope of that Entities ACTIONS
        //    the entities.
        private string m_CurrentValue;
        private int _valueindex = -1;
        private RuntimeModel MyRuntimeModel;

        // the action attribute can be its own
        public string CurrentValue
        {
            get { return m_CurrentValue; }
            set
            { m_CurrentValue = value;
                // Any new value invalidates the cached index.
                _valueindex = -1;
            }

        }
        public string AttributeValue
        {
            get { return m_CurrentValue; }
            set
            {
                m_CurrentValue = value;
                _valueindex = -1;
            }

        }

        public VE_ActionAttribute(RuntimeModel myRuntimeModel)
        {
            m_CurrentValue = String.Empty;
            MyRuntimeModel = myRuntimeModel;
        }
        
        public int ValueIndex
        {
            get
            {
                // A negative index means "not yet resolved".
                if (_valueindex < 0)
                {
                    _valueindex = MyRuntimeModel.MyStringManager.GetStringIndex(m_CurrentValue);
                }
                return _valueindex;
            }
        }



        public string CheckEntity
        {
            get
            {
                // An index below 1 (empty or unresolved) is treated as no entity reference.
                if (ValueIndex < 1) { return null; }
                return AttributeValue;
         
            }
        }
    }
}
