/*
 * Model functions for NaN handling, calendar parts of the simulation date, locating a date among
 * time slices and testing whether an entity belongs to a collection. The date functions receive
 * the current simulation DateTime from the caller and read fields from it. ModelTimeSlice
 * binary-searches a date array the caller supplies. EntityExists resolves keys through the runtime
 * model of the collection and then asks the collection whether it holds the resulting UID. The
 * category, delay, smoothing, forecast and present-value entries return a fixed value or NaN
 * without reading their numeric arguments, and the lookup entries are empty void methods.
 */
using System;
using System.Linq;
using SynoLio;
using SynoLio.Entity;
using SynoLio.Model;

namespace VentityRuntimeFunctions
{
    public static partial class CustomFunctions
    {
        [VentityFuncSpecAttribute("GetCategory", "Returns a category based on where the value fits within a range in the definition table:", "GetCategory(collectionreference, value)", ObjectIdentifierType.Definitions)]
        public static string GetCategory(SynoLio.Entity.VE_EntityTypeBase entitytypename, double value)
        {
            // Returns string.Empty whatever the collection or value.
            return string.Empty;
        }

        [VentityFuncSpecAttribute("_DelayInformation", "Returns a value from a prior time period", "DelayInformation(variable, timedelay, earlyValue)", ObjectIdentifierType.IndependentVariable)]
        public static double DelayInformation(string variable, double delaytime, double earlyValue)
        {
            // Returns earlyValue whatever the variable and delay time.
            return earlyValue;
        }

        [VentityFuncSpecAttribute("DelayInformation", "Returns a value from a prior time period", "DelayInformation(variable, timedelay)", ObjectIdentifierType.IndependentVariable)]
        public static double DelayInformation(string variable, double delaytime)
        {
            // Returns NaN for any variable and delay.
            return double.NaN;
        }

        [VentityFuncSpecAttribute("INITIAL", "Returns the initial value for the variable", "INITIAL(variable)", ObjectIdentifierType.IndependentVariable)]
        public static double INITIAL(string variable)
        {
            // Returns NaN for any variable name.
            return double.NaN;
        }

        /// <summary>
        /// Returns a NAN value.
        /// </summary>
        [VentityFuncSpecAttribute("NaN", "Returns the value to Not a NUmber", "NaN()", ObjectIdentifierType.Control)]
        public static double NaN()
        {
            // NaN compares unequal to every value, including itself, so test for it with IsNaN
            // rather than with ==.
            return double.NaN;
        }

