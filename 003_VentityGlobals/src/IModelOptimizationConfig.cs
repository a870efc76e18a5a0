/*
 * Optimization config combining the payoff to minimize, the parameters searched and the optimizer
 * settings, with NotifyItemChanged for edits.
 */
namespace VentityGlobals
{
    public interface IModelOptimizationConfig : IModelAnalysisConfig
    {
        OptimizationType Type { get; set; }
        /// <summary>
        /// Redeclares Name, which hides the inherited IModelAnalysisConfig.Name.
        /// </summary>
        string Name { get; set; }
        IOptimizationPayoff Payoff { get; set; }
        IOptimizationParameters Parameters { get; set; }
        void NotifyItemChanged();
        IOptimizer Optimizer { get; set; }
    }
}
