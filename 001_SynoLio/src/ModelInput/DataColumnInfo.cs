namespace SynoLio.ModelInput
{
    /// <summary>
    /// How one column of an input table maps onto its entity type.
    /// </summary>
    public class DataColumnInfo
    {
        public int ColumnIndex { get; set; }
        public string ColumnName { get; set; }
        public ColumnMappingType ColumnType { get; set; }

        /// <summary>
        /// Index of the attribute, variable or lookup table within the entity type; -1 for other
        /// columns.
        /// </summary>
        public int ItemIndex { get; set; } = -1;

        /// <summary>
        /// Position among the type's key attributes; -1 for a column that is no key.
        /// </summary>
        public int KeyIndex { get; set; } = -1;
    }
}
