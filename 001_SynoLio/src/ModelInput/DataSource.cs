/*
 * Lists the formats a data source can have and the data source contract: location, format, unique
 * identifier and numeric id.
 */
namespace SynoLio.ModelInput
{
    public enum DataSourceFormat
    {
        Builtin,
        Excel,
        CSV,
        Database,
        Other
    }


    public interface IDataSource
    {
        string SourceLocation { get; set; }
        DataSourceFormat DataSourceFormat { get; set; }
        string UniqueIdentifier { get; }
        int SourceId { get; }
    }
}
