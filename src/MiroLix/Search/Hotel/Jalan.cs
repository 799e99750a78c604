/*
 * Crawls a hotel booking site in two phases: first building a category tree of areas, then
 * scraping hotel records for one chosen category. LoadCategory reads the domestic top page and the
 * overseas page, walks their area links (recursively for domestic areas), stores a tree with two
 * roots in _Category and may export it to XML. Scrap follows the "次へ" links from a category page
 * to collect its result pages, carrying the site's cacheInfo form state between requests as POST
 * data. _GetResult then reads those pages in parallel and turns each result block into a
 * JalanRecord, whose columns depend on the area picked from the category URL in the constructor.
 */
using MiroLix.Search.HtmlParser;
using MiroLix.Net;
using System;
using System.Collections.Generic;
using MiroLix.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Net;
using System.Xml;

namespace MiroLix.Search.Hotel
{
    /// <summary>
    /// Search engine for the hotel site; one instance serves either category loading or scraping of
    /// a single category.
    /// </summary>
    public class Jalan : Search
    {
        /// <summary>
        /// Area picked from the category URL; it decides which key set JalanRecord uses, and so the
        /// header columns and the detail fields read.
        /// </summary>
        private JalanArea _area;
        private string AllCategoriesUrl = string.Empty;
        private string _Query = string.Empty;

        /// <summary>
        /// Base of the overseas pages; the overseas area links on that page are relative to it.
        /// </summary>
        private string _OverSea = string.Empty;

        CookieContainer _myCookie = new CookieContainer();

        /// <summary>
        /// Sets the site URLs and XML file name, caps _GetResult at 8 pages fetched at once, and
        /// starts with a two-column header that stays in use when no category is given.
        /// </summary>
        public Jalan()
        {
            Site = @"http://www.jalan.net";
            _OverSea = Site + @"/kaigai";
            Xml = "jalan.xml";
            AllCategoriesUrl = Site + @"/sch/allcategories/";
            _Query = Site + @"/sch/i.html?_sac=1&_nkw=";

            MaxDegreeOfParallelism = 8;
            _header = new List<string>() { "Name", "URL" };
        }

        /// <summary>
        /// Picks the area by URL prefix: any URL outside the overseas path is Japan, and an
        /// overseas URL matching none of the listed prefixes is Other. A china URL that is neither
        /// beijing, shanghai nor dalian therefore ends as Other, and the hawaii-guam path maps to
        /// Hawaii; Guam and Saipan are never chosen here.
        /// </summary>
        public Jalan(SiteCategory category)
            :this()
        {
            string url = category["url"];
            if (url.StartsWith(@"http://www.jalan.net/kaigai"))
            {
                if (url.StartsWith(@"http://www.jalan.net/kaigai/korea"))
                {
                    _area = JalanArea.Korea;
                }
                else if (url.StartsWith(@"http://www.jalan.net/kaigai/hong-kong"))
                {
                    _area = JalanArea.HongKong;
                }
                else if (url.StartsWith(@"http://www.jalan.net/kaigai/china/beijing"))
                {
                    _area = JalanArea.BeiJing;
                }
                else if (url.StartsWith(@"http://www.jalan.net/kaigai/china/shanghai"))
                {
                    _area = JalanArea.ShangHai;
                }
                else if (url.StartsWith(@"http://www.jalan.net/kaigai/china/dalian"))
                {
                    _area = JalanArea.DaLian;
                }
                else if (url.StartsWith(@"http://www.jalan.net/kaigai/hawaii-guam"))
                {
                    _area = JalanArea.Hawaii;
                }
                else
                {
                    _area = JalanArea.Other;
                }
            }
            else
            {
                _area = JalanArea.Japan;
            }

            // The header is replaced by the area's key list, in the same order that
            // JalanRecord.Data returns values, so each exported row lines up with its columns.
            _header = JalanRecord.Keys(_area).ToList<string>();
        }

        /// <summary>
        /// Copies another search's main and sub categories into _Category as two levels, with no
        /// network access, so this instance can scrap from an already loaded tree.
        /// </summary>
        public Jalan(Search search)
            :this()
        {
            List<SiteCategory> masterCategory = new List<SiteCategory>();
            foreach (SiteCategory sc in search.MainCategories)
            {
                masterCategory.Add(sc);
            }

            _Category.Add(masterCategory.ToArray<SiteCategory>());

            List<SiteCategory> subCategory = new List<SiteCategory>();
            foreach (SiteCategory sc in search.SubCategories)
            {
                subCategory.Add(sc);
            }
            _Category.Add(subCategory.ToArray<SiteCategory>());
        }

