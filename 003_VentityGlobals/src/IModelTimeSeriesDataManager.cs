/*
 * Holds the storage directory path for model time series data.
 */
namespace VentityGlobals
{
    public interface IModelTimeSeriesDataManager
    {
        string StorageDirPath { get; set; }
    }
}
