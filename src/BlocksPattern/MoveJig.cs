/*
 * Moves a block reference interactively: Sampler reads a point with a rubber band drawn from the
 * block's original position. Update then writes that point to the reference's Position before
 * calling Commands.GetLiveLocation. NewPosition exposes the last accepted point.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace BlocksPattern
{
  public class MoveJig : EntityJig
  {
    private Point3d _position;
    private readonly Point3d _basePoint;
    private BlockReference _blockRef;
    private Editor _editor;

    public Point3d NewPosition => _position;

    public MoveJig(BlockReference blockRef)
        : base(blockRef)
    {
      _blockRef = blockRef;
      _position = blockRef.Position;
      _basePoint = blockRef.Position;
      _editor = Application.DocumentManager.MdiActiveDocument.Editor;
    }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
      var jigOpts = new JigPromptPointOptions("\nMove to new position: ");
      jigOpts.BasePoint = _basePoint;
      jigOpts.UseBasePoint = true;
      jigOpts.Cursor = CursorType.RubberBand;
      PromptPointResult res = prompts.AcquirePoint(jigOpts);

      // 用户取消操作
      if (res.Status == PromptStatus.Cancel)
      {
        return SamplerStatus.Cancel;
      }
      // 如果位置没有变化
      else if (_position.DistanceTo(res.Value) < 0.01)
      {
        // Points within 0.01 of the last accepted one are ignored, so small cursor jitter triggers
        // no Update.
        return SamplerStatus.NoChange;
      }
      // 更新位置
      else
      {
        _position = res.Value;
        return SamplerStatus.OK;
      }
    }

    protected override bool Update()
    {
      try
      {
        // 更新块参照位置
        _blockRef.Position = _position;

        // 返回成功，继续移动
        Commands.GetLiveLocation();

        return true;
      }
      catch
      {
        // Any exception during the update is swallowed and reported as false.
        return false;
      }
    }
  }
}
