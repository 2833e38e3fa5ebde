using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using Autodesk.AutoCAD.ApplicationServices;

namespace BlocksPattern
{
  public class BlockPositionMonitor
  {
    // 添加事件定义
    public event EventHandler<BlockPositionChangedEventArgs> BlockPositionChanged;

    // 存储监视状态
    private bool isMonitoring = false;

    // 缓存
    private Point3d lastPosition;
    private double lastRotation;



    // 开始监视
    public void StartMonitoring()
    {
      if (!isMonitoring)
      {
        lastPosition = new Point3d();
        var db = Application.DocumentManager.MdiActiveDocument.Database;
        db.ObjectModified += Database_ObjectModified;
        isMonitoring = true;
      }
    }

    // 停止监视
    public void StopMonitoring()
    {
      if (isMonitoring)
      {
        var db = Application.DocumentManager.MdiActiveDocument.Database;
        db.ObjectModified -= Database_ObjectModified;
        isMonitoring = false;
      }
    }

    // 数据库对象修改事件处理
    private void Database_ObjectModified(object sender, ObjectEventArgs e)
    {
      // 检查修改的对象是否是BlockReference
      if (e.DBObject is BlockReference blockRef)
      {
        if (blockRef.Position != lastPosition || blockRef.Rotation != lastRotation)
        {
          // 触发事件
          BlockPositionChanged?.Invoke(this, new BlockPositionChangedEventArgs(
              blockRef, lastPosition, lastRotation, blockRef.Position, blockRef.Rotation));

          // 更新缓存
          lastPosition = blockRef.Position;
          lastRotation = blockRef.Rotation;
        }
      }
    }
  }

  // 块位置更改事件参数
  public class BlockPositionChangedEventArgs : EventArgs
  {
    public BlockReference BlockReference { get; }
    public Point3d PreviousPosition { get; }
    public double PreviousRotation { get; }
    public Point3d CurrentPosition { get; }
    public double CurrentRotation { get; }

    public BlockPositionChangedEventArgs(
        BlockReference blockRef,
        Point3d prevPosition,
        double prevRotation,
        Point3d currentPosition,
        double currentRotation)
    {
      BlockReference = blockRef;
      PreviousPosition = prevPosition;
      PreviousRotation = prevRotation;
      CurrentPosition = currentPosition;
      CurrentRotation = currentRotation;
    }
  }
}
