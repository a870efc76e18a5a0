using System;
using System.Collections.Generic;
using System.Linq;
using SynoLio.Variables;

namespace SynoLio.DataLoaders
{
    /// <summary>
    /// The time series of one data entity. Single points added by AddAttributeValue and
    /// AddVariableValue are held back until CollectAllValuesIntoArrays joins them, in time order,
    /// into the value tuples.
    /// </summary>
    [Serializable]
    public class DataEntity : IDataEntity
    {
        public uint EntityUID { get; set; }
        public string EntityTypeName { get; set; }
        public int EntityTypeIndex { get; set; }
        public IModelDataSetFile DataSource { get; set; }
        public EntityKey EntityKey { get; set; }
        public List<Tuple<int, double[], int[]>> AttributeValues { get; set; }
        public List<Tuple<int, double[], double[]>> VariableValues { get; set; }
        public Dictionary<int, Dictionary<DataInterpolationType, double[]>> VariableInterpolatedValues { get; set; }
        public List<int> RawDataTimes { get; set; }

        private readonly Dictionary<int, List<Tuple<double, int>>> _pendingAttributeValues = new Dictionary<int, List<Tuple<double, int>>>();
        private readonly Dictionary<int, List<Tuple<double, double>>> _pendingVariableValues = new Dictionary<int, List<Tuple<double, double>>>();

        public void AddAttributeValue(int attributeIndex, double time, int stringIndex)
        {
            Pending(_pendingAttributeValues, attributeIndex).Add(Tuple.Create(time, stringIndex));
        }

        public void AddVariableValue(int variableIndex, double time, double value)
        {
            Pending(_pendingVariableValues, variableIndex).Add(Tuple.Create(time, value));
        }

        public void AddAttributeValues(int attributeIndex, double[] times, int[] stringIndexes)
        {
            AttributeValues.Add(Tuple.Create(attributeIndex, times, stringIndexes));
        }

        public void AddVariableValues(int variableIndex, double[] times, double[] values)
        {
            VariableValues.Add(Tuple.Create(variableIndex, times, values));
        }

        /// <summary>
        /// A later point at the same time as an earlier one replaces it.
        /// </summary>
        public void CollectAllValuesIntoArrays()
        {
            foreach (var pending in _pendingVariableValues)
            {
                var points = Merge(VariableValues.Where(t => t.Item1 == pending.Key), pending.Value);
                VariableValues.RemoveAll(t => t.Item1 == pending.Key);
                AddVariableValues(pending.Key, points.Keys.ToArray(), points.Values.ToArray());
            }
            foreach (var pending in _pendingAttributeValues)
            {
                var points = Merge(AttributeValues.Where(t => t.Item1 == pending.Key), pending.Value);
                AttributeValues.RemoveAll(t => t.Item1 == pending.Key);
                AddAttributeValues(pending.Key, points.Keys.ToArray(), points.Values.ToArray());
            }
            _pendingVariableValues.Clear();
            _pendingAttributeValues.Clear();
        }

        private static List<Tuple<double, T>> Pending<T>(Dictionary<int, List<Tuple<double, T>>> pending, int index)
        {
            if (!pending.TryGetValue(index, out var list))
            {
                list = new List<Tuple<double, T>>();
                pending.Add(index, list);
            }
            return list;
        }

        private static SortedDictionary<double, T> Merge<T>(IEnumerable<Tuple<int, double[], T[]>> existing, List<Tuple<double, T>> added)
        {
            var points = new SortedDictionary<double, T>();
            foreach (var series in existing)
            {
                for (var i = 0; i < series.Item2.Length; i++)
                {
                    points[series.Item2[i]] = series.Item3[i];
                }
            }
            foreach (var point in added)
            {
                points[point.Item1] = point.Item2;
            }
            return points;
        }
    }
}
