/*
 * Model functions for choosing between two values, testing entity references and screening numbers
 * for NaN or infinity. Each method is static and reads only its arguments, so calls can come in
 * any order. Most carry a VentityFuncSpecAttribute that gives a function name, a description, a
 * usage pattern and a category. IsValid, ValidOrZero and ValidOrX all apply the same strict range
 * test.
 */
using System;
using SynoLio;

namespace VentityRuntimeFunctions
{
    public static partial class CustomFunctions
    {
        /// <summary>
        /// Returns one of two values based on the condition
        /// </summary>
        [VentityFuncSpecAttribute("IfThenElse", "Returns one of two values based on the condition", "IfThenElse(condition, value if true, value if false)", ObjectIdentifierType.GeneralFunctions)]
        public static double IfThenElse(bool condition, double valueiftrue, double valueiffalse)
        {
            // The caller evaluates both branch values before the call, so this choice never skips
            // computing the value it does not return.
            if (condition)
            {
                return valueiftrue;
            }
            else
            {
                return valueiffalse;
            }
        }

        /// <summary>
        /// The trailing underscore in the spec name keeps it apart from the double version, though
        /// the usage string is the same.
        /// </summary>
        [VentityFuncSpecAttribute("IfThenElse_", "Returns one of two values based on the condition", "IfThenElse(condition, value if true, value if false)", ObjectIdentifierType.GeneralFunctions)]
        public static string IfThenElse(bool condition, string valueiftrue, string valueiffalse)
        {
            if (condition)
            {
                return valueiftrue;
            }
            else
            {
                return valueiffalse;
            }
        }

        /// <summary>
        /// Returns an integer that represents the current timeslice in the simulation. This value should be stored as a state variable since it is needed for some intermediate calcuations within one of the steps (Preparation, Calculation, Post-Calculation)
        /// </summary>
        [VentityFuncSpecAttribute("CurrentTimeSlice", "Returns an integer that represents the current timeslice in the simulation.", ObjectIdentifierType.GeneralFunctions)]
        public static int CurrentTimeSlice(int currentTimeSlice)
        {
            // Returns its argument unchanged, so the time slice always comes from the caller.
            return currentTimeSlice;
        }

        [VentityFuncSpecAttribute("IsNull", "Returns true if the reference points to a null entity", "IsNull(entity reference)", ObjectIdentifierType.ConditionalFunctions)]
        public static bool IsNull(SynoLio.Entity.VE_EntityTypeBase veEntityTypeBase)
        {
            if (veEntityTypeBase == null)
            {
                return true;
            }

            return false;
        }
        public static bool IsNull(string attributevalue)
        {
            // An empty string counts as null here, so both null and "" give true.
            if (String.IsNullOrEmpty(attributevalue))
            {
                return true;
            }

            return false;
        }

        [VentityFuncSpecAttribute("IsActive", "Returns true if the reference points to an active entity", "IsActive(entity reference)", ObjectIdentifierType.ConditionalFunctions)]
        public static bool IsActive(SynoLio.Entity.VE_EntityTypeBase veEntityTypeBase)
        {
            // The && stops before IsActive is read on a null reference, so null gives false rather
            // than throwing.
            if (veEntityTypeBase != null && veEntityTypeBase.IsActive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the value is not null or +/- infinity
        /// </summary>
        /// <param name="number"></param>
        [VentityFuncSpecAttribute("IsValid", "Returns true unless the value is null or +/i infinity", "IsValid(value)", ObjectIdentifierType.ConditionalFunctions)]
        public static bool IsValid(double number)
        {
            // NaN fails both comparisons, and so do both infinities. Because the comparisons are
            // strict, the exact values double.MaxValue and double.MinValue are also reported as
            // invalid.
            if (number < double.MaxValue && number > double.MinValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns number if it is not null or +/-infinity, otherwise 0.0
        /// </summary>
        [VentityFuncSpecAttribute("ValidOrZero", "Returns the number unless the value is NaN or +/- infinity, otherwise 0.0", "ValidOrZero(value)", ObjectIdentifierType.Control)]
        public static double ValidOrZero(double number)
        {
            // This is the same test as IsValid. For example, 1.0/0.0 gives 0.0 and -3.5 comes back
            // unchanged.
            if (number < double.MaxValue && number > double.MinValue)
            {
                return number;
            }
            else
            {
                return 0.0;
            }
        }

        [VentityFuncSpecAttribute("ValidOrX", "Returns the number unless the value is NaN or +/- infinity, otherwise x", "ValidOrX(value, x)", ObjectIdentifierType.Control)]
        public static double ValidOrX(double number, double x)
        {
            // The fallback x is returned without being checked, so it may itself be NaN or
            // infinite.
            if (number < double.MaxValue && number > double.MinValue)
            {
                return number;
            }
            else
            {
                return x;
            }
        }
    }
}
