/*
 * Scrapes IKEA Japan product pages into records with name, description, price, an in-memory image
 * and per-store stock. Ikea.Search fetches the search result page and walks a fixed chain of
 * nested elements down to the products table. For each product cell it builds an IkeaRecord from
 * the product link, keeps the record if isValid is true, and raises IkeaEventHander for it. Each
 * IkeaRecord constructor fetches its own page, extracts fields, downloads the image and queries
 * the XML availability service, which yields one IkeaStock per store. Most failures are swallowed,
 * leaving empty or null fields and partial lists instead of exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;

using MiroLix.Net;
using MiroLix.Search.HtmlParser;

namespace MiroLix.Search.Ikea {
    /// <summary>
    /// IKEAの商品1件を表すレコード。
    /// </summary>
    //////////////////////////////////////////////////////////////////////
    public class IkeaRecord : IDisposable {
        /// <summary>
        /// These stay null when the constructor aborts before reaching their assignment, so a
        /// failed parse leaves them null rather than empty.
        /// </summary>
        private String _ProductImgPath;
        private String _ProductImgFileName;
        private String _ProductImg;
        private String _ItemNumber;
        private String _PartNumber;
        private String _PackagePrice;
        private String _Description;
        private String _ProductName;
        private String _urlRecord;

        private Image _image;

        static private String site;
        static private String baseSite;
        static private String stockQuery;
        static private String directory;

        static IkeaRecord() {
            directory = Search.TempPath + "Ikea/";
            site = Ikea.Site(String.Empty);
            baseSite = Ikea.Site("jp");
            stockQuery = baseSite + "/iows/catalog/availability/";
        }

        /// <summary>
        /// For part number P the request goes to stockQuery + "P/?"; the parsed stores are appended
        /// to _StockInfo, which is already initialised by its field initializer.
        /// </summary>
        private void GetStockQuery(String partnumber) {
            String uri = stockQuery;

            try {
                uri += partnumber;
                uri += "/?";

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                // Only 200, 301 and 302 responses with a text/xml content type are parsed;
                // anything else leaves the stock list unchanged without an error.
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                if (res.StatusCode == HttpStatusCode.OK || res.StatusCode == HttpStatusCode.MovedPermanently || res.StatusCode == HttpStatusCode.Found) {
                    if (res.ContentType.StartsWith("text/xml", StringComparison.OrdinalIgnoreCase)) {
                        using (StreamReader sr = new StreamReader(res.GetResponseStream())) {
                            String xmlData = sr.ReadToEnd();
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xmlData);

                            // Only direct children of the root named "availability" are read, and
                            // every child of those becomes one IkeaStock.
                            foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
                                if (node.Name.Trim() == "availability") {
                                    foreach (XmlNode stock in node.ChildNodes) {
                                        // An exception from IkeaStock other than XmlException or
                                        // WebException, such as a missing buCode, escapes this
                                        // method, and the constructor's catch swallows it,
                                        // dropping the remaining stores.
                                        _StockInfo.Add(new IkeaStock(stock));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (XmlException) {
            }
            catch (WebException) {
            }
        }

        private List<IkeaStock> _StockInfo = new List<IkeaStock>();

        /// <summary>
        /// IKEAのWEBページからデータを取得するコンストラクタ
        /// </summary>
        /// <param name="url">IKEAのURL</param>
        public IkeaRecord(String url) {
            // Any exception from here on ends parsing silently, and fields not yet assigned stay
            // null; isValid then decides whether the record is used.
            try {
                HtmlDoc htmldoc = new HtmlDoc(-1);
                HtmlDocument htmldocmnt = htmldoc.Get(url,"UTF-8");
                _urlRecord = url;
                if (htmldocmnt.DocumentNode != null) {
                    HtmlNode body = htmldocmnt.DocumentNode.SelectSingleNode("//html[1]//body[1]");
                    HtmlNode header = htmldocmnt.DocumentNode.SelectSingleNode("//html[1]//head[1]");
                    // Only a page whose body id is "productDisplay" counts as a product page; the
                    // thrown exception exists only to jump to the empty catch.
                    if (body == null || body.Id != "productDisplay") {
                        throw (new Exception("IkeaRecord.ERROR"));
                    }

                    // The part number is read first because it names the image directory and keys
                    // the stock query later.
                    _PartNumber = GetPartNumber(header);

                    _ProductImgPath = directory + _PartNumber;
                    // With an empty part number no directory is created and the path collapses to
                    // directory + "//image.jpg".
                    if (_PartNumber != String.Empty) {
                        if (!Directory.Exists(directory + _PartNumber)) {
                            Directory.CreateDirectory(directory + _PartNumber);
                        }
                    }
                    // For part number P this gives "P//image.jpg" as the file name and directory +
                    // "P//image.jpg" as the path.
                    _ProductImgFileName = _PartNumber + "//image.jpg";
                    _ProductImgPath += "//image.jpg";

                    // An exception in any of these getters skips every getter after it, as well as
                    // the image download and the stock query.
                    _Description = GetDescription(header);
                    _ItemNumber = GetItemNumber(body);
                    _ProductName = GetProductName(body);
                    _PackagePrice = GetPackagePrice(body);
                    _ProductImg = GetImageLink(body);
                    if (_ProductImg != String.Empty) {
                        LoadImageUrl(_ProductImg, _ProductImgPath);
                    }

                    // Runs last and even with an empty part number, which gives the URL stockQuery
                    // + "/?".
                    GetStockQuery(_PartNumber);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Releases only the downloaded bitmap; no other state is freed.
        /// </summary>
        public void Dispose() {
            if (_image != null) _image.Dispose();
        }

        /// <summary>
        /// Reads the content attribute of the head's meta description; if that attribute is
        /// missing, the lookup throws and the constructor abandons the remaining fields.
        /// </summary>
        private String GetDescription(HtmlNode header) {
            String desc = String.Empty;
            HtmlNode node = HtmlDoc.GetInner(header, "meta", "name", "description");
            if (node != null) {
                desc = node.Attributes["content"].Value.Trim();
            }
            return desc;
        }

        private String GetPartNumber(HtmlNode header) {
            String partnumber = String.Empty;
            HtmlNode node = HtmlDoc.GetInner(header, "meta", "name", "partnumber");
            if (node != null) {
                partnumber = node.Attributes["content"].Value.Trim();
            }
            return partnumber;
        }

        /// <summary>
        /// Follows a fixed chain of GetInner lookups by tag and attribute value from the body down
        /// to the itemNumber div, so any change in page layout yields an empty string.
        /// </summary>
        private String GetItemNumber(HtmlNode body) {
            String partnumber = String.Empty;
            HtmlNode node = HtmlDoc.GetInner(body, "div", "id", "allContent");
            node = HtmlDoc.GetInner(node, "div", "id", "mainPadding");
            node = HtmlDoc.GetInner(node, "div", "id", "main");
            node = HtmlDoc.GetInner(node, "div", "class", "rightContent");
            node = HtmlDoc.GetInner(node, "div", "id", "pipContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "rightNavContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "rightNavInfoDiv");
            node = HtmlDoc.GetInner(node, "div", "class", "itemNumber");
            node = HtmlDoc.GetInner(node, "div", "id", "itemNumber");
            // A matching node without a class attribute throws here, which aborts the rest of the
            // constructor.
            if (node != null && node.Attributes["class"].Value.Trim() == "floatLeft") {
                partnumber = node.InnerText.Trim();
            }
            return partnumber;
        }

        private String GetProductName(HtmlNode body) {
            String productname = String.Empty;
            HtmlNode node = HtmlDoc.GetInner(body, "div", "id", "allContent");
            node = HtmlDoc.GetInner(node, "div", "id", "mainPadding");
            node = HtmlDoc.GetInner(node, "div", "id", "main");
            node = HtmlDoc.GetInner(node, "div", "class", "rightContent");
            node = HtmlDoc.GetInner(node, "div", "id", "pipContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "rightNavContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "rightNavInfoDiv");
            node = HtmlDoc.GetInner(node, "div", "id", "productInfoWrapper1");
            node = HtmlDoc.GetInner(node, "div", "id", "productInfoWrapper2");
            // Empty attribute name and value are passed so that the step selects the h1 by tag
            // alone.
            node = HtmlDoc.GetInner(node, "h1", String.Empty, String.Empty);
            node = HtmlDoc.GetInner(node, "div", "class", "productName");
            if (node != null && node.Id == "name") {
                productname = node.InnerText.Trim();
            }
            return productname;
        }

        private String GetPackagePrice(HtmlNode body) {
            String price = String.Empty;
            HtmlNode node = HtmlDoc.GetInner(body, "div", "id", "allContent");
            node = HtmlDoc.GetInner(node, "div", "id", "mainPadding");
            node = HtmlDoc.GetInner(node, "div", "id", "main");
            node = HtmlDoc.GetInner(node, "div", "class", "rightContent");
            node = HtmlDoc.GetInner(node, "div", "id", "pipContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "rightNavContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "rightNavInfoDiv");
            node = HtmlDoc.GetInner(node, "div", "id", "productInfoWrapper1");
            node = HtmlDoc.GetInner(node, "div", "id", "productInfoWrapper2");
            node = HtmlDoc.GetInner(node, "div", "class", "priceContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "prodPrice");
            node = HtmlDoc.GetInner(node, "span", "class", "packagePrice");
            // The price text is kept exactly as displayed, currency text included; nothing parses
            // it into a number.
            if (node != null && node.Id == "price1") {
                price = node.InnerText.Trim();
            }
            return price;
        }

        private String GetImageLink(HtmlNode body) {
            String price = String.Empty;
            HtmlNode node = HtmlDoc.GetInner(body, "div", "id", "allContent");
            node = HtmlDoc.GetInner(node, "div", "id", "mainPadding");
            node = HtmlDoc.GetInner(node, "div", "id", "main");
            node = HtmlDoc.GetInner(node, "div", "class", "rightContent");
            node = HtmlDoc.GetInner(node, "div", "id", "pipContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "leftMainContainer");
            node = HtmlDoc.GetInner(node, "div", "id", "mainImgConatiner");
            node = HtmlDoc.GetInner(node, "img", "id", "productImg");
            if (node != null && node.Id == "productImg") {
                price = site + node.Attributes["src"].Value.Trim();
            }
            return price;
        }

        /// <summary>
        /// Any failure to get a response returns false; a non-image content type or another status
        /// code also returns false and leaves _image null.
        /// </summary>
        private Boolean LoadImageUrl(String uri, String fileName) {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);

            HttpWebResponse res;
            try {
                res = (HttpWebResponse)req.GetResponse();
            }
            catch (Exception) {
                return (false);
            }
            if (res.StatusCode == HttpStatusCode.OK || res.StatusCode == HttpStatusCode.MovedPermanently || res.StatusCode == HttpStatusCode.Found) {
                // Only image content types are decoded; the decoded Bitmap is copied before the
                // stream is disposed.
                if (res.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase)) {
                    using (Stream stream = res.GetResponseStream())
                    using (Bitmap loaded = new Bitmap(stream)) {
                        _image = new Bitmap(loaded);
                    }
                    return true;
                }
            }
            return false;
        }

        public Image Picture {
            get { return _image; }
        }

        public String Name {
            // Always non-empty, even when both parts are empty: "" and "" give "\n()\n", which is
            // 4 characters long, so isValid's Name check passes whenever the format succeeds.
            get { return String.Format("{0}\n({1})\n", _ProductName, _ItemNumber); }
        }

        public String Information {
            get { return _Description; }
        }

        public String Price {
            get { return _PackagePrice; }
        }

        /// <summary>
        /// In practice validity rests on Information and Price; when either is null after an
        /// aborted parse, the NullReferenceException is caught and the result is false.
        /// </summary>
        public Boolean isValid {
            get {
                try {
                    return (Name.Length > 0 && Information.Length > 0 && Price.Length > 0);
                }
                catch {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the live list, so callers see and can modify the record's own stock entries.
        /// </summary>
        public List<IkeaStock> Stock {
            get { return _StockInfo; }
        }
    }


    public class Ikea {
        /// <summary>
        /// The event is static, so every subscriber is shared by all searches; it is raised
        /// synchronously for each valid record before Search returns.
        /// </summary>
        public delegate void _IkeaEvent(IkeaRecord newrecord);

        public static event _IkeaEvent IkeaEventHander;

        private static String site = "http://www.ikea.com";
        private static Dictionary<String, String> area = new Dictionary<string, string>() { { "jp", "/jp/ja" } };
        private static String urlQuery = site + area["jp"] + "/search/?query=";
        /// <summary>
        /// An empty string returns the bare host; any other value, including null or another
        /// country code, returns the Japan path because only "jp" is ever looked up.
        /// </summary>
        public static String Site(String country) {
            if (country == String.Empty) {
                return site;
            }
            return site + area["jp"];
        }

        /// <summary>
        /// Incremented for every product container found and never reset, so it accumulates across
        /// all Search calls.
        /// </summary>
        private static Int32 count = 0;

        public static List<IkeaRecord> Search(String keywords) {
            // Only spaces are replaced, so "desk lamp" becomes "desk+lamp"; no other characters
            // are URL-encoded.
            String querystring = keywords.Replace(" ", "+");
            HtmlDoc htmldoc = new HtmlDoc(-1);
            // The fetch happens before the try, so the catch below does not cover an exception
            // thrown here.
            HtmlDocument htmldocmnt = htmldoc.Get(urlQuery + querystring, "UTF-8");
            List<IkeaRecord> list = new List<IkeaRecord>();

            try {
                if (htmldocmnt != null && htmldocmnt.DocumentNode != null) {
                    HtmlNode body = htmldocmnt.DocumentNode.SelectSingleNode("//html[1]//body[1]");

                    // A null body, or a body that is already a product page, falls to the else
                    // branch, which treats the query URL itself as a product page.
                    if (body != null && body.Id != "productDisplay") {
                        HtmlNode allContent = HtmlDoc.GetInner(body, "div", "id", "allContent");
                        allContent = HtmlDoc.GetInner(allContent, "div", "id", "mainPadding");
                        allContent = HtmlDoc.GetInner(allContent, "div", "id", "main");
                        allContent = HtmlDoc.GetInner(allContent, "div", "class", "rightContent");
                        allContent = HtmlDoc.GetInner(allContent, "div", "id", "productsContainer");
                        HtmlNode productsContainer = HtmlDoc.GetInner(allContent, "table", "id", "productsTable");
                        // If the table lookup returns null, this throws; the catch then ends the
                        // scan, and the records collected so far are still returned.
                        if (productsContainer.Id == "productsTable") {
                            foreach (HtmlNode row in productsContainer.SelectNodes("tr")) {
                                foreach (HtmlNode a_node in row.SelectNodes("td")) {
                                    HtmlNode productContainer = a_node.SelectSingleNode(".//div[1]");
                                    // A cell whose first div lacks a class attribute throws, which
                                    // likewise ends the whole scan early.
                                    if (productContainer != null && productContainer.Attributes["class"].Value.Trim() == "productContainer") {
                                        count++;
                                        HtmlNode imgcontainer = productContainer.SelectSingleNode(".//div[1]//div[1]//a");
                                        // The href is prefixed with the host, so it is treated as
                                        // root-relative. Each record makes its own page, image and
                                        // stock requests one after another.
                                        IkeaRecord record = new IkeaRecord(site + imgcontainer.Attributes["href"].Value.Trim());
                                        if (record.isValid) {
                                            list.Add(record);
                                            if (IkeaEventHander != null) IkeaEventHander(record);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else {
                        IkeaRecord record = new IkeaRecord(urlQuery + querystring);
                        if (record.isValid) {
                            list.Add(record);
                            if (IkeaEventHander != null) IkeaEventHander(record);
                        }
                    }
                }
                else {
                    // When no document was retrieved, the keywords are resolved through
                    // IkeaCategory.Path instead, and an empty path yields an empty list.
                    String path = IkeaCategory.Path(keywords);
                    if (path.Length > 0) {
                        IkeaRecord record = new IkeaRecord(path);
                        if (record.isValid) {
                            list.Add(record);
                            if (IkeaEventHander != null) IkeaEventHander(record);
                        }
                    }
                }
            }
            catch {}

            // May be partial, because an exception midway through the table keeps every record
            // added before it.
            return (list);
        }
    }
    public class IkeaStock {
        /// <summary>
        /// Maps six store codes to display names; a code outside this map leaves ShopName empty.
        /// </summary>
        static Dictionary<Int32, String> _dic;

        private String _ShopName = String.Empty;
        private Int32 _shopCode;
        private Int32 _availableStock;
        private String _ValidDate = String.Empty;
        private Dictionary<String, Int32> _forcast = new Dictionary<String, int>();

        static IkeaStock() {
            _dic = new Dictionary<Int32, String>();
            _dic.Add(448, "港北");
            _dic.Add(887, "新三郷");
            _dic.Add(486, "神戸");
            _dic.Add(447, "船橋");
            _dic.Add(496, "鶴浜");
            _dic.Add(189, "福岡新宮");
        }

        public IkeaStock(XmlNode shop) {
            // Read outside the try, so a missing buCode attribute or a non-numeric code throws out
            // of the constructor.
            _shopCode = Convert.ToInt32(shop.Attributes["buCode"].Value);
            if (_dic.ContainsKey(_shopCode)) {
                _ShopName = _dic[_shopCode];
            }

            try {
                XmlNode stock = null;
                // Looks for the first "stock" child; if none exists, the loop leaves stock at the
                // last child, or null when there are no children, and the lookups below then fail
                // into the catch.
                for (int i = 0; i < shop.ChildNodes.Count; i++) {
                    stock = shop.ChildNodes[i];
                    if (stock.Name.Trim() == "stock") {
                        break;
                    }
                }

                // The steps run in order, and a failure keeps the values assigned before it; if
                // availableStock cannot be read, stock stays 0 and the date stays empty.
                _availableStock = Convert.ToInt32(stock.SelectSingleNode("availableStock").InnerText);
                _ValidDate = stock.SelectSingleNode("validDate").InnerText;

                XmlNode forecast = stock.SelectSingleNode("forecasts");
                foreach (XmlNode node in forecast) {
                    SetForcast(node);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// A forecast without a readable date is skipped; if the date is read but the count fails
        /// to parse, the date is stored with 0.
        /// </summary>
        private void SetForcast(XmlNode node) {
            String date = String.Empty;
            Int32 stock = 0;
            try {
                date = node.SelectSingleNode("validDate").InnerText.Trim();
                stock = Convert.ToInt32(node.SelectSingleNode("availableStock").InnerText.Trim());
            }
            catch {}
            if (date != String.Empty) {
                // A repeated date makes Add throw; this call has no catch, so the constructor's
                // catch stops the remaining forecasts.
                _forcast.Add(date, stock);
            }
        }

        public String ShopName {
            get { return _ShopName; }
        }

        /// <summary>
        /// Builds a new dictionary on each call, starting with the current entry and then adding
        /// forecasts; for example, validDate D1 with 3 in stock and forecast D2 with 5 gives {D1:
        /// 3, D2: 5}. A forecast dated the same as _ValidDate makes ToDictionary throw on the
        /// duplicate key.
        /// </summary>
        public Dictionary<String, Int32> StockInfo {
            get {
                Dictionary<String, Int32> ret = new Dictionary<string, int>();
                ret.Add(_ValidDate, _availableStock);
                return ret.Concat(_forcast).ToDictionary(e => e.Key, e => e.Value);
            }
        }
    }
}
