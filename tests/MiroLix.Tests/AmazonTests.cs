using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.Amazon;
using Xunit;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler recognises a module initializer by this attribute's full name. Declaring it
    /// here lets the [ModuleInitializer] below work on a base library that does not ship the
    /// attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace MiroLix.Tests
{
    /// <summary>
    /// The module initializer runs once, when the test assembly is loaded, before any code in it.
    /// So the Amazon type initializer sees this setting.ini and not whatever happens to be in the
    /// test runner's working folder.
    /// </summary>
    static class AmazonSetting
    {
        /// <summary>
        /// Amazon reads ./setting.ini once, in its type initializer: run that here, before any test,
        /// from a folder whose setting.ini says [Amazon] Depth=3.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            // The working directory is process-wide, so it is saved here and put back in the
            // finally block. Without that, later tests would resolve relative paths against the
            // temporary folder.
            string cwd = Directory.GetCurrentDirectory();
            // A fresh GUID-named folder keeps concurrent test runs from reading or overwriting
            // each other's setting.ini.
            string folder = Path.Combine(Path.GetTempPath(), "amazon-setting-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "setting.ini"), "[Amazon]\nDepth=3\n");
            try
            {
                Directory.SetCurrentDirectory(folder);
                // RunClassConstructor runs Amazon's static constructor while the current directory
                // is the temporary folder, so its read of ./setting.ini finds Depth=3. A type
                // initializer runs at most once, so later uses of Amazon keep this value even
                // after the directory is restored.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Amazon).TypeHandle);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }
    }

    /// <summary>
    /// The Amazon scraper against the site stand-in (handmade pages in Data/Amazon, urls.txt).
    /// </summary>
    public class AmazonTests
    {
        /// <summary>
        /// These are static settings of the scraper library, set before the first AmazonTests test
        /// runs. They stay in force for the rest of the process, so they also apply to any other
        /// tests that share it.
        /// </summary>
        static AmazonTests()
        {
            HtmlDoc.RobotcheckerWaitTimeInterval = TimeSpan.FromSeconds(1);
            UserAgent.Interval = 10;
        }

        static Stubs.SiteServer Site() => Sites.Start("Amazon");

        /// <summary>Pages asked for and not served, apart from the analytics post (https, refused).</summary>
        static IEnumerable<string> Unserved(Stubs.SiteServer site)
        {
            // Missing gets an entry for every request the folder could not answer. Filtering out
            // that one request leaves only the pages the scraper needed and did not get.
            return site.Missing.Where(m => !m.StartsWith("CONNECT product-registry.example")).ToList();
        }

        [Fact]
        public void KeywordSearchFollowsTheNextPage()
        {
            using (var site = Site())
            {
                // Limit 3 matches the three expected records. The assertions below check their
                // order, names and the URI of the first record.
                var found = new AmazonUS().Do(new Condition { Status = CondStatus.CondKeys, Keys = new List<string> { "red", "pen" }, Limit = 3 });

                Assert.Equal(new[] { "B000000001", "B000000002", "B000000003" }, found.Select(r => r.ID[Code.ASIN]));
                Assert.Equal(new[] { "Red Pen", "Blue Pen", "Ink" }, found.Select(r => r.Name));
                Assert.Equal("http://www.amazon.com/Red-Pen/dp/B000000001/ref=sr_1", found[0].Uri);
                // An empty list means every URL the search asked for is listed in urls.txt. A new
                // or changed request from the scraper fails the test here even if the records came
                // out right.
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

                // TopX takes the same keywords as the search above, with a count of 1, and is
                // expected to return just the first hit.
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
                // The handler collects each record the event carries and signals completion when
                // progress reaches 100. The lock guards the list because the event may arrive on
                // the search's own thread.
                amazon.OnProgressChanged += (s, a) =>
                {
                    var e = (SearchEventArgs)a;
                    if (e.Product != null) lock (asins) asins.Add(e.Product.ID[Code.ASIN]);
                    if (e.Progress == 100) done.Set();
                };

                // DoAsync returns true at once, and the results arrive only through the event. The
                // wait below bounds the test at 30 seconds instead of hanging if progress never
                // reaches 100.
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
                // Even a search with no hits has to find its result page in the folder, so
                // Unserved is checked as well.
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
                // Sales rank is keyed by the category path, with levels joined by '|'.
                Assert.Equal(1234, record.SalesRank["Office|Pens"]);
                Assert.Equal("Pen Shop", record.Seller.Name);
                Assert.Equal(new[] { "A1PEN", "A2INK" }, record.ShopList.Select(s => s.ID));
                Assert.Equal("$11.00", record.ShopList[0].Price);
                Assert.Equal(2, record.Summary.NewNumber);

                // A Japanese page with a bucket heading: there is no Japanese bucket word, so the
                // productDescription fallback gives the description.
                record = new AmazonRecord(new AmazonJP(), "B000000001", Nation.Japan, "http://www.amazon.co.jp/dp/B000000001");
                // Unlike the call above, this one passes true. The Japanese page has to yield its
                // description through the fallback the comment describes.
                Assert.True(record.RefreshDetails(true));
                Assert.Equal("細字の赤ペン", record.Description);
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void ResultCountInEnglishAndJapanese()
        {
            // No server is needed here, since GetResultNum is given a body node parsed from inline
            // HTML.
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml("<html><body><div id=\"s-result-info-bar\"><h2 id=\"s-result-count\" class=\"a-size-base\">1-24 of 3,000 results</h2></div></body></html>");
            // From "1-24 of 3,000 results" the result is the total, 3000, not the page range. The
            // thousands comma is dropped.
            Assert.Equal(3000, new AmazonUS().GetResultNum(doc.DocumentNode.SelectSingleNode("//body")));

            doc.LoadHtml("<html><body><div id=\"s-result-info-bar\"><h2 id=\"s-result-count\" class=\"a-size-base\">検索結果 3,000件中 1-24件</h2></div></body></html>");
            // The Japanese form puts the total before 件中 and the range after it, and it still
            // gives 3000.
            Assert.Equal(3000, new AmazonJP().GetResultNum(doc.DocumentNode.SelectSingleNode("//body")));
        }

        [Fact]
        public void AsinAndAreaFromUrls()
        {
            // The ASIN is taken from either /gp/product/ or /dp/ paths. A trailing ref segment or
            // query string is ignored.
            Assert.Equal("B00ABCDEF1", AmazonRecord.GetAsinFromUrl(new Uri("http://www.amazon.co.jp/gp/product/B00ABCDEF1/ref=x")));
            Assert.Equal("B00ABCDEF2", AmazonRecord.GetAsinFromUrl(new Uri("http://www.amazon.de/Name/dp/B00ABCDEF2?tag=t")));
            // A URL with no product path gives an empty string, not null.
            Assert.Equal("", AmazonRecord.GetAsinFromUrl(new Uri("http://www.amazon.com/s?k=pen")));

            Assert.Equal(Nation.UnitedKingdom, Amazon.JudgeArea(new Uri("http://www.amazon.co.uk/dp/B00ABCDEF1")));
            Assert.Equal(Nation.UnitedStates, Amazon.JudgeArea(new Uri("http://www.amazon.com/dp/B00ABCDEF1")));
            // An unrecognised host falls back to Japan.
            Assert.Equal(Nation.Japan, Amazon.JudgeArea(new Uri("http://example.org/dp/B00ABCDEF1")));
        }

        /// <summary>
        /// Builds a category node by hand for the scrape tests. The feature key is set only when a
        /// value is given; the bestseller test passes "true".
        /// </summary>
        static SiteCategory Category(string url, string feature = "")
        {
            var category = new SiteCategory(new System.Xml.XmlDocument(), "L1");
            category["name"] = "Office";
            category["url"] = url;
            category["count"] = "3";
            if (feature.Length > 0) category["feature"] = feature;
            return category;
        }

        /// <summary>
        /// The returned list fills as the events arrive, so callers read it only after the scrape
        /// call returns. The lock covers events raised on other threads.
        /// </summary>
        static List<string> Collect(Amazon amazon)
        {
            var asins = new List<string>();
            amazon.OnProgressChanged += (s, a) =>
            {
                var e = (SearchEventArgs)a;
                if (e.Product != null) lock (asins) asins.Add(e.Product.ID[Code.ASIN]);
            };
            return asins;
        }

        [Fact]
        public void LoadCategoryWalksDownToTheIniDepth()
        {
            using (var site = Site())
            {
                var amazon = new AmazonUS();
                // This is the Depth=3 written by AmazonSetting.Init, which limits how far
                // LoadCategory walks down the category tree.
                Assert.Equal(3, Amazon.MaxDepth);
                Assert.True(amazon.LoadCategory());

                var office = Assert.Single(amazon.MainCategories);
                Assert.Equal("Office Products", office["name"]);
                // Each subcategory is shown as name:count, so both the order and the counts read
                // from the pages are checked.
                Assert.Equal(new[] { "Pens:12", "Ink:3" }, office.SubCategory.Select(c => c["name"] + ":" + c["count"]));
                Assert.Equal("Gel Pens", Assert.Single(office.SubCategory[0].SubCategory)["name"]);
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void LoadFeaturedCategoryReadsTheBestsellerTree()
        {
            using (var site = Site())
            {
                var amazon = new AmazonUS();
                amazon.LoadFeaturedCategory(new Condition());

                var office = Assert.Single(amazon.FeaturedCategories);
                var pens = Assert.Single(office.SubCategory);
                Assert.Equal(new[] { "Pens", "true" }, new[] { pens["name"], pens["feature"] });
                Assert.Equal("Gel Pens", Assert.Single(pens.SubCategory)["name"]);
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void ScrapAsinOnACategoryDeliversEveryPage()
        {
            using (var site = Site())
            {
                var amazon = new AmazonUS();
                var asins = Collect(amazon);
                // ScrapAsin returns an empty list here, and the products arrive only through the
                // event. Sorting makes the check independent of the order in which pages are
                // delivered.
                Assert.Empty(amazon.ScrapAsin(Category("http://www.amazon.com/s/ref=nr_n?rh=n:1")));
                Assert.Equal(new[] { "B000000001", "B000000002", "B000000003" }, asins.OrderBy(a => a));
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void ScrapOnABestsellerListDeliversEveryPage()
        {
            using (var site = Site())
            {
                var amazon = new AmazonUS();
                var asins = Collect(amazon);
                amazon.Scrap(Category("http://www.amazon.com/gp/bestsellers/office", "true"));
                // The bestseller pages are expected to yield only B000000001 and B000000003, not
                // B000000002.
                Assert.Equal(new[] { "B000000001", "B000000003" }, asins.OrderBy(a => a));
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void DivisionSplitsAStorefront()
        {
            using (var site = Site())
            {
                // The no-op callback ignores per-department progress. A seller given only by name
                // and a shop URL are both expected to give the same Pens and Ink breakdown.
                var bySeller = new AmazonUS().Division(new Provider { Name = "A1PEN" }, d => { });
                var department = Assert.Single(bySeller);
                Assert.Equal(new[] { "Pens:12", "Ink:3" }, department.SubCategory.Select(c => c["name"] + ":" + c["count"]));

                var byUrl = new AmazonUS().Division("http://www.amazon.com/shops/A1PEN", d => { });
                var office = Assert.Single(byUrl);
                Assert.Equal("Office Products", office["name"]);
                Assert.Equal(new[] { "Pens:12", "Ink:3" }, office.SubCategory.Select(c => c["name"] + ":" + c["count"]));
                Assert.Empty(Unserved(site));
            }
        }

        [Fact]
        public void WishListRelatedKeysAndJanCode()
        {
            using (var site = Site())
            {
                var amazon = new AmazonJP();
                // ScrapeWishList is expected to return the ASINs on the wish list page in page
                // order.
                Assert.Equal(new[] { "B000000001", "B000000002" }, amazon.ScrapeWishList("http://www.amazon.co.jp/registry/wishlist/WL1").ToArray());
                Assert.Equal(new[] { "pen case", "pen refill" }, amazon.SEO_RelatedKeys("pen"));

                var jan = new AsinCode("B000000001");
                Assert.True(jan.JanExist);
                Assert.Equal("4901234567890", jan.JanCode);
                Assert.Equal("RED PEN", jan.Desc);
                // A too-short ASIN is expected to report no JAN code.
                Assert.False(new AsinCode("B0001").JanExist);
                Assert.Empty(Unserved(site));
            }
        }
    }
}
