using lansatix.Class;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace lansatix
{
  /// <summary>
  /// The start window (App.xaml StartupUri), never seen. Once loaded it runs what App's arguments
  /// ask for, one InstallTTS dialog a package, and ends the helper with the code the product reads.
  /// When App has already called Shutdown (no arguments, a voice id it refused), that shutdown
  /// closes this window before it loads.
  /// </summary>
  public partial class MainWindow : Window
  {
    // Exit codes the product reads.
    private const int RESULT_SUCCEED = 1000;
    private const int error_AbortInstall = -100;
    private const int error_DownloadFailed = -102;
    private const int error_Unknown = -103;

    // Windows Installer exit codes: cancelled by the user; done, restart needed.
    private const int ERROR_INSTALL_USEREXIT = 1602;
    private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

    private const string SPEECH_KEY = @"SOFTWARE\Microsoft\Speech Server\v11.0";

    /// <summary>
    /// The voices by the language ids App accepts (the speech library's), each as the culture and
    /// name that its package and its voice token carry.
    /// </summary>
    private static readonly Dictionary<int, string> Voices = new Dictionary<int, string>
    {
      { 4, "ca-ES_Herena" }, { 5, "zh-CN_HuiHui" }, { 6, "zh-TW_HanHan" }, { 9, "da-DK_Helle" },
      { 10, "nl-NL_Hanna" }, { 11, "en-US_Helen" }, { 12, "fi-FI_Heidi" }, { 13, "fr-FR_Hortense" },
      { 14, "de-DE_Hedda" }, { 20, "it-IT_Lucia" }, { 21, "ja-JP_Haruka" }, { 22, "ko-KR_Heami" },
      { 26, "nb-NO_Hulda" }, { 27, "pl-PL_Paulina" }, { 28, "pt-PT_Helia" }, { 30, "ru-RU_Elena" },
      { 33, "es-ES_Helena" }, { 35, "sv-SE_Hedvig" }, { 39, "zh-HK_HunYee" },
    };

    public MainWindow()
    {
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      int option = App.GetInstallOption();
      DebugWriter.WriteLog3("MainWindow...option " + option);
      if (option == 0)
      {
        Close();
        return;
      }

      int result = RESULT_SUCCEED;
      if (option == (int)App.ExecuteArg.CheckComponent)
      {
        // Each prerequisite's own marker: VC++ 2010 x86 sets Installed to 1, .NET 3.5 Install.
        if (!object.Equals(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x86", "Installed", 0), 1))
        {
          result = Run(InstallTTS.InstallType.Install, "vcredist_x86.exe");
        }
        if (result == RESULT_SUCCEED && !object.Equals(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "Install", 0), 1))
        {
          result = Run(InstallTTS.InstallType.Install, "dotnetfx35.exe");
        }
      }
      else if (option == (int)App.ExecuteArg.DownloadTTS)
      {
        result = RunSpeech("SpeechPlatformRuntime.msi", SPEECH_KEY);
        foreach (string name in Voices.Values)
        {
          if (result == RESULT_SUCCEED)
          {
            result = RunVoice(name);
          }
        }
      }
      else
      {
        // An id with no voice names no package, so it ends as a missing one.
        Voices.TryGetValue(App.GetLangID(), out string name);
        result = RunVoice(name);
      }

      DebugWriter.WriteLog3("MainWindow...result " + result);
      if (App.IsNeedRunApp() && File.Exists(Global.ProductExe))
      {
        Process.Start(Global.ProductExe);
      }
      Application.Current.Shutdown(result);
    }

    private int RunVoice(string name)
    {
      return RunSpeech("MSSpeech_TTS_" + name + ".msi", SPEECH_KEY + @"\Voices\Tokens\TTS_MS_" + name + "_11.0");
    }

    /// <summary>
    /// A Speech Platform package is repaired when the registry lists it already, else installed.
    /// </summary>
    private int RunSpeech(string file, string registryKey)
    {
      bool listed = Registry.LocalMachine.OpenSubKey(registryKey) != null;
      return Run(listed ? InstallTTS.InstallType.Repair : InstallTTS.InstallType.Install, file);
    }

    /// <summary>
    /// Runs one package from the product's TTS folder in an InstallTTS dialog: an .msi through
    /// Windows Installer with its basic UI, where the user may cancel it (a repair reinstalls every
    /// file), a setup program quietly.
    /// </summary>
    private int Run(InstallTTS.InstallType type, string file)
    {
      string package = Global.ExtraPath + "TTS\\" + file;
      DebugWriter.WriteLog3("MainWindow..." + type + " " + package);
      if (!File.Exists(package))
      {
        return error_DownloadFailed;
      }

      Process process = new Process();
      process.StartInfo = file.EndsWith(".msi")
        ? new ProcessStartInfo("msiexec.exe", (type == InstallTTS.InstallType.Install ? "/i \"" : "/fa \"") + package + "\" /qb /norestart")
        : new ProcessStartInfo(package, "/q /norestart");
      // InstallTTS's WaitForExit raises Exited before it closes the process, and that Close lets
      // the wait raise it once more, so only the first call reads the exit code.
      int? exitCode = null;
      process.EnableRaisingEvents = true;
      process.Exited += (s, e) => exitCode = exitCode ?? process.ExitCode;

      if (new InstallTTS(type, process).ShowDialog() != true)
      {
        return error_Unknown;
      }
      DebugWriter.WriteLog3("MainWindow...exit code " + exitCode);
      if (exitCode == ERROR_INSTALL_USEREXIT)
      {
        return error_AbortInstall;
      }
      return exitCode == 0 || exitCode == ERROR_SUCCESS_REBOOT_REQUIRED ? RESULT_SUCCEED : error_Unknown;
    }
  }
}
