/*
 * Anything with a parameterless Reset method; what it resets is up to implementers.
 */
namespace SynoLio.Variables
{
    public interface IReferenceReset
    {
        void Reset();
    }
}
