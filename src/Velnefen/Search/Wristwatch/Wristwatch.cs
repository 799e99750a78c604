/*
 * Scrapes a watch retail site into a brand category tree and product records. LoadCategory reads
 * the brand option list from an iframe page and visits each brand page in parallel to collect its
 * L1 subcategory links. It keeps brands that have at least one child and sorts them by name. Do
 * and DoAsync treat the condition's Category as a listing URL and parse that page in two
 * concurrent tasks: one turns list items into WristwatchRecord briefs, and the other follows
 * nextPage links recursively so later pages are appended. WristwatchRecord.RefreshDetails fetches
 * a product page for the item number, description, images and a fallback price. Most parsing
 * errors are caught and yield empty or partial results.
 */
#region USING
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using MiroLix.Search.HtmlParser;
using System.Diagnostics;
using System.Threading.Tasks;
#endregion

namespace MiroLix.Search.Wristwatch
{
    public sealed class Wristwatch : Search
    {
        private Stopwatch _Watch = new Stopwatch();

        /// <summary>
        /// Receives DoAsync results and is cleared at the start of each DoAsync run.
        /// </summary>
        private List<Record> temp = new List<Record>();

        /// <summary>
        /// Makes the Busy check and the Busy set one atomic step, so at most one DoAsync run is in
        /// flight.
        /// </summary>
        private readonly object _asyncLock = new object();

        #region CONSTRUCTOR
        public Wristwatch()
            : base()
        {
            this.Xml = "Wristwatch.xml";
            this.Site = "http://www.wristwatch.com";

            // LoadCategory uses three times this value, 384, as its parallel limit for brand
            // pages.
            this.MaxDegreeOfParallelism = 128;
        }

        public Wristwatch(Search search)
            : this()
        {
            List<SiteCategory> _Category = new List<SiteCategory>();
            foreach (SiteCategory childNode in search.MainCategories)
            {
                _Category.Add(childNode);
            }
            // Adds the copied top-level categories as one array, in the same form LoadCategory
            // uses for its sorted brand list.
            this._Category.Add(_Category.ToArray());
        }

        public Wristwatch(bool loadCategory) : this()
        {
            if (loadCategory)
            {
                _Watch.Start();
                long mark = _Watch.ElapsedMilliseconds;
                this.LoadCategory();
                _Watch.Stop();
            }
        }
        #endregion
        #region LOAD CATEGORY

