/*
 * Helpers over IModelTreeNode that walk Parent and Children links. They find the nearest ancestor
 * of a given node type, list all descendants, and build a lineage string. They also raise a node's
 * error status and pass it up to its ancestors, so each ancestor holds at least the worst status
 * beneath it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VentityGlobals.CommonModelStructure
{
    public static class IReadOnlyModelTreeNodeExtensions
    {
        public static IModelTreeNode ParentModel(this IModelTreeNode modelTreeNode)
        {
            // The search starts at the parent, so a node that is itself a Model is never returned,
            // and the result is null when no ancestor matches.
            do
            {
                modelTreeNode = modelTreeNode.Parent;
            } while (modelTreeNode != null && modelTreeNode.TargetTreeNodeType != ModelTreeNodeType.Model);
            return modelTreeNode;
        }
        public static IModelTreeNode ParentEntityType(this IModelTreeNode modelTreeNode)
        {
            do
            {
                modelTreeNode = modelTreeNode.Parent;
            } while (modelTreeNode != null && modelTreeNode.TargetTreeNodeType != ModelTreeNodeType.EntityType);
            return modelTreeNode;
        }
        public static void ClearErrorStatus(this IModelTreeNode modelTreeNode)
        {
            // Resets only this node; ancestors keep whatever status they were raised to.
            modelTreeNode.ErrorStatus = VErrorStatus.None;            
        }
        public static IEnumerable<IModelTreeNode> GetAllDescendants(this IModelTreeNode modelTreeNode)
        {
            // Depth-first traversal with an explicit stack; the starting node itself is not
            // yielded.
            var nodeList = new Stack<IModelTreeNode>(modelTreeNode.Children);
            while (nodeList.Any())
            {
                var next = nodeList.Pop();
                yield return next;
                foreach (var child in next.Children)
                    nodeList.Push(child);
            }
        }
        public static void UpdateErrorStatus(this IModelTreeNode modelTreeNode, VErrorStatus status)
        {
            // Status never goes down here: the larger numeric value wins. Recursion stops at the
            // first node that already holds it, so an unchanged status costs nothing upward.
            status = VErrorStatusUtil.MaxStatus(status, modelTreeNode.ErrorStatus);
            if (modelTreeNode.ErrorStatus != status)
            {
                modelTreeNode.ErrorStatus = status;
                if (modelTreeNode.Parent != null)
                    UpdateErrorStatus(modelTreeNode.Parent, status);
            }             
        }
        public static string MyLineage(this IModelTreeNode modelTreeNode)
        {
            // Recurses to the root, so an EntityType E under Model M gives
            // "->(Model)M->(EntityType)E".
            String upper = modelTreeNode.Parent == null ? "" : MyLineage(modelTreeNode.Parent);
            return upper + "->(" + modelTreeNode.TargetTreeNodeType.ToString() + ")" + modelTreeNode.Name;
        }
    }
}
