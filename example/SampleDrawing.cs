// The sample drawing that the short host opens, laid out through the AutoCAD stand-in.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BlocksPattern.Example
{
    public static class SampleDrawing
    {
        /// <summary>A marble slab image about 120 x 80 at the origin; on it a stone outline with one rounded corner and a circular cut-out; and one line. Returns them in that order.</summary>
        public static Entity[] LayOut(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                var slab = new RasterImage
                {
                    Orientation = new CoordinateSystem3d(Point3d.Origin, new Vector3d(120, 0, 0), new Vector3d(0, 80, 0)),
                    ImageSize = new Vector2d(1200, 800)
                };
                var outline = new Polyline();
                outline.AddVertexAt(0, new Point2d(20, 20), 0, 0, 0);
                outline.AddVertexAt(1, new Point2d(70, 20), 0, 0, 0);
                outline.AddVertexAt(2, new Point2d(70, 45), Math.Tan(Math.PI / 8), 0, 0); // a quarter circle, radius 5
                outline.AddVertexAt(3, new Point2d(65, 50), 0, 0, 0);
                outline.AddVertexAt(4, new Point2d(20, 50), 0, 0, 0);
                outline.Closed = true;
                var cutOut = new Circle(new Point3d(35, 35, 0), Vector3d.ZAxis, 5);
                var line = new Line(new Point3d(80, 60, 0), new Point3d(110, 60, 0));

                var entities = new Entity[] { slab, outline, cutOut, line };
                foreach (Entity entity in entities)
                {
                    modelSpace.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                tr.Commit();
                return entities;
            }
        }
    }
}
