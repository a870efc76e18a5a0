using System.Collections.Generic;
using System.Linq;
using SynoLio.Model;

namespace SynoLio.Variables
{
    /// <summary>
    /// Cache of processed variables keyed by fully qualified name; a hit also needs the same
    /// TimeControl instance.
    /// </summary>
    public class ProcessedDataVariableMaster
    {
        public int Count { get; set; } 

        readonly Dictionary<string, ProcessedDataVariable> ProcessedDataVariables;

        // we can keep a list of all dictionaries in the system
        readonly List<Dictionary<string, ProcessedDataVariable>> _DictionaryList = new List<Dictionary<string, ProcessedDataVariable>>();

        readonly Dictionary<string, ProcessedDataVariable>[] _DictionaryArray;

        public ProcessedDataVariableMaster()
        {
            ProcessedDataVariables = new Dictionary<string, ProcessedDataVariable>();
            _DictionaryList.Add(ProcessedDataVariables);
            // The array is a snapshot taken here; it holds only the one dictionary created in this
            // constructor.
            _DictionaryArray = _DictionaryList.ToArray();
        }
        public ProcessedDataVariable GetProcessedDataVariable(string fullyQualifiedVariableName, TimeControl timeControl)
        {
            if (ProcessedDataVariables.TryGetValue(fullyQualifiedVariableName, out ProcessedDataVariable procVariableData))
            {
                // Compared by reference, so an equal but separate TimeControl counts as a miss.
                if (timeControl == procVariableData.ModelTimeControl)
                {
                    return procVariableData;
                }
            }
            return null;
        }

        // processed data variables are variables that have be synchronized to the model time control
        // and interpolated based upon type (RAW, STRAIGHTLINE    ...
        // (Actually we put all 4 types of interpolations into the processed variable... so really cannot change interpolation type)
        public void Add(string fullyQualifiedName, TimeControl timeControl, ProcessedDataVariable processedDataVariable)
        {
            // The first entry for a name is kept, and later adds are silently ignored, whatever
            // their timeControl.
            if (ProcessedDataVariables.TryGetValue(fullyQualifiedName, out _))
            {
                return;
            }

            ProcessedDataVariables.Add(fullyQualifiedName, processedDataVariable);
        }
    }
}
