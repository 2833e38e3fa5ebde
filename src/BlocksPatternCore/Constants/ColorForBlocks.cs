/*
 * Holds the integer color number used for stone blocks, as a constant.
 */
namespace BlocksPatternCore.Constants
{
    internal class ColorForBlocks
    {
        public const int Stone = 41;
    }
}
