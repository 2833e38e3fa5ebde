/*
 * Drives the CreateBlock command with typed input: a part-number line, then one line of
 * space-separated entity handles. The sample drawing is the input, and the database is read
 * afterwards to check what was built. The first test checks the new block's contents, layer, base
 * point, and what is left in model space. The second checks each refusal message, and that refused
 * input leaves the drawing unchanged.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BlocksPattern.Example;
using Xunit;

namespace BlocksPattern.Tests
{
    public class CreateBlockTests
    {
        [Fact]
        public void CreateBlockTurnsTheSelectedOutlinesIntoATaggedStonePartBlock()
        {
            Database db = Host.NewDrawing().Database;
            Entity[] sample = SampleDrawing.LayOut(db);
            // Index 0 of the sample is the slab image (MarbleTests casts it to RasterImage), 1 the
            // outline, 2 its cut-out and 3 a plain line.
            Entity outline = sample[1], cutOut = sample[2], line = sample[3];
            Commands commands = null;
            Host.Run(() => commands = new Commands());

            // The line is selected along with the outlines so the test can show that a non-outline
            // entity is neither copied nor erased.
            Host.Run(commands.CreateBlock, "P-101", $"{outline.Handle} {cutOut.Handle} {line.Handle}");

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var layer = (LayerTableRecord)tr.GetObject(((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))["A-STONE PARTS"], OpenMode.ForRead);
                Assert.Equal(41, layer.Color.ColorIndex);

                var record = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))["P-101"], OpenMode.ForRead);
                Entity[] parts = record.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToArray();
                // Record order: the copied outline and cut-out first, then the tag text and a
                // solid hatch that the command adds itself.
                Assert.Equal(new[] { "AcDbPolyline", "AcDbCircle", "AcDbMText", "AcDbHatch" }, record.Cast<ObjectId>().Select(id => id.ObjectClass.Name));
                Assert.All(parts.Take(2), p => Assert.Equal("A-STONE PARTS", p.Layer));
                // Extents compared through ToString must match as printed, so the copies sit
                // exactly where the erased originals were.
                Assert.Equal(outline.GeometricExtents.ToString(), parts[0].GeometricExtents.ToString());
                Assert.Equal(cutOut.GeometricExtents.ToString(), parts[1].GeometricExtents.ToString());
                var tag = (MText)parts[2];
                Assert.Equal(("P-101", 1.125), (tag.Contents, tag.TextHeight));
                Assert.Equal("SOLID", ((Hatch)parts[3]).PatternName);
                // The base point equals the reference's position below, so record coordinates
                // coincide with drawing coordinates.
                Assert.Equal(new Point3d(70, 20, 0), record.Origin);

                // The selected outlines are consumed by the block; the plain line stays in model
                // space.
                Assert.True(outline.IsErased && cutOut.IsErased);
                Assert.False(line.IsErased);

                var modelSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                Entity[] placed = modelSpace.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToArray();
                BlockReference reference = placed.OfType<BlockReference>().Single();
                Assert.Equal(("P-101", new Point3d(70, 20, 0), "A-STONE PARTS"), (reference.Name, reference.Position, reference.Layer));
                Hatch cutOutHatch = placed.OfType<Hatch>().Single();
                // An alpha of 127 out of 255 leaves the cut-out's hatch at roughly half opacity
                // over the drawing.
                Assert.Equal(("SOLID", (byte)127), (cutOutHatch.PatternName, cutOutHatch.Transparency.Alpha));
                Assert.Equal(cutOut.GeometricExtents.ToString(), cutOutHatch.GeometricExtents.ToString());
                Assert.Equal(4, placed.Length); // the slab, the line, the reference and the cut-out's hatch
            }
        }

        [Fact]
        public void CreateBlockRefusesAnEmptyOrTakenPartNumberAnEmptySelectionAndOneWithoutOutlines()
        {
            Database db = Host.NewDrawing().Database;
            Entity[] sample = SampleDrawing.LayOut(db);
            Commands commands = null;
            Host.Run(() => commands = new Commands());

            // Each refusal is checked by its message and, where something was selected, by that
            // entity staying unerased.
            Assert.Contains("Empty inputs.", Host.Run(commands.CreateBlock, "", $"{sample[1].Handle}").Output);
            Assert.False(sample[1].IsErased);
            // This call succeeds and takes the name P-1, so the next call with the same name
            // reaches the taken-name check.
            Host.Run(commands.CreateBlock, "P-1", $"{sample[1].Handle}");
            Assert.Contains("Block 'P-1' already exists.", Host.Run(commands.CreateBlock, "P-1", $"{sample[2].Handle}").Output);
            Assert.False(sample[2].IsErased);
            Assert.Contains("No Elements are selected.", Host.Run(commands.CreateBlock, "P-2", "").Output);
            // Only the plain line is selected, and it holds no outline, so a warning is printed
            // and nothing is erased.
            Assert.Contains("Warning: No valid entities are selected", Host.Run(commands.CreateBlock, "P-3", $"{sample[3].Handle}").Output);
            Assert.False(sample[3].IsErased);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Only model space and P-1 exist, so none of the refused calls left a block record
                // behind.
                Assert.Equal(new[] { BlockTableRecord.ModelSpace, "P-1" },
                    blockTable.Cast<ObjectId>().Select(id => ((BlockTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name));
            }
        }
    }
}
