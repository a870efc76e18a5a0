/*
 * Defines optimization kinds, calibration or policy, and an analysis configuration that adds a
 * type, payoff, parameters, an optimizer and an item-changed hook.
 */
using System;
using SynoLio.Utils;
using static System.StringComparer;

namespace SynoLio.Results
{
    // defines type of Optimization expected
    public enum OptimizationType
    {
        Calibration,
        Policy
    }

    public interface IModelOptimizationConfig : IModelAnalysisConfig
    {
        OptimizationType Type { get; set; }

        /// <summary>
        /// Redeclares Name with the same signature, hiding the inherited IModelAnalysisConfig.Name.
        /// </summary>
        string Name { get; set; }

        IOptimizationPayoff Payoff { get; set; }

        IOptimizationParameters Parameters { get; set; }

        void NotifyItemChanged();

        IOptimizer Optimizer { get; set; }
    }
}
