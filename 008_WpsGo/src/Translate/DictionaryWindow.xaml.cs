/*
 * Hosts a word-lookup window. Text typed into tbText is debounced, then looked up through the
 * Google or Baidu engine chosen in cbEngine. The answer appears in a WebView2 control that lives
 * in a separate owned window, webView2Win, which is kept at a fixed offset from this window.
 * Startup runs in stages: the constructor wires timers and handlers, Loaded creates the WebView2
 * environment and the overlay window, and the browser's own Loaded handler initialises
 * CoreWebView2, subscribes to Baidu callbacks and only then enables input. A lookup either renders
 * HTML at once through ShowResult, or, when the engine call returns 0, leaves the progress bar up
 * until a navigation completes and NavigationCompleted injects a page-cleaning script. The
 * waitBaidu flag is set when a lookup starts and cleared only by ShowResult, and it decides
 * whether a finished navigation still belongs to a pending lookup.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Diagnostics.Tracing;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WpsCommon;
using WpsGo.Bookmark;
using WpsGo.Tools;
using WpsGoTracker;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Management;
using WpsGo.Properties;
using Utility = WpsGo.Tools.Utility;

namespace WpsGo.Translate
{
    /// <summary>
    /// Interaction logic for DictionaryWindow.xaml
    /// </summary>
    public partial class DictionaryWindow : Window
    {
        /// <summary>
        /// Debounce interval in milliseconds. Each edit restarts m_TimerCheckInput, so a lookup
        /// runs only after the text has stayed unchanged this long.
        /// </summary>
        private const int SEARCH_DELAY = 1000;
        /// <summary>
        /// Seconds NavigationCompleted waits for the injected script before revealing the page
        /// anyway. ExecuteScriptAsync is raced against a Task.Delay of this length.
        /// </summary>
        private const int JS_DELAY_S = 10;
        /// <summary>
        /// Seconds baiduWaitTimer waits after Baidu_UrlCallback navigates. If nothing stops the
        /// timer first, the browser is reloaded once.
        /// </summary>
        private const int RETRY_DELAY = 3;

        /// <summary>
        /// Added to this window's Left to place webView2Win. Together with BROWSER_Y it is
        /// reapplied in DictionaryWindow_OnLocationChanged, so the overlay follows the window when
        /// it moves.
        /// </summary>
        private const int BROWSER_X = 25;
        /// <summary>
        /// Vertical counterpart of BROWSER_X, added to this window's Top.
        /// </summary>
        private const int BROWSER_Y = 118;

        /// <summary>
        /// Debounce timer for typing. TbText_OnTextChanged stops and restarts it, and
        /// TimerCheckInput_Tick stops it when it fires, so each burst of edits yields one lookup.
        /// </summary>
        private readonly DispatcherTimer m_TimerCheckInput = new DispatcherTimer();
        /// <summary>
        /// One-shot retry timer. It is started after Baidu_UrlCallback navigates and stopped by a
        /// NavigationCompleted that reaches the script stage, by Baidu_ErrorCallback or by closing.
        /// When it expires it reloads the page and stops itself.
        /// </summary>
        private readonly DispatcherTimer baiduWaitTimer = new DispatcherTimer();
        /// <summary>
        /// True while a lookup is pending. TimerCheckInput_Tick sets it and ShowResult is the only
        /// place that clears it. NavigationCompleted ignores every navigation while it is false,
        /// including the ones caused by ShowResult's own NavigateToString.
        /// </summary>
        private bool waitBaidu = false;
        /// <summary>
        /// Language codes of the current lookup. targetLangCode is rewritten whenever cbTargetLang
        /// changes, and sourceLangCode by SetSourceLanguage.
        /// </summary>
        private string sourceLangCode;
        private string targetLangCode;
        /// <summary>
        /// Set once CoreWebView2 is initialised. Until then SetWord stores text in initialWord
        /// instead of tbText, and language changes do not start lookups.
        /// </summary>
        private bool browserReady = false;
        /// <summary>
        /// Word to show once the browser is ready. It is filled by the constructor, by SetWord
        /// before readiness or by RecoverFromTTS, and browserTraslated_Loaded copies it into
        /// tbText.
        /// </summary>
        private string initialWord = null;
        /// <summary>
        /// WebView2 environment created by InitWebviewEnvironment. It is passed to
        /// EnsureCoreWebView2Async so the browser uses the WV2 user data folder.
        /// </summary>
        private CoreWebView2Environment env;
        /// <summary>
        /// Separate owned window that hosts browserTraslated. It is null before Loaded and after
        /// closing, which is why several handlers test it first.
        /// </summary>
        private Tools.WebView2Win webView2Win = null;
        /// <summary>
        /// Bookmark dialog that is currently open, if any. It is reset to null once ShowDialog
        /// returns.
        /// </summary>
        private AddWindow addWindow = null;

        /// <summary>
        /// Zoom step used by Font_Larger and Font_Smaller. Both handlers check the zoom against
        /// MIN_ZOOM and MAX_ZOOM.
        /// </summary>
        private const double DELTA_BROWSER_ZOOM = 0.1;
        private const double MAX_ZOOM = 1.5;
        private const double MIN_ZOOM = 0.5;
        
        /// <summary>
        /// Stores the languages and starting word and wires timers and handlers. The browser is
        /// created later in DictionaryWindow_Loaded, so no lookup can happen until that async setup
        /// completes.
        /// </summary>
        public DictionaryWindow(string word, string sourceLangCode, string targetLangCode)
        {
            // Must run first, because every control used below comes from the XAML.
            InitializeComponent();

            this.sourceLangCode = sourceLangCode;
            this.targetLangCode = targetLangCode;
            this.initialWord = word;
            m_TimerCheckInput.Tick += TimerCheckInput_Tick;
            m_TimerCheckInput.Interval = TimeSpan.FromMilliseconds(SEARCH_DELAY);
            // Sets btnSpeak from TTS support for the source language. The button is disabled again
            // below and re-evaluated on every text change.
            CheckTtsSource(sourceLangCode);

            // Verbose mode is passed to GoogleDictionary when the current log level compares
            // greater than or equal to LOG_LEVEL.Debug.
            var verbose = Logger.GetLogLevel() >= LOG_LEVEL.Debug;
            GoogleDictionary.Init(verbose);

            // This TimeSpan constructor takes days, hours, minutes and seconds, so RETRY_DELAY
            // counts whole seconds, giving a 3-second retry.
            baiduWaitTimer.Interval = new TimeSpan(0, 0, 0, RETRY_DELAY);
            baiduWaitTimer.Tick += BaiduWaitTimer_Tick;
            
            // For a zh-CN UI, the search buttons switch to Baidu, Youku and Baidu Baike, and the
            // Baidu engine (index 1) is preselected. This runs before CbEngine_OnSelectionChanged
            // is attached, so the preselection triggers neither a lookup nor a SetLastTargetLang
            // call.
            if (CultureInfo.CurrentUICulture.Name == "zh-CN")
            {
                btnSearchGoogle.Visibility = btnSearchYoutube.Visibility = btnSearchWiki.Visibility = Visibility.Collapsed;
                btnSearchBaidu.Visibility = btnSearchYouku.Visibility = btnSearchBdWiki.Visibility = Visibility.Visible;
                cbEngine.SelectedIndex = 1;
            }
            btnSpeak.IsEnabled = false;
            cbEngine.SelectionChanged += CbEngine_OnSelectionChanged;
            cbTargetLang.SelectionChanged += CbTargetLang_OnSelectionChanged;
            // The target list comes from Languages.TargetDictLangs. SetLastTargetLang later picks
            // an entry by comparing LanguageCode.
            cbTargetLang.ItemsSource = Languages.TargetDictLangs;
            Loaded += DictionaryWindow_Loaded;
        }

        /// <summary>
        /// The handler detaches itself first, so it runs once. If the WebView2 environment cannot
        /// be created, the window closes. Otherwise it builds and shows the overlay window sized to
        /// browserGrid, then restores the target language and any text saved for TTS recovery.
        /// </summary>
        private async void DictionaryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= DictionaryWindow_Loaded;

            // init webview
            bool initResult = await InitWebviewEnvironment();
            if (!initResult)
            {
                // Without an environment nothing can be displayed, so the window closes right
                // away.
                Close();
                return;
            }
            
            // The browser lives in its own window owned by this one, placed at the
            // BROWSER_X/BROWSER_Y offset. The Loaded event of browserTraslated continues the setup
            // in browserTraslated_Loaded.
            webView2Win = new Tools.WebView2Win();
            webView2Win.Owner = this;
            webView2Win.Width = browserGrid.ActualWidth;
            webView2Win.Height = browserGrid.ActualHeight;
            webView2Win.Left = this.Left + BROWSER_X;
            webView2Win.Top = this.Top + BROWSER_Y;
            webView2Win.browserTraslated.Loaded += browserTraslated_Loaded;
            // The window is shown so it gets created and laid out, then hidden at once. It becomes
            // visible when a result or the empty state is displayed.
            webView2Win.Show();
            // 避免stretch
            webView2Win.Visibility = Visibility.Hidden;
            
            // Selecting an entry here may raise CbTargetLang_OnSelectionChanged. That handler
            // starts a lookup only when browserReady is true and tbText has text.
            SetLastTargetLang();
            // RecoverFromTTS may replace initialWord. browserTraslated_Loaded reads initialWord
            // only after its await on EnsureCoreWebView2Async.
            RecoverFromTTS();
        }

        /// <summary>
        /// Consumes a one-time recovery request. When the RecoverDictFromTTS setting is on, it
        /// reads the text left in WpsGo\Recovery\dict.txt under LocalApplicationData, deletes the
        /// file and uses the text as the starting word.
        /// </summary>
        private void RecoverFromTTS()
        {
            // handle recovery from TTS
            if (Settings.Default.RecoverDictFromTTS)
            {
                // The flag is cleared before the read, so the request is consumed even when
                // reading fails.
                Settings.Default.RecoverDictFromTTS = false;
                Logger.WriteLog("Dictionary", LOG_LEVEL.Debug, "Recovering TTS dictionary...");
                string s = null;
                var file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\WpsGo\\Recovery\\dict.txt";
                try
                {
                    // File.Delete runs only after a successful read. If the delete then throws, s
                    // is already set, so the recovered text is still used after the warning is
                    // logged.
                    s = File.ReadAllText(file);
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, "Failed to recover TTS dictionary text. " + e);
                }

                // An empty file or a failed read keeps whatever initialWord the constructor or
                // SetWord provided.
                if (string.IsNullOrEmpty(s))
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Debug, "Recover TTS dictionary text, but text is empty!");
                }
                else
                {
                    initialWord = s;
                }
            }
        }

        /// <summary>
        /// Second stage of setup. It initialises CoreWebView2 in the shared env, turns off default
        /// context menus and dev tools, hooks navigation and the script callback, subscribes to
        /// Baidu events and finally enables input. If any step throws, the error is logged and the
        /// enabling lines at the end are skipped.
        /// </summary>
        private async void browserTraslated_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // CoreWebView2 exists only after this await. Its Settings and events below cannot
                // be used earlier.
                await webView2Win.browserTraslated.EnsureCoreWebView2Async(env);
                webView2Win.browserTraslated.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView2Win.browserTraslated.CoreWebView2.Settings.AreDevToolsEnabled = false;
                webView2Win.browserTraslated.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                // The name WebViewCallback must match chrome.webview.hostObjects.WebViewCallback
                // in the injected scripts. Their SendMessage(text, engine, count) calls arrive at
                // WebViewCallback_OnMessage.
                webView2Win.browserTraslated.CoreWebView2.AddHostObjectToScript("WebViewCallback", new WebViewCallback(WebViewCallback_OnMessage));
                // Baidu_UrlCallback navigates CoreWebView2, so it is attached only after the
                // browser exists. Both handlers are removed again in DictionaryWindow_OnClosing.
                Baidu.UrlCallback += Baidu_UrlCallback;
                Baidu.ErrorCallback += Baidu_ErrorCallback;
                // From here on, SetWord writes straight to tbText. Setting tbText.Text fires
                // TbText_OnTextChanged, which starts the debounce timer, so the initial word is
                // looked up about SEARCH_DELAY later.
                browserReady = true;
                if (!string.IsNullOrWhiteSpace(initialWord)) tbText.Text = initialWord;
                tbText.IsEnabled = true;
                cbTargetLang.IsEnabled = cbEngine.IsEnabled = true;
                btnBookmark.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.Error, "Failed to init webview2: " + ex);
            }            
        }

        /// <summary>
        /// Creates the WebView2 environment with a user data folder, WpsGo\WV2 under
        /// LocalApplicationData, and creates the folder when it is missing. Any failure, such as no
        /// usable WebView2 runtime, is logged, shown as MsgWebviewNotFound and reported as false,
        /// which makes DictionaryWindow_Loaded close the window.
        /// </summary>
        private async Task<bool> InitWebviewEnvironment()
        {
            var tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\WpsGo\\WV2\\";
            try
            {
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                // The null browser folder lets WebView2 use the installed runtime, and the null
                // options give the default environment settings.
                env = await CoreWebView2Environment.CreateAsync(null, tempPath, null);
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.Error, "Failed to set webview2 data: " + e);
                MessageBox.Show(this, Properties.Resources.MsgWebviewNotFound, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Restarts the debounce on every edit and re-evaluates btnSpeak. When the box becomes
        /// empty, the timer stays stopped, so a pending lookup is cancelled and none starts.
        /// Example: keys typed 300 ms apart and then a pause produce a single tick 1000 ms after
        /// the last key.
        /// </summary>
        private void TbText_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            m_TimerCheckInput.Stop();
            CheckTtsSource(sourceLangCode);
            if (!string.IsNullOrEmpty(tbText.Text))
            {
                m_TimerCheckInput.Start();
            }
        }

        /// <summary>
        /// Performs one lookup for tbText. It is the Tick handler of the debounce timer and of the
        /// one-off timer from CbEngine_OnSelectionChanged, and language changes also call it
        /// directly with a null sender. Empty text or no connection resets the UI. Otherwise it
        /// updates the bookmark state, locks the controls, calls the selected engine and handles
        /// the result code it returns.
        /// </summary>
        private async void TimerCheckInput_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            // Stopping the sender makes every timer that raises this event fire only once per
            // start. The null-conditional covers the direct calls that pass null.
            timer?.Stop();
            
            // Empty text shows the overlay, hides the progress bar, re-enables the language and
            // engine boxes and passes null to NavigateToString. Any exception from that call is
            // ignored.
            if (string.IsNullOrEmpty(tbText.Text))
            {
                webView2Win.Visibility = Visibility.Visible;
                progressBar.Visibility = Visibility.Collapsed;
                webView2Win.browserTraslated.Visibility = Visibility.Visible;
                cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = true;
                try
                {
                    webView2Win.browserTraslated.NavigateToString(null);
                }
                catch { }
                return;
            }           

            // 還沒有加入書籤
            DictionaryType dicttype = DictionaryType.Google;
            // Uses the same type rule as BtnBookmark_OnClick: the Baidu engine gives Baidu, en to
            // zh-TW gives Yahoo, and anything else gives Google. This way the lookup here uses the
            // same type that AddWindow receives when a bookmark is saved.
            if (cbEngine.SelectedIndex == 1) dicttype = DictionaryType.Baidu;
            else if (sourceLangCode == "en" && targetLangCode == "zh-TW") dicttype = DictionaryType.Yahoo;
            // Only the bookmark search uses the trimmed text; the engines below get tbText.Text as
            // typed. Other UI events can run during this await.
            Bookmark.Bookmark existed = await BookmarkManager.Instance.FindVocabularyByTextAsync(tbText.Text?.Trim(), sourceLangCode, targetLangCode, dicttype);
            // The button style shows whether this word is already bookmarked.
            if (existed == null) btnBookmark.Style = this.FindResource("btnAddBookmark") as Style;
            else btnBookmark.Style = this.FindResource("btnAddBookmarkExist") as Style;

            // 沒有網路
            if (!NativeMethods.IsConnectedToInternet())
            {
                // With no connection, the user is told and the UI is reset as for empty text.
                // waitBaidu is left untouched.
                MessageBox.Show(FindOwner(), Properties.Resources.MsgCheckInternetOnDict, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                webView2Win.Visibility = Visibility.Visible;
                progressBar.Visibility = Visibility.Collapsed;
                webView2Win.browserTraslated.Visibility = Visibility.Visible;
                cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = true;
                try
                {
                    webView2Win.browserTraslated.NavigateToString(null);
                }
                catch { }
                return;
            }

            // From here the lookup is in progress. Input is read-only, the progress bar replaces
            // the overlay, and the engine and language boxes ignore clicks until ShowResult undoes
            // all of this.
            tbText.IsReadOnly = true;
            webView2Win.Visibility = Visibility.Hidden;
            progressBar.Visibility = Visibility.Visible;
            webView2Win.browserTraslated.Visibility = Visibility.Collapsed;
            cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = false;
            // Both the overlay and the browser take the target language's direction: right-to-left
            // when Languages.IsRTL(targetLangCode) is true, otherwise left-to-right.
            webView2Win.FlowDirection = webView2Win.browserTraslated.FlowDirection = Languages.IsRTL(targetLangCode) ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

            // Marks the lookup as pending before any engine call, so a navigation the engine
            // triggers is handled by CoreWebView2_NavigationCompleted.
            waitBaidu = true;
            // The lower-cased UI culture name, for example "zh-cn", is mapped by
            // GoogleDictionary.GetUiLangId and passed to either engine.
            var uiLang = GoogleDictionary.GetUiLangId(CultureInfo.CurrentUICulture.Name.ToLower());

            // When the engine call returns 0 and no fallback runs, no HTML is shown here. The
            // progress bar stays until a navigation completes or Baidu_ErrorCallback calls
            // ShowResult.
            if (cbEngine.SelectedIndex == 0)
            {
                // Google Dictionary
                Logger.WriteLog("Dictionary", LOG_LEVEL.Verbose, string.Format("GoogleDictionaryWV2() source={0}, target={1}, text={2}, ui={3}", sourceLangCode, targetLangCode, tbText.Text, uiLang));
                var result = Baidu.GoogleDictionaryWV2(sourceLangCode, targetLangCode, tbText.Text, uiLang);

                // Code 6 triggers a plain translation through GoogleTranslate. On success, the
                // text is wrapped as HTML and shown directly. result then holds the translation's
                // code, so a failed fallback falls into the branches below.
                if (result == 6)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Debug, "Google dict not supported, try translate, source=" + sourceLangCode + ", target=" + targetLangCode);
                    string resultText;
                    String source;
                    result = (int) GoogleTranslate.TranslateContext(
                            GoogleTranslate.GetPPTranslateId(sourceLangCode),
                            GoogleTranslate.GetPPTranslateId(targetLangCode),
                            GoogleTranslate.GetUiLangId(CultureInfo.CurrentUICulture.Name.ToLower()),
                            tbText.Text, out resultText, out source);
                    if (result == 0)
                    {
                        var useRTL = Languages.IsRTL(targetLangCode);
                        resultText = WrapHtml(resultText, useRTL);
                        ShowResult(resultText, Properties.Resources.CopyrightGoogle);
                    }
                }

                if (result == 7 || result == 4 || result == 6)
                {
                    ShowResult(" ", null);
                    MessageBox.Show(FindOwner(), Properties.Resources.MsgUnsupportedDict, Properties.Resources.TitleMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else if (result == 102 || result == 101 || result == 100)
                {
                    ShowResult(null, null);
                    MessageBox.Show(FindOwner(), Properties.Resources.MsgWebviewNotFound, Properties.Resources.TitleMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else if (result != 0)
                {
                    // Any other non-zero code echoes the input as a plain page through
                    // GenerateFakeResult, logs the code and still counts the lookup in analytics.
                    var resultText = GenerateFakeResult();
                    ShowResult(resultText, Properties.Resources.CopyrightGoogle);
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, string.Format("Google dict error: {0}, source={1}, target={2}", result, sourceLangCode, targetLangCode));
                }
                
                // Reached for code 0 and for the echoed-error case. The early returns above skip
                // it.
                MatomoAnalytics.TrackDict(WPS_OP.Dictionary, WPS_DICT_TYPE.Google, sourceLangCode, targetLangCode);
            }
            else if (cbEngine.SelectedIndex == 1)
            {
                // Baidu Dictionary
                var result = Baidu.BaiduDictionaryWV2(sourceLangCode, targetLangCode, tbText.Text, uiLang);
                // Mirrors the Google path: code 7 falls back to Baidu.Translate, then 7 or 4
                // counts as unsupported and any other non-zero code echoes the input. There is no
                // separate branch for codes 100 to 102 here, so they take the echo path.
                if (result == 7)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Debug, "Baidu dict not supported, try translate, source=" + sourceLangCode + ", target=" + targetLangCode);
                    System.String resultText;
                    result = Baidu.Translate(
                        Baidu.GetBaiduTranslateId(sourceLangCode),
                        Baidu.GetBaiduTranslateId(targetLangCode),
                        tbText.Text, out resultText);
                    if (result == 0)
                    {
                        var useRTL = Languages.IsRTL(targetLangCode);
                        resultText = WrapHtml(resultText, useRTL);
                        ShowResult(resultText, Properties.Resources.CopyrightBaidu);
                    }
                }

                if (result == 7 || result == 4)
                {
                    ShowResult(" ", null);
                    MessageBox.Show(FindOwner(), Properties.Resources.MsgUnsupportedDict, Properties.Resources.TitleMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else if (result != 0)
                {
                    var resultText = GenerateFakeResult();
                    ShowResult(resultText, Properties.Resources.CopyrightBaidu);
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, string.Format("Baidu dict error: {0}, source={1}, target={2}", result, sourceLangCode, targetLangCode));
                }
                
                MatomoAnalytics.TrackDict(WPS_OP.Dictionary, WPS_DICT_TYPE.Baidu, sourceLangCode, targetLangCode);
            }
        }

        /// <summary>
        /// Runs when the retry wait expires. The timer stops itself first, so it reloads only once
        /// per start. The reload raises another NavigationCompleted, which is handled only if
        /// waitBaidu is still true.
        /// </summary>
        private void BaiduWaitTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                baiduWaitTimer.Stop();
                webView2Win.browserTraslated.Reload();
                Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, "Wait timer reached! Try refresh browser.");
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, "BaiduWaitTimer_Tick() error: " + ex);
            }
        }

        /// <summary>
        /// Navigates the browser to a URL reported by Baidu and arms the retry timer.
        /// GlobalEvent.CanDictionaryProcessUrl can block this, and an empty URL is ignored.
        /// </summary>
        private void Baidu_UrlCallback(object sender, BaiduUrlArgs e)
        {
            if (!GlobalEvent.CanDictionaryProcessUrl)
                return;

            Logger.WriteLog("Dictionary", LOG_LEVEL.Verbose, "UrlCallback: " + e.URL);
            if (!string.IsNullOrEmpty(e.URL))
            {
                try
                {
                    webView2Win.browserTraslated.CoreWebView2.Navigate(e.URL);
                    // The timer is stopped only by a NavigationCompleted that reaches the script
                    // stage, by Baidu_ErrorCallback or by closing. Otherwise it reloads the page
                    // once after RETRY_DELAY.
                    baiduWaitTimer.Start();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, "Baidu_UrlCallback() error: " + ex);
                }
            }
        }

        /// <summary>
        /// Finishes a pending lookup once its page has loaded. It classifies the navigation status,
        /// stops the retry timer and injects a script that hides page clutter and reports the found
        /// text. It then reveals the browser when the script returns or JS_DELAY_S seconds pass,
        /// whichever comes first.
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Logger.WriteLog("Dictionary", LOG_LEVEL.Verbose, "CoreWebView2_NavigationCompleted()");
            // Navigations outside a lookup are ignored, including those from ShowResult's
            // NavigateToString.
            if (!waitBaidu)
                return;

            // Any error status other than Unknown, ConnectionAborted and OperationCanceled ends
            // the lookup with the echoed input and a connection message; HostNameNotResolved, for
            // example, lands here.
            if (e.WebErrorStatus != CoreWebView2WebErrorStatus.Unknown && e.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted && e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled)
            {
                ShowResult(GenerateFakeResult(), null);
                MessageBox.Show(FindOwner(), Properties.Resources.MsgCheckInternetOnDict, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // ConnectionAborted and OperationCanceled are only logged. The lookup stays pending,
            // so the retry timer or a later navigation can still complete it.
            if (e.WebErrorStatus != CoreWebView2WebErrorStatus.Unknown)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.Verbose, "WebErrorStatus=" + e.WebErrorStatus);
                return;
            }

            // Only the Unknown status reaches this point. The retry timer is stopped so it does
            // not reload a page that did load.
            baiduWaitTimer.Stop();

            // The delay starts before the script is built, so the JS_DELAY_S bound covers the
            // whole wait.
            var jsDelayTask = Task.Delay(new TimeSpan(0, 0, 0, JS_DELAY_S));

            // The script stays empty when cbEngine has neither index 0 nor 1, and an empty script
            // is then executed.
            string script = "";

            if (cbEngine.SelectedIndex == 0)
            {
                if (webView2Win?.browserTraslated != null &&
                    webView2Win.browserTraslated.CoreWebView2.Source.Contains("dictionary.search.yahoo.com"))
                {
                    // Yahoo script. Once head exists, it adds the tohide and tocutmargin styles
                    // and scrolls to the top. Then every 1 ms, for up to 3001 ticks, it gives
                    // known page parts the tohide class and, at most once, sends either the first
                    // explanation text or, when the no-result element appears, an empty string.
                    script = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
                    document.head.insertAdjacentHTML('beforeend', '<style>.tocutmargin{margin:0}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);
                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;   
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;     
                    var timeoutID = setInterval(function() {
                        if(document.getElementById('sticky-hd')){
                            document.getElementById('sticky-hd').setAttribute('class','tohide');
                        }
                        if(document.getElementById('ys')){
                            document.getElementById('ys').setAttribute('class','tohide');
                        }
                        if(document.getElementById('sidebar')){
                            document.getElementById('sidebar').setAttribute('class','tohide');
                        }
                        if(document.getElementById('right')){
                            document.getElementById('right').setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('bdc').length>0){
                            document.getElementsByClassName('bdc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_k_plus').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_k_plus')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_native_ads').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_native_ads')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compText mt-15 mb-15').length>0){
                            document.getElementsByClassName('compText mt-15 mb-15')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compTextList').length>0){
                            document.getElementsByClassName('compTextList')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementById('results')){
                            document.getElementById('results').setAttribute('class','tocutmargin');
                            document.getElementById('results').removeAttribute('id','results');
                        }
                        if(!isGetResult && document.getElementsByClassName('fz-16 fl-l dictionaryExplanation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('fz-16 fl-l dictionaryExplanation')[0].innerText,'Yahoo',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('w-100p fz-16 va-mid ta-c').length>0){
                            Callback.SendMessage('','Yahoo',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";
                }
                // dictionary.search.yahoo.com

                else
                {
                    // Google script. It uses the same polling scheme with the tohide and
                    // adjustheight styles and hides page parts by replacing their class. At most
                    // once, it reports the first text found in one of its result elements, with
                    // 'Google' as the engine name.
                    script = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
//hide用
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
//有時高度會壞
                    document.head.insertAdjacentHTML('beforeend', '<style>.adjustheight{height:auto}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);

                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;    
                    var timeoutID = setInterval(function() {
// adjust height
                        if(document.getElementsByClassName('frame').length>0){
                            document.getElementsByClassName('frame')[0].setAttribute('class','adjustheight');
                        }
//google 可能出現兩種頁面
//跳出框
                        if(document.getElementsByClassName('notification-area').length>0){
                            document.getElementsByClassName('notification-area')[0].setAttribute('class','tohide');
                        }
//額頭
                        if(document.getElementsByClassName('pGxpHc').length>0){
                            document.getElementsByClassName('pGxpHc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('gb_Vd').length>0){
                            document.getElementsByClassName('gb_Vd')[0].setAttribute('class','tohide');
                        }
// 結果大框框的上半部
                        if(document.getElementsByClassName('rm1UF dHeVVb UnxENd').length>0){
                            document.getElementsByClassName('rm1UF dHeVVb UnxENd')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('aCQag').length>0){
                            document.getElementsByClassName('aCQag')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('hgbeOc').length>0){
                            document.getElementsByClassName('hgbeOc')[0].setAttribute('class','tohide');
                        }
// 結果大框框，有底部翻譯再刪
                        if(document.getElementsByClassName('ccvoYb').length>0 && document.getElementsByClassName('jTj8gd').length>0){
                            //document.getElementsByClassName('ccvoYb')[0].setAttribute('class','tohide');
                            if(!isGetResult && document.getElementsByClassName('kgnlhe').length>0){
                                Callback.SendMessage(document.getElementsByClassName('kgnlhe')[0].innerText, 'Google',count);
                                isGetResult = true;
                            }
                        }
                        //if(document.getElementsByClassName('tlid-source-target').length>0 && document.getElementsByClassName('gt-cd-c').length>1){
                            //if(document.getElementsByClassName('gt-cd-c')[1].childElementCount >0)
                                //document.getElementsByClassName('tlid-source-target')[0].setAttribute('class','tohide');
                        //}
//'提供意見'字串
                        if(document.getElementsByClassName('a88hkc').length>0){
                            document.getElementsByClassName('a88hkc')[0].setAttribute('class','tohide');
                        }
//底部
                        if(document.getElementsByClassName('VlPnLc').length>0){
                            document.getElementsByClassName('VlPnLc')[0].setAttribute('class','tohide');
                        }
//上方空白
                        if(document.getElementsByClassName('VjFXz').length>0){
                            document.getElementsByClassName('VjFXz')[0].setAttribute('class','tohide');
                        }
// find result
                        if(!isGetResult && document.getElementsByClassName('VIiyi').length>0){
                            Callback.SendMessage(document.getElementsByClassName('VIiyi')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('tlid-translation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('tlid-translation')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";
                }
                // google translate
            }
            else if (cbEngine.SelectedIndex == 1)
            {
                // Baidu pages run one of two scripts inside $(function(){...}), so they depend on
                // the loaded page providing a jQuery-style $. The en to zh-CN variant also hides
                // app-read and translate-left, removes the first trans-left inside translate-main,
                // and hides translate-main when a simple-dict block is present.
                if (targetLangCode == "zh-CN" && sourceLangCode == "en")
                {
                    // clearAd.init hides the ids and classes in its lists, narrows the containers
                    // to min-content and reports the target-output text once. It runs again every
                    // 10 ms for up to 3001 ticks, so content that appears later is handled as
                    // well.
                    script = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight',
                                        'app-read'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'translate-left',
                                        'spread-wrap',
                                        'output-hd',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(document.getElementsByClassName('translate-main clearfix').length>0){
                                        if(document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left').length>0){
                                            document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left')[0].remove();
                                        }
                                    }
                                    if(document.getElementsByClassName('simple-dict simple-dict-f').length>0){
                                        $('.translate-main').hide();
                                    }
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);
                        })";
                }
                else
                {
                    // Same routine without the translate-main handling; it hides every trans-left
                    // block instead of removing one.
                    script = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'trans-left',
                                        'output-hd',
                                        'spread-wrap',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);                   
                        })";
                }
                // baidu translate
            }

            // The overlay may already be gone, for example after the window has closed.
            if (webView2Win == null)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.Debug, "Navigated but webView2Win is null!");
                return;
            }
            try
            {
                // Task.WhenAny returns when either the script's task or jsDelayTask finishes, so a
                // script that never returns delays the reveal by at most JS_DELAY_S seconds. The
                // polling inside the page keeps running after this.
                var browserTask = webView2Win.browserTraslated.ExecuteScriptAsync(script);
                await Task.WhenAny(jsDelayTask, browserTask);

                ShowResult(null, null);
                if (cbEngine.SelectedIndex == 1) lbCopyright.Content = Properties.Resources.CopyrightBaidu;
                else if (sourceLangCode == "en" && targetLangCode == "zh-TW") lbCopyright.Content = Properties.Resources.CopyrightYahoo;
                else lbCopyright.Content = Properties.Resources.CopyrightGoogle;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show(FindOwner(), "Navigate error: " + ex);
                Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, "Navigate error: " + ex);
            }
        }

        /// <summary>
        /// The page script's first result text (empty when the page found nothing).
        /// </summary>
        private void WebViewCallback_OnMessage(string text, string engine, int count)
        {
            // count is how many polling ticks ran before the result appeared; 0 means the first
            // tick found it. The display itself is driven by NavigationCompleted, not by this
            // callback.
            Logger.WriteLog("Dictionary", LOG_LEVEL.Verbose, $"{engine} page result after {count} ticks: {text}");
        }

        private void Baidu_ErrorCallback(object sender, BaiduUrlArgs e)
        {
            var errorText = "Error: " + e.URL;
            Console.WriteLine(errorText);
            Logger.WriteLog("Dictionary", LOG_LEVEL.Warning, errorText);
            ShowResult(e.URL, null);
            baiduWaitTimer.Stop();
        }

        private void ShowResult(string resultText, string copyright)
        {
            // Cleared first, so the NavigationCompleted raised by NavigateToString below is
            // ignored.
            waitBaidu = false;
            webView2Win.Visibility = Visibility.Visible;
            progressBar.Visibility = Visibility.Collapsed;
            tbText.IsReadOnly = false;
            webView2Win.browserTraslated.Visibility = Visibility.Visible;
            cbTargetLang.IsHitTestVisible = cbEngine.IsHitTestVisible = true;
            if (string.IsNullOrEmpty(resultText))
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.Debug, "Show empty result.");
                lbCopyright.Content = null;
            }
            else
            {
                try
                {
                    lbCopyright.Content = copyright;
                    webView2Win.browserTraslated.NavigateToString(resultText);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Logger.WriteLog("Dictionary", LOG_LEVEL.Error, "NavigateToString error: " + e.Message);
                    webView2Win.browserTraslated.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Picks the cbTargetLang entry for the current target, falling back to the saved language
        /// and then to the UI language. A code is saved only when it matches an entry; if none
        /// matches, index 0 is selected here and the setting is left alone. Examples with no target
        /// and nothing saved: UI culture fr-FR gives "fr", and zh-HK gives "zh-TW".
        /// </summary>
        private void SetLastTargetLang()
        {
            // first run or other: a target given to the constructor comes before the saved one
            var keyCode = targetLangCode ?? Settings.Default.LastDictionaryLang;
            // When neither is there, the UI language is used. Chinese is split into zh-CN or zh-TW
            // by full culture name, and an English UI defaults to "es".
            if (string.IsNullOrEmpty(keyCode))
            {
                keyCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                if (keyCode == "zh")
                {
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN") keyCode = "zh-CN";
                    else keyCode = "zh-TW";
                }
                else if (keyCode == "en") keyCode = "es";
            }

            // Setting SelectedIndex can raise CbTargetLang_OnSelectionChanged, which overwrites
            // targetLangCode and the saved setting with the selected entry. This includes entry 0
            // when nothing matched.
            var index = 0;
            for (var i = 0; i < cbTargetLang.Items.Count; i++)
            {
                var item = cbTargetLang.Items[i] as LangModel;
                if (item != null)
                {
                    if (item.LanguageCode == keyCode)
                    {
                        index = i;
                        Settings.Default.LastDictionaryLang = keyCode;
                        break;
                    }
                }
            }

            cbTargetLang.SelectedIndex = index;
        }

        /// <summary>
        /// Re-selects the target language, then schedules a lookup on a new 20 ms DispatcherTimer.
        /// TimerCheckInput_Tick stops its sender, so each such timer fires once. Nothing is
        /// scheduled while tbText is null.
        /// </summary>
        private void CbEngine_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLastTargetLang();

            if (tbText == null) return;
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(20);
            timer.Tick += TimerCheckInput_Tick;
            timer.Start();


        }
        /// <summary>
        /// Makes the chosen entry the current target and the saved default. When the browser is
        /// ready and there is text, it repeats the lookup immediately, without the debounce.
        /// </summary>
        private void CbTargetLang_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LangModel lang = cbTargetLang.SelectedItem as LangModel;
            if (lang != null)
            {
                Settings.Default.LastDictionaryLang = targetLangCode = lang.LanguageCode;
                if (browserReady && !string.IsNullOrEmpty(tbText.Text))
                {
                    TimerCheckInput_Tick(null, null);
                }
            }
        }

        /// <summary>
        /// Zooms in by DELTA_BROWSER_ZOOM while the current factor is below MAX_ZOOM; the limit is
        /// tested before the step is added. Exceptions, such as the one raised while webView2Win is
        /// null, are swallowed.
        /// </summary>
        private void Font_Larger(object sender, RoutedEventArgs e)
        {
            try
            {
                if (webView2Win.browserTraslated.ZoomFactor < MAX_ZOOM) webView2Win.browserTraslated.ZoomFactor += DELTA_BROWSER_ZOOM;
            }
            catch { }
        }

        /// <summary>
        /// Computes the reduced factor first and applies it only when it is still above MIN_ZOOM,
        /// so this handler never sets MIN_ZOOM or less.
        /// </summary>
        private void Font_Smaller(object sender, RoutedEventArgs e)
        {
            try
            {
                var newZoom = webView2Win.browserTraslated.ZoomFactor - DELTA_BROWSER_ZOOM;
                if (newZoom > MIN_ZOOM) webView2Win.browserTraslated.ZoomFactor = newZoom;
            }
            catch { }
        }

        /// <summary>
        /// Speaking needs both a supported language, meaning TTS.IsLangSupport is not negative, and
        /// non-empty text in tbText.
        /// </summary>
        private void CheckTtsSource(string langCode)
        {
            if (TTS.IsLangSupport(langCode) < 0)
                btnSpeak.IsEnabled = false;
            else
                btnSpeak.IsEnabled = !string.IsNullOrEmpty(tbText.Text);
        }

        /// <summary>
        /// Tears down in order: it stops both timers so no tick touches the overlay, unhooks
        /// NavigationCompleted, closes and drops the overlay window, stops Baidu work and detaches
        /// from Baidu's events. webView2Win then becomes null, which the location, owner and
        /// visibility helpers check for. Exceptions are logged and the close goes ahead, since
        /// e.Cancel is never set.
        /// </summary>
        private void DictionaryWindow_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                m_TimerCheckInput.Stop();
                baiduWaitTimer.Stop();
                if (webView2Win != null)
                {
                    if (webView2Win.browserTraslated?.CoreWebView2 != null)
                        webView2Win.browserTraslated.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
                    webView2Win.Close();
                    webView2Win = null;
                }
                Baidu.ForceStop();
                Baidu.UrlCallback -= Baidu_UrlCallback;
                Baidu.ErrorCallback -= Baidu_ErrorCallback;
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Dictionary", LOG_LEVEL.Error, "DictionaryWindow_OnClosing error: " + ex);
            }
        }

        /// <summary>
        /// Speaks the current text in the source language. Analytics are recorded only when
        /// TTS.StartSpeak reports success.
        /// </summary>
        private void BtnSpeak_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbText.Text)) return;
            var id = TTS.StartSpeak(sourceLangCode, tbText.Text);
            if (id)
            {
                MatomoAnalytics.TrackTTS(SPEAK_AREA.Dictionary, sourceLangCode);
            }
        }

        /// <summary>
        /// Builds a minimal UTF-8 page that shows the user's own text. Lookups that fail use it so
        /// the result area is not left empty.
        /// </summary>
        private string GenerateFakeResult()
        {
            var fakeResultFormat =
@"<head>
<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>
</head>
<body>
<p>
{0}</p>
</body>
";
            // The input is HTML-encoded so characters such as < and & show as text. For example,
            // "a<b" becomes "a&lt;b".
            return string.Format(fakeResultFormat, System.Net.WebUtility.HtmlEncode(tbText.Text));
        }

        /// <summary>
        /// Wraps translated text in a UTF-8 page with an Arial paragraph, adding dir='rtl' when
        /// asked. Doubled braces in the format come out of string.Format as single CSS braces. Null
        /// or empty input returns null, which ShowResult treats as an empty result. Example:
        /// ("a&lt;b", true) gives &lt;p class='p1' dir='rtl'&gt;a&amp;lt;b&lt;/p&gt;.
        /// </summary>
        private static string WrapHtml(string resultText, bool isRTL)
        {
            if (string.IsNullOrEmpty(resultText)) return null;
            else
            {
                var strRtl = isRTL ? " dir='rtl'" : string.Empty;
                var resultFormat =
                    @"<head>
<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>
<style>
.p1 {{font-family: 'Arial', sans-serif;}}
</style>
</head>
<body>
<p class='p1'{1}>{0}</p>
</body>
";
                return string.Format(resultFormat, System.Net.WebUtility.HtmlEncode(resultText), strRtl);
            }
        }

        /// <summary>
        /// Each search button passes the current text to its search helper, whatever the lookup
        /// state.
        /// </summary>
        private void BtnSearchYoutube_OnClick(object sender, RoutedEventArgs e)
        {
            SearchYoutube(tbText.Text);
        }

        private void BtnSearchWiki_OnClick(object sender, RoutedEventArgs e)
        {
            SearchWiki(tbText.Text);
        }

        private void BtnSearchGoogle_OnClick(object sender, RoutedEventArgs e)
        {
            SearchGoogle(tbText.Text);
        }

        private void BtnSearchBaidu_OnClick(object sender, RoutedEventArgs e)
        {
            SearchBaidu(tbText.Text);
        }
        
        private void BtnSearchYouku_OnClick(object sender, RoutedEventArgs e)
        {
            SearchYouku(tbText.Text);
        }
        
        private void BtnSearchBdWiki_OnClick(object sender, RoutedEventArgs e)
        {
            SearchBaiduWiki(tbText.Text);
        }
        
        /// <summary>
        /// Each search helper escapes the keyword with Uri.EscapeDataString, so "hello world"
        /// becomes hello%20world, and treats null as empty. It then opens the URL through GoURL and
        /// records the search target in analytics.
        /// </summary>
        private void SearchGoogle(string keyword)
        {
            var url = "https://www.google.com/search?q=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Google);
        }

        private void SearchWiki(string keyword)
        {
            // Always searches the English Wikipedia, whatever the source language.
            var url = "https://en.wikipedia.org/wiki/" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Wiki);
        }

        private void SearchYoutube(string keyword)
        {
            var url = "https://www.youtube.com/results?search_query=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.YouTube);
        }

        private void SearchBaidu(string keyword)
        {
            var url = "https://www.baidu.com/s?wd=" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Baidu);
        }

        private void SearchYouku(string keyword)
        {
            var url = "https://so.youku.com/search_video/q_" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.Youku);
        }

        private void SearchBaiduWiki(string keyword)
        {
            var url = "https://baike.baidu.com/item/" + Uri.EscapeDataString(keyword ?? string.Empty);
            GoURL(url);
            MatomoAnalytics.TrackSearch(SEARCH_TARGET.BaiduBaike);
        }

        /// <summary>
        /// Opens the URL through Utility.GoURL and passes this window along.
        /// </summary>
        private void GoURL(string url)
        {
            Utility.GoURL(url, this);
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TitleGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging the title area moves the window; the LocationChanged that follows moves the
            // overlay with it.
            DragMove();
        }

        /// <summary>
        /// Public entry point for a new word. Whitespace-only text is ignored. Before the browser
        /// is ready the word waits in initialWord; afterwards it goes into tbText and triggers the
        /// debounced lookup.
        /// </summary>
        public void SetWord(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (!browserReady) initialWord = text;
                else tbText.Text = text;
            }
        }
        /// <summary>
        /// Changes the source language only when it differs, then updates btnSpeak. Once the
        /// browser is ready, it runs a lookup at once; with empty text that lookup only resets the
        /// display.
        /// </summary>
        public void SetSourceLanguage(string langCode)
        {
            if (langCode != sourceLangCode)
            {
                sourceLangCode = langCode;
                CheckTtsSource(langCode);
                // if has input text, new translation
                if (browserReady) TimerCheckInput_Tick(null, null);
            }
        }
        
        /// <summary>
        /// Keeps the overlay at the BROWSER_X/BROWSER_Y offset. For example, a window at (100, 200)
        /// puts the overlay at (125, 318).
        /// </summary>
        private void DictionaryWindow_OnLocationChanged(object sender, EventArgs e)
        {
            if (webView2Win == null) return;
            webView2Win.Left = this.Left + BROWSER_X;
            webView2Win.Top = this.Top + BROWSER_Y;
        }

        /// <summary>
        /// Owner for message boxes: the overlay when it is visible, else this window once it is
        /// loaded, else null.
        /// </summary>
        private Window FindOwner()
        {
            if (webView2Win != null && webView2Win.Visibility == Visibility.Visible) return webView2Win;
            else if (!this.IsLoaded) return null;
            else return this;
        }

        /// <summary>
        /// Lets other code show or hide the overlay window directly. The call is ignored while no
        /// overlay exists.
        /// </summary>
        public void SetWebviewVisible(Visibility isVisible)
        {
            if (webView2Win != null)
            {
                webView2Win.Visibility = isVisible;                
            }
        }

        /// <summary>
        /// Opens AddWindow modally for the current text, using the same dictionary type rule as
        /// TimerCheckInput_Tick. A true dialog result switches the button to the exists style.
        /// </summary>
        private void BtnBookmark_OnClick(object sender, RoutedEventArgs e)
        {
            DictionaryType dicttype = DictionaryType.Google;
            if (cbEngine.SelectedIndex == 1) dicttype = DictionaryType.Baidu;
            else if (sourceLangCode == "en" && targetLangCode == "zh-TW") dicttype = DictionaryType.Yahoo;

            addWindow = new AddWindow(WpsGo.Bookmark.BookmarkType.Vocabulary, tbText.Text, null, sourceLangCode, targetLangCode, dicttype);
            addWindow.Owner = this;
            var dialogResult = addWindow.ShowDialog();
            if (dialogResult == true)
            {
                btnBookmark.Style = this.FindResource("btnAddBookmarkExist") as Style;
            }
            addWindow = null;
        }

        /// <summary>
        /// Refreshes the items of cbTargetLang on the UI thread. When called from another thread,
        /// Dispatcher.Invoke runs the refresh there and waits for it to finish.
        /// </summary>
        public void RefreshOCR()
        {
            if (!this.Dispatcher.CheckAccess())
                this.Dispatcher.Invoke(() => {
                    cbTargetLang.Items.Refresh();
                });
            else
                cbTargetLang.Items.Refresh();
        }
    }
}
