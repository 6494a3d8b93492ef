using System.Diagnostics;
using System.IO;

namespace lansatix.Class
{
  /// <summary>
  /// The helper's log: ppmsttsautorun.log in the temp folder, emptied at each start and written
  /// through MyTraceListener.
  /// </summary>
  static class DebugWriter
  {
    static DebugWriter()
    {
      Trace.Listeners.Add(new MyTraceListener(Path.Combine(Path.GetTempPath(), "ppmsttsautorun.log")));
    }

    public static void WriteLog3(string log)
    {
      Trace.WriteLine(log);
    }
  }
}
