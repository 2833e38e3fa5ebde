using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AshFirebase.Management;
using AshFirebase.Services;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.Windows.Forms.Integration;
using BlocksPattern.Attributes;
using BlocksPattern.Constants;
using BlocksPattern.Singleton;
using AshFirebase.Models;
using BlocksPattern.ExtensionMethods;

using Autodesk.AutoCAD.Colors;
using AshFirebase.Interfaces;
using System.Reflection;
using System.IO;

namespace BlocksPattern
{
    public class Commands
    {
        string _currentPartNumber = null;
        double _TagHeight = 1.125;
        private AuthUser _authUser;
        private readonly FirebaseConfigService _firebaseConfig;
        private readonly IAuthorizationManager _authorizationManager;

        [InternetConnectionCheckAttribute(requireInternetConnection: true)]
        public Commands()
        {
            LoadLibrary("RestSharp.dll");

            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve;
            _authorizationManager = new AuthorizationManager();
            _firebaseConfig = new FirebaseConfigService();
            mDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            mEd = mDoc.Editor;
            mDb = mDoc.Database;

            if (!IsLicensed())
            {
                OpenActivationPage();
                return;
            }

#if !DEBUG
            if (!_authorizationManager.IsUserAuthorized())
            {
                System.Windows.MessageBox.Show("Please login to continue.",
                                               "Authorization Required");
                return;
            }
#endif
        }

        public static BlockReference target_BlockRef;
        private static ObjectId target_BlockRef_ID;
        public static BlockReference source_BlockRef;
        private static ObjectId source_BlockRef_ID;
        private List<BlockReference> target_BlockReferences_Lst = new List<BlockReference>();
        private List<BlockReference> source_BlockReferences_Lst = new List<BlockReference>();
        private BlockPositionMonitor blockPositionMonitor;

        private Point3d previousPosition;
        private double previousRotation;

        public static List<BlockReference> lstOriginalBlockRef;

        private Database mDb;            // database object reference
        private Autodesk.AutoCAD.EditorInput.Editor mEd;            // editor object reference
        private Document mDoc;           // document object reference

        private BlockTableRecord mModelSpace;  // modelspace object reference
        private BlockTable mBlockTable;        // blocktable object reference
        private double? sImageWidth;
        private double? sImageHeight;
        UserInfo _user;


        [CommandMethod("CB")]

