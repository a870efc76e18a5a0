using System.Collections.Generic;

namespace SynoLio.Context
{
    /// <summary>
    /// Remembers the largest size seen per collection name, so later collections of the same name
    /// can be pre-sized.
    /// </summary>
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
            // Names never recorded start at 10.
            if (!sizeDictionary.TryGetValue(name, out size)) { size = 10; }
            return size;
        }

        public void UpdateSize(string name, int size)
        {
            int currentsize;
            // The read happens outside the lock, so two first-time callers can both reach Add.
            // Dictionary.Add throws on a duplicate key.
            if (sizeDictionary.TryGetValue(name, out currentsize))
            {
                lock (lockString)
                {
                    // Sizes only ever grow; a smaller report is ignored.
                    if (size > currentsize)
                    {
                        sizeDictionary[name] = size;
                    }
                }
                return;
            }

            lock (lockString)
            {
                sizeDictionary.Add(name, size);
            }
        }
    }
}
