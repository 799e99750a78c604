/*
 * Builds a location tree from a travel site's world index and scrapes listing records from it.
 * LoadCategory walks three levels of link tables in nested Parallel.ForEach loops, feeding a
 * progress total shared under _myLock, and sorts each level after the workers finish. Scrap
 * descends through link tables until isEndBranch finds a page with no geo entries, then
 * _scrapOneCategory turns each listing into a TripadvisorRecord that fetches its own detail page,
 * and for non-.com links also an English alternate page. Most failures are caught and swallowed,
 * so a bad page yields an empty or partial list rather than stopping the crawl. Defining TRACE
 * keeps the Trace.WriteLine calls compiled in.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Hotel
{
    public class Tripadvisor : Search
    {
        /// <summary>
        /// Sets the site root used to build every absolute URL, the XML file name used for export,
        /// and the worker cap that the parallel loops halve or reuse.
        /// </summary>
        public Tripadvisor()
        {
            Site = "http://www.tripadvisor.jp";
            Xml = "Tripadvisor.xml";
            MaxDegreeOfParallelism = 128;

            // Default column list; the category constructor replaces it with a fuller layout
            // chosen by the category's type.
            _header = new List<string>{"name_en", "URL"};
        }

        /// <summary>
        /// Chooses the column layout by category["type"]: "hotel" and "restaurant" have their own
        /// lists, and any other value gets the generic list, which is the only one with "genre",
        /// the field RefreshDetails fills from the detail rows.
        /// </summary>
        public Tripadvisor(SiteCategory category)
            : this()
        {
            if (category["type"].Equals("hotel"))
                _header = new List<string>
                    {"continent", "country", "area_1", "area_2", "area_3", "area_4", "name_ja", "name_en", "post_code", "address",
                        "email", "home_page", "phone_number", "longitude", "latitude", "access", "nearest_station", "parking", "amenity",
                        "hotel_type", "fees", "star_rank", "URL"};
            else if (category["type"].Equals("restaurant"))
                _header = new List<string>
                    {
                        "continent", "country", "area_1", "area_2", "area_3", "area_4", "name_ja", "name_en",
                        "post_code", "address", "phone_number", "home_page", "email", "fees", "cuisines", "good_for", "dining_options",
                        "longitude", "latitude", "URL"
                    };
            else
                _header = new List<string>
                    {
                        "continent", "country", "area_1", "area_2", "area_3",
                        "area_4", "name_ja", "name_en", "post_code", "address",
                        "phone_number", "home_page", "email", "fees", "genre", "longitude", "latitude", "URL"
                    };
        }

        /// <summary>
        /// Copies another search's main and sub categories into two arrays added to _Category, main
        /// first, so the tree keeps the same level order without being crawled again.
        /// </summary>
        public Tripadvisor(Search search)
            : this()
        {
            {
                var list = new List<SiteCategory>();
                foreach (var _c in search.MainCategories)
                    list.Add(_c);
                _Category.Add(list.ToArray());
            }
            {
                var list = new List<SiteCategory>();
                foreach (var _c in search.SubCategories)
                    list.Add(_c);
                _Category.Add(list.ToArray());
            }
        }

        public override bool LoadCategory()
        {
            var _1stCategory = new List<SiteCategory>();
            bool _loaded = true;
            try
            {
                // The world index page is the root; everything else is reached by following links
                // from it.
                HtmlDocument _doc = htmldoc.Get("http://www.tripadvisor.jp/AllLocations-g1-Places-World.html", "UTF-8");
                if (_doc == null || _doc.DocumentNode == null)
                    throw (new Exception());
                HtmlNode _body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]")
                    .SelectSingleNode(".//p[@style = \"margin-top: 20px;\"]");
                if (_body != null)
                {
                    // Only top-level links whose text contains the Japanese words for sightseeing
                    // or restaurant are kept, so other link groups on the index are ignored.
                    var list = _body.SelectNodes("./a[@href]").Where(a => a.InnerText.Contains("観光") || a.InnerText.Contains("レストラン")).ToArray();
                    double total = 0;
                    // One worker per kept top-level link, so all top-level pages are fetched at
                    // once.
                    Parallel.ForEach(list, new ParallelOptions { MaxDegreeOfParallelism = list.Length }, _a =>
                    {
                        var _firstCategory = new SiteCategory(_CategoryNodeDoc, "L0")
                        {
                            ["name"] = HtmlDoc.Decode(_a.InnerText),
                            ["url"] = Site + _a.Attributes["href"].Value
                        };

                        HtmlDocument _childrenDoc = htmldoc.Get(_firstCategory["url"], "UTF-8");
                        HtmlNode _childrenDocNode = _childrenDoc.DocumentNode;
                        HtmlNode _childrenDocBody = _childrenDocNode.SelectSingleNode("//html[1]//body[1]")
                            .SelectSingleNode(".//table[@style = \"width:100%; margin-top: 10px;\"]");
                        // A top-level entry is added to _1stCategory only when its page has the
                        // link table; otherwise it is dropped entirely.
                        if (_childrenDocBody != null)
                        {
                            var _subList = _childrenDocBody.SelectNodes(".//tr/td/a[@href]");
                            Parallel.ForEach(_subList, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism },
                                _subA =>
                                {
                                    var _secondCategory = new SiteCategory(_CategoryNodeDoc, "L1")
                                    {
                                        ["name"] = HtmlDoc.Decode(_subA.InnerText),
                                        ["url"] = Site + _subA.Attributes["href"].Value,
                                    };
                                    // The callback turns each third-level link's share into a
                                    // slice of the overall total. Example: 2 top links, 5
                                    // second-level links and 4 third-level links give 100/4 = 25
                                    // per report, divided by 5 and 2 to 2.5; 4 × 5 × 2 = 40
                                    // reports add up to 100.
                                    foreach (var _thirdCategory in _LoadCategoryArea(ref _secondCategory, 2, delta =>
                                    {
                                        // Only the += is inside the lock; ProgressChanged runs
                                        // after it with whatever total holds at that moment.
                                        lock (_myLock)
                                            total += delta / _subList.Count / list.Length;
                                            base.ProgressChanged(total);
                                    }))
                                        _secondCategory.AppendChild(_thirdCategory);
                                    // Many second-level workers append to the same parent, so the
                                    // parent itself serves as the lock.
                                    lock (_firstCategory)
                                        _firstCategory.AppendChild(_secondCategory);

                                });
                            lock (_1stCategory)
                                _1stCategory.Add(_firstCategory);
                        }

                    });

                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, "Check");
                _loaded = false;
            }
            // Parallel completion order is arbitrary, so sorting by name gives a stable tree
            // order.
            _1stCategory.Sort(CompareByCategoryName);
            _Category.Add(_1stCategory.ToArray());
            // Export happens only when the stored setting string equals Boolean.TrueString, i.e.
            // "True".
            if (_setting["Tripadvisor", "Xml"].Equals(Boolean.TrueString))
                CategoryExportXml(Xml);
            return _loaded;
        }

        /// <summary>
        /// Returns the child categories found in the link table of site's page, each tagged "L"
        /// plus level and sorted by name. When the page has no table, isEndBranch is called instead
        /// and may rewrite site's url and count. Any exception is swallowed and whatever was
        /// gathered so far is returned.
        /// </summary>
        private List<SiteCategory> _LoadCategoryArea(ref SiteCategory site, int level, Action<double> report = null)
        {
            var rl = new List<SiteCategory>();
            try
            {
                HtmlDocument _doc = htmldoc.Get(site["url"], "UTF-8");
                if (_doc == null || _doc.DocumentNode == null)
                    throw (new Exception());
                HtmlNode _body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]")
                    .SelectSingleNode(".//table[@style = \"width:100%; margin-top: 10px;\"]");
                if (_body != null)
                {
                    var list = _body.SelectNodes(".//tr/td/a[@href]");
                    Parallel.ForEach(list, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism / 2 }, _a =>
                    {
                        var ca = new SiteCategory(_CategoryNodeDoc, "L" + level.ToString())
                        {
                            ["name"] = HtmlDoc.Decode(_a.InnerText),
                            ["url"] = Site + _a.Attributes["href"].Value,
                        };
                        // Each child reports 100 / list.Count, so a fully read table reports a
                        // total of 100 to the caller.
                        if (report != null)
                            report(100d / list.Count);
                        lock (rl)
                            rl.Add(ca);
                    });
                    // Forces a generation-0 collection after the batch of parsed pages.
                    GC.Collect(0);
                }
                else
                {
                    isEndBranch(ref site);
                }

            }
            catch (Exception e)
            {

            }
            rl.Sort(CompareByCategoryName);
            return rl;
        }

        /// <summary>
        /// Decides whether site is a leaf: it follows the page's h1 link, and if that target page
        /// has no geo_entry divs, it copies the listing count from pgCount/b into site["count"],
        /// replaces site["url"] with the h1 target and returns true. A missing h1 link, a page that
        /// still has geo entries, or any exception gives false with site left unchanged.
        /// </summary>
        private Boolean isEndBranch(ref SiteCategory site)
        {
            string url = String.Empty;
            try
            {
                HtmlDocument _doc = htmldoc.Get(site["url"], "UTF-8");
                if (_doc == null || _doc.DocumentNode == null)
                    throw (new Exception());
                HtmlNode _body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode _a = _body.SelectSingleNode(".//h1/a[@href]");
                if (_a != null)
                {
                    url = Site + _a.Attributes["href"].Value;
                    _doc = htmldoc.Get(url, "UTF-8");
                    _body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    var _entireList = _body.SelectNodes(".//div[@class =\"geo_entry\"]");
                    if (_entireList == null)
                    {
                        var _countNode = _body.SelectSingleNode(".//span[@class = \"pgCount\"]");
                        if (_countNode != null && _countNode.SelectSingleNode("./b") != null) {
                            site["count"] = _countNode.SelectSingleNode("./b").InnerText;
                        }
                        site["url"] = url;
                        return true;
                    }
                }

            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Reads the total from pgCount/b and the per-page count from pgCount/i. Example: b = "45"
        /// and i = "30" give 45 with numberPerPage 30. A failed TryParse leaves 0, and if b parses
        /// but i is absent, numberPerPage stays 0, which makes _scrapOneCategory skip the page.
        /// </summary>
        private int GetResultNum(HtmlNode body, out int numberPerPage)
        {
            int total = 0;
            numberPerPage = 0;
            var _tabCount = body.SelectSingleNode(".//span[@class = \"pgCount\"]");
            if (_tabCount != null && _tabCount.SelectSingleNode("./b") != null)
            {
                int.TryParse(_tabCount.SelectSingleNode("./b").InnerText, out total);
                if (_tabCount.SelectSingleNode("./i") != null)
                    int.TryParse(_tabCount.SelectSingleNode("./i").InnerText, out numberPerPage);
            }
            // Fallback for pages without a usable pager: both values become the number of listing
            // divs, so a page with 12 listings yields 12 and 12.
            if (total == 0 && body.SelectNodes(".//div[starts-with(@class,\"listing\")]") != null)
            {

                total = numberPerPage = body.SelectNodes(".//div[starts-with(@class,\"listing\")]").Count;
            }
            return total;
        }
        /// <summary>
        /// Recursive descent: each link in the table becomes a child; leaves are scraped directly,
        /// and other children are passed back into Scrap, which nests another Parallel.ForEach. A
        /// page without the table is scraped only if it is itself a leaf. Exceptions are swallowed,
        /// so the caller gets the partial results.
        /// </summary>
        public override List<Record> Scrap(SiteCategory category)
        {
            var _results = new List<Record>();
            try
            {
                HtmlDocument _doc = htmldoc.Get(category["url"], "UTF-8");
                if (_doc == null || _doc.DocumentNode == null)
                    throw (new Exception());
                HtmlNode _body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]")
                    .SelectSingleNode(".//table[@style = \"width:100%; margin-top: 10px;\"]");
                if (_body != null)
                {
                    var list = _body.SelectNodes(".//tr/td/a[@href]");
                    Parallel.ForEach(list, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism / 2 }, _a =>
                    {
                        var _child = new SiteCategory(_CategoryNodeDoc, "L0")
                        {
                            ["name"] = HtmlDoc.Decode(_a.InnerText),
                            ["url"] = Site + _a.Attributes["href"].Value
                        };
                        // isEndBranch may rewrite _child's url to the listing page, and that
                        // rewritten url is what _scrapOneCategory fetches.
                        if (isEndBranch(ref _child))
                        {
                            var _found = this._scrapOneCategory(_child);
                            lock (_results)
                                _results.AddRange(_found);
                        }
                        else
                        {
                            var _found = Scrap(_child);
                            lock (_results)
                                _results.AddRange(_found);
                        }
                    });
                    GC.Collect(0);
                }
                else
                {
                    if (isEndBranch(ref category))
                    {
                        _results.AddRange(this._scrapOneCategory(category));
                    }
                }

            }
            catch (Exception e)
            {

            }
            return _results;
        }

        /// <summary>
        /// Parses only the listings present on the fetched page; _total and _numberPerPage only
        /// decide whether any parsing happens.
        /// </summary>
        private List<Record> _scrapOneCategory(SiteCategory category)
        {
            var _inner_results = new List<Record>();
            try
            {

                HtmlDocument _doc = htmldoc.Get(category["url"], "UTF-8");
                if (_doc == null || _doc.DocumentNode == null)
                    throw (new Exception());
                HtmlNode _body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                int _numberPerPage;
                var _total = GetResultNum(_body, out _numberPerPage);
                if (_total > 0 && _numberPerPage > 0)
                {
                    // This selector matches any element whose class starts with "listing", which
                    // is wider than the div-only count in GetResultNum.
                    Parallel.ForEach(_body.SelectNodes(".//*[starts-with(@class,\"listing\")]"), new ParallelOptions {MaxDegreeOfParallelism = MaxDegreeOfParallelism},
                        _listing =>
                        {
                            // Not disposed: Dispose clears the fields the returned records
                            // still export.
                            var result = new TripadvisorRecord(this);
                            {
                                // Only GetBrief's result decides inclusion; RefreshDetails' return
                                // value is ignored, so a record whose detail fetch failed is still
                                // added.
                                if (result.GetBrief(_listing))
                                {
                                    result.RefreshDetails();
                                    lock (_inner_results)
                                        _inner_results.Add(result);
                                    // Raises a progress event for each accepted record, carrying
                                    // the record itself.
                                    ProgressChanged(new SearchEventArgs {Product = result});
                                }
                            }
                            
                        });
                }
            }
            catch (Exception e)
            {

            }


            return _inner_results;
        }

    }

    /// <summary>
    /// A listing whose fields are gathered first from its summary node (GetBrief) and then from its
    /// detail page (RefreshDetails); values go into _info, which the export columns read.
    /// </summary>
    class TripadvisorRecord : Record
    {
        /// <summary>
        /// Coordinates are kept as the raw strings cut from the page script and are not parsed as
        /// numbers.
        /// </summary>
        private string longitude;
        private string latitude;
        /// <summary>
        /// Record for the English alternate page, used only to supply name_en.
        /// </summary>
        private TripadvisorRecord enRecord;
        private string _referer = String.Empty;

        public TripadvisorRecord(ISearch engine)
            : base(engine)
        {
        }
        /// <summary>
        /// Used for the English alternate: the link is given directly, and refer is sent as the
        /// referer when that page is fetched.
        /// </summary>
        public TripadvisorRecord(ISearch engine, Uri uri, String refer)
            : base(engine)
        {
            _link = uri.AbsoluteUri;
            _referer = refer;

        }

        /// <summary>
        /// Tries the "quality easyClear" anchor first, then a "details " anchor (the trailing space
        /// must match exactly) together with a title div. If neither is found, _link and _name stay
        /// as they were and base.GetBrief decides acceptance.
        /// </summary>
        public override bool GetBrief(HtmlNode node)
        {
            HtmlNode nameUrl = node.SelectSingleNode(".//div[@class =\"quality easyClear\"]/a[@href]");
            if (nameUrl != null)
            {
                _link = Engine.Site + HtmlDoc.Decode(nameUrl.Attributes["href"].Value);
                _name = HtmlDoc.Decode(nameUrl.InnerText.Trim());
            }
            else
            {
                HtmlNode url = node.SelectSingleNode(".//a[@class = \"details \"]");
                HtmlNode title = node.SelectSingleNode(".//div[starts-with(@class , \"title\")]");
                if (url != null && title != null)
                {
                    _link = Engine.Site + HtmlDoc.Decode(url.Attributes["href"].Value);
                    _name = HtmlDoc.Decode(title.InnerText);
                }
            }
            return base.GetBrief(node);
        }

        public override bool RefreshDetails()
        {
            bool blnSuccessed = false;
            try
            {
                // Fetches with _referer, which is empty except for records built through the URI
                // constructor.
                HtmlDocument htmlDoc = htmldoc.GetAutoEncodingOff(_link, "UTF-8", _referer);
                if (htmlDoc == null || htmlDoc.DocumentNode == null)
                    throw (new Exception());
                // For non-.com links, a record is built from the hreflang="en" alternate link and
                // refreshed with this link as referer; that nested call skips this block when the
                // alternate URL contains the .com prefix.
                if (!_link.Contains("http://www.tripadvisor.com/"))
                {
                    var _head = htmlDoc.DocumentNode.SelectSingleNode("//html[1]//head[1]");
                    var _en = _head.SelectSingleNode(".//link[@hreflang = \"en\"]");
                    if (_en != null){

                        enRecord = new TripadvisorRecord(Engine, new Uri(_en.Attributes["href"].Value), _link);
                        enRecord.RefreshDetails();
                        _info["name_en"] = enRecord.Name;
                    }
                }

                HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode et_n = body.SelectSingleNode(".//div[@id = \"headingWrapper\"]/h1");
                if (et_n != null)
                {
                    _name = HtmlDoc.Decode(et_n.InnerText.Trim());
                }
                // Takes the first span of each itemscope div, at most six, in page order as
                // continent, country and area_1 to area_4. Example: three items fill continent,
                // country and area_1, and area_2 to area_4 become "".
                var _itemList = body.SelectNodes(".//div[@itemscope]");
                string[] strArea = new string[6];
                if (_itemList != null)
                {
                    int num = 0;
                    foreach (var _area in _itemList.Select(i => i.SelectSingleNode(".//span")))
                    {
                        strArea[num++] = HtmlDoc.Decode(_area.InnerText);
                        if (num >= strArea.Length)
                            break;
                    }
                    _info["continent"] = strArea[0] != null ? strArea[0] : "";
                    _info["country"] = strArea[1] != null ? strArea[1] : "";
                    _info["area_1"] = strArea[2] != null ? strArea[2] : "";
                    _info["area_2"] = strArea[3] != null ? strArea[3] : "";
                    _info["area_3"] = strArea[4] != null ? strArea[4] : "";
                    _info["area_4"] = strArea[5] != null ? strArea[5] : "";
                }

                HtmlNode post = body.SelectSingleNode(".//span[@class = \"postal-code\"]");
                if (post != null)
                {
                    _info["post_code"] = HtmlDoc.Decode(post.InnerText);
                }
                HtmlNode ad = body.SelectSingleNode(".//span[@class = \"format_address\"]");
                if (ad != null)
                {
                    _info["address"] = HtmlDoc.Decode(ad.InnerText);
                    // Removes the post code text from the address wherever it occurs, so it is not
                    // stored in both columns.
                    if (!_info["post_code"].Equals(""))
                        _info["address"] = _info["address"].Replace(_info["post_code"], "");
                }

                // The phone, web and email icons are separate divs; the value is read from the
                // "fl" div under the same parent.
                HtmlNode phone = body.SelectSingleNode(".//div[contains(@class , \"greenPhone\")]");
                if (phone != null && phone.ParentNode.SelectSingleNode(".//div[@class = \"fl\"]") != null)
                {
                    _info["phone_number"] = HtmlDoc.Decode(phone.ParentNode.SelectSingleNode(".//div[@class = \"fl\"]").InnerText);
                }
                HtmlNode url = body.SelectSingleNode(".//div[contains(@class , \"greenWeb\")]");
                if (url != null && url.ParentNode.SelectSingleNode(".//div[@class = \"fl\"]") != null){
                    _info["home_page"] = HtmlDoc.Decode(url.ParentNode.SelectSingleNode(".//div[@class = \"fl\"]").InnerText);
                }
                var mail = body.SelectSingleNode(".//div[contains(@class , \"greenEmail\")]");
                if (mail != null && mail.ParentNode.SelectSingleNode(".//div[@class = \"taLnk hvrIE6 fl\"]") != null)
                {
                    // The address is embedded in the onclick script: the pattern takes the first
                    // single-quoted token that contains an @ and has no further quote or @, and
                    // the surrounding quotes are then trimmed.
                    Regex rg = new Regex(@"\'[^@\']*@[^@\']*\'");
                    Match mc = rg.Match(mail.ParentNode.SelectSingleNode(".//div[@class = \"taLnk hvrIE6 fl\"]").Attributes["onclick"].Value);
                    if (mc.Success == true)
                        _info["email"] = mc.Value.Trim(new char[] { '\'' });
                }

                var detail = body.SelectNodes(".//div[@class = \"listing_details\"]/div[@class = \"detail\"]");
                if (detail != null)
                {
                    foreach (var _b in detail.Select(i => i.SelectSingleNode("./b")))
                    {
                        
                        // Only the row whose bold label is the Japanese word for genre is used;
                        // its following sibling holds the value.
                        if (_b.InnerText.Equals("ジャンル:")) 
                            _info["genre"] = HtmlDoc.Decode(_b.NextSibling.InnerText.Trim());
                    }
                }

                var mp = body.SelectSingleNode(".//div[@class = \"js_floatContent\"]");
                if (mp != null)
                {
                    // The map script carries "lat: <number>"; removing "lat:" and trimming leaves
                    // just the number, e.g. "lat: 35.68" becomes "35.68". longitude is taken the
                    // same way from "lng:".
                    Regex rg = new Regex(@"lat: [0-9\.\-]*");
                    Match mc = rg.Match(mp.SelectSingleNode("./script").InnerText);
                    if (mc.Success == true)
                        latitude = mc.Value.Replace("lat:", "").Trim();
                    rg = new Regex(@"lng: [0-9\.\-]*");
                    mc = rg.Match(mp.SelectSingleNode("./script").InnerText);
                    if (mc.Success == true)
                        longitude = mc.Value.Replace("lng:", "").Trim();
                    // When a pattern does not match, the field keeps its earlier value, which is
                    // null on the first call.
                    _info["latitude"] = latitude;
                    _info["longitude"] = longitude;
                }
                // Reached only when no exception was thrown; any exception instead traces the link
                // and the method returns false.
                blnSuccessed = true;
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine(_link, "Check");

            }
            return blnSuccessed;
        }

        /// <summary>
        /// Copies the current name, which may have been replaced by the detail page heading, into
        /// name_ja and the link into URL just before the base class builds the dictionary.
        /// </summary>
        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            _info["name_ja"] = this._name;
            _info["URL"] = _link;
            return base.GetExtendedInfo(out reference);
        }
    }
}
