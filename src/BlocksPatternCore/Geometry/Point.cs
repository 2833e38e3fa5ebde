/*
 * Holds two point types: a generic wrapper pairing any point value with an angle, and a plain X/Y
 * pair.
 */
namespace BlocksPatternCore.Geometry
{
    public class Point<T>
    {
        public T pt;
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
