/*
 * Holds the stone-parts layer name as a compile-time constant.
 */
namespace BlocksPattern.Constants
{
    internal class LayerName
    {
        /// <summary>
        /// Stone
        /// </summary>
        public const string StoneParts = "A-STONE PARTS";
    }
}
