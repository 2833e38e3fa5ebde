/*
 * Extension and static helpers that read an AutoCAD drawing database and do 2D geometry on its
 * objects. They find block references by name or attribute, list model-space or block-definition
 * entities, and resolve layer linetypes. Polylines, curves and extents are turned into regions,
 * and regions are combined with Boolean operations and compared by area to test containment,
 * offset direction and overlap. Other helpers sample curves by parameter, extend or trim them, and
 * find intersections, and one renames a layer. Most readers start their own transaction, so
 * objects they return are used after that transaction ends.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.BoundaryRepresentation;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BlocksPattern.Constants;
using BlocksPattern.Geometry;
using Linq = System.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BlocksPattern.Units;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Data;
using acadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using ACEX = Autodesk.AutoCAD.EditorInput;
using System.Windows.Controls;
using System.Windows.Forms;

namespace BlocksPattern.ExtensionMethods
{
    public static partial class AutocadHelper
    {

        /// <summary>
        /// Escapes the name and anchors it so only the whole name matches; for example "A.1"
        /// becomes ^A\.1$, so "A11" or "XA.1" are not picked up.
        /// </summary>
        public static List<BlockReference> GetBlockReferences(this Database db, string blockName)
        {
            return db.GetBlockReferences(new Regex($"^{Regex.Escape(blockName)}$"));
        }

        /// <summary>
        /// Scans every block table record and keeps those whose name matches the pattern, then
        /// collects all references to each kept definition.
        /// </summary>
        public static List<BlockReference> GetBlockReferences(this Database db, Regex nameRegex)
        {
            // Rebuilds the pattern with IgnoreCase, so any caller-supplied options are replaced
            // and name matching is case-insensitive.
            nameRegex = new Regex(nameRegex.ToString(), RegexOptions.IgnoreCase);
            List<BlockReference> blocks = new List<BlockReference>();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (bt != null)
                {
                    foreach (ObjectId btrId in bt)
                    {
                        BlockTableRecord btr = trans.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;
                        if (btr != null && nameRegex.IsMatch(btr.Name))
                        {
                            // The two true arguments ask for direct references only and force
                            // validity checking, as defined by
                            // BlockTableRecord.GetBlockReferenceIds.
                            ObjectIdCollection ids = btr.GetBlockReferenceIds(true, true);
                            foreach (ObjectId id in ids)
                            {
                                BlockReference block = trans.GetObject(id, OpenMode.ForRead) as BlockReference;
                                blocks.Add(block);
                            }
                        }
                    }
                }
                trans.Abort(); // To release the memory allocated by the transaction
            }
            return blocks;
        }


        /// <summary>
        /// Same whole-value, case-insensitive matching as the name overload, applied to the
        /// attribute value.
        /// </summary>
        public static List<BlockReference> GetBlockReferences(this Database db, string blockName,
                                                              string attributeTag, string attributeValue)
        {
            return db.GetBlockReferences(blockName, attributeTag, new Regex($"^{Regex.Escape(attributeValue)}$"));
        }

        /// <summary>
        /// Filters the name matches by attribute: a reference is kept when any of its attributes
        /// has the given tag (case-insensitive) and a text matching the pattern.
        /// </summary>
        public static List<BlockReference> GetBlockReferences(this Database db, string blockName, string attributeTag,
                                                              Regex attributeValueRegex)
        {
            attributeValueRegex = new Regex(attributeValueRegex.ToString(), RegexOptions.IgnoreCase);
            List<BlockReference> blocks = new List<BlockReference>();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Nulls are removed because the name lookup keeps the result of an "as" cast,
                // which is null for a non-BlockReference id.
                List<BlockReference> blockReferences = db.GetBlockReferences(blockName).Where(b => b != null).ToList();

                foreach (BlockReference block in blockReferences)
                {
                    AttributeCollection attributeCollection = block.AttributeCollection;
                    foreach (ObjectId id in attributeCollection)
                    {
                        AttributeReference attributeReference = trans.GetObject(id, OpenMode.ForRead) as AttributeReference;
                        if (attributeReference != null && attributeReference.Tag.ToLower() == attributeTag.ToLower() &&
                            attributeValueRegex.IsMatch(attributeReference.TextString))
                        {
                            // The add sits inside the attribute loop, so a reference is added once
                            // for each of its attributes that matches.
                            blocks.Add(block);
                        }
                    }
                }
            }
            return blocks;
        }

        /// <summary>
        /// Returns every object in model space cast to Entity; objects that are not entities come
        /// through as null entries.
        /// </summary>
        internal static List<Entity> GetEntities(this Database database)
        {
            List<Entity> entities = new List<Entity>();
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                var block = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                var blockTablerecord = transaction.GetObject(block[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId objectId in blockTablerecord)
                    entities.Add(transaction.GetObject(objectId, OpenMode.ForRead) as Entity);
            }
            return entities;
        }

        /// <summary>
        /// Reads the name through DynamicBlockTableRecord, so a dynamic block reference reports its
        /// defining block's name rather than an anonymous variant's name.
        /// </summary>
        internal static string GetName(this BlockReference block)
        {
            return (block.DynamicBlockTableRecord.GetEntity<BlockTableRecord>()).Name;
        }

        /// <summary>
        /// ObjectId.GetObject opens through the top transaction, so this needs a transaction to be
        /// active when called.
        /// </summary>
        internal static T GetEntity<T>(this ObjectId id) where T : DBObject
        {
            return id.GetObject(OpenMode.ForRead) as T;
        }

        /// <summary>
        /// Tag comparison ignores case; returns the text of the first matching attribute, or null
        /// when no attribute has that tag.
        /// </summary>
        internal static string GetAttributeValue(this BlockReference block, string attributeTag)
        {
            using (Transaction transaction = block.Database.TransactionManager.StartTransaction())
            {
                AttributeCollection attributeCollection = block.AttributeCollection;
                foreach (ObjectId objectId in attributeCollection)
                {
                    if (transaction.GetObject(objectId, OpenMode.ForRead) is AttributeReference attributeReference && attributeReference.Tag.ToLower() == attributeTag.ToLower())
                        return attributeReference.TextString;
                }
            }
            return null;
        }

        /// <summary>
        /// Lists every entity in the referenced block's definition, in definition coordinates; the
        /// direct cast throws if a non-entity is found.
        /// </summary>
        internal static List<Entity> GetEntities(this BlockReference block)
        {
            List<Entity> entities = new List<Entity>();
            using (Transaction transaction = block.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord blockTableRecord = (BlockTableRecord)transaction.GetObject(block.BlockTableRecord, OpenMode.ForRead);
                foreach (ObjectId objectId in blockTableRecord)
                {
                    Entity entity = (Entity)transaction.GetObject(objectId, OpenMode.ForRead);
                    entities.Add(entity);
                }
            }
            return entities;
        }

        /// <summary>
        /// Keeps only lightweight Polyline objects from the block definition; objects are opened
        /// through ObjectId.GetObject, which uses the transaction started here.
        /// </summary>
        public static List<Polyline> GetPolylinesInBlock(BlockReference blockRef)
        {
            List<Polyline> polylines = new List<Polyline>();

            using (Transaction tr = blockRef.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord blockDef = (BlockTableRecord)tr.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead);

                foreach (ObjectId objId in blockDef)
                {
                    DBObject dbObj = objId.GetObject(OpenMode.ForRead);

                    if (dbObj is Polyline)
                    {
                        polylines.Add((Polyline)dbObj);
                    }
                }
            }

            return polylines;
        }

        /// <summary>
        /// Treats a polyline as closed when its Closed flag is set or when its first and last
        /// vertices are equal, which covers shapes drawn back to the start without the flag.
        /// </summary>
        internal static bool IsClosed(this Polyline polyline)
        {
            if (polyline.Closed) return true;
            List<Point3d> lstPts = new List<Point3d>();
            for (int j = 0; j < polyline.NumberOfVertices; j++) lstPts.Add(polyline.GetPoint3dAt(j));
            // Point equality here uses the Point3d operator; with zero vertices First throws
            // InvalidOperationException.
            return lstPts.First() == lstPts.Last();
        }

        /// <summary>
        /// Tests whether one polyline lies within another by intersecting their regions and
        /// checking that the intersection keeps the inner polyline's whole area.
        /// </summary>
        internal static bool IsInside(this Polyline polyline, Polyline hostPolyline)
        {
            using (Region polylineRegion = polyline.CreateRegion())
            using (Region hostPolylineRegion = hostPolyline.CreateRegion())
            {
                // Either region can be null when CreateRegion fails, and in that case the answer
                // is false.
                if (polylineRegion == null || hostPolylineRegion == null) return false;

                // Regions on different planes cannot be intersected meaningfully, so non-coplanar
                // pairs are rejected with a 0.001 tolerance.
                if (!polyline.GetPlane().IsCoplanarTo(hostPolyline.GetPlane(), new Tolerance(0.001, 0.001)))
                {
                    return false;
                }

                polylineRegion.BooleanOperation(BooleanOperationType.BoolIntersect, hostPolylineRegion);

                // Both areas are converted to output area units and passed through RoundToPt05
                // before comparing, so tiny numeric differences from the Boolean do not break
                // equality.
                return polylineRegion.Area.ConvertToOutputUnits(UnitType.Area).RoundToPt05() == polyline.Area.ConvertToOutputUnits(UnitType.Area).RoundToPt05();
            }
        }

        /// <summary>
        /// Checks only bounding boxes in X and Y: the room counts as within the annex when the
        /// room's Bounds box fits inside the annex's Bounds box, edges included.
        /// </summary>
        public static bool IsRoomWithinAnnex(Polyline annex, Polyline room)
        {
            // Get extents for both polylines
            Point3d annexMax = annex.GetPoint3dAt(0);
            Point3d annexMin = annex.GetPoint3dAt(0);
            for (int i = 1; i < annex.NumberOfVertices; i++)
            {
                Point3d point = annex.GetPoint3dAt(i);
                if (point.X > annexMax.X) annexMax = new Point3d(point.X, annexMax.Y, 0);
                if (point.Y > annexMax.Y) annexMax = new Point3d(annexMax.X, point.Y, 0);
                if (point.X < annexMin.X) annexMin = new Point3d(point.X, annexMin.Y, 0);
                if (point.Y < annexMin.Y) annexMin = new Point3d(annexMin.X, point.Y, 0);
            }


            // Get extents for the outer polyline
            Point3d annexMax2 = annex.Bounds.Value.MaxPoint;
            // Bounds is read with .Value, so both polylines must have extents.
            Point3d annexMin2 = annex.Bounds.Value.MinPoint;

            // Get extents for the inner polyline
            Point3d roomMax = room.Bounds.Value.MaxPoint;
            Point3d roomMin = room.Bounds.Value.MinPoint;

            // Check if the inner polyline is within the outer polyline's extents
            if (roomMax.X <= annexMax2.X &&
                roomMax.Y <= annexMax2.Y &&
                roomMin.X >= annexMin2.X &&
                roomMin.Y >= annexMin2.Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the polyline as separate line and arc entities, one per segment, and makes a
        /// region from them; multiple loops are united into one region, and any failure gives null.
        /// </summary>
        public static Region CreateRegion(this Polyline polyline)
        {
            try
            {
                var polyCurves = new DBObjectCollection();

                for (int i = 0; i < polyline.NumberOfVertices; i++)
                {
                    var segType = polyline.GetSegmentType(i);
                    // Arc segments are rebuilt from the 2D arc's centre and end points at Z = 0,
                    // with angles measured from the X axis about Z.
                    if (segType == SegmentType.Arc)
                    {
                        var arc = polyline.GetArcSegment2dAt(i);
                        var center = new Point3d(arc.Center.X, arc.Center.Y, 0.0);
                        var startPoint = new Point3d(arc.StartPoint.X, arc.StartPoint.Y, 0.0);
                        var endPoint = new Point3d(arc.EndPoint.X, arc.EndPoint.Y, 0.0);
                        var StartAngle = Vector3d.XAxis.GetAngleTo(startPoint - center, Vector3d.ZAxis);
                        var EndAngle = Vector3d.XAxis.GetAngleTo(endPoint - center, Vector3d.ZAxis);
                        // An Arc entity always runs counterclockwise from start angle to end
                        // angle, so a clockwise segment swaps its angles to trace the same curve.
                        polyCurves.Add(arc.IsClockWise ? new Arc(center, arc.Radius, EndAngle, StartAngle) : new Arc(center, arc.Radius, StartAngle, EndAngle));
                    }
                    else if (segType == SegmentType.Line)
                    {
                        var line = polyline.GetLineSegmentAt(i);
                        polyCurves.Add(new Line(line.StartPoint, line.EndPoint));
                    }
                    else if (segType == SegmentType.Coincident)
                    {
                        // A zero-length segment repeats the previous segment's line; at the first
                        // vertex there is no previous segment, so the call throws and the catch
                        // returns null.
                        var line = polyline.GetLineSegmentAt(i - 1);
                        polyCurves.Add(new Line(line.StartPoint, line.EndPoint));
                    }
                }

                if (polyCurves.Count == 0)
                    return null;

                // CreateFromCurves may return several regions; the first is kept and the rest are
                // united into it.
                var regions = Region.CreateFromCurves(polyCurves).Cast<Region>();
                var region = regions.First();

                foreach (var reg in regions.Skip(1))
                    region.BooleanOperation(BooleanOperationType.BoolUnite, reg);

                return region;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Intersects the two polylines' regions; the first region is changed in place and
        /// returned, and null comes back if either region cannot be built.
        /// </summary>
        internal static Region Intersect(this Polyline first, Polyline second)
        {
            Region firstRegion = first.CreateRegion();
            Region secondRegion = second.CreateRegion();
            if (firstRegion == null || secondRegion == null) return null;
            firstRegion.BooleanOperation(BooleanOperationType.BoolIntersect, secondRegion);
            return firstRegion;
        }

        /// <summary>
        /// Explodes into separate curve entities without changing the polyline; non-curve pieces
        /// are dropped.
        /// </summary>
        public static List<Curve> GetCurves(this Polyline polyline)
        {
            DBObjectCollection objects = new DBObjectCollection();
            polyline.Explode(objects);
            return objects.OfType<Curve>().ToList();
        }

        /// <summary>
        /// Offsets a closed polyline outward for a positive offset. It returns null for open
        /// polylines and for areas below the sqMetersTosqMiliMeter threshold.
        /// </summary>
        public static Polyline CreateOffset(this Polyline polyline, double offset)
        {
            if (!polyline.IsClosed() || polyline.Area < UnitsConversion.RoundValue.sqMetersTosqMiliMeter()) return null;
            // A trial offset of the converted meter distance shows which sign grows the shape: if
            // that trial has the larger area, a positive offset goes outward and is used as is;
            // otherwise the offset is negated. Either way only the first offset curve is returned.
            if (((Polyline)polyline.GetOffsetCurves(UnitsConversion.RoundValue.MeterToMiliMeters())[0]).Area > polyline.Area)
                return (Polyline)polyline.GetOffsetCurves(offset)[0];
            else
                return (Polyline)polyline.GetOffsetCurves(-offset)[0];
        }

        /// <summary>
        /// Returns a transformed copy and leaves the source entity unchanged.
        /// </summary>
        internal static T CreateTransformed<T>(this T entity, Matrix3d transform) where T : Entity
        {
            return (T)entity.GetTransformedCopy(transform);
        }

        /// <summary>
        /// True when the entity's X and Y extents lie within the container extents, edges included;
        /// Z is ignored.
        /// </summary>
        internal static bool IsInsideExtents(this Entity entity, Extents3d containerExtents3d)
        {

            Extents3d extents3D;
            try
            {
                // GeometricExtents throws for entities that have no extents, and such entities are
                // reported as not inside.
                extents3D = entity.GeometricExtents;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return false;
            }

            Point3d box1Min = extents3D.MinPoint;
            Point3d box1Max = extents3D.MaxPoint;
            Point3d box2Min = containerExtents3d.MinPoint;
            Point3d box2Max = containerExtents3d.MaxPoint;

            return (box1Min.X >= box2Min.X && box1Max.X <= box2Max.X &&
                    box1Min.Y >= box2Min.Y && box1Max.Y <= box2Max.Y);
        }

        /// <summary>
        /// Exact layer-name match, ignoring case.
        /// </summary>
        internal static IEnumerable<T> AtLayer<T>(this IEnumerable<T> entities, string layerName) where T : Entity
            => entities.Where(e => e.Layer.ToLower() == layerName.ToLower());

        /// <summary>
        /// Substring layer match ignoring case, so "wall" matches "Ext-Wall-01".
        /// </summary>
        internal static IEnumerable<T> SimilarLayer<T>(this IEnumerable<T> entities, string layerName) where T : Entity
            => entities.Where(e => e.Layer.ToLower().Contains(layerName.ToLower()));

        /// <summary>
        /// Returns the entity's linetype name in lower case. When the entity uses the ByLayer
        /// constant, the name of its layer's linetype is returned instead.
        /// </summary>
        internal static string GetLineType(this Entity entity)
        {
            string linetypeName = entity.Linetype.ToLower();
            if (linetypeName == LineType.ByLayer.ToLower())
            {
                using (Transaction trans = entity.Database.TransactionManager.StartTransaction())
                {
                    ObjectId id = entity.LayerId;
                    LayerTableRecord layerRec = (LayerTableRecord)trans.GetObject(id, OpenMode.ForRead);
                    LinetypeTableRecord linetypeRec = (LinetypeTableRecord)trans.GetObject(layerRec.LinetypeObjectId, OpenMode.ForRead);
                    linetypeName = linetypeRec.Name.ToLower();
                }
            }
            return linetypeName;
        }


        /// <summary>
        /// Even-odd ray test: counts how many polygon edges a ray cast from the point in +X
        /// crosses; the modulo closes the loop from the last vertex back to the first. For a square
        /// (0,0)-(10,10) and point (5,5), only the right edge is crossed, so the count is 1 and the
        /// point is inside.
        /// </summary>
        public static bool IsPointInsidePolyline(Point3d point, Polyline polyline)
        {
            int intersections = 0;

            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                Point3d vertex1 = polyline.GetPoint3dAt(i);
                Point3d vertex2 = polyline.GetPoint3dAt((i + 1) % polyline.NumberOfVertices);

                if (RayIntersectsSegment(point, vertex1, vertex2))
                {
                    intersections++;
                }
            }

            // If the number of intersections is odd, the point is inside the polyline
            return (intersections % 2 == 1);

        }

        /// <summary>
        /// Decides whether a ray from the point toward +X crosses the segment, working only in X
        /// and Y.
        /// </summary>
        public static bool RayIntersectsSegment(Point3d point, Point3d vertex1, Point3d vertex2)
        {
            double px = point.X;
            double py = point.Y;
            double x1 = vertex1.X;
            double y1 = vertex1.Y;
            double x2 = vertex2.X;
            double y2 = vertex2.Y;


            // Ensure that y1 is the lower point
            if (y1 > y2)
            {
                // After the swap, (x1, y1) is the lower end, so the range checks and the slope
                // below can assume y1 <= y2.
                double tempX = x1;
                double tempY = y1;
                x1 = x2;
                y1 = y2;
                x2 = tempX;
                y2 = tempY;
            }


            // Add a small offset to the point
            if (py == y1 || py == y2)
            {
                // Shifting py off an endpoint's height keeps a ray through a shared vertex from
                // being counted on both adjacent edges. It also makes horizontal segments return
                // false before the slope step, so the division never has y2 == y1.
                py += 0.01;
            }


            // Check if the point is above or below the segment, or to the right of its x-boundaries
            if (py > y2 || py < y1 || px > Math.Max(x1, x2))
            {
                // Outside the segment's Y span, or right of both ends, the ray cannot cross it.
                return false;
            }


            // Check if the point is to the left of the segment
            if (px < Math.Min(x1, x2))
            {
                // Left of both ends within the Y span, the ray always crosses.
                return true;
            }


            // Compute the slope of the segment and the x-coordinate of the intersection point
            double slope = (x2 - x1) / (y2 - y1);
            double intersectX = x1 + (py - y1) * slope;


            // Check if the point is to the left of the intersection point
            return (px < intersectX);

        }

        /// <summary>
        /// Builds a boundary representation of the region and asks where the point lies; only the
        /// OnBoundary result returns true.
        /// </summary>
        internal static bool IsInsideRegion(this Point3d point, Region region)
        {
            using (Brep brep = new Brep(region))
            {
                brep.GetPointContainment(point, out Autodesk.AutoCAD.BoundaryRepresentation.PointContainment pointContainment);
                return pointContainment == Autodesk.AutoCAD.BoundaryRepresentation.PointContainment.OnBoundary;
            }
        }

        /// <summary>
        /// Orders points by angle around the centre of their bounding box. The leftmost point's
        /// angle is taken as the start, and any later point with a smaller angle gets 2π added, so
        /// sorting runs counterclockwise from the leftmost point. An empty list throws on the
        /// index.
        /// </summary>
        internal static List<Point3d> SortCounterClockWise(this List<Point3d> lstPoints)
        {
            List<Point<Point3d>> wrapperPointsList = new List<Point<Point3d>>();
            lstPoints = lstPoints.OrderBy(p => p.Y).ToList();
            // The centre takes the Z of the lowest point; Y centre is the midpoint of min and max
            // Y.
            double z = (lstPoints[0].Z);
            double Yc = (lstPoints[lstPoints.Count - 1].Y + lstPoints[0].Y) / 2;
            lstPoints = lstPoints.OrderBy(p => p.X).ToList();
            // X centre is the midpoint of min and max X after the list is re-sorted by X, which
            // also fixes which point is processed first.
            double Xc = (lstPoints[lstPoints.Count - 1].X + lstPoints[0].X) / 2;
            Point3d center = new Point3d(Xc, Yc, z);
            double? stAngle = null;

            lstPoints.ForEach(point =>
            {
                // Atan2 gives angles in (-π, π], measured from the centre.
                double angle = Math.Atan2(point.Y - center.Y, point.X - center.X);

                if (stAngle == null)
                {
                    stAngle = angle;
                }
                else
                {
                    if (angle < stAngle)
                    {
                        angle += Math.PI * 2;
                    }
                }
                // Point<Point3d> pairs each point with its angle so the sort can use the angle and
                // then return the original point.
                wrapperPointsList.Add(new Point<Point3d>(point, angle));
            });

            wrapperPointsList = wrapperPointsList.OrderBy(p => p.angle).ToList();
            lstPoints = wrapperPointsList.Select(point => point.pt).ToList();
            return lstPoints;
        }

        /// <summary>
        /// Builds an open lightweight polyline of straight segments (bulge 0, widths 0) through the
        /// points in order; Z values are dropped.
        /// </summary>
        public static Polyline CreatePolyline(this List<Point3d> lstPts)
        {
            Polyline polyline = new Polyline(lstPts.Count);
            for (int i = 0; i < lstPts.Count; i++)
            {
                polyline.AddVertexAt(i, new Point2d(lstPts[i].X, lstPts[i].Y), 0, 0, 0);
            }

            return polyline;
        }
        /// <summary>
        /// Unites the second region into the first, changing the first in place and returning it.
        /// </summary>
        internal static Region UniteRegions(this Region firstRegion, Region secondRegion)
        {
            firstRegion.BooleanOperation(BooleanOperationType.BoolUnite, secondRegion);
            return firstRegion;
        }

        /// <summary>
        /// Explodes the region into its boundary curves without changing the region.
        /// </summary>
        internal static List<Curve> GetCurves(this Region region)
        {
            DBObjectCollection objects = new DBObjectCollection();
            region.Explode(objects);
            return objects.OfType<Curve>().ToList();
        }

        /// <summary>
        /// Works on clones, so unlike the polyline overload neither input region is changed.
        /// </summary>
        internal static Region Intersect(this Region first, Region second)
        {
            Region firstRegion = (Region)first.Clone();
            Region secondRegion = (Region)second.Clone();
            firstRegion.BooleanOperation(BooleanOperationType.BoolIntersect, secondRegion);
            return firstRegion;
        }

        /// <summary>
        /// Builds a rectangular region at Z = 0 from the extents, grown by tolerance on every side;
        /// extents (0,0)-(10,5) with tolerance 1 give a rectangle (-1,-1)-(11,6).
        /// </summary>
        public static Region CreateRegion(this Extents3d extent, double tolerance = 0)
        {
            DBObjectCollection entitySet = new DBObjectCollection();
            entitySet.Add(new Line(new Point3d(extent.MinPoint.X - tolerance, extent.MinPoint.Y - tolerance, 0), new Point3d(extent.MaxPoint.X + tolerance, extent.MinPoint.Y - tolerance, 0)));
            entitySet.Add(new Line(new Point3d(extent.MaxPoint.X + tolerance, extent.MinPoint.Y - tolerance, 0), new Point3d(extent.MaxPoint.X + tolerance, extent.MaxPoint.Y + tolerance, 0)));
            entitySet.Add(new Line(new Point3d(extent.MaxPoint.X + tolerance, extent.MaxPoint.Y + tolerance, 0), new Point3d(extent.MinPoint.X - tolerance, extent.MaxPoint.Y + tolerance, 0)));
            entitySet.Add(new Line(new Point3d(extent.MinPoint.X - tolerance, extent.MaxPoint.Y + tolerance, 0), new Point3d(extent.MinPoint.X - tolerance, extent.MinPoint.Y - tolerance, 0)));
            return Region.CreateFromCurves(entitySet)[0] as Region;
        }

        /// <summary>
        /// Combines the X and Y extents of all curves into one box at Z = 0; an empty sequence
        /// makes Min throw InvalidOperationException.
        /// </summary>
        public static Extents3d GetExtents3d(this IEnumerable<Curve> curves)
        {
            List<double> x = new List<double>();
            List<double> y = new List<double>();

            foreach (Curve curve in curves)
            {
                x.Add(curve.GeometricExtents.MaxPoint.X);
                x.Add(curve.GeometricExtents.MinPoint.X);

                y.Add(curve.GeometricExtents.MaxPoint.Y);
                y.Add(curve.GeometricExtents.MinPoint.Y);
            }

            Extents3d extent = new Extents3d(new Point3d(x.Min(), y.Min(), 0), new Point3d(x.Max(), y.Max(), 0));
            return extent;
        }

        /// <summary>
        /// Uses the geometry-library closest-point query between the two curves. It takes the first
        /// returned point, then the first point lying on a different curve, and measures the
        /// distance between them.
        /// </summary>
        internal static double ComputeClosestDistanceTo(this Curve curve, Curve otherCurve)
        {
            var curve3d = curve.GetGeCurve();
            var otherCurve3d = otherCurve.GetGeCurve();
            var result = curve3d.GetClosestPointTo(otherCurve3d);
            return result[0].Point.DistanceTo(result.First(p => p.Curve != result[0].Curve).Point);
        }

        /// <summary>
        /// Builds a strip region between the curve and its offset. The curve can first be
        /// lengthened or shortened by extension, and the offset is taken in the XY plane.
        /// </summary>
        public static Region CreateRegion(this Curve curve, double offsetDist, double extension = 0)
        {

            curve = extension == 0 ? curve : curve.CreateExtended(extension);
            Curve offsetCurve = (Curve)(curve.GetOffsetCurvesGivenPlaneNormal(Vector3d.ZAxis, offsetDist)[0]);
            // Reversing the offset lets the four pieces chain end to start: curve, connector to
            // the offset's new start, offset, connector back to the curve's start.
            offsetCurve.ReverseCurve();

            DBObjectCollection curves = new DBObjectCollection()
            {
                curve,
                new Line(curve.EndPoint, offsetCurve.StartPoint),
                offsetCurve,
                new Line(offsetCurve.EndPoint, curve.StartPoint)
            };
            return (Region)Region.CreateFromCurves(curves)[0];
        }

        /// <summary>
        /// Closes the area between two curves with two connecting lines. The order depends on
        /// whether the curves run the same way: if curve1's start is nearer curve2's start, ends
        /// are joined to ends and starts to starts; otherwise each end is joined to the other
        /// curve's start.
        /// </summary>
        public static Region CreateRegion(this Curve curve1, Curve curve2)
        {
            if (curve1.StartPoint.DistanceTo(curve2.StartPoint) < curve1.StartPoint.DistanceTo(curve2.EndPoint))
            {
                return (Region)Region.CreateFromCurves(new DBObjectCollection
                {
                    curve1,
                    new Line(curve1.EndPoint,curve2.EndPoint),
                    curve2,
                    new Line(curve2.StartPoint,curve1.StartPoint),
                })[0];
            }
            else
                return (Region)Region.CreateFromCurves(new DBObjectCollection
                {
                    curve1,
                    new Line(curve1.EndPoint,curve2.StartPoint),
                    curve2,
                    new Line(curve2.EndPoint,curve1.StartPoint),
                })[0];
        }


        /// <summary>
        /// Returns a copy lengthened at both ends by extension, or shortened when extension is
        /// negative; the source curve is not changed.
        /// </summary>
        internal static Curve CreateExtended(this Curve curve, double extension)
        {
            Curve extended = (Curve)curve.Clone();
            // For arcs the length is turned into an angle, since arc length is radius times angle;
            // extension 100 on a radius 500 arc gives 0.2 radians.
            double extendLength = extended is Arc arc ? extension / arc.Radius : extension;

            if (extension < 0)
            {
                if (extended is Arc e)
                {
                    // Arc parameters are angles, so with a negative shift the start angle grows
                    // and the end angle shrinks, trimming both ends.
                    e.StartAngle = extended.StartParam - extendLength;
                    e.EndAngle = extended.EndParam + extendLength;
                }
                else
                {
                    // If the curve is shorter than twice the trim, trimming would cross over, so
                    // no trim is applied.
                    if (extended.GetLength() < Math.Abs(extendLength) * 2)
                        extendLength = 0;
                    extended.StartPoint = extended.GetPointAtParameter(extended.StartParam - extendLength);
                    extended.EndPoint = extended.GetPointAtParameter(extended.EndParam + extendLength);

                }
            }
            else
            {
                // Extend with a parameter beyond either end lengthens the curve to that parameter.
                extended.Extend(extended.StartParam - extendLength);
                extended.Extend(extended.EndParam + extendLength);
            }

            return extended;
        }

        /// <summary>
        /// Fails when the polyline cannot be made into a region, and otherwise delegates to the
        /// region test.
        /// </summary>
        internal static bool IsInsidePolyline(this Curve curve, Polyline polyline)
        {
            Region region = polyline.CreateRegion();
            return region != null && curve.IsInsideRegion(region);
        }

        /// <summary>
        /// Chooses a containment test by curve type, with each test using the sqMetersTosqMiliMeter
        /// threshold or point sampling. Curve types not handled here throw NotImplementedException.
        /// </summary>
        internal static bool IsInsideRegion(this Curve curve, Region region)
        {
            Polyline polyline;
            if (curve is Line || curve is Arc)
            {
                // Lines and arcs are first trimmed by the converted meter distance at each end, so
                // touching endpoints do not decide the result. Ten sample points are then each
                // tested against the region.
                foreach (Point3d pt in curve.CreateExtended(-UnitsConversion.RoundValue.MeterToMiliMeters()).Divide(10))
                    if (!pt.IsInsideRegion(region)) return false;
                return true;
            }
            else if ((polyline = curve as Polyline) != null)
            {
                // A closed polyline above the area threshold is inside when its overlap with the
                // region differs from its own area by less than the threshold. Open or tiny
                // polylines are split into segments and each is tested on its own.
                if (polyline.IsClosed() && polyline.Area > UnitsConversion.RoundValue.sqMetersTosqMiliMeter())
                    return Math.Abs(region.Intersect(polyline.CreateRegion()).Area - polyline.Area) < UnitsConversion.RoundValue.sqMetersTosqMiliMeter();
                else
                    return polyline.GetCurves().All(c => c.IsInsideRegion(region));
            }
            else if (curve is Circle || curve is Ellipse)
            {
                // Circles and ellipses are made into a region and compared by overlap area in the
                // same way.
                return Math.Abs(region.Intersect((Region)Region.CreateFromCurves(new DBObjectCollection { curve })[0]).Area - curve.Area) < UnitsConversion.RoundValue.sqMetersTosqMiliMeter();
            }
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// True when all ten sample points of curve1 lie on curve2 within the tolerance, so curve1
        /// is taken to be part of curve2.
        /// </summary>
        public static bool IsSubset(this Curve curve1, Curve curve2, double tolerence)
        {
            foreach (var point1 in curve1.Divide(10))
            {
                if (!curve2.GetGeCurve().IsOn(point1, new Tolerance(tolerence, tolerence))) return false;
            }
            return true;
        }

        public static bool IsIntersect(this Curve curve, Curve secondCurve)
        {
            // Counts intersections of the geometric curves projected along the Z axis; any count
            // above zero is an intersection.
            CurveCurveIntersector3d intersector = new CurveCurveIntersector3d(curve.GetGeCurve(), secondCurve.GetGeCurve(), Vector3d.ZAxis);
            return intersector.NumberOfIntersectionPoints > 0;
        }

        /// <summary>
        /// Returns n points at equal parameter steps from the start, without the end point; with n
        /// = 4 over parameters 0..8, the points are at 0, 2, 4 and 6. With n = 0 the list is empty.
        /// </summary>
        public static List<Point3d> Divide(this Curve curve, int n)
        {
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                points.Add(curve.GetPointAtParameter(curve.StartParam + (curve.EndParam - curve.StartParam) * i / n));
            }
            return points;
        }

        public static List<Point3d> GetIntersectionPoints(this Curve curve1, Curve curve2)
        {
            Point3dCollection intersectionPoints = new Point3dCollection();
            // OnBothOperands keeps only points that lie on both curves as drawn, with no extension
            // of either.
            curve1.IntersectWith(curve2, Autodesk.AutoCAD.DatabaseServices.Intersect.OnBothOperands, intersectionPoints, IntPtr.Zero, IntPtr.Zero);
            return intersectionPoints.Cast<Point3d>().ToList();
        }

        /// <summary>
        /// Builds a line of length linelength from the point at the given parameter. Crossing the
        /// unit tangent with Z turns it 90° clockwise in plan, so for a tangent of +X the line
        /// points toward -Y.
        /// </summary>
        public static Line GetNormalLineAtParameter(this Curve curve, double parameter,double linelength)
        {
            Point3d startPoint = curve.GetPointAtParameter(parameter);
            Vector3d tangent = curve.GetFirstDerivative(parameter);
            tangent=tangent.GetNormal();
            Vector3d normal=tangent.CrossProduct(Vector3d.ZAxis)*linelength;
            return new Line(startPoint, startPoint + normal);
        }

        /// <summary>
        /// Measures the angle between the chords from start to end of each curve, from 0 to π,
        /// ignoring any curvature.
        /// </summary>
        private static double GetAngleBetweenCurves(this Curve curve1, Curve curve2)
        {
            Line line1 = new Line(curve1.StartPoint, curve1.EndPoint);
            Line line2 = new Line(curve2.StartPoint, curve2.EndPoint);

            Vector3d direction1 = line1.Delta.GetNormal();
            Vector3d direction2 = line2.Delta.GetNormal();

            return direction1.GetAngleTo(direction2);
        }

        /// <summary>
        /// Replaces each curve with a straight line from its start, pushed back 10000 units along
        /// the start tangent, to its end, pushed forward 10000 units along the end tangent. It
        /// returns the first point where the two lines cross, or null.
        /// </summary>
        public static Point3d? GetIntersectionOnExtension(this Curve curve1, Curve curve2)
        {
            double extensionLength = 10000;

            Line extendedCurve1 = new Line(curve1.StartPoint -
                                     curve1.GetFirstDerivative(curve1.StartParam).GetNormal() * extensionLength,
                                     curve1.EndPoint + curve1.GetFirstDerivative(curve1.EndParam).GetNormal() * extensionLength);

            Line extendedCurve2 = new Line(curve2.StartPoint - curve2.GetFirstDerivative(curve2.StartParam).GetNormal() * extensionLength,
                                     curve2.EndPoint + curve2.GetFirstDerivative(curve2.EndParam).GetNormal() * extensionLength);

            Point3dCollection intersectionPoints = new Point3dCollection();
            extendedCurve1.IntersectWith(extendedCurve2, Autodesk.AutoCAD.DatabaseServices.Intersect.OnBothOperands, intersectionPoints, IntPtr.Zero, IntPtr.Zero);

            if (intersectionPoints.Count > 0)
            {
                return intersectionPoints[0];
            }
            return null;
        }

        /// <summary>
        /// Checks every pair of curves once. When a pair's extended lines meet at intersectingPoint
        /// within 0.001, the closest points on the two curves to that point are taken.
        /// </summary>
        public static List<Point3d> GetIntersectingCurves(this List<Curve> curves, double perpendicularLength, Point3d intersectingPoint)
        {
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i < curves.Count; i++)
            {
                Curve curve1 = curves[i];
                for (int j = i + 1; j < curves.Count; j++)
                {
                    Curve curve2 = curves[j];
                    Point3d? intersectionPoint = curve1.GetIntersectionOnExtension(curve2);
                    if (intersectionPoint != null && intersectionPoint.Value.IsEqualTo(intersectingPoint, new Tolerance(.001, .001)))
                    {
                        points = curve1.GetClosestPointsToIntersection(curve2, intersectingPoint);
                        // The break leaves only the inner loop, so later pairs can still match and
                        // replace the result; the last matching pair wins, and an empty list means
                        // none matched.
                        break;
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Returns the first curve, other than the two given, whose endpoints match the given
        /// curves' endpoints within 0.001 in one of four pairings, or null if none does.
        /// </summary>
        static Curve FindConnectingCurve(List<Curve> curves, Curve curve1, Curve curve2)
        {
            double tolerence = .001;
            foreach (var curve in curves)
            {
                if (curve == curve1 || curve == curve2)
                {
                    continue;
                }

                Point3d curveStartPoint = curve.StartPoint;
                Point3d curveEndPoint = curve.EndPoint;

                if ((curveStartPoint.IsEqualTo(curve1.StartPoint, new Tolerance(tolerence, tolerence))
                    && curveEndPoint.IsEqualTo(curve2.StartPoint, new Tolerance(tolerence, tolerence))) ||
                    (curveEndPoint.IsEqualTo(curve1.StartPoint, new Tolerance(tolerence, tolerence))
                    && curveStartPoint.IsEqualTo(curve2.EndPoint, new Tolerance(tolerence, tolerence))) ||
                    (curveStartPoint.IsEqualTo(curve1.EndPoint, new Tolerance(tolerence, tolerence)) &&
                    curveEndPoint.IsEqualTo(curve2.EndPoint, new Tolerance(tolerence, tolerence))) ||
                    (curveEndPoint.IsEqualTo(curve1.StartPoint, new Tolerance(tolerence, tolerence)) &&
                    curveStartPoint.IsEqualTo(curve2.StartPoint, new Tolerance(tolerence, tolerence))))
                {
                    return curve;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the point on each curve nearest the given point; false keeps the search on the
        /// curves themselves, without extension.
        /// </summary>
        public static List<Point3d> GetClosestPointsToIntersection(this Curve curve1, Curve curve2, Point3d intersectingPoint)
        {
            List<Point3d> points = new List<Point3d>();
            Point3d closestPoint1 = curve1.GetClosestPointTo(intersectingPoint, false);
            Point3d closestPoint2 = curve2.GetClosestPointTo(intersectingPoint, false);
            points.Add(closestPoint1);
            points.Add(closestPoint2);
            return points;
        }

        /// <summary>
        /// Returns sampleCount + 1 points spaced evenly by length, both ends included; 10 samples
        /// give 11 points.
        /// </summary>
        private static IEnumerable<Point3d> GetSamplePoints(this Curve curve, int sampleCount = 10)
        {
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i <= sampleCount; i++)
            {
                double param = curve.GetParameterAtDistance(i * (curve.GetDistanceAtParameter(curve.EndParam) / sampleCount));
                points.Add(curve.GetPointAtParameter(param));
            }
            return points;
        }

        /// <summary>
        /// True when the unit direction's component along X is at most tolerance; with the default
        /// 0 only an exactly vertical line passes.
        /// </summary>
        public static bool IsAlongYAxis(this Line line, double tolerance = 0)
        {
            Vector3d delta = line.GetDirection();
            delta = delta.GetNormal();
            if (Math.Abs(delta.DotProduct(Vector3d.XAxis)) <= tolerance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the unit direction's component along Y is at most tolerance; with the default
        /// 0 only an exactly horizontal line passes.
        /// </summary>
        public static bool IsAlongXAxis(this Line line, double tolerance = 0)
        {
            Vector3d delta = line.GetDirection();
            delta = delta.GetNormal();
            if (Math.Abs(delta.DotProduct(Vector3d.YAxis)) <= tolerance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tangent at the start point; callers normalize it before use.
        /// </summary>
        public static Vector3d GetDirection(this Line line)
        {
            return line.GetFirstDerivative(line.StartPoint);
        }
        /// <summary>
        /// Renames each layer whose name matches oldName exactly, with case counted. The layer is
        /// opened for write only when it matches.
        /// </summary>
        public static string ChangeLayerName(Document doc, string oldName, string newName)
        {
            Database database = doc.Database;
            bool success = false;
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                LayerTable layerTable = trans.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (layerTable != null)
                {
                    foreach (ObjectId layerId in layerTable)
                    {
                        LayerTableRecord layerRecord = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                        if (layerRecord != null && layerRecord.Name == oldName)
                        {
                            layerRecord.UpgradeOpen();
                            layerRecord.Name = newName;
                            success = true;
                        }
                    }
                    // Committing saves the rename; leaving the using block without a commit would
                    // discard it.
                    trans.Commit();
                }
            }
            // Returns "Done" if any layer was renamed and "Fail" otherwise.
            return success ? "Done" : "Fail";
        }

    }

}
