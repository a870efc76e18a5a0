/*
 * Base for values that can be written into the property XML format. Every subclass reports a type
 * tag and its own XML content. Decoding uses the type tag, which the enclosing map element stores,
 * to pick the subclass that parses that content.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace JalsaRio.Storable
{
	public abstract class StorableItem
	{
		internal static readonly string INFO_XTAG = "info";
		internal static readonly string ITEM_XTAG = "item";
		internal static readonly string PROPERTIES_XTAG = "properties";
		internal static readonly string PROPERTY_XTAG = "property";
		internal static readonly string VALUE_XTAG = "value";

		internal static readonly string ITEMTYPE_XATTR = "item_type";
		internal static readonly string NAME_XATTR = "name";
		internal static readonly string TYPE_XATTR = "type";

		/// <summary>
		/// StorableMap writes this tag into each value element's type attribute, and decoding
		/// switches on it.
		/// </summary>
		internal abstract ValueType Type { get; }
		internal abstract object XmlEncode();

		#region Xml Decoding Helpers

		/// <summary>
		/// Scalars decode from the element's text, while lists and maps decode from its child
		/// elements. A tag with no case here throws.
		/// </summary>
		internal static StorableItem XmlDecodeElemContents(ValueType type, XElement elem)
		{
			switch (type)
			{
			case ValueType.Int: return StorableInt.XmlDecode(elem.Value);
			case ValueType.Double: return StorableDouble.XmlDecode(elem.Value);
			case ValueType.Bool: return StorableBool.XmlDecode(elem.Value);
			case ValueType.String: return StorableString.XmlDecode(elem.Value);
			case ValueType.List: return StorableList.XmlDecode(elem.Elements());
			case ValueType.Map: return StorableMap.XmlDecode(elem.Elements());
			default: throw new NotImplementedException("Can't decode from XML a value of type " + type.ToString());
			}
		}

		#endregion
	}
}
