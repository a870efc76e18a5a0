/*
 * Role a data field plays: key, variable, attribute, or skipped.
 */
namespace VentityGlobals
{
    public enum DataFieldType
    {
        Key,
        Variable,
        Attribute,
        Skip
    }
}
