namespace SynoLio.Collections
{
    /// <summary>
    /// Marks the collection entity types, whatever type of entity they hold.
    /// </summary>
    public interface IVE_Collection
    {
    }
}
