namespace WpsGoTracker
{
    using Piwik.Tracker;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows;

    /// <summary>
    /// OP recordType.
    /// </summary>
    public enum WPS_OP
    {
        /// <summary>
        /// When you first time open a app.
        /// </summary>
        Launch,

        /// <summary>
        /// When you open a app, but same day opening the app before.
        /// </summary>
        LaunchDaily,

        /// <summary>
        /// When ad done and show onto the user screen.
        /// </summary>
        AD,

        /// <summary>
        /// Click buffer mode button, once for one click action.
        /// </summary>
        BufferMode,

        /// <summary>
        /// After selecting and clicking OCR button to ready to do OCR.
        /// </summary>
        OCR,

        /// <summary>
        /// After clicking translate button to search translate result.
        /// </summary>
        Translate,

        /// <summary>
        /// After clicking dictionary button to search dictionary result.
        /// </summary>
        Dictionary,

        /// <summary>
        /// After clicking speak button to speaking the result.
        /// </summary>
        Speak,

        /// <summary>
        /// When successfully download file to user's computer from app.
        /// </summary>
        DownloadFile,

        /// <summary>
        /// When clicking the 'insert' button and successfully inserted into OOXX file.
        /// </summary>
        InsertFile,

        /// <summary>
        /// When clicking the 'send button' and opening the app user select.
        /// </summary>
        SendButton,

        /// <summary>
        /// When state change to translate mode from dictionary mode, once by each change action.
        /// </summary>
        TranslateMode,

        /// <summary>
        /// When state change to dictionary mode from translate mode, once by each change action.
        /// </summary>
        DictionaryMode,

        /// <summary>
        /// When user click the 'send text to app' menu.
        /// </summary>
        SendTextToApp,

        /// <summary>
        /// When user click the 'share' menu.
        /// </summary>
        Share,

        /// <summary>
        /// Whenn user click the 'Add' button on bookmark UI and dealing with db correctly, record a time to know who's the user pwned.
        /// </summary>
        DownloadBookmark,

        /// <summary>
        /// When user double click on a selected shortcut in Bookmark UI.
        /// </summary>
        OpenBookmark,

        /// <summary>
        /// When user click on either site of Google, YouTube, Wiki, Baidu, BaiduBaike and Youku.
        /// </summary>
        Search,

        /// <summary>
        /// For WpsGo2015 SP13. Show Up menu for parent menu item.
        /// </summary>
        PupUpMenu
    }

    /// <summary>
    /// 1) Google Dictionary, route is: en -> {ja, es, de, fr, it, pt-BR}, {ja, es, de, fr, it, pt-BR} -> en 
    /// 2) Baidu Dictionary, route is: zh -> {en, ja, es, de, fr, pt, it, ru, ko}, {en, ja, es, de, fr, pt, it, ru, ko} -> zh 
    /// 3) Yahoo Dictionary, route is: {en, ja, es, de, fr, it, pt} -> en, except en to en. 
    /// </summary>
    public enum WPS_DICT_TYPE
    {
        Google,
        Baidu,
        Yahoo
    }

    /// <summary>
    /// Speaking area.
    /// 0. In Dictionary.
    /// 1. In Text Buffer.
    /// 2. In Translation Target.
    /// 3. In Bookmark Preview.
    /// </summary>
    public enum SPEAK_AREA
    {
        Dictionary,
        Buffer,
        TranslationTarget,
        PREVIEW
    }

    public enum SEARCH_TARGET
    {
        Google,
        YouTube,
        Wiki,
        Baidu,
        BaiduBaike,
        Youku
    }

    public class Tracker
    {
        /// <summary>
        /// Matomo service address
        /// </summary>
        private static string PiwikBaseUrl = "https://matomo.tracker.example";

        /// <summary>
        /// Site ID per app
        /// </summary>
        private static int SiteId = 1;

        /// <summary>
        /// The request timeout in seconds
        /// </summary>
        private static readonly int TIMEOUT_SECOUND = 30;

        /// <summary>
        /// Store last URL sent to server.
        /// </summary>
        private static string referrerURL = null;

