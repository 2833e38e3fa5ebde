// Stand-in for AutoCAD's .NET API: regions, boundary representation, and the curve work of Autodesk.AutoCAD.Geometry
// (closest points, intersections). The geometry is handed to NetTopologySuite, arcs taken as fine polylines.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Buffer;
using NetTopologySuite.Operation.Distance;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>Curves as NetTopologySuite geometry: arcs as fine polylines, a chord every half degree.</summary>
    internal static class Geo
    {
        internal const double Tolerance = 1e-6;
        private static readonly GeometryFactory Factory = new GeometryFactory();

        internal static int Steps(double sweep) => Math.Max(2, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 360)));

        internal static IEnumerable<Point3d> Fine(Point3d center, double radius, double start, double sweep)
        {
            int n = Steps(sweep);
            for (int i = 0; i <= n; i++)
                yield return center + new Vector3d(Math.Cos(start + sweep * i / n), Math.Sin(start + sweep * i / n), 0) * radius;
        }

        private static Coordinate C(Point3d p) => new Coordinate(p.X, p.Y);
        internal static Point3d P(Coordinate c) => new Point3d(c.X, c.Y, 0);
        internal static NetTopologySuite.Geometries.Point Point(Point3d p) => Factory.CreatePoint(C(p));
        internal static LineString Line(Curve curve) => Factory.CreateLineString(curve.Points().Select(C).ToArray());
        internal static Polygon Polygon(IEnumerable<Point3d> ring) => Factory.CreatePolygon(ring.Select(C).ToArray());
        internal static Polygon Empty => Factory.CreatePolygon();

        internal static IEnumerable<Point3d> Intersections(Curve a, Curve b) => Meeting(Line(a), Line(b));

        internal static IEnumerable<Point3d> Meeting(NtsGeometry a, NtsGeometry b)
        {
            var points = new List<Point3d>();
            foreach (Point3d p in a.Intersection(b).Coordinates.Select(P))
                if (points.All(q => q.DistanceTo(p) > Tolerance)) points.Add(p);
            return points;
        }

        /// <summary>The closed polyline's area grown by the distance when its right side is outwards (counter-clockwise), else shrunk.</summary>
        internal static NtsGeometry Offset(Polyline polyline, double distance)
        {
            Polygon shape = Polygon(polyline.Points());
            bool counterClockwise = Orientation.IsCCW(shape.ExteriorRing.Coordinates);
            return shape.Buffer(counterClockwise ? distance : -distance, Mitred);
        }

        /// <summary>The open polyline moved by the distance to its right when positive, in its own direction.</summary>
        internal static NtsGeometry OffsetLine(Polyline polyline, double distance) => new OffsetCurve(Line(polyline), -distance, Mitred).GetCurve();

        private static BufferParameters Mitred => new BufferParameters { JoinStyle = JoinStyle.Mitre, MitreLimit = 100, QuadrantSegments = 180 };

        internal static Polyline ToPolyline(NtsGeometry shape)
        {
            NtsGeometry part = Enumerable.Range(0, shape.NumGeometries).Select(shape.GetGeometryN).OrderByDescending(g => g.Area).ThenByDescending(g => g.Length).FirstOrDefault();
            if (part == null || part.IsEmpty) throw new Runtime.Exception("eInvalidInput: the offset leaves no curve.");
            var result = new Polyline { Closed = part is Polygon };
            Coordinate[] points = part is Polygon polygon ? polygon.ExteriorRing.Coordinates : part.Coordinates;
            for (int i = 0; i < points.Length - (result.Closed ? 1 : 0); i++) result.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
            return result;
        }
    }

    public class Region : Entity
    {
        internal NtsGeometry Shape { get; private set; }

        public Region() { Shape = Geo.Empty; }
        private Region(NtsGeometry shape) { Shape = shape; }

        /// <summary>One region for each closed loop that the curves make, end to end.</summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            List<List<Point3d>> pending = curveSegments.Cast<Curve>().Select(c => c.Points().ToList()).ToList();
            var regions = new DBObjectCollection();
            while (pending.Count > 0)
            {
                List<Point3d> loop = pending[0];
                pending.RemoveAt(0);
                while (loop[0].DistanceTo(loop[loop.Count - 1]) > Geo.Tolerance)
                {
                    Point3d end = loop[loop.Count - 1];
                    int next = pending.FindIndex(c => c[0].DistanceTo(end) <= Geo.Tolerance || c[c.Count - 1].DistanceTo(end) <= Geo.Tolerance);
                    if (next < 0) throw new Runtime.Exception("eInvalidInput: the curves do not make a closed loop.");
                    List<Point3d> piece = pending[next];
                    pending.RemoveAt(next);
                    if (piece[0].DistanceTo(end) > Geo.Tolerance) piece.Reverse();
                    loop.AddRange(piece.Skip(1));
                }
                loop[loop.Count - 1] = loop[0];
                if (loop.Count >= 4) regions.Add(new Region(Geo.Polygon(loop)));
            }
            return regions;
        }

        /// <summary>As in AutoCAD, the other region is left empty.</summary>
        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            switch (operation)
            {
                case BooleanOperationType.BoolUnite: Shape = Shape.Union(otherRegion.Shape); break;
                case BooleanOperationType.BoolIntersect: Shape = Shape.Intersection(otherRegion.Shape); break;
                default: Shape = Shape.Difference(otherRegion.Shape); break;
            }
            otherRegion.Shape = Geo.Empty;
        }

        public double Area => Shape.Area;

        /// <summary>The region's edges, a line each.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            // Curved edges come out as many short lines, one for each half-degree chord, whereas
            // AutoCAD gives arcs for them.
            foreach (Polygon polygon in Enumerable.Range(0, Shape.NumGeometries).Select(Shape.GetGeometryN).OfType<Polygon>())
                foreach (LineString ring in new[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings))
                    for (int i = 0; i < ring.NumPoints - 1; i++)
                        entitySet.Add(new Line(Geo.P(ring.GetCoordinateN(i)), Geo.P(ring.GetCoordinateN(i + 1))));
        }

        internal override Extents3d? Extents =>
            Shape.IsEmpty ? (Extents3d?)null : Extents3d.Of(Shape.Envelope.Coordinates.Select(Geo.P));

        /// <summary>
        /// Only the X and Y rows of the matrix are used, so any Z movement or any tilt out of the
        /// XY plane is dropped; AutoCAD transforms regions in 3D.
        /// </summary>
        internal override void Transform(Matrix3d m) =>
            Shape = new AffineTransformation(m[0, 0], m[0, 1], m[0, 3], m[1, 0], m[1, 1], m[1, 3]).Transform(Shape);

        public override object Clone()
        {
            var copy = (Region)base.Clone();
            copy.Shape = Shape.Copy();
            return copy;
        }
    }
}

