/*
 * Marker attribute with no members, applicable only to assemblies.
 */
using System;

namespace VentityGlobals.CommonModelStructure
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class GeneratedAssemblyAttribute : Attribute { }
}
