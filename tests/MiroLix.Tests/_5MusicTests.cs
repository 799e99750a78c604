/*
 * Drives the 5Music scraper against the stub site on the Data/5Music pages, searching by CD number
 * and by JAN, and checks each record's extended fields as a dictionary keyed by column name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search._5Music;
using Xunit;

namespace MiroLix.Tests
{
    public class _5MusicTests
    {
        static Stubs.SiteServer Site() => Sites.Start("5Music");

        /// <summary>
        /// Copies a record's extended fields out through GetExtendedInfo's out parameter, so the
        /// assertions can index them by column.
        /// </summary>
        static IDictionary<string, string> Row(MiroLix.Search.Record record)
        {
            IDictionary<string, string> row;
            record.GetExtendedInfo(out row);
            return row;
        }

        [Fact]
        public void SearchByCdNumberGivesTheCdDetails()
        {
            using (var site = Site())
            {
                var records = new _5Music().Do(new Condition { Status = CondStatus.CondKeys, Keys = new List<string> { "123" } });
                var row = Row(Assert.Single(records));
                Assert.Equal("123", row["cdno"]);
                // the JAN read from the page stays (no barcode was searched)
                Assert.Equal("4712345678901", row["JAN"]);
                Assert.Equal("Singer", row["藝人/團體"]);
                Assert.Equal("Album", row["專輯名稱"]);
                // Publisher and release date share one column, joined by a pipe.
                Assert.Equal("Label|2010/3/5", row["發行公司/日期"]);
                Assert.Equal("http://www.5music.com.tw/cdpic/123.jpg", row["Image"]);
                Assert.Equal("有", row["BUYIT有無"]);
                // The track list keeps its HTML line breaks.
                Assert.Equal("1. Song<br>", row["曲目"]);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void SearchByJanGivesEveryHit()
        {
            using (var site = Site())
            {
                var records = new _5Music().Do(new Condition { Status = CondStatus.CondJan, Keys = new List<string> { "4712345678901" } });
                // A JAN search returns every matching CD, here two, and each one carries the
                // searched JAN.
                Assert.Equal(new[] { "123", "124" }, records.Select(r => Row(r)["cdno"]));
                Assert.All(records, r => Assert.Equal("4712345678901", Row(r)["JAN"]));
                Assert.Empty(site.Missing);
            }
        }
    }
}
