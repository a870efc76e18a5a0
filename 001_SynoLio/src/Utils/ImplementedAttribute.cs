/*
 * Marks enum fields with a flag and reads that flag back by reflection from an enum value.
 */
using System;

namespace SynoLio.Utils
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ImplementedAttribute : Attribute
    {
        public ImplementedAttribute(bool isIt)
        {
            IsIt = isIt;
        }
        public bool IsIt { set; get; }

        public static bool IsEnumValueImplemented(Enum enumVal)
        {
            Type enumType = enumVal.GetType();
            string name = enumVal.ToString();
            // The enum member must carry this attribute, because the first entry of the lookup is
            // taken without a length check.
            Attribute attribute = (Attribute)enumType.GetMember(name)[0].
                                      GetCustomAttributes(typeof(ImplementedAttribute), false)[0];
            return ((ImplementedAttribute)attribute).IsIt;
        }
    }
}
