using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using MiroLix.IO;
using MiroLix.Net;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>Page fetching through HtmlDoc against the site stand-in (Data/HtmlDoc/urls.txt).</summary>
    public class HtmlDocTests : IDisposable
    {
        /// <summary>
        /// Started anew for each test; its Requests and Missing logs are what the assertions read.
        /// </summary>
        private readonly Stubs.SiteServer _site;

        public HtmlDocTests()
        {
            _site = Sites.Start("HtmlDoc");
            // Interval is static, so this value also holds for every later test in the same
            // process.
            UserAgent.Interval = 10;
        }

        public void Dispose()
        {
            _site.Dispose();
        }

        private int Hits(string url)
        {
            // Requests entries have the form "GET <url>", and the match is exact. For example, two
            // fetches of page.html give 2.
            return _site.Requests.Count(r => r == "GET " + url);
        }

        [Fact]
        public void GetParsesAPageAndRefetchesInTheDeclaredCharset()
        {
            // One hit here shows the page is read only once when its declared charset matches the
            // one asked for.
            var doc = new HtmlDoc(-1).Get("http://site.test/page.html", "UTF-8", "");
            Assert.Equal("Page", doc.GetElementbyId("t").InnerText);
            Assert.Equal(1, Hits("http://site.test/page.html"));

            doc = new HtmlDoc(-1).Get("http://site.test/sjis.html", "UTF-8", "");
            Assert.Equal("日本語", doc.GetElementbyId("t").InnerText);
            // Two hits for one Get: the body first read as UTF-8 is fetched again in the charset
            // the page declares.
            Assert.Equal(2, Hits("http://site.test/sjis.html"));
        }

        [Fact]
        public void Post4HtmlSendsTheFormBody()
        {
            string url = "http://site.test/form";
            // The URL is passed by ref; the next assertion shows a post that is answered directly
            // leaves it unchanged.
            var doc = new HtmlDoc(-1).Post4Html(ref url, "", "q=1", "UTF-8");
            Assert.Equal("Page", doc.GetElementbyId("t").InnerText);
            Assert.Equal("http://site.test/form", url);

            // A body the page is not served for gets 404: the empty document, as Get gives.
            Assert.Null(new HtmlDoc(-1).Post4Html(ref url, "", "q=2", "UTF-8").DocumentNode.SelectSingleNode("//body"));
        }

        [Fact]
        public void GetJSonAndGetXmlReadOnlyTheirContentType()
        {
            var htmldoc = new HtmlDoc(-1);
            Assert.Equal("{\"items\":[1,2]}", htmldoc.GetJSon("http://site.test/items", "UTF-8").Trim());
            // An HTML page is not JSON, so GetJSon gives "" rather than the page text.
            Assert.Equal("", htmldoc.GetJSon("http://site.test/page.html", "UTF-8"));
            Assert.Equal("1", htmldoc.GetXml("http://site.test/feed", "UTF-8").SelectSingleNode("/feed/item").InnerText);
            // A JSON body is not XML, so GetXml gives null.
            Assert.Null(htmldoc.GetXml("http://site.test/items", "UTF-8"));
        }

        [Fact]
        public void GetImageWritesTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "htmldoc-logo.gif");
            Assert.True(new HtmlDoc(-1).GetImage("http://site.test/logo.gif", path, 0));
            Assert.Equal(System.IO.File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "HtmlDoc", "logo.gif")), System.IO.File.ReadAllBytes(path));
            System.IO.File.Delete(path);
        }

        [Fact]
        public void ARelativeRedirectIsFollowed()
        {
            var htmldoc = new HtmlDoc(-1);
            // /a/old answers with a relative redirect, and Get follows it to page.html.
            Assert.Equal("Page", htmldoc.Get("http://site.test/a/old", "UTF-8", "").GetElementbyId("t").InnerText);
            using (var response = htmldoc.Get4Response("http://site.test/a/old"))
            {
                // ResponseUri is where the redirect ended; the using block disposes the response.
                Assert.Equal("http://site.test/page.html", response.ResponseUri.AbsoluteUri);
            }
        }

        [Fact]
        public void AnUnservedUrlFailsFast()
        {
            // The stopwatch bounds the three failing calls to 10 seconds in total, so a 404 must
            // not be retried for long.
            var watch = Stopwatch.StartNew();
            var htmldoc = new HtmlDoc(-1);
            Assert.Null(htmldoc.Get("http://site.test/none", "UTF-8", "").DocumentNode.SelectSingleNode("//body"));
            Assert.Null(htmldoc.GetXml("http://site.test/none", "UTF-8"));
            Assert.False(htmldoc.GetImage("http://site.test/none", Path.Combine(Path.GetTempPath(), "htmldoc-none.gif"), 0));
            Assert.Contains("GET http://site.test/none", _site.Missing);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void UserAgentRandomGivesAnEntryOfTheList()
        {
            // Reads the same "UserAgent" resource: entries are split on '|' and line breaks, and
            // their quotes are trimmed, giving the list the draws are checked against.
            string[] agents = new ResourceManager("MiroLix.Net.Properties.Resources", typeof(UserAgent).Assembly)
                .GetString("UserAgent").Split(new[] { '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim('"')).ToArray();
            UserAgent.FixedAgent = false;   // Agoda's constructor sets it for the whole process
            Assert.Contains(UserAgent.Random(), agents);
            // A type that no agent starts with still gives an agent (the draw ends).
            string drawn = null;
            // The draw runs on a background thread so an endless draw cannot hang the test or keep
            // the process alive; Join waits at most 10 seconds.
            var draw = new System.Threading.Thread(() => drawn = UserAgent.Random(-1, "NoSuchBrowser/")) { IsBackground = true };
            draw.Start();
            Assert.True(draw.Join(10000));
            Assert.Contains(drawn, agents);
            UserAgent.FixedAgent = true;
            try
            {
                // With FixedAgent set, Random(i) returns entry i: the last index gives the last
                // agent.
                Assert.Equal(agents[agents.Length - 1], UserAgent.Random(agents.Length - 1));
                // An index one past the end gives "test" instead of an agent.
                Assert.Equal("test", UserAgent.Random(agents.Length));
            }
            finally
            {
                // FixedAgent is static, so it is reset even if an assertion fails.
                UserAgent.FixedAgent = false;
            }
        }

        [Fact]
        public void CookieValueFindsACookieByNameAndPath()
        {
            var client = new HttpClientEx("http://site.test/page.html", new CookieContainer());
            client.AddCookie(new Cookie("session", "abc", "/", "site.test"));
            Assert.Equal("abc", client.CookieValue("session", "/"));
            // The path is compared with the cookie's own path, so a cookie set on "/" is not found
            // under "/other".
            Assert.Equal("", client.CookieValue("session", "/other"));
        }

        [Fact]
        public void IniReadsAValueAndGivesEmptyForAMissingKey()
        {
            string path = Path.Combine(Path.GetTempPath(), "htmldoc-setting.ini");
            // Spaces around '=' are dropped when read, so "Max = 8" gives "8".
            System.IO.File.WriteAllText(path, "[HttpRequest]\nMax = 8\n");
            var ini = new Ini(path);
            Assert.Equal("8", ini["HttpRequest", "Max"]);
            Assert.Equal("", ini["HttpRequest", "Min"]);
            // A file that does not exist reads as empty for every key rather than throwing.
            Assert.Equal("", new Ini(path + ".none")["nic", "default"]);
            System.IO.File.Delete(path);
        }
    }
}
