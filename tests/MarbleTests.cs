/*
 * Tests GetLiveLocation, which lays the part of the slab image under the source reference into the
 * part's block record, so the target reference shows it. PartOnSlab builds the shared setup
 * through CreateBlock and adds a second reference. SetPair writes the static ids that
 * GetLiveLocation reads, and AssertSlabUnder computes where the laid image must sit. Tests then
 * move or turn the source and expect the image to be replaced; off the slab they expect a warning
 * and no change.
 */
using System;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BlocksPattern.Example;
using Xunit;

namespace BlocksPattern.Tests
{
    /// <summary>DR's work, behind the licence check: the ids set as DR's selection sets them, then GetLiveLocation.</summary>
    public class MarbleTests
    {
        /// <summary>A part made by CB from the sample outline (or the outline given) and cut-out, its reference (the source) on the slab, a second reference (the target) off it.</summary>
        internal static (Database Db, RasterImage Slab, BlockReference Source, BlockReference Target, Commands Commands) PartOnSlab(Entity outline = null)
        {
            Database db = Host.NewDrawing().Database;
            Entity[] sample = SampleDrawing.LayOut(db);
            // A given outline is added to model space so CreateBlock can select it by handle in
            // place of the sample outline.
            if (outline != null) ((BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForWrite)).AppendEntity(outline);
            Commands commands = null;
            Host.Run(() => commands = new Commands());
            Host.Run(commands.CreateBlock, "P1", $"{(outline ?? sample[1]).Handle} {sample[2].Handle}");
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                // After CreateBlock model space holds exactly one reference, the source at
                // (70,20).
                BlockReference source = modelSpace.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().Single();
                // The target shares the part's definition but stands at (200,20), beyond the
                // slab's right edge at 120.
                var target = new BlockReference(new Point3d(200, 20, 0), source.BlockTableRecord);
                modelSpace.AppendEntity(target);
                tr.AddNewlyCreatedDBObject(target, true);
                tr.Commit();
                // The ids live in static fields, so each PartOnSlab call replaces the pair from
                // any earlier drawing.
                SetPair(source, target);
                return (db, (RasterImage)sample[0], source, target, commands);
            }
        }

        internal static void SetPair(BlockReference source, BlockReference target)
        {
            // Static fields, so they are set with a null instance.
            typeof(Commands).GetField("source_BlockRef_ID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, source.ObjectId);
            typeof(Commands).GetField("target_BlockRef_ID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, target.ObjectId);
        }

        /// <summary>The images in the part's block record, and the record's entities in draw order.</summary>
        internal static (RasterImage[] Images, Entity[] Ordered) Record(BlockReference reference)
        {
            var record = (BlockTableRecord)reference.BlockTableRecord.GetObject(OpenMode.ForRead);
            // Kept in record order so callers can check what is drawn first.
            Entity[] ordered = record.Cast<ObjectId>().Select(id => (Entity)id.GetObject(OpenMode.ForRead)).ToArray();
            return (ordered.OfType<RasterImage>().ToArray(), ordered);
        }

        internal static void AssertNear(Point3d expected, Point3d actual) =>
            Assert.True(expected.DistanceTo(actual) < 1e-6, $"expected {expected}, got {actual}");

        /// <summary>The slab as laid into the record: where a point of the slab lies under the source, it lies under the same point of the record.</summary>
        internal static void AssertSlabUnder(Point3d sourcePosition, double sourceRotation, RasterImage slab, RasterImage image)
        {
            // This inverts the source reference's own transform. It shifts the source position to
            // the origin, undoes the rotation, then shifts by the base point (70,20). With the
            // source unrotated at (70,20), it is the identity.
            Matrix3d slabToRecord = Matrix3d.Displacement(new Point3d(70, 20, 0) - Point3d.Origin) *
                                    Matrix3d.Rotation(-sourceRotation, Vector3d.ZAxis, Point3d.Origin) *
                                    Matrix3d.Displacement(Point3d.Origin - sourcePosition);
            AssertNear(slabToRecord * slab.Orientation.Origin, image.Orientation.Origin);
            // Multiplying a vector ignores the displacements, so only the rotation acts; adding it
            // to the origin lets the point comparison be reused.
            AssertNear(Point3d.Origin + slabToRecord * slab.Orientation.Xaxis, Point3d.Origin + image.Orientation.Xaxis);
            // However the source moves, the clipped image fills the outline's 50 × 30 box centred
            // on (45,35) in record coordinates.
            AssertNear(new Point3d(20, 20, 0), image.GeometricExtents.MinPoint);
            AssertNear(new Point3d(70, 50, 0), image.GeometricExtents.MaxPoint);
        }

        [Fact]
        public void GetLiveLocationLaysTheSlabUnderTheSourceIntoThePartClippedToItsOutline()
        {
            var (db, slab, source, target, _) = PartOnSlab();

            var shown = Host.Run(Commands.GetLiveLocation);

            Assert.Empty(shown.Captions);
            var (images, ordered) = Record(target);
            RasterImage image = Assert.Single(images);
            // The image comes first in the record, so it is drawn beneath the outline.
            Assert.Same(image, ordered[0]);
            Assert.True(image.IsClipped);
            AssertSlabUnder(source.Position, 0, slab, image);
            Assert.False(slab.IsClipped);
            var modelSpace = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead);
            // The model-space slab stays the only image there and is not clipped.
            Assert.Equal(new[] { slab }, modelSpace.Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<RasterImage>());
            Assert.Equal((0.0, 0.0), (source.Rotation, target.Rotation));

            // An elliptic outline of the same extents: the slab is clipped to it, not to its cut-out.
            (_, slab, source, target, _) = PartOnSlab(new Ellipse(new Point3d(45, 35, 0), Vector3d.ZAxis, new Vector3d(25, 0, 0), 0.6, 0, 2 * Math.PI));
            // An ellipse centred at (45,35) with major radius 25 and ratio 0.6 spans 50 × 30, so
            // the same extent assertions apply.
            Host.Run(Commands.GetLiveLocation);
            AssertSlabUnder(source.Position, 0, slab, Assert.Single(Record(target).Images));
        }

        [Fact]
        public void GetLiveLocationReplacesTheImageWhenTheSourceMovesOrTurnsAndWarnsOffTheSlab()
        {
            var (_, slab, source, target, _) = PartOnSlab();
            Host.Run(Commands.GetLiveLocation);

            source.Position = new Point3d(80, 25, 0);
            Host.Run(Commands.GetLiveLocation);
            // Assert.Single shows the old image was replaced, not added to.
            AssertSlabUnder(source.Position, 0, slab, Assert.Single(Record(target).Images));

            source.Rotation = Math.PI / 6;
            Host.Run(Commands.GetLiveLocation);
            AssertSlabUnder(source.Position, Math.PI / 6, slab, Assert.Single(Record(target).Images));
            Assert.Equal(Math.PI / 6, source.Rotation);

            RasterImage before = Record(target).Images.Single();
            // At (500,500) the source is off the 120 × 80 slab: a warning is shown, and the image
            // and the target's rotation stay as they were.
            source.Position = new Point3d(500, 500, 0);
            target.Rotation = 0.3;
            var shown = Host.Run(Commands.GetLiveLocation);
            Assert.Equal(new[] { "Warning" }, shown.Captions);
            Assert.Equal(0.3, target.Rotation);
            Assert.Same(before, Record(target).Images.Single());
            Assert.False(before.IsErased);
        }
    }
}
