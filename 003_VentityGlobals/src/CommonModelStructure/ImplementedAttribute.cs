/*
 * Field attribute recording an implemented flag, read back from an enum value by reflection.
 */
using System;

namespace VentityGlobals.CommonModelStructure
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ImplementedAttribute : Attribute
    {
        public bool IsIt { get; set; }
        public ImplementedAttribute(bool isIt)
        {
            IsIt = isIt;
        }
        /// <summary>
        /// Throws if the value has no named member or no ImplementedAttribute, since both lookups
        /// take element zero.
        /// </summary>
        public static bool IsEnumValueImplemented(Enum enumVal)
        {
            return ((ImplementedAttribute) enumVal.GetType()
                .GetMember(enumVal.ToString())[0]
                .GetCustomAttributes(typeof(ImplementedAttribute), false)[0]).IsIt;
        }
    }
}
