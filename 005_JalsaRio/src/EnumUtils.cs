namespace JalsaRio {
    using System;

    /// <summary>
    /// Utilities relating to enums.
    /// </summary>
    public static class EnumUtils {
        /// <summary>
        /// Parses an enum member name, as written by the member's ToString, into a value of T.
        /// </summary>
        public static T Parse<T>(string value) {
            return (T)Enum.Parse(typeof(T), value);
        }//end Parse
    }
}
