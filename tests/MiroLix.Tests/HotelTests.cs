using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using MiroLix.Net;
using MiroLix.Search;
using MiroLix.Search.Hotel;
using Xunit;

namespace MiroLix.Tests
{
    public class HotelTests
    {
        private static Stubs.SiteServer Site(string area) => Sites.Start(area);

        /// <summary>The site stand-in that also keeps the body of each request.</summary>
        private sealed class BodySite : Stubs.SiteServer
        {
            /// <summary>
            /// Bodies are kept one per request in arrival order; a GET without Content-Length adds
            /// an empty string.
            /// </summary>
            public readonly List<string> Bodies = new List<string>();

            /// <summary>
            /// The base is given the area's folder, so requests are still answered from its
            /// urls.txt; port 0 lets the system pick a free port.
            /// </summary>
            public BodySite(string area) : base(Sites.Folder(area)) { }

            protected override byte[] Respond(string method, string url, string body, out string status, out string type)
            {
                // Requests are answered on their own threads, so the list is only added to under
                // its lock.
                lock (Bodies) Bodies.Add(body);
                // The body is recorded before the base answers, so it is kept even when the answer
                // is a 404.
                return base.Respond(method, url, body, out status, out type);
            }
        }

        /// <summary>The tree as "level name url" lines, depth first.</summary>
        private static List<string> Tree(IEnumerable<XmlNode> nodes)
        {
            var lines = new List<string>();
            // The foreach casts every node to XmlElement, so the tree must hold elements only.
            foreach (XmlElement e in nodes)
            {
                // Trim drops the trailing space when a node has no url, which gives lines such as
                // "L0 日本".
                lines.Add((e.Name + " " + e.GetAttribute("name") + " " + e.GetAttribute("url")).Trim());
                // The recursion runs in document order, which makes the list depth first: a node,
                // then its subtree, then its next sibling.
                lines.AddRange(Tree(e.ChildNodes.Cast<XmlNode>()));
            }
            return lines;
        }

        /// <summary>
        /// The same URL as the L3 leaf in the loaded Jalan tree; the paging test scrapes it
        /// directly.
        /// </summary>
        private const string JalanArea = "http://www.jalan.net/uw/uwp1400/uww1400.do?dateUndecided=1&lrgCd=010200&distCd=01";

