using System;
using System.Linq;
using System.Linq.Expressions;

using MiroLix.Diagnostics;

namespace MiroLix.Net
{
	/// <summary>
	/// Uri class for html document.
	/// </summary>
	public class HtmlDocUri : Uri
	{

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="uri"></param>
		public HtmlDocUri( string uri ) : base( uri ) {}

		public string Domain
		{
			get	{ 
				return GetDomainFromUrl( this.AbsoluteUri ); 
			}
		}

		/// <summary>
		/// Get domain name from Url string.
		/// </summary>
		/// <param name="Url"></param>
		/// <returns></returns>
		public static string GetDomainFromUrl( string Url ) {
			return GetDomainFromUrl( new Uri( Url ) );
		}
		/// <summary>
		/// Get domain name from Url string.
		/// </summary>
		/// <param name="Url"></param>
		/// <param name="Strict">Not used.</param>
		/// <returns></returns>
		public static string GetDomainFromUrl( string Url, bool Strict ) {
			return GetDomainFromUrl( new Uri( Url ), Strict );
		}

		/// <summary>
		/// Get domain name from Url class.
		/// </summary>
		/// <param name="Url"></param>
		/// <returns></returns>
		public static string GetDomainFromUrl( Uri Url ) {
			return GetDomainFromUrl( Url, false );
		}

		/// <summary>
		/// Get domain name from Url class.
		/// 
		/// >>>>Example>>>
		/// 
		///    1. input uri already is domain. 
		///   "http://google.com"						-->		google.com
		///    2. singe fragment of hostname.
		///   "http://localhost/index.htm"			-->		localhost
		///    3. country code
		///   "http://google.jp"						-->		google.jp
		///    4. two loglvel fragment host name
		///   "http://www.google.com"					-->		google.com
		///   "http://www.google.jp"					-->		google.jp
		///    5. over 3 fragments host name (only the first fragment is removed)
		///   "http://a.b.c.d.www.google.com"	-->		b.c.d.www.google.com
		/// 
		/// </summary>
		/// <param name="Url"></param>
		/// <param name="Strict">Not used.</param>
		/// <returns>Host string succeness, null = failur</returns>
		public static string GetDomainFromUrl( Uri Url, bool Strict ) {

			if ( Url == null ) {
				return null;
			}

			// Hosts with one or two labels are returned unchanged.
			string[] sides = Url.Host.Split( new char[]{'.'} );

			// localhost(not including period)
			if ( sides.Length == 1 ) {
				return Url.Host;
			}
			// like google.com or google.jp(have a period, only one)
			if ( sides.Length == 2 ) {
				return Url.Host;
			}

			string domain = "";
			string[] items = Url.Host.Split( new char[]{'.'} );
			int loglevel = items.Length - 1;

			domain = "";
			for ( int i = items.Length - loglevel; i < items.Length; ++i ) {
				if ( domain.Length > 0 ) {
					domain += ".";
				}
				domain += items[ i ];
			}

			return domain;
		}
	}
}
