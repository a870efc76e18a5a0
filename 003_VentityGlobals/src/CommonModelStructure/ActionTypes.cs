/*
 * Kinds of model action, each tagged with an Implemented flag; Delete is the only member flagged
 * false, unlike SelfDelete.
 */
namespace VentityGlobals.CommonModelStructure
{
    public enum ActionTypes
    {
        [Implemented(true)]
        None = 0,
        [Implemented(true)]
        Create,
        [Implemented(false)]
        Delete,
        [Implemented(true)]
        SelfDelete,
        [Implemented(true)]
        Command,
        [Implemented(true)]
        ProcessList,
        [Implemented(true)]
        Allocate,
        [Implemented(true)]
        Market,
    }
}