        /// <summary>
        /// Builds two level-0 roots, domestic then overseas, each holding the sorted level-1 lists
        /// from the two loaders. Progress runs 0 to 50 for the domestic half and 50 to 100 for the
        /// overseas half. It returns true even when a loader fails, in which case that root is left
        /// with no children. Export happens only when the setting string equals "True" exactly.
        /// </summary>
        public override bool LoadCategory()
        {
            List<SiteCategory> masterCategory = new List<SiteCategory>();

            SiteCategory ssc0 = new SiteCategory(_CategoryNodeDoc, "L0"); ;
            ssc0["name"] = "日本";
            foreach (SiteCategory sc in _LoadCategoryJp())
            {
                ssc0.AppendChild(sc);
            }
            masterCategory.Add(ssc0);

            SiteCategory ssc1 = new SiteCategory(_CategoryNodeDoc, "L0"); ;
            ssc1["name"] = "海外";
            foreach (SiteCategory sc in _LoadCategoryOversea())
            {
                ssc1.AppendChild(sc);
            }
            masterCategory.Add(ssc1);

            _Category.Add(masterCategory.ToArray<SiteCategory>());

            if (Search._setting["jalan", "Xml"].Equals("True"))
            {
                this.CategoryExportXml(Xml);
            }
            return true;
        }

        /// <summary>
        /// Reads the area-links blocks of the top page and builds one level-1 category per link,
        /// each filled by _LoadJpArea. Any exception stops the scan; the entries built so far are
        /// still sorted by name and returned.
        /// </summary>
        private List<SiteCategory> _LoadCategoryJp()
        {
            List<SiteCategory> list = new List<SiteCategory>();

            try
            {
                HtmlDocument doc = htmldoc.Get(Site, "UTF-8", "");

                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }

                HtmlNode root = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNode[] nodes = root.SelectNodes(".//dl[@class = \"area-links\"]").ToArray<HtmlNode>();

                // The first pass totals the links of every block so progress can be a fraction:
                // with 40 links, the 10th category reports 50 × 10 / 40 = 12.5.
                int count = 0;

                foreach (HtmlNode node in nodes)
                {
                    HtmlNodeCollection nc = node.SelectNodes("./dd/a[@href]");
                    count += nc.Count;
                }

                foreach (HtmlNode node in nodes)
                {
                    foreach (HtmlNode hn in node.SelectNodes("./dd/a[@href]"))
                    {
                        SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L1"); ;
                        category["name"] = HtmlDoc.Decode(hn.InnerText);

                        // The overseas entry is dropped here, because the overseas tree is built
                        // from its own page by _LoadCategoryOversea.
                        if (category["name"].Contains("海外"))
                        {
                            continue; 
                        }

                        // Domestic hrefs are root-relative, so only Site is prefixed.
                        category["url"] = Site + HtmlDoc.Decode(hn.Attributes["href"].Value);

                        // Each domestic area is expanded recursively, starting at level 2.
                        foreach (SiteCategory sc in _LoadJpArea(category["url"]))
                        {
                            category.AppendChild(sc);
                        }
                        
                        list.Add(category);

                        base.ProgressChanged(50.0d * list.Count / count, null);
                    }
                }
            }
            catch (Exception)
            {
            }

            list.Sort(new Comparison<SiteCategory>(CompareByCategoryName));

            return list;
        }

