/*
 * Runs a YesAsia record against saved pages served from Data/YesAsia, with requests routed through
 * the served site and no retries. It checks that refreshing the details yields the price row,
 * stock text and both image links, and that the site's Missing list stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using MiroLix.Net;
using MiroLix.Search.YesAsia;
using Xunit;

namespace MiroLix.Tests
{
    public class YesAsiaTests
    {
        [Fact]
        public void RecordDetailsGivePriceStockAndImages()
        {
            using (var site = Sites.Start("YesAsia"))
            {
                var record = new YesAsinRecord(new YesAsia("ja"), "http://www.yesasia.com/jp/1004/info.html", "ja");
                Assert.True(record.RefreshDetails());
                IDictionary<string, string> row;
                record.GetExtendedInfo(out row);
                Assert.Equal("¥1,980", row["Our Price"]);
                Assert.Equal("1～3日以内", record.Stock);
                Assert.Equal(new[] { "http://i.yesasia.com/1.jpg", "http://i.yesasia.com/2.jpg" }, record.ImageLinks);
                Assert.Empty(site.Missing);
            }
        }
    }
}
