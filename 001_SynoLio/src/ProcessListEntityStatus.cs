/*
 * Declares an empty class with no members or behavior of its own.
 */
namespace SynoLio
{
    public class ProcessListEntityStatus
    {
    }
}
