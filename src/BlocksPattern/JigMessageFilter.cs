/*
 * Swallows every message with code 0x201 and, once mFilterFlag is on, sets the jig's
 * mLeftMouseButton; other messages pass through.
 */
using System.Windows.Forms;

namespace BlocksPattern
{
  class JigMessageFilter : IMessageFilter
  {
    public bool PreFilterMessage(ref Message m)//必须先滤掉
    {
      if (m.Msg != 0x201)
      {
        return false;
      }
      else
        if (MarbelerToolDrawJig.mFilterFlag)
        {
          MarbelerToolDrawJig.mLeftMouseButton = true;//拖动会刷新false
        }
      return true;
    }
  }
}
