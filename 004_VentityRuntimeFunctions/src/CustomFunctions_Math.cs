/*
 * Numeric functions for models: largest and smallest of two to five values, division and remainder
 * with a guard for a zero divisor, clamping, rounding and equality within a tolerance. Step, Ramp,
 * Pulse and Pulse_Train take the current simulation time as an extra first argument. They compare
 * it against their start and end times after adding 0.000001, so a time that lands exactly on a
 * boundary counts as having reached it. Pulse_Train uses Modulo to find the position within each
 * period, and the two-argument FPEquals passes a default tolerance to the three-argument one. No
 * state is shared.
 */
using System;

namespace VentityRuntimeFunctions
{
    public static partial class CustomFunctions
    {
        [SynoLio.VentityFuncSpecAttribute("SquareRoot", "Takes the square root of the supplied value.", "SquareRoot(value)", SynoLio.ObjectIdentifierType.Control)]
        public static double SquareRoot(double of)
        {
            // Math.Sqrt returns NaN for a negative input.
            return Math.Sqrt(of);
        }

        [SynoLio.VentityFuncSpecAttribute("Max", "Returns the maximum value from the 2 inputs.", "Max(value1, value2)", SynoLio.ObjectIdentifierType.Control)]
        public static double Max(double v1, double v2)
        {
            // A tie returns v2. Because > is false whenever NaN is involved, Max(NaN, 1) gives 1
            // while Max(1, NaN) gives NaN.
            if (v1 > v2)
            {
                return v1;
            }
            else
            {
                return v2;
            }
        }

        [SynoLio.VentityFuncSpecAttribute("Max_", "Returns the maximum value from the list of 3 inputs.", "Max(value1, value2, value3)", SynoLio.ObjectIdentifierType.Control)]
        public static double Max(double v1, double v2, double v3)
        {
            // When v1 beats v2 but not v3, control falls through to return v3, which holds because
            // then v3 >= v1 > v2. Example: Max(5, 2, 7) takes 5 > 2, fails 5 > 7 and returns 7.
            if (v1 > v2)
            {
                if (v1 > v3)
                {
                    return v1;
                }
            }
            else if (v2 > v3)
            {
                return v2;
            }

            return v3;
        }

        [SynoLio.VentityFuncSpecAttribute("Max__", "Returns the maximum value from the list of 4 inputs.", "Max(value1, value2, value3, value4)", SynoLio.ObjectIdentifierType.Control)]
        public static double Max(double v1, double v2, double v3, double v4)
        {
            // Each branch rules out the losers of the comparisons made so far, and whatever is not
            // returned falls through to v4. Example: Max(1, 3, 2, 4) fails 1 > 3, takes 3 > 2,
            // fails 3 > 4 and returns 4.
            if (v1 > v2)
            {
                if ((v1 > v3) && (v1 > v4))
                {
                    return v1;
                }
                else if (v3 > v4)
                {
                    return v3;
                }
            }
            else if (v2 > v3)
            {
                if (v2 > v4)
                {
                    return v2;
                }
            }
            else if (v3 > v4)
            {
                return v3;
            }

            return v4;
        }

        [SynoLio.VentityFuncSpecAttribute("Max___", "Returns the maximum value from the list of 5 inputs.", "Max(value1, value2, value3, value4, value5)", SynoLio.ObjectIdentifierType.Control)]
        public static double Max(double v1, double v2, double v3, double v4, double v5)
        {
            // This extends the four-value tournament by one level. Example: Max(4, 1, 6, 2, 3)
            // takes 4 > 1 and fails 4 > 6, then takes 6 > 2 and 6 > 3, and returns 6.
            if (v1 > v2)
            {
                if (v1 > v3)
                {
                    if ((v1 > v4) && (v1 > v5))
                    {
                        return v1;
                    }
                    else if (v4 > v5)
                    {
                        return v4;
                    }
                }
                else if (v3 > v4)
                {
                    if (v3 > v5)
                    {
                        return v3;
                    }
                }
                else if (v4 > v5)
                {
                    return v4;
                }
            }
            else if (v2 > v3)
            {
                if (v2 > v4)
                {
                    if (v2 > v5)
                    {
                        return v2;
                    }
                }
                else if (v4 > v5)
                {
                    return v4;
                }
            }
            else if (v3 > v4)
            {
                if (v3 > v5)
                {
                    return v3;
                }
            }
            else if (v4 > v5)
            {
                return v4;
            }

            return v5;
        }

