namespace SynoLio.Naming
{
    /// <summary>
    /// Names of collections at runtime. A collection of an entity type is shown as the type name
    /// with a bracketed part ("Soldiers[]", "Soldiers[Unit]"); its variable on the owning type is
    /// COLLECTION_VAR_PREFIX plus the type name ("Soldiers_.Collection_Soldiers_by_Unit").
    /// </summary>
    public static class NamingService
    {
        public const string COLLECTION_VAR_PREFIX = "Collection_";

        /// <summary>
        /// The runtime name of the entity type a collection holds: "MGT Event" gives "MGT_Event".
        /// Null gives null.
        /// </summary>
        public static string GetCollectionRuntimeNameFromCollectionName(string collectionName)
        {
            return collectionName == null ? null : VarNameNormalizer.FromUserInputForm(collectionName, false);
        }

        /// <summary>
        /// The type name in front of the bracketed part: "MGT Event[Unit]" gives "MGT_Event", or
        /// "MGT Event" when normalize is false.
        /// </summary>
        public static string GetCollectionTypeNameFromRuntimeTypeName(string runtimeTypeName, bool normalize)
        {
            var bracket = runtimeTypeName.IndexOf('[');
            var typeName = bracket < 0 ? runtimeTypeName : runtimeTypeName.Substring(0, bracket);
            return normalize ? VarNameNormalizer.FromUserInputForm(typeName, false) : typeName;
        }

        /// <summary>
        /// The runtime name of the element type of a collection: "MGT Event[]" gives "MGT_Event".
        /// </summary>
        public static string GetElementTypeNameFromCollectionTypeName(string collectionTypeName)
        {
            return GetCollectionTypeNameFromRuntimeTypeName(collectionTypeName, true);
        }
    }
}
