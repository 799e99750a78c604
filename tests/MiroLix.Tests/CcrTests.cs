/*
 * Runs the Ccr search engine against a local site server that is started fresh for each test. One
 * test loads the category tree and scraps a copy of the first main category, reading back the
 * single child record. The other runs a key search and reads the extended details of the one
 * record it returns. Each test disposes its server through a using block and ends by checking that
 * the server's Missing collection stayed empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.Ccr;
using Xunit;

namespace MiroLix.Tests
{
    public class CcrTests
    {
        /// <summary>
        /// Each call starts a new server for the Ccr fixtures, and the caller must dispose it.
        /// </summary>
        static Stubs.SiteServer Site() => Sites.Start("Ccr");

        [Fact]
        public void ScrapOfACopiedCategoryReadsItsChildrenThroughJsonp()
        {
            using (var site = Site())
            {
                var ccr = new Ccr();
                Assert.True(ccr.LoadCategory());
                // a copied tree (as read back from the category XML) holds plain XmlElements
                var records = ccr.Scrap(new SiteCategory(ccr.MainCategories[0]));
                var record = Assert.Single(records);
                Assert.Equal("Album", record.Name);
                Assert.Equal("http://www.ccr.com.tw/goods/555", record.Uri);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void GoodsSearchGivesTheGoodsDetails()
        {
            using (var site = Site())
            {
                // A Condition with CondKeys status and one goods number makes Do a key search, and
                // Assert.Single fails unless exactly one record comes back.
                var record = Assert.Single(new Ccr().Do(new Condition { Status = CondStatus.CondKeys, Keys = new List<string> { "555" } }));
                IDictionary<string, string> row;
                record.GetExtendedInfo(out row);
                Assert.Equal("Singer", row["アーティスト"]);
                Assert.Equal("350", row["価格"]);
                Assert.Equal("4711234", row["產品條碼(改修)"]);
                Assert.Equal("Label", row["發行公司"]);
                Assert.Equal("有り", row["在庫有無"]);
                Assert.Equal("Fine", row["專輯簡介"]);
                Assert.Equal("1. Song<br>", row["專輯曲目"]);
                Assert.Equal("http://img.ccr.com.tw/555.jpg", row["画像URL"]);
                Assert.Empty(site.Missing);
            }
        }
    }
}