        #region STEP[1]: LOAD CATEGORY
        public override bool LoadCategory()
        {
            HtmlDocument webpage = htmldoc.Get(this.Site, "UTF-8");
            List<SiteCategory> _1stCategory = new List<SiteCategory>();
            try
            {
                // The thrown exception lands in the empty catch below, so LoadCategory still
                // returns true with no category level added.
                if (webpage == null || webpage.DocumentNode == null) { throw new Exception(); }
                HtmlNode body = webpage.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                // A null brand list makes Parallel.ForEach throw ArgumentNullException, which the
                // outer catch absorbs.
                HtmlNodeCollection _brand = _GetBrandList(body);

                int countOfZeroBrand = 0;
                Parallel.ForEach(_brand, new ParallelOptions() { MaxDegreeOfParallelism = this.MaxDegreeOfParallelism * 3 }, (node, loopState) =>
                {
                    // Options carrying a selected attribute are skipped and not counted toward
                    // progress.
                    if (!node.Attributes.Contains("selected"))
                    {
                        string nodeName = node.InnerText;
                        if (node.Attributes.Contains("value"))
                        {
                            string nodeBrandhref = node.Attributes["value"].Value.Trim().StartsWith("http://") ? node.Attributes["value"].Value.Trim() : this.Site + node.Attributes["value"].Value.Trim();
                            SiteCategory category = _GetBrandCategory(nodeBrandhref);
                            category["name"] = nodeName;
                            category["url"] = nodeBrandhref;
                            // The list and the empty-brand counter are shared by all parallel
                            // bodies, so they are updated under this lock.
                            lock (_1stCategory)
                            {
                                if (category.ChildNodes.Count > 0)
                                {
                                    _1stCategory.Add(category);
                                }
                                else
                                {
                                    countOfZeroBrand++;
                                }
                            }
                        }
                        // Progress is processed brands over all options, selected ones included;
                        // for example, with 50 options, 20 kept and 5 empty, the value is 50.
                        ProgressChanged(100.0 * (_1stCategory.Count+countOfZeroBrand) / _brand.Count);
                    }
                });

                // Parallel completion order varies, so the brands are sorted only after the loop
                // finishes.
                _1stCategory.Sort(CompareByCategoryName);
                _Category.Add(_1stCategory.ToArray());
                  
                // The export runs only when the setting is exactly the string True.
                if (_setting["wristwatch", "Xml"].Equals("True"))
                {
                    CategoryExportXml(this.Xml);
                }
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Takes the src of the first iframe that has one, loads that page, and returns the option
        /// nodes of its first div whose class is exactly selectBrand; it returns null if any of
        /// these steps finds nothing or fails.
        /// </summary>
        private HtmlNodeCollection _GetBrandList(HtmlNode body)
        {
            string selectBrandUrl = string.Empty;
            HtmlNodeCollection _selectBrand = null; // return value

            HtmlNodeCollection iframes = body.SelectNodes(".//iframe");
            foreach (var node in iframes)
            {
                if (node.Attributes.Contains("src"))
                {
                    selectBrandUrl = node.Attributes["src"].Value;
                    break;
                }
            }
            if (selectBrandUrl != string.Empty)
            {
                HtmlDocument selectBrandDoc = htmldoc.Get(selectBrandUrl, "UTF-8");
                try
                {
                    if (selectBrandDoc == null || selectBrandDoc.DocumentNode == null) { throw new Exception(); }
                    HtmlNode selectBrandBody = selectBrandDoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    HtmlNodeCollection divs = selectBrandBody.SelectNodes(".//div");
                    foreach (var node in divs)
                    {
                        if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("selectBrand"))
                        {
                            _selectBrand = node.SelectNodes(".//option");
                            break;
                        }
                    }
                }
                catch (Exception)
                { }
            }
            return _selectBrand;
        }

        private SiteCategory _GetBrandCategory(string url)
        {
            // Builds an L0 node for the brand, filled with L1 children either from the menu links
            // or from the fallback below.
            SiteCategory category = new SiteCategory(_CategoryNodeDoc, "L0");
            HtmlDocument brand = htmldoc.Get(url, "UTF-8");
            try
            {
                if (brand == null || brand.DocumentNode == null) { throw new Exception(); }
                HtmlNode brandBody = brand.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNode center = null;
                HtmlNodeCollection divs = brandBody.SelectNodes(".//div");
                foreach (var node in divs)
                {
                    if (node.Id != null && node.Id.Equals("center-2"))
                    {
                        center = node;
                        break;
                    }
                }
                if (center != null && center.SelectNodes(".//div") != null)
                {
                    HtmlNodeCollection subdivs = center.SelectNodes(".//div");
                    foreach (var node in subdivs)
                    {
                        if (node.Attributes.Contains("class") && node.Attributes["class"].Value.Equals("dynamicMenuWidgetItems"))
                        {
                            HtmlNodeCollection links = node.SelectNodes(".//a");
                            foreach (var sub in links)
                            {
                                // Links inside an li whose style is exactly display: none; are
                                // left out of the category.
                                if (sub.ParentNode.Name.Equals("li") && sub.ParentNode.Attributes.Contains("style") && sub.ParentNode.Attributes["style"].Value.Equals("display: none;"))
                                {
                                    continue;
                                }
                                else
                                {
                                    SiteCategory _L1Category = new SiteCategory(_CategoryNodeDoc, "L1");
                                    _L1Category["name"] = sub.InnerText.Trim(new char[] { ' ', '\n' });
                                    _L1Category["url"] = sub.Attributes["href"].Value;
                                    category.AppendChild(_L1Category);
                                }
                            }
                            // Only the first dynamicMenuWidgetItems div is read.
                            break;
                        }
                    }
                }
                // With no menu links, the brand URL itself becomes a single all child unless the
                // search-results-2 text starts with the no-items sentence. In that case the brand
                // stays childless and LoadCategory counts it as empty. If search-results-2 is
                // absent, center2 is null, the exception is caught, and the empty category is
                // returned.
                if (category.ChildNodes.Count == 0)
                {
                    HtmlNode center2 = null;
                    foreach (var node in divs)
                    {
                        if (node.Id != null && node.Id.Equals("search-results-2"))
                        {
                            center2 = node;
                            break;
                        }
                    }
                    string s = center2.InnerText.Trim(new char[] { ' ', '\n' });
                    if (!s.StartsWith("We're sorry, but there are no items available in the"))
                    {
                        SiteCategory _L1Category = new SiteCategory(_CategoryNodeDoc, "L1");
                        _L1Category["name"] = "all";
                        _L1Category["url"] = url;
                        category.AppendChild(_L1Category);
                    }
                }
            }
            catch (Exception)
            { }
            return category;
        }

        /// <summary>
        /// Reads only the first searchResultsContainer div; each li that GetBrief accepts is added
        /// and reported through ProgressChanged(0, obj). On an exception, the records collected so
        /// far are returned.
        /// </summary>
        private IEnumerable<Record> _ParseSearchResult(HtmlNodeCollection nodes)
        {
            int count = 0;

            List<Record> objlist = new List<Record>();

            try
            {
            foreach (var nodeDiv in nodes)
            {
                if (nodeDiv.Id != null && nodeDiv.Id.Equals("searchResultsContainer") && nodeDiv.SelectNodes(".//li") != null)
                {
                    foreach (var nodeLi in nodeDiv.SelectNodes(".//li"))
                    {
                        WristwatchRecord obj = new WristwatchRecord(this);
                        if (obj.GetBrief(nodeLi))
                        {
                            lock (_myLock)
                            {
                                objlist.Add(obj);
                            }
                            ProgressChanged(0,obj);
                            count++;
                        }
                    }
                    break;
                }
            }
            }
            catch (Exception) {}

            return objlist.ToArray();
        }

        /// <summary>
        /// In the first searchPagination div, each anchor whose parent li has class nextPage is
        /// loaded through _GetProductListUrlSub, which in turn follows that page's own nextPage
        /// link. The whole page chain is therefore gathered depth first, and records added before a
        /// failure are kept.
        /// </summary>
        private IEnumerable<Record> _ParsePageResult(HtmlNodeCollection nodes)
        {
            List<Record> objlist = new List<Record>();
            try
            {
                foreach (var nodeDiv in nodes)
                {
                    if (nodeDiv.Attributes.Contains("class") && nodeDiv.Attributes["class"].Value.Equals("searchPagination") && nodeDiv.SelectNodes(".//a") != null)
                    {
                        foreach (var nodeA in nodeDiv.SelectNodes(".//a"))
                        {
                            if (nodeA.ParentNode.Name.Equals("li") && nodeA.ParentNode.Attributes.Contains("class") && nodeA.ParentNode.Attributes["class"].Value.Equals("nextPage"))
                            {
                                _GetProductListUrlSub(nodeA.Attributes["href"].Value, ref objlist);
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception) { }

            return objlist.ToArray();
        }

        /// <summary>
        /// Throws when the page cannot be loaded, leaving the handling to its callers. It waits on
        /// both tasks and appends page results before pagination results, so records stay in page
        /// order. The returned count is the whole list length; for example, 5 existing entries plus
        /// 20 new ones gives 25.
        /// </summary>
        private int _GetProductListUrlSub(string cat, ref List<Record> list)
        {
            {
                HtmlDocument catdoc = htmldoc.Get(cat, "UTF-8");
                if (catdoc == null || catdoc.DocumentNode == null) { throw new Exception(); }
                HtmlNode catbody = catdoc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNodeCollection divs = catbody.SelectNodes(".//div");

                if (divs != null)
                {
                    Task<IEnumerable<Record>> t1 = Task<IEnumerable<Record>>.Factory.StartNew(() => _ParseSearchResult(divs));
                    Task<IEnumerable<Record>> t2 = Task<IEnumerable<Record>>.Factory.StartNew(() => _ParsePageResult(divs));

                    list.AddRange(t1.Result);
                    list.AddRange(t2.Result);                
                }
            }

            return list.Count;
        }

        private int _GetProductListUrl(string cat,ref List<Record> list)
        {
            int count = 0;

            try
            {
                count = _GetProductListUrlSub(cat, ref list);
            }
            catch (Exception)
            { 
                
            }

            // Reported as completion whether or not the fetch succeeded.
            ProgressChanged(100, null);

            return count;
        }

        /// <summary>
        /// Accepts either a body HtmlNode or a URL string to load.
        /// </summary>
        public override int GetResultNum(object obj)
        {
            int m = 0;

            try
            {
            HtmlNode body = obj is HtmlNode ? (HtmlNode)obj : htmldoc.Get((string)obj, "UTF-8").DocumentNode.SelectSingleNode("//html[1]//body[1]");
            HtmlNodeCollection _Node = body.SelectNodes(".//div");
            foreach (var _node in _Node)
            {
                if (_node.Id != null && _node.Id.Equals("searchHeader"))
                {
                    string str= _node.InnerText.Replace("\"", "");

                    // The searchHeader text, with quotes removed, is split around "we found" and
                    // "items". For example, we found 240 items gives " 240 " as the middle piece,
                    // which Int32.Parse reads as 240. Text it rejects, or a missing header, leaves
                    // 0.
                    string[] _str = str.Split(new string[] { "we found", "items" },StringSplitOptions.None);
                    m = Int32.Parse(_str[1]);

                    break;
                }
            }
            }
            catch (Exception) { }

            return m;
        }
        #endregion
        #endregion
        #region DO SEARCH
        /// <summary>
        /// Runs synchronously, using the condition's Category as the listing page URL.
        /// </summary>
        public override List<Record> Do(Condition cond)
        {
            List<Record> list = new List<Record>();
            _GetProductListUrl(cond.Category, ref list);

            return list;
        }

        /// <summary>
        /// Returns false while a run is Busy. Otherwise it returns at once, while a task fills temp
        /// and sets Idle when done; records also arrive through ProgressChanged.
        /// </summary>
        public override bool DoAsync(Condition cond)
        {
            lock (_asyncLock)
            {
                if (this.Status.Value == SearchStats.Busy) { return false; }
                Status.Value = SearchStats.Busy;
            }

            // Cleared only after Busy is set, so no earlier run can still be writing to the list.
            temp.Clear();

            Task.Factory.StartNew(() =>
            {
                string cat = cond.Category;
                    _GetProductListUrl(cat,ref temp);
                Status.Value = SearchStats.Idle;
                return;
            });
            return true;
        }
        #endregion
    }

    class WristwatchRecord : Record
    {
        #region CONSTRUCTOR
        public WristwatchRecord(ISearch engine)
            : base(engine)
        {
            // Three reserve slots; RefreshDetails stores the item number in slot 2.
            _reserveInfo = new string[3];
        }

        public WristwatchRecord()
        {
            _reserveInfo = new string[3];
        }
        #endregion
        #region PRIVATE FIELD
        private string _ItemNo = string.Empty;
        #endregion
        #region OVERRIDES
        /// <summary>
        /// Takes the id from the first input if it is named miniDetailAsin, and the link and name
        /// from the first anchor. The price comes from the first dd of the priceBlock div when that
        /// dd has class price. Any exception falls back to base.GetBrief. The record is accepted
        /// only when both link and name are non-empty.
        /// </summary>
        public override bool GetBrief(HtmlNode node)
        {
            try
            {
                #region ID
                HtmlNodeCollection htmlInput = node.SelectNodes(".//input");
                if (htmlInput != null && htmlInput[0].Attributes.Contains("name") && htmlInput[0].Attributes["name"].Value.Equals("miniDetailAsin"))
                {
                    _id[Code.ASIN] = htmlInput[0].Attributes["value"].Value;
                }
                #endregion
                #region LINKS & NAME
                HtmlNodeCollection htmlLink = node.SelectNodes(".//a");
                if (htmlLink != null)
                {
                    _link = htmlLink[0].Attributes["href"].Value;
                    _name = htmlLink[0].InnerText.Trim(new char[] { '\n', ',', ' ' });
                    if (_name.Contains("#"))
                    {
                        // Cuts the name at its last '#'; for example, "Model X #12" becomes "Model
                        // X".
                        _name= _name.Substring(0, _name.LastIndexOf('#')).Trim();
                    }
                }
                #endregion
                #region PRICE
                HtmlNodeCollection divs = node.SelectNodes(".//div");
                if (divs != null)
                {
                    foreach (var subnode in divs)
                    {
                        if (subnode.Attributes.Contains("class") && subnode.Attributes["class"].Value.Equals("priceBlock"))
                        {
                            HtmlNodeCollection dds = subnode.SelectNodes(".//dd");
                            if (dds == null || !dds[0].Attributes["class"].Value.Equals("price"))
                            {
                                break;
                            }

                            _price = dds[0].InnerText.Trim(new char[] { '\n', ',', ' ' });

                            break;
                        }
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                base.GetBrief(node);
            }

            if (_link.Length == 0 || _name.Length == 0) { return false; }

            return true;
        }
        #endregion
        /// <summary>
        /// Returns threadLock, which becomes true only when the right-15 description is found; the
        /// other fields may still be set when it returns false. An exception falls back to
        /// base.RefreshDetails and returns whatever threadLock held at that point.
        /// </summary>
        public override bool RefreshDetails()
        {
            bool threadLock = false;
            try
            {
                HtmlDocument webpage = htmldoc.Get(_link, "UTF-8");
                if (webpage == null || webpage.DocumentNode == null) { throw new Exception(); }
                HtmlNode bodyNode = webpage.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                HtmlNodeCollection divs = bodyNode.SelectNodes(".//div");
                foreach (var _dnode in divs)
                {
                    if (_dnode.Id != null && _dnode.Id.Equals("right-2"))
                    {
                        // Removes the label text; for example, "Item No. 12345" becomes "12345".
                        _ItemNo = _dnode.SelectSingleNode(".//dl").InnerText.Trim().Replace("Item No.", "").Trim();
                        break;
                    }
                }
                // Stored even when right-2 is absent, in which case the earlier value of _ItemNo
                // is kept.
                _reserveInfo[2] = _ItemNo;
                foreach (var _dnode in divs)
                {
                    if (_dnode.Id != null && _dnode.Id.Equals("right-15"))
                    {
                        _description = _dnode.SelectSingleNode(".//span").InnerText.Trim();
                        threadLock=true;

                        break;
                    }
                }
                foreach (var _dnode in divs)
                {
                    if (_dnode.Id != null && _dnode.Id.Equals("center-2")&&_dnode.SelectNodes(".//div")!=null)
                    {
                        // Stops at the first center-2 div that yields images; otherwise it tries
                        // the next one.
                        if (_GetImages(_dnode))
                        break;
                    }
                }
                // Only when GetBrief found no price is the right-6 block searched.
                if (_price.Length == 0)
                {
                    #region FOR BULOVA
                    foreach (var _dnode in divs)
                    {
                        if (_dnode.Id != null && _dnode.Id.Equals("right-6") && _dnode.SelectNodes(".//dd") != null)
                        {
                            foreach (var _dnode2 in _dnode.SelectNodes(".//dd"))
                            {
                                if (_dnode2.Attributes.Contains("class") && _dnode2.Attributes["class"].Value.Equals("price"))
                                {
                                    // Only direct text children are checked, and the first one
                                    // containing "$" wins; for example, " $199.00 " becomes
                                    // "$199.00".
                                    IEnumerable<HtmlNode> nodes = _dnode2.ChildNodes.Where(chd => chd.NodeType == HtmlNodeType.Text);
                                    if (nodes != null)
                                    {
                                        foreach (var node in nodes)
                                        {
                                            if (node.InnerText.Contains("$"))
                                            {
                                                _price = node.InnerText.Trim();
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            if (_price.Length > 0)
                            {
                                break;
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
                base.RefreshDetails();
            }
            return threadLock;
        }
        #region _GET_IMAGES_
        /// <summary>
        /// In the imageBody div, the first script with type text/javascript is scanned. The lazy
        /// pattern takes each run from http up to the next double quote; backslashes are removed
        /// and the quote is trimmed, so escaped \/ separators become /. The result is true whenever
        /// _imageUri holds any entry, including ones added earlier.
        /// </summary>
        private bool _GetImages(HtmlNode node){
            foreach (var _dnode2 in node.SelectNodes(".//div"))
            {
                if (_dnode2.Id != null && _dnode2.Id.Equals("imageBody") && _dnode2.SelectSingleNode(".//script") != null)
                {
                    HtmlNode subNode = _dnode2.SelectSingleNode(".//script");
                    if (subNode.Attributes.Contains("type") && subNode.Attributes["type"].Value.Equals("text/javascript"))
                    {
                        Regex reg = new Regex(@"http.*?""", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        MatchCollection mc = reg.Matches(subNode.InnerHtml.Trim());
                        foreach (Match m in mc)
                        {
                            string image = m.Value;
                            _imageUri.Add(image.Replace("\\", "").Trim(new char[] { '"' }));
                        }
                        break;
                    }
                }
            }
            if (_imageUri.Count > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
        private static object _Lock = new object();
    }
}
