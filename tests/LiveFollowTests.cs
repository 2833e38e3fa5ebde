/*
 * Tests the live-follow behaviour and the drag jig. BlockPositionMonitor's event is wired by
 * reflection to a private handler of Commands, with the private lists and previous position filled
 * in as GetTargets would. Moving the source must lay the slab under its new place into the
 * target's block, while moving the target changes nothing. Further tests cover MoveJig fed typed
 * points, and exactly which changes the monitor reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using static BlocksPattern.Tests.MarbleTests;

namespace BlocksPattern.Tests
{
    /// <summary>The marble following a moved source (DR's monitor) and DragMarble's jig, behind the licence check.</summary>
    public class LiveFollowTests
    {
        [Fact]
        public void AMovedSourceHasTheSlabUnderItsNewPlaceLaidAgainAndAMovedTargetNothing()
        {
            var (_, slab, source, target, commands) = PartOnSlab();
            // As GetTargets joins them: the monitor started, its event handed to the handler, the pairing kept.
            var monitor = new BlockPositionMonitor();
            // The handler is private, so it is found by name and bound to this commands instance
            // with CreateDelegate.
            MethodInfo handler = typeof(Commands).GetMethod("BlockPositionMonitor_BlockPositionChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            monitor.BlockPositionChanged += (EventHandler<BlockPositionChangedEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<BlockPositionChangedEventArgs>), commands, handler);
            monitor.StartMonitoring();
            Field<List<BlockReference>>(commands, "target_BlockReferences_Lst").Add(target);
            Field<List<BlockReference>>(commands, "source_BlockReferences_Lst").Add(source);
            typeof(Commands).GetField("previousPosition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(commands, source.Position);

            // The move runs inside Host.Run so any message box shown by the handler is closed.
            Host.Run(() => source.Position = new Point3d(80, 25, 0));
            RasterImage laid = Assert.Single(Record(target).Images);
            AssertSlabUnder(source.Position, 0, slab, laid);

            Host.Run(() => target.Position = new Point3d(250, 20, 0));
            // The very same image object remains, so moving the target does not relay the slab.
            Assert.Same(laid, Assert.Single(Record(target).Images));
            monitor.StopMonitoring();
        }

        [Fact]
        public void MoveJigDragsTheReferenceToTheTypedPointsWithTheSlabUnderIt()
        {
            var (_, slab, source, target, _) = PartOnSlab();

            // The jig is fed three points and then an empty line; the reference ends at the last
            // point, (80,25).
            Host.Run(() => Assert.Equal(PromptStatus.OK, Application.DocumentManager.MdiActiveDocument.Editor.Drag(new MoveJig(source)).Status),
                "75,22", "75.005,22.005", "80,25", "");

            Assert.Equal(new Point3d(80, 25, 0), source.Position);
            AssertSlabUnder(source.Position, 0, slab, Assert.Single(Record(target).Images));
        }

        [Fact]
        public void TheMonitorReportsOnlyAChangedPositionOrRotationOfABlockReference()
        {
            var (db, _, source, target, _) = PartOnSlab();
            var monitor = new BlockPositionMonitor();
            var reports = new List<BlockPositionChangedEventArgs>();
            monitor.BlockPositionChanged += (s, e) => reports.Add(e);
            monitor.StartMonitoring();

            // A move is reported, an identity transform is not, a rotation is, and a move of
            // another reference is reported for that reference. A line's move is not reported, nor
            // is anything after StopMonitoring.
            source.Position = new Point3d(80, 25, 0);
            source.TransformBy(Matrix3d.Identity);
            source.Rotation = 0.5;
            target.Position = new Point3d(210, 20, 0);
            source.TransformBy(Matrix3d.Identity); // still where it was: the target's move is no move of the source
            var line = (Line)((BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead)).Cast<ObjectId>().Select(id => id.GetObject(OpenMode.ForRead)).OfType<Line>().Single();
            line.TransformBy(Matrix3d.Displacement(new Vector3d(5, 0, 0)));
            monitor.StopMonitoring();
            source.Position = new Point3d(90, 25, 0);

            // The second report carries the previous position (80,25) from the first, so the
            // monitor tracks state per reference between events.
            Assert.Equal(new[]
                {
                    (source, Point3d.Origin, 0.0, new Point3d(80, 25, 0), 0.0),
                    (source, new Point3d(80, 25, 0), 0.0, new Point3d(80, 25, 0), 0.5),
                    (target, Point3d.Origin, 0.0, new Point3d(210, 20, 0), 0.0)
                },
                reports.Select(r => (r.BlockReference, r.PreviousPosition, r.PreviousRotation, r.CurrentPosition, r.CurrentRotation)));
        }

        /// <summary>
        /// Reads a private instance field of Commands by name.
        /// </summary>
        private static T Field<T>(Commands commands, string name) =>
            (T)typeof(Commands).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(commands);
    }
}
