/*
 * Kinds of model change, explicitly numbered so each value stays fixed if members are reordered.
 */
namespace VentityGlobals
{
    public enum ModelChangeType
    {
        Unknown = 0,
        ModelItemCreated = 1,
        UndoModelItemCreated = 2,
        NodeCreated = 3,
        NodeDeleted = 4,
        NodesOrLinksMoved = 5,
        CloudCreated = 6,
        UndoCloudCreated = 7,
        NodeHandlesToggled = 8,
        SaveListChanged = 9,
    }
}
