/*
 * Presents a dictionary as a list of key/value pair objects that Windows Forms binding can use,
 * one pair per key taken when Reset runs. Each pair reads and writes straight through to the
 * shared dictionary and raises PairChanged when its value changes. That event becomes an
 * ItemChanged notification at the pair's index. Reset rebuilds the list with notifications turned
 * off, then sends one full reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace JalsaRio.Bindables
{
	public class DictionaryBindingList<TKey, TValue> : BindingList<DictionaryBindingListPair<TKey, TValue>>
	{
		private readonly IDictionary<TKey, TValue> data;

		public DictionaryBindingList(IDictionary<TKey, TValue> data)
		{
			this.data = data;
			Reset();
		}

		public void Reset()
		{
			// The caller's setting is saved so that a list created or reset with notifications off
			// stays off after the rebuild.
			bool oldVal = RaiseListChangedEvents;
			RaiseListChangedEvents = false;
			try
			{
				this.Clear();
				foreach (TKey key in data.Keys)
				{
					var b = new DictionaryBindingListPair<TKey, TValue>(key, data);
					this.Add(b);
					b.PairChanged += pr_PairChanged;
				}
			}
			finally
			{
				RaiseListChangedEvents = oldVal;
				// This runs even if the rebuild throws, so bound controls still refresh once.
				ResetBindings();
			}
		}

		// This is our handler for the Item PairChanged event, creates a new PairChangeEventArgs with the ListChangeType of ItemChanged
		private void pr_PairChanged(object sender, PairChangedEventArgs<TKey, TValue> e)
		{
			if (RaiseListChangedEvents)
			{
				// The pair raises the event with itself as Sender, so IndexOf finds the row to
				// refresh.
				OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, this.IndexOf(e.Sender as DictionaryBindingListPair<TKey, TValue>)));
			}
		}

	}
}
