namespace VentityGlobals.CommonModelStructure
{
    /// <summary>
    /// Indicates that an object has a Name
    /// </summary>
    public interface IHasName
    {
        /// <summary>
        /// Gets the name
        /// </summary>
        string Name { get; }
    }
}
