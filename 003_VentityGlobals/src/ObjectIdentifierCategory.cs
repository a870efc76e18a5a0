/*
 * Broad groups of identifiers, from functions and variables to actions.
 */
namespace VentityGlobals
{
    public enum ObjectIdentifierCategory
    {
        Function,
        Variable,
        ModelObjects,
        Collections,
        Actions,
        Other
    }
}
