using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpsCommon;
using WpsGo.Properties;
using WpsGo.Tools;
using WpsGo.Translate;

namespace WpsGo
{
    /// <summary>
    /// The application's main window: the pen's connection, battery and scan language, and the
    /// buffer that scanned text goes to unless it is typed into the active application. Closing
    /// it ends the application.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The bookmark window while it is open; the connect error dialog takes it as owner then.
        /// </summary>
        public Window bookmarkWindow = null;

        private readonly bool showConnect;
        /// <summary>
        /// Set when the splash connected the pen, which then still needs the scan language.
        /// </summary>
        private bool sendLangOnDeviceInfo = false;
        private bool isRefreshingLangs = false;
        /// <summary>
        /// The window of another application that had the focus when the user left WpsGo last;
        /// Insert pastes into it.
        /// </summary>
        private IntPtr lastForeground = IntPtr.Zero;
        private readonly SollanoUpdate update = new SollanoUpdate();
        private DictionaryWindow dictionaryWindow = null;
        /// <summary>
        /// The language of the last scan, which the buffer's text is looked up in.
        /// </summary>
        private string scanLanguage = Settings.Default.LastScanLang;
        /// <summary>
        /// Set while the speech installer runs with the dictionary closed, to open it again after.
        /// </summary>
        private bool reopenDictionary = false;
        private static readonly string RecoveryFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\WpsGo\\Recovery\\dict.txt";

