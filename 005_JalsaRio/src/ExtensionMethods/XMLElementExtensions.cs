/*
 * Reads and writes typed XML attributes and elements using the invariant culture. The readers fall
 * back to a default value instead of throwing when the attribute is missing or its text doesn't
 * parse.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace JalsaRio.ExtensionMethods
{
	public static class XMLElementExtensions
	{
		public static void AddStringAttribute(this XElement elem, string attributename, string newvalue)
		{
			// A null or empty value adds no attribute, so StringAttribute later returns null for
			// it rather than "".
			if (string.IsNullOrEmpty(newvalue) == false)
			{
				elem.Add(new XAttribute(attributename, newvalue));
			}
		}

		public static void AddFloatAttribute(this XElement elem, string attributename, float newvalue)
		{
			// With the invariant culture, 1.5 is always written as "1.5" and never as "1,5", which
			// matches how FloatAttribute parses it.
			elem.Add(new XAttribute(attributename, newvalue.ToString(NumberFormatInfo.InvariantInfo)));
		}

		public static string StringAttribute(this XElement elem, string attributename)
		{
			// The explicit string cast yields null when the attribute is absent, instead of
			// throwing.
			return (string)elem.Attribute(attributename);
		}

        public static string StringElement(this XElement elem, string elementname)
        {
            return (string)elem.Element(elementname);
        }

        public static void AddBooleanAttribute(this XElement elem, string attributename, bool value)
		{
			// This writes "True" or "False", which the bool? cast used by the readers below
			// accepts.
			elem.Add(new XAttribute(attributename, value.ToString()));
		}

        public static bool BooleanAttributeDefaultFalse(this XElement elem, string attributename)
        {
            try
            {
                // A missing attribute casts to null and gets the default; text that isn't a
                // boolean throws and is caught, so it also gets the default.
                return (bool?)elem.Attribute(attributename) ?? false;
            }
            catch
            {
                return false;
            }
        }

        public static bool BooleanAttributeDefaultTrue(this XElement elem, string attributename)
        {
            try
            {
                return (bool?)elem.Attribute(attributename) ?? true;
            }
            catch
            {
                return true;
            }
        }

        public static bool BooleanAttributeWithDefault(this XElement elem, string attributename, bool defaultvalue)
        {
            try
            {
                return (bool?)elem.Attribute(attributename) ?? defaultvalue;
            }
            catch
            {
                return defaultvalue;
            }
        }
                
        public static float FloatAttribute(this XElement elem, string attname)
		{
			try
			{
				// A missing attribute throws when Value is read, and that is caught here, so a
				// missing value, an unparsable value and a real 0 all read as 0.
				return float.Parse(elem.Attribute(attname).Value, NumberFormatInfo.InvariantInfo);
			}
			catch
			{
				return 0;
			}

		}

		public static int IntegerAttribute(this XElement elem, string attributename)
		{
			int value = 0;
			try
			{
				value = int.Parse(elem.Attribute(attributename).Value, NumberFormatInfo.InvariantInfo);
			}
			catch
			{
				value = 0;
			}
			return value;
		}

		public static void AddIntegerAttribute(this XElement elem, string attributename, int value)
		{
			try
			{
				elem.Add(new XAttribute(attributename, value.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)));
			}
			catch
			{
				
			}

		}
	}
}
