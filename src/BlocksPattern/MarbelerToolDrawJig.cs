/*
 * Drags a clip boundary preview: Sampler reads the cursor point, and WorldDraw draws the clip
 * points as a polyline offset to that point and rotated about it by the block rotation. On its
 * first sample, Sampler installs a JigMessageFilter and sets the static mFilterFlag. A click
 * captured by the filter then sets mLeftMouseButton, and the next sample ends the jig with
 * mKeyword set to "Place". Typing a keyword or cancelling also ends it, with any keyword left in
 * mKeyword. The static flags are shared with the filter and reset by the constructor.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;

using System;

namespace BlocksPattern
{
  class MarbelerToolDrawJig : DrawJig
  {
    private Matrix3d mRotMat = Matrix3d.Identity;
    private bool mDoneDraw = false;
    private double mBlockRotation;
    public string mKeyword = "";
    public Point3d mInsPt, mDragPt;
    public Point2dCollection mClipPts;
    public Point2d mStartPt;
    public Point3dCollection mNewClipPts;
    public JigMessageFilter mMsgFilter;//将摁键监听添加到类成员
    public static bool mLeftMouseButton = false, mFilterFlag = false;//是否为左键监听，是否触发监听器
    //初始化类
    public MarbelerToolDrawJig(Point2dCollection clipPts, Point2d startPt, double blockRotation)
    {
      mStartPt = startPt;
      mClipPts = clipPts;
      mBlockRotation = blockRotation;
      mLeftMouseButton = false;
      mFilterFlag = false;
    }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
      try
      {
        JigPromptPointOptions ptOpt=new JigPromptPointOptions("\rDrag Clip Boundary (Place or ESC to cancel)");
        ptOpt.UseBasePoint=false;
        ptOpt.UserInputControls=(UserInputControls.Accept3dCoordinates|
                                 UserInputControls.NullResponseAccepted|
                                 UserInputControls.GovernedByUCSDetect);
        ptOpt.Keywords.Add("Place");
        ptOpt.AppendKeywordsToMessage=true;
        PromptPointResult pt = prompts.AcquirePoint(ptOpt);
        //监听键盘
        if (mMsgFilter==null)
        {
          mMsgFilter = new JigMessageFilter();
          System.Windows.Forms.Application.AddMessageFilter(mMsgFilter);//true=过滤，false=通过
          mFilterFlag=true;
        }
        //键盘
        if (pt.Status == PromptStatus.Keyword)
        {
          mKeyword=pt.StringResult;//在DispTool有用
          return SamplerStatus.Cancel;
        }
        else if (pt.Status == PromptStatus.Cancel)
        {
          return SamplerStatus.Cancel;
        }

        //左键
        if(mLeftMouseButton)
        {
          mDragPt = pt.Value;
          mKeyword = "Place";//和重启一样
          return SamplerStatus.Cancel;
        }

        // Moves smaller than 1e-4 return NoChange, so WorldDraw is not re-run for the same point.
        if (mDragPt.IsEqualTo(pt.Value, new Tolerance(1e-4, 1e-4)))
        {
          //点重复
          return SamplerStatus.NoChange;
        }
        else
        {
          // Once WorldDraw has drawn at least once, mDoneDraw is true and any later new point ends
          // sampling with Cancel rather than OK.
          mDragPt = pt.Value;
          //重复	必须在这边，land和第一个点冲突
          if (mDoneDraw == true)
          {
            return SamplerStatus.Cancel;
          }
        }
      }
      catch (System.Exception ex)
      {
        Editor.WriteMessage("\nException: " + ex.Message);
        return SamplerStatus.Cancel;
      }
      return SamplerStatus.OK;
    }

    protected override bool WorldDraw(WorldDraw draw)
    {
      try
      {
        WorldGeometry worldGeom = draw.Geometry;
        if (worldGeom != null)
        {
          // Points are built in UCS coordinates; the pushed transform maps them to world and is
          // popped after drawing.
          worldGeom.PushModelTransform(UCS);

          mInsPt = mDragPt;


          // Example: clip point (1,0), drag point (10,5), rotation π/2. The offset gives (11,5),
          // and rotating 90° about (10,5) gives (10,6).
          mRotMat = Matrix3d.Rotation(mBlockRotation, Vector3d.ZAxis, mInsPt);

          mNewClipPts = new Point3dCollection();
          Point2d p2o;
          Point3d p3o;

          foreach (Point2d p in mClipPts)
          {
            p2o = new Point2d(p.X + mInsPt.X, p.Y + mInsPt.Y);
            p3o = new Point3d(p2o.X, p2o.Y, 0);
            p3o = p3o.TransformBy(mRotMat);
            mNewClipPts.Add(p3o);
          }
          //修复，某种层面类似冗余清理
          if (mNewClipPts.Count > 0)
          {
            // Skipping an empty collection avoids drawing a polyline with no vertices.
            worldGeom.Polyline(mNewClipPts, Vector3d.ZAxis, System.IntPtr.Zero);
          }

          worldGeom.PopModelTransform();
          mDoneDraw = true;
        }
      }
      catch (System.Exception ex)
      {
        Editor.WriteMessage("\nException: " + ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Looks up the active document's editor on every access; it is used to report exceptions from
    /// Sampler and WorldDraw.
    /// </summary>
    private Editor Editor
    {
      get
      {
        DocumentCollection dm = Application.DocumentManager;
        Document doc = dm.MdiActiveDocument;
        Editor ed = doc.Editor;
        return (ed);
      }
    }

    public Matrix3d UCS
    {
      get
      {
        DocumentCollection dm = Application.DocumentManager;
        Document doc = dm.MdiActiveDocument;
        Editor ed = doc.Editor;

        return (ed.CurrentUserCoordinateSystem);
      }
    }
  }
}
