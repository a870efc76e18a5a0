using SynoLio.Utils;

namespace VentityGlobals
{
    public class DataAggregationTypeFields : EnumFieldAttribute
    {
        public string AggregationTypeLabel { get; set; }
    }
}
