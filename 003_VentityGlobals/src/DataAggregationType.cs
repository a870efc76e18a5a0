/*
 * Ways to collapse several data values into a single value, each carrying a display label through
 * DataAggregationTypeFields.
 */
namespace VentityGlobals
{
    public enum DataAggregationType
    {
        /// <summary>
        /// Each label equals its member name, and member order fixes the integer values from 0 for
        /// Last to 7 for Median.
        /// </summary>
        [DataAggregationTypeFields(AggregationTypeLabel = "Last")]
        Last,
        [DataAggregationTypeFields(AggregationTypeLabel = "First")]
        First,
        [DataAggregationTypeFields(AggregationTypeLabel = "Sum")]
        Sum,
        [DataAggregationTypeFields(AggregationTypeLabel = "Count")]
        Count,
        [DataAggregationTypeFields(AggregationTypeLabel = "Min")]
        Min,
        [DataAggregationTypeFields(AggregationTypeLabel = "Max")]
        Max,
        [DataAggregationTypeFields(AggregationTypeLabel = "Average")]
        Average,
        [DataAggregationTypeFields(AggregationTypeLabel = "Median")]
        Median
    }
}
