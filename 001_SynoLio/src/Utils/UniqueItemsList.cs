/*
 * A list that ignores items already present when they are added or inserted through these methods,
 * using the list's Contains equality. These methods hide the List members rather than override
 * them, so calls made through a List<T> or IList<T> reference skip the check.
 */
namespace SynoLio.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class UniqueItemsList<T> : List<T>
    {
        public new void Insert(int index, T item)
        {
            if (this.Contains(item))
            {
                return;
            }

            base.Insert(index, item);
        }

        public new void InsertRange(int index, IEnumerable<T> collection)
        {
            var itemsToInsert = collection.Where(item => !this.Contains(item));
            if (itemsToInsert.Any())
                base.InsertRange(index, itemsToInsert);
        }

        public new void Add(T item)
        {
            if (this.Contains(item))
            {
                return;
            }

            base.Add(item);
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            var itemsToAdd = collection.Where(item => !this.Contains(item));
            // An empty collection, or one whose items are all already present, leaves the list
            // untouched.
            if (itemsToAdd.Any())
                base.AddRange(itemsToAdd);
        }
    }
}
