/*
 * Holds three linetype name strings, ByLayer, Continuous and Hidden, as compile-time constants.
 */
namespace BlocksPatternCore.Constants
{
    internal class LineType
    {
        public const string ByLayer = "ByLayer";
        public const string Continuous = "Continuous";
        public const string Hidden = "Hidden";
    }
}
