/*
 * Sensitivity configuration adding parameters, settings, results output and a change hook; it
 * redeclares the inherited Name.
 */
using SynoLio.Results;

namespace SynoLio.Sensitivity
{
    public interface IModelSensitivityConfig : IModelAnalysisConfig
    {
        string Name { get; set; }
        ISensitivityParameters Parameters { get; set; }
        ISensitivitySettings Settings { get; set; }
        ISensitivityResultsConfig ResultsCfg { get; set; }
        void NotifyItemChanged();
    }
}
