/*
 * GetWidth gives the X extent and GetLength the Y extent of a block reference's bounding box, the
 * same computation as the BlockReference methods in MyExtensions. Both read Bounds.Value, so a
 * reference without bounds throws.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BlocksPattern.Extensions
{
    public static class BlockReferenceExtensions
    {
        public static double GetWidth(this BlockReference blockRef)
        {
            Point3d maxPoint = blockRef.Bounds.Value.MaxPoint;
            Point3d minPoint = blockRef.Bounds.Value.MinPoint;

            return maxPoint.X - minPoint.X;
        }

        public static double GetLength(this BlockReference blockRef)
        {
            Point3d maxPoint = blockRef.Bounds.Value.MaxPoint;
            Point3d minPoint = blockRef.Bounds.Value.MinPoint;

            return maxPoint.Y - minPoint.Y;
        }
    }
}
