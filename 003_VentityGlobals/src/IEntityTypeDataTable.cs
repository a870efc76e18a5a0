namespace VentityGlobals
{
    /// <summary>
    /// An interface to be used for communicating entity type name and data table names between classes to avoid compilation
    /// order issues.
    /// </summary>
    public interface IEntityTypeDataTable
    {
        string EntityTypeName { get; }
        string EntityTypeFriendlyName { get; }
        /// <summary>
        /// Full table name, distinct from both the plain and the friendly entity type names.
        /// </summary>
        string DataTableFullName { get; }
    }
}
