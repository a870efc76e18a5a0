using System;
using System.Globalization;

namespace JalsaRio.Storable
{
	/// <summary>
	/// Holds one value that is fixed at construction; encoding writes it as invariant-culture text.
	/// </summary>
	internal abstract class StorableScalar<T> : StorableItem
	{
		private T RawVal;

		public StorableScalar(T value)
		{
			RawVal = value;
		}

		public T Value { get { return RawVal; } }

		internal override object XmlEncode()
		{
			// Written with the invariant culture, as double values are parsed back, so a file
			// reads the same under every culture; a null string is written as empty.
			return Convert.ToString(Value, CultureInfo.InvariantCulture);
		}
	}

	internal class StorableInt : StorableScalar<int>
	{
		public static StorableInt XmlDecode(string value)
		{
			// Parse throws on text that is not a valid int, for example an empty element.
			return new StorableInt(int.Parse(value));			
		}

		public StorableInt(int value) : base(value) { }
		internal override ValueType Type { get { return ValueType.Int; } }
	}

	internal class StorableDouble : StorableScalar<double>
	{
		public static StorableDouble XmlDecode(string value)
		{
			return new StorableDouble(double.Parse(value, CultureInfo.InvariantCulture));
		}

		public StorableDouble(double value) : base(value) { }
		internal override ValueType Type { get { return ValueType.Double; } }
	}

	internal class StorableBool : StorableScalar<bool>
	{
		public static StorableBool XmlDecode(string value)
		{
			return new StorableBool(bool.Parse(value));
		}

		public StorableBool(bool value) : base(value) { }
		internal override ValueType Type { get { return ValueType.Bool; } }
	}

	internal class StorableString : StorableScalar<string>
	{
		public static StorableString XmlDecode(string value)
		{
			return new StorableString(value);
		}

		public StorableString(string value) : base(value) { }
		internal override ValueType Type { get { return ValueType.String; } }
	}
}
