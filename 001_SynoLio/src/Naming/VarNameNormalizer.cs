namespace SynoLio.Naming
{
    /// <summary>
    /// Turns the names a user types for entity types, variables and attributes into the runtime
    /// names of the generated code ("MGT Event" gives "MGT_Event"), and back. Applying it to a
    /// runtime name gives the same name.
    /// </summary>
    public static class VarNameNormalizer
    {
        public static string FromUserInputForm(string userInput, bool toLower = false)
        {
            return FastNormalizer.Normalize(userInput, '_', toLower);
        }

        /// <summary>
        /// The display form of a runtime type name: "MGT_Event" gives "MGT Event".
        /// </summary>
        public static string DenormalizeEntityTypeName(string runtimeName)
        {
            return runtimeName?.Replace('_', ' ');
        }
    }
}
