/*
 * Creates objects and calls methods through reflection, reaching non-public instance methods as
 * well as public ones.
 */
namespace JalsaRio {
    using System;
    using System.Reflection;

    /// <summary>
    /// Utilities relating to reflection bits.
    /// </summary>
    internal static class ReflectionHelper {

        /// <summary>
        /// Tries each public constructor in turn with the same arguments. The first one that runs
        /// without throwing wins, and any exception moves on to the next. Returns null if none
        /// succeeds.
        /// </summary>
        public static object Construct(Type type, params object[] args) {
            foreach (var constructor in type.GetConstructors()) {
                try {
                    return constructor.Invoke(args);
                } catch {
                    continue;
                }
            }
            return null;
        }//end Construct


        /// <summary>
        /// The lookup matches by name only, among instance methods, so static methods are not
        /// found.
        /// </summary>
        public static object Call(Type type, object inst, string methName, params object[] args) {
            return type.GetMethod(methName,
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                .Invoke(inst, args);
        }//end Call

    }
}
