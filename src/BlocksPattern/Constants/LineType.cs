namespace BlocksPattern.Constants
{
    /// <summary>
    /// Linetype names; ByLayer and Continuous always exist in an AutoCAD drawing, while Hidden must
    /// be loaded first.
    /// </summary>
    internal class LineType
    {
        /// <summary>
        /// The "ByLayer" string constant.
        /// </summary>
        public const string ByLayer = "ByLayer";

        /// <summary>
        /// The "Continuous" string constant.
        /// </summary>
        public const string Continuous = "Continuous";

        /// <summary>
        /// The "Hidden" string constant.
        /// </summary>
        public const string Hidden = "Hidden";
    }
}