        [SynoLio.VentityFuncSpecAttribute("Min", "Returns the minimum value from the 2 inputs.", "Min(value1, value2)", SynoLio.ObjectIdentifierType.Control)]
        public static double Min(double v1, double v2)
        {
            // This mirrors Max with <, so a tie again returns v2.
            if (v1 < v2)
            {
                return v1;
            }
            else
            {
                return v2;
            }
        }

        [SynoLio.VentityFuncSpecAttribute("Min_", "Returns the minimum value from the list of 3 inputs.", "Min(value1, value2, value3)", SynoLio.ObjectIdentifierType.Control)]
        public static double Min(double v1, double v2, double v3)
        {
            // Example: Min(5, 2, 7) fails 5 < 2, takes 2 < 7 and returns 2. When v1 < v2 but v1 >=
            // v3, control falls through to v3.
            if (v1 < v2)
            {
                if (v1 < v3)
                {
                    return v1;
                }
            }
            else if (v2 < v3)
            {
                return v2;
            }

            return v3;
        }

        [SynoLio.VentityFuncSpecAttribute("Min__", "Returns the minimum value from the list of 4 inputs.", "Min(value1, value2, value3, value4)", SynoLio.ObjectIdentifierType.Control)]
        public static double Min(double v1, double v2, double v3, double v4)
        {
            // Example: Min(4, 3, 2, 1) fails 4 < 3 and 3 < 2, then fails 2 < 1 and falls through
            // to 1.
            if (v1 < v2)
            {
                if ((v1 < v3) && (v1 < v4))
                {
                    return v1;
                }
                else if (v3 < v4)
                {
                    return v3;
                }
            }
            else if (v2 < v3)
            {
                if (v2 < v4)
                {
                    return v2;
                }
            }
            else if (v3 < v4)
            {
                return v3;
            }

            return v4;
        }

        [SynoLio.VentityFuncSpecAttribute("Min___", "Returns the maximum value from the list of 5 inputs.", "Min(value1, value2, value3, value4, value5)", SynoLio.ObjectIdentifierType.Control)]
        public static double Min(double v1, double v2, double v3, double v4, double v5)
        {
            // Example: Min(3, 5, 1, 4, 2) takes 3 < 5 and fails 3 < 1, then takes 1 < 4 and 1 < 2,
            // and returns 1.
            if (v1 < v2)
            {
                if (v1 < v3)
                {
                    if ((v1 < v4) && (v1 < v5))
                    {
                        return v1;
                    }
                    else if (v4 < v5)
                    {
                        return v4;
                    }
                }
                else if (v3 < v4)
                {
                    if (v3 < v5)
                    {
                        return v3;
                    }
                }
                else if (v4 < v5)
                {
                    return v4;
                }
            }
            else if (v2 < v3)
            {
                if (v2 < v4)
                {
                    if (v2 < v5)
                    {
                        return v2;
                    }
                }
                else if (v4 < v5)
                {
                    return v4;
                }
            }
            else if (v3 < v4)
            {
                if (v3 < v5)
                {
                    return v3;
                }
            }
            else if (v4 < v5)
            {
                return v4;
            }

            return v5;
        }

        /// <summary>
        /// A INT (B) - (B INT (A))
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("Modulo", "Returns the remainder of A divided by B", "Modulo(value, divisor)", SynoLio.ObjectIdentifierType.Control)]
        public static double Modulo(double A, double B)
        {
            // An exactly zero divisor returns 0.0 before any division takes place.
            if (B == 0.0)
            {
                return 0.0;
            }

            // The int cast truncates toward zero, so the remainder keeps the sign of A. Modulo(7,
            // 3): 2.33 truncates to 2, and 7 - 6 = 1. Modulo(-7, 3): -2.33 truncates to -2, and -7
            // + 6 = -1.
            var ANum = (int)(A / B);
            A -= ANum * B;

            // Rounding error can leave a remainder within 0.00001 of 0 or of B, and both are
            // snapped to 0. Pulse_Train depends on this so that an exact period boundary reads as
            // the start of a new period.
            if (Math.Abs(A) < 0.00001)
            {
                return 0.0;
            }
            else if (Math.Abs(A - B) < 0.00001)
            {
                return 0.0;
            }
            else
            {
                return A;
            }
        }

