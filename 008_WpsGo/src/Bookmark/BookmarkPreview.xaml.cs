/*
 * Previews one selected bookmark in three ways: non-vocabulary bookmarks show their text and
 * stored translation, pen-source vocabulary is laid out in a flow document built from the stored
 * JSON translation, and other vocabulary is looked up in a WebView2 dictionary page. A web lookup
 * runs in steps. LookupDictionary starts a request through Baidu, or falls back to a translation
 * shown as wrapped HTML. Baidu_UrlCallback navigates to the returned address,
 * CoreWebView2_NavigationCompleted injects a script that trims the page and reports the result,
 * and ShowResult reveals the browser. The waitBaidu flag ties these steps to the lookup in
 * progress, and browserReady, set once the browser has initialized on Loaded, must be true before
 * any lookup starts. Speak buttons and stepped font and zoom changes complete the view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WpsCommon;
using WpsGo.Translate;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System.Globalization;
using System.Windows.Markup;
using WpsGo.Properties;
using WpsGoTracker;

namespace WpsGo.Bookmark
{
    /// <summary>
    /// BookmarkPreview.xaml 的互動邏輯
    /// </summary>
    public partial class BookmarkPreview : UserControl, IComponentConnector
    {
        private const int SEARCH_DELAY = 1000;
        /// <summary>
        /// Used as the seconds argument of the TimeSpan that bounds how long NavigationCompleted
        /// waits on its injected script.
        /// </summary>
        private const int JS_DELAY_S = 10; // wait for modify web content
        private const int RETRY_DELAY = 3;
        private const int BROWSER_X = 25;
        private const int BROWSER_Y = 118;
        private const int FONT_MAX_STEP = 4;
        private const int FONT_MIN_STEP = -2;
        private const double DELTA_BROWSER_ZOOM = 0.1;
        /// <summary>
        /// Created by InitWebviewEnvironment with a per-user data folder and passed to
        /// EnsureCoreWebView2Async. It stays null if creation failed on the first attempt.
        /// </summary>
        private CoreWebView2Environment env;
        /// <summary>
        /// The headword run of the pen-dictionary view, kept as one instance across bookmarks. It
        /// has its own FontSize, so it does not inherit flowDoc's size and the font handlers must
        /// resize it separately.
        /// </summary>
        private readonly Run vocabularyRun = new Run();
        /// <summary>
        /// The bookmark shown now, or null after HideAll. SetBookmark compares against its Id to
        /// skip reselection, and the TTS and navigation handlers read it.
        /// </summary>
        private Bookmark bookmark;
        /// <summary>
        /// True only while a web lookup started by LookupDictionary is pending. ShowResult, HideAll
        /// and SetBookmark clear it. Because ShowResult clears it before calling NavigateToString,
        /// the NavigationCompleted raised by that string page returns early instead of injecting a
        /// script.
        /// </summary>
        private bool waitBaidu;
        /// <summary>
        /// Set once CoreWebView2 has been created and wired up. LookupDictionary does nothing until
        /// it is true, so a vocabulary bookmark selected earlier shows no web result.
        /// </summary>
        private bool browserReady;
        /// <summary>
        /// Net number of font steps applied, kept between FONT_MIN_STEP and FONT_MAX_STEP. Each
        /// step is 2 pt of text and DELTA_BROWSER_ZOOM of browser zoom.
        /// </summary>
        private int fontStep;
        /// <summary>
        /// Guards the Baidu callback subscription so that a second run of BrowserTraslated_Loaded
        /// does not attach the handlers twice. Unloaded detaches them and resets it.
        /// </summary>
        private bool baiduLoaded;
        /// <summary>
        /// The browser used for every web result. It starts as the XAML element browserTraslated
        /// and SetWebview can swap in another instance.
        /// </summary>
        private WebView2 webView2;

        /// <summary>
        /// Raised after the browser has been initialized and browserReady is set, so a listener can
        /// tell when dictionary lookups are able to run.
        /// </summary>
        public event EventHandler BrowserReady;

        /// <summary>
        /// 劃詞選中的內容預覽介面
        /// </summary>
        public BookmarkPreview()
        {
            // Must run first: browserTraslated and the other named elements exist only after
            // InitializeComponent, and the next lines read them.
            InitializeComponent();
            Unloaded += BookmarkPreview_Unloaded;
            // Subscribes at construction; the Loaded handler removes and re-adds this same
            // handler, so the instance still holds a single subscription.
            TTS.SpeakCompleted += TTS_SpeakCompleted;
            // Starting headword size in the pen view. Font_Larger and Font_Smaller shift it in 2
            // pt steps.
            vocabularyRun.FontSize = 20;
            webView2 = browserTraslated;
            Loaded += BookmarkPreview_Loaded;
        }

        /// <summary>
        /// Runs on each load. It re-attaches the speak-completed handler that Unloaded removed.
        /// </summary>
        private void BookmarkPreview_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded detaches it, so a control loaded again attaches it once more.
            TTS.SpeakCompleted -= TTS_SpeakCompleted;
            TTS.SpeakCompleted += TTS_SpeakCompleted;
        }

        /// <summary>
        /// Tears down whatever can still call back into this control after it leaves the tree: the
        /// pending dictionary request, the Baidu and TTS handlers, and the navigation handler.
        /// baiduLoaded is reset so that the next browser Loaded subscribes again.
        /// </summary>
        private void BookmarkPreview_Unloaded(object sender, RoutedEventArgs e)
        {
            Baidu.ForceStop();
            Baidu.UrlCallback -= Baidu_UrlCallback;
            Baidu.ErrorCallback -= Baidu_ErrorCallback;
            baiduLoaded = false;
            TTS.SpeakCompleted -= TTS_SpeakCompleted;
            // CoreWebView2 is null until EnsureCoreWebView2Async has finished, so an unload before
            // initialization skips the browser cleanup.
            if (webView2.CoreWebView2 != null)
            {
                webView2.CoreWebView2.Stop();
                webView2.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            }
        }

        /// <summary>
        /// Replaces the browser used for results. The Loaded handler moves to wv2, and the handler
        /// is taken off the XAML browser if it was attached there, so initialization runs against
        /// wv2. For that to take effect, call this before the new browser loads.
        /// </summary>
        public void SetWebview(WebView2 wv2)
        {
            if (wv2 == null)
                Logger.WriteLog("BookmarkPreview", LOG_LEVEL.ERROR, "SetWebview() but wv2 is null!");
            
            webView2 = wv2;
            wv2.Loaded += BrowserTraslated_Loaded;
            browserTraslated.Loaded -=
                BrowserTraslated_Loaded;
        }

        /// <summary>
        /// Clears the current bookmark and collapses every result area. Because bookmark becomes
        /// null, the next SetBookmark with a non-null bookmark is never treated as a reselection.
        /// The speak buttons are left as they were.
        /// </summary>
        public void HideAll()
        {
            Baidu.ForceStop();
            bookmark = null;
            waitBaidu = false;
            progress.Visibility = Visibility.Collapsed;
            webView2.Visibility = Visibility.Collapsed;
            vocabularyBox.Visibility = Visibility.Collapsed;
            tbTranslation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Chooses the view for b. Pen vocabulary goes to ShowPenResult, other vocabulary goes to a
        /// web lookup through LookupDictionary, and any other type fills the two text runs
        /// directly.
        /// </summary>
        public void SetBookmark(Bookmark b)
        {
            // Both ids are compared through null-propagation, so two null bookmarks, or a bookmark
            // with the same Id as the current one, return early. Reselecting the same item
            // therefore keeps the current page, scroll position and speak state. A null b with a
            // non-null current bookmark hides the preview.
            if (bookmark?.Id == b?.Id)
                // same id, no need update
                return;
            if (b == null)
            {
                HideAll();
                return;
            }
            // Any earlier lookup is cancelled before the new one starts: waitBaidu is cleared so
            // late callbacks for the old bookmark are ignored, and Baidu.ForceStop stops the
            // request.
            bookmark = b;
            waitBaidu = false;
            Baidu.ForceStop();
            // Refreshes the speak button for the new bookmark's language and text, and resets it
            // to the Speak state.
            CheckTtsSource();
            progress.Visibility = Visibility.Collapsed;
            if (bookmark.BookmarkType == BookmarkType.Vocabulary)
            {
                if (bookmark.BookmarkSource == Source.Pen)
                {
                    // 筆字典
                    webView2.Visibility = Visibility.Collapsed;
                    vocabularyBox.Visibility = Visibility.Visible;
                    tbTranslation.Visibility = Visibility.Collapsed;
                    ShowPenResult();
                }
                else
                {
                    vocabularyBox.Visibility = Visibility.Collapsed;
                    tbTranslation.Visibility = Visibility.Collapsed;
                    // webView2 is not collapsed here, because LookupDictionary collapses it and
                    // shows the progress indicator itself. If the browser is not ready yet, the
                    // browser keeps its previous visibility.
                    LookupDictionary();
                }
            }
            else
            {
                webView2.Visibility = Visibility.Collapsed;
                vocabularyBox.Visibility = Visibility.Collapsed;
                tbTranslation.Visibility = Visibility.Visible;
                textRun.Text = bookmark.Text;
                transRun.Text = bookmark.Translation;
            }
        }

        /// <summary>
        /// Builds the shared WebView2 environment with its user data under
        /// LocalApplicationData\WpsGo\WV2. The null first argument makes WebView2 use the installed
        /// runtime. On failure it logs the error, returns false and leaves env unchanged.
        /// </summary>
        private async Task<bool> InitWebviewEnvironment()
        {
            var tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\WpsGo\\WV2\\";
            try
            {
                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath); 
                env = await CoreWebView2Environment.CreateAsync(null, tempPath);
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteLog("BookmarkPreview", LOG_LEVEL.ERROR, "Failed to set webview2 data: " + e);
                return false;
            }
        }

        /// <summary>
        /// ref:  https://docs.microsoft.com/en-us/microsoft-edge/webview2/get-started/wpf?tabs=csharp
        /// </summary>
        private async void BrowserTraslated_Loaded(object sender, RoutedEventArgs e)
        {
            // The result is not checked, so when environment creation fails, env keeps its
            // previous value (null on the first attempt) when passed on below.
            await InitWebviewEnvironment();
            try
            {
                await webView2.EnsureCoreWebView2Async(env);
                webView2.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView2.CoreWebView2.Settings.AreDevToolsEnabled = false;
                webView2.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                // The injected scripts reach this object as
                // chrome.webview.hostObjects.WebViewCallback and call SendMessage with a text, an
                // engine name and a tick count, the same three values WebViewCallback_OnMessage
                // takes.
                webView2.CoreWebView2.AddHostObjectToScript("WebViewCallback", new Tools.WebViewCallback(WebViewCallback_OnMessage));
                if (!baiduLoaded)
                {
                    Baidu.UrlCallback += Baidu_UrlCallback;
                    Baidu.ErrorCallback += Baidu_ErrorCallback;
                    baiduLoaded = true;
                }
                browserReady = true;
                BrowserReady?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("BookmarkPreview", LOG_LEVEL.ERROR, "Failed to init webview2: " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts a web lookup for the current vocabulary bookmark. It shows progress, sets
        /// waitBaidu, and asks either the Yahoo/Google path or the Baidu path for a dictionary
        /// page. If the dictionary does not support the language pair, it tries a plain translation
        /// that is shown at once as wrapped HTML. A successful dictionary request completes later
        /// through Baidu_UrlCallback and NavigationCompleted.
        /// </summary>
        private void LookupDictionary()
        {
            if (!browserReady) return;
            progress.Visibility = Visibility.Visible;
            webView2.Visibility = Visibility.Collapsed;
            var isRTL = Languages.IsRTL(bookmark.TargetLanguage);
            if (isRTL)
            {
                // The grid and the browser both get the target language's direction, so an RTL
                // target such as Arabic lays out right to left.
                browserGrid.FlowDirection = webView2.FlowDirection = FlowDirection.RightToLeft;
            }
            else
            {
                browserGrid.FlowDirection = webView2.FlowDirection = FlowDirection.LeftToRight;
            }

            waitBaidu = true;
            // The UI culture name is lowercased before lookup, for example "zh-TW" becomes
            // "zh-tw".
            var uiLang = GoogleDictionary.GetUiLangId(CultureInfo.CurrentUICulture.Name.ToLower());
            // A DictionaryType of 0 is handled the same as Yahoo, so bookmarks with no dictionary
            // set use this path.
            if (bookmark.DictionaryType == 0 || bookmark.DictionaryType == DictionaryType.Yahoo)
            {
                // yahoo
                var errorCode = Baidu.GoogleDictionaryWV2(bookmark.SourceLanguage, bookmark.TargetLanguage, bookmark.Text, uiLang);
                // Only EXCEPTION_NOT_FOUND from the dictionary call triggers the translate
                // fallback. Other codes go directly to the switch below.
                if (errorCode == (int) TranslateException.EXCEPTION_NOT_FOUND)
                {
                    //language not supported
                    Logger.WriteLog("BookmarkPreview", LOG_LEVEL.INFO,
                        "Google dict not supported, try translate, source=" + bookmark.SourceLanguage + ", target=" + bookmark.TargetLanguage);
                    // try translate
                    errorCode = (int)GoogleTranslate.TranslateContext(GoogleTranslate.GetPPTranslateId(bookmark.SourceLanguage),
                        GoogleTranslate.GetPPTranslateId(bookmark.TargetLanguage),
                        GoogleTranslate.GetUiLangId(CultureInfo.CurrentUICulture.Name.ToLower()),
                        bookmark.Text,
                        out var outText, out var romanText);
                    // A zero code means the translation succeeded, and its text is shown
                    // immediately as HTML. ShowResult also clears waitBaidu, so any URL callback
                    // that arrives later is ignored.
                    if (errorCode == 0)
                    {
                        outText = WrapHtml(outText, isRTL);
                        ShowResult(outText, Properties.Resources.CopyrightGoogle);
                    }
                }

                // Runs on the final code, which is the translate result when the fallback was
                // used. So a fallback that also reports NOT_FOUND still ends in the
                // unsupported-dictionary message.
                switch (errorCode)
                {
                    case (int) TranslateException.EXCEPTION_DICT_NOT_SUPPORTED:
                    case (int) TranslateException.EXCEPTION_JSON_PARSE_FAIL:
                    case (int) TranslateException.EXCEPTION_NOT_FOUND:
                        ShowResult(" ", null);
                        MessageBox.Show(Window.GetWindow(this), Properties.Resources.MsgUnsupportedDict,
                            Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case (int) TranslateException.EXCEPTION_COM:
                    case (int) TranslateException.EXCEPTION_BROWSER:
                    case (int) TranslateException.EXCEPTION_WEBVIEW:
                        ShowResult(null, null);
                        MessageBox.Show(Window.GetWindow(this), Properties.Resources.MsgWebviewNotFound,
                            Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    // The request was accepted. waitBaidu stays true, and the page arrives through
                    // Baidu_UrlCallback.
                    case (int)TranslateException.EXCEPTION_SUCCESS:
                        break;
                    default:
                        // other exception
                        var fake = GenerateFakeResult(bookmark.Text);
                        ShowResult(fake, Properties.Resources.CopyrightGoogle);
                        Logger.WriteLog("BookmarkPreview", LOG_LEVEL.WARN,
                            $"Google dict error: {errorCode}, source={bookmark.SourceLanguage}, target={bookmark.TargetLanguage}");
                        break;
                }
            }
            else if (bookmark.DictionaryType == DictionaryType.Baidu)
            {
                // baidu
                var errorCode = Baidu.BaiduDictionaryWV2(bookmark.SourceLanguage,
                    bookmark.TargetLanguage, bookmark.Text, uiLang);
                // The Baidu path falls back to Baidu.Translate on DICT_NOT_SUPPORTED, unlike the
                // Yahoo path, which falls back on NOT_FOUND.
                if (errorCode == (int) TranslateException.EXCEPTION_DICT_NOT_SUPPORTED)
                {
                    //language not supported
                    // try translate
                    Logger.WriteLog("BookmarkPreview", LOG_LEVEL.INFO,
                        "Baidu dict not supported, try translate, source=" + bookmark.SourceLanguage + ", target=" + bookmark.TargetLanguage);
                    errorCode = Baidu.Translate(Baidu.GetBaiduTranslateId(bookmark.SourceLanguage),
                        Baidu.GetBaiduTranslateId(bookmark.TargetLanguage), bookmark.Text, out var outText);
                    // On success the translation is shown right away. A failed fallback leaves its
                    // code for the switch below.
                    if (errorCode == (int) TranslateException.EXCEPTION_SUCCESS)
                    {
                        outText = WrapHtml(outText, isRTL);
                        ShowResult(outText, Properties.Resources.CopyrightBaidu);
                    }
                }
                // DICT_NOT_SUPPORTED can only reach here if the translate fallback itself returned
                // it.
                switch (errorCode)
                {
                    case (int) TranslateException.EXCEPTION_DICT_NOT_SUPPORTED:
                    case (int) TranslateException.EXCEPTION_JSON_PARSE_FAIL:
                        ShowResult(" ", null);
                        MessageBox.Show(Window.GetWindow(this), Properties.Resources.MsgUnsupportedDict,
                            Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case (int) TranslateException.EXCEPTION_SUCCESS:
                        // browser success, wait for url callback or error
                        break;
                    default:
                        // other exception
                        var fake = GenerateFakeResult(bookmark.Text);
                        ShowResult(fake, Properties.Resources.CopyrightBaidu);
                        Logger.WriteLog("BookmarkPreview", LOG_LEVEL.WARN,
                            $"Baidu dict error: {errorCode}, source={bookmark.SourceLanguage}, target={bookmark.TargetLanguage}");
                        break;
                }
            }
        }

        /// <summary>
        /// Produces a minimal UTF-8 HTML page whose only paragraph is the HTML-encoded text, so
        /// "a&lt;b" displays literally as "a&amp;lt;b" in the markup. Null text encodes to an empty
        /// paragraph.
        /// </summary>
        private static string GenerateFakeResult(string text)
        {
            var outText = "<head>\n" +
                          "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>\n" +
                          "</head>\n" +
                          "<body>\n<p>\n" + WebUtility.HtmlEncode(text) + "</p>\n</body>\n";
            return outText;
        }

        /// <summary>
        /// Wraps translated text in a UTF-8 page with an Arial paragraph, adding dir='rtl' for
        /// right-to-left targets. Null or empty input returns null, so ShowResult then treats the
        /// result as empty and does not navigate.
        /// </summary>
        private static string WrapHtml(string resultText, bool isRTL)
        {
            if (string.IsNullOrEmpty(resultText)) return null;
            var direction = isRTL ? " dir='rtl'" : string.Empty;
            var outText = "<head>\n" +
                          "<meta http-equiv='Content-Type' content='text/html;charset=UTF-8'>\n" +
                          "<style>\n.p1 {font-family: 'Arial', sans-serif;}\n</style>\n" +
                          "</head>\n" +
                          "<body>\n<p class='p1'" + direction + ">" +
                          WebUtility.HtmlEncode(resultText) +
                          "</p>\n</body>\n";
            return  outText;
        }

        /// <summary>
        /// Receives the page address for a pending dictionary request. Navigating to it leads to
        /// CoreWebView2_NavigationCompleted, where the cleanup script is injected.
        /// </summary>
        private void Baidu_UrlCallback(object sender, BaiduUrlArgs e)
        {
            Logger.WriteLog("BookmarkPreview", LOG_LEVEL.DEBUG, "UrlCallback: " + e.URL);
            // A callback that arrives after the lookup was cancelled or already answered is
            // dropped, so it cannot replace the page now shown.
            if (!waitBaidu) return;
            if (!string.IsNullOrEmpty(e.URL)) webView2.CoreWebView2.Navigate(e.URL);
        }

        /// <summary>
        /// The page script's first result text (empty when the page found nothing).
        /// </summary>
        private void WebViewCallback_OnMessage(string text, string engine, int count)
        {
            Logger.WriteLog("BookmarkPreview", LOG_LEVEL.TRACE, $"{engine} page result after {count} ticks: {text}");
        }

        private void Baidu_ErrorCallback(object sender, BaiduUrlArgs e)
        {
            var msg = "Error: " + e.URL;
            Console.WriteLine(msg);
            Logger.WriteLog("BookmarkPreview", LOG_LEVEL.WARN, msg);
            ShowResult(e.URL, null);
        }

        /// <summary>
        /// WebView2 link loading complete
        /// </summary>
        private async void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Logger.WriteLog("BookmarkPreview", LOG_LEVEL.DEBUG, "CoreWebView2_NavigationCompleted()");
            // String pages from ShowResult also raise this event. They are ignored because
            // ShowResult clears waitBaidu first.
            if (!waitBaidu) return;
            // WebView2 reports Unknown when a navigation succeeds, so this branch handles the real
            // network errors. ConnectionAborted and OperationCanceled are passed over so that an
            // interrupted load does not raise the message box.
            if (e.WebErrorStatus != CoreWebView2WebErrorStatus.Unknown &&
                e.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted &&
                e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled)
            {
                ShowResult(bookmark.Text, null);
                MessageBox.Show(Window.GetWindow(this), Properties.Resources.MsgCheckInternetOnDict,
                    Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // An aborted or cancelled load returns with waitBaidu still true and the progress
            // indicator visible, so a navigation that completes later can still finish the lookup.
            if (e.WebErrorStatus != CoreWebView2WebErrorStatus.Unknown)
            {
                Logger.WriteLog("BookmarkPreview", LOG_LEVEL.DEBUG, "WebErrorStatus=" + e.WebErrorStatus);
                return;
            }
            // The timeout starts here, before a script is chosen or run, so the JS_DELAY_S (10 s)
            // bound covers the whole wait.
            Task jsDelayTask = Task.Delay(new TimeSpan(0, 0, 0, JS_DELAY_S));
            // Stays empty when the dictionary type matches none of the branches below. The
            // Yahoo/default branch picks the Yahoo script when the current source is on the Yahoo
            // dictionary host and the Google script otherwise. The Baidu branch has a variant for
            // English to zh-CN and one for all other pairs.
            var script = "";
            // find result by keyword
            if (bookmark.DictionaryType == 0 || bookmark.DictionaryType == DictionaryType.Yahoo)
            {
                // yahoo
                if (webView2.CoreWebView2.Source.Contains("dictionary.search.yahoo.com"))
                {
                    // Each script first adds hiding and layout style classes to the head once it
                    // exists. It then polls up to 3000 ticks, replacing the class of known page
                    // elements with tohide and reporting the first result text once, guarded by
                    // isGetResult.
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
                else
                {
                    //google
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
            }
            else if (bookmark.DictionaryType == DictionaryType.Baidu)
            {
                //baidu
                if (bookmark.TargetLanguage == "zh-CN" && bookmark.SourceLanguage == "en")
                {
                    // The Baidu scripts run inside $(function ...), so they depend on a $ helper
                    // the page provides. They clean the page once, then repeat the same cleanup
                    // every 10 ms for 3000 ticks. This variant also removes the left translation
                    // pane and hides translate-main when the simple dictionary block is present.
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
                    // 其他語言沒有miniscreen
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
            }

            // The polling intervals keep running in the page after this task completes, so the
            // cleanup goes on while the result is already visible.
            Task<string> browserTask = webView2.ExecuteScriptAsync(script);

            try
            {
                //因為function是非同步的，如果在loading完後直接調用javascript，會出現找不到變數的錯誤。
                //不然就weiting但尋找不到動態產生的值
                await Task.WhenAny(jsDelayTask, browserTask); 
                ShowResult(null, null);
                if (bookmark.DictionaryType == DictionaryType.Baidu)
                    lbCopyright.Content = Properties.Resources.CopyrightBaidu;
                else
                    lbCopyright.Content = Properties.Resources.CopyrightGoogle;
            }
            catch (Exception ex)
            {
                // Any exception from the wait or the script is logged and shown. waitBaidu stays
                // set and the progress indicator stays visible in that case.
                Console.WriteLine(ex);
                MessageBox.Show(Window.GetWindow(this), "Bookmark navigate error: " + ex);
                Logger.WriteLog("BookmarkPreview", LOG_LEVEL.WARN,
                    "Bookmark navigate error: " + ex);
            }
        }

        private void ShowResult(string resultText, string copyright)
        {
            waitBaidu = false;
            webView2.Visibility = Visibility.Visible;
            progress.Visibility = Visibility.Collapsed;
            if (string.IsNullOrEmpty(resultText))
            {
                Logger.WriteLog("BookmarkPreview", LOG_LEVEL.INFO, "Show empty result.");
                lbCopyright.Content = null;
            }
            else
            {
                try
                {
                    lbCopyright.Content = copyright;
                    // Loading this string raises NavigationCompleted. Because waitBaidu was
                    // cleared above, that handler returns early.
                    webView2.NavigateToString(resultText);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Logger.WriteLog("BookmarkPreview", LOG_LEVEL.ERROR,
                        "NavigateToString error: " + e.Message);
                    webView2.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Rebuilds the flow document from the bookmark's JSON translation. The JSON layout depends
        /// on the languages: a Japanese target, a zh source with an English target, or a general
        /// format for all other pairs. In each case invalid or null JSON leaves only the headword
        /// paragraph.
        /// </summary>
        private void ShowPenResult()
        {
            var flow = flowDoc;
            flow.Blocks.Clear();
            vocabularyRun.Text = bookmark.Text;

            // The same vocabularyRun instance is reused. Its font size therefore keeps the changes
            // made by Font_Larger and Font_Smaller. It leaves its old paragraph first, since a run
            // can belong to one paragraph only.
            (vocabularyRun.Parent as Paragraph)?.Inlines.Remove(vocabularyRun);
            // The headword always comes first, so it is shown even when the JSON parse below
            // fails.
            flow.Blocks.Add(new Paragraph(vocabularyRun));
            if (bookmark.TargetLanguage == "ja")
            {
                // Japanese-Chinese dictionary
                PenJapaneseDictionary penJpDic;
                try
                {
                    penJpDic = JsonConvert.DeserializeObject<PenJapaneseDictionary>(bookmark.Translation);
                    if (penJpDic == null) return;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return;
                }

                var runPronunciation = new Run();
                // Produces one line such as "US [a]  UK [b]  " with two spaces after each entry.
                foreach (var pron in penJpDic.pronunciation)
                    runPronunciation.Text += pron.name + " [" + pron.phonics + "]  ";
                flow.Blocks.Add(new Paragraph(runPronunciation));

                // The non-generic List is System.Windows.Documents.List, a numbered block list,
                // not the generic collection.
                var exampleList = new List();
                exampleList.MarkerStyle = TextMarkerStyle.Decimal;
                exampleList.Padding = new Thickness(30, 0, 0, 0);
                foreach (var pdef in penJpDic.dictionary)
                {
                    var p = new Paragraph();
                    p.Inlines.Add(new Bold(new Run(pdef.pos)));
                    p.Inlines.Add(new Run(" " + pdef.def));
                    // Entries without sentences still get an item with their part of speech and
                    // definition.
                    if (pdef.sentenceList != null)
                    {
                        foreach (var ex in pdef.sentenceList)
                        {
                            var str = Environment.NewLine + ex.sentence + Environment.NewLine + ex.translate;
                            p.Inlines.Add(new Run(str));
                        }
                    }

                    var item = new ListItem(p);
                    item.Margin = new Thickness(0, 5, 0, 0);
                    exampleList.ListItems.Add(item);
                }

                flow.Blocks.Add(exampleList);
            }
            else if (bookmark.SourceLanguage.Contains("zh") && bookmark.TargetLanguage == "en")
            {
                // English-Chinese dictionary

                List<PenEnglishDictionary> engDicList;
                try
                {
                    engDicList = JsonConvert.DeserializeObject<List<PenEnglishDictionary>>(bookmark.Translation);
                    if (engDicList == null) return;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return;
                }

                // Each entry in the JSON array adds its own heading paragraph followed by its own
                // numbered list of explanations.
                foreach (var engDic in engDicList)
                {
                    var run = new Run(engDic.category + " [" + engDic.phonogram + "] ");
                    flow.Blocks.Add(new Paragraph(run));

                    var exampleList = new List();
                    exampleList.MarkerStyle = TextMarkerStyle.Decimal;
                    exampleList.Padding = new Thickness(30, 0, 0, 0);
                    foreach (var def in engDic.sentenceList)
                    {
                        // Every item holds the explanation paragraph followed by one paragraph for
                        // each example sentence with its translation.
                        var item = new ListItem();
                        item.Margin = new Thickness(0, 0, 0, 5);
                        exampleList.ListItems.Add(item);
                        var p = new Paragraph();
                        p.Inlines.Add(new Run(def.explain));
                        item.Blocks.Add(p);
                        foreach (var e in def.sentenceList)
                        {
                            var p2 = new Paragraph();
                            p2.Inlines.Add(new Run(e.sentence + Environment.NewLine));
                            p2.Inlines.Add(new Run(e.translate));
                            item.Blocks.Add(p2);
                        }
                    }

                    flow.Blocks.Add(exampleList);
                }
            }
            else
            {
                PenDictionary penDic;
                try
                {
                    penDic = JsonConvert.DeserializeObject<PenDictionary>(bookmark.Translation);
                    if (penDic == null) return;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return;
                }

                var runPronunciation = new Run();
                foreach (var pron in penDic.audio)
                    runPronunciation.Text += pron.name + " [" + pron.phonics + "]  ";
                flow.Blocks.Add(new Paragraph(runPronunciation));

                var p = new Paragraph();
                // Newlines go between definitions only. With three definitions, the first two end
                // in a newline and the last does not, so no blank line appears before the example
                // header.
                for (var i = 0; i < penDic.def.Count; i++)
                {
                    p.Inlines.Add(new Bold(new Run(penDic.def[i].pos)));
                    var str = " " + penDic.def[i].def;
                    if (i < penDic.def.Count - 1) str += Environment.NewLine;
                    p.Inlines.Add(new Run(str));
                }

                flow.Blocks.Add(p);
                // The example header is added only when the target language code contains "zh".
                // The example list follows either way.
                if (bookmark.TargetLanguage.Contains("zh"))
                {
                    var centerRun = new Run(Properties.Resources.BookmarkExample);
                    flow.Blocks.Add(new Paragraph(centerRun));
                }

                var exampleList = new List();
                exampleList.MarkerStyle = TextMarkerStyle.Decimal;
                exampleList.Padding = new Thickness(30, 0, 0, 0);
                foreach (var ex in penDic.example)
                {
                    var str = ex.sentence + Environment.NewLine + ex.translate;
                    var item = new ListItem(new Paragraph(new Run(str)));
                    item.Margin = new Thickness(0, 0, 0, 5);
                    exampleList.ListItems.Add(item);
                }

                flow.Blocks.Add(exampleList);
            }
        }

        /// <summary>
        ///     播放生字內容
        /// </summary>
        private void BtnSpeak_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing to speak after HideAll or before any bookmark is set.
            if (bookmark == null) return;
            var ret = TTS.StartSpeak(bookmark.SourceLanguage, bookmark.Text);
            // The buttons switch to Stop only when speech actually started. TTS_SpeakCompleted or
            // the Stop button later brings Speak back.
            if (ret)
            {
                btnSpeak.Visibility = Visibility.Collapsed;
                btnStopSpeak.Visibility = Visibility.Visible;
                Tools.MatomoAnalytics.TrackTTS(SPEAK_AREA.PREVIEW, bookmark.SourceLanguage);
            }
        }

        /// <summary>
        ///     停止播放生字內容
        /// </summary>
        private void BtnStopSpeak_OnClick(object sender, RoutedEventArgs e)
        {
            TTS.StopSpeak();
            RestoreTtsButtons();
        }

        /// <summary>
        ///     播放生詞完成時設定為預設的播放
        /// </summary>
        private void TTS_SpeakCompleted(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs CheckTtsSource on the control's thread, which touching the
            // buttons requires if the completion event is raised on another thread.
            Dispatcher.Invoke(CheckTtsSource);
        }

        /// <summary>
        /// Sets the Speak button for the current bookmark. It is disabled when there is no
        /// bookmark, when IsLangSupport returns a negative value for the source language, or when
        /// the text is empty, and the Speak/Stop pair is reset to Speak.
        /// </summary>
        private void CheckTtsSource()
        {
            if (bookmark == null)
            {
                btnSpeak.IsEnabled = false;
                return;
            }

            var ret = TTS.IsLangSupport(bookmark.SourceLanguage);
            if (ret < 0)
                btnSpeak.IsEnabled = false;
            else
                btnSpeak.IsEnabled = !string.IsNullOrEmpty(bookmark.Text);

            btnStopSpeak.Visibility = Visibility.Collapsed;
            btnSpeak.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The visibility reset here is repeated inside CheckTtsSource, which also recomputes
        /// whether Speak is enabled.
        /// </summary>
        private void RestoreTtsButtons()
        {
            btnStopSpeak.Visibility = Visibility.Collapsed;
            btnSpeak.Visibility = Visibility.Visible;
            CheckTtsSource();
        }

        private void Font_Larger(object sender, RoutedEventArgs e)
        {
            // The limit is checked before incrementing, so fontStep stops at FONT_MAX_STEP (4).
            // From 0 that gives at most +8 pt and a +0.4 zoom.
            if (fontStep >= FONT_MAX_STEP) return;
            fontStep++;
            // The flow document, the headword run with its own size, and the plain translation
            // text block are each changed by 2 pt, so every view keeps the same step.
            flowDoc.FontSize += 2;
            vocabularyRun.FontSize += 2;
            tbTranslation.FontSize += 2;
            try
            {
                // An exception from the zoom change is swallowed, so the text sizes and fontStep
                // stay changed even if the browser zoom is not.
                webView2.ZoomFactor += DELTA_BROWSER_ZOOM;
            }
            catch
            {
            }
        }

        private void Font_Smaller(object sender, RoutedEventArgs e)
        {
            // The limit is checked before decrementing, so fontStep stops at FONT_MIN_STEP (-2).
            // From 0 that gives at most -4 pt and a -0.2 zoom.
            if (fontStep <= FONT_MIN_STEP) return;
            fontStep--;
            // Mirrors Font_Larger: the three text targets each shrink by 2 pt.
            flowDoc.FontSize -= 2;
            vocabularyRun.FontSize -= 2;
            tbTranslation.FontSize -= 2;
            try
            {
                // As in Font_Larger, a zoom failure is ignored and the text changes above still
                // apply.
                webView2.ZoomFactor -= DELTA_BROWSER_ZOOM;
            }
            catch
            {
            }
        }
    }
}
