/*
 * Fetches web pages, images, JSON, JavaScript and XML over HTTP and turns them into strings,
 * XmlDocument objects or HtmlAgilityPack HtmlDocument objects, building on the request creation
 * and response decoding of HttpClientEx. Most request methods first wait while the static
 * in-flight counter request_cnt is above request_cnt_max, raise it under lock_request_cnt, and
 * lower it again in a finally block, so one limit is shared by every instance and thread. Cookies
 * are kept in the static WebBrowserCookies container, which the CookieContainer constructors
 * replace and which the retrying DownloadHtml and Post4Response attach to their requests. The POST
 * helpers all go through Post4Response, which writes the final URL back to the caller and sets
 * lastUri for later relative GETs. Static helpers parse query strings, decode entities, normalise
 * and format prices, generate random passwords and match URLs.
 */
namespace MiroLix.Net
{
    using MiroLix.Diagnostics;
    using MiroLix.Search.HtmlParser;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// HTTP client that adds throttling, retries, robot-check waits, shared cookies and parsing
    /// into HTML or XML documents on top of HttpClientEx. Static fields are shared by all instances
    /// and threads, so changing one affects every HtmlDoc in the process.
    /// </summary>
    public class HtmlDoc : HttpClientEx
    {
        /// <summary>
        /// Copied onto each POST request's ServicePoint in Post4Response. It is only set by the
        /// bool constructor and otherwise stays false.
        /// </summary>
        private bool _expect100Continue;
        /// <summary>
        /// ThreadStatic gives each thread its own slot, so concurrent GetInner calls on different
        /// threads do not overwrite each other's result.
        /// </summary>
        [ThreadStatic]
        private static HtmlNode _inner;
        /// <summary>
        /// Predicate consulted after each download in the retrying DownloadHtml. When it returns
        /// true, the page is treated as a robot check and the request is repeated after a long
        /// wait.
        /// </summary>
        private IsRobotCheckPage _robotCheckPageFunc;
        private AntiRobotCheck _antiRobotCheckFunc;
        /// <summary>
        /// Static, so every HtmlDoc shares one cookie jar. Any constructor that takes a
        /// CookieContainer replaces it for all instances.
        /// </summary>
        public static CookieContainer WebBrowserCookies;
        /// <summary>
        /// Lock object that guards each increment and decrement of request_cnt.
        /// </summary>
        private static object lock_request_cnt;
        /// <summary>
        /// Sleep in milliseconds between checks while the in-flight limit is exceeded. It is 30000,
        /// so a waiting request polls every 30 seconds.
        /// </summary>
        private static int _milisec;
        /// <summary>
        /// Number of requests currently in flight across all instances. Each request method raises
        /// it before its request and lowers it in finally, so an exception does not leave it
        /// raised.
        /// </summary>
        private static int request_cnt;
        /// <summary>
        /// Maximum number of recursive retries for the network failures that GetImage and the
        /// retrying DownloadHtml treat as transient.
        /// </summary>
        public static int RetryCntMax;
        /// <summary>
        /// In-flight ceiling, which the static constructor sets to 64. A new request waits while
        /// request_cnt is greater than this value.
        /// </summary>
        public static int request_cnt_max;
        public static List<WebProxy> ProxyList;
        private string _lastSetCookie;
        private List<WebProxy> _proxyList;
        public static string Urlregex;
        /// <summary>
        /// Wait used before retrying a page that RobotCheckPageFunc flags. The static constructor
        /// sets it to 15 minutes.
        /// </summary>
        public static TimeSpan RobotcheckerWaitTimeInterval;
        /// <summary>
        /// Base retry delay in milliseconds, which the static constructor sets to 5000. Retry n
        /// waits this value times n, so the waits are 5 s, 10 s, 15 s and so on.
        /// </summary>
        public static int oneWaitTimeInterval;
        /// <summary>
        /// Alphabet of 62 digits and ASCII letters that GenerateSecretPass picks from.
        /// </summary>
        private static readonly string passwordChars;

        /// <summary>
        /// Sets the shared defaults before any instance exists. All throttling, retry and wait
        /// values live here.
        /// </summary>
        static HtmlDoc()
        {
            lock_request_cnt = new object();
            _milisec = 30000;
            request_cnt = 0;
            RetryCntMax = 20;
            request_cnt_max = 0x40;
            ProxyList = new List<WebProxy>();
            // Pattern used by IsUrl: an optional http, https or ftp scheme followed by "//" and
            // one or more URL-safe characters. Without a scheme, a string such as "//host/path"
            // still matches.
            Urlregex = "(https?:|ftp:)?(\\/\\/[-_.!~*\\'()a-zA-Z0-9;\\/?:\\@&=+\\$,%#]+)";
            RobotcheckerWaitTimeInterval = new TimeSpan(0, 0xf, 0);
            oneWaitTimeInterval = 0x1388;
            passwordChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // One shared container from the start; DownloadHtml adds each page's cookies to it.
            WebBrowserCookies = new CookieContainer();
        }

        /// <summary>
        /// The userAgent argument is passed to the base class, and it backs UserAgentIndex, which
        /// UserAgent.Random reads when headers are built. -1 is the default.
        /// </summary>
        public HtmlDoc(int userAgent = -1) : base(userAgent)
        {
            this._lastSetCookie = string.Empty;
            this._proxyList = new List<WebProxy>();
        }

        public HtmlDoc(bool expect100ContinueFlag) : this(-1)
        {
            // Sets the flag both process-wide on ServicePointManager and on this instance, so it
            // affects every later request in the process and not only those from this object.
            ServicePointManager.Expect100Continue = this._expect100Continue = expect100ContinueFlag;
        }