        /// <summary>
        /// Returns A divided by B.  Zero if B is zero
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("ZIDZ", "A divided by B.   Zero if B is zero", "ZIDZ(value, divisor)", SynoLio.ObjectIdentifierType.Control)]
        public static double ZIDZ(double A, double B)
        {
            // The check is an exact comparison; -0.0 also matches, while a tiny nonzero B still
            // divides and can give a very large result.
            if (B == 0.0)
            {
                return 0.0;
            }
            else
            {
                return A / B;
            }
        }

        /// <summary>
        /// Returns A divided by B.  Returns X if B is zero
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("XIDZ", "Returns A divided by B.  Returns X if B is zero", "XIDZ(value, divisor, defaultresult)", SynoLio.ObjectIdentifierType.Control)]
        public static double XIDZ(double A, double B, double X)
        {
            // Uses the same exact-zero guard as ZIDZ, but the fallback value is chosen by the
            // caller.
            if (B == 0.0)
            {
                return X;
            }
            else
            {
                return A / B;
            }
        }

        /// <summary>
        /// Returns a step change starting at time
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("Step", "Step(height, start_time) : Returns a step change starting at time.", "Step(height, start time)", SynoLio.ObjectIdentifierType.IndependentVariable)]
        public static double Step(double current_time, double step_height, double start_time)
        {
            // The 0.000001 shift lets a time equal to start_time, or one just below it after
            // floating-point accumulation, count as reached. Step(5.0, 10, 5.0) gives 10, and
            // Step(4.99, 10, 5) gives 0.
            if (current_time + 0.000001 > start_time)
            {
                return step_height;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Returns a ramp starting at time
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("Ramp", "Ramp(slope, start_time, end_time) : Returns a ramp starting at start_time.", "Ramp(slope, start time, end time)", SynoLio.ObjectIdentifierType.IndependentVariable)]
        public static double Ramp(double current_time, double slope, double start_time, double end_time)
        {
            // The shifted t is used only for the comparisons; the returned height is computed from
            // the unshifted current_time.
            var t = current_time + 0.000001;
            // Once past end_time the ramp holds at its final height. With slope 2, start 1 and end
            // 4, time 3 gives 4 and time 6 gives 6.
            if (t > end_time)
            {
                return (slope * (end_time - start_time));
            }
            else if (t > start_time)
            {
                return (slope * (current_time - start_time));
            }

            return 0.0;
        }

        [SynoLio.VentityFuncSpecAttribute("_Ramp", "Ramp(slope, start_time) : Returns a ramp starting at start_time.", "Ramp(slope, start time)", SynoLio.ObjectIdentifierType.IndependentVariable)]
        public static double Ramp(double current_time, double slope, double start_time)
        {
            // With no end time, the value keeps growing for as long as the simulation runs.
            if (current_time + 0.000001 > start_time)
            {
                return (slope * (current_time - start_time));
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Returns 1, starting at time start, and lasting for interval width
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("Pulse", "Pulse(start_time, width) : Returns 1 starting at start_time.", "Pulse(start_time, width)", SynoLio.ObjectIdentifierType.IndependentVariable)]
        public static double Pulse(double current_time, double start_time, double width)
        {
            // The window includes start_time and excludes start_time + width. With start 2 and
            // width 1, time 2 gives 1, while time 3 gives 0 because 3.000001 < 3 fails. A zero or
            // negative width never returns 1.
            if (current_time + 0.000001 > start_time)
            {
                double end_time = start_time + width;
                if (current_time + 0.000001 < end_time)
                {
                    return 1.0;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Returns 1, starting at time start, and lasting for interval width and then repeats this pattern every tbetween time; 0.0 is returned at all other times.
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("PulseTrain", "PulseTrain(start_time, width, tbetween, end_time) : Returns 1, starting at time start, and lasting for interval width and then repeats this pattern every tbetween time; 0.0 is returned at all other times.", "PulseTrain(start time, width, tbetween, end time)", SynoLio.ObjectIdentifierType.IndependentVariable)]
        public static double Pulse_Train(double current_time, double timestep, double start_time, double width, double tbetween, double end)
        {
            var time = current_time + 0.000001;

            // A zero width is replaced by the time step, so each pulse lasts one step.
            if (width == 0.0)
            {
                width = timestep;
            }

            // An end below 1e-10, zero or negative, is pushed to 1e+12, which leaves the train
            // effectively without an end.
            if (end < 1e-10)
            {
                end = 1e+12;
            }

            // The train is active from start_time inclusive up to end exclusive.
            if (time >= start_time && time < end)
            {
                // With start 0, width 1 and tbetween 5: time 5 gives a remainder of 0.000001,
                // which Modulo snaps to 0, so the result is 1. Time 6 gives 1.000001, which
                // exceeds the width, so the result is 0. A tbetween of 0 makes Modulo return 0, so
                // every time inside the window gives 1.
                double remainder = Modulo(time - start_time, tbetween);
                if (remainder <= width)
                {
                    return 1.0;
                }
                else
                {
                    return 0.0;
                }
            }
            else
            {
                return 0.0;
            }
        }

        [SynoLio.VentityFuncSpecAttribute("Bound", "Bound(x,a,b) : Returns a if x<a, x if a<x<b, b if x>b.", "Bound(value, lower bound, upper bound)", SynoLio.ObjectIdentifierType.Control)]
        public static double Bound(double x, double a, double b)
        {
            // If a > b, any x below a returns a and every other x returns b. A NaN x fails both
            // tests and also returns b.
            if (x < a)
            {
                return a;
            }
            else if (x >= a && x <= b)
            {
                return x;
            }
            else
            {
                return b;
            }
        }

        [SynoLio.VentityFuncSpecAttribute("Pi", "Returns the value of Pi to double precision.", "Pi()", SynoLio.ObjectIdentifierType.ConstantElements)]
        public static double Pi()
        {
            return Math.PI;
        }

        /// <summary>
        /// Rounds a double-precision floating-point value to the nearest integral value.
        /// </summary>
        [SynoLio.VentityFuncSpecAttribute("Round", "Rounds a double-precision floating-point value to the nearest integral value.", "Round(value, decimal places)", SynoLio.ObjectIdentifierType.Control)]
        public static double Round(double x, double numplaces)
        {
            // numplaces is truncated, so 2.9 becomes 2. Math.Round throws
            // ArgumentOutOfRangeException for a decimals value outside 0 to 15, and it rounds
            // midpoints to even: 2.5 gives 2 and 3.5 gives 4.
            var decimals = (int)numplaces;

            return Math.Round(x, decimals);
        }

        public static double Round(double x)
        {
            // Midpoints round to even here as well, for example -0.5 gives -0.
            return Math.Round(x, 0);
        }

        [SynoLio.VentityFuncSpecAttribute("Allocation", "Variable is the target of an allocation action.", SynoLio.ObjectIdentifierType.Control)]
        public static double Allocation()
        {
            // Takes no inputs and returns 0.0 on every call.
            return 0.0;
        }

        /// <summary>
        /// Compares two double-precision numbers. Returns True if the two are within tolerance
        /// </summary>
        /// <param name="A">Value1</param>
        /// <param name="B">Value2</param>
        /// <param name="tolerance">Amount of error to tolerate</param>
        [SynoLio.VentityFuncSpecAttribute("FPEquals", "Returns true if two numbers are very close in value", "FPEquals(value1, value2, tolerance)", SynoLio.ObjectIdentifierType.ConditionalFunctions)]
        public static bool FPEquals(double A, double B, double tolerance)
        {
            // The comparison is strict, so a tolerance of 0 never gives true, and any NaN argument
            // gives false.
            if (Math.Abs(A - B) < tolerance)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares two double-precision numbers. Returns True if the two are within tolerance
        /// </summary>
        /// <param name="A">Value1</param>
        /// <param name="B">Value2</param>
        public static bool FPEquals(double A, double B)
        {
            // The default tolerance is 0.0000001, so 1.00000001 and 1.0 count as equal.
            return FPEquals(A, B, 0.0000001);
        }
    }
}
