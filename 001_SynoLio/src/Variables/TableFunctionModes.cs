/*
 * Declares an empty class with no members.
 */
namespace SynoLio.Variables
{
    public class TableFunctionModes
    { }
}
