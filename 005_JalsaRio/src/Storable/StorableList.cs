using System.Collections.Generic;
using System.Xml.Linq;

namespace JalsaRio.Storable
{
	/// <summary>
	/// item-type must be a single item type (ie, no list of list, or list of map)
	/// Also, you can NOT tell a DoubleList from an IntList from a BoolList from a StringList.
	/// You can tell a map-list or int-list from anything else.
	/// </summary>
	internal class StorableList : StorableItem
	{
		/// <summary>
		/// Only GetItems hands these out, and always as a copy, so callers cannot add to or remove
		/// from this list.
		/// </summary>
		private List<StorableItem> Items;
		internal override ValueType Type { get { return ValueType.List; } }
		internal ValueType ItemType { get; private set; }

		internal StorableList(ValueType itemType, IEnumerable<StorableItem> items)
		{
			ItemType = itemType;
			Items = new List<StorableItem>(items);
		}

		internal List<StorableItem> GetItems()
		{
			return new List<StorableItem>(Items);
		}

		#region Xml Serialization

		/// <summary>
		/// The info element goes first and carries the item type, because a list of nothing must
		/// still decode to the right type.
		/// </summary>
		internal override object XmlEncode()
		{
			List<XElement> elems = new List<XElement>
			{
				new XElement(INFO_XTAG, new XAttribute(ITEMTYPE_XATTR, ItemType.ToString()))
			};
			elems.AddRange(Items.ConvertAll(item => XmlMakeItemElement(item)));
			return elems.ToArray();
		}

		public static StorableList XmlDecode(IEnumerable<XElement> elems)
		{
			// First throws when no info element exists, so a list without one cannot be decoded.
			XElement infoElem = System.Linq.Enumerable.First(elems, xe => xe.Name == INFO_XTAG);
			ValueType itemType = EnumUtils.Parse<ValueType>(infoElem.Attribute(ITEMTYPE_XATTR).Value);
			IEnumerable<XElement> itemElems = System.Linq.Enumerable.Where(elems, xe => xe.Name == ITEM_XTAG);
			// Every item is decoded as the one item type from info; item elements carry no type of
			// their own.
			return new StorableList(itemType, System.Linq.Enumerable.Select(itemElems, xe => XmlDecodeElemContents(itemType, xe)));
		}

		#endregion

		#region Xml Coding Helpers

		private static XElement XmlMakeItemElement(StorableItem item)
		{
			XElement elem = new XElement(ITEM_XTAG);
			elem.Add(item.XmlEncode());
			return elem;
		}

		#endregion

	}
}
