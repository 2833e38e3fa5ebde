/*
 * Converts lengths, areas and volumes between the program's internal millimetre-based units and
 * metre-based output units using UnitsNet. GetEnumValue maps a quantity kind and a unit family to
 * the matching UnitsNet enum. The two extension methods call it for both ends of a conversion,
 * then hand the value to UnitsNet's generic converter.
 */
using Autodesk.AutoCAD.Geometry;
using UnitsNet.Units;
using System;


namespace BlocksPatternCore.Units
{
    internal static class UnitConverter
    {
        /// <summary>
        /// Both families are fixed here, so changing either one changes every conversion made by
        /// the two extension methods.
        /// </summary>
        private static UnitFamily InternalUnitFamily => UnitFamily.Millimeter;
        private static UnitFamily OutputUnitFamily { get; } = UnitFamily.Meter;

        /// <summary>
        /// Returns Enum rather than a concrete unit type so one method can serve LengthUnit,
        /// AreaUnit and VolumeUnit alike. Any unit type or family outside the listed cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static Enum GetEnumValue(UnitType unitType, UnitFamily unitFamily)
        {

            switch (unitType)
            {
                case UnitType.Length:
                    switch (unitFamily)
                    {
                        case UnitFamily.Millimeter:
                            return LengthUnit.Millimeter;
                        case UnitFamily.Meter:
                            return LengthUnit.Meter;
                        case UnitFamily.Foot:
                            return LengthUnit.Foot;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(unitFamily), unitFamily, null);
                    }
                case UnitType.Area:
                    switch (unitFamily)
                    {
                        case UnitFamily.Millimeter:
                            return AreaUnit.SquareMillimeter;
                        case UnitFamily.Meter:
                            return AreaUnit.SquareMeter;
                        case UnitFamily.Foot:
                            return AreaUnit.SquareFoot;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(unitFamily), unitFamily, null);
                    }
                case UnitType.Volume:
                    switch (unitFamily)
                    {
                        case UnitFamily.Millimeter:
                            return VolumeUnit.CubicMillimeter;
                        case UnitFamily.Meter:
                            return VolumeUnit.CubicMeter;
                        case UnitFamily.Foot:
                            return VolumeUnit.CubicFoot;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(unitFamily), unitFamily, null);
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(unitType), unitType, null);
            }
        }

        /// <summary>
        /// The unit type decides the scale. For example, 2500000 as an area goes from square
        /// millimetres to square metres and gives 2.5, while the same number as a length gives
        /// 2500.
        /// </summary>
        internal static double ConvertToOutputUnits(this double value, UnitType unitType)
        {
            var fromEnum = GetEnumValue(unitType, InternalUnitFamily);
            var toEnum = GetEnumValue(unitType, OutputUnitFamily);

            return UnitsNet.UnitConverter.Convert(value, fromEnum, toEnum);
        }

        /// <summary>
        /// Inverse of ConvertToOutputUnits: 1.5 as a length becomes 1500 millimetres, and 1 as a
        /// volume becomes 1e9 cubic millimetres.
        /// </summary>
        internal static double ConvertToProgramUnits(this double value, UnitType unitType)
        {
            var fromEnum = GetEnumValue(unitType, OutputUnitFamily);
            var toEnum = GetEnumValue(unitType, InternalUnitFamily);

            return UnitsNet.UnitConverter.Convert(value, fromEnum, toEnum);
        }
    }
}
