/*
 * Turns one product page and its offer-listing pages into the fields of a Record, per nation. The
 * constructors set the record's link (made absolute, query string cut off), its ID and its tag.
 * RefreshDetails downloads that link once and, for Japan, follows a warning page's "yes" link when
 * one is found. It then hands the same body to each extractor in turn; each writes a field of the
 * record and absorbs its own errors. Offer pages for new (level 1) and used (level 2) items are
 * then fetched by StockShopInfo(string, string), which pages through results and adds AmazonShop
 * objects, and UpdateSummary derives counts and lowest prices from them. Several extractors append
 * rather than reset, so calling them again on one record can add more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velnefen.Search.HtmlParser;
using Velnefen.Search;
using Velnefen.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace Velnefen.Search.Amazon
{
    public class AmazonRecord : Record
    {
        static public string GetAsinFromUrl(Uri uri)
        {
            string asin = String.Empty;

            // get asin from url like this
            // http://www.amazon.co.jp/gp/product/490691802X/
            // https://www.amazon.co.jp/dp/B01N3SYCXE/ref=s9_acsd_al_ot?_encoding=UTF8&pd_rd_i=&pd_rd_r=57b97981-9a20-11e8-93b8-898addfccbdf&pd_rd_w=phV3r&pd_rd_wg=kADZr&pf_rd_m=A3P5ROKL5A1OLE&pf_rd_p=89f017ef-1c20-4ee2-beca-3498f7469ea4&pf_rd_r=T1GAF9CK6AQZJDV4CBW5&pf_rd_s=merchandised-search-2&pf_rd_t=101&pf_rd_i=637808

            Regex reg = new Regex("/gp/product/[A-Z0-9]*");
            // The match runs over AbsoluteUri, so a prefix that appears only in the query string
            // can also match.
            Match m = reg.Match(uri.AbsoluteUri);
            if (m.Success)
            {
                return m.Value.Replace("/gp/product/", "");
            }

            reg = new Regex("/dp/[A-Z0-9]*");
            m = reg.Match(uri.AbsoluteUri);
            if (m.Success)
            {
                return m.Value.Replace("/dp/", "");
            }

            return asin;
        }

        #region private field
        /// <summary>
        /// Set to "Prime" by the HtmlNode constructor when the result node holds the matching
        /// marker span, otherwise left empty.
        /// </summary>
        private string _ServiceType = string.Empty;
        /// <summary>
        /// Read by UsedOnly; only GetStockShopUri can set it to true, when the condition is "new"
        /// and its listing count is not zero.
        /// </summary>
        private bool _newExist = false;
        /// <summary>
        /// Label that GetPrice expects before ":" in a price row, per nation. A nation with no
        /// entry here, such as Spain, China or Brazil, makes GetPrice return an empty string
        /// without searching the page.
        /// </summary>
        static private IDictionary<Nation, string> _priceArea = new Dictionary<Nation, string> 
        {
            {Nation.India,          "Price"},
            {Nation.UnitedKingdom,  "Price"},
            {Nation.Canada,         "Price"},
            {Nation.UnitedStates,   "Price"},
            {Nation.Germany,        "Preis"},
            {Nation.France,         "Prix"},
            {Nation.Italy,          "Prezzo"},
            {Nation.Japan,          "価格"}
        };
        /// <summary>
        /// Phrase that UpdateSummaryInStock looks for in an offer's stock text; only two nations
        /// have one.
        /// </summary>
        static private IDictionary<Nation, string> _chkStock = new Dictionary<Nation, string>
        {
            {Nation.Japan, "在庫あり"},
            {Nation.UnitedStates, "In Stock"}
        };
        /// <summary>
        /// Lowercase heading text that GetDescription looks for in a bucket's h2 after lowering it;
        /// the match is a substring test, so "product description" also matches "description".
        /// </summary>
        static private IDictionary<Nation, string> _productDesc = new Dictionary<Nation, string> 
        {
            {Nation.UnitedStates,   "description"},
            {Nation.Canada,         "description"},
            {Nation.UnitedKingdom,  "description"},
            {Nation.Germany,        "beschreibung"},  
            {Nation.France,         "description"},
            {Nation.Italy,          "descrizione"},
            {Nation.India,          "description"},
        };
        /// <summary>
        /// Replaced in every constructor path by the engine's encoding, and passed to each htmldoc
        /// download.
        /// </summary>
        private string _encode = "UTF-8"; //default is UTF-8.
        /// <summary>
        /// Running total that GetStockShopUri adds its listing count to.
        /// </summary>
        private int provider_number;
        /// <summary>
        /// Cap on offers counted per listing section in StockShopInfo(string, string). Once 50 are
        /// counted in one section, that section's loop stops and the next section begins.
        /// </summary>
        private int providerMaximum = 50;
        /// <summary>
        /// Keyed by the category path joined with "|", holding the rank as an int. Dictionary.Add
        /// throws on a repeated key; GetSalesRank's catch absorbs it, and the remaining ranks on
        /// the page are skipped.
        /// </summary>
        private IDictionary<string, int> _salesRank = new Dictionary<string, int>();
        public IDictionary<string, int> SalesRank { get { return _salesRank; } }
        /// <summary>
        /// Maps a seller id to Engine.Site plus the link where it was found. The first link seen
        /// for an id wins.
        /// </summary>
        private IDictionary<string, string> _yellowList = new Dictionary<string, string>();
        public IDictionary<string, string> YellowProviderList { get { return _yellowList; } }
        /// <summary>
        /// Japan is only the starting value; every constructor overwrites it with the area
        /// argument.
        /// </summary>
        private Nation _area = Nation.Japan;
        /// <summary>
        /// Public and static, so a change affects every record built afterwards. The (engine, asin,
        /// area, url) constructor turns a non-empty value into "tag=" plus the value; an empty
        /// value leaves the tag unset. A nation with no key here makes that constructor throw
        /// KeyNotFoundException.
        /// </summary>
        public static IDictionary<Nation, string> AssociateTag = new Dictionary<Nation, string>
        {
            {Nation.Japan,"YOUR_ASSOCIATE_TAG_JP" },
            {Nation.UnitedStates,"YOUR_ASSOCIATE_TAG_US" },
            {Nation.Brazil, string.Empty },
            {Nation.Canada,"YOUR_ASSOCIATE_TAG_CA" },
            {Nation.France,"YOUR_ASSOCIATE_TAG_FR"},
            {Nation.China,"YOUR_ASSOCIATE_TAG_CN"},
            {Nation.Germany,"YOUR_ASSOCIATE_TAG_DE"},
            {Nation.Italy,"YOUR_ASSOCIATE_TAG_IT"},
            {Nation.Spain,"YOUR_ASSOCIATE_TAG_ES"},
            {Nation.UnitedKingdom,"YOUR_ASSOCIATE_TAG_UK"},
            {Nation.India, string.Empty}
        };

        /// <summary>
        /// The four lists below are filled only by GetMainImageCa from the page's image JSON,
        /// without duplicates. Of them, only largeImage is copied into _imageUri.
        /// </summary>
        private List<Uri> largeImage = new List<Uri>();
        private List<Uri> originalLargeImage = new List<Uri>();
        private List<Uri> hiResImage = new List<Uri>();
        private List<Uri> thumbImage = new List<Uri>();
        #endregion

        #region constructor
        /// <summary>
        /// Every other constructor reaches this one. Besides storing the area and encoding, it
        /// registers isRobotCheckPage as htmldoc's robot-check callback, so all downloads made
        /// through htmldoc for this record use that test.
        /// </summary>
        public AmazonRecord(ISearch engine, Nation area)
            : base(engine)
        {
            this._area = area;
            this._encode = this.Engine.Encoding;
            htmldoc.RobotCheckPageFunc = new IsRobotCheckPage(isRobotCheckPage);
        }
        /// <summary>
        /// Chains to the (engine, string, Nation) constructor with url as its link, so the link is
        /// normalised before the ID is stored.
        /// </summary>
        public AmazonRecord(ISearch engine, string asin, Nation area, string url)
            : this(engine, url, area)
        {
            this._id[Code.ASIN] = asin;
            // Indexing AssociateTag directly means an area missing from that table throws here
            // instead of skipping the tag.
            if (AssociateTag[this._area] != String.Empty)
	        {
                this._associateTag = "tag=" + AssociateTag[this._area];
	        }
        }
        /// <summary>
        /// A call with four arguments binds to the constructor above, not to this one, because
        /// overload resolution prefers the candidate that needs no default argument. This one only
        /// adds the category.
        /// </summary>
        public AmazonRecord(ISearch engine, string asin, Nation area, string url, string category = "")
            : this(engine, asin, area, url)
        {
            this._category = category;
        }

        /// <summary>
        /// Builds a record from a search-result node. The ID comes from the node's "name"
        /// attribute, and the link from the href of the anchor inside the image container div,
        /// decoded. If either attribute or the div is missing, a NullReferenceException escapes the
        /// constructor.
        /// </summary>
        public AmazonRecord(ISearch engine, Nation area, HtmlNode node, string category = "")
            : this(engine, node.Attributes["name"].Value, area, HtmlDoc.Decode(node.SelectSingleNode("./div[@class = \"image imageContainer\"]/a[@href]").Attributes["href"].Value), category)
        {
            this._ServiceType = node.SelectSingleNode(".//span[@class = \"srSprite sprPrime\"]") != null ? "Prime" : "";
        }

        public AmazonRecord(ISearch engine, string uri, Nation area)
            : this(engine, area)
        {
            this._area = area;
            this._encode = this.Engine.Encoding;
            // Any string starting with "http", in any case, counts as absolute, so "https" links
            // are kept as given.
            if (uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                this._link = uri;
            }
            else
            {
                this._link = engine.Site + uri;
            }
            if (this._link.IndexOf("?") > 0)
            {
                this._link = this._link.Substring(0, this._link.IndexOf("?"));
            }
        }
        #endregion

        #region override method
        /// <summary>
        /// Writes department, ID and AssociatedUri into _info and hands back that same dictionary
        /// object, so later edits by either side are seen by both. It always returns true.
        /// </summary>
        public override bool GetExtendedInfo(out IDictionary<string, string> reference)
        {
            
            this._info["Department"] = _category;
            this._info["ASIN"] = ID[Code.ASIN];
            this._info["URL"] = AssociatedUri;
            reference = this._info;
            return true;
        }

        /// <summary>
        /// For an anchor node, the decoded anchor text becomes the name before the base class
        /// handles the node. GetName later keeps this name unless the product page has a
        /// btAsinTitle span.
        /// </summary>
        public override bool GetBrief(HtmlNode node)
        {
            if (node.Name.Equals("a"))
            {
                this._name = HtmlDoc.Decode(node.InnerText);
            }
            return base.GetBrief(node);
        }

        public override bool RefreshDetails()
        {
            return RefreshDetails(false);
        }

        /// <summary>
        /// Passing true skips the two offer-page downloads and UpdateSummary, leaving only the
        /// product-page fields refreshed. The method returns true in every case. A failed download,
        /// or any exception that reaches the outer catch, is signalled only by _link becoming
        /// empty.
        /// </summary>
        public bool RefreshDetails(bool NotNeedShopSummary)
        {
            string url = this._link;
            HtmlDocument doc = htmldoc.Get(ref url, _encode);
            try
            {
                // Throwing here sends control to the catch below, which clears _link, the same
                // path used for any other failure in this method.
                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                string yesLink;
                // Only Japanese pages are checked for the warning interstitial; other nations
                // parse the first page as is.
                if (_area == Nation.Japan)
                {
                    // ChkAdultLink can return true with a null yesLink when the warning has no
                    // "yes" anchor; then the warning page itself is parsed.
                    if (ChkAdultLink(body, out yesLink)
                        && yesLink != null)
                    {
                        doc = htmldoc.Get(ref yesLink, _encode);
                        if (doc == null || doc.DocumentNode == null)
                        {
                            throw new Exception();
                        }
                        body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    }
                }

                // All extractors read the same body. GetYellowProviderList and GetSalesRank are
                // given it so that they do not download the page again.
                this.GetName(body);
                this.GetPrice(body);
                this.GetShipping(body);
                this.GetWeight(body);
                this.GetSalesRank(body);
                this.GetYellowProviderList(body);
                // GetMainImage throws NotSupportedException for nations it does not handle. That
                // lands in the catch below, so _link is cleared and GetDescription, GetStock and
                // the offer pages are skipped.
                this.GetMainImage(body);
                this.GetDescription(body);
                this.GetStock(body);

                if (!NotNeedShopSummary)
                {
                    // Level 1 asks GetStockShopUri for the new-offers link and level 2 for the
                    // used one. UpdateSummary runs after both, so its counts include the offers
                    // from each.
                    this.StockShopInfo(this.GetStockShopUri(body, 1), "");
                    this.StockShopInfo(this.GetStockShopUri(body, 2), "");
                    this.UpdateSummary();
                }
            }
            catch (Exception)
            {
                // An empty _link is how callers learn that the refresh failed.
                this._link = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// When body is null, the page at _link is downloaded again. Inside the "buying" div with
        /// that exact inline style, each anchor whose href contains "seller=" gives an id from the
        /// regex. Example: href "/gp/offer?seller=AB12&amp;x=1" adds key "AB12" with value
        /// Engine.Site plus that href. Any error is absorbed, and the method returns true in every
        /// case.
        /// </summary>
        public bool GetYellowProviderList(HtmlNode body = null)
        {
            string url = this._link;
            try
            {
                HtmlNode _body = body;
                if (body == null)
                {
                    HtmlDocument doc = htmldoc.Get(ref url, _encode);
                    if (doc == null || doc.DocumentNode == null)
                    {
                        throw new Exception();
                    }
                    _body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                }
                // The style must equal the given string exactly, spacing included; any other style
                // text fails the XPath test.
                HtmlNode olp_div = _body.SelectSingleNode(".//div[(@class = \"buying\")and(@style =\"padding-bottom: 0.75em;\")]");
                if (olp_div != null
                    && olp_div.SelectNodes(".//a[contains(@href,\"seller=\")]") != null)
                {
                    foreach (HtmlNode a in olp_div.SelectNodes(".//a[contains(@href,\"seller=\")]"))
                    {
                        Regex reg = new Regex("seller=[0-9a-zA-Z]*");
                        Match m = reg.Match(a.Attributes["href"].Value);
                        if (m.Success && (!_yellowList.ContainsKey(m.Value.Replace("seller=", ""))))
                        {
                            _yellowList.Add(m.Value.Replace("seller=", ""), Engine.Site+a.Attributes["href"].Value);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// When body is null, the page at _link is downloaded. Each zg_hrsr_item inside the
        /// SalesRank li adds one entry. Example: a rank span "#1,234" and anchors "Books" and
        /// "Fiction" give key "Books|Fiction" with value 1234. A missing rank span, a repeated key,
        /// or a number too large for Int32 throws into the catch, which ends the loop.
        /// </summary>
        public bool GetSalesRank(HtmlNode body = null)
        {
            string url = this._link;
            try
            {
                HtmlNode _body = body;
                if (body == null)
                {
                    HtmlDocument doc = htmldoc.Get(ref url, _encode);
                    if (doc == null || doc.DocumentNode == null)
                    {
                        throw new Exception();
                    }
                    _body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                }
                HtmlNode salesRank = _body.SelectSingleNode(".//li[@id = \"SalesRank\"]");
                if (salesRank != null
                    && salesRank.SelectNodes(".//li[@class =\"zg_hrsr_item\"]") != null)
                {
                    foreach (HtmlNode li in salesRank.SelectNodes(".//li[@class =\"zg_hrsr_item\"]"))
                    {
                        string raw_rank = li.SelectSingleNode(".//span[@class =\"zg_hrsr_rank\"]").InnerText;
                        // "[0-9,]+" skips a leading "#" and takes the first run of digits and
                        // commas. The length is also checked before a number is stored.
                        Regex reg = new Regex("[0-9,]+");
                        Match m = reg.Match(raw_rank);
                        // If the item has no anchors, SelectNodes returns null and Select throws,
                        // which also ends the loop.
                        string rank_name = string.Join("|",
                            li.SelectNodes(".//a")
                            .Select(t => HtmlDoc.Decode(t.InnerText)));
                        // A match made only of commas, such as ",", passes this test and then
                        // fails in Int32.Parse after the commas are removed.
                        if (m.Value.Length  > 0 && m.Success)
                        {
                            _salesRank.Add(rank_name, Int32.Parse(m.Value.Replace(",", "")));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Downloads the product page again, repeats the Japanese warning handling, and fetches the
        /// new-offers listing and, unless newOnly is set, the used one. It does not call
        /// UpdateSummary, so the caller must do so to refresh counts and prices. Failure clears
        /// _link, as in RefreshDetails, and the method returns true in every case.
        /// </summary>
        public bool StockShopInfo(bool newOnly = false)
        {
            string url = this._link;
            try
            {
                HtmlDocument doc = htmldoc.Get(ref url, _encode);
                if (doc == null || doc.DocumentNode == null)
                {
                    throw new Exception();
                }
                HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                // Falls back to any body element when none is found at the first-html-first-body
                // path.
                if (body == null)
                {
                    body = doc.DocumentNode.SelectSingleNode("//body");
                }
                string yesLink;
                if (_area == Nation.Japan)
                {
                    if (ChkAdultLink(body, out yesLink)
                        && yesLink != null)
                    {
                        doc = htmldoc.Get(ref yesLink, _encode);
                        if (doc == null || doc.DocumentNode == null)
                        {
                            throw new Exception();
                        }
                        body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    }
                }
                this.StockShopInfo(GetStockShopUri(body, 1), "");
                if (!newOnly)
                {
                    this.StockShopInfo(GetStockShopUri(body, 2), "");
                }
            }
            catch (Exception)
            {
                this._link = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// Counts offers by Level, then finds the lowest new and used prices. The new search starts
        /// from the page's own Price, or from int.MaxValue as text when Price is empty. Example:
        /// Price scrapes to "1500" and new offers scrape to "1400" and "1600", giving "1400".
        /// Prices are compared with Double.Parse under the current culture. A value that fails to
        /// parse throws into the empty catch, and fields already assigned keep their new values.
        /// </summary>
        public void UpdateSummary()
        {
            try
            {
                this._summary.NewNumber = this._shops.Where(shop => (shop.Level == 1)).Count();
                this._summary.UsedNumber = this._shops.Where(shop => (shop.Level == 2)).Count();
                string lowest_price = string.Empty;
                if (Price.Length == 0)
                {
                    lowest_price = int.MaxValue.ToString();
                }
                else
                {
                    lowest_price = HtmlDoc.ScrapeValue(Price);
                }
                // This first assignment stays when there are no new offers, so with an empty Price
                // and no new offers the result is formatted from "2147483647".
                this._summary.NewLowestPrice = HtmlDoc.FormatPrice(lowest_price, Engine.Site);
                foreach (var shop in _shops.Where(shop => (shop.Level == 1)))
                {
                    string scrapeValue = HtmlDoc.ScrapeValue(shop.Price);
                    if (Double.Parse(lowest_price) > Double.Parse(scrapeValue))
                    {
                        lowest_price = scrapeValue;
                    }
                }
                if (this._summary.NewNumber > 0)
                {
                    this._summary.NewLowestPrice = HtmlDoc.FormatPrice(lowest_price, Engine.Site);
                }
                var query = _shops.Where(shop => (shop.Level == 2));
                if (query != null && query.Count() > 0)
                {
                    // The first used offer seeds both the price and the condition. The strict ">"
                    // keeps the earlier offer on ties, so the condition reported is that of the
                    // first cheapest used offer.
                    Provider usedProvider = query.First();
                    lowest_price = HtmlDoc.ScrapeValue(usedProvider.Price);
                    _summary.UsedCondition = usedProvider.Condition;
                    foreach (var shop in query)
                    {
                        string scrapeValue = HtmlDoc.ScrapeValue(shop.Price);
                        if (Double.Parse(lowest_price) > Double.Parse(scrapeValue))
                        {
                            lowest_price = scrapeValue;
                            _summary.UsedCondition = shop.Condition;
                        }
                    }
                    if (this._summary.UsedNumber > 0)
                    {
                        this._summary.UsedLowestPrice = HtmlDoc.FormatPrice(lowest_price, Engine.Site);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like UpdateSummary, but new offers only count when their stock text contains this
        /// nation's in-stock phrase, and the page's own price is ignored. _chkStock has entries
        /// only for Japan and the United States, so for other nations every new offer counts.
        /// </summary>
        public void UpdateSummaryInStock()
        {
            try
            {
                // These counts include every offer of each level, even those the filters below
                // leave out.
                this._summary.NewNumber = this._shops.Where(shop => (shop.Level == 1)).Count();
                this._summary.UsedNumber = this._shops.Where(shop => (shop.Level == 2)).Count();
                string lowest_price = string.Empty;
                // With the starting value set to int.MaxValue as text, the page's own Price never
                // takes part.
                lowest_price = int.MaxValue.ToString();
                this._summary.NewLowestPrice = HtmlDoc.FormatPrice(lowest_price, Engine.Site);
                // With no phrase for the area, inStock is empty, and Contains("") is true for any
                // string, so no new offer is filtered out.
                string inStock = _chkStock.ContainsKey(_area) ? _chkStock[_area] : "";
                var query = _shops.Where(shop => (shop.Level == 1 && shop.Stock.Contains(inStock)));
                foreach (var shop in query)
                {
                    string scrapeValue = HtmlDoc.ScrapeValue(shop.Price);
                    if (Double.Parse(lowest_price) > Double.Parse(scrapeValue))
                    {
                        lowest_price = scrapeValue;
                    }
                }
                // If lowest_price is still "2147483647", no new offer passed the filter with a
                // lower price, and NewLowestPrice keeps the value set before the loop.
                if (this._summary.NewNumber > 0 && lowest_price != int.MaxValue.ToString())
                {
                    this._summary.NewLowestPrice = HtmlDoc.FormatPrice(lowest_price, Engine.Site);
                }
                // Used offers whose condition text contains the character 可 are left out of the
                // lowest-price search.
                var query2 = _shops.Where(shop => (shop.Level == 2 && !shop.Condition.Contains("可")));
                if (query2 != null && query2.Count() > 0)
                {
                    Provider usedProvider = query2.First();
                    lowest_price = HtmlDoc.ScrapeValue(usedProvider.Price);
                    _summary.UsedCondition = usedProvider.Condition;
                    foreach (var shop in query2)
                    {
                        string scrapeValue = HtmlDoc.ScrapeValue(shop.Price);
                        if (Double.Parse(lowest_price) > Double.Parse(scrapeValue))
                        {
                            lowest_price = scrapeValue;
                            _summary.UsedCondition = shop.Condition;
                        }
                    }
                    if (this._summary.UsedNumber > 0)
                    {
                        this._summary.UsedLowestPrice = HtmlDoc.FormatPrice(lowest_price, Engine.Site);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region private method
        /// <summary>
        /// Only the first center element is examined. It counts as the warning when it has a direct
        /// span child whose text equals "警告" exactly. The first anchor in it whose text contains
        /// "はい" becomes yesLink, as Engine.Site plus the decoded href. The method returns true
        /// whenever the warning span is found, link or not. A warning center with no anchors makes
        /// the foreach throw, and the caller's catch then clears _link.
        /// </summary>
        private bool ChkAdultLink(HtmlNode node, out string yesLink)
        {
            yesLink = null;
            HtmlNodeCollection centers = node.SelectNodes(".//center");
            if (centers != null)
            {
                HtmlNode span = centers[0].SelectSingleNode("./span");
                if (span != null && span.InnerText.Equals("警告"))
                {
                    var links = centers[0].SelectNodes(".//a");
                    foreach (var link in links)
                    {
                        if (link.InnerText.Contains("はい"))
                        {
                            yesLink = Engine.Site + HtmlDoc.Decode(link.Attributes["href"].Value);
                            break;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the first li whose text contains "Shipping Weight", and only if there is none, the
        /// first such tr. Example: "Shipping Weight: 1.2 pounds (View shipping rates)" matches
        /// whole; splitting on the label and parentheses gives ": 1.2 pounds " first, which is
        /// trimmed of spaces and colons to "1.2 pounds". A page with no li at all makes Where
        /// throw, so the tr fallback is not reached and _weight keeps its earlier value.
        /// </summary>
        private string GetWeight(HtmlNode body)
        {
            HtmlNode node = null;
            try
            {
                var query = body.SelectNodes(".//li").Where((li) => { return li.InnerText.Contains("Shipping Weight"); });
                if (query != null && query.Count() > 0)
                {
                    node = query.First();
                }
                else
                {
                    var query2 = body.SelectNodes(".//tr").Where((li) => { return li.InnerText.Contains("Shipping Weight"); });
                    if (query2.Count() > 0)
                    {
                        node = query2.ToArray()[0];
                    }
                }
                if (node != null)
                {
                    // "." does not match a newline, so the label and both parentheses must be on
                    // one line of the node text.
                    Regex reg = new Regex("Shipping Weight.*\\(.*\\)");
                    Match mc = reg.Match(node.InnerText);
                    if (mc.Success)
                    {
                        _weight = mc.Value.Split(new string[] { "Shipping Weight", "(", ")" }, StringSplitOptions.RemoveEmptyEntries)[0].Trim(new char[]{' ',':'});
                    }
                }
            }
            catch (Exception)
            {
            }
            return _weight;
        }

        /// <summary>
        /// Prefers a span of class pricePerUnit whose parent has id actualPriceExtraMessaging, with
        /// surrounding parentheses trimmed. Otherwise it takes the span with that id, trimmed and
        /// cut at its first newline. Example: "FREE Shipping\n Details" becomes "FREE Shipping".
        /// With neither span present, _shipping keeps its previous value.
        /// </summary>
        private string GetShipping(HtmlNode body)
        {
            try
            {
                var query = body.SelectNodes(".//span").Where(
                    (ship) =>
                    {
                        return ship.Attributes.Contains("class") &&
                            ship.Attributes["class"].Value.Equals("pricePerUnit")
                            && ship.ParentNode.Id != null
                            && ship.ParentNode.Id.Equals("actualPriceExtraMessaging");
                    }
                ).ToArray();
                if (query.Count() > 0)
                {
                    _shipping = query[0].InnerText.Trim(new char[] { '(', ')' });
                }
                else
                {
                    query = body.SelectNodes(".//span").Where(
                    (ship) =>
                    {
                        return ship.Id != null && ship.Id.Equals("actualPriceExtraMessaging");
                    }
                ).ToArray();
                    if (query.Count() > 0)
                    {
                        string shipping = query[0].InnerText.Trim();
                        if (shipping.Length > 0 || shipping.Contains('\n'))
	                    {
                            _shipping = shipping;
                            if (shipping.Contains("\n"))
                            {
                                _shipping = shipping.Substring(0, shipping.IndexOf("\n"));
                            }
	                    }
                    }
                }
            }
            catch (Exception)
            {
            }
            return _shipping;
        }

        /// <summary>
        /// Every span with an id is checked, and a btAsinTitle span overwrites any existing name.
        /// The title and productTitle elements are tried only when _name is still empty, so a name
        /// set earlier by GetBrief survives when btAsinTitle is absent. The finally block strips
        /// newlines and trims even after an exception.
        /// </summary>
        private string GetName(HtmlNode body)
        {
            try
            {
                try
                {
                    HtmlNodeCollection spans = body.SelectNodes(".//span[@id]");
                    if (spans != null)
                    {
                        foreach (var span in spans)
                        {
                            if (span.Id.Equals("btAsinTitle"))
                            {
                                _name = HtmlDoc.Decode(span.InnerText);
                                break;
                            }
                        }
                    }
                    if (_name.Equals(string.Empty))
                    {
                        HtmlNode span = body.SelectSingleNode(".//*[@id =  \"title\"]") == null ? body.SelectSingleNode(".//*[@id =  \"productTitle\"]") : body.SelectSingleNode(".//*[@id =  \"title\"]");
                        if (span != null)
                        {
                            _name = HtmlDoc.Decode(span.InnerText);
                        }
                    }
                    _name = _name.Replace("\n", "");
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                _name = _name.Replace("\n", "").Trim();
            }
            return _name;
        }

        /// <summary>
        /// Returns an empty string for a nation missing from _priceArea. Even then the finally
        /// block still normalises _price, although the empty string is what is returned. The later
        /// fallbacks run only while _price is empty, so a value from an earlier call is kept unless
        /// an actualPriceValue span is found.
        /// </summary>
        private string GetPrice(HtmlNode body)
        {
            try
            {
                try
                {
                    if (!_priceArea.ContainsKey(_area))
                    {
                        return string.Empty;
                    }
                    string label = _priceArea[_area];
                    // A body with no span makes SelectNodes return null and the foreach throw; the
                    // inner catch absorbs it and the finally still runs.
                    HtmlNodeCollection spans = body.SelectNodes(".//span");
                    foreach (var span in spans)
                    {
                        if (span.Id != null && span.Id.Equals("actualPriceValue"))
                        {
                            _price = span.InnerText;
                            break;
                        }
                    }
                    if (_price.Equals(string.Empty))
                    {
                        // A table with id "price" is preferred over a div with the same id.
                        HtmlNode priceTable = body.SelectSingleNode(".//table[@id =  \"price\"]") == null ? body.SelectSingleNode(".//div[@id =  \"price\"]") : body.SelectSingleNode(".//table[@id =  \"price\"]");
                        if (priceTable != null)
                        {
                            foreach (var tr in priceTable.SelectNodes(".//tr"))
                            {
                                // The regex looks for this nation's label followed by ":", and
                                // the replacement strips that label.
                                Regex reg = new Regex(Regex.Escape(label) + "\\:[^0-9]{1,4}[0-9\\,\\.]*");
                                // Spaces and newlines are removed before matching. Example: row
                                // "Price: $12.99" becomes "Price:$12.99", the match is the whole
                                // string, and removing "Price:" leaves "$12.99".
                                Match m = reg.Match(tr.InnerText.Trim().Replace(" ", "").Replace("\n", ""));
                                if (m.Success)
                                {
                                    _price = m.Value.Replace(label+":", "");
                                    break;
                                }
                            }
                            // This second pass runs after the label pass and overwrites its
                            // result, so a "Sale:" row wins over the list price.
                            foreach (var tr in priceTable.SelectNodes(".//tr"))
                            {
                                Regex reg = new Regex("Sale\\:[^0-9]{1,4}[0-9\\,\\.]*");
                                Match m = reg.Match(tr.InnerText.Trim().Replace(" ", "").Replace("\n", ""));
                                if (m.Success)
                                {
                                    _price = m.Value.Replace("Sale:", "");
                                    break;
                                }
                            }
                        }
                    }
                    if (_price.Equals(string.Empty))
                    {
                        HtmlNode priceTable = body.SelectSingleNode(".//div[@id =  \"priceBlock\"]");
                        if (priceTable != null)
                        {
                            if (priceTable.SelectSingleNode(".//*[@class =\"priceLarge\"]") != null)
                            {
                                _price = priceTable.SelectSingleNode(".//*[@class =\"priceLarge\"]").InnerText.Trim();
                            }
                            else if (priceTable.SelectSingleNode(".//*[@class =\"priceBlockLabel\"]") != null)
                            {
                                HtmlNode sibling_element = priceTable.SelectSingleNode(".//*[@class =\"priceBlockLabel\"]").NextSibling;
                                // Skips text and comment nodes to reach the next element. If there
                                // is none, NextSibling becomes null and the loop throws into the
                                // catch.
                                while (sibling_element.NodeType != HtmlNodeType.Element)
                                {
                                    sibling_element = sibling_element.NextSibling;
                                }
                                _price = sibling_element.InnerText.Trim();
                            }
                            else
                            {
                                _price = priceTable.InnerText.Replace(label + ":", "").Trim();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // For a range, the part after the first "-" is kept. Example: "$10 - $20" splits
                // into "$10 " and " $20", giving " $20" before the trim below.
                if (_price.Contains("-"))
                {
                    string[] price = _price.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                    _price = price.Length > 1 ? price[1] : price[0];
                }
                _price = HtmlDoc.Decode(_price.Replace("o", "").Replace("Â", "").Trim());
            }
            return _price;
        }

        /// <summary>
        /// Handles a description embedded in a script as an encoded string. It finds the
        /// text/javascript script that mentions ProductDescriptionIframeResize, URL-decodes the
        /// whole "var iframeContent = ...;" match, parses it as HTML and runs GetDescription on the
        /// result. That call appends to _description directly. If the page has no such script
        /// element, SelectNodes returns null and Where throws; the exception reaches
        /// GetDescription's catch.
        /// </summary>
        private string GetDescriptionScript(HtmlNode body)
        {
            var query = body.SelectNodes(".//script[@type = \"text/javascript\"]").Where(
                (s) => { return s.InnerText.Contains("ProductDescriptionIframeResize"); }
                );
            if (query != null && query.Count() > 0)
            {
                Regex reg = new Regex("var iframeContent = \\\".*\\\";");
                Match m = reg.Match(query.First().InnerText);
                if (m.Success)
                {
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(System.Web.HttpUtility.UrlDecode(m.Value));
                    return GetDescription(doc.DocumentNode);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Appends to _description rather than replacing it. Repeated calls on a record can
        /// therefore build up text. The bucket headings are matched per nation through
        /// _productDesc, which has no Japan entry, so for Japan no bucket matches and the
        /// fallbacks are used.
        /// </summary>
        private string GetDescription(HtmlNode body)
        {
            try
            {
                try
                {
                    HtmlNodeCollection buckets = body.SelectNodes(".//div[@class = \"bucket\"]");
                    // Only buckets whose h2, decoded and lowered, contains this nation's heading
                    // text pass the filter. For each bucket the three content forms below are
                    // tried in order, and "continue" keeps a bucket to the first form it has.
                    if (buckets != null && buckets.Count() > 0)
                    {
                        foreach (var bucket in buckets.Where(
                            (t) => { return (_productDesc.ContainsKey(_area) && t.ChildNodes.FindFirst("h2") != null && HtmlDoc.Decode(t.ChildNodes.FindFirst("h2").InnerText).ToLower().Contains(_productDesc[_area])); }
                                    ))
                        {
                            HtmlNode content = bucket.SelectSingleNode("./div[@class = \"content\"]");
                            if (content == null)
                            {
                                continue;
                            }
                            if (content.SelectNodes("./div[@class = \"productDescriptionWrapper\"]") != null)
                            {
                                foreach (var desc in content.SelectNodes("./div[@class = \"productDescriptionWrapper\"]").Select(
                                    (d) => { return HtmlDoc.Decode(d.InnerText); }))
                                {
                                    _description += desc.Trim().Replace("\n", "");
                                }
                                continue;
                            }
                            if (content.SelectNodes("./div[@id = \"outer_postBodyPS\"]") != null) 
                            {
                                foreach (var desc in content.SelectNodes("./div[@id = \"outer_postBodyPS\"]").Select(
                                    (d) => { return HtmlDoc.Decode(d.InnerText); }))
                                {
                                    _description += desc.Trim().Replace("\n", "");
                                }
                                continue;
                            }
                            // The last form takes only the content's direct text nodes, so text
                            // inside child elements is skipped.
                            if (content.ChildNodes.Where((c) => { return c.NodeType == HtmlNodeType.Text; }).Count() > 0)
                            {
                                foreach (var desc in content.ChildNodes.Where((c) => { return c.NodeType == HtmlNodeType.Text; }).Select(
                                    (d) => { return HtmlDoc.Decode(d.InnerText); }))
                                {
                                    _description += HtmlDoc.Decode(desc.Trim()).Replace("\n", "");
                                }
                            }
                        }
                    }

                    // This fallback and the script one run only while nothing has been collected,
                    // so they never add to text already found.
                    if (_description.Equals(string.Empty))
                    {
                        if (body.SelectSingleNode(".//div[@id = \"productDescription\"]") != null)
                        {
                            HtmlNode desc = body.SelectSingleNode(".//div[@id = \"productDescription\"]");
                            _description += (HtmlDoc.Decode(desc.InnerText.Trim())).Replace("\n", "");
                        }
                    }

                    if (_description.Equals(string.Empty))
                    {
                        // Its return value is not used; the result reaches _description because
                        // the nested GetDescription call appends to it.
                        GetDescriptionScript(body);
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Environment.NewLine is "\r\n" on Windows, so on that platform a lone "\r" from
                // the page can remain.
                _description = _description.Replace(Environment.NewLine, "");
            }
            return _description;
        }

        /// <summary>
        /// GetMainImageJp always runs first and may add the prodImage source to _imageUri before
        /// the nation-specific extractor runs. The others build on each other: the Canada path
        /// calls the Germany one, which calls the US one, so more nations mean more sources tried.
        /// Nations not listed throw NotSupportedException after writing a trace line.
        /// </summary>
        private string GetMainImage(HtmlNode body)
        {
            string image = GetMainImageJp(body);
            switch (_area)
            {
                case Nation.Japan:
                    return image;
                case Nation.UnitedStates:
                case Nation.UnitedKingdom:
                case Nation.India:
                    return GetMainImageUs(body);
                case Nation.Canada:
                    return GetMainImageCa(body);
                case Nation.Germany:
                case Nation.France:
                case Nation.Italy:
                    return GetMainImageDe(body);
                default:
                    System.Diagnostics.Trace.WriteLine(_area.ToString() + " is not supported!");
                    throw new NotSupportedException(_area.ToString() + " is not supported!");
            }
        }

        /// <summary>
        /// Runs the Germany and US extractors first. It then reads scripts containing
        /// imageBlockData, evaluates each with JScript and parses the result, with its outer
        /// parentheses trimmed, as JSON. Under imageData.x.medias, each media adds its four kinds
        /// of URL to the matching lists without duplicates. A bad URL or a missing key throws into
        /// the catch. The finally block still copies whatever largeImage holds into _imageUri,
        /// skipping ones already there.
        /// </summary>
        private string GetMainImageCa(HtmlNode body)
        {
            try
            {
                try
                {
                    GetMainImageDe(body);

                    HtmlNodeCollection scripts = body.SelectNodes(".//script[@type = \"text/javascript\" and contains(. , \"imageBlockData\")]");
                    if (scripts != null)
                    {
                        foreach (var script in scripts)
                        {
                            var jsonObj = string.Empty;
                            var num = JScript.GetParameters(script.InnerText.Trim(), "eval");
                            // A null result from GetParameters skips this script and moves on to
                            // the next.
                            if (num != null)
                            {
                                jsonObj = JScript.Eval(num);
                                var baseObj = Json.JsonParser.FromJson(jsonObj.Trim(new char[] { '(', ')' }));
                                if (baseObj.ContainsKey("imageData") &&
                                    (baseObj["imageData"] as IDictionary<string, object>).ContainsKey("x") &&
                                    ((baseObj["imageData"] as IDictionary<string, object>)["x"] as IDictionary<string, object>).ContainsKey("medias")
                                    )
                                {
                                    var images = ((baseObj["imageData"] as IDictionary<string, object>)["x"] as IDictionary<string, object>)["medias"] as List<object>;
                                    foreach (var image in images)
                                    {
                                        var objDic = image as IDictionary<string, object>;
                                        if (objDic.ContainsKey("largeImage") &&
                                            !largeImage.Exists((o) => { return o.AbsoluteUri.Equals(objDic["largeImage"] as string); }) &&
                                            objDic["largeImage"] != null)
                                        {
                                            largeImage.Add(new Uri(objDic["largeImage"] as string));
                                        }
                                        if (objDic.ContainsKey("originalLargeImage") &&
                                            !originalLargeImage.Exists((o) => { return o.AbsoluteUri.Equals(objDic["originalLargeImage"] as string); }) &&
                                            objDic["originalLargeImage"] != null)
                                        {
                                            originalLargeImage.Add(new Uri(objDic["originalLargeImage"] as string));
                                        }
                                        if (objDic.ContainsKey("hiResImage") &&
                                            !hiResImage.Exists((o) => { return o.AbsoluteUri.Equals(objDic["hiResImage"] as string); }) &&
                                            objDic["hiResImage"] != null)
                                        {
                                            hiResImage.Add(new Uri(objDic["hiResImage"] as string));
                                        }
                                        if (objDic.ContainsKey("thumbImage") &&
                                            !thumbImage.Exists((o) => { return o.AbsoluteUri.Equals(objDic["thumbImage"] as string); }) &&
                                            objDic["thumbImage"] != null)
                                        {
                                            thumbImage.Add(new Uri(objDic["thumbImage"] as string));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                foreach (var image in largeImage)
                {
                    if (!_imageUri.Contains(image.AbsoluteUri))
                    {
                        _imageUri.Add(image.AbsoluteUri);
                    }
                }
            }
            // Returns an empty string in every case; the images reach the record only through
            // _imageUri.
            return string.Empty;
        }

        private string GetMainImageDe(HtmlNode body)
        {
            GetMainImageUs(body);

            Regex registerImage = new Regex("registerImage\\([^;]*\\);");
            MatchCollection mcRegisterImage = registerImage.Matches(body.InnerHtml);

            foreach (Match m in mcRegisterImage)
            {
                if (m.Success)
                {
                    Regex imageUri = new Regex("http://[^\"]*");
                    Match uriMatch = imageUri.Match(m.Value);
                    if (uriMatch.Success
                        && !_imageUri.Contains(HtmlDoc.Decode(uriMatch.Value)))
                    {
                        _imageUri.Add(HtmlDoc.Decode(uriMatch.Value));
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Tries six image sources in order, each in its own try block, so a failure in one does
        /// not stop the others. Only the first source adds without a duplicate check. The return
        /// value is the first entry of _imageUri, which may have come from an extractor that ran
        /// earlier.
        /// </summary>
        private string GetMainImageUs(HtmlNode body)
        {
            var imageDivs = body.SelectNodes(".//div[@class = \"main-image-inner-wrapper\"]");
            if (imageDivs != null && imageDivs.Count > 0)
            {
                foreach (var image in imageDivs)
                {
                    var img = image.SelectSingleNode("./img[@src]");
                    if (img != null)
                    {
                        _imageUri.Add(img.Attributes["src"].Value);
                    }
                }
            }
            // Singleline lets the match run across lines until the first ";", and the next steps
            // cut it back to its first line.
            Regex colorImages = new Regex("\\'colorImages\\': [^;]*", RegexOptions.Singleline);
            Match mcColorImages = colorImages.Match(body.InnerHtml);
            try
            {
                if (mcColorImages.Success)
                {
                    string colorImagesJson = mcColorImages.Value.Replace("'colorImages': ", "");
                    // A match without a newline makes IndexOf return -1 and Substring throw, which
                    // abandons this source only.
                    colorImagesJson = colorImagesJson.Substring(0, colorImagesJson.IndexOf("\n")).TrimEnd(new char[] { ',', ' ' });
                    // The JSON parser is given double-quoted keys; only the 'initial' key is
                    // rewritten.
                    colorImagesJson = colorImagesJson.Replace("'initial'", "\"initial\"");
                    var baseObj = Json.JsonParser.FromJson(colorImagesJson);
                    if (baseObj.ContainsKey("initial"))
                    {
                        var images = baseObj["initial"] as List<object>;
                        foreach (var image in images)
                        {
                            var imageObj = image as IDictionary<string, object>;
                            // An entry with neither "landing" nor "large" throws
                            // KeyNotFoundException and ends this source's loop. When the chosen
                            // value is a list, only its first URL is kept.
                            object mainimage = imageObj.ContainsKey("landing") ? imageObj["landing"] : imageObj["large"];
                            if (mainimage is List<object>)
                            {
                                var tmpList = mainimage as List<object>;
                                if (!_imageUri.Contains(tmpList[0] as string))
                                {
                                    _imageUri.Add(tmpList[0] as string);
                                }
                            }
                            else if (mainimage is string)
                            {
                                if (!_imageUri.Contains(mainimage as string))
                                {
                                    _imageUri.Add(mainimage as string);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Regex colorImagesVar = new Regex("var colorImages =[^;]*;");
            Match mcColorImagesVar = colorImagesVar.Match(body.InnerHtml);
            try
            {
                if (mcColorImagesVar.Success)
                {
                    var initial = Json.JsonParser.FromJson(mcColorImagesVar.Value.Replace("var colorImages =", "").Replace(";", ""));
                    if (initial.ContainsKey("initial"))
                    {
                        var images = initial["initial"] as List<object>;
                        foreach (var image in images)
                        {
                            var imageObj = image as IDictionary<string, object>;
                            object mainimage = imageObj.ContainsKey("landing") ? imageObj["landing"] : imageObj["large"];
                            if (mainimage is List<object>)
                            {
                                var tmpList = mainimage as List<object>;
                                if (!_imageUri.Contains(tmpList[0] as string))
                                {
                                    _imageUri.Add(tmpList[0] as string);
                                }
                            }
                            else if (mainimage is string)
                            {
                                if (!_imageUri.Contains(mainimage as string))
                                {
                                    _imageUri.Add(mainimage as string);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Wraps the bare array as {"initial": [...]} so it can be parsed as an object. Without
            // Singleline, ".*" stays on one line, and greedily extends to the last "];" on that
            // line.
            Regex colorImagesVar2 = new Regex("colorImages\\.initial = \\[.*\\];");
            Match mcColorImagesVar2 = colorImagesVar2.Match(body.InnerHtml);
            try
            {
                if (mcColorImagesVar2.Success)
                {
                    string txt_json = "{\"initial\":";
                    txt_json += (mcColorImagesVar2.Value.Replace("colorImages.initial = ", "").Replace(";", ""));
                    txt_json += "}";
                    var initial = Json.JsonParser.FromJson(txt_json);
                    var images = initial["initial"] as List<object>;
                    foreach (var image in images)
                    {
                        var imageObj = image as IDictionary<string, object>;
                        object mainimage = imageObj.ContainsKey("landing") ? imageObj["landing"] : imageObj["large"];
                        if (mainimage is List<object>)
                        {
                            var tmpList = mainimage as List<object>;
                            if (!_imageUri.Contains(tmpList[0] as string))
                            {
                                _imageUri.Add(tmpList[0] as string);
                            }
                        }
                        else if (mainimage is string)
                        {
                            if (!_imageUri.Contains(mainimage as string))
                            {
                                _imageUri.Add(mainimage as string);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Regex customerImages = new Regex("data\\[\\\"customerImages\\\"] =[^;]*;");
            Match mcCustomerImages = customerImages.Match(body.InnerHtml);
            try
            {
                if (mcCustomerImages.Success)
                {
                    // Example: "main":["a.jpg","b.jpg"] becomes "a.jpg","b.jpg" after the prefix
                    // and bracket are removed. Splitting on quotes and commas gives a.jpg and
                    // b.jpg, and only a.jpg, the first entry, is kept.
                    Regex mainImages = new Regex("\\\"main\\\":\\[[^\\]]*\\]");
                    MatchCollection mcMainImages = mainImages.Matches(mcCustomerImages.Value);
                    foreach (Match m in mcMainImages)
                    {
                        if (m.Success)
                        {
                            string[] images = m.Value.Replace("\"main\":[", "").Replace("]", "").Split(new char[] { '"', ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (images.Length > 0)
                            {
                                if (!_imageUri.Contains(images[0]))
                                {
                                    _imageUri.Add(images[0]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Regex colorImagesVar3 = new Regex("data\\[\\\"colorImages\\\"] =[^;]*;");
            Match mcColorImagesVar3 = colorImagesVar3.Match(body.InnerHtml);
            try
            {
                if (mcColorImagesVar3.Success)
                {
                    var initial = Json.JsonParser.FromJson(mcColorImagesVar3.Value.Replace("data[\"colorImages\"] =", "").Replace(";", ""));
                    if (initial.Keys.Count > 0)
                    {
                        // The images are taken from the first key, whatever its name, in the order
                        // the parser returns keys.
                        var images = initial[initial.Keys.First()] as List<object>;
                        foreach (var image in images)
                        {
                            var imageObj = image as IDictionary<string, object>;
                            object mainimage = imageObj.ContainsKey("landing") ? imageObj["landing"] : imageObj["large"];
                            if (mainimage is List<object>)
                            {
                                var tmpList = mainimage as List<object>;
                                if (!_imageUri.Contains(tmpList[0] as string))
                                {
                                    _imageUri.Add(tmpList[0] as string);
                                }
                            }
                            else if (mainimage is string)
                            {
                                if (!_imageUri.Contains(mainimage as string))
                                {
                                    _imageUri.Add(mainimage as string);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return _imageUri.Count > 0 ? _imageUri[0] : string.Empty;
        }

        /// <summary>
        /// Adds the src of the first img with id prodImage, then returns the first entry of
        /// _imageUri, which may be a URL from an earlier call. It returns null while _imageUri is
        /// empty. A body with no img makes the foreach throw, and the catch absorbs it.
        /// </summary>
        private string GetMainImageJp(HtmlNode body)
        {
            try
            {
                HtmlNodeCollection images = body.SelectNodes(".//img");
                foreach (var image in images)
                {
                    if (image.Id != null && image.Id.Equals("prodImage"))
                    {
                        this._imageUri.Add(image.Attributes["src"].Value);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (_imageUri.Count > 0)
            {
                return _imageUri[0];
            }
            return null;
        }

        /// <summary>
        /// Takes the text of the first span whose class attribute is exactly availGreen,
        /// availOrange or availRed. A class attribute with extra tokens does not match. With no
        /// match, _stock keeps its earlier value.
        /// </summary>
        private string GetStock(HtmlNode body)
        {
            try
            {
                HtmlNodeCollection spans = body.SelectNodes(".//span");
                foreach (var span in spans)
                {

                    if (span.Attributes.Contains("class")
                        && (span.Attributes["class"].Value.Equals("availGreen")
                            || span.Attributes["class"].Value.Equals("availOrange")
                            || span.Attributes["class"].Value.Equals("availRed"))
                        )
                    {
                        _stock = span.InnerText;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return _stock;
        }

        /// <summary>
        /// Level 1 means new and anything else means used. A nation missing from the switch returns
        /// Engine.Site, which StockShopInfo(string, string) treats as no page to fetch. Otherwise
        /// it returns Engine.Site plus the decoded href of the first link under olp_feature_div
        /// whose href contains "condition=new" or "condition=used". Example: href
        /// "/gp/offer-listing/X?condition=new" gives Site + that path. When no link matches, url
        /// stays empty, so Engine.Site alone is returned and again skipped.
        /// </summary>
        private string GetStockShopUri(HtmlNode body, int level)
        {
            string url = string.Empty;
            {
                string condition = level == 1 ? "new" : "used";
                int olp_count = 0;
                string XX_sellers = String.Empty;
                switch (_area)
                {
                    case Nation.Japan:
                        XX_sellers = level == 1 ? "新品の出品：" : "中古品の出品：";
                        break;
                    case Nation.UnitedKingdom:
                    case Nation.UnitedStates:
                    case Nation.Canada:
                        XX_sellers = level == 1 ? "new" : "used";
                        break;
                    case Nation.Germany:
                        XX_sellers = level == 1 ? "neu" : "gebraucht";
                        break;
                    case Nation.France:
                        XX_sellers=level==1?"neufs":"d'occasion";
                        break;
                    case Nation.Italy:
                        XX_sellers = level == 1 ? "Nuovi:" : "Usati:";
                        break;
                    case Nation.Spain:
                        XX_sellers = level == 1 ? "Nuevos" : "Utilizados";
                        break;
                    default:
                        return Engine.Site;
                }
                try
                {
                    {
                        HtmlNodeCollection links = body.SelectNodes(".//div[@id = \"olp_feature_div\"]/.//a[@href]");
                        if (links != null &&
                            links.Where((o) => { return o.Attributes["href"].Value.Contains("condition=" + condition); }).Count() > 0)
                        {
                            HtmlNode link = links.Where((o) => { return o.Attributes["href"].Value.Contains("condition=" + condition); }).First();
                            url = HtmlDoc.Decode(link.Attributes["href"].Value);
                        }
                    }
                    if (condition.Equals("new") && olp_count != 0)
                    {
                        _newExist = true;
                    }
                    this.provider_number += olp_count;
                }
                catch (Exception)
                {
                }
                return Engine.Site + url;
            }
        }

        public bool UsedOnly
        {
            // || binds tighter than ?:, so this is true only when no new listing was flagged and
            // no page price was found.
            get { return _newExist || _price.Length != 0 ? false : true; }
        }

        /// <summary>
        /// Returns at once when given Engine.Site, the "no link" value from GetStockShopUri. The
        /// referer defaults to the product link. Only the download is done while holding a
        /// semaphore slot. Each olpOffer row goes through two extraction routes on the same
        /// AmazonShop object, and every route that succeeds calls AddShop and raises currentNumber.
        /// A uri containing "condition=used", in any case, marks the shop as level 2.
        /// </summary>
        public override void StockShopInfo(string uri, string referer = "")
        {
            if (uri.Equals(Engine.Site))
            {
                return;
            }
            base.StockShopInfo(uri, "");
            if (referer.Equals(""))
            {
                referer = this._link;
            }
        
            // The slot is released before parsing and before the recursive call for the next page.
            // If it were held through recursion, a chain of more than four pages would wait
            // forever on this thread's own slots.
            _StockShopInfoLock.WaitOne();
            HtmlDocument doc = null;
            try
            {
                doc = htmldoc.GetAutoEncodingOff(uri, _encode, referer);
                // The 500 ms sleep happens while the slot is held, so it also slows the other
                // threads waiting for a slot.
                if (ShoplistWaitFlag)
                {
                    Thread.Sleep(500);
                }
            }
            finally
            {
                // Release must follow every WaitOne, so it runs even when the download throws.
                _StockShopInfoLock.Release();
            }
            try
            {
                if (!(doc == null || doc.DocumentNode == null || doc.DocumentNode.InnerHtml.Equals(string.Empty)))
                {
                    HtmlNode body = doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    HtmlNodeCollection divs = body.SelectNodes(".//div[@class = \"a-section a-spacing-double-large\"]");
                    // A page without these sections makes SelectNodes return null and the foreach
                    // throw; the catch then skips the whole page, including its next-page link.
                    foreach (HtmlNode div in divs)
                    {
                        // The medium-spacing header is preferred and the small-spacing one is the
                        // fallback. Its text decides whether every offer in the section is marked
                        // as a featured merchant.
                        var div_conditions = div.SelectSingleNode(".//div[@class = \"a-section a-spacing-medium a-spacing-top-medium\"]") != null ?
                            div.SelectSingleNode(".//div[@class = \"a-section a-spacing-medium a-spacing-top-medium\"]") :
                            div.SelectSingleNode(".//div[@class = \"a-section a-spacing-small\"]");
                        bool isFeaturedMerchants = false;
                        if (div_conditions != null)
                        {
                            isFeaturedMerchants = div_conditions.InnerText.Contains("Featured Merchants");
                        }
                        HtmlNodeCollection shops = div.SelectNodes(".//div[@class = \"a-row a-spacing-medium olpOffer\"]") != null ?
                            div.SelectNodes(".//div[@class = \"a-row a-spacing-medium olpOffer\"]") : div.SelectNodes(".//div[@class = \"a-row a-spacing-mini olpOffer\"]");
                        if (shops != null)
                        {
                            int currentNumber = 0;
                            foreach (var shop in shops)
                            {
                                AmazonShop shopInfo = new AmazonShop(Engine, this);
                                if (shopInfo.ExtractName(shop)
                                    && shopInfo.ExtractPrice(shop))
                                {

                                    shopInfo.FeaturedMerchant = isFeaturedMerchants;
                                    shopInfo.ExtractCondition(shop);
                                    if (uri.ToLower().Contains("condition=used"))
                                    {
                                        shopInfo.Level = 2;
                                    }
                                    AddShop(shopInfo);
                                    currentNumber++;
                                }
                                if (shopInfo.GetName(shop)
                                    && shopInfo.GetPrice(shop))
                                {

                                    shopInfo.FeaturedMerchant = isFeaturedMerchants;
                                    shopInfo.GetCondition(shop);
                                    if (uri.ToLower().Contains("condition=used"))
                                    {
                                        shopInfo.Level = 2;
                                    }
                                    AddShop(shopInfo);
                                    currentNumber++;
                                }
                                if (currentNumber >= providerMaximum)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // Follows the "next" link by calling this method again with the default
                    // referer, so every result page is read. Each page adds one level of recursion
                    // and takes its own semaphore slot.
                    HtmlNode node = body.SelectSingleNode(".//li[@class = \"a-last\"]");
                    if (node != null)
                    {
                        HtmlNode nextLink = node.SelectSingleNode("./a[@href]");
                        if (nextLink != null)
                        {
                            StockShopInfo(Engine.Site + HtmlDoc.Decode(nextLink.Attributes["href"].Value));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
        /// <summary>
        /// Static, so setting it changes the download pacing of every record on every thread.
        /// </summary>
        static public bool ShoplistWaitFlag = false;
        /// <summary>
        /// Static, so all records and threads share these four slots; each offer-page download in
        /// StockShopInfo(string, string) waits for one.
        /// </summary>
        static Semaphore _StockShopInfoLock = new Semaphore(4, 4);//used to avoid too many task running to slow the machine down
        /// <summary>
        /// Used as htmldoc's robot-check callback. It removes tabs and CRLF pairs, parses the page
        /// and reports true when the visible text contains the character-entry prompt.
        /// </summary>
        static private bool isRobotCheckPage(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            html = html.Replace("\t", "");
            html = html.Replace("\r\n", "");
            doc.LoadHtml(html);
            bool ret = doc.DocumentNode.InnerText.Contains("Enter the characters you see below");
            return ret;
        }
    }
}
