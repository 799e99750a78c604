/*
 * Fills one seller offer, a Provider, by parsing its HTML node with two families of parsers. The
 * Extract methods read a layout that uses the classes seller, price, availability and condition.
 * The Get methods read an offer-listing layout whose classes start with olp. The methods write
 * inherited fields such as _name, _link, _price, _shipping, _stock, _condition and _id, and return
 * true only when their main value (name, price or condition) was found. Exceptions are written to
 * Debug and swallowed, keeping whatever was set before the failure.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using MiroLix.Diagnostics;
using MiroLix.Net;
using MiroLix.Search.HtmlParser;
using System.Linq;

namespace MiroLix.Search.Amazon
{
    public class AmazonShop: Provider
    {
        /// <summary>
        /// Availability lines collected by GetName. The list is never cleared, so repeated GetName
        /// calls append to it.
        /// </summary>
        private List<String> _StockExtraInfo = new List<String>();
        /// <summary>
        /// Backing flag for FeaturedMerchant; none of the parsing methods here set it.
        /// </summary>
        private bool isFeaturedMerchants = false;

        /// <summary>
        /// Used only as the link fallback for an Amazon-named seller that has no href. The
        /// one-argument constructor leaves it null, and then that fallback throws and is caught by
        /// the calling method.
        /// </summary>
        private Record _record;
        /// <summary>
        /// Set by GetCondition to Prime, FBA or MarketPlace, and empty until then.
        /// </summary>
        private string _ServiceType = String.Empty;

        public AmazonShop(ISearch engine)
        {
            _engine = engine;
        }

        public AmazonShop(ISearch engine, Record record)
        {
            _engine = engine;
            _record = record;
        }

        /// <summary>
        /// Tries div.seller first and falls back to ul.sellerInformation. Class values must equal
        /// the name exactly, so a div with class "seller x" is not matched.
        /// </summary>
        public bool ExtractName(HtmlNode node)
        {
            bool result = false;
            try
            {

                HtmlNodeCollection divNodes = node.SelectNodes(".//div");

                if (divNodes != null)
                foreach (HtmlNode  div in divNodes)
                {
                    if(div.Attributes.Contains ("class")){
                        if(div.Attributes ["class"].Value.Equals("seller")){
                            // The name comes from the first anchor's text. The link is its href
                            // joined to Engine.Site as is, without decoding.
                            HtmlNode link = div.SelectSingleNode (".//a");
                            _name = link.InnerText.Trim ();
                            _link = Engine.Site + link.Attributes["href"].Value;
                            result = true;
                            break;
                        }
                    }
               }
                if(!result){
                    HtmlNodeCollection ulNodes = node.SelectNodes(".//ul");
                    if(ulNodes != null && ulNodes.Count > 0){
                        foreach (HtmlNode ul in ulNodes)
                        {
                            if(ul.Attributes.Contains ("class") && ul.Attributes ["class"].Value.Equals ("sellerInformation")){

                                // Only the first img in the list is examined. It counts as a
                                // seller logo only when alt and title are equal, and its alt then
                                // becomes the name.
                                HtmlNode img = ul.SelectSingleNode(".//img");  
                                if(img.Attributes.Contains("alt") && img.Attributes.Contains("title")
                                   && img.Attributes["alt"].Value ==  img.Attributes["title"].Value){
                                    _name = img.Attributes ["alt"].Value.Trim ();
                                        // Unlike the div path, this link is the image parent's
                                        // href without Engine.Site prepended.
                                        if(img.ParentNode.Attributes.Contains ("href"))
                                        {
                                            _link =  img.ParentNode.Attributes["href"].Value;
                                            result = true;
                                            break;
                                        }
                                        else if(_name.StartsWith("Amazon")){
                                            _link = _record.Uri;
                                            result = true;
                                            break;
                                        }else{
                                            // Any other unlinked logo ends the search with result
                                            // still false, although _name has already been
                                            // overwritten.
                                            break;
                                        }
                                    
                                }

                            }
                        }
                    }
                }    

            }
            catch(Exception e){
                Debug.WriteLine (e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns true once a span.price is found. Shipping and stock are parsed afterwards, and a
        /// failure there does not change the result. A node without any span makes the foreach
        /// throw, which is caught, and false is returned.
        /// </summary>
        public bool ExtractPrice(HtmlNode node)
        {
            bool result = false;
            try
            {

                HtmlNodeCollection spanNodes = node.SelectNodes(".//span");

                foreach (HtmlNode  span in spanNodes)
                {
                    if (span.Attributes.Contains("class"))
                    {
                        if (span.Attributes["class"].Value.Equals("price"))
                        {
                            _price = span.InnerText.Trim();
                            result = true;
                            break;
                        }
                    }
                }
                // Shipping prefers span.price_shipping with every + removed, e.g. "+ 350" becomes
                // " 350", which is not trimmed. Only when that span is absent is span.supersaver
                // used, decoded and trimmed of & and spaces at both ends.
                if (spanNodes.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("price_shipping")).Count() != 0)
                {
                    _shipping = spanNodes.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("price_shipping")).
                        First().InnerText.Replace("+", "");
                }else if(spanNodes.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("supersaver")).Count() != 0){
                    HtmlNode supersaver = spanNodes.Where(span => span.Attributes.Contains("class") && span.Attributes["class"].Value.Equals("supersaver")).First();
                    _shipping = HtmlDoc.Decode(supersaver.InnerText).Trim(new char[]{'&',' '});                                   
                
                }

                HtmlNodeCollection divNodes = node.SelectNodes(".//div");

                if (divNodes.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Equals("availability")).Count() != 0)
                {
                    HtmlNode div = divNodes.Where(d => d.Attributes.Contains("class") && d.Attributes["class"].Value.Equals("availability")).First();
                    _stock = div.InnerText;
                    // Removes the text of each non-text child from the div's text, so only the
                    // div's own text remains; e.g. "In stock<b>Details</b>" loses "Details".
                    foreach(HtmlNode text in div.ChildNodes.Where(a => a.NodeType != HtmlNodeType.Text && a.InnerText.Length > 0)){
                        _stock = _stock.Replace(text.InnerText,"");
                        
                    }
                    // Then strips ASCII spaces, newlines and the fixed phrase および。, which leaves
                    // the stock text run together.
                    _stock = _stock.Replace (" ","");
                    _stock = _stock.Trim().Replace("\n","").Replace("および。","");
                }

            }
            catch(Exception e){
                Debug.WriteLine (e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Reads the first div whose class is exactly condition and removes spaces and newlines
        /// from its text, e.g. "Used - Good" becomes "Used-Good".
        /// </summary>
        public bool ExtractCondition(HtmlNode node)
        {
            bool result = false;
            try
            {
                HtmlNode divNode = node.SelectSingleNode(".//div[@class = \"condition\"]");
                if (divNode != null)
                {
                    _condition = divNode.InnerText.Replace(" ", "").Replace("\n", "");
                    result = true;
                }
            }
            catch(Exception e){
                Debug.WriteLine (e.ToString());
            }
            return result;
        }


        /// <summary>
        /// Offer-listing counterpart of ExtractName that also sets _id and the stock lines. Inside
        /// the olpSellerName paragraph, an img takes priority over an anchor.
        /// </summary>
        public bool GetName(HtmlNode node)
        {
            bool result = false;
            try
            {
                HtmlNode pNode = node.SelectSingleNode(".//p[@class = \"a-spacing-small olpSellerName\"]"); 
                if(pNode !=null){
                    HtmlNode aNode = pNode.SelectSingleNode(".//a");
                    HtmlNode imgNode = pNode.SelectSingleNode(".//img");

                    if (imgNode != null){
                        // Without an alt attribute, the name depends on the image src: one
                        // specific image file name gives Amazon.co.jp, and anything else gives
                        // Unknown.
                        _name = imgNode.Attributes.Contains("alt") ? imgNode.Attributes["alt"].Value.Trim() :
                            (imgNode.Attributes["src"].Value.Contains("01+Bb5iq4CL.gif") ? "Amazon.co.jp" : "Unknown");

                        // This branch reports success even when neither an href nor an Amazon name
                        // supplies a link.
                        if (imgNode.ParentNode.Attributes.Contains("href"))
                        {
                            _link = imgNode.ParentNode.Attributes["href"].Value;
                        }else if (_name.StartsWith ("Amazon"))
                        {
                            _link = _record.Uri;
                        }
                        result = true;
                    }else if (aNode != null)  {
                        _name = aNode.InnerText.Trim();
                        // The anchor branch decodes the href and prepends Engine.Site, unlike the
                        // img branch, which uses the parent href unchanged.
                        _link = Engine.Site + HtmlDoc.Decode(aNode.Attributes["href"].Value);
                        result = true;
                    }
                }

                if (_link != null){
                    // Takes the alphanumeric run after seller=. For example, a link ending in
                    // ?seller=A1B2C3&tag=x gives _id A1B2C3, and no match leaves _id unchanged.
                    Regex rgSeller = new Regex("seller=[0-9a-zA-Z]*");
                    Match m = rgSeller.Match(_link);
                    if (m.Success)
                    {
                        _id = m.Value.Replace("seller=","");
                    }
                }

                HtmlNode pNode2 = node.SelectSingleNode(".//div[@class = \"olpAvailability\"]");

                if(pNode2 != null){
                    // Uses the olpAvailability div's first child, splits it into non-empty lines
                    // and trims each one.
                    foreach(string line in pNode2.FirstChild.InnerText.Trim().Split(new string[]{"\n"},StringSplitOptions.RemoveEmptyEntries)){
                        _StockExtraInfo.Add(line.Trim()); 
                    }
                }
                else
                {
                    // Prefers a paragraph whose class is exactly a-spacing-mini, searching the
                    // node a second time to fetch it, and otherwise uses the class a-spacing-mini
                    // olpAvailability.
                    HtmlNode pNode3 = node.SelectSingleNode(".//p[@class = \"a-spacing-mini\"]") != null ? node.SelectSingleNode(".//p[@class = \"a-spacing-mini\"]") : node.SelectSingleNode(".//p[@class = \"a-spacing-mini olpAvailability\"]");
                    if (pNode3 != null)
                    {
                        foreach (HtmlNode child in pNode3.ChildNodes.Where(t => t.NodeType == HtmlNodeType.Text ))
                        {
                            foreach (string line in child.InnerText.Trim().Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                _StockExtraInfo.Add(line.Trim());
                            }
                            // Only the first text child of the paragraph is used.
                            break;
                        }
                    }
                }
            }
            catch(Exception e){
                Debug.WriteLine (e.ToString());
            }finally{
                // Runs even after a caught exception, so lines collected before a failure still
                // set _stock. The first line in the list wins, which after repeated calls is a
                // line from the earliest call.
                if (_StockExtraInfo.Count > 0)
                {
                    _stock = _StockExtraInfo[0];    
                }
            }
            return result;
        }

        /// <summary>
        /// The price span only needs a class containing olpOfferPrice, so extra classes are
        /// allowed. The shipping span needs the class to be exactly olpShippingPrice. Only the
        /// price decides the result.
        /// </summary>
        public bool GetPrice(HtmlNode node)
        {
            bool result = false;
            try
            {
                HtmlNode pNode = node.SelectSingleNode(".//span[contains(@class,\"olpOfferPrice\")]");

                if (pNode != null){
                    _price = pNode.InnerText.Trim();
                    result = true;
                }

                HtmlNode node_opsShippingPrice = node.SelectSingleNode(".//span[@class=\"olpShippingPrice\"]");
                if( node_opsShippingPrice != null ){
                    _shipping = node_opsShippingPrice.InnerText.Trim();
                }
            }
            catch(Exception e){
                Debug.WriteLine(e.ToString());
            }
            return result;
        }

        public bool GetCondition(HtmlNode node)
        {
            bool result = false;
            try
            {
                // Matches any element, not just div, whose class contains olpCondition.
                HtmlNode pNode = node.SelectSingleNode(".//*[contains(@class,\"olpCondition\")]");
                if (pNode != null)
                {
                    _condition = pNode.InnerText.Replace(" ", "").Replace("\n", "");
                    result = true;
                }

                // The tests run in order, so a seller whose name contains amazon in any case, or
                // one with a Prime image, is Prime even when an olpBadge div is present.
                if(Name.ToLower().Contains("amazon") || node.SelectSingleNode(".//img[contains(@alt,\"Amazon Prime\")]") != null ){
                    ServiceType = "Prime";
                }else if(node.SelectSingleNode(".//div[@class = \"olpBadge\"]") != null ){
                    ServiceType = "FBA";
                }else{
                    ServiceType = "MarketPlace";
                }
            }
            catch(Exception e){
                Debug.WriteLine (e.ToString());
            }
            return result;
        }

        public bool FeaturedMerchant
        {
            get { return isFeaturedMerchants; }
            set { isFeaturedMerchants = value; }
        }

        public string ServiceType
        {
            get { return _ServiceType; }
            set { _ServiceType = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and can change its
        /// contents.
        /// </summary>
        public List<String> StockExtraInfo
        {
            get { return _StockExtraInfo; }
        }
    }
}
