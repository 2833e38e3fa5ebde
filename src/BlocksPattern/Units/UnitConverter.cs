/*
 * Converts lengths, areas and volumes between the program's internal millimetre-based units and
 * the meter-based output units, using UnitsNet. GetEnumValue turns a quantity kind and a unit
 * family into the matching UnitsNet unit enum. The two public extensions convert in opposite
 * directions with the same pair.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnitsNet;
using UnitsNet.Units;

namespace BlocksPattern.Units
{
    /// <summary>
    /// Used to convert units of length, area and volume.
    /// </summary>
    /// <remarks>Default units:-
    /// 
    ///   Length            - Meters.
    ///   Area              - Square meters.
    ///   Volume            - Cubic meters.
    /// </remarks>
    internal static class UnitConverter
    {
        private static UnitFamily InternalUnitFamily => UnitFamily.Millimeter;

        private static UnitFamily OutputUnitFamily => UnitFamily.Meter;

        /// <summary>
        /// Returns the UnitsNet unit for the given kind and family, such as SquareMillimeter for
        /// Area with Millimeter. Any combination not listed throws ArgumentOutOfRangeException.
        /// </summary>
        private static Enum GetEnumValue(UnitType unitType, UnitFamily unitFamily)
        {
            switch (unitType)
            {
                case UnitType.Length:
                    switch (unitFamily)
                    {
                        case UnitFamily.Millimeter: return LengthUnit.Millimeter;
                        case UnitFamily.Meter: return LengthUnit.Meter;
                        case UnitFamily.Foot: return LengthUnit.Foot;
                        default: throw new ArgumentOutOfRangeException(nameof(unitFamily), unitFamily, null);
                    }

                case UnitType.Area:
                    switch (unitFamily)
                    {
                        case UnitFamily.Millimeter: return AreaUnit.SquareMillimeter;
                        case UnitFamily.Meter: return AreaUnit.SquareMeter;
                        case UnitFamily.Foot: return AreaUnit.SquareFoot;
                        default: throw new ArgumentOutOfRangeException(nameof(unitFamily), unitFamily, null);
                    }
                case UnitType.Volume:
                    switch (unitFamily)
                    {
                        case UnitFamily.Millimeter: return VolumeUnit.CubicMillimeter;
                        case UnitFamily.Meter: return VolumeUnit.CubicMeter;
                        case UnitFamily.Foot: return VolumeUnit.CubicFoot;
                        default: throw new ArgumentOutOfRangeException(nameof(unitFamily), unitFamily, null);
                    }
                default: throw new ArgumentOutOfRangeException(nameof(unitType), unitType, null);
            }
        }

        /// <summary>
        /// Millimetre-based to meter-based: a length of 2500 gives 2.5, and an area of 1,000,000
        /// gives 1.
        /// </summary>
        internal static double ConvertToOutputUnits(this double value, UnitType unitType)
        {
            Enum internalUnits = GetEnumValue(unitType, InternalUnitFamily);
            Enum finalUnits = GetEnumValue(unitType, OutputUnitFamily);
            return UnitsNet.UnitConverter.Convert(value, internalUnits, finalUnits);
        }

        /// <summary>
        /// Inverse of ConvertToOutputUnits: a volume of 1 gives 1,000,000,000 cubic millimetres.
        /// </summary>
        internal static double ConvertToProgramUnits(this double value, UnitType unitType)
        {
            Enum outputUnits = GetEnumValue(unitType, OutputUnitFamily);
            Enum internalUnits = GetEnumValue(unitType, InternalUnitFamily);
            return UnitsNet.UnitConverter.Convert(value, outputUnits, internalUnits);
        }
    }
}
