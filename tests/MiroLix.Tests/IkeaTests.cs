/*
 * Runs the Ikea search and IkeaRecord against a local site server. The four cases are a search
 * that reads a result table, a search that lands straight on a product page, stock forecasts per
 * shop, and a product page without an item number. The first test hooks the static IkeaEventHander
 * and unhooks it in finally, so the handler does not stay attached after the test. Each test
 * checks that the server's Missing collection is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MiroLix.Net;
using MiroLix.Search.Ikea;
using Xunit;

namespace MiroLix.Tests
{
    public class IkeaTests
    {
        static Stubs.SiteServer Site() => Sites.Start("Ikea");

        [Fact]
        public void SearchGivesTheProductsOfTheResultTable()
        {
            using (var site = Site())
            {
                var raised = new List<IkeaRecord>();
                Ikea._IkeaEvent handler = r => raised.Add(r);
                Ikea.IkeaEventHander += handler;
                List<IkeaRecord> list;
                try { list = Ikea.Search("sofa"); }
                finally { Ikea.IkeaEventHander -= handler; }
                var record = Assert.Single(list);
                // Every record the search returns must also have been raised through the event, in
                // the same order.
                Assert.Equal(list, raised);
                // Name joins the product name and the item number in parentheses, and each part
                // ends with a newline.
                Assert.Equal("KLIPPAN\n(002.638.50)\n", record.Name);
                Assert.Equal("¥19,990", record.Price);
                Assert.Equal("2人掛けソファ", record.Information);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void SearchLandingOnAProductPageGivesThatProductWithItsPicture()
        {
            using (var site = Site())
            {
                var record = Assert.Single(Ikea.Search("klippan sofa"));
                Assert.True(record.isValid);
                Assert.Equal(1, record.Picture.Width);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void ProductStockListsTheShopsWithTheirForecasts()
        {
            using (var site = Site())
            using (var record = new IkeaRecord("http://www.ikea.com/jp/ja/catalog/products/00263850/"))
            {
                Assert.Equal(new[] { "港北", "新三郷" }, record.Stock.Select(s => s.ShopName));
                // StockInfo maps each forecast date string to a count, and the second shop has a
                // single date with a count of zero.
                Assert.Equal(new Dictionary<string, int> { { "2026-12-14", 5 }, { "2026-12-15", 3 } }, record.Stock[0].StockInfo);
                Assert.Equal(new Dictionary<string, int> { { "2026-12-14", 0 } }, record.Stock[1].StockInfo);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void ProductPageWithoutAnItemNumberStillGivesTheProduct()
        {
            using (var site = Site())
            using (var record = new IkeaRecord("http://www.ikea.com/jp/ja/catalog/products/00114540/"))
            {
                Assert.True(record.isValid);
                // Without an item number the parentheses are kept, but they are empty.
                Assert.Equal("POÄNG\n()\n", record.Name);
                Assert.Equal("¥12,990", record.Price);
                Assert.Empty(site.Missing);
            }
        }
    }
}
