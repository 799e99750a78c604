/*
 * Scrapes an eBay-style marketplace chosen by nation. It walks the all-categories page and each
 * category's result pages to build a tree of SiteCategory nodes, and it turns a keyword or
 * category URL into Record objects. A search first counts hits with _GetProductListUrlResultNum.
 * When the count passes 10,000, GetScappableUrls splits the query into price bands by bisection;
 * _GetProductListUrl then pages through each band 200 items at a time, and _ParseSearchResult
 * turns listing nodes into EbayRecord objects. The SetFilter methods rewrite category URLs with
 * query parameters and re-count each node, dropping nodes with no hits. Parallel loops add to
 * shared lists only under _myLock.
 */
using MiroLix;
using MiroLix.Diagnostics;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace MiroLix.Search.Ebay
{
    /// <summary>
    /// eBayサイトの国別検索
    /// </summary>
    public class Ebay : Search
    {

        /// <summary>
        /// Class values that mark a block of subcategory links on a results page; _LoadCategory(ref
        /// ...) compares a div's whole class attribute against this list, so a div carrying extra
        /// classes besides one of these does not match.
        /// </summary>
        static IList<string> _catsGroupList = new List<string> { "catsgroup", "CategoriesGroupContainer" };
        /// <summary>
        /// Set by the public constructor to the site's all-categories page, which _Load fetches; it
        /// stays empty until then.
        /// </summary>
        private string AllCategoriesUrl = String.Empty;
        /// <summary>
        /// Keyword search prefix ending in "&amp;_nkw=", so callers append the terms joined by '+'.
        /// It already requests 200 items per page.
        /// </summary>
        private string _Query = String.Empty;
        /// <summary>
        /// Root to which a seller name is appended, after a '/', in _ProviderExisted.
        /// </summary>
        private string _ProviderUrlRoot = String.Empty;
        #region 地域使い分け
        /// <summary>
        /// Location filter suffixes keyed by the place name that SetFilterLocation receives. The
        /// value is appended to a URL exactly as written, and a name not listed here leaves the URL
        /// unchanged.
        /// </summary>
        static IDictionary<string, string> _Location = new Dictionary<string, string>
        {
			{ "UnitedStates Only", "&LH_PrefLoc=1" },
            { "NorthAmerica", "&LH_PrefLoc=3" },
            { "worldwide", "&LH_PrefLoc=2" },
        };

        #endregion

        /// <summary>
        /// Ebayサイトのリスト
        /// </summary>
        static IDictionary<Nation, String> _SiteList = new Dictionary<Nation, String> {
			{ Nation.Argentina, "http://www.mercadolibre.com.ar" },
			{ Nation.Australia, "http://www.ebay.com.au" },
			{ Nation.Austria, "http://www.ebay.at" },
			{ Nation.Belgium, "http://www.ebay.be" },
			{ Nation.Brazil, "http://www.mercadolivre.com.br" },
			{ Nation.Canada, "http://www.ebay.ca" },
			{ Nation.China, "http://www.ebay.com.cn" },
			{ Nation.CzechRepublic, "http://www.ebay.cz" },
			{ Nation.Denmark, "http://www.ebay.dk" },
			{ Nation.Finland, "http://www.ebay.fi" },
			{ Nation.France, "http://www.ebay.fr" },
			{ Nation.Germany, "http://www.ebay.de" },
			{ Nation.Greece, "http://www.ebay.gr" },
			{ Nation.HongKong, "http://www.ebay.com.hk" },
			{ Nation.Hungary, "http://www.ebay.hu" },
			{ Nation.India, "http://www.ebay.in" },
			{ Nation.Ireland, "http://www.ebay.ie" },
			{ Nation.Italy, "http://www.ebay.it" },
			{ Nation.Korea, "http://www.auction.co.kr/default.html" },
			{ Nation.Malaysia, "http://www.ebay.com.my" },
			{ Nation.Mexico, "http://www.mercadolibre.com.mx" },
			{ Nation.Netherlands, "http://www.ebay.nl" },
			{ Nation.NewZealand, "http://pages.ebay.com/nz" },
			{ Nation.Norway, "http://www.ebay.no" },
			{ Nation.Philippines, "http://www.ebay.ph" },
			{ Nation.Poland, "http://www.ebay.pl" },
			{ Nation.Portugal, "http://www.ebay.pt" },
			{ Nation.Russia, "http://www.ebay.ru" },
			{ Nation.Singapore, "http://www.ebay.com.sg" },
			{ Nation.Spain, "http://www.ebay.es" },
			{ Nation.Sweden, "http://www.tradera.com" },
			{ Nation.Switzerland, "http://www.ebay.ch" },
			{ Nation.Taiwan, "http://www.ruten.com.tw" },
			{ Nation.Thailand, "http://www.ebay.co.th" },
			{ Nation.Turkey, "http://www.gittigidiyor.com" },
			{ Nation.UnitedStates, "http://www.ebay.com" },
			{ Nation.UnitedKingdom, "http://www.ebay.co.uk" },
			{ Nation.Vietnam, "http://www.ebay.vn" },
        };

        /// <summary>
        /// Per-area pattern handed to GetCategoryCount to pick the digits and separators out of the
        /// result-count text; France and Australia also allow whitespace and Switzerland an
        /// apostrophe. For an area missing here, _GetProductListUrlResultNum returns null with a
        /// count of 0 before any request, so no search, paging or filter count works for it.
        /// </summary>
        static IDictionary<Nation, string> CntFormatList = new Dictionary<Nation, string>
        {
			{ Nation.UnitedStates, @"[0-9,\.]*"},
			{ Nation.UnitedKingdom, @"[0-9,\.]*"},
			{ Nation.France, @"[0-9,\.\s]*"},
			{ Nation.Australia,  @"[0-9,\.\s]*"},
			{ Nation.Germany, @"[0-9,\.]*"},
			{ Nation.Switzerland, @"[0-9,\.\']*"},
			{ Nation.Italy,@"[0-9,\.]*"},
			{ Nation.Spain,@"[0-9,\.]*"},
		};
        /// <summary>
        /// Top-level (L0) categories collected by _Load; cleared at the start of each load and then
        /// added to _Category as one array.
        /// </summary>
        List<SiteCategory> _1stCategory = new List<SiteCategory>();
        /// <summary>
        /// Hit count of the last query passed to GetScappableUrls; ProgressChanged receives it as
        /// the total each time a record is parsed.
        /// </summary>
        private int _SearchResultNum;
        /// <summary>
        /// Upper price bound used when the page's reported maximum is not above its minimum.
        /// </summary>
        private const double _FixedMaxValue = 100000.0;
        /// <summary>
        /// Page-size parameter added to search URLs; _DisplayItem must hold the same number,
        /// because the page count in _GetProductListUrlSub is derived from it and a mismatch would
        /// skip pages or fetch some twice.
        /// </summary>
        private const string _CntPageTag = "&_ipg=200";
        private const int _DisplayItem = 200;
        /// <summary>
        /// Result count above which GetScappableUrls splits a query into price bands;
        /// _SetPriceFilter keeps halving a band while it still reports more than 9,500 hits.
        /// </summary>
        private const int _DisplayMaxItemNumber = 10000;
        /// <summary>
        /// Narrowest price band _SetPriceFilter will still bisect; a band this narrow or narrower
        /// is kept even when it holds more than 9,500 hits.
        /// </summary>
        private const double _MinInterval = 0.2;
        /// <summary>
        /// Buy-it-now query fragment with no leading '&amp;', so SetFilterBuyItNow supplies the
        /// separator; it also carries the 200-per-page size.
        /// </summary>
        const string CondButItNow = @"rt=nc&LH_BIN=1" + _CntPageTag;

        /// <summary>
        /// Private base constructor: it sets US defaults and the header list. The public
        /// constructor chains to it and then overwrites Area, Site and Xml for the chosen area.
        /// </summary>
        private Ebay()
        {
            this.Area = Nation.UnitedStates;
            this.Site = _SiteList[this.Area];
            this.Xml = new Uri(this.Site).Host + ".xml";
            _header = new List<String>() { "Name", "Seller", "Condition", "Number", "Image", "Price", "URL" };
        }

        /// <summary>
        /// 国選択
        /// </summary>
        /// <param name="area"></param>
        public Ebay(Nation area = Nation.UnitedStates)
            : this()
        {
            // An area without an entry in _SiteList falls back to the US site, so Area may differ
            // from the argument afterwards.
            this.Area = area;
            if (!_SiteList.ContainsKey(area))
            {
                this.Area = Nation.UnitedStates;
            }
            this.Site = _SiteList[this.Area];
            this.Xml = new Uri(this.Site).Host + ".xml";
            this.AllCategoriesUrl = this.Site + @"/sch/allcategories/all-categories/";
            _Query = this.Site + String.Format(@"/sch/i.html?_sac=1{0}&_nkw=", _CntPageTag);
            _ProviderUrlRoot = this.Site + @"/usr";
        }

        /// <summary>
        /// Only the categories are copied from the other search. Area, Site and the URLs follow its
        /// area (the US site when eBay has none there).
        /// </summary>
        public Ebay(Search search)
            : this(search.Area)
        {
            //categorylist
            var list = new List<SiteCategory>();
            // Copies the other search's main categories into _Category as one array and then its
            // subcategories as a second, keeping their order; nothing here fetches pages or calls
            // LoadCategory.
            foreach (var cat in search.MainCategories)
            {
                list.Add(cat);
            }
            _Category.Add(list.ToArray());

            //subcategorylist
            var subList = new List<SiteCategory>();
            foreach (var cat in search.SubCategories)
            {
                subList.Add(cat);
            }
            _Category.Add(subList.ToArray());
        }

        /// <summary>
        /// カテゴリリストを読み込み
        /// </summary>
        /// <returns></returns>
        public override bool LoadCategory()
        {
            // NewRequst runs before loading, as in Do, DoAsync, Scrap and the keyword Division.
            // The XML export happens only when the setting under this site's Xml key reads exactly
            // "True", and the load result is returned either way.
            NewRequst();
            var result = _Load();
            if (_setting[this.Xml, "Xml"].Equals("True"))
            {
                this.CategoryExportXml(Xml);
            }
            return result;
        }

        /// <summary>
        /// Builds the L0 level from the all-categories page. Each paragraph whose style starts with
        /// "margin-top" and holds a link becomes one category, and the lists under it become its L1
        /// children through _LoadCategory(HtmlNode). An exception ends the scan but keeps what was
        /// collected. The sorted result is added to _Category even when empty, and false is
        /// returned only when no category was found.
        /// </summary>
        private bool _Load()
        {
            HtmlDocument doc = htmldoc.Get(AllCategoriesUrl, "UTF-8");
            _1stCategory.Clear();
            try
            {

                // A missing document is turned into an exception so the catch below handles it
                // like any other parse failure.
                if ((doc == null) || (doc.DocumentNode == null)) throw new Exception();
                var allcategory = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                // The XPath starts with "//", so it searches from the document root rather than
                // only inside the body node selected above.
                var CategoryList = allcategory.SelectNodes("//p[starts-with(@style , \"margin-top\")]").ToArray();
                foreach (var cat in CategoryList)
                {
                    var cata = cat.SelectSingleNode("./a[@href]");
                    // Stopping is checked per paragraph; the categories already added are still
                    // sorted and stored.
                    if (IsStopRequested) break;
                    if (cata != null)
                    {
                        var category = new SiteCategory(_CategoryNodeDoc, "L0");
                        category["name"] = HtmlDoc.Decode(cata.InnerText).Trim();
                        category["url"] = HtmlDoc.Decode(cata.Attributes["href"].Value);
                        foreach (var child in _LoadCategory(cat))
                        {
                            category.AppendChild(child);
                        }
                        _1stCategory.Add(category);
                    }
                    // Progress is the count of categories built divided by the count of
                    // paragraphs, e.g. 3 categories out of 10 paragraphs reports 30.0; paragraphs
                    // without a link do not raise it.
                    ProgressChanged(100.0 * _1stCategory.Count / CategoryList.Count());
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            // Sorting by name after the loop gives a fixed order whatever the page order was.
            _1stCategory.Sort(CompareByCategoryName);
            _Category.Add(_1stCategory.ToArray());
            if (_1stCategory.Count == 0) return false;
            return true;
        }


        private string checkUrl(string origin)
        {
            var uri = new Uri(origin);
            var pathstr = uri.AbsolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var list = pathstr.ToList().Select(t => t.Trim('-')).ToList();
            var path = String.Format(@"{0}://{1}/{2}", uri.Scheme, uri.Host, String.Join<string>(@"/", list));
            if (!path.EndsWith("i.html"))
            {
                return path + "/i.html";
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Builds the L1 children of one top-level paragraph. Each list item's first linked anchor
        /// becomes a category whose URL is the normalised search page plus buy-it-now and page-size
        /// parameters. Its deeper levels come from _LoadCategory(ref ...) starting at level 2.
        /// Items run in parallel, so the list is sorted afterwards. A failing item is logged and
        /// skipped without affecting the others.
        /// </summary>
        private List<SiteCategory> _LoadCategory(HtmlNode cat)
        {
            var list = new List<SiteCategory>();
            if (IsStopRequested) return list;
            var subtrees = cat.SelectNodes(@".//ul/li");

            // Parallelism is capped by the number of items as well as by the configured maximum.
            Parallel.ForEach(subtrees,
              new ParallelOptions
              {
                  MaxDegreeOfParallelism =
                      Math.Min(subtrees.Count(),
                              MaxDegreeOfParallelism)
              },
            div =>
            {
                if (IsStopRequested) return;
                try
                {
                    var subs = div.SelectNodes(@".//a").Where(sub => sub.Attributes.Contains("href")).ToArray();
                    // Indexing the first anchor throws when an item has no linked anchor; the
                    // catch below then skips that item.
                    HtmlNode anchor = subs[0];
                    string url = checkUrl(anchor.Attributes["href"].Value) + @"?rt=nc&LH_BIN=1" + _CntPageTag;
                    string name = HtmlDoc.Decode(anchor.InnerText);
                    var category = new SiteCategory(_CategoryNodeDoc, "L1");
                    category["name"] = name;
                    category["url"] = url;
                    var children = _LoadCategory(ref category, 2, null);

                    foreach (var child in children) category.AppendChild(child);

                    Debug.WriteLine(category["url"], String.Format("{0}:Sub({1})", category["name"], children.Count));
                    // The list is shared by all worker threads, so adds go through _myLock.
                    lock (_myLock)
                    {
                        list.Add(category);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.ToString());
                }
            });
            list.Sort(CompareByCategoryName);
            return list;
        }

        /// <summary>
        /// Reads one category's results page and returns its children at the given level. A
        /// preferred-results link or a "Refine results" link is followed first by recursing with
        /// the rewritten URL. The caller's category object is updated in place, so its url ends as
        /// the page actually read. Children come from three kinds of container divs. A linked child
        /// either takes its nested cat-link entries as grandchildren at level+1 or loads them
        /// through the string overload. Any failure is logged, and the children found so far are
        /// returned sorted.
        /// </summary>
        private List<SiteCategory> _LoadCategory(ref SiteCategory c, int level, Action<double> progress)
        {
            var list = new List<SiteCategory>();
            var url = c["url"];
            try
            {
                var doc = htmldoc.Get(url, "UTF-8");
                if ((doc == null) || (doc.DocumentNode == null)) throw new Exception();
                var all = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                // Both selections are checked because only the link holds the new address; the
                // buy-it-now and page-size parameters are appended to its href.
                if ((all.SelectSingleNode(".//div[@class = \"preferSRE\"]") != null) &&
                    (all.SelectSingleNode(".//div[@class = \"preferSRE\"]/a") != null))
                {
                    c["url"] = all.SelectSingleNode(".//div[@class = \"preferSRE\"]/a").Attributes["href"].Value + @"?rt=nc&LH_BIN=1" + _CntPageTag;
                    // The redirected page is read at the same level, and its result is returned
                    // directly without reading this page further.
                    return _LoadCategory(ref c, level, progress);
                }
                if ((all.SelectSingleNode(".//div/a[contains(.,\"Refine results\")]") != null))
                {
                    c["url"] = all.SelectSingleNode(".//div/a[contains(.,\"Refine results\")]").Attributes["href"].Value + @"?rt=nc&LH_BIN=1" + _CntPageTag;
                    return _LoadCategory(ref c, level, progress);

                }
                // A "see all" link replaces both the category's URL and the URL counted below,
                // without the recursion used for the two cases above.
                var Hseeall = all.SelectSingleNode(@"*[@class = ""hseeall""]/a[@href]");
                if (Hseeall != null)
                    c["url"] = url = Hseeall.Attributes["href"].Value;

                int result;
                // Only the page body is used here; the count is not used. When the area has no
                // count pattern or the page shows its zero-results text, the body is null, the
                // next line throws into the catch, and an empty list is returned.
                var res = _GetProductListUrlResultNum(url, out result);
                var tags = res.SelectNodes(@".//div");
                // Union removes a div matched by more than one rule, so each container is
                // processed once.
                var subcategories = tags.Where(d => ((d.Id != null) && (d.Id.Equals("CategoriesGroupContainer")))).
                                     Union(tags.Where(d => ((d.Attributes.Contains("class")) &&
                                                            (_catsGroupList.Contains(d.Attributes["class"].Value))))).
                                     Union(tags.Where(d => ((d.Id != null) && (d.Id.Equals("LeftNavCategoryContainer")))));
                if ((subcategories == null) || (subcategories.Count() == 0))
                {
                    Debug.WriteLine("Debug:No CategoriesGroupContainer");
                }
                foreach (var div in subcategories)
                {
                    // progress is called with the same share, 100 divided by the number of
                    // containers, both before and after each container.
                    if (progress != null) progress(100.0 / subcategories.Count());
                    var sub = div.SelectSingleNode(@"./div/a[@href]");
                    if (sub != null)
                    {
                        Debug.WriteLine(sub.Attributes["href"].Value);
                        // The count is the first parenthesised run of digits and commas in the
                        // link's parent text, e.g. "Coins (1,234)" gives "1,234" once the
                        // parentheses are trimmed. With no match the count is left empty.
                        var countreg = new Regex(@"\([0-9,]*\)");
                        var count = countreg.Match(sub.ParentNode.InnerText);

                        var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
                        category["name"] = HtmlDoc.Decode(sub.InnerText);
                        category["url"] = HtmlDoc.Decode(sub.Attributes["href"].Value); ;
                        category["count"] = count.Success ? count.Value.Trim('(', ')') : String.Empty;
                        // Nested cat-link divs give grandchildren directly. Without them another
                        // page is fetched for this child, which may recurse again, one request per
                        // level.
                        var subsub = div.SelectNodes(@".//div[@class=""cat-link""]");
                        if (subsub != null)
                        {
                            foreach (var subsubdiv in subsub)
                            {
                                var subsubsubAs = subsubdiv.SelectSingleNode(@"./a[1]");
                                if (subsubsubAs != null)
                                {
                                    var subsubsubCountreg = new Regex(@"\([0-9,]*\)");
                                    count = subsubsubCountreg.Match(subsubsubAs.ParentNode.InnerText);

                                    var subsubcategory = new SiteCategory(_CategoryNodeDoc, "L" + (level + 1).ToString());
                                    subsubcategory["name"] = HtmlDoc.Decode(subsubsubAs.InnerText);
                                    subsubcategory["url"] = HtmlDoc.Decode(subsubsubAs.Attributes["href"].Value); ;
                                    subsubcategory["count"] = count.Success ? count.Value.Trim('(', ')') : String.Empty;
                                    category.AppendChild(subsubcategory);

                                }
                            }
                        }
                        else
                        {
                            var subidchild = _LoadCategory(category["url"], level + 1, null);
                            foreach (var child in subidchild) category.AppendChild(child);
                        }

                        list.Add(category);
                    }
                    else
                    {
                        // A container with no linked heading contributes its cat-link entries as
                        // siblings at this same level, not as children.
                        var subsubdivs = div.SelectNodes(@".//div[@class=""cat-link""]");
                        if (subsubdivs != null)
                        {
                            foreach (var subsubdiv in subsubdivs)
                            {
                                var subsubsubA = subsubdiv.SelectSingleNode(@"./a[1]");
                                if (subsubsubA != null)
                                {
                                    // This pattern also accepts dots in the count, unlike the
                                    // others in this method.
                                    var subsubsubCountreg = new Regex(@"\([0-9,\.]*\)");
                                    var count = subsubsubCountreg.Match(subsubsubA.ParentNode.InnerText);

                                    var subsubcategory = new SiteCategory(_CategoryNodeDoc, "L" + (level).ToString());
                                    subsubcategory["name"] = HtmlDoc.Decode(subsubsubA.InnerText);
                                    subsubcategory["url"] = HtmlDoc.Decode(subsubsubA.Attributes["href"].Value); ;
                                    subsubcategory["count"] = count.Success ? count.Value.Trim('(', ')') : String.Empty;
                                    list.Add(subsubcategory);
                                }
                            }
                        }
                    }
                    if (progress != null) progress(100.0 / subcategories.Count());
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            list.Sort(CompareByCategoryName);
            return list;
        }

        /// <summary>
        /// Same extraction as the ref overload, but it follows no redirect or see-all links and
        /// looks only at divs with id CategoriesGroupContainer or class catsgroup. Division calls
        /// it at level 0 for seller pages and keyword searches, and both overloads call it for
        /// deeper levels.
        /// </summary>
        private SiteCategories _LoadCategory(string url, int level, Action<double> progress)
        {
            var list = new SiteCategories();
            try
            {
                int result;
                var res = _GetProductListUrlResultNum(url, out result);
                Debug.WriteLine("[URL(" + result.ToString() + ")]" + url);
                var tags = from d in res.SelectNodes(@".//div[@id = ""CategoriesGroupContainer"" or @class = ""catsgroup""]") select d;

                foreach (var div in tags)
                {
                    if (progress != null) progress(100.0 / tags.Count());
                    var sub = div.SelectSingleNode(@"./div/a[@href]");
                    if (sub != null)
                    {
                        Debug.WriteLine(sub.Attributes["href"].Value);
                        var countreg = new Regex(@"\([0-9,]*\)");
                        var count = countreg.Match(sub.ParentNode.InnerText);

                        var category = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString());
                        category["name"] = HtmlDoc.Decode(sub.InnerText);
                        category["url"] = HtmlDoc.Decode(sub.Attributes["href"].Value); ;
                        category["count"] = count.Success ? count.Value.Trim('(', ')') : String.Empty;
                        var subsub = div.SelectNodes(@".//div[@class=""cat-link""]");
                        if (subsub != null)
                        {
                            foreach (var subsubdiv in subsub)
                            {
                                var subsubsubAs = subsubdiv.SelectSingleNode(@"./a[1]");
                                if (subsubsubAs != null)
                                {
                                    var subsubsubCountreg = new Regex(@"\([0-9,]*\)");
                                    count = subsubsubCountreg.Match(subsubsubAs.ParentNode.InnerText);

                                    var subsubcategory = new SiteCategory(_CategoryNodeDoc, "L" + (level + 1).ToString());
                                    subsubcategory["name"] = HtmlDoc.Decode(subsubsubAs.InnerText);
                                    subsubcategory["url"] = HtmlDoc.Decode(subsubsubAs.Attributes["href"].Value); ;
                                    subsubcategory["count"] = count.Success ? count.Value.Trim('(', ')') : String.Empty;
                                    category.AppendChild(subsubcategory);

                                }
                            }
                        }
                        else
                        {
                            // Recursion goes one level deeper per page until a page has no
                            // container with a linked heading or lists its subcategories as
                            // cat-link entries.
                            var subidchild = _LoadCategory(category["url"], level + 1, null);
                            foreach (var child in subidchild) category.AppendChild(child);
                        }

                        list.Add(category);
                    }
                    else
                    {
                        var subsubdivs = div.SelectNodes(@".//div[@class=""cat-link""]");
                        if (subsubdivs != null)
                        {
                            foreach (var subsubdiv in subsubdivs)
                            {
                                var subsubsubA = subsubdiv.SelectSingleNode(@"./a[1]");
                                if (subsubsubA != null)
                                {
                                    var subsubsubCountreg = new Regex(@"\([0-9,]*\)");
                                    var count = subsubsubCountreg.Match(subsubsubA.ParentNode.InnerText);

                                    var subsubcategory = new SiteCategory(_CategoryNodeDoc, "L" + (level).ToString());
                                    subsubcategory["name"] = HtmlDoc.Decode(subsubsubA.InnerText);
                                    subsubcategory["url"] = HtmlDoc.Decode(subsubsubA.Attributes["href"].Value); ;
                                    subsubcategory["count"] = count.Success ? count.Value.Trim('(', ')') : String.Empty;
                                    list.Add(subsubcategory);
                                }
                            }
                        }
                    }
                    if (progress != null) progress(100.0 / tags.Count());
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            list.Sort(CompareByCategoryName);
            return list;
        }

        /// <summary>
        /// Turns one results page into records. Only the div with id ResultSetItems is read. Its
        /// listings come from the first selector that matches among offer tables, offer divs, and
        /// list items whose id starts with "item". Listings are briefed in parallel, but
        /// RefreshDetails, the add and the progress report run under _myLock, so detail loading
        /// goes one record at a time. AnalysitcsReport runs outside the lock for every briefed
        /// record, including one whose details failed.
        /// </summary>
        private IEnumerable<Record> _ParseSearchResult(string url, HtmlNodeCollection nodes)
        {
            var list = new List<Record>();
            Debug.WriteLine(url);
            try
            {
                foreach (HtmlNode node in nodes)
                {
                    if ((node.Id != null) && (node.Id.Equals("ResultSetItems")))
                    {
                        var items = node.SelectNodes(@".//table[@itemprop = ""offers""]");
                        if (items == null)
                        {
                            items = (node.SelectNodes(@".//div[@class = ""offers""]") != null) ? node.SelectNodes(@".//div[@class = ""offers""]") :
                                    node.SelectNodes(@".//li[starts-with (@id,""item"")]");
                        }
                        if ((items != null) && (items.Count() > 0))
                        {
                            Parallel.ForEach(items,
                                             new ParallelOptions
                                             {
                                                 MaxDegreeOfParallelism =
                                                     Math.Min(items.Count(),
                                                             MaxDegreeOfParallelism)
                                             },
                                             item =>
                                             {
                                                 if (IsStopRequested) return;
                                                 var record = new EbayRecord(this);
                                                 {

                                                     if (record.GetBrief(item))
                                                     {
                                                         lock (_myLock)
                                                         {
                                                             if (record.RefreshDetails())
                                                             {
                                                                 list.Add(record);
                                                                 ProgressChanged(_SearchResultNum, record);
                                                             }
                                                         }
                                                         AnalysitcsReport(record);
                                                     }
                                                 }
                                             });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("[ParseSearchResult]" + url);
                Debug.WriteLine(e.ToString());
            }
            // The array is built after all parallel work ends. An exception from a listing
            // surfaces after the loop and is logged, and the records added before it are still
            // returned.
            return list.ToArray();
        }

        /// <summary>
        /// Get ProductListUrl for each scraper
        /// </summary>
        /// <param name="cat"></param>
        /// <returns></returns>
        public List<Record> _GetProductListUrlSub(string cat)
        {
            // Fetches every result page of one URL and parses it. The count is read first, then
            // pages 1 through count/200+1 are requested with &_pgn; e.g. 450 hits gives 450/200+1
            // = 3 pages. A failed page is logged and skipped, and the other pages are still read.
            var list = new List<Record>();
            try
            {
                int retrytime = 0,
                    result;
                _GetProductListUrlResultNum(cat, out result);
                // While the reported count is exactly 10, it is read again after a five-minute
                // pause, at most five times, so this method can block for up to 25 minutes.
                while ((result == 10) && (retrytime < 5))
                {
                    Thread.Sleep(new TimeSpan(hours: 0, minutes: 5, seconds: 0));
                    _GetProductListUrlResultNum(cat, out result);
                    retrytime++;
                }
                // A count of 0 fetches no pages and returns an empty list.
                if (result > 0)
                {
                    for (var page = 0; (page < ((result / _DisplayItem) + 1)) && (!IsStopRequested); page++)
                    {
                        // cat is expected to already hold a query string, since the page number is
                        // appended with '&'.
                        var url = @"" + cat + @"&_pgn=" + (page + 1);
                        try
                        {
                            int num;
                            var innterdoc = _GetProductListUrlResultNum(url, out num);
                            var note = innterdoc.SelectNodes(@".//div");
                            if ((note != null) && (note.Count > 0))
                            {
                                list.AddRange(_ParseSearchResult(url, note));
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.WriteLine(e.ToString());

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

        /// <summary>
        /// Collects price-band URLs for the base URL. A band reporting more than 9,500 hits and
        /// wider than 0.2 is split at its midpoint, and each half is handled the same way.
        /// Otherwise the band URL is added when it has any hits. E.g. 0–100 with 20,000 hits
        /// becomes 0–50 and 50–100, and each half is counted again. The midpoint is a bound of both
        /// halves, and each band costs at least one count request.
        /// </summary>
        private void _SetPriceFilter(ref List<string> list, string url, double low, double high)
        {
            // Each bound is formatted by ToString("f") in the culture named by Culture.NationName,
            // so it uses that culture's default decimal places and decimal separator, e.g. 12.5
            // becomes "12,50" in a culture that writes decimals with a comma.
            var tarurl = String.Format(@"{2}&_mPrRngCbx=1&_udlo={0:f3}&_udhi={1:f3}",
                                        low.ToString(@"f", new CultureInfo(this.Culture.NationName)),
                                        high.ToString(@"f", new CultureInfo(this.Culture.NationName)),
                                        url);
            if (IsStopRequested) return;
            int result;
            _GetProductListUrlResultNum(tarurl, out result);
            if ((result > 9500) && (Math.Abs(high - low) > _MinInterval))
            {

                _SetPriceFilter(ref list, url, low, (low + high) / 2);
                _SetPriceFilter(ref list, url, (low + high) / 2, high);
            }
            else
            {
                Debug.WriteLine(tarurl, String.Format("price list[{0:f3}-{1:f3}:{2}]", low, high, result));
                if (result > 0) list.Add(tarurl);
            }
        }

        /// <summary>
        /// Fetches a URL, returns its page body, and writes the total hit count to total. Up to
        /// five fetches are made until a count is found. The count text goes through
        /// GetCategoryCount with the area's pattern and is parsed as an int. It returns null when
        /// the area has no pattern or the page shows the zero-results text. total stays 0 whenever
        /// no count could be read, including after a failed fetch.
        /// </summary>
        private HtmlNode _GetProductListUrlResultNum(string cat,out int total)
        {
            total = 0;
            int retrytime = 0;
            HtmlNode all = null;
            try
            {
               
                 // Areas without a count pattern stop here before any request.
                 if(!CntFormatList.ContainsKey(this.Area))return null;

                do
                {
                    var doc = htmldoc.Get(cat, "UTF-8");
                    if ((doc == null) || (doc.DocumentNode == null)) throw new Exception();
                    retrytime++;
                    all = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");


                    // A zero-results text returns null at once, without further attempts.
                    if ((all.SelectSingleNode(@".//p[@class=""sm-md""]") != null) && hasNoResult(all.SelectSingleNode(@".//p[@class=""sm-md""]")))
                        return null;

                    // Two page layouts are tried for the count element: the listingscnt span
                    // inside the bclt div first, then the rcnt span inside the clt div.
                    var listingNode = (all.SelectSingleNode(@".//div[@class = ""bclt""]/.//span[@class = ""listingscnt""]") != null) ?
                        all.SelectSingleNode(@".//div[@class = ""bclt""]/.//span[@class = ""listingscnt""]") :
                         all.SelectSingleNode(@".//div[@class = ""clt""]/.//span[@class = ""rcnt""]");

                    if (listingNode != null)
                    {
                        var text = listingNode.InnerText;
                        var t = GetCategoryCount(ref text, CntFormatList[this.Area]);
                        // An empty extraction means no number was found, so the loop fetches the
                        // page again while attempts remain.
                        if (t.Length > 0)
                        {
                            total = int.Parse(t);
                            break;
                        }
                    }
                } while ((total == 0) && (retrytime < 5));
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return all;
        }

        /// <summary>
        /// Splits a query into URLs that each stay within the listing limit. The hit count is
        /// stored in _SearchResultNum. Up to 10,000 hits, the URL is returned alone. Above that,
        /// price limits embedded in the page's HTML set the range, which is cut into count/10,000
        /// equal bands handled in parallel by _SetPriceFilter. E.g. 25,000 hits with limits 0 and
        /// 500 give two bands, 0–250 and 250–500, each halved further while it holds over 9,500
        /// hits. Without both limits an empty list is returned.
        /// </summary>
        public override IEnumerable<string> GetScappableUrls(string url)
        {
            var list1 = new List<string>();
            try
            {
                var res = _GetProductListUrlResultNum(url, out _SearchResultNum);
                Debug.WriteLine(String.Format(@"URL[{1}]:{0} ", url, _SearchResultNum));
                if (_SearchResultNum > _DisplayMaxItemNumber)
                {
                    Regex minreg = new Regex("\"minimumLimit\":\"[\\.0-9]*\"");
                    Regex maxreg = new Regex("\"maximumLimit\":\"[\\.0-9]*\"");
                    var max = maxreg.Match(res.InnerHtml);
                    var min = minreg.Match(res.InnerHtml);
                    if (max.Success && min.Success)
                    {
                        // The number is the last quote-delimited piece of the match, e.g.
                        // "maximumLimit":"250.5" splits into maximumLimit, : and 250.5, which
                        // gives 250.5.
                        var maxstr = max.Value.Split(new char[] { '\"' }, StringSplitOptions.RemoveEmptyEntries);
                        var maxval = double.Parse(maxstr[maxstr.Length - 1]);
                        var minstr = min.Value.Split(new char[] { '\"' }, StringSplitOptions.RemoveEmptyEntries);
                        var minval = double.Parse(minstr[minstr.Length - 1]);
                        // Equal or inverted limits replace the maximum with _FixedMaxValue, so the
                        // band width is then taken from the minimum up to 100,000.
                        if (maxval <= minval)
                        {
                            maxval = _FixedMaxValue;
                        }
                        // Integer division: 25,000 hits give 2 bands and 19,999 give 1.
                        int times = _SearchResultNum / _DisplayMaxItemNumber;
                        // The bands start at zero, not at the minimum; only their width comes from
                        // the difference between the limits.
                        var _Interval = Math.Abs(minval - maxval) / times;

                        // Each band collects URLs into its own list, which is merged into the
                        // shared result under _myLock.
                        Parallel.For(0, times,
                                    new ParallelOptions
                                    {
                                        MaxDegreeOfParallelism =
                                            Math.Min(times,
                                                    MaxDegreeOfParallelism)
                                    },
                          index =>
                          {
                              var list = new List<string>();
                              _SetPriceFilter(ref list, url, index * _Interval, (index + 1) * _Interval);
                              lock (_myLock)
                              {
                                  list1.AddRange(list);
                              }
                          });
                    }
                }
                else
                {
                    Debug.WriteLine(url);
                    list1.Add(url);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                // The finally block logs every collected URL, including after a failure.
                foreach (var s in list1)
                {
                    Debug.WriteLine(s, MethodBase.GetCurrentMethod().Name);
                }
            }
            return list1;
        }

        /// <summary>
        /// Runs a whole search for one starting URL. The URL is split into scrapable URLs, and each
        /// is paged and parsed, with at most two running at once. Each worker's local list is
        /// merged into the shared total under _myLock when the worker finishes. Progress is set to
        /// 100 at the end, even after a failure.
        /// </summary>
        private List<Record> _GetProductListUrl(string cat)
        {
            IEnumerable<string> plists = null;
            var total = new List<Record>();
            try
            {
                plists = GetScappableUrls(cat);
                // An empty URL list skips the parallel loop, so an empty total is returned.
                if (plists.Count() > 0)
                    Parallel.ForEach(plists,
                                     new ParallelOptions
                                     {
                                         MaxDegreeOfParallelism =
                                             Math.Min(plists.Count(),
                                                     Math.Min(MaxDegreeOfParallelism, 2))
                                     },
                                     () => new List<Record>(),
                                     (plist, loopState, n, t) =>
                                     {
                                         try
                                         {
                                             if (IsStopRequested) return t;

                                             t = _GetProductListUrlSub(plist);
                                             Debug.WriteLine(String.Format(@"[Result:{0}]{1}", t.Count, plist));
                                         }
                                         catch (Exception e)
                                         {
                                             Debug.WriteLine(e.ToString());
                                         }
                                         return t;
                                     },
                                     r =>
                                     {
                                         // Empty worker lists are not merged, so they never take
                                         // the lock.
                                         if (r.Count > 0)
                                         {
                                             lock (_myLock)
                                             {
                                                 total.AddRange(r);
                                             }
                                         }
                                     }
                            );
        }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            ProgressChanged(100);
            return total;
        }

        /// <summary>
        /// Holds the records of the last DoAsync run; it is replaced when the background task
        /// completes.
        /// </summary>
        List<Record> temp = new List<Record>();

        /// <summary>
        /// Guards the check-and-set of Status, so two concurrent DoAsync calls cannot both start a
        /// run.
        /// </summary>
        private readonly object _asyncLock = new object();

        /// <summary>
        /// Starts a search on a background task and returns at once: false when a run is already
        /// busy, true otherwise. The URL is built as in Do. Results go to temp, and Status returns
        /// to Idle when the task ends.
        /// </summary>
        public override bool DoAsync(Condition cond)
        {
            NewRequst();
            lock (_asyncLock)
            {
                if (Status.Value == SearchStats.Busy) return false;
                Status.Value = SearchStats.Busy;
            }
            // temp is emptied before the task starts and assigned only when the run ends, so a
            // reader sees an empty list while Status is Busy.
            this.temp.Clear();
            Task.Factory.StartNew(() =>
            {
                string Url = string.Empty;
                switch (cond.Status)
                {
                    case CondStatus.CondKeys:
                        Url = _Query + string.Join<string>(@"+", cond.Keys);
                        break;
                    case CondStatus.CondCategory:
                    default:
                        Url = cond.Category;
                        break;
                }
                Debug.WriteLine(Url);
                ProgressChanged(0);
                temp = _GetProductListUrl(Url);
                Status.Value = SearchStats.Idle;
            });
            return true;
        }

        /// <summary>
        /// Runs the same search synchronously and returns its records. Key conditions join the
        /// terms with '+', e.g. "red" and "shoe" give _Query + "red+shoe"; every other status uses
        /// the category URL as given.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            NewRequst();
            String Url = String.Empty;
            switch (cond.Status)
            {
                case CondStatus.CondKeys:
                    Url = _Query + String.Join<string>(@"+", cond.Keys);
                    break;
                case CondStatus.CondCategory:
                default:
                    Url = cond.Category;
                    break;
            }
            Debug.WriteLine(Url);
            ProgressChanged(0);
            return _GetProductListUrl(Url);
        }

        /// <summary>
        /// Looks up a seller by name on the site's user page. When the page has a sell-count link,
        /// that link is resolved against the site root into productsList and true is returned. A
        /// missing link or a failed fetch returns false with productsList null.
        /// </summary>
        private bool _ProviderExisted(Provider provider, out Uri productsList)
        {
            bool r = false;
            var uri = _ProviderUrlRoot + @"/" + provider.Name;
            productsList = null;
            try
            {
                HtmlDocument doc = htmldoc.Get(uri, "UTF-8");
                if ((doc == null) || (doc.DocumentNode == null)) throw new Exception();
                var all = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                var hrefs = all.SelectSingleNode(@".//span[@class = ""sell_count""]");
                if ((hrefs != null) && (hrefs.SelectSingleNode(@"./a[@href]") != null))
                {
                    // A relative href such as one starting with "/" is combined with the site
                    // root, so the result is always an absolute URI.
                    productsList = new Uri(new Uri(this.Site), hrefs.SelectSingleNode(@"./a[@href]").Attributes["href"].Value);
                    r = true;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return r;
        }

        /// <summary>
        /// Returns null when the seller's item list cannot be found; otherwise the category tree of
        /// that list from level 0, with report receiving progress.
        /// </summary>
        public override SiteCategories Division(Provider provider, System.Action<double> report)
        {
            Uri uri;
            if (!_ProviderExisted(provider, out uri))
                return null;
            return _LoadCategory(uri.AbsoluteUri, 0, report);
        }
        public override SiteCategories Division(string keywords, System.Action<double> report)
        {
            NewRequst();

            // Spaces in the keywords become '+', e.g. "red shoe" gives _Query + "red+shoe"; no
            // other character is escaped.
            var url = _Query + keywords.Replace(@" ", "+");
            return _LoadCategory(url, 0, report);
        }

        /// <summary>
        /// With a non-empty condition attribute, the category is split by SetFilterCondition and
        /// each matching variant is scraped through the base class. When no variant matches, the
        /// unfiltered category is scraped instead.
        /// </summary>
        public override List<Record> Scrap(SiteCategory category)
        {
            NewRequst();
            if (category[@"condition"].Length > 0)
            {
                var _list = new List<Record>();
                var curcat = SetFilterCondition(category, category[@"condition"]);
                if (curcat.Count > 0)
                {
                    foreach (var sccat in curcat)
                    {
                        _list.AddRange(base.Scrap(sccat));
                    }

                }
                else
                {
                    _list.AddRange(base.Scrap(category));
                }
                return _list;
            }
            return base.Scrap(category);
        }


        /// <summary>
        /// Rewrites the category URL to a price range, re-counts it, and applies the same range to
        /// all children, dropping children whose count is zero. Returns null when the category
        /// itself has no hits; otherwise the same object with count set. Bounds of 0 or less are
        /// left out, so low 0 and high 50 add only "&amp;_udhi=50.000" after "&amp;_mPrRngCbx=1".
        /// </summary>
        public SiteCategory SetFilterPrice(SiteCategory category, double low, double high)
        {
            string url = category["url"];
            Regex udlo = new Regex(@"_udlo=[^&]*");
            Regex udhi = new Regex(@"_udhi=[^&]*");
            // Only the parameter text is cut out, and its preceding '&' stays in the URL;
            // "&_mPrRngCbx=1" is appended on every call.
            var mudlo = udlo.Match(url); var mudhi = udhi.Match(url);
            if (mudlo.Success)
            {
                url = url.Replace(mudlo.Value, "");
            }
            if (mudhi.Success)
            {
                url = url.Replace(mudhi.Value, "");
            }

            category["url"] = String.Format(@"{0}&_mPrRngCbx=1", url);
            if (low > 0)
                category["url"] += String.Format(@"&_udlo={0:f3}", low);

            if (high > 0)
                category["url"] += String.Format(@"&_udhi={0:f3}", high);

            int result = 0;
            _GetProductListUrlResultNum(category["url"], out result);
            if (result == 0) return null;
            Debug.WriteLine(String.Format(@"{0}-{1}:{2}", low, high, category["url"]));

            var children = new List<SiteCategory>();
            // Children are detached one by one and re-added after filtering, so only children with
            // hits remain, in their original order.
            while (category.ChildNodes.Count > 0)
            {
                var child = category.FirstChild;
                category.RemoveChild(child);
                var curchild = SetFilterPrice(new SiteCategory(child), low, high);
                if (curchild != null)
                    children.Add(curchild);
            }
            foreach (var child in children) category.AppendChild(child);
            category["count"] = result.ToString();
            return category;

        }

        /// <summary>
        /// Adds the buy-it-now filter unless the URL already has an LH_BIN parameter; in that case
        /// the category, children included, is returned untouched. Otherwise it re-counts, returns
        /// null on zero hits, and filters the children the same way.
        /// </summary>
        public SiteCategory SetFilterBuyItNow(SiteCategory category)
        {
            string url = category["url"];
            Regex udlo = new Regex(@"LH_BIN=[^&]*");
            if (udlo.Match(url).Success)
            {
                return category;
            }
            // E.g. "…/i.html?_nkw=x" becomes "…/i.html?_nkw=x&rt=nc&LH_BIN=1&_ipg=200".
            category["url"] = String.Format(@"{1}&{0}", CondButItNow, url);

            int result = 0;
            _GetProductListUrlResultNum(category["url"], out result);
            if (result == 0) return null;
            var children = new List<SiteCategory>();
            while (category.ChildNodes.Count > 0)
            {
                var child = category.FirstChild;
                category.RemoveChild(child);
                var curchild = SetFilterBuyItNow(new SiteCategory(child));
                if (curchild != null)
                    children.Add(curchild);
            }
            foreach (var child in children) category.AppendChild(child);
            category["count"] = result.ToString();
            return category;
        }


        /// <summary>
        /// Appends a location suffix from _Location. An unknown place, or a URL already containing
        /// the suffix as a substring, returns the category unchanged. Otherwise counting and
        /// recursion over children follow the same pattern as the other filters.
        /// </summary>
        public SiteCategory SetFilterLocation(SiteCategory category, string place)
        {
            string url = category["url"];
            if (!_Location.ContainsKey(place)) return category;
            if (url.Contains(_Location[place])) return category;
            category["url"] = url + _Location[place];

            int result = 0;
            _GetProductListUrlResultNum(category["url"], out result);
            if (result == 0) return null;
            var children = new List<SiteCategory>();
            while (category.ChildNodes.Count > 0)
            {
                var child = category.FirstChild;
                category.RemoveChild(child);
                var curchild = SetFilterLocation(new SiteCategory(child), place);
                if (curchild != null)
                    children.Add(curchild);
            }
            foreach (var child in children) category.AppendChild(child);
            category["count"] = result.ToString();
            return category;
        }

        /// <summary>
        /// Splits a category by the item conditions listed in the page's "Condition" filter panel.
        /// Each checkbox link with an LH_ItemCondition value yields a childless clone of the
        /// category with that parameter appended. When cond contains "new" only options whose text
        /// contains "New" are kept; otherwise only the others. Variants with zero hits are dropped.
        /// The original category's children are detached from it, filtered recursively, and
        /// appended to the first variant kept. Failures are logged and the variants found so far
        /// are returned.
        /// </summary>
        public List<SiteCategory> SetFilterCondition(SiteCategory category, string cond)
        {
            var list = new List<SiteCategory>();
            string url = category["url"];
            // The match is case-sensitive: cond is searched for "new", while option texts are
            // searched for "New".
            var New = cond.Contains(@"new");
            try
            {
                HtmlDoc browser = new HtmlDoc(-1);
                HtmlDocument doc = browser.Get(url);
                if ((doc == null) || (doc.DocumentNode == null)) throw new Exception();
                // Only panel headings whose text contains "Condition" are considered.
                var divs = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]").SelectNodes(@".//span[@class = ""pnl-h""]").Where(i => i.InnerText.Contains("Condition"));
                if ((divs != null) && (divs.Count() > 0))
                {
                    // The option list is the first element sibling after the heading's parent;
                    // text and whitespace nodes between them are skipped.
                    var div = divs.First().ParentNode.NextSibling;
                    while (div.NodeType != HtmlNodeType.Element)
                    {
                        div = div.NextSibling;
                    }

                    var cons = div.SelectNodes(@".//a[@class = ""cbx""]");
                    foreach (var con in cons)
                    {
                        Regex LH_ItemCondition = new Regex(@"LH_ItemCondition=[0-9]*");
                        // The matched text, such as "LH_ItemCondition=3", is later appended to the
                        // category URL after an '&'.
                        var m = LH_ItemCondition.Match(con.Attributes["href"].Value);
                        // The clone is stripped of its children, so each variant starts empty and
                        // receives only filtered children.
                        var currentcat = new SiteCategory(category.Clone());
                        while (currentcat.ChildNodes.Count > 0)
                        {
                            var node = currentcat.FirstChild;
                            currentcat.RemoveChild(node);
                        }

                        if (m.Success)
                        {
                            currentcat["Condition"] = HtmlDoc.Decode(con.InnerText);
                            if (New)
                            {
                                if (HtmlDoc.Decode(con.InnerText).Contains(@"New"))
                                {
                                    currentcat["url"] = url + "&" + m.Value;
                                    int result;
                                    _GetProductListUrlResultNum(currentcat["url"], out result);
                                    if (result != 0)
                                    {
                                        var children = new List<SiteCategory>();
                                        while (category.ChildNodes.Count > 0)
                                        {
                                            var child = category.FirstChild;
                                            category.RemoveChild(child);
                                            children.AddRange(SetFilterCondition(new SiteCategory(child), cond));

                                        }
                                        foreach (var child in children) currentcat.AppendChild(child);
                                        currentcat["count"] = result.ToString();
                                        list.Add(currentcat);
                                    }
                                }
                            }
                            else
                            {
                                if (!HtmlDoc.Decode(con.InnerText).Contains(@"New"))
                                {
                                    currentcat["url"] = url + "&" + m.Value;
                                    int result;
                                    _GetProductListUrlResultNum(currentcat["url"], out result);
                                    if (result != 0)
                                    {
                                        var children = new List<SiteCategory>();
                                        while (category.ChildNodes.Count > 0)
                                        {
                                            var child = category.FirstChild;
                                            category.RemoveChild(child);
                                            children.AddRange(SetFilterCondition(new SiteCategory(child), cond));

                                        }

                                        foreach (var child in children) currentcat.AppendChild(child);
                                        currentcat["count"] = result.ToString();
                                        list.Add(currentcat);
                                    }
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

        /// <summary>
        /// Reports whether the zero-results paragraph contains the area's "0 results" phrase. It
        /// covers the same eight areas as CntFormatList, and any other area returns false.
        /// </summary>
        private bool hasNoResult(HtmlNode md)
        {
            bool hasmd = false;
            if (this.Area == Nation.Germany || this.Area == Nation.Switzerland)
                hasmd = md.InnerText.Contains("0 Ergebnisse");
            else if (this.Area == Nation.France)
                hasmd = md.InnerText.Contains("0 résultats");
            else if (this.Area == Nation.UnitedKingdom
                     || this.Area == Nation.UnitedStates
                     || this.Area == Nation.Australia)
                hasmd = md.InnerText.Contains("0 results");
            else if (this.Area == Nation.Italy)
                hasmd = md.InnerText.Contains("0 risultati");
            else if (this.Area == Nation.Spain)
                hasmd = md.InnerText.Contains("0 resultados");
            return hasmd;
        }
    }
}
