/*
 * Helpers for walking the model tree and keeping error status consistent. Error statuses are
 * ordered by their integer values, and raising a node's status pushes the higher status up through
 * its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SynoLio
{
  public static class VErrorStatusUtil
  {
    public static VErrorStatus MaxStatus(VErrorStatus status1, VErrorStatus status2)
    {
      return (VErrorStatus)Math.Max((int)status1, (int)status2);
    }
  }

  public static class IModelTreeNodeExtensions
  {
    public static IModelTreeNode ParentModel(this IModelTreeNode modelTreeNode)
    {
        // Starts from the parent, so the node itself is never returned. The result is null when no
        // ancestor is a Model.
        do
            modelTreeNode = modelTreeNode.Parent;
        while (modelTreeNode != null && modelTreeNode.TargetTreeNodeType != ModelTreeNodeType.Model);

        return modelTreeNode;
    }
    /// <summary>
    /// Uses the same upward walk as ParentModel, but stops at the nearest EntityType ancestor.
    /// </summary>
    public static IModelTreeNode ParentEntityType(this IModelTreeNode modelTreeNode)
    {
        do
            modelTreeNode = modelTreeNode.Parent;
        while (modelTreeNode != null && modelTreeNode.TargetTreeNodeType != ModelTreeNodeType.EntityType);

        return modelTreeNode;
    }

    public static void ClearErrorStatus(this IModelTreeNode modelTreeNode)
    {
      modelTreeNode.ErrorStatus = VErrorStatus.None;
    }

    public static IEnumerable<IModelTreeNode> GetAllDescendants(this IModelTreeNode modelTreeNode)
    {
      // Perform depth-first search to minimize size of stack.
      var stack = new Stack<IModelTreeNode>(modelTreeNode.Children);
      while (stack.Any())
      {
        // Lazily yields descendants in pre-order, leaving out the node itself. Children are pushed
        // in order, so siblings come out last-first.
        var next = stack.Pop();
        yield return next;
        foreach (var child in next.Children)
          stack.Push(child);
      }
    }

    public static void UpdateErrorStatus(this IModelTreeNode modelTreeNode, VErrorStatus status)
    {
      status = VErrorStatusUtil.MaxStatus(status, modelTreeNode.ErrorStatus);
      // Recursion stops at the first node that is already at or above the status, so a status only
      // ever rises.
      if (modelTreeNode.ErrorStatus != status)
      {
        modelTreeNode.ErrorStatus = status;
        var parent = modelTreeNode.Parent;
        if (parent != null)
          parent.UpdateErrorStatus(status);
      }
    }
  }
}
