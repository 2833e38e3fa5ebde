/*
 * Small geometry helpers: wrapping an angle into one turn, conversions between 2D and 3D points
 * and vectors, polar offsets, midpoints, and component-wise tolerant equality. These build on the
 * double vClose. FindSide classifies a point against a directed line through two points. Vertical
 * and horizontal lines get their own branches, and the general case compares the point with the
 * slope-intercept form of the line.
 */
using System;
using Autodesk.AutoCAD.Geometry;

namespace BlocksPattern
{
    internal static class PointExtensions
    {
        /// <summary>
        /// Rationalises an angle to be between 0 and 2pi
        /// </summary>
        public static double AngleRationalise(this double ang)
        {
            // Adds or subtracts whole turns until the angle lies in [0, 2π]; -π/2 becomes 3π/2 and
            // 5π becomes π. Exactly 2π is left as is because the test is strict.
            const double twoPi = Math.PI * 2;

           while (ang > twoPi)
               ang -= twoPi;

           while (ang < 0.0)
               ang += twoPi;

           return ang;
        }

        public static Point2d as2d(this Point3d pt)
        {
            return new Point2d(pt.X, pt.Y);
        }

        public static Vector3d as3d(this Vector2d v, double z = 0)
        {
            return new Vector3d(v.X, v.Y, z);
        }

        public static Vector2d as2d(this Vector3d pt)
        {
            return new Vector2d(pt.X, pt.Y);
        }

        public static Point3d as3d(this Point2d pt)
        {
            return new Point3d(pt.X, pt.Y, 0);
        }



        /// <summary>
        /// Offsets by dist in the XY plane at angle ang, measured in radians from +X; Z is kept.
        /// </summary>
        public static Point3d Polar(this Point3d pt, double ang, double dist)
        {
            double x = dist * Math.Cos(ang);
            double y = dist * Math.Sin(ang);

            return new Point3d(pt.X + x, pt.Y + y, pt.Z);
        }

        public static Point2d Polar(this Point2d pt, double ang, double dist)
        {
            double x = dist * Math.Cos(ang);
            double y = dist * Math.Sin(ang);

            return new Point2d(pt.X + x, pt.Y + y);
        }

        public static Point2d MidpointTo(
            this Point2d pt, Point2d otherPt)
        {
            return new Point2d(
              (pt.X + otherPt.X) / 2.0,
              (pt.Y + otherPt.Y) / 2.0);
        }

        public static Point3d MidpointTo(
           this Point3d pt, Point3d otherPt)
        {
            return new Point3d(
              (pt.X + otherPt.X) / 2.0,
              (pt.Y + otherPt.Y) / 2.0,
              (pt.Z + otherPt.Z) / 2.0);
        }


        public static Point3d Z0(this Point3d pt)
        {
            return new Point3d(pt.X, pt.Y, 0);
        }

        /// <summary>
        /// Each coordinate must fall strictly within tol, so this is a box test, not a distance
        /// test.
        /// </summary>
        public static bool vClose(this Point3d p1, Point3d p2, double tol = 0.001)
        {
            return (p1.X.vClose(p2.X, tol) &&
                    p1.Y.vClose(p2.Y, tol) &&
                    p1.Z.vClose(p2.Z, tol));
        }

        public static bool vClose(this Vector3d p1, Vector3d p2, double tol = 0.001)
        {
            return (p1.X.vClose(p2.X, tol) &&
                    p1.Y.vClose(p2.Y, tol) &&
                    p1.Z.vClose(p2.Z, tol));
        }

        public static bool vClose(this Point2d p1, Point2d p2, double tol = 0.001)
        {
            return (p1.X.vClose(p2.X, tol) &&
                    p1.Y.vClose(p2.Y, tol));
        }


        /// <summary>
        /// Finds out what side of a line segment a point lies on
        /// Left is 1 
        /// Right is -1
        /// Collinear is 0
        /// </summary>
        public static int FindSide(this Point2d c, Point2d a, Point2d b)
        {
            // Near-vertical lines are tested with tolerance, but the on-line test below uses exact
            // equality. For a = (0,0), b = (0,1) and c = (-1,0), c is to the left of the upward
            // line, so the result is 1.
            if (b.X.vClose(a.X, 0.001)) //Check vertical line first. To avoid dividing by 0 very often
            {
                if (c.X < b.X)
                    return b.Y <= a.Y ? -1 : 1;
                else if (c.X == b.X) //we are on the line
                    return 0;
                else
                    return b.Y <= a.Y ? 1 : -1;
            }
            else if (b.Y.vClose(a.Y, 0.001)) //Check horizontal line
            {
                // For a = (0,0), b = (1,0) and c = (0,1), c.Y is above and b.X > a.X, so the
                // result is 1, matching the left of a rightward line.
                if (c.Y < b.Y)
                    return b.X <= a.X ? 1 : -1;
                else if (c.Y == b.Y) //we are on the line
                    return 0;
                else
                    return b.X <= a.X ? -1 : 1;
            }
            else //We have both x and y
            {
                // Example: a = (0,0), b = (2,2), c = (0,1). Then m = 1, c1 = 0 and yCheck = 0; c.Y
                // > yCheck and b.X > a.X, so the result is 1. Reversing the direction of the line
                // flips the sign.
                double m = (b.Y - a.Y) / (b.X - a.X); //Find gradient
                double c1 = a.Y - (a.X * m);          //Find constant 

                double yCheck = (m * c.X) + c1;

                if (m == 0) //we are collinear
                    return 0;
                else if (c.Y > yCheck)
                    return b.X <= a.X ? -1 : 1;
                else if (c.Y == yCheck)
                    return 0;
                else
                    return b.X <= a.X ? 1 : -1;
            }
        }


        public static int FindSide(this Point2d c, LineSegment2d seg)
        {
            return c.FindSide(seg.StartPoint, seg.EndPoint);
        }
    }
}
