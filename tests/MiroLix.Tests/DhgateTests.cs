/*
 * Runs the Dhgate engine against a local site server. Loading categories must build a three-level
 * tree with names, URLs and counts. Scraping a second-level category must return the products
 * under its leaves, with all of their image links. Each test ends by checking that the server's
 * Missing collection is empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using MiroLix.Net;
using MiroLix.Search.Dhgate;
using Xunit;

namespace MiroLix.Tests
{
    public class DhgateTests
    {
        static Stubs.SiteServer Site() => Sites.Start("Dhgate");

        [Fact]
        public void LoadCategoryBuildsTheTreeWithCounts()
        {
            using (var site = Site())
            {
                var dhgate = new Dhgate();
                Assert.True(dhgate.LoadCategory());
                var apparel = Assert.Single(dhgate.MainCategories);
                Assert.Equal("Apparel", apparel["name"]);
                var dresses = Assert.Single(apparel.SubCategory);
                Assert.Equal("http://www.dhgate.com/wholesale/c100.html", dresses["url"]);
                var evening = Assert.Single(dresses.SubCategory);
                Assert.Equal("Evening Dresses", evening["name"]);
                Assert.Equal("1200", evening["count"]);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void ScrapOfACategoryReturnsTheProductsOfItsLeaves()
        {
            using (var site = Site())
            {
                var dhgate = new Dhgate();
                // Scrap needs the tree that LoadCategory builds, and the first test already checks
                // that tree.
                dhgate.LoadCategory();
                var records = dhgate.Scrap(dhgate.MainCategories[0].SubCategory[0]);
                var record = Assert.Single(records);
                Assert.Equal("Red dress", record.Name);
                // Both image links must come back, in this order.
                Assert.Equal(new[] { "http://img.dhgate.com/1.jpg", "http://img.dhgate.com/1b.jpg" }, record.ImageLinks);
                Assert.Empty(site.Missing);
            }
        }
    }
}