        /// <summary>
        /// Reads the map-link-btn list of the overseas page; each item with a link becomes a
        /// level-1 category whose children come from _LoadOverseaArea. Items without a link are
        /// skipped.
        /// </summary>
        private List<SiteCategory> _LoadCategoryOversea()
        {
            List<SiteCategory> list = new List<SiteCategory>();

            try
            {
                HtmlDocument doc = htmldoc.Get(_OverSea, "UTF-8", "");

                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }

                HtmlNode root = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNodeCollection nodes = root.SelectNodes(".//ul[@id = \"map-link-btn\"]/li");

                foreach (HtmlNode node in nodes)
                {
                    HtmlNode hn = node.SelectSingleNode("./a[@href]");

                    if (hn == null)
                    {
                        continue;
                    }

                    SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L1"); ;
                    category["name"] = HtmlDoc.Decode(hn.InnerText);
                    // Overseas hrefs are relative to the overseas page, so they are joined to
                    // _OverSea with a slash.
                    category["url"] = _OverSea + @"/" + HtmlDoc.Decode(hn.Attributes["href"].Value);

                    foreach (SiteCategory sc in _LoadOverseaArea(category["url"]))
                    {
                        category.AppendChild(sc);
                    }

                    list.Add(category);

                    // Progress continues from 50: with 6 items, the 3rd reports 50 × 3 / 6 + 50 =
                    // 75.
                    base.ProgressChanged(50.0d * list.Count / nodes.Count + 50.0d, null);
                }
            }
            catch (Exception)
            {
            }

            list.Sort(new Comparison<SiteCategory>(CompareByCategoryName));

