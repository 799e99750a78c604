/*
 * Scrapes one Amazon marketplace. The constructor fixes the site root and encoding for a Nation;
 * later URLs are built on that root, fetched through the inherited htmldoc helper and read with
 * XPath. Category discovery (LoadCategory, Division, LoadFeaturedCategory) walks left-hand
 * refinement lists recursively up to MaxDepth and builds SiteCategory trees. Scraping (Scrap,
 * ScrapAsin) flattens a tree into leaves small enough to page through, splitting large ones by
 * subcategory or by bisected price range, then pages through each leaf in parallel. Result totals
 * come from localized count text read by per-country parsers. Lists filled from parallel loops are
 * guarded by _myLock, and most methods log exceptions and return partial results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using MiroLix.Diagnostics;
using MiroLix.IO;
using MiroLix.IO.Json;
using MiroLix.Net;
using MiroLix.Threading;
using MiroLix.Search.HtmlParser;
using MiroLix.DB.Tables;
using MiroLix.DB.Views;
using MiroLix.Search.AmazonMWS;

namespace MiroLix.Search.Amazon
{
    /// <summary>
    /// Implements the base Search operations for Amazon storefronts, and IReport through
    /// AnalysitcsReport. Instance state (Site, Area, Encoding, the query prefixes and ResultNum) is
    /// set per marketplace. The lookup tables at the end of the class are static and shared by all
    /// instances.
    /// </summary>
    public class Amazon : Search, IReport
    {
        /// <summary>
        /// Every record passed to AnalysitcsReport is upserted into this table, with the title as
        /// the column updated on an existing row. Created once, on first use inside the report task
        /// (the ConnectorView is a control, which cannot be made without a display).
        /// </summary>
        static Lazy<Table> _default = new Lazy<Table>(() => new Table(new ConnectorView("db.example", "3306", "<DB_USER>", "<DB_PASSWORD>"), "example_temp", "amazon_products"));

        /// <summary>
        /// Attempt cap shared by the per-page retry loop in DoScrapSub and by the re-measuring loop
        /// in GetPageResultNum.
        /// </summary>
        const int retryCntMax = 3;

        CookieContainer _myCookie = new CookieContainer();
        string _MenuTopFullstore = string.Empty;
        string _WishList = string.Empty;
        /// <summary>
        /// Search URL prefix ending in "field-keywords=". Callers append "+"-joined keywords, an
        /// ASIN, or "&amp;url=" followed by a search alias.
        /// </summary>
        string _Query = string.Empty;

        /// <summary>
        /// Page cap with two uses. It is the default maxPage when a result page shows no last-page
        /// number, and the number of reloads DoScrapSub allows while a page lacks result
        /// containers.
        /// </summary>
        const int MaxPage = 100;
        /// <summary>
        /// Depth limit passed to the recursive category loaders. The static constructor overwrites
        /// it from setting.ini, and the constructor puts it into the default Xml name. Because it
        /// is static, a change affects every instance.
        /// </summary>
        public static int MaxDepth = 2;	// Default

        /// <summary>
        /// Holds the DoScrap jobs queued while ScrapSubGetList lists leaves, and the bestseller
        /// jobs queued by ScrapSub. ScrapSub blocks on it with Wait.
        /// </summary>
        ThreadsPool _pool = new ThreadsPool(10);

        static System.Web.UI.ClientScriptManager _sMe = new System.Web.UI.Page().ClientScript;
        /// <summary>
        /// Path of the bestseller root, appended to Site by LoadFeaturedCategory.
        /// </summary>
        static string _sFeaturedList = "/gp/bestsellers";
        /// <summary>
        /// Seller storefront search template. {0} takes the marketplace ID, and both {1} and {2}
        /// take the provider name, as filled in by _ProviderExisted.
        /// </summary>
        private string _ProviderUrlRoot = string.Empty;

        /// <summary>
        /// Last total read from a result page by DoSearchQuick, ScrapSubGetList or
        /// MakePriceSubCategory. Each record is reported to ProgressChanged with whatever value
        /// this holds at that moment, and parallel scrapes overwrite it.
        /// </summary>
        int ResultNum;

        /// <summary>
        /// Runs once, before the class is first used. A missing or non-numeric Depth setting leaves
        /// MaxDepth at 2. SupportAreaRev is filled here as the inverse of SupportArea; the Add
        /// calls would throw if two codes mapped to the same Nation.
        /// </summary>
        static Amazon()
        {
            Ini ini = new Ini("./setting.ini", false);
            int depth;
            if (int.TryParse(ini["Amazon", "Depth"], out depth))
            { MaxDepth = depth; }

            foreach (var area in SupportArea)
            { SupportAreaRev.Add(area.Value, area.Key); }
        }

        /// <summary>
        /// An unknown area falls back to the Japanese site, and Area is then not assigned, so it
        /// keeps whatever the base class gives it. Encoding falls back separately to the US entry,
        /// "UTF-8". Netherlands, for instance, has a site but no encoding entry, so it gets its own
        /// site with UTF-8.
        /// </summary>
        public Amazon(Nation area, string xml = null)
        {
            // Column headings for exported records.
            _header = new List<string> { "Department", "ASIN", "URL" };
            
            if (_sSite.ContainsKey(area))
            { Site = _sSite[area]; Area = area; }

            else
            { Site = _sSite[Nation.Japan]; }

            if (_sEncoding.ContainsKey(area))
            { Encoding = _sEncoding[area]; }

            else
            { Encoding = _sEncoding[Nation.UnitedStates]; }

            _WishList = Site + "/gp/registry/wishlist";
            _Query = Site + "/s/ref=nb_sb_noss?field-keywords=";
            // Without an explicit name, the category file is named from area and depth: Japan with
            // MaxDepth 2 gives "AmazonJapanLevel2.xml".
            Xml = xml != null ? xml : "Amazon" + Area.ToString() + "Level" + MaxDepth.ToString() + ".xml";

            _ProviderUrlRoot = Site + "/s?ie=UTF8&marketplaceID={0}&me={1}&merchant={2}&redirect=true";
            
            _MenuTopFullstore = Site + "/gp/site-directory";

            // Lets htmldoc test each downloaded page with isRobotCheckPage.
            htmldoc.RobotCheckPageFunc = isRobotCheckPage;
        }

        /// <summary>
        /// Builds an instance from another Search's category lists. Its main categories become the
        /// first _Category level and its subcategories the second, after the area constructor has
        /// set site and encoding.
        /// </summary>
        public Amazon(Search search, Nation area)
            : this(area)
        {
            List<SiteCategory> temp1 = new List<SiteCategory>();
            foreach (SiteCategory link in search.MainCategories)
            { temp1.Add(link); }
            _Category.Add(temp1.ToArray());

            List<SiteCategory> temp2 = new List<SiteCategory>();
            foreach (SiteCategory link in search.SubCategories)
            { temp2.Add(link); }
            _Category.Add(temp2.ToArray());
        }

        /// <summary>
        /// X is capped at 30. Keywords are joined with "+" and not escaped: ["red", "shoes"] gives
        /// "red+shoes", with the trailing "+" trimmed. DoSearchQuick follows next-page links until
        /// X records pass RefreshDetails or the pages run out.
        /// </summary>
        public override List<Record> TopX(List<string> keywords, int X = 1)
        {
            X = Math.Min(30, X);
            string url = string.Empty;
            string subject = string.Empty;

            foreach (string key in keywords)
            {
                subject += key; subject += "+";
            }
            subject = subject.Trim(new char[] { '+' });

            url = _Query + subject;
            return DoSearchQuick(url, X);
        }

        /// <summary>
        /// Only spaces become "+"; other characters go into the URL as given.
        /// </summary>
        public override string GetSearchingUrl(string keywords)
        {
            return _Query + keywords.Replace(" ", "+");
        }

        /// <summary>
        /// Returns at once. The work and the record are handed to ThreadsPoolEx.EnqueTask, and the
        /// record arrives in the task as its state object. The task stores ASIN, URL and name in
        /// the table and posts the same three values as UTF-8 JSON under the keys up_id, url and
        /// title.
        /// </summary>
        public void AnalysitcsReport(Record record)
        {
            ThreadsPoolEx.EnqueTask((stateInfo) =>
            {
                // Any failure here (no ASIN entry in ID, no database, no network) is only logged:
                // an exception escaping a pooled task ends the process.
                try
                {
                // The ASIN must be present in the record's ID dictionary. Otherwise the indexer
                // throws, and nothing is stored or posted.
                var temp = new { up_id = (stateInfo as Record).ID[Code.ASIN], url = (stateInfo as Record).Uri, title = (stateInfo as Record).Name };

                var sjson = DJson.Serialize(temp, System.Text.Encoding.UTF8);
                _default.Value.Insert(new Dictionary<string, object>() { { "ASIN", temp.up_id }, { "URL", temp.url }, { "title", temp.title } }, new Dictionary<string, object> { { "title", temp.title } });
                new HtmlDoc().PostJson("https://product-registry.example/product/anonymous_add/", sjson);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                }
            }, record);
        }

        public static Nation GetAreaFromUrl(Uri uri)
        {
            if (_sSite.Where(p => new Uri(p.Value).Host.Equals(uri.Host)).Count() > 0)
            { return _sSite.Where(p => new Uri(p.Value).Host.Equals(uri.Host)).First().Key; }

            return Nation.UnitedStates;

        }

        public static Nation JudgeArea(Uri uri)
        {
            foreach (var site in _sSite)
            {
                if (uri.AbsoluteUri.StartsWith(site.Value + "/"))
                { return site.Key; }
            }
            return Nation.Japan;
        }

        /// <summary>
        /// Finds the left-nav heading whose text equals the area's entry in selected_category, and
        /// turns the list after it into categories. ScrapSubGetListBySubcategory passes the price
        /// headings here. Two layouts are recognised: a leftNavContainer with refinements blocks
        /// and h2 headings, or leftNav/left_nav blocks with h3 headings. When neither exists, the
        /// page itself is returned as one category. An area missing from selected_category throws
        /// inside the try and gives an empty list.
        /// </summary>
        IEnumerable<SiteCategory> LoadSelectedCategory(string url, IDictionary<Nation, string> selected_category, string name = "", int level = 0, int maxdepth = 1, Action<double> report = null)
        {
            int cnt = 0;
            List<SiteCategory> _list = new List<SiteCategory>();
            try
            {
                // With the defaults (level 0, maxdepth 1) the test is 1 > 1, so the page is read.
                // A maxdepth of 0 or less disables the limit.
                if ((maxdepth > 0 && level + 1 > maxdepth) || IsStopRequested)
                { return _list; }

                // Makes up to five attempts while nothing is found. A failed download throws out
                // of the loop into the catch, so only pages that parse but yield nothing are
                // retried.
                do
                {
                    HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");
                    if (doc == null || doc.DocumentNode == null)
                    { throw new Exception(); }

                    HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                    // The heading tag depends on the layout: h2 under leftNavContainer, h3
                    // otherwise.
                    var h = body.SelectSingleNode(".//div[@id = \"leftNavContainer\"]") != null ? "./h2" : "./h3";
                    var department = body.SelectSingleNode(".//div[@id = \"leftNavContainer\"]") != null ? body.SelectNodes(".//div[@id = \"leftNavContainer\"]//div[@id = \"refinements\"]") : body.SelectNodes(".//div[@id = \"leftNav\"]/div[@class = \"left_nav\"]");
                    if (department != null)
                    {
                        foreach (HtmlNode _department in department)
                        {
                            var _hCollection = _department.SelectNodes(h);
                            if (_hCollection != null)
                            {
                                foreach (HtmlNode _h in _hCollection)
                                {
                                    if (_h.InnerText.Equals(selected_category[Area]))
                                    {
                                        var _ul = _h.NextSiblingWithName("ul");
                                        if (_ul != null)
                                        {
                                            // Each delta is divided by the number of headings
                                            // times the number of blocks. Two blocks of three
                                            // headings scale every delta by 1/6.
                                            _list.AddRange(LoadSubCategoryUlInner(_ul, level, (delta) => { if(report != null)report.Invoke(delta / (_hCollection.Count * department.Count)); }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no nav block, the URL itself becomes a single category named by
                        // level, such as "L0", so the caller still has a page to measure.
                        var _c = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
                        _c["url"] = url;
                        _list.Add(_c);
                        Debug.WriteLine(url, "Debug:LoadSelectedCategory");
                    }
                    cnt++;
                } while (_list.Count == 0 && cnt < 5);

            }
            catch (Exception e)
            {
                Debug.WriteLine(url, "LoadSelectedCategory");
                Debug.WriteLine(e.ToString());
            }
            GC.Collect();
            return _list;
        }

        /// <summary>
        /// Returns true only for the older layout: leftNav/left_nav blocks present and no
        /// leftNavContainer. When the fetch succeeds, the body comes back through the out parameter
        /// either way, so LoadCategory can parse it without fetching again. After a failed fetch
        /// the body is null and the result false.
        /// </summary>
        bool hasLeftNavCategory(SiteCategory category, out HtmlNode body)
        {
            bool result = false;
            string url = category["url"];
            body = null;
            try
            {
                body = htmldoc.Get(url, "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]");
                result = body.SelectNodes(".//div[@id = \"leftNav\"]/div[@class = \"left_nav\"]") != null && body.SelectSingleNode(".//div[@id = \"leftNavContainer\"]") == null;

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                if (result)
                { Debug.WriteLine(string.Format("{0} : hasLeftNavCategory", category["name"])); }
            }

            return result && body != null;
        }


        /// <summary>
        /// Reads every h3 section of the older left-nav layout, with no heading filter, into
        /// level-1 categories. Progress is scaled as in the URL overload.
        /// </summary>
        IEnumerable<SiteCategory> LoadSelectedCategory(HtmlNode body, Action<double> report = null)
        {
            List<SiteCategory> _list = new List<SiteCategory>();
            int level = 1;
            try
            {
                var department = body.SelectNodes(".//div[@id = \"leftNav\"]/div[@class = \"left_nav\"]");
                if (department == null)
                { return _list; }

                foreach (HtmlNode _department in department)
                {
                    var h3 = _department.SelectNodes("h3");
                    if (h3 != null)
                    {
                        foreach (HtmlNode _h3 in h3)
                        {
                            var _ul = _h3.NextSiblingWithName("ul");
                            if (_ul != null)
                            { _list.AddRange(LoadSubCategoryUlInner(_ul, level, (delta) => { if (report != null)report.Invoke(delta / (h3.Count * department.Count)); })); }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _list;


        }

        /// <summary>
        /// Pages through one leaf. When the node already carries a positive count and per-page
        /// size, the first page is measured again through GetPageResultNum, which also rewrites
        /// categoryUrl into the pagination base. When the total exceeds one page, the page count is
        /// 1 + total / perPage: 250 results at 24 per page gives 1 + 10 = 11 pages.
        /// </summary>
        List<Record> DoScrap(SiteCategory category, bool briefOnly)
        {
            List<Record> _list = new List<Record>();
            string categoryUrl = category["url"];

            try
            {
                int resultInPage = category.CntPerPage;
                int resultNum = category.Cnt;

                if (resultNum > 0 && resultInPage > 0)
                {
                    int temp;
                    resultNum = GetPageResultNum(ref categoryUrl, out resultInPage, out temp);

                }

                // A per-page size of 0 means the page was not measured or could not be read, so
                // the leaf is skipped.
                if (resultInPage != 0)
                {
                    var _temp = DoScrapSub(categoryUrl, resultNum > resultInPage ? 1 + (resultNum / resultInPage) : 1, briefOnly, category["name"]);
                    _list.AddRange(_temp);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return _list;
        }

        /// <summary>
        /// Reads one bestseller page. Rows and image links each come in two class variants, tried
        /// in order. Each link's ASIN is taken from its URL, and rows whose URL yields no ASIN are
        /// skipped. Records start with an empty title and are filled from the image anchor by
        /// GetBrief.
        /// </summary>
        List<Record> DoScrapFeaturedList(SiteCategory category, bool briefOnly)
        {
            List<Record> _list = new List<Record>();

            try
            {
                HtmlDocument doc = htmldoc.Get(category["url"], "UTF-8", "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                var searchResults = body.SelectNodes(".//*[@class = \"zg_itemRow\"]");
                if (searchResults == null)
                { searchResults = body.SelectNodes(".//*[@class = \"zg_itemImmersion\"]"); }

                if (searchResults != null && searchResults.Count() > 0)
                {
                    foreach (var result in searchResults)
                    {

                        HtmlNode _a = result.SelectSingleNode(".//*[@class = \"zg_itemImage_normal\"]/a");
                        if (_a == null)
                        { _a = result.SelectSingleNode(".//*[@class = \"zg_itemImageImmersion\"]/a"); }

                        if (_a != null)
                        {
                            // A relative href is made absolute with Site; the same pattern recurs
                            // wherever an href is read.
                            string a = HtmlDoc.IsUrl(HtmlDoc.Decode(_a.Attributes["href"].Value)) ? 
                                HtmlDoc.Decode(_a.Attributes["href"].Value) : 
                                this.Site + HtmlDoc.Decode(_a.Attributes["href"].Value);

                            string asin = AmazonRecord.GetAsinFromUrl(new Uri(a));

                            if (asin.Length > 0)
                            {
                                using (AmazonRecord _record = new AmazonRecord(this, asin, base.Area, a, "", category["name"]))
                                {
                                    AnalysitcsReport(_record);
                                    _record.GetBrief(_a);
                                    
                                    _list.Add(_record);
                                    ProgressChanged(ResultNum, _record);
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return _list;
        }

        #region Search

        /// <summary>
        /// Reads one search result page and stores its total in ResultNum. It scans items with ids
        /// "result_N" (skipping ids containing "empty") inside atfResults, btfResults or
        /// mainResults, and keeps only records whose RefreshDetails succeeds. If fewer than
        /// capacity were kept, it follows pagnNextLink recursively for the rest: capacity 30 with
        /// 24 kept asks the next page for 6. A capacity of 0 or less removes the limit but never
        /// follows the next page.
        /// </summary>
        List<Record> DoSearchQuick(string url, int capacity)
        {
            List<Record> _list = new List<Record>();
            try
            {
                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                int temp1 = 0; int temp2 = 0;

                ResultNum = GetResultNum(body, out temp1, out temp2);

                // A page without any div makes this query throw; the catch then returns an empty
                // list.
                var divs = from div in body.SelectNodes(".//div") where div.Id != null && (div.Id.Equals("atfResults") || div.Id.Equals("btfResults") || div.Id.Equals("mainResults")) select div;


                foreach (HtmlNode _div in divs)
                {
                    foreach (HtmlNode _result in from tag in _div.SelectNodes(".//*") where tag.Id != null && tag.Id.StartsWith("result_") && !tag.Id.Contains("empty") select tag)
                    {
                        using (AmazonRecord _record = new AmazonRecord(this, Area, _result, ""))
                        {
                            AnalysitcsReport(_record);
                            if (_record.RefreshDetails())
                            {
                                _list.Add(_record);
                                ProgressChanged(ResultNum, _record);
                                // Leaves the item loop at capacity; the check after it also leaves
                                // the container loop.
                                if (capacity > 0 && _list.Count() >= capacity)
                                { break; }
                            }
                        }
                    }
                    if (capacity > 0 && _list.Count >= capacity)
                    { break; }

                }

                if (_list.Count() < capacity)
                {
                    int _capacity = capacity - _list.Count();
                    HtmlNode nextPage = body.SelectSingleNode(".//a[@id = \"pagnNextLink\"]");
                    if (nextPage != null)
                    {
                        // The next-page href is treated as relative and prefixed with Site.
                        string nextUrl = this.Site + HtmlDoc.Decode(nextPage.Attributes["href"].Value);
                        _list.AddRange(DoSearchQuick(nextUrl, _capacity));
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _list;
        }

        #endregion

        /// <summary>
        /// Builds records from list items without fetching product pages. For each item, the first
        /// attribute of _sAsinPropertyList present ("name" before "data-asin") supplies the ASIN. A
        /// link to that ASIN carrying a title supplies the record's name. When no such anchor
        /// exists, the item is skipped, since both branches of the null check break. One failing
        /// item is logged and the rest continue.
        /// </summary>
        List<Record> DoScrapSubBrief(IEnumerable<HtmlNode> subset, string category = "")
        {
            List<Record> _list = new List<Record>();

            foreach (HtmlNode result in subset)
            {
                try
                {
                    foreach (string s in _sAsinPropertyList)
                    {
                        if (result.Attributes.Contains(s))
                        {
                            HtmlNode _a = result.SelectSingleNode(string.Format(".//a[contains(@href,\"{0}\") and @title]", result.Attributes[s].Value));

                            if (_a == null)
                            {
                                HtmlNode _divImageBox = result.SelectSingleNode("//div[@class = \"imageBox\"]");
                                if (_divImageBox == null || !_divImageBox.ParentNode.Name.Equals("a"))
                                { break; }
                                _a = _divImageBox.ParentNode;
                                break;
                            }
                            using (AmazonRecord _record = new AmazonRecord(this, result.Attributes[s].Value, base.Area, HtmlDoc.Decode(_a.Attributes["href"].Value), HtmlDoc.Decode(_a.Attributes["title"].Value), category))
                            {
                                AnalysitcsReport(_record);
                                _list.Add(_record);
                                ProgressChanged(ResultNum, _record);
                                // Only one ASIN attribute per item is used.
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                }
            }

            return _list;

        }

        /// <summary>
        /// Selects items like DoScrapSubBrief, but processes them in parallel, and each record must
        /// pass RefreshDetails(true) before it is added under _myLock. Parallelism is the item
        /// count capped at twice the base setting, and at least 1, because ParallelOptions rejects
        /// 0, which an empty subset would otherwise give.
        /// </summary>
        List<Record> DoScrapSubDetail(IEnumerable<HtmlNode> subset, string category = "")
        {
            List<Record> _list = new List<Record>();

            Parallel.ForEach(subset, new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Math.Min(subset.Count(), base.MaxDegreeOfParallelism * 2)) }, (result, state) =>
            {
                try
                {
                    foreach (string s in _sAsinPropertyList)
                    {
                        if (result.Attributes.Contains(s))
                        {
                            HtmlNode _a = result.SelectSingleNode(string.Format(".//a[contains(@href,\"{0}\") and @title]", result.Attributes[s].Value));

                            if (_a == null)
                            {
                                HtmlNode _divImageBox = result.SelectSingleNode("//div[@class = \"imageBox\"]");
                                if (_divImageBox == null || !_divImageBox.ParentNode.Name.Equals("a"))
                                { break; }
                                _a = _divImageBox.ParentNode;
                                break;
                            }
                            using (AmazonRecord _record = new AmazonRecord(this, result.Attributes[s].Value, base.Area, HtmlDoc.Decode(_a.Attributes["href"].Value), HtmlDoc.Decode(_a.Attributes["title"].Value), category))
                            {
                                AnalysitcsReport(_record);
                                if (_record.RefreshDetails(true))
                                {
                                    // Skips adding once the loop has been stopped.
                                    if (!state.IsStopped)
                                    {
                                        lock (_myLock) { _list.Add(_record); }
                                        ProgressChanged(ResultNum, _record);

                                    }
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                }
            }
            );

            return _list;
        }

        /// <summary>
        /// Fetches pages 1 to pages concurrently, each at url + "&amp;page=N", so url must already
        /// contain a query string. Each worker thread fills its own list, and the final delegate
        /// merges it into SearchResults under _myLock, so results are not in page order. A page is
        /// retried up to retryCntMax times, but only while that thread's running list is empty;
        /// once a thread has records, its later failed pages are not retried.
        /// </summary>
        List<Record> DoScrapSub(string url, int pages, bool briefOnly, string category = "")
        {
            List<Record> SearchResults = new List<Record>();
            try
            {
                Parallel.For(1, pages + 1, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(pages, base.MaxDegreeOfParallelism) }
                        , () => { return new List<Record>(); },
                            (page, loop, _list) =>
                            {
                                int cnt = 0;
                                string _url = url + string.Format("&page={0}", page);

                                do
                                {
                                    if (cnt > 0)
                                    { Debug.WriteLine(_url, "Retrying"); }

                                    try
                                    {
                                        var divs = htmldoc.Get(_url, "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//div");
                                        int loopCnt = 0;
                                        IEnumerable<HtmlNode> _divResults = from div in divs where div.Id != null && (div.Id.Equals("atfResults") || div.Id.Equals("btfResults") || div.Id.Equals("mainResults")) select div;
                                        // Reconnect when lost connection.
                                        while (divs == null || (_divResults.Count() == 0 && loopCnt < MaxPage))
                                        {
                                            // Reloads the same page up to MaxPage times while no
                                            // result container is found. A stop request ends the
                                            // reloads, stops the whole Parallel.For and returns
                                            // the thread's list so far.
                                            divs = htmldoc.Get(_url, "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//div");
                                            if (divs != null)
                                            { _divResults = from div in divs where div.Id != null && (div.Id.Equals("atfResults") || div.Id.Equals("btfResults") || div.Id.Equals("mainResults")) select div; }
                                            loopCnt++;
                                            if (IsStopRequested)
                                            {
                                                if (!loop.IsStopped)
                                                { loop.Stop(); }
                                                return _list;
                                            }
                                        }

                                        // Containers are parsed in brief or detailed mode;
                                        // detailed mode runs its own parallel loop inside this
                                        // one.
                                        foreach (HtmlNode _div in _divResults)
                                        {
                                            var _results = from tag in _div.SelectNodes(".//*") where tag.Id != null && tag.Id.StartsWith("result_") && !tag.Id.Contains("empty") select tag;

                                            if (briefOnly)
                                            { _list.AddRange(DoScrapSubBrief(_results, category)); }

                                            else
                                            { _list.AddRange(DoScrapSubDetail(_results, category)); }
                                        }
                                        if (IsStopRequested && !loop.IsStopped)
                                        { loop.Stop(); }
                                        // Pauses through WaitRandomMax before this thread's next
                                        // page.
                                        WaitRandomMax(10);

                                        // In a do-while, continue jumps to the condition. The
                                        // finally block still counts the attempt, and the loop
                                        // ends once the list has records.
                                        continue;
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.WriteLine(_url, "DoScrapSub");
                                        Debug.WriteLine(e.ToString());
                                    }
                                    finally { cnt++; }
                                } while (_list.Count == 0 && cnt < retryCntMax);

                                return _list;
                            },
                            x =>
                            {
                                lock (_myLock)
                                {
                                    SearchResults.AddRange(x);
                                }
                            });
                
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return SearchResults;
        }

        int GetPageResultNum(ref string url, out int numberPerPage, out int maxPage)
        {
            int result = 0;
            numberPerPage = 0;
            maxPage = MaxPage;
            try
            {
                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");

                HtmlNode body = null;
                body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                result = GetResultNum(body, out numberPerPage, out maxPage);
                int cnt = 0;
                while (numberPerPage == 0 && cnt < retryCntMax)
                {
                    body = htmldoc.Get(url, "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    result = GetResultNum(body, out numberPerPage, out maxPage);
                    cnt++;
                    if (result == 0)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }
                }

                HtmlNode nextLink = body.SelectSingleNode(".//span[@class = \"pagnLink\"]/a[@href]");
                if (nextLink != null)
                {
                    url = HtmlDoc.Decode(nextLink.Attributes["href"].Value);
                    if (!url.StartsWith("http://"))
                    { url = Site + url; }

                    url = url.Replace("&page=2", "");
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Public entry for a body already in hand. It starts a new request through NewRequst and
        /// casts obj to HtmlNode, so any other type throws InvalidCastException.
        /// </summary>
        public override int GetResultNum(object obj)
        {
            NewRequst();
            int numberPerPage, maxPage;
            return this.GetResultNum((HtmlNode)obj, out numberPerPage, out maxPage);
        }

        delegate int funcParseResultNum(string answer, out int numberPerPage);

        /// <summary>
        /// Per-area parsers. Brazil and Mexico map to null, and unlisted areas have no entry;
        /// ParseResultNum reports both cases as unsupported and returns 0.
        /// </summary>
        static IDictionary<Nation, funcParseResultNum> _funcParseResultNum = new Dictionary<Nation, funcParseResultNum>()
        {
            {Nation.UnitedStates, ParseResultNumInEn},
            {Nation.Canada, ParseResultNumInEn},
            {Nation.Brazil, null},
            {Nation.Mexico, null},
            {Nation.UnitedKingdom, ParseResultNumInEn},
            {Nation.Germany, ParseResultNumInDe},
            {Nation.France, ParseResultNumInFr},
            {Nation.Italy, ParseResultNumInIt},
            {Nation.Spain, ParseResultNumInEs},
            {Nation.China, ParseResultNumInCh},
            {Nation.India, ParseResultNumInEn},
            {Nation.Australia, ParseResultNumInEn},
            {Nation.Japan, ParseResultNumInJa}
        };

        /// <summary>
        /// Dispatches on Area and never throws. A parser exception is logged and 0 returned, and
        /// any zero result also logs the text that was parsed.
        /// </summary>
        int ParseResultNum(string answer, out int numberPerPage)
        {
            int result = 0;
            result = numberPerPage = 0;

            try
            {
                if (_funcParseResultNum.ContainsKey(Area) && _funcParseResultNum[Area] != null)
                { result = _funcParseResultNum[Area](answer, out numberPerPage); }

                else
                { Debug.WriteLine(Area.ToString() + "is unsupported!"); }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                if (result == 0)
                { Debug.WriteLine(answer, "ParseResultNum"); }
            }

            return result;
        }

        /// <summary>
        /// Finds the result-count bar and the pagination bar among the page's divs. The count bar
        /// counts only if it has an h2 whose id and class both name an expected value for its
        /// container id. The first such container decides, and an unconfirmed one ends the search
        /// with 0. Its text loses newlines, spaces and commas, so "1-24 of 3,000 results" becomes
        /// "1-24of3000results", which the English parser reads as 3000 results at 24 per page.
        /// </summary>
        int GetResultNum(HtmlNode body, out int numberPerPage, out int maxPage)
        {
            int result = 0;
            numberPerPage = 0;
            maxPage = MaxPage;

            HtmlNodeCollection divs = body.SelectNodes(".//div");

            // Top <number of Subject
            foreach (HtmlNode div in divs)
            {
                // Maps each container id to the h2 ids and classes that confirm it as the count
                // bar, for the topBar and s-result-info-bar layouts.
                var expect = new Dictionary<string, List<string>>()
                {
                    { "topBar", new List<string> { "resultCount" } },
                    { "s-result-info-bar", new List<string> { "s-result-count", "a-size-base" } }
                };
                if (div.Id != null && expect.Keys.Contains(div.Id))
                {
                    bool isResultCount = false;
                    var h2 = from rec in div.SelectNodes(".//h2") where rec.Id != null && expect[div.Id].Any(t => rec.Id == t) select rec;
                    if (h2 != null)
                    {
                        foreach (var ans in h2)
                        {
                            if (ans.Attributes.Contains("class") && expect[div.Id].Any(t => ans.Attributes["class"].Value.Contains(t)))
                            { isResultCount = true; }
                        }
                    }
                    if (!isResultCount)
                    { break; }

                    var answer = div.InnerText.Trim(new char[] { '\n', ',', ' ' }).Replace("\n", "").Replace(" ", "").Replace(",", "");
                    result = this.ParseResultNum(answer, out numberPerPage);

                    break;
                }
            }
            foreach (HtmlNode div in divs)
            {
                if (div.Id != null && div.Id.Equals("pagn"))
                {
                    // The disabled span holds the last page number, so "20" gives maxPage 20. No
                    // span leaves MaxPage. A non-numeric text sets maxPage to 0, because TryParse
                    // writes 0 on failure.
                    HtmlNode _result = div.SelectSingleNode("./span[@class = \"pagnDisabled\"]");
                    if (_result == null)
                    { break; }

                    int.TryParse(HtmlDoc.Decode(_result.InnerText), out maxPage);
                    break;
                }
            }

            // An unread total with a positive maxPage still reports 60 per page. Callers that loop
            // while numberPerPage is 0, such as GetPageResultNum, therefore stop there even though
            // the total is 0.
            if (maxPage > 0 && result == 0)
            {
                // Oops error. 1page / 60manything.
                numberPerPage = 60;
                Debug.WriteLine("Need Error Detection");
            }
            return result;
        }

        /// <summary>
        /// Tolerance in the fit tests. ScrapSubGetListByPice splits a node when its count exceeds
        /// 95% of perPage × maxPage, and ScrapSubGetList keeps a leaf whose count is at most 105%
        /// of it.
        /// </summary>
        double dataLoss = 0.05;

        /// <summary>
        /// Reuses a body the caller already has. Otherwise it downloads url in the site encoding
        /// and throws when nothing usable comes back; every caller catches this.
        /// </summary>
        HtmlNode retreiveBodyWhenNecessary(string url, HtmlNode retreivedBody = null)
        {
            if (retreivedBody == null)
            {
                var _htmldoc = htmldoc.GetAutoEncodingOff(url, base.Encoding, base.Site);
                if(_htmldoc == null || _htmldoc.DocumentNode == null)
                { throw new Exception(); }
                retreivedBody = _htmldoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
            }
            return retreivedBody;
        }

        /// <summary>
        /// Looks for the results layout switcher and returns the link of its second option. It
        /// returns url unchanged when none is found or anything fails, and callers detect success
        /// by comparing the two. In the topBarCol layout, the link is used only when the
        /// highlighted option is the first. In the other layout, the second s-layout-toggle-picker
        /// span is followed whenever it has a link, searching the whole body when no imageToggle
        /// cell exists.
        /// </summary>
        string switchToBriefUrl(string url, HtmlNode retreivedBody = null)
        {
            string newUrl = url;
            try
            {
                HtmlNode body = retreiveBodyWhenNecessary(url, retreivedBody);

                if (body.SelectSingleNode("//div[@class = \"iltgl topBarCol\"]") != null)
                {
                    HtmlNode _mark = body.SelectSingleNode("//div[@class = \"iltgl topBarCol\"]").SelectSingleNode(".//span[@class = \"iltgl2 dkGrey\"]");

                    var divLayoutToggles = body.SelectSingleNode("//div[@class = \"iltgl topBarCol\"]");

                    if (_mark != null && divLayoutToggles.SelectNodes(".//span").IndexOf(_mark) == 0)
                    {
                        HtmlNode _nextFace = divLayoutToggles.SelectSingleNode(".//span[2]/a[@href]");
                        if (_nextFace != null)
                        {
                            newUrl = HtmlDoc.IsUrl(HtmlDoc.Decode(_nextFace.Attributes["href"].Value)) ?
                                HtmlDoc.Decode(_nextFace.Attributes["href"].Value) :
                                this.Site + HtmlDoc.Decode(_nextFace.Attributes["href"].Value);
                        }
                    }
                }
                else
                {
                    var _layoutToggles = body.SelectSingleNode("//td[@class = \"imageToggle\"]") == null ? body.SelectSingleNode("//td[contains(@class , \"imageToggle\")]") : body.SelectSingleNode("//td[@class = \"imageToggle\"]");
                    if (_layoutToggles == null)
                    { _layoutToggles = body; }
                    var spans = _layoutToggles.SelectNodes(".//span[@class = \"s-layout-toggle-picker\"]");
                    if (spans != null && spans.Count >= 2)
                    {
                        var _next = spans[1].SelectSingleNode("./a[@href]");
                        if (_next != null)
                        {
                            newUrl = HtmlDoc.IsUrl(HtmlDoc.Decode(_next.Attributes["href"].Value)) ?
                                HtmlDoc.Decode(_next.Attributes["href"].Value) :
                                this.Site + HtmlDoc.Decode(_next.Attributes["href"].Value);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return newUrl;
        }

        /// <summary>
        /// True when the page contains the captchacharacters input. The result starts true and the
        /// catch is empty, so HTML that fails to load also counts as a check page.
        /// </summary>
        private static bool isRobotCheckPage(string html, string url = "")
        {
            bool result = true;

            HtmlDocument doc = new HtmlDocument();
            try
            {
                doc.LoadHtml(html, null);

                result = doc.DocumentNode.SelectSingleNode(".//input[@id = \"captchacharacters\"]") != null;
            }
            catch { }
            finally { }


            return result;
        }

        #region Provider

        /// <summary>
        /// Returns null when the seller shows no storefront results. Otherwise it loads the
        /// storefront's refinement tree from level 0 down to MaxDepth. Progress calls are
        /// serialised under _myLock because loaders may report from parallel loops, and report must
        /// not be null, since the lambda calls it directly.
        /// </summary>
        public override SiteCategories Division(Provider provider, Action<double> report)
        {
            Uri url;
            if (!this._ProviderExisted(provider, out url))
            { return null; }

            return this.LoadRefinedCategory(url.AbsoluteUri, 0, MaxDepth, (delta) => { lock (_myLock) { report.Invoke(delta); } });
        }

        /// <summary>
        /// Builds the storefront search URL and tries up to ten times to switch it to the alternate
        /// layout. It then fetches the URL and takes a nonzero total as proof that the seller
        /// exists. productsList is resolved against Site, so relative and absolute results both
        /// work.
        /// </summary>
        bool _ProviderExisted(Provider provider, out Uri productsList)
        {
            bool result = false;

            // This runs before the try block, so an Area without a marketplace ID, such as Brazil,
            // throws KeyNotFoundException to the caller.
            string temp1 = string.Format(this._ProviderUrlRoot, MaretPlaceID[Area], provider.Name, provider.Name);
            productsList = null;
            Debug.WriteLine(string.Format("Provider Check:{0}", temp1));
            try
            {
                int _cnt = 0;
                int resultNum = 0;
                string _url = temp1;
                // Request spacing is multiplied by 10 for this check and divided back in finally.
                UserAgent.Interval *= 10;
                // Stops as soon as switchToBriefUrl returns a different URL; after ten unchanged
                // results the original URL is used.
                do
                {
                    temp1 = this.switchToBriefUrl(_url);
                    _cnt++;
                } while (temp1.Equals(_url) && _cnt < 10);

                System.Threading.Thread.Sleep(2000);

                HtmlDocument doc = htmldoc.Get(temp1, "UTF-8", "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");


                int maxPage;

                if (GetResultNum(body, out resultNum, out maxPage) != 0)
                {
                    productsList = new Uri(new Uri(Site), temp1);
                    result = true;
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                // If the multiplication above and this division stop matching, every later request
                // keeps the longer spacing.
                UserAgent.Interval /= 10;
            }
            return result;
        }
        #endregion



        #region main source

        #region Category

        /// <summary>
        /// Builds the same URL as Do, runs DoSearchQuick on a background task and returns true at
        /// once. Records reach the caller only through ProgressChanged, followed by
        /// ProgressChanged(100.0) when the search ends. DoSearchQuick logs its own exceptions, so
        /// the final 100.0 is still reported after a failure.
        /// </summary>
        public override bool DoAsync(Condition cond)
        {
            NewRequst();
            string url = string.Empty;
            string subject = string.Empty;

            if (cond.Keys != null)
            {
                foreach (string key in cond.Keys)
                {
                    subject += key; subject += "+";
                }
            }
            subject = subject.Trim(new char[] { '+' });

            // CondCategory uses cond.Category as a complete URL; CondASin and any other status
            // search for cond.ASIN.
            switch (cond.Status)
            {
                case CondStatus.CondKeys:
                    url = _Query + subject;
                    break;
                case CondStatus.CondCategory:
                    url = cond.Category;
                    break;
                case CondStatus.CondASin:
                default:
                    url = _Query + cond.ASIN;
                    break;
            }
            Task.Factory.StartNew(() => { DoSearchQuick(url, cond.Limit); ProgressChanged(100.0); });

            return true;
        }

        /// <summary>
        /// Synchronous form. Keywords are joined with "+" as in TopX, the URL is chosen by
        /// cond.Status, and up to cond.Limit records are returned; a limit of 0 or less reads the
        /// first page only.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            NewRequst();
            string url = string.Empty;
            string subject = string.Empty;


            if (cond.Keys != null)
            {
                foreach (string key in cond.Keys)
                {
                    subject += key; subject += "+";
                }
            }
            subject = subject.Trim(new char[] { '+' });

            switch (cond.Status)
            {
                case CondStatus.CondKeys:
                    url = _Query + subject;
                    break;
                case CondStatus.CondCategory:
                    url = cond.Category;
                    break;
                case CondStatus.CondASin:
                default:
                    url = _Query + cond.ASIN;
                    break;
            }

            return DoSearchQuick(url, cond.Limit);
        }

        /// <summary>
        /// Builds the top category level from the home page's search dropdown. Each option whose
        /// value is not in _sExceptList for the area becomes an L0 node, whose URL is a
        /// relevance-sorted search on that alias, and each subtree is loaded in parallel. The
        /// dropdown must appear exactly once, or nothing is added. Results are sorted by name,
        /// appended to _Category and optionally exported as XML, and true is returned in every
        /// case.
        /// </summary>
        public override bool LoadCategory()
        {
            NewRequst();
            string url = Site;
            List<SiteCategory> _dir1 = new List<SiteCategory>();
            try
            {
                HtmlDocument doc = htmldoc.GetAutoEncodingOff(url, base.Encoding, "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                var _selects = from @select in body.SelectNodes(".//select") where @select.Id != null && @select.Id.Equals("searchDropdownBox") select @select;

                if (_selects.Count() == 1)
                {
                    var _category = _selects.ToArray()[0].SelectNodes(".//option");
                    double total = 0;
                    // Stop only keeps new options from starting; the current option still runs to
                    // the end.
                    Parallel.ForEach(_category, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(_category.Count, base.MaxDegreeOfParallelism) }, (cat, state) =>
                    {
                        if (IsStopRequested)
                        { state.Stop(); }

                        if (!(_sExceptList.ContainsKey(base.Area) && _sExceptList[base.Area].Contains(cat.Attributes["value"].Value)))
                        {
                            // For the option value "search-alias=books" this yields _Query +
                            // "&url=search-alias=books&Sort=RelevanceRank".
                            string temp1 = _GetSortedUrl((_Query + "&url=" + cat.Attributes["value"].Value), Sort.RelevanceRank);
                            var category = new SiteCategory(_CategoryNodeDoc, "L" + 0);

                            category["name"] = HtmlDoc.Decode(cat.InnerText.Trim());
                            category["url"] = temp1;

                            int _cnt = 0;
                            bool getCategory = false;
                            // Makes up to five attempts while no subcategory is found, and each
                            // attempt downloads the page again through hasLeftNavCategory. A
                            // category with no children therefore costs five downloads. A failed
                            // download leaves _body null, which makes the loader throw inside its
                            // own catch, and the attempt counts as empty.
                            do
                            {
                                getCategory = false;
                                // Each option's deltas are divided by the option count minus one
                                // and added to a shared total under _myLock before the total is
                                // reported.
                                var _subCategories = hasLeftNavCategory(category, out HtmlNode _body) ?
                                    LoadSelectedCategory(_body, (delta) => { lock (_myLock) { total += delta / (_category.Count - 1); } base.ProgressChanged(total); }) :
                                    LoadSubCategoryBody(category["name"], _body, 1, MaxDepth, (delta) => { lock (_myLock) { total += delta / (_category.Count - 1); } base.ProgressChanged(total); });

                                if (_subCategories.Count() > 0)
                                {
                                    foreach (var subCategory in _subCategories)
                                    { category.AppendChild(subCategory); }
                                }

                                else
                                {
                                    _cnt++;
                                    getCategory = true;
                                }

                            } while (getCategory && _cnt < 5);
                            Debug.WriteLine(string.Format("[{0}:({1})] {2}", category["name"], category.Depth, category["url"]));
                            lock (_myLock) { _dir1.Add(category); }
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            // The parallel loop adds nodes in completion order, so sorting restores a stable order
            // by name.
            _dir1.Sort(CompareByCategoryName);

            _Category.Add(_dir1.ToArray());
            // Export is controlled by the Xml and path settings under "amazon.com"; the value must
            // be exactly "True".
            if (Search._setting["amazon.com", "Xml"] == "True")
            { this.CategoryExportXml(Xml, Search._setting["amazon.com", "path"]); }


            return true;
        }

        /// <summary>
        /// Expands a bestseller category into one node per pagination link, each flagged feature
        /// "true" and carrying the parent's name. A page without pagination returns the category
        /// itself, and a failed download returns an empty list.
        /// </summary>
        List<SiteCategory> ScrapFeaturedGetList(SiteCategory category)
        {
            List<SiteCategory> result = new List<SiteCategory>();

            try
            {
                HtmlNode body = htmldoc.Get(category["url"], "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]");
                var paging = body.SelectSingleNode(".//*[@class = \"zg_pagination\"]");

                if (paging != null)
                {
                    var pages = paging.SelectNodes(".//a[@href]");

                    foreach (var page in pages)
                    {
                        var _category = new SiteCategory(_CategoryNodeDoc, "LX");

                        _category["name"] = category["name"];
                        _category["url"] = HtmlDoc.IsUrl(HtmlDoc.Decode(page.Attributes["href"].Value)) ? 
                            HtmlDoc.Decode(page.Attributes["href"].Value) : 
                            this.Site + HtmlDoc.Decode(page.Attributes["href"].Value);

                        _category["feature"] = "true";

                        result.Add(_category);

                    }
                }
                else
                {
                    result.Add(category);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }



            return result;
        }

        /// <summary>
        /// Decides whether one price refinement can be paged through. A node over the limit below
        /// is split through MakePriceCategory; any other is returned as it is. A non-numeric stored
        /// count makes int.Parse throw, and the catch returns an empty list.
        /// </summary>
        List<SiteCategory> ScrapSubGetListByPice(SiteCategory price)
        {
            List<SiteCategory> result = new List<SiteCategory>();
            try
            {
                int numberPerPage = 0;
                int maxPage = MaxPage;
                // The page is always measured for its per-page size. An empty count means the node
                // has not been measured; then the count and the base URL are stored too.
                string _url = price["url"];
                int count = GetPageResultNum(ref _url, out numberPerPage, out maxPage);
                if (price["count"].Length == 0)
                {
                    price["count"] = count.ToString();
                    price["cntPerPage"] = numberPerPage.ToString();
                    price["url"] = _url;
                }

                // Example: 24 per page × 100 pages × 0.95 = 2280; a count of 3000 gets split.
                if (int.Parse(price["count"]) > numberPerPage * maxPage * (1 - dataLoss))
                {
                    result.AddRange(MakePriceCategory(price));
                }
                else
                {
                    Debug.WriteLine(price["url"], string.Format("[{0}:{1}]", price["name"], price["count"]));
                    result.Add(price);
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(price["count"], "Page.Count");
                Debug.WriteLine(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Drills into a leaf too large to page through. The level is read from the node name: "L2"
        /// gives 2, and a name like "LX" parses to 0. One more level of subcategories is loaded
        /// (maxdepth level + 1); if any exist, each is flattened by ScrapSubGetList and the list is
        /// returned at once. Otherwise the price refinements are measured and split, and a page
        /// without them is bisected over the whole range 0 to 1,000,000.
        /// </summary>
        List<SiteCategory> ScrapSubGetListBySubcategory(SiteCategory category, bool briefOnly, bool async = false)
        {
            List<SiteCategory> list = new List<SiteCategory>();

            try
            {
                int level;
                int.TryParse(category.Name.Replace("L", ""), out level);
                var subCategories = LoadSubCategory(category["name"], category["url"], level, level + 1, null);
                if (subCategories != null && subCategories.Count() > 0)
                {
                    foreach (var subCategory in subCategories)
                    {
                        list.AddRange(this.ScrapSubGetList(subCategory, briefOnly, async));
                    }
                    return list;
                }

                // When the page has no left nav, LoadSelectedCategory returns the page itself,
                // which is then measured as a single price node.
                var byPrices = LoadSelectedCategory(category["url"], _sPrice);
                if (byPrices.Count() > 0)
                {
                    foreach (var byPrice in byPrices)
                    {
                        list.AddRange(this.ScrapSubGetListByPice(byPrice));
                    }
                }
                else
                { list.AddRange(MakePriceSubCategory(category, 1000000, 0)); }


                // The subcategory path has already returned, so these jobs cover only price
                // leaves; ScrapSubGetList queues the others itself.
                if (async)
                {
                    foreach (var item in list)
                    {
                        _pool.Enqueue(new Task(delegate { this.DoScrap(item, briefOnly); }));
                    }
                }


            }
            catch (Exception e)
            {
                Debug.WriteLine(category["count"], "Subcategory.Count");
                Debug.WriteLine(category["url"], "Subcategory.Count");
                Debug.WriteLine(e.ToString());
            }

            return list;
        }

        /// <summary>
        /// Flattens a category tree into leaves that can be paged through, queuing a DoScrap job
        /// for each when async is set. A node with children contributes its descendants and itself.
        /// A see-more node contributes the pages behind its link, and a node known to hold 1 to 19
        /// items is kept as it is. Any other leaf is measured, and one with too many results goes
        /// to ScrapSubGetListBySubcategory. A stop request returns an empty list.
        /// </summary>
        List<SiteCategory> ScrapSubGetList(SiteCategory category, bool briefOnly, bool async = true)
        {
            List<SiteCategory> list = new List<SiteCategory>();
            if (IsStopRequested)
            { return list; }
            try
            {
                if (category.SubCategory.Count > 0)
                {
                    foreach (SiteCategory _category in category.SubCategory)
                    {
                        // Children are always listed with the default async = true, whatever this
                        // call was given.
                        list.AddRange(ScrapSubGetList(_category, briefOnly));
                    }

                    list.Add(category);
                    if (async)
                    {
                        _pool.Enqueue(new Task(delegate { DoScrap(category, briefOnly); }));
                    }
                }
                else
                {
                    if (category.isSeemore && category.SubCategory.Count == 0)
                    {
                        // A see-more node without children is filled from its Link at level 0.
                        foreach (var item in LoadSeemoreCategory(category.Link, 0))
                        {
                            list.Add(item);
                            if (async)
                            {
                                _pool.Enqueue(new Task(delegate { DoScrap(item, briefOnly); }));
                            }
                        }
                    }
                    else if (category.Cnt > 0 && category.Cnt < 20)
                    {
                        // A negative per-page size is replaced by the count, so the leaf is
                        // treated as a single page.
                        if (category.CntPerPage < 0)
                            category["cntPerPage"] = category.Cnt.ToString();
                        list.Add(category);
                        if (async)
                        {
                            _pool.Enqueue(new Task(delegate { DoScrap(category, briefOnly); }));
                        }
                    }
                    else
                    {
                        HtmlNode body = htmldoc.Get(category["url"], "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]");
                        int temp1 = 0; int temp2 = 0;
                        ResultNum = GetResultNum(body, out temp1, out temp2);
                        // A page whose total cannot be read is drilled into, like an oversized
                        // one.
                        if (ResultNum == 0)
                        {
                            foreach (SiteCategory _category in ScrapSubGetListBySubcategory(category, briefOnly, async))
                            {
                                list.Add(_category);
                            }
                        }
                        else
                        {
                            // Integer test: fewer than 50 per page and more than 50 pages, such as
                            // 3000 results at 24 per page (125 pages). The alternate layout is
                            // then tried up to three times and re-measured when the URL changes.
                            if (temp1 < 50 && ResultNum / temp1 > 50)
                            {
                                int trycnt = 0;
                                string connectedUrl = category["url"];

                                do
                                {
                                    // The body already fetched is passed in, so no new download is
                                    // needed to find the switcher.
                                    category["url"] = this.switchToBriefUrl(connectedUrl, body);
                                    trycnt++;
                                    if (!category["url"].Equals(connectedUrl))
                                    {
                                        this.ResultNum = GetResultNum(htmldoc.Get(category["url"], "UTF-8", "").DocumentNode.SelectSingleNode("//html[1]//body[1]"), out temp1, out temp2);
                                    }
                                } while (category["url"].Equals(connectedUrl) && trycnt < 3);

                            }

                            // A leaf is kept when its total fits within perPage × maxPage plus 5%.
                            // At 24 per page and 100 pages the limit is 2520, so 2400 results are
                            // kept and 3000 are drilled into.
                            if (ResultNum <= (temp1 * temp2) * (dataLoss + 1))
                            {
                                // The stored count and per-page size are what DoScrap reads to
                                // size its paging.
                                category["count"] = ResultNum.ToString();
                                category["cntPerPage"] = temp1.ToString();
                                list.Add(category);
                                if (async)
                                {
                                    _pool.Enqueue(new Task(delegate { DoScrap(category, briefOnly); }));
                                }
                            }
                            else
                            {
                                Debug.WriteLine(string.Format("Redirect to check sub-category( in {0} )", category["url"]), category["name"]);
                                foreach (SiteCategory _category in ScrapSubGetListBySubcategory(category, briefOnly, async))
                                {
                                    list.Add(_category);
                                }
                            }
                        }

                    }

                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return list;
        }

        #endregion

        #region Scrap

        /// <summary>
        /// Full scrape: each record's details are refreshed from its product page.
        /// </summary>
        public override List<Record> Scrap(SiteCategory category)
        {
            NewRequst();
            return ScrapSub(category, false);
        }

        /// <summary>
        /// Brief scrape: records carry only the ASIN, URL and title read from the list pages.
        /// </summary>
        public List<Record> ScrapAsin(SiteCategory category)
        {
            NewRequst();
            return ScrapSub(category, true);
        }

        /// <summary>
        /// Collects leaves first, then either scrapes them in parallel (sync) or waits for the jobs
        /// on the pool (async: category leaves are queued while listing, bestseller pages here).
        /// In async mode the returned list stays empty, and records arrive through ProgressChanged.
        /// </summary>
        List<Record> ScrapSub(SiteCategory category, bool briefOnly, bool async = true)
        {
            List<Record> result = new List<Record>();
            try
            {
                // Bestseller nodes (feature "true") expand into their pagination pages. Other
                // nodes are flattened into pageable leaves, which also queues their DoScrap jobs.
                List<SiteCategory> list = category["feature"].Equals("true") ? ScrapFeaturedGetList(category) : ScrapSubGetList(category, briefOnly);
                if (list.Count == 0)
                {
                    Debug.WriteLine(category["url"], "ScrapSub");
                    return result;
                }

                foreach (SiteCategory item in list)
                { Debug.WriteLine(item["url"], item["name"] + item["range"]); }

                if (!async)
                {
                    // Synchronous mode scrapes leaves concurrently and gathers every record into
                    // result under _myLock.
                    Parallel.ForEach(list, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(list.Count(), base.MaxDegreeOfParallelism) }, (sub, state) =>
                    {
                        var records = category["feature"].Equals("true") ? DoScrapFeaturedList(sub, briefOnly) : DoScrap(sub, briefOnly);
                        lock (_myLock) { result.AddRange(records); }
                        GC.Collect();
                        if (IsStopRequested && !state.IsStopped)
                        { state.Stop(); }
                    });
                }
                else
                {
                    // Bestseller pages are queued here because ScrapFeaturedGetList, unlike
                    // ScrapSubGetList, queues nothing.
                    if (category["feature"].Equals("true"))
                    {
                        foreach (SiteCategory item in list)
                        { _pool.Enqueue(new Task(delegate { DoScrapFeaturedList(item, briefOnly); })); }
                    }
                    // Blocks on the pool, so this call returns only after the queued jobs have
                    // run.
                    _pool.Wait();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// True when the heading starts with one of the area's department labels. Brazil's label is
        /// empty, and every string starts with the empty string, so every heading matches there. An
        /// area with no entry throws KeyNotFoundException.
        /// </summary>
        bool _chkIsDepartment(string name)
        {
            bool result = false;

            foreach (string depart in _sDepartment[Area])
            {
                if (name.StartsWith(depart))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        string GetUrl(string category) { return _Query + "&url=search-alias=" + category; }

        IDictionary<string, string> GetSortByTags(string url)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                HtmlDocument doc = htmldoc.Get(ref url, base.Encoding, "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }

                HtmlNode sortBy = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectSingleNode(".//select[@class = \"sortByDropdown\"]");
                if (sortBy != null)
                {
                    foreach (HtmlNode option in sortBy.SelectNodes(".//option"))
                    { result.Add(HtmlDoc.Decode(option.InnerText), option.Attributes["value"].Value); }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Sort keyword for each order: high = true gives the plain keyword, and false gives the
        /// same keyword with a leading "-".
        /// </summary>
        static IDictionary<Sort, IDictionary<bool, string>> dicSortKeyword = new Dictionary<Sort, IDictionary<bool, string>>()
        {
            { Sort.RelevanceRank, new Dictionary<bool, string>(){{true, "RelevanceRank"}, {false, "-RelevanceRank"}}},
            { Sort.ReviewRank, new Dictionary<bool, string>(){{true, "ReviewRank"}, {false, "-ReviewRank"}}},
            { Sort.Price, new Dictionary<bool, string>(){{true, "Price"}, {false, "-Price"}}},
            { Sort.ReleaseDate, new Dictionary<bool, string>(){{true, "ReleaseDate"}, {false, "-ReleaseDate"}}},
            { Sort.SalesRank, new Dictionary<bool, string>(){{true, "SalesRank"}, {false, "-SalesRank"}}}
        };

        /// <summary>
        /// Replaces an existing sort parameter or appends "&amp;Sort=" with the keyword:
        /// ".../s?x=1" with RelevanceRank becomes ".../s?x=1&amp;Sort=RelevanceRank". The match is
        /// searched in a lowercased copy. If the keyword lookup throws, the lowercased URL is
        /// returned.
        /// </summary>
        string _GetSortedUrl(string url, Sort sort, bool high = true)
        {
            string result = url.ToLower();
            try
            {
                Regex _sort = new Regex("sort=[\\-a-zA-Z]+");
                Match _match = _sort.Match(url.ToLower());
                if (_match.Success)
                { result = url.Replace(_match.Value, "Sort=" + dicSortKeyword[sort][high]); }

                else
                { result = url + "&Sort=" + dicSortKeyword[sort][high]; }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Dropdown names that differ from the left-nav heading for the same department in some
        /// areas. LoadSubCategoryBody swaps the name before matching headings, so "VHS" in the
        /// United Kingdom becomes "Video".
        /// </summary>
        static readonly IDictionary<string, IDictionary<Nation, string>> _sReplaceCategoryName = new Dictionary<string, IDictionary<Nation, string>>()
        {
            { "MP3 ミュージック", new Dictionary<Nation, string>(){{Nation.Japan, "MP3ダウンロード"}}},
            { "MP3 Music", new Dictionary<Nation, string>(){{Nation.UnitedStates,  "MP3 Downloads"}, {Nation.UnitedKingdom, "MP3 Downloads"}}},
            { "VHS", new Dictionary<Nation, string>(){{Nation.UnitedKingdom, "Video"}, {Nation.Canada, "Video"}}},
            {"Englische Bücher", new Dictionary<Nation, string>(){{Nation.Germany,  "Fremdsprachige Bücher"}}},
            {"Applicazioni per Android", new Dictionary<Nation, string>(){{Nation.Italy,  "App per Android"}}}
        };

        /// <summary>
        /// Dropdown option values that LoadCategory skips, per area.
        /// </summary>
        static readonly IDictionary<Nation, List<string>> _sExceptList = new Dictionary<Nation, List<string>>()
        {
            {Nation.Japan, new List<string>{"search-alias=instant-video", "search-alias=aps", "search-alias=digital-music"}},
            {Nation.UnitedStates , new List<string>{"search-alias=instant-video", "search-alias=aps", "search-alias=digital-music"}},
            {Nation.UnitedKingdom, new List<string>{"search-alias=instant-video", "search-alias=aps", "search-alias=digital-music"}},
            {Nation.Germany, new List<string>{"search-alias=instant-video", "search-alias=aps", "search-alias=digital-music", "search-alias=baby"}},
            {Nation.France, new List<string>{ "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music"}},
            {Nation.Italy, new List<string>{ "search-alias=aps", "search-alias=digital-music" }},
            {Nation.Canada, new List<string>{ "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music", "search-alias=tools" }},
            {Nation.Brazil, new List<string>{ "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" } },
            {Nation.China, new List<string>{ "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" }},
            {Nation.India, new List<string>{ "search-alias=instant-video", "search-alias=aps", "search-alias=digital-music" } },
            {Nation.Spain, new List<string>{"search-alias=instant-video", "search-alias=aps", "search-alias=digital-music"}},
            {Nation.Mexico, new List<string>{"search-alias=aps" }},
            {Nation.Australia, new List<string>{"search-alias=aps" }}
        };

        /// <summary>
        /// Item attributes that may hold the ASIN, checked in this order.
        /// </summary>
        static readonly IList<string> _sAsinPropertyList = new List<string>() { "name", "data-asin" };

        /// <summary>
        /// Localised heading of the price refinement list, passed to LoadSelectedCategory. Mexico,
        /// Australia and Netherlands have no entry, so their lookup fails inside the try and yields
        /// an empty list.
        /// </summary>
        static readonly IDictionary<Nation, string> _sPrice = new Dictionary<Nation, string>()
        {
            {Nation.Japan, "価格"}, {Nation.UnitedStates, "Price"}, {Nation.Brazil, "Preço"}, {Nation.Canada, "Price"}, {Nation.France, "Prix"}, {Nation.China, "价格"}, {Nation.Germany, "Preis"}, {Nation.Italy, "Prezzo"}, {Nation.Spain, "Precio"}, {Nation.UnitedKingdom, "Price"}, {Nation.India, "Price"}
        };

        /// <summary>
        /// Localised prefixes that mark a refinement heading as the department list, read by
        /// _chkIsDepartment.
        /// </summary>
        static readonly IDictionary<Nation, List<string>> _sDepartment = new Dictionary<Nation, List<string>>()
        {
            {Nation.Japan, new List<string>{"カテゴリー"}},
            {Nation.UnitedStates, new List<string>{"Department"}},
            {Nation.Brazil, new List<string>{""}},
            {Nation.Canada, new List<string>{"Department"}},
            {Nation.France, new List<string>{ "Boutique", "Par catégorie"}},
            {Nation.China, new List<string>{ "类别" }},
            {Nation.Germany, new List<string>{"Kategorie"}},
            {Nation.Italy, new List<string>{"Categorie", "Dipartimenti" }},
            {Nation.Spain, new List<string>{"Departamento"}},
            {Nation.UnitedKingdom, new List<string>{"Department"}},
            {Nation.India, new List<string>{"Department"}}
        };

        /// <summary>
        /// Narrowest price range MakePriceSubCategory will still split, in the units of the price
        /// parameters. A narrower range is kept even if it holds more results than can be paged.
        /// </summary>
        static readonly IDictionary<Nation, double> _sPriceInterval = new Dictionary<Nation, double>()
        {
            {Nation.Japan, 1.0}, {Nation.UnitedStates, 0.1}, {Nation.Brazil, 0.2}, {Nation.Canada, 0.1}, {Nation.France, 0.1}, {Nation.China, 0.5}, {Nation.Germany, 0.1}, {Nation.Italy, 0.1}, {Nation.Spain, 0.1}, {Nation.UnitedKingdom, 0.1}, {Nation.India, 2.0}
        };

        /// <summary> 各国のマーケットプレイスIDの格納先 </summary>
        public static IDictionary<Nation, string> MaretPlaceID = 
            new Dictionary<Nation, string>(){
                {Nation.UnitedStates, "ATVPDKIKX0DER"},
                {Nation.Canada, "A2EUQ1WTGCTBG2"},
                {Nation.Germany, "A1PA6795UKMFR9"},
                {Nation.Spain, "A1RKKUPIHCS9HS"},
                {Nation.France, "A13V1IB3VIYZZH"},
                {Nation.India, "A21TJRUUN4KGV"},
                {Nation.Italy, "APJ6JRA9NG5V4"},
                {Nation.UnitedKingdom, "A1F83G8C2ARO7P"},
                {Nation.Japan, "A1VC38T7YXB528"},
                {Nation.China, "AAHKV2X7AFYLW"}
            };

        /// <summary>
        /// Site roots, all with the http scheme. JudgeArea compares URL prefixes and GetAreaFromUrl
        /// compares hosts against these values.
        /// </summary>
        static readonly IDictionary<Nation, string> _sSite = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, @"http://www.amazon.com"},
            {Nation.Canada, @"http://www.amazon.ca"},
            {Nation.Brazil, @"http://www.amazon.com.br"},
            {Nation.Mexico, @"http://www.amazon.com.mx"},
            {Nation.UnitedKingdom , @"http://www.amazon.co.uk"},
            {Nation.Germany, @"http://www.amazon.de"},
            {Nation.France, @"http://www.amazon.fr"},
            {Nation.Italy, @"http://www.amazon.it"},
            {Nation.Spain, @"http://www.amazon.es"},
            {Nation.China, @"http://www.amazon.cn"},
            {Nation.India, @"http://www.amazon.in"},
            {Nation.Netherlands, @"http://www.amazon.nl"},
            {Nation.Australia, @"http://www.amazon.com.au"},
            {Nation.Japan, @"http://www.amazon.co.jp"}
        };
        /// <summary>
        /// Page encoding per area, used by fetches that pass base.Encoding; many fetches in this
        /// class pass "UTF-8" directly instead.
        /// </summary>
        static readonly IDictionary<Nation, string> _sEncoding = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates , "UTF-8"},
            {Nation.Canada, "ISO-8859-15"},
            {Nation.Brazil, "ISO-8859-1"},
            {Nation.Mexico, "ISO-8859-1"},
            {Nation.UnitedKingdom , "ISO-8859-1"},
            {Nation.Germany, "ISO-8859-15"},
            {Nation.France, "ISO-8859-15"},
            {Nation.Italy, "ISO-8859-15"},
            {Nation.Spain, "ISO-8859-15"},
            {Nation.China, "UTF-8"},
            {Nation.India, "UTF-8"},
            {Nation.Australia, "ISO-8859-1"},
            { Nation.Japan, "UTF-8"}
        };


        /// <summary>
        /// Autocomplete host per area, used by SEO_Endpoint.
        /// </summary>
        static readonly IDictionary<Nation, string> seo_hosts = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, @"http://completion.amazon.com"},
            {Nation.Canada, @"http://completion.amazon.ca"},
            {Nation.Brazil, @"http://completion.amazon.com.br"},
            {Nation.Mexico, @"http://completion.amazon.com.mx"},
            {Nation.UnitedKingdom , @"http://completion.amazon.co.uk"},
            {Nation.Germany, @"http://completion.amazon.de"},
            {Nation.France, @"http://completion.amazon.fr"},
            {Nation.Italy, @"http://completion.amazon.it"},
            {Nation.Spain, @"http://completion.amazon.es"},
            {Nation.China, @"http://completion.amazon.cn"},
            {Nation.India, @"http://completion.amazon.in"},
            {Nation.Netherlands, @"http://completion.amazon.nl"},
            {Nation.Australia, @"http://completion.amazon.com.au"},
            {Nation.Japan, @"http://completion.amazon.co.jp"}
        };

        /// <summary>
        /// Two-letter area codes. The static constructor builds SupportAreaRev from them, so each
        /// Nation may appear only once.
        /// </summary>
        public static readonly IDictionary<string, Nation> SupportArea = new Dictionary<string, Nation>()
        {
            {"US", Nation.UnitedStates}, {"JP", Nation.Japan}, {"UK", Nation.UnitedKingdom}, {"DE", Nation.Germany}, {"FR", Nation.France}, {"CA", Nation.Canada}, {"IT", Nation.Italy}, {"BR", Nation.Brazil}, {"CN", Nation.China}
        };
        /// <summary>
        /// Sitemap file name per area.
        /// </summary>
        public static readonly IDictionary<Nation, string> DefaultSitemap = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, "us.xml"},
            {Nation.Canada, "ca.xml"},
            {Nation.Brazil, "br.xml"},
            {Nation.Mexico, "mx.xml"},
            {Nation.UnitedKingdom , "uk.xml"},
            {Nation.Germany, "de.xml"},
            {Nation.France, "fr.xml"},
            {Nation.Italy, "it.xml"},
            {Nation.Spain, "es.xml"},
            {Nation.China, "cn.xml"},
            {Nation.India, "in.xml"},
            {Nation.Australia, "au.xml"},
            {Nation.Japan, "jp.xml"},
            {Nation.Netherlands, "nl.xml"}
        };

        /// <summary>
        /// Inverse of SupportArea, filled by the static constructor, so Nation.Japan maps to "JP".
        /// </summary>
        public static readonly IDictionary<Nation, string> SupportAreaRev = new Dictionary<Nation, string>();

        #region main source

        /// <summary>
        /// Downloads the page as Shift-JIS and yields the text between "/dp/" and the next "/" for
        /// each match, so "/dp/ABC123/" gives "ABC123". As an iterator, it downloads nothing until
        /// enumeration starts and downloads again on each enumeration. An ASIN linked several times
        /// is yielded each time.
        /// </summary>
        private IEnumerable<string> _ScrapeWishList(string urlToScrape)
        {
            string answer;
            htmldoc.DownloadHtml(urlToScrape, "SHIFT-JIS", out answer);
            var idMatches = Regex.Matches(answer, Amazon.WishListRegex);
            foreach (Match idMatch in idMatches)
            {
                string asin = idMatch.Groups[1].Value;
                yield return asin;
            }
        }
        
        #region RecomendedLink
        /// <summary>
        /// Turns the li items of a ul into categories at the given level. A text-only anchor
        /// becomes a category whose subtree is fetched from its URL. An anchor whose first span is
        /// a refinement link takes its subtree from a nested ul when the li has one, otherwise from
        /// its URL. A "refinementLink seeMore" anchor becomes a see-more node filled from
        /// LoadSeemoreCategory. Each li is worth 100 / (number of li) of progress, so with four
        /// items a childless one reports 25.
        /// </summary>
        private List<SiteCategory> LoadSubCategoryUlInner(HtmlNode ul, int level, Action<double> report)
        {
            SiteCategories _list = new SiteCategories();
            try
            {
                foreach (HtmlNode li in ul.SelectNodes("./li"))
                {
                    var _ul_second = li.SelectSingleNode("./ul[1]");

                    var _a = li.SelectSingleNode("./a[1]");

                    if (_a != null)
                    {
                        // Attribute Only
                        if (_a.ChildNodes.Count == 1)
                        {
                            string url = HtmlDoc.IsUrl(HtmlDoc.Decode(_a.Attributes["href"].Value)) ?
                                HtmlDoc.Decode(_a.Attributes["href"].Value) :
                                this.Site +
                                HtmlDoc.Decode(_a.Attributes["href"].Value);

                            var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());

                            string temp1 = HtmlDoc.Decode(_a.InnerText.Trim());
                            // GetCategoryCount takes the text by ref; whatever it leaves in temp1
                            // is trimmed into the name.
                            category["count"] = GetCategoryCount(ref temp1);
                            category["name"] = temp1.Trim();
                            category["url"] = url;

                            var _categories = LoadSubCategory(category["name"], category["url"], level + 1, MaxDepth, (delta) => { if (report != null)report.Invoke(delta / (ul.SelectNodes("./li").Count())); });

                            if (_categories.Count() > 0)
                            {
                                foreach (var _category in _categories)
                                { category.AppendChild(_category); }
                            }

                            else
                            { if (report != null)report.Invoke(100.0 / (ul.SelectNodes("./li").Count())); }

                            _list.Add(category);
                        }
                        else
                        {
                            // Find Link
                            if (_a.SelectSingleNode("./span[1]") != null && _a.SelectSingleNode("./span[1]").Attributes["class"] != null)
                            {
                                if (_a.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("refinementLink")
                                    || _a.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("boldRefinementLink")
                                    || _a.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("childRefinementLink"))
                                {
                                    string url = HtmlDoc.IsUrl(HtmlDoc.Decode(_a.Attributes["href"].Value)) ?
                                        HtmlDoc.Decode(_a.Attributes["href"].Value) :
                                        this.Site + HtmlDoc.Decode(_a.Attributes["href"].Value);

                                    var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
                                    string temp1 = HtmlDoc.Decode(_a.InnerText.Trim());
                                    category["count"] = GetCategoryCount(ref temp1);
                                    category["name"] = temp1.Trim();
                                    category["url"] = url;

                                    var _categories = _ul_second == null ?
                                        LoadSubCategory(category["name"], category["url"], level + 1, MaxDepth, (delta) => { if (report != null)report.Invoke(delta / (ul.SelectNodes("./li").Count())); })
                                        : LoadSubCategoryUl(_ul_second, category["name"], level + 1, (delta) => { if (report != null)report.Invoke(delta / (ul.SelectNodes("./li").Count())); });

                                    if (_categories.Count() > 0)
                                    {
                                        foreach (var _category in _categories)
                                        { category.AppendChild(_category); }
                                    }

                                    else
                                    { if (report != null)report.Invoke(100.0 / (ul.SelectNodes("./li").Count())); }

                                    _list.Add(category);
                                    // Skips the see-more test for an anchor already taken as a
                                    // category.
                                    continue;
                                }
                            }

                            if (_a.SelectSingleNode(".//*[@class =\"refinementLink seeMore\"]") != null)
                            {
                                string url = HtmlDoc.IsUrl(HtmlDoc.Decode(_a.Attributes["href"].Value)) ?
                                    HtmlDoc.Decode(_a.Attributes["href"].Value) :
                                    this.Site + HtmlDoc.Decode(_a.Attributes["href"].Value);

                                var seemore = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());

                                seemore["url"] = url;
                                seemore.isSeemore = true;

                                // The see-more node has no name of its own; its children come from
                                // the see-more pages at level + 1.
                                foreach (var _seemore in LoadSeemoreCategory(url, level + 1))
                                { seemore.AppendChild(_seemore); }

                                _list.Add(seemore);
                            }
                        }
                    }

                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _list;
        }

        /// <summary>
        /// Works like LoadSubCategoryUlInner, except that items are taken only once a gate opens at
        /// the item matching categoryName, so entries above it are skipped. A ul with class "root"
        /// is first narrowed to the nested list under the anchor naming the category, or to its
        /// first li, with the gate already open. exceptCnt counts anchors that produced nothing and
        /// is subtracted in the progress divisor, so later items carry a larger share.
        /// </summary>
        private List<SiteCategory> LoadSubCategoryUl(HtmlNode ul, string categoryName, int level, Action<double> report)
        {
            SiteCategories _list = new SiteCategories();
            bool titleCategory = false;
            int exceptCnt = 0;

            if (ul.Attributes["class"] != null && ul.Attributes["class"].Value.Equals("root"))
            {
                var _as = from t in ul.SelectNodes(".//a") where HtmlDoc.Decode(t.InnerText).Contains(categoryName) select t;
                if (_as != null && _as.Count() > 0 && _as.First().ParentNode.SelectSingleNode("./ul") != null)
                {
                    ul = _as.First().ParentNode.SelectSingleNode("./ul");
                }
                else
                {
                    ul = ul.SelectSingleNode("./li");
                }

                titleCategory = true;
            }

            foreach (HtmlNode li in ul.SelectNodes("./li"))
            {
                // Expander items are never categories.
                if (li.Attributes.Contains("class") && li.Attributes["class"].Value.Equals("shoppingEngineExpand"))
                { continue; }

                if (!titleCategory)
                {
                    // The gate opens on an empty name, or when either text contains the other, as
                    // with the name "Books" and the item "Books (120)".
                    if (categoryName.Equals(string.Empty) || HtmlDoc.Decode(li.InnerText.Trim()).Contains(categoryName) || categoryName.Contains(HtmlDoc.Decode(li.InnerText.Trim())))
                    {

                        titleCategory = true;
                    }
                }

                // A compound name opens the gate on either of its first two parts: "Toys & Games"
                // splits into "Toys " and " Games", and an item containing either one matches.
                if (categoryName.Contains("・") || categoryName.Contains("＆") || categoryName.Contains("&") || categoryName.Contains(","))
                {
                    string[] temp1 = categoryName.Split(new string[] { "・", "＆", "&", "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (!titleCategory && (HtmlDoc.Decode(li.InnerText.Trim()).Contains(temp1[0])
                        || HtmlDoc.Decode(li.InnerText.Trim()).Contains(temp1[1])))
                    { titleCategory = true; }
                }
                else if (Area == Nation.China && categoryName.Contains("\\") || categoryName.Contains("/"))
                {
                    string[] temp1 = categoryName.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);
                    if (!titleCategory && (HtmlDoc.Decode(li.InnerText.Trim()).Contains(temp1[0])
                        || HtmlDoc.Decode(li.InnerText.Trim()).Contains(temp1[1])))
                    { titleCategory = true; }
                }
                else
                {
                    // With no name match, the first item carrying a plain refinementLink span
                    // opens the gate.
                    if (!titleCategory)
                    { titleCategory = li.SelectSingleNode(".//span[@class =\"refinementLink\"]") != null; }
                }

                HtmlNode _ul_second = li.SelectSingleNode("./ul[1]");
                HtmlNode _a = li.SelectSingleNode("./a[1]");
                if (titleCategory)
                {
                    if (_a != null)
                    {
                        // Attribute Only
                        if (_a.ChildNodes.Count == 1)
                        {
                            string url = HtmlDoc.IsUrl(HtmlDoc.Decode(_a.Attributes["href"].Value)) ?
                                HtmlDoc.Decode(_a.Attributes["href"].Value) :
                                this.Site +
                                HtmlDoc.Decode(_a.Attributes["href"].Value);

                            var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());

                            string temp1 = HtmlDoc.Decode(_a.InnerText.Trim());
                            category["count"] = GetCategoryCount(ref temp1);
                            category["name"] = temp1.Trim();
                            category["url"] = url;

                            var _categories = LoadSubCategory(category["name"], category["url"], level + 1, MaxDepth, (delta) => { if (report != null)report.Invoke(delta / (ul.SelectNodes("./li").Count() - exceptCnt)); });

                            if (_categories.Count() > 0)
                            {
                                foreach (var _category in _categories)
                                { category.AppendChild(_category); }
                            }
                            else
                            { if (report != null)report.Invoke(100.0 / (ul.SelectNodes("./li").Count() - exceptCnt)); }

                            _list.Add(category);
                        }
                        else
                        {
                            // Find Link
                            if (_a.SelectSingleNode("./span[1]") != null && _a.SelectSingleNode("./span[1]").Attributes["class"] != null)
                            {
                                if (_a.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("refinementLink")
                                    || _a.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("boldRefinementLink")
                                    || _a.SelectSingleNode("./span[1]").Attributes["class"].Value.Equals("childRefinementLink"))
                                {
                                    string url = HtmlDoc.IsUrl(_a.Attributes["href"].Value) ?
                                        HtmlDoc.Decode(_a.Attributes["href"].Value) : this.Site + HtmlDoc.Decode(_a.Attributes["href"].Value);
                                    var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());

                                    string temp1 = HtmlDoc.Decode(_a.InnerText.Trim());
                                    category["count"] = GetCategoryCount(ref temp1);
                                    category["name"] = temp1.Trim();
                                    category["url"] = url;

                                    var _categories = _ul_second == null ?
                                            LoadSubCategory(category["name"], category["url"], level + 1, MaxDepth, (delta) => { if (report != null)report.Invoke(delta / (ul.SelectNodes("./li").Count() - exceptCnt)); })
                                            : LoadSubCategoryUl(_ul_second, category["name"], level + 1, (delta) => { if (report != null)report.Invoke(delta / (ul.SelectNodes("./li").Count() - exceptCnt)); });

                                    if (_categories.Count() > 0)
                                    {
                                        foreach (var _category in _categories)
                                        { category.AppendChild(_category); }
                                    }
                                    else
                                    { if (report != null)report.Invoke(100.0 / (ul.SelectNodes("./li").Count() - exceptCnt)); }

                                    _list.Add(category);
                                    continue;
                                }
                            }

                            if (_a.SelectSingleNode(".//*[@class =\"refinementLink seeMore\"]") != null)
                            {
                                string url = HtmlDoc.IsUrl(HtmlDoc.Decode(_a.Attributes["href"].Value)) ?
                                    HtmlDoc.Decode(_a.Attributes["href"].Value) : this.Site + HtmlDoc.Decode(_a.Attributes["href"].Value);

                                var seemore = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());

                                seemore["url"] = url;
                                seemore.isSeemore = true;

                                foreach (var _seemore in LoadSeemoreCategory(url, level + 1))
                                { seemore.AppendChild(_seemore); }

                                _list.Add(seemore);
                            }
                            else
                            { exceptCnt++; }
                        }
                    }
                }
            }

            return _list;
        }
        
        /// <summary>
        /// Builds the bestseller subtree of one ul in parallel. Each li whose anchor has a single
        /// child node becomes a feature-flagged category at the given level, with its own subtree
        /// loaded from its URL; other items are ignored. An exception in any item ends the loop
        /// with an AggregateException, which is logged, and list keeps what was added before.
        /// </summary>
        List<SiteCategory> LoadSubFeaturedCategoryUl(HtmlNode ul, string categoryName, int level, Action<double> report)
        {
            List<SiteCategory> list = new List<SiteCategory>();
            try
            {
                if (ul.SelectNodes("./li") == null || ul.SelectNodes("./li").Count == 0)
                { return list; }
                Parallel.ForEach(ul.SelectNodes("./li"), new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(base.MaxDegreeOfParallelism, ul.SelectNodes("./li").Count()) }, (li, stat) =>
                 {
                     // Stop only keeps new items from starting; this item still runs.
                     if (IsStopRequested)
                     {
                         if (!stat.IsStopped)
                         {
                             stat.Stop();
                         }
                     }



                     HtmlNode _a = li.SelectSingleNode("./a[1]");

                     // Attribute Only
                     if (_a.ChildNodes.Count == 1)
                     {
                         string url = HtmlDoc.IsUrl(HtmlDoc.Decode(_a.Attributes["href"].Value)) ?
                             HtmlDoc.Decode(_a.Attributes["href"].Value) :
                             this.Site +
                             HtmlDoc.Decode(_a.Attributes["href"].Value);

                         var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());

                         string temp1 = HtmlDoc.Decode(_a.InnerText.Trim());
                         category["count"] = GetCategoryCount(ref temp1);

                         category["name"] = temp1.Trim();
                         category["url"] = url;
                         category["feature"] = "true";

                         var _categories = 
                                LoadSubFeaturedCategory("", category["url"], level + 1, MaxDepth, (delta) => { if (report != null)report.Invoke(delta / (ul.SelectNodes("./li").Count())); });

                         if (_categories.Count() > 0)
                         {
                             foreach (var _category in _categories)
                             { category.AppendChild(_category); }
                         }
                         else
                         { if (report != null)report.Invoke(100.0 / (ul.SelectNodes("./li").Count())); }

                         lock (_myLock) { list.Add(category); }
                         Debug.WriteLine(string.Format("[{0}:({1})] {2}", category["name"], category.Depth, category["url"]));

                     }
                 });
                
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return list;
        }

        /// <summary>
        /// On a bestseller page, the current node is marked zg_selected inside zg_browseRoot. The
        /// list of its children is the next element after the selected item's parent, skipping any
        /// text nodes between them. Pages without these markers yield nothing.
        /// </summary>
        IEnumerable<SiteCategory> LoadSubFeaturedCategory(string categoryName, string url, int level, int maxdepth, Action<double> report)
        {
            List<SiteCategory> _list = new List<SiteCategory>();
            if ((maxdepth > 0 && level + 1 > maxdepth) || IsStopRequested)
            { return _list; }
            try
            {
                HtmlDocument doc = htmldoc.GetAutoEncodingOff(url, base.Encoding, "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                var departments = body.SelectSingleNode(".//*[@id =\"zg_browseRoot\"]");
                if (departments != null)
                {
                    var department = departments.SelectSingleNode(".//*[@class = \"zg_selected\"]");
                    if (department != null)
                    {
                        if (department.ParentNode != null && department.ParentNode.NextSibling != null)
                        {
                            HtmlNode _sibling = department.ParentNode.NextSibling;
                            while (_sibling.NodeType != HtmlNodeType.Element)
                            {
                                _sibling = _sibling.NextSibling;
                                if (_sibling == null)
                                { break; }
                            }
                            if (_sibling != null)
                            { _list.AddRange(LoadSubFeaturedCategoryUl(_sibling, categoryName, level, (delta) => { if (report != null)report.Invoke(delta); })); }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _list;
        }

        /// <summary>
        /// Builds the bestseller tree. Each zg_tabs link becomes an L0 node with its subtree loaded
        /// in parallel, then the nodes are sorted by name and appended to _FeaturedCategory. It
        /// returns false in every case.
        /// </summary>
        public override bool LoadFeaturedCategory(Condition cond)
        {
            string url = Site + _sFeaturedList;
            List<SiteCategory> _dir1 = new List<SiteCategory>();
            try
            {
                NewRequst();
                HtmlDocument doc = htmldoc.GetAutoEncodingOff(url, base.Encoding, "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }

                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                var cateLinks = body.SelectSingleNode(".//div[@id = \"zg_tabs\"]");

                if (cateLinks != null && cateLinks.SelectNodes(".//a[@href]") != null)
                {

                    double total = 0;
                    HtmlNodeCollection _s = cateLinks.SelectNodes(".//a[@href]");
                    Parallel.ForEach(_s, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(base.MaxDegreeOfParallelism, _s.Count()) }, (d, stat) =>
                      {
                          var category = new SiteCategory(_CategoryNodeDoc, "L0");

                          category["name"] = HtmlDoc.Decode(d.InnerText.Trim()).Trim();
                          category["url"] = HtmlDoc.IsUrl(d.Attributes["href"].Value) ? d.Attributes["href"].Value : Site + d.Attributes["href"].Value;

                          // Each tab adds its deltas, divided by the tab count, to a shared total
                          // under _myLock.
                          var _categories = LoadSubFeaturedCategory("", category["url"], 1, MaxDepth, (delta) => { lock (_myLock) { total += delta / _s.Count(); } base.ProgressChanged(total); });

                          if (_categories.Count() > 0)
                          {
                              foreach (var _category in _categories)
                              { category.AppendChild(_category); }
                          }
                          Debug.WriteLine(string.Format("[{0}:({1})] {2}", category["name"], category.Depth, category["url"]));
                          lock (_myLock) { _dir1.Add(category); }
                      });
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            _dir1.Sort(CompareByCategoryName);

            _FeaturedCategory.Add(_dir1.ToArray());
            return false;
        }
        #endregion


        #region For Multi Areas

        /**********  Parse Number of Subject *************/
        static int ParseResultNumInJa(string answer, out int numberPerPage)
        {
            // The text arrives without spaces, commas or newlines, and four forms are tried in
            // order. "検索結果3000件中1-24件" splits into 3000, 1 and 24, giving 3000 results at 24 per
            // page. The "件から…件までを表示" form is split the same way. "N件の検索結果を表示" and "N件の結果" give N
            // for both values. Unrecognised text returns 0.
            int result = 0;
            numberPerPage = result = 0;
            try
            {
                Match ret1 = Regex.Match(answer.ToLower(), "検索結果[0-9 ]*件中[0-9 ]*-[0-9 ]*件");
                Match ret2 = Regex.Match(answer.ToLower(), "[0-9 ]*件の検索結果を表示");
                Match ret3 = Regex.Match(answer.ToLower(), "[0-9 ]*件の結果");
                if (ret1.Success)
                {
                    string[] answers = answer.Split(new string[] { "検索結果", "件中", "-", "件" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[0]);
                    numberPerPage = int.Parse(answers[2]) - (int.Parse(answers[1]) - 1);

                }
                else if (answer.Contains("から") && answer.Contains("まで"))
                {
                    string[] answers = answer.Split(new string[] { "検索結果", "件中", "件から", "件までを表示" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[0]);
                    numberPerPage = int.Parse(answers[2]) - (int.Parse(answers[1]) - 1);
                }
                else if (ret2.Success)
                {
                    string[] answers = ret2.Value.Split(new string[] { "件の検索結果を表示" }, StringSplitOptions.RemoveEmptyEntries);
                    numberPerPage = result = int.Parse(answers[0]);

                }
                else if (ret3.Success)
                {
                    string[] answers3 = ret3.Value.Split(new string[] { "件の結果" }, StringSplitOptions.RemoveEmptyEntries);
                    numberPerPage = result = int.Parse(answers3[0]);
                }


            }
            catch (Exception e) { Debug.WriteLine(e.ToString()); }
            return result;
        }

        /// <summary>
        /// Reads "A-BofNresults". "1-24of3000results" gives 3000 results and 24 - (1 - 1) = 24 per
        /// page; "49-72of3000results" also gives 24. A "+" after the total multiplies it by 1000,
        /// so "1-16of100+results" gives 100000. "Nresults" alone gives N for both values, and text
        /// starting "oneresult" or "1result" gives 1.
        /// </summary>
        static int ParseResultNumInEn(string answer, out int numberPerPage)
        {
            int result = 0;
            numberPerPage = result = 0;
            try
            {
                Match ret1 = Regex.Match(answer.ToLower(), "[0-9 ]*-[0-9 ]*of[0-9,¥+]*results");

                if (ret1.Success)
                {
                    string[] answers = ret1.Value.Replace("results", "").Replace("+", "").Trim().Split(new string[] { "-", "of" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[2]);
                    if (ret1.Value.Contains("+"))
                    { result *= 1000; }

                    numberPerPage = int.Parse(answers[1]) - (int.Parse(answers[0]) - 1);
                }
                else
                {
                    ret1 = Regex.Match(answer, "[0-9 ]+results");
                    if (ret1.Success)
                    {
                        string answers = ret1.Value.Replace("results", "").Trim();

                        numberPerPage = result = int.Parse(answers);
                    }
                }

                if (answer.StartsWith("oneresult", StringComparison.OrdinalIgnoreCase) || answer.StartsWith("1result", StringComparison.OrdinalIgnoreCase))
                { numberPerPage = result = 1; }

            }
            catch (Exception e) { Debug.WriteLine(e.ToString()); }
            return result;
        }

        /// <summary>
        /// Tries these forms in order, and the first match wins: "A-BdiNrisultati" (dots removed
        /// from N, so "3.000" is 3000), "MostraNrisultati", "Nrisultati", then "A-BdeiNrisultati".
        /// The single-number forms give N for both values.
        /// </summary>
        static int ParseResultNumInIt(string answer, out int numberPerPage)
        {
            int result = 0;
            numberPerPage = result = 0;
            try
            {
                Match ret1 = Regex.Match(answer, "[0-9 ]*-[0-9 ]*di.*?risultati");
                if (ret1.Success)
                {
                    string[] answers = ret1.Value.Split(new string[] { "-", "di", "risultati" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[2].Replace(".", ""));
                    numberPerPage = int.Parse(answers[1]) - (int.Parse(answers[0]) - 1);

                }
                else
                {
                    ret1 = Regex.Match(answer, "Mostra[0-9 ]*risultati");
                    if (ret1.Success)
                    {
                        string[] answers = ret1.Value.Split(new string[] { "Mostra", "risultati" }, StringSplitOptions.RemoveEmptyEntries);
                        numberPerPage = result = int.Parse(answers[0]);
                    }
                    else if (Regex.Match(answer, "[0-9 ]*risultati").Success)
                    {
                        string[] answers = Regex.Match(answer, "[0-9 ]*risultati").Value.Split(new string[] { "risultati" }, StringSplitOptions.RemoveEmptyEntries);
                        numberPerPage = result = int.Parse(answers[0]);
                    }
                    else
                    {
                        ret1 = Regex.Match(answer, "[0-9\\. ]*-[0-9\\. ]*dei[0-9\\. ]*risultati");
                        if (ret1.Success)
                        {
                            string[] answers = ret1.Value.Split(new string[] { "-", "dei", "risultati" }, StringSplitOptions.RemoveEmptyEntries);
                            result = int.Parse(answers[2].Replace(".", ""));
                            numberPerPage = int.Parse(answers[1]) - (int.Parse(answers[0]) - 1);
                        }
                    }
                }
            }
            catch (Exception e) { Debug.WriteLine(e.ToString()); }
            return result;
        }

        /// <summary>
        /// "显示：1-24条，共3000条" gives 3000 results at 24 per page, and "显示所有N个结果" gives N for both
        /// values.
        /// </summary>
        static int ParseResultNumInCh(string answer, out int numberPerPage)
        {
            int result = 0;
            numberPerPage = result = 0;
            try
            {
                Match ret1 = Regex.Match(answer, "显示：[0-9 ]*-[0-9 ]*条，共[0-9,]*条");
                if (ret1.Success)
                {
                    string[] answers = ret1.Value.Split(new string[] { "显示：", "-", "条，共", "条" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[2]);
                    numberPerPage = int.Parse(answers[1]) - (int.Parse(answers[0]) - 1);

                }
                else
                {
                    ret1 = Regex.Match(answer, "显示所有[0-9 ]*个结果");
                    if (ret1.Success)
                    {
                        string[] answers = ret1.Value.Split(new string[] { "显示所有", "个结果" }, StringSplitOptions.RemoveEmptyEntries);
                        numberPerPage = result = int.Parse(answers[0]);

                    }
                }
            }
            catch (Exception e) { Debug.WriteLine(e.ToString()); }
            return result;
        }

        /// <summary>
        /// "1-24von3.000Ergebnissen" gives 3000 results at 24 per page, multiplied by 1000 when a
        /// "+" follows the total. Otherwise "NErgebnisse", then "NTreffer", give N for both values,
        /// and text starting "1Ergebnis" gives 1.
        /// </summary>
        static int ParseResultNumInDe(string answer, out int numberPerPage)
        {
            int result = 0;
            numberPerPage = result = 0;
            try
            {
                Match ret1 = Regex.Match(answer, "[0-9 ]*-[0-9 ]*von[0-9\\.¥+]*Ergebnissen");
                if (ret1.Success)
                {
                    string[] answers = ret1.Value.Split(new string[] { "-", "von", "Ergebnissen" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[2].Replace(".", "").Replace("+", ""));
                    numberPerPage = int.Parse(answers[1]) - (int.Parse(answers[0]) - 1);
                    if (ret1.Value.Contains("+"))
                    { result *= 1000; }
                }
                else
                {
                    ret1 = Regex.Match(answer, "[0-9]+Ergebnisse");
                    if (ret1.Success)
                    {
                        string[] answers = ret1.Value.Split(new string[] { "Ergebnisse" }, StringSplitOptions.RemoveEmptyEntries);
                        numberPerPage = result = int.Parse(answers[0]);
                    }
                    else
                    {
                        ret1 = Regex.Match(answer, "[0-9 ]+Treffer");
                        if (ret1.Success)
                        {
                            string[] answers = ret1.Value.Split(new string[] { "Treffer" }, StringSplitOptions.RemoveEmptyEntries);
                            numberPerPage = result = int.Parse(answers[0]);
                        }

                    }
                    if (answer.StartsWith("1Ergebnis", StringComparison.OrdinalIgnoreCase))
                    { numberPerPage = result = 1; }


                }
            }
            catch (Exception e) { Debug.WriteLine(e.ToString()); }
            return result;
        }

        /// <summary>
        /// Reads only the ranged form: "1-24de3.000resultados" gives 3000 results at 24 per page,
        /// multiplied by 1000 with a "+". Anything else returns 0.
        /// </summary>
        static int ParseResultNumInEs(string answer, out int numberPerPage)
        {
            int result = 0;
            numberPerPage = result = 0;
            try
            {
                Match ret1 = Regex.Match(answer, "[0-9 ]*-[0-9 ]*de[0-9\\.¥+]*resultados");
                if (ret1.Success)
                {
                    string[] answers = ret1.Value.Split(new string[] { "-", "de", "resultados" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[2].Replace(".", "").Replace("+", ""));
                    numberPerPage = int.Parse(answers[1]) - (int.Parse(answers[0]) - 1);
                    if (ret1.Value.Contains("+"))
                    { result *= 1000; }
                }
            }
            catch (Exception e) { Debug.WriteLine(e.ToString()); }
            return result;
        }

        /// <summary>
        /// Removes no-break spaces first. "1-24sur3000" gives 3000 results at 24 per page,
        /// multiplied by 1000 with a "+". Otherwise the "Nsultats", "Nrésultats" and "1résultat"
        /// forms are each tested, and a later match overrides an earlier one.
        /// </summary>
        static int ParseResultNumInFr(string answer, out int numberPerPage)
        {
            int result = 0;
            numberPerPage = result = 0;
            try
            {
                answer = answer.Replace("\u00A0", "");
                Match ret1 = Regex.Match(answer.Replace("\u00A0", ""), "[0-9]*-[0-9]*sur[0-9+]*");
                if (ret1.Success)
                {
                    string[] answers = ret1.Value.Split(new string[] { "sultats", "-", "sur" }, StringSplitOptions.RemoveEmptyEntries);
                    result = int.Parse(answers[2].Replace(".", "").Replace("+", ""));
                    numberPerPage = int.Parse(answers[1]) - (int.Parse(answers[0]) - 1);
                    if (ret1.Value.Contains("+"))
                    { result *= 1000; }
                }
                else
                {
                    ret1 = Regex.Match(answer, "[0-9]+sultats");
                    if (ret1.Success)
                    {
                        string[] answers = ret1.Value.Split(new string[] { "sultats" }, StringSplitOptions.RemoveEmptyEntries);
                        numberPerPage = result = int.Parse(answers[0]);
                    }

                    ret1 = Regex.Match(answer, "[0-9 ]+résultats");
                    if (ret1.Success)
                    {
                        string[] answers = ret1.Value.Split(new string[] { "résultats" }, StringSplitOptions.RemoveEmptyEntries);
                        numberPerPage = result = int.Parse(answers[0]);
                    }

                    ret1 = Regex.Match(answer, "1résultat");
                    if (ret1.Success)
                    { numberPerPage = result = 1; }
                }
            }
            catch (Exception e) { Debug.WriteLine(answer, "Debug"); Debug.WriteLine(e.ToString()); }
            return result;
        }

        #endregion


        /// <summary>
        /// Builds one category level from a search page's refinements block, in one of three
        /// layouts. In a categoryRefinementsSection, each li/a link becomes an L0 node with
        /// subcategories loaded to level 2. A forExpando list is extended with the hidden
        /// seeAllDepartmentOpen list and parsed with no name filter. With h2/ul pairs, the first
        /// department heading's lists are merged and their items loaded in parallel. The result is
        /// sorted by name.
        /// </summary>
        public override SiteCategories Division(string url, Action<double> report)
        {
            NewRequst();
            SiteCategories _list = new SiteCategories();
            try
            {
                HtmlDocument doc = htmldoc.Get(ref url, base.Encoding, "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }

                var _refinements = from div in doc.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//div") where div.Id != null && div.Id.Equals("refinements") select div;
                if (_refinements != null && _refinements.Count() == 1)
                {
                    HtmlNode _department = _refinements.First();
                    if (_department.SelectSingleNode("./div[@class = \"categoryRefinementsSection\"]") != null && _department.SelectSingleNode("./div[@class = \"categoryRefinementsSection\"]/ul") != null)
                    {
                        HtmlNodeCollection _ul = _department.SelectNodes("./div[@class = \"categoryRefinementsSection\"]/ul");
                        foreach (HtmlNode _ulChild in _ul)
                        {
                            try
                            {
                                foreach (var _a in _ulChild.SelectNodes("./li/a"))
                                {
                                    var category = new SiteCategory(_CategoryNodeDoc, "L0");
                                    category["name"] = HtmlDoc.Decode(_a.InnerText).Trim();
                                    // Hrefs here are taken as relative and always prefixed with
                                    // Site.
                                    category["url"] = Site + HtmlDoc.Decode(_a.Attributes["href"].Value);

                                    // report must not be null in this branch. The call has no null
                                    // check, and the per-ul catch would drop the rest of that ul.
                                    var _categories = LoadSubCategory(category["name"], category["url"], 1, 2, (delta) => { report.Invoke(delta / _ul.Count()); });

                                    if (_categories.Count() > 0)
                                    {
                                        foreach (var _category in _categories)
                                        { category.AppendChild(_category); }
                                    }
                                    _list.Add(category);
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.WriteLine(e.ToString());
                            }

                        }
                    }
                    else if (_department.SelectSingleNode("./ul[@class = \"forExpando\"]") != null)
                    {
                        HtmlNode _ul = _department.SelectSingleNode("./ul[@class = \"forExpando\"]");
                        HtmlNode _ul2 = _department.SelectSingleNode("./ul[starts-with(@id, \"seeAllDepartmentOpen\")]");

                        // The hidden list holds the departments shown only after expanding;
                        // appending its children lets one pass read them all.
                        if (_ul2 != null)
                        { _ul.AppendChildren(_ul2.ChildNodes); }

                        _list.AddRange(LoadSubCategoryUl(_ul, string.Empty, 0, (delta) => { if (report != null)report.Invoke(delta); }));
                    }
                    else
                    {
                        HtmlNode[] _h2Array = (from h in _department.SelectNodes("./h2") where h.ParentNode.Equals(_department) select h).ToArray();
                        HtmlNode[] _ul2 = (from ul in _department.SelectNodes("./ul") where ul.ParentNode.Equals(_department) select ul).ToArray();

                        for (int i = 0; i < _h2Array.Count(); i++)
                        {
                            if (_chkIsDepartment(_h2Array[i].InnerText))
                            {
                                // Picks the ul elements that lie between this heading and the next
                                // by stream position (or up to the block's end for the last
                                // heading) and are not hidden by display:none. With a heading at
                                // 100, a ul at 150 and the next heading at 400, the ul at 150
                                // belongs to this heading and a ul at 450 does not.
                                HtmlNode[] temp1 = (from u in _ul2
                                                    where
                                                     (u.StreamPosition >= _h2Array[i].StreamPosition
                                                        && (((i + 1) < _h2Array.Count() && u.StreamPosition <= _h2Array[i + 1].StreamPosition)
                                                        || ((i + 1) >= _h2Array.Count() && u.StreamPosition <= (_department.StreamPosition + (long)_department.InnerHtml.Length)))
                                                        && ((!u.Attributes.Contains("style") || (u.Attributes.Contains("style") && !u.Attributes["style"].Value.Equals("display:none;"))))) select u).ToArray();

                                if (temp1.Count() > 0)
                                {
                                    HtmlNode temp = temp1[0];
                                    // Moves the later lists' items into the first, so a single
                                    // list is read.
                                    for (int j = 1; j < temp1.Count(); j++)
                                    {
                                        foreach (HtmlNode li in temp1[j].ChildNodes)
                                        { temp.AppendChild(li); }
                                    }

                                    object _lock = new object();
                                    var liCollection = (from s in temp.SelectNodes("./li") where s.SelectSingleNode("./a/span[@class = \"boldRefinementLink\"]") != null || s.SelectSingleNode("./a/span[@class = \"refinementLink\"]") != null || s.SelectSingleNode("./a/span[@class = \"childRefinementLink\"]") != null select s);
                                    // Each worker sums its items' progress locally and reports the
                                    // sum once, in the final delegate, under a lock local to this
                                    // heading.
                                    Parallel.ForEach(liCollection, () => 0.0, (HtmlNode li, ParallelLoopState loop, double n) =>
                                    {
                                        double report_ = 0;
                                        try
                                        {
                                            var _a = li.SelectSingleNode("./a[1]");

                                            var category = new SiteCategory(_CategoryNodeDoc, "L0");
                                            category["name"] = HtmlDoc.Decode(_a.InnerText).Trim();
                                            category["url"] = Site + HtmlDoc.Decode(_a.Attributes["href"].Value);

                                            var _categories = LoadSubCategory(category["name"], category["url"], 1, 2, (delta) => { report_ += delta / liCollection.Count(); });

                                            if (_categories.Count() > 0)
                                            {
                                                foreach (var _category in _categories)
                                                { category.AppendChild(_category); }
                                            }

                                            lock (_myLock) { _list.Add(category); }
                                        }
                                        catch (Exception e)
                                        {
                                            Debug.WriteLine(e.ToString());
                                        }

                                        return report_;
                                    }, (delta) => { if (report != null)lock (_lock)report.Invoke(delta); });
                                    // Only the first department heading is used.
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e) { Debug.WriteLine(e.ToString()); }

            _list.Sort(CompareByCategoryName);

            return _list;
        }

        /// <summary>
        /// Captures the segment between "/dp/" and the next "/" in wishlist links.
        /// </summary>
        const string WishListRegex = "/dp/(.*?)/";
        /// <summary>
        /// Autocomplete URL for the area, with spaces encoded as "%20" and other characters left as
        /// given. It is empty for areas without a completion host.
        /// </summary>
        public string SEO_Endpoint(string keyword) { return seo_hosts.ContainsKey(base.Area) ? string.Format("{0}/search/complete?method=completion&mkt=6&client=amazon-search-ui&x=String&search-alias=aps&q={1}&qs=p&cf=1&noCacheIE=1458016088723&fb=1&sc=1", seo_hosts[base.Area], keyword.Replace(" ", "%20")) : string.Empty; }
        /// <summary>
        /// Always queries the Japanese completion host, whatever this instance's area. The reply is
        /// JavaScript containing "completion = [...];String". The characters of "completion =" are
        /// trimmed from the front and those of ";String" from the back, leaving the JSON array,
        /// whose element 1 is returned. No match returns an empty array.
        /// </summary>
        public string[] SEO_RelatedKeys(string keyword)
        {
            string[] result = new string[] { };
            Amazon temp = new Amazon(Nation.Japan);

            string _url = temp.SEO_Endpoint(keyword);
            string _answer = htmldoc.GetJavascript(_url, "UTF-8");
            Regex _ret = new Regex("completion = \\[.*\\]\\;String", RegexOptions.ExplicitCapture);
            Match _match = _ret.Match(_answer);
            if (_match.Success)
            {
                dynamic match_tmp = DJson.Parse(_match.Value.TrimStart(new char[] { 'c', 'o', 'm', 'p', 'l', 'e', 't', 'i', 'o', 'n', ' ', '=' }).TrimEnd(new char[] { ';', 'S', 't', 'r', 'i', 'n', 'g' }));
                result = match_tmp[1];

            }
            return result;
        }

        /// <summary>
        /// Reads a seller storefront's refinements. In the categoryRefinementsSection layout, a
        /// single root named after the section's first h2, with url as its URL, gets children from
        /// every ul through LoadSubCategoryUl. Otherwise each top-level h2 is paired by index with
        /// a top-level ul, and every li becomes a child with count, name and absolute URL. Missing
        /// pieces throw into the catch, which returns what was built.
        /// </summary>
        SiteCategories LoadRefinedCategory(string url, int level, int maxdepth, Action<double> report)
        {
            SiteCategories categories = new SiteCategories();
            try
            {
                HtmlDocument doc = htmldoc.Get(ref url, base.Encoding, "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }

                var _refinements = from div in doc.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//div") where div.Id != null && div.Id.Equals("refinements") select div;
                if (_refinements != null && _refinements.Count() == 1)
                {
                    HtmlNode _department = _refinements.First();
                    if (_department.SelectSingleNode("./div[@class = \"categoryRefinementsSection\"]") != null && _department.SelectSingleNode("./div[@class = \"categoryRefinementsSection\"]/ul") != null)
                    {
                        var _root = _department.SelectSingleNode("./div[@class = \"categoryRefinementsSection\"]").SelectNodes("./h2").ToArray();

                        var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
                        category["name"] = HtmlDoc.Decode(_root[0].InnerText);
                        category["url"] = url;
                        categories.Add(category);

                        foreach (var _ul in _department.SelectNodes("./div[@class = \"categoryRefinementsSection\"]/ul"))
                        {
                            foreach (var temp1 in LoadSubCategoryUl(_ul, category["name"], level + 1, (delta) => { if (report != null)report.Invoke(delta); }))
                            { category.AppendChild(temp1); }
                        }
                    }
                    else
                    {
                        var _h2Array = (from h in _department.SelectNodes("./h2") where h.ParentNode.Equals(_department) select h).ToArray();
                        var _ul = (from ul in _department.SelectNodes("./ul") where ul.ParentNode.Equals(_department) select ul).ToArray();

                        for (int i = 0; i < _h2Array.Count(); i++)
                        {
                            var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
                            category["name"] = HtmlDoc.Decode(_h2Array[i].InnerText);
                            // Only the first heading's node gets the page URL; the others have
                            // none.
                            if (i == 0)
                            { category["url"] = url; }

                            foreach (var li in _ul[i].SelectNodes("./li"))
                            {

                                var _subCategory = new SiteCategory(_CategoryNodeDoc, "L" + (level + 1).ToString());
                                string answer = HtmlDoc.Decode(li.InnerText.Trim());
                                _subCategory["count"] = GetCategoryCount(ref answer);
                                _subCategory["name"] = answer.Trim();

                                // An li without a link throws here, and the method returns the
                                // nodes built so far.
                                string query = li.SelectSingleNode("./a[@href]").Attributes["href"].Value;

                                _subCategory["url"] = HtmlDoc.IsUrl(HtmlDoc.Decode(query)) ?
                                    HtmlDoc.Decode(query) :
                                    Site + HtmlDoc.Decode(query);
                                category.AppendChild(_subCategory);
                            }

                            categories.Add(category);
                        }
                    }
                }
            }
            catch (Exception e)
            { Debug.WriteLine(e.ToString()); }

            return categories;
        }

        /// <summary>
        /// Parses subcategories from an already fetched body. The name is normalised first so it
        /// matches the page headings: in France every "et" becomes "&amp;", in Japan "&amp;"
        /// becomes "＆", then _sReplaceCategoryName applies. In the categoryRefinementsSection
        /// layout, a ul whose previous element is an h2 is read only if that heading equals the
        /// name; other uls are always read. A forExpando list is read whole. With h2/ul pairs,
        /// unequal counts read only the first ul; otherwise every department heading's lists are
        /// merged and read.
        /// </summary>
        IEnumerable<SiteCategory> LoadSubCategoryBody(string categoryName, HtmlNode body, int level, int maxdepth, Action<double> report)
        {
            List<SiteCategory> _list = new List<SiteCategory>();
            // Uses the same depth rule as LoadSelectedCategory: when level + 1 exceeds a positive
            // maxdepth, nothing is returned.
            if ((maxdepth > 0 && level + 1 > maxdepth) || IsStopRequested)
            { return _list; }

            switch (Area)
            {
                case Nation.France: categoryName = categoryName.Replace("et", "&"); break;
                case Nation.Japan: categoryName = categoryName.Replace("&", "＆"); break;
                default:
                    break;
            }
            try
            {
                if (_sReplaceCategoryName.ContainsKey(categoryName) && _sReplaceCategoryName[categoryName].ContainsKey(Area))
                { categoryName = categoryName.Replace(categoryName, _sReplaceCategoryName[categoryName][Area]); }

                var _refinements = from div in body.SelectNodes(".//div") where div.Id != null && div.Id.Equals("refinements") select div;

                if (_refinements != null && _refinements.Count() == 1)
                {
                    HtmlNode _department = _refinements.First();
                    if (_department.SelectSingleNode("./div[@class = \"categoryRefinementsSection\"]") != null && _department.SelectSingleNode("./div[@class = \"categoryRefinementsSection\"]/ul") != null)
                    {
                        // multi-line <div class="categoryRefinementsSection" with incles the UL>
                        foreach (HtmlNode _ul in _department.SelectNodes("./div[@class = \"categoryRefinementsSection\"]/ul"))
                        {
                            // Takes the previous sibling element, skipping text nodes.
                            HtmlNode _preSibling = _ul.PreviousSiblingElement;

                            if (_preSibling == null)
                                _list.AddRange(LoadSubCategoryUl(_ul, categoryName, level, (delta) => { if (report != null)report.Invoke(delta); }));

                            else if (_preSibling.Name.Equals("h2"))
                            {
                                if (HtmlDoc.Decode(_preSibling.InnerText).Trim().Equals(categoryName))
                                    _list.AddRange(LoadSubCategoryUl(_ul, categoryName, level, (delta) => { if (report != null)report.Invoke(delta); }));
                            }
                            else
                                _list.AddRange(LoadSubCategoryUl(_ul, categoryName, level, (delta) => { if (report != null)report.Invoke(delta); }));
                        }
                    }
                    else if (_department.SelectSingleNode("./ul[@class = \"forExpando\"]") != null)
                    {
                        HtmlNode ul = _department.SelectSingleNode("./ul[@class = \"forExpando\"]");
                        HtmlNode ul2 = _department.SelectSingleNode("./ul[starts-with(@id, \"seeAllDepartmentOpen\")]");

                        if (ul2 != null)
                        { ul.AppendChildren(ul2.ChildNodes); }
                        _list.AddRange(LoadSubCategoryUl(ul, categoryName, level, (delta) => { if (report != null)report.Invoke(delta); }));
                    }
                    else
                    {
                        HtmlNode[] _h2Array = (from h in _department.SelectNodes("./h2") where h.ParentNode.Equals(_department) select h).ToArray();
                        HtmlNode[] _ul2 = (from ul in _department.SelectNodes("./ul") where ul.ParentNode.Equals(_department) select ul).ToArray();

                        if (_h2Array.Count() != _ul2.Count())
                        {
                            // When headings and lists do not pair up, only the first list is read.
                            _list.AddRange(LoadSubCategoryUl(_ul2[0], categoryName, level, (delta) => { if (report != null)report.Invoke(delta); }));
                        }
                        else
                        {
                            for (int i = 0; i < _h2Array.Count(); i++)
                            {
                                if (_chkIsDepartment(_h2Array[i].InnerText))
                                {
                                    HtmlNode[] temp = (from u in _ul2
                                                       where
                                                        (u.StreamPosition >= _h2Array[i].StreamPosition
                                                           && (((i + 1) < _h2Array.Count() && u.StreamPosition <= _h2Array[i + 1].StreamPosition)
                                                           || ((i + 1) >= _h2Array.Count() && u.StreamPosition <= (_department.StreamPosition + (long)_department.InnerHtml.Length)))
                                                           && ((!u.Attributes.Contains("style") || (u.Attributes.Contains("style") && !u.Attributes["style"].Value.Equals("display:none;"))))) select u).ToArray();

                                    if (temp.Count() > 0)
                                    {
                                        HtmlNode first = temp[0];
                                        for (int j = 1; j < temp.Count(); j++)
                                        {
                                            foreach (HtmlNode li in temp[j].ChildNodes)
                                            { first.AppendChild(li); }
                                        }

                                        // Progress is divided by the number of lists merged into
                                        // first.
                                        _list.AddRange(LoadSubCategoryUl(first, categoryName, level, (delta) => { if (report != null)report.Invoke(delta / temp.Count()); }));
                                    }
                                }
                            }
                        }
                    }


                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("LoadSubCategoryBody");
                Debug.WriteLine(e.ToString());
            }



            return _list;
        }

        /// <summary>
        /// Fetches url and passes the body to LoadSubCategoryBody. The depth test runs first, so
        /// nothing is fetched past the limit. Unlike most loaders it has no catch, so a failed
        /// download throws to the caller.
        /// </summary>
        IEnumerable<SiteCategory> LoadSubCategory(string categoryName, string url, int level, int maxdepth, Action<double> report)
        {
            List<SiteCategory> _list = new List<SiteCategory>();
            if ((maxdepth > 0 && level + 1 > maxdepth) || IsStopRequested)
            { return _list; }

            HtmlDocument doc = htmldoc.Get(ref url, base.Encoding, "");
            HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

            return LoadSubCategoryBody(categoryName, body, level, maxdepth, report);
        }


        IEnumerable<SiteCategory> LoadPriceCategory(string url)
        {
            List<SiteCategory> result = new List<SiteCategory>();
            try
            {
                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }

                var _refinements = from div in doc.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(".//div") where div.Id != null && div.Id.Equals("refinements") select div;
                if (_refinements != null && _refinements.Count() == 1 && (from s in _refinements.First().ChildNodes where s.InnerText.StartsWith(_sPrice[Area]) select s) != null
                    && (from s in _refinements.First().ChildNodes where s.InnerText.StartsWith(_sPrice[Area]) select s).Count() > 0)
                {
                    HtmlNode _department = _refinements.First();
                    var _h2Array = (from h in _department.SelectNodes("./h2") where h.ParentNode.Equals(_department) select h).ToArray();
                    var _ul = (from ul in _department.SelectNodes("./ul") where ul.ParentNode.Equals(_department) select ul).ToArray();
                    for (int i = 0; i < _h2Array.Count(); i++)
                    {
                        if (_h2Array[i].InnerText.StartsWith(_sPrice[Area]))
                        {
                            var temp1 = (from u in _ul
                                         where
                                          (u.StreamPosition >= _h2Array[i].StreamPosition
                                             && (((i + 1) < _h2Array.Count() && u.StreamPosition <= _h2Array[i + 1].StreamPosition)
                                             || ((i + 1) >= _h2Array.Count() && u.StreamPosition <= (_department.StreamPosition + (long)_department.InnerHtml.Length)))
                                             && ((!u.Attributes.Contains("style") || (u.Attributes.Contains("style") && !u.Attributes["style"].Value.Equals("display:none;"))))) select u).ToArray();

                            if (temp1.Count() > 0)
                            {
                                HtmlNode temp = temp1[0];
                                for (int j = 1; j < temp1.Count(); j++)
                                {
                                    foreach (HtmlNode li in temp1[j].ChildNodes)
                                    { temp.AppendChild(li); }
                                }

                                result.AddRange(LoadSubCategoryUl(temp, string.Empty, 1, null));
                            }
                            break;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(url, "LoadPriceCategory");
                Debug.WriteLine(e.ToString());
            }
            GC.Collect();
            return result;
        }
        /// <summary>
        /// Reads the entries of one see-more page from its column lists. Each entry gets count,
        /// name, absolute URL and the brandLetter tag. The default level of -1 names nodes "L-1".
        /// </summary>
        IEnumerable<SiteCategory> LoadSeemoreCategoryByLetter(HtmlNode body, string brandLetter = "", int level = -1)
        {
            SiteCategories _list = new SiteCategories();
            try
            {
                HtmlNodeCollection _ul = body.SelectNodes(".//ul[@class = \"column\"]/li");
                if (_ul != null)
                {
                    foreach (HtmlNode li in _ul)
                    {
                        var _a = li.SelectSingleNode(".//a[@href]");
                        if (_a != null)
                        {

                            var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());

                            string temp1 = HtmlDoc.Decode(_a.InnerText.Trim());
                            category["count"] = GetCategoryCount(ref temp1);
                            category["name"] = temp1.Trim();
                            category["brandLetter"] = brandLetter;
                            string href = _a.Attributes["href"].Value;
                            category["url"] = HtmlDoc.IsUrl(HtmlDoc.Decode(href)) ? HtmlDoc.Decode(href) : Site + HtmlDoc.Decode(href);

                            _list.Add(category);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _list;
        }

        /// <summary>
        /// A see-more page without a "pagn" block is read directly with the tag "Top". Otherwise
        /// each link in that block is fetched in parallel, and its entries are tagged with the link
        /// text. One failing link is logged and the others continue. Entries appear in completion
        /// order.
        /// </summary>
        IEnumerable<SiteCategory> LoadSeemoreCategory(string url, int level = -1)
        {
            SiteCategories _list = new SiteCategories();

            try
            {
                HtmlDocument doc = htmldoc.Get(ref url, base.Encoding, "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNode tops = body.SelectSingleNode(".//div[@class = \"pagn\"]");
                if (tops == null)
                {
                    _list.AddRange(LoadSeemoreCategoryByLetter(body, "Top", level));

                    return _list;
                }
                HtmlNodeCollection links = tops.SelectNodes(".//*[@class =\"pagnLink\"]/a[@href]");
                if (links == null)
                { return _list; }

                Parallel.ForEach(links, new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(base.MaxDegreeOfParallelism, links.Count) }, (HtmlNode link, ParallelLoopState stat) =>
                 {
                     // The link hrefs are taken as relative and prefixed with Site.
                     string _url = Site + HtmlDoc.Decode(link.Attributes["href"].Value);

                     try
                     {
                         var byLetter = LoadSeemoreCategoryByLetter(htmldoc.GetAutoEncodingOff(_url, Encoding, url).DocumentNode.SelectSingleNode("//html[1]//body[1]"), HtmlDoc.Decode(link.InnerText), level);
                         lock (_myLock) { _list.AddRange(byLetter); }
                     }
                     catch (Exception e)
                     {
                         Debug.WriteLine(e.ToString());
                     }
                 });

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _list;
        }

        /// <summary>
        /// Parses a price refinement name into a range. Currency marks are removed, "Under" becomes
        /// "0 to", and "à" (France) or the first " to " becomes "-", then spaces go: "$25 to $50"
        /// becomes "25-50", and "Under $25" becomes "0-25". Names containing "Above" are returned
        /// unchanged, and a French "Plus de N" becomes N to 100,000,000. Text that does not match
        /// keeps the original node; if neither bound parsed, both stay 0 and an empty list is
        /// returned.
        /// </summary>
        IEnumerable<SiteCategory> MakePriceCategory(SiteCategory price)
        {
            SiteCategories temp1 = new SiteCategories();

            string _answer = price["name"];
            _answer = _answer.Replace("$", string.Empty).Replace("£", string.Empty).Replace("円", string.Empty).Replace("EUR", string.Empty).Replace("Rs.", string.Empty);

            _answer = _answer.Replace("Under", "0 to");

            if (Area == Nation.France)
            { _answer = _answer.Replace("à", "-"); }

            else
            {
                Regex _ans = new Regex("[^A-Za-a0-9]to[^A-Za-a0-9]");
                Match _mans = _ans.Match(_answer);
                if (_mans.Success)
                { _answer = _answer.Replace(_mans.Value, "-"); }
            }

            _answer = _answer.Replace(" ", string.Empty);

            int high = 0, low = 0;

            if (_answer.Contains("Above"))
            {
                temp1.Add(price);
                return temp1;
            }
            else if (Nation.France == Area && _answer.Contains("Plus"))
            {
                Regex _ans = new Regex("Plusde[0-9,]*");
                Match _mans = _ans.Match(_answer);
                if (!_mans.Success)
                {
                    Debug.WriteLine(_answer, "Check");
                    temp1.Add(price);
                    return temp1;
                }

                high = 100000000;
                low = int.Parse(HtmlDoc.ScrapeValue(_mans.Value.Replace("Plusde", "")));

                temp1.AddRange(MakePriceSubCategory(price, high, low));
            }
            else
            {
                Regex _ans = new Regex("[0-9,]*-[0-9,]*");
                Match _mans = _ans.Match(_answer);

                if (!_mans.Success)
                {
                    Debug.WriteLine(_answer, "Check");
                    temp1.Add(price);
                    return temp1;
                }

                string[] _mansArray = _mans.Value.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

                if (_mansArray.Length > 1)
                {
                    high = int.Parse(HtmlDoc.ScrapeValue(_mansArray[1]));
                    low = int.Parse(HtmlDoc.ScrapeValue(_mansArray[0]));
                }
                else { Debug.WriteLine(_mans.Value, "MakePriceCategory"); }

            }

            if ((high + low) != 0)
            { temp1.AddRange(MakePriceSubCategory(price, high, low)); }

            return temp1;
        }

        /// <summary>
        /// Measures the range low to high and bisects it while it holds more than numberPerPage ×
        /// maxPage results. The halves overlap: with interval i, the upper part starts at mid - i/3
        /// and the lower part ends at mid + i/3. For the US (i = 0.1), 0 to 50 gives 24.9667 to 50
        /// and 0 to 25.0333. A width w becomes w/2 + i/3, which approaches 2i/3 &lt; i, so
        /// splitting always ends. A range narrower than i is kept even when oversized, a range with
        /// results is kept with its count and per-page size, and an empty range is dropped.
        /// </summary>
        List<SiteCategory> MakePriceSubCategory(SiteCategory orgin, double high, double low)
        {
            // Bounds are formatted with "f" in the culture named by Culture.NationName, so 25
            // becomes "25.00" in en-US. The ":f4" specifiers in the URL format have no effect on
            // these already formatted strings.
            string low_ = low.ToString("f", new CultureInfo(Culture.NationName));
            string high_ = high.ToString("f", new CultureInfo(Culture.NationName));

            string url = string.Format("{2}&low-price={0:f4}&high-price={1:f4}", low_, high_, orgin["url"]);

            // Rounding happens after the URL is built, so it affects only the split arithmetic and
            // the log lines.
            high = Math.Round(high, 3);
            low = Math.Round(low, 3);

            SiteCategories _list = new SiteCategories();
            try
            {
                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");
                if (doc == null || doc.DocumentNode == null)
                { throw new Exception(); }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                int maxPage;
                int numberPerPage;
                this.ResultNum = this.GetResultNum(body, out numberPerPage, out maxPage);
                // maxPage keeps the default of 100 when the page shows no last-page number, so the
                // limit is then numberPerPage × 100.
                if (ResultNum > (numberPerPage * maxPage))
                {
                    if ((high - low) < _sPriceInterval[Area])
                    {
                        Debug.WriteLine(url, string.Format("[DebugNumber:{0}-{1}={2}]", low, high, ResultNum));
                        var category = new SiteCategory(_CategoryNodeDoc, "L" + "0");
                        category["name"] = orgin["name"];
                        category["url"] = url;
                        category["range"] = string.Format("{0:f4} - {1:f4}", low_, high_);
                        category["count"] = ResultNum.ToString();
                        category["cntPerPage"] = numberPerPage.ToString();
                        _list.Add(category);
                    }
                    else
                    {
                        _list.AddRange(MakePriceSubCategory(orgin, high, ((high + low) / 2.0) - (_sPriceInterval[Area] / 3.0)));
                        _list.AddRange(MakePriceSubCategory(orgin, ((high + low) / 2.0) + (_sPriceInterval[Area] / 3.0), low));
                    }
                }
                else if (ResultNum > 0)
                {
                    Debug.WriteLine(url, string.Format("[SubPrice:{0}-{1}={2}]", low, high, ResultNum));
                    var category = new SiteCategory(_CategoryNodeDoc, "L" + "0");
                    category["name"] = orgin["name"];
                    category["url"] = url;
                    category["range"] = string.Format("{0:f4} - {1:f4}", low_, high_);

                    category["count"] = ResultNum.ToString();
                    category["cntPerPage"] = numberPerPage.ToString();
                    _list.Add(category);
                }
                else
                { Debug.WriteLine(url, string.Format("[DelPrice:{0}-{1}={2}]", low, high, ResultNum)); }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }

            return _list;
        }
        #region Log In

        /// <summary>
        /// Public wrapper over the lazy wishlist iterator; enumerating the result starts the
        /// download.
        /// </summary>
        public IEnumerable<string> ScrapeWishList(string urlToScrape)
        {
            return _ScrapeWishList(urlToScrape);
        }

        #endregion

        #endregion

        #endregion


        #region Brief source
        #region category

        /// <summary>
        /// Exposes the base stop flag as a read-only property.
        /// </summary>
        public bool IsCancelled { get { return IsStopRequested; } }
        #endregion
        #endregion
    }
}
