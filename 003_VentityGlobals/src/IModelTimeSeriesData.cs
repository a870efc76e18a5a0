/*
 * Time series data, identified by a guid and keyed by entity type name.
 */
using System.Collections.Generic;

namespace VentityGlobals
{
    public interface IModelTimeSeriesData
    {
        string Guid { get; }
        Dictionary<string, IDataEntityTypeData> MapDataEntitiesByEntityTypeName { get; }
    }
}