namespace Autodesk.AutoCAD.BoundaryRepresentation
{
    using Autodesk.AutoCAD.DatabaseServices;

    public enum PointContainment { Inside, OnBoundary, Outside }

    public class Brep : IDisposable
    {
        private readonly Region _region;

        public Brep(Entity entity)
        {
            _region = entity as Region ?? throw new NotSupportedException("Only regions are in the stand-in's Brep.");
        }

        /// <summary>As AutoCAD reports for regions: a point inside the region or on its edge is OnBoundary, else Outside.</summary>
        public void GetPointContainment(Point3d point, out PointContainment containment) =>
            containment = _region.Shape.Distance(Geo.Point(point)) <= Geo.Tolerance ? PointContainment.OnBoundary : PointContainment.Outside;

        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    using Autodesk.AutoCAD.DatabaseServices;

    /// <summary>A curve of the geometry library, kept as a fine polyline.</summary>
    public class Curve3d
    {
        internal readonly LineString Line;

        internal Curve3d(Curve curve) { Line = Geo.Line(curve); }

        /// <summary>The closest pair of points: the first on this curve, the second on the other.</summary>
        public PointOnCurve3d[] GetClosestPointTo(Curve3d curve)
        {
            Coordinate[] pair = DistanceOp.NearestPoints(Line, curve.Line);
            return new[] { new PointOnCurve3d(this, Geo.P(pair[0])), new PointOnCurve3d(curve, Geo.P(pair[1])) };
        }

        public bool IsOn(Point3d point, Tolerance tolerance) => Line.Distance(Geo.Point(point)) <= tolerance.EqualPoint;

        internal Point3d ClosestPointTo(Point3d point) => Geo.P(DistanceOp.NearestPoints(Line, Geo.Point(point))[0]);
    }

    public class PointOnCurve3d
    {
        internal PointOnCurve3d(Curve3d curve, Point3d point) { Curve = curve; Point = point; }
        public Curve3d Curve { get; }
        public Point3d Point { get; }
    }

    public class CurveCurveIntersector3d
    {
        public CurveCurveIntersector3d(Curve3d curve1, Curve3d curve2, Vector3d planeNormal)
        {
            // The plane normal is ignored and the curves are met in XY only, whereas AutoCAD
            // projects them along the given normal.
            NumberOfIntersectionPoints = Geo.Meeting(curve1.Line, curve2.Line).Count();
        }

        public int NumberOfIntersectionPoints { get; }
    }
}
