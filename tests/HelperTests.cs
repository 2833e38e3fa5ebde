/*
 * Exercises the plug-in's static and extension helpers on small hand-built geometry whose answers
 * can be worked out on paper. The groups are drawing queries, point and shape containment, region
 * building, curve operations, sizes and midpoints of references, and unit conversion. Each fact
 * builds its own entities, mostly unattached to any drawing. Expected areas and points are chosen
 * so the arithmetic is exact. Near allows 1e-6 unless a looser tolerance is passed where arcs are
 * approximated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BlocksPattern.Example;
using BlocksPattern.ExtensionMethods;
using Xunit;
using Core = BlocksPatternCore.Units;
using Plugin = BlocksPattern.Units;

namespace BlocksPattern.Tests
{
    /// <summary>The plug-in's public helpers, per purpose, on the stand-in.</summary>
    public class HelperTests
    {
        /// <summary>
        /// Vertices go in as (x0,y0), (x1,y0), (x1,y1), (x0,y1), which is counter-clockwise when x1
        /// &gt; x0 and y1 &gt; y0. Each is appended at NumberOfVertices so the order is kept, and
        /// all bulges and widths are zero.
        /// </summary>
        private static Polyline Rectangle(double x0, double y0, double x1, double y1)
        {
            var rectangle = new Polyline { Closed = true };
            foreach (var (x, y) in new[] { (x0, y0), (x1, y0), (x1, y1), (x0, y1) })
                rectangle.AddVertexAt(rectangle.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
            return rectangle;
        }

        /// <summary>
        /// Builds a line in the XY plane at z = 0.
        /// </summary>
        private static Line Line(double x0, double y0, double x1, double y1) => new Line(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0));

        /// <summary>
        /// Absolute tolerance; the failure message shows both values.
        /// </summary>
        private static void Near(double expected, double actual, double tolerance = 1e-6) =>
            Assert.True(Math.Abs(expected - actual) <= tolerance, $"expected {expected}, got {actual}");

        /// <summary>
        /// Points compare by distance, strictly below 1e-6.
        /// </summary>
        private static void Near(Point3d expected, Point3d actual) =>
            Assert.True(expected.DistanceTo(actual) < 1e-6, $"expected {expected}, got {actual}");

        [Fact]
        public void DrawingQueriesFindReferencesByNameAndAttributeTheirPolylinesEntitiesLayersAndLinetypes()
        {
            var doc = Host.NewDrawing();
            Database db = doc.Database;
            var references = new Dictionary<string, BlockReference>();
            Polyline frame = Rectangle(0, 0, 10, 20);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var modelSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                // Three block definitions, each referenced once at (100,0); only DOOR-1 holds the
                // frame polyline, the others a unit circle.
                foreach (string name in new[] { "DOOR-1", "DOOR-2", "WINDOW" })
                {
                    var record = new BlockTableRecord { Name = name };
                    blockTable.Add(record);
                    record.AppendEntity(name == "DOOR-1" ? frame : new Circle(Point3d.Origin, Vector3d.ZAxis, 1));
                    references[name] = new BlockReference(new Point3d(100, 0, 0), record.ObjectId);
                    modelSpace.AppendEntity(references[name]);
                }
                // Only DOOR-1 gets the attribute MARK = A1, so the attribute query can tell it
                // apart from DOOR-2.
                references["DOOR-1"].AttributeCollection.AppendAttribute(new AttributeReference { Tag = "MARK", TextString = "A1" });
                // A fourth model-space entity with an explicit linetype, which makes the entity
                // count 4 and gives the linetype check a non-default case.
                modelSpace.AppendEntity(new Line(Point3d.Origin, new Point3d(1, 1, 0)) { Linetype = "Hidden" });
                tr.Commit();
            }

            Assert.Equal(new[] { references["DOOR-1"] }, db.GetBlockReferences("DOOR-1"));
            // The pattern is lower case and has no ignore-case option, yet both doors are expected
            // to match, so the query does not compare names case-sensitively; WINDOW is excluded.
            Assert.Equal(new[] { references["DOOR-1"], references["DOOR-2"] }, db.GetBlockReferences(new Regex("^door-")));
            // Tag "mark" and value "a1" match MARK and A1, so attribute matching also ignores
            // case; the wrong value B2 gives an empty result.
            Assert.Equal(new[] { references["DOOR-1"] }, db.GetBlockReferences("DOOR-1", "mark", "a1"));
            Assert.Empty(db.GetBlockReferences("DOOR-1", "MARK", "B2"));
            // The frame is found inside DOOR-1's definition; WINDOW's definition holds only a
            // circle, so nothing is returned.
            Assert.Equal(new[] { frame }, AutocadHelper.GetPolylinesInBlock(references["DOOR-1"]));
            Assert.Empty(AutocadHelper.GetPolylinesInBlock(references["WINDOW"]));
            List<Entity> entities = db.GetEntities();
            Assert.Equal(4, entities.Count);
            // entities[3] is the line added last, so GetEntities follows model-space order.
            // Linetype names come back lower case, and the WINDOW reference, with none set,
            // reports continuous.
            Assert.Equal(new[] { "continuous", "hidden" }, new[] { references["WINDOW"], entities[3] }.Select(e => e.GetLineType()));

            // The first rename of layer 0 reports Done and the second reports Fail; the check
            // below confirms that BASE now exists.
            Assert.Equal("Done", AutocadHelper.ChangeLayerName(doc, "0", "BASE"));
            Assert.Equal("Fail", AutocadHelper.ChangeLayerName(doc, "0", "OTHER"));
            using (Transaction tr = db.TransactionManager.StartTransaction())
                Assert.True(((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead)).Has("BASE"));
        }

        [Fact]
        public void ShapeHelpersTellWhatLiesInsideAndBuildRegions()
        {
            // outer is a 1000 square, inner lies wholly inside it, and across overlaps outer's
            // top-right corner by a 100 × 100 square.
            Polyline outer = Rectangle(0, 0, 1000, 1000), inner = Rectangle(100, 100, 300, 300), across = Rectangle(900, 900, 1200, 1200);

            Assert.True(AutocadHelper.IsPointInsidePolyline(new Point3d(200, 500, 0), outer));
            Assert.False(AutocadHelper.IsPointInsidePolyline(new Point3d(1500, 500, 0), outer));
            // A ray from (0,5) along +X crosses the segment at x = 10; from (20,5) the segment
            // lies behind the ray, so there is no hit.
            Assert.True(AutocadHelper.RayIntersectsSegment(new Point3d(0, 5, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0)));
            Assert.False(AutocadHelper.RayIntersectsSegment(new Point3d(20, 5, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0)));
            Assert.True(AutocadHelper.IsRoomWithinAnnex(outer, inner));
            Assert.False(AutocadHelper.IsRoomWithinAnnex(outer, across));
            Assert.True(inner.IsInsideExtents(outer.GeometricExtents));
            Assert.False(across.IsInsideExtents(outer.GeometricExtents));
            Assert.True(inner.IsInside(outer));
            Assert.False(across.IsInside(outer));
            Assert.True(Line(200, 200, 800, 200).IsInsidePolyline(outer));
            Assert.False(Line(500, 500, 1500, 500).IsInsidePolyline(outer));
            Assert.True(inner.IsInsidePolyline(outer));
            Assert.False(across.IsInsidePolyline(outer));
            Assert.True(new Circle(new Point3d(500, 500, 0), Vector3d.ZAxis, 100).IsInsideRegion(outer.CreateRegion()));
            // A point on the boundary at x = 1000 counts as inside; one unit beyond it does not.
            Assert.True(new Point3d(1000, 500, 0).IsInsideRegion(outer.CreateRegion()));
            Assert.False(new Point3d(1001, 500, 0).IsInsideRegion(outer.CreateRegion()));

            // The sample outline has an arc segment, and its region's area must match the
            // polyline's within 1e-2 both before and after reversal. So region building handles
            // the bulge in either direction.
            var rounded = (Polyline)SampleDrawing.LayOut(Host.NewDrawing().Database)[1];
            Near(rounded.Area, rounded.CreateRegion().Area, 1e-2);
            rounded.ReverseCurve(); // its arc now runs clockwise
            Near(rounded.Area, rounded.CreateRegion().Area, 1e-2);
            // The overlap spans 900 to 1000 on both axes, giving 10,000, for polylines and regions
            // alike.
            Near(100 * 100, outer.Intersect(across).Area);
            Near(100 * 100, outer.CreateRegion().Intersect(across.CreateRegion()).Area);
            // Union = 1,000,000 + 90,000 − 10,000 overlap = 1,080,000.
            Near(1000 * 1000 + 300 * 300 - 100 * 100, outer.CreateRegion().UniteRegions(across.CreateRegion()).Area);
            // The perimeter of the 200-unit inner square, 4 × 200 = 800, is summed from the
            // region's boundary curves.
            Near(800, inner.CreateRegion().GetCurves().Sum(c => c.GetDistanceAtParameter(c.EndParam)));
            // The extents box grown by 10 on every side becomes 1000 + 2 × 10 = 1020 square.
            Near(1020 * 1020, outer.GeometricExtents.CreateRegion(10).Area);
            Near(100 * 10, Line(0, 0, 100, 0).CreateRegion(10).Area);
            // The band stays 10 wide, and the second argument lengthens it from 100 to 110.
            Near(110 * 10, Line(0, 0, 100, 0).CreateRegion(10, 5).Area);
            Near(100 * 10, Line(0, 0, 100, 0).CreateRegion(Line(0, 10, 100, 10)).Area);
            // The second line runs backwards here, yet the area is still 100 × 10, so the region
            // is not twisted into a bow-tie.
            Near(100 * 10, Line(0, 0, 100, 0).CreateRegion(Line(100, 10, 0, 10)).Area);
            var quarter = new Arc(Point3d.Origin, 10, 0, Math.PI / 2);
            // 11π = ½ · (π/2) · (12² − 10²), so a width of 2 puts the band outside the radius-10
            // arc, between radii 10 and 12.
            Near(11 * Math.PI, quarter.CreateRegion(2).Area, 1e-2);
            // 22π = ½ · π · (12² − 10²), so with the extra argument the sweep grows from π/2 to π.
            Near(22 * Math.PI, quarter.CreateRegion(2, 2.5 * Math.PI).Area, 1e-2);
            var corner = new Polyline();
            foreach (var (x, y) in new[] { (0, 0), (10, 0), (10, 10) }) corner.AddVertexAt(corner.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
            // The open corner is 20 long: width 1 gives 20 + 1 (the square filled at the outer
            // turn) = 21, and −1 gives 20 − 1 overlap = 19. Together with the arc above, positive
            // widths lie to the right of the direction of travel.
            Near(21, corner.CreateRegion(1).Area);
            Near(19, corner.CreateRegion(-1).Area);
        }

        [Fact]
        public void CurveHelpersDivideOffsetExtendAndIntersectCurves()
        {
            Polyline square = Rectangle(0, 0, 100, 100);
            // The four straight sides come back as four Line pieces.
            Assert.Equal(4, square.GetCurves().OfType<Line>().Count());
            // Offset 10 outward gives 120²; after reversal it is still 120², so the outward side
            // does not depend on the vertex order.
            Near(120 * 120, square.CreateOffset(10).Area);
            square.ReverseCurve();
            Near(120 * 120, square.CreateOffset(10).Area);
            // For a 10-unit square offset by 1 the helper returns null, so callers must check the
            // result.
            Assert.Null(Rectangle(0, 0, 10, 10).CreateOffset(1));

            Polyline fromPoints = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(5, 5, 0) }.CreatePolyline();
            // The points keep their order, so the third vertex is (5,5).
            Assert.Equal(new Point2d(5, 5), fromPoints.GetPoint2dAt(2));
            // The expected order runs counter-clockwise around the origin, starting from (−1,0).
            Assert.Equal(new[] { new Point3d(-1, 0, 0), new Point3d(0, -1, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0) },
                new List<Point3d> { new Point3d(0, 1, 0), new Point3d(1, 0, 0), new Point3d(-1, 0, 0), new Point3d(0, -1, 0) }.SortCounterClockWise());
            Extents3d extents = new Curve[] { Line(0, 0, 10, 5), new Circle(new Point3d(20, 0, 0), Vector3d.ZAxis, 2) }.GetExtents3d();
            // The minimum takes x 0 from the line's start and y −2 from the circle's bottom; the
            // maximum takes x 22 from the circle's right and y 5 from the line's end.
            Near(new Point3d(0, -2, 0), extents.MinPoint);
            Near(new Point3d(22, 5, 0), extents.MaxPoint);
            // Divide(4) returns the start and three inner points, not the end: 0, 25, 50, 75.
            Assert.Equal(new[] { 0.0, 25, 50, 75 }, Line(0, 0, 100, 0).Divide(4).Select(p => p.X));

            // A collinear piece of the longer line is a subset; the same span one unit above it is
            // not.
            Assert.True(Line(10, 0, 50, 0).IsSubset(Line(0, 0, 100, 0), 0.001));
            Assert.False(Line(10, 1, 50, 1).IsSubset(Line(0, 0, 100, 0), 0.001));
            Assert.True(Line(0, 0, 100, 100).IsIntersect(Line(0, 100, 100, 0)));
            Assert.False(Line(0, 0, 100, 0).IsIntersect(Line(0, 10, 100, 10)));
            Near(new Point3d(50, 50, 0), Line(0, 0, 100, 100).GetIntersectionPoints(Line(0, 100, 100, 0)).Single());
            // On a Line the parameter is the distance from the start, so 50 is the midpoint. The
            // normal of length 10 points to −Y, to the right of travel along +X.
            Line normal = Line(0, 0, 100, 0).GetNormalLineAtParameter(50, 10);
            Near(new Point3d(50, 0, 0), normal.StartPoint);
            Near(new Point3d(50, -10, 0), normal.EndPoint);
            // The short line's extension meets the vertical line's extension at (50,0); the
            // parallel pair gives null.
            Near(new Point3d(50, 0, 0), Line(0, 0, 10, 0).GetIntersectionOnExtension(Line(50, 10, 50, 20)).Value);
            Assert.Null(Line(0, 0, 10, 0).GetIntersectionOnExtension(Line(0, 5, 10, 5)));
            List<Point3d> closest = new List<Curve> { Line(0, 0, 10, 0), Line(0, 5, 10, 5), Line(50, 10, 50, 20) }.GetIntersectingCurves(1, new Point3d(50, 0, 0));
            // The expected points are the end of the first line and the start of the third; the
            // parallel second line contributes none.
            Assert.Equal(new[] { new Point3d(10, 0, 0), new Point3d(50, 10, 0) }, closest);
            // The nearest points are (3,0) and (3,5), 5 apart.
            Near(5, Line(0, 0, 10, 0).ComputeClosestDistanceTo(Line(3, 5, 8, 9)));
            // A rise of 0.001 over 10 is within tolerance 0.01 of the X axis and not of the Y
            // axis.
            Assert.True(Line(0, 0, 10, 0.001).IsAlongXAxis(0.01));
            Assert.False(Line(0, 0, 10, 0.001).IsAlongYAxis(0.01));
            Assert.True(Line(0, 0, 0, 10).IsAlongYAxis(0.01));
            Assert.True(Line(0, 0, 0, 10).IsAlongYAxis() && Line(0, 0, 10, 0).IsAlongXAxis());

            // CreateExtended(5) adds 5 at each end, and a negative value trims each end.
            var longer = (Line)Line(0, 0, 10, 0).CreateExtended(5);
            Near(new Point3d(-5, 0, 0), longer.StartPoint);
            Near(new Point3d(15, 0, 0), longer.EndPoint);
            var shorter = (Line)Line(0, 0, 0, 100).CreateExtended(-5);
            Near(new Point3d(0, 5, 0), shorter.StartPoint);
            Near(new Point3d(0, 95, 0), shorter.EndPoint);
            // On the radius-10 arc, an extension of 10π/18 is an angle of π/18, added at both
            // ends.
            var arc = (Arc)new Arc(Point3d.Origin, 10, 0, Math.PI / 2).CreateExtended(10 * Math.PI / 18);
            Near(-Math.PI / 18, arc.StartAngle);
            Near(Math.PI / 2 + Math.PI / 18, arc.EndAngle);
        }

        [Fact]
        public void MeasureHelpersGiveTheSizeAndMidPointOfReferencesImagesAndRecords()
        {
            var (_, slab, source, _, _) = MarbleTests.PartOnSlab();
            var record = (BlockTableRecord)source.BlockTableRecord.GetObject(OpenMode.ForRead);

            // The source reference measures 50 × 30 through each of the three GetWidth/GetLength
            // copies and through its block record.
            Assert.Equal((50.0, 30.0), (MyExtensions.GetWidth(source), MyExtensions.GetLength(source)));
            Assert.Equal((50.0, 30.0), (BlocksPattern.Extensions.BlockReferenceExtensions.GetWidth(source), BlocksPattern.Extensions.BlockReferenceExtensions.GetLength(source)));
            Assert.Equal((50.0, 30.0), (BlocksPatternCore.Extensions.BlockReferenceExtensions.GetWidth(source), BlocksPatternCore.Extensions.BlockReferenceExtensions.GetLength(source)));
            Assert.Equal((50.0, 30.0), (record.GetWidth(), record.GetHeight()));
            Assert.Equal((120.0, 80.0), (MyExtensions.GetWidth((Entity)slab), MyExtensions.GetLength((Entity)slab)));
            Near(new Point3d(45, 35, 0), MyExtensions.GetMidPoint(source));
            // A midpoint of (60,40) is half of the 120 × 80 size, so the slab spans from the
            // origin.
            Near(new Point3d(60, 40, 0), slab.GetMidPoint());

            // A quarter turn about the position (70,20) swaps width and length. The midpoint's
            // offset (−25,15) turns into (−15,−25), giving (55,−5).
            source.TransformBy(Matrix3d.Rotation(Math.PI / 2, Vector3d.ZAxis, source.Position));
            Near(30, MyExtensions.GetWidth(source));
            Near(50, BlocksPatternCore.Extensions.BlockReferenceExtensions.GetLength(source));
            Near(new Point3d(55, -5, 0), MyExtensions.GetMidPoint(source));
        }

        [Fact]
        public void UnitsConvertMillimetresToMetresAndBackAndRoundToFivePercent()
        {
            // Millimetres to metres: length ÷ 1000, area ÷ 1e6, volume ÷ 1e9; the reverse
            // conversions multiply by the same factors.
            Near(1.5, Plugin.UnitConverter.ConvertToOutputUnits(1500, Plugin.UnitType.Length));
            Near(2.5, Plugin.UnitConverter.ConvertToOutputUnits(2.5e6, Plugin.UnitType.Area));
            Near(3, Plugin.UnitConverter.ConvertToOutputUnits(3e9, Plugin.UnitType.Volume));
            Near(1500, Plugin.UnitConverter.ConvertToProgramUnits(1.5, Plugin.UnitType.Length));
            Near(2.5e6, Plugin.UnitConverter.ConvertToProgramUnits(2.5, Plugin.UnitType.Area));
            Near(3e9, Plugin.UnitConverter.ConvertToProgramUnits(3, Plugin.UnitType.Volume));
            Near(1.5, Core.UnitConverter.ConvertToOutputUnits(1500, Core.UnitType.Length));
            Near(2.5, Core.UnitConverter.ConvertToOutputUnits(2.5e6, Core.UnitType.Area));
            Near(3e9, Core.UnitConverter.ConvertToProgramUnits(3, Core.UnitType.Volume));
            Near(2.5, Plugin.UnitsConversion.MiliMetersToMeter(2500));
            Near(2500, Plugin.UnitsConversion.MeterToMiliMeters(2.5));
            // 5000 square millimetres is 0.005 square metres, so RoundValue holds 0.005.
            Near(5000, Plugin.UnitsConversion.sqMetersTosqMiliMeter(Plugin.UnitsConversion.RoundValue));

            // Rounding to the nearest 0.05: 0.12 → 0.1, 0.13 → 0.15, 2.38 → 2.4, and 1.0 stays
            // 1.0.
            Assert.Equal(new[] { 0.1, 0.15, 2.4, 1.0 }, new[] { 0.12, 0.13, 2.38, 1.0 }.Select(v => v.RoundToPt05()));
        }
    }
}
