/*
 * Control exposing a LateLoadingHandler, a wait cursor flag, an asynchronous load method and a UI
 * populate method.
 */
using SynoLio.Results;

namespace VentityGlobals
{
    public interface ILateLoadingControl
    {
        LateLoadingHandler DataLoadingHandler { get; }
        bool UseWaitCursor { get; set; }
        void LoadDataAsync();
        void PopulateUI();
    }
}