        public HtmlDoc(CookieContainer cc) : this(-1)
        {
            // Replaces the static container, so every HtmlDoc, including those already created,
            // now uses cc for its cookies.
            WebBrowserCookies = cc;
        }

        public HtmlDoc(string url, CookieContainer cc) : this(cc)
        {
            // Fetches the page at once with a 10000 ms timeout and discards the text. The call
            // matters only for the cookies the server sets, which land in cc because cc is the
            // request's CookieContainer.
            this.DownloadHtml(url, "UTF-8", cc, 0x2710);
            // Assigns cc to WebBrowserCookies again, which the chained constructor has already
            // done.
            WebBrowserCookies = cc;
        }

        public HtmlDoc(string url, CookieContainer cc, bool expect100ContinueFlag, int timeout = 0) : this(expect100ContinueFlag)
        {
            // Warms up cookies as the two-argument constructor does, but with the caller's
            // timeout. A timeout of 0 is passed as is to DownloadHtml.
            this.DownloadHtml(url, "UTF-8", cc, timeout);
            WebBrowserCookies = cc;
        }

        /// <summary>
        /// Simple download into a caller-supplied cookie container. It returns the body decoded
        /// with encode for a 200 response, or an empty string for any other status, a WebException
        /// or a read error. There is no retry and no robot check.
        /// </summary>
        public string DownloadHtml(string url, string encode, CookieContainer cc, int timeout = 0x2710)
        {
            string str = string.Empty;
            try
            {
                // Throttle gate: the thread sleeps in 30-second steps until fewer than
                // request_cnt_max + 1 requests are in flight.
                while (request_cnt > request_cnt_max)
                {
                    Thread.Sleep(_milisec);
                }
                lock (lock_request_cnt)
                {
                    request_cnt++;
                }
                HttpWebRequest request = GetNewRequest(url, timeout, null);
                // The server's cookies are stored in cc, not in WebBrowserCookies, unless the two
                // are the same object.
                request.CookieContainer = cc;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if ((request != null) && (response.StatusCode == HttpStatusCode.OK))
                    {
                        // ExtractResponse in the base class supplies the body stream, with this
                        // call's timeout. encode must be a name that Encoding.GetEncoding accepts;
                        // otherwise the exception is not a WebException and leaves this method.
                        using (StreamReader reader = new StreamReader(base.ExtractResponse(response, timeout), Encoding.GetEncoding(encode)))
                        {
                            try
                            {
                                str = reader.ReadToEnd();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            finally
            {
                // Runs even when the request threw, so every increment above is matched by one
                // decrement.
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            return str;
        }

        /// <summary>
        /// Downloads a file to localPath and returns true on success. Name-resolution, connect,
        /// protocol-violation and protocol errors, which include HTTP error statuses, are retried
        /// recursively up to RetryCntMax times, and other failures return false at once.
        /// </summary>
        public bool GetImage(string url, string localPath = "./test.jpg", int retryCnt = 0)
        {
            bool flag = false;
            bool flag2 = false;
            while (request_cnt > request_cnt_max)
            {
                Thread.Sleep(_milisec);
            }
            lock (lock_request_cnt)
            {
                request_cnt++;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Sets a header named "UserAgent", with a random value picked by
                    // UserAgent.Random from this instance's index.
                    client.Headers["UserAgent"] = UserAgent.Random(base.UserAgentIndex, null);
                    client.DownloadFile(url, localPath);
                }
                flag = true;
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1} {2}", url, exception.Status, exception.ToString()), false, 1, 0);
                // Only these four statuses count as worth retrying. A timeout, for example, sets
                // no flag and the method returns false.
                if ((((exception.Status == WebExceptionStatus.NameResolutionFailure) || (exception.Status == WebExceptionStatus.ConnectFailure)) || (exception.Status == WebExceptionStatus.ServerProtocolViolation)) || (exception.Status == WebExceptionStatus.ProtocolError))
                {
                    flag2 = true;
                }
            }
            finally
            {
                // The counter is lowered before any retry sleep, so a waiting retry does not hold
                // a slot.
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            if (flag2 && (retryCnt < RetryCntMax))
            {
                // Linear back-off: with the default 5000 ms, retry 1 waits 5 s and retry 20 waits
                // 100 s. Twenty retries wait 5000 × 210 ms, about 17.5 minutes, in total.
                Thread.Sleep(oneWaitTimeInterval * (retryCnt + 1));
                // The pre-increment passes retryCnt + 1, so the recursion ends once retryCnt
                // reaches RetryCntMax.
                return this.GetImage(url, localPath, ++retryCnt);
            }
            return flag;
        }

        /// <summary>
        /// Main page download, which uses the shared WebBrowserCookies and a Referer. It returns
        /// the HTTP status and the body in html. The status stays NoContent when no response was
        /// read because of an exception, and html stays empty unless the status is 200 and reading
        /// succeeds.
        /// </summary>
        public HttpStatusCode DownloadHtml(string url, string encode, out string html, string referer = "", int retryCnt = 0)
        {
            HttpWebRequest request;
            HttpStatusCode ok = HttpStatusCode.NoContent;
            html = string.Empty;
            request = null;
            bool flag = false;
            // Filled only on a 200 response. It is merged into WebBrowserCookies at the end, and
            // only if the page is not a robot check.
            CookieCollection cookies = null;
            try
            {
                while (request_cnt > request_cnt_max)
                {
                    Thread.Sleep(_milisec);
                }
                lock (lock_request_cnt)
                {
                    request_cnt++;
                }
                request = GetNewRequest(url, 0, null);
                request.Referer = referer;
                // The shared static container is attached, so the server's cookies reach every
                // instance through the request itself, apart from the explicit merge below.
                request.CookieContainer = WebBrowserCookies;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    ok = response.StatusCode;
                    if ((request != null) && (response.StatusCode == HttpStatusCode.OK))
                    {
                        using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encode)))
                        {
                            try
                            {
                                html = reader.ReadToEnd();
                            }
                            catch
                            {
                            }
                            finally
                            {
                                // Cookies are taken in finally so they are kept even if ReadToEnd
                                // throws.
                                cookies = response.Cookies;
                            }
                        }
                    }
                }
            }
            catch (SocketException exception)
            {
                // A SocketException is only logged. It sets no retry flag, so the method falls
                // through with status NoContent.
                Debug.WriteLine(url, exception.ToString(), false, 1, 0);
            }
            catch (WebException exception2)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1} {2}", url, exception2.Status, exception2.ToString()), false, 1, 0);
                if (exception2.Response != null)
                {
                    // An error response is closed here because nothing else disposes it, and an
                    // unclosed response can keep its connection from being reused.
                    exception2.Response.Close();
                }
                if (request != null)
                {
                    // Logs the User-Agent that was sent, so a failure can be related to the header
                    // chosen at random.
                    Debug.WriteLine(request.Headers[HttpRequestHeader.UserAgent], "Debug", false, 1, 0);
                }
                // GetResponse throws a WebException with ProtocolError for 4xx and 5xx statuses,
                // so an HTTP error such as 404 is retried along with DNS, connect and
                // protocol-violation failures.
                if ((((exception2.Status == WebExceptionStatus.NameResolutionFailure) || (exception2.Status == WebExceptionStatus.ConnectFailure)) || (exception2.Status == WebExceptionStatus.ServerProtocolViolation)) || (exception2.Status == WebExceptionStatus.ProtocolError))
                {
                    flag = true;
                }
                else
                {
                    flag = false;
                }
            }
            finally
            {
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            // Transient failure: back off linearly and recurse. The out html and the returned
            // status come from the last attempt.
            if (flag && (retryCnt < RetryCntMax))
            {
                Thread.Sleep(oneWaitTimeInterval * (retryCnt + 1));
                return this.DownloadHtml(url, encode, out html, referer, ++retryCnt);
            }
            // The robot check runs only when a predicate is set. Without one, the cookies read
            // above are not merged into WebBrowserCookies here.
            if (this.RobotCheckPageFunc != null)
            {
                if (this.RobotCheckPageFunc(html, url))
                {
                    // Waits RobotcheckerWaitTimeInterval, 15 minutes by default, and then asks
                    // again. This path does not check RetryCntMax, so a page that keeps being
                    // flagged keeps the thread waiting and recursing.
                    Thread.Sleep(RobotcheckerWaitTimeInterval);
                    return this.DownloadHtml(url, encode, out html, referer, ++retryCnt);
                }
                if ((cookies != null) && (WebBrowserCookies != null))
                {
                    // Explicitly merges the response cookies into the shared container once the
                    // page is accepted as real.
                    WebBrowserCookies.Add(cookies);
                }
            }
            return ok;
        }

