/*
 * A read-only view of a node in the model tree: its names, links to parent, root, children and a
 * secondary node, its target node type, a built-in flag, and lookups of children by name.
 */
using System.Collections.Generic;

namespace VentityGlobals.CommonModelStructure
{
    public interface IReadOnlyModelTreeNode : IHasName
    {
        /// <summary>
        /// Gets the name as if it were being encoded in the code.
        /// </summary>
        string RuntimeName
        {
            get;
        }

        IModelTreeNode Parent { get; }

        IModelTreeNode Root { get; }

        IEnumerable<IModelTreeNode> Children { get; }

        ModelTreeNodeType TargetTreeNodeType { get; }

        IModelTreeNode SecondaryTreeNode { get; }

        bool IsBuiltIn
        {
            get;
        }

        /// <summary>
        /// Both lookups default to AnyUsage; pass OnlyNodeUsedInCodeGeneration to narrow the
        /// search.
        /// </summary>
        IModelTreeNode GetChildNodeByName(string name, NodeUsageType usedIn = NodeUsageType.AnyUsage);

        IEnumerable<IModelTreeNode> GetChildNodesByName(string name, NodeUsageType nodeUsage = NodeUsageType.AnyUsage);
    }
}
