/*
 * Parses one seller offer from an Amazon HTML node into the inherited provider fields for name,
 * link, seller id, price, shipping, condition and stock. It has two sets of extractors.
 * ExtractName, ExtractPrice and ExtractCondition read markup with classes such as seller, price
 * and condition. GetName, GetPrice and GetCondition read markup whose classes carry an olp prefix.
 * Each method returns a flag for whether its main value was found and swallows any exception,
 * keeping the fields already written. GetCondition decides ServiceType partly from Name, so the
 * name should be extracted from the same node first; GetName also fills StockExtraInfo, whose
 * first entry becomes the stock text.
 */
using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using Velnefen.Net;
using Velnefen.Search.HtmlParser;

namespace Velnefen.Search.Amazon
{
    /// <summary>
    /// Summary description for AmazonShop.
    /// </summary>
    public class AmazonShop : Provider
    {
        /// <summary>
        /// Backing field for FeaturedMerchant; nothing in this class reads or writes it apart from
        /// that property.
        /// </summary>
        private bool isFeaturedMerchants;
        /// <summary>
        /// Empty until GetCondition assigns one of Prime, FBA or MarketPlace.
        /// </summary>
        private string _ServiceType = string.Empty;
        /// <summary>
        /// Only the two-argument constructor sets this; ExtractName and GetName read its Uri as the
        /// link for Amazon-named sellers whose logo has no enclosing link.
        /// </summary>
        private Record _record;
        /// <summary>
        /// Availability lines appended by GetName; its finally block copies the first entry into
        /// the stock field.
        /// </summary>
        private List<string> _StockExtraInfo = new List<string>();

        public AmazonShop(ISearch engine)
            : base()
        {
            this._engine = engine;
        }

        public AmazonShop(ISearch engine, Record record)
            : base()
        {
            this._engine = engine;            
            this._record = record;
        }

