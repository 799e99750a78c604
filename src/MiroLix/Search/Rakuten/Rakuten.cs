/*
 * Scrapes a shopping site's search pages to build a category tree and to collect product records.
 * LoadCategory reads the department list, then for each department loads brand links and the
 * subcategory JSON in parallel, and stores two sorted arrays in _Category. Do, DoAsync and Scrap
 * turn a category URL into records: _GetPriceList splits large result sets into price bands, and
 * _GetProductListUrlSub fetches each page's ajax form, parses the products and follows the
 * next-page link. _SearchResultNum, temp and the per-load category lists are instance state shared
 * across these calls. Parallel writers to any shared list go through _myLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using MiroLix.Search.HtmlParser;
using MiroLix.Diagnostics;
using MiroLix.Net;

using sl = MiroLix.Search.HtmlParser;
using uv = MiroLix.Engine;
using MiroLix.Search;
using MiroLix.Extensions;
using Json;
/// <summary>
/// Rakuten
/// </summary>
namespace MiroLix.Search.Rakuten
{
    public class Rakuten : Search
    {
        /// <summary>
        /// Looks up the query fragment for an attribute name in _attrList. An unknown name yields
        /// an empty string, so appending the result leaves a URL unchanged.
        /// </summary>
        private string _GetAttributesUrl(string attr)
        {
            if (_attrList.ContainsKey(attr))
            {
                return _attrList[attr];
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds every endpoint from Site and the two path fields. Field initializers run before
        /// this body, so _TagSearch and _TagAttr already hold their paths here. For example, _Query
        /// becomes Site + "/SR/SearchResults.aspx?qu=".
        /// </summary>
        public Rakuten()
            : base()
        {
            this.Site = "http://www.rakuten.com";
            this.Xml = "Rakuten.xml";
            this._Query = this.Site + this._TagSearch + "?qu=";
            this.SearchResultsUrl = this.Site + this._TagSearch + "?";
            this.AttributeUrl = this.Site + this._TagAttr + "?";
            // The trailing "sort=0&pv=1" matters: once "&sid=…" is appended it reads
            // "sort=0&pv=1&sid=…", and the ajax URL converters strip exactly "sort=0&pv=1&".
            this.AttributeBaseUrl = this.AttributeUrl + "sort=0&pv=1";

            this.Area = Nation.UnitedStates;
            this._header = new List<string>() { "Featured Code", "Name", "URL" };
        }
        /// <summary>
        /// Copies another search's main and sub categories into _Category as two arrays, main
        /// first. This is the same order _LoadDepartment appends its department/brand tree and its
        /// subcategory tree. The inner braces only scope the second list.
        /// </summary>
        public Rakuten(Search search) : this()
        {
            List<SiteCategory> maincategory = new List<SiteCategory>();
            foreach (SiteCategory category in search.MainCategories)
            {
                maincategory.Add(category);
            }
            this._Category.Add(maincategory.ToArray());
            {

                List<SiteCategory> subcategory = new List<SiteCategory>();
                foreach (SiteCategory category in search.SubCategories)
                {
                    subcategory.Add(category);
                }
                this._Category.Add(subcategory.ToArray());
            }
        }
        /// <summary>
        /// Starts a fresh request session before loading. The XML export runs only when the
        /// "rakuten"/"Xml" setting is exactly the string "True", compared case-sensitively. The
        /// result is _LoadDepartment's: true when at least one department was loaded.
        /// </summary>
        public override bool LoadCategory()
        {
            NewRequst();
            bool ret = this._LoadDepartment();

            if (Search._setting["rakuten", "Xml"].Equals("True"))
            {
                this.CategoryExportXml(this.Xml);
            }

            return ret;
        }

        /// <summary>
        /// Returns false while a search is marked Busy. Otherwise it clears temp and starts the
        /// search on a background task, returning true as soon as the task is queued rather than
        /// when it finishes. The records are assigned to temp when the task ends.
        /// </summary>
        public override bool DoAsync(Condition cond)
        {
            if (this.Status.Value == SearchStats.Busy)
                return false;

            NewRequst();
            temp.Clear();
            Task.Factory.StartNew(() =>
            {
                Status.Value = SearchStats.Busy;

                string Cat = cond.Category;
                Debug.WriteLine(Cat);
                // Reports zero progress with no record before the long-running fetch begins.
                this.ProgressChanged(0.0, null);
                temp = this._GetProductListUrl(Cat);

                Status.Value = SearchStats.Idle;
            });
            return true;
        }

        /// <summary>
        /// Synchronous form of DoAsync that returns the records directly instead of storing them in
        /// temp.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            NewRequst();

            return this._GetProductListUrl(cond.Category);
        }
        /// <summary>
        /// Hit count of the category last passed to _GetPriceList, written through its out
        /// parameter. _GetProductListUrl uses it to decide whether to fetch at all, and
        /// _ParseSearchResult passes it to ProgressChanged with each record.
        /// </summary>
        private int _SearchResultNum = 0;
        /// <summary>
        /// Largest result count treated as fully listable. Above it a query is split by price.
        /// _SetPriceFilter and Scrap aim for 80% of it, which is 1400.
        /// </summary>
        private int _DisplayMaxItemNumber = 1750;

        /// <summary>
        /// Requests all SKUs in one call: a list [12, 34] gives
        /// "...&amp;skus=12,34&amp;scl=0&amp;skl=0&amp;bbp=…". Each gridItemContainer div in the
        /// reply becomes one record. Any failure is logged and whatever was collected so far is
        /// returned.
        /// </summary>
        private IEnumerable<Record> _ParseSkuList(List<object> skyList, string referer)
        {
            var container = new List<Record>();
            string url = this.Site + "/sr/srcontent.aspx?method=productresults&skus=";
            try
            {
                foreach (object obj in skyList)
                {
                    url += obj.ToString() + ",";
                }
                // Removes the separator after the last SKU. With an empty list the URL simply ends
                // in "skus=".
                url = url.TrimEnd(',');
                url += "&scl=0";

                url += "&skl=0";
                url += "&bbp=%7B%22RestrictToFreeShipping%22%3Afalse%7D";

                HtmlDocument doc = htmldoc.Get(url, "UTF-8");
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    // Routes a failed fetch into the catch below, so the method returns an empty
                    // list.
                    throw new Exception();
                }

                HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes(@".//div[@class = ""gridItemContainer""]");
                if (nodes != null)
                {
                    foreach (var node in nodes)
                    {
                        var tempRecord = new RakutenRecord(this);
                        if (tempRecord.GetBrief(node))
                        {
                            lock (_myLock)
                            {
                                // Keeps at most one record per Uri; the first occurrence wins.
                                if ((from rec in container where (rec.Uri.Equals(tempRecord.Uri)) select rec).Count() == 0)
                                {
                                    container.Add(tempRecord);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            return container;

        }

        /// <summary>
        /// Makes two passes over the page's div list. The first reads the "headerCount" total, and
        /// a zero or missing total returns empty at once. The second collects records from the
        /// product grid or from the MetaData JSON. Then every record is refreshed in parallel and
        /// records whose details fail to load are dropped.
        /// </summary>
        private IEnumerable<Record> _ParseSearchResult(string url, HtmlNodeCollection nodes)
        {
            List<Record> container = new List<Record>();
            int totalCount = 0;
            Debug.WriteLine(url);
            try
            {
                foreach (HtmlNode node in nodes)
                {
                    if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("headerContainer"))
                    {
                        if (node.SelectSingleNode(".//span") != null)
                        {
                            HtmlNode span = node.SelectSingleNode(".//span");
                            if (span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("headerCount"))
                            {
                                // Strips thousands separators, so "1,234" becomes 1234.
                                // Non-numeric text throws into the catch, which returns an empty
                                // array.
                                totalCount = int.Parse(span.InnerText.Trim().Replace(",", ""));
                                break;
                            }
                        }
                    }
                }
                if (totalCount == 0)
                {
                    return container.ToArray();
                }
                // Exceeding the display cap is only logged here; parsing carries on with whatever
                // the page shows.
                if (totalCount > _DisplayMaxItemNumber)
                {
                    Debug.WriteLine(string.Format("[Forever{0}]{1}", totalCount, url));
                }
                foreach (HtmlNode node in nodes)
                {
                    if ((node.Id != null) && (node.Id.Equals("ProductsContainer")))
                    {
                        // Tries the grid layout first. If it yields nothing, it falls back to list
                        // rows: td.searchList cells that have no style attribute.
                        var divs = from sub in node.SelectNodes(".//div")
                                   where ((sub.Attributes.Contains("class")) && (sub.Attributes["class"].Value.Equals("gridItemContainer")))
                                   select sub;

                        if (divs.Count() == 0)
                        {
                            divs = from sub in node.SelectNodes(".//td")
                                   where ((sub.Attributes.Contains("class")) && (sub.Attributes["class"].Value.Equals("searchList")) && (!sub.Attributes.Contains("style")))
                                   select sub;
                        }

                        foreach (HtmlNode div in divs)
                        {
                            var tempRecord = new RakutenRecord(this);
                            if (tempRecord.GetBrief(div))
                            {
                                lock (_myLock)
                                {
                                    if ((from rec in container where (rec.Uri.Equals(tempRecord.Uri)) select rec).Count() == 0)
                                    {
                                        container.Add(tempRecord);
                                    }
                                }
                            }

                        }
                        // Stops the scan after the product container. A MetaData div is therefore
                        // handled only if it comes before ProductsContainer in document order.
                        break;
                    }

                    else if ((node.Id != null) && (node.Id.Equals("MetaData")))
                    {
                        // Parses the data-metadata attribute as JSON after HTML-decoding it.
                        // Records are built only when it has a "Skus" list and a "Permalink".
                        var json = Json.JsonParser.FromJson((MiroLix.Net.HtmlDoc.Decode( node.Attributes["data-metadata"].Value)));

                        if (json.ContainsKey("Skus") && json.ContainsKey("Permalink") && (json["Skus"] is List<object>))
                        {
                            // These SKU records are added without the Uri check applied to grid
                            // records above.
                            container.AddRange(_ParseSkuList(json["Skus"] as List<object>, this.Site + (json["Permalink"] as string)));
                        }
                    }
                }
                if (container.Count > 0)
                {
                    // Runs at most four detail refreshes at once. The Count > 0 guard keeps the
                    // degree at least 1, because ParallelOptions rejects 0.
                    var _po = new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(container.Count, 4) };
                    // Iterates over a snapshot array, so removing failed records from container
                    // during the loop is allowed. The removal itself takes the lock because List
                    // is not thread-safe.
                    System.Threading.Tasks.Parallel.ForEach(container.ToArray(), _po, (rec, loopState) =>
                    {
                        if (!rec.RefreshDetails())
                        {
                            lock (_myLock)
                            {
                                container.Remove(rec);
                            }
                            return;
                        }
                        ProgressChanged(_SearchResultNum,rec);

                    });
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[ParseSearchResult]" + url);
                Debug.WriteLine(ex.ToString());
            }
            return container.ToArray();
        }

        /// <summary>
        /// Repeats the header-count check, then looks for the first pagingContainer that has
        /// anchors. It follows the "Pager_next" link through _GetProductListUrlSub, which in turn
        /// calls this method on that page. The site's pages are thus walked recursively, one level
        /// per page, until a page has no next link or a zero count.
        /// </summary>
        private IEnumerable<Record> _ParsePageResult(string url, HtmlNodeCollection nodes)
        {
            int totalCount = 0;
            List<Record> container = new List<Record>();
            try
            {
                foreach (HtmlNode node in nodes)
                {
                    if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("headerContainer"))
                    {
                        if (node.SelectSingleNode(".//span") != null)
                        {
                            HtmlNode span = node.SelectSingleNode(".//span");
                            if (span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("headerCount"))
                            {
                                totalCount = int.Parse(span.InnerText.Trim().Replace(",", ""));
                                break;
                            }
                        }
                    }
                }
                if (totalCount == 0)
                {
                    return container.ToArray();
                }

                foreach (HtmlNode node in nodes)
                {
                    if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("pagingContainer") && (node.SelectNodes(".//a") != null))
                    {
                        foreach (HtmlNode a in node.SelectNodes(".//a"))
                        {
                            if ((a.Id != null) && (a.Id.Equals("Pager_next")) && a.Attributes.Contains("href"))
                            {
                                // The href is HTML-decoded and prefixed with Site, so it is
                                // expected to be a root-relative path.
                                string NextLink = this.Site + HtmlDoc.Decode(a.Attributes["href"].Value);
                                Debug.WriteLine("[NextPage:" + NextLink + "]");
                                container.AddRange(this._GetProductListUrlSub(NextLink));
                            }

                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[debug:ParsePageResult]");
                Debug.WriteLine(ex.ToString());
            }
            return container.ToArray();

        }

        /// <summary>
        /// Records produced by the latest DoAsync run. The task replaces the whole list when it
        /// finishes.
        /// </summary>
        List<Record> temp = new List<Record>();
        /// <summary>
        /// Fetches one results page in its from=6 ajax form and parses its products. It then
        /// follows the paging links, so the returned list holds this page's records followed by
        /// those of all later pages. Failures are logged and give an empty or partial list.
        /// </summary>
        private List<Record> _GetProductListUrlSub(string cat)
        {
            List<Record> result = new List<Record>();

            // The from=6 form is used only when fetching products. Count lookups and the category
            // JSON use the from=2 form.
            var ajax = _ChgSearchUrl2AjaxUrl6( cat);
            try
            {
                HtmlDocument doc = htmldoc.Get(ajax);
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }
                HtmlNode htmlNode = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");

                // SelectNodes gives null when there are no divs, which skips both parsers.
                HtmlNodeCollection divs = htmlNode.SelectNodes(".//div");
                if (divs != null)
                {
                    var _econtainer = Task<IEnumerable<Record>>.Factory.StartNew(() =>
                    {
                        return this._ParseSearchResult(ajax, divs);
                    });
                    // Reading Result blocks until parsing finishes, so the current page is done
                    // before paging starts. An exception in the task arrives here wrapped and is
                    // caught below.
                    result.AddRange(_econtainer.Result);

                    result.AddRange(this._ParsePageResult(ajax, divs));
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            return result;

        }
        /// <summary>
        /// Turns one category URL into records. _GetPriceList yields one or more price-filtered
        /// URLs, and each is fetched with paging by up to four workers. Each worker fills its own
        /// thread-local list, and the lists are merged under a local lock. Progress 100 is reported
        /// on every path, including after an exception.
        /// </summary>
        private List<Record> _GetProductListUrl(string cat)
        {
            List<Record> total = new List<Record>();
            try
            {
                object myLock = new object();

                var plists = this._GetPriceList(cat);

                // _GetPriceList has just set _SearchResultNum. A category with no hits skips
                // fetching and returns an empty list.
                if (this._SearchResultNum > 0)
                {
                    var _po = new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(4, plists.Length) };
                    // Uses the localInit/body/localFinally overload: t is one worker's private
                    // list, and r is that list handed to the merge step once per worker.
                    var parallelResult = Parallel.ForEach(plists, _po, () => new List<Record>(),
                                                         (plist, loopState, n, t) =>
                                                         {
                                                             t.AddRange(this._GetProductListUrlSub(plist));
                                                             Debug.WriteLine(string.Format("[Result:{0}]{1}", t.Count, plist));
                                                             return t;
                                                         }, r =>
                      {
                          if (r.Count > 0)
                          {
                              lock (myLock)
                              {
                                  total.AddRange(r);
                              }
                              // Forces a collection after each non-empty worker list is merged.
                              GC.Collect();
                          }
                      }
                                                        );

                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }

            ProgressChanged(100d, null);

            return total;
        }

        /// <summary>
        /// Maps attribute names to the "&amp;attid=" fragment appended to attribute URLs. Only
        /// these three keys resolve; _GetAttributesUrl returns an empty string for any other.
        /// </summary>
        IDictionary<string, string> _attrList = new Dictionary<string, string>() { { "Department", "&attid=sid" }, { "Brand", "&attid=mfgid" }, { "MarketplaceSeller", "&attid=sellerid" } };
        string SearchResultsUrl = string.Empty;
        string AttributeUrl = string.Empty;
        string AttributeBaseUrl = string.Empty;
        private string _Query = string.Empty;
        /// <summary>
        /// Attribute-list path. Scrap treats any URL containing it as a non-product node and
        /// lowercases it when swapping it in.
        /// </summary>
        private string _TagAttr = "/SR/ShowAttributes.aspx";
        /// <summary>
        /// Search-results path. The ajax converters replace it with the ajax path, and
        /// _LoadMakerCategory keeps only brand links whose href starts with it. Both comparisons
        /// are case-sensitive.
        /// </summary>
        private string _TagSearch = "/SR/SearchResults.aspx";

        /// <summary>
        /// If the hit count is within the cap, the input URL is returned alone. Otherwise it reads
        /// the single "priceRangeLabels" div and expects exactly two values, the lowest and highest
        /// price, then bisects that range. If that div or its two values are missing, the array
        /// comes back empty.
        /// </summary>
        private string[] _GetPriceList(string cat)
        {
            List<string> result = new List<string>();
            HtmlNodeCollection nodes = this._GetProductListUrlResultNum(cat, out _SearchResultNum);
            Debug.WriteLine(string.Format("URL[{1}]:{0} ", cat, _SearchResultNum));



            if (this._SearchResultNum > this._DisplayMaxItemNumber)
            {
                var divPriceRange = nodes.Where(div => div.Attributes.Contains("class")
                        && div.Attributes["class"].Value.Equals("priceRangeLabels")
                        ).ToArray();
                if (divPriceRange.Length == 1)
                {
                    // Drops the dollar sign, so "$12.50" becomes "12.50" before it is parsed as a
                    // double.
                    var _price = divPriceRange[0].SelectNodes(".//div").Select(price => price.InnerText.Replace("$", "")).ToArray();
                    if (_price.Length == 2)
                    {
                        this._SetPriceFilter(ref result, cat, double.Parse(_price[0]), double.Parse(_price[1]));
                    }
                }
            }
            else
            {
                Debug.WriteLine(cat);
                result.Add(cat);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Recursive price bisection that makes one count request per call. For example, 0–100 with
        /// 3000 hits exceeds 1400, so it splits into 0–50 and 50–100, and so on. A band is kept
        /// once its count is at most 1400, or once it is 3 or less wide even if still too large.
        /// Bands with zero hits are dropped. Neighbouring bands share their boundary value.
        /// </summary>
        private void _SetPriceFilter(ref List<string> list, string url, double low, double high)
        {
            // Appends the band as "&prc=low%2Chigh" with three decimals, for example
            // "&prc=0.000%2C50.000"; %2C is the URL-encoded comma.
            string tempUrl = string.Format("{2}&prc={0:f3}%2C{1:f3}", low, high, url);
            int total;
            this._GetProductListUrlResultNum(tempUrl, out total);
            if (total > this._DisplayMaxItemNumber * 0.8)
            {
                if (Math.Abs(low - high) > 3)
                {
                    this._SetPriceFilter(ref list, url, low, (low + high) / 2f);
                    this._SetPriceFilter(ref list, url, (low + high) / 2f, high);
                }
                else
                {
                    Debug.WriteLine(string.Format("Debug:{0}:{1}", total, tempUrl));
                    list.Add(tempUrl);
                }
            }
            else
            {
                if (total > 0)
                {
                    list.Add(tempUrl);
                }
            }
        }

        /// <summary>
        /// Reads the first "low%2Chigh" pair out of a URL. The defaults 0 and double.MaxValue
        /// remain when no pair is present.
        /// </summary>
        private bool _GetPriceFilter(string url, out double low, out double high)
        {
            bool ret = false;
            low = 0f;
            high = double.MaxValue;
            Regex reg = new Regex(@"[.0-9]*\%2C[.0-9]*");
            Match temp = reg.Match(url);

            if (temp.Success)
            {
                var _temp = temp.Value.Split(new string[] { "%2C" }, StringSplitOptions.RemoveEmptyEntries);
                low = double.Parse(_temp[0]);
                high = double.Parse(_temp[1]);
            }
            return ret;
        }

        /// <summary>
        /// Fetches the from=2 ajax form of a URL and returns all divs under body, with the header
        /// count in total. On any failure total stays 0. nodes may be null there, so callers should
        /// use it only when total is positive.
        /// </summary>
        private HtmlNodeCollection _GetProductListUrlResultNum(string cat, out int total)
        {
            total = 0;
            HtmlNodeCollection nodes = null;
            string tempurl = this._ChgSearchUrl2AjaxUrl(cat);

            try
            {
                HtmlDocument doc = htmldoc.Get(tempurl);
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }
                HtmlNode node = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");

                nodes = node.SelectNodes(".//div");
                foreach (HtmlNode div in nodes)
                {
                    if (div.Attributes.Contains("class") && div.Attributes["class"].Value.Equals("headerContainer"))
                    {
                        if (div.SelectSingleNode(".//span") != null)
                        {
                            HtmlNode span = div.SelectSingleNode(".//span");
                            if (span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("headerCount"))
                            {
                                total = int.Parse(span.InnerText.Trim().Replace(",", ""));
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            return nodes;
        }

        /// <summary>
        /// Example: Site + "/SR/SearchResults.aspx?&amp;sid=5" becomes Site +
        /// "/sr/srajax.aspx?&amp;sid=5&amp;from=2". The Replace calls are case-sensitive, so a
        /// lowercased search path is not converted.
        /// </summary>
        private string _ChgSearchUrl2AjaxUrl(string SearchUrl)
        {
            return SearchUrl.Replace(_TagSearch, "/sr/srajax.aspx").Replace("sort=0&pv=1&", "") + "&from=2";
        }
        private string _ChgSearchUrl2AjaxUrl6(string SearchUrl)
        {
            return SearchUrl.Replace(_TagSearch, "/sr/srajax.aspx").Replace("sort=0&pv=1&", "") + "&from=6";
        }
        /// <summary>
        /// Departments, each with its brands as children. Workers fill it concurrently under
        /// _myLock, and it is cleared at the start of each load.
        /// </summary>
        private List<SiteCategory> _1stCategory = new List<SiteCategory>();
        /// <summary>
        /// The same departments, each with its subcategory tree as children. Filled and cleared the
        /// same way.
        /// </summary>
        private List<SiteCategory> _2ndCategory = new List<SiteCategory>();
        /// <summary>
        /// Reads name-to-sid pairs from the first AttributeListContainer on the department page.
        /// For each department it builds a brand node and a subcategory node in parallel, then
        /// sorts both lists and appends them to _Category in that order. Failures are swallowed,
        /// and the method returns false when no department was built.
        /// </summary>
        private bool _LoadDepartment()
        {
            string url = (this.AttributeBaseUrl + this._GetAttributesUrl("Department"));
            HtmlDocument doc = htmldoc.Get(url);

            IDictionary<string, string> container = new Dictionary<string, string>();
            _1stCategory.Clear();
            _2ndCategory.Clear();
            try
            {
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }
                HtmlNode node = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");

                HtmlNodeCollection divs = node.SelectNodes(".//div");
                foreach (HtmlNode div in divs)
                {
                    if (div.Attributes.Contains("class") && div.Attributes["class"].Value.Equals("AttributeListContainer"))
                    {
                        foreach (HtmlNode a in div.SelectNodes(".//a"))
                        {
                            // Splits link text such as "Books (1,234)" on the parentheses. ss[0]
                            // is the text before "(", which becomes the name.
                            var ss = a.InnerText.Trim().Split(new string[] { "(", ")" }, StringSplitOptions.RemoveEmptyEntries);
                            // The sid is everything after "sid=" to the end of the href. A
                            // repeated department name keeps its first sid.
                            string sid = a.Attributes["href"].Value.Substring(a.Attributes["href"].Value.IndexOf("sid=")).Replace("sid=", "");
                            ss[0] = MiroLix.Net.HtmlDoc.Decode(ss[0]);
                            if ( !container.ContainsKey(ss[0]))
                            {
                                container.Add(ss[0], sid);
                            }
                        }
                        break;
                    }

                }

                // With no departments the degree is 0, which ParallelOptions rejects with an
                // exception. The empty catch absorbs it and the method then returns false.
                var _po = new ParallelOptions() { MaxDegreeOfParallelism = Math.Min(container.Count, this.MaxDegreeOfParallelism) };
                Parallel.ForEach(container, _po, (item, state) =>
                    {
                        if (this.IsStopRequested)
                        {
                            // Stop keeps further iterations from starting, but this iteration
                            // still runs to its end.
                            state.Stop();
                        }
                        // Brand list URL for the department, for example AttributeBaseUrl +
                        // "&sid=5&attid=mfgid". It is stored as the node's "attid".
                        string _makerurl = this.AttributeBaseUrl + "&sid=" + item.Value + this._GetAttributesUrl("Brand");
                        string _categoryurl = this.SearchResultsUrl + "&sid=" + item.Value;

                        Debug.WriteLine("[Department]" + item.Key);

                        SiteCategory category = new SiteCategory(this._CategoryNodeDoc, "L0");
                        category["name"] = MiroLix.Net.HtmlDoc.Decode(item.Key);
                        foreach (SiteCategory _maker in this._LoadMakerCategory(_makerurl))
                        {
                            category.AppendChild(_maker);
                        }
                        category["attid"] = MiroLix.Net.HtmlDoc.Decode(_makerurl);
                        category["url"] = MiroLix.Net.HtmlDoc.Decode( _categoryurl);
                        lock (_myLock)
                        {
                            this._1stCategory.Add(category);
                        }

                        SiteCategory secCategory = new SiteCategory(this._CategoryNodeDoc, "L0");
                        secCategory["name"] = MiroLix.Net.HtmlDoc.Decode(item.Key);
                        secCategory["url"] = MiroLix.Net.HtmlDoc.Decode(_categoryurl);
                        // Attaches only the children of each top-level node returned by
                        // _LoadSubCategory, so the department sits directly above the second JSON
                        // level.
                        foreach (var subcat in this._LoadSubCategory(_categoryurl, 0))
                        {
                            foreach (var sat1 in subcat.SubCategory)
                            {
                                secCategory.AppendChild(sat1);
                            }
                        }
                        lock (_myLock)
                        {
                            this._2ndCategory.Add(secCategory);
                        }

                        // Percent of departments done; for example, 3 of 12 reports 25.
                        this.ProgressChanged(100d * this._1stCategory.Count / container.Count, null);
                    });
            }
            catch
            {
            }

            // Sorts by name because parallel completion order varies between runs.
            this._1stCategory.Sort(CompareByCategoryName);
            this._Category.Add(_1stCategory.ToArray());
            this._2ndCategory.Sort(CompareByCategoryName);
            this._Category.Add(_2ndCategory.ToArray());

            if (this._1stCategory.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the from=2 ajax page and reads the text of the div with id jsonContainer. If there
        /// is not exactly one such div, the result is an empty list. The text is parsed into nodes
        /// tagged "L" + level and below.
        /// </summary>
        private List<SiteCategory> _LoadSubCategory(string url, int level)
        {
            NewRequst();
            string ajaxUrl = this._ChgSearchUrl2AjaxUrl(url);

            HtmlDocument doc = htmldoc.Get(ajaxUrl);
            List<SiteCategory> container = new List<SiteCategory>();

            try
            {
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }

                HtmlNode node = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");

                var divs = from div in node.SelectNodes(".//div")
                           where ((div.Id != null) && (div.Id.Equals("jsonContainer")))
                           select div;

                if (divs.Count() == 1)
                {
                    // Removes the " "expanded":1," marker. A node whose match ends in a comma must
                    // be followed directly by "children": to be treated as a parent by
                    // _ParseSubCategory.
                    string temp = divs.ToArray()[0].InnerText.Replace(" \"expanded\":1,", "");
                    Debug.WriteLine(temp);
                    // Trim strips every leading and trailing brace before parsing.
                    container = this._ParseSubCategory(url, temp.Trim('{', '}'), level).ToList();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            return container;
        }

        /// <summary>
        /// Same parsing as _LoadSubCategory at level 0, but without starting a new request session.
        /// It also appends each parsed node to _CategoryNodeDoc. It returns null when the fetch or
        /// parse fails, or when there is not exactly one jsonContainer.
        /// </summary>
        public IEnumerable<SiteCategory> LoadDynamicCategory(string url)
        {

            string ajaxUrl = this._ChgSearchUrl2AjaxUrl(url);

            HtmlDocument doc = htmldoc.Get(ajaxUrl);
            IEnumerable<SiteCategory> container = null;
            try
            {
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }

                HtmlNode node = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");


                var divs = from div in node.SelectNodes(".//div")
                           where ((div.Id != null) && (div.Id.Equals("jsonContainer")))
                           select div;

                if (divs.Count() == 1)
                {
                    string temp = divs.ToArray()[0].InnerText.Replace(" \"expanded\":1,", "");
                    Debug.WriteLine(temp);
                    container = this._ParseSubCategory(url, temp.Trim('{', '}'), 0);
                    foreach (SiteCategory c in container)
                    {
                        this._CategoryNodeDoc.AppendChild(c);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            return container;
        }

        /// <summary>
        /// Pulls id, name and count from one object's text using the first match of each of three
        /// regexes. Example: {"id":12, "name":"Toys", "count":40, gives "12", "Toys" and "40".
        /// Values are split at ':', so a name containing a colon keeps only the part before it.
        /// Returns false unless all three are found.
        /// </summary>
        private bool _ParseSubCategoryIdNameCnt(string body, out string id, out string name, out string cnt)
        {
            Regex rx = new Regex(@"""id""[:0-9]*");
            var matches = rx.Match(body);
            Regex rx2 = new Regex(@"""name"":""[^""]*""");
            var matches2 = rx2.Match(body);
            Regex rx3 = new Regex(@"""count""[:0-9]*");
            var matches3 = rx3.Match(body);
            id = name = cnt = string.Empty;

            if ((matches2.Success) && (matches.Success) && (matches3.Success))
            {
                var tempName = matches2.Value.Trim('"').Split(':');
                var tempId = matches.Value.Trim('"').Split(':');
                var tempCnt = matches3.Value.Trim('"').Split(':');
                id = tempId[1].Trim('"');
                name = tempName[1].Trim('"');
                cnt = tempCnt[1];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Regex-driven parser that turns the category JSON text into SiteCategory nodes at level
        /// "L" + level. An object ending in ',' and directly followed by "children": becomes a
        /// parent: its balanced [...] block is parsed recursively at level + 1, then removed from
        /// body. An object ending in '}' becomes a leaf. Each node's url is the input URL with any
        /// existing &amp;tcid=… replaced by this id.
        /// </summary>
        private IEnumerable<SiteCategory> _ParseSubCategory(string url, string body, int level)
        {
            List<SiteCategory> container = new List<SiteCategory>();
            int count = 0;

            Regex rx = new Regex(@"\{""id"":[0-9]*, ""name"":""[^""]*"", ""count"":[0-9]*[\},]");
            // The matches come from the body as it was on entry, while body shrinks as child
            // blocks are removed.
            foreach (Match match in rx.Matches(body))
            {
                // Skips matches inside a removed child block, which are already attached under
                // their parent.
                if (!body.Contains(match.Value)) continue;
                string id, name, strCnt;
                if ((match.Success) && (match.Value.EndsWith(",")) && (_ParseSubCategoryIdNameCnt(match.Value, out id, out name, out strCnt))
                    && (body.IndexOf(match.Value) == body.IndexOf(match.Value + @"""children"":"))
                    )
                {
                    SiteCategory tempCategory = new SiteCategory(this._CategoryNodeDoc, "L" + level.ToString());
                    tempCategory["name"] = MiroLix.Net.HtmlDoc.Decode( name);
                    Regex rx2 = new Regex(@"&tcid=[^&]*");
                    Match prv = rx2.Match(url);
                    if (prv.Success)
                    {
                        url = url.Replace(prv.Value, string.Empty);
                    }
                    tempCategory["url"] = MiroLix.Net.HtmlDoc.Decode(url + "&tcid=" + id) ;
                    tempCategory["id"] = id;
                    tempCategory["count"] = strCnt;
                    string tempBody = body.Substring(body.IndexOf(match.Value) + (match.Value + @"""children"":").Length);
                    int strCount = 0;
                    int braketStart = 0;
                    int braketEnd = 0;

                    // Counts brackets until they balance. For "[{…"children":[{…}]}],…" the counts
                    // reach 2 and 2 at the second ']', so strCount ends just after it. With no '['
                    // at all, strCount stays 0 and the parent gets no children.
                    for (int i = 0; i < tempBody.Length; i++)
                    {
                        switch (tempBody[i])
                        {
                            case '[':
                                braketStart++;
                                break;
                            case ']':
                                braketEnd++;
                                break;
                        }
                        if ((braketStart == braketEnd) && (braketStart != 0))
                        {
                            strCount = i + 1;
                            break;
                        }
                    }
                    tempBody = tempBody.Substring(0, strCount);

                    foreach (var category in this._ParseSubCategory(url, tempBody, level + 1))
                    {
                        tempCategory.AppendChild(category);
                    }
                    container.Add(tempCategory);
                    count++;
                    // Removes the child block so later matches from it fail the Contains check.
                    body = body.Replace(tempBody, string.Empty);

                }
                else if ((match.Success) && (match.Value.EndsWith("}"))
                    && (_ParseSubCategoryIdNameCnt(match.Value, out id, out name, out strCnt))
                    )
                {
                    SiteCategory tempCategory = new SiteCategory(this._CategoryNodeDoc, "L" + level.ToString());
                    tempCategory["name"] =  MiroLix.Net.HtmlDoc.Decode(name);
                    Regex rx2 = new Regex(@"&tcid=[^&]*");
                    Match prv = rx2.Match(url);
                    if (prv.Success)
                    {
                        url = url.Replace(prv.Value, string.Empty);
                    }
                    tempCategory["url"] =  MiroLix.Net.HtmlDoc.Decode( url + "&tcid=" + id);
                    tempCategory["id"] = id;
                    tempCategory["count"] = strCnt;
                    container.Add(tempCategory);
                    count++;
                }
                else
                {
                    Debug.WriteLine("_ParseSubCategory:", match.Value);
                }
            }

            // The null filter is deferred, but container is already fully built, so enumerating
            // the result more than once yields the same nodes.
            return from d in container where (d != null) select d;
        }

        /// <summary>
        /// Turns keywords into search query URLs, with spaces becoming '+'. It takes the level-0
        /// categories of the results and attaches the level-1 categories fetched from each one's
        /// own URL. report gets a percentage before and after each category: with 4 categories it
        /// sees 0, 25, 25, 50, 50, 75, 75, 100. An empty result never divides by zero, because the
        /// loop does not run.
        /// </summary>
        public override SiteCategories Division(string keywords, Action<double> report)
        {
            NewRequst();
            SiteCategories container = new SiteCategories();

            string url = String.Format("{0}{1}", this._Query, keywords.Replace(" ", "+"));

            List<SiteCategory> cat = this._LoadSubCategory(url, 0);

            foreach (SiteCategory category in cat)
            {
                if (report != null) report(100d * container.Count / cat.Count);

                foreach (SiteCategory sub in this._LoadSubCategory(category["url"], 1))
                {
                    category.AppendChild(sub);
                }
                container.Add(category);
                if (report != null) report(100d * container.Count / cat.Count);
            }

            return container;
        }

        /// <summary>
        /// Scans the brand page for the first AttributeListContainer that yields brands. If the
        /// container has the paging sub-div, each linked page is loaded in parallel, one worker per
        /// "searchProductLink" anchor. Otherwise this same URL is parsed again by the overload. The
        /// list is sorted by name before it is returned.
        /// </summary>
        private List<SiteCategory> _LoadMakerCategory(string url)
        {
            HtmlDocument doc = htmldoc.Get(url);
            List<SiteCategory> _list = new List<SiteCategory>();

            try
            {
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }
                HtmlNode node = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");

                HtmlNodeCollection divs = node.SelectNodes(".//div");
                foreach (HtmlNode div in divs)
                {
                    if (div.Attributes.Contains("class") && div.Attributes["class"].Value.Equals("AttributeListContainer"))
                    {
                        bool hasNext = false;
                        foreach (HtmlNode subdiv in div.SelectNodes(".//div"))
                        {
                            // Matches the sub-div by its exact inline style string. Any difference
                            // in spacing fails the match and falls through to the single-page
                            // path.
                            if (subdiv.Attributes.Contains("style") && subdiv.Attributes["style"].Value.Equals("padding-bottom:10px; width:450px"))
                            {
                                hasNext = true;
                                int count = 0;
                                foreach (HtmlNode a in subdiv.SelectNodes(".//a"))
                                {
                                    if ((a.Attributes.Contains("class")) && a.Attributes["class"].Value.Equals("searchProductLink"))
                                    {
                                        ++count;
                                    }
                                }

                                Parallel.ForEach(subdiv.SelectNodes(".//a"),new ParallelOptions() { MaxDegreeOfParallelism = count}, a =>
                                    {
                                        if ((a.Attributes.Contains("class")) && a.Attributes["class"].Value.Equals("searchProductLink"))
                                        {
                                            string _makerUrl = this.AttributeUrl + a.Attributes["href"].Value;
                                            _LoadMakerCategory(_makerUrl, ref _list);
                                        }
                                    });

                                break;
                            }
                        }
                        if (!hasNext)
                        {
                            _LoadMakerCategory(url, ref _list);
                        }
                    }
                    // Stops at the first container that produced brands; otherwise it keeps
                    // scanning later divs.
                    if (_list.Count > 0)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
            _list.Sort(CompareByCategoryName);
            return _list;
        }
        /// <summary>
        /// Adds one L1 node per brand link whose href starts with the search path. Text "Sony
        /// (1,234)" gives count "1,234" from the last parenthesised group that starts with a digit,
        /// and the text minus that group as the name. mfgid is everything after "mfgid=". Errors
        /// are caught per link, so one bad link does not stop the rest.
        /// </summary>
        private bool _LoadMakerCategory(string url, ref List<SiteCategory> list)
        {
            HtmlDocument doc = htmldoc.Get(url);
            try
            {
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }
                HtmlNode node = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");

                HtmlNodeCollection divs = node.SelectNodes(".//div");
                foreach (HtmlNode div in divs)
                {
                    if (div.Attributes.Contains("class") && div.Attributes["class"].Value.Equals("AttributeListContainer"))
                    {
                        foreach (HtmlNode a in div.SelectNodes(".//a"))
                        {
                            if (a.Attributes["href"].Value.StartsWith(this._TagSearch))
                            {
                                string[] container = new string[2];
                                string[] titles = new string[4];
                                try
                                {
                                    
                                    Regex rx2 = new Regex(@"\(\d.*?\)");
                                    MatchCollection matches_count = rx2.Matches(a.InnerText.Trim());
                                    container[0] = a.InnerText.Replace(matches_count[matches_count.Count - 1].Value, "");
                                    container[1] = matches_count[matches_count.Count - 1].Value.Replace("(", "").Replace(")", "");

                                    string mfgid = a.Attributes["href"].Value.Substring(a.Attributes["href"].Value.IndexOf("mfgid=")).Replace("mfgid=", "");
                                    titles[0] = MiroLix.Net.HtmlDoc.Decode(container[0]);
                                    titles[1] = this.Site + MiroLix.Net.HtmlDoc.Decode(a.Attributes["href"].Value);
                                    titles[2] = mfgid;
                                    titles[3] = container[1];

                                    
                                    // Brands with more than 1500 items are only logged; they are
                                    // still added.
                                    if (int.Parse( container[1].Replace(",",""))>1500)
                                    {
                                        Debug.WriteLine(string.Format("{0}[{1}]",MiroLix.Net.HtmlDoc.Decode(container[0]),container[1]));
                                    }

                                    // The parallel caller shares list, so the duplicate-name check
                                    // and the add happen under one lock. This keeps the first node
                                    // for each name.
                                    lock (_myLock)
                                    {
                                        if (SiteCategory.Get(list, titles[0]) == null)
                                        {
                                            Debug.WriteLine("[Brand]" + titles[0] + ":" + titles[2]);
                                            SiteCategory tempCategory = new SiteCategory(this._CategoryNodeDoc, "L1");
                                            tempCategory["name"] =MiroLix.Net.HtmlDoc.Decode( titles[0]);
                                            tempCategory["url"] = MiroLix.Net.HtmlDoc.Decode( titles[1]);
                                            tempCategory["mfgid"] = titles[2];
                                            tempCategory["count"] = titles[3];
                                            list.Add(tempCategory);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Debug.WriteLine(ex.ToString());
                                }
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }

            return true;
        }

        /// <summary>
        /// Walks the category tree recursively. A node whose url contains the attribute path yields
        /// nothing, children included. A leaf under 1400 hits, or already filtered by brand, is
        /// fetched directly with paging. A larger leaf is split by brand, and each brand goes
        /// through _GetProductListUrl, which may split it further by price. Failures are logged and
        /// partial results are kept.
        /// </summary>
        public override List<Record> Scrap(SiteCategory category)
        {
            NewRequst();
            List<Record> container = new List<Record>();
            if (category["url"].Contains(this._TagAttr))
            {
                return container;
            }
            if (category.SubCategory.Count > 0)
            {
                foreach (SiteCategory subcategory in category.SubCategory)
                {
                    container.AddRange(this.Scrap(subcategory));
                }
            }
            else
            {
                try
                {
                    int total;
                    this._GetProductListUrlResultNum(category["url"], out total);
                    if ((total < this._DisplayMaxItemNumber * 0.8) || category["url"].Contains("mfgid"))
                    {
                        container.AddRange(this._GetProductListUrlSub(category["url"]));
                    }
                    else
                    {
                        // Example: Site + "/SR/SearchResults.aspx?&sid=5" becomes Site +
                        // "/sr/showattributes.aspx?&sid=5&attid=mfgid". The whole URL is
                        // lowercased, query values included, so the path swap matches either case.
                        string _makerurl = category["url"].ToLower();
                        _makerurl = _makerurl.Replace(this._TagSearch.ToLower(), this._TagAttr.ToLower()) + this._GetAttributesUrl("Brand");

                        foreach (SiteCategory scat in this._LoadMakerCategory(_makerurl))
                        {
                            container.AddRange(this._GetProductListUrl(scat["url"]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }

            return container;
        }

    }
}
