namespace BlocksPattern.Constants
{
    /// <summary>
    /// Integer color values for shading block parts; callers copy const values at compile time, so
    /// recompile them after changes.
    /// </summary>
    internal class ColorForBlocks
    {
        /// <summary>
        /// Stone Shade Color
        /// </summary>
        public const int Stone = 41;
    }
}
