/*
 * Declares the node kinds of the model tree and its read-only and writable node interfaces,
 * through which a node exposes its parent, root and children. The writable interface adds only a
 * settable parent and an error status. The extension methods use these to walk up the tree and to
 * propagate errors toward the root.
 */
using System.Collections.Generic;

namespace SynoLio
{
    /// <summary>
    /// Kind of a node in the model tree.
    /// </summary>
    public enum ModelTreeNodeType
    {
        Action,
        ActionCause,
        Aggregate,
        Attribute,
        Auxiliary,
        Collection,
        Component,
        Conveyor,
        Data,
        Diagram,
        EntityType,
        Flow,
        Macro,
        Model,
        ModelMap,
        Plot,
        Reference,
        Stock,
        TableFunction,
        Trigger,
        RichText,
        Button,
        Image,
        Slider,
        MultiSlider,
        MultiChart,
        VisualizationDefinition,
        VisualizationMapping,
        VisualizationViewer
    }

    /// <summary>
    /// Restricts which child nodes are considered when searching by name.
    /// </summary>
    public enum NodeUsageType
    {
        OnlyNodeUsedInCodeGeneration,
        AnyUsage
    }

    public interface IHasName
    {
        string Name { get; }
    }

    public interface IReadOnlyModelTreeNode : IHasName
    {
        string RuntimeName { get; }
        IModelTreeNode Parent { get; }
        IModelTreeNode Root { get; }
        IEnumerable<IModelTreeNode> Children { get; }
        ModelTreeNodeType TargetTreeNodeType { get; }
        IModelTreeNode SecondaryTreeNode { get; }
        bool IsBuiltIn { get; }
        IModelTreeNode GetChildNodeByName(string name, NodeUsageType usedIn = NodeUsageType.AnyUsage);
        IEnumerable<IModelTreeNode> GetChildNodesByName(string name, NodeUsageType nodeUsage = NodeUsageType.AnyUsage);
    }

    public interface IModelTreeNode : IReadOnlyModelTreeNode, IHasName
    {
        /// <summary>
        /// Hides the read-only Parent with a settable one, so a node can be re-parented through
        /// this interface.
        /// </summary>
        new IModelTreeNode Parent { get; set; }
        /// <summary>
        /// Set through UpdateErrorStatus so that the change is pushed up to the ancestors as well.
        /// </summary>
        VErrorStatus ErrorStatus { get; set; }
    }
}
