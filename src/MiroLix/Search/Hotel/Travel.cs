/*
 * Scrapes a travel site into a category tree and into place records built from listing and detail
 * pages. Travel builds two root categories, domestic and overseas, from area index pages. Each
 * area's hotel, sightseeing and restaurant divisions are found in an inline script, and hotel
 * divisions get a further level of city links. Scrap takes one category, derives a page count from
 * the result total, fetches the listing pages in parallel and turns each listing item into a
 * TravelRecord. The record takes its name and link in GetBrief, fills its info fields in
 * RefreshDetails, and adds name and link in GetExtendedInfo. A fetch or parse error inside a try
 * block is caught there, so the failing page simply adds fewer categories or records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Hotel
{
    public class Travel : Search
    {
        private static List<string> SupportedType = new List<string>() { "hotel", "shisetsu", "restaurant" };
        /// <summary>
        /// Maps each division key to the display label stored as the category name. The key is
        /// searched for in the page script, becomes the category's "type", and the "hotel" key also
        /// triggers loading of the city sub-list.
        /// </summary>
        private static Dictionary<string, string> SupportedDiv = new Dictionary<string, string>() { { "hotel", "ホテル" }, { "kankospot", "観光" }, { "restaurant", "グルメ・レストラン" } };
        #region Contructor
        /// <summary>
        /// Site is prefixed to every relative href taken from the pages, and Xml names the export
        /// file. The two-column header applies until a typed category picks a fuller one.
        /// </summary>
        public Travel()
        {
            Site = "http://4travel.jp";
            Xml = "4travel.xml";
            _header = new List<string>() { "name", "URL" };
        }

        /// <summary>
        /// Chooses the column set by the category's "type". Hotel includes "district" after
        /// "address". Restaurant omits "district" and appends "fees" and "good_for" after "URL".
        /// Any other type, such as the sightseeing key, gets the shared set.
        /// </summary>
        public Travel(SiteCategory category)
            : this()
        {
            if (category["type"].Equals("hotel"))
                _header = new List<string>() { "continent", "country", "area_1", "area_2", "area_3", "area_4", "name", "name_en", "tag1", "tag2", "tag3", "tag4", "photo1", "photo2", "photo3", "photo4", "address", "district", "access", "latitude", "longitude", "home_page", "opening_hours", "close_day", "URL" };
            else if (category["type"].Equals("restaurant"))
                _header = new List<string>() { "continent", "country", "area_1", "area_2", "area_3", "area_4", "name", "name_en", "tag1", "tag2", "tag3", "tag4", "photo1", "photo2", "photo3", "photo4", "address", "access", "latitude", "longitude", "home_page", "opening_hours", "close_day", "URL", "fees", "good_for" };
            else
                _header = new List<string>() { "continent", "country", "area_1", "area_2", "area_3", "area_4", "name", "name_en", "tag1", "tag2", "tag3", "tag4", "photo1", "photo2", "photo3", "photo4", "address", "access", "latitude", "longitude", "home_page", "opening_hours", "close_day", "URL" };
        }
        /// <summary>
        /// Copies another search's main and sub categories into this instance, appending the main
        /// array first and then the sub array.
        /// </summary>
        public Travel(Search search)
            : this()
        {
            List<SiteCategory> main = new List<SiteCategory>();
            foreach (SiteCategory scat in search.MainCategories) main.Add(scat);
            _Category.Add(main.ToArray());
            List<SiteCategory> sub = new List<SiteCategory>();
            foreach (SiteCategory scat in search.SubCategories) sub.Add(scat);
            _Category.Add(sub.ToArray());
        }
        #endregion
        #region Override Methods
        /// <summary>
        /// カテゴリリストの作成
        /// </summary>
        public override bool LoadCategory()
        {
            // Builds the domestic root and then the overseas root, fills each from its loader, and
            // stores both as one array in _Category. Progress is reported as 50 after the domestic
            // tree and 100 after the overseas one.
            List<SiteCategory> list = new List<SiteCategory>();

            SiteCategory jp = new SiteCategory(_CategoryNodeDoc, "L0");
            jp["name"] = "日本";
            foreach (SiteCategory scat in _LoadCategoryJp())
                jp.AppendChild(scat);
            list.Add(jp);
            ProgressChanged(50);
            // The overseas loader returns areas already tagged with their continent name, so they
            // hang directly under this root with no continent level between.
            SiteCategory kaigai = new SiteCategory(_CategoryNodeDoc, "L0");
            kaigai["name"] = "海外";
            foreach (SiteCategory scat in _LoadCategoryOversea())
                kaigai.AppendChild(scat);
            list.Add(kaigai);
            _Category.Add(list.ToArray());
            ProgressChanged(100);
            // The comparison is exact and case-sensitive, so only the literal setting "True"
            // triggers the XML export.
            if (_setting["4travel.jp", "Xml"].Equals("True"))
                CategoryExportXml(Xml, "");
            return true;
        }

        public override List<Record> Scrap(SiteCategory category)
        {
            List<Record> reList = new List<Record>();
            SiteCategory child = category;

            int allcount;
            int cntPerPage;
            int pageCount;
            // When the result count cannot be read, no listing page is fetched and the empty list
            // is returned.
            if (_GetResultNum(child, out allcount, out cntPerPage))
            {
                if (allcount % cntPerPage > 0)
                {
                    // Rounds up so a partial last page is fetched: 45 results at 20 per page gives
                    // 45/20+1 = 3 pages, and 5 gives 1. When the count divides exactly, plain
                    // division is used instead.
                    pageCount = allcount / cntPerPage + 1;
                }
                else
                {
                    pageCount = allcount / cntPerPage;
                }
            }
            else
                return reList;

            // Page indexes run from 0 to pageCount-1, and each request carries page+1, so the URLs
            // ask for page=1 through page=pageCount.
            Parallel.For(0, pageCount, new ParallelOptions()
            {
                MaxDegreeOfParallelism = MaxDegreeOfParallelism
            },
            (int page) =>
            {
                // The separator depends on whether the URL already has a query. For example,
                // "/list?sort=1" at index 1 becomes "/list?sort=1&page=2", while "/list" becomes
                // "/list?page=2".
                string url = (child["url"].Contains("?")) ? string.Format("{0}&page={1}", child["url"], page + 1) : string.Format("{0}?page={1}", child["url"], page + 1);
                try
                {
                    HtmlDocument doc = htmldoc.Get(url);
                    // Throwing here lands in the catch at the end of the lambda, which drops only
                    // this page.
                    if (doc == null || doc.DocumentNode == null)
                        throw new Exception();
                    HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    // Three listing layouts are tried in order: class "group", then "group
                    // shisetsu", then "u_borderTopBlue". The first one with any match wins. If
                    // none match, the Count access below throws, and the page adds no records.
                    HtmlNodeCollection nodes = (body.SelectNodes(".//li[@class = \"group\"]") != null) ? body.SelectNodes(".//li[@class = \"group\"]") : ((body.SelectNodes(".//li[@class = \"group shisetsu\"]") != null) ? body.SelectNodes(".//li[@class = \"group shisetsu\"]") : body.SelectNodes(".//li[@class = \"u_borderTopBlue\"]"));
                    if (nodes.Count > 0)
                    {
                        // Items within a page run one at a time; parallelism exists only across
                        // pages.
                        Parallel.ForEach<HtmlNode>(nodes, new ParallelOptions()
                        {
                            MaxDegreeOfParallelism = 1
                        },
                       (HtmlNode li) =>
                        {
                            // The flag comes from the category's "nation", which
                            // _LoadCategoryCountry sets to "jp" for domestic pages. RefreshDetails
                            // uses it to decide whether the country is read from the breadcrumb or
                            // set to fixed values.
                            TravelRecord record = new TravelRecord(this, category["nation"].Equals("jp") ? true : false);
                            {
                                // Detail fetching runs only when the listing item yielded a brief.
                                // The record is not disposed: Dispose clears the fields the
                                // returned records still export.
                                if (record.GetBrief(li))
                                {
                                    record.RefreshDetails();
                                    // Pages run in parallel, so adds to the shared list are locked.
                                    lock (reList) reList.Add(record);
                                    // Raised once per kept record, from whichever worker thread
                                    // processed the page.
                                    ProgressChanged(new SearchEventArgs() { Product = record });
                                }
                            }
                        });
                    }
                }
                catch (Exception) { }
            });
            // Records arrive in completion order, not page order, because pages are fetched
            // concurrently.
            return reList;
        }
        #endregion
        #region Private Methods
        #region カテゴリリストのメソッド
        /// <summary>
        /// Reads the domestic area index and turns each linked area into an L1 category. The areas
        /// are processed in parallel, and each one loads its divisions through
        /// _LoadCategoryCountry. Because parallel adds land in arbitrary order, the list is sorted
        /// by name at the end.
        /// </summary>
        private List<SiteCategory> _LoadCategoryJp()
        {
            List<SiteCategory> _list = new List<SiteCategory>();
            try
            {
                HtmlDocument doc = htmldoc.Get("http://4travel.jp/dm_area_top.html");
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNode nodes = body.SelectSingleNode(".//div[@class = \"area_domestic_all_link group\"]");
                if (nodes != null)
                {
                    Parallel.ForEach<HtmlNode>(nodes.SelectNodes(".//li/a[@href]"), new ParallelOptions()
                    {
                        MaxDegreeOfParallelism = MaxDegreeOfParallelism
                    },
                    (HtmlNode li) =>
                    {
                        // Links whose href contains "_hotel_" are skipped here; hotel lists are
                        // attached under each area's hotel division instead.
                        if (!li.Attributes["href"].Value.Contains("_hotel_"))
                        {
                            SiteCategory area = new SiteCategory(_CategoryNodeDoc, "L1");
                            area["name"] = li.InnerText;
                            area["url"] = Site + li.Attributes["href"].Value;
                            foreach (SiteCategory scat in _LoadCategoryCountry(area))
                                area.AppendChild(scat);
                            lock (_list) _list.Add(area);
                        }
                    });
                }
            }
            catch (Exception) { }
            _list.Sort(CompareByCategoryName);
            return _list;
        }
        /// <summary>
        /// Reads city links from a hotel division page as L3 categories typed "hotel". The
        /// "hotel_list_prefecture" layout is tried first, and "u_hotelAreaList" is tried only when
        /// the first yields no links. On any failure, whatever was collected so far is returned.
        /// </summary>
        private List<SiteCategory> _LoadCategoryJpHotel(string url)
        {
            var _list = new SiteCategories();
            try
            {
                HtmlDocument doc = htmldoc.Get(url);
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNodeCollection nodes1 = body.SelectNodes(".//div[@class = \"hotel_list_prefecture\"]/ul/li/a[@href]");
                if (nodes1 != null && nodes1.Count() > 0)
                {
                    foreach (var node in nodes1)
                    {
                        SiteCategory city = new SiteCategory(_CategoryNodeDoc, "L3");
                        // Trims the link text first and then HTML-decodes it.
                        city["name"] = HtmlDoc.Decode(node.InnerText.Trim());
                        city["url"] = Site + node.Attributes["href"].Value;
                        city["type"] = "hotel";
                        _list.Add(city);
                    }
                }
                else
                {
                    HtmlNodeCollection nodes2 = body.SelectNodes(".//div[@class = \"u_hotelAreaList\"]/ul/li/a[@href]");
                    if (nodes2 != null && nodes2.Count() > 0)
                    {
                        foreach (var node in nodes2)
                        {
                            SiteCategory city = new SiteCategory(_CategoryNodeDoc, "L3");
                            city["name"] = HtmlDoc.Decode(node.InnerText.Trim());
                            city["url"] = Site + node.Attributes["href"].Value;
                            city["type"] = "hotel";
                            _list.Add(city);
                        }
                    }
                }
            }
            catch (Exception) { }
            return _list;
        }
        /// <summary>
        /// For one area page, finds the inline script containing HEADER_PARAMS and looks for a
        /// quoted string containing each division key. Each hit becomes an L2 category whose URL is
        /// Site plus the quoted text without its quotes. For example, a script line with
        /// "/a/hotel/" gives Site + "/a/hotel/" with type "hotel". Divisions whose key is absent
        /// from the script are not created.
        /// </summary>
        private SiteCategories _LoadCategoryCountry(SiteCategory site)
        {
            var _list = new SiteCategories();
            try
            {
                HtmlDocument doc = htmldoc.Get(site["url"]);
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNode node = body.SelectSingleNode(".//script[@type = \"text/javascript\" and contains (. , \"HEADER_PARAMS\")]");
                if (node != null)
                {
                    foreach (KeyValuePair<string, string> kvp in SupportedDiv)
                    {
                        // The key goes into the pattern unescaped, which is safe for the current
                        // keys because they are plain letters.
                        Regex re3 = new Regex(string.Format("\".*{0}.*\"", kvp.Key));
                        Match ma3 = re3.Match(node.InnerText);
                        if (ma3.Success)
                        {
                            SiteCategory country = new SiteCategory(_CategoryNodeDoc, "L2");
                            // The csvName joins the area name and the division label with a space,
                            // such as the area name followed by the hotel label.
                            country["csvName"] = HtmlDoc.Decode(site["name"] + " " + kvp.Value);
                            country["name"] = kvp.Value.Trim();
                            country["url"] = Site + ma3.Value.Trim('"');
                            // The check looks at the whole script text, so any occurrence of
                            // "domestic" marks every division of this area as Japanese.
                            country["nation"] = node.InnerText.Contains("domestic") ? "jp" : "";
                            country["type"] = kvp.Key;
                            // Only hotel divisions get children, and these are fetched
                            // synchronously inside the caller's parallel area loop.
                            if (kvp.Key.Equals("hotel"))
                                country.AppendChildren(_LoadCategoryJpHotel(country["url"]));
                            _list.Add(country);

                        }
                    }
                }
            }
            catch (Exception) { }
            return _list;

        }
        /// <summary>
        /// Reads the direct li links of the first "menu_list" list as L3 categories sorted by name.
        /// Unlike the other loaders, it sets no "type" or "nation".
        /// </summary>
        private List<SiteCategory> _LoadCategorySubcountry(SiteCategory site)
        {
            List<SiteCategory> list = new List<SiteCategory>();
            try
            {
                HtmlDocument doc = htmldoc.Get(site["url"]);
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode nodes = body.SelectSingleNode(".//ul[@class =\"menu_list\"][1]");
                if (nodes != null)
                {
                    foreach (HtmlNode node in nodes.SelectNodes("./li/a[@href]"))
                    {
                        SiteCategory prefecture = new SiteCategory(_CategoryNodeDoc, "L3");
                        prefecture["name"] = node.InnerText;
                        prefecture["url"] = Site + node.Attributes["href"].Value;
                        list.Add(prefecture);
                    }
                }
            }
            catch (Exception) { }
            list.Sort(CompareByCategoryName);
            return list;
        }
        /// <summary>
        /// Each link under "list02" on the overseas index is a continent. Its page is read by
        /// _LoadCategoryOverseaArea, and the returned areas are added straight to the result.
        /// Continents run in parallel, and each continent's areas also run in parallel inside that
        /// call.
        /// </summary>
        private List<SiteCategory> _LoadCategoryOversea()
        {
            List<SiteCategory> _list = new List<SiteCategory>();
            try
            {
                HtmlDocument doc = htmldoc.Get("http://4travel.jp/os_area_top.html");
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode nodes = body.SelectSingleNode(".//ul[@class =\"list02\"]");
                if (nodes != null)
                {
                    Parallel.ForEach<HtmlNode>(nodes.SelectNodes("./li/a"), new ParallelOptions()
                    {
                        MaxDegreeOfParallelism = MaxDegreeOfParallelism
                    },
                    (HtmlNode li) =>
                    {
                        // This "temp" node only carries the continent name and URL into the area
                        // loader; it is not added to any tree.
                        SiteCategory country = new SiteCategory(_CategoryNodeDoc, "temp");
                        country["name"] = li.InnerText;
                        country["url"] = Site + li.Attributes["href"].Value;
                        foreach (SiteCategory scat in _LoadCategoryOverseaArea(country))
                        {
                            // The continent is recorded as a field on each area, since the
                            // continent node itself is discarded.
                            scat["continent"] = country["name"];
                            lock (_list) _list.Add(scat);
                        }
                    });
                }
            }
            catch (Exception) { }
            // The sort mixes areas from all continents into one list ordered by name.
            _list.Sort(CompareByCategoryName);
            return _list;
        }
        /// <summary>
        /// Uses the same "list02" selector on a continent page. Each link becomes an L1 area whose
        /// divisions load through _LoadCategoryCountry, the same path domestic areas use.
        /// </summary>
        private List<SiteCategory> _LoadCategoryOverseaArea(SiteCategory site)
        {
            List<SiteCategory> _list = new List<SiteCategory>();
            try
            {
                HtmlDocument doc = htmldoc.Get(site["url"]);
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode nodes = body.SelectSingleNode(".//ul[@class =\"list02\"]");
                if (nodes != null)
                {
                    Parallel.ForEach<HtmlNode>(nodes.SelectNodes("./li/a"), new ParallelOptions()
                    {
                        MaxDegreeOfParallelism = MaxDegreeOfParallelism
                    },
                    (HtmlNode li) =>
                    {
                        SiteCategory area = new SiteCategory(_CategoryNodeDoc, "L1");
                        area["name"] = li.InnerText;
                        area["url"] = Site + li.Attributes["href"].Value;
                        foreach (SiteCategory scat in _LoadCategoryCountry(area))
                            area.AppendChild(scat);
                        lock (_list) _list.Add(area);
                    });
                }
            }
            catch (Exception) { }
            _list.Sort(CompareByCategoryName);
            return _list;
        }
        #endregion 
        #region 取得記録数を取得するメソッド
        /// <summary>
        /// Reads the result total and the page size from a listing page. It tries two counter
        /// layouts first, then falls back to the pagination "last" link. It returns true only when
        /// both values were obtained.
        /// </summary>
        private bool _GetResultNum(SiteCategory page, out int count, out int cntPerPage)
        {
            bool flg = false;
            count = 0;
            cntPerPage = 0;
            try
            {
                HtmlDocument doc = htmldoc.Get(page["url"]);
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode nodes1 = body.SelectSingleNode(".//p[@class = \"page_nav_num\"]");
                if (nodes1 != null)
                {
                    // Span 3 holds the total with commas removed, so "1,234" becomes 1234, and
                    // span 2 holds the per-page count. If a span is missing, the exception skips
                    // the fallback below and the method returns false.
                    flg = int.TryParse(nodes1.SelectSingleNode("./span[@class = \"num\"][3]").InnerText.Replace(",", ""), out count)
                        && int.TryParse(nodes1.SelectSingleNode("./span[@class = \"num\"][2]").InnerText, out cntPerPage);
                }
                else
                {
                    HtmlNode nodes2 = body.SelectSingleNode(".//p[@class = \"pageNum\"]");
                    if (nodes2 != null)
                    {
                        flg = int.TryParse(nodes2.SelectSingleNode("./span[3]").InnerText.Replace(",", ""), out count)
                            && int.TryParse(nodes2.SelectSingleNode("./span[2]").InnerText, out cntPerPage);
                    }
                }
                // The fallback runs when neither counter paragraph exists or when its numbers
                // failed to parse.
                if (!flg)
                {
                    HtmlNode nodes3 = body.SelectSingleNode(".//nav[@class = \"pagination\"]/span[@class = \"last\"]/a[@href]");
                    if (nodes3 != null)
                    {
                        // The digit run may be empty. In that case int.Parse throws, the catch
                        // leaves flg false, and the page is treated as unreadable.
                        Regex re3 = new Regex("page=[0-9]*");
                        Match ma3 = re3.Match(nodes3.Attributes["href"].Value);
                        if (ma3.Success)
                        {
                            cntPerPage = 20;
                            // The total is estimated as full pages at a fixed 20 per page. For
                            // example, page=7 gives count 140, and Scrap then divides exactly into
                            // 7 pages.
                            count = cntPerPage * int.Parse(ma3.Value.Replace("page=", ""));
                        }
                        flg = ma3.Success;
                    }
                }
            }
            catch (Exception) { }
            return flg;
        }
        #endregion 
        #endregion
    }

    /// <summary>
    /// Holds one place found on a listing page. _isJapan selects how RefreshDetails fills the
    /// country and continent.
    /// </summary>
    public class TravelRecord : Record
    {
        private bool _isJapan;
        /// <summary>
        /// This constructor leaves _isJapan false, so the country is read from the breadcrumb.
        /// </summary>
        public TravelRecord(ISearch engine) : base(engine) { }
        public TravelRecord(ISearch engine, bool isJp)
            : base(engine)
        {
            _isJapan = isJp;
        }
        #region Common Methods


        /// <summary>
        /// Takes the title link from a "ranking_crown" heading, or else from a "u_spotHeading"
        /// heading, and sets the name and absolute link. The result comes from base.GetBrief, and
        /// Scrap keeps the record only when that result is true.
        /// </summary>
        public override bool GetBrief(HtmlNode node)
        {
            HtmlNode node1 = node.SelectSingleNode(".//div[starts-with(@class , \"ranking_crown\")]/h2/a[@href]") == null ? node.SelectSingleNode(".//div[@class = \"u_spotHeading\"]/h2/a[@href]") : node.SelectSingleNode(".//div[starts-with(@class , \"ranking_crown\")]/h2/a[@href]");
            if (node1 != null)
            {
                _name = HtmlDoc.Decode(node1.InnerText).Trim();
                _link = Engine.Site + node1.Attributes["href"].Value;
                // The query is cut only when it exists. In that case, a link opened with a target
                // attribute also has "_plan-" rewritten. For example, "/h/12_plan-9/?a=1" becomes
                // "/h/12-9/".
                if (_link.IndexOf("?") > 0)
                {
                    _link = _link.Substring(0, _link.IndexOf("?"));
                    if (node1.Attributes.Contains("target") && _link.Contains("_plan-"))
                        _link = _link.Replace("_plan-", "-");
                }
            }
            return base.GetBrief(node);
        }

        /// <summary>
        /// Fills photo1 to photo4 with at most four URLs. It prefers img sources inside
        /// "photoListWrap" and otherwise uses the hrefs of nofollow anchors anywhere in the body.
        /// If the wrapper exists but holds no image, the exception is caught and no photo is set.
        /// </summary>
        private void _GetPhoto(HtmlNode body)
        {

            try
            {
                HtmlNode nodes1 = body.SelectSingleNode(".//div[@class = \"photoListWrap\"]");
                if (nodes1 != null)
                {
                    // The node list is re-selected on each pass, and index i picks the same
                    // ordered match each time.
                    for (int i = 0; i < Math.Min(nodes1.SelectNodes(".//li/a/img[@src]").Count, 4); i++)
                    {
                        HtmlNode node1 = nodes1.SelectNodes(".//li/a/img[@src]")[i];
                        _info["photo" + (i + 1).ToString()] = node1.Attributes["src"].Value;
                    }
                }
                else
                {
                    HtmlNodeCollection nodes2 = body.SelectNodes(".//a[@rel = \"nofollow\"]");
                    if (nodes2 != null)
                    {
                        for (int i = 0; i < Math.Min(nodes2.Count, 4); i++)
                        {
                            _info["photo" + (i + 1).ToString()] = nodes2[i].Attributes["href"].Value;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Two address layouts are read in sequence. When both are present, the table layout runs
        /// second and its values replace the definition-list values.
        /// </summary>
        private void _GetAddress(HtmlNode body)
        {
            try
            {
                HtmlNode node1 = body.SelectSingleNode(".//div[@class = \"shisetsu_address\"]");
                if (node1 != null)
                {
                    // For the address, only the first child's text of dd is used, while the access
                    // line takes the whole dd text. Both values are trimmed.
                    if (node1.SelectSingleNode(".//dd[1]") != null)
                        _info["address"] = HtmlDoc.Decode(node1.SelectSingleNode(".//dd[1]").FirstChild.InnerText).Trim();

                    if (node1.SelectSingleNode(".//dd[2]") != null)
                        _info["access"] = HtmlDoc.Decode(node1.SelectSingleNode(".//dd[2]").InnerText).Trim();
                }
                // Table values are matched by exact header label and are not trimmed.
                HtmlNode node2 = body.SelectSingleNode(".//table[@class =\"u_shisetsuEachAdressTable\"]");//for 4travel
                if (node2 != null)
                {
                    foreach (HtmlNode node in node2.SelectNodes(".//tr/th"))
                    {
                        if (node.InnerText.Equals("住所") && node.NextSiblingWithName("td") != null)
                            _info["address"] = HtmlDoc.Decode(node.NextSiblingWithName("td").InnerText);
                        else if (node.InnerText.Equals("アクセス") && node.NextSiblingWithName("td") != null)
                            _info["access"] = HtmlDoc.Decode(node.NextSiblingWithName("td").InnerText);
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Reads coordinates from a static map image's URL. A "center=lat,lng" parameter is tried
        /// first, then separate "lat=" and "lon=" parameters. For example, "center=35.6,139.7"
        /// gives latitude "35.6" and longitude "139.7", and a center value without exactly two
        /// parts sets neither.
        /// </summary>
        private void _GetGIS(HtmlNode body)
        {
            try
            {
                HtmlNode nodes = body.SelectSingleNode(".//div[@class = \"map240\"]/p/a/img") == null ? body.SelectSingleNode(".//div[@class = \"hotel_map\"]/p/a/img") : body.SelectSingleNode(".//div[@class = \"map240\"]/p/a/img");
                if (nodes != null)
                {
                    Regex re1 = new Regex("center=[0-9\\.,]*");
                    Match ma1 = re1.Match(nodes.Attributes["src"].Value);
                    if (ma1.Success)
                    {
                        string[] gis = ma1.Value.Replace("center=", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        if (gis.Length == 2)
                        {
                            _info["latitude"] = gis[0];
                            _info["longitude"] = gis[1];
                        }
                    }
                    else
                    {
                        Regex re3 = new Regex("lat=[0-9\\.]*");
                        Match ma3 = re3.Match(nodes.Attributes["src"].Value);
                        if (ma3.Success)
                            _info["latitude"] = ma3.Value.Replace("lat=", "");

                        Regex re4 = new Regex("lon=[0-9\\.]*");
                        Match ma4 = re4.Match(nodes.Attributes["src"].Value);
                        if (ma4.Success)
                            _info["longitude"] = ma4.Value.Replace("lon=", "");
                    }
                }
                else //for 4travel
                {
                    // When there is no map image, the method follows the heading link whose text
                    // contains the map label to a separate page. From there it reads the address
                    // again and takes coordinates from the data-lat and data-lng attributes.
                    HtmlNode nodes3 = body.SelectSingleNode(".//div[@class = \"u_spotEachHeading\"]/p/a[@href and contains(.,\"地図\")]");
                    if (nodes3 != null)
                    {
                        HtmlDocument doc = htmldoc.Get(Engine.Site + nodes3.Attributes["href"].Value);
                        if (doc == null || doc.DocumentNode == null)
                            throw new Exception();
                        HtmlNode body2 = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                        // Because RefreshDetails calls _GetAddress before _GetGIS, the address
                        // read from the map page replaces the one from the detail page.
                        _GetAddress(body2);
                        HtmlNode nodes4 = body2.SelectSingleNode(".//div[@id =\"map_shisetsu_data_area\"]");
                        if (nodes4 != null
                            && nodes4.SelectSingleNode("./div[@class = \"u_infoWindows_parent\"]") != null
                            && nodes4.SelectSingleNode("./div[@class = \"u_infoWindows_parent\"]").Attributes.Contains("data-lat")
                            && nodes4.SelectSingleNode("./div[@class = \"u_infoWindows_parent\"]").Attributes.Contains("data-lng"))
                        {
                            _info["latitude"] = nodes4.SelectSingleNode("./div[@class = \"u_infoWindows_parent\"]").Attributes["data-lat"].Value;
                            _info["longitude"] = nodes4.SelectSingleNode("./div[@class = \"u_infoWindows_parent\"]").Attributes["data-lng"].Value;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Fetches the detail page and fills the info fields in a fixed order: breadcrumb, tags,
        /// English name, photos, address, coordinates, and finally the labelled definition lists.
        /// Later steps overwrite earlier values for the same key. On an exception, the link is
        /// written to Trace under "Check", and fields already set are kept.
        /// </summary>
        public override bool RefreshDetails()
        {
            bool flg = false;
            try
            {
                HtmlDocument doc = htmldoc.Get(_link);
                if (doc == null || doc.DocumentNode == null)
                    throw new Exception();
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                // Sets the breadcrumb position where the area entries start. For example, 7 links
                // with ai=4 give area_1 to area_3 from entries 4 to 6, and with ai=2 they give
                // area_1 to area_4 from entries 2 to 5. With fewer links than ai, no area is set.
                int ai = _link.Contains("overseas") ? 4 : 2;
                HtmlNodeCollection nodes = body.SelectNodes(".//*[@typeof = \"v:Breadcrumb\"]/a");
                if (!_isJapan)
                {
                    // For non-Japanese places, the country is breadcrumb entry 2 and no continent
                    // is written here.
                    _info["country"] = HtmlDoc.Decode(nodes[2].InnerText);
                }
                else
                {
                    _info["continent"] = "アジア";
                    _info["country"] = "日本";
                }

                for (int i = ai; i < ai + Math.Min(nodes.Count - ai, 4); i++)
                    _info["area_" + (i - ai + 1).ToString()] = HtmlDoc.Decode(nodes[i].InnerText);

                HtmlNodeCollection nodes2 = body.SelectNodes(".//span[@class = \"ico_category\"]");
                if (nodes2 != null)
                {
                    for (int i = 0; i < Math.Min(nodes2.Count, 4); i++)
                        _info["tag" + (i + 1).ToString()] = HtmlDoc.Decode(nodes2[i].InnerText);
                }
                HtmlNode nodes3 = body.SelectSingleNode(".//h1[@class = \"group\"]/span[@class = \"eng\"]");
                if (nodes3 != null)
                    _info["name_en"] = HtmlDoc.Decode(nodes3.InnerText);

                this._GetPhoto(body);
                this._GetAddress(body);
                this._GetGIS(body);

                // Address and access are checked independently, and both can overwrite earlier
                // values. The remaining labels form one chain, so each list sets at most one of
                // them. If no such list exists, the loop throws and the catch keeps the earlier
                // fields.
                foreach (HtmlNode node1 in body.SelectNodes(".//dl[@class = \"group\"]"))
                {
                    if (node1.InnerText.Contains("住所：")) _info["address"] = HtmlDoc.Decode(node1.SelectSingleNode("./dd").InnerText);
                    if (node1.InnerText.Contains("アクセス：")) _info["access"] = HtmlDoc.Decode(node1.SelectSingleNode("./dd").InnerText);
                    if (node1.InnerText.Contains("営業時間：")) _info["opening_hours"] = HtmlDoc.Decode(node1.SelectSingleNode("./dd").InnerText);
                    else if (node1.InnerText.Contains("休業日：")) _info["close_day"] = HtmlDoc.Decode(node1.SelectSingleNode("./dd").InnerText);
                    else if (node1.InnerText.Contains("URL：")) _info["home_page"] = HtmlDoc.Decode(node1.SelectSingleNode("./dd").InnerText);
                    else if (node1.InnerText.Contains("一人当たり予算：")) _info["fees"] = HtmlDoc.Decode(node1.SelectSingleNode("./dd").InnerText);
                    else if (node1.InnerText.Contains("利用形態：")) _info["good_for"] = HtmlDoc.Decode(node1.SelectSingleNode("./dd").InnerText);
                }
            }
            catch (Exception) { Trace.WriteLine(_link, "Check"); }
            return flg;
        }


        /// <summary>
        /// Copies the name and link from GetBrief into the info right before the base builds the
        /// exported dictionary, so both columns are present even when detail parsing failed.
        /// </summary>
        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            _info["name"] = _name;
            _info["URL"] = _link;
            return base.GetExtendedInfo(out reference);
        }
    }
}
