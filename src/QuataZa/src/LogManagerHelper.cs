using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;

namespace JetBrains.Container
{
  public static class LogManagerHelper
  {
    /// <summary>
    /// Returns the logger named after the class of the calling method
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ILog GetCurrentClassLogger()
    {
      // Frame 1 is the caller; NoInlining keeps this method's own frame from being merged into it.
      return LogManager.GetLogger(new StackFrame(1, false).GetMethod().DeclaringType);
    }
  }
}
