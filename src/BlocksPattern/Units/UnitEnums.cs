/*
 * Enums naming a unit family and whether a quantity is length, area or volume.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace BlocksPattern.Units
{
    internal enum UnitFamily
    {
        Millimeter,
        Meter,
        Foot
    }

    internal enum UnitType
    {
        Length,
        Area,
        Volume
    }
}
