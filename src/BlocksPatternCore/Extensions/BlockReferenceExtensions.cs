/*
 * Measures a block reference's extents along the drawing X and Y axes from its bounding box. Both
 * methods read Bounds.Value, so a reference with no bounds throws InvalidOperationException.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace BlocksPatternCore.Extensions
{
    public static class BlockReferenceExtensions
    {
        public static double GetWidth(this BlockReference blockRef)
        {
            var blockMaxPoint = blockRef.Bounds.Value.MaxPoint;
            var blockMinPoint = blockRef.Bounds.Value.MinPoint;

            var blockWidth = blockMaxPoint.X - blockMinPoint.X;
            return blockWidth;
        }

        /// <summary>
        /// Length is the Y span, not X: bounds from (0,0) to (4,10) give width 4 and length 10.
        /// </summary>
        public static double GetLength(this BlockReference blockRef)
        {
            var blockMaxPoint = blockRef.Bounds.Value.MaxPoint;
            var blockMinPoint = blockRef.Bounds.Value.MinPoint;

            var blockLength = blockMaxPoint.Y - blockMinPoint.Y;
            return blockLength;
        }
    }
}
