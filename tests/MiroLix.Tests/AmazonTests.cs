using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.Amazon;
using Xunit;

namespace MiroLix.Tests
{
    /// <summary>
    /// The Amazon scraper against the site stand-in (handmade pages in Data/Amazon, urls.txt).
    /// </summary>
    public class AmazonTests
    {
        static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Amazon");

        static AmazonTests()
        {
            HtmlDoc.RetryCntMax = 0;
            HtmlDoc.RobotcheckerWaitTimeInterval = TimeSpan.FromSeconds(1);
            UserAgent.Interval = 10;
        }

        static Stubs.SiteServer Site()
        {
            var site = new Stubs.SiteServer(Folder).Start();
            WebRequest.DefaultWebProxy = site.Proxy;
            return site;
        }

        /// <summary>Pages asked for and not served, apart from the analytics post (https, refused).</summary>
        static IEnumerable<string> Unserved(Stubs.SiteServer site)
        {
            return site.Missing.Where(m => !m.StartsWith("CONNECT product-registry.example")).ToList();
        }

        [Fact]
        public void KeywordSearchFollowsTheNextPage()
        {
            using (var site = Site())
            {
                var found = new AmazonUS().Do(new Condition { Status = CondStatus.CondKeys, Keys = new List<string> { "red", "pen" }, Limit = 3 });

                Assert.Equal(new[] { "B000000001", "B000000002", "B000000003" }, found.Select(r => r.ID[Code.ASIN]));
                Assert.Equal(new[] { "Red Pen", "Blue Pen", "Ink" }, found.Select(r => r.Name));
                Assert.Equal("http://www.amazon.com/Red-Pen/dp/B000000001/ref=sr_1", found[0].Uri);
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void AsinSearchAndTopX()
        {
            using (var site = Site())
            {
                var byAsin = new AmazonUS().Do(new Condition { Status = CondStatus.CondASin, ASIN = "B000000001", Limit = 1 });
                Assert.Equal("B000000001", Assert.Single(byAsin).ID[Code.ASIN]);

                var top = new AmazonUS().TopX(new List<string> { "red", "pen" }, 1);
                Assert.Equal("Red Pen", Assert.Single(top).Name);
            }
        }

        [Fact]
        public void DoAsyncWithoutKeysDeliversRecordsThenProgress100()
        {
            using (var site = Site())
            {
                var amazon = new AmazonUS();
                var asins = new List<string>();
                var done = new System.Threading.ManualResetEventSlim();
                amazon.OnProgressChanged += (s, a) =>
                {
                    var e = (SearchEventArgs)a;
                    if (e.Product != null) lock (asins) asins.Add(e.Product.ID[Code.ASIN]);
                    if (e.Progress == 100) done.Set();
                };

                Assert.True(amazon.DoAsync(new Condition { Status = CondStatus.CondASin, ASIN = "B000000001", Keys = null, Limit = 1 }));
                Assert.True(done.Wait(30000));
                Assert.Equal(new[] { "B000000001" }, asins);
            }
        }

        [Fact]
        public void SearchWithNoResultsReturnsNothing()
        {
            using (var site = Site())
            {
                Assert.Empty(new AmazonUS().Do(new Condition { Status = CondStatus.CondKeys, Keys = new List<string> { "zzz" }, Limit = 5 }));
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void RefreshDetailsReadsTitlePriceRankAndOffers()
        {
            using (var site = Site())
            {
                var record = new AmazonRecord(new AmazonUS(), "B000000001", Nation.UnitedStates, "http://www.amazon.com/dp/B000000001");

                Assert.True(record.RefreshDetails());
                Assert.Equal("Red Pen, fine", record.Name);
                Assert.Equal("$12.50", record.Price);
                Assert.Equal(1234, record.SalesRank["Office|Pens"]);
                Assert.Equal("Pen Shop", record.Seller.Name);
                Assert.Equal(new[] { "A1PEN", "A2INK" }, record.ShopList.Select(s => s.ID));
                Assert.Equal("$11.00", record.ShopList[0].Price);
                Assert.Equal(2, record.Summary.NewNumber);
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void ResultCountInEnglishAndJapanese()
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml("<html><body><div id=\"s-result-info-bar\"><h2 id=\"s-result-count\" class=\"a-size-base\">1-24 of 3,000 results</h2></div></body></html>");
            Assert.Equal(3000, new AmazonUS().GetResultNum(doc.DocumentNode.SelectSingleNode("//body")));

            doc.LoadHtml("<html><body><div id=\"s-result-info-bar\"><h2 id=\"s-result-count\" class=\"a-size-base\">検索結果 3,000件中 1-24件</h2></div></body></html>");
            Assert.Equal(3000, new AmazonJP().GetResultNum(doc.DocumentNode.SelectSingleNode("//body")));
        }

        [Fact]
        public void AsinAndAreaFromUrls()
        {
            Assert.Equal("B00ABCDEF1", AmazonRecord.GetAsinFromUrl(new Uri("http://www.amazon.co.jp/gp/product/B00ABCDEF1/ref=x")));
            Assert.Equal("B00ABCDEF2", AmazonRecord.GetAsinFromUrl(new Uri("http://www.amazon.de/Name/dp/B00ABCDEF2?tag=t")));
            Assert.Equal("", AmazonRecord.GetAsinFromUrl(new Uri("http://www.amazon.com/s?k=pen")));

            Assert.Equal(Nation.UnitedKingdom, Amazon.JudgeArea(new Uri("http://www.amazon.co.uk/dp/B00ABCDEF1")));
            Assert.Equal(Nation.UnitedStates, Amazon.JudgeArea(new Uri("http://www.amazon.com/dp/B00ABCDEF1")));
            Assert.Equal(Nation.Japan, Amazon.JudgeArea(new Uri("http://example.org/dp/B00ABCDEF1")));
        }
    }
}