        /// <summary>
        /// Returns a reader over the body of a 200 response, decoded with encode. It returns null
        /// for other statuses or a WebException. The response is disposed when its using block
        /// ends, before the reader is handed back.
        /// </summary>
        public StreamReader Download(string url, string encode)
        {
            StreamReader reader;
            reader = null;
            try
            {
                while (request_cnt > request_cnt_max)
                {
                    Thread.Sleep(_milisec);
                }
                lock (lock_request_cnt)
                {
                    request_cnt++;
                }
                HttpWebRequest request = GetNewRequest(url, 0, null);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if ((request != null) && (response.StatusCode == HttpStatusCode.OK))
                    {
                        reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encode));
                    }
                }
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            finally
            {
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            return reader;
        }

        /// <summary>
        /// Fetches a JSON body without throttling or retry. The body is read only when the status
        /// is 200, 301 or 302 and the lower-cased Content-Type contains "/json", so
        /// "application/json; charset=utf-8" qualifies. Otherwise the result is an empty string.
        /// </summary>
        public string GetJSon(string url, string encoding = "UTF-8")
        {
            string str = string.Empty;
            try
            {
                HttpWebRequest request = GetNewRequest(url, 0, null);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if ((request != null) && (((response.StatusCode == HttpStatusCode.OK) || (response.StatusCode == HttpStatusCode.MovedPermanently)) || (response.StatusCode == HttpStatusCode.Found)))
                    {
                        // ContentType.ToLower makes the test case-insensitive. A Content-Type such
                        // as "text/json" would also pass.
                        if (response.ContentType.ToLower().Contains("/json"))
                        {
                            using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encoding)))
                            {
                                try
                                {
                                    str = reader.ReadToEnd();
                                }
                                catch
                                {
                                }
                                return str;
                            }
                        }
                    }
                }
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            return str;
        }

        /// <summary>
        /// Same flow as GetJSon, but the lower-cased Content-Type must contain "/javascript", so
        /// both "text/javascript" and "application/javascript" are read.
        /// </summary>
        public string GetJavascript(string url, string encoding = "UTF-8")
        {
            string str = string.Empty;
            try
            {
                HttpWebRequest request = GetNewRequest(url, 0, null);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if ((request != null) && (((response.StatusCode == HttpStatusCode.OK) || (response.StatusCode == HttpStatusCode.MovedPermanently)) || (response.StatusCode == HttpStatusCode.Found)))
                    {
                        if (response.ContentType.ToLower().Contains("/javascript"))
                        {
                            using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encoding)))
                            {
                                try
                                {
                                    str = reader.ReadToEnd();
                                }
                                catch
                                {
                                }
                                return str;
                            }
                        }
                    }
                }
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            return str;
        }

        /// <summary>
        /// Throttled variant with optional Accept, Referer and extra headers. Null arguments leave
        /// the request defaults in place. The body is always decoded as UTF-8.
        /// </summary>
        public string GetJavascript(string url, string accept, string referer, List<string> headers)
        {
            string str = string.Empty;
            try
            {
                while (request_cnt > request_cnt_max)
                {
                    // Polls every 100 ms, not _milisec, so this path reacts faster when slots free
                    // up.
                    Thread.Sleep(100);
                }
                lock (lock_request_cnt)
                {
                    request_cnt++;
                }
                HttpWebRequest newRequest = GetNewRequest(url, 0, null);
                if (accept != null)
                {
                    newRequest.Accept = accept;
                }
                if (referer != null)
                {
                    newRequest.Referer = referer;
                }
                if ((headers != null) && (headers.Count > 0))
                {
                    foreach (string str2 in headers)
                    {
                        // Each entry uses the "Name: value" form that
                        // WebHeaderCollection.Add(string) parses. A restricted header such as
                        // Accept must go through the accept parameter instead.
                        newRequest.Headers.Add(str2);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)newRequest.GetResponse())
                {
                    // Because && binds tighter than ||, the test reads as (status 200/301/302 and
                    // text/javascript) or application/json. A response whose Content-Type starts
                    // with application/json is read whatever its status.
                    if ((newRequest != null) && ((((response.StatusCode == HttpStatusCode.OK) || (response.StatusCode == HttpStatusCode.MovedPermanently) || (response.StatusCode == HttpStatusCode.Found)) && response.ContentType.StartsWith("text/javascript", StringComparison.OrdinalIgnoreCase)) || response.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding("UTF-8")))
                        {
                            try
                            {
                                str = reader.ReadToEnd();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            finally
            {
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            return str;
        }

        /// <summary>
        /// Fetches and parses XML. A 503 response is retried up to 100 times, one second apart. The
        /// method returns null for any other error, for a Content-Type that does not start with
        /// "text/xml", or when the body is not well-formed.
        /// </summary>
        public XmlDocument GetXml(string url, string encoding = "UTF-8")
        {
            XmlDocument document;
            HttpStatusCode statusCode;
            int num;
            document = null;
            HttpWebResponse response = null;
            statusCode = HttpStatusCode.OK;
            // Attempt counter: it starts at 1, and the loop stops after the 100th 503 response,
            // when num becomes 101.
            num = 1;
            try
            {
                while (request_cnt > request_cnt_max)
                {
                    Thread.Sleep(_milisec);
                }
                lock (lock_request_cnt)
                {
                    request_cnt++;
                }
                do
                {
                    try
                    {
                        // The status is reset before each try so that only a new 503 keeps the
                        // loop going.
                        statusCode = HttpStatusCode.OK;
                        HttpWebRequest newRequest = GetNewRequest(url, 0, null);
                        newRequest.Method = "GET";
                        // max-age=0 asks caches along the way not to serve a stored copy, so each
                        // retry reaches the server.
                        newRequest.Headers.Add("Cache-Control", "max-age=0");
                        response = (HttpWebResponse)newRequest.GetResponse();
                    }
                    catch (WebException exception)
                    {
                        // Takes the status from the error response and closes it. Only the status
                        // is kept, so response stays null on this path unless an earlier attempt
                        // set it.
                        statusCode = ((HttpWebResponse)exception.Response).StatusCode;
                        exception.Response.Close();
                    }
                    // Any outcome other than 503, success included, ends the loop at once.
                    if (statusCode != HttpStatusCode.ServiceUnavailable)
                    {
                        break;
                    }
                    Thread.Sleep(0x3e8);
                    num++;
                }
                while (num <= 100);
                if ((response != null) && (((response.StatusCode == HttpStatusCode.OK) || (response.StatusCode == HttpStatusCode.MovedPermanently)) || (response.StatusCode == HttpStatusCode.Found)))
                {
                    if (response.ContentType.StartsWith("text/xml", StringComparison.OrdinalIgnoreCase))
                    {
                        using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encoding)))
                        {
                            try
                            {
                                string xml = reader.ReadToEnd();
                                document = new XmlDocument();
                                // A parse failure is swallowed, and the partly created document is
                                // still returned, not null.
                                document.LoadXml(xml);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (WebException exception2)
            {
                Debug.WriteLine(string.Format("Status Code : {0}", ((HttpWebResponse)exception2.Response).StatusCode), false, 1, 0);
            }
            catch (Exception exception3)
            {
                Debug.WriteLine(exception3.ToString(), false, 1, 0);
            }
            finally
            {
                // The response is opened outside any using block, so it is closed here whether
                // parsing succeeded or not.
                if (response != null)
                {
                    response.Close();
                }
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            return document;
        }

        /// <summary>
        /// Downloads with the caller's encoding, with no detection step. Tabs and CRLF pairs are
        /// removed before parsing, while a lone LF or CR is kept. DownloadHtml leaves an empty
        /// string on failure, so an empty document comes back rather than null.
        /// </summary>
        public HtmlDocument GetAutoEncodingOff(string url, string encoding, string referer = "")
        {
            HtmlDocument document;
            document = null;
            try
            {
                string str;
                this.DownloadHtml(url, encoding, out str, referer, 0);
                document = new HtmlDocument();
                str = str.Replace("\t", "");
                str = str.Replace("\r\n", "");
                document.LoadHtml(str, null);
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            return document;
        }

        public HtmlDocument Get(string url, string encoding = "UTF-8", string refer = "")
        {
            return this.Get(ref url, encoding, refer);
        }

        /// <summary>
        /// Downloads, asks HtmlDocument.DetectEncodingHtml for the encoding the page declares, and
        /// downloads again when that encoding differs from the requested one. For example, a page
        /// declaring Shift_JIS that was requested as UTF-8 is fetched twice, the second time as
        /// Shift_JIS.
        /// </summary>
        public HtmlDocument Get(ref string url, string encoding = "UTF-8", string refer = "")
        {
            HtmlDocument document;
            document = null;
            try
            {
                string str;
                this.DownloadHtml(url, encoding, out str, refer, 0);
                document = new HtmlDocument();
                Encoding getEncoding = document.DetectEncodingHtml(str);
                // No declared encoding: if the caller asked for something other than UTF-8, the
                // page is fetched again as UTF-8. If the caller asked for UTF-8, the first text is
                // kept.
                if (getEncoding == null)
                {
                    if (Encoding.GetEncoding(encoding) != Encoding.UTF8)
                    {
                        this.DownloadHtml(url, "utf-8", out str, refer, 0);
                        document = new HtmlDocument();
                        // Tabs and CRLF are removed only on the re-download paths. A page kept
                        // from the first fetch is parsed with its whitespace unchanged.
                        str = str.Replace("\t", "");
                        str = str.Replace("\r\n", "");
                    }
                }
                else if (Encoding.GetEncoding(encoding) != getEncoding)
                {
                    // WebName gives the IANA name of the detected encoding, which DownloadHtml
                    // passes back to Encoding.GetEncoding.
                    this.DownloadHtml(url, getEncoding.WebName, out str, refer, 0);
                    document = new HtmlDocument();
                    str = str.Replace("\t", "");
                    str = str.Replace("\r\n", "");
                }
                document.LoadHtml(str, null);
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            return document;
        }

        /// <summary>
        /// Resolves url against lastUri, which Post4Response sets, and does a UTF-8 Get. A relative
        /// path such as "../list" therefore refers to the location of the last POST.
        /// </summary>
        public HtmlDocument GetRelative(string url)
        {
            Uri uri = new Uri(this.lastUri, url);
            url = uri.AbsoluteUri;
            return this.Get(ref url, "UTF-8", "");
        }

        /// <summary>
        /// Returns the HTML body of a POST, or null when the response is missing or its
        /// Content-Type does not start with "text/html". A WebException is logged and also yields
        /// null.
        /// </summary>
        public string GetHtmlByPost(string url, string referer, string article, string encoding = "UTF-8", bool XMLHttpRequest = true)
        {
            string str = null;
            try
            {
                str = this.Post(ref url, referer, article, encoding, XMLHttpRequest);
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            return str;
        }

        /// <summary>
        /// Parses the POST response into a document. A null or non-HTML response is turned into an
        /// empty string first, so the result is an empty document rather than null.
        /// </summary>
        public HtmlDocument GetByPost(string url, string referer, string article, string encoding = "UTF-8", bool XMLHttpRequest = true)
        {
            HtmlDocument document;
            document = null;
            try
            {
                // The ?? guard is needed because Post returns null for a failed or non-HTML
                // response, and Replace would throw on null.
                string str = this.Post(ref url, referer, article, encoding, XMLHttpRequest) ?? string.Empty;
                document = new HtmlDocument();
                str = str.Replace("\t", "");
                str = str.Replace("\r\n", "");
                document.LoadHtml(str, null);
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            return document;
        }

        /// <summary>
        /// Same as GetByPost, but url is passed by reference, so the caller receives the address
        /// after redirects, which Post writes back.
        /// </summary>
        public HtmlDocument GetByPostEx(ref string url, string referer, string article, string encoding = "UTF-8", bool XMLHttpRequest = true)
        {
            HtmlDocument document;
            document = null;
            try
            {
                string str = this.Post(ref url, referer, article, encoding, XMLHttpRequest) ?? string.Empty;
                document = new HtmlDocument();
                str = str.Replace("\t", "");
                str = str.Replace("\r\n", "");
                document.LoadHtml(str, null);
            }
            catch (WebException exception)
            {
                Debug.WriteLine(string.Format("[{0}]\n{1}", url, exception.ToString()), false, 1, 0);
            }
            return document;
        }

        /// <summary>
        /// Sends json as a UTF-8 POST and ignores the response body. WebException is logged and
        /// swallowed.
        /// </summary>
        public void PostJson(string url, string json)
        {
            // Locking on this serializes PostJson calls on one instance. Calls on different
            // instances can still overlap, and this path does not use the request_cnt throttle.
            lock (this)
            {
                WebClient client2 = new WebClient();
                client2.Encoding = Encoding.UTF8;
                using (WebClient client = client2)
                {
                    try
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json;charset=UTF-8";
                        client.Headers[HttpRequestHeader.Accept] = "application/json";
                        client.Headers["X-VENDER"] = "AmazonScraper";
                        client.UploadString(url, "POST", json);
                    }
                    catch (WebException exception)
                    {
                        Debug.WriteLine(string.Format("{0} : " + exception.Message, exception.Status.ToString()), false, 1, 0);
                    }
                }
                // Forces a full garbage collection after each post. This pauses the process but
                // does not change the result.
                GC.Collect();
            }
        }

        /// <summary>
        /// POSTs article as a form with XMLHttpRequest marking and returns the body decoded with
        /// encoding when the Content-Type starts with "application/json". The result is null for
        /// any other type or for any exception, including a null response from Post4Response.
        /// </summary>
        public string Post4Json(string url, string article, string encoding)
        {
            string str = null;
            try
            {
                while (request_cnt > request_cnt_max)
                {
                    Thread.Sleep(_milisec);
                }
                lock (lock_request_cnt)
                {
                    // The counter is raised here and again inside Post4Response, so while
                    // Post4Response runs, this one call occupies two slots.
                    request_cnt++;
                }
                // The referer is empty and the encoding argument to Post4Response is fixed to
                // "UTF-8". The caller's encoding is used only to decode the response.
                using (HttpWebResponse response = this.Post4Response(ref url, "", article, "UTF-8", true))
                {
                    if (response.ContentType.StartsWith("application/json"))
                    {
                        using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encoding)))
                        {
                            try
                            {
                                str = reader.ReadToEnd();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(url, false, 1, 0);
                Debug.WriteLine(exception.ToString(), false, 1, 0);
            }
            finally
            {
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            return str;
        }

        /// <summary>
        /// Same as Post4Json but with a Referer, and the reply is always decoded as UTF-8. Despite
        /// the method name, it reads only responses whose Content-Type starts with
        /// "application/json".
        /// </summary>
        public string Post4Javascript(string url, string article, string referer)
        {
            string str = null;
            try
            {
                while (request_cnt > request_cnt_max)
                {
                    Thread.Sleep(_milisec);
                }
                lock (lock_request_cnt)
                {
                    request_cnt++;
                }
                using (HttpWebResponse response = this.Post4Response(ref url, referer, article, "UTF-8", true))
                {
                    if (response.ContentType.StartsWith("application/json"))
                    {
                        using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding("UTF-8")))
                        {
                            try
                            {
                                str = reader.ReadToEnd();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(url, false, 1, 0);
                Debug.WriteLine(exception.ToString(), false, 1, 0);
            }
            finally
            {
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            return str;
        }

        /// <summary>
        /// POSTs and parses an HTML reply. url is updated to the response URI, and the body is read
        /// only for status 200 with a "text/html" Content-Type. The document is created outside the
        /// try block, so HtmlAgilityPack parsing errors reach the caller.
        /// </summary>
        public HtmlDocument Post4Html(ref string url, string referer, string article, string encoding = "UTF-8")
        {
            string str = null;
            HttpWebRequest request = null;
            while (request_cnt > request_cnt_max)
            {
                Thread.Sleep(_milisec);
            }
            lock (lock_request_cnt)
            {
                request_cnt++;
            }
            try
            {
                using (HttpWebResponse response = this.Post4Response(ref url, referer, article, "UTF-8", true))
                {
                    // Reading ResponseUri before any check means a null response throws here, and
                    // the exception is caught and logged below.
                    url = response.ResponseUri.AbsoluteUri;
                    if ((response.StatusCode == HttpStatusCode.OK) && response.ContentType.StartsWith("text/html"))
                    {
                        using (StreamReader reader = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encoding)))
                        {
                            try
                            {
                                str = reader.ReadToEnd();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.ToString(), false, 1, 0);
            }
            finally
            {
                if (request != null)
                {
                    this.lastUri = request.RequestUri;
                }
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(str, null);
            return document;
        }

        /// <summary>
        /// Builds and sends a form POST and returns the live response, which the caller must
        /// dispose. Any exception is logged and yields null. url becomes the final URI after
        /// redirects, and lastUri is set in finally to the request URI, even when the POST failed.
        /// </summary>
        public HttpWebResponse Post4Response(ref string url, string referer, string article, string encoding = "UTF-8", bool XMLHttpRequest = true)
        {
            HttpWebRequest request;
            HttpWebResponse response;
            request = null;
            response = null;
            while (request_cnt > request_cnt_max)
            {
                Thread.Sleep(_milisec);
            }
            lock (lock_request_cnt)
            {
                request_cnt++;
            }
            try
            {
                // Built directly with WebRequest.Create rather than GetNewRequest, so all headers
                // for POSTs are set below.
                request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = true;
                request.Accept = "text/html, */*";
                if (XMLHttpRequest)
                {
                    // Marks the request as AJAX, as browser scripts do. Some servers return a
                    // fragment or JSON instead of a full page when this header is present.
                    request.Headers.Add("X-Requested-With", "XMLHttpRequest");
                }
                request.UserAgent = UserAgent.Random(base.UserAgentIndex, null);
                request.Referer = referer;
                // The instance flag applies to this request's ServicePoint, which is shared with
                // other requests to the same host.
                request.ServicePoint.Expect100Continue = this._expect100Continue;
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Accept-Encoding", "gzip,deflate,sdch");
                request.Headers.Add("Accept-Charset", "Shift_JIS,utf-8");
                request.Headers.Add("Accept-Language", "ja,zh-China;q=0.8,zh;q=0.6,en;q=0.4");
                request.Method = "POST";
                // 0x927c0 ms is 600000 ms, a 10-minute timeout for the POST.
                request.Timeout = 0x927c0;
                if (WebBrowserCookies != null)
                {
                    request.CookieContainer = WebBrowserCookies;
                }
                byte[] buffer = null;
                // The body is always the UTF-8 bytes of article. The BinaryReader encoding affects
                // only character reads, and ReadBytes copies the UTF-8 bytes unchanged, so the
                // encoding argument does not alter what is sent.
                using (BinaryReader reader = new BinaryReader(new MemoryStream(Encoding.UTF8.GetBytes(article)), Encoding.GetEncoding(encoding)))
                {
                    buffer = reader.ReadBytes((int)reader.BaseStream.Length);
                }
                // ContentLength must be set before GetRequestStream, and it must equal the number
                // of bytes written.
                request.ContentLength = buffer.Length;
                request.GetRequestStream().Write(buffer, 0, buffer.Length);
                response = (HttpWebResponse)request.GetResponse();
                // Keeps the raw Set-Cookie header of the last POST. It is null when the response
                // sets no cookie.
                this._lastSetCookie = response.Headers["Set-Cookie"];
                url = response.ResponseUri.AbsoluteUri;
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.ToString(), false, 1, 0);
            }
            finally
            {
                if (request != null)
                {
                    this.lastUri = request.RequestUri;
                }
                lock (lock_request_cnt)
                {
                    request_cnt--;
                }
            }
            return response;
        }

        /// <summary>
        /// Runs Post4Response and reads the body as text when the Content-Type starts with
        /// "text/html". It returns null otherwise. A null response is allowed, because using on
        /// null does nothing.
        /// </summary>
        private string Post(ref string url, string referer, string article, string encoding = "UTF-8", bool XMLHttpRequest = true)
        {
            string str;
            str = null;
            using (HttpWebResponse response = this.Post4Response(ref url, referer, article, encoding, XMLHttpRequest))
            {
                if (response != null)
                {
                    // Writes the final URI back to the caller. Post4Response has already done
                    // this, so this second write repeats it.
                    url = response.ResponseUri.AbsoluteUri;
                }
                if ((response != null) && response.ContentType.StartsWith("text/html"))
                {
                    str = new StreamReader(base.ExtractResponse(response, base.timeout), Encoding.GetEncoding(encoding)).ReadToEnd();
                }
            }
            return str;
        }

        /// <summary>
        /// Collects all cookies across domains, or only those whose Domain equals domain exactly.
        /// Cookies whose names contain a double quote, and the one named session_cache, are left
        /// out.
        /// </summary>
        public CookieCollection GetCookies(string domain = "")
        {
            CookieCollection cookies = new CookieCollection();
            if (WebBrowserCookies == null)
            {
                return cookies;
            }
            // CookieContainer has no public way to list domains, so reflection reads its private
            // m_domainTable Hashtable, whose keys are domain strings. The field name belongs to
            // the .NET Framework implementation, and without it InvokeMember throws.
            IEnumerator enumerator = ((Hashtable)base.Cookies.GetType().InvokeMember("m_domainTable", BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Instance, null, base.Cookies, new object[0])).Keys.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    string current = (string)enumerator.Current;
                    // Keys such as ".example.org" have the leading dot removed to form a valid
                    // host for the lookup URI below.
                    if (current[0] == '.')
                    {
                        current = current.Substring(1);
                    }
                    // Looks up cookies with an http URI at the root path, so cookies marked Secure
                    // or with a narrower path may not be returned for a key.
                    foreach (Cookie cookie in base.Cookies.GetCookies(new Uri(string.Format("http://{0}/", current))))
                    {
                        if (!cookie.Name.Contains("\"") && !cookie.Name.Equals("session_cache"))
                        {
                            if (domain.Equals(""))
                            {
                                cookies.Add(cookie);
                            }
                            else if (cookie.Domain.Equals(domain))
                            {
                                cookies.Add(cookie);
                            }
                        }
                    }
                }
            }
            finally
            {
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return cookies;
        }

        /// <summary>
        /// Parses a query string into a dictionary. Pairs are split on '&amp;' and then on the
        /// first '=' only, and both parts are URL-decoded as UTF-8. For example,
        /// "a=1&amp;b&amp;=x&amp;c=d=e&amp;a=2" gives a="2", b="", c="d=e". "=x" is dropped because
        /// of its empty key, and a later duplicate replaces an earlier one.
        /// </summary>
        public static IDictionary<string, string> CreateDictionary(string queryString)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string[] strArray = queryString.Split(new char[] { '&' });
            for (int i = 0; i < strArray.Length; i++)
            {
                // Empty segments, such as those from "&&" or a trailing '&', are skipped.
                if (strArray[i].Length >= 1)
                {
                    char[] separator = new char[] { '=' };
                    string[] strArray2 = strArray[i].Split(separator, 2);
                    for (int j = 0; j < strArray2.Length; j++)
                    {
                        strArray2[j] = HttpUtility.UrlDecode(strArray2[j], Encoding.UTF8);
                    }
                    switch (strArray2.Length)
                    {
                        // One part means the segment had no '='. The segment becomes a key with an
                        // empty value.
                        case 1:
                            if (strArray[i].Length >= 1)
                            {
                                if (strArray[i].ToCharArray()[0] == '=')
                                {
                                    dictionary[""] = strArray2[0];
                                }
                                else
                                {
                                    dictionary[strArray2[0]] = "";
                                }
                            }
                            break;

                        case 2:
                            // Pairs with an empty key are dropped, so an input such as "=value"
                            // adds nothing.
                            if (!string.IsNullOrEmpty(strArray2[0]))
                            {
                                dictionary[strArray2[0]] = strArray2[1];
                            }
                            break;
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Returns the first node matching XPath inner whose attribute prop, once trimmed, equals
        /// value exactly, or simply the first match when prop is empty. It returns null when
        /// nothing matches. The result is also stored in the thread's _inner.
        /// </summary>
        public static HtmlNode GetInner(HtmlNode parent, string inner, string prop, string value)
        {
            HtmlNode node;
            // Cleared first so that a failed search leaves null rather than the previous match.
            _inner = null;
            // A missing parent carries null down (the callers chain GetInner), and HtmlAgilityPack
            // gives null, not an empty list, when nothing matches.
            if (parent == null || parent.SelectNodes(inner) == null) return null;
            int count = parent.SelectNodes(inner).Count;
            for (int i = 0; i < count; i++)
            {
                // SelectNodes is evaluated again on each pass. The result is still the same,
                // because the tree is not changed inside the loop.
                node = parent.SelectNodes(inner)[i];
                if (prop == string.Empty)
                {
                    _inner = node;
                    break;
                }
                // Nodes without the attribute are skipped. Only the attribute value is trimmed, so
                // value must already be trimmed to match.
                if (node.Attributes.Contains(prop) && (node.Attributes[prop].Value.Trim() == value))
                {
                    _inner = node;
                    break;
                }
            }
            return _inner;
        }

        /// <summary>
        /// URL-encodes str with HttpUtility defaults, which use UTF-8 and turn spaces into '+'.
        /// </summary>
        public static string UrlEncode(string str)
        {
            return HttpUtility.UrlEncode(str);
        }

        public static string UrlDecode(string url)
        {
            url = HttpUtility.UrlDecode(url);
            return url;
        }

        /// <summary>
        /// Same as UrlEncode. It does not HTML-encode, despite being the counterpart of Decode.
        /// </summary>
        public static string Encode(string str)
        {
            return HttpUtility.UrlEncode(str);
        }

        public static string Decode(string html)
        {
            // Replace &nbsp; with a plain space before HtmlDecode, because HtmlDecode would turn
            // it into U+00A0 and Trim and later string matching treat that character differently.
            html = html.Replace("&nbsp;", " ");
            html = HttpUtility.HtmlDecode(html);
            // The entity replacements after HtmlDecode handle text that was encoded twice. For
            // example, "&amp;quot;" decodes to "&quot;" and then becomes '"'. "&rdquo", "&ldquo"
            // and "&nbsp" without a semicolon are also handled here.
            return html.Replace("&quot;", "\"").Replace("&rdquo", "\"").Replace("&ldquo", "\"").Replace("&amp;", "&").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&copy;", "©").Replace("&apos;", "'").Replace("&nbsp", "").Trim();
        }

        /// <summary>
        /// Normalises a price string into a plain number with '.' as the decimal mark. For example,
        /// "$1,234.56" becomes "1234.56", and "EUR 1.234,56" becomes "1234.56" because the European
        /// branch is used.
        /// </summary>
        public static string ScrapeValue(string str)
        {
            string input = str.Replace("￥", "").Replace("JPY", "").Replace("￡", "").Replace("£", "").Replace("＄", "").Replace("$", "").Replace("€", "").Replace("EUR", "").Replace("CDN", "").Trim();
            // The test looks at the original str. A string with no yen, JPY, dollar or pound sign
            // is read as European, with '.' grouping digits and ',' marking decimals, so "€ 12,50"
            // becomes "12.50". Any string with a dollar sign, including "CDN$", takes the
            // comma-stripping path.
            if (((!str.Contains("￥") && !str.Contains("JPY")) && (!str.Contains("$") && !str.Contains("＄"))) && (!str.Contains("￡") && !str.Contains("£")))
            {
                return input.Replace(".", "").Replace(",", ".");
            }
            return input.Replace(",", "");
        }

        /// <summary>
        /// Adds a currency sign for area, tested in order jp, com, uk, ca, with euro as the
        /// fallback, and formats value with grouping and up to two decimals. For example,
        /// ("1234.5", "jp") gives "￥ 1,234.5" when ',' groups digits and '.' marks decimals in the
        /// current culture.
        /// </summary>
        public static string FormatPrice(string value, string area)
        {
            string str = string.Empty;
            if (area.Contains("jp"))
            {
                str = "￥";
            }
            else if (area.Contains("com"))
            {
                str = "＄";
            }
            else if (area.Contains("uk"))
            {
                str = "￡";
            }
            else if (area.Contains("ca"))
            {
                str = "CDN＄";
            }
            else
            {
                str = "€";
            }
            // double.Parse and ToString both use the current culture, so value must be in that
            // culture's number format, and a non-numeric value throws FormatException.
            return string.Format("{0} {1}", str, double.Parse(value).ToString("#,0.##"));
        }

        /// <summary>
        /// Builds a random string of length characters from passwordChars using a cryptographic
        /// generator. A length of 0 gives an empty string.
        /// </summary>
        public static string GenerateSecretPass(int length)
        {
            StringBuilder builder = new StringBuilder(length);
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] data = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    random.GetBytes(data);
                    // Four random bytes make an unsigned 32-bit number, and taking it modulo 62
                    // picks one of the 62 characters.
                    int index = (int)(BitConverter.ToUInt32(data, 0) % (uint)passwordChars.Length);
                    char ch = passwordChars[index];
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns true if Urlregex matches anywhere in value, so surrounding text is allowed. A
        /// null value makes Match throw, and the catch turns that into false.
        /// </summary>
        public static bool IsUrl(string value)
        {
            bool flag = false;
            try
            {
                flag = new Regex(Urlregex).Match(value).Success;
            }
            catch
            {
            }
            return flag;
        }

        /// <summary>
        /// Sends a request for url through proxy and returns true only for a 200 response. Any
        /// exception, including an HTTP error status, gives false.
        /// </summary>
        public bool isValidProxyFor(string url, WebProxy proxy)
        {
            bool flag = false;
            try
            {
                flag = ((HttpWebResponse)GetNewRequest(url, 0, proxy).GetResponse()).StatusCode == HttpStatusCode.OK;
            }
            catch
            {
            }
            return flag;
        }

        /// <summary>
        /// Robot-check predicate, called with the downloaded HTML and the URL. Setting it also
        /// makes the retrying DownloadHtml merge accepted response cookies into WebBrowserCookies.
        /// </summary>
        public IsRobotCheckPage RobotCheckPageFunc
        {
            get
            {
                return this._robotCheckPageFunc;
            }
            set
            {
                this._robotCheckPageFunc = value;
            }
        }

        /// <summary>
        /// Only stored and returned by these accessors. No method in this class calls it.
        /// </summary>
        public AntiRobotCheck AntiRobotCheckFunc
        {
            get
            {
                return this._antiRobotCheckFunc;
            }
            set
            {
                this._antiRobotCheckFunc = value;
            }
        }
    }
}
