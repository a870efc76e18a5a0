using System.Collections.Generic;

namespace SynoLio.Utils
{
    public static class DictionaryUtils
    {
        /// <summary>
        /// Will return <code>null</code> if key is not in dictionary
        /// </summary>
        /// <typeparam name="T">key value type</typeparam>
        /// <typeparam name="U">returned value type should compatible with NULL value </typeparam>
        public static U GetValueOrNull<T, U>(this Dictionary<T, U> dict, T key)
        {
            U value;
            // When the key is absent TryGetValue leaves the default of U, so reference types come
            // back as null and value types as zero or their empty default.
            dict.TryGetValue(key, out value);
            return value;
        }
        
    }
}
