/*
 * Records attribute value changes in a SortedList under one packed integer key, so iterating
 * ChangesList visits changes by time slice, then by attribute, then by change index.
 */
using System.Collections.Generic;

namespace SynoLio.Results
{
    public class AttributeChange
    {
        public int TimeSlice { get; private set; }
        public int AttributeIndex { get; private set; }
        public string AttributeValue { get; private set; }
        public int AttributeValueIndex { get; private set; }
        public AttributeChange(int timeSlice, int attributeIndex, string attributeValue, int attributeValueIndex)
        {
            TimeSlice = timeSlice;
            AttributeIndex = attributeIndex;
            AttributeValue = attributeValue;
            AttributeValueIndex = attributeValueIndex;
        }
    }

    public class AttributeChangesList
    {
        public SortedList<int, AttributeChange> ChangesList = new SortedList<int, AttributeChange>();

        public int ChangesCount => ChangesList.Count;
        

        private void AddChange(AttributeChange attributeChange, int changeindex)
        {
            // Packs the key, e.g. time slice 3, attribute 5 and change 2 give 30502; this order
            // holds while the attribute and change indexes stay below 100, and SortedList.Add
            // throws on a repeated key.
            int i = attributeChange.TimeSlice * 10000 + attributeChange.AttributeIndex * 100 + changeindex;
            ChangesList.Add(i, attributeChange);
        }
        public void AddChange(int attributeindex, int timeslice, string attributeValue, int attributeValueIndex, int changeindex)
        {
            AddChange(new AttributeChange(timeslice, attributeindex, attributeValue, attributeValueIndex), changeindex);
        }
    }

}
