/*
 * Remembers, per collection name, the largest size reported so far, so that new collections can
 * start with that capacity. Both methods lock the same object.
 */
using System.Collections.Generic;

namespace SynoLio.Context
{
    public class CollectionSizing
    {
        private Dictionary<string, int> sizeDictionary;
        private readonly object lockString = new object();

        public CollectionSizing(int dictsize)
        {
            sizeDictionary = new Dictionary<string, int>(dictsize);
        }

        public int StartingSize(string name)
        {
            int size;
            lock (lockString)
            {
                // Names never reported start at 10.
                if (!sizeDictionary.TryGetValue(name, out size)) { size = 10; }
            }
            return size;
        }

        public void UpdateSize(string name, int size)
        {
            int currentsize;
            // Runs share this object, so the lookup and the write happen under one lock.
            lock (lockString)
            {
                // Sizes only grow: a report smaller than or equal to the stored size is ignored.
                if (sizeDictionary.TryGetValue(name, out currentsize))
                {
                    if (size > currentsize)
                    {
                        sizeDictionary[name] = size;
                    }
                    return;
                }

                sizeDictionary.Add(name, size);
            }
        }
    }
}