        /// <summary>
        /// Tries the first div whose class is exactly "seller", taking its first anchor's text as
        /// the name and the site-prefixed href as the link. Failing that, it scans ul elements with
        /// class "sellerInformation" for a logo image whose alt equals its title. A class list with
        /// extra names does not match either test.
        /// </summary>
        public bool ExtractName(HtmlNode node)
        {
            bool ok = false;
            try
            {
                HtmlNodeCollection divs = node.SelectNodes(".//div");
                foreach (HtmlNode div in divs)
                {
                    if (div.Attributes.Contains("class") && div.Attributes["class"].Value.Equals("seller"))
                    {
                        HtmlNode a = div.SelectSingleNode(".//a");
                        this._name =  a.InnerText.Trim();
                        // The href is treated as site-relative, so the engine's site address is
                        // prefixed.
                        this._link = this.Engine.Site + a.Attributes["href"].Value;
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                {
                    HtmlNodeCollection uls = node.SelectNodes(".//ul");
                    if (uls != null && uls.Count > 0)
                    {
                        foreach (HtmlNode ul in uls)
                        {
                            if (ul.Attributes.Contains("class") && ul.Attributes["class"].Value.Equals("sellerInformation"))
                            {
                                HtmlNode img = ul.SelectSingleNode(".//img");
                                // Equal alt and title are required before the alt text is accepted
                                // as the seller name.
                                if (img.Attributes.Contains("alt") && img.Attributes.Contains("title") && img.Attributes["alt"].Value == img.Attributes["title"].Value)
                                {
                                    this._name = img.Attributes["alt"].Value.Trim();
                                    if (img.ParentNode.Attributes.Contains("href"))
                                    {
                                        // This href is used as is, without the site prefix used at
                                        // the div path.
                                        this._link = img.ParentNode.Attributes["href"].Value;
                                        ok = true;
                                        break;
                                    }
                                    else if (!this._name.StartsWith("Amazon")) break;
                                    else
                                    {
                                        // A logo without a link counts as found only for names
                                        // starting with "Amazon"; any other name breaks out with
                                        // ok false, although _name has already been overwritten.
                                        this._link = this._record.Uri;
                                        ok = true;
                                        break;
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
            return ok;
        }

        /// <summary>
        /// Returns true when a span with class exactly "price" is found; shipping and stock are
        /// filled as a side effect and do not affect the result.
        /// </summary>
        public bool ExtractPrice(HtmlNode node)
        {
            bool ok = false;
            try
            {
                HtmlNodeCollection spans = node.SelectNodes(".//span");
                foreach (HtmlNode span in spans)
                {
                    if (span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("price"))
                    {
                        this._price = span.InnerText.Trim();
                        ok = true;
                        break;
                    }
                }
                // A "price_shipping" span is preferred for shipping, with any "+" removed but the
                // text not trimmed: "+ 350" becomes " 350". Otherwise a "supersaver" span is
                // HTML-decoded and stripped of leading and trailing '&' and spaces.
                if (spans.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("price_shipping")).Count() > 0)
                {
                    this._shipping = (spans.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("price_shipping")).First()).InnerText.Replace("+", "");
                }
                else if (spans.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("supersaver")).Count() > 0)
                {
                    HtmlNode nodeShippingBase = spans.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("supersaver")).First();
                    this._shipping = HtmlDoc.Decode(nodeShippingBase.InnerText).Trim(new char[] { '&', ' ' });
                }
                
                HtmlNodeCollection divs = node.SelectNodes(".//div");
                if (divs.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Equals("availability")).Count() > 0)
                {
                    HtmlNode nodeBase = divs.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Equals("availability")).First();
                    this._stock = nodeBase.InnerText;
                    // Deletes the text of every non-empty element child, so mostly the div's own
                    // text nodes remain. For example, "In stock <a>details</a>" leaves "In stock
                    // ", which the next lines turn into "Instock".
                    foreach (HtmlNode nnn in nodeBase.ChildNodes.Where(a => (a.NodeType != HtmlNodeType.Text && a.InnerText.Length > 0)))
                    {
                        this._stock = this._stock.Replace(nnn.InnerText, "");
                    }
                    // Removes every space, not just the outer ones.
                    this._stock = this._stock.Replace(" ", "");
                    this._stock = this._stock.Trim().Replace("\n", "").Replace("および。", ""); //余計な文字列を取る
                }
                
            }
            catch (Exception)
            {
            }
            return ok;
        }

        public bool ExtractCondition(HtmlNode node)
        {
            bool ok = false;
            try
            {
                // The XPath equality needs the class attribute to be exactly "condition"; all
                // spaces and newlines are then stripped from its text.
                HtmlNode p = node.SelectSingleNode(".//div[@class = \"condition\"]");
                if (p != null)
                {
                    this._condition = p.InnerText.Replace(" ", "").Replace("\n", "");
                    ok = true;
                }
            }
            catch (Exception)
            {
            }
            return ok;
        }

        /// <summary>
        /// Looks inside the paragraph whose class is exactly "a-spacing-small olpSellerName". A
        /// logo image takes priority over a text link. The seller id is then taken from whatever
        /// link results, and availability lines are collected whether or not a name was found.
        /// </summary>
        public bool GetName(HtmlNode node)
        {
            bool ok = false;
            try
            {
                HtmlNode p,a,img;
                p = node.SelectSingleNode(".//p[@class = \"a-spacing-small olpSellerName\"]");
                if (p != null)
                {
                    a = p.SelectSingleNode(".//a");
                    img = p.SelectSingleNode(".//img");
                    if (img != null)
                    {
                        // Alt text wins. Without it, an image whose src contains the given file
                        // name is labelled "Amazon.co.jp", and any other image is labelled
                        // "Unknown".
                        this._name = img.Attributes.Contains("alt") ? img.Attributes["alt"].Value.Trim() : img.Attributes["src"].Value.Contains("01+Bb5iq4CL.gif") ? "Amazon.co.jp" : "Unknown";
                        // The logo's enclosing anchor supplies the link. An Amazon-named seller
                        // without one falls back to the record's Uri. Any other seller keeps
                        // whatever _link already held.
                        if (img.ParentNode.Attributes.Contains("href")){
                            _link = img.ParentNode.Attributes["href"].Value;
                        } 
                        else if (this._name.StartsWith("Amazon")) {
                            _link = this._record.Uri;
                        }
                        ok = true;
                    }
                    else if (a != null)
                    {
                        this._name = a.InnerText.Trim();
                        // The href is HTML-decoded before being prefixed with the engine's site.
                        _link = this.Engine.Site + HtmlDoc.Decode(a.Attributes["href"].Value);
                        ok = true;
                    }
                }
                if (_link != null)
                {
                    // The id is the alphanumeric run after "seller=". For example,
                    // "/shops?seller=A1B2C3&x=1" gives "A1B2C3", stopping at the '&'.
                    Regex r = new Regex(@"seller=[0-9a-zA-Z]*");
                    Match m = r.Match(_link);
                    if (m.Success)
                    {
                        this._id = m.Value.Replace("seller=", "");
                    }
                }

                HtmlNode pavailability = node.SelectSingleNode(".//div[@class = \"olpAvailability\"]");
                if (pavailability != null)
                {
                    // Only the first child of the olpAvailability div is read; each non-empty line
                    // of its trimmed text is trimmed and appended.
                    HtmlNode pavailabilityFirst = pavailability.FirstChild;
                    foreach (string i in pavailabilityFirst.InnerText.Trim().Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        this._StockExtraInfo.Add(i.Trim());
                    }
                }
                else
                {
                    // Falls back to a paragraph with class exactly "a-spacing-mini", then one with
                    // class exactly "a-spacing-mini olpAvailability".
                    HtmlNode pavailability2 = node.SelectSingleNode(".//p[@class = \"a-spacing-mini\"]")!=null? node.SelectSingleNode(".//p[@class = \"a-spacing-mini\"]")
                        : node.SelectSingleNode(".//p[@class = \"a-spacing-mini olpAvailability\"]");
                    if (pavailability2 != null)
                    {
                        foreach (HtmlNode childNode in pavailability2.ChildNodes.Where(a => a.NodeType == HtmlNodeType.Text))
                        {
                            foreach (string i in childNode.InnerText.Trim().Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                this._StockExtraInfo.Add(i.Trim());
                            }
                            // Only the first text child is used; the break stops after its lines
                            // are added.
                            break;
                        }
                    }
                    
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even after a swallowed exception, so any lines collected before the failure
                // still set the stock.
                if (this._StockExtraInfo.Count > 0)
                {
                    this._stock = this._StockExtraInfo[0];
                }
            }
            return ok;
        }

        /// <summary>
        /// True only when the offer price span is found. Price matches any class list containing
        /// "olpOfferPrice", while shipping needs the class to be exactly "olpShippingPrice".
        /// </summary>
        public bool GetPrice(HtmlNode node)
        {
            bool ok = false;
            try
            {
                HtmlNode p;
                p = node.SelectSingleNode(".//span[contains(@class,\"olpOfferPrice\")]");
                if (p != null)
                {
                    this._price = p.InnerText.Trim();
                    ok = true;
                }
                HtmlNode strong;
                strong = node.SelectSingleNode(".//span[@class=\"olpShippingPrice\"]");
                if (strong != null)
                {
                    this._shipping = strong.InnerText.Trim();
                }
            }
            catch (Exception)
            {
                return ok;
            }

            return ok;
        }

        public bool GetCondition(HtmlNode node)
        {
            bool ok = false;
            try{
                HtmlNode p;
                // Matches an element of any tag whose class contains "olpCondition"; spaces and
                // newlines are removed from its text.
                p = node.SelectSingleNode(".//*[contains(@class,\"olpCondition\")]");
                if (p != null)
                {
                    this._condition = p.InnerText.Replace(" ", "").Replace("\n", "");
                    ok = true;                
                }
                // Checked in order: a name containing "amazon" in any case, or an image whose alt
                // contains "Amazon Prime", gives Prime. Otherwise an olpBadge div gives FBA, and
                // anything else gives MarketPlace.
                if (Name.ToLower().Contains("amazon") || 
                    node.SelectSingleNode(".//img[contains(@alt,\"Amazon Prime\")]") != null
                    ){
                    ServiceType = "Prime";
                }
                else if(node.SelectSingleNode(".//div[@class = \"olpBadge\"]") != null){
                    ServiceType = "FBA";
                }
                else {
                    ServiceType = "MarketPlace";
                }
            }
            catch (Exception)
            {
            }
            
            return ok;
        }

        public bool FeaturedMerchant
        {
            get { return isFeaturedMerchants; }
            set { isFeaturedMerchants = value; }
        }

        public string ServiceType
        {
            get { return this._ServiceType; }
            // Only GetCondition assigns this, through the private setter.
            private set { this._ServiceType = value; }
        }

        public List<string> StockExtraInfo
        {
            // Returns the field itself, so changes made by a caller show up in later reads.
            get { return this._StockExtraInfo;  }
        }

    }
}
