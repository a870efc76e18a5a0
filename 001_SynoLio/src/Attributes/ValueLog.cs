/*
 * Records an attribute's history as runs. Each RLLValue holds a value and the time slice where it
 * starts, and it lasts until the next run begins. The attribute calls Update on reads and writes.
 * Update overwrites the open run when it began in the same slice, and appends a run only when the
 * index changes in a later slice. Values expands the runs back into one string per slice, and
 * DistinctValues collects the texts that have been logged.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SynoLio.Collections;
using SynoLio.Model;
namespace SynoLio.Attributes
{
    public class ValueLog
    {
        /// <summary>
        /// Holds a single attribute Value and the time slice it starts at.
        /// </summary>
        public class RLLValue
        {
            public string attributeValue;
            public int startingTimeSlice;
            public int valueIndex;
        }
        

        List<RLLValue> m_values;
        private RLLValue m_currentValue;
        SynoLio.Attributes.VE_EntityAttribute m_attribute;
        int m_slots;
        // necessary to resolve valueindexes to string values
        StringManager MyStringManager;

        public string AttributeName { get; set; }
        public int NumberOfValues { get; set; }

        public ValueLog(VE_EntityAttribute attr) : this()
        {
            m_attribute = attr;
            // Two slots past the model's time slice count; Values yields exactly this many
            // strings.
            m_slots = m_attribute.Owner.MyRuntimeModel.RTModel_NumberOfTimeSlices + 2;  // past the end  
            AttributeName = attr.Name;
            MyStringManager = m_attribute.Owner.MyRuntimeModel.MyStringManager;
        }

        public HashSet<string> DistinctValues = new HashSet<string>();

        public ValueLog()
        {
            m_values = new List<RLLValue>();
            // Seeds a run at slice 0 with empty text and index 0, so a log has at least one run.
            // NumberOfValues counts runs and starts at 1.
            m_currentValue = new RLLValue();
            m_currentValue.startingTimeSlice = 0;
            m_currentValue.attributeValue = string.Empty;
            m_values.Add(m_currentValue);
            NumberOfValues = 1;
        }

        public IEnumerable<string> Values
        {
            get
            {
                int ndx = 0;

                // Adds a temporary sentinel at m_slots to bound the last run. It is removed when
                // enumeration ends, also when it is abandoned early.
                m_values.Add(new RLLValue() { attributeValue = string.Empty, startingTimeSlice = m_slots });
                RLLValue next;
                try
                {
                    do
                    {
                        RLLValue cursor = m_values[ndx++];
                        next = m_values[ndx];

                        // Example: with m_slots 5 and runs starting at 0 ("a") and 2 ("b"), this
                        // yields a, a, b, b, b, and the last run ends at the sentinel.
                        for (int i = cursor.startingTimeSlice; i < next.startingTimeSlice; ++i)
                        {
                            yield return cursor.attributeValue;
                        }
                    } while (next.startingTimeSlice < m_slots);
                }
                finally
                {
                    m_values.RemoveAt(m_values.Count - 1);
                }
            }
        }

        public List<RLLValue> RLLValues
        {
            get { return m_values; }
            set { m_values = value; }
        }

        public int Slots
        {
            get { return m_slots; }
            set { m_slots = value; }
        }


        // hybrid old RLL approach plus some new code to make it easier to enumerate distinct values
        internal void Update(int valueindex, int currentTimeSlice)
        {
            try
            {
                // Same slice: the open run takes the new index, so several changes within one
                // slice leave only the last.
                if (m_currentValue.startingTimeSlice == currentTimeSlice)
                {
                    m_currentValue.valueIndex = valueindex;
                    m_currentValue.attributeValue = MyStringManager.UserVisibleText[valueindex];
                    DistinctValues.Add(m_currentValue.attributeValue);
                }
                else if (m_currentValue.valueIndex != valueindex)
                {
                    // A later slice with a different index starts a new run. The same index in a
                    // later slice adds nothing, because the open run already covers it.
                    m_currentValue = new RLLValue()
                    {
                        attributeValue = MyStringManager.UserVisibleText[valueindex],
                        startingTimeSlice = currentTimeSlice,
                        valueIndex = valueindex
                    };

                    m_values.Add(m_currentValue);
                    DistinctValues.Add(m_currentValue.attributeValue);
                    NumberOfValues++;
                }
            }
           catch(Exception ex )
            {

            }

        }

        /// <summary>
        /// Rebuilds the set from all runs. This also adds the seeded empty run, which the
        /// constructor does not put in DistinctValues.
        /// </summary>
        public void ResetDistinct()
        {
            DistinctValues = new HashSet<string>();
            foreach (var v in RLLValues)
            {
                DistinctValues.Add(v.attributeValue);
            }
        }

    }
}
