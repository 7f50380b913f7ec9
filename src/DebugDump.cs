using System;

namespace MelraBex
{
    /// <summary>
    /// === Diagnose page problems  ===
    /// 1. Add DebugDump.Dump("Description at this point of processing {0}", Item.ID) to the point of code where processing has problem.
    /// 2. Turn on ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO to get the message in the current page's debug output.
    /// </summary>
  public static class DebugDump
  {
    public static void Dump(string ErrorText)
    {
      if (ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO)
      {
        try
        {
          WebPageLib objPage = WebPageLib.GetCurrentPageObject();
          if (objPage == null)
            return;
          if (objPage.m_PageClosed)
            return;
          objPage.DumpDebugInfo(ErrorText);
        }
        catch (Exception)
        {
        }
      }
    }

    public static void Dump(string fmt, params object[] val)
    {
      if (ActiveUserList.SYSFLAG_RUNTIMEDEBUGINFO)
      {
        try
        {
          Dump(string.Format(fmt, val));
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
