/*
 * Exposes only a settable storage directory path for time-series data.
 */
using System.Security;
using SynoLio.Utils;

namespace SynoLio
{
    public interface IModelTimeSeriesDataManager
    {
        string StorageDirPath { get; set; }
    }
}
