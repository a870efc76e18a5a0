/*
 * An entity attribute with two extra string properties, a mapped array reference and a mapped-to
 * variable name, each a plain get/set over its own backing field.
 */
using SynoLio.Entity;

namespace SynoLio.Attributes
{
    public class VE_MappedAttribute : VE_EntityAttribute
    {
        private string _mappedArrayReference;
        public string MappedArrayReference
        {
            get { return _mappedArrayReference; }
            set {_mappedArrayReference = value; }
        }

        private string _mappedToVariableName;
        public string MappedToVariableName
        {
            get { return _mappedToVariableName; }
            set { _mappedToVariableName = value; }
        }
        /// <summary>
        /// Passes null as the fourth base constructor argument; both mapped strings stay null until
        /// they are set.
        /// </summary>
        public VE_MappedAttribute(VE_EntityTypeBase owner, int attributeIndex, string attributename)
            : base(owner, attributeIndex, attributename, null)
        {
        }
    }
}
