/*
 * Wraps HttpWebRequest for GET and POST. GetNewRequest builds every request with a user agent from
 * UserAgent.Random, fixed Accept headers, the optional shared cookie container and, when
 * setting.ini names a network interface that is up, a binding to that interface's address. A
 * static counter shared by all instances throttles traffic: each call waits while the count is
 * above the configured maximum, increments it, and decrements it in a finally block. Get4Response
 * follows 301/302 by hand and retries on 503, while Post4Response sends a body and keeps the final
 * Set-Cookie header. The cookie helpers list stored cookies by reading the container's domain
 * table through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using MiroLix.Diagnostics;
using MiroLix.IO;
using System.Threading;

namespace MiroLix.Net {
	////////////////////////////////////////////////////////////////
	//                        HTTP Client                         //
	////////////////////////////////////////////////////////////////
	public class HttpClientEx {
		/// <summary>
		/// Only the (url, cc) constructor assigns this. While it is null, requests carry no cookies
		/// and the cookie helpers return at once.
		/// </summary>
		private CookieContainer _cookie;
		/// <summary>
		/// Set-Cookie header of the last POST's final response, or null when that response had
		/// none.
		/// </summary>
		private string _lastSetCookie = string.Empty;

		/// <summary>
		/// Passed to UserAgent.Random on every request. With UserAgent.FixedAgent set, -1 gives a
		/// fixed string and a non-negative value picks that entry of the agent list.
		/// </summary>
		public int UserAgentIndex = -1;
		/// <summary>
		/// HttpClientEx class Constructor.
		/// </summary>
		/// <param name="userAgent"></param>
		public HttpClientEx( int userAgent = -1 ) {
			UserAgentIndex = userAgent;
		}

		/// <summary>
		/// HttpClientEx class Constructor.
		/// </summary>
		/// <param name="url"></param>
		public HttpClientEx( string url )
			: this( -1 ) {
			// Sends one GET to url and disposes the response at once.
			using ( HttpWebResponse rez = this.Get4Response( url ) ) {

			}
		}

		/// <summary>
		/// HttpClientEx class Constructor.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="cc"></param>
		public HttpClientEx( string url, CookieContainer cc )
			: this( -1 ) {
			// Assigned before the GET so that GetNewRequest attaches the container and cookies
			// from that response are stored in cc.
			_cookie = cc;
			using ( HttpWebResponse rez = this.Get4Response( url ) ) {

			}
		}

		/// <summary>
		/// The ServicePoint calls this when it opens a connection. Port 0 lets the OS choose the
		/// local port on the named interface's address. While the matched interface has no IPv4
		/// address, it checks the interface list again every 15 seconds.
		/// </summary>
		private IPEndPoint BindIPEndPointCallback( ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount ) {
			Nic nic = Nic.GetList()
				.Where( n => n.OperationalStatus == OperationalStatus.Up )
				.Where( t => t.Name.Equals( default_nic ) ).First();

			while ( nic == null || nic.Ip == null ) {
				Debug.WriteLine( "Invalid Ip" );
				nic = Nic.GetList()
					.Where( n => n.OperationalStatus == OperationalStatus.Up )
					.Where( t => t.Name.Equals( default_nic ) ).First();
				Thread.Sleep( new TimeSpan( 0, 0, 15 ) );
			}

			return new IPEndPoint( nic.Ip, 0 );
		}

		protected HttpWebRequest GetNewRequest( string targetUrl, int timeOut = 0, WebProxy manualProxy = null  ) {
			HttpWebRequest wr = null;
			Uri url = new Uri( targetUrl );

			try {
				wr = System.Net.WebRequest.Create( url ) as System.Net.HttpWebRequest;

				wr.UserAgent = UserAgent.Random( UserAgentIndex );		// random

				wr.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
				wr.Headers["Accept-Language"] = "ja,zh-China;q=0.8,zh;q=0.6";
				wr.Headers["Accept-Charset"] = "Shift_JIS,utf-8;q=0.7,*;q=0.3";
				// Responses are not decompressed automatically, so callers read compressed bodies
				// through ExtractResponse.
				wr.Headers["Accept-Encoding"] = "gzip,deflate,sdch";

				// A timeOut of zero or less falls back to the instance field timeout.
				wr.Timeout = timeOut > 0 ? timeOut : this.timeout;
				wr.KeepAlive = true;

				if ( manualProxy != null ) {
					wr.Proxy = manualProxy;
				}

				if ( _cookie != null ) {
					wr.CookieContainer = _cookie;
				}

				// The delegate is set on the ServicePoint, which is shared by requests to the same
				// host, so the binding applies to all of them.
				if ( default_nic.Length > 0 ) {
					if ( Nic.GetList()
						.Where( n => n.OperationalStatus == OperationalStatus.Up )
						.Where( t => t.Name.Equals( default_nic ) )
						.Count() > 0 ) {
						wr.ServicePoint.BindIPEndPointDelegate = new BindIPEndPoint( BindIPEndPointCallback );
					}
				}

			}
			catch ( Exception ) {
			}
			finally {
				// Runs for every request built, including each redirect hop.
				lastUri = wr.RequestUri;
			}

			return wr;
		}

		/// <summary>
		/// Decompression by gzip or deflate.
		/// </summary>
		/// <param name="webResponse"></param>
		/// <param name="readTimeOut"></param>
		/// <returns></returns>
		public Stream ExtractResponse( HttpWebResponse webResponse, int readTimeOut ) {
			// The encoding is upper-cased so that "gzip" and "GZIP" both match. Only the
			// uncompressed branch gets the read timeout.
			string content_encoding = webResponse.ContentEncoding.ToUpperInvariant();
			Stream resStream;
			switch ( content_encoding ) {
				case "GZIP":
					resStream = new GZipStream( webResponse.GetResponseStream(), CompressionMode.Decompress );
					break;
				case "DEFLATE":
					resStream = new DeflateStream( webResponse.GetResponseStream(), CompressionMode.Decompress );
					break;
				default:
					resStream = webResponse.GetResponseStream();
					resStream.ReadTimeout = readTimeOut;
					break;
			}
			return resStream;
		}

		/// <summary>
		/// These statics are shared by every instance. The lock guards request_cnt, the number of
		/// requests in flight, and _milisec is the wait between checks while that number is above
		/// request_cnt_max.
		/// </summary>
		private static object lock_request_cnt = new object();
		private static int _milisec = 30000;
		private static int request_cnt = 0;
		private static int request_cnt_max = 64;
		public int timeout = 1200000;	// 20min
		/// <summary>
		/// Declared before default_nic, because static field initialisers run in text order and
		/// default_nic reads from this.
		/// </summary>
		private static Ini _setting = new Ini( "./setting.ini" );
		static string default_nic = _setting[ "nic", "default" ];

		static HttpClientEx() {
			int tmpInt;
			// If HttpRequest/Max is missing or not numeric, the limit stays at 64.
			if ( Int32.TryParse( _setting[ "HttpRequest", "Max" ], out tmpInt ) ) {
				request_cnt_max = tmpInt;
			}
		}

		/// <summary>
		/// Common GET accessor.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public HttpWebResponse Get4Response( string url, List<string> headers = null , string referer = null , string accept = null ) {
			HttpStatusCode status;
			int retry = 1;
			HttpWebResponse resTmp = null;

			// Waits in 30-second sleeps while too many requests are in flight, then counts this
			// one. The outer finally undoes the count on every exit path.
			while ( request_cnt > request_cnt_max ) {
				System.Threading.Thread.Sleep( _milisec );
			}
			lock ( lock_request_cnt ) { request_cnt++; }

			try {
				do {
					try {
						status = HttpStatusCode.OK;
						// Each attempt builds a fresh request, so headers, referer and accept are
						// applied again.
						HttpWebRequest req = this.GetNewRequest( url );

						if ( headers != null ) {
							foreach ( var item in headers ) {
								req.Headers.Add( item );
							}
						}
						if ( referer != null ) {
							req.Referer = referer;
						}
						if ( accept != null ) {
							req.Accept = accept;
						}

						resTmp = req.GetResponse() as HttpWebResponse;

						// Redirect
						while ( resTmp.StatusCode == HttpStatusCode.Found || resTmp.StatusCode == HttpStatusCode.MovedPermanently ) {
							resTmp.Close();
							req = this.GetNewRequest( new Uri( resTmp.ResponseUri, resTmp.Headers[ "Location" ] ).AbsoluteUri );
							if ( req == null ) {
								break;
							}
							resTmp = req.GetResponse() as HttpWebResponse;
						}
					} catch ( WebException we ) {
						// A WebException with no response, such as a name resolution failure, is
						// rethrown to the outer catch, which logs it and returns.
						HttpWebResponse errorResponse = we.Response as HttpWebResponse;
						if ( errorResponse == null ) {
							throw;
						}
						status = errorResponse.StatusCode;
						errorResponse.Close();
					}
					// Only 503 is retried, after a one-second pause. Any other status ends the
					// loop. retry starts at 1, so at most 100 attempts are made.
					if ( status != HttpStatusCode.ServiceUnavailable ) {
						break;
					}
					System.Threading.Thread.Sleep( 1000 );
					retry++;
				} while ( retry <= 100 );
			}
			catch ( WebException we ) {
				Debug.WriteLine(we.ToString(), url);
			}
			finally {
				lock ( lock_request_cnt ) { request_cnt--; }
			}
			// An error status yields no response object. resTmp holds the last response that
			// GetResponse returned, or null if there was none.
			return resTmp;
		}

		public HttpWebResponse Post4Response(string url, BinaryReader postValue, string contentType, List<string> headers = null, string referer = null, string accept = null)
		{
			HttpWebRequest req = null;
			HttpWebResponse resTmp = null;

			while (request_cnt > request_cnt_max)
			{
				System.Threading.Thread.Sleep(_milisec);
			}
			lock (lock_request_cnt) { request_cnt++; }

			try
			{
				req = GetNewRequest(url);
				req.Method = "POST";
				// Sends the body at once instead of waiting for a 100-Continue reply.
				req.ServicePoint.Expect100Continue = false;

                if (headers != null)
                {
                    foreach (string item in headers)
                    {
                        req.Headers.Add(item);
                    }
                }
                if (referer != null)
                {
                    req.Referer = referer;
                }
                if (accept != null)
                {
                    req.Accept = accept;
                }

                if ( contentType != null ) {
					req.ContentType = contentType;
				}
				else {
					req.ContentType = "application/x-www-form-urlencoded;";
				}

                // Reads up to the stream's length from its current position. ContentLength has to
                // be set before GetRequestStream.
                byte[] p = postValue.ReadBytes((int)postValue.BaseStream.Length);
                req.ContentLength = p.Length;
				req.GetRequestStream().Write(p, 0, p.Length);

				resTmp = req.GetResponse() as HttpWebResponse;

				// A 302 is followed only while AllowAutoRedirect is set, but a 301 is always
				// followed. Each hop is a GET from GetNewRequest, so the POST body is not sent
				// again.
				while (( req.AllowAutoRedirect && resTmp.StatusCode == HttpStatusCode.Found ) || resTmp.StatusCode == HttpStatusCode.MovedPermanently)
		        {
			        resTmp.Close();
			        req = this.GetNewRequest(new Uri(resTmp.ResponseUri, resTmp.Headers["Location"]).AbsoluteUri);
			        if (req == null)
			        {
				        break;
			        }
			        resTmp = req.GetResponse() as HttpWebResponse;
		        }
				// Taken from the final response after redirects.
				_lastSetCookie = resTmp.Headers[ "Set-Cookie" ];
				if ( _lastSetCookie != null ) {
					Debug.WriteLine( "Set-Cookie header received", "Attention" );
				}
			}
			catch ( Exception e )
			{
				// Any failure is logged, and the method returns resTmp, which is null if no
				// response arrived.
				Debug.WriteLine(e.ToString());
			}
			finally
			{
				lastUri = req.RequestUri;
				// Runs on every exit, which keeps the throttle count balanced.
				lock (lock_request_cnt) { request_cnt--; }
			}
			return resTmp;
		}

		public string LastSetCookie {
			get {
				return _lastSetCookie;
			}
		}

		protected Uri lastUri = null;

		/// <summary>
		/// Get Url HttpStatusCode
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static HttpStatusCode GetStatusCode( string url ) {
			// Built directly, so it lacks the user agent, headers, proxy and cookies that
			// GetNewRequest adds.
			HttpWebRequest req = System.Net.WebRequest.Create( url ) as System.Net.HttpWebRequest;
			HttpWebResponse res = null;
			// Returned when the request fails without any HTTP response.
			HttpStatusCode state = HttpStatusCode.Forbidden;
			try {
				res = req.GetResponse() as System.Net.HttpWebResponse;
				state = res.StatusCode;
			}
			catch ( WebException we ) {
				// Error codes such as 404 arrive as a WebException whose response still holds the
				// status.
				res = we.Response as HttpWebResponse;
				if ( res != null ) {
					state = res.StatusCode;
				}
			}
			finally {
				if ( res != null ) {
					res.Close();
				}
			}
			return state;
		}

		public CookieContainer Cookies {
			get {
				return _cookie;
			}
		}

		/// <summary>
		/// Get cookie value with name.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public string CookieValue( string name, string path ) {
			if ( _cookie == null ) {
				return string.Empty;
			}

			// Reads CookieContainer's non-public m_domainTable field to get every domain that
			// holds cookies. The public API only looks cookies up by URI.
			System.Collections.Hashtable cTab
					  = (System.Collections.Hashtable)Cookies.GetType().InvokeMember(
								  "m_domainTable",
								  BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField,
								  null,
								  Cookies,
								  new object[] { });

			foreach ( object pathList in cTab.Keys ) {
				string domain = (string)pathList;
				if ( domain[ 0 ] == '.' ) {
					domain = domain.Substring( 1 );
				}

				foreach ( Cookie cookie in _cookie.GetCookies( new Uri( string.Format( "http://{0}/", domain ) ) ) ) {
					// The path must match exactly, and the first cookie that matches both name and
					// path is returned.
					if ( path.Equals( cookie.Path ) && cookie.Name.Equals( name ) ) {
						return cookie.Value;
					}
					Debug.WriteLine( string.Format( "Name = {0} ; Domain = {1}", cookie.Name, cookie.Domain ) );
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Print all cookie content for debug.
		/// </summary>
		public void PrintCookies() {
			if ( _cookie == null ) {
				return;
			}

			System.Collections.Hashtable cTab
					  = (System.Collections.Hashtable)Cookies.GetType( ).InvokeMember(
								  "m_domainTable",
								  BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField,
								  null,
								  Cookies,
								  new object[] { } );

			foreach ( object pathList in cTab.Keys ) {
				string domain = ( string )pathList;
				if ( domain[ 0 ] == '.' ) {
					domain = domain.Substring( 1 );
				}

				foreach ( Cookie cookie in _cookie.GetCookies( new Uri( string.Format( "http://{0}/", domain ) ) ) ) {
					Debug.WriteLine( string.Format( "Name = {0} ; Value = {1} ; Domain = {2}", cookie.Name, cookie.Value, cookie.Domain ) );
				}
			}
		}

		/// <summary>
		/// Add Cookie
		/// </summary>
		/// <param name="cookie"></param>
		public void AddCookie( Cookie cookie ) {
			if ( _cookie == null ) {
				return;
			}
			try {
				// Replaces any expiry on the cookie with one day from now.
				cookie.Expires = DateTime.Now.AddDays( 1 );
				_cookie.Add( cookie );
			}
			catch ( Exception e ) {
				Debug.WriteLine( e.ToString() );
			}
		}

		/// <summary>
		/// Add Cookie
		/// </summary>
		/// <param name="cookie"></param>
		/// <param name="uri"></param>
		public void AddCookie( Cookie cookie, Uri uri ) {
			if ( _cookie == null ) {
				return;
			}
			try {
				cookie.Expires = DateTime.Now.AddDays( 1 );
				// Here the uri supplies the domain and path when the cookie itself lacks them.
				_cookie.Add( uri, cookie );
			}
			catch ( Exception e ) {
				Debug.WriteLine( e.ToString() );
			}
		}
	}
}