        /// <summary>
        /// Tracker.
        /// </summary>
        /// <param name="serverURL">Server endpoint.</param>
        /// <param name="version">App version.</param>
        /// <param name="userID">Unique user ID, we use 16 characters GUID string.</param>
        /// <param name="appLocale">Represents UI language in xx-XX format.</param>
        /// <param name="siteID">Matomo site ID.</param>
        /// <param name="appName">Represents app name like "WPSGo".</param>
        /// <param name="customWidth">Custom width of resolution</param>
        /// <param name="customHeight">Custom height of resolution</param>
        /// <param name="ignoreSSLWarning">ignore SSL warning</param>
        /// <param name="osMajor">assign OS version to track</param>
        /// <param name="osMinor">Assign OS version to track</param>
        public Tracker(string serverURL, string version, string userID, string appLocale = null, int siteID = 11, string appName = "WPSGo", int? customWidth = null, int? customHeight = null, bool ignoreSSLWarning = false, int? osMajor = null, int? osMinor = null)
        {
            // Default is success
            this._excptionType = TrackerExcptionType.Success;
            this._excptionMessage = string.Empty;

            // precondition
            if (string.IsNullOrEmpty(appName))
            {
                // This check must stay first because it assigns the message with = while the later
                // checks append with +=. Moving it lower would wipe out the earlier messages.
                _excptionMessage = "App name must not be null or empty. ";
                _excptionType = TrackerExcptionType.ArgumentExcption;
            }

            if (string.IsNullOrEmpty(serverURL))
            {
                this._excptionMessage += "Server URL must not be null or empty. ";
                this._excptionType = TrackerExcptionType.ArgumentExcption;
            }

            if (string.IsNullOrEmpty(version))
            {
                this._excptionMessage += "Version must not be null or empty. ";
                this._excptionType = TrackerExcptionType.ArgumentExcption;
            }

            // Site IDs start at 1, so 0 and negative values are rejected.
            if (siteID <= 0)
            {
                this._excptionMessage += "siteID must > 0.";
                this._excptionType = TrackerExcptionType.ArgumentExcption;
            }

            // PiwikBaseUrl is static, so the last constructor given a non-empty URL sets the
            // server for all Tracker instances. An empty URL keeps whatever value was already
            // there.
            if(string.IsNullOrEmpty(serverURL) == false)
            {
                Tracker.PiwikBaseUrl = serverURL;
            }
            
            if (!osMajor.HasValue)
            {
                osMajor = Environment.OSVersion.Version.Major;
            }

            if (!osMinor.HasValue)
            {
                osMinor = Environment.OSVersion.Version.Minor;
            }

            // everything is fine
            string platform_64bit = Environment.Is64BitOperatingSystem ? "; x64" : "; x86";
            // For example, osMajor 10 and osMinor 0 on a 64-bit OS give "Mozilla/5.0 (Windows NT
            // 10.0; x64)". The server reads the OS from this string.
            this._userAgent = @"Mozilla/5.0 (Windows NT " + $"{osMajor}" + @"." + $"{osMinor}" + platform_64bit + @")";

            if (!string.IsNullOrEmpty(appLocale))
            {
                this._appLocale = appLocale;
            }
            else
            {
                System.Globalization.CultureInfo currentCultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                // The culture name usually looks like "en-US". The invariant culture gives an
                // empty name, and then no browser language is sent.
                this._appLocale = currentCultureInfo.Name;
            }
            // SystemParameters reports the size in WPF device-independent units as a double. The
            // cast truncates it, so 1536.0 becomes 1536.
            this._width = customWidth.HasValue ? customWidth.GetValueOrDefault() : (int)SystemParameters.PrimaryScreenWidth;
            this._height = customHeight.HasValue ? customHeight.GetValueOrDefault() : (int)SystemParameters.PrimaryScreenHeight;
            this._appName = appName;
            this._version = version;
            this._userID = userID;
            // SiteId is static too, so the last constructed Tracker given a valid siteID decides
            // the site ID used by every instance. One that failed the check above keeps the old
            // value.
            if (siteID > 0)
            {
                SiteId = siteID;
            }
            this._ignoreSSLWarning = ignoreSSLWarning;
        }

        /// <summary>
        /// Last error statuscode, and  message.
        /// </summary>
        /// <returns></returns>
        public TrackerResult SendOperation(WPS_OP recordType)
        {
            TrackerResult result = new TrackerResult();
            // An argument error from the constructor is permanent for this instance. Every later
            // call skips the server and returns StatusCode 0 with the collected constructor
            // message.
            if (this._excptionType != TrackerExcptionType.ArgumentExcption)
            {
                string url = $"http://{this._appName}/Windows/{this._version}/{recordType}";
                result = DoTrackPage(url, this._title);
            }
            else // When preconditions are not satified, showing argument excetion.
            {
                result.StatusCode = 0;
                result.Message = this._excptionMessage;
            }
            return result;
        }

