using System;
using System.Windows;
using WpsCommon;
using WpsGo.Tools;
using WpsGo.Translate;

namespace WpsGo
{
    /// <summary>
    /// Shown modally by App while the start-up work runs. It then tries the pen it was connected
    /// to last time: DialogResult is true only when that pen is connected again, so App passes
    /// MainWindow true (show the connect dialog) for every other ending.
    /// </summary>
    public partial class SplashScreeWin : Window
    {
        private const int RECONNECT_TIMEOUT_MS = 3000;

        public SplashScreeWin()
        {
            InitializeComponent();
        }

        private async void SplashScreeWin_OnContentRendered(object sender, EventArgs e)
        {
            bool connected = false;
            try
            {
                Logger.TrySetDefaultLogLevel();
                Logger.TryMoveOldLogs();
                Languages.InitLanguages();
                MatomoAnalytics.Init();
                MatomoAnalytics.TrackLaunch();
                InitEngines();

                string address = Properties.Settings.Default.LastAddress;
                if (!string.IsNullOrEmpty(address))
                {
                    connected = await ClientManager.ConnectAsync(address, RECONNECT_TIMEOUT_MS);
                }
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, "Start-up error: " + ex);
            }

            WriteLog(LOG_LEVEL.INFO, "Start-up done, connected=" + connected);
            DialogResult = connected;
        }

        /// <summary>
        /// The speech, dictionary and translation engines, once for the whole run; MainWindow
        /// releases them on exit. A start error is logged and leaves the later engines unstarted.
        /// </summary>
        private static void InitEngines()
        {
            bool verbose = Logger.GetLogLevel() >= LOG_LEVEL.DEBUG;
            try
            {
                TTS.Init();
                Baidu.Init(verbose);
                GoogleDictionary.Init(verbose);
                GoogleTranslate.Init(verbose);
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, "Engine start error: " + ex);
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Startup", level, log);
        }
    }
}
