/*
 * Hands out browser user-agent strings from a built-in list, one call at a time, behind a shared
 * static flag. Random waits until OnTimedEvent has set granted. In fixed mode it returns a default
 * or indexed string. Otherwise it draws from agent until an entry fails the isMobileUA substring
 * test against mobileUserAgent. Before returning it clears granted, so every later call blocks
 * until OnTimedEvent runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace Velnefen.Net
{
    public static partial class UserAgent
    {
        /// <summary>
        /// Gate shared by OnTimedEvent and Random: true lets one call to Random go ahead, and
        /// Random sets it back to false once it has picked a string.
        /// </summary>
        static bool granted;
        /// <summary>
        /// When true, Random skips random selection and returns the default Chrome string or the
        /// entry at the given index; when false, the index argument is ignored.
        /// </summary>
        public static bool FixedAgent;

        /// <summary>
        /// Its signature matches the System.Timers ElapsedEventHandler delegate, and it only opens
        /// the gate; the flag is a bool, not a counter, so several events before a call still let
        /// through only one call.
        /// </summary>
        static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            granted = true;
        }

        /// <summary>
        /// Returns one user-agent string, blocking the caller until the gate is open; the default
        /// index of -1, like any negative index in fixed mode, selects the built-in Chrome string.
        /// </summary>
        public static string Random(int index = -1)
        {
            // The poll below checks the flag every 10 ms with no timeout, so if OnTimedEvent never
            // runs, the caller waits forever.
            string r = string.Empty;
            while (!granted) Thread.Sleep(10);
            // The public flag is read at call time, so changing FixedAgent between calls switches
            // mode with no other setup.
            if (UserAgent.FixedAgent)
            {
                if (index < 0)
                {
                    r = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.64 Safari/537.31";
                }
                else
                {
                    // Logs the index padded to four digits next to the chosen string, e.g. index 7
                    // prints "0007   Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 4.0)"; this
                    // runs before the range check, so out-of-range indexes print "test".
                    Console.WriteLine(string.Format("{0:D4}   {1}", index, index < agent.Count ? agent[index] : "test"));
                    // An index at or past the end of agent does not throw; for example index 1000
                    // returns the literal "test".
                    if (index >= agent.Count)
                    {
                        r = "test";
                    }
                    else
                    {
                        r = agent[index];
                    }
                }
            }
            else
            {
                // A new Random is created on each call, and picks are uniform over list positions,
                // so strings listed twice (such as the MSIE 7.0b Windows NT 5.1 entry) come up
                // twice as often.
                Random ran = new Random();
                string agentString = agent[ran.Next(agent.Count)];
                // Redraws until a non-mobile string comes up; the loop ends only because the list
                // holds entries that match none of the mobile markers.
                while (isMobileUA(agentString))
                {
                    agentString = agent[ran.Next(agent.Count)];
                }

                r = agentString;
                
            }
            
            // Closing the gate here, after either branch, means each grant yields exactly one
            // string.
            granted = false;
            return r;
        }

        /// <summary>
        /// Case-insensitive substring test that lowercases both sides and stops at the first marker
        /// found; e.g. an agent containing "iPhone" matches "iphone", and a marker like "sharp"
        /// would hit any agent that merely contains those letters.
        /// </summary>
        static bool isMobileUA(string useragent)
        {
            bool r = false;
            foreach (string mUserAgent in mobileUserAgent)
            {
                // The agent string is lowercased again for every marker; this repeats work but
                // does not change the result.
                if(useragent.ToLower().Contains(mUserAgent.ToLower()))
                {
                    r = true;
                    break;
                }
            }
            return r;
        }

        /// <summary>
        /// Lowercase markers that flag an agent as mobile; their order only decides which marker
        /// ends the scan, not whether the agent matches.
        /// </summary>
        static List<string> mobileUserAgent = new List<string>()
        {
            "android",
            "mobile",
            "iphone",
            "ipad",
            "bada",
            "blackberry",
            "j2me",
            "ddipocket",
            "opera mobi",
            "windowsphone",
            "samsung",
            "webos",
            "wap2",
            "symbian",
            "docomo",
            "ericsson",
            "kddi",
            "portalmmm",
            "sagem",
            "sharp",
            "sie-",
            "sonyericsson",
            "tweaks",
            "uentrade.co.jp",
            "vodafone",
            "emobile",
            "pdxgw",
            "voicestream",
            "lenovomobile",
            "palmsource"
        };

        /// <summary>
        /// Candidates for both random and indexed selection; an index is a position in this list,
        /// so reordering or inserting entries changes what a given index returns in fixed mode, and
        /// some entries lack the leading Mozilla token.
        /// </summary>
        static List<string> agent = new List<string>(){
                                  "Mozilla/4.0 (compatible; MSIE 5.0; Windows 98; DigExt)",
                                  "Mozilla/4.0 (compatible; MSIE 5.5; Windows 95)",
                                  "Mozilla/4.0 (compatible; MSIE 5.5; Windows 98)",
                                  "Mozilla/4.0 (compatible; MSIE 5.5; Windows NT 4.0)",
                                  "Mozilla/4.0 (compatible; MSIE 5.5; Windows NT 5.0)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows 95)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows 98)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 4.0)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.0.3705)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows 98; Win 9x 4.90; .NET CLR 1.1.4322)",
                                  "Mozilla/4.0 (Windows; MSIE 6.0; Windows NT 5.0)",
                                  "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.0; .NET CLR 1.1.4322)",
                                  "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; .NET CLR 1.1.4322)",
                                  "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0)",
                                  "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.2; SLCC1; .NET CLR 2.0.50727",
                                  "Mozilla/4.0 (Windows; MSIE 5.01; Windows NT 4.0)",
                                  "Mozilla/4.0 (compatible; MSIE 7.0b; Windows NT 5.0)",
                                  "Mozilla/4.0 (compatible; MSIE 7.0b; Windows NT 5.1)",
                                  "Mozilla/4.0 (compatible; MSIE 5.15; Mac_PowerPC)",
                                  "Mozilla/4.0 (compatible; MSIE 5.15; Mac_PowerPC) ",
                                  "Mozilla/4.0 (compatible; MSIE 5.23; Mac_PowerPC)",
                                  "Mozilla/4.0 (compatible; MSIE 5.5; Windows NT 6.1)",
                                  "Mozilla/4.0 (compatible; MSIE 9.0; Windows NT 6.1)",
                                  "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; Valid CSS!)",
                                  "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_13_5) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/67.0.3396.99 Safari/537.36",
                                  "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/67.0.3396.99 Safari/537.36",
                                  "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)",
                                  "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.0; Trident/5.0; MSIE 9.0)",
                                  "Mozilla/5.0 (X11; U; Linux i686; en-US; rv:1.9.1) Gecko/20090624 Firefox/3.5 (.NET CLR 3.5.30729)",
                                  "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0; .NET CLR 1.1.4322)",
                                  "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; SLCC1)",
                                  "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; SLCC1; .NET CLR 2.5.30729; .NET CLR 1.1.4322)",
                                  "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0; .NET CLR 1.1.4322; .NET CLR 2.0.50727)",
                                  "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0; SLCC2; .NET CLR 2.0.50727; InfoPath.2; .NET CLR 3.5.30729; .NET CLR 3.0.30618)",
                                  "Mozilla/4.0 (compatible; MSIE 7.0b; Windows NT 5.2)",
                                  "Mozilla/4.0 (compatible; MSIE 7.0b; Windows NT 5.1)",
                                  "Mozilla/4.0 (compatible; MSIE 5.15; Mac_PowerPC)",
                                  "Mozilla/3.0 (Windows NT 6.1; WOW64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.64 Safari/537.31",
                                  "Mozilla/3.0 (Windows NT 6.2) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.21",
                                  "Mozilla/3.0 (Windows NT 6.2) AppleWebKit/536.6 (KHTML, like Gecko) Chrome/20.0.1090.0",
                                  "Mozilla/3.0 (Windows NT 5.1) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.77",
                                  "Mozilla/3.0 (Windows NT 5.0) AppleWebKit/535.6 (KHTML, like Gecko) Chrome/16.0.897.0",
                                  "Mozilla/3.0 (Windows NT 6.2) AppleWebKit/536.6 (KHTML, like Gecko) Chrome/20.0.1092.0",
                                  "Mozilla/3.0 (X11; Linux x86_64) AppleWebKit/537.27 (KHTML, like Gecko) Chrome/26.0.1389.0",
                                  "Mozilla/3.0 (Windows NT 6.1) AppleWebKit/535.8 (KHTML, like Gecko) Chrome/17.0.940.0",
                                  "Mozilla/3.0 (Windows NT 6.2) AppleWebKit/536.6 (KHTML, like Gecko) Chrome/20.0.1092.0",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.64 Safari/537.31",
                                  "(Windows NT 5.0) AppleWebKit/534.15 (KHTML, like Gecko) Chrome/18.0.845.0 Safari/535.6",
                                  "(Windows NT 5.1) AppleWebKit/537.1 (KHTML, like Gecko) Chrome/21.0.1180.4 Safari/537.1",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.63",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/536.6 (KHTML, like Gecko) Chrome/20.0.1092.0",
                                  "(Windows NT 6.2) AppleWebKit/536.6 (KHTML, like Gecko) Chrome/20.0.1090.0",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/536.5 (KHTML, like Gecko) Chrome/19.0.1084.36",
                                  "(Macintosh; Intel Mac OS X 10_8_2) AppleWebKit/537.22 (KHTML, like Gecko) Chrome/25.0.1364.17",
                                  "(Windows NT 6.2) AppleWebKit/537.1 (KHTML, like Gecko) Chrome/21.0.1180.89",
                                  "(Windows NT 6.2) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.63",
                                  "(Windows NT 6.2) AppleWebKit/535.20 (KHTML, like Gecko) Chrome/19.0.1036.0",
                                  "(Windows NT 5.1) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.63",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.63",
                                  "(Windows NT 6.1) AppleWebKit/535.7 (KHTML, like Gecko) Chrome/16.0.912.77",
                                  "(Windows NT 6.1) AppleWebKit/537.4 (KHTML, like Gecko) Chrome/22.0.1229.79",
                                  "(Windows NT 5.0) AppleWebKit/535.6 (KHTML, like Gecko) Chrome/16.0.897.0",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/535.6 (KHTML, like Gecko) Chrome/16.0.897.0",
                                  "(X11; Linux x86_64) AppleWebKit/537.27 (KHTML, like Gecko) Chrome/26.0.1389.0",
                                  "(Macintosh; Intel Mac OS X 10_7_4) AppleWebKit/537.27 (KHTML, like Gecko) Chrome/26.0.1389.0",
                                  "(Macintosh; Intel Mac OS X 10_8_1) AppleWebKit/536.6 (KHTML, like Gecko) Chrome/20.0.1092.0",
                                  "(Macintosh; Intel Mac OS X 10_7_4) AppleWebKit/535.8 (KHTML, like Gecko) Chrome/17.0.940.0",
                                  "(X11; Ubuntu; Linux i686) AppleWebKit/537.27 (KHTML, like Gecko) Chrome/26.0.1386.0 Safari/537.27 Midori/0.4",
                                  "(Windows NT 5.2) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/28.0.1467.0 Safari/537.36",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/537.1 (KHTML, like Gecko) Chrome/21.0.1180.4 Safari/537.1",
                                  "(Windows NT 6.1; WOW64) AppleWebKit/536.5 (KHTML, like Gecko) Chrome/19.0.1084.56",
                                  "(X11; Linux x86_64) AppleWebKit/537.31 (KHTML, like Gecko) Chrome/26.0.1410.64 Safari/537.31"};

    }
}
