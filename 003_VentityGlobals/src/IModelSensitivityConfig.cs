/*
 * Sensitivity config pairing parameters with settings; its Name hides the inherited one.
 */
namespace VentityGlobals
{
    public interface IModelSensitivityConfig : IModelAnalysisConfig
    {
        string Name { get; set; }
        ISensitivityParameters Parameters { get; set; }
        ISensitivitySettings Settings { get; set; }
        void NotifyItemChanged();
    }
}
