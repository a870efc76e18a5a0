/*
 * Exposes only a settable storage directory path for model input data.
 */
using System.Security;
using SynoLio.Utils;

namespace SynoLio
{
    public interface IModelInputDataManager
    {
        string StorageDirPath { get; set; }
    }
}
