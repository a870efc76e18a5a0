/*
 * Assigns each distinct literal string a positive integer index, treating strings that normalize
 * to the same form as one entry. GetStringIndex is the only method that adds entries; the name
 * lookups and the two value enumerations read what it stored. The first spelling seen for an index
 * is kept as its user name.
 */
using System;
using SynoLio.Naming;
using System.Collections.Generic;

namespace SynoLio
{
    public class LiteralStringManager
    {

        /// <summary>
        /// Starts at 1, so index 0 never names a string and GetUserName treats it as out of range.
        /// </summary>
        int nextIndexValue;
        Dictionary<int, string> normalizedNamesDictionary = new Dictionary<int, string>();
        Dictionary<int, string> userNamesDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Holds both the raw and the normalized spelling of each entry, so a later lookup of
        /// either spelling skips normalization.
        /// </summary>
        Dictionary<string, int> NamesToIndexDictionary = new Dictionary<string, int>();
        

        public LiteralStringManager()
        {
            this.nextIndexValue=1;
        }

        public int GetStringIndex(string value)
        {

            int i;
            if (NamesToIndexDictionary.TryGetValue(value, out i))
            {
                
                return i;
            }

            string normalized = AttributeLiteralNormalizer.Normalize(value);
            if (NamesToIndexDictionary.TryGetValue(normalized, out i))
            {
                // Caches this new spelling as an alias of the existing index; the stored user name
                // stays the first spelling.
                NamesToIndexDictionary.Add(value, i);
                return i;
            }


            normalizedNamesDictionary.Add(this.nextIndexValue, normalized);
            userNamesDictionary.Add(this.nextIndexValue, value);
            NamesToIndexDictionary.Add(value, this.nextIndexValue);
            if (value != normalized)
            {
                NamesToIndexDictionary.Add(normalized, this.nextIndexValue);
            }
            i = this.nextIndexValue;
            this.nextIndexValue=nextIndexValue+1;
            return i;


        }
        public string GetUserName(int index)
        {
            // Valid indexes run from 1 to nextIndexValue - 1, which are exactly the ones
            // GetStringIndex has added.
            if (index > 0 && index < this.nextIndexValue)
            {
                return this.userNamesDictionary[index];
            }
            else
            {

                return null;

            }

        }
        public string GetUserName(string runtimestring)
        {


            // An unseen string is registered here and given a new index, so it gets a user name
            // instead of null.
            int i = GetStringIndex(runtimestring);
            string name = GetUserName(i);

            return GetUserName(i);


        }

        public IEnumerable<string> LiteralUserStrings => this.userNamesDictionary.Values;
        public IEnumerable<string> LiteralRuntimeStrings => this.normalizedNamesDictionary.Values;

        public static string GCVariableName(string normalizedstring)
        {

            // For example, "a.b" becomes Literal_aDOTb.
            string n=normalizedstring.Replace(".", "DOT");
            return $@"Literal_{n}";
        }









    }
}
