/*
 * Callback type that takes an entity attribute and a string value and returns a bool.
 */
namespace SynoLio.Attributes
{
    public delegate bool AttributeChangeNotification(VE_EntityAttribute attr, string value);
}
