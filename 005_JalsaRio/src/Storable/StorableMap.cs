/*
 * Holds named values of several types in a sorted dictionary. It converts them to and from
 * property elements, each with a name attribute and a value child tagged with its type. The typed
 * Put methods wrap plain values in storable items and replace any existing entry. The matching Get
 * methods check the stored item's kind and unwrap it, so each key must be read with the method
 * that matches how it was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace JalsaRio.Storable
{
	public class StorableMap : StorableItem
	{
		/// <summary>
		/// Because the dictionary is sorted, XmlEncode writes properties in key order no matter
		/// what order they were added in.
		/// </summary>
		private readonly SortedDictionary<string, StorableItem> _items = new SortedDictionary<string, StorableItem>();

		public StorableMap() { }

		/// <summary>
		/// Each element must have a name attribute and a value child with a type attribute; if one
		/// is missing, dereferencing null throws. When two elements share a name, the later one
		/// wins.
		/// </summary>
		protected StorableMap(IEnumerable<XElement> propElems)
		{
			foreach (XElement elem in propElems)
			{
				string name = elem.Attribute(NAME_XATTR).Value;
				XElement valueElem = elem.Element(VALUE_XTAG);
				ValueType type = EnumUtils.Parse<ValueType>(valueElem.Attribute(TYPE_XATTR).Value);
				_items[name] = StorableItem.XmlDecodeElemContents(type, valueElem);
			}
		}

		public static StorableMap XmlDecode(IEnumerable<XElement> elems)
		{
			return new StorableMap(elems);
		}

		internal override ValueType Type { get { return ValueType.Map; } }

		#region Xml Serialization

		/// <summary>
		/// Only the property elements are returned; the caller wraps them in a parent such as a
		/// value element or the properties root.
		/// </summary>
		internal override object XmlEncode()
		{
			List<XElement> elems = new List<XElement>();
			foreach (string key in _items.Keys)
			{
				elems.Add(new XElement(PROPERTY_XTAG,
					new XAttribute(NAME_XATTR, key),
					XmlMakeValueElement(_items[key])));
			}
			return elems.ToArray();
		}


		/// <summary>
		/// The type attribute written here is what the decoding constructor reads to choose how to
		/// parse the element's contents.
		/// </summary>
		protected static XElement XmlMakeValueElement(StorableItem item)
		{
			XElement elem = new XElement(VALUE_XTAG, new XAttribute(TYPE_XATTR, item.Type.ToString()));
			elem.Add(item.XmlEncode());
			return elem;
		}

		#endregion

		public bool KeyExists(string name) { return _items.ContainsKey(name); }
		public void RemoveItem(string name) { _items.Remove(name); }

		/// <summary>
		/// Storing under an existing name replaces the old item, even one of another type.
		/// </summary>
		public void PutInt(string name, int value) { _items[name] = new StorableInt(value); }

		public int GetInt(string name)
		{
			// A missing name makes the indexer throw KeyNotFoundException; an item of another type
			// gives null here and throws InvalidCastException below.
			StorableInt item = _items[name] as StorableInt;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not an int");
			}
			return item.Value;
		}

		public void PutDouble(string name, double value) { _items[name] = new StorableDouble(value); }

		public double GetDouble(string name)
		{
			StorableDouble item = _items[name] as StorableDouble;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a double");
			}
			return item.Value;
		}

		public void PutBool(string name, bool value) { _items[name] = new StorableBool(value); }

		public bool GetBool(string name)
		{
			StorableBool item = _items[name] as StorableBool;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a boolean");
			}
			return item.Value;
		}

		public void PutString(string name, string value) { _items[name] = new StorableString(value); }

		public string GetString(string name)
		{
			StorableString item = _items[name] as StorableString;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a string");
			}
			return item.Value;
		}

		/// <summary>
		/// An enum is stored as its name string, so GetString on the same key also works and
		/// GetEnum parses that name back.
		/// </summary>
		public void PutEnum(string name, Enum value) { this.PutString(name, value.ToString()); }
		public T GetEnum<T>(string name) { return EnumUtils.Parse<T>(this.GetString(name)); }

		/// <summary>
		/// The map is stored as a reference, so later changes to the argument show up in this map
		/// and in what it encodes.
		/// </summary>
		public void PutMap(string name, StorableMap value) { _items[name] = value; }

		public StorableMap GetMap(string name)
		{
			StorableMap item = _items[name] as StorableMap;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a StorableMap");
			}
			return item;
		}

		public void PutIntList(string name, IEnumerable<int> values)
		{
			// The StorableList constructor copies the projected items into its own list, so the
			// values are enumerated once, right here.
			_items[name] = new StorableList(ValueType.Int, System.Linq.Enumerable.Select(values, el => new StorableInt(el)));
		}

		public List<int> GetIntList(string name)
		{
			StorableList item = _items[name] as StorableList;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a list");
			}
			// The item-type check stops, for example, a double list from being read as ints, which
			// would make the casts below throw.
			if (item.ItemType != ValueType.Int)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is a list of " + item.ItemType.ToString() + " values");
			}
			return item.GetItems().ConvertAll<int>(el => ((StorableInt)el).Value);
		}

		public void PutDoubleList(string name, IEnumerable<double> values)
		{
			_items[name] = new StorableList(ValueType.Double, System.Linq.Enumerable.Select(values, el => new StorableDouble(el)));
		}

		public List<double> GetDoubleList(string name)
		{
			StorableList item = _items[name] as StorableList;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a list");
			}
			if (item.ItemType != ValueType.Double)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is a list of " + item.ItemType.ToString() + " values");
			}
			return item.GetItems().ConvertAll<double>(el => ((StorableDouble)el).Value);
		}

		public void PutBoolList(string name, IEnumerable<bool> values)
		{
			_items[name] = new StorableList(ValueType.Bool, System.Linq.Enumerable.Select(values, el => new StorableBool(el)));
		}

		public List<bool> GetBoolList(string name)
		{
			StorableList item = _items[name] as StorableList;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a list");
			}
			if (item.ItemType != ValueType.Bool)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is a list of " + item.ItemType.ToString() + " values");
			}
			return item.GetItems().ConvertAll<bool>(el => ((StorableBool)el).Value);
		}

		public void PutStringList(string name, IEnumerable<string> values)
		{
			_items[name] = new StorableList(ValueType.String, System.Linq.Enumerable.Select(values, el => new StorableString(el)));
		}

		public List<string> GetStringList(string name)
		{
			StorableList item = _items[name] as StorableList;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a list");
			}
			if (item.ItemType != ValueType.String)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is a list of " + item.ItemType.ToString() + " values");
			}
			return item.GetItems().ConvertAll<string>(el => ((StorableString)el).Value);
		}

		public void PutMapList(string name, IEnumerable<StorableMap> values)
		{
			// The maps go in by reference and aren't copied.
			_items[name] = new StorableList(ValueType.Map, values);
		}

		public List<StorableMap> GetMapList(string name)
		{
			StorableList item = _items[name] as StorableList;
			if (item == null)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is not a list");
			}
			if (item.ItemType != ValueType.Map)
			{
				throw new InvalidCastException("Item for key \"" + name + "\" is a list of " + item.ItemType.ToString() + " values");
			}
			// Each element is returned as the same instance stored, so editing a returned map
			// changes this map's contents.
			return item.GetItems().ConvertAll<StorableMap>(el => ((StorableMap)el));
		}


	}
}
