/*
 * Describes a model change by exposing only its kind.
 */
namespace VentityGlobals
{
    public interface IModelChangeDescriptor
    {
        ModelChangeType Kind { get; }
    }
}
