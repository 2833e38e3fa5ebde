/*
 * Holds the layer name string used for stone parts, as a constant.
 */
namespace BlocksPatternCore.Constants
{
    internal class LayerName
    {
        public const string StoneParts = "A-STONE PARTS";
    }
}