        /// <summary>
        /// Returns true if the number is NaN. Otherwise false.
        /// </summary>
        /// <param name="number"></param>
        [VentityFuncSpecAttribute("IsNaN", "Returns true if the value to Not a NUmber", "IsNaN(number)", ObjectIdentifierType.ConditionalFunctions)]
        public static bool IsNaN(double number)
        {
            // Only NaN is unequal to itself, so this matches double.IsNaN. Both infinities give
            // false.
            if (number == number)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns number if it is not NaN. Otherwise, returns x. 
        /// </summary>
        [VentityFuncSpecAttribute("XifNaN", "Returns the value unless it is not a number.  Otherwise, returns x", "XifNAN(number, x)", ObjectIdentifierType.Control)]
        public static double XifNAN(double number, double x)
        {
            // Uses the same self-comparison as IsNaN. Infinities pass through unchanged, unlike in
            // ValidOrX.
            if (number == number)
            {
                return number;
            }
            else
            {
                return x;
            }
        }

        /// <summary>
        /// Returns the current simulation time
        /// </summary>
        public static DateTime SimDate(DateTime currentSimDateTime)
        {
            // Returns the DateTime argument unchanged.
            return currentSimDateTime;
        }

        /// <summary>
        /// Returns the year of the current simulation time
        /// </summary>
        [VentityFuncSpecAttribute("SimulationYear", "Returns a number with the current year for calendar time models", "SimulationYear()", ObjectIdentifierType.GeneralFunctions)]
        public static double SimulationYear(DateTime currentSimDateTime)
        {
            // The integer year is widened to double for use in numeric expressions.
            return currentSimDateTime.Year;
        }

        /// <summary>
        /// Returns the month of the current simulation time
        /// </summary>
        [VentityFuncSpecAttribute("SimulationMonth", "Returns a number with the current month for calendar time models", "SimulationMonth()", ObjectIdentifierType.GeneralFunctions)]
        public static double SimulationMonth(DateTime currentSimDateTime)
        {
            // Gives 1 to 12, widened to double.
            return currentSimDateTime.Month;
        }

        /// <summary>
        /// Returns the day of the current simulation time
        /// </summary>
        [VentityFuncSpecAttribute("SimulationDay", "Returns a number with the current day for calendar time models", "SimulationDay()", ObjectIdentifierType.GeneralFunctions)]
        public static double SimulationDay(DateTime currentSimDateTime)
        {
            // Gives the day of the month, 1 to 31, widened to double.
            return currentSimDateTime.Day;
        }

        [VentityFuncSpecAttribute("ModelTimeSlice", "Returns a number with the current day for calendar time models", "ModelTimeSlice(datetimestring)", ObjectIdentifierType.Control)]
        public static double ModelTimeSlice(DateTime[] timeSliceDates, String datetimestring)
        {
            // DateTime.Parse follows the current culture. It throws FormatException for text it
            // cannot read and ArgumentNullException for null.
            DateTime queryDateTime = DateTime.Parse(datetimestring);

            // The slice is the last one starting at or before the date; a date before the first
            // slice or after the last gives -1.
            int index = Array.BinarySearch(timeSliceDates, queryDateTime);
            // Array.BinarySearch needs timeSliceDates sorted ascending. With three slice starts
            // and a query between the second and third, it returns ~2, which is -3; ~(-3) - 1
            // gives slice 1. A query before the first start gives ~0, and that becomes -1.
            if (index < 0)
            {
                // ~index is the position of the first start later than the query, so subtracting
                // one gives the slice that starts before it.
                index = ~index - 1;
                // An exact match skips this block, so a date equal to the last start returns the
                // last index; a date after it lands here and gives -1.
                if (index < 0 || index == timeSliceDates.Length - 1)
                {
                    return -1;
                }
            }
            return index;
        }

        [VentityFuncSpecAttribute("SMOOTHI", "Returns an exponential smooth of the input", "SMOOTHI(input, delay time, initial value)", ObjectIdentifierType.Delay)]
        public static double SMOOTHI(double input, double delaytime, double initialvalue)
        {
            // Returns NaN for any input, as do the other smoothing, delay, forecast, trend,
            // present-value and ActiveInitial entries that follow.
            return double.NaN;
        }

        [VentityFuncSpecAttribute("SMOOTH", "Returns an exponential smooth of the input", "SMOOTH(input, delay time)", ObjectIdentifierType.Delay)]
        public static double SMOOTH(double input, double delaytime)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("SMOOTH3I", "Returns an exponential smooth of the input", "SMOOTH3I(input, delay time, initial value)", ObjectIdentifierType.Delay)]
        public static double SMOOTH3I(double input, double delaytime, double initialvalue)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("SMOOTH3", "Returns an exponential smooth of the input", "SMOOTH3(input, delay time)", ObjectIdentifierType.Delay)]
        public static double SMOOTH3(double input, double delaytime)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("DELAY1", "Returns an exponential delay of the input", "DELAY1(input, delay time)", ObjectIdentifierType.Delay)]
        public static double DELAY1(double input, double delaytime)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("DELAY3", "Returns an exponential delay of the input", "DELAY3(input, delay time)", ObjectIdentifierType.Delay)]
        public static double DELAY3(double input, double delaytime)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("DELAY1I", "Returns an exponential delay of the input", "DELAY1I(input, delay time, initial Value)", ObjectIdentifierType.Delay)]
        public static double DELAY1I(double input, double delaytime, double initialvalue)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("DELAY3I", "Returns an exponential delay of the input", "DELAY3I(input, delay time, initial Value)", ObjectIdentifierType.Delay)]
        public static double DELAY3I(double input, double delaytime, double initialvalue)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("FORECAST", "Returns a forecast based on past trends", "FORECAST(input, average time, horizon)", ObjectIdentifierType.Delay)]
        public static double FORECAST(double input, double averagetime, double horizon)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("TREND", "Simple Trend Calculation", "TREND(input, average time, initial value)", ObjectIdentifierType.Delay)]
        public static double TREND(double input, double averagetime, double initialvalue)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("TRND", "Perceived conditon trend", "TRND(Input,Time to perceive trend, Time to establish reference condition, initial trend, ratio of perception to recognition time)", ObjectIdentifierType.Delay)]
        public static double TRND(double input, double timetoperceivetrend, double timetoestablishreference, double initialtrend, double rationofperceptiontorecognitiontime)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("NPV", "Net Present Value", "NPV(Input Stream, Discount Rate, Initial Value, Factor)", ObjectIdentifierType.Delay)]
        public static double NPV(double stream, double discountrate, double initialvalue, double factor)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("NPVE", "Net Present Value (end of period)", "NPVE(Input Stream, Discount Rate, Initial Value, Factor)", ObjectIdentifierType.Delay)]
        public static double NPVE(double stream, double discountrate, double initialvalue, double factor)
        {
            return double.NaN;
        }

        [VentityFuncSpecAttribute("ActiveInitial", "", "ActiveInitial(main expression, initial expression)", ObjectIdentifierType.Delay)]
        public static double ActiveInitial(double mainexpression, double initialexpression)
        {
            return double.NaN;

        }

        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey)
        {
            // collection is dereferenced first, so it must not be null. The StringManager turns
            // the key into a string index, the UIDManager maps that index to a UID, and
            // collection.Contains tests the UID. This string path has no try/catch, so any error
            // thrown during lookup reaches the caller.
            RuntimeModel RM = collection.MyRuntimeModel;
            StringManager SM = RM.MyStringManager;
            uint entityUID = RM.MyUIDManager.FindUID(SM.GetStringIndex(entitykey));

            return (collection.Contains(entityUID));
        }

        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey1, string entitykey2)
        {
            RuntimeModel RM = collection.MyRuntimeModel;
            StringManager SM = RM.MyStringManager;
            // Both string indices go to a single FindUID call in the order given, producing one
            // UID for the key pair.
            uint entityUID = RM.MyUIDManager.FindUID(SM.GetStringIndex(entitykey1), SM.GetStringIndex(entitykey2));

            return (collection.Contains(entityUID));
        }

        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey1, string entitykey2, string entitykey3)
        {
            RuntimeModel RM = collection.MyRuntimeModel;
            StringManager SM = RM.MyStringManager;
            uint entityUID = RM.MyUIDManager.FindUID(SM.GetStringIndex(entitykey1), SM.GetStringIndex(entitykey2), SM.GetStringIndex(entitykey3));

            return (collection.Contains(entityUID));
        }

        public static bool EntityExists(VE_EntityTypeBase collection, string entitykey1, string entitykey2, string entitykey3, string entitykey4)
        {
            RuntimeModel RM = collection.MyRuntimeModel;
            StringManager SM = RM.MyStringManager;
            uint entityUID = RM.MyUIDManager.FindUID(SM.GetStringIndex(entitykey1), SM.GetStringIndex(entitykey2), SM.GetStringIndex(entitykey3), SM.GetStringIndex(entitykey4));

            return (collection.Contains(entityUID));
        }

        [VentityFuncSpecAttribute("EntityExists", "Returns true if the entity is a member of the collection", "EntityExists(collection,entitykey)", ObjectIdentifierType.ConditionalFunctions)]
        public static bool EntityExists(VE_EntityTypeBase collection, double key)
        {
            // The numeric key is truncated to int, so 3.9 becomes 3, and goes straight to FindUID
            // without any string lookup. Unlike the multi-key numeric overloads, this one catches
            // no exceptions.
            uint entityUID = collection.MyRuntimeModel.MyUIDManager.FindUID((int)key);
            return (collection.Contains(entityUID));
        }

        public static bool EntityExists(VE_EntityTypeBase collection, double key1, double key2)
        {
            RuntimeModel RM = collection.MyRuntimeModel;

            // Any exception from FindUID or Contains becomes false. RM is read outside the try, so
            // a null collection still throws.
            try
            {
                uint entityUID = RM.MyUIDManager.FindUID((int)key1, (int)key2);
                return (collection.Contains(entityUID));
            }
            catch (Exception) { }

            return (false);
        }

        public static bool EntityExists(VE_EntityTypeBase collection, double key1, double key2, double key3)
        {
            RuntimeModel RM = collection.MyRuntimeModel;

            // Same handling as the two-key version: lookup failures give false, while a null
            // collection throws.
            try
            {
                uint entityUID = RM.MyUIDManager.FindUID((int)key1, (int)key2, (int)key3);
                return (collection.Contains(entityUID));
            }
            catch (Exception) { }

            return (false);
        }

        public static bool EntityExists(VE_EntityTypeBase collection, double key1, double key2, double key3, double key4)
        {
            // Here the runtime model is read inside the try, so a null collection also gives false
            // instead of throwing.
            try
            {
                RuntimeModel RM = collection.MyRuntimeModel;
                StringManager SM = RM.MyStringManager;

                uint entityUID = RM.MyUIDManager.FindUID((int)key1, (int)key2, (int)key3, (int)key4);

                return (collection.Contains(entityUID));
            }
            catch (Exception) { }

            return (false);
        }

        public static bool EntityExists(VE_EntityTypeBase entity)
        {
            // Checks only for null, which makes it the negation of IsNull for entities; membership
            // and activity are not looked at.
            if (entity == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Takes no arguments, has an empty body and returns nothing; it carries only the name,
        /// description and usage in its spec attribute, as do the other lookup entries below.
        /// </summary>
        [VentityFuncSpecAttribute("LookupMaxValue", "Returns the maximimum lookup value in the table", "LookupMaxValue(tablename)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupMaxValue()
        {
        }

        [VentityFuncSpecAttribute("LookupMinValue", "Returns the minimimum lookup value in the table", "LookupMinValue(tablename)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupMinValue()
        {
        }

        [VentityFuncSpecAttribute("LookupArea", "Returns the area under in the selected portion table", "LookupArea(tablename)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupArea()
        {
        }

        [VentityFuncSpecAttribute("LookupMaxValueByRange", "Returns the maximimum lookup value in the table", "LookupMaxValueByRange(tablename, from , to)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupMaxValueByRange()
        {
        }

        [VentityFuncSpecAttribute("LookupMinValueByRange", "Returns the minimimum lookup value in the table", "LookupMinValueByRange(tablename, from , to)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupMinValueByRange()
        {
        }

        [VentityFuncSpecAttribute("LookupAreaByRange", "Returns the area under in the selected portion table", "LookupAreaByRange(tablename, from, to)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupAreaByRange()
        {
        }

        [VentityFuncSpecAttribute("LookupInvert", "Returns the first x value for an answer ", "LookupInvert(tablename,x)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupInvert()
        {
        }

        [VentityFuncSpecAttribute("LookupSlope", "Returns the slope at the x input", "LookupSlope(tablename,x)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupSlope()
        {
        }

        [VentityFuncSpecAttribute("LookupExtrapolate", "Returns the lookup value, extrapolating if necessary", "LookupExtrapolate(tablename,x)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupExtrapolate()
        {
        }

        /// <summary>
        /// The spec names this function LookupBounded while the method is named LookupLimitCheck.
        /// </summary>
        [VentityFuncSpecAttribute("LookupBounded", "Returns the lookup value, NaN if input outside of table limits", "LookupBounded(tablename,x)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupLimitCheck()
        {
        }


        /// <summary>
        /// The only lookup entry that declares parameters; its body is empty and ignores both of
        /// them.
        /// </summary>
        [VentityFuncSpecAttribute("LookupBackward", "Returns the lookup value for the table entry less than or equal to the input ", "LookupBackward(tablename,x)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupBackward(object table, double x)
        {
        }


        [VentityFuncSpecAttribute("LookupForward", "Returns the lookup value for the table entry greater than or equal to the input ", "LookupForward(tablename,x)", ObjectIdentifierType.LookupFunctions)]
        public static void LookupForward()
        {
        }

    }
}
