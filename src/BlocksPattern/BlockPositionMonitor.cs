/*
 * Watches the active drawing's database for modified block references and raises
 * BlockPositionChanged when a reference's position or rotation differs from the last values
 * recorded for it. StartMonitoring clears the cache, stores the active document's database and
 * subscribes to its ObjectModified event. StopMonitoring unsubscribes from that stored database,
 * so it relies on an earlier StartMonitoring call. Each event carries the previous and current
 * position and rotation.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;

namespace BlocksPattern
{
  public class BlockPositionMonitor
  {
    // 添加事件定义
    public event EventHandler<BlockPositionChangedEventArgs> BlockPositionChanged;

    // 存储监视状态
    private bool isMonitoring = false;

    // 缓存（每个块参照一份）
    private readonly Dictionary<ObjectId, (Point3d Position, double Rotation)> lastStates = new Dictionary<ObjectId, (Point3d Position, double Rotation)>();
    /// <summary>
    /// Database captured by StartMonitoring. StopMonitoring detaches from this one even if another
    /// document has since become active.
    /// </summary>
    private Database monitoredDb;



    // 开始监视
    public void StartMonitoring()
    {
      if (!isMonitoring)
      {
        lastStates.Clear();
        monitoredDb = Application.DocumentManager.MdiActiveDocument.Database;
        monitoredDb.ObjectModified += Database_ObjectModified;
        isMonitoring = true;
      }
    }

    // 停止监视
    public void StopMonitoring()
    {
      if (isMonitoring)
      {
        monitoredDb.ObjectModified -= Database_ObjectModified;
        isMonitoring = false;
      }
    }

    // 数据库对象修改事件处理
    private void Database_ObjectModified(object sender, ObjectEventArgs e)
    {
      // 检查修改的对象是否是BlockReference
      if (e.DBObject is BlockReference blockRef)
      {
        // An ObjectId not yet cached leaves last at its default: a zero point and zero rotation.
        // So the first change of a block away from the origin reports (0,0,0) and 0 as its
        // previous state.
        lastStates.TryGetValue(blockRef.ObjectId, out var last);
        if (blockRef.Position != last.Position || blockRef.Rotation != last.Rotation)
        {
          // 触发事件
          BlockPositionChanged?.Invoke(this, new BlockPositionChangedEventArgs(
              blockRef, last.Position, last.Rotation, blockRef.Position, blockRef.Rotation));

          // 更新缓存
          lastStates[blockRef.ObjectId] = (blockRef.Position, blockRef.Rotation);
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
