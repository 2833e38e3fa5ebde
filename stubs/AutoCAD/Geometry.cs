// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Geometry): points, vectors and matrices, real maths.
using System;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
        public double EqualVector { get; }
        public double EqualPoint { get; }
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double DistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
        public override string ToString() => $"({X},{Y})";
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p) => (this - p).Length;
        public Point3d TransformBy(Matrix3d m) => m * this;
        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        /// <summary>The point in the plane's own coordinates.</summary>
        public Point2d Convert2d(Plane plane)
        {
            Vector3d v = this - plane.Origin;
            return new Point2d(v.DotProduct(plane.XAxis), v.DotProduct(plane.YAxis));
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
        /// <summary>
        /// Points compare exactly here, coordinate by coordinate, unlike AutoCAD, where == on
        /// Point3d compares within the global tolerance, so two points a tiny distance apart that
        /// AutoCAD treats as equal are unequal in this stub.
        /// </summary>
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector3d GetNormal() => this / Length;
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public double GetAngleTo(Vector3d v) => Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / (Length * v.Length))));

        /// <summary>The angle from this vector to v, counter-clockwise about the reference axis, in [0, 2pi).</summary>
        public double GetAngleTo(Vector3d v, Vector3d referenceAxis)
        {
            double angle = GetAngleTo(v);
            return CrossProduct(v).DotProduct(referenceAxis) < 0 ? 2 * Math.PI - angle : angle;
        }

        public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
        public static Vector3d operator *(double d, Vector3d v) => v * d;
        public static Vector3d operator /(Vector3d v, double d) => new Vector3d(v.X / d, v.Y / d, v.Z / d);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => a * -1;
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>An affine transform, row-major 4 x 4.</summary>
    public struct Matrix3d
    {
        private readonly double[] _m;

        private Matrix3d(double[] m) { _m = m; }

        private double[] M => _m ?? Identity._m;

        public double this[int row, int column] => M[row * 4 + column];

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Matrix3d Scaling(double factor, Point3d center) =>
            Displacement(center.GetAsVector()) *
            new Matrix3d(new double[] { factor, 0, 0, 0, 0, factor, 0, 0, 0, 0, factor, 0, 0, 0, 0, 1 }) *
            Displacement(-center.GetAsVector());

        /// <summary>Rotation by angle (counter-clockwise) about an axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new double[]
            {
                t * u.X * u.X + c,       t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c,       t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c,       0,
                0, 0, 0, 1
            });
            return Displacement(center.GetAsVector()) * r * Displacement(-center.GetAsVector());
        }

        /// <summary>The matrix whose columns are the given axes and origin.</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis) =>
            new Matrix3d(new double[]
            {
                xAxis.X, yAxis.X, zAxis.X, origin.X,
                xAxis.Y, yAxis.Y, zAxis.Y, origin.Y,
                xAxis.Z, yAxis.Z, zAxis.Z, origin.Z,
                0, 0, 0, 1
            });

        public Matrix3d Inverse()
        {
            double[] a = (double[])M.Clone();
            double[] inv = (double[])Identity._m.Clone();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                if (Math.Abs(a[pivot * 4 + col]) < 1e-15)
                    throw new Runtime.Exception("Matrix3d is singular.");
                for (int k = 0; k < 4; k++)
                {
                    Swap(a, col * 4 + k, pivot * 4 + k);
                    Swap(inv, col * 4 + k, pivot * 4 + k);
                }
                double p = a[col * 4 + col];
                for (int k = 0; k < 4; k++) { a[col * 4 + k] /= p; inv[col * 4 + k] /= p; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r * 4 + col];
                    for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[col * 4 + k]; inv[r * 4 + k] -= f * inv[col * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }

        private static void Swap(double[] a, int i, int j) { double t = a[i]; a[i] = a[j]; a[j] = t; }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix3d(r);
        }

        public static Point3d operator *(Matrix3d m, Point3d p) => new Point3d(
            m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3],
            m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3],
            m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);

        public static Vector3d operator *(Matrix3d m, Vector3d v) => new Vector3d(
            m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
            m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
            m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Normal = normal.GetNormal();
            Vector3d seed = Math.Abs(Normal.Z) > 0.9 ? Vector3d.XAxis : Vector3d.ZAxis;
            XAxis = (seed - Normal * Normal.DotProduct(seed)).GetNormal();
            YAxis = Normal.CrossProduct(XAxis);
        }

        public Point3d Origin { get; }
        public Vector3d Normal { get; }
        internal Vector3d XAxis { get; }
        internal Vector3d YAxis { get; }

        public bool IsCoplanarTo(Plane plane, Tolerance tol) =>
            Normal.CrossProduct(plane.Normal).Length <= tol.EqualVector &&
            Math.Abs((plane.Origin - Origin).DotProduct(Normal)) <= tol.EqualPoint;
    }

    public class Point2dCollection : Collection<Point2d>
    {
    }

    public class Point3dCollection : Collection<Point3d>
    {
    }

    public class LineSegment2d
    {
        public LineSegment2d(Point2d start, Point2d end) { StartPoint = start; EndPoint = end; }
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
    }

    public class LineSegment3d
    {
        public LineSegment3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    public class CircularArc2d
    {
        public CircularArc2d(Point2d center, double radius, Point2d start, Point2d end, bool isClockWise)
        {
            Center = center; Radius = radius; StartPoint = start; EndPoint = end; IsClockWise = isClockWise;
        }

        public Point2d Center { get; }
        public double Radius { get; }
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public bool IsClockWise { get; }
    }

    public class CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis) { Origin = origin; Xaxis = xAxis; Yaxis = yAxis; }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
    }
}
