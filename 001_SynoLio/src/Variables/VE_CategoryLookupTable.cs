/*
 * Maps a numeric value to a category's string index by ranges keyed on their lower bounds. Entries
 * collect in a SortedList ordered by lower bound, and EndInit copies them into the array that
 * CategoryIndexValue searches. EndInit must therefore run after the last AddEntry and before any
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Entity;
using SynoLio.Model;

namespace SynoLio.Variables
{
    public class VE_CategoryLookupTable
    {
        RuntimeModel MyRuntimeModel;

        public CategoryRangeEntry[] CategoryLookupArray;
        public SortedList<double, CategoryRangeEntry> CategoryRangeList = new SortedList<double, CategoryRangeEntry>();

        public VE_CategoryLookupTable(RuntimeModel myRuntimeModel)
        {
            MyRuntimeModel = myRuntimeModel;
        }

        public void AddEntry(double lowervalue, string entrystringvalue)
        {
            // A duplicate lower bound makes SortedList.Add throw, and the exception is swallowed,
            // so the first entry for that bound is kept.
            try
            {
                CategoryRangeList.Add(lowervalue, new CategoryRangeEntry(MyRuntimeModel, lowervalue, entrystringvalue));
            }
            catch (Exception)
            { }
        }

        public void EndInit()
        {
            CategoryLookupArray = CategoryRangeList.Values.ToArray();
        }

        public int CategoryIndexValue(double value)
        {
            int index = 0;
            int length = CategoryLookupArray.Length;
            if (length == 0)
            {
                return 0;
            }

            // With the array ascending, this scan either stops at 0 or runs to the end; either way
            // the second scan starts at 0.
            while (true)
            {
                if (index >= length)
                {
                    break;
                }

                if (CategoryLookupArray[index].LowerValue <= value)
                {
                    break;
                }

                index++;
            }

            // A value below every lower bound gets the first category.
            if (index >= length)
            {
                index = 0;
            }

            // Stops at the first lower bound above the value, then steps back one to the range that
            // holds it. An exact match picks the range keyed by that bound; e.g. bounds {0, 10}
            // with value 10 give the category of bound 10.
            while (true)
            {
                if (index >= length)
                {
                    break;
                }

                if (CategoryLookupArray[index].LowerValue > value)
                {
                    break;
                }

                index++;
            }

            if (index > 0)
            {
                index--;
            }

            if (index >= length)
            {
                index = length - 1;
            }

            // Returns the string manager's index for the category name, not the array position.
            // With bounds {0, 10, 20}, value 15 stops at 20 and steps back to 10, and value 25
            // runs past the end and steps back to 20.
            return CategoryLookupArray[index].EntryStringIndex;
        }
    }

    public class CategoryRangeEntry
    {
        public double LowerValue;
        public double NextValue;
        public string EntryStringValue;
        public int EntryStringIndex;
        public CategoryRangeEntry(RuntimeModel myRuntimeModel, double lowervalue, string entryStringValue)
        {
            LowerValue = lowervalue;
            EntryStringValue = entryStringValue;
            // The string index is resolved once, when the entry is created.
            EntryStringIndex = myRuntimeModel.MyStringManager.GetStringIndex(entryStringValue);
        }
    }
}
