/*
 * A DataTable named from the static PivotTableName field as it stands when each instance is
 * constructed.
 */
using System.Data;

namespace SynoLio.Results
{
    public class VE_PivotDataTable : DataTable
    {
        public VE_PivotDataTable() : base(PivotTableName) { }

        public static string PivotTableName = "PivotTable";
    }
}
