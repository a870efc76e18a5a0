/*
 * Links a source entity type name to a data entity type name through a DataTable.
 */
using System.Data;
using SynoLio.Utils;

namespace SynoLio
{
    public interface IEntityTypeMapping
    {
        string SourceEntityTypeName { get; set; }
        string DataEntityTypeName { get; set; }
        DataTable MappingDataTable { get; set; }
    }
}
