// Stand-in for the Piwik.Tracker client library (PiwikTracker), which no package registry serves.
// It holds only the members WpsGoTracker's Tracker.cs calls. Each Do* call builds a Matomo HTTP
// tracking request (GET <apiUrl>/matomo.php?idsite=..&rec=1&...) from the values set on this
// instance and sends it with HttpWebRequest. A WebException (no connection, timeout, an HTTP
// error status) is not caught here: it goes to the caller.
namespace Piwik.Tracker
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Text;

    /// <summary>
    /// The answer of the tracking server to one request.
    /// </summary>
    public class TrackingResponse
    {
        public TrackingResponse(HttpStatusCode httpStatusCode)
        {
            this.HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; }
    }

    public class PiwikTracker
    {
        private readonly int _siteId;

        private readonly string _trackerUrl;

        private readonly bool _ignoreSsl;

        private CookieContainer _cookies = new CookieContainer();

        private string _url;

        private string _urlReferrer;

        private string _userAgent;

        private string _browserLanguage;

        private string _userId;

        private int _width;

        private int _height;

        /// <param name="siteId">Matomo site ID (idsite).</param>
        /// <param name="apiUrl">Server address, with or without "/matomo.php" (or "/piwik.php") at its end.</param>
        /// <param name="ignoreSsl">Accept any server certificate.</param>
        public PiwikTracker(int siteId, string apiUrl, bool ignoreSsl)
        {
            this._siteId = siteId;
            this._ignoreSsl = ignoreSsl;
            string url = apiUrl.TrimEnd('/');
            if (!url.EndsWith("/matomo.php", StringComparison.OrdinalIgnoreCase) &&
                !url.EndsWith("/piwik.php", StringComparison.OrdinalIgnoreCase))
            {
                url += "/matomo.php";
            }
            this._trackerUrl = url;
        }

        public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Cookies the server sets are no longer kept and sent back.
        /// </summary>
        public void DisableCookieSupport()
        {
            this._cookies = null;
        }

        public void SetUrl(string url)
        {
            this._url = url;
        }

        public void SetUrlReferrer(string url)
        {
            this._urlReferrer = url;
        }

        public void SetUserAgent(string userAgent)
        {
            this._userAgent = userAgent;
        }

        public void SetBrowserLanguage(string language)
        {
            this._browserLanguage = language;
        }

        public void SetUserId(string userId)
        {
            this._userId = userId;
        }

        public void SetResolution(int width, int height)
        {
            this._width = width;
            this._height = height;
        }

        /// <summary>
        /// Keeps the visit alive without counting a page view (ping=1).
        /// </summary>
        public TrackingResponse DoPing()
        {
            var query = this.CommonParameters();
            query.Add(new KeyValuePair<string, string>("ping", "1"));
            return this.Send(query);
        }

        public TrackingResponse DoTrackPageView(string documentTitle)
        {
            var query = this.CommonParameters();
            query.Add(new KeyValuePair<string, string>("action_name", documentTitle));
            return this.Send(query);
        }

        public TrackingResponse DoTrackEvent(string category, string action, string name, string value)
        {
            var query = this.CommonParameters();
            query.Add(new KeyValuePair<string, string>("e_c", category));
            query.Add(new KeyValuePair<string, string>("e_a", action));
            query.Add(new KeyValuePair<string, string>("e_n", name));
            query.Add(new KeyValuePair<string, string>("e_v", value));
            return this.Send(query);
        }

        private List<KeyValuePair<string, string>> CommonParameters()
        {
            var query = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("idsite", this._siteId.ToString()),
                new KeyValuePair<string, string>("rec", "1"),
                new KeyValuePair<string, string>("url", this._url),
                new KeyValuePair<string, string>("urlref", this._urlReferrer),
                new KeyValuePair<string, string>("uid", this._userId),
                new KeyValuePair<string, string>("lang", this._browserLanguage),
                new KeyValuePair<string, string>("ua", this._userAgent),
            };
            if (this._width > 0 && this._height > 0)
            {
                query.Add(new KeyValuePair<string, string>("res", this._width + "x" + this._height));
            }
            return query;
        }

        /// <summary>
        /// Sends the request; parameters without a value are left out.
        /// </summary>
        private TrackingResponse Send(List<KeyValuePair<string, string>> query)
        {
            var url = new StringBuilder(this._trackerUrl);
            char separator = '?';
            foreach (var pair in query)
            {
                if (string.IsNullOrEmpty(pair.Value))
                {
                    continue;
                }
                url.Append(separator).Append(pair.Key).Append('=').Append(Uri.EscapeDataString(pair.Value));
                separator = '&';
            }

            var request = (HttpWebRequest)WebRequest.Create(url.ToString());
            request.Method = "GET";
            request.Timeout = (int)this.RequestTimeout.TotalMilliseconds;
            request.ReadWriteTimeout = request.Timeout;
            request.CookieContainer = this._cookies;
            if (!string.IsNullOrEmpty(this._userAgent))
            {
                request.UserAgent = this._userAgent;
            }
            if (!string.IsNullOrEmpty(this._browserLanguage))
            {
                request.Headers[HttpRequestHeader.AcceptLanguage] = this._browserLanguage;
            }
            if (this._ignoreSsl)
            {
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }

            // GetResponse throws a WebException for an HTTP error status; the caller reads the
            // status from its Response.
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return new TrackingResponse(response.StatusCode);
            }
        }
    }
}
