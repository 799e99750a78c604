/*
 * Scrapes one Amazon product detail page into this record, choosing labels, XPath fallbacks and
 * image strategies by nation. The constructors fix the nation, page encoding, canonical link and
 * ASIN. RefreshDetails downloads the page, and for Japan it follows an age-confirmation link when
 * one is shown. It then runs a fixed chain of private extractors that fill shared record fields
 * (_name, _price, _shipping, _weight, _imageUri, _description, _stock, _sellor) and this class's
 * rank and seller dictionaries. Offer-listing pages then go through the StockShopInfo(string)
 * override, which turns offers into shops, follows "next" pages and limits concurrent downloads
 * with a static semaphore; UpdateSummary then reduces the shops to counts and lowest prices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace MiroLix.Search.Amazon
{
    using MiroLix.Net;
    using MiroLix.Diagnostics;
    using MiroLix.Search;
    using MiroLix.Search.HtmlParser;

    /// <summary>
    /// Amazonの商品詳細を管理するクライアント。
    /// </summary>
    public class AmazonRecord : Record
    {
        /// <summary>
        /// Read by UsedOnly; the only place that can set it is GetStockShopUri, for the new
        /// condition.
        /// </summary>
        private bool _newExist;

        /// <summary>
        /// Running total that GetStockShopUri adds its page count to.
        /// </summary>
        private int provider_number;

#region region:Members
		/// <summary>
		/// Price labels per nation, which GetPrice tries from the last entry to the first. Each
		/// label is matched as "label:" in price-table rows. For Germany the order is "Jetzt", then
		/// "Statt", then "Preis". GetPrice returns empty at once for a nation with no entry.
		/// </summary>
		static private IDictionary<Nation, List<string>> _priceArea = new Dictionary<Nation, List<string>>()
        {
            {Nation.India, new List<string>{ "Price", "Sale"}},
            {Nation.UnitedKingdom, new List<string>{"Price", "Sale"}},
            {Nation.Canada, new List<string>{"Price", "Sale" }},
            {Nation.UnitedStates, new List<string> { "Price", "Sale" }},
            {Nation.Germany, new List<string>{"Preis","Statt","Jetzt"}},
            {Nation.France, new List<string>{"Prix","Sale"}},
            {Nation.Italy, new List<string>{"Prezzo","Sale"}},
            {Nation.Japan, new List<string>{"価格","Sale"}}
        };
        /// <summary>
        /// In-stock phrase that UpdateSummaryInStock requires inside a new offer's stock text. For
        /// a nation not listed the lookup yields "", which every string contains, so no offer is
        /// filtered out.
        /// </summary>
        static private IDictionary<Nation, string> _chkStock = new Dictionary<Nation, string>()
        {
            { Nation.Japan, "在庫あり" },
            { Nation.UnitedStates, "In Stock" },
        };

        /// <summary>
        /// Lower-case word per nation that GetDescription looks for in a lower-cased "bucket" h2
        /// heading to pick the description section.
        /// </summary>
        static private IDictionary<Nation, string> _productDesc = new Dictionary<Nation, string>()
        {
            {Nation.UnitedStates, "description"},
            {Nation.Canada, "description"},
            {Nation.UnitedKingdom, "description"},
            {Nation.Germany, "beschreibung"},
            {Nation.France, "description"},
            {Nation.Italy, "descrizione"},
            {Nation.India, "description"}
        };

        /// <summary>
        /// Per-nation tag appended to links as "tag=..."; an empty value means no tag is set. The
        /// asin constructor indexes this directly, so a nation missing from the table throws
        /// KeyNotFoundException there.
        /// </summary>
        public static IDictionary<Nation, string> AssociateTag = new Dictionary<Nation, string>()
        {
            { Nation.Japan, "YOUR_ASSOCIATE_TAG_JP"},
            { Nation.UnitedStates, "YOUR_ASSOCIATE_TAG_US" },
            { Nation.Brazil, string.Empty},
            { Nation.Canada, "YOUR_ASSOCIATE_TAG_CA" },
            { Nation.France, "YOUR_ASSOCIATE_TAG_FR"},
            { Nation.China, "YOUR_ASSOCIATE_TAG_CN"},
            { Nation.Germany, "YOUR_ASSOCIATE_TAG_DE"},
            { Nation.Italy, "YOUR_ASSOCIATE_TAG_IT"},
            { Nation.Spain, "YOUR_ASSOCIATE_TAG_ES"},
            { Nation.UnitedKingdom, "YOUR_ASSOCIATE_TAG_UK" },
            { Nation.India,string.Empty},
        };

        /// <summary>
        /// Set to "Prime" only by the search-result-node constructor, when the listing node
        /// contains the Prime sprite span; otherwise it stays empty.
        /// </summary>
        string _ServiceType = string.Empty;
        /// <summary>
        /// Static and shared by every instance. When true, each offer-page fetch sleeps 500 ms
        /// while still holding its semaphore slot, which slows the overall fetch rate.
        /// </summary>
        public static bool ShoplistWaitFlag = false;
        /// <summary>
        /// Key is the category path joined with "|" (for example "Books|Fiction") and value is the
        /// numeric rank. Add throws on a repeated key; GetSalesRank's catch then stops the
        /// remaining items.
        /// </summary>
        IDictionary<string, int> _salesRank = new Dictionary<string, int>();
        public IDictionary<string, int> SalesRank
        {
            get { return _salesRank; }
        }

        /// <summary>
        /// Seller id mapped to the engine site plus the raw href. The first link seen for an id is
        /// kept and later duplicates are ignored.
        /// </summary>
        IDictionary<string, string> _yellowList = new Dictionary<string, string>();
        public IDictionary<string, string> YellowProviderList
        {
            get { return _yellowList; }
        }

        /// <summary>
        /// One semaphore with four slots for all instances, so at most four offer-page downloads
        /// run at once across the process. A slot is held only for the download and the optional
        /// sleep, not while parsing.
        /// </summary>
        static Semaphore _StockShopInfoLock = new Semaphore(4, 4);
        /// <summary>
        /// Limit on shops added from one offer container in StockShopInfo(string).
        /// </summary>
        int providerMaximum = 50;

        /// <summary>
        /// Replaced by Engine.Encoding in the constructors; passed to every htmldoc fetch.
        /// </summary>
        string _encode = "UTF-8";

        List<Uri> largeImage = new List<Uri>();

        List<Uri> originalLargeImage = new List<Uri>();
        List<Uri> hiResImage = new List<Uri>();
        List<Uri> thumbImage = new List<Uri>();

        /// <summary>
        /// Drives every per-nation table lookup and switch below. Japan is only the default until a
        /// constructor assigns the caller's nation.
        /// </summary>
        Nation _area = Nation.Japan;

        /// <summary>
        /// Null when _sellor is unset or not an AmazonShop; GetDefaultSellor assigns it during
        /// RefreshDetails.
        /// </summary>
        public AmazonShop Seller
        {
            get { return _sellor as AmazonShop; }
        }

        /// <summary>
        /// Placeholder text kept until GetFeedbackInfo finds a rating popover with a title
        /// attribute.
        /// </summary>
        string _feedbackScore = "No feedback yet";
        public string FeedbackScore
        {
            get { return _feedbackScore; }
            set { _feedbackScore = value; }
        }

        /// <summary>
        /// Count is filled from the review link text by GetFeedbackInfo.
        /// </summary>
        Reviews _reviews = new Reviews();

        public Reviews Reviews
        {
            get { return _reviews; }
            set { _reviews = value; }
        }
#endregion

        /// <summary>
        /// 新しいインスタンスを初期化する。
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="area"></param>
        public AmazonRecord(ISearch engine, Nation area)
            : base(engine)
        {
            _area = area;
            _encode = Engine.Encoding;
            // Registers the captcha detector with the shared htmldoc helper used by all the
            // fetches in this class.
            htmldoc.RobotCheckPageFunc = isRobotCheckPage;
        }
#region region:Constructors
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="asin"></param>
        /// <param name="area"></param>
        /// <param name="url"></param>
        public AmazonRecord(ISearch engine, string asin, Nation area, string url)
            : this(engine, url, area)
        {
            // Runs after the chained constructor has already normalised the link, so the ASIN is
            // stored alongside the query-free URL.
            _id[Code.ASIN] = asin;
            // A nation whose tag is an empty string (India, Brazil) leaves _associateTag as it
            // was.
            if (!AssociateTag[_area].Equals(string.Empty))
            {
                _associateTag = "tag=" + AssociateTag[_area];
            }
        }


        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="asin"></param>
        /// <param name="area"></param>
        /// <param name="url"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        public AmazonRecord(ISearch engine, string asin, Nation area, string url, string name = "", string category = "") :
            this(engine, asin, area, url)
        {
            // Runs last in the chain, so these values override whatever the earlier constructors
            // set.
            _name = name;
            _category = category;
        }

        /// <summary>
        /// node from body
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="node"></param>
        /// <param name="category"></param>
        public AmazonRecord(ISearch engine, Nation area, HtmlNode node, string category = "")
            : this(engine, node.Attributes["data-asin"].Value,
                    area,
                    HtmlDoc.Decode(node.SelectSingleNode(".//a[@href and @title]").Attributes["href"].Value),
                    HtmlDoc.Decode(node.SelectSingleNode(".//a[@href and @title]").Attributes["title"].Value),
                    category)
        {
            // The ASIN, link and name come from the node's data-asin attribute and from the first
            // anchor carrying both href and title. If either is missing, a NullReferenceException
            // is thrown before this body runs.
            _ServiceType = node.SelectSingleNode(".//span[@class = \"srSprite sprPrime\"]") != null ? "Prime" : "";
        }


        /// <summary>
        /// uri of table row
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="uri"></param>
        /// <param name="area"></param>
        public AmazonRecord(ISearch engine, string uri, Nation area)
            : this(engine, area)
        {
            // Repeats what this(engine, area) already assigned, so the values stay the same
            // whichever constructor ran first.
            _area = area;
            _encode = Engine.Encoding;

            // Relative paths are prefixed with the engine site. A check that ignores case accepts
            // both "http" and "https" links as absolute.
            if (uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                _link = uri;
            }
            else
            {
                _link = engine.Site + uri;
            }
            // The query string is removed. For example, "/dp/B000123?ref=x" becomes Site +
            // "/dp/B000123", so stored links do not carry tracking parameters.
            if (_link.IndexOf("?") > 0)
            {
                _link = _link.Substring(0, _link.IndexOf("?"));
            }
        }

        #endregion

        /// <summary>
        /// Get ASIN from product uri.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns>ASIN, or empty if not found</returns>
        public static string GetAsinFromUrl(Uri uri)
        {
            // Returned when neither pattern matches.
            string asin = string.Empty;

            // Tries "/gp/product/" before "/dp/". Only capital letters and digits are captured, so
            // ".../dp/B00ABC1234/ref=x" gives "B00ABC1234". If "/gp/product/" is followed by no
            // such character, the match still succeeds and "" is returned without trying "/dp/".
            Regex productRegx = new Regex("/gp/product/[A-Z0-9]*");
            Match m = productRegx.Match(uri.AbsoluteUri);
            if (m.Success)
            {
                return m.Value.Replace("/gp/product/", "");
            }

            Regex dpRegx = new Regex("/dp/[A-Z0-9]*");
            m = dpRegx.Match(uri.AbsoluteUri);
            if (m.Success)
            {
                return m.Value.Replace("/dp/", "");
            }

            return asin;
        }

        /// <summary>
        /// Check whether the page is a captcha page.
        /// </summary>
        /// <param name="html"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private static bool isRobotCheckPage(string html, string url = "")
        {
            // Starts as true, so HTML that fails to parse is treated as a captcha page.
            bool robotCheck = true;
            try
            {
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(html, null);
                // The page counts as a captcha page exactly when it has an input with id
                // "captchacharacters".
                robotCheck = doc.DocumentNode.SelectSingleNode(".//input[@id = \"captchacharacters\"]") != null;
            }
            catch
            {
            }
            return robotCheck;
        }

        /// <summary>
        /// Refresh details
        /// </summary>
        /// <returns></returns>
        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            // Writes into the record's own _info and hands back that same dictionary object rather
            // than a new one; the method always returns true.
            _info["Department"] = _category;
            _info["ASIN"] = ID[Code.ASIN];
            _info["URL"] = AssociatedUri;
            reference = _info;
            return true;
        }
        /// <summary>
        /// Get product brief information using node
        /// </summary>
        /// <param name="node">HtmlParser</param>
        /// <returns></returns>
        public override bool GetBrief(HtmlNode node)
        {
            // For an anchor node the decoded link text becomes the name before the base class
            // processes the node.
            if (node.Name.Equals("a"))
            {
                _name = Net.HtmlDoc.Decode(node.InnerText);
            }
            return base.GetBrief(node);
        }
        /// <summary>
        /// Get details of product
        /// </summary>
        /// <returns></returns>
        public override bool RefreshDetails()
        {
            // Runs the full refresh, including the offer-listing fetches and the summary.
            return RefreshDetails(false);
        }

        // 2015/09/22 Update to This Method for clause to use NotNeedShopSummary in RegresherManager.
        public bool RefreshDetails(bool NotNeedShopSummary)
        {
            // A local copy is passed by ref, so anything the fetch writes back does not change
            // _link.
            string url = _link;

            var doc = htmldoc.Get(ref url, _encode, "");

            bool b = false;
            try
            {
                // Throwing sends control to the catch below, which clears _link and makes the
                // method return false.
                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }
                else
                {
                    var node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                    string strYesLink = null;
                    // Only Japanese pages are checked for the age warning. If the warning has no
                    // "yes" link, parsing continues on the warning page itself.
                    if ((_area == Nation.Japan) && ChkAdultLink(node, out strYesLink))
                    {
                        if (strYesLink != null)
                        {
                            doc = htmldoc.Get(ref strYesLink, _encode, "");
                            if ((doc == null) || (doc.DocumentNode == null))
                            {
                                throw new Exception();
                            }
                            else
                            {
                                node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                            }
                        }
                    }

                    // The order matters. GetPrice must run before UpdateSummary, which reads
                    // Price. GetMainImage throws NotSupportedException for nations outside its
                    // switch, which skips every later extractor and the offer fetches. Rank and
                    // seller-list extraction receive the body, so they do not download the page
                    // again.
                    GetName(node);
                    GetPrice(node);
                    GetShipping(node);
                    GetWeight(node);
                    GetSalesRank(node);
                    GetYellowProviderList(node);
                    GetMainImage(node);
                    GetDescription(node);
                    GetStock(node);
                    GetDefaultSellor(node);
                    GetFeedbackInfo(node);

                    // Fetches the new-offer listing, then the used one, and only then reduces
                    // _shops. When GetStockShopUri finds no listing link, it returns Engine.Site,
                    // which the override treats as nothing to fetch.
                    if (!NotNeedShopSummary)
                    {
                        StockShopInfo(GetStockShopUri(node, (int)ConditionLevel.New));
                        StockShopInfo(GetStockShopUri(node, (int)ConditionLevel.Used));
                        UpdateSummary();
                    }

                    b = true;
                }
            }
            catch (Exception e)
            {
                // Any failure clears the link, so later calls that download _link work with an
                // empty address.
                _link = string.Empty;
                Debug.WriteLine(e.ToString());
            }

            return b;
        }

        public bool GetYellowProviderList(HtmlNode body = null)
        {
            // Used only when no body is passed in and the page has to be downloaded again.
            string url = _link;

            try
            {
                HtmlNode node = body;
                if (body == null)
                {
                    var doc = htmldoc.Get(ref url, _encode, "");
                    if ((doc == null) || (doc.DocumentNode == null))
                    {
                        throw new Exception();
                    }
                    else
                    {
                        node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    }
                }

                // Matches the buying div only when its style attribute is exactly this string.
                var yellowNode = node.SelectSingleNode(".//div[(@class = \"buying\")and(@style =\"padding-bottom: 0.75em;\")]");

                if ((yellowNode != null) && (yellowNode.SelectNodes(".//a[contains(@href,\"seller=\")]") != null))
                {
                    foreach (var a in yellowNode.SelectNodes(".//a[contains(@href,\"seller=\")]"))
                    {
                        // Seller id is the alphanumeric run after "seller=". For example, an href
                        // containing "seller=A1B2C3&x=1" gives the key "A1B2C3".
                        Regex regx = new Regex("seller=[0-9a-zA-Z]*");

                        Match m = regx.Match(a.Attributes["href"].Value);

                        if (m.Success && !_yellowList.ContainsKey(m.Value.Replace("seller=", "")))
                        {
                            _yellowList.Add(m.Value.Replace("seller=", ""), Engine.Site + a.Attributes["href"].Value);
                        }
                    }

                }


            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            // Returns true even when the fetch or parsing failed; failures are only written to
            // Debug.
            return true;
        }

        public bool GetSalesRank(HtmlNode body = null)
        {
            string url = _link;

            try
            {
                HtmlNode node = body;
                if (body == null)
                {
                    var doc = htmldoc.Get(ref url, _encode, "");
                    if ((doc == null) || (doc.DocumentNode == null))
                    {
                        throw new Exception();
                    }
                    else
                    {
                        node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    }
                }


                var rankNode = node.SelectSingleNode(".//li[@id = \"SalesRank\"]");
                if ((rankNode != null) && (rankNode.SelectNodes(".//li[@class =\"zg_hrsr_item\"]") != null))
                {
                    foreach (var rankItem in rankNode.SelectNodes(".//li[@class =\"zg_hrsr_item\"]"))
                    {
                        // A rank item without the rank span throws NullReferenceException here;
                        // the outer catch then ends processing of all remaining items.
                        string rank = rankItem.SelectSingleNode(".//span[@class =\"zg_hrsr_rank\"]").InnerText;

                        // The first run of digits, so "#1,234" gives 1234 (the commas are dropped
                        // before int.Parse).
                        Regex regx = new Regex("[0-9,]+");

                        Match m = regx.Match(rank);

                        // Category path built from the item's decoded anchor texts, for example
                        // "Books|Fiction".
                        string categories = string.Join("|", (from a in rankItem.SelectNodes(".//a")
                                                              select Net.HtmlDoc.Decode(a.InnerText)).ToArray());

                        // An empty match means no digits were found, and that item is skipped.
                        if ((m.Value.Length > 0) && m.Success)
                        {
                            _salesRank.Add(categories, int.Parse(m.Value.Replace(",", "")));
                        }
                    }
                }

            }

            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            // Always true; callers cannot tell from the result whether any rank was added.
            return true;
        }
        /// <summary>
        /// Get provider list.
        /// </summary>
        /// <returns>if succeded, return true</returns>
        public bool StockShopInfo(bool newOnly = false)
        {

            // Downloads the product page again to find the listing links; it does not reuse the
            // page fetched by RefreshDetails.
            string url = _link;

            try
            {
                var doc = htmldoc.Get(ref url, _encode, "");

                if ((doc == null) || (doc.DocumentNode == null))
                {
                    throw new Exception();
                }
                else
                {
                    var node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                    // Fallback for documents where the html/body path does not resolve.
                    if (node == null)
                    {
                        node = doc.DocumentNode.SelectSingleNode("//body");
                    }

                    string strYesLink = null;
                    if ((_area == Nation.Japan) && ChkAdultLink(node, out strYesLink))
                    {
                        if (strYesLink != null)
                        {
                            doc = htmldoc.Get(ref strYesLink, _encode, "");
                            if ((doc == null) || (doc.DocumentNode == null))
                            {
                                throw new Exception();
                            }
                            else
                            {
                                node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                            }

                        }
                    }


                    // Used offers are skipped when newOnly is true. UpdateSummary is not called
                    // here, so callers must call it to refresh the counts and prices.
                    StockShopInfo(GetStockShopUri(node, (int)ConditionLevel.New));
                    if(!newOnly) StockShopInfo(GetStockShopUri(node, (int)ConditionLevel.Used));
                }
            }
            catch (Exception e)
            {
                // As in RefreshDetails, a failure clears _link, yet this method still returns
                // true.
                _link = string.Empty;
                Debug.WriteLine(e.ToString());
            }

            return true;
        }

        public void UpdateSummary()
        {
            try
            {

                // Level 1 is new and level 2 is used, matching the levels GetStockShopUri is asked
                // for.
                _summary.NewNumber = (from shop in _shops
                                      where (int)shop.Level == 1
                                      select shop).Count();

                _summary.UsedNumber = (from shop in _shops
                                       where (int)shop.Level == 2
                                       select shop).Count();

                // The page price is the starting candidate. When there is none, int.MaxValue is
                // used as a sentinel so that any offer price is lower.
                string price = string.Empty;
                if (Price.Length == 0)
                {
                    price = int.MaxValue.ToString();
                }
                else
                {
                    price = HtmlDoc.ScrapeValue(Price);
                }

                // Preset from the page price, or from the sentinel, so it has a value even when
                // there are no new offers.
                _summary.NewLowestPrice = HtmlDoc.FormatPrice(price, Engine.Site);

                // Finds the lowest price by parsing scraped text as double. For example, a page
                // price of 2980 with offers at 2500 and 3100 yields 2500. Text that does not parse
                // throws FormatException, and the catch leaves the later summary fields not
                // updated.
                foreach (var shop in _shops.Where(shop => (int)shop.Level == 1))
                {
                    string shopprice = HtmlDoc.ScrapeValue(shop.Price);
                    if (double.Parse(price) > double.Parse(shopprice))
                        price = shopprice;
                }

                // With no new offers, NewLowestPrice keeps the page price, or the formatted
                // sentinel when the page had no price.
                if (_summary.NewNumber > 0)
                {
                    _summary.NewLowestPrice = HtmlDoc.FormatPrice(price, Engine.Site);
                }

                var query = from shop in _shops where (int)shop.Level == 2 select shop;

                if ((query != null) && (query.Count() > 0))
                {
                    // The first used offer seeds both the price and the condition. Because the
                    // comparison is strict, a tie keeps the earlier offer's condition.
                    var first = query.First();

                    price = HtmlDoc.ScrapeValue(first.Price);
                    _summary.UsedCondition = first.Condition;

                    foreach (var shop in query)
                    {
                        string shopprice = HtmlDoc.ScrapeValue(shop.Price);
                        if (double.Parse(price) > double.Parse(shopprice))
                        {
                            price = shopprice;
                            _summary.UsedCondition = shop.Condition;
                        }
                    }
                    if (_summary.UsedNumber > 0)
                    {
                        _summary.UsedLowestPrice = HtmlDoc.FormatPrice(price, Engine.Site);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
        }

        public void UpdateSummaryInStock()
        {
            try
            {

                _summary.NewNumber = (from shop in _shops
                                      where (int)shop.Level == 1
                                      select shop).Count();

                _summary.UsedNumber = (from shop in _shops
                                       where (int)shop.Level == 2
                                       select shop).Count();

                // Unlike UpdateSummary, the page price is ignored here. Only new offers whose
                // stock text contains the nation's in-stock phrase are considered; _chkStock has
                // entries for Japan and the United States only, so other nations consider every
                // new offer.
                string price = string.Empty;
                // The sentinel is used as the starting value in place of a page price.
                price = int.MaxValue.ToString();
                _summary.NewLowestPrice = HtmlDoc.FormatPrice(price, Engine.Site);
                string inStock = _chkStock.ContainsKey(_area) ? _chkStock[_area] : "";

                // The lowest price is taken only from new offers whose Stock text contains the
                // in-stock phrase.
                foreach (var shop in _shops.Where(shop => (int)shop.Level == 1 && shop.Stock.Contains(inStock)))
                {
                    string shopprice = HtmlDoc.ScrapeValue(shop.Price);
                    if (double.Parse(price) > double.Parse(shopprice))
                        price = shopprice;
                }

                if (_summary.NewNumber > 0)
                {
                    // Only a real in-stock offer replaces the preset. If none is in stock,
                    // NewLowestPrice stays at the formatted int.MaxValue.
                    if (price != int.MaxValue.ToString())
                    {
                        _summary.NewLowestPrice = HtmlDoc.FormatPrice(price, Engine.Site);
                    }

                }

                // Used offers whose condition text contains "可" are excluded before looking for
                // the lowest used price.
                var query = from shop in _shops where (int)shop.Level == 2 && !shop.Condition.Contains("可") select shop;

                if ((query != null) && (query.Count() > 0))
                {
                    var first = query.First();

                    price = HtmlDoc.ScrapeValue(first.Price);
                    _summary.UsedCondition = first.Condition;

                    foreach (var shop in query)
                    {
                        string shopprice = HtmlDoc.ScrapeValue(shop.Price);
                        if (double.Parse(price) > double.Parse(shopprice))
                        {
                            price = shopprice;
                            _summary.UsedCondition = shop.Condition;
                        }
                    }
                    if (_summary.UsedNumber > 0)
                    {
                        _summary.UsedLowestPrice = HtmlDoc.FormatPrice(price, Engine.Site);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns true when the first center element has a direct span whose text is exactly "警告".
        /// yesLink is then the site plus the decoded href of the first anchor whose text contains
        /// "はい". It stays null when no such anchor exists, even though the result is still true.
        /// </summary>
        private bool ChkAdultLink(HtmlNode node, out string yesLink)
        {
            yesLink = null;

            var b = node.SelectNodes(".//center");
            if (b != null)
            {
                if ((b[0].SelectSingleNode("./span") != null) &&
                    (b[0].SelectSingleNode("./span").InnerText.Equals("警告")))
                {
                    foreach (var yesLinkNode in b[0].SelectNodes(".//a"))
                    {
                        if (yesLinkNode.InnerText.Contains("はい"))
                        {
                            yesLink = Engine.Site + HtmlDoc.Decode(yesLinkNode.Attributes["href"].Value);
                            break;
                        }
                    }

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Get weight information.
        /// </summary>
        /// <param name="body">Html nodes</param>
        /// <returns>Weight. (118 g)</returns>
        private string GetWeight(HtmlNode body)
        {
            // Stays null when no element mentions the weight, and _weight is then returned
            // unchanged.
            HtmlNode node = null;

            try
            {
                // List items are searched first, and table rows are used only when no list item
                // contains the label.
                var shippingWeights = (from li in body.SelectNodes(".//li") where li.InnerText.Contains("Shipping Weight") select li);
                if ((shippingWeights != null) && (shippingWeights.Count() > 0))
                {
                    node = shippingWeights.First();
                }
                else
                {
                    var shippingWeightsArray = (from li in body.SelectNodes(".//tr") where li.InnerText.Contains("Shipping Weight") select li).ToArray();
                    if (shippingWeightsArray.Count() > 0)
                    {
                        node = shippingWeightsArray[0];
                    }
                }

                if (node != null)
                {
                    // Example: "Shipping Weight: 1.2 pounds (View shipping rates)" matches as a
                    // whole. Splitting on the label and the parentheses gives ": 1.2 pounds "
                    // first, and trimming spaces and colons leaves "1.2 pounds".
                    Regex regx = new Regex("Shipping Weight.*\\(.*\\)");

                    Match m = regx.Match(node.InnerText);

                    if (m.Success)
                    {
                        this._weight = m.Value.Split(new string[] { "Shipping Weight", "(", ")" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim(new char[] { ' ', ':' });
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return _weight;
        }

        /// <summary>
        /// Get default shipping cost.
        /// </summary>
        /// <param name="body">Html nodes</param>
        /// <returns>Shipping cost. If freescost, return FREE.</returns>
        private ShippingCost GetShipping(HtmlNode body)
        {
            try
            {

                // The first choice is a pricePerUnit span whose parent has id
                // actualPriceExtraMessaging. Its parentheses are trimmed, so "(+ $3.99 shipping)"
                // becomes "+ $3.99 shipping".
                var shippingCost = (from ship in body.SelectNodes(".//span")
                                    where ((ship.Attributes.Contains("class")) &&
                                     ((ship.Attributes["class"].Value.Equals("pricePerUnit")) &&
                                     ((ship.ParentNode.Id != null) && (ship.ParentNode.Id.Equals("actualPriceExtraMessaging")))))
                                    select ship).ToArray();

                if (shippingCost.Count() > 0)
                {
                    this._shipping.Cost = shippingCost[0].InnerText.Trim(new char[] { '(', ')' });

                }
                else
                {
                    // Fallback to the actualPriceExtraMessaging span itself. Only its first line
                    // is kept, so "FREE Shipping\non orders" gives "FREE Shipping".
                    var otherCostArray = (from ship in body.SelectNodes(".//span")
                                          where ((ship.Id != null) &&
                                           ((ship.Id.Equals("actualPriceExtraMessaging"))))
                                          select ship).ToArray();
                    if (otherCostArray.Count() > 0)
                    {
                        String otherCost = otherCostArray[0].InnerText.Trim();
                        if (otherCost.Length > 0 || otherCost.Contains('\n'))
                        {
                            this._shipping.Cost = otherCost;

                            if (otherCost.Contains("\n"))
                            {
                                this._shipping.Cost = otherCost.Substring(0, otherCost.IndexOf("\n"));
                            }
                        }
                    }
                }


                // Delivery-time text. When it starts with "Estimated ", the text after the first
                // colon of the inner div is kept, so "Estimated arrival: 3-5 days" gives "3-5
                // days". Otherwise the second bold element is used.
                var extraTimeNode = body.SelectSingleNode(".//div[@id = \"dpFastTrack_feature_div\"]//div[@id = \"fast-track-message\"]");
                if (extraTimeNode != null)
                {
                    if (extraTimeNode.InnerText.Trim().StartsWith("Estimated "))
                    {
                        if (extraTimeNode.SelectSingleNode("./div").InnerText.IndexOf(":") > 0)
                            this._shipping.HowLong = (extraTimeNode.SelectSingleNode("./div").InnerText.Trim().Split(new char[] { ':' }))[1].Trim();
                        else
                            this._shipping.HowLong = extraTimeNode.SelectSingleNode("./div").InnerText.Trim();
                    }
                    else if (extraTimeNode.SelectSingleNode("./div/b[2]") != null)
                    {
                        this._shipping.HowLong = extraTimeNode.SelectSingleNode("./div/b[2]").InnerText.Trim();
                    }
                }



                // The "ourprice" shipping message is preferred over the "saleprice" one. Either
                // one overrides the Cost set above.
                var extraMessage = body.SelectSingleNode(".//*[@id = \"ourprice_shippingmessage\"]") ==
                                    null ? body.SelectSingleNode(".//*[@id = \"saleprice_shippingmessage\"]") : body.SelectSingleNode(".//*[@id = \"ourprice_shippingmessage\"]");

                if (extraMessage != null)
                {
                    // For a free-shipping message the first bold text is taken. Otherwise the
                    // first number run is kept, so "+ $4.49 shipping" gives "4.49".
                    if (extraMessage.InnerText.Contains("FREE"))
                    {
                        _shipping.Cost = extraMessage.SelectSingleNode(".//b").InnerText.Trim();
                    }
                    else
                    {
                        Regex regx = new Regex("[0-9,.]+");

                        if (regx.Match(extraMessage.InnerText).Success)
                        {
                            _shipping.Cost = regx.Match(extraMessage.InnerText).Value;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _shipping;
        }

        /// <summary>
        /// Get product name
        /// </summary>
        /// <param name="body">html nodes</param>
        /// <returns>product name.</returns>
        private string GetName(HtmlNode body)
        {
            try
            {
                // The btAsinTitle span wins and overwrites any name from the constructor. The
                // title and productTitle fallbacks are tried only when the name is still empty.
                var productTitleNodes = body.SelectNodes(".//span[@id]");

                if (productTitleNodes != null)
                {
                    foreach (var node in productTitleNodes)
                    {
                        if (node.Id.Equals("btAsinTitle"))
                        {
                            _name = Net.HtmlDoc.Decode(node.InnerText);
                            break;
                        }
                    }
                }

                if (_name.Equals(string.Empty))
                {
                    var productTitle = body.SelectSingleNode(".//*[@id =  \"title\"]") != null ? body.SelectSingleNode(".//*[@id =  \"title\"]") : body.SelectSingleNode(".//*[@id =  \"productTitle\"]");
                    if (productTitle != null)
                    {
                        _name = Net.HtmlDoc.Decode(productTitle.InnerText);
                    }
                }

                _name = _name.Replace("\n", "");
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                // Runs even after an exception, so the stored name never keeps line breaks or
                // outer spaces.
                _name = _name.Replace("\n", "").Trim();
            }

            return _name;
        }

        private string GetPriceSecondaryUsedAndNew(HtmlNode body)
        {
            string price = string.Empty;

            try
            {
                // These XPaths start with "//" and so search the whole document, not only the
                // given node. unqualifiedBuyBox is preferred over secondaryUsedAndNew.
                var ourPriceNode = body.SelectSingleNode("//div[@id =  \"unqualifiedBuyBox\"]//span[contains(@class,\"price\")]") != null ?
                                        body.SelectSingleNode("//div[@id =  \"unqualifiedBuyBox\"]//span[contains(@class,\"price\")]") : body.SelectSingleNode("//div[@id =  \"secondaryUsedAndNew\"]//span[contains(@class,\"price\")]");

                if (ourPriceNode != null)
                {
                    price = Net.HtmlDoc.Decode(ourPriceNode.InnerText).Trim();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return price;
        }

        /// <summary>
        /// Get obvious price from body
        /// </summary>
        /// <param name="body">html nodes</param>
        /// <returns>Price.</returns>
        private string GetPrice(HtmlNode body)
        {
            try
            {
                // Returning here still runs the finally block below, which tidies any earlier
                // _price.
                if (!_priceArea.ContainsKey(_area))
                {
                    Debug.WriteLine(Engine.Site + " is unsupported!");
                    return string.Empty;
                }

                // Runs once per label from last to first and stops as soon as _price is non-empty.
                // _price is not reset first, so a value left by an earlier call skips the whole
                // search.
                for (int i = _priceArea[_area].Count - 1; i >= 0 && _price.Length == 0; i--)
                {
                    string al = _priceArea[_area][i];

                    // The actualPriceValue span is checked on every pass, whatever the label.
                    foreach (var node in body.SelectNodes(".//span"))
                    {
                        if (node.Id != null && node.Id.Equals("actualPriceValue"))
                        {
                            _price = node.InnerText;
                            break;
                        }
                    }

                    if (_price.Equals(string.Empty))
                    {
                        var priceOther = body.SelectSingleNode(".//table[@id =  \"price\"]") != null ?
                                       body.SelectSingleNode(".//table[@id =  \"price\"]") : body.SelectSingleNode(".//div[@id =  \"price\"]");

                        if (priceOther != null)
                        {
                            foreach (var tr in priceOther.SelectNodes(".//tr"))
                            {
                                // Pattern is label, colon, up to four non-digit characters for a
                                // currency sign, then digits, commas and dots. Example: row
                                // "Price: $ 12.99" becomes "Price:$12.99" once spaces are removed,
                                // and "$12.99" is kept.
                                Regex regx = new Regex(al + "\\:[^0-9]{0,4}[0-9\\,\\.]+");

                                string htmlinner = HtmlDoc.Decode(tr.InnerText).Trim().Replace(" ", "").Replace("\n", "");

                                Match m = regx.Match(htmlinner);

                                if (m.Success)
                                {
                                    _price = m.Value.Replace(al + ":", "");
                                    break;
                                }
                            }
                        }
                    }

                    if (_price.Equals(string.Empty))
                    {
                        var priceBlock = body.SelectSingleNode(".//div[@id =  \"priceBlock\"]");
                        if (priceBlock != null)
                        {
                            // priceLarge : Featured Product
                            if (priceBlock.SelectSingleNode(".//*[@class =\"priceLarge\"]") != null)
                            {
                                _price = priceBlock.SelectSingleNode(".//*[@class =\"priceLarge\"]").InnerText.Trim();
                            }
                            else if (priceBlock.SelectSingleNode(".//*[@class =\"priceBlockLabel\"]") != null)
                            {
                                // Walks past text and comment siblings to the first element after
                                // the label. If there is none, the resulting exception is caught
                                // below.
                                var base_node = priceBlock.SelectSingleNode(".//*[@class =\"priceBlockLabel\"]").NextSibling;
                                for (; base_node.NodeType != HtmlNodeType.Element; base_node = base_node.NextSibling) { }


                                _price = base_node.InnerText.Trim();
                            }
                            
                            else
                            {
                                // Last priceBlock form: the whole block's text with "label:"
                                // removed.
                                _price = priceBlock.InnerText.Replace(al + ":", "").Trim();
                            }

                        }
                    }

                    if (_price.Equals(string.Empty))
                    {
                        // Final fallback: a price from the buy-box areas, which are searched
                        // across the whole document.
                        _price = GetPriceSecondaryUsedAndNew(body);
                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                // A price range keeps its upper bound. For example, "$10.00 - $20.00" splits into
                // two parts and " $20.00" is kept.
                if (_price.Contains("-"))
                {
                    string[] prices = _price.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

                    _price = prices.Length > 1 ? prices[1] : prices[0];
                }

                _price = Net.HtmlDoc.Decode(_price.Replace("o", "").Replace("Â", "").Trim());
            }


            return _price;
        }
        /// <summary>
        /// Get description from javascript
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        private string GetDescriptionScript(HtmlNode body)
        {
            // Only the first script that mentions ProductDescriptionIframeResize is examined.
            var scripts = from s in body.SelectNodes(".//script[@type = \"text/javascript\"]") where s.InnerText.Contains("ProductDescriptionIframeResize") select s;

            if ((scripts != null) && (scripts.Count() > 0))
            {
                // Captures the whole iframeContent assignment, URL-decodes it and parses it as
                // HTML. GetDescription is then run on that fragment, and it appends to
                // _description.
                Regex regx = new Regex("var iframeContent = \\\".*\\\";");
                Match m = regx.Match(scripts.First().InnerText);
                if (m.Success)
                {
                    HtmlDocument d = new HtmlDocument();
                    d.LoadHtml(System.Web.HttpUtility.UrlDecode(m.Value), null);
                    return GetDescription(d.DocumentNode);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get short description
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        private string GetShortDescription(HtmlNode node)
        {
            try
            {
                // Stores the feature bullets as raw inner HTML, markup included. _brief is
                // unchanged when the div is absent.
                var info = node.SelectSingleNode(".//div[@id = \"featurebullets_feature_div\"]");
                if (info != null)
                {
                    this._brief = info.InnerHtml.Trim();
                    
                }
                else
                {
                    Debug.WriteLine("Check");
                }
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            return this._brief;


        }

        /// <summary>
        /// Get information from page.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private string GetInfomation(HtmlNode node)
        {

            try
            {
                // The product-details grid is preferred; otherwise the first div inside
                // prodDetails is used. Its markup is kept as HTML.
                var info = node.SelectSingleNode(".//div[@id = \"product-details-grid_feature_div\"]") == null ?
                node.SelectSingleNode(".//div[@id = \"prodDetails\"]/div")
                : node.SelectSingleNode(".//div[@id = \"product-details-grid_feature_div\"]");

                if (info != null)
                {
                    this._information = info.InnerHtml.Trim();
                  
                }
                else
                {
                    Debug.WriteLine("Check");
                }
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return this._information;
        }

        /// <summary>
        /// Get description from body
        /// </summary>
        /// <param name="body">html nodes</param>
        /// <returns></returns>
        private string GetDescription(HtmlNode body)
        {
            try
            {
                // Fills _information and _brief as side effects before the description search.
                GetInfomation(body);
                GetShortDescription(body);
                var descnodes = body.SelectNodes(".//div[@class = \"bucket\"]");

                if (descnodes != null && descnodes.Count() > 0)
                {
                    // Only "bucket" divs whose first h2 contains the nation's description word
                    // count. _productDesc has no Japan entry, so for Japan no bucket matches and
                    // the fallbacks below are used.
                    foreach (var desc in (from t in descnodes where _productDesc.ContainsKey(_area) && t.ChildNodes.FindFirst("h2") != null && Net.HtmlDoc.Decode(t.ChildNodes.FindFirst("h2").InnerText).ToLower().Contains(_productDesc[_area]) select t))
                    {
                        // Three layouts are tried in order: description wrapper divs, the
                        // outer_postBodyPS div, then bare text children. Text is appended to
                        // _description, which this method does not clear first.
                        HtmlNode contentNode = desc.SelectSingleNode("./div[@class = \"content\"]");
                        if (contentNode != null)
                        {
                            if (contentNode.SelectNodes("./div[@class = \"productDescriptionWrapper\"]") != null)
                            {
                                foreach (string s in from d in contentNode.SelectNodes("./div[@class = \"productDescriptionWrapper\"]") select Net.HtmlDoc.Decode(d.InnerText))
                                {
                                    _description += s.Trim().Replace("\n", "");
                                }
                            }
                            else if (contentNode.SelectNodes("./div[@id = \"outer_postBodyPS\"]") != null)
                            {
                                foreach (string s in from d in contentNode.SelectNodes("./div[@id = \"outer_postBodyPS\"]") select Net.HtmlDoc.Decode(d.InnerText))
                                {
                                    _description += s.Trim().Replace("\n", "");
                                }
                            }
                            else if (contentNode.ChildNodes.Where(c => c.NodeType == HtmlNodeType.Text).Count() > 0)
                            {
                                foreach (var s in from c in contentNode.ChildNodes where c.NodeType == HtmlNodeType.Text select Net.HtmlDoc.Decode(c.InnerText))
                                {
                                    _description += Net.HtmlDoc.Decode(s.Trim()).Replace("\n", "");
                                }
                            }
                        }
                    }
                }

                // Used only when the bucket search produced nothing. Inner HTML is kept, so markup
                // stays in the description.
                if (_description.Equals(string.Empty) && body.SelectSingleNode(".//div[@id = \"productDescription\"]") != null)
                {
                    var nodeDesc = body.SelectSingleNode(".//div[@id = \"productDescription\"]");

                    _description += Net.HtmlDoc.Decode(nodeDesc.InnerHtml.Trim()).Replace("\n", "");
                }

                if (_description.Equals(string.Empty))
                {
                    // The return value is not used; the script path writes its result into
                    // _description itself.
                    GetDescriptionScript(body);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            finally
            {
                // Runs even after an exception and removes Environment.NewLine sequences; the
                // bucket paths remove bare "\n" themselves.
                _description = _description.Replace(Environment.NewLine, "");
            }

            return _description;
        }

        /// <summary>
        /// Get Feedback data.
        /// </summary>
        /// <param name="node"></param>
        private void GetFeedbackInfo(HtmlNode node)
        {
            try
            {
                // The "//" path searches the whole document, not only the node that is passed in.
                var info = node.SelectSingleNode("//div[@id = \"averageCustomerReviews\"]");
                if (info != null)
                {
                    var moreInfo = info.SelectSingleNode(".//*[@id = \"acrPopover\" and @title]");

                    if (moreInfo != null)
                    {
                        FeedbackScore = moreInfo.Attributes["title"].Value;
                    }

                    var revItem = info.SelectSingleNode(".//*[@id = \"acrCustomerReviewLink\"]");

                    if (revItem != null)
                    {
                        // The review link text "1,234 customer reviews" gives the count 1234.
                        Regex regx = new Regex("[0-9,]+");
                        if (regx.Match(revItem.InnerText).Success)
                        {
                            this.Reviews.Count = int.Parse(regx.Match(revItem.InnerText).Value.Replace(",", ""));
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
        }
        

        private void GetCartInfo(HtmlNode node, ref AmazonShop sellor)
        {
            try
            {
                // With no buy-box section the seller is taken to be Amazon itself.
                var info = node.SelectSingleNode(".//div[@id = \"buybox_feature_div\"]");

                if (info == null)
                {
                    sellor.Name = "Amazon";
                }
                else
                {



                    if (info.SelectSingleNode(".//div[@id = \"usedbuyBox\"]") != null)
                    {
                        // Reads the seller from the first seller link in the used buy box.
                        var sellorInfo = info.SelectSingleNode(".//div[@id = \"usedbuyBox\"]").SelectSingleNode(".//a[contains(@href, \"seller=\")]");

                        sellor.Name = sellorInfo.InnerText.Trim();

                        sellor.Uri = sellorInfo.Attributes["href"].Value.Trim();

                        // Relative links are prefixed with the engine site; both forms are
                        // HTML-decoded.
                        sellor.Uri = (HtmlDoc.IsUrl(sellor.Uri)) ? Net.HtmlDoc.Decode(sellor.Uri) : Engine.Site + Net.HtmlDoc.Decode(sellor.Uri);

                        // get seller code
                        Regex regx1 = new Regex("seller=[A-Z0-9]+");
                        if (regx1.Match(sellor.Uri).Success)
                        {
                            sellor.ID = regx1.Match(sellor.Uri).Value.Replace("seller=", "");
                        }


                        // The flag isAmazonFulfilled=1 in the link marks fulfilment by Amazon;
                        // otherwise the seller's name doubles as the service type.
                        Regex regx = new Regex("isAmazonFulfilled=[1]");

                        if (regx.Match(sellor.Uri).Success)
                        {
                            sellor.ServiceType = "Fulfilled by Amazon";
                        }
                        else
                        {
                            sellor.ServiceType = sellor.Name;
                        }
                    }                  
                }
               
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
            finally
            {
                // Guarantees a non-empty name even if parsing failed partway.
                if (sellor.Name.Length == 0)
                {
                    sellor.Name = "Amazon";
                }
            }
        }
        /// <summary>
        /// Get default sellor information.
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        private AmazonShop GetDefaultSellor(HtmlNode body)
        {
            // A fresh shop for each call; it replaces _sellor only when the try block reaches the
            // assignment.
            AmazonShop sellor = new AmazonShop(Engine);

            try
            {
                // The ships-from/sold-by section is preferred; otherwise the merchant-info element
                // in the availability section is used.
                var soldNode = body.SelectSingleNode(".//div[@id = \"shipsFromSoldBy_feature_div\"]") == null ? body.SelectSingleNode(".//div[@id = \"availability_feature_div\"]//*[@id=\"merchant-info\"]") : body.SelectSingleNode(".//div[@id = \"shipsFromSoldBy_feature_div\"]");

                if (soldNode != null)
                {
                    var hrefNode = soldNode.SelectSingleNode(".//a[@href]");

                    if (hrefNode != null)
                    {

                        sellor.Name = hrefNode.InnerText.Trim();

                        sellor.Uri = hrefNode.Attributes["href"].Value.Trim();

                        sellor.Uri = (HtmlDoc.IsUrl(sellor.Uri)) ? Net.HtmlDoc.Decode(sellor.Uri) : Engine.Site + Net.HtmlDoc.Decode(sellor.Uri);

                        // get seller code
                        Regex regx1 = new Regex("seller=[A-Z0-9]+");
                        if (regx1.Match(sellor.Uri).Success)
                        {
                            sellor.ID = regx1.Match(sellor.Uri).Value.Replace("seller=", "");
                        }


                        Regex regx = new Regex("isAmazonFulfilled=[1]");

                        if (regx.Match(sellor.Uri).Success)
                        {
                            sellor.ServiceType = "Fulfilled by Amazon";
                        }
                        else
                        {
                            // When not fulfilled by Amazon, the text of the section's second link,
                            // if present, is used as the service type.
                            var serviceNode = soldNode.SelectSingleNode(".//a[@href][2]");

                            if (serviceNode != null)
                            {
                                sellor.ServiceType = serviceNode.InnerText.Trim();
                            }
                            else
                            {
                                sellor.ServiceType = sellor.Name;
                            }
                        }
                    }
                    else
                    {
                        // Get from cart info
                        GetCartInfo(body, ref sellor);
                    }
                }
                else
                {
                    Debug.WriteLine("Check");
                }

                // Assigned even when no sold-by section was found, in which case the shop keeps
                // its default values.
                _sellor = sellor;


            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return sellor;
        }

        /// <summary>
        /// Get main image.
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        private string GetMainImage(HtmlNode body)
        {
            // The Japan lookup runs for every nation, so a prodImage found here is already in
            // _imageUri before the nation-specific strategy adds more.
            string imgUri = GetMainImageJp(body);

            switch (_area)
            {
                case Nation.Japan:
                    return imgUri;
                case Nation.India:
                case Nation.UnitedKingdom:
                case Nation.UnitedStates:
                    return GetMainImageUs(body);
                case Nation.France:
                case Nation.Germany:
                case Nation.Italy:
                    return GetMainImageDe(body);
                case Nation.Canada:
                    return GetMainImageCa(body);
                // Nations not listed fall through to the exception below, which aborts
                // RefreshDetails and clears _link.
                default:
                    break;
            }
            Debug.WriteLine(_area.ToString() + " is not supported!");
            throw new NotSupportedException(_area.ToString() + " is not supported!");
        }

        private string GetMainImageCa(HtmlNode body)
        {
            return string.Empty;
        }

        private string GetMainImageDe(HtmlNode body)
        {
            GetMainImageUs(body);
            Regex regx = new Regex("registerImage\\([^;]*\\);");
            foreach (Match m in regx.Matches(body.InnerHtml))
            {
                if (m.Success)
                {
                    Regex regx1 = new Regex("http://[^\"]*");
                    Match m1 = regx1.Match(m.Value);
                    if (m1.Success && !_imageUri.Contains(Net.HtmlDoc.Decode(m1.Value)))
                    {
                        _imageUri.Add(Net.HtmlDoc.Decode(m1.Value));
                    }
                }
            }
            return string.Empty;
        }

        private string GetMainImageUs(HtmlNode body)
        {
            // 1st
            var imagedivs = body.SelectNodes(".//div[@class = \"main-image-inner-wrapper\"]");

            // First strategy: img sources inside main-image wrappers, added without a duplicate
            // check.
            if (imagedivs != null && imagedivs.Count > 0)
            {
                foreach (var de in imagedivs)
                {
                    var image = de.SelectSingleNode("./img[@src]");
                    if (image != null)
                    {
                        _imageUri.Add(image.Attributes["src"].Value);
                    }
                }
            }

            // 2nd
            Regex regx = new Regex("\\'colorImages\\': [^;]*", RegexOptions.Singleline);
            Match m = regx.Match(body.InnerHtml);
            try
            {

                if (m.Success)
                {
                    // Keeps the 'colorImages' value up to the first newline and drops trailing
                    // commas and spaces. Without a newline, Substring throws and the catch skips
                    // this strategy.
                    string s = m.Value.Replace("'colorImages': ", "");
                    s = s.Substring(0, s.IndexOf("\n")).TrimEnd(new char[] { ',', ' ' });

                    // Quotes the key in double quotes so the JSON parser accepts it.
                    s = s.Replace("'initial'", "\"initial\"");
                    IDictionary<string, object> dic = Json.JsonParser.FromJson(s);

                    if (dic.ContainsKey("initial"))
                    {
                        foreach (var image in dic["initial"] as List<object>)
                        {
                            IDictionary<string, object> dic1 = image as IDictionary<string, object>;
                            // Each image entry prefers "landing" over "large". For a list the
                            // first element is taken, and for a string the string itself.
                            object o = dic1.ContainsKey("landing") ? dic1["landing"] : dic1["large"];

                            if (o is List<object>)
                            {

                                var t = o as List<object>;
                                if (!_imageUri.Contains(t[0] as string))
                                {
                                    _imageUri.Add(t[0] as string);
                                }
                            }
                            else if (o is string)
                            {
                                if (!_imageUri.Contains(o as string))
                                {
                                    _imageUri.Add(o as string);
                                }
                            }

                        }
                    }

                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), m.Value);
            }

            // 3rd
            Regex regxRegi = new Regex("var colorImages =[^;]*;");
            Match mRegi = regxRegi.Match(body.InnerHtml);
            try
            {

                if (mRegi.Success)
                {
                    // Removing every ";" also removes any semicolons inside the JSON text.
                    IDictionary<string, object> dic = Json.JsonParser.FromJson(mRegi.Value.Replace("var colorImages =", "").Replace(";", ""));


                    if (dic.ContainsKey("initial"))
                    {
                        foreach (var v in dic["initial"] as List<object>)
                        {
                            IDictionary<string, object> dic1 = v as IDictionary<string, object>;
                            object o = dic1.ContainsKey("landing") ? dic1["landing"] : dic1["large"];

                            if (o is List<object>)
                            {

                                var t = o as List<object>;
                                if (!_imageUri.Contains(t[0] as string))
                                {
                                    _imageUri.Add(t[0] as string);
                                }
                            }
                            else if (o is string)
                            {
                                if (!_imageUri.Contains(o as string))
                                {
                                    _imageUri.Add(o as string);
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), mRegi.Value);
            }

            // 4th
            Regex regx1 = new Regex("colorImages\\.initial = \\[.*\\];");

            Match m1 = regx1.Match(body.InnerHtml);

            try
            {
                if (m1.Success)
                {
                    string str = m1.Value.Replace("colorImages.initial = ", "").Replace(";", "");
                    // The bare array is wrapped as {"initial": [...]} so the same entry handling
                    // can be reused.
                    IDictionary<string, object> dic = Json.JsonParser.FromJson("{\"initial\":" + str + "}");
                    foreach (var v in dic["initial"] as List<object>)
                    {
                        IDictionary<string, object> dic1 = v as IDictionary<string, object>;

                        object o = dic1.ContainsKey("landing") ? dic1["landing"] : dic1["large"];

                        if (o is List<object>)
                        {

                            var t = o as List<object>;
                            if (!_imageUri.Contains(t[0] as string))
                            {
                                _imageUri.Add(t[0] as string);
                            }
                        }
                        else if (o is string)
                        {
                            if (!_imageUri.Contains(o as string))
                            {
                                _imageUri.Add(o as string);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), m1.Value);
            }
            // 5th
            Regex regx2 = new Regex("data\\[\\\"customerImages\\\"] =[^;]*;");

            Match m2 = regx2.Match(body.InnerHtml);
            try
            {
                if (m2.Success)
                {
                    // For each customer image, takes the first quoted value inside its
                    // "main":[...] array.
                    Regex regx3 = new Regex("\\\"main\\\":\\[[^\\]]*\\]");

                    foreach (Match m3 in regx3.Matches(m2.Value))
                    {
                        if (m3.Success)
                        {
                            string[] s = m3.Value.Replace("\"main\":[", "").Replace("]", "").Split(new char[] { '"', ',' }, StringSplitOptions.RemoveEmptyEntries);


                            if ((s.Length > 0) && !_imageUri.Contains(s[0]))
                            {
                                _imageUri.Add(s[0]);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), m2.Value);
            }


            // 6th
            Regex regx4 = new Regex("data\\[\\\"colorImages\\\"] =[^;]*;");

            Match m4 = regx4.Match(body.InnerHtml);
            try
            {
                if (m4.Success)
                {
                    IDictionary<string, object> dic = Json.JsonParser.FromJson(m4.Value.Replace("data[\"colorImages\"] =", "").Replace(";", ""));
                    if (dic.Keys.Count > 0)
                    {
                        // Only the first key of the colorImages object is read.
                        foreach (var v in dic[dic.Keys.First()] as List<object>)
                        {
                            IDictionary<string, object> dic1 = v as IDictionary<string, object>;

                            object o = dic1.ContainsKey("landing") ? dic1["landing"] : dic1["large"];

                            if (o is List<object>)
                            {

                                var t = o as List<object>;
                                if (!_imageUri.Contains(t[0] as string))
                                {
                                    _imageUri.Add(t[0] as string);
                                }
                            }
                            else if (o is string)
                            {
                                if (!_imageUri.Contains(o as string))
                                {
                                    _imageUri.Add(o as string);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), m2.Value);
            }



            // The first collected URL, from any strategy or the Japan lookup, becomes the main
            // image.
            if (_imageUri.Count > 0)
            {
                return _imageUri[0];
            }

            Debug.WriteLine(_link, "[ImageDebug]");
            return string.Empty;


        }
        private string GetMainImageJp(HtmlNode body)
        {
            try
            {

                var prodImages = body.SelectNodes(".//img");
                if (prodImages != null && prodImages.Count > 0)
                {
                    foreach (var prodImage in prodImages)
                    {
                        if ((prodImage.Id != null) && prodImage.Id.Equals("prodImage"))
                        {
                            // Only the first img with id prodImage is added.
                            _imageUri.Add(prodImage.Attributes["src"].Value);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
            if (_imageUri.Count > 0)
            {
                return _imageUri[0];
            }

            // Returns null here, while the other image methods return an empty string.
            return null;
        }

        /// <summary>
        /// Get Product stock from body
        /// </summary>
        /// <param name="body">html nodes</param>
        /// <returns>Stock text.</returns>
        private string GetStock(HtmlNode body)
        {
            try
            {
                // An availability span coloured green, orange or red is taken first. If the page
                // has no spans, the exception skips the block below as well.
                foreach (var span in body.SelectNodes(".//span"))
                {
                    if (span.Attributes.Contains("class"))
                    {
                        if (span.Attributes["class"].Value.Equals("availGreen") ||
                            span.Attributes["class"].Value.Equals("availOrange") ||
                            span.Attributes["class"].Value.Equals("availRed"))
                        {
                            _stock = span.InnerText;
                            break;
                        }
                    }
                }

                {
                    // This block always runs, so availability-section text overrides the coloured
                    // span whenever the section exists.
                    var stockNode = body.SelectSingleNode(".//div[@id = \"availability_feature_div\"]");

                    if (stockNode != null)
                    {
                        _stock = stockNode.InnerText.Trim();
                    }
                    else
                    {
                        Debug.WriteLine("Check");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return _stock;
        }

        /// <summary>
        /// Get stock uri from amazon
        /// </summary>
        /// <param name="body"></param>
        /// <param name="level">1 = new, 2 = used</param>
        /// <returns>real uri</returns>
        string GetStockShopUri(HtmlNode body, int level)
        {
            string uri = string.Empty;

            // Any level other than 1 is treated as used.
            string condition = level == 1 ? "new" : "used";

            int pages = 0;

            string moreStr = string.Empty;
            // moreStr is only tested for emptiness below. It marks which nations are handled;
            // nations without a case return Engine.Site.
            switch (_area)
            {
                case Nation.Japan:
                    moreStr = level == 1 ? "新品の出品：" : "中古品の出品：";
                    break;
                case Nation.France:
                    moreStr = level == 1 ? "neufs" : "d'occasion";
                    break;
                case Nation.UnitedKingdom:
                case Nation.Canada:
                case Nation.UnitedStates:
                    moreStr = level == 1 ? "new" : "used";
                    break;
                case Nation.Germany:
                    moreStr = level == 1 ? "neu" : "gebraucht";
                    break;
                case Nation.Italy:
                    moreStr = level == 1 ? "Nuovi:" : "Usati:";
                    break;
                case Nation.Spain:
                    moreStr = level == 1 ? "Nuevos" : "Utilizados";
                    break;
                default:
                    Debug.WriteLine(Engine.Site + " is unsupported!");
                    break;
            }

            if (moreStr == string.Empty)
            {
                return Engine.Site;
            }

            try
            {

                // Takes the first offer-listing anchor whose href contains "condition=new" or
                // "condition=used", decoded.
                var stockshops = body.SelectNodes(".//div[@id = \"olp_feature_div\"]/.//a[@href]");

                if (stockshops != null && (from o in stockshops
                                           where o.Attributes["href"].Value.Contains("condition=" + condition)
                                           select o).Count() > 0)
                {
                    uri = HtmlDoc.Decode((from o in stockshops
                                          where o.Attributes["href"].Value.Contains("condition=" + condition)
                                          select o).First().Attributes["href"].Value);
                }

                if (condition.Equals("new") && pages != 0)
                {
                    _newExist = true;
                }

                provider_number += pages;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }



            // With no matching anchor, uri is empty and the result equals Engine.Site, which the
            // override treats as nothing to fetch.
            return Engine.Site + uri;
        }

        public bool UsedOnly
        {
            get
            {
                // True only when no new listing was flagged and no page price was found.
                if (_newExist || _price.Length != 0)
                {
                    return false;
                }

                return true;
            }
        }

        public override void StockShopInfo(string uri, string referer = "")
        {
            // Engine.Site is the value GetStockShopUri returns when there is nothing to fetch.
            if (uri.Equals(Engine.Site))
            {
                return;
            }

            base.StockShopInfo(uri);

            if (referer.Equals(""))
            {
                // Defaults to the product page as referer; recursive "next page" calls also get
                // this default.
                referer = _link;
            }

            // Only the download and the optional wait hold a slot. The slot is released before
            // parsing and before the recursive next-page call, which waits for its own slot.
            _StockShopInfoLock.WaitOne();
            HtmlDocument doc = htmldoc.GetAutoEncodingOff(uri, _encode, referer);

            // 2015/09/28 Presuming that Access Error Causing for Accessing Amazon.com Too Quickly..
            if (ShoplistWaitFlag) System.Threading.Thread.Sleep(500);
            _StockShopInfoLock.Release();

            try
            {
                if ((doc == null) ||
                    (doc.DocumentNode == null) ||
                    (doc.DocumentNode.InnerHtml == string.Empty))
                {
                    return;
                }

                var node = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                // Each of these containers is one block of offers; the featured-merchant flag is
                // worked out once per container.
                var foundNodes = node.SelectNodes(".//div[@class = \"a-section a-spacing-double-large\"]");

                foreach (HtmlNode searchResult in foundNodes)
                {
                    var prime = searchResult.SelectSingleNode(".//div[@class = \"a-section a-spacing-medium a-spacing-top-medium\"]") != null ? searchResult.SelectSingleNode(".//div[@class = \"a-section a-spacing-medium a-spacing-top-medium\"]") :
                        searchResult.SelectSingleNode(".//div[@class = \"a-section a-spacing-small\"]");

                    bool fm = false;
                    if (prime != null)
                    {
                        fm = prime.InnerText.Contains("Featured Merchants");
                    }

                    //a-row a-spacing-medium olpOffer
                    var offerNodes = searchResult.SelectNodes(".//div[@class = \"a-row a-spacing-medium olpOffer\"]") != null ? searchResult.SelectNodes(".//div[@class = \"a-row a-spacing-medium olpOffer\"]") :
                        searchResult.SelectNodes(".//div[@class = \"a-row a-spacing-mini olpOffer\"]");

                    if (offerNodes != null)
                    {
                        int index = 0;

                        foreach (var offerNode in offerNodes)
                        {

                            AmazonShop shop = new AmazonShop(Engine, this);

                            // Two sets of extractors are tried in turn on the same shop object.
                            // Each one that succeeds calls AddShop and counts toward index.
                            if (shop.ExtractName(offerNode) && shop.ExtractPrice(offerNode))
                            {
                                shop.FeaturedMerchant = fm;

                                shop.ExtractCondition(offerNode);

                                // The listing URL decides the level: "condition=used", matched
                                // ignoring case, marks used offers; otherwise the shop keeps its
                                // default level.
                                if ((uri.ToLower().Contains("condition=used")))
                                {
                                    shop.Level = ConditionLevel.Used;
                                }
                                AddShop(shop);
                                index++;
                            }

                            if (shop.GetName(offerNode) && shop.GetPrice(offerNode))
                            {
                                shop.FeaturedMerchant = fm;

                                shop.GetCondition(offerNode);

                                if ((uri.ToLower().Contains("condition=used")))
                                {
                                    shop.Level = ConditionLevel.Used;
                                }
                                AddShop(shop);
                                index++;
                            }

                            // Stops this container once providerMaximum adds have been counted;
                            // later containers still start from zero.
                            if (index >= providerMaximum)
                            {
                                break;
                            }

                        }
                    }
                }
                {
                    // Pagination: the "a-last" item's link is fetched recursively, so one call
                    // walks every following page until no next link remains.
                    HtmlNode next = node.SelectSingleNode(".//li[@class = \"a-last\"]");
                    if (next != null)
                    {
                        var nextAnchor = next.SelectSingleNode("./a[@href]");
                        if (nextAnchor != null)
                        {
                            StockShopInfo(Engine.Site + HtmlDoc.Decode(nextAnchor.Attributes["href"].Value));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }

            return;
        }
    }
}
