namespace JalsaRio {
    using System;
    using System.Linq;
    using System.Reflection;

    internal class TypeLoader {
        private string _namespace;
        private Assembly _assembly;

        public TypeLoader(string nsName) {
            _namespace = nsName;
            // Loads the first referenced assembly whose full name starts with nsName; First throws
            // InvalidOperationException if none does.
            _assembly = Assembly.Load(
                Assembly.GetExecutingAssembly().GetReferencedAssemblies().First(x =>
                    x.FullName.StartsWith(nsName)));
        }

        public Type GetType(string name) {
            string[] parts = name.Split('.');
            if (parts.Length == 0) {
                return null;
            }
            // name is relative to the namespace: "Outer.Inner" looks up nsName.Outer, then nested
            // type Inner.
            Type type = _assembly.GetType(_namespace + "." + parts[0]);
            //If the deepest type is a nested type itself, i.e. 1+ "parts",
            //types can be chained nested. Isolated NON-public nested types
            //don't appear like they do when users are given the paths. This
            //allows any such accesses to work properly.
            foreach (string item in parts.Skip(1)) {
                // Only non-public nested types are found here; a public nested type gives null.
                type = type.GetNestedType(item, BindingFlags.NonPublic);
            }
            return type;
        }
    }
}
