/*
 * Holds the storage directory path for model input data.
 */
namespace VentityGlobals
{
    public interface IModelInputDataManager
    {
        string StorageDirPath { get; set; }
    }
}