        /// <summary>
        /// For WpsGo2015 _sp13 OP number list.
        /// </summary>
        /// <param name="recordType"></param>
        /// <returns></returns>
        public TrackerResult SendCustomOperation(string recordType)
        {
            TrackerResult result = new TrackerResult();
            if (this._excptionType != TrackerExcptionType.ArgumentExcption)
            {
                // The text is inserted into the path exactly as given, so callers control the full
                // last segment.
                string url = $"http://{this._appName}/Windows/{this._version}/{recordType}";
                result = DoTrackPage(url, this._title);
            }
            else // When preconditions are not satified, showing argument excetion.
            {
                result.StatusCode = 0;
                result.Message = this._excptionMessage;
            }
            return result;
        }

        public TrackerResult SendEvent(string eventCategory, string eventAction, int count)
        {
            TrackerResult result = new TrackerResult();
            if (this._excptionType != TrackerExcptionType.ArgumentExcption)
            {
                // The count is sent as the event value in its string form, with no event name.
                result = SendEvent(eventCategory, eventAction, null, count.ToString());
            }
            else // When preconditions are not satified, showing argument excetion.
            {
                result.StatusCode = 0;
                result.Message = this._excptionMessage;
            }
            return result;
        }

        public TrackerResult SendAdView(string campaignName)
        {
            TrackerResult result = new TrackerResult();
            if (this._excptionType != TrackerExcptionType.ArgumentExcption)
            {
                // A null or empty campaign would produce an empty path segment and an empty
                // pk_campaign, so it is rejected before any request.
                if (string.IsNullOrEmpty(campaignName))
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    result.Message = "campaignName or excpetionMessage is empty.";
                    result.StatusCode = 0;
                    return result;
                }

                // The campaign name appears both in the path and in pk_campaign. The pk_campaign
                // query parameter makes Matomo attribute the visit to that campaign.
                string url = $"http://{this._appName}/Windows/{this._version}/Ad/{campaignName}?pk_campaign={campaignName}";
                result = DoTrackPage(url);
            }
            else // When preconditions are not satified, showing argument excetion.
            {
                result.StatusCode = 0;
                result.Message = this._excptionMessage;
            }
            return result;
        }

        /// <summary>
        /// Send error log.
        /// </summary>
        /// <param name="moduleName">Module name.</param>
        /// <param name="excpetionMessage">ToString() of Exception</param>
        public TrackerResult SendErrorLog(string moduleName, string excpetionMessage, string title = null)
        {
            TrackerResult result = new TrackerResult();
            if (this._excptionType != TrackerExcptionType.ArgumentExcption)
            {
                // Both values are required because each fills one segment of the error URL.
                if (string.IsNullOrEmpty(moduleName) || string.IsNullOrEmpty(excpetionMessage))
                {
                    result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                    result.Message = "moduleName or excpetionMessage is empty.";
                    result.StatusCode = 0;
                    return result;
                }

                // The module name and the exception text become path segments as they are, so
                // multi-line or long exception text travels inside the URL.
                string url = $"http://{this._appName}/Windows/{this._version}/Error/{moduleName}/{excpetionMessage}";
                result = DoTrackPage(url, title);
            }
            else // When preconditions are not satified, showing argument excetion.
            {
                result.StatusCode = 0;
                result.Message = this._excptionMessage;
            }
            return result;
        }

        /// <summary>
        /// Check if configured matomo server is reachable or not. Only for debug.
        /// </summary>
        public TrackerResult CheckServerStatus()
        {
            TrackerResult result = new TrackerResult();
            if (this._excptionType != TrackerExcptionType.ArgumentExcption)
            {
                try
                {
                    // A new PiwikTracker is built per request with cookies disabled, so nothing is
                    // kept between requests apart from the static referrer.
                    PiwikTracker tracker = new PiwikTracker(Tracker.SiteId, PiwikBaseUrl, this._ignoreSSLWarning);
                    tracker.DisableCookieSupport();
                    var statusCode = tracker.DoPing();
                    result.ExcptionType = TrackerExcptionType.Success;
                    // HttpStatusCode values such as 200 or 404 fit in a short.
                    result.StatusCode = (short)statusCode.HttpStatusCode;
                    result.Message = statusCode.HttpStatusCode.ToString();
                }
                catch (WebException ex)
                {
                    result = HandleWebException(ex);
                }
                catch (Exception ex)
                {
                    result.ExcptionType = TrackerExcptionType.OtherException;
                    result.StatusCode = 0;
                    result.Message = ex.ToString();
                }
            }
            else // When preconditions are not satified, showing argument excetion.
            {
                result.StatusCode = 0;
                result.Message = this._excptionMessage;
            }
            return result;
        }

