/*
 * Size and centre helpers for entities and block definitions, all based on axis-aligned boxes. For
 * BlockReference and Entity the box is Bounds: width is the X span, length the Y span, and the
 * midpoint the box centre. Bounds.Value throws when an object has no bounds.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BlocksPattern
{
    public static class MyExtensions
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

        public static double GetWidth(this Entity entity)
        {
            Point3d maxPoint = entity.Bounds.Value.MaxPoint;
            Point3d minPoint = entity.Bounds.Value.MinPoint;

            return maxPoint.X - minPoint.X;
        }

        public static double GetLength(this Entity entity)
        {
            Point3d maxPoint = entity.Bounds.Value.MaxPoint;
            Point3d minPoint = entity.Bounds.Value.MinPoint;

            return maxPoint.Y - minPoint.Y;
        }

        /// <summary>
        /// Measures the X span of the union of the extents of every entity in the definition, in
        /// the block's own coordinates. ObjectId.GetObject needs an open top transaction on the
        /// database.
        /// </summary>
        public static double GetWidth(this BlockTableRecord btr)
        {
            double maxWidth = double.MinValue;
            double minWidth = double.MaxValue;

            foreach (ObjectId id in btr)
            {
                Entity entity = id.GetObject(OpenMode.ForRead) as Entity;
                if (entity != null)
                {
                    Extents3d extents = entity.GeometricExtents;

                    if (extents.MaxPoint.X > maxWidth)
                        maxWidth = extents.MaxPoint.X;

                    if (extents.MinPoint.X < minWidth)
                        minWidth = extents.MinPoint.X;
                }
            }

            // If the definition holds no entities, max is still double.MinValue and min is
            // double.MaxValue, so 0 is returned rather than a huge negative number.
            return maxWidth < minWidth ? 0 : maxWidth - minWidth;
        }

        /// <summary>
        /// Same approach as the BlockTableRecord GetWidth, applied along Y. An empty definition
        /// also yields 0.
        /// </summary>
        public static double GetHeight(this BlockTableRecord btr)
        {
            double maxHeight = double.MinValue;
            double minHeight = double.MaxValue;

            foreach (ObjectId id in btr)
            {
                Entity entity = id.GetObject(OpenMode.ForRead) as Entity;
                if (entity != null)
                {
                    Extents3d extents = entity.GeometricExtents;

                    if (extents.MaxPoint.Y > maxHeight)
                        maxHeight = extents.MaxPoint.Y;

                    if (extents.MinPoint.Y < minHeight)
                        minHeight = extents.MinPoint.Y;
                }
            }

            return maxHeight < minHeight ? 0 : maxHeight - minHeight;
        }

        /// <summary>
        /// Centre of the bounding box, including Z, which need not be the insertion point.
        /// </summary>
        public static Point3d GetMidPoint(this BlockReference blockRef)
        {
            Point3d minPoint = blockRef.Bounds.Value.MinPoint;
            Point3d maxPoint = blockRef.Bounds.Value.MaxPoint;

            double midX = (minPoint.X + maxPoint.X) / 2;
            double midY = (minPoint.Y + maxPoint.Y) / 2;
            double midZ = (minPoint.Z + maxPoint.Z) / 2;

            return new Point3d(midX, midY, midZ);
        }

        public static Point3d GetMidPoint(this RasterImage image)
        {
            Point3d minPoint = image.Bounds.Value.MinPoint;
            Point3d maxPoint = image.Bounds.Value.MaxPoint;

            double midX = (minPoint.X + maxPoint.X) / 2;
            double midY = (minPoint.Y + maxPoint.Y) / 2;
            double midZ = (minPoint.Z + maxPoint.Z) / 2;

            return new Point3d(midX, midY, midZ);
        }
    }
}
