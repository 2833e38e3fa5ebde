/*
 * Provides rounding helpers, tolerances and fixed-factor conversions between metres, feet,
 * millimetres, degrees and radians, all as extension methods on double.
 */
using System;

namespace BlocksPatternCore.Units
{
    internal static class UnitsConversion
    {
        internal const int RoundDigits = 2;

        /// <summary>
        /// RoundValue is 0.005, half of 0.01, the smallest step kept by Round at two digits.
        /// </summary>
        internal static double RoundValue = 5 * Math.Pow(10, -3);
        /// <summary>
        /// Initialized from RoundValue to 0.05; field initializers run in textual order, so
        /// RoundValue must stay declared above this line.
        /// </summary>
        internal static double TopographyEdgesTolerance = 10 * RoundValue;

        internal static double Round(this double value)
        {
            // AwayFromZero turns 0.125 into 0.13, where the default to-even rounding would give
            // 0.12.
            return Math.Round(value, RoundDigits, MidpointRounding.AwayFromZero);
        }

        internal static double Round(this double value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        internal static double MetersToFeet(this double num)
        {
            // Divides by 0.3048 metres per foot, so 3.048 m gives 10 ft.
            return num / 0.3048;
        }

        internal static double sqMeterTosqFeets(this double num)
        {
            return num * 10.7639;
        }

        internal static double sqMetersTosqMiliMeter(this double area)
        {
            return area * 1000000;
        }

        internal static double MeterToMiliMeters(this double num)
        {
            return num * 1000;
        }

        internal static double MiliMetersToMeter(this double num)
        {
            return num / 1000;
        }

        internal static double RadToDegree(this double num)
        {
            return (num * 180.0) / Math.PI;
        }

        internal static double DegreeToRad(this double num)
        {
            return (num * Math.PI) / 180.0;
        }

    }
}
