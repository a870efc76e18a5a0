/*
 * Defines an abstract attribute for enum fields and an extension that fetches it from an enum
 * value by reflection, finding the field whose name is the value's text.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SynoLio.Utils
{
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = "This attribute is intended to be an abstract base class for other attributes.")]
    [AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false, Inherited = true)]    

    public abstract class EnumFieldAttribute : System.Attribute
    {
    }

    public static class EnumFieldAttributeExtension
    {
        public static EnumFieldAttribute GetFields(this Enum value)
        {
            EnumFieldAttribute[] sampleAttributes =
            (EnumFieldAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes
            (typeof(EnumFieldAttribute), false);

            // Returns null when the field has no attribute derived from this type; otherwise
            // returns the first one found.
            if (sampleAttributes.Length == 0)
            {
                return null;
            }

            return sampleAttributes[0];
        }
    }
}