            return list;
        }

        /// <summary>
        /// Builds the categories of one domestic area page at the given level. Items of class
        /// s12_66b are sub-areas with a page of their own: each is named and filled by a recursive
        /// call at level + 1 but gets no url. Items of class s12_66 are leaves whose javascript
        /// link is turned into a list URL. The recursion ends on a page with no s12_66b items, and
        /// any exception returns what was built so far.
        /// </summary>
        private List<SiteCategory> _LoadJpArea(string url, int level = 2)
        {
            List<SiteCategory> list = new List<SiteCategory>();

            try
            {
                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");

                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }

                HtmlNode root = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                HtmlNodeCollection nodes = root.SelectNodes(".//li[@class = \"s12_66b\"]");

                if (nodes != null)
                {
                    foreach (HtmlNode node in nodes.Select(a => a.SelectSingleNode(".//a[@href]")))
                    {
                        // The level is encoded in the node name, so a level-2 page gives "L2"
                        // children and its sub-pages give "L3".
                        SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString()); ;
                        category["name"] = HtmlDoc.Decode(node.InnerText);

                        foreach (SiteCategory sc in _LoadJpArea(Site + node.Attributes["href"].Value, level + 1))
                        {
                            category.AppendChild(sc);
                        }
                        
                        list.Add(category);
                    }
                }

                foreach (HtmlNode node in root.SelectNodes(".//li[@class = \"s12_66\"]").ToArray<HtmlNode>())
                {
                    HtmlNode hn = node.SelectSingleNode("./a[@href]");

                    if (hn == null)
                    {
                        continue;
                    }

                    SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString()); ;
                    category["name"] = HtmlDoc.Decode(hn.InnerText);
                    // The href has the form javascript:goMap('CODE'); stripping the call text
                    // leaves CODE, which becomes the lrgCd parameter of the list URL.
                    string lrgCd = hn.Attributes["href"].Value.Replace("javascript:goMap('", "").Replace("')", "");
                    category["url"] = string.Format(@"http://www.jalan.net/uw/uwp1400/uww1400.do?dateUndecided=1&lrgCd={0}&distCd=01", lrgCd);

                    list.Add(category);
                }
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        /// Reads one overseas area page and returns its links as level-2 leaf categories with
        /// Site-prefixed URLs; no deeper levels are read. Any exception returns the entries built
        /// so far.
        /// </summary>
        private List<SiteCategory> _LoadOverseaArea(string url)
        {
            List<SiteCategory> list = new List<SiteCategory>();

            try
            {
                HtmlDocument doc = htmldoc.Get(url, "UTF-8", "");

                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }

                HtmlNode root = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                foreach (HtmlNode node in root.SelectNodes(".//div[@class = \"area-link-text\"]/ul/li").ToArray<HtmlNode>())
                {
                    HtmlNode hn = node.SelectSingleNode("./a[@href]");

                    if (hn == null)
                    {
                        continue;
                    }

                    SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L2"); ;
                    category["name"] = HtmlDoc.Decode(hn.InnerText);
                    category["url"] = Site + HtmlDoc.Decode(hn.Attributes["href"].Value);

                    list.Add(category);
                }
            }
            catch (Exception)
            {
            }

            return list;
        }

        /// <summary>
        /// Collects the result pages of a category before scraping them. Starting from a page built
        /// from category.Clone(), it adds the page and asks _GetNextPageUrl for the next one. It
        /// stops when that page's url is empty, when the page yields no result blocks, or when its
        /// hit count is not positive. Otherwise the page is added and the loop goes on. For
        /// example, if page 2 has results and page 2 has no "次へ" link, the list ends with pages 1
        /// and 2.
        /// </summary>
        public override List<Record> Scrap(SiteCategory category)
        {
            List<SiteCategory> pages = new List<SiteCategory>();

            SiteCategory page = new SiteCategory(category.Clone());
            int number;
            do
            {
                pages.Add(page);
                page = _GetNextPageUrl(page);

                // The conditions short-circuit in order, so a page with an empty url is never
                // fetched by _GetResultNum.
                if (page["url"].Equals(string.Empty) || _GetResultNum(page, out number).Count <= 0 || number <= 0)
                {
                    break;
                }
            }while (true);

            return _GetResult(pages);
        }

        /// <summary>
        /// Fetches a page and builds the next one from its "次へ" link. A page carrying cacheInfo is
        /// fetched by POST with its referer, and other pages by GET. The new page keeps the
        /// cacheInfo found on this page and gets the current URL as its referer. Any exception,
        /// including a page with no matching link, returns the page built so far, which then has no
        /// url and ends Scrap's loop.
        /// </summary>
        private SiteCategory _GetNextPageUrl(SiteCategory page)
        {
            string nextUrl = string.Empty;
            string url = page["url"];

            SiteCategory result = new SiteCategory(_CategoryNodeDoc, "L0");

            try
            {
                // url is passed by ref, so the idx replacement and the referer below use whatever
                // value the call leaves in it.
                HtmlDocument doc = page["cacheInfo"].Equals(string.Empty) ? htmldoc.Get(url, "UTF-8", "") : htmldoc.Post4Html(ref url, page["referer"], "cacheInfo=" + page["cacheInfo"]);

                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }

                HtmlNode root = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode info = root.SelectSingleNode("//input[@name = \"cacheInfo\" and @value]");
                string queryString = string.Empty;
                if (info != null)
                {
                    // The value is later sent raw after "cacheInfo=" in a form body; turning %
                    // into %25 keeps it literal once the server decodes the form.
                    result["cacheInfo"] = info.Attributes["value"].Value.Replace("%", "%25");

                    HtmlNode year = root.SelectSingleNode("//input[@name = \"stayYear\" and @value]");
                    HtmlNode month = root.SelectSingleNode("//input[@name = \"stayMonth\" and @value]");
                    HtmlNode day = root.SelectSingleNode("//input[@name = \"stayDay\" and @value]");
                    HtmlNode count = root.SelectSingleNode("//input[@name = \"stayCount\" and @value]");
                    HtmlNode roomCrackE = root.SelectSingleNode("//input[@name = \"roomCrackE\" and @value]");
                    HtmlNode rootCd = root.SelectSingleNode("//input[@name = \"rootCd\" and @value]");
                    HtmlNode screenId = root.SelectSingleNode("//input[@name = \"screenId\" and @value]");
                    // These hidden stay fields are copied into the next URL only on the cacheInfo
                    // path below, where they go along with the posted cacheInfo.
                    queryString = string.Format(@"stayYear={0}&stayMonth={1}&stayDay={2}&stayCount={3}&roomCrackE={4}&rootCd={5}&screenId={6}",
                        year.Attributes["value"].Value,
                        month.Attributes["value"].Value,
                        day.Attributes["value"].Value,
                        count.Attributes["value"].Value,
                        roomCrackE.Attributes["value"].Value,
                        rootCd.Attributes["value"].Value,
                        screenId.Attributes["value"].Value);
                }

                // First throws InvalidOperationException when no anchor matches, so on the last
                // page control goes to the catch and no url is set.
                HtmlNode next = root.SelectNodes(".//a").First(node => node.InnerText.Equals("次へ") && node.Attributes.Contains("href"));

                if (next != null)
                {
                    nextUrl = next.Attributes["href"].Value;

                    // An onclick of the form javascript:selectPage('N'); gives the next index N.
                    // If the URL already has idx, the number is swapped in, so "...&idx=30" with N
                    // = 60 becomes "...&idx=60". Otherwise idx is appended, along with the stay
                    // fields and vosFlg=6 when cacheInfo is present.
                    if (next.Attributes.Contains("onclick"))
                    {
                        string page_no = next.Attributes["onclick"].Value.Replace("javascript:selectPage('", "").Replace("');", "");
                        Regex regex = new Regex("idx=[0-9]*");
                        Match m = regex.Match(url);

                        if (m.Success)
                        {
                            nextUrl = url.Replace(m.Value, string.Format("idx={0}", page_no.ToString()));
                        }
                        else
                        {
                            if (result["cacheInfo"].Equals(string.Empty))
                            {
                                nextUrl = string.Format("{0}&idx={1}", url, page_no.ToString());
                            }
                            else
                            {
                                nextUrl = string.Format("{0}&idx={1}&{2}&vosFlg=6", url, page_no.ToString(), queryString);
                            }
                        }

                        Trace.WriteLine(nextUrl, next.Attributes["onclick"].Value);
                        result["url"] = nextUrl;
                        result["referer"] = url;
                    }
                    else
                    {
                        // A plain href link is taken relative to the site root.
                        nextUrl = Site + HtmlDoc.Decode(nextUrl);
                        Trace.WriteLine(nextUrl);
                        result["url"] = nextUrl;
                        result["referer"] = url;
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Reads every collected page in parallel, at most MaxDegreeOfParallelism at once, and
        /// builds one record per result block. A block is skipped when GetBrief fails, while the
        /// result of RefreshDetails is ignored, so a record whose detail page failed is still kept.
        /// Each page is fetched again here by _GetResultNum. Records are added in completion order,
        /// not page order.
        /// </summary>
        private List<Record> _GetResult(List<SiteCategory> pages)
        {
            List<Record> _list = new List<Record>();

            Parallel.ForEach(pages, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism }, page =>
                {
                    int number;
                    List<HtmlNode> list = _GetResultNum(page, out number);

                    if (list.Count > 0)
                    {
                        foreach (HtmlNode node in list)
                        {
                            // Not disposed: Dispose clears the extended info the returned records
                            // still export.
                            JalanRecord product = new JalanRecord(this, _area);
                            {
                                if (!product.GetBrief(node))
                                {
                                    continue;
                                }

                                product.RefreshDetails();

                                // List<T> is not thread-safe; the lock keeps the parallel workers
                                // from corrupting the shared list.
                                lock (_list)
                                {
                                    _list.Add(product);
                                }
                                // One progress event per record, raised from the worker thread
                                // that built it.
                                ProgressChanged(new SearchEventArgs() { Product = product });
                            }
                        }
                    }
                });

            return _list;
        }

        /// <summary>
        /// Fetches a page by GET or, when cacheInfo is set, by POST. count receives the hit count
        /// shown in the s16_F60b span, and the result-body blocks of that page are returned. When
        /// the span is missing or not an integer, or any exception occurs, count stays 0 and the
        /// list stays empty, which makes Scrap stop. page["count"] records how many blocks this
        /// page held.
        /// </summary>
        private List<HtmlNode> _GetResultNum(SiteCategory page, out int count)
        {
            count = 0;
            string url = page["url"];
            List<HtmlNode> temp = new List<HtmlNode>();

            try
            {
                HtmlDocument doc = page["cacheInfo"].Equals(string.Empty) ? htmldoc.Get(url, "UTF-8", "") : htmldoc.Post4Html(ref url, page["referer"], "cacheInfo=" + page["cacheInfo"]);

                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }

                HtmlNode root = doc.DocumentNode.SelectSingleNode(@"//html[1]//body[1]");
                // The class value includes a trailing space and is matched exactly, so the space
                // is part of the match.
                HtmlNode resultNum = root.SelectSingleNode(@".//span[@class = ""s16_F60b ""]");
                if (resultNum != null && int.TryParse(resultNum.InnerText, out count))
                {
                    temp.AddRange(root.SelectNodes(".//div[@class = \"result-body\"]"));
                    page["count"] = temp.Count.ToString();
                    Trace.WriteLine(page["url"], string.Format("cnt:{0}", page["count"]));
                }
            }
            catch (Exception)
            {
            }

            return temp;
        }
    }
}
