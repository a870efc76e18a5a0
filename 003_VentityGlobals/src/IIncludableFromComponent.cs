/*
 * Model tree node carrying a settable string FromInclusionId.
 */
using VentityGlobals.CommonModelStructure;

namespace VentityGlobals
{
    public interface IIncludableFromComponent : IModelTreeNode
    {
        string FromInclusionId { get; set; }
    }
}
