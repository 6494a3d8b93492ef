using System;
using System.IO;

namespace lansatix.Class
{
  /// <summary>
  /// The product's folder. The product runs the helper as TTS\ppmsttsautorun.exe under its own
  /// folder, so that folder is the one above the helper's: it holds the product's program and,
  /// in TTS\, the packages the helper installs.
  /// </summary>
  static class Global
  {
    public static string ExtraPath = "";
    public static string ProductExe = "";

    /// <summary>
    /// The product's program is its name without underscores and with .exe ("A_Bc" gives
    /// ABc.exe); Windows file names ignore case, so that also finds Abc.exe.
    /// </summary>
    public static void SetExtraPath(string productName)
    {
      ExtraPath = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "..\\");
      ProductExe = ExtraPath + productName.Replace("_", "") + ".exe";
    }
  }
}