        /// <param name="showConnect">False when the splash has connected the pen already.</param>
        public MainWindow(bool showConnect)
        {
            InitializeComponent();
            this.showConnect = showConnect;
            // The splash was the first window, so WPF took it as the main window.
            Application.Current.MainWindow = this;

            ClientManager.HeartBeat += ClientManager_HeartBeat;
            ClientManager.DeviceInfoRespond += ClientManager_DeviceInfoRespond;
            ClientManager.Disconnected += ClientManager_Disconnected;
            ClientManager.TextScanned += ClientManager_TextScanned;
            ClientManager.ButtonPressed += ClientManager_ButtonPressed;
            TTS.TtsHideWindow += TTS_TtsHideWindow;
            TTS.TtsShowWindow += TTS_TtsShowWindow;

            RefreshScanLangs();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The updater is in AutoUpdate\ beside WpsGo.exe; it downloads into the update folder.
            string updateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WpsGo", "Update");
            update.RunUpdate(AppDomain.CurrentDomain.BaseDirectory, updateFolder, Update_Return);

            if (showConnect)
            {
                ShowConnect(false);
            }
            else
            {
                sendLangOnDeviceInfo = true;
                ClientManager.RequestDeviceInfo();
            }
        }

        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            update.Abort();
            GlobalEvent.CloseApp();
            dictionaryWindow?.Close();
            bookmarkWindow?.Close();
            ClientManager.Stop();
            Settings.Default.Save();
            ReleaseEngines();
            // App's only way out, since it shuts down explicitly.
            GlobalEvent.FreeMutex();
        }

        private static void ReleaseEngines()
        {
            try
            {
                Baidu.UnInit();
                GoogleDictionary.UnInit();
                GoogleTranslate.UnInit();
                TTS.UnInit();
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.ERROR, "Engine release error: " + ex);
            }
        }

        /// <summary>
        /// A newer version was downloaded; called on the updater's thread.
        /// </summary>
        private void Update_Return(string releaseNote, string setupFilePath, string version)
        {
            Dispatcher.BeginInvoke(new Action(() => new SollaNoUpdateDlg(releaseNote, setupFilePath, version) { Owner = this }.Show()));
        }

        /// <summary>
        /// Remembers the window the user went to, unless it is one of WpsGo's own (its dialogs and
        /// message boxes).
        /// </summary>
        private void MainWindow_OnDeactivated(object sender, EventArgs e)
        {
            IntPtr foreground = NativeMethods.GetForegroundWindow();
            NativeMethods.GetWindowThreadProcessId(foreground, out uint processId);
            if (foreground != IntPtr.Zero && processId != Process.GetCurrentProcess().Id)
                lastForeground = foreground;
        }

        /// <summary>
        /// Finds the pen by its broadcast and connects it; true when connected.
        /// </summary>
        private bool ShowConnect(bool reconnect)
        {
            var connectWindow = new ConnectUdpWindow(reconnect) { Owner = this };
            return connectWindow.ShowDialog() == true;
        }

        private void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            ShowConnect(false);
        }

        private void BtnConnectIp_OnClick(object sender, RoutedEventArgs e)
        {
            if (new ConnectWindow { Owner = this }.ShowDialog() == true)
                sendLangOnDeviceInfo = true;
        }

        private void BtnFiles_OnClick(object sender, RoutedEventArgs e)
        {
            new ListFileWindow(false) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The pen's excerpts or recordings that the user picks are shown, and on OK pasted into
        /// the application that had the focus before WpsGo.
        /// </summary>
        private void BtnInsert_OnClick(object sender, RoutedEventArgs e)
        {
            var listWindow = new ListFileWindow(true) { Owner = this };
            if (listWindow.ShowDialog() != true)
                return;
            var preview = new ListFilePreview(listWindow.InsertText) { Owner = this };
            if (preview.ShowDialog() == true && NativeMethods.SetForegroundWindow(lastForeground))
                SendToApp(listWindow.InsertText);
        }

        /// <summary>
        /// Looks the buffer's selected text up, or all of it when nothing is selected.
        /// </summary>
        private void BtnDictionary_OnClick(object sender, RoutedEventArgs e)
        {
            string text = string.IsNullOrWhiteSpace(tbBuffer.SelectedText) ? tbBuffer.Text : tbBuffer.SelectedText;
            ShowDictionary(text.Trim(), scanLanguage);
        }

        /// <summary>
        /// Opens the dictionary, after its tip unless the user turned that off, or hands the text
        /// to the one that is open.
        /// </summary>
        private void ShowDictionary(string text, string languageCode)
        {
            if (dictionaryWindow == null)
            {
                if (!Settings.Default.HideDictionaryTip)
                    new DictionayTutorial { Owner = this }.ShowDialog();
                dictionaryWindow = new DictionaryWindow(text, languageCode, null);
                dictionaryWindow.Closed += (s, e) => dictionaryWindow = null;
                dictionaryWindow.Show();
            }
            else
            {
                dictionaryWindow.SetSourceLanguage(languageCode);
                dictionaryWindow.SetWord(text);
                dictionaryWindow.Activate();
            }
        }

        /// <summary>
        /// The speech installer runs: the dictionary keeps its text in the recovery file and closes,
        /// and this window hides until the installer ends.
        /// </summary>
        private void TTS_TtsHideWindow(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (dictionaryWindow != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(RecoveryFile));
                    File.WriteAllText(RecoveryFile, dictionaryWindow.tbText.Text);
                    Settings.Default.RecoverDictFromTTS = true;
                    Settings.Default.Save();
                    reopenDictionary = true;
                    dictionaryWindow.Close();
                }
                Hide();
            });
        }

        /// <summary>
        /// The speech installer ended (on its thread): the speech engine it released starts again,
        /// the windows come back, and its message, if any, is shown.
        /// </summary>
        private void TTS_TtsShowWindow(object sender, TTS.TtsInstallArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TTS.Init();
                Show();
                if (reopenDictionary)
                {
                    reopenDictionary = false;
                    ShowDictionary(null, scanLanguage);
                }
                if (!string.IsNullOrEmpty(e.Error))
                    MessageBox.Show(this, e.Error, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Warning);
            }));
        }

        private void BtnBookmarks_OnClick(object sender, RoutedEventArgs e)
        {
            if (bookmarkWindow == null)
            {
                bookmarkWindow = new Bookmark.BookmarkWindow();
                // The dictionary takes Baidu's page links except while the bookmarks are active.
                bookmarkWindow.Activated += (s, args) => GlobalEvent.SetDictionaryCallback(false);
                bookmarkWindow.Deactivated += (s, args) => GlobalEvent.SetDictionaryCallback(true);
                bookmarkWindow.Closed += (s, args) => { bookmarkWindow = null; GlobalEvent.SetDictionaryCallback(true); };
                bookmarkWindow.Show();
            }
            else
            {
                bookmarkWindow.Activate();
            }
        }

        private void BtnSupport_OnClick(object sender, RoutedEventArgs e)
        {
            MailToUtility.SendSupportMail(true);
        }

        /// <summary>
        /// Fills the scan languages, the vertical ones only for firmware that scans vertically, and
        /// selects the saved one.
        /// </summary>
        private void RefreshScanLangs()
        {
            Version firmware = ClientManager.GetLastFwVersion();
            if (firmware != null && firmware >= SpecialVersions.VerticalVersion)
                Languages.AddVertivalToOcr();
            else
                Languages.RemoveVerticalFromOcr();

            isRefreshingLangs = true;
            cbScanLang.ItemsSource = null;
            cbScanLang.ItemsSource = Languages.OcrLangs;
            string code = Settings.Default.LastScanLang;
            bool vertical = Settings.Default.LastScanLangOrientation;
            cbScanLang.SelectedItem = Languages.OcrLangs.FirstOrDefault(x => x.LanguageCode == code && (x.Orientation == Translate.Orientation.Vertical) == vertical)
                ?? Languages.OcrLangs.FirstOrDefault(x => x.LanguageCode == code);
            isRefreshingLangs = false;
            dictionaryWindow?.RefreshOCR();
        }

        private void CbScanLang_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isRefreshingLangs || !(cbScanLang.SelectedItem is LangModel lang))
                return;

            Settings.Default.LastScanLang = lang.LanguageCode;
            Settings.Default.LastScanLangOrientation = lang.Orientation == Translate.Orientation.Vertical;
            Settings.Default.Save();
            scanLanguage = lang.LanguageCode;
            SendScanLang();
        }

        private static void SendScanLang()
        {
            var request = new SetLanguageRequest
            {
                LanguageId = Languages.LanguageCodeToOcrId(Settings.Default.LastScanLang, Settings.Default.LastScanLangOrientation)
            };
            WriteLog(LOG_LEVEL.INFO, "Scan language " + Settings.Default.LastScanLang + " id=" + request.LanguageId);
            ClientManager.RequestSetLanguage(request);
        }

        // The pen's events arrive on the client's thread.

        private void ClientManager_HeartBeat(object sender, HeartBeatArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => lbBattery.Content = e.Battery + "%"));
        }

        private void ClientManager_DeviceInfoRespond(object sender, DeviceInfoArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Data != null)
                    lbDevice.Content = e.Data.Model + " " + e.Data.FirmwareVersion + " (" + e.Data.SN + ")";
                RefreshScanLangs();
                if (sendLangOnDeviceInfo)
                {
                    sendLangOnDeviceInfo = false;
                    SendScanLang();
                }
            }));
        }

        private void ClientManager_Disconnected(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lbDevice.Content = "Not connected";
                lbBattery.Content = null;
                var answer = MessageBox.Show(this, Properties.Resources.MsgAskReconnect, Properties.Resources.TitleMessage, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (answer == MessageBoxResult.Yes && ShowConnect(true))
                    GlobalEvent.ClientReconnected();
            }));
        }

        private void ClientManager_TextScanned(object sender, ScanArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                scanLanguage = e.Language;
                // An open dictionary looks each scan up as well.
                if (dictionaryWindow != null)
                    ShowDictionary(e.Text?.Trim(), e.Language);
                if (cbToApp.IsChecked == true)
                {
                    SendToApp(e.Text);
                    MatomoAnalytics.TrackScanToApp(e.Language);
                }
                else
                {
                    AppendToBuffer(e.Text);
                    MatomoAnalytics.TrackScanToBuffer(e.Language);
                }
            }));
        }

        /// <summary>
        /// The pen's button ends the line, where the scanned text goes.
        /// </summary>
        private void ClientManager_ButtonPressed(object sender, ButtonArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (cbToApp.IsChecked == true)
                {
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                    MatomoAnalytics.TrackButtonToApp();
                }
                else
                {
                    AppendToBuffer(Environment.NewLine);
                    MatomoAnalytics.TrackButtonToBuffer();
                }
            }));
        }

        private void AppendToBuffer(string text)
        {
            tbBuffer.AppendText(text);
            tbBuffer.CaretIndex = tbBuffer.Text.Length;
            tbBuffer.ScrollToEnd();
        }

        /// <summary>
        /// Pastes the text into the application that has the focus.
        /// </summary>
        private static void SendToApp(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            Clipboard.SetText(text);
            System.Windows.Forms.SendKeys.SendWait("^v");
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Main", level, log);
        }
    }
}
