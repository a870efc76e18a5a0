/*
 * Bundles one model run's number, input and time series tasks, parameters, result, runtime model
 * and status code. The constructor sets only the number, the tasks and the parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SynoLio.Model;
using SynoLio.ModelInput;
using SynoLio.Results;

namespace SynoLio.Context
{
    public class ModelRunStatus
    {
        public int ModelRunNumber { get; set; }
        public ScenarioResult Result { get; set; }
        public RuntimeModel RuntimeModel { get; set; }
        public List<Task<ModelInputData>> ModelInputDataTasks { get; set; }
        public List<Task<ModelTimeSeriesData>> ModelTimeSeriesDataTasks { get; set; }
        public ParameterSet MyParameterSet { get; set; }

        public ModelRunStatusCodes CurrentStatus { get; set; }

        public ModelRunStatus(int modelRunNumber, List<Task<ModelInputData>> modelInputDataTasks, List<Task<ModelTimeSeriesData>> modelTimeSeriesDataTasks, ParameterSet parameterSet)
        {
            ModelRunNumber = modelRunNumber;
            // Copies the tasks into new lists, so later additions to or removals from the caller's
            // lists do not change this run's lists. A null list argument throws.
            ModelInputDataTasks = new List<Task<ModelInputData>>();
            foreach(var task in modelInputDataTasks)
            {
                ModelInputDataTasks.Add(task);
            }
            ModelTimeSeriesDataTasks = new List<Task<ModelTimeSeriesData>>();

            foreach (var task in modelTimeSeriesDataTasks)
            {
                ModelTimeSeriesDataTasks.Add(task);
            }

            // Builds a new ParameterSet from the given one instead of keeping the caller's
            // reference.
            MyParameterSet = new ParameterSet(parameterSet); 
        }
    }
}