        [Fact]
        public void JalanLoadsDomesticAndOverseasAreas()
        {
            using (var site = Site("Jalan"))
            {
                var jalan = new Jalan();
                Assert.True(jalan.LoadCategory());
                Assert.Equal(new[]
                {
                    "L0 日本",
                    "L1 北海道 http://www.jalan.net/hokkaido/",
                    "L2 札幌",
                    "L3 大通 http://www.jalan.net/uw/uwp1400/uww1400.do?dateUndecided=1&lrgCd=010200&distCd=01",
                    "L2 函館 http://www.jalan.net/uw/uwp1400/uww1400.do?dateUndecided=1&lrgCd=010300&distCd=01",
                    "L0 海外",
                    "L1 韓国 http://www.jalan.net/kaigai/korea/",
                    "L2 ソウル http://www.jalan.net/kaigai/korea/seoul/",
                }, Tree(jalan.MainCategories));
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void JalanScrapsAnAreaThroughItsPagingPostAndExportsTheHeader()
        {
            using (var site = Site("Jalan"))
            {
                var category = new SiteCategory(new XmlDocument(), "L3");
                category["url"] = JalanArea;
                // The category is a bare L3 node with only a url; the Jalan is built from it and
                // then scrapes it.
                var jalan = new Jalan(category);
                // Ordering by name fixes the row order, and every record must give extended info
                // whose keys follow RecordColumn exactly.
                var rows = jalan.Scrap(category).OrderBy(r => r.Name).Select(r =>
                {
                    IDictionary<string, string> row;
                    Assert.True(r.GetExtendedInfo(out row));
                    Assert.Equal(jalan.RecordColumn, row.Keys.ToList());
                    return row;
                }).ToList();

                Assert.Equal(3, rows.Count);
                Assert.Equal(new[] { "北海道", "札幌", "大通", "300001", "ホテルA", "大通駅徒歩1分", "43.3.41.123", "141.21.11.456", "http://www.jalan.net/yad300001/" },
                    new[] { "県名", "大エリア", "小エリア", "宿番号", "宿名", "アクセス", "緯度", "経度", "じゃらんURL" }.Select(k => rows[0][k]));
                // Hotel B's empty small-area value and hotel C's empty coordinates show that a
                // missing field comes out as an empty string, not as an absent key.
                Assert.Equal(new[] { "札幌", "", "300002", "ホテルB", "http://www.jalan.net/yad300002/" },
                    new[] { "大エリア", "小エリア", "宿番号", "宿名", "じゃらんURL" }.Select(k => rows[1][k]));
                Assert.Equal(new[] { "300004", "", "" }, new[] { "宿番号", "緯度", "経度" }.Select(k => rows[2][k]));
                // Expected evidence that paging went through a POST to the area URL with idx=2
                // appended.
                Assert.Contains(site.Requests, r => r.StartsWith("POST " + JalanArea + "&idx=2&"));
                Assert.Empty(site.Missing);
            }
        }
        [Fact]
        public void AgodaLoadsCountryCityAndTheAreasOfTheCitysPost()
        {
            // BodySite is handed to Sites.Start instead of an area name, so the test can read its
            // Bodies.
            using (var site = Sites.Start(new BodySite("Agoda")))
            {
                var agoda = new Agoda();
                Assert.True(agoda.LoadCategory());
                Assert.Equal(new[]
                {
                    "L0 Malaysia",
                    "L1 Kuala Lumpur & Selangor http://www.agoda.com/city/kl-my.html",
                    "L0 Thailand",
                    "L1 Bangkok http://www.agoda.com/city/bangkok-th.html",
                    "L2 Silom, Bangkok http://www.agoda.com/city/bangkok-th.html",
                    "L2 Sukhumvit, Bangkok http://www.agoda.com/city/bangkok-th.html",
                }, Tree(agoda.MainCategories));
                // SiteCategory.Get finds the area by name anywhere in the tree; its count
                // attribute is expected to be 12.
                Assert.Equal("12", SiteCategory.Get(agoda.MainCategories, "Sukhumvit, Bangkok")["count"]);
                // The areas come from a POST to the city page, the same URL the city's L1 node
                // holds.
                Assert.Contains("POST http://www.agoda.com/city/bangkok-th.html", site.Requests);
                // The city's name is sent URL-encoded in the search field.
                Assert.Contains(site.Bodies, b => b.Contains("%24txtSearch=Kuala+Lumpur+%26+Selangor&"));
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void AgodaScrapsAnAreasHotelsAndExportsThem()
        {
            using (var site = Site("Agoda"))
            {
                var agoda = new Agoda();
                var area = new SiteCategory(new XmlDocument(), "L2");
                area["name"] = "Sukhumvit, Bangkok";
                area["url"] = "http://www.agoda.com/city/bangkok-th.html";
                var rows = agoda.Scrap(area).OrderBy(r => r.Name).Select(r =>
                {
                    IDictionary<string, string> info;
                    Assert.True(r.GetExtendedInfo(out info));
                    Assert.Equal(agoda.RecordColumn, info.Keys.ToList());
                    return info;
                }).ToList();
                // After sorting by name, rows[0] is Hotel A.
                var row = rows[0];
                // Only these keys are compared, because the right side is rebuilt from the row
                // with the same keys, so extra columns in the row do not matter; the coordinates
                // keep their "longitude=" and "latitude=" prefixes.
                var expected = new Dictionary<string, string>
                {
                    { "continent", "Asia" }, { "country", "Thailand" }, { "area_1", "Bangkok" }, { "Name", "Hotel A" },
                    { "NameThailand", "โรงแรมเอ" }, { "star_rank", "4.5" }, { "address", "1 Sukhumvit Rd" },
                    { "longitude", "longitude=100.55" }, { "latitude", "latitude=13.74" },
                    { "photo1_url", "http://img.agoda.net/a1.jpg" }, { "photo1_description", "Lobby" },
                    { "photo2_url", "http://img.agoda.net/a2.jpg" }, { "photo2_description", "" },
                    { "ร้านอาหาร", "True" }, { "คาสิโน", "False" }, { "URL", "http://www.agoda.co.th/hotel/a.html" },
                };
                // A paragraph outside the facility section (nearby places) is no facility.
                Assert.Equal(expected, expected.ToDictionary(kv => kv.Key, kv => row[kv.Key]));
                // Hotel B's page is missing: its row still comes out, with the list's name only.
                Assert.Equal(new[] { "Hotel B", "", "http://www.agoda.co.th/hotel/b.html" }, new[] { "Name", "NameThailand", "URL" }.Select(k => rows[1][k]));
                Assert.Equal(new[] { "GET http://www.agoda.co.th/hotel/b.html" }, site.Missing);
                // Hotel C's page has no star rating, a photo with only src and no extra-bed list.
                Assert.Equal(new[] { "โรงแรมซี", "3 Silom Rd", "http://img.agoda.net/c1.jpg", "", "Check-in 14:00" },
                    new[] { "NameThailand", "address", "photo1_url", "photo1_description", "policies" }.Select(k => rows[2][k]));
            }
        }
        [Fact]
        public void HotelCreateMakesAJalanForTheCategorysAreaAndItsRecordsFillThatHeader()
        {
            using (var site = Site("Jalan"))
            {
                var category = new SiteCategory(new XmlDocument(), "L2");
                category["url"] = "http://www.jalan.net/kaigai/china/dalian/";
                // Hotel.Create takes a type name and the category; for this overseas Jalan URL the
                // header starts with 国名 rather than the 県名 of the domestic rows.
                var jalan = Assert.IsType<Jalan>(Hotel.Create("MiroLix.Search.Hotel.Jalan", category));
                Assert.Equal("国名", jalan.RecordColumn[0]);

                IDictionary<string, string> row;
                // Assert.Single: the city page is expected to yield exactly one record.
                Assert.True(Assert.Single(jalan.Scrap(category)).GetExtendedInfo(out row));
                Assert.Equal(jalan.RecordColumn, row.Keys.ToList());
                Assert.Equal(new[] { "中国", "大連", "中山区", "900001", "大連ホテル", "4", "http://www.jalan.net/kaigai/china/dalian/yad900001/" },
                    new[] { "国名", "大エリア", "小エリア", "宿番号", "宿名", "ホテルランク", "じゃらんURL" }.Select(k => row[k]));
                Assert.Empty(site.Missing);
            }
        }
        [Fact]
        public void TravelLoadsDomesticAndOverseasAreasWithTheirKinds()
        {
            using (var site = Site("Travel"))
            {
                var travel = new Travel();
                Assert.True(travel.LoadCategory());
                Assert.Equal(new[]
                {
                    "L0 日本",
                    "L1 北海道 http://4travel.jp/domestic/area/hokkaido/",
                    "L2 ホテル http://4travel.jp/domestic/area/hokkaido/hotel/",
                    "L3 札幌 http://4travel.jp/domestic/area/hokkaido/sapporo/hotel/",
                    "L2 観光 http://4travel.jp/domestic/area/hokkaido/kankospot/",
                    "L2 グルメ・レストラン http://4travel.jp/domestic/area/hokkaido/restaurant/",
                    "L0 海外",
                    "L1 韓国 http://4travel.jp/overseas/area/asia/korea/",
                    "L2 観光 http://4travel.jp/overseas/area/asia/korea/kankospot/",
                }, Tree(travel.MainCategories));
                // The path L1/L2 selects the kind nodes under each region of each top node; their
                // type and nation attributes are joined as "type:nation".
                var kinds = travel.MainCategories.SelectMany(c => c.SelectNodes("L1/L2").Cast<XmlElement>())
                    .Select(e => e.GetAttribute("type") + ":" + e.GetAttribute("nation"));
                // The overseas kind has an empty nation, which gives "kankospot:".
                Assert.Equal(new[] { "hotel:jp", "kankospot:jp", "restaurant:jp", "kankospot:" }, kinds);
                Assert.Empty(site.Missing);
            }
        }

        [Fact]
        public void TravelScrapsEveryPageOfAHotelList()
        {
            using (var site = Site("Travel"))
            {
                var category = new SiteCategory(new XmlDocument(), "L3");
                category["url"] = "http://4travel.jp/domestic/area/hokkaido/sapporo/hotel/";
                category["type"] = "hotel";
                category["nation"] = "jp";
                // Besides its url, the category carries type "hotel" and nation "jp", and the
                // Travel is built from it.
                var travel = new Travel(category);
                var rows = travel.Scrap(category).OrderBy(r => r.Name).Select(r =>
                {
                    IDictionary<string, string> row;
                    Assert.True(r.GetExtendedInfo(out row));
                    Assert.Equal(travel.RecordColumn, row.Keys.ToList());
                    return row;
                }).ToList();

                // Hotels spread over the list's pages all come back.
                Assert.Equal(new[] { "ホテルA", "ホテルB", "ホテルC" }, rows.Select(r => r["name"]));
                var a = new Dictionary<string, string>
                {
                    { "continent", "アジア" }, { "country", "日本" }, { "area_1", "北海道" }, { "area_2", "札幌" },
                    { "name_en", "Hotel A" }, { "tag1", "ホテル" }, { "photo1", "http://img.4travel.jp/a1.jpg" },
                    { "address", "札幌市中央区1-1" }, { "access", "札幌駅から徒歩5分" }, { "latitude", "43.06" },
                    { "longitude", "141.35" }, { "home_page", "http://hotel-a.example/" }, { "URL", "http://4travel.jp/domestic/hotel/10001/" },
                };
                // Compares only the listed keys, as in the Agoda test.
                Assert.Equal(a, a.ToDictionary(kv => kv.Key, kv => rows[0][kv.Key]));
                Assert.Equal("札幌市北区2-2", rows[1]["address"]);

                // One hotel where a page holds 20: its one page is fetched.
                category["url"] = "http://4travel.jp/domestic/area/hokkaido/otaru/hotel/";
                // The same Travel scrapes a second list once the category's url is changed; that
                // list yields a single hotel.
                Assert.Equal("ホテルA", Assert.Single(travel.Scrap(category)).Name);
                Assert.Empty(site.Missing);
            }
        }
        [Fact]
        public void ExpediaLoadsJapaneseAndOverseasRegions()
        {
            using (var site = Site("Expedia"))
            {
                var expedia = new Expedia();
                Assert.True(expedia.LoadCategory());
                Assert.Equal(new[]
                {
                    "L0 日本",
                    "L1 関東",
                    "L2 東京 http://ryokan.expedia.co.jp/avail/13",
                    "L2 横浜 http://ryokan.expedia.co.jp/avail/14",
                    "L0 海外",
                    "L1 アジア",
                    "L2 韓国",
                    "L3 ソウル http://www.expedia.co.jp/Hotel-Search?destination=SEL",
                }, Tree(expedia.MainCategories));
                Assert.Empty(site.Missing);
            }
        }
        [Fact]
        public void TripadvisorLoadsLocationsAndTurnsAPageWithoutAreasIntoALeaf()
        {
            using (var site = Site("Tripadvisor"))
            {
                var tripadvisor = new Tripadvisor();
                Assert.True(tripadvisor.LoadCategory());
                // Both sides are sorted ordinally, so the test checks only which lines the tree
                // has, not their order.
                Assert.Equal(new[]
                {
                    "L0 観光スポット http://www.tripadvisor.jp/AllLocations-g1-c1-Attractions-World.html",
                    "L1 韓国 http://www.tripadvisor.jp/AllLocations-g294196-c1-Attractions-South_Korea.html",
                    "L2 ソウル http://www.tripadvisor.jp/Attractions-g294197-Activities-Seoul.html",
                    "L2 釜山 http://www.tripadvisor.jp/Attractions-g297884-Activities-Busan.html",
                    "L1 シンガポール http://www.tripadvisor.jp/Attractions-g294265-Activities-Singapore.html",
                }.OrderBy(l => l, StringComparer.Ordinal), Tree(tripadvisor.MainCategories).OrderBy(l => l, StringComparer.Ordinal));
                // Get finds a node by name; its parent attribute names the country above it.
                Assert.Equal("韓国", SiteCategory.Get(tripadvisor.MainCategories, "釜山")["parent"]);
                // Singapore sits at L1 with no children, the leaf made from a page without areas,
                // and it still carries a count.
                Assert.Equal("42", SiteCategory.Get(tripadvisor.MainCategories, "シンガポール")["count"]);
                Assert.Empty(site.Missing);
            }
        }
    }
}
