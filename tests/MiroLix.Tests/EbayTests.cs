/*
 * Runs the Ebay engine against a local site server that answers for the US, UK and Spanish sites.
 * The tests cover the category tree from the all-categories page, a keyword search with extended
 * details, a seller storefront split into categories, and a large result split into price bands.
 * Two more tests check a Spanish keyword division and an engine built as a copy of another engine.
 * The first four tests end by checking the server's Missing collection. The last two check a
 * category name and the first logged request instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.Ebay;
using Xunit;

namespace MiroLix.Tests
{
    public class EbayTests
    {
        static Stubs.SiteServer Site() => Sites.Start("Ebay");

        [Fact]
        public void LoadCategoryBuildsTheTreeFromTheAllCategoriesPage()
        {
            using (var site = Site())
            {
                var ebay = new Ebay(Nation.UnitedStates);
                Assert.True(ebay.LoadCategory());
                var books = Assert.Single(ebay.MainCategories);
                Assert.Equal("Books", books["name"]);
                var fiction = Assert.Single(books.SubCategory);
                Assert.Equal("http://www.ebay.com/sch/Fiction/171228/i.html?rt=nc&LH_BIN=1&_ipg=200", fiction["url"]);
                var scifi = Assert.Single(fiction.SubCategory);
                Assert.Equal("Science Fiction", scifi["name"]);
                // Counts are kept as the page text, with the thousands separator included.
                Assert.Equal("1,000", scifi["count"]);
                Assert.Equal("Space Opera", Assert.Single(scifi.SubCategory)["name"]);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void KeywordSearchGivesRecordsWithDetails()
        {
            using (var site = Site())
            {
                // CondKeys status with two keys makes Do a keyword search on both words.
                var records = new Ebay(Nation.UnitedStates).Do(new Condition { Status = CondStatus.CondKeys, Keys = new List<string> { "red", "shoe" } });
                var record = Assert.Single(records);
                IDictionary<string, string> row;
                record.GetExtendedInfo(out row);
                Assert.Equal("Red shoe", row["Name"]);
                Assert.Equal("http://www.ebay.com/itm/111", row["URL"]);
                Assert.Equal("shoeshop", row["Seller"]);
                Assert.Equal("111", row["Number"]);
                Assert.Equal("US $5.00", row["Price"]);
                // the returned record keeps its images (it is no longer disposed on the way)
                Assert.Equal(new[] { "http://i.ebayimg.com/111.jpg" }, record.ImageLinks);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void SellerDivisionSplitsTheStorefrontIntoCategories()
        {
            using (var site = Site())
            {
                // A Provider with only a Name is enough for the storefront lookup. The parent
                // count 12 and the child count 8 come back as text.
                var cats = new Ebay(Nation.UnitedStates).Division(new Provider { Name = "shoeshop" }, null);
                var shoes = Assert.Single(cats);
                Assert.Equal("Shoes", shoes["name"]);
                Assert.Equal("12", shoes["count"]);
                Assert.Equal("8", Assert.Single(shoes.SubCategory)["count"]);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void LargeResultIsSplitIntoPriceBandsUnderTheLimit()
        {
            using (var site = Site())
            {
                const string url = "http://www.ebay.com/sch/i.html?_sac=1&_ipg=200&_nkw=lamp";
                // The URLs are sorted so that the comparison does not depend on the order in which
                // the bands are produced.
                var urls = new Ebay(Nation.UnitedStates).GetScappableUrls(url).OrderBy(u => u).ToList();
                // 25,000 results, prices 0-100: two bands; the 50-100 band (12,000) is halved again
                Assert.Equal(new[] { "0.00&_udhi=50.00", "50.00&_udhi=75.00", "75.00&_udhi=100.00" }
                                 .Select(b => url + "&_mPrRngCbx=1&_udlo=" + b), urls);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void KeywordDivisionOnTheSpanishSiteIsNotTakenForNoResults()
        {
            using (var site = Site())
            {
                // The Spanish results page must yield its single category, Hogar, instead of being
                // read as a page without results.
                var cats = new Ebay(Nation.Spain).Division("lampara", null);
                Assert.Equal("Hogar", Assert.Single(cats)["name"]);
            }
        }

        [Fact]
        public void CopiedEngineSearchesItsSourceSite()
        {
            using (var site = Site())
            {
                // The copy constructor must carry over the source engine's nation, so the first
                // request goes to the UK site with the keyword query.
                new Ebay(new Ebay(Nation.UnitedKingdom)).Division("lamp", null);
                Assert.StartsWith("GET http://www.ebay.co.uk/sch/i.html?_sac=1&_ipg=200&_nkw=lamp", site.Requests.First());
            }
        }
    }
}
