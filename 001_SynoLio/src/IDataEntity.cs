/*
 * Contract for one data entity: its UID, type name and index, EntityKey and source data set file,
 * attribute and variable values as per-index array tuples, variable values interpolated per
 * DataInterpolationType, and the raw data times.
 */
using System;
using System.Collections.Generic;
using SynoLio.Variables;

namespace SynoLio
{
    public interface IDataEntity
    {
        uint EntityUID { get; set; }
        string EntityTypeName { get; set; }
        int EntityTypeIndex { get; set; }
        IModelDataSetFile DataSource { get; set; }
        EntityKey EntityKey { get; set; }
        List<Tuple<int, double[], int[]>> AttributeValues { get; set; }
        List<Tuple<int, double[], double[]>> VariableValues { get; set; }
        Dictionary<int, Dictionary<DataInterpolationType, double[]>> VariableInterpolatedValues { get; set; }
        List<int> RawDataTimes { get; set; }
        void CollectAllValuesIntoArrays();
    }
}
