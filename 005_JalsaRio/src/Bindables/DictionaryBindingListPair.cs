using System;
using System.Collections.Generic;
using System.Linq;

namespace JalsaRio.Bindables
{
	public sealed class DictionaryBindingListPair<TKey, TValue>
	{
		private readonly TKey key;
		private readonly IDictionary<TKey, TValue> data;

		public DictionaryBindingListPair(TKey key, IDictionary<TKey, TValue> data)
		{
			this.key = key;
			this.data = data;
		}

		// The event that gets fired when the value in the Dictionary is changed
		public event EventHandler<PairChangedEventArgs<TKey, TValue>> PairChanged;

		// This is the function that gets called when the event is fired, fires from the value set of our Value Property
		private void OnPairChanged(PairChangedEventArgs<TKey, TValue> e)
		{
			if (PairChanged != null)
			{
				PairChanged(this, e);
			}
		}

		public TKey Key
		{
			get { return key; }
		}

		public TValue Value
		{
			get
			{
				TValue value;
				data.TryGetValue(key, out value);
				return value;
			}
			set
			{
				// A missing key always counts as a change, even when the new value equals
				// default(TValue).
				if (!data.ContainsKey(key) || !object.Equals(data[key], value))
				{
					TValue lastValue;
					// The old value is read before the write; for a key that did not exist it is
					// default(TValue).
					data.TryGetValue(key, out lastValue);
					PairChangedEventArgs<TKey, TValue> args = new PairChangedEventArgs<TKey, TValue>(this, this.Key, lastValue, value);
					data[key] = value;
					OnPairChanged(args);
				}
			}
		}
	}

	public class PairChangedEventArgs<KeyType, ValueType> : EventArgs
	{
		public readonly ValueType LastValue, NewValue;
		public readonly KeyType Key;
		/// <summary>
		/// Holds the pair that raised the change, which DictionaryBindingList uses to find its
		/// index.
		/// </summary>
		public object Sender;

		public PairChangedEventArgs(object Sender, KeyType Key, ValueType LastValue, ValueType NewValue)
		{
			this.Key = Key;
			this.LastValue = LastValue;
			this.NewValue = NewValue;
			this.Sender = Sender;
		}
	}

}
