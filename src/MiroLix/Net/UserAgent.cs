using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;

namespace MiroLix.Net
{
	/// <summary>
	/// Get random useragent
	/// </summary>
	public static class UserAgent
	{
		/// <summary>
		/// The timer sets granted every Interval ms (300 by default). Random waits for it and then
		/// clears it, so all callers together get at most one identity per tick.
		/// </summary>
		private static System.Timers.Timer _timer = new System.Timers.Timer( 1000 );
		private static bool granted = false;

		/// <summary>
		/// Speed up getting the request from WebSite by Fast useragent.
		/// </summary>
		public static bool FixedAgent = false;
		public static int Interval = 300;

		static UserAgent( ){
			_timer.Elapsed += new ElapsedEventHandler( OnTimedEvent );
			_timer.Interval = Interval;
			_timer.Enabled = true;
		}

		private static void OnTimedEvent( object source, ElapsedEventArgs e ) {
			// Re-applying Interval on each tick lets a change to the public field take effect
			// without restarting the timer.
			_timer.Interval = Interval;
			granted = true;
		}

		private static List<string> mobileUserAgent = new List<string>() {
		"iPhone", "iPod", "Android", "dream", "CUPCAKE",
		"blackberry", "webOS", "incognito", "webmate",
		"SymbianOS", "SymbOS", "Opera Mobi", "Opera Mini",
		"GoBrowser", "DoCoMo", "KDDI", "DDIPOKET", "UP.Browser",
		"J-PHONE", "Vodafone", "SoftBank", "SeaMonkey", "Fireweb",
		"Flock", "iCab", "Maxthon", "Fennec", "Nokia", "Mobile",
		"SonyEricsson", "ia_archiver", "checklink", "Bot", "curl",
		"perl", "lwp", "Java", "Wget", "Crawler", "Spider", "WebCopier"
	};

		/// <summary>
		/// Entries are split on '|', CR and LF with empty parts removed. Surrounding quotes are
		/// trimmed when an entry is used.
		/// </summary>
		private static string[] agent = Properties.Resources.UserAgent.Split( new char[] { '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );

		/// <summary>
		/// Get the random useragent.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static string Random( int index = -1, string type = null ) {
			string result = string.Empty;
			while ( !granted ) {
				Thread.Sleep( 10 );
			}

			if ( FixedAgent ) {
				if ( index < 0 ) {
					result = @"Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.64 Safari/537.31";
				}
				else {
					Console.WriteLine( String.Format( "{0:D4}   {1}", index, index < agent.Length ? agent[ index ].Trim( new char[] { '"' } ) : "test" ) );

					if ( index >= agent.Length ) {
						result = "test";
					}
					else {
						result = agent[ index ].Trim( new char[] { '"' } );
					}
				}
			}
			else {
				// A new Random is created on each call, seeded from the clock.
				Random rand = new Random();
				string tmp = UserAgent.agent[ rand.Next(UserAgent.agent.Length) ].Trim( new char[] { '"' } );
				// Draws again until the entry is not mobile-like and, when type is given, starts
				// with it. A type that no such entry starts with is dropped, so the draw ends.
				if ( type != null && !UserAgent.agent.Any( a => !UserAgent.isMobileUA( a.Trim( '"' ) ) && a.Trim( '"' ).StartsWith( type ) ) ) {
					type = null;
				}
				while ( UserAgent.isMobileUA( tmp ) || ( type != null && !tmp.StartsWith( type ) ) ) {
					tmp = UserAgent.agent[ rand.Next( UserAgent.agent.Length ) ].Trim( new char[] { '"' } );
				}
				result = tmp;
			}
			granted = false;
			return result;
		}

		/// <summary>
		/// Judge if the useragent string is mobile one.
		/// </summary>
		/// <param name="useragent"></param>
		/// <returns></returns>
		private static bool isMobileUA( string useragent ) {
			bool result = false;

			// Case-insensitive substring test, so generic words such as "Mobile" or "Bot" anywhere
			// in the string count.
			foreach ( string item in mobileUserAgent ) {
				if ( useragent.ToLower().Contains( item.ToLower() ) ) {
					result = true;
					break;
				}
			}

			return result;
		}
	}
}
