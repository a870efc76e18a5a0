/*
 * Reflection helpers: one lazily yields each type in an assembly that derives from a given base
 * type, and the other decides where output data files go, using the entry assembly's title.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SynoLio.Utils
{
    using System.IO;

    public static class VentityAssemblyUtils
    {
        public static IEnumerable<Type> GetDerivedTypes(this Assembly lAssembly, Type baseType)
        {
            Type[] lTypes = lAssembly.GetTypes();
            foreach (var lType in lTypes)
            {
                // IsSubclassOf is false for the base type itself, so the base type is never
                // yielded.
                if (lType.IsSubclassOf(baseType))
                {
                    yield return lType;
                }
            }
        }

        private static AssemblyTitleAttribute AssemblyTitleAttribute
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();

                return (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
            }
        }

        public static string GetOuputDataFilePath(string codeGenerationLocation)
        {
            // A relative location is replaced by the Data folder under LocalApplicationData and
            // the title, dropping the given path; a rooted location, or an entry assembly without
            // a title attribute, returns the input unchanged.
            return !Path.IsPathRooted(codeGenerationLocation) && AssemblyTitleAttribute != null
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AssemblyTitleAttribute.Title, "Data")
                : codeGenerationLocation;
        }
    }
}
