// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): entities with real geometry, extents and transforms.
// No display. Regions, offsets, intersections and closest points are handed to NetTopologySuite, arcs taken as fine polylines.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum SegmentType { Line, Arc, Coincident, Point, Empty }
    public enum Intersect { OnBothOperands, ExtendThis, ExtendArgument, ExtendBoth }
    public enum HatchPatternType { UserDefined, PreDefined, CustomDefined }
    public enum HatchLoopTypes { Default = 0, External = 1, Polyline = 2, Outermost = 16 }
    public enum ClipBoundaryType { Invalid, Rect, Poly }
    public enum BooleanOperationType { BoolUnite, BoolIntersect, BoolSubtract }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public string Linetype { get; set; } = "ByLayer";
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public Transparency Transparency { get; set; }

        public ObjectId LayerId => ((LayerTable)Database.LayerTableId.GetObject(OpenMode.ForRead))[Layer];

        /// <summary>As in AutoCAD: the current layer ("0"), and colour and linetype by layer.</summary>
        public void SetDatabaseDefaults()
        {
            Layer = "0";
            Linetype = "ByLayer";
            Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        }

        internal abstract Extents3d? Extents { get; }

        public Extents3d GeometricExtents => Extents ?? throw new Runtime.Exception("eInvalidExtents");
        public Extents3d? Bounds => Extents;

        /// <summary>Moves the entity's own geometry; raises ObjectModified when it is in a database.</summary>
        public void TransformBy(Matrix3d transform)
        {
            Transform(transform);
            Database?.OnModified(this);
        }

        internal abstract void Transform(Matrix3d transform);

        public Entity GetTransformedCopy(Matrix3d transform)
        {
            var copy = (Entity)Clone();
            copy.Transform(transform);
            return copy;
        }

        public virtual void Explode(DBObjectCollection entitySet) => throw new Runtime.Exception("eNotApplicable");

        public void RecordGraphicsModified(bool setModified) { }

        /// <summary>The points where the two curves meet (only on both of them: the modes that extend are not in the stand-in).</summary>
        public void IntersectWith(Entity entity, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            if (intersectType != Intersect.OnBothOperands) throw new NotSupportedException("Only Intersect.OnBothOperands is in the stand-in.");
            // Both entities are cast to Curve, so an entity of any other type throws
            // InvalidCastException here. AutoCAD also intersects entities that are not curves.
            foreach (Point3d p in Geo.Intersections((Curve)this, (Curve)entity)) points.Add(p);
        }

        internal static double Scale(Matrix3d m) => (m * Vector3d.XAxis).Length;
        internal static double Turn(Matrix3d m) { Vector3d x = m * Vector3d.XAxis; return Math.Atan2(x.Y, x.X); }
    }

    public abstract class Curve : Entity
    {
        public virtual Point3d StartPoint
        {
            get => GetPointAtParameter(StartParam);
            set => throw new Runtime.Exception("eNotApplicable");
        }

        public virtual Point3d EndPoint
        {
            get => GetPointAtParameter(EndParam);
            set => throw new Runtime.Exception("eNotApplicable");
        }

        public virtual double StartParam => 0;
        public abstract double EndParam { get; }
        public virtual bool Closed => false;
        public virtual double Area => 0;
        /// <summary>
        /// Fixed at the Z axis, since every curve lies in the XY plane in this stub. AutoCAD
        /// returns the curve's own normal.
        /// </summary>
        public Vector3d Normal => Vector3d.ZAxis;

        public abstract Point3d GetPointAtParameter(double value);
        public abstract double GetParameterAtPoint(Point3d point);
        public abstract double GetDistanceAtParameter(double value);
        public abstract double GetParameterAtDistance(double dist);
        public abstract Vector3d GetFirstDerivative(double value);
        public Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));

        /// <summary>The curve as a fine polyline, from its start to its end.</summary>
        internal abstract IEnumerable<Point3d> Points();

        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            if (extend) throw new NotSupportedException("Only the closest point on the curve itself is in the stand-in.");
            return GetGeCurve().ClosestPointTo(givenPoint);
        }

        public DBObjectCollection GetOffsetCurves(double offsetDist) => new DBObjectCollection { Offset(offsetDist) };

        /// <summary>
        /// The normal is ignored and the offset is taken in the XY plane. AutoCAD offsets in the
        /// plane with the given normal.
        /// </summary>
        public DBObjectCollection GetOffsetCurvesGivenPlaneNormal(Vector3d normal, double offsetDist) => GetOffsetCurves(offsetDist);

        /// <summary>The curve offset by the distance, to its right when positive.</summary>
        internal virtual Curve Offset(double distance) => throw new Runtime.Exception("eNotApplicable");

        public virtual void ReverseCurve() => throw new Runtime.Exception("eNotApplicable");

        public virtual void Extend(double newParameter) => throw new Runtime.Exception("eNotApplicable");

        public Curve3d GetGeCurve() => new Curve3d(this);

        public Plane GetPlane() => new Plane(StartPoint, Normal);
    }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { _start = pointer1; _end = pointer2; }

        private Point3d _start, _end;
        public override Point3d StartPoint { get => _start; set => _start = value; }
        public override Point3d EndPoint { get => _end; set => _end = value; }
        public Vector3d Delta => _end - _start;
        public override double EndParam => Delta.Length;
        public override Point3d GetPointAtParameter(double value) => _start + Delta.GetNormal() * value;
        public override double GetParameterAtPoint(Point3d point) => (point - _start).DotProduct(Delta.GetNormal());
        public override double GetDistanceAtParameter(double value) => value;
        public override double GetParameterAtDistance(double dist) => dist;
        public override Vector3d GetFirstDerivative(double value) => Delta.GetNormal();
        internal override IEnumerable<Point3d> Points() => new[] { _start, _end };
        internal override Extents3d? Extents => Extents3d.Of(new[] { _start, _end });
        internal override void Transform(Matrix3d m) { _start = m * _start; _end = m * _end; }

        internal override Curve Offset(double distance)
        {
            Vector3d right = Delta.GetNormal().CrossProduct(Vector3d.ZAxis) * distance;
            return new Line(_start + right, _end + right);
        }

        public override void ReverseCurve() { Point3d start = _start; _start = _end; _end = start; }

        public override void Extend(double newParameter)
        {
            Point3d to = GetPointAtParameter(newParameter);
            if (newParameter < 0) _start = to;
            else if (newParameter > EndParam) _end = to;
        }
    }

    public class Circle : Curve
    {
        public Circle() { }
        /// <summary>
        /// The normal argument is dropped. In AutoCAD it sets the plane that the circle lies in.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Radius = radius; }

        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public override bool Closed => true;
        public override double Area => Math.PI * Radius * Radius;
        public override double EndParam => 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) => Center + new Vector3d(Math.Cos(value), Math.Sin(value), 0) * Radius;
        public override double GetParameterAtPoint(Point3d point) => Arc.AngleFrom(0, Center, point);
        public override double GetDistanceAtParameter(double value) => value * Radius;
        public override double GetParameterAtDistance(double dist) => dist / Radius;
        public override Vector3d GetFirstDerivative(double value) => new Vector3d(-Math.Sin(value), Math.Cos(value), 0) * Radius;
        internal override IEnumerable<Point3d> Points() => Geo.Fine(Center, Radius, 0, 2 * Math.PI);
        internal override Extents3d? Extents => Extents3d.Of(new[] { Center - new Vector3d(Radius, Radius, 0), Center + new Vector3d(Radius, Radius, 0) });
        internal override void Transform(Matrix3d m) { Center = m * Center; Radius *= Scale(m); }
        internal override Curve Offset(double distance) => new Circle(Center, Vector3d.ZAxis, Arc.OffsetRadius(Radius, distance));
    }

    public class Arc : Curve
    {
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }

        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public override double StartParam => StartAngle;
        public override double EndParam => EndAngle > StartAngle ? EndAngle : EndAngle + 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) => Center + new Vector3d(Math.Cos(value), Math.Sin(value), 0) * Radius;
        public override double GetParameterAtPoint(Point3d point) => AngleFrom(StartParam, Center, point);
        public override double GetDistanceAtParameter(double value) => (value - StartParam) * Radius;
        public override double GetParameterAtDistance(double dist) => StartParam + dist / Radius;
        public override Vector3d GetFirstDerivative(double value) => new Vector3d(-Math.Sin(value), Math.Cos(value), 0) * Radius;
        internal override IEnumerable<Point3d> Points() => _reversed ? Geo.Fine(Center, Radius, EndParam, StartParam - EndParam) : Geo.Fine(Center, Radius, StartParam, EndParam - StartParam);
        internal override Curve Offset(double distance) => new Arc(Center, OffsetRadius(Radius, distance), StartAngle, EndAngle);

        /// <summary>Reversed, as AutoCAD turns the normal over: the same arc run clockwise, from the end angle to the start angle.</summary>
        private bool _reversed;
        public override Point3d StartPoint => GetPointAtParameter(_reversed ? EndParam : StartParam);
        public override Point3d EndPoint => GetPointAtParameter(_reversed ? StartParam : EndParam);
        public override void ReverseCurve() => _reversed = !_reversed;

        public override void Extend(double newParameter)
        {
            if (newParameter < StartParam) StartAngle = newParameter;
            else if (newParameter > EndParam) EndAngle = newParameter;
        }

        /// <summary>The angle of the point about the centre, in [from, from + 2pi).</summary>
        internal static double AngleFrom(double from, Point3d center, Point3d point)
        {
            double angle = Math.Atan2(point.Y - center.Y, point.X - center.X);
            while (angle < from) angle += 2 * Math.PI;
            while (angle >= from + 2 * Math.PI) angle -= 2 * Math.PI;
            return angle;
        }

        /// <summary>Counter-clockwise, the right side is outwards.</summary>
        internal static double OffsetRadius(double radius, double distance) =>
            radius + distance > 0 ? radius + distance : throw new Runtime.Exception("eInvalidInput: the offset leaves no curve.");

        internal override Extents3d? Extents => Extents3d.Of(ArcPoints(Center, Radius, StartParam, EndParam - StartParam));

        internal override void Transform(Matrix3d m)
        {
            Center = m * Center; Radius *= Scale(m); StartAngle += Turn(m); EndAngle += Turn(m);
        }

        /// <summary>The ends of an arc (counter-clockwise sweep when positive) and the quadrant points it passes.</summary>
        internal static IEnumerable<Point3d> ArcPoints(Point3d center, double radius, double start, double sweep)
        {
            double from = Math.Min(start, start + sweep), to = Math.Max(start, start + sweep);
            yield return center + new Vector3d(Math.Cos(from), Math.Sin(from), 0) * radius;
            yield return center + new Vector3d(Math.Cos(to), Math.Sin(to), 0) * radius;
            for (double q = Math.Ceiling(from / (Math.PI / 2)) * (Math.PI / 2); q < to; q += Math.PI / 2)
                yield return center + new Vector3d(Math.Cos(q), Math.Sin(q), 0) * radius;
        }
    }

    public class Ellipse : Curve
    {
        public Ellipse() { }
        /// <summary>
        /// The unitNormal argument is dropped. AutoCAD uses it as the normal of the ellipse's
        /// plane.
        /// </summary>
        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            Center = center; MajorAxis = majorAxis; RadiusRatio = radiusRatio; StartAngle = startAngle; EndAngle = endAngle;
        }

        public Point3d Center { get; private set; }
        public Vector3d MajorAxis { get; private set; }
        public double RadiusRatio { get; private set; }
        public double StartAngle { get; private set; }
        public double EndAngle { get; private set; }
        public Vector3d MinorAxis => Vector3d.ZAxis.CrossProduct(MajorAxis) * RadiusRatio;
        public double MajorRadius => MajorAxis.Length;
        public double MinorRadius => MajorAxis.Length * RadiusRatio;
        public override bool Closed => Math.Abs(EndParam - StartParam - 2 * Math.PI) < 1e-9;
        public override double Area => Math.PI * MajorRadius * MinorRadius;
        /// <summary>
        /// Here the parameters equal the angles. In AutoCAD an ellipse's StartParam and EndParam
        /// are parametric and differ from StartAngle and EndAngle unless the radius ratio is 1.
        /// </summary>
        public override double StartParam => StartAngle;
        public override double EndParam => EndAngle > StartAngle ? EndAngle : EndAngle + 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) => Center + MajorAxis * Math.Cos(value) + MinorAxis * Math.Sin(value);
        /// <summary>
        /// This query and the two length queries below throw NotSupportedException here. AutoCAD
        /// answers all three for ellipses.
        /// </summary>
        public override double GetParameterAtPoint(Point3d point) => throw new NotSupportedException("Ellipse parameters are not in the stand-in.");
        public override double GetDistanceAtParameter(double value) => throw new NotSupportedException("Ellipse lengths are not in the stand-in.");
        public override double GetParameterAtDistance(double dist) => throw new NotSupportedException("Ellipse lengths are not in the stand-in.");
        public override Vector3d GetFirstDerivative(double value) => MajorAxis * -Math.Sin(value) + MinorAxis * Math.Cos(value);

        internal override IEnumerable<Point3d> Points()
        {
            int n = Geo.Steps(EndParam - StartParam);
            return Enumerable.Range(0, n + 1).Select(i => GetPointAtParameter(StartParam + (EndParam - StartParam) * i / n));
        }

        internal override Extents3d? Extents
        {
            get
            {
                var points = new List<Point3d> { StartPoint, EndPoint };
                // Where the x or y of a point on the ellipse is extreme: tan(t) = minor / major, per coordinate.
                foreach (double t0 in new[] { Math.Atan2(MinorAxis.X, MajorAxis.X), Math.Atan2(MinorAxis.Y, MajorAxis.Y) })
                    for (double t = t0 - 4 * Math.PI; t < EndParam; t += Math.PI)
                        if (t >= StartParam) points.Add(GetPointAtParameter(t));
                return Extents3d.Of(points);
            }
        }

        internal override void Transform(Matrix3d m)
        {
            Center = m * Center; MajorAxis = m * MajorAxis;
        }
    }

    public class Polyline : Curve
    {
        private class Vertex
        {
            public Point2d Point;
            public double Bulge;
        }

        private List<Vertex> _vertices = new List<Vertex>();

        public Polyline() { }
        public Polyline(int vertices) { }

        public new bool Closed { get; set; }
        public double Elevation { get; set; }
        public int NumberOfVertices => _vertices.Count;
        private int Segments => _vertices.Count < 2 ? 0 : Closed ? _vertices.Count : _vertices.Count - 1;

        /// <summary>
        /// The start and end widths are dropped, and only the point and bulge are kept. AutoCAD
        /// stores both widths for each vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) =>
            _vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge });

        public Point2d GetPoint2dAt(int index) => _vertices[index].Point;
        public Point3d GetPoint3dAt(int index) => new Point3d(_vertices[index].Point.X, _vertices[index].Point.Y, Elevation);
        public void SetBulgeAt(int index, double bulge) => _vertices[index].Bulge = bulge;

        public SegmentType GetSegmentType(int index)
        {
            if (index < 0 || index >= Segments) return SegmentType.Point;
            if (GetPoint2dAt(index).DistanceTo(GetPoint2dAt((index + 1) % _vertices.Count)) == 0) return SegmentType.Coincident;
            return _vertices[index].Bulge == 0 ? SegmentType.Line : SegmentType.Arc;
        }

        public LineSegment3d GetLineSegmentAt(int index) => new LineSegment3d(GetPoint3dAt(index), GetPoint3dAt((index + 1) % _vertices.Count));

        public CircularArc2d GetArcSegment2dAt(int index)
        {
            ArcOf(index, out Point3d center, out double radius, out _, out double sweep);
            return new CircularArc2d(new Point2d(center.X, center.Y), radius, GetPoint2dAt(index), GetPoint2dAt((index + 1) % _vertices.Count), sweep < 0);
        }

        /// <summary>The arc of a bulged segment: its centre, radius, start angle and signed sweep (4 atan bulge).</summary>
        private void ArcOf(int index, out Point3d center, out double radius, out double startAngle, out double sweep)
        {
            Point3d a = GetPoint3dAt(index), b = GetPoint3dAt((index + 1) % _vertices.Count);
            double bulge = _vertices[index].Bulge;
            double chord = a.DistanceTo(b);
            sweep = 4 * Math.Atan(bulge);
            radius = chord * (1 + bulge * bulge) / (4 * Math.Abs(bulge));
            Vector3d left = Vector3d.ZAxis.CrossProduct(b - a).GetNormal();
            center = a + (b - a) * 0.5 + left * (chord * (1 - bulge * bulge) / (4 * bulge));
            startAngle = Math.Atan2(a.Y - center.Y, a.X - center.X);
        }

        private double SegmentLength(int index)
        {
            if (GetSegmentType(index) != SegmentType.Arc) return GetLineSegmentAt(index).StartPoint.DistanceTo(GetLineSegmentAt(index).EndPoint);
            ArcOf(index, out _, out double radius, out _, out double sweep);
            return radius * Math.Abs(sweep);
        }

        private Point3d PointOnSegment(int index, double fraction)
        {
            if (index >= Segments) return GetPoint3dAt(Closed ? 0 : _vertices.Count - 1);
            if (GetSegmentType(index) != SegmentType.Arc)
            {
                LineSegment3d line = GetLineSegmentAt(index);
                return line.StartPoint + (line.EndPoint - line.StartPoint) * fraction;
            }
            ArcOf(index, out Point3d center, out double radius, out double start, out double sweep);
            double angle = start + sweep * fraction;
            return center + new Vector3d(Math.Cos(angle), Math.Sin(angle), 0) * radius;
        }

        public override double EndParam => Segments;

        public override Point3d GetPointAtParameter(double value)
        {
            int index = Math.Min((int)Math.Floor(value), Segments);
            return PointOnSegment(index, value - index);
        }

        public override double GetDistanceAtParameter(double value)
        {
            int index = Math.Min((int)Math.Floor(value), Segments);
            double distance = Enumerable.Range(0, index).Sum(SegmentLength);
            return index < Segments ? distance + SegmentLength(index) * (value - index) : distance;
        }

        public override double GetParameterAtDistance(double dist)
        {
            for (int i = 0; i < Segments; i++)
            {
                if (dist <= SegmentLength(i)) return i + dist / SegmentLength(i);
                dist -= SegmentLength(i);
            }
            return Segments;
        }

        public override Vector3d GetFirstDerivative(double value)
        {
            int index = Math.Min((int)Math.Floor(value), Segments - 1);
            if (GetSegmentType(index) != SegmentType.Arc) return GetLineSegmentAt(index).EndPoint - GetLineSegmentAt(index).StartPoint;
            ArcOf(index, out _, out double radius, out double start, out double sweep);
            double angle = start + sweep * (value - index);
            return new Vector3d(-Math.Sin(angle), Math.Cos(angle), 0) * (radius * sweep);
        }

        /// <summary>The parameter of the nearest point on the polyline, which must lie within a small tolerance of the point.</summary>
        public override double GetParameterAtPoint(Point3d point)
        {
            double best = double.MaxValue, bestParam = 0;
            for (int i = 0; i < Segments; i++)
            {
                double fraction;
                if (GetSegmentType(i) == SegmentType.Arc)
                {
                    ArcOf(i, out Point3d center, out _, out double start, out double sweep);
                    double turn = sweep > 0 ? Arc.AngleFrom(start, center, point) - start : Arc.AngleFrom(start - 2 * Math.PI, center, point) - start;
                    fraction = turn / sweep;
                    if (fraction > 1) fraction = PointOnSegment(i, 0).DistanceTo(point) < PointOnSegment(i, 1).DistanceTo(point) ? 0 : 1;
                }
                else
                {
                    LineSegment3d line = GetLineSegmentAt(i);
                    Vector3d along = line.EndPoint - line.StartPoint;
                    fraction = along.Length == 0 ? 0 : Math.Max(0, Math.Min(1, (point - line.StartPoint).DotProduct(along) / along.DotProduct(along)));
                }
                double distance = PointOnSegment(i, fraction).DistanceTo(point);
                if (distance < best) { best = distance; bestParam = i + fraction; }
            }
            if (best > 1e-6 && _vertices.Count > 1) throw new Runtime.Exception("eInvalidInput: the point is not on the polyline.");
            return bestParam;
        }

        internal override IEnumerable<Point3d> Points()
        {
            var points = new List<Point3d>();
            for (int i = 0; i < Segments; i++)
            {
                if (GetSegmentType(i) != SegmentType.Arc) { points.Add(GetPoint3dAt(i)); continue; }
                ArcOf(i, out Point3d center, out double radius, out double start, out double sweep);
                points.AddRange(Geo.Fine(center, radius, start, sweep).Take(Geo.Steps(sweep)));
            }
            points.Add(PointOnSegment(Segments, 0));
            return points;
        }

        /// <summary>Closed: the outline grown, or shrunk, by the distance; open: the line moved by it (to the right of its direction when positive); corners mitred, arcs as fine polylines.</summary>
        internal override Curve Offset(double distance) => Geo.ToPolyline(Closed ? Geo.Offset(this, distance) : Geo.OffsetLine(this, distance));

        public override void ReverseCurve()
        {
            var reversed = new List<Vertex>();
            int n = _vertices.Count, segments = Segments;
            for (int i = n - 1; i >= 0; i--)
            {
                // The segment that now leaves vertex i is the one that arrived at it.
                int arriving = (i - 1 + n) % n;
                reversed.Add(new Vertex { Point = _vertices[i].Point, Bulge = arriving < segments ? -_vertices[arriving].Bulge : 0 });
            }
            _vertices = reversed;
        }

        /// <summary>The enclosed area, arcs included, as if closed.</summary>
        public override double Area
        {
            get
            {
                double twice = 0;
                for (int i = 0; i < _vertices.Count; i++)
                {
                    Point2d a = GetPoint2dAt(i), b = GetPoint2dAt((i + 1) % _vertices.Count);
                    twice += a.X * b.Y - b.X * a.Y;
                }
                double area = twice / 2;
                for (int i = 0; i < Segments; i++)
                {
                    if (GetSegmentType(i) != SegmentType.Arc) continue;
                    ArcOf(i, out _, out double radius, out _, out double sweep);
                    area += Math.Sign(sweep) * radius * radius / 2 * (Math.Abs(sweep) - Math.Sin(Math.Abs(sweep)));
                }
                return Math.Abs(area);
            }
        }

        internal override Extents3d? Extents
        {
            get
            {
                var points = Enumerable.Range(0, _vertices.Count).Select(GetPoint3dAt).ToList();
                for (int i = 0; i < Segments; i++)
                {
                    if (GetSegmentType(i) != SegmentType.Arc) continue;
                    ArcOf(i, out Point3d center, out double radius, out double start, out double sweep);
                    points.AddRange(Arc.ArcPoints(center, radius, start, sweep));
                }
                return Extents3d.Of(points);
            }
        }

        internal override void Transform(Matrix3d m)
        {
            bool mirrored = (m * Vector3d.XAxis).CrossProduct(m * Vector3d.YAxis).Z < 0;
            foreach (Vertex v in _vertices)
            {
                Point3d p = m * new Point3d(v.Point.X, v.Point.Y, Elevation);
                v.Point = new Point2d(p.X, p.Y);
                if (mirrored) v.Bulge = -v.Bulge;
            }
        }

        /// <summary>Lines and arcs, one a segment.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            for (int i = 0; i < Segments; i++)
            {
                if (GetSegmentType(i) == SegmentType.Arc)
                {
                    ArcOf(i, out Point3d center, out double radius, out double start, out double sweep);
                    double from = sweep > 0 ? start : start + sweep;
                    entitySet.Add(new Arc(center, radius, from, from + Math.Abs(sweep)) { Layer = Layer });
                }
                else
                {
                    LineSegment3d line = GetLineSegmentAt(i);
                    entitySet.Add(new Line(line.StartPoint, line.EndPoint) { Layer = Layer });
                }
            }
        }

        public override object Clone()
        {
            var copy = (Polyline)base.Clone();
            copy._vertices = _vertices.Select(v => new Vertex { Point = v.Point, Bulge = v.Bulge }).ToList();
            return copy;
        }
    }

    public class MText : Entity
    {
        public string Contents { get; set; } = "";
        public Point3d Location { get; set; }
        public double TextHeight { get; set; } = 0.2;

        /// <summary>Attached at its top left: one line, each character as wide as the text is high.</summary>
        internal override Extents3d? Extents =>
            Extents3d.Of(new[] { Location - new Vector3d(0, TextHeight, 0), Location + new Vector3d(Contents.Length * TextHeight, 0, 0) });

        internal override void Transform(Matrix3d m) { Location = m * Location; TextHeight *= Scale(m); }
    }

    public class Hatch : Entity
    {
        private List<Entity> _loops = new List<Entity>();

        public string PatternName { get; private set; } = "";
        public bool Associative { get; set; }

        /// <summary>
        /// Only the name is kept and the pattern type is ignored. No pattern lines are built, and
        /// EvaluateHatch is empty, so the hatch's extents are those of its loops. In AutoCAD,
        /// evaluating the hatch computes its pattern lines.
        /// </summary>
        public void SetHatchPattern(HatchPatternType patternType, string patternName)
        {
            PatternName = patternName;
        }

        /// <summary>Takes the loop's geometry from the boundary entities, which may be erased afterwards.</summary>
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds)
        {
            foreach (ObjectId id in dbObjIds)
                _loops.Add((Entity)((Entity)id.GetObject(OpenMode.ForRead)).Clone());
        }

        public void EvaluateHatch(bool underEstimateNumLines) { }

        internal override Extents3d? Extents => Extents3d.Union(_loops.Select(l => l.Bounds));

        internal override void Transform(Matrix3d m) => _loops.ForEach(l => l.Transform(m));

        public override object Clone()
        {
            var copy = (Hatch)base.Clone();
            copy._loops = _loops.Select(l => (Entity)l.Clone()).ToList();
            return copy;
        }
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
        /// <summary>
        /// An attribute has no geometry here: it has no extents, and a transform moves nothing. In
        /// AutoCAD an attribute reference is text with a position, and it moves when transformed.
        /// </summary>
        internal override Extents3d? Extents => null;
        internal override void Transform(Matrix3d m) { }
    }

    public class BlockReference : Entity
    {
        private Point3d _position;
        private double _rotation;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _position = position;
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }

        public ObjectId BlockTableRecord { get; }
        /// <summary>
        /// Always the same record as BlockTableRecord. In AutoCAD, for a dynamic block reference
        /// this is the dynamic block's definition, which can differ from the anonymous record the
        /// reference shows.
        /// </summary>
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public AttributeCollection AttributeCollection { get; }
        public string Name => ((BlockTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead)).Name;

        public Point3d Position
        {
            get => _position;
            set { if (value == _position) return; _position = value; Database?.OnModified(this); }
        }

        public double Rotation
        {
            get => _rotation;
            set { if (value == _rotation) return; _rotation = value; Database?.OnModified(this); }
        }

        /// <summary>Places the record's origin at the position, scaled and turned about it.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                Point3d origin = ((BlockTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead)).Origin;
                // Only ScaleFactors.X is used, so every axis is scaled alike, and Transform below
                // also keeps the scale uniform. AutoCAD scales each axis by its own factor.
                return Matrix3d.Displacement(_position - Point3d.Origin) *
                       Matrix3d.Rotation(_rotation, Vector3d.ZAxis, Point3d.Origin) *
                       Matrix3d.Scaling(ScaleFactors.X, Point3d.Origin) *
                       Matrix3d.Displacement(Point3d.Origin - origin);
            }
        }

        /// <summary>Transformed copies of the record's live entities.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (Entity entity in ((BlockTableRecord)BlockTableRecord.GetObject(OpenMode.ForRead)).LiveEntities)
                entitySet.Add(entity.GetTransformedCopy(BlockTransform));
        }

        internal override Extents3d? Extents
        {
            get
            {
                var parts = new DBObjectCollection();
                Explode(parts);
                return Extents3d.Union(parts.Cast<Entity>().Select(e => e.Bounds));
            }
        }

        internal override void Transform(Matrix3d m)
        {
            _position = m * _position;
            _rotation += Turn(m);
            ScaleFactors = new Scale3d(ScaleFactors.X * Scale(m));
        }
    }

    /// <summary>
    /// A raster image: its orientation (lower-left corner, width and height vectors) and its size in pixels.
    /// There is no image file here, so the size in pixels is set on the image itself (ImageSize).
    /// Pixels run from the upper-left corner, x to the right and y downwards, as in AutoCAD.
    /// </summary>
    public class RasterImage : Entity
    {
        private Point2dCollection _clip;

        public CoordinateSystem3d Orientation { get; set; } = new CoordinateSystem3d(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public Vector2d ImageSize { get; set; } = new Vector2d(1, 1);
        public bool ShowImage { get; set; } = true;
        public Point3d Position => Orientation.Origin;
        public bool IsClipped => _clip != null;

        public Matrix3d PixelToModelTransform =>
            Matrix3d.AlignCoordinateSystem(
                Orientation.Origin + Orientation.Yaxis,
                Orientation.Xaxis / ImageSize.X,
                Orientation.Yaxis / -ImageSize.Y,
                Orientation.Xaxis.CrossProduct(Orientation.Yaxis).GetNormal());

        /// <summary>
        /// The boundary type is ignored, and the points are stored as a polygon. AutoCAD reads a
        /// Rect boundary as two opposite corners.
        /// </summary>
        public void SetClipBoundary(ClipBoundaryType type, Point2dCollection points)
        {
            _clip = new Point2dCollection();
            foreach (Point2d p in points) _clip.Add(p);
        }

        public void SetClipBoundaryToWholeImage() => _clip = null;

        /// <summary>The clip polygon in pixels; the whole image while it is not clipped.</summary>
        public Point2dCollection GetClipBoundary()
        {
            if (_clip != null) return Copy(_clip);
            var whole = new Point2dCollection();
            foreach (var p in new[] { new Point2d(0, 0), new Point2d(ImageSize.X, 0), new Point2d(ImageSize.X, ImageSize.Y), new Point2d(0, ImageSize.Y), new Point2d(0, 0) })
                whole.Add(p);
            return whole;
        }

        private static Point2dCollection Copy(Point2dCollection points)
        {
            var copy = new Point2dCollection();
            foreach (Point2d p in points) copy.Add(p);
            return copy;
        }

        /// <summary>The whole image, or while it is clipped the extents of the clip polygon in the model.</summary>
        internal override Extents3d? Extents
        {
            get
            {
                Matrix3d toModel = PixelToModelTransform;
                return Extents3d.Of(GetClipBoundary().Select(p => toModel * new Point3d(p.X, p.Y, 0)));
            }
        }

        internal override void Transform(Matrix3d m) =>
            Orientation = new CoordinateSystem3d(m * Orientation.Origin, m * Orientation.Xaxis, m * Orientation.Yaxis);

        public override object Clone()
        {
            var copy = (RasterImage)base.Clone();
            if (_clip != null) copy._clip = Copy(_clip);
            return copy;
        }
    }
}
