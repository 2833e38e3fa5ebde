/*
 * Point<T> pairs a value of any type with an angle, and Point is a plain mutable holder for an X
 * and Y coordinate.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BlocksPattern.Geometry
{
    public class Point<T>
    {
        public T pt; //could be a Point3d or an ObjectId
        public double angle;

        public Point(T _pt, double _angle)
        {
            this.pt = _pt;
            this.angle = _angle;
        }
    }

    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
