/*
 * Entity type shape given by a name and lists of key and variable names.
 */
using System.Collections.Generic;

namespace VentityGlobals
{
    public interface IEntityTypeFromFile
    {
        string Name { get; set; }
        List<string> Keys { get; set; }
        List<string> Variables { get; set; }
    }
}