        public void CreateBlock()
        {
          
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            TransactionSingleton.Database = db;
            Editor ed = doc.Editor;

            _currentPartNumber = null;
            bool checkIfEntitySelected = false;

            try
            {
                // Request a part number from the user
                PromptStringOptions pso = new PromptStringOptions("\nEnter part number:");
                PromptResult pr = ed.GetString(pso);
                if (pr.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\nPart number input canceled.");
                    return;
                }
                string partNumber = pr.StringResult;

                LayerTable layerTable = TransactionSingleton.CurrentTransaction.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                if (!layerTable.Has(LayerName.StoneParts))
                {
                    layerTable.UpgradeOpen();
                    LayerTableRecord newLayerTableRecord = new LayerTableRecord();
                    newLayerTableRecord.Name = LayerName.StoneParts;
                    newLayerTableRecord.Color = Color.FromColorIndex(ColorMethod.ByAci, ColorForBlocks.Stone);

                    layerTable.Add(newLayerTableRecord);
                    TransactionSingleton.CurrentTransaction.AddNewlyCreatedDBObject(newLayerTableRecord, true);
                }

                BlockTable blkTbl = TransactionSingleton.CurrentTransaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = TransactionSingleton.CurrentTransaction.GetObject(blkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                if (partNumber == string.Empty)
                {
                    ed.WriteMessage("\nEmpty inputs. Please try again with a valid name.");
                    return;
                }

                // Check if a block with the same name already exists
                if (blkTbl.Has(partNumber))
                {
                    ed.WriteMessage($"\nBlock '{partNumber}' already exists. Please choose a different name.");
                    return;
                }

                // Let user select entities for the block
                PromptSelectionResult selRes = ed.GetSelection();
                if (selRes.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\nNo Elements are selected.");
                    return;
                }

                BlockTableRecord newBlockDef = new BlockTableRecord
                {
                    Name = partNumber
                };
                blkTbl.UpgradeOpen();
                ObjectId blockId = blkTbl.Add(newBlockDef);
                TransactionSingleton.CurrentTransaction.AddNewlyCreatedDBObject(newBlockDef, true);

                List<Entity> elementsToBeDeleted = new List<Entity>();
                foreach (SelectedObject sel in selRes.Value)
                {
                    if (sel.ObjectId.ObjectClass.Name == "AcDbPolyline"
                        || sel.ObjectId.ObjectClass.Name == "AcDbCircle"
                        || sel.ObjectId.ObjectClass.Name == "AcDbArc"
                        || sel.ObjectId.ObjectClass.Name == "AcDbEllipse")
                    {
                        checkIfEntitySelected = true;

                        Entity entity = TransactionSingleton.CurrentTransaction.GetObject(sel.ObjectId, OpenMode.ForWrite) as Entity;

                        if (entity != null)
                        {
                            Entity clonedEntity = entity.Clone() as Entity;
                            clonedEntity.Layer = LayerName.StoneParts;
                            newBlockDef.AppendEntity(clonedEntity);
                            TransactionSingleton.CurrentTransaction.AddNewlyCreatedDBObject(clonedEntity, true);

                            elementsToBeDeleted.Add(entity);
                        }
                    }
                }
                if (!checkIfEntitySelected)
                {
                    ed.WriteMessage("\nWarning: No valid entities are selected");
                    TransactionSingleton.Abort();
                    return;
                }

                if (elementsToBeDeleted.Count > 0)
                    DeleteOriginalElements(elementsToBeDeleted, db);


                Point3d lowerRightCornerPoint;
                lowerRightCornerPoint = GetLowerRightCornerPoint_From_BlockDefinition(TransactionSingleton.CurrentTransaction, newBlockDef);

                Point3d midPoint;
                midPoint = GetMidPoint_From_BlockDefinition(TransactionSingleton.CurrentTransaction, newBlockDef);

                newBlockDef.Origin = lowerRightCornerPoint;

                CreatePartNumberTag(checkIfEntitySelected, partNumber, TransactionSingleton.CurrentTransaction, newBlockDef, midPoint);

                double scale = 1.0;
                BlockReference newBlockRef = new BlockReference(lowerRightCornerPoint, blockId);
                newBlockRef.ScaleFactors = new Scale3d(scale);
                newBlockRef.Layer = LayerName.StoneParts;

                modelSpace.AppendEntity(newBlockRef);
                TransactionSingleton.CurrentTransaction.AddNewlyCreatedDBObject(newBlockRef, true);

                if (!checkIfEntitySelected)
                {
                    ed.WriteMessage("\nWarning: No valid entities are selected");
                    TransactionSingleton.Abort();
                }
                else
                {
                    TransactionSingleton.Commit();

                    modelSpace = TransactionSingleton.CurrentTransaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;


                    Entity largestEntity = GetEntityWithLargestArea(newBlockRef);

                    List<Entity> entities = newBlockRef.GetEntities();

                    foreach (var entity in entities)
                    {
                        double area = GetEntityArea(entity);

                        // Filter to get only closed entities with valid area
                        if (area > 0 && !area.Equals(GetEntityArea(largestEntity)))
                        {
                            if (entity.IsInsideExtents(largestEntity.GeometricExtents))
                            {
                                Entity clonedEntity = entity.Clone() as Entity;

                                if (clonedEntity != null)
                                {
                                    ObjectId clonedEntityId = modelSpace.AppendEntity(clonedEntity);
                                    TransactionSingleton.CurrentTransaction.AddNewlyCreatedDBObject(clonedEntity, true);

                                    Hatch hatch = new Hatch();
                                    hatch.SetDatabaseDefaults();
                                    hatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
                                    hatch.AppendLoop(HatchLoopTypes.Default, new ObjectIdCollection { clonedEntityId });
                                    modelSpace.AppendEntity(hatch);
                                    TransactionSingleton.CurrentTransaction.AddNewlyCreatedDBObject(hatch, true);

                                    clonedEntity.Erase();

                                    hatch.Associative = true;

                                    // Set the transparency value 
                                    Transparency transparency = new Transparency(127);
                                    hatch.Transparency = transparency;

                                    hatch.EvaluateHatch(true);
                                }
                            }
                        }
                    }

                    TransactionSingleton.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                ed.WriteMessage("\nError: " + ex.Message);
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nError: " + ex.Message);
            }
        }

        [CommandMethod("DR")]
        public void GetTargets()
        {
            if (!IsLicensed())
            {
                OpenActivationPage();
                return;
            }
#if !DEBUG
            if (!_authorizationManager.IsUserAuthorized())
            {
                System.Windows.MessageBox.Show("Please login to continue.",
                                               "Authorization Required");
                return;
            }
#endif

            target_BlockReferences_Lst.Clear();
            source_BlockReferences_Lst.Clear();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            TransactionSingleton.Database = db;

            blockPositionMonitor = new BlockPositionMonitor();
            blockPositionMonitor.BlockPositionChanged += BlockPositionMonitor_BlockPositionChanged;
            blockPositionMonitor.StartMonitoring();

            ed.WriteMessage("\nPlease select the Target Block...");
            PromptSelectionResult psrTarget = ed.GetSelection();

            if (psrTarget.Status != PromptStatus.OK)
            {
                ed.WriteMessage("\nNo block references selected.");
                return;
            }

            BlockTable bt = TransactionSingleton.CurrentTransaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = TransactionSingleton.CurrentTransaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

            foreach (SelectedObject sel in psrTarget.Value)
            {
                if (sel.ObjectId.ObjectClass.Name == "AcDbBlockReference")
                {
                    target_BlockRef = TransactionSingleton.CurrentTransaction.GetObject(sel.ObjectId, OpenMode.ForWrite) as BlockReference;
                    target_BlockReferences_Lst.Add(target_BlockRef);

                    target_BlockRef_ID = target_BlockRef.ObjectId;
                }
            }

            ed.WriteMessage("\nPlease select the Source Block...");
            PromptSelectionResult psrSource = ed.GetSelection();

            if (psrSource.Status != PromptStatus.OK)
            {
                ed.WriteMessage("\nNo block references selected.");
                return;
            }

            bt = TransactionSingleton.CurrentTransaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            ms = TransactionSingleton.CurrentTransaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

            foreach (SelectedObject sel in psrSource.Value)
            {
                if (sel.ObjectId.ObjectClass.Name == "AcDbBlockReference")
                {
                    source_BlockRef = TransactionSingleton.CurrentTransaction.GetObject(sel.ObjectId, OpenMode.ForRead) as BlockReference;
                    source_BlockReferences_Lst.Add(source_BlockRef);

                    source_BlockRef_ID = source_BlockRef.ObjectId;
                    previousPosition = source_BlockRef.Position;
                    previousRotation = source_BlockRef.Rotation;
                }
            }

            bool areDistinct = true;
            foreach (var sourceRef in source_BlockReferences_Lst)
            {
                foreach (var targetRef in target_BlockReferences_Lst)
                {
                    if (sourceRef.Id == targetRef.Id)
                    {
                        MessageBox.Show("Don't Choose the same blocks for the targets and sources.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        areDistinct = false; break;
                    }
                }
                if (areDistinct == false) break;
            }

            if (areDistinct)
            {
                foreach (var item in source_BlockReferences_Lst)
                {
                    try
                    {
                        source_BlockRef_ID = item.Id;
                        source_BlockRef = TransactionSingleton.CurrentTransaction.GetObject(source_BlockRef_ID, OpenMode.ForWrite) as BlockReference;

                        target_BlockRef_ID = target_BlockReferences_Lst.FirstOrDefault(block => block.Name == source_BlockRef.Name).Id;
                        GetLiveLocation();
                    }
                    catch (System.Exception ex)
                    {
                        ed.WriteMessage("\nError: " + ex.Message);
                    }
                }
                ed.Regen();    // Regen the UI
            }
        }


        [CommandMethod("DragMarble")]
        public void DragMarble()
        {
            if (!IsLicensed()) { OpenActivationPage(); return; }

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            TransactionSingleton.Database = db;

            PromptEntityOptions peo = new PromptEntityOptions("\nSelect a block reference:");
            peo.SetRejectMessage("\nThat's not a block reference.");
            peo.AddAllowedClass(typeof(BlockReference), true);

            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
                return;

            BlockReference blockRef = (BlockReference)TransactionSingleton.CurrentTransaction
                                            .GetObject(per.ObjectId, OpenMode.ForWrite);

            MoveJig jig = new MoveJig(blockRef);
            ed.Drag(jig);
        }

        public static void GetLiveLocation()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;


            try
            {
                target_BlockRef = TransactionSingleton.CurrentTransaction.GetObject(target_BlockRef_ID, OpenMode.ForWrite) as BlockReference;
                source_BlockRef = TransactionSingleton.CurrentTransaction.GetObject(source_BlockRef_ID, OpenMode.ForWrite) as BlockReference;

                double originalTargetRotation = target_BlockRef.Rotation;
                double originalSourceRotation = source_BlockRef.Rotation;
             
                target_BlockRef.Rotation = 0;

                List<RasterImage> rasterImages = GetImagesWithinBlockBounds(source_BlockRef);
                if (rasterImages.Count == 0)
                {
                    target_BlockRef.Rotation = originalTargetRotation;
                    MessageBox.Show("The Source Block doesn't contain image around it, please make sure you select Source block correctly.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                List<RasterImage> allImages = GetImagesFromBlock(source_BlockRef.Id, TransactionSingleton.CurrentTransaction);

                // Loop through the other images to delete from the block
                foreach (var item in allImages)
                {
                    Entity ent = TransactionSingleton.CurrentTransaction.GetObject(item.ObjectId, OpenMode.ForWrite) as Entity;
                    ent.Erase();
                }

                try
                {
                    BlockTable btbl = TransactionSingleton.CurrentTransaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = TransactionSingleton.CurrentTransaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;


                    if (rasterImages.Count > 0)
                    {
                        foreach (var image in rasterImages)
                        {
                            try
                            {

                                // Handle the positioning of the cloned image
                                RasterImage resultImage = GetClippedImage(TransactionSingleton.CurrentTransaction, source_BlockRef, image);

                                RasterImage customCloneImage = CloneImage(resultImage, TransactionSingleton.CurrentTransaction);

                                // Send the cloned image to back
                                SendToBack(TransactionSingleton.CurrentTransaction, ms, customCloneImage);

                                // Add the resultImage to the target block reference at the origin
                                AddEntityToBlockReference(target_BlockRef.Id, customCloneImage, TransactionSingleton.CurrentTransaction);
                           
                                
                                
                                resultImage.SetClipBoundaryToWholeImage();
                                customCloneImage.Erase();
                            }
                            catch
                            {
                                throw;
                            }
                        }




                        target_BlockRef.Rotation = originalTargetRotation;
                        source_BlockRef.Rotation = originalSourceRotation;

                        TransactionSingleton.Commit();

                    }
                }
                catch (System.Exception ex)
                {
                    TransactionSingleton.Abort();
                    ed.WriteMessage("\nError: " + ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                TransactionSingleton.Abort();
                ed.WriteMessage("\nError: " + ex.Message);
            }
        }

        private void DeleteOriginalElements(List<Entity> elementsToBeDeleted, Database db)
        {
            if (elementsToBeDeleted == null) { throw new ArgumentNullException("elementsToBeDeleted"); }
            foreach (Entity entity in elementsToBeDeleted)
            {
                if (entity != null && !entity.IsErased)
                {
                    entity.Erase();
                }
            }
        }

        private void BlockPositionMonitor_BlockPositionChanged(object sender, BlockPositionChangedEventArgs e)
        {
            if (target_BlockReferences_Lst.Count > 0)
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                try
                {

                    if (target_BlockReferences_Lst.FirstOrDefault(block => block.Id == e.BlockReference.ObjectId) == null
                        && source_BlockReferences_Lst.FirstOrDefault(block => block.Id == e.BlockReference.ObjectId) == null)
                    {
                        return;
                    }

                    if (target_BlockReferences_Lst.FirstOrDefault(block => block.Id == e.BlockReference.ObjectId) == null)
                    {
                        source_BlockRef_ID = e.BlockReference.ObjectId;
                        source_BlockRef = TransactionSingleton.CurrentTransaction.GetObject(source_BlockRef_ID, OpenMode.ForWrite) as BlockReference;
                        target_BlockRef_ID = target_BlockReferences_Lst.FirstOrDefault(block => block.Name == source_BlockRef.Name).Id;


                        if (e.BlockReference.ObjectId == source_BlockRef_ID)
                        {
                            if (e.CurrentPosition != previousPosition || e.CurrentRotation != previousRotation)
                            {
                                GetLiveLocation();
                                ed.Regen();
                                previousPosition = e.CurrentPosition;
                                previousRotation = e.CurrentRotation;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ed.WriteMessage("\nError: " + ex.Message);
                }
            }
        }

        private static void HandleError(Editor ed, System.Exception ex)
        {
        }

        private static void ResetOriginalBlock()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            try
            {


                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    target_BlockRef = trans.GetObject(target_BlockRef_ID, OpenMode.ForWrite) as BlockReference;
                    target_BlockRef.TransformBy(Matrix3d.Rotation(-target_BlockRef.Rotation, Vector3d.ZAxis, target_BlockRef.Position));

                    trans.Commit();
                }
            }
            catch
            {
            }
        }

        private static RasterImage GetClippedImage(Transaction tr, BlockReference blockRef, RasterImage image)
        {
            DBObjectCollection originalElements = new DBObjectCollection();
            blockRef.Explode(originalElements);
            foreach (DBObject dbObject in originalElements) dbObject.Dispose();
            RasterImage modifiedImage = new RasterImage();

            // Explode the block reference into its constituent entities
            Entity entityWithLargestArea = GetEntityWithLargestArea(blockRef);

            if (entityWithLargestArea != null)
            {
                if (entityWithLargestArea is Polyline)
                {
                    modifiedImage = SetRasterImageClipBoundary(image, entityWithLargestArea as Polyline, tr);
                }
                else if (entityWithLargestArea is Circle)
                {
                    modifiedImage = SetRasterImageClipBoundary(image, entityWithLargestArea as Circle, tr);
                }
                else if (entityWithLargestArea is Ellipse)
                {
                    modifiedImage = SetRasterImageClipBoundary(image, entityWithLargestArea as Ellipse, tr);
                }
                else
                {
                    modifiedImage = null;
                }

                entityWithLargestArea.Dispose();
                return modifiedImage;
            }
            return null;
        }

        private Point3d GetEntityPosition(Entity entity)
        {
            if (entity is Polyline polyline)
            {
                return polyline.Bounds.Value.MinPoint;
            }
            else if (entity is Circle circle)
            {
                return circle.Bounds.Value.MinPoint;
            }
            else if (entity is MText mtext)
            {
                return mtext.Bounds.Value.MinPoint;
            }
            else if (entity is Hatch hatch)
            {
                return hatch.Bounds.Value.MinPoint;
            }
            else if (entity is Arc arc)
            {
                return arc.Bounds.Value.MinPoint;
            }
            return new Point3d(0, 0, 0);
        }

        private RasterImage RotateImage(RasterImage image, double angle, Point3d position, Transaction tr)
        {
            RasterImage rotatedImage = image.Clone() as RasterImage;
            rotatedImage.TransformBy(Matrix3d.Rotation(angle, Vector3d.ZAxis, position));

            if (!rotatedImage.IsWriteEnabled)
            {
                rotatedImage.UpgradeOpen();
            }

            if (!rotatedImage.IsNewObject)
            {
                tr.AddNewlyCreatedDBObject(rotatedImage, true);
            }

            // Request a flush to update the display
            tr.TransactionManager.QueueForGraphicsFlush();

            return rotatedImage;
        }

        private static List<RasterImage> GetImagesFromBlock(ObjectId blockRefId, Transaction tr)
        {
            List<RasterImage> images = new List<RasterImage>();

            BlockReference blockRef = tr.GetObject(blockRefId, OpenMode.ForWrite) as BlockReference;
            if (blockRef != null)
            {
                // Get the block table record of the block definition
                BlockTableRecord btr = tr.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord;
                if (btr != null)
                {
                    // Iterate over the entities in the block definition
                    foreach (ObjectId entId in btr)
                    {
                        Entity ent = tr.GetObject(entId, OpenMode.ForWrite) as Entity;
                        if (ent is RasterImage)
                        {
                            images.Add(ent as RasterImage);
                        }
                    }
                }
            }
            return images;
        }

        private static void AddEntityToBlockReference(ObjectId blockRefId, Autodesk.AutoCAD.DatabaseServices.Entity newEntity, Transaction tr)
        {
            BlockReference blockRef = tr.GetObject(blockRefId, OpenMode.ForWrite) as BlockReference;
            if (blockRef != null)
            {
                BlockTableRecord btr = tr.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord;
                if (btr != null)
                {
                    DeleteOldImagesFromBlock(tr, btr);

                    RasterImage originalImage = newEntity as RasterImage;

                    // Perform unified alignment logic
                    originalImage = AlignImageWithBlock(originalImage);

                    RasterImage newImage = originalImage.Clone() as RasterImage;

                    Point3d newEntityBase_Point = new Point3d(newImage.Bounds.Value.MinPoint.X,
                                                              newImage.Bounds.Value.MinPoint.Y,
                                                              newImage.Bounds.Value.MinPoint.Z);

                    // Use BlockRef_Midpoint_Point as the pasting point
                    Point3d blockMid = GetMidPoint_From_BlockDefinition(tr, btr);

                    Point3d pastingPoint = new Point3d(
                        blockMid.X - ((blockRef.Bounds.Value.MinPoint.X - newEntityBase_Point.X) + MyExtensions.GetWidth(blockRef) / 2),
                        blockMid.Y - ((blockRef.Bounds.Value.MinPoint.Y - newEntityBase_Point.Y) + MyExtensions.GetLength(blockRef) / 2),
                        blockMid.Z - ((blockRef.Bounds.Value.MinPoint.Z - newEntityBase_Point.Z))
                    );

                    Vector3d moveTo = pastingPoint - newEntityBase_Point;

                    newImage.TransformBy(Matrix3d.Displacement(moveTo));


                    

                    if (newImage != null)
                    {
                        btr.AppendEntity(newImage);
                        tr.AddNewlyCreatedDBObject(newImage, true);

                        // Make sure the image appears as the bottom-most entity in the drawing
                        SendToBack(tr, btr, newImage);

                        // Mark the block reference as modified
                        blockRef.RecordGraphicsModified(true);
                    }
                }
            }
        }

        private static RasterImage AlignImageWithBlock(RasterImage tempImg)
        {
            // Calculate the displacement vector
            Vector3d displacement = target_BlockRef.Position - source_BlockRef.Position;

            // Apply the displacement transformation to the tempImg
            tempImg.TransformBy(Matrix3d.Displacement(displacement));

            // Calculate the rotation matrix to align the rotation of blockRef with sourceBlockRef
            double correctiveRotation = -source_BlockRef.Rotation;

            // Apply the rotation transformation to the tempImg
            tempImg.TransformBy(Matrix3d.Rotation(correctiveRotation, Vector3d.ZAxis, target_BlockRef.Position));

            return tempImg;
        }

        private static void DeleteOldImagesFromBlock(Transaction tr, BlockTableRecord btr)
        {
            foreach (ObjectId entId in btr)
            {
                Entity ent = tr.GetObject(entId, OpenMode.ForWrite) as Entity;
                if (ent is RasterImage)
                {
                    ent.Erase();
                }
            }
        }

        private static double GetEntityArea(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            double area = 0.0;

            if (entity is Polyline polyline)
            {
                area = Math.Abs(polyline.Area);
            }
            else if (entity is Circle circle)
            {
                area = Math.Abs(circle.Area);
            }
            else if (entity is Ellipse ellipse)
            {
                area = Math.Abs(ellipse.Area);
            }

            return area;
        }

        private static Entity GetEntityWithLargestArea(BlockReference blockRef)
        {
            double largestArea = double.MinValue;
            Entity largestAreaEntity = null;
            DBObjectCollection entityCollection = new DBObjectCollection();
            blockRef.Explode(entityCollection);

            foreach (Entity entity in entityCollection)
            {
                double entityArea = GetEntityArea(entity);
                if (entityArea > largestArea)
                {
                    largestArea = entityArea;
                    largestAreaEntity = entity;
                }
            }

            foreach (Entity entity in entityCollection) if (entity != largestAreaEntity) entity.Dispose();

            return largestAreaEntity;
        }

        private double ConvertRadianToDegree(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        Point3dCollection ConvertTo3d(Point2dCollection points)
        {
            Point3dCollection points3d = new Point3dCollection();
            foreach (Point2d p in points)
            {
                points3d.Add(new Point3d(p.X, p.Y, 0));
            }
            return points3d;
        }

        private void CreatePartNumberTag(bool checkIfEntitySelected, string partNumber, Transaction tr, BlockTableRecord newBlockDef, Point3d midPoint)
        {
            // Apply tag only if it's not already applied
            if (_currentPartNumber == null && checkIfEntitySelected)
            {
                _currentPartNumber = partNumber;

                MText mText = new MText
                {
                    Layer = LayerName.StoneParts,
                    Contents = partNumber,
                    Location = midPoint,
                    TextHeight = _TagHeight
                };

                newBlockDef.AppendEntity(mText);
                tr.AddNewlyCreatedDBObject(mText, true);

                Point3d point1 = new Point3d(midPoint.X - 0.7, midPoint.Y - 1.2, 0);
                Point3d point2 = new Point3d(midPoint.X - 0.7 + 0.1, midPoint.Y - 1.2, 0);

                Point3d point3 = new Point3d(midPoint.X - 0.7 + 0.1, midPoint.Y, 0);
                Point3d point4 = new Point3d(midPoint.X - 0.7 + 0.45, midPoint.Y, 0);

                Point3d point5 = new Point3d(midPoint.X - 0.7, midPoint.Y + 0.5, 0);

                Point3d point6 = new Point3d(midPoint.X - 0.7 - 0.45, midPoint.Y, 0);
                Point3d point7 = new Point3d(midPoint.X - 0.7 - 0.1, midPoint.Y, 0);

                Point3d point8 = new Point3d(midPoint.X - 0.7 - 0.1, midPoint.Y - 1.2, 0);
                Point3d point9 = new Point3d(midPoint.X - 0.7, midPoint.Y - 1.2, 0);

                Polyline polyline = new Polyline();
                polyline.AddVertexAt(0, new Point2d(point1.X, point1.Y), 0, 0, 0);
                polyline.AddVertexAt(1, new Point2d(point2.X, point2.Y), 0, 0, 0);
                polyline.AddVertexAt(2, new Point2d(point3.X, point3.Y), 0, 0, 0);
                polyline.AddVertexAt(3, new Point2d(point4.X, point4.Y), 0, 0, 0);

                polyline.AddVertexAt(4, new Point2d(point5.X, point5.Y), 0, 0, 0);

                polyline.AddVertexAt(5, new Point2d(point6.X, point6.Y), 0, 0, 0);
                polyline.AddVertexAt(6, new Point2d(point7.X, point7.Y), 0, 0, 0);

                polyline.AddVertexAt(7, new Point2d(point8.X, point8.Y), 0, 0, 0);
                polyline.AddVertexAt(8, new Point2d(point9.X, point9.Y), 0, 0, 0);

                polyline.Closed = true;

                ObjectId plineId = newBlockDef.AppendEntity(polyline);
                tr.AddNewlyCreatedDBObject(polyline, true);

                Hatch hatch = new Hatch
                {
                    Layer = LayerName.StoneParts
                };
                hatch.SetDatabaseDefaults();
                hatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
                hatch.AppendLoop(HatchLoopTypes.Default, new ObjectIdCollection { plineId });
                newBlockDef.AppendEntity(hatch);
                tr.AddNewlyCreatedDBObject(hatch, true);

                // Get the polyline entity from the block and erase it
                Entity plineEntity = tr.GetObject(plineId, OpenMode.ForWrite) as Entity;
                plineEntity.Erase();

                hatch.Associative = true;
                hatch.EvaluateHatch(true);
            }
        }

        private static void SendToBack(Transaction transaction, BlockTableRecord btr, RasterImage image)
        {
            DrawOrderTable dro = (DrawOrderTable)transaction.GetObject(btr.DrawOrderTableId, OpenMode.ForWrite);
            ObjectIdCollection ids = new ObjectIdCollection();
            ids.Add(image.Id);

            dro.MoveToBottom(ids);
        }

        private static Point3d GetMidPoint_From_BlockDefinition(Transaction tr, BlockTableRecord newBlockDef)
        {
            Point3d minPoint = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Point3d maxPoint = new Point3d(double.MinValue, double.MinValue, double.MinValue);

            foreach (ObjectId id in newBlockDef)
            {
                Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (ent != null)
                {
                    Extents3d extents = ent.GeometricExtents;
                    minPoint = new Point3d(
                        Math.Min(minPoint.X, extents.MinPoint.X),
                        Math.Min(minPoint.Y, extents.MinPoint.Y),
                        Math.Min(minPoint.Z, extents.MinPoint.Z)
                    );
                    maxPoint = new Point3d(
                        Math.Max(maxPoint.X, extents.MaxPoint.X),
                        Math.Max(maxPoint.Y, extents.MaxPoint.Y),
                        Math.Max(maxPoint.Z, extents.MaxPoint.Z)
                    );
                }
            }

            return new Point3d(
                  (maxPoint.X + minPoint.X) / 2,
                  (maxPoint.Y + minPoint.Y) / 2,
                  (maxPoint.Z + minPoint.Z) / 2
              );
        }

        private Point3d GetLowerRightCornerPoint_From_BlockDefinition(Transaction tr, BlockTableRecord newBlockDef)
        {
            Point3d point = new Point3d(0, 0, 0);
            bool isPointSet = false;

            foreach (ObjectId id in newBlockDef)
            {
                Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (ent != null)
                {
                    Extents3d extents = ent.GeometricExtents;

                    if (!isPointSet) point = new Point3d(extents.MaxPoint.X, point.Y, 0);
                    else if (extents.MaxPoint.X > point.X) point = new Point3d(extents.MaxPoint.X, point.Y, 0);

                    if (!isPointSet) point = new Point3d(point.X, extents.MinPoint.Y, 0);
                    else if (extents.MinPoint.Y < point.Y) point = new Point3d(point.X, extents.MinPoint.Y, 0);
                    isPointSet = true;
                }
            }
            return point;
        }

        private static RasterImage CloneImage(RasterImage clippedImage, Transaction tr)
        {

            Database db = clippedImage.Database;
            RasterImage newImage = clippedImage.Clone() as RasterImage;

            // Check if clone operation was successful
            if (newImage == null)
                return newImage;
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            // Add clipped image to the database
            if (ms != null)
            {
                ms.AppendEntity(newImage);
                tr.AddNewlyCreatedDBObject(newImage, true);
            }
            return newImage;
        }

        private RasterImage CopyAndPlaceClippedImage_MidPoint(RasterImage clippedImage, Point3d insertionPoint, Transaction tr)
        {

            Database db = clippedImage.Database;
            RasterImage newImage = clippedImage.Clone() as RasterImage;

            // Check if clone operation was successful
            if (newImage == null)
                return newImage;

            Vector3d displacement = MyExtensions.GetMidPoint(source_BlockRef) - MyExtensions.GetMidPoint(newImage);

            // Transform the newImage by the displacement vector
            newImage.TransformBy(Matrix3d.Displacement(displacement));

            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            // Add clipped image to the database
            if (ms != null)
            {
                ms.AppendEntity(newImage);
                tr.AddNewlyCreatedDBObject(newImage, true);
            }

            return newImage;
        }

        private static void CheckIfImageCorrect(RasterImage clippedImage)
        {
            Database db = clippedImage.Database;
            
            using (Transaction transWork = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = transWork.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = transWork.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                RasterImage clonedImage = clippedImage.Clone() as RasterImage;
                Point3d pos = clonedImage.Position;

                Vector3d displacement = new Vector3d(-pos.X, -pos.Y,0);

                ms.AppendEntity(clonedImage);
                transWork.AddNewlyCreatedDBObject(clonedImage, true);

                transWork.Commit();
            }
        }

        private RasterImage CopyAndPlaceClippedImage(RasterImage clippedImage, Point3d insertionPoint, Transaction tr)
        {

            Database db = clippedImage.Database;
         
            RasterImage newImage = clippedImage.Clone() as RasterImage;

            // Check if clone operation was successful
            if (newImage == null)
                return newImage;

            Point2dCollection pos = newImage.GetClipBoundary();

            Point3dCollection points = new Point3dCollection();
            points.Add(newImage.Bounds.Value.MaxPoint);
            points.Add(newImage.Bounds.Value.MaxPoint);

            Point3d newImageLowerLeftPoint = GetLowerLeftPoint(points);

            Vector3d displacement = insertionPoint - newImageLowerLeftPoint;

            // Transform the newImage by the displacement vector
            newImage.TransformBy(Matrix3d.Displacement(displacement));


            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;


            // Add clipped image to the database
            if (ms != null)
            {
                ms.AppendEntity(newImage);
                tr.AddNewlyCreatedDBObject(newImage, true);
            }

            return newImage;
        }


        private Point3d GetLowerLeftPoint(Point3dCollection points)
        {
            if (points == null || points.Count == 0)
                throw new ArgumentException("Point collection is empty or null.");

            // Initialize with the first point
            Point3d lowerLeft = points[0];
 
            // Compare each point to find the lower left point
            foreach (Point3d point in points)
            {
                if (point.X < lowerLeft.X)
                    lowerLeft = new Autodesk.AutoCAD.Geometry.Point3d(point.X, lowerLeft.Y, 0);
                if (point.Y < lowerLeft.Y)
                    lowerLeft = new Point3d(lowerLeft.X, point.Y, 0);
            }

            return new Point3d(lowerLeft.X, lowerLeft.Y, 0 );
        }

        private Autodesk.AutoCAD.Geometry.Point3d GetLowerRightPoint(Autodesk.AutoCAD.Geometry.Point2dCollection points)
        {
            if (points == null || points.Count == 0)
                throw new System.ArgumentException("Point collection is empty or null.");

            // Initialize with the first point
            Autodesk.AutoCAD.Geometry.Point2d lowerRight = points[0];

            // Compare each point to find the lower right point
            foreach (Autodesk.AutoCAD.Geometry.Point2d point in points)
            {
                if (point.X > lowerRight.X)
                    lowerRight = new Autodesk.AutoCAD.Geometry.Point2d(point.X, lowerRight.Y);
                if (point.Y < lowerRight.Y)
                    lowerRight = new Autodesk.AutoCAD.Geometry.Point2d(lowerRight.X, point.Y);
            }

            return new Autodesk.AutoCAD.Geometry.Point3d(lowerRight.X, lowerRight.Y, 0);
        }

        private void SetImagePosition(Autodesk.AutoCAD.DatabaseServices.ObjectId imageId, Autodesk.AutoCAD.Geometry.Point3d newPosition)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                RasterImage image = tr.GetObject(imageId, OpenMode.ForWrite) as RasterImage;
                if (image != null)
                {
                    Point3d currentPosition = image.Position;
                    Vector3d displacement = new Vector3d(
                        newPosition.X - currentPosition.X,
                        newPosition.Y - currentPosition.Y,
                        0
                    );

                    Matrix3d matrix = Matrix3d.Displacement(displacement);
                    image.TransformBy(matrix);
                }
                tr.Commit();
            }
        }

        private static List<RasterImage> GetImagesWithinBlockBounds(BlockReference blockRef)
        {
            List<RasterImage> result = new List<RasterImage>();
            BlockTableRecord btr = TransactionSingleton.CurrentTransaction.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

            Point3d blockRefMinExtents = blockRef.Bounds.Value.MinPoint;
            Point3d blockRefMaxExtents = blockRef.Bounds.Value.MaxPoint;

            List<RasterImage> rasterImages = GetAllRasterImages();

            foreach (RasterImage image in rasterImages)
            {
                Point3d imageMinExtents = image.Bounds.Value.MinPoint;
                Point3d imageMaxExtents = image.Bounds.Value.MaxPoint;

                bool isWithinBounds = IsBoundingBoxContained(blockRefMinExtents,
                                                             blockRefMaxExtents,
                                                             imageMinExtents,
                                                             imageMaxExtents,
                                                             10.0);
                if (isWithinBounds)
                {
                    result.Add(image);
                    break; // Exit the loop early
                }
            }

            return result;
        }

        private static bool IsBoundingBoxContained(Point3d blockRef_minPoint, Point3d blockRef_maxPoint, Point3d img_minPoint, Point3d img_maxPoint, double tolerance)
        {
            return blockRef_minPoint.X >= img_minPoint.X - tolerance &&
                   blockRef_minPoint.Y >= img_minPoint.Y - tolerance &&
                   blockRef_maxPoint.X <= img_maxPoint.X + tolerance &&
                   blockRef_maxPoint.Y <= img_maxPoint.Y + tolerance;
        }

        private static List<Autodesk.AutoCAD.DatabaseServices.RasterImage> GetAllRasterImages()
        {
            List<Autodesk.AutoCAD.DatabaseServices.RasterImage> rasterImages = new List<Autodesk.AutoCAD.DatabaseServices.RasterImage>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            BlockTable bt = TransactionSingleton.CurrentTransaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = TransactionSingleton.CurrentTransaction.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

            // Check the model space
            foreach (ObjectId id in ms)
            {
                Entity entity = TransactionSingleton.CurrentTransaction.GetObject(id, OpenMode.ForRead) as Entity;

                if (entity is RasterImage)
                {
                    rasterImages.Add(entity as RasterImage);
                }
            }


            // Check each layout space (If needed)
            foreach (ObjectId idBTR in bt)
            {
                if (idBTR != ms.ObjectId && ((BlockTableRecord)TransactionSingleton.CurrentTransaction.GetObject(idBTR, OpenMode.ForRead)).IsLayout)
                {
                    BlockTableRecord layoutBTR = TransactionSingleton.CurrentTransaction.GetObject(idBTR, OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId id in layoutBTR)
                    {
                        Entity entity = TransactionSingleton.CurrentTransaction.GetObject(id, OpenMode.ForRead) as Entity;

                        if (entity is RasterImage)
                        {
                            rasterImages.Add(entity as RasterImage);
                        }
                    }
                }
            }

            return rasterImages;
        }

        private static RasterImage SetRasterImageClipBoundary(RasterImage image, Polyline polyline, Transaction tr)
        {
            ObjectId id = image.ObjectId;

            RasterImage imageToUpgrade = tr.GetObject(id, OpenMode.ForWrite) as RasterImage;

            double elevation = polyline.Elevation;

            ArcToSegments(polyline, 0.1);

            Point2dCollection clipBoundary = new Point2dCollection();


            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                Point2d point = polyline.GetPoint2dAt(i);

                clipBoundary.Add(point); 
            }

            clipBoundary.Add(clipBoundary[0]);

            // Convert the boundary from model space to image pixel space
            Matrix3d mtx = imageToUpgrade.PixelToModelTransform;
            mtx = mtx.Inverse();
            for (int i = 0; i < clipBoundary.Count; i++)
            {
                Point3d tempPoint = new Point3d(clipBoundary[i].X, clipBoundary[i].Y, elevation);
                tempPoint = tempPoint.TransformBy(mtx);

                clipBoundary[i] = new Point2d(tempPoint.X, tempPoint.Y);
            }

            imageToUpgrade.SetClipBoundary(ClipBoundaryType.Poly, clipBoundary);


            imageToUpgrade.ShowImage = true;

            return imageToUpgrade;
        }

        private static RasterImage SetRasterImageClipBoundary(RasterImage image, Circle circle, Transaction tr)
        {
            ObjectId id = image.ObjectId;

            RasterImage imageToUpgrade = tr.GetObject(id, OpenMode.ForWrite) as RasterImage;

            Point3d circleCenter = circle.Center;
            double circleRadius = circle.Radius;

            Matrix3d mtx = imageToUpgrade.PixelToModelTransform;
            mtx = mtx.Inverse();

            Point2dCollection clipBoundary = new Point2dCollection();

            // Convert circle boundary path to RasterImage clip boundary
            for (int i = 0; i < 360; i++)
            {
                double angle = i * Math.PI / 180.0;
                double x = circleCenter.X + circleRadius * Math.Cos(angle);
                double y = circleCenter.Y + circleRadius * Math.Sin(angle);
                Point3d tempPoint = new Point3d(x, y, 0);
                tempPoint = tempPoint.TransformBy(mtx);
                clipBoundary.Add(new Point2d(tempPoint.X, tempPoint.Y));
            }

            clipBoundary.Add(clipBoundary[0]);

            imageToUpgrade.SetClipBoundary(ClipBoundaryType.Poly, clipBoundary);

        

            imageToUpgrade.ShowImage = true;

            return imageToUpgrade;
        }

        private static RasterImage SetRasterImageClipBoundary(RasterImage image, Ellipse ellipse, Transaction tr)
        {
            ObjectId id = image.ObjectId;

            RasterImage imageToUpgrade = tr.GetObject(id, OpenMode.ForWrite) as RasterImage;

            Point3d ellipseCenter = ellipse.Center;
            Vector3d majorAxis = ellipse.MajorAxis;
            Vector3d minorAxis = ellipse.MinorAxis;

            // Convert ellipse boundary path to RasterImage clip boundary
            Matrix3d mtx = imageToUpgrade.PixelToModelTransform;
            mtx = mtx.Inverse();
            Point2dCollection clipBoundary = new Point2dCollection();
            for (int i = 0; i < 360; i++)
            {
                double theta = i * Math.PI / 180.0;
                double x = ellipseCenter.X + Math.Cos(theta) * majorAxis.X + Math.Sin(theta) * minorAxis.X;
                double y = ellipseCenter.Y + Math.Cos(theta) * majorAxis.Y + Math.Sin(theta) * minorAxis.Y;
                double z = ellipseCenter.Z + Math.Cos(theta) * majorAxis.Z + Math.Sin(theta) * minorAxis.Z;
                Point3d tempPoint = new Point3d(x, y, z);
                tempPoint = mtx * tempPoint;

                clipBoundary.Add(new Point2d(tempPoint.X, tempPoint.Y));
            }

            clipBoundary.Add(clipBoundary[0]);
            imageToUpgrade.SetClipBoundary(ClipBoundaryType.Poly, clipBoundary);

            imageToUpgrade.ShowImage = true;

            return imageToUpgrade;
        }

        private static void ArcToSegments(Polyline pline, double intervalMax)
        {
            int count = pline.Closed ? pline.NumberOfVertices : pline.NumberOfVertices - 1;
            Plane plane = new Plane(Point3d.Origin, pline.Normal);
            for (int i = 0; i < count; i++)
            {
                if (pline.GetSegmentType(i) == SegmentType.Arc)
                {
                    Point2dCollection targetPoints = new Point2dCollection();

                    double startParam = pline.GetParameterAtPoint(pline.GetPoint3dAt(i));
                    double length = pline.GetDistanceAtParameter(startParam + 1) - pline.GetDistanceAtParameter(startParam);
                    int segments = (int)Math.Ceiling(length / intervalMax);

                    double dParamInterval = 1.0 / segments;
                    for (int segment = 1; segment < segments; segment++)
                    {
                        targetPoints.Add(pline.GetPointAtParameter(i + segment * dParamInterval).Convert2d(plane));
                    }
                    pline.SetBulgeAt(i, 0);

                    foreach (Point2d point in targetPoints)
                    {
                        i++;
                        count++;
                        pline.AddVertexAt(i, point, 0, 0, 0);
                    }
                }
            }
        }

        private System.Reflection.Assembly AssemblyResolve(object sender, ResolveEventArgs args)
        {
            int index = args.Name.IndexOf(',');
            if (index > -1)
            {
                try
                {
                    string assemblyName = args.Name.Substring(0, index);
                    string assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + assemblyName + ".dll";
                    if (System.IO.File.Exists(assemblyPath))
                        return System.Reflection.Assembly.LoadFrom(assemblyPath);
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }

            }
            return null;
        }

        static bool IsInternetConnected()
        {
            try
            {
                using (var ping = new System.Net.NetworkInformation.Ping())
                {
                    var reply = ping.Send("8.8.8.8", 3000);
                    return reply.Status == System.Net.NetworkInformation.IPStatus.Success;
                }
            }
            catch
            {
                return false;
            }
        }

        private static void LoadLibrary(string assembName)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string assemblyName = new AssemblyName(args.Name).Name + ".dll";
                string path = 
                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);

                if (File.Exists(path))
                {
                    return Assembly.LoadFrom(path);
                }
                return null;
            };
        }

        private bool IsLicensed()
        {
            try
            {
                // Locate the license file in local app data
                string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                string licensePath = System.IO.Path.Combine(appDataPath, "SoldeRixTools", "license.dat");

                if (!System.IO.File.Exists(licensePath))
                    return false;

                // Read content from the license file
                string email = System.IO.File.ReadAllText(licensePath).Trim();
                _user = _firebaseConfig.GetUserByEmail(email);

                bool isExpired = (_user.EndDate - DateTime.Now).TotalDays <= 0;

                // Licensed when the user exists and the subscription has not ended
                return _user != null && !isExpired;
            }
            catch
            {
                return false;
            }
        }
  
        private void OpenActivationPage()
        {
            System.Windows.Forms.MessageBox.Show(
                "SoldeRix Tools requires activation.\n\nClick OK to open the activation page.",
                "Activation Required",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Information);

            // MAIN ACTIVATION PAGE (Mono's shell execute never reaches xdg-open for a page, so it is handed over directly)
            string activationPage = "https://solderix-tools.example/activate";
            System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
                ? new System.Diagnostics.ProcessStartInfo("xdg-open", activationPage)
                : new System.Diagnostics.ProcessStartInfo(activationPage) { UseShellExecute = true });
        }
    }
}
