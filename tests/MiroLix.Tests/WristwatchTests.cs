/*
 * Runs the Wristwatch scraper against the stub site serving the Data/Wristwatch pages. It checks
 * the brand categories read from the iframe and the records collected across result pages. Each
 * test ends by asserting that the stub recorded no missing pages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.Wristwatch;
using Xunit;

namespace MiroLix.Tests
{
    public class WristwatchTests
    {
        static Stubs.SiteServer Site() => Sites.Start("Wristwatch");

        [Fact]
        public void BrandsComeFromTheIframeWithTheirMenus()
        {
            using (var site = Site())
            {
                var brands = new Wristwatch(true).MainCategories;
                // Casio has no items and is left out; Bulova has no menu and gets an "all" child
                Assert.Equal(new[] { "Bulova", "Seiko" }, brands.Select(b => b["name"]));
                // Bulova's single generated child points at the brand's own URL.
                Assert.Equal("http://www.wristwatch.com/bulova", Assert.Single(brands[0].SubCategory)["url"]);
                var diver = Assert.Single(brands[1].SubCategory);
                Assert.Equal("Diver", diver["name"]);
                Assert.Equal("http://www.wristwatch.com/seiko/diver", diver["url"]);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void BrandWatchesAreReadAcrossTheResultPages()
        {
            using (var site = Site())
            {
                var records = new Wristwatch().Do(new Condition { Category = "http://www.wristwatch.com/seiko/diver" });
                // The names come back in page order across the result pages, and the first
                // record's ASIN is read from its listing.
                Assert.Equal(new[] { "Seiko Diver", "Seiko Turtle" }, records.Select(r => r.Name));
                Assert.Equal("B001", records[0].ID[Code.ASIN]);
                Assert.Empty(site.Missing);
            }
        }
    }
}
