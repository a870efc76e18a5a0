namespace VentityGlobals.CommonModelStructure
{
    /// <summary>
    ///  The interface for descendants of ModelTreeNodeCommonModal.
    /// </summary>
    public interface IModelTreeNode : IReadOnlyModelTreeNode, IHasName
    {
        /// <summary>
        /// Gets or sets the node's parent node (sometimes has the same value as ModelNode / CheckedNode).
        /// </summary>
        new IModelTreeNode Parent { get; set; }
        
        /// <summary>
        /// Gets or sets the error status.
        /// </summary>
        VErrorStatus ErrorStatus { get; set; }
    }
}