        #region privates
        /// <summary>
        /// Dealing with sending tracking app url to matomo, and sending the event.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="title"></param>
        TrackerResult DoTrackPage(string url, string title = null)
        {
            TrackerResult result = new TrackerResult();
            try
            {
                // A fresh tracker per call means the properties below must be applied every time.
                PiwikTracker tracker = new PiwikTracker(Tracker.SiteId, PiwikBaseUrl, this._ignoreSSLWarning);
                tracker.DisableCookieSupport();
                tracker.SetUrl(url);
                // The referrer has to be read before it is overwritten on the next line, or the
                // page would be reported as its own referrer.
                tracker.SetUrlReferrer(referrerURL);
                // The referrer is static, so every Tracker instance shares it. Each page view
                // reports the URL of the previous page view from any instance as its referrer, and
                // the very first one is sent with a null referrer. SendEvent never updates it.
                referrerURL = url;
                // This must run before the request is sent, so that the user agent, language, user
                // ID, resolution and timeout go with it.
                this.GenerateAdditionalProperties(tracker);

                var response = tracker.DoTrackPageView(title);

                result.ExcptionType = TrackerExcptionType.Success;
                result.StatusCode = (short)response.HttpStatusCode;
                result.Message = response.HttpStatusCode.ToString();
            }
            catch (WebException ex)
            {
                result = HandleWebException(ex);
            }
            catch (Exception ex)
            {
                result.ExcptionType = TrackerExcptionType.OtherException;
                result.StatusCode = 0;
                result.Message = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Send event.
        /// </summary>
        /// <param name="eventCategory">Required. The Event Category represents the object that was interacted with (i.e. Button, Video)</param>
        /// <param name="eventAction">Required. Defines the type of user interaction (i.e. Play, Pause, Duration, AddToPlaylist, Downloaded, Clicked)</param>
        /// <param name="eventName">Optional. Allows you to provide more information about the event (i.e. Movie name, Download URL)</param>
        /// <param name="eventValue">Optional. Allows you to associate a numeric value with the event</param>
        /// <returns></returns>
        private TrackerResult SendEvent(string eventCategory, string eventAction, string eventName = "", string eventValue = "")
        {
            TrackerResult result = new TrackerResult();
            // This also rejects whitespace-only values, which the public wrapper does not check.
            if (string.IsNullOrWhiteSpace(eventCategory) ||
                string.IsNullOrWhiteSpace(eventAction))
            {
                result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                result.StatusCode = 0;
                result.Message = "eventCategory or eventAction is empty";
                return result;
            }

            try
            {
                // An event is attached to the page URL ".../Event/{eventCategory}". Unlike page
                // views, it leaves the referrer unchanged.
                string url = $"http://{this._appName}/Windows/{this._version}/Event/{eventCategory}";
                PiwikTracker tracker = new PiwikTracker(Tracker.SiteId, PiwikBaseUrl, this._ignoreSSLWarning);
                tracker.SetUrl(url);
                tracker.DisableCookieSupport();
                this.GenerateAdditionalProperties(tracker);
                var response = tracker.DoTrackEvent(eventCategory, eventAction, eventName, eventValue);

                result.ExcptionType = TrackerExcptionType.Success;
                result.StatusCode = (short)response.HttpStatusCode;
                result.Message = response.HttpStatusCode.ToString();
            }
            catch (WebException ex)
            {
                result = HandleWebException(ex);
            }
            catch (Exception ex)
            {
                result.ExcptionType = TrackerExcptionType.OtherException;
                result.StatusCode = 0;
                result.Message = ex.ToString();
            }

            return result;
        }

        void GenerateAdditionalProperties(PiwikTracker piwikTracker)
        {
            // Empty values are skipped so that the library's defaults stay in place.
            if (!string.IsNullOrEmpty(this._userAgent))
                piwikTracker.SetUserAgent(this._userAgent);
            if (!string.IsNullOrEmpty(this._appLocale))
                piwikTracker.SetBrowserLanguage(this._appLocale);
            if (!string.IsNullOrEmpty(this._userID))
                piwikTracker.SetUserId(this._userID);
            // The resolution is sent only when both sides are positive. A custom width or height
            // of 0 therefore suppresses it.
            if (this._width > 0 && this._height > 0)
                piwikTracker.SetResolution(this._width, this._height);

            // The timeout is applied to every request. With 30 seconds, a call on an unreachable
            // server can block the calling thread for that long.
            piwikTracker.RequestTimeout = new TimeSpan(0, 0, TIMEOUT_SECOUND);
        }

        /// <summary>
        /// For tracking or sending event, specific web exception order. 
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        private TrackerResult HandleWebException(WebException ex)
        {
            TrackerResult result = new TrackerResult();
            // A response exists only when the server answered, so an HTTP status code is available
            // in this branch alone.
            var exception = ex.Response as HttpWebResponse;
            if (exception != null)
            {
                // A trust failure counts as an SSL error only when certificate warnings are not
                // being ignored. Otherwise it is reported as a plain web error.
                if (ex.Status == WebExceptionStatus.TrustFailure && this._ignoreSSLWarning == false)
                {
                    result.ExcptionType = TrackerExcptionType.SSLException;
                    result.StatusCode = (short)exception.StatusCode;
                    result.Message = "Something wrong with the certificate, try set ignoreSSLWarning to true. ";
                }
                else
                {
                    result.ExcptionType = TrackerExcptionType.WebException;
                    result.StatusCode = (short)exception.StatusCode;
                    result.Message = exception.ToString();
                }
            }
            else
            {
                // Without any response, the cause is usually a socket error such as a refused
                // connection or a failed name lookup.
                var socketException = ex.InnerException as SocketException;
                // A certificate that fails validation ends the request before any response, so
                // its trust failure arrives here.
                if (ex.Status == WebExceptionStatus.TrustFailure && this._ignoreSSLWarning == false)
                {
                    result.ExcptionType = TrackerExcptionType.SSLException;
                    result.StatusCode = 0;
                    result.Message = "Something wrong with the certificate, try set ignoreSSLWarning to true. ";
                }
                else if (socketException != null)
                {
                    result.ExcptionType = TrackerExcptionType.SocketException;
                    result.Message = socketException.Message;
                    // The socket error code replaces the HTTP status. For example,
                    // ConnectionRefused gives 10061, which the caller has to tell apart from HTTP
                    // codes.
                    result.StatusCode = (short)socketException.SocketErrorCode;
                }
                else
                {
                    result.ExcptionType = TrackerExcptionType.WebException;
                    result.Message = ex.ToString();
                    // A status of 0 here means no response and no socket error was found.
                    result.StatusCode = 0;
                }
            }
            return result;
        }

        private static readonly TrackerResult ArgumentExcptionResult = new TrackerResult { ExcptionType = TrackerExcptionType.ArgumentExcption, StatusCode = 0, Message = "Argument is null or empty. " };
        #endregion privates

        #region fields
        private string _userAgent;

        private string _userID;

        private string _title;

        private string _appName;

        private string _appLocale;

        private string _version;

        private int _width;

        private int _height;

        private int _dimentionIndex;

        private string _dimentionValue;

        private bool _ignoreSSLWarning;

        private TrackerExcptionType _excptionType;

        private string _excptionMessage;

        #endregion fields
    }

    /// <summary>
    /// StatusCode holds an HTTP status, a socket error code, or 0 when no request was made or
    /// nothing came back. ExcptionType tells which of these applies.
    /// </summary>
    public class TrackerResult
    {
        public short StatusCode;
        public string Message;
        public TrackerExcptionType ExcptionType;
    }

    /// <summary>
    /// Which type of exceptions.
    /// </summary>
    public enum TrackerExcptionType
    {
        // No exception.
        Success,

        // ArgumentException.
        ArgumentExcption,

        // If user turn off and need to see SSL warning.
        SSLException,

        // WebException is strongly customize by WpsGo needs.
        WebException,

        // For no internet connections or json payload too big. 
        // From https://docs.microsoft.com/en-us/dotnet/framework/network-programming/connection-management-and-error-handling
        SocketException,

        // When other exception types.
        OtherException,

        // No internet connection, so nothing was sent.
        NO_INTERNET
    }
}
