/*
 * A control with async data loading, a loading handler, a wait-cursor flag and UI population.
 */
using SynoLio.Sensitivity;

namespace SynoLio.Results
{
    public interface ILateLoadingControl
    {
        void LoadDataAsync();
        LateLoadingHandler DataLoadingHandler { get; }
        bool UseWaitCursor { get; set; }
        void PopulateUI();
    }
}
