/*
 * Sort directions for actions, with None as the zero default.
 */
namespace VentityGlobals.CommonModelStructure
{
    public enum ActionSortTypes
    {
        None = 0,

        Ascending,

        Descending
    }
}
