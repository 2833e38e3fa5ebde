/*
 * Enumerates three unit types, length, area and volume, and three unit families.
 */
namespace BlocksPatternCore.Units
{
    internal enum UnitType
    {
        Length,
        Area,
        Volume
    }

    internal enum UnitFamily
    {
        Millimeter,
        Meter,
        Foot
    }
}
