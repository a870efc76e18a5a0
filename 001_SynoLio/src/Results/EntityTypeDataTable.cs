using System.Data;

namespace SynoLio.Results
{
    /// <summary>
    /// Result table for one entity type: TableName holds the friendly name and EntityTypeName the
    /// system name.
    /// </summary>
    public class EntityTypeDataTable : DataTable
    {
        /// <summary>
        /// Returns the System name of the type
        /// </summary>
        //confusingly defined in lieu of DataTable TableName, which is actually FriendlyName
        public string DataTableFullName => $"{EntityTypeName}";

        public string EntityTypeName { get; set; }
        public string EntityTypeFriendlyName => TableName;

        public EntityTypeDataTable(string name) : base(name) { }

        /// <summary>
        /// Lets Clone and Copy create this subtype. Only TableName is carried over, so
        /// EntityTypeName has to be set again on the copy.
        /// </summary>
        protected override DataTable CreateInstance()
        {
            return new EntityTypeDataTable(TableName);
        }
    }
}
