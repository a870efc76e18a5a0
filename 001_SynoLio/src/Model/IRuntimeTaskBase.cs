/*
 * A task tied to a run-config Guid that can be aborted and reports whether it was.
 */
namespace SynoLio.Model
{
    public interface IRuntimeTaskBase
    {
        string RunConfigGuid { get; set; }
        void Abort();
        bool Aborted { get; set; }
    }
}
