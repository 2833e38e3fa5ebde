/*
 * Extension helpers for tolerant double comparison, degree/radian conversion and rounding to 0.05,
 * plus clipping a raster image to a shape taken from a block reference. GetClippedImage explodes
 * the block, keeps the entity with the largest area, and passes a polyline or circle to one of the
 * SetRasterImageClipBoundary overloads. Those overloads open the image for write through the
 * caller's transaction, turn the outline into a closed point list in the image's pixel space, and
 * apply it as a polygon clip. For a polyline, ArcToSegments first replaces every arc segment with
 * straight segments, because the boundary is built from vertices only.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;

namespace BlocksPattern
{
    internal static class DoubleExtensions
    {
        /// <summary>
        /// Open interval: exactly ±0.001 is not close to zero.
        /// </summary>
        public static bool vCloseToZero(this double d) => d < 0.001 && d > -0.001;
        public static bool vClose(this double d1, double d2, double tol = 0.001)
        {
            // Both bounds are strict, so a difference of exactly tol counts as not close.
            return d1 < d2 + tol && d1 > d2 - tol;
        }

        /// <summary>
        /// Tolerant "&gt;=": 4.9995 against 5 gives 4.9995 &gt; 4.999, so true, while 4.998 gives
        /// false.
        /// </summary>
        public static bool GreaterThanOrEqual(this double d1, double d2, double tol = 0.001)
        {
            return d1 > (d2 - tol);
        }


        /// <summary>
        /// Rounds to the closest degree angle
        /// </summary>
        public static double RtoD(this double ang)
        {
            // After converting, values within 0.001 degree of 0, 90, 180, 270 or 360 are snapped
            // to that whole number, so Math.PI / 2 gives exactly 90. Any other angle is returned
            // unrounded.
            double angD = ang * (180 / Math.PI);

            if (angD.vClose(360))
                return 360;
            else if (angD.vClose(270))
                return 270;
            else if (angD.vClose(180))
                return 180;
            else if (angD.vClose(90))
                return 90;
            else if (angD.vClose(0))
                return 0;

            return angD;
        }

        public static double DtoR(this double ang)
        {
            return ang * (Math.PI / 180);
        }

        /// <summary>
        /// Rounds to the nearest 0.05 by working in hundredths. For 1.23: withBase 123, remainder
        /// 3, and since 3 &gt;= 2.5 the result is (123 - 3 + 5) / 100 = 1.25. The C# % keeps the
        /// sign of the dividend, so -1.23 gives remainder -3 and rounds to -1.25, away from zero.
        /// </summary>
        public static double RoundToPt05(this double val)
        {
            double withBase = val * 100;
            double rmnd = withBase % 5;

            return (withBase - rmnd + (Math.Abs(rmnd) >= 2.5 ? 5 * Math.Sign(rmnd) : 0)) / 100;
        }

        /// <summary>
        /// Returns the clipped image, or null when the block explodes to nothing or when its
        /// largest-area entity is neither a Polyline nor a Circle.
        /// </summary>
        public static RasterImage GetClippedImage(this RasterImage image, BlockReference blockRef, Transaction tr)
        {
            DBObjectCollection collection = new DBObjectCollection();
            blockRef.Explode(collection);
            foreach (DBObject dbObject in collection) dbObject.Dispose();

            RasterImage result = new RasterImage();

            Entity entity = GetEntityWithLargestArea(blockRef); // Get the entity with the largest area in the block reference

            if (entity != null)
            {
                // An ellipse can win the area comparison but has no clip overload, so it falls
                // through to null.
                if (entity is Polyline polyline)
                    result = SetRasterImageClipBoundary(image, polyline, tr);
                else if (entity is Circle circle)
                    result = SetRasterImageClipBoundary(image, circle, tr);
                else
                    result = null;

                // The exploded entity is a temporary copy owned here; it is disposed only after
                // the clip points have been read from it.
                entity.Dispose();
                return result;
            }

            return null; // Entity not found in the block reference
        }

        private static Entity GetEntityWithLargestArea(BlockReference blockRef)
        {
            // Starting below every possible area means the first entity is always taken, even when
            // every area is 0. On ties the earliest entity wins because the comparison is strict.
            double maxArea = double.MinValue;
            Entity maxAreaEntity = null;

            DBObjectCollection collection = new DBObjectCollection();
            blockRef.Explode(collection);

            foreach (Entity entity in collection)
            {
                double area = GetEntityArea(entity);
                if (area > maxArea)
                {
                    maxArea = area;
                    maxAreaEntity = entity;
                }
            }

            // Disposes every exploded entity except the winner, whose ownership passes to the
            // caller.
            foreach (Entity entity in collection) if (entity != maxAreaEntity) entity.Dispose();

            return maxAreaEntity;
        }

        private static double GetEntityArea(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            double area = 0.0;

            // Only polylines, circles and ellipses have an area here; any other entity type counts
            // as 0.
            if (entity is Polyline polyline)
            {
                area = Math.Abs(polyline.Area);
            }
            else if (entity is Circle circle)
            {
                area = Math.Abs(circle.Area);
            }
            else if (entity is Ellipse ellipse)
            {
                area = Math.Abs(ellipse.Area);
            }

            return area;
        }


        //Sets clip boundary and returns the raster image
        private static RasterImage SetRasterImageClipBoundary(RasterImage image, Polyline polyline, Transaction tr)
        {

            ObjectId imageId = image.ObjectId;

            // The image is reopened for write in the given transaction, because the clip boundary
            // and visibility are changed on it.
            RasterImage rImage = tr.GetObject(imageId, OpenMode.ForWrite) as RasterImage;

            double elevation = polyline.Elevation;

            //Represents seperate vertices of the polyline
            ArcToSegments(polyline, 0.1);

            //Holds all the vertices
            Point2dCollection colPts = new Point2dCollection();

            // Reads the vertices after ArcToSegments has run, so former arcs appear as runs of
            // short straight segments.
            for (int v = 0; v < polyline.NumberOfVertices; v++)
            {
                var vertex = polyline.GetPoint2dAt(v);

                colPts.Add(vertex);
            }

            // Close the polygon
            colPts.Add(colPts[0]);

            // Convert vertices from WCS to OCS (Image based)
            Matrix3d matWcsToOcs;

            matWcsToOcs = rImage.PixelToModelTransform; // matPixelToWorld
            // PixelToModelTransform maps pixels to model space, so its inverse takes the outline
            // into the image's pixel space, where SetClipBoundary expects its points.
            matWcsToOcs = matWcsToOcs.Inverse();

            for (int v = 0; v < colPts.Count; v++)
            {

                // The polyline's elevation is used as Z so the point is transformed from its true
                // height.
                Point3d point = new Point3d(colPts[v].X, colPts[v].Y, elevation);

                point = matWcsToOcs * point;

                colPts[v] = new Point2d(point.X, point.Y);
            }

            // Set Clip Boundary
            rImage.SetClipBoundary(ClipBoundaryType.Poly, colPts);
            // Makes the image visible after the clip is applied.
            rImage.ShowImage = true;

            return rImage;
        }

        //Sets clip boundary and returns the raster image
        private static RasterImage SetRasterImageClipBoundary(RasterImage image, Circle circle, Transaction tr)
        {
            ObjectId imageId = image.ObjectId;

            RasterImage rImage = tr.GetObject(imageId, OpenMode.ForWrite) as RasterImage;

            Point3d center = circle.Center;

            double radius = circle.Radius;

            // Convert vertices from WCS to OCS (Image based)
            Matrix3d matWcsToOcs = rImage.PixelToModelTransform;
            matWcsToOcs = matWcsToOcs.Inverse();

            Point2dCollection colPts = new Point2dCollection();

            // Generate points along the circumference
            for (int angleDeg = 0; angleDeg < 360; angleDeg++)
            {
                // One point per degree gives 360 points. With the closing copy added below, the
                // boundary holds 361 points; Z is 0 for each.
                double angleRad = (angleDeg * Math.PI / 180.0);
                double x = center.X + radius * Math.Cos(angleRad);
                double y = center.Y + radius * Math.Sin(angleRad);

                // Adjust for the image position
                Point3d point = new Point3d(x, y, 0);
                point = matWcsToOcs * point;
                colPts.Add(new Point2d(point.X, point.Y));
            }

            // Close the polygon
            colPts.Add(colPts[0]);


            // Set Clip Boundary
            rImage.SetClipBoundary(ClipBoundaryType.Poly, colPts);
            rImage.ShowImage = true;

            return rImage;
        }

        /// <summary>
        /// Finds all arc segments of the polyline and converts them into linesegments. 
        /// </summary>
        private static void ArcToSegments(Polyline pline, double intervalMax)
        {
            // An open polyline has one fewer segment than vertices; a closed one also has the
            // segment from the last vertex back to the first.
            int howManyVertices = pline.Closed ? pline.NumberOfVertices : pline.NumberOfVertices - 1;

            // A plane through the origin with the polyline's normal is used to turn the computed
            // 3D points into the 2D vertex coordinates that AddVertexAt takes.
            Plane plane = new Plane(Point3d.Origin, pline.Normal);
            for (int v = 0; v < howManyVertices; v++)
            {
                //Is a bulge segment
                if (pline.GetSegmentType(v) == SegmentType.Arc)
                {
                    Point2dCollection pts = new Point2dCollection();

                    double param = pline.GetParameterAtPoint(pline.GetPoint3dAt(v));
                    double segLength = pline.GetDistanceAtParameter(param + 1) - pline.GetDistanceAtParameter(param);
                    // Splits the arc into ceil(length / intervalMax) pieces. An arc 0.35 long with
                    // interval 0.1 becomes 4 pieces, so 3 new points at parameters v + 0.25, v +
                    // 0.5 and v + 0.75.
                    int amntToSplitInto = (int)Math.Ceiling(segLength / intervalMax);

                    double _param = 1.0 / amntToSplitInto; // Get the parameter

                    //Create a collection of points.
                    for (int p = 1; p < amntToSplitInto; p++)
                    {
                        pts.Add(pline.GetPointAtParameter(v + (p * _param)).Convert2d(plane));
                    }

                    // The points above are sampled while the bulge is still set, so they lie on
                    // the arc; after this the segment from v is straight.
                    pline.SetBulgeAt(v, 0);

                    foreach (Point2d pt in pts)
                    {
                        //Insert points as we go
                        v++; howManyVertices++;
                        // Each insert shifts later vertices up by one. Advancing v and
                        // howManyVertices together makes the loop resume after the new points at
                        // the next original segment.
                        pline.AddVertexAt(v, pt, 0, 0, 0);
                    }
                }
            }
        }
    }
}
